/*
 * Holds one broadcast message with its sender, recipient, distribution and validity window, and
 * moves it between a SQL data row, a compact XML element and JSON via the short property names.
 * The reader constructor maps database columns onto the fields. The string and XmlNode
 * constructors both end in parseXMLNode, which reads the element that ToXmlString writes. The XML
 * packs every number and date into one comma-separated "o" attribute whose positions must match on
 * both sides, while the four text fields travel as escaped child elements. Dates travel as
 * DateTime ticks, and ToExpire is recomputed and stored on every write.
 */
using System;
using System.IO.Compression;
using System.Security;
using System.Xml;
using System.Text;

using Newtonsoft.Json;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

namespace BLUE.Abstract.Generic
{
    public class Broadcast : FlashClassBase
    {
        #region Constructors

        /// <summary>
        /// A new broadcast starts active, and its field initialisers give a window from now to 30
        /// days ahead and -1 for both user ids.
        /// </summary>
        public Broadcast() { Status = StatusType.Active; }

        /// <summary>
        /// Only user_id and user_name may be NULL, and they become -1 and an empty string. Any
        /// failed column conversion is logged and swallowed, leaving the fields set before it plus
        /// their initial values.
        /// </summary>
        public Broadcast(System.Data.SqlClient.SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                UserType = (UserTypes)Convert.ToInt32(iReader["userType"]);
                UserId = (iReader["user_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["user_id"]);
                UserName = (iReader["user_name"] == DBNull.Value) ? "" : iReader["user_name"].ToString();
                Type = (MessageTypes)Convert.ToInt32(iReader["type"]);
                Distribution = (MessageDistributionTypes)Convert.ToInt32(iReader["distType"]);
                Filename = iReader["filename"].ToString();
                Message = iReader["msg"].ToString();
                FromDate = Convert.ToDateTime(iReader["fromDate"]);
                ToDate = Convert.ToDateTime(iReader["toDate"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = Convert.ToInt32(iReader["off_id"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                FromUserId = Convert.ToInt32(iReader["fromUser_id"]);
                FromUserName = iReader["fromUser_name"].ToString();
            }
            catch (Exception e) { LogDAO.Write("Broadcast.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public Broadcast(string iXmlString, XmlStringTypes iType = XmlStringTypes.Minimal)
        {
            try
            {
                // An empty string leaves every field at its initial value. Malformed XML or a
                // short "o" list throws inside the try and is only logged.
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement, iType);
                }
            }
            catch (Exception e) { LogDAO.Write("Broadcast", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public Broadcast(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Minimal)
        {
            // There is no try here, so a missing attribute or element, or too few "o" values,
            // throws to the caller.
            parseXMLNode(iXmlNode, iType);
        }

        #endregion
        #region Parse XML

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only the Minimal layout is read; any other iType leaves the object at its initial
            // values.
            if (iType == XmlStringTypes.Minimal)
            {
                // Thirteen values are expected, in the order ToXmlString writes them: Id,
                // UserType, FromDate, ToDate, Status, OrgId, OffId, UserId, Type, Distribution,
                // Timestamp, FromUserId, ToExpire. Fewer than thirteen throws an
                // IndexOutOfRangeException.
                string[] tmpStr = iNode.Attributes["o"].Value.Split(',');

                Int16 tmpInt16n, tmpInt16s, tmpInt16x = 0, tmpType;
                Int64 tmpInt64a, tmpInt64s;
                Int64 tmpInt64t = 0;

                // An entry that fails TryParse becomes 0, so a bad date entry turns into tick 0,
                // DateTime.MinValue, rather than an error.
                Int32.TryParse(tmpStr[0], out Id);
                Int16.TryParse(tmpStr[1], out tmpInt16n);
                Int64.TryParse(tmpStr[2], out tmpInt64a);
                Int64.TryParse(tmpStr[3], out tmpInt64s);
                Int16.TryParse(tmpStr[4], out tmpInt16s);
                Int32.TryParse(tmpStr[5], out OrgId);
                Int32.TryParse(tmpStr[6], out OffId);
                Int32.TryParse(tmpStr[7], out UserId);
                Int16.TryParse(tmpStr[8], out tmpType);
                Int16.TryParse(tmpStr[9], out tmpInt16x);
                Int64.TryParse(tmpStr[10], out tmpInt64t);
                Int32.TryParse(tmpStr[11], out FromUserId);
                Int64.TryParse(tmpStr[12], out ToExpire);

                FromDate = new DateTime(tmpInt64a);
                ToDate = new DateTime(tmpInt64s);
                Status = (StatusType)tmpInt16s;
                UserType = (UserTypes)tmpInt16n;
                Type = (MessageTypes)tmpType;
                Distribution = (MessageDistributionTypes)tmpInt16x;
                Timestamp = new DateTime(tmpInt64t);

                // InnerText returns the text with the entities written by SecurityElement.Escape
                // already undone. A missing element makes the indexer return null and this line
                // throw.
                Filename = iNode["f"].InnerText;
                Message = iNode["m"].InnerText;
                UserName = iNode["u1"].InnerText;
                FromUserName = iNode["u2"].InnerText;
            }
        }

        #endregion

        #region ToXmlString

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xmlStr = new StringBuilder();

            try
            {
                // This is the time left until ToDate in ticks at the moment of writing, negative
                // once ToDate has passed. For example, a ToDate 30 days ahead gives 30 ×
                // 864,000,000,000 = 25,920,000,000,000.
                ToExpire = ToDate.Ticks - DateTime.Now.Ticks;

                // Enums are written as their Int16 value, and dates as Ticks so they round-trip
                // exactly through new DateTime(ticks) in parseXMLNode.
                xmlStr.Append(
                                "<b o='" + Id.ToString() + "," +
                                           ((Int16)UserType).ToString() + "," +
                                           FromDate.Ticks.ToString() + "," +
                                           ToDate.Ticks.ToString() + "," +
                                           ((Int16)Status).ToString() + "," +
                                           OrgId.ToString() + "," +
                                           OffId.ToString() + "," +
                                           UserId.ToString() + "," +
                                           ((Int16)Type).ToString() + "," +
                                           ((Int16)Distribution).ToString() + "," +
                                           Timestamp.Ticks.ToString() + "," +
                                           FromUserId.ToString() + "," +
                                           ToExpire.ToString() + "'>"
                             );

                // Escape turns &, <, >, quotes and apostrophes into entities, so free text cannot
                // break the element structure.
                xmlStr.Append("<f>" + SecurityElement.Escape(Filename) + "</f>");
                xmlStr.Append("<m>" + SecurityElement.Escape(Message) + "</m>");
                xmlStr.Append("<u1>" + SecurityElement.Escape(UserName) + "</u1>");
                xmlStr.Append("<u2>" + SecurityElement.Escape(FromUserName) + "</u2>");

                xmlStr.Append("</b>");

            }
            catch (Exception e) { LogDAO.Write("Broadcast.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }

            // If an exception was logged partway, the partial markup built so far is returned.
            return xmlStr.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The JSON names are short codes, and renaming one changes the serialized form.
        /// </summary>
        [JsonProperty("_b1")]
        public UserTypes UserType;
        [JsonProperty("_b2")]
        public Int32 UserId = -1;
        [JsonProperty("_b3")]
        public string UserName = "";
        [JsonProperty("_b4")]
        public MessageTypes Type;
        [JsonProperty("_b5")]
        public MessageDistributionTypes Distribution;
        [JsonProperty("_b6")]
        public string Filename = "";
        [JsonProperty("_b7")]
        public string Message = "";
        [JsonProperty("_b8")]
        public DateTime FromDate = DateTime.Now;
        [JsonProperty("_b9")]
        public DateTime ToDate = DateTime.Now.AddDays(30);
        [JsonProperty("_b10")]
        public int OrgId;
        [JsonProperty("_b11")]
        public int OffId;
        [JsonProperty("_b12")]
        public DateTime Timestamp = DateTime.Now;
        [JsonProperty("_b13")]
        public int FromUserId = -1;
        [JsonProperty("_b14")]
        public string FromUserName = "";
        /// <summary>
        /// This is set only by ToXmlString and parseXMLNode; the reader constructor leaves it at 0.
        /// </summary>
        [JsonProperty("_b15")]
        public Int64 ToExpire;

        #endregion
    }
}
