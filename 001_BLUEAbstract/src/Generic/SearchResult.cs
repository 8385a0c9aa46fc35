/*
 * Holds one search hit: an item id and kind, the presentation and scene it belongs to, a file name
 * and up to three text values. It round-trips through an sr element whose o attribute carries the
 * numbers and whose v, f, w and y children carry HTML-encoded text. It also serializes to JSON
 * under short key names. The string constructor catches and logs parse errors, while the XmlNode
 * constructor lets them reach the caller.
 */
using System;
using System.Diagnostics;
using System.Xml;
using BLUE.Abstract.ChairSide;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    public class SearchResult
    {
        [JsonProperty("_sr1")]
        public int itemId;
        [JsonProperty("_sr2")]
        public LanguageLUT itemType;
        [JsonProperty("_sr3")]
        public String value;
        [JsonProperty("_sr4")]
        public int presentationId;
        [JsonProperty("_sr5")]
        public short sceneNum;
        /// <summary>
        /// filename, value2 and value3 start as empty strings and keep that value when their
        /// element is missing.
        /// </summary>
        [JsonProperty("_sr6")]
        public string filename = "";
        [JsonProperty("_sr7")]
        public string value2 = "";
        [JsonProperty("_sr8")]
        public string value3 = "";
        [JsonProperty("_sr9")]
        public PresentationType pType;

        public SearchResult()
        {
        }

        public SearchResult(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement);
                }
            }
            catch (Exception ex)
            { LogDAO.Write("SearchResult", "BLUE", ex, EventLogEntryType.Error, true); }
         }

        public SearchResult(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The o attribute lists item id, item type, presentation id, scene number and an optional
        /// presentation type. For o='10,2,5,1,0' this gives itemId 10, itemType 2, presentationId
        /// 5, sceneNum 1 and pType 0. Fewer than four values, or a missing v element, throws.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            short tmpShort = 0;

            // Master ID
            string[] keywords = iNode.Attributes["o"].Value.Split(',');
            int.TryParse(keywords[0], out this.itemId);
            short.TryParse(keywords[1], out tmpShort);
            int.TryParse(keywords[2], out this.presentationId);
            short.TryParse(keywords[3], out this.sceneNum);
            this.itemType = (LanguageLUT)tmpShort;
            // A four-value header is accepted and leaves pType at its default.
            if (keywords.Length > 4)
            {
                short.TryParse(keywords[4], out tmpShort);
                pType = (PresentationType)tmpShort;
            }
            this.value = System.Web.HttpUtility.HtmlDecode(iNode["v"].InnerText);
            if (iNode["f"] != null)
            {
                this.filename = System.Web.HttpUtility.HtmlDecode(iNode["f"].InnerText);
            }
            if (iNode["w"] != null)
            {
                this.value2 = System.Web.HttpUtility.HtmlDecode(iNode["w"].InnerText);
            }
            if (iNode["y"] != null)
            {
                this.value3 = System.Web.HttpUtility.HtmlDecode(iNode["y"].InnerText);
            }
        }

        /// <summary>
        /// Always writes all five header values and the v, f and w elements, and writes y only when
        /// value3 is non-empty. Exceptions are logged and the partial text is returned.
        /// </summary>
        public string ToXmlString()
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            try
            {
                output.Append("<sr o='" + this.itemId.ToString() + "," + ((short)this.itemType).ToString() + "," +
                              this.presentationId.ToString() + "," + this.sceneNum.ToString() + "," + ((short)pType).ToString() + "'>");
                output.Append("<v>" + System.Web.HttpUtility.HtmlEncode(this.value) + "</v>");
                output.Append("<f>" + System.Web.HttpUtility.HtmlEncode(this.filename) + "</f>");
                output.Append("<w>" + System.Web.HttpUtility.HtmlEncode(value2) + "</w>");
                if (!string.IsNullOrEmpty(value3))
                {
                    output.Append("<y>" + System.Web.HttpUtility.HtmlEncode(value3) + "</y>");
                }
                output.Append("</sr>");
            }
            catch (Exception e)
            { LogDAO.Write("SearchResult.ToXmlString", "BLUE", e, EventLogEntryType.Error, true); }

            return output.ToString();
        }

        /// <summary>
        /// Gives a short label in the form (itemType:sceneNum) value, using the enum's ToString for
        /// itemType.
        /// </summary>
        public override string ToString()
        {
            return "(" + this.itemType.ToString() + ":" + this.sceneNum.ToString() + ") " + this.value;
        }
    }
}
