/*
 * Holds one terminal record and converts it between a SQL result row, a compact XML element and
 * JSON, where the JsonProperty attributes give each field a short _t name. The SqlDataReader and
 * XML constructors fill the same public fields. ToXmlString writes the element shape that
 * parseXMLNode reads back for XmlStringTypes.Base: numbers and flags are packed into one
 * comma-separated o attribute in a fixed order, and text goes into single-letter child elements.
 * The reader and string constructors and ToXmlString log exceptions through Logger instead of
 * throwing, so a caller may get a partly filled object or a truncated string.
 */
using System;
using System.Xml;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class Terminal
    {
        [JsonProperty("_t1")] public int Id;
        [JsonProperty("_t2")] public int HardwareKeyId = -1;
        [JsonProperty("_t3")] public int OrganizationId;
        [JsonProperty("_t4")] public int OfficeId;
        [JsonProperty("_t5")] public string Value = "";
        /// <summary>
        /// Created up front so an empty Terminal can still be written, because ToXmlString calls
        /// ToString on SerialNum and ModRights.
        /// </summary>
        [JsonProperty("_t6")] public SerialNumber SerialNum = new SerialNumber();
        [JsonProperty("_t7")] public StatusType Status = StatusType.Active;
        [JsonProperty("_t8")] public string LastIP = "";
        [JsonProperty("_t9")] public DateTime LastLogged = DateTime.Now;
        [JsonProperty("_t10")] public bool IsServer = false;
        [JsonProperty("_t11")] public string Sigi = "";
        /// <summary>
        /// -1 means no room; the reader maps a DBNull room_id to it, and the XML form stores it as
        /// is.
        /// </summary>
        [JsonProperty("_t12")] public int OfficeRoomId = -1;
        [JsonProperty("_t13")] public TerminalModRight ModRights = new TerminalModRight();

        [JsonProperty("_t14")] public string Value2 = "";    // locale
        [JsonProperty("_t15")] public string Value3 = "";    // lid
        [JsonProperty("_t16")] public string Value4 = "";    // stamps
        [JsonProperty("_t17")] public string Value5 = "";

        [JsonProperty("_t18")] public bool CanTxLog = false;

        // empty constructor
        public Terminal()
        {

        }

        // SQLReader
        public Terminal(SqlDataReader iReader)
        {
            // A missing column, a bad cast, or DBNull in any column other than room_id stops
            // filling at that field. Earlier fields keep their values, later ones keep their
            // defaults, and the exception is only logged. String columns survive DBNull because
            // DBNull.ToString returns an empty string.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                HardwareKeyId = Convert.ToInt32(iReader["HWK_id"]);
                OrganizationId = Convert.ToInt32(iReader["org_id"]);
                OfficeId = Convert.ToInt32(iReader["office_id"]);
                Value = iReader["value"].ToString();
                SerialNum = new SerialNumber(iReader["serialNumber"].ToString(), true);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                LastIP = iReader["lastIP"].ToString();
                LastLogged = Convert.ToDateTime(iReader["lastLogged"]);
                // The column is read as a 16-bit number, so any nonzero value becomes true.
                IsServer = Convert.ToBoolean(Convert.ToInt16(iReader["isServer"]));
                Sigi = iReader["sigi"].ToString();
                OfficeRoomId = iReader["room_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["room_id"]);
                ModRights = new TerminalModRight(iReader["modRights"].ToString());

                Value2 = iReader["val2"].ToString();
                Value3 = iReader["val3"].ToString();
                Value4 = iReader["val4"].ToString();
                Value5 = iReader["val5"].ToString();

                // This is a direct cast, so txLog must hold a real boolean; DBNull here throws
                // into the catch after every other field is already set.
                CanTxLog = (bool)iReader["txLog"];
            }
            catch (Exception ex)
            {
                Logger.Write("Terminal.Parse", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        // XML String
        public Terminal(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                // An empty string skips parsing and leaves every field at its default.
                if (iXmlString != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    parseXMLNode(doc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Terminal", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        // XmlNode
        public Terminal(XmlNode iXmlNode, XmlStringTypes iType)
        {
            // Unlike the string constructor, this has no try block, so a malformed node throws to
            // the caller.
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Base)
            {
                short temp = 0;
                long templ = 0;
                // The slots are Id, HardwareKeyId, OrganizationId, OfficeId, Status, LastLogged
                // ticks, IsServer, OfficeRoomId and CanTxLog, in the order ToXmlString writes
                // them; fewer than nine slots throws IndexOutOfRangeException. Example:
                // "5,-1,2,3,1,0,1,-1,0" gives Id 5, Status 1, LastLogged DateTime.MinValue,
                // IsServer true, OfficeRoomId -1 and CanTxLog false.
                string[] v = iNode.Attributes["o"].Value.Split(',');
                // When a slot is not a number, TryParse writes 0 into the field, replacing
                // defaults such as -1.
                int.TryParse(v[0], out Id);
                int.TryParse(v[1], out HardwareKeyId);
                int.TryParse(v[2], out OrganizationId);
                int.TryParse(v[3], out OfficeId);
                short.TryParse(v[4], out temp);
                Status = (StatusType)temp;
                // Ticks carry the instant exactly, but the Kind is not stored, so the parsed value
                // has DateTimeKind.Unspecified.
                long.TryParse(v[5], out templ); LastLogged = new DateTime(templ);
                IsServer = v[6] == "1";
                int.TryParse(v[7], out OfficeRoomId);
                CanTxLog = v[8] == "1";

                // The v, s, l and m elements must exist, or a NullReferenceException escapes; g
                // and y, z, w, u are optional. Only v and those last four are HTML-decoded,
                // matching the encoding in ToXmlString.
                Value = HttpUtility.HtmlDecode(iNode["v"].InnerText);
                SerialNum = new SerialNumber(iNode["s"].InnerText, true);
                LastIP = iNode["l"].InnerText;
                ModRights = new TerminalModRight(iNode["m"].InnerText);
                if (iNode["g"] != null) { Sigi = iNode["g"].InnerText; }

                // ToXmlString omits these elements when the value is empty, so a missing element
                // comes back as the empty-string default.
                if (iNode["y"] != null) { Value2 = HttpUtility.HtmlDecode(iNode["y"].InnerText); }
                if (iNode["z"] != null) { Value3 = HttpUtility.HtmlDecode(iNode["z"].InnerText); }
                if (iNode["w"] != null) { Value4 = HttpUtility.HtmlDecode(iNode["w"].InnerText); }
                if (iNode["u"] != null) { Value5 = HttpUtility.HtmlDecode(iNode["u"].InnerText); }
            }
        }

        // To Strings or XML String
        public string ToXmlString()
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<te o='" +
                    (Id.ToString() + "," + HardwareKeyId.ToString() + "," +
                    OrganizationId.ToString() + "," + OfficeId.ToString() + "," +
                    ((short)Status).ToString() + "," + LastLogged.Ticks.ToString() + "," +
                    (IsServer ? 1 : 0).ToString() + "," + OfficeRoomId.ToString() + "," + (CanTxLog ? 1 : 0).ToString()) 
                    + "'>");

                xml.Append("<v>" + HttpUtility.HtmlEncode(Value) + "</v>");
                xml.Append("<s>" + SerialNum.ToString() + "</s>");
                xml.Append("<l>" + LastIP + "</l>");
                xml.Append("<m>" + ModRights.ToString() + "</m>");
                // g is written even when empty; the four elements below are written only when
                // non-empty.
                xml.Append("<g>" + Sigi + "</g>");
                if (!string.IsNullOrEmpty(Value2)) { xml.Append("<y>" + HttpUtility.HtmlEncode(Value2) + "</y>"); }
                if (!string.IsNullOrEmpty(Value3)) { xml.Append("<z>" + HttpUtility.HtmlEncode(Value3) + "</z>"); }
                if (!string.IsNullOrEmpty(Value4)) { xml.Append("<w>" + HttpUtility.HtmlEncode(Value4) + "</w>"); }
                if (!string.IsNullOrEmpty(Value5)) { xml.Append("<u>" + HttpUtility.HtmlEncode(Value5) + "</u>"); }

                xml.Append("</te>");
            }
            catch (Exception ex)
            {
                Logger.Write("Terminal.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error);
            }
            // After an exception, this returns whatever was appended so far, which may be an
            // unclosed element.
            return xml.ToString();
        }
    }
}
