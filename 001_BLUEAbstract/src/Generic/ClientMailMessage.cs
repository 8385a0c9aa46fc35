/*
 * Carries the data for an email to a client: the recipient, the sending user, a content type, a
 * referenced object id, an extra message and whether a static body is included. It converts to and
 * from a "cmm" XML element and JSON. ToXmlString writes the compact type in an "x" attribute and
 * five values in "o". parseXMLNode reads them back in the same order, with the four text fields
 * HTML-decoded.
 */
using System;
using BLUE.Global.Abstract;
using System.Web;
using Newtonsoft.Json;
using System.Text;
using System.Xml;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Generic
{
    public class ClientMailMessage : ClassBase
    {
        [JsonProperty("_cmm1")]
        public int ClientId;

        [JsonProperty("_cmm2")]
        public string ClientName;

        [JsonProperty("_cmm3")]
        public string ClientEmail;

        [JsonProperty("_cmm4")]
        public int UserId;

        [JsonProperty("_cmm5")]
        public string UserFullName;

        [JsonProperty("_cmm9")]
        public string ExtraMessage = String.Empty;

        [JsonProperty("_cmm6")]
        public bool IncludeStaticBody;

        [JsonProperty("_cmm7")]
        public EmailContentTypes EmailType;

        [JsonProperty("_cmm8")]
        public int ObjRefId;

        #region Constructors

        public ClientMailMessage()
        {
        }

        /// <summary>
        /// Empty input leaves the defaults, and any parse exception is logged and swallowed.
        /// </summary>
        public ClientMailMessage(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement);
                }
            }
            catch (Exception e) { LogDAO.Write("ClientMailMessage", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientMailMessage(XmlNode iNode)
        {
            // There is no try here, so errors from parseXMLNode reach the caller.
            parseXMLNode(iNode);
        }

        #endregion

        #region Parse XML

        void parseXMLNode(XmlNode iNode)
        {
            // The "x" attribute must be present and numeric, or this line throws before any field
            // is set.
            Int32 version = Convert.ToInt32(iNode.Attributes["x"].Value);

            string[] tmp = iNode.Attributes["o"].Value.Split(',');
            Int32 tmp32;
            Int32.TryParse(tmp[0], out ClientId);
            Int32.TryParse(tmp[1], out tmp32);
            EmailType = (EmailContentTypes)tmp32;
            Int32.TryParse(tmp[2], out ObjRefId);
            // Only the exact text "1" means true; any other value, including "true", gives false.
            IncludeStaticBody = (tmp[3] == "1") ? true : false;
            Int32.TryParse(tmp[4], out UserId);

            ClientEmail = HttpUtility.HtmlDecode(iNode["e"].InnerText);
            ExtraMessage = HttpUtility.HtmlDecode(iNode["m"].InnerText);
            ClientName = HttpUtility.HtmlDecode(iNode["c"].InnerText);
            UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
        }

        #endregion

        #region ToPersonEmailString

        public string ToPersonEmailString()
        {
            // Produces "name (address)" from the two fields as they stand, with no encoding.
            return ClientName + " (" + ClientEmail + ")";
        }

        #endregion
        #region ToXmlString

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xmlStr = new StringBuilder();

            try
            {
                // The "o" order is ClientId, EmailType, ObjRefId, IncludeStaticBody as 1 or 0,
                // then UserId, matching how parseXMLNode indexes tmp[0] to tmp[4].
                xmlStr.Append("<cmm x='" + ((int)iCompactType).ToString() + "' o='" + ClientId.ToString() + "," + ((int)EmailType).ToString() + "," + ObjRefId.ToString() + "," + ((IncludeStaticBody == true) ? "1" : "0") + "," + UserId.ToString() + "'>");

                xmlStr.Append("<e>" + HttpUtility.HtmlEncode(ClientEmail) + "</e>");
                xmlStr.Append("<m>" + HttpUtility.HtmlEncode(ExtraMessage) + "</m>");
                xmlStr.Append("<c>" + HttpUtility.HtmlEncode(ClientName) + "</c>");
                xmlStr.Append("<u>" + HttpUtility.HtmlEncode(UserFullName) + "</u>");

                xmlStr.Append("</cmm>");

            }
            catch (Exception e) { LogDAO.Write("ClientMailMessage.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }

            return xmlStr.ToString();
        }

        #endregion

        public override string ToString()
        {
            return "Client Mail Message to " + ClientName;
        }
    }
}
