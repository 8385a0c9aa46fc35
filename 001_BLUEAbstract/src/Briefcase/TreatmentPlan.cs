/*
 * Carries one treatment plan record between a database row, a flat XML string and JSON. The row
 * constructor maps columns to fields. ToXmlString packs the numeric fields into a comma list in
 * the o attribute and puts each text in its own element, and parseXMLNode reads them back by
 * position and element name. There are no nested objects, so a plan round-trips through a single
 * tp element.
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
    /// A treatment plan of a patient: its description, the plan itself (Value) and its files.
    /// </summary>
    public class TreatmentPlan : ClassBase
    {
        /// <summary>
        /// OrgId and OffId start at 0 while the other ids start at -1. JSON uses the short keys, so
        /// renaming a field does not change stored JSON.
        /// </summary>
        [JsonProperty("_tp1")] public int OrgId;
        [JsonProperty("_tp2")] public int OffId;
        [JsonProperty("_tp3")] public int UserId = -1;
        [JsonProperty("_tp4")] public int ClientId = -1;
        [JsonProperty("_tp5")] public int CreatedByUserId = -1;
        [JsonProperty("_tp6")] public TreatmentPlanType TreatmentPlanType;
        [JsonProperty("_tp7")] public string Name = string.Empty;
        [JsonProperty("_tp8")] public string Description = string.Empty;
        [JsonProperty("_tp9")] public string Value = string.Empty;
        [JsonProperty("_tp10")] public string FilenamesDB = string.Empty;

        public TreatmentPlan()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public TreatmentPlan(SqlDataReader iReader)
        {
            try
            {
                // A NULL or missing id throws here, and the catch skips every later column, so
                // those keep their initializers.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                // A NULL user_id gives 0, not the -1 the field starts with, and the same holds for
                // client_id and by_id.
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                CreatedByUserId = iReader["by_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["by_id"]);
                TreatmentPlanType = (TreatmentPlanType)(iReader["typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["typ"]));
                // DBNull.ToString() returns an empty string, so NULL text columns read as empty
                // rather than null.
                Name = iReader["name"].ToString();
                Description = iReader["dsc"].ToString();
                Value = iReader["val"].ToString();
                FilenamesDB = iReader["filename"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("TreatmentPlan.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public TreatmentPlan(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("TreatmentPlan", "BLUE", ex);
            }
        }

        public TreatmentPlan(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            // There is no try block here, so a node without the o attribute or an s element throws
            // to the caller.
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            // For example, Id 7, Status 1, OrgId 2, OffId 3, user -1, client -1, creator 4 and
            // type 0 give o='7,1,2,3,-1,-1,4,0'.
            xml.Append("<tp x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + UserId + "," + ClientId + "," + CreatedByUserId + "," + (int)TreatmentPlanType + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(Description) + "</s2>");
            // Value and FilenamesDB are escaped with HtmlEncode like the other texts, so markup
            // characters in them stay text inside s3 and s4.
            xml.Append("<s3>" + HttpUtility.HtmlEncode(Value) + "</s3>");
            xml.Append("<s4>" + HttpUtility.HtmlEncode(FilenamesDB) + "</s4>");
            xml.Append("</tp>");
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
            // Positions 0 to 7 must match the writer. Fewer than 8 values throw
            // IndexOutOfRangeException, which only the string constructor catches.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            // A failed TryParse sets the field to 0, so an empty slot reads as 0 rather than -1.
            Int32.TryParse(o[4], out UserId);
            Int32.TryParse(o[5], out ClientId);
            Int32.TryParse(o[6], out CreatedByUserId);
            Int32.TryParse(o[7], out lInt); TreatmentPlanType = (TreatmentPlanType)lInt;
            // Elements are found by name through the node indexer, so their order does not matter,
            // but a missing one gives null and throws on InnerText.
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            Description = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            Value = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            FilenamesDB = HttpUtility.HtmlDecode(iNode["s4"].InnerText);
        }
    }
}
