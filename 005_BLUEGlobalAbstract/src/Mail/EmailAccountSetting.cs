/*
 * Holds one user's mail account settings and converts them between a SQL row, a compact XML
 * string, and JSON through short JsonProperty keys. parseXmlNode reads exactly the layout
 * ToXmlString writes, so the two methods must change together. That layout is twelve numeric and
 * flag values in one comma-separated attribute, followed by HTML-encoded child elements for the
 * text. The reader and string constructors catch and log every failure, which can leave an object
 * filled only up to the failing field. ToString gives a log line without credentials.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// A user's e-mail account: the address, the incoming (IMAP) and outgoing (SMTP) servers with
    /// their logins, and the folder that keeps sent mail.
    /// </summary>
    public class EmailAccountSetting : ClassBase
    {
        /// <summary>
        /// The keys are fixed short names; changing one changes the JSON that Newtonsoft.Json
        /// writes and expects for that field.
        /// </summary>
        [JsonProperty("_eas1")]
        public int OrgId;
        [JsonProperty("_eas2")]
        public int OffId;
        [JsonProperty("_eas3")]
        public int UserId;
        [JsonProperty("_eas4")]
        public EmailAccountType AccountType;
        [JsonProperty("_eas5")]
        public string EmailAddress = string.Empty;
        [JsonProperty("_eas6")]
        public string DisplayName = string.Empty;
        /// <summary>
        /// These defaults hold only for an object built empty. Both parsing paths overwrite them,
        /// and the XML path writes the value 0 when its number does not parse.
        /// </summary>
        [JsonProperty("_eas7")]
        public EmailServerTypes InServerTyp = EmailServerTypes.IMAP;
        [JsonProperty("_eas8")]
        public string InServer = string.Empty;
        [JsonProperty("_eas9")]
        public int InPort;
        [JsonProperty("_eas10")]
        public bool InSsl;
        [JsonProperty("_eas11")]
        public EmailServerTypes OutServerTyp = EmailServerTypes.SMTP;
        [JsonProperty("_eas12")]
        public string OutServer = string.Empty;
        [JsonProperty("_eas13")]
        public int OutPort;
        [JsonProperty("_eas14")]
        public bool OutSsl;
        [JsonProperty("_eas15")]
        public string InUsername = string.Empty;
        [JsonProperty("_eas16")]
        public string InPassword = string.Empty;
        [JsonProperty("_eas17")]
        public string OutUsername = string.Empty;
        [JsonProperty("_eas18")]
        public string OutPassword = string.Empty;
        [JsonProperty("_eas19")]
        public string SentFolder = string.Empty;
        [JsonProperty("_eas20")]
        public string FolderValueDb = string.Empty;

        public EmailAccountSetting()
        {
        }

        /// <summary>
        /// Reads the columns that MailAccountSave stores; a failure is logged.
        /// </summary>
        public EmailAccountSetting(SqlDataReader iReader)
        {
            // Columns are read in order, so a missing column, or a NULL in a numeric or bit
            // column, throws at that point. Fields before it keep their values, the rest keep
            // their defaults, and the exception is only logged.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = Convert.ToInt32(iReader["off_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                AccountType = (EmailAccountType)Convert.ToInt32(iReader["acc_typ"]);
                EmailAddress = iReader["email"].ToString();
                DisplayName = iReader["display"].ToString();
                InServerTyp = (EmailServerTypes)Convert.ToInt32(iReader["in_typ"]);
                InServer = iReader["in_server"].ToString();
                InPort = Convert.ToInt32(iReader["in_port"]);
                // The SSL columns go through Convert.ToBoolean, which accepts a bit column's
                // boolean as well as numbers, where any nonzero value is true.
                InSsl = Convert.ToBoolean(iReader["in_ssl"]);
                OutServerTyp = (EmailServerTypes)Convert.ToInt32(iReader["out_typ"]);
                OutServer = iReader["out_server"].ToString();
                OutPort = Convert.ToInt32(iReader["out_port"]);
                OutSsl = Convert.ToBoolean(iReader["out_ssl"]);
                InUsername = iReader["in_user"].ToString();
                InPassword = iReader["in_pass"].ToString();
                OutUsername = iReader["out_user"].ToString();
                OutPassword = iReader["out_pass"].ToString();
                SentFolder = iReader["sent_folder"].ToString();
                FolderValueDb = iReader["folder_value"].ToString();
            }
            catch (Exception ex)
            {
                Logger.Write("EmailAccountSetting.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure is
        /// logged.
        /// </summary>
        public EmailAccountSetting(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                // A null or empty string is not an error: nothing is parsed and the defaults stay.
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    parseXmlNode(doc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("EmailAccountSetting", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        private void parseXmlNode(XmlNode iNode)
        {
            // The twelve values are, in order: id, status, org, office, user, account type,
            // incoming server type, incoming port, incoming SSL, outgoing server type, outgoing
            // port and outgoing SSL. Fewer than twelve values throws IndexOutOfRangeException,
            // which the string constructor catches and logs.
            string[] v = iNode.Attributes["o"].Value.Split(',');
            // One short is reused for all four short-typed values. This works because TryParse
            // overwrites it every time and sets 0 when a value does not parse.
            short number;
            Int32.TryParse(v[0], out Id);
            Int16.TryParse(v[1], out number); Status = (StatusType)number;
            Int32.TryParse(v[2], out OrgId);
            Int32.TryParse(v[3], out OffId);
            Int32.TryParse(v[4], out UserId);
            Int16.TryParse(v[5], out number); AccountType = (EmailAccountType)number;
            Int16.TryParse(v[6], out number); InServerTyp = (EmailServerTypes)number;
            Int32.TryParse(v[7], out InPort);
            // Only the exact text "1" means true, matching the 1 or 0 that ToXmlString writes;
            // "true" or any other text reads as false.
            InSsl = v[8] == "1";
            Int16.TryParse(v[9], out number); OutServerTyp = (EmailServerTypes)number;
            Int32.TryParse(v[10], out OutPort);
            OutSsl = v[11] == "1";
            // Each element is found by name among the node's children. A missing one makes the
            // indexer return null, and InnerText then throws.
            EmailAddress = HttpUtility.HtmlDecode(iNode["em"].InnerText);
            DisplayName = HttpUtility.HtmlDecode(iNode["dn"].InnerText);
            InServer = HttpUtility.HtmlDecode(iNode["is"].InnerText);
            OutServer = HttpUtility.HtmlDecode(iNode["os"].InnerText);
            InUsername = HttpUtility.HtmlDecode(iNode["iu"].InnerText);
            InPassword = HttpUtility.HtmlDecode(iNode["ip"].InnerText);
            OutUsername = HttpUtility.HtmlDecode(iNode["ou"].InnerText);
            OutPassword = HttpUtility.HtmlDecode(iNode["op"].InnerText);
            SentFolder = HttpUtility.HtmlDecode(iNode["sf"].InnerText);
            FolderValueDb = HttpUtility.HtmlDecode(iNode["fv"].InnerText);
        }

        public override string ToXmlString()
        {
            StringBuilder xml = new StringBuilder();
            // Enums are written as shorts and flags as 1 or 0, so parseXmlNode can read them by
            // position. For example, an incoming port of 993 with SSL puts "993,1" in the eighth
            // and ninth slots.
            xml.Append("<eas o='" + Id + "," + (short)Status + "," + OrgId + "," + OffId + "," + UserId + "," + (short)AccountType + "," +
                (short)InServerTyp + "," + InPort + "," + (InSsl ? 1 : 0) + "," + (short)OutServerTyp + "," + OutPort + "," + (OutSsl ? 1 : 0) + "'>");
            // HTML-encoding keeps characters such as < and & in addresses, names or passwords from
            // breaking the XML; parseXmlNode decodes them.
            xml.Append("<em>" + HttpUtility.HtmlEncode(EmailAddress) + "</em>");
            xml.Append("<dn>" + HttpUtility.HtmlEncode(DisplayName) + "</dn>");
            xml.Append("<is>" + HttpUtility.HtmlEncode(InServer) + "</is>");
            xml.Append("<os>" + HttpUtility.HtmlEncode(OutServer) + "</os>");
            xml.Append("<iu>" + HttpUtility.HtmlEncode(InUsername) + "</iu>");
            xml.Append("<ip>" + HttpUtility.HtmlEncode(InPassword) + "</ip>");
            xml.Append("<ou>" + HttpUtility.HtmlEncode(OutUsername) + "</ou>");
            xml.Append("<op>" + HttpUtility.HtmlEncode(OutPassword) + "</op>");
            xml.Append("<sf>" + HttpUtility.HtmlEncode(SentFolder) + "</sf>");
            xml.Append("<fv>" + HttpUtility.HtmlEncode(FolderValueDb) + "</fv>");
            xml.Append("</eas>");
            return xml.ToString();
        }

        /// <summary>
        /// The address and servers, without the passwords, for the log.
        /// </summary>
        public override string ToString()
        {
            return EmailAddress + " in:" + InServer + ":" + InPort + " out:" + OutServer + ":" + OutPort;
        }
    }
}
