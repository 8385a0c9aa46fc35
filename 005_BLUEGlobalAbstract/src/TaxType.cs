/*
 * Describes one tax rate by country, region and currency, loaded from a database row or from the
 * tt element that ToXmlString writes. The element keeps id, currency, two rates, status and
 * calculation type in attribute o, the compact type in x, and country and region as c and r
 * children. Rates use the invariant culture in both directions, so the decimal point survives any
 * machine culture. ToString builds the display label.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Data.SqlClient;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class TaxType : ClassBase
    {
        [JsonProperty("_tt2")]
        public CurrencyTypes Currency;
        [JsonProperty("_tt3")]
        public string Country = "";
        [JsonProperty("_tt4")]
        public string Region = "";
        [JsonProperty("_tt5")]
        public double Tax;
        [JsonProperty("_tt6")]
        public double Tax2;
        [JsonProperty("_tt8")]
        public TaxCalculationType Typ;

        /// <summary>
        /// Only this constructor sets Status to Active; the others take it from their source.
        /// </summary>
        public TaxType()
        {
            Status = StatusType.Active;
        }

        /// <summary>
        /// Expects the columns id, cur_id, country, region, tax, tax2, status and typ. A missing
        /// column or bad value is logged, and fields read before it keep their values.
        /// </summary>
        public TaxType(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Currency = (CurrencyTypes)Convert.ToInt32(iReader["cur_id"]);
                this.Country = iReader["country"].ToString();
                Region = iReader["region"].ToString();
                Tax = Convert.ToDouble(iReader["tax"]);
                Tax2 = Convert.ToDouble(iReader["tax2"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Typ = (TaxCalculationType)Convert.ToInt32(iReader["typ"]);
            }
            catch (Exception lEx)
            {
                Logger.Write("TaxType.Parse", "BLUE", lEx, EventLogEntryType.Error);
            }
        }

        public TaxType(string iXmlString)
        {
            try
            {
                // An empty string returns early without logging, and Status is not set by this
                // constructor.
                if (iXmlString == "")
                    return;
                XmlDocument lDoc = new XmlDocument();
                lDoc.LoadXml(iXmlString);
                this.parseXMLNode(lDoc.DocumentElement);
            }
            catch (Exception lEx)
            {
                Logger.Write("TaxType", "BLUE", lEx, EventLogEntryType.Error, iXmlString);
            }
        }

        public TaxType(XmlNode iXmlNode)
        {
            this.parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// TryParse turns unparseable numbers into 0 instead of throwing. A missing o or x
        /// attribute, fewer than six values or fewer than two children does throw; the string
        /// constructor logs that, and the XmlNode constructor passes it on.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            string[] lS = iNode.Attributes["o"].Value.Split(',');
            Int16 lIn16 = 0;

            int.TryParse(lS[0], out Id);
            Int16.TryParse(lS[1], out lIn16);
            Currency = (CurrencyTypes)lIn16;
            Double.TryParse(lS[2], NumberStyles.Float, CultureInfo.InvariantCulture, out Tax);
            Double.TryParse(lS[3], NumberStyles.Float, CultureInfo.InvariantCulture, out Tax2);
            Int16.TryParse(lS[4], out lIn16);
            Status = (StatusType)lIn16;
            Int16.TryParse(lS[5], out lIn16);
            Typ = (TaxCalculationType)lIn16;
            XmlNodeList lNodeS = iNode.ChildNodes;

            // Children are read by position, matching the c-then-r order that ToXmlString writes.
            this.Country = lNodeS[0].InnerText; 
            Region = lNodeS[1].InnerText;

            CompactType lCompactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lSB = new StringBuilder();

            try
            {
                // Currency, Status and Typ are written as Int16, the same width parseXMLNode reads
                // them back with.
                lSB.Append("<tt o='" + Id.ToString() + "," + ((Int16)Currency).ToString() + "," + Tax.ToString(CultureInfo.InvariantCulture) + "," + Tax2.ToString(CultureInfo.InvariantCulture) + "," + ((Int16)Status).ToString()
                    + "," + ((Int16)Typ).ToString() + "' x='" + ((int)iCompactType).ToString() + "'>");
                // Trim runs after encoding, so surrounding spaces are dropped on write.
                lSB.Append("<c>" + HttpUtility.HtmlEncode(this.Country).Trim() + "</c>");
                lSB.Append("<r>" + HttpUtility.HtmlEncode(Region).Trim() + "</r>");
                lSB.Append("</tt>");
            }
            catch (Exception lEx)
            {
                Logger.Write("TaxType.ToXmlString", "BLUE", lEx, EventLogEntryType.Error);
            }
            return lSB.ToString();
        }

        public override string ToString()
        {
            // Example: Canada, region ON, Tax 13 and Tax2 0 give "(CA) ON (13%)". A Tax2 of 5 adds
            // " - 5%", and a type of Other drops the bracketed rates. Rates here use the current
            // culture, unlike the XML.
            return (this.Country == "Canada" ? "(CA)" : this.Country)
                + " " + Region
                + (Typ == TaxCalculationType.Other ? "" : " (" + Tax.ToString() + "%" + (Tax2 > 0 ? " - " + Tax2.ToString() + "%" : "") + ")");
        }
    }
}
