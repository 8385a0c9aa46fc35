/*
 * Holds one log record that can be filled from a SQL data reader row or from a compact XML
 * element, and written back to that same XML shape. The XML form packs the ids, the creation time
 * as ticks, the type and the status into one comma-separated "o" attribute, and puts
 * AdditionalInfo and Data HTML-encoded in child elements a and d. parseXMLNode reads fields in
 * exactly the order ToXmlString writes them. Id and Status are inherited from ClassBase. The
 * reader and string constructors log their failures through Logger.Write instead of throwing.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Xml;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class Log : ClassBase
    {
        #region Properties

        [JsonProperty("_l7")]
        public LogTypes LogType;

        /// <summary>
        /// -1 marks an absent id. The reader constructor maps a database NULL to -1, but a failed
        /// TryParse in parseXMLNode stores 0.
        /// </summary>
        [JsonProperty("_l1")]
        public int CusId = -1;
        [JsonProperty("_l2")]
        public int OrgId = -1;
        [JsonProperty("_l3")]
        public int OffId = -1;
        [JsonProperty("_l4")]
        public int TerId = -1;
        [JsonProperty("_l5")]
        public int SrvrId = -1;

        /// <summary>
        /// Defaults to the UTC time of construction. Both the reader and the XML paths overwrite
        /// it.
        /// </summary>
        [JsonProperty("_l6")]
        public DateTime DateCreated = DateTime.UtcNow;


        [JsonProperty("_l8")]
        public string AdditionalInfo = string.Empty;

        [JsonProperty("_l9")]
        public string Data = string.Empty; 
        #endregion


        #region Constructors
        public Log()
        {
        }

        /// <summary>
        /// Columns are read by name in this order. If a column is missing or a cast fails, the
        /// exception is caught and logged, so fields assigned before the failure keep their read
        /// values and the rest keep their defaults. Only the five id columns are checked for NULL.
        /// </summary>
        public Log(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                CusId = iReader["cus_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["cus_id"]);
                OrgId = iReader["org_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
                TerId = iReader["ter_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["ter_id"]);
                SrvrId = iReader["srvr_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["srvr_id"]);
                DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                LogType = (LogTypes)Convert.ToInt32(iReader["typ"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                AdditionalInfo = iReader["info"].ToString();
                Data = iReader["val"].ToString();

            }
            catch (Exception ex)
            {
                Logger.Write("LogParse", "BLUE", ex, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// An empty string skips parsing and leaves every default. An error from loading or parsing
        /// the XML is logged, not rethrown.
        /// </summary>
        public Log(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmlStr = new XmlDocument();
                    xmlStr.LoadXml(iXmlString);
                    parseXMLNode(xmlStr.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Log", "BLUE", ex, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Unlike the string constructor, this one has no catch, so a malformed node throws to the
        /// caller.
        /// </summary>
        public Log(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }
        #endregion Constructors

        /// <summary>
        /// Expects an "o" attribute with at least nine comma-separated values. For example,
        /// "5,2,3,4,-1,-1,&lt;ticks&gt;,1,0" gives Id 5, CusId 2, OrgId 3, OffId 4, TerId -1,
        /// SrvrId -1, type 1 and status 0. Fewer values throw IndexOutOfRangeException, and a
        /// missing attribute or missing a/d child throws NullReferenceException.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {

            long tickAt = 0;
            short datType;
            short datStatus = 0;

            string[] l_Data = iNode.Attributes["o"].Value.Split(',');
            int.TryParse(l_Data[0], out Id);
            int.TryParse(l_Data[1], out CusId);
            int.TryParse(l_Data[2], out OrgId);
            int.TryParse(l_Data[3], out OffId);
            int.TryParse(l_Data[4], out TerId);
            int.TryParse(l_Data[5], out SrvrId);
            long.TryParse(l_Data[6], out tickAt);
            // Rebuilding from ticks restores the exact instant written, but the resulting DateTime
            // has Kind Unspecified, not Utc.
            DateCreated = new DateTime(tickAt);
            short.TryParse(l_Data[7], out datType);
            LogType = (LogTypes)datType;
            short.TryParse(l_Data[8], out datStatus);
            Status = (StatusType)datStatus;
            // HtmlDecode reverses the HtmlEncode that ToXmlString applies to these two texts.
            AdditionalInfo = HttpUtility.HtmlDecode(iNode["a"].InnerText);
            Data = HttpUtility.HtmlDecode(iNode["d"].InnerText);
        }


        #region Helper Functions
        /// <summary>
        /// Writes the ids even when they are -1, so they round-trip unchanged. Type and status are
        /// cast to short to match the short.TryParse on the reading side. If an exception occurs,
        /// whatever was appended so far is still returned.
        /// </summary>
        public override string ToXmlString()
        {
            StringBuilder XmlString = new StringBuilder();
            try
            {
                XmlString.Append("<lg o='" + Id.ToString() + "," + CusId.ToString() + "," + OrgId.ToString() + "," + OffId.ToString() + "," + TerId.ToString() + "," + SrvrId.ToString() + "," + DateCreated.Ticks.ToString() + "," + ((short)LogType).ToString() + "," + ((short)Status).ToString() + "'>");
                XmlString.Append("<a>" + HttpUtility.HtmlEncode(AdditionalInfo) + "</a>");
                XmlString.Append("<d>" + HttpUtility.HtmlEncode(Data) + "</d>");
                XmlString.Append("</lg>");
            }
            catch (Exception ex)
            {
                Logger.Write("Log.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }

            return XmlString.ToString();
        }
        #endregion Helper Functions
    }

}
