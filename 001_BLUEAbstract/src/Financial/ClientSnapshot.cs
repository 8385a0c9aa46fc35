/*
 * Moves one account snapshot between a database row, a flat XML string and JSON. The row
 * constructor maps each column to a field, turning NULL into 0 or DateTime.MinValue. ToXmlString
 * writes all 26 values into the o attribute of an empty cs element, and parseXMLNode reads them
 * back by position. The time is stored as DateTime ticks and the 18 amounts as invariant-culture
 * numbers, so the comma split stays unambiguous. The amounts are only carried here, and nothing in
 * this code adds them up or checks that they agree.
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
    /// The account totals of a patient (or family group) in an office as last computed: what
    /// was billed, credited and is still owed, by the patient and by insurance, in all, this year
    /// and last year.
    /// </summary>
    public class ClientSnapshot : ClassBase
    {
        /// <summary>
        /// JSON is keyed by the short names, so renaming a field does not change stored JSON but
        /// changing a key does.
        /// </summary>
        [JsonProperty("_cs1")] public int OrgId;
        [JsonProperty("_cs2")] public int OffId;
        [JsonProperty("_cs3")] public int ClientId = -1;
        [JsonProperty("_cs4")] public int ClientGroupId = -1;
        [JsonProperty("_cs5")] public SnapShotTypes SnapShotType;
        /// <summary>
        /// Starts at DateTime.MinValue, whose ticks are 0, so an unset time is written as 0 and
        /// parsed back to MinValue.
        /// </summary>
        [JsonProperty("_cs6")] public DateTime TimeOfService = DateTime.MinValue;
        /// <summary>
        /// Each amount has its own column, and the Year2Date and Last groups repeat the billed and
        /// credit pairs for the columns suffixed _yd and _ly.
        /// </summary>
        [JsonProperty("_cs7")] public double BilledPatient;
        [JsonProperty("_cs8")] public double BilledInsurance;
        [JsonProperty("_cs9")] public double CreditPatient;
        [JsonProperty("_cs10")] public double CreditInsurance;
        [JsonProperty("_cs11")] public double BalancePatient;
        [JsonProperty("_cs12")] public double BalanceInsurance;
        [JsonProperty("_cs13")] public double DisCount;
        [JsonProperty("_cs14")] public double Adjusted;
        [JsonProperty("_cs15")] public double BilledPatientYear2Date;
        [JsonProperty("_cs16")] public double BilledInsuranceYear2Date;
        [JsonProperty("_cs17")] public double CreditPatientYear2Date;
        [JsonProperty("_cs18")] public double CreditInsuranceYear2Date;
        [JsonProperty("_cs19")] public double BilledPatientLast;
        [JsonProperty("_cs20")] public double BilledInsuranceLast;
        [JsonProperty("_cs21")] public double CreditPatientLast;
        [JsonProperty("_cs22")] public double CreditInsuranceLast;
        [JsonProperty("_cs23")] public double InsUnAccounted;
        [JsonProperty("_cs24")] public double PatUnAccounted;

        public ClientSnapshot()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ClientSnapshot(SqlDataReader iReader)
        {
            try
            {
                // Id has no NULL check, so a NULL or missing id throws and the catch leaves every
                // later field at its initializer.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                // A NULL client_id or clientgrp_id gives 0, not the -1 these fields start with.
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                ClientGroupId = iReader["clientgrp_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["clientgrp_id"]);
                SnapShotType = (SnapShotTypes)(iReader["typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["typ"]));
                // A NULL tservice keeps DateTime.MinValue, matching the field's initial value.
                TimeOfService = iReader["tservice"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tservice"]);
                BilledPatient = iReader["pat_bill"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_bill"]);
                BilledInsurance = iReader["ins_bill"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_bill"]);
                CreditPatient = iReader["pat_credit"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_credit"]);
                CreditInsurance = iReader["ins_credit"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_credit"]);
                BalancePatient = iReader["pat_balance"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_balance"]);
                BalanceInsurance = iReader["ins_balance"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_balance"]);
                DisCount = iReader["discount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["discount"]);
                Adjusted = iReader["adjusted"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["adjusted"]);
                BilledPatientYear2Date = iReader["pat_bill_yd"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_bill_yd"]);
                BilledInsuranceYear2Date = iReader["ins_bill_yd"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_bill_yd"]);
                CreditPatientYear2Date = iReader["pat_credit_yd"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_credit_yd"]);
                CreditInsuranceYear2Date = iReader["ins_credit_yd"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_credit_yd"]);
                BilledPatientLast = iReader["pat_bill_ly"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_bill_ly"]);
                BilledInsuranceLast = iReader["ins_bill_ly"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_bill_ly"]);
                CreditPatientLast = iReader["pat_credit_ly"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["pat_credit_ly"]);
                CreditInsuranceLast = iReader["ins_credit_ly"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["ins_credit_ly"]);
                InsUnAccounted = iReader["Ins_unaccounted"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["Ins_unaccounted"]);
                // An exception anywhere above stops the remaining columns, so a failure part way
                // leaves earlier fields set and later ones at 0.
                PatUnAccounted = iReader["Pat_unaccounted"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["Pat_unaccounted"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientSnapshot.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ClientSnapshot(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("ClientSnapshot", "BLUE", ex);
            }
        }

        public ClientSnapshot(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            // There is no try block here, so a missing o attribute or fewer than 26 values throws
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
            // For example, Id 9, Status 1, OrgId 2, OffId 3, client 40, group -1, type 0, an unset
            // time and BilledPatient 125.5 start o='9,1,2,3,40,-1,0,0,125.5,...'. The invariant
            // culture keeps 125.5 from becoming 125,5, which would split into two values and shift
            // every later index.
            xml.Append("<cs x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + ClientId + "," + ClientGroupId + "," + (int)SnapShotType + "," + TimeOfService.Ticks + "," + BilledPatient.ToString(CultureInfo.InvariantCulture) + "," + BilledInsurance.ToString(CultureInfo.InvariantCulture) + "," + CreditPatient.ToString(CultureInfo.InvariantCulture) + "," + CreditInsurance.ToString(CultureInfo.InvariantCulture) + "," + BalancePatient.ToString(CultureInfo.InvariantCulture) + "," + BalanceInsurance.ToString(CultureInfo.InvariantCulture) + "," + DisCount.ToString(CultureInfo.InvariantCulture) + "," + Adjusted.ToString(CultureInfo.InvariantCulture) + "," + BilledPatientYear2Date.ToString(CultureInfo.InvariantCulture) + "," + BilledInsuranceYear2Date.ToString(CultureInfo.InvariantCulture) + "," + CreditPatientYear2Date.ToString(CultureInfo.InvariantCulture) + "," + CreditInsuranceYear2Date.ToString(CultureInfo.InvariantCulture) + "," + BilledPatientLast.ToString(CultureInfo.InvariantCulture) + "," + BilledInsuranceLast.ToString(CultureInfo.InvariantCulture) + "," + CreditPatientLast.ToString(CultureInfo.InvariantCulture) + "," + CreditInsuranceLast.ToString(CultureInfo.InvariantCulture) + "," + InsUnAccounted.ToString(CultureInfo.InvariantCulture) + "," + PatUnAccounted.ToString(CultureInfo.InvariantCulture) + "'>");
            // No child elements are written, so the whole snapshot lives in the o attribute.
            xml.Append("</cs>");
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
            // Indices 0 to 25 follow the writer's order exactly: 0 to 6 are ints, 7 is ticks, and
            // 8 to 25 are amounts.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            Int32.TryParse(o[4], out ClientId);
            Int32.TryParse(o[5], out ClientGroupId);
            // The int is cast to SnapShotTypes with no range check, so an unknown number stays as
            // an undefined enum value.
            Int32.TryParse(o[6], out lInt); SnapShotType = (SnapShotTypes)lInt;
            // Ticks need Int64, and a failed parse yields 0 and so DateTime.MinValue. new
            // DateTime(ticks) gives DateTimeKind.Unspecified, and a negative or too large tick
            // count throws ArgumentOutOfRangeException.
            Int64.TryParse(o[7], out lLong); TimeOfService = new DateTime(lLong);
            // A failed parse sets the amount to 0. NumberStyles.Any accepts a leading sign and
            // exponents such as 1E-05, which ToString produces for small values, so these
            // round-trip.
            Double.TryParse(o[8], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledPatient);
            Double.TryParse(o[9], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledInsurance);
            Double.TryParse(o[10], NumberStyles.Any, CultureInfo.InvariantCulture, out CreditPatient);
            Double.TryParse(o[11], NumberStyles.Any, CultureInfo.InvariantCulture, out CreditInsurance);
            Double.TryParse(o[12], NumberStyles.Any, CultureInfo.InvariantCulture, out BalancePatient);
            Double.TryParse(o[13], NumberStyles.Any, CultureInfo.InvariantCulture, out BalanceInsurance);
            Double.TryParse(o[14], NumberStyles.Any, CultureInfo.InvariantCulture, out DisCount);
            Double.TryParse(o[15], NumberStyles.Any, CultureInfo.InvariantCulture, out Adjusted);
            Double.TryParse(o[16], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledPatientYear2Date);
            Double.TryParse(o[17], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledInsuranceYear2Date);
            Double.TryParse(o[18], NumberStyles.Any, CultureInfo.InvariantCulture, out CreditPatientYear2Date);
            Double.TryParse(o[19], NumberStyles.Any, CultureInfo.InvariantCulture, out CreditInsuranceYear2Date);
            Double.TryParse(o[20], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledPatientLast);
            Double.TryParse(o[21], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledInsuranceLast);
            Double.TryParse(o[22], NumberStyles.Any, CultureInfo.InvariantCulture, out CreditPatientLast);
            Double.TryParse(o[23], NumberStyles.Any, CultureInfo.InvariantCulture, out CreditInsuranceLast);
            Double.TryParse(o[24], NumberStyles.Any, CultureInfo.InvariantCulture, out InsUnAccounted);
            // Reading stops at index 25, so extra trailing values are ignored rather than causing
            // a failure.
            Double.TryParse(o[25], NumberStyles.Any, CultureInfo.InvariantCulture, out PatUnAccounted);
        }
    }
}
