/*
 * Pairs an integer id with a string and round-trips them through XML as an s element, with the id
 * in attribute o and the HTML-encoded string as text: Id 3 with "A&B" becomes <s
 * o='3'>A&amp;B</s>.
 */
using System;
using System.Xml;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class StringWithInt
    {
        [JsonProperty("_swi1")]
        public int Id;
        [JsonProperty("_swi2")]
        public string Value;
        
        public StringWithInt(int iInt, string iValue)
        {
            Id = iInt;
            Value = iValue;
        }

        /// <summary>
        /// Invalid XML or a missing o attribute is swallowed, which leaves Id 0 and Value null.
        /// </summary>
        public StringWithInt(string iXmlStr)
        {
            try
            {
                XmlDocument lDoc = new XmlDocument();
                lDoc.LoadXml(iXmlStr);
                parseXml(lDoc.DocumentElement);
            }
            catch
            {
            }
        }

        public StringWithInt(XmlNode iNode)
        {
            this.parseXml(iNode);
        }

        private void parseXml(XmlNode iNode)
        {
            Id = Convert.ToInt32(iNode.Attributes["o"].Value);
            Value = HttpUtility.HtmlDecode(iNode.InnerText);
        }

        public override string ToString()
        {
            return Value;
        }

        public string ToXmlString()
        {
            return "<s o='" + Id.ToString() + "'>" + HttpUtility.HtmlEncode(Value) + "</s>";
        }
    }
}
