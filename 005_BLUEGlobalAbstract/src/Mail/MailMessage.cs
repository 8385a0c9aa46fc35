using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// A message of an IMAP mailbox, with its flags, headers, body and MIME parts.
    /// </summary>
    public class MailMessage : ClassBase
    {
        public int Uid;
        public bool Seen;
        public bool Flagged;
        public bool Answered;
        public bool Deleted;
        public bool Draft;
        public bool Recent;
        public MailAddress Sender;
        public MailAddressCollection To = new MailAddressCollection();
        public MailAddressCollection Cc = new MailAddressCollection();
        public MailAddressCollection Bcc = new MailAddressCollection();
        public string Subject = string.Empty;
        public DateTime Date = DateTime.MinValue;
        public string MessageID = string.Empty;
        public string InReplyTo = string.Empty;
        public string References = string.Empty;
        public MailPriority Importance = MailPriority.Normal;
        public ContentType ContentType;
        public string ContentTransferEncoding = string.Empty;
        public HeaderDictionary Headers = new HeaderDictionary();
        public string Body = string.Empty;
        public AlternateViewCollection AlternateViews = new AlternateViewCollection();
        public Collection<Attachment> Attachments = new Collection<Attachment>();

        /// <summary>
        /// The address of the account the message was read from.
        /// </summary>
        public string EmailAddress = string.Empty;

        /// <summary>
        /// Writes the message in Internet message format: its headers, then the body alone, or a
        /// multipart/mixed body with the text, the alternate views and the attachments in base64.
        /// </summary>
        public void Save(TextWriter iWriter)
        {
            DateTime date = Date == DateTime.MinValue ? DateTime.Now : Date;
            iWriter.WriteLine("Date: " + date.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + new DateTimeOffset(date).ToString("zzz").Replace(":", ""));
            if (Sender != null)
            {
                iWriter.WriteLine("From: " + Sender);
            }
            WriteAddresses(iWriter, "To", To);
            WriteAddresses(iWriter, "Cc", Cc);
            iWriter.WriteLine("Subject: " + Subject);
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

            if (AlternateViews.Count == 0 && Attachments.Count == 0)
            {
                iWriter.WriteLine("Content-Type: " + (ContentType != null ? ContentType.ToString() : "text/plain; charset=utf-8"));
                WriteHeader(iWriter, "Content-Transfer-Encoding", ContentTransferEncoding);
                iWriter.WriteLine();
                iWriter.WriteLine(Body);
                return;
            }

            string boundary = "--=_" + Guid.NewGuid().ToString("N");
            iWriter.WriteLine("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"");
            iWriter.WriteLine();
            iWriter.WriteLine("--" + boundary);
            iWriter.WriteLine("Content-Type: text/plain; charset=utf-8");
            iWriter.WriteLine();
            iWriter.WriteLine(Body);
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
                iWriter.WriteLine("Content-Type: " + part.ContentType.MediaType + "; name=\"" + part.Filename + "\"");
                iWriter.WriteLine("Content-Disposition: attachment; filename=\"" + part.Filename + "\"");
                iWriter.WriteLine("Content-Transfer-Encoding: base64");
                iWriter.WriteLine();
                iWriter.WriteLine(Convert.ToBase64String(part.GetData(), Base64FormattingOptions.InsertLineBreaks));
            }
            iWriter.WriteLine("--" + boundary + "--");
        }

        private static void WriteAddresses(TextWriter iWriter, string iName, MailAddressCollection iAddresses)
        {
            if (iAddresses != null && iAddresses.Count > 0)
            {
                iWriter.WriteLine(iName + ": " + iAddresses);
            }
        }

        private static void WriteHeader(TextWriter iWriter, string iName, string iValue)
        {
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
            foreach (MailAddress address in iMessage.To) mail.To.Add(address);
            foreach (MailAddress address in iMessage.Cc) mail.CC.Add(address);
            foreach (MailAddress address in iMessage.Bcc) mail.Bcc.Add(address);
            foreach (Attachment part in iMessage.AlternateViews)
            {
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(part.Body ?? string.Empty, part.ContentType));
            }
            foreach (Attachment part in iMessage.Attachments)
            {
                mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(part.GetData()), part.Filename, part.ContentType.MediaType));
            }
            return mail;
        }
    }
}
