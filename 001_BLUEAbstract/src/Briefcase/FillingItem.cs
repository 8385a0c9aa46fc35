/*
 * Holds one filled tooth and moves it between a database row and a compact XML string. The
 * SqlDataReader constructor maps named columns. ToXmlString writes five numbers into one
 * comma-separated attribute and the texts and ids into child elements. The string and XmlNode
 * constructors both read that form back through parseXMLNode, so the writer and the parser must
 * keep the same order. Product always exists; Service exists only when a stored service id is zero
 * or more.
 */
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
using BLUE.Abstract.Financial;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// One filled tooth of a Filling: the restorative product and colour, the surfaces (spots) and
    /// the service code billed for it.
    /// </summary>
    public class FillingItem : ClassBase
    {
        [JsonProperty("_fli1")] public int FillingId = -1;
        [JsonProperty("_fli2")] public int ToothId;
        [JsonProperty("_fli3")] public FillingColors Color;
        [JsonProperty("_fli4")] public string ToothSpotsDB = string.Empty;
        [JsonProperty("_fli5")] public string ObjData = string.Empty;
        [JsonProperty("_fli6")] public RestorativeMedProduct Product = new RestorativeMedProduct();
        [JsonProperty("_fli7")] public ServiceCode Service;

        public FillingItem()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public FillingItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                // A null column gives 0 here, not the -1 a new object starts with, so a row with
                // no filling and a fresh object differ.
                FillingId = iReader["filling_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["filling_id"]);
                ToothId = iReader["tooth"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["tooth"]);
                Color = (FillingColors)(iReader["color"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["color"]));
                ToothSpotsDB = iReader["spots"].ToString();
                ObjData = iReader["objData"].ToString();
                // Product already exists from the field initializer, so only its Id is set; a null
                // prod_id gives -1.
                Product.Id = iReader["prod_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["prod_id"]);
                // Service stays null unless the column holds 0 or more; for example, null or -1
                // leaves no service code at all.
                if (iReader["service_id"] != DBNull.Value && Convert.ToInt32(iReader["service_id"]) > -1) Service = new ServiceCode { ServiceCodeId = Convert.ToInt32(iReader["service_id"]) };
            }
            catch (Exception ex)
            {
                LogDAO.Write("FillingItem.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public FillingItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("FillingItem", "BLUE", ex);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a missing attribute or element throws to the
        /// caller instead of being logged.
        /// </summary>
        public FillingItem(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // Example: Id 7, Status 1, FillingId 3, tooth 14 and Color 2 give o='7,1,3,14,2'. The
            // x attribute records the compact type, but parseXMLNode never reads it.
            xml.Append("<fli x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + FillingId + "," + ToothId + "," + (int)Color + "'>");
            // HTML-encoding keeps characters such as < and & as text inside the element.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(ToothSpotsDB) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(ObjData) + "</s2>");
            // A null Service is written as -1, which parseXMLNode turns back into a null Service.
            xml.Append("<p>" + Product.Id + "," + (Service == null ? -1 : Service.ServiceCodeId) + "</p>");
            xml.Append("</fli>");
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
            // Entry i of o is the i-th number ToXmlString wrote; fewer than five entries throw
            // IndexOutOfRangeException after the earlier fields are set.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            // TryParse sets the field to 0 when an entry is not a number.
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out FillingId);
            Int32.TryParse(o[3], out ToothId);
            Int32.TryParse(o[4], out lInt); Color = (FillingColors)lInt;
            // A missing s1, s2 or p element makes the indexer return null, and the InnerText
            // access then throws.
            ToothSpotsDB = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            ObjData = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            string[] ids = iNode["p"].InnerText.Split(',');
            Int32.TryParse(ids[0], out lInt); Product.Id = lInt;
            Int32.TryParse(ids[1], out lInt); if (lInt > -1) Service = new ServiceCode { ServiceCodeId = lInt };
        }
    }
}
