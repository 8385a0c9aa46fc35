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
    /// A named group of image or document categories, in order (CatGrpItms).
    /// </summary>
    public class CategoryGroup : ClassBase
    {
        [JsonProperty("_cg1")] public int OrgId;
        [JsonProperty("_cg2")] public int UserId = -1;
        [JsonProperty("_cg3")] public bool VisibleToAll;
        [JsonProperty("_cg4")] public CategoryTypes CatType;
        [JsonProperty("_cg5")] public string Name = string.Empty;
        [JsonProperty("_cg6")] public List<CategoryGroupItem> CatGrpItms = new List<CategoryGroupItem>();

        public CategoryGroup()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public CategoryGroup(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                VisibleToAll = iReader["vta"] == DBNull.Value ? false : Convert.ToBoolean(iReader["vta"]);
                CatType = (CategoryTypes)(iReader["typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["typ"]));
                Name = iReader["name"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("CategoryGroup.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public CategoryGroup(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("CategoryGroup", "BLUE", ex);
            }
        }

        public CategoryGroup(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<cg x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + UserId + "," + (VisibleToAll ? 1 : 0) + "," + (int)CatType + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<gi>");
            foreach (CategoryGroupItem item in CatGrpItms) xml.Append(item.ToXmlString());
            xml.Append("</gi>");
            xml.Append("</cg>");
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
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out UserId);
            VisibleToAll = o[4] == "1";
            Int32.TryParse(o[5], out lInt); CatType = (CategoryTypes)lInt;
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            if (iNode["gi"] != null) foreach (XmlNode item in iNode["gi"].ChildNodes) CatGrpItms.Add(new CategoryGroupItem(item));
        }
    }


    /// <summary>
    /// The kind of an image or document category; stored as a number. No member is named in the
    /// code.
    /// </summary>
    public enum CategoryTypes
    {
    }
}
