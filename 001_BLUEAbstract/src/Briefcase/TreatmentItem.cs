/*
 * Holds one node of a tree of treatment items and moves it between a database row, a compact XML
 * string and JSON. The row constructor fills the scalar fields and only the product Id, so the
 * action items and child items stay empty. ToXmlString writes the scalars as a comma list in one
 * attribute, then recurses into the action items and children. parseXMLNode reads that layout back
 * by position, and builds each child through the XmlNode constructor, so the whole subtree is
 * rebuilt. The writer and the parser must keep the same positions and element names for a round
 * trip to hold.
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

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// One item of a Treatment: the product applied, where (VisualData), its action items (the
    /// procedures to do) and its child items. Items not saved yet point at their parent through
    /// InternalId and InternalParentId.
    /// </summary>
    public class TreatmentItem : ClassBase
    {
        /// <summary>
        /// JSON holds the JsonProperty keys, not the field names, so renaming a field leaves stored
        /// JSON readable but changing a key does not.
        /// </summary>
        [JsonProperty("_tri1")] public int TreatmentId = -1;
        [JsonProperty("_tri2")] public int TreatmentItemParentId = -1;
        /// <summary>
        /// Starts at -1, but the row constructor gives 0 rather than -1 for a NULL column.
        /// </summary>
        [JsonProperty("_tri3")] public int InternalId = -1;
        [JsonProperty("_tri4")] public int InternalParentId = -1;
        [JsonProperty("_tri5")] public TreatmentMedProductTypes TreatmentMedProductType;
        [JsonProperty("_tri6")] public bool LocalToSession;
        [JsonProperty("_tri7")] public string VisualData = string.Empty;
        [JsonProperty("_tri8")] public string PerioVisualData = string.Empty;
        [JsonProperty("_tri9")] public TreatmentMedProduct TreatmentMedProduct = new TreatmentMedProduct();
        [JsonProperty("_tri10")] public List<TreatmentActionItem> TreatmentActionItems = new List<TreatmentActionItem>();
        [JsonProperty("_tri11")] public List<MedProductProperty> MedProductProperties = new List<MedProductProperty>();
        [JsonProperty("_tri12")] public List<TreatmentItem> TreatmentItems = new List<TreatmentItem>();

        public TreatmentItem()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public TreatmentItem(SqlDataReader iReader)
        {
            // Id is converted without a NULL check, so a NULL or missing id throws at once and the
            // catch leaves every later field at its initializer.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                TreatmentId = iReader["t_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["t_id"]);
                TreatmentItemParentId = iReader["parent_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["parent_id"]);
                InternalId = iReader["_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["_id"]);
                InternalParentId = iReader["_parent_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["_parent_id"]);
                TreatmentMedProductType = (TreatmentMedProductTypes)(iReader["treatmentProd_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["treatmentProd_typ"]));
                LocalToSession = iReader["local"] == DBNull.Value ? false : Convert.ToBoolean(iReader["local"]);
                VisualData = iReader["visData"].ToString();
                PerioVisualData = iReader["val"].ToString();
                // Only the product's Id comes from the row, and here a NULL gives -1 rather than
                // the 0 used above.
                TreatmentMedProduct.Id = iReader["product_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["product_id"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("TreatmentItem.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public TreatmentItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("TreatmentItem", "BLUE", ex);
            }
        }

        public TreatmentItem(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            // There is no try block here, so a missing attribute or element throws to the caller.
            // For a child node, it bubbles up to the root's string constructor, which logs it and
            // keeps what was parsed so far.
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            // x records the compact type, but parseXMLNode does not read it back. For example, Id
            // 5, Status 1, TreatmentId 12, parent -1, InternalId 3, InternalParentId -1, type 2
            // and a local item give o='5,1,12,-1,3,-1,2,1'.
            xml.Append("<tri x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + TreatmentId + "," + TreatmentItemParentId + "," + InternalId + "," + InternalParentId + "," + (int)TreatmentMedProductType + "," + (LocalToSession ? 1 : 0) + "'>");
            // HtmlEncode keeps <, > and & in the text from being read as markup inside the
            // element.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(VisualData) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(PerioVisualData) + "</s2>");
            // MedProductProperties is not written, so it is empty after parsing.
            xml.Append("<p>" + TreatmentMedProduct.Id + "</p><a>");
            foreach (TreatmentActionItem item in TreatmentActionItems) xml.Append(item.ToXmlString());
            xml.Append("</a><c>");
            // Each child is written through the parameterless overload, so it gets
            // CompactType.Full whatever was passed here.
            foreach (TreatmentItem child in TreatmentItems) xml.Append(child.ToXmlString());
            xml.Append("</c>");
            xml.Append("</tri>");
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
            // Values are taken by index in the order ToXmlString writes them, and a list shorter
            // than 8 throws IndexOutOfRangeException.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            // A failed TryParse writes 0 into the field, so "abc" gives 0 rather than keeping -1.
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out TreatmentId);
            Int32.TryParse(o[3], out TreatmentItemParentId);
            Int32.TryParse(o[4], out InternalId);
            Int32.TryParse(o[5], out InternalParentId);
            Int32.TryParse(o[6], out lInt); TreatmentMedProductType = (TreatmentMedProductTypes)lInt;
            // Only "1" means true, and any other text, "true" included, gives false.
            LocalToSession = o[7] == "1";
            VisualData = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            PerioVisualData = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            Int32.TryParse(iNode["p"].InnerText, out lInt); TreatmentMedProduct.Id = lInt;
            foreach (XmlNode item in iNode["a"].ChildNodes) TreatmentActionItems.Add(new TreatmentActionItem(item));
            // Each child goes through the XmlNode constructor, which calls this method again, so
            // nesting of any depth is rebuilt. The lists are appended to, and each constructor
            // calls this on a fresh instance whose lists are empty.
            foreach (XmlNode child in iNode["c"].ChildNodes) TreatmentItems.Add(new TreatmentItem(child));
        }
    }
}
