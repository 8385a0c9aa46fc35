/*
 * Links a client to a stored string value of a given link type. The link can be read from a SQL
 * row or a compact XML form and written back to that XML form. parseXMLNode reads four
 * comma-separated numbers from "o" in the order that ToXmlString writes them, then takes the text
 * of the "l" child. As in the sibling classes, the reader and string constructors log their
 * errors, while the node constructor lets them reach the caller.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Xml;

using Newtonsoft.Json;

using BLUE.Global.Tools;
using BLUE.Global.DAO;
using BLUE.Global.Abstract;


namespace BLUE.Abstract.Generic
{
    public class ClientObjectLink
    {
        [JsonProperty("_col1")]
        public int Id;
        [JsonProperty("_col2")]
        public int OrgId = -1;
        [JsonProperty("_col3")]
        public int ClientId = -1;
        [JsonProperty("_col4")]
        public ClientObjectLinkTypes LinkType;
        [JsonProperty("_col5")]
        public string LinkObject = "";

        public ClientObjectLink()
        {
        }

        public ClientObjectLink(SqlDataReader iReader)
        {

            try
            {

                Id = Convert.ToInt32(iReader["id"]);
                
                OrgId = Convert.ToInt32(iReader["org_id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                // The type column is read as a 16-bit value before it is cast, matching the short
                // used in the XML form.
                LinkType = (ClientObjectLinkTypes)Convert.ToInt16(iReader["typ"]);            
                LinkObject = iReader["obj"].ToString();           
            }
            catch (Exception e)
            {
                LogDAO.Write("ClientObjectLink.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Callers may omit the type, which defaults to SearchResult; an empty string leaves the
        /// defaults in place.
        /// </summary>
        public ClientObjectLink(string iXmlString, XmlStringTypes iType = XmlStringTypes.SearchResult)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("ClientObjectLink", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so parse errors reach the caller.
        /// </summary>
        public ClientObjectLink(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.SearchResult)
        {
            parseXMLNode(iXmlNode, iType);
        }


        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.SearchResult)
            {
                // For example, o='12,3,45,2' gives Id 12, OrgId 3, ClientId 45 and LinkType 2; a
                // value that fails to parse becomes 0, and fewer than four values throws.
                String[] ovrall = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(ovrall[0], out Id);
                int.TryParse(ovrall[1], out OrgId);
                int.TryParse(ovrall[2], out ClientId);
                short sTyp;             
                short.TryParse(ovrall[3], out sTyp);
                LinkType = (ClientObjectLinkTypes)sTyp;               
                // InnerText is taken, matching ToXmlString, which writes LinkObject XML-escaped.
                LinkObject = iNode["l"].InnerText;              
            }
        }

        public string ToXmlString()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // The link type is written as a short so it reads back through short.TryParse.
                sb.Append("<co o='" + Id.ToString() + "," + OrgId.ToString() + "," + ClientId.ToString() + "," + ((short)LinkType).ToString() + "'>");
                // LinkObject is escaped, so characters such as "<" or "&" keep the XML readable.
                sb.Append("<l>" + System.Security.SecurityElement.Escape(LinkObject) + "</l>");
                sb.Append("</co>");
            }
            catch (Exception e)
            {
                LogDAO.Write("ClientObjectLink.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            return sb.ToString();
        }
        public override string ToString()
        {
            // For example, client 45 linked to "abc" prints "45 <-> abc".
            return ClientId.ToString() + " <-> " + LinkObject;
        }

    }
}
