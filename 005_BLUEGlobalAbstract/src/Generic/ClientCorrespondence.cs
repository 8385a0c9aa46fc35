/*
 * Holds one patient correspondence record and moves it between three forms: a SQL row read through
 * SqlDataReader, a compact XML string, and JSON through the short JsonProperty keys. The string
 * and XmlNode constructors both hand off to parseXmlNode, which reads exactly the layout
 * ToXmlString writes, so the two must change together. The numeric fields travel as one
 * comma-separated attribute in fixed positions, and the text fields as HTML-encoded child
 * elements. The reader and string constructors catch and log any failure, which can leave a partly
 * filled object, while the XmlNode constructor lets exceptions reach its caller.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract.Generic
{
    /// <summary>
    /// A patient's e-mail to the practice, with the patient's and the addressed user's details,
    /// waiting for a staff reply. Type is the kind of correspondence, stored as a number.
    /// </summary>
    public class ClientCorrespondence : ClassBase
    {
        /// <summary>
        /// The JSON keys are fixed short names that do not follow the field names, so renaming a
        /// field keeps its key. Changing a key changes what Newtonsoft.Json writes and expects for
        /// that field.
        /// </summary>
        [JsonProperty("_cc1")]
        public int ClientId;
        [JsonProperty("_cc2")]
        public int MainUserId;
        [JsonProperty("_cc3")]
        public int MainOrgId;
        [JsonProperty("_cc4")]
        public int MainOffId;
        [JsonProperty("_cc5")]
        public int UserId;
        [JsonProperty("_cc6")]
        public int UserOffId;
        [JsonProperty("_cc7")]
        public int UserOrgId;
        [JsonProperty("_cc8")]
        public int Type;
        /// <summary>
        /// MinValue stands for no date of birth. A NULL client_dob column and a zero tick count in
        /// the XML both produce it.
        /// </summary>
        [JsonProperty("_cc9")]
        public DateTime ClientDOB = DateTime.MinValue;
        [JsonProperty("_cc10")]
        public string ClientFullName = string.Empty;
        [JsonProperty("_cc11")]
        public string ClientZipCode = string.Empty;
        [JsonProperty("_cc12")]
        public string ClientContact = string.Empty;
        [JsonProperty("_cc13")]
        public string ClientEmail = string.Empty;
        [JsonProperty("_cc14")]
        public string UserFullName = string.Empty;
        [JsonProperty("_cc15")]
        public string UserEmail = string.Empty;
        [JsonProperty("_cc16")]
        public string UserPassword = string.Empty;
        [JsonProperty("_cc17")]
        public string UserContacts = string.Empty;
        [JsonProperty("_cc18")]
        public string UserWebsite = string.Empty;
        [JsonProperty("_cc19")]
        public string UserAddressDB = string.Empty;
        [JsonProperty("_cc20")]
        public string Obj1 = string.Empty;
        [JsonProperty("_cc21")]
        public string Obj2 = string.Empty;
        [JsonProperty("_cc22")]
        public string Attachments1 = string.Empty;
        [JsonProperty("_cc23")]
        public string Attachments2 = string.Empty;
        [JsonProperty("_cc24")]
        public string Note1 = string.Empty;
        [JsonProperty("_cc25")]
        public string Note2 = string.Empty;
        [JsonProperty("_cc26")]
        public string Options = string.Empty;

        public ClientCorrespondence()
        {
        }

        /// <summary>
        /// Reads the columns that ClientCorrespondenceSave stores; a failure is logged.
        /// </summary>
        public ClientCorrespondence(SqlDataReader iReader)
        {
            // Fields are filled in order, so a failing column stops the read partway. A column can
            // fail by having a missing name, or by holding NULL in an integer column, which
            // Convert.ToInt32 rejects. Fields read before it keep their values and the rest keep
            // their defaults, and the exception is only logged.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                MainUserId = Convert.ToInt32(iReader["mainUser_id"]);
                MainOrgId = Convert.ToInt32(iReader["mainOrg_id"]);
                MainOffId = Convert.ToInt32(iReader["mainOff_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                UserOffId = Convert.ToInt32(iReader["userOff_id"]);
                UserOrgId = Convert.ToInt32(iReader["userOrg_id"]);
                Type = Convert.ToInt32(iReader["typ"]);
                ClientDOB = iReader["client_dob"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["client_dob"]);
                // A NULL text column becomes "" because DBNull.ToString returns the empty string,
                // so the text fields are never null after a full read.
                ClientFullName = iReader["client_name"].ToString();
                ClientZipCode = iReader["client_zip"].ToString();
                ClientContact = iReader["client_contact"].ToString();
                ClientEmail = iReader["client_email"].ToString();
                UserFullName = iReader["user_name"].ToString();
                UserEmail = iReader["user_email"].ToString();
                UserPassword = iReader["user_pass"].ToString();
                UserContacts = iReader["user_contacts"].ToString();
                UserWebsite = iReader["user_website"].ToString();
                UserAddressDB = iReader["user_address"].ToString();
                Obj1 = iReader["obj1"].ToString();
                Obj2 = iReader["obj2"].ToString();
                Attachments1 = iReader["attach1"].ToString();
                Attachments2 = iReader["attach2"].ToString();
                Note1 = iReader["notes1"].ToString();
                Note2 = iReader["notes2"].ToString();
                Options = iReader["client_pref"].ToString();
            }
            catch (Exception ex)
            {
                Logger.Write("ClientCorrespondence.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure is
        /// logged.
        /// </summary>
        public ClientCorrespondence(string iXmlString)
        {
            try
            {
                // A null or empty string counts as no data: nothing is parsed and every field
                // keeps its default.
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    parseXmlNode(doc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("ClientCorrespondence", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one has no try/catch, so a missing attribute or
        /// element surfaces as an exception in the caller.
        /// </summary>
        public ClientCorrespondence(XmlNode iXmlNode)
        {
            parseXmlNode(iXmlNode);
        }

        private void parseXmlNode(XmlNode iNode)
        {
            // The "o" attribute holds eleven values in the order ToXmlString writes them: id,
            // status, client, main user, main org, main office, user, user office, user org, type
            // and date-of-birth ticks. Fewer than eleven values throws IndexOutOfRangeException,
            // and a missing attribute throws NullReferenceException.
            string[] v = iNode.Attributes["o"].Value.Split(',');
            short status;
            long dob;
            // TryParse sets its target to 0 when a value does not parse, so a malformed number
            // silently becomes 0 instead of keeping the previous value.
            Int32.TryParse(v[0], out Id);
            // Status is written as a short, so it is read back through Int16 before the cast to
            // StatusType.
            Int16.TryParse(v[1], out status);
            Status = (StatusType)status;
            Int32.TryParse(v[2], out ClientId);
            Int32.TryParse(v[3], out MainUserId);
            Int32.TryParse(v[4], out MainOrgId);
            Int32.TryParse(v[5], out MainOffId);
            Int32.TryParse(v[6], out UserId);
            Int32.TryParse(v[7], out UserOffId);
            Int32.TryParse(v[8], out UserOrgId);
            Int32.TryParse(v[9], out Type);
            Int64.TryParse(v[10], out dob);
            // The date is stored as ticks. A default date writes 0, and new DateTime(0) equals
            // DateTime.MinValue, so the no-date case round-trips. The DateTimeKind is not part of
            // the ticks and comes back as Unspecified.
            ClientDOB = new DateTime(dob);
            // Each text field comes from a child element found by name. A missing element makes
            // the indexer return null, and InnerText then throws.
            ClientFullName = HttpUtility.HtmlDecode(iNode["cn"].InnerText);
            ClientZipCode = HttpUtility.HtmlDecode(iNode["cz"].InnerText);
            // The contact element shares the name "cc" with the root element. This does no harm
            // because the indexer searches only the node's own child elements.
            ClientContact = HttpUtility.HtmlDecode(iNode["cc"].InnerText);
            ClientEmail = HttpUtility.HtmlDecode(iNode["ce"].InnerText);
            UserFullName = HttpUtility.HtmlDecode(iNode["un"].InnerText);
            UserEmail = HttpUtility.HtmlDecode(iNode["ue"].InnerText);
            UserPassword = HttpUtility.HtmlDecode(iNode["up"].InnerText);
            UserContacts = HttpUtility.HtmlDecode(iNode["uc"].InnerText);
            UserWebsite = HttpUtility.HtmlDecode(iNode["uw"].InnerText);
            UserAddressDB = HttpUtility.HtmlDecode(iNode["ua"].InnerText);
            Obj1 = HttpUtility.HtmlDecode(iNode["o1"].InnerText);
            Obj2 = HttpUtility.HtmlDecode(iNode["o2"].InnerText);
            Attachments1 = HttpUtility.HtmlDecode(iNode["a1"].InnerText);
            Attachments2 = HttpUtility.HtmlDecode(iNode["a2"].InnerText);
            Note1 = HttpUtility.HtmlDecode(iNode["n1"].InnerText);
            Note2 = HttpUtility.HtmlDecode(iNode["n2"].InnerText);
            Options = HttpUtility.HtmlDecode(iNode["op"].InnerText);
        }

        public override string ToXmlString()
        {
            StringBuilder xml = new StringBuilder();
            // The values here must stay in step with the indices in parseXmlNode, and inserting
            // one in the middle shifts every later index. For example, Id 12 with ClientId 5 and
            // no date of birth writes "12,<status>,5,…" with 0 as the last value.
            xml.Append("<cc o='" + Id + "," + (short)Status + "," + ClientId + "," + MainUserId + "," + MainOrgId + "," + MainOffId + "," + UserId + "," + UserOffId + "," + UserOrgId + "," + Type + "," + ClientDOB.Ticks + "'>");
            // Text is HTML-encoded so characters such as < and & cannot break the element
            // structure; parseXmlNode decodes it again.
            xml.Append("<cn>" + HttpUtility.HtmlEncode(ClientFullName) + "</cn>");
            xml.Append("<cz>" + HttpUtility.HtmlEncode(ClientZipCode) + "</cz>");
            xml.Append("<cc>" + HttpUtility.HtmlEncode(ClientContact) + "</cc>");
            xml.Append("<ce>" + HttpUtility.HtmlEncode(ClientEmail) + "</ce>");
            xml.Append("<un>" + HttpUtility.HtmlEncode(UserFullName) + "</un>");
            xml.Append("<ue>" + HttpUtility.HtmlEncode(UserEmail) + "</ue>");
            xml.Append("<up>" + HttpUtility.HtmlEncode(UserPassword) + "</up>");
            xml.Append("<uc>" + HttpUtility.HtmlEncode(UserContacts) + "</uc>");
            xml.Append("<uw>" + HttpUtility.HtmlEncode(UserWebsite) + "</uw>");
            xml.Append("<ua>" + HttpUtility.HtmlEncode(UserAddressDB) + "</ua>");
            xml.Append("<o1>" + HttpUtility.HtmlEncode(Obj1) + "</o1>");
            xml.Append("<o2>" + HttpUtility.HtmlEncode(Obj2) + "</o2>");
            xml.Append("<a1>" + HttpUtility.HtmlEncode(Attachments1) + "</a1>");
            xml.Append("<a2>" + HttpUtility.HtmlEncode(Attachments2) + "</a2>");
            xml.Append("<n1>" + HttpUtility.HtmlEncode(Note1) + "</n1>");
            xml.Append("<n2>" + HttpUtility.HtmlEncode(Note2) + "</n2>");
            xml.Append("<op>" + HttpUtility.HtmlEncode(Options) + "</op>");
            xml.Append("</cc>");
            return xml.ToString();
        }
    }
}
