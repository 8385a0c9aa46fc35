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
    /// A group of service codes; groups nest through ParentId and Subs.
    /// </summary>
    public class ServiceCodeGroup : ClassBase
    {
        [JsonProperty("_scg1")] public int ParentId = -1;
        [JsonProperty("_scg2")] public string Name = string.Empty;
        [JsonProperty("_scg3")] public string Description = string.Empty;
        [JsonProperty("_scg4")] public List<ServiceCodeGroup> Subs = new List<ServiceCodeGroup>();

        public ServiceCodeGroup()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ServiceCodeGroup(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                ParentId = iReader["parent_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["parent_id"]);
                Name = iReader["name"].ToString();
                Description = iReader["dsc"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCodeGroup.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ServiceCodeGroup(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("ServiceCodeGroup", "BLUE", ex);
            }
        }

        public ServiceCodeGroup(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<scg x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + ParentId + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(Description) + "</s2>");
            xml.Append("<sg>");
            foreach (ServiceCodeGroup sub in Subs) xml.Append(sub.ToXmlString());
            xml.Append("</sg>");
            xml.Append("</scg>");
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
            Int32.TryParse(o[2], out ParentId);
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            Description = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            if (iNode["sg"] != null) foreach (XmlNode sub in iNode["sg"].ChildNodes) Subs.Add(new ServiceCodeGroup(sub));
        }
    }
}
