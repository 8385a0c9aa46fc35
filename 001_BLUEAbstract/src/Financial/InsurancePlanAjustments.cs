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
    /// Adjustments to an insurance policy's plan as of a date: what is adjusted and the
    /// deductible paid so far.
    /// </summary>
    public class InsurancePlanAjustments : ClassBase
    {
        [JsonProperty("_ipa1")] public int PolicyId = -1;
        [JsonProperty("_ipa2")] public DateTime PlanAjustAsOf = DateTime.MinValue;
        [JsonProperty("_ipa3")] public string PlanAjustm = string.Empty;
        [JsonProperty("_ipa4")] public string TotalDedPaid = string.Empty;

        public InsurancePlanAjustments()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public InsurancePlanAjustments(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                PolicyId = iReader["policy_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["policy_id"]);
                PlanAjustAsOf = iReader["planAjustAsOf"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["planAjustAsOf"]);
                PlanAjustm = iReader["planAjustm"].ToString();
                TotalDedPaid = iReader["totalDedPaid"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("InsurancePlanAjustments.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public InsurancePlanAjustments(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("InsurancePlanAjustments", "BLUE", ex);
            }
        }

        public InsurancePlanAjustments(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<ipa x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + PolicyId + "," + PlanAjustAsOf.Ticks + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(PlanAjustm) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(TotalDedPaid) + "</s2>");
            xml.Append("</ipa>");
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
            Int32.TryParse(o[2], out PolicyId);
            Int64.TryParse(o[3], out lLong); PlanAjustAsOf = new DateTime(lLong);
            PlanAjustm = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            TotalDedPaid = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
        }
    }
}
