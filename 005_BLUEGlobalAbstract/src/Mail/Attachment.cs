using System;
using System.Net.Mime;
using System.Text;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// One MIME part of a message: an attachment, or an alternate view such as the HTML text.
    /// </summary>
    public class Attachment : ClassBase
    {
        public Encoding Encoding = Encoding.UTF8;
        public HeaderDictionary Headers = new HeaderDictionary();
        public string Filename = string.Empty;
        public string Body = string.Empty;
        private string _rawHeaders = string.Empty;
        private bool _bodyIsBase64;

        /// <summary>
        /// The part's header lines; setting them fills Headers and Filename.
        /// </summary>
        public string RawHeaders
        {
            get { return _rawHeaders; }
            set
            {
                _rawHeaders = value ?? string.Empty;
                Headers = HeaderDictionary.Parse(_rawHeaders);
                HeaderValue header;
                Filename = Headers.TryGetValue("Content-Disposition", out header) ? header["filename"] : string.Empty;
                if (Filename.Length == 0 && Headers.TryGetValue("Content-Type", out header))
                {
                    Filename = header["name"];
                }
            }
        }

        /// <summary>
        /// The Content-Type header, text/plain when it is missing or unreadable.
        /// </summary>
        public ContentType ContentType
        {
            get
            {
                HeaderValue header;
                try
                {
                    if (Headers.TryGetValue("Content-Type", out header))
                    {
                        return new ContentType(header.RawValue);
                    }
                }
                catch (FormatException)
                {
                }
                return new ContentType("text/plain");
            }
        }

        public string ContentTransferEncoding
        {
            get
            {
                HeaderValue header;
                return Headers.TryGetValue("Content-Transfer-Encoding", out header) ? header.Value : string.Empty;
            }
        }

        /// <summary>
        /// A part that its headers call an attachment, or that carries a file name.
        /// </summary>
        public bool IsAttachment
        {
            get
            {
                HeaderValue header;
                return (Headers.TryGetValue("Content-Disposition", out header) && Utilities.Is(header.Value, "attachment"))
                    || Filename.Length > 0;
            }
        }

        /// <summary>
        /// Keeps the part's content. Quoted-printable text is decoded, and so is base64 text of a
        /// text/* part; base64 of any other part stays as it is for GetData.
        /// </summary>
        public void SetBody(string iValue)
        {
            _bodyIsBase64 = false;
            if (Utilities.Is(ContentTransferEncoding, "quoted-printable"))
            {
                Body = Utilities.DecodeQuotedPrintable(iValue, Encoding);
            }
            else if (Utilities.Is(ContentTransferEncoding, "base64") && ContentType.MediaType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                Body = Utilities.DecodeBase64(iValue, Encoding);
            }
            else
            {
                Body = iValue;
                _bodyIsBase64 = Utilities.Is(ContentTransferEncoding, "base64");
            }
        }

        /// <summary>
        /// The part's bytes: content kept in base64 decoded, any other in the part's encoding.
        /// </summary>
        public byte[] GetData()
        {
            string body = Body;
            if (_bodyIsBase64 && Utilities.IsValidBase64String(ref body, false))
            {
                return Convert.FromBase64String(body);
            }
            return Encoding.GetBytes(Body ?? string.Empty);
        }
    }

    /// <summary>
    /// The alternate views of a message, such as its HTML text.
    /// </summary>
    public class AlternateViewCollection : System.Collections.ObjectModel.Collection<Attachment>
    {
    }
}
