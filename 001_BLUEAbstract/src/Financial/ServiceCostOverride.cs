/*
 * Holds one cost-override rule and converts it between a database row, a compact XML element and
 * JSON. The rule has the scope it applies to (org, office, user, fee guide, pricing group, service
 * code group or lookup entry) and three corrections, each a double amount with an integer kind.
 * Every value, decimals included, travels in the single "o" attribute, so ToXmlString and
 * parseXMLNode must agree on all sixteen positions. The row and string constructors log failures
 * instead of throwing.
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
    /// A rule that corrects the fee, material and lab costs of services for an office or user:
    /// which fee guide, group or code it applies to, and each correction with its kind.
    /// </summary>
    public class ServiceCostOverride : ClassBase
    {
        [JsonProperty("_sco1")] public int OrgId;
        [JsonProperty("_sco2")] public int OffId;
        /// <summary>
        /// UserId and the four other id fields set to -1 here become 0 when the row constructor
        /// reads a NULL column, so both values can appear.
        /// </summary>
        [JsonProperty("_sco3")] public int UserId = -1;
        [JsonProperty("_sco4")] public int RuleByUserId = -1;
        /// <summary>
        /// FeeGuideType has no named members, so any stored integer is cast into it unchanged.
        /// </summary>
        [JsonProperty("_sco5")] public FeeGuideType FeeGuideType;
        [JsonProperty("_sco6")] public int ServiceCodePricingGroupId = -1;
        [JsonProperty("_sco7")] public int ServiceCodeGroupId = -1;
        [JsonProperty("_sco8")] public int ServiceCodeLUTId = -1;
        /// <summary>
        /// Each correction amount pairs with the integer field after it, which holds its kind.
        /// </summary>
        [JsonProperty("_sco9")] public double FeeCorrection;
        [JsonProperty("_sco10")] public int FeeCorrectionType;
        [JsonProperty("_sco11")] public double MatCorrection;
        [JsonProperty("_sco12")] public int MatCorrectionType;
        [JsonProperty("_sco13")] public double LabCorrection;
        [JsonProperty("_sco14")] public int LabCorrectionType;

        public ServiceCostOverride()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ServiceCostOverride(SqlDataReader iReader)
        {
            try
            {
                // No DBNull check on id: a NULL throws InvalidCastException, the catch logs it,
                // and the other fields keep their defaults.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                RuleByUserId = iReader["rule_by"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["rule_by"]);
                // The fee guide type comes from the column named "num".
                FeeGuideType = (FeeGuideType)(iReader["num"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["num"]));
                ServiceCodePricingGroupId = iReader["scpg_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["scpg_id"]);
                ServiceCodeGroupId = iReader["scg_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["scg_id"]);
                ServiceCodeLUTId = iReader["scLUT_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["scLUT_id"]);
                FeeCorrection = iReader["feeCorr"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["feeCorr"]);
                FeeCorrectionType = iReader["feeCorr_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["feeCorr_typ"]);
                MatCorrection = iReader["matCorr"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["matCorr"]);
                MatCorrectionType = iReader["matCorr_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["matCorr_typ"]);
                LabCorrection = iReader["labCorr"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["labCorr"]);
                LabCorrectionType = iReader["labCorr_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["labCorr_typ"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCostOverride.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ServiceCostOverride(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                // Null or empty input leaves every field at its default, so the -1 ids survive.
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Bad XML here, or a missing "o" attribute or too few values in parseXMLNode,
                    // is caught below and logged.
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCostOverride", "BLUE", ex);
            }
        }

        /// <summary>
        /// No try/catch, so parsing errors reach the caller.
        /// </summary>
        public ServiceCostOverride(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // Sixteen values in field order. The doubles use the invariant culture, whose decimal
            // mark is '.'; under a culture with ',' as its decimal mark, 12.5 would print as
            // "12,5" and split into two slots, shifting every later value. Example:
            // o='4,1,2,9,-1,-1,0,3,-1,-1,12.5,1,0,0,0,0'.
            xml.Append("<sco x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + UserId + "," + RuleByUserId + "," + (int)FeeGuideType + "," + ServiceCodePricingGroupId + "," + ServiceCodeGroupId + "," + ServiceCodeLUTId + "," + FeeCorrection.ToString(CultureInfo.InvariantCulture) + "," + FeeCorrectionType + "," + MatCorrection.ToString(CultureInfo.InvariantCulture) + "," + MatCorrectionType + "," + LabCorrection.ToString(CultureInfo.InvariantCulture) + "," + LabCorrectionType + "'>");
            // There are no child elements; all data is in the attribute.
            xml.Append("</sco>");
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
            // Positions must mirror ToXmlString: indexes 10, 12 and 14 are the amounts, and 11, 13
            // and 15 are their kinds.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            // A value that fails TryParse sets its field to 0.
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            Int32.TryParse(o[4], out UserId);
            Int32.TryParse(o[5], out RuleByUserId);
            Int32.TryParse(o[6], out lInt); FeeGuideType = (FeeGuideType)lInt;
            Int32.TryParse(o[7], out ServiceCodePricingGroupId);
            Int32.TryParse(o[8], out ServiceCodeGroupId);
            Int32.TryParse(o[9], out ServiceCodeLUTId);
            // Parsed with the same invariant culture it was written in, so "12.5" reads back as
            // 12.5 whatever the machine culture is.
            Double.TryParse(o[10], NumberStyles.Any, CultureInfo.InvariantCulture, out FeeCorrection);
            Int32.TryParse(o[11], out FeeCorrectionType);
            Double.TryParse(o[12], NumberStyles.Any, CultureInfo.InvariantCulture, out MatCorrection);
            Int32.TryParse(o[13], out MatCorrectionType);
            Double.TryParse(o[14], NumberStyles.Any, CultureInfo.InvariantCulture, out LabCorrection);
            Int32.TryParse(o[15], out LabCorrectionType);
        }
    }


    /// <summary>
    /// Which fee guide a cost override applies to; stored as a number. No member is named in the
    /// code.
    /// </summary>
    public enum FeeGuideType
    {
    }
}
