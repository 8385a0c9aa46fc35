/*
 * Describes a country by name and code along with its list of provinces. The object can be built
 * from a database row, from a compact XML element, or through JSON. A row fills only Id, Name and
 * Code and leaves Provinces empty. The XML form nests each province inside a ps element, and
 * parseXMLNode builds a Province for every child of ps. The writer includes provinces only for the
 * Medium and Full compact types, while parsing happens only for the Full string type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public class Country : ClassBase
    {
        [JsonProperty("_c1")]
        public string Name = "";
        [JsonProperty("_c2")]
        public string Code = "";
        [JsonProperty("_c3")]
        public List<Province> Provinces = new List<Province>();

        /// <summary>
        /// Only this constructor sets Status to Active, and the other constructors here do not set
        /// it.
        /// </summary>
        public Country()
        {
            Status = StatusType.Active;
        }

        public Country(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Name = iReader["name"].ToString();
                Code = iReader["code"].ToString();
            }
            catch (Exception iEx)
            {
                Logger.Write("Country.Parse", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public Country(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    var lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(lXmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception iEx)
            {
                Logger.Write("Country", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public Country(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Any type other than Full leaves the object at its defaults. Only the first
        /// comma-separated entry of o is used, as the Id. Each child of ps is passed to Province
        /// with the same type, and a missing ps, cn or ca element throws.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Full)
            {
                int.TryParse(iNode.Attributes["o"].Value.Split(',')[0], out Id);
                Name = HttpUtility.HtmlDecode(iNode["cn"].InnerText);
                Code = HttpUtility.HtmlDecode(iNode["ca"].InnerText);

                foreach (XmlNode childNode in iNode["ps"].ChildNodes)
                {
                    var province = new Province(childNode, iType);
                    Provinces.Add(province);
                }
            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStr = new StringBuilder();
            try
            {
                lStr.Append("<c o='" + Id.ToString() + "'>");
                lStr.Append("<cn>" + HttpUtility.HtmlEncode(Name) + "</cn>");
                lStr.Append("<ca>" + HttpUtility.HtmlEncode(Code) + "</ca>");
                lStr.Append("<ps>");

                // For the other compact types, an empty ps element is still written, so a reader
                // sees the same structure with zero provinces.
                if (iCompactType == CompactType.Medium || iCompactType == CompactType.Full)
                {
                    foreach (Province province in this.Provinces)
                    {
                        lStr.Append(province.ToXmlString());
                    }
                }

                lStr.Append("</ps>");
                lStr.Append("</c>");
            }
            catch (Exception iEx)
            {
                Logger.Write("Country.ToXmlString", "BLUE", iEx, EventLogEntryType.Error);
            }
            return lStr.ToString();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
