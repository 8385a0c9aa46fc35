/*
 * Holds a user type record and moves it between a database row, a compact XML form and JSON. The
 * record is an organisation id, a type number and a name, plus the Id and Status kept by
 * ClassBase. ToXmlString writes a ut element whose o attribute packs Id, OrgId, Type and Status,
 * with the HTML-encoded name in a child n element. parseXMLNode reads that same layout back, so
 * the two must change together.
 */
using BLUE.Global.Abstract;
using System;
using BLUE.Global.DAO;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    //_ut
    public class UserType : ClassBase
    {
        //_ut1
        [JsonProperty("_ut1")]
        public int OrgId = -1;

        //_ut2
        [JsonProperty("_ut2")]
        public int Type = -1;

        //_ut3
        [JsonProperty("_ut3")]
        public string Name = string.Empty;

        #region  NEW Data Access Layer Methods
        public UserType()
        {
        }
        /// <summary>
        /// Resets the fields to their defaults before reading. If a column is missing or cannot be
        /// converted, the fields read so far keep their values, the rest stay at -1 or empty, and
        /// the error is only logged.
        /// </summary>
        public UserType(SqlDataReader iReader)
        {
            
            OrgId = -1;
            Type = -1;
            Name = string.Empty;
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Type = Convert.ToInt32(iReader["typ"]);
                Name = iReader["name"].ToString();
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("UserType.Parse", AppType.BLUE.ToString(), ex);
            }
        }
        /// <summary>
        /// Used for interacting with New Data Access Methods
        /// </summary>
        /// <param name="iXmlString"></param>
        /// <param name="iType"></param>
        public UserType(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            
            try
            {
                // An empty string is skipped and leaves the default field values; malformed XML is
                // caught and logged.
                if (iXmlString != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    parseXMLNode(doc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("UserRating", AppType.BLUE.ToString(), ex);
            }
        }
        /// <summary>
        /// Used for interacting with New Data Access Methods
        /// </summary>
        /// <param name="iXmlNode"></param>
        /// <param name="iType"></param>
        public UserType(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            // Unlike the string constructor, this one has no catch, so a missing o attribute or n
            // element throws to the caller.
            parseXMLNode(iXmlNode, iType);
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only the Full form is parsed; any other XmlStringTypes value leaves all fields at
            // their defaults.
            if (iType == XmlStringTypes.Full)
            {
                string[] tempString;
                
                int compactType = Convert.ToInt32(iNode.Attributes["x"].Value);
                tempString = iNode.Attributes["o"].Value.Split(',');
                short compact = 0;

                // TryParse writes 0 on failure, so a non-numeric entry sets that field to 0 rather
                // than leaving -1. For o='5,2,3,1' the result is Id 5, OrgId 2, Type 3 and Status
                // 1.
                int.TryParse(tempString[0], out Id);
                int.TryParse(tempString[1], out OrgId);
                int.TryParse(tempString[2], out Type);
                short.TryParse(tempString[3], out compact);
                Status = (StatusType)compact;

                Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
            }
        }
        /// <summary>
        /// Used to Return XML String ready for Save methods - XML representation of this class object
        /// </summary>
        /// <returns></returns>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder toReturn = new StringBuilder();
            try
            {
                // Status is written as its Int16 value to match the short parse in parseXMLNode.
                // The name is HTML-encoded so characters such as < and & do not break the element.
                toReturn.Append("<ut x='" + Convert.ToInt32(iCompactType) + "' o='" + Id.ToString() + "," + OrgId.ToString() + "," + Type.ToString() + "," + ((Int16)Status).ToString() + "'>");
                toReturn.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Name) + "</n>");
                toReturn.Append("</ut>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("UserType.ToXmlString", AppType.BLUE.ToString(), ex);
            }
            return toReturn.ToString();
        }
        #endregion
    }
}
