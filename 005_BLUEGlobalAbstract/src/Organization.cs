/*
 * Describes an organization: its contact details, a Kilid value, web and Edulink licence flags,
 * and its offices. It converts to and from a SQL row, an XML element and JSON. The XML element's
 * 'x' attribute says how much was written: only the id and name, or also the details and the
 * offices in a 'z' child. Text fields are encrypted with Transform and the Ramz values before HTML
 * encoding, and decrypted after decoding on the way in. ProcessOrgList turns a byte payload whose
 * root holds one element per organization into a list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class Organization : ClassBase
    {
        [JsonProperty("_o1")]
        public string Name = "";
        [JsonProperty("_o2")]
        public string Address = "";
        [JsonProperty("_o3")]
        public string Email = "";
        [JsonProperty("_o4")]
        public string Contact = "";
        [JsonProperty("_o5")]
        public string Logo = "";
        /// <summary>
        /// Kept as plain text. KilidDB is the encrypted view that the database column and the XML
        /// 'k' element use.
        /// </summary>
        [JsonProperty("_o6")]
        public string Kilid = "";
        /// <summary>
        /// When Kilid is empty, the getter builds a default from the name and id but does not store
        /// it. Example: "Blue Sky Dental" with Id 7 becomes "BLUESKYD007"; "Ace" becomes "ACE00000"
        /// followed by the id digits. The setter decrypts its input into Kilid.
        /// </summary>
        [JsonProperty("_o7")]
        public string KilidDB
        {
            get
            {
                string kilid = Kilid;
                if (kilid == null || kilid.Length == 0)
                {
                    kilid = Name.Replace(" ", "").ToUpper();
                    if (kilid.Length > 8)
                        kilid = kilid.Substring(0, 8);
                    else
                        kilid = kilid.PadRight(8, '0');
                    // Pads to at least three digits and keeps only the last three. For example, Id
                    // 7 gives "007" and Id 12345 gives "345".
                    string xn = Id.ToString().PadLeft(3, '0');
                    xn = xn.Substring(xn.Length - 3);
                    kilid = kilid + xn;
                }
                return Transform.Encrypt(kilid, Ramz.dnaRamz, Ramz.rnaRamz);
            }
            set { Kilid = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
        }

        [JsonProperty("_o8")]
        public int NumWebLic = 0;
        [JsonProperty("_o9")]
        public bool ChairsideOnWeb = false;
        [JsonProperty("_o10")]
        public bool DocumentsOnWeb = false;
        [JsonProperty("_o11")]
        public bool CPTVOnWeb = false;
        [JsonProperty("_o12")]
        public bool RepotrsOnWeb = false;
        /// <summary>
        /// Packs the licence count and six flags as
        /// "count|chairside,documents,cptv,reports,messaging,edulink". For example, 5 licences with
        /// only chairside and CPTV on gives "5|1,0,1,0,0,0".
        /// </summary>
        [JsonProperty("_o13")]
        public string WebAccess
        {
            get
            {
                return NumWebLic.ToString() + "|" +
                    (ChairsideOnWeb ? 1 : 0).ToString() +
                    "," + (DocumentsOnWeb ? 1 : 0).ToString() +
                    "," + (CPTVOnWeb ? 1 : 0).ToString() +
                    "," + (RepotrsOnWeb ? 1 : 0).ToString() +
                    "," + (MessagingOnWeb ? 1 : 0).ToString() +
                    "," + (EdulinkOnWeb ? 1 : 0).ToString();
            }
            // Null or empty input changes nothing. A shorter flag list sets only the flags it has,
            // and the rest keep their current values. A non-numeric count makes int.Parse throw
            // before anything is assigned; the empty catch hides this, so no field changes.
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                try
                {
                    string[] ss = value.Split('|');
                    NumWebLic = int.Parse(ss[0]);
                    if (ss.Length > 1)
                    {
                        ss = ss[1].Split(',');
                        ChairsideOnWeb = ss[0] == "1";
                        if (ss.Length > 1)
                            DocumentsOnWeb = ss[1] == "1";
                        if (ss.Length > 2)
                            CPTVOnWeb = ss[2] == "1";
                        if (ss.Length > 3)
                            RepotrsOnWeb = ss[3] == "1";
                        if (ss.Length > 4)
                            MessagingOnWeb = ss[4] == "1";
                        if (ss.Length > 5)
                            EdulinkOnWeb = ss[5] == "1";
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Filled from the 'z' child only when the XML is of medium or full compaction. Parsing
        /// appends to this list; it never clears it.
        /// </summary>
        [JsonProperty("_o14")]
        public List<Office> Offices = new List<Office>();

        [JsonProperty("_o15")]
        public bool EdulinkOnWeb = false;
        [JsonProperty("_o16")]
        public bool MessagingOnWeb = false;
        [JsonProperty("_o17")]
        public int NumEdulinkLic = 0;
        [JsonProperty("_o18")]
        public bool Edulink = false;
        [JsonProperty("_o19")]
        public bool MessagingOnEdulink = false;
        /// <summary>
        /// Same layout as WebAccess, with a count and two flags. For example, 2 licences with
        /// Edulink on and messaging off gives "2|1,0".
        /// </summary>
        [JsonProperty("_o20")]
        public string EdulinkAccess
        {
            get
            {
                return NumEdulinkLic.ToString() + "|" +
                    (Edulink ? 1 : 0).ToString() +
                    "," + (MessagingOnEdulink ? 1 : 0).ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                try
                {
                    string[] ss = value.Split('|');
                    NumEdulinkLic = int.Parse(ss[0]);
                    if (ss.Length > 1)
                    {
                        ss = ss[1].Split(',');
                        Edulink = ss[0] == "1";
                        if (ss.Length > 1)
                            MessagingOnEdulink = ss[1] == "1";
                    }
                }
                catch { }
            }
        }

        public Organization() : base() { }

        public Organization(int iId, string iName)
        {
            Id = iId;
            Name = iName;
        }

        /// <summary>
        /// The kilid column holds the encrypted form, which the KilidDB setter decrypts. A missing
        /// column or a failed conversion is logged, and the fields read before it stay set.
        /// </summary>
        public Organization(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Name = iReader["n"].ToString();
                Address = iReader["a"].ToString();
                Email = iReader["e"].ToString();
                Contact = iReader["c"].ToString();
                Logo = iReader["l"].ToString();
                KilidDB = iReader["kilid"].ToString();
                WebAccess = iReader["web_access"].ToString();
                EdulinkAccess = iReader["edu_access"].ToString();
            }
            catch (System.Exception ex)
            {
                Logger.Write("Organization.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// On failure, the error is logged together with the XML text that failed.
        /// </summary>
        public Organization(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument docSource = new XmlDocument();
                    docSource.LoadXml(iXmlString);
                    parseXMLNode(docSource.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Organization", "BLUE", ex, EventLogEntryType.Error, iXmlString);
            }
        }

        /// <summary>
        /// This constructor has no handler. ProcessOrgList relies on that, because it catches the
        /// exception and skips the node.
        /// </summary>
        public Organization(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// 'x' holds the compaction as an int, and Id is the first value of 'o'. Name is always
        /// read. Any compaction other than Medium or Full stops after the name.
        /// </summary>
        void parseXMLNode(XmlNode iNode)
        {
            CompactType ct = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
            int.TryParse(iNode.Attributes["o"].Value.Split(',')[0], out Id);
            Name = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["n"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
            if (ct == CompactType.Medium || ct == CompactType.Full)
            {
                Address = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["a"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                Email = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["e"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                Contact = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["c"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                Logo = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["l"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                // 'k' already carries the encrypted Kilid, so it goes through the KilidDB setter
                // rather than through a second Decrypt.
                KilidDB = HttpUtility.HtmlDecode(iNode["k"].InnerText);
                // 'w' may be absent; if so, the web flags keep their defaults.
                if (iNode["w"] != null)
                    WebAccess = HttpUtility.HtmlDecode(iNode["w"].InnerText);
                // For Medium and Full, 'z' must exist, or this line throws. Each child is passed
                // to Office.
                foreach (XmlNode nd in iNode["z"].ChildNodes)
                {
                    Office off = new Office(nd);
                    Offices.Add(off);
                }
            }
        }

        /// <summary>
        /// Writes the element that parseXMLNode reads. Each text field is encrypted and then
        /// HTML-encoded, which is the reverse of the decode-then-decrypt order used when reading.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("<o x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "'>");
                sb.Append("<n>" + HttpUtility.HtmlEncode(Transform.Encrypt(Name, Ramz.dnaRamz, Ramz.rnaRamz)) + "</n>");
                if (iCompactType == CompactType.Medium || iCompactType == CompactType.Full)
                {
                    sb.Append("<a>" + HttpUtility.HtmlEncode(Transform.Encrypt(Address, Ramz.dnaRamz, Ramz.rnaRamz)) + "</a>");
                    sb.Append("<e>" + HttpUtility.HtmlEncode(Transform.Encrypt(Email, Ramz.dnaRamz, Ramz.rnaRamz)) + "</e>");
                    sb.Append("<c>" + HttpUtility.HtmlEncode(Transform.Encrypt(Contact, Ramz.dnaRamz, Ramz.rnaRamz)) + "</c>");
                    sb.Append("<l>" + HttpUtility.HtmlEncode(Transform.Encrypt(Logo, Ramz.dnaRamz, Ramz.rnaRamz)) + "</l>");
                    // KilidDB is already encrypted, so it is only HTML-encoded here.
                    sb.Append("<k>" + HttpUtility.HtmlEncode(KilidDB) + "</k>");
                    sb.Append("<w>" + HttpUtility.HtmlEncode(WebAccess) + "</w>");
                    sb.Append("<z>");
                    foreach (Office off in Offices)
                        sb.Append(off.ToXmlString());
                    sb.Append("</z>");
                }
                sb.Append("</o>");
            }
            catch (Exception ex)
            {
                Logger.Write("Organization.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null input returns null, not an empty list. Text that is not well-formed XML makes
        /// LoadXml throw to the caller. A child that fails to parse is dropped without notice, so
        /// the list can be shorter than the number of children.
        /// </summary>
        public static List<Organization> ProcessOrgList(byte[] iXmlData)
        {
            List<Organization> orgs = null;
            if (iXmlData != null)
            {
                string s = SocketPacket.FromByte(iXmlData);
                XmlDocument dx = new XmlDocument();
                dx.LoadXml(s);
                orgs = new List<Organization>();
                foreach (XmlNode dn in dx.DocumentElement.ChildNodes)
                {
                    try
                    {
                        Organization org = new Organization(dn);
                        orgs.Add(org);
                    }
                    catch (Exception) { }
                }
            }
            return orgs;
        }

        /// <summary>
        /// Shows the organization by its name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
