/*
 * Moves one claim transaction record between a database row, a flat XML string and JSON. The row
 * constructor maps each column to a field. ToXmlString packs the seventeen numeric values into the
 * o attribute and the five texts into s1 to s5, and parseXMLNode reads them back by position and
 * element name. The send and receive frames are held as plain strings and are only escaped for
 * XML, never parsed here. timeZoneDelta is the one fractional number, and it is written and read
 * with the invariant culture so its decimal point cannot clash with the commas.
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
    /// One insurance claim transaction (EDI) of a bill: the carriers it went to, the frames sent
    /// and received, and its state.
    /// </summary>
    public class ClaimTransaction : ClassBase
    {
        /// <summary>
        /// JSON uses the short keys, so the keys, not the field names, must stay fixed for stored
        /// JSON to load.
        /// </summary>
        [JsonProperty("_ct1")] public int OrgId;
        [JsonProperty("_ct2")] public int OffId;
        [JsonProperty("_ct3")] public int UserId = -1;
        [JsonProperty("_ct4")] public int ClientId = -1;
        [JsonProperty("_ct5")] public int ServiceBillId = -1;
        [JsonProperty("_ct6")] public int OffSeqNo;
        /// <summary>
        /// Counts start at 0 and carrier ids at -1, but the row constructor gives 0 for any NULL
        /// numeric column, ids included.
        /// </summary>
        [JsonProperty("_ct7")] public int PriCarrierTransCount;
        [JsonProperty("_ct8")] public int SecCarrierTransCount;
        [JsonProperty("_ct9")] public int PriCarrierId = -1;
        [JsonProperty("_ct10")] public int SecCarrierId = -1;
        /// <summary>
        /// TransStatus stays a plain int, unlike the enum-typed fields below, and both kinds are
        /// written and read as numbers.
        /// </summary>
        [JsonProperty("_ct11")] public int TransStatus;
        [JsonProperty("_ct12")] public CDAnetFormatVersion FormatVersion;
        [JsonProperty("_ct13")] public EDI_Transactions Transaction_Code;
        [JsonProperty("_ct14")] public InsuranceTypes InsuranceType;
        [JsonProperty("_ct15")] public double timeZoneDelta;
        [JsonProperty("_ct16")] public string SoftwareSysId = string.Empty;
        [JsonProperty("_ct17")] public string TransRefNo = string.Empty;
        [JsonProperty("_ct18")] public string TransFrame_send = string.Empty;
        [JsonProperty("_ct19")] public string TransFrame_receive = string.Empty;
        [JsonProperty("_ct20")] public string Extra = string.Empty;

        public ClaimTransaction()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ClaimTransaction(SqlDataReader iReader)
        {
            try
            {
                // Id has no NULL check, so a NULL or missing id throws and the catch skips all
                // later columns.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                ServiceBillId = iReader["sb_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["sb_id"]);
                OffSeqNo = iReader["offSeqNo"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["offSeqNo"]);
                PriCarrierTransCount = iReader["priCarrCount"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["priCarrCount"]);
                SecCarrierTransCount = iReader["secCarrCount"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["secCarrCount"]);
                PriCarrierId = iReader["priCarr_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["priCarr_id"]);
                SecCarrierId = iReader["secCarr_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["secCarr_id"]);
                TransStatus = iReader["tranStat_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["tranStat_typ"]);
                FormatVersion = (CDAnetFormatVersion)(iReader["version_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["version_typ"]));
                Transaction_Code = (EDI_Transactions)(iReader["code_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["code_typ"]));
                InsuranceType = (InsuranceTypes)(iReader["insurance_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["insurance_typ"]));
                timeZoneDelta = iReader["tz_delta"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["tz_delta"]);
                SoftwareSysId = iReader["softwareId"].ToString();
                TransRefNo = iReader["tranRefNo"].ToString();
                // Frames are stored as text, and a NULL column gives an empty string through
                // DBNull.ToString().
                TransFrame_send = iReader["frame"].ToString();
                TransFrame_receive = iReader["frameRec"].ToString();
                Extra = iReader["extra_inf"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClaimTransaction.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ClaimTransaction(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("ClaimTransaction", "BLUE", ex);
            }
        }

        public ClaimTransaction(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            // There is no try block here, so a missing o attribute, a short list or a missing s
            // element throws to the caller.
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            // The enums are cast to int, and timeZoneDelta goes through the invariant culture, so
            // -3.5 becomes "-3.5". A culture with a decimal comma would give "-3,5", which splits
            // into "-3" and "5", and o[16] would then read back as -3.
            xml.Append("<ct x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + UserId + "," + ClientId + "," + ServiceBillId + "," + OffSeqNo + "," + PriCarrierTransCount + "," + SecCarrierTransCount + "," + PriCarrierId + "," + SecCarrierId + "," + TransStatus + "," + (int)FormatVersion + "," + (int)Transaction_Code + "," + (int)InsuranceType + "," + timeZoneDelta.ToString(CultureInfo.InvariantCulture) + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(SoftwareSysId) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(TransRefNo) + "</s2>");
            // HtmlEncode keeps <, > and & inside the frames from being read as markup.
            xml.Append("<s3>" + HttpUtility.HtmlEncode(TransFrame_send) + "</s3>");
            xml.Append("<s4>" + HttpUtility.HtmlEncode(TransFrame_receive) + "</s4>");
            xml.Append("<s5>" + HttpUtility.HtmlEncode(Extra) + "</s5>");
            xml.Append("</ct>");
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
            // All 17 positions are read by index in the writer's order, so a new field must be
            // appended at the same index on both sides.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            Int32.TryParse(o[4], out UserId);
            Int32.TryParse(o[5], out ClientId);
            Int32.TryParse(o[6], out ServiceBillId);
            Int32.TryParse(o[7], out OffSeqNo);
            Int32.TryParse(o[8], out PriCarrierTransCount);
            Int32.TryParse(o[9], out SecCarrierTransCount);
            Int32.TryParse(o[10], out PriCarrierId);
            Int32.TryParse(o[11], out SecCarrierId);
            Int32.TryParse(o[12], out TransStatus);
            // Enum values are cast back from int with no range check, so an unknown number
            // survives as an undefined enum value.
            Int32.TryParse(o[13], out lInt); FormatVersion = (CDAnetFormatVersion)lInt;
            Int32.TryParse(o[14], out lInt); Transaction_Code = (EDI_Transactions)lInt;
            Int32.TryParse(o[15], out lInt); InsuranceType = (InsuranceTypes)lInt;
            // NumberStyles.Any with the invariant culture accepts the sign and decimal point the
            // writer produced, and a failed parse sets 0.
            Double.TryParse(o[16], NumberStyles.Any, CultureInfo.InvariantCulture, out timeZoneDelta);
            SoftwareSysId = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            TransRefNo = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            TransFrame_send = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            TransFrame_receive = HttpUtility.HtmlDecode(iNode["s4"].InnerText);
            // Each s element is looked up by name, so element order does not matter, but a missing
            // one throws on InnerText.
            Extra = HttpUtility.HtmlDecode(iNode["s5"].InnerText);
        }
    }
}
