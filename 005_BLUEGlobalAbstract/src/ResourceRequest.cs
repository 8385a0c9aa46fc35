/*
 * Describes a request for a resource file: its type, the organization, office and profile it
 * belongs to, the filename, and flags for thumbnail, forced name and saving on return. The request
 * also carries transfer settings and a sender and tag that exist only in memory or JSON. Its
 * constructors chain down to the nine-argument one, filling in defaults. ToXmlString and the
 * string constructor round-trip only the type, the three ids, the three flags and the filename.
 */
using System;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class ResourceRequest
    {
        [JsonProperty("_rr1")]
        public static readonly string DataFormat = "ResourceRequest";
        [JsonProperty("_rr2")]
        public static readonly string ListDataFormat = "ResourceRequestList";

        [JsonProperty("_rr3")]
        public ResourceType ResType;
        [JsonProperty("_rr4")]
        public int OrgId;
        [JsonProperty("_rr5")]
        public int OffId;
        [JsonProperty("_rr6")]
        public int ProfileId;
        [JsonProperty("_rr7")]
        public string Filename;
        [JsonProperty("_rr8")]
        public bool Thumbnail;
        [JsonProperty("_rr9")]
        public bool ForceName;
        [JsonProperty("_rr10")]
        public bool SaveReturn;
        [JsonProperty("_rr11")]
        public PriorityTypes Priority;
        /// <summary>
        /// Starts at 10000. It changes only through the constructors that take iInitBuffSize, and
        /// the XML form does not carry it.
        /// </summary>
        [JsonProperty("_rr12")]
        public int InitBuffSize = 10000;
        [JsonProperty("_rr13")]
        public MediaDirection MediaDir = MediaDirection.Rx;
        [JsonProperty("_rr14")]
        public IAsyncVMedia Sender;
        [JsonProperty("_rr15")]
        public ObjObj ObjObjTag;

        public System.ComponentModel.BackgroundWorker BackgroundWorker;

        public ResourceRequest() { }

        /// <summary>
        /// Sets org, office and profile to 0, and turns thumbnail and forced name off.
        /// </summary>
        public ResourceRequest(ResourceType iResourceType, string iFilename, bool iSaveReturn, int iInitBuffSize) :
            this(iResourceType, 0, 0, 0, iFilename, false, false, iSaveReturn, iInitBuffSize) { }

        /// <summary>
        /// Neither a thumbnail nor a forced name; the file is saved on return.
        /// </summary>
        public ResourceRequest(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename)
            : this(iResourceType, iOrgId, iOffId, iProfileId, iFilename, false, false, true) { }

        /// <summary>
        /// Passes 10000 as the starting buffer size.
        /// </summary>
        public ResourceRequest(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename,
            bool iThumbnail, bool iForceName, bool iSaveReturn)
            : this(iResourceType, iOrgId, iOffId, iProfileId, iFilename, iThumbnail, iForceName, iSaveReturn, 10000) { }

        public ResourceRequest(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename,
            bool iThumbnail, bool iForceName, bool iSaveReturn, int iInitBuffSize)
        {
            ResType = iResourceType;
            OrgId = iOrgId;
            OffId = iOffId;
            ProfileId = iProfileId;
            Filename = iFilename;
            Thumbnail = iThumbnail;
            ForceName = iForceName;
            SaveReturn = iSaveReturn;
            InitBuffSize = iInitBuffSize;
        }

        /// <summary>
        /// Reads seven 'o' values in this order: type, org, office, profile, thumbnail, force name,
        /// save return. Flags are 0 or 1, and Convert.ToBoolean treats any non-zero value as true.
        /// A failed TryParse yields 0, which means false. InnerText undoes the escaping that
        /// ToXmlString applied. Fields not in the XML keep their defaults. There is no handler, so
        /// bad XML or fewer than seven values throws.
        /// </summary>
        public ResourceRequest(string iXmlString)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(iXmlString);
            XmlElement doxNode = doc.DocumentElement;
            int v = 0;
            string[] sv = doxNode.Attributes["o"].Value.Split(',');
            int.TryParse(sv[0], out v);
            ResType = (ResourceType)v;
            int.TryParse(sv[1], out OrgId);
            int.TryParse(sv[2], out OffId);
            int.TryParse(sv[3], out ProfileId);
            int.TryParse(sv[4], out v);
            Thumbnail = Convert.ToBoolean(v);
            int.TryParse(sv[5], out v);
            ForceName = Convert.ToBoolean(v);
            int.TryParse(sv[6], out v);
            SaveReturn = Convert.ToBoolean(v);
            Filename = doxNode["fn"].InnerText;
        }

        /// <summary>
        /// Example: a thumbnail request with save return for org 1, office 3 and profile 4 writes
        /// "&lt;rr o='T,1,3,4,1,0,1'&gt;&lt;fn&gt;name&lt;/fn&gt;&lt;/rr&gt;", where T is the
        /// resource type as an int. Priority and the fields after it are not written.
        /// </summary>
        public virtual string ToXmlString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("<rr o='{0},{1},{2},{3},{4},{5},{6}'>", ((int)ResType),
                    OrgId, OffId, ProfileId, Convert.ToInt32(Thumbnail), Convert.ToInt32(ForceName), Convert.ToInt32(SaveReturn)));
            sb.Append("<fn>");
            // The filename is escaped so that names containing '<' or '&' load back.
            sb.Append(System.Security.SecurityElement.Escape(Filename));
            sb.Append("</fn>");
            sb.Append("</rr>");
            return sb.ToString();
        }

        public override string ToString()
        {
            return Filename;
        }
    }
}
