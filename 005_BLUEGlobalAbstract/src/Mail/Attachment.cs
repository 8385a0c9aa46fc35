using System;
using System.Net.Mime;
using System.Text;
using System.Web;
using System.Xml;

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

        /// <summary>
        /// The name of the file that keeps the part's bytes, for a part not kept in the XML.
        /// </summary>
        public string FilenameDb = string.Empty;
        private string _rawHeaders = string.Empty;
        private bool _bodyIsBase64;

        public Attachment()
        {
        }

        /// <summary>
        /// Parses the string of ToXmlString.
        /// </summary>
        public Attachment(string iXmlString)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(iXmlString);
            ParseXmlNode(doc.DocumentElement);
        }

        internal void ParseXmlNode(XmlNode iNode)
        {
            Int32.TryParse(iNode.Attributes["o"].Value, out Id);
            RawHeaders = HttpUtility.HtmlDecode(iNode["h"].InnerText);
            FilenameDb = HttpUtility.HtmlDecode(iNode["fd"].InnerText);
            Body = HttpUtility.HtmlDecode(iNode["b"].InnerText);
            _bodyIsBase64 = Utilities.Is(ContentTransferEncoding, "base64") && !ContentType.MediaType.StartsWith("text/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The id, headers and file name, and the body where ShouldSaveBodyInXml says so.
        /// </summary>
        public override string ToXmlString()
        {
            return "<at o='" + Id + "'><h>" + HttpUtility.HtmlEncode(RawHeaders) + "</h><fd>" + HttpUtility.HtmlEncode(FilenameDb) +
                "</fd><b>" + (ShouldSaveBodyInXml() ? HttpUtility.HtmlEncode(Body) : string.Empty) + "</b></at>";
        }

        /// <summary>
        /// Text parts travel inside the message's XML; any other part gets a file of its own.
        /// </summary>
        public bool ShouldSaveBodyInXml()
        {
            return ContentType.MediaType.StartsWith("text/", StringComparison.OrdinalIgnoreCase);
        }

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
