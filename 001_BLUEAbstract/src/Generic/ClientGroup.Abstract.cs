/*
 * Holds a group of clients together with an organization, a default client and a default user, and
 * converts it between a SQL row, a compact XML form and JSON. The reader constructor fills only
 * the scalar fields. The Clients list is filled only when parsing XML, where each child of the cz
 * element becomes a Client. ToXmlString writes the element names and attribute order that
 * parseXMLNode reads under ShortFull, so the two must change together. Failures are logged rather
 * than thrown, except through the XmlNode constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml;
using System.Security;
using Newtonsoft.Json;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Generic
{
    public class ClientGroup
    {
        /// <summary>
        /// Id, DefClientId and DefUserId use -1 for none. The SQL constructor keeps -1 when a
        /// column is null, but XML parsing stores 0 for any field that does not parse, because
        /// int.TryParse sets 0 on failure.
        /// </summary>
        [JsonProperty("_cg1")]
        public int Id = -1;
        [JsonProperty("_cg2")]
        public int OrgId;
        [JsonProperty("_cg3")]
        public string Name = "";
        [JsonProperty("_cg4")]
        public int DefClientId = -1;
        [JsonProperty("_cg5")]
        public string DefClientName = "";
        [JsonProperty("_cg6")]
        public int DefUserId = -1;
        [JsonProperty("_cg7")]
        public string DefUserName = "";
        /// <summary>
        /// Starts as the local time at construction, so a group whose parse fails before the
        /// timestamp step carries its creation time instead.
        /// </summary>
        [JsonProperty("_cg8")]
        public DateTime Timestamp = DateTime.Now;
        [JsonProperty("_cg")]
        public List<Client> Clients = new List<Client>();
        

        public ClientGroup()
        {

        }
        /// <summary>
        /// Reads columns by name from the reader's current row, so the caller must already have
        /// advanced it. Each name is chosen by whether its id column is null: a null id gives -1
        /// and an empty name, and the name column is not read. Any exception is logged, and fields
        /// not yet assigned keep their defaults.
        /// </summary>
        public ClientGroup(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.OrgId = Convert.ToInt32(iReader["org_id"]);
                this.Name = iReader["name"].ToString();
                this.DefClientId = iReader["defClient_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["defClient_id"]);
                this.DefClientName = iReader["defClient_id"] == DBNull.Value ? "" : Global.Abstract.Tools.GetFullName(iReader["defClient_name"].ToString());
                this.DefUserId = iReader["defUser_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["defUser_id"]);
                this.DefUserName = iReader["defUser_id"] == DBNull.Value ? "" : Global.Abstract.Tools.GetFullName(iReader["defUSer_name"].ToString());
                this.Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
            }
            catch (Exception e) { LogDAO.Write("ClientGroup.Parse", "BLUE", e); }
        }
        /// <summary>
        /// An empty string leaves every field at its default. Malformed XML or a missing element is
        /// caught and logged here, so the caller still gets an object back, possibly partly filled.
        /// </summary>
        public ClientGroup(String iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument vXML = new XmlDocument();
                    vXML.LoadXml(iXmlString);
                    parseXMLNode(vXML.DocumentElement, iType);
                }
            }
            catch (Exception e) { LogDAO.Write("ClientGroup", "BLUE", e); }
        }

        /// <summary>
        /// There is no try block here, unlike the string constructor, so a missing attribute or
        /// element throws to the caller.
        /// </summary>
        public ClientGroup(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only ShortFull is handled; any other type leaves the object at its defaults.
            switch (iType)
            {
                case XmlStringTypes.ShortFull:
                    Int64 vTimeStamp = 0;
                    // The o attribute holds Id, OrgId, DefClientId, DefUserId and the timestamp in
                    // ticks, in that order, and fewer than five parts throws. Example:
                    // o='5,2,-1,7,T' gives Id 5, OrgId 2, no default client, DefUserId 7 and
                    // Timestamp new DateTime(T).
                    string[] vArray = iNode.Attributes["o"].Value.Split(',');
                    int.TryParse(vArray[0], out Id);
                    int.TryParse(vArray[1], out OrgId);
                    int.TryParse(vArray[2], out DefClientId);
                    int.TryParse(vArray[3], out DefUserId);
                    Int64.TryParse(vArray[4],out vTimeStamp);
                    Timestamp = new DateTime(vTimeStamp);
                    
                    Name = iNode["n"].InnerText;
                    DefClientName = iNode["c"].InnerText;
                    DefUserName = iNode["u"].InnerText;
                    foreach (XmlNode vNode in iNode["cz"].ChildNodes)
                    {
                        Client vClient = new Client(vNode, iType);
                        this.Clients.Add(vClient);
                    }
                    break;
            }
        }
        /// <summary>
        /// Writes the layout read by parseXMLNode with ShortFull. Names are written with XML
        /// escaping. On an exception the partial text is returned after logging.
        /// </summary>
        public string ToXmlString()
        {
            StringBuilder vSB = new StringBuilder();
            try
            {
                vSB.Append("<cg o='" + Id.ToString() + "," + OrgId.ToString() + "," + DefClientId.ToString() + "," + DefUserId.ToString() + "," + Timestamp.Ticks.ToString() + "'>");
                vSB.Append("<n>" + SecurityElement.Escape(Name) + "</n>");
                vSB.Append("<c>" + SecurityElement.Escape(DefClientName) + "</c>");
                vSB.Append("<u>" + SecurityElement.Escape(DefUserName) + "</u>");
                vSB.Append("<cz>");
                // An empty Clients list still writes an empty cz element. This matters because
                // parseXMLNode reads the cz child without a null check.
                foreach (Client vClient in Clients)
                    vSB.Append(vClient.ToXmlString(CompactType.Short, null));
                vSB.Append("</cz>");
                vSB.Append("</cg>");
            }
            catch (Exception e) { LogDAO.Write("ClientGroup.ToXmlString", "BLUE", e); }
            return vSB.ToString();
        }

        #region operator
        public override string ToString()
        {
            return this.Name;
        }
        #endregion
    }
}
