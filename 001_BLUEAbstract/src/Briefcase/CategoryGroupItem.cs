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

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// One category of a CategoryGroup at its place (Indx) in the group.
    /// </summary>
    public class CategoryGroupItem : ClassBase
    {
        [JsonProperty("_cgi1")] public int CategoryGroupId = -1;
        [JsonProperty("_cgi2")] public int Indx;
        [JsonProperty("_cgi3")] public CategoryBase Cat = new CategoryBase();

        public CategoryGroupItem()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public CategoryGroupItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                CategoryGroupId = iReader["cg_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["cg_id"]);
                Indx = iReader["indx"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["indx"]);
                Cat = new CategoryBase(iReader["cat_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["cat_id"]), string.Empty);
            }
            catch (Exception ex)
            {
                LogDAO.Write("CategoryGroupItem.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public CategoryGroupItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("CategoryGroupItem", "BLUE", ex);
            }
        }

        public CategoryGroupItem(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<cgi x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + CategoryGroupId + "," + Indx + "'>");
            xml.Append("<c>" + Cat.Id + "</c>");
            xml.Append("</cgi>");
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
            Int32.TryParse(o[2], out CategoryGroupId);
            Int32.TryParse(o[3], out Indx);
            Cat = new CategoryBase(Convert.ToInt32(iNode["c"].InnerText), string.Empty);
        }
    }
}
