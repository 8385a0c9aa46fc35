using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Financial
{
    /// <summary>
    /// A fee guide: the prices of a main service code group in a currency.
    /// </summary>
    public class ServiceCodePricingGroup : ClassBase
    {
        [JsonProperty("_scpg1")] public CurrencyTypes Currency;
        [JsonProperty("_scpg2")] public string Name = string.Empty;
        [JsonProperty("_scpg3")] public ServiceCodeGroup ServiceCodeMainGroup = new ServiceCodeGroup();

        public ServiceCodePricingGroup()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ServiceCodePricingGroup(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                Currency = (CurrencyTypes)(iReader["cur"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["cur"]));
                Name = iReader["name"].ToString();
                ServiceCodeMainGroup.Id = iReader["mainGrp_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["mainGrp_id"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCodePricingGroup.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ServiceCodePricingGroup(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCodePricingGroup", "BLUE", ex);
            }
        }

        public ServiceCodePricingGroup(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<scpg x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + (int)Currency + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<mg>" + ServiceCodeMainGroup.Id + "</mg>");
            xml.Append("</scpg>");
            return xml.ToString();
        }

        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Full);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            int lInt;
            long lLong;
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out lInt); Currency = (CurrencyTypes)lInt;
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            Int32.TryParse(iNode["mg"].InnerText, out ServiceCodeMainGroup.Id);
        }
    }
}
