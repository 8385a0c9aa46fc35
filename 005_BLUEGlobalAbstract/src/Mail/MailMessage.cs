/*
 * Holds one mailbox message with its flags, addresses, headers, body and parts, and moves it
 * between four forms: a database row, a compact XML string, Internet message text and the
 * framework's System.Net.Mail.MailMessage. The row and XML constructors fill the plain fields
 * directly. They hand the packed columns to the AddressDB, ValueDB, AttachmentsDb and
 * AlternateViewDb setters, whose getters build the same packed XML for storing, with LoadDb,
 * ToAddresses and the part helpers doing the parsing. Save writes headers and then either a single
 * body or a multipart/mixed body, and the explicit operator builds a sendable framework message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// A message of an IMAP mailbox, with its flags, headers, body and MIME parts.
    /// </summary>
    public class MailMessage : ClassBase
    {
        /// <summary>
        /// Stored in the uid column and as the seventh value of ToXmlString's 'o' list.
        /// </summary>
        public int Uid;
        /// <summary>
        /// Each of these six flags is a bit column in storage and a "1" or "0" in ToXmlString's 'o'
        /// list.
        /// </summary>
        public bool Seen;
        public bool Flagged;
        public bool Answered;
        public bool Deleted;
        public bool Draft;
        public bool Recent;
        /// <summary>
        /// Save writes it as the From header and the operator uses it as From; null leaves both out
        /// and is stored as an empty s element.
        /// </summary>
        public MailAddress Sender;
        /// <summary>
        /// To, Cc and Bcc start empty rather than null, so Save, AddressDB and the operator
        /// enumerate them without null checks; Save writes no Bcc header, but Bcc is stored and
        /// copied by the operator.
        /// </summary>
        public MailAddressCollection To = new MailAddressCollection();
        public MailAddressCollection Cc = new MailAddressCollection();
        public MailAddressCollection Bcc = new MailAddressCollection();
        public string Subject = string.Empty;
        /// <summary>
        /// MinValue means no date, and Save then stamps the current time.
        /// </summary>
        public DateTime Date = DateTime.MinValue;
        public string MessageID = string.Empty;
        public string InReplyTo = string.Empty;
        public string References = string.Empty;
        /// <summary>
        /// Stored as its integer value; Save writes an Importance header only when it is not
        /// Normal.
        /// </summary>
        public MailPriority Importance = MailPriority.Normal;
        /// <summary>
        /// Null makes Save fall back to text/plain with utf-8 and makes the operator treat the body
        /// as plain text.
        /// </summary>
        public ContentType ContentType;
        public string ContentTransferEncoding = string.Empty;
        /// <summary>
        /// Written after the standard headers by Save and stored in ValueDB as "Key: RawValue"
        /// lines.
        /// </summary>
        public HeaderDictionary Headers = new HeaderDictionary();
        public string Body = string.Empty;
        public AlternateViewCollection AlternateViews = new AlternateViewCollection();
        public Collection<Attachment> Attachments = new Collection<Attachment>();

        /// <summary>
        /// The address of the account the message was read from.
        /// </summary>
        public string EmailAddress = string.Empty;

        /// <summary>
        /// OrgId through FromUserId are numeric columns and values two to six of the 'o' list,
        /// after Id.
        /// </summary>
        public int OrgId;
        public int SentOffId;
        public int SentUserId;
        public int FromClientId;
        public int FromUserId;

        /// <summary>
        /// The patients and users the message went to, as comma-separated ids.
        /// </summary>
        public string ToClientIdString = string.Empty;
        /// <summary>
        /// Same comma-separated form as ToClientIdString, for users.
        /// </summary>
        public string ToUserIdString = string.Empty;
        public string Folder = string.Empty;
        public bool Incoming;
        /// <summary>
        /// Keeps the stored has_attachments value, which can be true while Attachments is empty.
        /// </summary>
        private bool _hasAttachments;

        /// <summary>
        /// Set when the stored message had attachments, and true whenever it holds some.
        /// </summary>
        public bool HasAttachments
        {
            // Example: a row with has_attachments 1 and no parts still reports true, and setting
            // false has no effect while Attachments holds any part.
            get { return _hasAttachments || Attachments.Count > 0; }
            set { _hasAttachments = value; }
        }

        public MailMessage()
        {
        }

        /// <summary>
        /// Reads one stored message: the columns that MailMessageSave stores.
        /// </summary>
        public MailMessage(SqlDataReader iReader)
        {
            // Any failure, such as a missing column or a DBNull in a converted column, is logged
            // and swallowed, leaving the fields set so far and defaults for the rest.
            try
            {
                // Advances the reader by one row and reads only that row; with no row left every
                // field keeps its default.
                if (iReader.Read())
                {
                    Id = Convert.ToInt32(iReader["id"]);
                    OrgId = Convert.ToInt32(iReader["org_id"]);
                    SentOffId = Convert.ToInt32(iReader["sent_off_id"]);
                    SentUserId = Convert.ToInt32(iReader["sent_user_id"]);
                    ToClientIdString = iReader["to_client_id"].ToString();
                    ToUserIdString = iReader["to_user_id"].ToString();
                    FromClientId = Convert.ToInt32(iReader["from_client_id"]);
                    FromUserId = Convert.ToInt32(iReader["from_user_id"]);
                    Seen = Convert.ToBoolean(iReader["seen"]);
                    Flagged = Convert.ToBoolean(iReader["flagged"]);
                    Answered = Convert.ToBoolean(iReader["answered"]);
                    Deleted = Convert.ToBoolean(iReader["deleted"]);
                    Draft = Convert.ToBoolean(iReader["draft"]);
                    Recent = Convert.ToBoolean(iReader["recent"]);
                    EmailAddress = iReader["email_address"].ToString();
                    Folder = iReader["folder"].ToString();
                    Incoming = Convert.ToBoolean(iReader["incoming"]);
                    HasAttachments = Convert.ToBoolean(iReader["has_attachments"]);
                    Uid = Convert.ToInt32(iReader["uid"]);
                    MessageID = iReader["mid"].ToString();
                    // The four packed XML columns go through the property setters, which parse
                    // them into addresses, values, attachments and alternate views.
                    AddressDB = iReader["addressdb"].ToString();
                    ValueDB = iReader["valuedb"].ToString();
                    AttachmentsDb = iReader["attachmentsdb"].ToString();
                    AlternateViewDb = iReader["alternateviewdb"].ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Write("MailMessage.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString.
        /// </summary>
        public MailMessage(string iXmlString)
        {
            // Expects the XML of ToXmlString: malformed text throws XmlException, and a missing
            // 'o' attribute or child element throws NullReferenceException.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(iXmlString);
            XmlNode node = doc.DocumentElement;
            // The fifteen values follow ToXmlString's order, seven integers then eight flags;
            // fewer values throw IndexOutOfRangeException.
            string[] v = node.Attributes["o"].Value.Split(',');
            // A value that is not a number leaves the field at 0 instead of throwing.
            Int32.TryParse(v[0], out Id);
            Int32.TryParse(v[1], out OrgId);
            Int32.TryParse(v[2], out SentOffId);
            Int32.TryParse(v[3], out SentUserId);
            Int32.TryParse(v[4], out FromClientId);
            Int32.TryParse(v[5], out FromUserId);
            Int32.TryParse(v[6], out Uid);
            // Only "1" counts as true; "0" and anything else give false.
            Seen = v[7] == "1";
            Flagged = v[8] == "1";
            Answered = v[9] == "1";
            Deleted = v[10] == "1";
            Draft = v[11] == "1";
            Recent = v[12] == "1";
            Incoming = v[13] == "1";
            HasAttachments = v[14] == "1";
            // InnerText undoes the HtmlEncode of ToXmlString, so the packed XML of ad, vd, at and
            // av reaches the setters as markup again.
            ToClientIdString = node["tc"].InnerText;
            ToUserIdString = node["tu"].InnerText;
            EmailAddress = node["ea"].InnerText;
            Folder = node["f"].InnerText;
            MessageID = node["mid"].InnerText;
            AddressDB = node["ad"].InnerText;
            ValueDB = node["vd"].InnerText;
            AttachmentsDb = node["at"].InnerText;
            AlternateViewDb = node["av"].InnerText;
        }

        public override string ToXmlString()
        {
            Func<bool, string> bit = b => b ? "1" : "0";
            // Example: Id 12, OrgId 3, other ids 0, Uid 40, and only Seen and HasAttachments set
            // give o='12,3,0,0,0,0,40,1,0,0,0,0,0,0,1'. Text values are HTML-encoded, so their own
            // markup, the packed XML columns included, stays element text.
            return "<mm o='" + Id + "," + OrgId + "," + SentOffId + "," + SentUserId + "," + FromClientId + "," + FromUserId + "," + Uid + "," +
                bit(Seen) + "," + bit(Flagged) + "," + bit(Answered) + "," + bit(Deleted) + "," + bit(Draft) + "," + bit(Recent) + "," +
                bit(Incoming) + "," + bit(HasAttachments) + "'>" +
                "<tc>" + HttpUtility.HtmlEncode(ToClientIdString) + "</tc><tu>" + HttpUtility.HtmlEncode(ToUserIdString) + "</tu>" +
                "<ea>" + HttpUtility.HtmlEncode(EmailAddress) + "</ea><f>" + HttpUtility.HtmlEncode(Folder) + "</f>" +
                "<mid>" + HttpUtility.HtmlEncode(MessageID) + "</mid><ad>" + HttpUtility.HtmlEncode(AddressDB) + "</ad>" +
                "<vd>" + HttpUtility.HtmlEncode(ValueDB) + "</vd><at>" + HttpUtility.HtmlEncode(AttachmentsDb) + "</at>" +
                "<av>" + HttpUtility.HtmlEncode(AlternateViewDb) + "</av></mm>";
        }

        /// <summary>
        /// Sender, To, Cc and Bcc as stored: one XML element each holding the address list.
        /// </summary>
        public string AddressDB
        {
            get
            {
                // A collection's ToString joins its addresses with commas, the form ToAddresses
                // reads back; empty lists give empty elements.
                return "<a><s>" + HttpUtility.HtmlEncode(Sender != null ? Sender.ToString() : "") + "</s><t>" + HttpUtility.HtmlEncode(To.ToString()) +
                    "</t><c>" + HttpUtility.HtmlEncode(Cc.ToString()) + "</c><b>" + HttpUtility.HtmlEncode(Bcc.ToString()) + "</b></a>";
            }
            set
            {
                // Null or empty text leaves all four address fields unchanged.
                XmlNode node = LoadDb(value);
                if (node == null) return;
                // An empty s element means no sender; any other text must parse as an address, or
                // MailAddress throws FormatException.
                Sender = node["s"].InnerText.Length > 0 ? new MailAddress(node["s"].InnerText) : null;
                To = ToAddresses(node["t"].InnerText);
                Cc = ToAddresses(node["c"].InnerText);
                Bcc = ToAddresses(node["b"].InnerText);
            }
        }

        /// <summary>
        /// Subject, date, importance, content type, threading headers, the other headers and the
        /// body as stored.
        /// </summary>
        public string ValueDB
        {
            get
            {
                // Headers are flattened into CRLF-terminated "Key: RawValue" lines inside one h
                // element.
                StringBuilder headers = new StringBuilder();
                foreach (var header in Headers)
                {
                    headers.Append(header.Key + ": " + header.Value.RawValue + "\r\n");
                }
                // Date is kept as its Ticks, so the value comes back exactly but its DateTimeKind
                // does not, because the setter builds an Unspecified date.
                return "<v><s>" + HttpUtility.HtmlEncode(Subject) + "</s><d>" + Date.Ticks + "</d><i>" + (int)Importance + "</i><ct>" +
                    HttpUtility.HtmlEncode(ContentType != null ? ContentType.ToString() : "") + "</ct><te>" + HttpUtility.HtmlEncode(ContentTransferEncoding) +
                    "</te><ir>" + HttpUtility.HtmlEncode(InReplyTo) + "</ir><rf>" + HttpUtility.HtmlEncode(References) + "</rf><h>" +
                    HttpUtility.HtmlEncode(headers.ToString()) + "</h><b>" + HttpUtility.HtmlEncode(Body) + "</b></v>";
            }
            set
            {
                XmlNode node = LoadDb(value);
                // Null or empty text leaves every value field unchanged.
                if (node == null) return;
                long ticks;
                int importance;
                Subject = node["s"].InnerText;
                // Unparsable ticks leave 0, which gives DateTime.MinValue, the value Save treats
                // as no date.
                Int64.TryParse(node["d"].InnerText, out ticks);
                Date = new DateTime(ticks);
                Int32.TryParse(node["i"].InnerText, out importance);
                // A failed parse gives 0, which is MailPriority.Normal.
                Importance = (MailPriority)importance;
                // An empty ct element restores null, the getter's form for no content type.
                ContentType = node["ct"].InnerText.Length > 0 ? new ContentType(node["ct"].InnerText) : null;
                ContentTransferEncoding = node["te"].InnerText;
                InReplyTo = node["ir"].InnerText;
                References = node["rf"].InnerText;
                // The CRLF lines written by the getter go back through HeaderDictionary.Parse, and
                // the result replaces the old dictionary.
                Headers = HeaderDictionary.Parse(node["h"].InnerText);
                Body = node["b"].InnerText;
            }
        }

        /// <summary>
        /// The attachments as stored: each part's XML (see Attachment.ToXmlString).
        /// </summary>
        public string AttachmentsDb
        {
            // Example: two attachments give "<as>" + first part XML + second part XML + "</as>",
            // and none give "<as></as>".
            get { return PartsToDb(Attachments); }
            // Always replaces the list: null or empty text gives an empty collection instead of
            // keeping the old parts.
            set { Attachments = new Collection<Attachment>(PartsFromDb(value)); }
        }

        public string AlternateViewDb
        {
            get { return PartsToDb(AlternateViews); }
            set
            {
                // Starts a new collection, so views missing from the stored text are dropped.
                AlternateViews = new AlternateViewCollection();
                foreach (Attachment part in PartsFromDb(value)) AlternateViews.Add(part);
            }
        }

        private static string PartsToDb(IEnumerable<Attachment> iParts)
        {
            return "<as>" + string.Concat(iParts.Select(part => part.ToXmlString())) + "</as>";
        }

        private static List<Attachment> PartsFromDb(string iValue)
        {
            List<Attachment> parts = new List<Attachment>();
            XmlNode node = LoadDb(iValue);
            if (node != null)
            {
                // Each child element of the root becomes one part through ParseXmlNode, in
                // document order; null or empty text gives an empty list.
                foreach (XmlNode partNode in node.ChildNodes)
                {
                    Attachment part = new Attachment();
                    part.ParseXmlNode(partNode);
                    parts.Add(part);
                }
            }
            return parts;
        }

        private static XmlNode LoadDb(string iValue)
        {
            // Callers read null as nothing stored; non-empty text that is not well-formed XML
            // makes LoadXml throw XmlException.
            if (string.IsNullOrEmpty(iValue)) return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(iValue);
            return doc.DocumentElement;
        }

        private static MailAddressCollection ToAddresses(string iValue)
        {
            MailAddressCollection addresses = new MailAddressCollection();
            // Add with a string parses a comma-separated address list, the form the getter writes;
            // an empty string gives an empty collection.
            if (iValue.Length > 0) addresses.Add(iValue);
            return addresses;
        }

        /// <summary>
        /// Writes the message in Internet message format: its headers, then the body alone, or a
        /// multipart/mixed body with the text, the alternate views and the attachments in base64.
        /// </summary>
        public void Save(TextWriter iWriter)
        {
            DateTime date = Date == DateTime.MinValue ? DateTime.Now : Date;
            // The invariant culture keeps day and month names in English, and the zzz offset loses
            // its colon, so "+01:00" becomes "+0100".
            iWriter.WriteLine("Date: " + date.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + new DateTimeOffset(date).ToString("zzz").Replace(":", ""));
            if (Sender != null)
            {
                iWriter.WriteLine("From: " + Sender);
            }
            // Only non-empty lists are written, and Bcc gets no header here.
            WriteAddresses(iWriter, "To", To);
            WriteAddresses(iWriter, "Cc", Cc);
            iWriter.WriteLine("Subject: " + Subject);
            // The three threading headers are left out when empty.
            WriteHeader(iWriter, "Message-ID", MessageID);
            WriteHeader(iWriter, "In-Reply-To", InReplyTo);
            WriteHeader(iWriter, "References", References);
            if (Importance != MailPriority.Normal)
            {
                iWriter.WriteLine("Importance: " + Importance.ToString().ToLowerInvariant());
            }
            foreach (var header in Headers)
            {
                iWriter.WriteLine(header.Key + ": " + header.Value.RawValue);
            }
            iWriter.WriteLine("MIME-Version: 1.0");

            // With no views and no attachments the message is single-part: one Content-Type, the
            // optional transfer encoding, a blank line and the body.
            if (AlternateViews.Count == 0 && Attachments.Count == 0)
            {
                iWriter.WriteLine("Content-Type: " + (ContentType != null ? ContentType.ToString() : "text/plain; charset=utf-8"));
                WriteHeader(iWriter, "Content-Transfer-Encoding", ContentTransferEncoding);
                iWriter.WriteLine();
                iWriter.WriteLine(Body);
                return;
            }

            // Each call makes a new boundary from a GUID; since it already starts with "--=_",
            // every delimiter line begins "----=_".
            string boundary = "--=_" + Guid.NewGuid().ToString("N");
            iWriter.WriteLine("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"");
            iWriter.WriteLine();
            iWriter.WriteLine("--" + boundary);
            // The first part is always Body as UTF-8 plain text, whatever ContentType says.
            iWriter.WriteLine("Content-Type: text/plain; charset=utf-8");
            iWriter.WriteLine();
            iWriter.WriteLine(Body);
            // Alternate views are written as text under their own content type, with no transfer
            // encoding.
            foreach (Attachment part in AlternateViews)
            {
                iWriter.WriteLine("--" + boundary);
                iWriter.WriteLine("Content-Type: " + part.ContentType);
                iWriter.WriteLine();
                iWriter.WriteLine(part.Body);
            }
            foreach (Attachment part in Attachments)
            {
                iWriter.WriteLine("--" + boundary);
                // Attachments need a non-null ContentType; each is written with its media type and
                // file name, then as base64 with a line break every 76 characters.
                iWriter.WriteLine("Content-Type: " + part.ContentType.MediaType + "; name=\"" + part.Filename + "\"");
                iWriter.WriteLine("Content-Disposition: attachment; filename=\"" + part.Filename + "\"");
                iWriter.WriteLine("Content-Transfer-Encoding: base64");
                iWriter.WriteLine();
                iWriter.WriteLine(Convert.ToBase64String(part.GetData(), Base64FormattingOptions.InsertLineBreaks));
            }
            // The closing delimiter adds "--" after the boundary and ends the multipart body.
            iWriter.WriteLine("--" + boundary + "--");
        }

        private static void WriteAddresses(TextWriter iWriter, string iName, MailAddressCollection iAddresses)
        {
            // Null or empty lists write nothing, so no empty To or Cc header appears.
            if (iAddresses != null && iAddresses.Count > 0)
            {
                iWriter.WriteLine(iName + ": " + iAddresses);
            }
        }

        private static void WriteHeader(TextWriter iWriter, string iName, string iValue)
        {
            // Null or empty values write nothing, which makes every header passed here optional.
            if (!string.IsNullOrEmpty(iValue))
            {
                iWriter.WriteLine(iName + ": " + iValue);
            }
        }

        /// <summary>
        /// The message as the framework's MailMessage, for sending with SmtpClient.
        /// </summary>
        public static explicit operator System.Net.Mail.MailMessage(MailMessage iMessage)
        {
            // A null Body becomes empty, the body counts as HTML only when the media type is
            // text/html, and Importance maps directly onto Priority; without a sender, From stays
            // unset.
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage
            {
                Subject = iMessage.Subject,
                Body = iMessage.Body ?? string.Empty,
                IsBodyHtml = iMessage.ContentType != null && iMessage.ContentType.MediaType == "text/html",
                Priority = iMessage.Importance
            };
            if (iMessage.Sender != null)
            {
                mail.From = iMessage.Sender;
            }
            // Addresses are added one by one because the framework message's address collections
            // are get-only properties.
            foreach (MailAddress address in iMessage.To) mail.To.Add(address);
            foreach (MailAddress address in iMessage.Cc) mail.CC.Add(address);
            foreach (MailAddress address in iMessage.Bcc) mail.Bcc.Add(address);
            foreach (Attachment part in iMessage.AlternateViews)
            {
                // Each view becomes a framework AlternateView built from its text, with null text
                // taken as empty, and its content type.
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(part.Body ?? string.Empty, part.ContentType));
            }
            foreach (Attachment part in iMessage.Attachments)
            {
                // Each attachment gets a new MemoryStream over its data, named by Filename and
                // typed by its media type.
                mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(part.GetData()), part.Filename, part.ContentType.MediaType));
            }
            return mail;
        }
    }
}
