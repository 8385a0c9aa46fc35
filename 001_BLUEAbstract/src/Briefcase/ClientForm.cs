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
using BLUE.Abstract.Generic;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// A smart form filled out for a patient: the form, who filled it out and the file kept of it.
    /// </summary>
    public class ClientForm : ClassBase
    {
        [JsonProperty("_cf1")] public int ClientId = -1;
        [JsonProperty("_cf2")] public bool VisibleToAll;
        [JsonProperty("_cf3")] public string Filename = string.Empty;
        [JsonProperty("_cf4")] public SmartForm Form = new SmartForm();
        [JsonProperty("_cf5")] public User FilledOutBy = new User();

        public ClientForm()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ClientForm(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                VisibleToAll = iReader["visibleToAll"] == DBNull.Value ? false : Convert.ToBoolean(iReader["visibleToAll"]);
                Filename = iReader["filename"].ToString();
                Status = (StatusType)(iReader["status_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status_id"]));
                Form.Id = iReader["smartform_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["smartform_id"]);
                FilledOutBy.Id = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientForm.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ClientForm(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("ClientForm", "BLUE", ex);
            }
        }

        public ClientForm(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<cf x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + ClientId + "," + (VisibleToAll ? 1 : 0) + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Filename) + "</s1>");
            xml.Append("<p>" + Form.Id + "," + FilledOutBy.Id + "</p>");
            xml.Append("</cf>");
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
            VisibleToAll = o[3] == "1";
            Filename = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            string[] ids = iNode["p"].InnerText.Split(',');
            Int32.TryParse(ids[0], out Form.Id);
            Int32.TryParse(ids[1], out FilledOutBy.Id);
        }
    }
}
