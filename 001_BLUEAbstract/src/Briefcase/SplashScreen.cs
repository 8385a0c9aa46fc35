/*
 * Moves one splash screen record between a database row and a compact XML string. The reader
 * constructor maps columns by name. ToXmlString packs eight numbers into the o attribute and the
 * shown value into s1. parseXMLNode, shared by the string and XmlNode constructors, reads the same
 * positions back, so the writer and the parser must keep the same order of o.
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
    /// A splash screen shown by an organisation, office, terminal or user; Value holds what it
    /// shows.
    /// </summary>
    public class SplashScreen : ClassBase
    {
        [JsonProperty("_ss1")] public int OrgId;
        [JsonProperty("_ss2")] public int OffId;
        [JsonProperty("_ss3")] public int TerId;
        [JsonProperty("_ss4")] public int UserId = -1;
        [JsonProperty("_ss5")] public int CreatedByUserId = -1;
        [JsonProperty("_ss6")] public SplashScreenTypes SplashScreenType;
        [JsonProperty("_ss7")] public string Value = string.Empty;

        public SplashScreen()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public SplashScreen(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                TerId = iReader["ter_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["ter_id"]);
                // A null user_id or by_id column gives 0, while a new object starts both ids at
                // -1.
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                // The creator's id is read from the by_id column.
                CreatedByUserId = iReader["by_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["by_id"]);
                SplashScreenType = (SplashScreenTypes)(iReader["typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["typ"]));
                // A null val column becomes an empty string, because DBNull.ToString returns one.
                Value = iReader["val"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("SplashScreen.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public SplashScreen(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("SplashScreen", "BLUE", ex);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a node without the o attribute or the s1 element
        /// throws to the caller.
        /// </summary>
        public SplashScreen(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // Example: Id 2, Status 1, org 10, office 3, terminal 0, user -1, creator 8 and type 1
            // give o='2,1,10,3,0,-1,8,1'.
            xml.Append("<ss x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + TerId + "," + UserId + "," + CreatedByUserId + "," + (int)SplashScreenType + "'>");
            // HTML-encoding lets Value hold markup characters such as < or & without breaking the
            // element.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Value) + "</s1>");
            xml.Append("</ss>");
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
            // Reads o by position: fewer than eight entries throw IndexOutOfRangeException, and a
            // non-numeric entry makes TryParse set its field to 0.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            Int32.TryParse(o[4], out TerId);
            Int32.TryParse(o[5], out UserId);
            Int32.TryParse(o[6], out CreatedByUserId);
            Int32.TryParse(o[7], out lInt); SplashScreenType = (SplashScreenTypes)lInt;
            // InnerText removes the XML escaping, then HtmlDecode reverses the encoding
            // ToXmlString applied.
            Value = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
        }
    }
}
