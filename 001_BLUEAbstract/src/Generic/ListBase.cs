/*
 * Represents one entry of an office's lookup list: a name, a string value, the list type it
 * belongs to, and the office and user that own it. An entry loads from a database row or from the
 * compact XML that ToXmlString writes, and both XML entry points go through parseXMLNode. The XML
 * records its compact level in the x attribute. Literal keeps only the id and name, while the
 * other levels also carry office, user, type and status. Value is filled only from the database
 * and is not part of the XML.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// Base Lookup List
    /// </summary>
    public class ListBase : ClassBase
    {
        #region Member Fields
        /// <summary>
        /// General list type
        /// </summary>
        [JsonProperty(PropertyName = "_lb1")]
        public ListBaseTypes Type = ListBaseTypes.AppReasons;
        /// <summary>
        /// Office
        /// </summary>
        [JsonProperty(PropertyName = "_lb2")]
        public int OrgId = -1;
        /// <summary>
        /// Individual adding the item
        /// </summary>
        [JsonProperty(PropertyName = "_lb3")]
        public int UserId = -1;
        /// <summary>
        /// Lookup List Name and value is Value
        /// </summary>
        [JsonProperty(PropertyName = "_lb4")]
        public string Name = "";
        [JsonProperty(PropertyName = "_lb5")]
        public string Value = "";
        #endregion

        /// <summary>
        /// The default status is Active, and the id and id-with-name constructors chain here, so
        /// they start Active too.
        /// </summary>
        public ListBase()
        {
            Status = StatusType.Active;
        }
        public ListBase(int iId) : this()
        {
            Id = iId;
        }
        public ListBase(int iId, string iName) :this(iId)
        {
            Name = iName;
        }
        /// <summary>
        /// Status comes from the row here. A failure on any column is logged, and the fields after
        /// it keep their defaults.
        /// </summary>
        public ListBase(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId= Convert.ToInt32(iReader["org_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                Name = iReader["name"].ToString();
                Type = (ListBaseTypes)Convert.ToInt32(iReader["typ"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Value = iReader["value"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ListBase.Parse", "BLUE", ex);
            }
        }
        /// <summary>
        /// There is no exception handling here, so a missing x or o attribute or n element throws
        /// to the caller.
        /// </summary>
        public ListBase(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }
        public ListBase(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument wXmlDoc = new XmlDocument();
                    wXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(wXmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ListBase.FromXMLString", "BLUE", ex);
            }
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType) 
        {
            if (iType == XmlStringTypes.Literal)
            {
                // x records which compact level wrote the node, and that decides how many values o
                // holds.
                CompactType wCompType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);

                String[] wTmpArr = iNode.Attributes["o"].Value.Split(',');
                Int32.TryParse(wTmpArr[0], out Id);
                Name = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);                

                // Only these two levels write the four extra values; a Literal o holds a single
                // value, so indexes 1 to 4 are not read for it. Example: o='12,3,45,2,1' gives Id
                // 12, OrgId 3, UserId 45, type 2 and status 1.
                if (wCompType == CompactType.Standard || wCompType == CompactType.Full)
                {
                    Int16 wTmpInt = 0;
                    Int32.TryParse(wTmpArr[1], out OrgId);
                    Int32.TryParse(wTmpArr[2], out UserId);
                    Int16.TryParse(wTmpArr[3], out wTmpInt);
                    Type = (ListBaseTypes)wTmpInt;
                    Int16.TryParse(wTmpArr[4], out wTmpInt);
                    Status = (StatusType)wTmpInt;

                }

            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder wXmlString = new StringBuilder();
            try
            {
                // Literal writes only the id. The other levels write id, office, user, type and
                // status in the order parseXMLNode expects.
                if (iCompactType == CompactType.Literal)
                {
                    wXmlString.Append("<lb x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "'>");
                }
                else
                {
                    wXmlString.Append("<lb x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "," + OrgId.ToString() + "," +
                        UserId.ToString() + "," + ((Int16)Type).ToString() + "," + ((Int16)Status).ToString() + "'>");
                }
                // The name is HTML-encoded so that characters such as < or & survive inside the
                // element; parseXMLNode decodes it.
                wXmlString.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Name) + "</n>");
                wXmlString.Append("</lb>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("ListBase.ToXmlString", "BLUE", ex);
            }
            return wXmlString.ToString();
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
