/*
 * Holds one payment record and moves it between a database row, a compact XML string and JSON. The
 * SqlDataReader constructor fills fields from named columns. ToXmlString packs every number into
 * one comma-separated "o" attribute plus four text elements, and parseXMLNode reads that layout
 * back by position, so the writer and the reader must change together. CloneServicePayment gives a
 * copy whose Children can be changed without touching the original's.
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
    /// One payment on a bill or bill item, by a patient or an insurance carrier. A parent payment
    /// (a cheque, say) is split into child payments that point at it through ParentId.
    /// </summary>
    public class ServicePayment : ClassBase
    {
        /// <summary>
        /// JSON uses the short keys in the attributes rather than the field names, so a field can
        /// be renamed freely, but changing a key stops JSON written earlier from filling that
        /// field.
        /// </summary>
        [JsonProperty("_spy1")] public int ParentId = -1;
        [JsonProperty("_spy2")] public int ServiceBillId = -1;
        [JsonProperty("_spy3")] public int ServiceBillItemId = -1;
        [JsonProperty("_spy4")] public int CarrierId = -1;
        [JsonProperty("_spy5")] public int ByClientId = -1;
        [JsonProperty("_spy6")] public int ForClientId = -1;
        [JsonProperty("_spy7")] public int OrgId;
        [JsonProperty("_spy8")] public int OffId;
        [JsonProperty("_spy9")] public int ByUserId = -1;
        [JsonProperty("_spy10")] public int ForUserId = -1;
        [JsonProperty("_spy11")] public int ProvUserId = -1;
        [JsonProperty("_spy12")] public int RefId = -1;
        [JsonProperty("_spy13")] public int ClientGroupId = -1;
        [JsonProperty("_spy14")] public int InsuranceId = -1;
        [JsonProperty("_spy15")] public int PolicyId = -1;
        [JsonProperty("_spy16")] public double Amount;
        [JsonProperty("_spy17")] public double OrigAmount;
        [JsonProperty("_spy18")] public double BilledAmount;
        [JsonProperty("_spy19")] public ServicePaymentGeneralTypes PaymentType;
        [JsonProperty("_spy20")] public ServicePaymentTraxTypes TransactionType;
        [JsonProperty("_spy21")] public InsuranceTypes InsuranceType;
        [JsonProperty("_spy22")] public bool IsInsurancePayment;
        [JsonProperty("_spy23")] public bool IsParentPayment;
        /// <summary>
        /// DateTime.MinValue marks a time that isn't set; a NULL column gives it in the reader
        /// constructor, and 0 ticks give it back from the XML.
        /// </summary>
        [JsonProperty("_spy24")] public DateTime TimeStamp = DateTime.MinValue;
        [JsonProperty("_spy25")] public DateTime TimeOfPayment = DateTime.MinValue;
        [JsonProperty("_spy26")] public DateTime TimeOfOrigPayment = DateTime.MinValue;
        [JsonProperty("_spy27")] public DateTime TimeOfDeposit = DateTime.MinValue;
        [JsonProperty("_spy28")] public string Note = string.Empty;
        [JsonProperty("_spy29")] public string CarrierName = string.Empty;
        [JsonProperty("_spy30")] public string PayDocNo = string.Empty;
        [JsonProperty("_spy31")] public string PaymentDepositTo = string.Empty;

        /// <summary>
        /// The payments a parent payment is split into.
        /// </summary>
        [JsonProperty("_spy32")] public List<ServicePayment> Children = new List<ServicePayment>();

        /// <summary>
        /// Keeps the field defaults: -1 for most ids, 0 for OrgId, OffId, the amounts and the
        /// enums, false for the flags, DateTime.MinValue for times and empty strings for text.
        /// </summary>
        public ServicePayment()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ServicePayment(SqlDataReader iReader)
        {
            try
            {
                // id has no DBNull check, so a NULL id throws before any other field is set and
                // the whole object keeps its defaults.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                // For these id columns a NULL becomes 0, not the -1 the field starts with.
                ParentId = iReader["parent_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["parent_id"]);
                ServiceBillId = iReader["bill_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["bill_id"]);
                ServiceBillItemId = iReader["billItem_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["billItem_id"]);
                CarrierId = iReader["carrier_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["carrier_id"]);
                ByClientId = iReader["byclient_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["byclient_id"]);
                ForClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                ByUserId = iReader["byuser_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["byuser_id"]);
                ForUserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                ProvUserId = iReader["provUser_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["provUser_id"]);
                RefId = iReader["ref_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["ref_id"]);
                ClientGroupId = iReader["clientgrp_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["clientgrp_id"]);
                InsuranceId = iReader["clientins_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["clientins_id"]);
                Amount = iReader["amount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["amount"]);
                OrigAmount = iReader["orig_amount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["orig_amount"]);
                BilledAmount = iReader["billed_amount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["billed_amount"]);
                PaymentType = (ServicePaymentGeneralTypes)(iReader["pay_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["pay_typ"]));
                TransactionType = (ServicePaymentTraxTypes)(iReader["trax_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["trax_typ"]));
                InsuranceType = (InsuranceTypes)(iReader["insType_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["insType_typ"]));
                // A NULL flag column gives false.
                IsInsurancePayment = iReader["isInspay"] == DBNull.Value ? false : Convert.ToBoolean(iReader["isInspay"]);
                IsParentPayment = iReader["isPrntpay"] == DBNull.Value ? false : Convert.ToBoolean(iReader["isPrntpay"]);
                TimeStamp = iReader["timestamp"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["timestamp"]);
                TimeOfPayment = iReader["timeofpay"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["timeofpay"]);
                TimeOfOrigPayment = iReader["timeoforigpay"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["timeoforigpay"]);
                TimeOfDeposit = iReader["timeofdeposit"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["timeofdeposit"]);
                // DBNull.ToString() returns an empty string, so NULL text columns need no check.
                Note = iReader["note"].ToString();
                CarrierName = iReader["insname"].ToString();
                PayDocNo = iReader["paydocno"].ToString();
                PaymentDepositTo = iReader["depositto"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServicePayment.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ServicePayment(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Malformed text makes LoadXml throw, and a short "o" list throws inside
                    // parseXMLNode; both land in the catch below, keeping any fields parsed before
                    // the failure.
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServicePayment", "BLUE", ex);
            }
        }

        /// <summary>
        /// There is no try block here, so a missing "o" attribute, too few values or a missing s1
        /// to s4 element throws to the caller.
        /// </summary>
        public ServicePayment(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // This order is the index table parseXMLNode reads: Id o[0], Status o[1], the fifteen
            // ids o[2] to o[16], the amounts o[17] to o[19], the three enums o[20] to o[22], the
            // flags as 1 or 0 at o[23] and o[24], and the four times as ticks at o[25] to o[28],
            // 29 values in all. Amounts use the invariant culture, so 12.5 is written "12.5"; a
            // culture writing "12,5" would add a comma and shift every later value.
            xml.Append("<spy x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + ParentId + "," + ServiceBillId + "," + ServiceBillItemId + "," + CarrierId + "," + ByClientId + "," + ForClientId + "," + OrgId + "," + OffId + "," + ByUserId + "," + ForUserId + "," + ProvUserId + "," + RefId + "," + ClientGroupId + "," + InsuranceId + "," + PolicyId + "," + Amount.ToString(CultureInfo.InvariantCulture) + "," + OrigAmount.ToString(CultureInfo.InvariantCulture) + "," + BilledAmount.ToString(CultureInfo.InvariantCulture) + "," + (int)PaymentType + "," + (int)TransactionType + "," + (int)InsuranceType + "," + (IsInsurancePayment ? 1 : 0) + "," + (IsParentPayment ? 1 : 0) + "," + TimeStamp.Ticks + "," + TimeOfPayment.Ticks + "," + TimeOfOrigPayment.Ticks + "," + TimeOfDeposit.Ticks + "'>");
            // HtmlEncode turns characters such as < and & into entities, so a note containing them
            // can't break the surrounding element.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Note) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(CarrierName) + "</s2>");
            xml.Append("<s3>" + HttpUtility.HtmlEncode(PayDocNo) + "</s3>");
            xml.Append("<s4>" + HttpUtility.HtmlEncode(PaymentDepositTo) + "</s4>");
            // Children are not written, so an object read back from this string starts with an
            // empty Children list.
            xml.Append("</spy>");
            return xml.ToString();
        }

        /// <summary>
        /// The chosen CompactType only goes into the x attribute; the content written is the same
        /// for every type.
        /// </summary>
        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Full);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            int lInt;
            long lLong;
            // Values are read by position to match ToXmlString; fewer than 29 values throws
            // IndexOutOfRangeException at the first missing index.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            // TryParse writes 0 when it fails, so an unreadable id becomes 0 rather than -1, and
            // no error is raised.
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out ParentId);
            Int32.TryParse(o[3], out ServiceBillId);
            Int32.TryParse(o[4], out ServiceBillItemId);
            Int32.TryParse(o[5], out CarrierId);
            Int32.TryParse(o[6], out ByClientId);
            Int32.TryParse(o[7], out ForClientId);
            Int32.TryParse(o[8], out OrgId);
            Int32.TryParse(o[9], out OffId);
            Int32.TryParse(o[10], out ByUserId);
            Int32.TryParse(o[11], out ForUserId);
            Int32.TryParse(o[12], out ProvUserId);
            Int32.TryParse(o[13], out RefId);
            Int32.TryParse(o[14], out ClientGroupId);
            Int32.TryParse(o[15], out InsuranceId);
            Int32.TryParse(o[16], out PolicyId);
            // NumberStyles.Any with the invariant culture reads the "." decimal point that
            // ToXmlString writes.
            Double.TryParse(o[17], NumberStyles.Any, CultureInfo.InvariantCulture, out Amount);
            Double.TryParse(o[18], NumberStyles.Any, CultureInfo.InvariantCulture, out OrigAmount);
            Double.TryParse(o[19], NumberStyles.Any, CultureInfo.InvariantCulture, out BilledAmount);
            Int32.TryParse(o[20], out lInt); PaymentType = (ServicePaymentGeneralTypes)lInt;
            Int32.TryParse(o[21], out lInt); TransactionType = (ServicePaymentTraxTypes)lInt;
            Int32.TryParse(o[22], out lInt); InsuranceType = (InsuranceTypes)lInt;
            // Only the exact text "1" counts as true, which matches the 1 or 0 written out.
            IsInsurancePayment = o[23] == "1";
            IsParentPayment = o[24] == "1";
            // Ticks restore the exact instant, and 0 ticks come back as DateTime.MinValue. The
            // rebuilt value has Kind Unspecified whatever Kind was written.
            Int64.TryParse(o[25], out lLong); TimeStamp = new DateTime(lLong);
            Int64.TryParse(o[26], out lLong); TimeOfPayment = new DateTime(lLong);
            Int64.TryParse(o[27], out lLong); TimeOfOrigPayment = new DateTime(lLong);
            Int64.TryParse(o[28], out lLong); TimeOfDeposit = new DateTime(lLong);
            // A missing s1 to s4 element makes the indexer return null, and reading InnerText then
            // throws a NullReferenceException.
            Note = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            CarrierName = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            PayDocNo = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            PaymentDepositTo = HttpUtility.HtmlDecode(iNode["s4"].InnerText);
        }

        /// <summary>
        /// A copy with its own list of copied children.
        /// </summary>
        public ServicePayment CloneServicePayment()
        {
            // MemberwiseClone alone would leave both copies sharing one Children list object.
            ServicePayment clone = (ServicePayment)MemberwiseClone();
            // Each child is cloned recursively, so the copy's whole tree of children is separate
            // from the original's.
            clone.Children = Children.ConvertAll(child => child.CloneServicePayment());
            return clone;
        }
    }
}
