/*
 * Holds a jurisdiction's name and code together with its country id. It is loaded from a SQL row
 * or from an OnlyC-format XML element, and ToXmlString writes it back as a "p" element with
 * o='id,countryId' and children n and abr. Missing or malformed ids in "o" are tolerated. A
 * missing n or abr element throws, unless the string constructor's catch logs it.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Global.Abstract {
    /// <summary>
    /// class for country jurisdiction e.g province
    /// </summary>
    public class Province : ClassBase {
        [JsonProperty("_p1")]
        public int CountryId = -1;
        [JsonProperty("_p2")]
        public string Name = "";
        [JsonProperty("_p3")]
        public string Code = "";

        /// <summary>
        /// Only this constructor sets Status to Active. The other constructors leave Status at the
        /// default from ClassBase.
        /// </summary>
        public Province() {
            Status = StatusType.Active;
        }

        /// <summary>
        /// A failure such as a missing column or a DBNull id is logged, and the later fields keep
        /// their defaults.
        /// </summary>
        public Province(SqlDataReader iReader) {
            try {
                Id = Convert.ToInt32(iReader["id"]);
                CountryId = Convert.ToInt32(iReader["country_id"]);
                Name = iReader["name"].ToString();
                Code = iReader["code"].ToString();
            }
            catch (Exception err) {
                Logger.Write("Province.Parse", "BLUE", err, EventLogEntryType.Error);
            }
        }

        public Province(string iXmlString, XmlStringTypes iType) {
            try {
                if (iXmlString != "") {
                    XmlDocument newDoc = new XmlDocument();
                    newDoc.LoadXml(iXmlString);
                    parseXMLNode(newDoc.DocumentElement,iType);
                }
            }
            catch (Exception err) {
                Logger.Write("Province", "BLUE", err, EventLogEntryType.Error);
            }
        }

        public Province(XmlNode iXmlNode, XmlStringTypes iType) {
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// The empty catch covers a missing "o" attribute or an id text without a comma. Id and
        /// CountryId then keep whatever was parsed before the failure, and n and abr are still
        /// read.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType) {
            if (iType == XmlStringTypes.OnlyC) {
                try {
                    string[] ids = iNode.Attributes["o"].Value.Split(',');
                    int.TryParse(ids[0], out Id);
                    int.TryParse(ids[1], out CountryId);
                }
                catch { }
                // Reverses the HtmlEncode used by ToXmlString. The "abr" element carries Code.
                Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                Code = HttpUtility.HtmlDecode(iNode["abr"].InnerText);
            }
        }

        /// <summary>
        /// Name and Code are HTML-encoded so that markup characters survive inside the element. On
        /// an exception it logs and returns the partial text.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType) {
            StringBuilder sb = new StringBuilder();
            try {
                sb.Append("<p o='" + Id.ToString() + "," +
                    CountryId.ToString() + "'>");
                sb.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");
                sb.Append("<abr>" + HttpUtility.HtmlEncode(Code) + "</abr>");
                sb.Append("</p>");
            }
            catch (Exception err) {
                Logger.Write("province.ToXmlString", "BLUE", err, EventLogEntryType.Error);
            }
            return sb.ToString();
        }

        public override string ToString() {
            return Name;
        }

    }// class Province

}
