/*
 * Holds one email record (recipient, sender, reference, send and expiry times, view limits, body
 * and attachment names) and converts it between a SQL row, a compact XML element and JSON. Rows
 * and XML are read by separate constructors. In the XML form, every numeric and date value sits in
 * one comma list in the "o" attribute and each text value in its own child element. parseXMLNode
 * reads back the positions ToXmlString writes, and dates travel there as DateTime ticks.
 * Attachment names live in Files but are stored and sent as one pipe-joined string through
 * MailFiles. Errors are logged through LogDAO, except when parsing straight from an XmlNode.
 */
using System;
using System.Text;
using BLUE.Global.Abstract;
using System.Data.SqlClient;
using Newtonsoft.Json;
using BLUE.Global.DAO;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    public class EmailTransaction : ClassBase
    {
        /// <summary>
        /// JSON keys are short codes, not field names, so a field can be renamed freely, but
        /// changing a JsonProperty string stops reading JSON written with the old key.
        /// </summary>
        [JsonProperty("_et1")]
        public long Id = -1;
        [JsonProperty("_et2")]
        public int PersonId = -1;
        [JsonProperty("_et3")]
        public PeopleTypes PersonType;
        [JsonProperty("_et4")]
        public string PersonName = "";
        [JsonProperty("_et5")]
        public int OrgId = -1;
        [JsonProperty("_et6")]
        public EmailContentTypes Type;
        [JsonProperty("_et7")]
        public string EmailAddress = "";
        [JsonProperty("_et8")]
        public DateTime TimeCreated = DateTime.Now;
        [JsonProperty("_et9")]
        public DateTime TimeToBeSend = DateTime.Now;
        [JsonProperty("_et10")]
        public DateTime TimeSent = DateTime.Now;
        /// <summary>
        /// Expiry defaults to 30 days after construction; a row with a NULL expiry gets
        /// DateTime.MaxValue instead.
        /// </summary>
        [JsonProperty("_et11")]
        public DateTime TimeContentExpires = DateTime.Now.AddDays(30);
        [JsonProperty("_et12")]
        public Int16 MaxNumViews = 3;
        [JsonProperty("_et13")]
        public Int16 NumViewed = 0;
        [JsonProperty("_et14")]
        public string ObjData = "";
        [JsonProperty("_et15")]
        public string MailBody = "";
        [JsonProperty("_et16")]
        public int RefId = -1;
        [JsonProperty("_et17")]
        public ReferenceTypes RefType;
        [JsonProperty("_et18")]
        public string RefName = "";
        [JsonProperty("_et19")]
        public int UserId = -1;
        [JsonProperty("_et20")]
        public string UserName = "";
        [JsonProperty("_et21")]
        public string UserEmail = "";
        [JsonProperty("_et23")]
        public NetworkType NetType;
        [JsonProperty("_et24")]
        public string Notes = "";
        [JsonProperty("_et22")]
        public EmailReplyBackTypes ReplyBackTo;
        [JsonProperty("_et25")]
        public Exception Error = null;
        /// <summary>
        /// Attachment names; null, not an empty array, when there are none.
        /// </summary>
        [JsonProperty("_et26")]
        public string[] Files = null;
        /// <summary>
        /// Pipe-joined view of Files, used for the filenames column and the XML element f. For
        /// example "a.pdf|b.png" sets Files to two entries, and a null or empty value sets Files to
        /// null. A name containing '|' would be split in two.
        /// </summary>
        [JsonProperty("_et27")]
        public string MailFiles
        {
            get
            {
                // Null Files reads back as "", so the XML and SQL forms never carry null.
                if (Files != null)
                    return String.Join("|", Files);
                else
                    return "";
            }
            set
            {
                if ((value != null) && (value.Length > 0))
                    Files = value.Split(new char[] { '|' });
                else
                    Files = null;
            }
        }

        /// <summary>
        /// The reader and XML constructors do not chain here, so only this constructor and the
        /// ClientMailMessage one preset Status to Active.
        /// </summary>
        public EmailTransaction()
        {
            Status = StatusType.Active;
        }

        /// <summary>
        /// Copies only addressing and reference values from the client message; times, view limits,
        /// body and files keep their field defaults.
        /// </summary>
        public EmailTransaction(ClientMailMessage iClntMailMsg) :
            this()
        {
            Type = iClntMailMsg.EmailType;
            EmailAddress = iClntMailMsg.ClientEmail;
            UserName = iClntMailMsg.UserFullName;
            PersonId = iClntMailMsg.ClientId;
            PersonName = iClntMailMsg.ClientName;
            RefId = iClntMailMsg.ObjRefId;
        }

        /// <summary>
        /// Resets the defaults, then reads columns in order. An exception stops at the failing
        /// column, keeps the values already read and the defaults for the rest, and is logged, not
        /// thrown. Status is not preset to Active here; it comes only from the status column.
        /// </summary>
        public EmailTransaction(SqlDataReader iReader)
        {
            Id = -1;
            PersonId = -1;
            PersonName = "";
            OrgId = -1;
            EmailAddress = "";
            TimeCreated = DateTime.Now;
            TimeToBeSend = DateTime.Now;
            TimeSent = DateTime.Now;
            TimeContentExpires = DateTime.Now.AddDays(30);
            MaxNumViews = 3;
            ObjData = "";
            MailBody = "";
            RefId = -1;
            RefName = "";
            UserId = -1;
            UserName = "";
            UserEmail = "";
            Notes = "";

            try
            {
                // Only person_id, ref_id, user_id, ttimeSent and ttimeExpires map NULL explicitly.
                // A NULL in any other numeric or date column makes Convert throw, which ends the
                // read at that column.
                Id = Convert.ToInt64(iReader["id"]);
                PersonId = iReader["person_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["person_id"]);
                PersonType = (PeopleTypes)Convert.ToInt32(iReader["person_typ"]);
                PersonName = iReader["person_name"].ToString();
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Type = (EmailContentTypes)Convert.ToInt32(iReader["typ"]);
                EmailAddress = iReader["email"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                TimeCreated = Convert.ToDateTime(iReader["ttimestamp"]);
                TimeToBeSend = Convert.ToDateTime(iReader["ttimeSend"]);
                // A NULL send time becomes DateTime.MaxValue rather than the constructor's
                // DateTime.Now, so a missing time can be told apart from a real one.
                TimeSent = iReader["ttimeSent"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["ttimeSent"]);
                TimeContentExpires = iReader["ttimeExpires"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["ttimeExpires"]);
                ObjData = iReader["objData"].ToString();
                RefId = iReader["ref_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["ref_id"]);
                RefType = (ReferenceTypes)Convert.ToInt32(iReader["ref_typ"]);
                UserId = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);
                UserName = iReader["user_name"].ToString();
                NetType = (NetworkType)Convert.ToInt16(iReader["net_typ"]);
                MaxNumViews = Convert.ToInt16(iReader["max_views"]);
                MailBody = iReader["body"].ToString();
                // Assigned through the MailFiles setter, which splits the pipe-joined column into
                // Files.
                MailFiles = iReader["filenames"].ToString();
                NumViewed = Convert.ToInt16(iReader["num_viewed"]);
                RefName = iReader["ref_name"].ToString();
                UserEmail = iReader["user_email"].ToString();
                Notes = iReader["notes"].ToString();
                ReplyBackTo = (EmailReplyBackTypes)Convert.ToInt16(iReader["replyBackTo"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("EmailTransaction.Parse", "BLUE", ex);
            }
        }

        /// <summary>
        /// An empty string yields a record with field defaults only. Malformed XML or a missing
        /// required element is logged, and the values parseXMLNode set before the failure are kept.
        /// </summary>
        public EmailTransaction(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(iXmlString);
                    parseXMLNode(xmldoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("EmailTransaction", "BLUE", ex);
            }
        }

        /// <summary>
        /// Unlike the string constructor, exceptions from parseXMLNode reach the caller.
        /// </summary>
        public EmailTransaction(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }


        /// <summary>
        /// Reads the layout ToXmlString writes. "o" must hold at least 13 comma values (indices 0
        /// to 12); a shorter list throws IndexOutOfRangeException. Index 13 (NetType), 14 and 15
        /// (view limit and count) and 16 (ReplyBackTo) are optional. Each failed TryParse writes 0
        /// into its target.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            // x holds the CompactType number that ToXmlString writes.
            int Comp = Convert.ToInt32(iNode.Attributes["x"].Value);

            string[] arr = iNode.Attributes["o"].Value.Split(new char[] { ',' });
            Int64.TryParse(arr[0], out Id);
            Int32.TryParse(arr[1], out PersonId);
            Int32 userType;
            Int32.TryParse(arr[2], out userType);
            PersonType = ((PeopleTypes)userType);
            Int32.TryParse(arr[3], out OrgId);
            Int32 emailTransactionType;
            Int32.TryParse(arr[4], out emailTransactionType);
            Type = ((EmailContentTypes)emailTransactionType);
            Int32 statusType;
            Int32.TryParse(arr[5], out statusType);
            Status = ((StatusType)statusType);

            // Dates arrive as tick counts. An unparsable value leaves 0 ticks, which is
            // DateTime.MinValue.
            Int64 TimePostedLong;
            Int64.TryParse(arr[6], out TimePostedLong);
            TimeCreated = new DateTime(TimePostedLong);

            Int64 TimeToBeSendLong;
            Int64.TryParse(arr[7], out TimeToBeSendLong);
            TimeToBeSend = new DateTime(TimeToBeSendLong);

            Int64 TimeSentLong;
            Int64.TryParse(arr[8], out TimeSentLong);
            TimeSent = new DateTime(TimeSentLong);

            Int64 TimeContentExpiresLong;
            Int64.TryParse(arr[9], out TimeContentExpiresLong);
            TimeContentExpires = new DateTime(TimeContentExpiresLong);

            Int32.TryParse(arr[10], out RefId);
            Int32 refType;
            Int32.TryParse(arr[11], out refType);
            RefType = ((ReferenceTypes)refType);
            Int32.TryParse(arr[12], out UserId);
            if (arr.Length > 13)
            {
                Int32 net;
                Int32.TryParse(arr[13], out net);
                NetType = ((NetworkType)net);
            }
            // Index 15 is read together with 14, so a list that carries MaxNumViews must also
            // carry NumViewed.
            if (arr.Length > 14)
            {
                Int16.TryParse(arr[14], out MaxNumViews);
                Int16.TryParse(arr[15], out NumViewed);
            }
            if (arr.Length > 16)
            {
                Int32 replyBackType;
                Int32.TryParse(arr[16], out replyBackType);
                ReplyBackTo = ((EmailReplyBackTypes)replyBackType);
            }

            // Elements a to f are required; a missing one throws NullReferenceException. InnerText
            // already resolves the character entities that HtmlEncode writes.
            PersonName = iNode["a"].InnerText;
            EmailAddress = iNode["b"].InnerText;
            ObjData = iNode["c"].InnerText;
            UserName = iNode["d"].InnerText;
            MailBody = iNode["e"].InnerText;
            MailFiles = iNode["f"].InnerText;

            // r, u and n are optional; when absent, RefName, UserEmail and Notes keep their
            // defaults.
            if (iNode["r"] != null)
                RefName = iNode["r"].InnerText;
            if (iNode["u"] != null)
                UserEmail = iNode["u"].InnerText;
            if (iNode["n"] != null)
                Notes = iNode["n"].InnerText;
        }

        /// <summary>
        /// Writes 17 "o" values in the order parseXMLNode reads them: Id, PersonId, PersonType,
        /// OrgId, Type, Status, four tick counts, RefId, RefType, UserId, NetType, MaxNumViews,
        /// NumViewed, ReplyBackTo. For example, Id 42 and PersonId 7 start o='42,7,'. Text fields
        /// are HTML-encoded so characters like &lt; and &amp; in MailBody do not end elements
        /// early. On an exception, the error is logged and the partial string built so far is
        /// returned.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xmlstr = new StringBuilder();
            try
            {
                xmlstr.Append("<et x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + ",");
                xmlstr.Append(PersonId.ToString() + "," + ((Int16)PersonType).ToString() + ",");
                xmlstr.Append(OrgId.ToString() + "," + ((Int16)Type).ToString() + ",");
                xmlstr.Append(((Int16)Status).ToString() + "," + TimeCreated.Ticks.ToString() + ",");
                xmlstr.Append(TimeToBeSend.Ticks.ToString() + "," + TimeSent.Ticks.ToString() + ",");
                xmlstr.Append(TimeContentExpires.Ticks.ToString() + "," + RefId.ToString() + ",");
                xmlstr.Append(((Int16)RefType).ToString() + "," + UserId.ToString() + ",");
                xmlstr.Append(((int)NetType).ToString() + ",");
                xmlstr.Append(MaxNumViews.ToString() + "," + NumViewed.ToString());
                xmlstr.Append("," + ((Int16)ReplyBackTo).ToString() + "'>");
                xmlstr.Append("<a>" + System.Web.HttpUtility.HtmlEncode(PersonName) + "</a>");
                xmlstr.Append("<b>" + System.Web.HttpUtility.HtmlEncode(EmailAddress) + "</b>");
                xmlstr.Append("<c>" + System.Web.HttpUtility.HtmlEncode(ObjData) + "</c>");
                xmlstr.Append("<d>" + System.Web.HttpUtility.HtmlEncode(UserName) + "</d>");
                xmlstr.Append("<e>" + System.Web.HttpUtility.HtmlEncode(MailBody) + "</e>");
                xmlstr.Append("<f>" + System.Web.HttpUtility.HtmlEncode(MailFiles) + "</f>");                
                xmlstr.Append("<r>" + System.Web.HttpUtility.HtmlEncode(RefName) + "</r>");
                xmlstr.Append("<u>" + System.Web.HttpUtility.HtmlEncode(UserEmail) + "</u>");
                xmlstr.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Notes) + "</n>");
                xmlstr.Append("</et>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("EmailTransaction.ToXmlString", "BLUE", ex);
            }

            return xmlstr.ToString();
        }

        /// <summary>
        /// Two lines: sender to recipient, then the reference type, id and name.
        /// </summary>
        public override string ToString()
        {
            return UserEmail + " -> " + EmailAddress + "\n" +
                    RefType.ToString() + ": " + RefId.ToString() + " - " + RefName;
        }
    }
}
