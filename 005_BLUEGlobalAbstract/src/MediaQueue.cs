/*
 * Holds one media queue entry, which names a file by organization, office, profile, terminal and
 * reference ids plus its resource type, status, priority and dates. The entry moves between three
 * forms: a SQL row, a compact XML element and JSON under short property names. In the XML element,
 * the 'o' attribute packs twelve comma-separated values and the 'f' child holds the filename.
 * ToXmlString writes the element that parseXMLNode reads back, so the order of values in the two
 * must stay in step.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class MediaQueue : ClassBase
    {
        /// <summary>
        /// Attempts and Progress are not read from the row or written to the XML form, so they
        /// travel only through JSON.
        /// </summary>
        [JsonProperty("_mq1")]
        public int Attempts = 0;
        [JsonProperty("_mq2")]
        public int OrgId = 0;
        [JsonProperty("_mq3")]
        public int OffId = 0;
        [JsonProperty("_mq4")]
        public int ProfileId = 0;
        [JsonProperty("_mq5")]
        public int TerminalId = 0;
        [JsonProperty("_mq6")]
        public int RefId = 0;
        [JsonProperty("_mq7")]
        public ResourceType ResourceType;
        [JsonProperty("_mq8")]
        public string Filename = "";
        [JsonProperty("_mq9")]
        public DateTime DateAdded = DateTime.Now;
        /// <summary>
        /// DateTime.MaxValue means "not updated yet". A NULL updated column maps to it, and the XML
        /// form stores its Ticks, which parse back to the same value.
        /// </summary>
        [JsonProperty("_mq10")]
        public DateTime DateUpdated = DateTime.MaxValue;
        [JsonProperty("_mq11")]
        public int Progress = 0;
        [JsonProperty("_mq12")]
        public PriorityTypes Priority = 0;
        /// <summary>
        /// -1 means no last terminal. A NULL lastTer_id column sets it, and an 'o' list of only
        /// eleven values leaves it.
        /// </summary>
        [JsonProperty("_mq13")]
        public int LastTerminalId = -1;


        /// <summary>
        /// Only this constructor marks the entry active. In every constructor, DateAdded starts at
        /// DateTime.Now until data overwrites it.
        /// </summary>
        public MediaQueue() : base()
        {
            this.Status = StatusType.Active;
        }

        public MediaQueue(string iFilename)
        {
            this.Filename = iFilename;
        }

        /// <summary>
        /// Columns are read in order. If one is missing or fails to convert, the error is logged
        /// and a half-filled entry is returned: fields before the failure are set, and the rest
        /// keep their defaults.
        /// </summary>
        public MediaQueue(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = Convert.ToInt32(iReader["off_id"]);
                ProfileId = Convert.ToInt32(iReader["profile_id"]);
                TerminalId = Convert.ToInt32(iReader["terminal_id"]);
                RefId = Convert.ToInt32(iReader["ref_id"]);
                this.ResourceType = (ResourceType)Convert.ToInt32(iReader["res_typ"]);
                this.Filename = iReader["filename"].ToString();
                this.DateAdded = Convert.ToDateTime(iReader["added"]);
                this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
                DateUpdated = iReader["updated"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["updated"]);
                Priority = (PriorityTypes)Convert.ToInt32(iReader["priority"]);
                LastTerminalId = iReader["lastTer_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["lastTer_id"]);
            }
            catch (System.Exception ex)
            {
                Logger.Write("Queue.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// An empty string leaves every field at its default. Malformed XML, or too few values, is
        /// logged rather than thrown.
        /// </summary>
        public MediaQueue(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument docSource = new XmlDocument();
                    docSource.LoadXml(iXmlString);
                    parseXMLNode(docSource.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Queue", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// This constructor has no handler, so a missing 'o' attribute, a missing 'f' child or too
        /// few values throws to the caller.
        /// </summary>
        public MediaQueue(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Only the diff form is read; any other type leaves the defaults. A failed TryParse writes
        /// 0, so a blank value gives 0 or DateTime(0) without an error. Example:
        /// o='5,1,2,3,4,9,1,0,T1,T2,2' sets Id to 5 and RefId to 9. Because it has only eleven
        /// values, LastTerminalId stays -1.
        /// </summary>
        void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.diff)
            {
                short s = 0;
                long ss = 0;
                string[] sss = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(sss[0], out Id);
                int.TryParse(sss[1], out OrgId);
                int.TryParse(sss[2], out OffId);
                int.TryParse(sss[3], out ProfileId);
                int.TryParse(sss[4], out TerminalId);
                int.TryParse(sss[5], out RefId);
                short.TryParse(sss[6], out s);
                ResourceType = (ResourceType)s;
                short.TryParse(sss[7], out s);
                Status = (StatusType)s;
                long.TryParse(sss[8], out ss);
                DateAdded = new DateTime(ss);
                long.TryParse(sss[9], out ss);
                DateUpdated = new DateTime(ss);
                short.TryParse(sss[10], out s);
                Priority = (PriorityTypes)s;
                if (sss.Length > 11)
                    int.TryParse(sss[11], out LastTerminalId);
                // The filename is decoded here because ToXmlString HTML-encodes it.
                Filename = HttpUtility.HtmlDecode(iNode["f"].InnerText);
            }
        }

        /// <summary>
        /// iCompactType is not consulted. Enums are written as shorts, in the order parseXMLNode
        /// reads them: ids, type, status, added and updated ticks, priority and LastTerminalId.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append(@"<q o='" + Id.ToString() + "," + OrgId.ToString() + "," + OffId.ToString() + "," + ProfileId.ToString() + "," +
                    TerminalId.ToString() + "," + RefId.ToString() + "," + ((short)ResourceType).ToString() + "," +
                    ((short)Status).ToString() + "," + DateAdded.Ticks.ToString() + "," + DateUpdated.Ticks.ToString() + "," +
                    ((short)Priority).ToString() + "," + LastTerminalId.ToString() + @"'>");
                sb.Append("<f>" + HttpUtility.HtmlEncode(Filename) + "</f>");
                sb.Append("</q>");
            }
            catch (System.Exception ex)
            {
                Logger.Write("Queue.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }
            return sb.ToString();
        }
    }
}
