/*
 * Models one client call transaction: a request of some type tied to a client, an organisation and
 * a referenced object, with created, requested and returned times, a free-form data string and a
 * contact number. It is built from a SQL row, from a "cct" XML element via parseXMLNode, or from
 * JSON through the short property names, and ToXmlString writes the same element back. The ten
 * numeric and date values share one comma-separated "o" attribute whose order must match between
 * writer and parser. ObjData and ContactNumber are HTML-encoded child elements.
 */
using System;
using System.Xml;
using System.Text;
using System.Web;

using Newtonsoft.Json;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

namespace BLUE.Abstract.Generic
{
    public class ClientCallTransaction : ClassBase
    {
        #region Constructors

        /// <summary>
        /// New transactions start active, and TimeReturned defaults to DateTime.MaxValue, the same
        /// value the reader uses for a NULL dateReturned.
        /// </summary>
        public ClientCallTransaction() { Status = StatusType.Active; }

        /// <summary>
        /// Only dateReturned may be NULL. A failure on any other column is logged, and the
        /// remaining fields keep their initial values.
        /// </summary>
        public ClientCallTransaction(System.Data.SqlClient.SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt64(iReader["id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Type = (ClientCallTransactionTypes)Convert.ToInt32(iReader["typ"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                TimeCreated = Convert.ToDateTime(iReader["dateCreated"]);
                TimeRequested = Convert.ToDateTime(iReader["dateRequested"]);
                TimeReturned = (iReader["dateReturned"] == DBNull.Value) ? DateTime.MaxValue : Convert.ToDateTime(iReader["dateReturned"]);
                ObjData = iReader["objData"].ToString();
                RefId = Convert.ToInt32(iReader["ref_id"]);
                RefType = (ClientCallReferenceType)Convert.ToInt32(iReader["ref_typ"]);
                ContactNumber = iReader["contactNum"].ToString();
            }
            catch (Exception e) { LogDAO.Write("ClientCallTransaction.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientCallTransaction(string iXmlString, XmlStringTypes iType = XmlStringTypes.Minimal)
        {
            try
            {
                // Empty input leaves the initial values, and parse errors are logged and not
                // rethrown.
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement, iType);
                }
            }
            catch (Exception e) { LogDAO.Write("ClientCallTransaction", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientCallTransaction(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Minimal)
        {
            // There is no try here, so malformed input throws to the caller.
            parseXMLNode(iXmlNode, iType);
        }

        #endregion

        #region Parse Xml

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Minimal)
            {
                // The order is Id, ClientId, OrgId, Type, Status, TimeCreated, TimeRequested and
                // TimeReturned ticks, RefId, RefType. Fewer than ten entries throws, and an entry
                // that fails to parse becomes 0.
                string[] tmpStr = iNode.Attributes["o"].Value.Split(',');

                Int64.TryParse(tmpStr[0], out Id);
                Int32.TryParse(tmpStr[1], out ClientId);
                Int32.TryParse(tmpStr[2], out OrgId);

                Int32 tmpInt32;
                Int32.TryParse(tmpStr[3], out tmpInt32);
                Int32 tmpInt32b;
                Int32.TryParse(tmpStr[4], out tmpInt32b);
                Int32 tmpInt32c;
                Int64 tmpInt64a;
                Int64.TryParse(tmpStr[5], out tmpInt64a);
                Int64 tmpInt64s;
                Int64.TryParse(tmpStr[6], out tmpInt64s);
                Int64 tmpInt64r;
                Int64.TryParse(tmpStr[7], out tmpInt64r);
                Int32.TryParse(tmpStr[8], out RefId);
                Int32.TryParse(tmpStr[9], out tmpInt32c);

                Type = (ClientCallTransactionTypes)tmpInt32;
                Status = (StatusType)tmpInt32b;
                TimeCreated = new DateTime(tmpInt64a);
                TimeRequested = new DateTime(tmpInt64s);
                // The ticks of DateTime.MaxValue, 3155378975999999999, fit in an Int64, so that
                // default round-trips exactly.
                TimeReturned = new DateTime(tmpInt64r);
                RefType = (ClientCallReferenceType)tmpInt32c;
                // InnerText removes the XML escaping, and then HtmlDecode reverses the HtmlEncode
                // done in ToXmlString.
                ObjData = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                ContactNumber = HttpUtility.HtmlDecode(iNode["c"].InnerText);
            }
        }

        #endregion

        #region ToXmlString

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xmlStr = new StringBuilder();

            try
            {
                // Type, Status and RefType are written as Int16 values and read back as Int32,
                // which matches for any enum value within the Int16 range.
                xmlStr.Append("<cct o='" + Id.ToString() + "," +
                                           ClientId.ToString() + "," +
                                           OrgId.ToString() + "," +
                                           ((Int16)Type).ToString() + "," +
                                           ((Int16)Status).ToString() + "," +
                                           TimeCreated.Ticks.ToString() + "," +
                                           TimeRequested.Ticks.ToString() + "," +
                                           TimeReturned.Ticks.ToString() + "," +
                                           RefId.ToString() + "," +
                                           ((Int16)RefType).ToString() +
                                           "'>"
                             );

                // HtmlEncode escapes <, >, & and quotes, so the text cannot break the element.
                xmlStr.Append("<d>" + HttpUtility.HtmlEncode(ObjData) + "</d>");
                xmlStr.Append("<c>" + HttpUtility.HtmlEncode(ContactNumber) + "</c>");

                xmlStr.Append("</cct>");
            }
            catch (Exception e) { LogDAO.Write("ClientCallTransaction.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }

            return xmlStr.ToString();
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            // hh is the 12-hour clock hour with no AM/PM marker, and / is replaced by the current
            // culture's date separator.
            return Type.ToString() + ": " + ObjData + " - " + ContactNumber + "(" + TimeRequested.ToString("yyyy/MM/dd hh:mm") + ")";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Id is declared here as Int64 and parsed with Int64.TryParse. The JSON names are short
        /// codes used by the serialized form.
        /// </summary>
        [JsonProperty("_cct1")]
        public Int64 Id = -1;
        [JsonProperty("_cct2")]
        public Int32 ClientId = -1;
        [JsonProperty("_cct3")]
        public Int32 OrgId = -1;
        [JsonProperty("_cct4")]
        public ClientCallTransactionTypes Type;
        [JsonProperty("_cct5")]
        public DateTime TimeCreated = DateTime.Now;
        [JsonProperty("_cct6")]
        public DateTime TimeRequested = DateTime.Now;
        [JsonProperty("_cct7")]
        public DateTime TimeReturned = DateTime.MaxValue;
        [JsonProperty("_cct8")]
        public string ObjData = "";
        [JsonProperty("_cct9")]
        public Int32 RefId;
        [JsonProperty("_cct10")]
        public ClientCallReferenceType RefType;
        [JsonProperty("_cct11")]
        public string ContactNumber = "";

        #endregion
    }
}
