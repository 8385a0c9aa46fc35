/*
 * Holds one telephone area code record with its region, subregion, country, description and
 * timezone text. The record can be built from a database row, from a compact XML element, or
 * through JSON using the short property keys. The row constructor copies columns straight into the
 * fields, while both XML constructors go through parseXMLNode, which reads the same element names
 * that ToXmlString writes. The static helpers take a phone number through CleanPhoneNumber first,
 * then either take its area code or format it with a digit mask. Failures while building or
 * writing are logged, not thrown, and any field not yet assigned keeps its empty-string default.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public class AreaCode : ClassBase
    {
        [JsonProperty("_ac1")]
        public string Code = "";
        [JsonProperty("_ac2")]
        public string Region = "";
        [JsonProperty("_ac3")]
        public string SubRegion = "";
        [JsonProperty("_ac4")]
        public string Country = "";
        [JsonProperty("_ac5")]
        public string Description = "";
        [JsonProperty("_ac6")]
        public string TimezoneInfo = "";

        public AreaCode()
        {
        }

        /// <summary>
        /// Columns are copied in order, so if one is missing or fails to convert, the later fields
        /// stay empty and the error is logged.
        /// </summary>
        public AreaCode(SqlDataReader iReader)
        {
            try
            {
                Code = iReader["code"].ToString();
                Region = iReader["region"].ToString();
                SubRegion = iReader["subregion"].ToString();
                Country = iReader["country"].ToString();
                Description = iReader["dsc"].ToString();
                TimezoneInfo = iReader["timezone"].ToString();
            }
            catch (Exception iEx)
            {
                Logger.Write("AreaCode.Parse", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// An empty string leaves every field empty, and malformed XML is logged rather than
        /// thrown.
        /// </summary>
        public AreaCode(string iXmlString, XmlStringTypes iType)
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
                Logger.Write("AreaCode", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a missing child element throws straight to the
        /// caller.
        /// </summary>
        public AreaCode(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only type value 0 fills the fields, and any other type leaves the object at its
            // defaults. A missing child makes iNode[...] return null, so reading InnerText throws.
            if (iType == 0)
            {
                Code = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                Region = HttpUtility.HtmlDecode(iNode["r"].InnerText);
                SubRegion = HttpUtility.HtmlDecode(iNode["s"].InnerText);
                Country = HttpUtility.HtmlDecode(iNode["z"].InnerText);
                Description = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                TimezoneInfo = HttpUtility.HtmlDecode(iNode["t"].InnerText);
            }
        }

        /// <summary>
        /// The element names match parseXMLNode, so the output can be read back. The o attribute is
        /// always written empty and iCompactType does not change the output. HtmlEncode keeps
        /// characters such as &lt; and &amp; from breaking the markup.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStr = new StringBuilder();
            try
            {
                lStr.Append("<ac o=''>");
                lStr.Append("<c>" + HttpUtility.HtmlEncode(Code) + "</c>");
                lStr.Append("<r>" + HttpUtility.HtmlEncode(Region) + "</r>");
                lStr.Append("<s>" + HttpUtility.HtmlEncode(SubRegion) + "</s>");
                lStr.Append("<z>" + HttpUtility.HtmlEncode(Country) + "</z>");
                lStr.Append("<d>" + HttpUtility.HtmlEncode(Description) + "</d>");
                lStr.Append("<t>" + HttpUtility.HtmlEncode(TimezoneInfo) + "</t>");
                lStr.Append("</ac>");
            }
            catch (Exception iEx)
            {
                Logger.Write("AreaCode.ToXmlString", "BLUE", iEx, EventLogEntryType.Error);
            }
            return lStr.ToString();
        }

        /// <summary>
        /// Only spaces, plus signs, dots, dashes and parentheses are removed, and every other
        /// character is kept. For example, "+1 (555) 123-4567" becomes "15551234567". A null
        /// argument throws on the first Replace.
        /// </summary>
        public static string CleanPhoneNumber(string iPhoneNumber)
        {
            iPhoneNumber = iPhoneNumber.Replace(" ", "");
            iPhoneNumber = iPhoneNumber.Replace("+", "");
            iPhoneNumber = iPhoneNumber.Replace(".", "");
            iPhoneNumber = iPhoneNumber.Replace("-", "");
            iPhoneNumber = iPhoneNumber.Replace("(", "");
            iPhoneNumber = iPhoneNumber.Replace(")", "");
            return iPhoneNumber;
        }

        /// <summary>
        /// At most one leading "1" is dropped, and then up to three characters are kept. For
        /// example, "1 (555) 123" is cleaned to "1555123", becomes "555123", and gives "555". "12"
        /// gives "2", and empty input gives "".
        /// </summary>
        public static string GetAreaCode(string iPhoneNumber)
        {
            iPhoneNumber = CleanPhoneNumber(iPhoneNumber);
            if (iPhoneNumber.Length > 0)
            {
                if (iPhoneNumber.Substring(0, 1) == "1")
                {
                    iPhoneNumber = iPhoneNumber.Remove(0, 1);
                }
                if (iPhoneNumber.Length > 2)
                {
                    return iPhoneNumber.Substring(0, 3);
                }
                return iPhoneNumber;
            }
            return "";
        }

        public static string FormatPhoneNumber(string iPhoneNumber)
        {
            iPhoneNumber = CleanPhoneNumber(iPhoneNumber);
            // If parsing fails (letters left over, or too many digits for a long), num stays 0.
            long.TryParse(iPhoneNumber, out var num);
            // Digits fill the placeholders from the right, so 15551234567 gives "1 (555) 123-4567"
            // and 5551234567 gives " (555) 123-4567" with the leading placeholder left out.
            return $"{num:# (###) ###-####}";
        }

        /// <summary>
        /// Country is appended first and the other parts are inserted in front, so SubRegion "A",
        /// Region "B" and Country "C" give "A, B, C". An empty part is skipped.
        /// </summary>
        public string ToStringFull()
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (Country.Length > 0)
            {
                stringBuilder.Append(Country);
            }
            if (Region.Length > 0)
            {
                stringBuilder.Insert(0, Region + ", ");
            }
            if (SubRegion.Length > 0)
            {
                stringBuilder.Insert(0, SubRegion + ", ");
            }
            return stringBuilder.ToString();
        }

        public override string ToString()
        {
            return Country;
        }
    }
}
