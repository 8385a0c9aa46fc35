/*
 * Holds the amount a patient's account starts from and copies it between a database row, a compact
 * XML string and JSON. The reader constructor maps columns such as tcreated, tapply and notes onto
 * the fields. ToXmlString packs the numbers and times into one "o" attribute and the note into s1,
 * and parseXMLNode reads them back by position, so the two must change together.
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

namespace BLUE.Abstract.Financial
{
    /// <summary>
    /// The balance a patient's account starts with, as of the date it applies.
    /// </summary>
    public class StartingBalance : ClassBase
    {
        /// <summary>
        /// JSON uses these short keys rather than the field names, so renaming a field leaves
        /// existing JSON readable.
        /// </summary>
        [JsonProperty("_sb1")] public int OrgId;
        [JsonProperty("_sb2")] public int OffId;
        [JsonProperty("_sb3")] public int ClientId = -1;
        [JsonProperty("_sb4")] public int UserId = -1;
        [JsonProperty("_sb5")] public double Amount;
        [JsonProperty("_sb6")] public DateTime TimeCreated = DateTime.MinValue;
        [JsonProperty("_sb7")] public DateTime TimeModified = DateTime.MinValue;
        [JsonProperty("_sb8")] public DateTime TimeApply = DateTime.MinValue;
        [JsonProperty("_sb9")] public string Note = string.Empty;

        /// <summary>
        /// Keeps the defaults: -1 for ClientId and UserId, 0 for OrgId, OffId and Amount,
        /// DateTime.MinValue for the times and an empty Note.
        /// </summary>
        public StartingBalance()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public StartingBalance(SqlDataReader iReader)
        {
            try
            {
                // id has no DBNull check, so a NULL id throws before any field is set and every
                // field keeps its default.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                // A NULL here becomes 0, not the -1 the field starts with.
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                Amount = iReader["amount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["amount"]);
                TimeCreated = iReader["tcreated"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tcreated"]);
                TimeModified = iReader["tmodified"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tmodified"]);
                TimeApply = iReader["tapply"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tapply"]);
                // The column is "notes"; DBNull.ToString() gives an empty string for a NULL.
                Note = iReader["notes"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("StartingBalance.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public StartingBalance(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("StartingBalance", "BLUE", ex);
            }
        }

        /// <summary>
        /// With no try block, a missing "o" attribute, too few values or a missing s1 element
        /// throws to the caller.
        /// </summary>
        public StartingBalance(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // Ten values: Id o[0], Status o[1], OrgId, OffId, ClientId and UserId o[2] to o[5],
            // Amount o[6] in the invariant culture so no decimal comma splits it, then the three
            // times as ticks at o[7] to o[9].
            xml.Append("<sb x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + ClientId + "," + UserId + "," + Amount.ToString(CultureInfo.InvariantCulture) + "," + TimeCreated.Ticks + "," + TimeModified.Ticks + "," + TimeApply.Ticks + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Note) + "</s1>");
            xml.Append("</sb>");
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
            // Fewer than ten values throws at the first missing index. Each failed TryParse leaves
            // 0, so an unreadable ClientId becomes 0 rather than -1.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            Int32.TryParse(o[4], out ClientId);
            Int32.TryParse(o[5], out UserId);
            Double.TryParse(o[6], NumberStyles.Any, CultureInfo.InvariantCulture, out Amount);
            // 0 ticks come back as DateTime.MinValue; the rebuilt time has Kind Unspecified.
            Int64.TryParse(o[7], out lLong); TimeCreated = new DateTime(lLong);
            Int64.TryParse(o[8], out lLong); TimeModified = new DateTime(lLong);
            Int64.TryParse(o[9], out lLong); TimeApply = new DateTime(lLong);
            // A missing s1 element makes the indexer return null, and reading InnerText then
            // throws.
            Note = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
        }
    }
}
