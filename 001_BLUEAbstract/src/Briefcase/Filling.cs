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
    /// A filling session of a patient: who did it and the filled teeth (FillingItems).
    /// </summary>
    public class Filling : ClassBase
    {
        [JsonProperty("_fl1")] public int ClientId = -1;
        [JsonProperty("_fl2")] public int UserId = -1;
        [JsonProperty("_fl3")] public int OrgId;
        [JsonProperty("_fl4")] public string ObjData = string.Empty;
        [JsonProperty("_fl5")] public List<FillingItem> FillingItems = new List<FillingItem>();

        public Filling()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public Filling(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                ObjData = iReader["objData"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("Filling.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public Filling(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("Filling", "BLUE", ex);
            }
        }

        public Filling(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<fl x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + ClientId + "," + UserId + "," + OrgId + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(ObjData) + "</s1>");
            xml.Append("<fi>");
            foreach (FillingItem item in FillingItems) xml.Append(item.ToXmlString());
            xml.Append("</fi>");
            xml.Append("</fl>");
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
            Int32.TryParse(o[2], out ClientId);
            Int32.TryParse(o[3], out UserId);
            Int32.TryParse(o[4], out OrgId);
            ObjData = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            foreach (XmlNode item in iNode["fi"].ChildNodes) FillingItems.Add(new FillingItem(item));
        }
    }
}
