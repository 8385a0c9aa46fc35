/*
 * Holds one insurance policy record and moves it between a SQL data reader, a compact XML form,
 * JSON and in-memory copies. The SqlDataReader constructor fills fields from named columns,
 * ToXmlString writes them out, and parseXMLNode reads them back, so the writer and the parser must
 * agree on field order. Coverage amounts, adjustments and deductible totals live as separate
 * double fields but are stored and transmitted as pipe-joined strings through the PlanDetails,
 * PlanAjustm and TotalDedPaid properties. Equals and CoverageItemsEqual compare two policies, and
 * Clone copies one while giving the copy its own coverage item list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using HttpUtility = System.Web.HttpUtility;

namespace BLUE.Abstract.Financial
{
    /// <summary>
    /// Implements ICloneable through Clone and IEquatable through Equals; other behavior comes from
    /// ClassBase, whose Id, Status and XML methods are used here.
    /// </summary>
    public class InsurancePolicy : ClassBase, ICloneable, IEquatable<InsurancePolicy>
    {
        /// <summary>
        /// Declared with new, so this field hides the base-class member of the same name; code
        /// holding the object as ClassBase reads the base member, not this one.
        /// </summary>
        [JsonProperty("_ip1")]
        public new DateTime Timestamp = DateTime.Now;
        /// <summary>
        /// Also hides a base-class member; -1 is the value kept when nothing has been loaded.
        /// </summary>
        [JsonProperty("_ip2")]
        public new int ByUserId = -1;
        [JsonProperty("_ip4")]
        public int OrgId = -1;
        [JsonProperty("_ip3")]
        public int OffId;
        [JsonProperty("_ip5")]
        public int RefId = -1;
        [JsonProperty("_ip6")]
        public int SubscriberClientId = -1;
        [JsonProperty("_ip7")]
        public string SubscriberCardNumber = string.Empty;
        [JsonProperty("_ip16")]
        public int CardSequence = 0;
        [JsonProperty("_ip8")]
        public string SubscriberId = string.Empty;
        [JsonProperty("_ip9")]
        public string SubscriberName = string.Empty;
        [JsonProperty("_ip10")]
        public int InsuranceCarrierId = -1;
        [JsonProperty("_ip11")]
        public string InsuranceCarrierName = string.Empty;
        [JsonProperty("_ip12")]
        public string PolicyPlanN = string.Empty;
        [JsonProperty("_ip13")]
        public string PolicyDivSec = string.Empty;
        [JsonProperty("_ip14")]
        public string PolicyDescription = string.Empty;
        /// <summary>
        /// Written and read only by the Complete XML form, as a nested element; the SqlDataReader
        /// constructor leaves it as a fresh empty carrier.
        /// </summary>
        [JsonProperty("_ip15")]
        public InsuranceCarrier Carrier = new InsuranceCarrier();
        /// <summary>
        /// The SqlDataReader constructor maps a null column to 32 cast to this enum; the XML forms
        /// carry it as a short.
        /// </summary>
        [JsonProperty("_ip17")]
        public PlanFlags PlanFlag = PlanFlags.None;
        [JsonProperty("_ip18")]
        public int RemarksCode = 0;
        [JsonProperty("_ip19")]
        public int BandNumber = 0;
        [JsonProperty("_ip20")]
        public int FamilyNumber = 0;
        [JsonProperty("_ip21")]
        public int DependantPlan;
        [JsonProperty("_ip22")]
        public string CompanyName = string.Empty;
        [JsonProperty("_ip23")]
        public InsurancePayeeType Payee = InsurancePayeeType.Dentist;
        [JsonProperty("_ip24")]
        public string Notes = string.Empty;
        /// <summary>
        /// 1900-01-01 stands for an unset date here and in the reader constructor whenever the
        /// column is null.
        /// </summary>
        [JsonProperty("_ip25")]
        public DateTime AnniversaryDate = new DateTime(1900, 1, 1);
        [JsonProperty("_ip26")]
        public DateTime PlanAjustAsOfDate = new DateTime(1900, 1, 1);
        [JsonProperty("_ip27")]
        public int ServiceCodeGroupId = 0;
        /// <summary>
        /// Together with RecallIntervalType, defaults to a value of 6 in months.
        /// </summary>
        [JsonProperty("_ip28")]
        public int RecallIntervalValue = 6;
        [JsonProperty("_ip29")]
        public TimeMajorTypes RecallIntervalType = TimeMajorTypes.Months;
        [JsonProperty("_ip30")]
        public int DependantAge = 0;
        [JsonProperty("_ip31")]
        public int StudentCoveredUntil = 0;
        [JsonProperty("_ip32")]
        public InsuranceSubmissionType SubmitTo;
        /// <summary>
        /// These three flags have no JSON names of their own; they travel as the Options string, in
        /// the order assignment, dependants covered separately, signature.
        /// </summary>
        public bool opAllowsAssignment = true;
        public bool opRequiresSignature;
        public bool opDependantsCoveredSeparate;
        /// <summary>
        /// Written at position 12 to 15 of the PlanDetails string, after the twelve single and
        /// family values, and default to 1, unlike the -1 used by the other amounts.
        /// </summary>
        public double Basic = 1;
        public double Major = 1;
        public double Ortho = 1;
        public double Prevent = 1;
        /// <summary>
        /// Single and family coverage values, deductibles and maxima default to -1 and are stored
        /// through PlanDetails at positions 0 to 11.
        /// </summary>
        public double SingleBasic = -1;
        public double SingleMajor = -1;
        public double SingleOrtho = -1;
        public double SinglePrevent = -1;
        public double FamilyBasic = -1;
        public double FamilyMajor = -1;
        public double FamilyOrtho = -1;
        public double FamilyPrevent = -1;
        public double SingleDeductible = -1;
        public double FamilyDeductible = -1;
        public double CombinedMax = -1;
        public double PlanMax = -1;
        /// <summary>
        /// The twelve adjustment values map one-to-one, in this order, onto the parts of the
        /// PlanAjustm string.
        /// </summary>
        public double AdjustSingleBasic = -1;
        public double AdjustSingleMajor = -1;
        public double AdjustSingleOrtho = -1;
        public double AdjustSinglePrevent = -1;
        public double AdjustFamilyBasic = -1;
        public double AdjustFamilyMajor = -1;
        public double AdjustFamilyOrtho = -1;
        public double AdjustFamilyPrevent = -1;
        public double AdjustSingleDeductible = -1;
        public double AdjustFamilyDeductible = -1;
        public double AdjustCombinedMax = -1;
        public double AdjustPlanMax = -1;
        /// <summary>
        /// The twelve deductible-paid totals map one-to-one, in this order, onto the parts of the
        /// TotalDedPaid string.
        /// </summary>
        public double TotalDedSingleBasic = -1;
        public double TotalDedSingleMajor = -1;
        public double TotalDedSingleOrtho = -1;
        public double TotalDedSinglePrevent = -1;
        public double TotalDedFamilyBasic = -1;
        public double TotalDedFamilyMajor = -1;
        public double TotalDedFamilyOrtho = -1;
        public double TotalDedFamilyPrevent = -1;
        public double TotalDedSingleDeductible = -1;
        public double TotalDedFamilyDeductible = -1;
        public double TotalDedCombinedMax = -1;
        public double TotalDedPlanMax = -1;
        /// <summary>
        /// Filled only by the Complete XML form from the l element; Clone gives each copy its own
        /// list of cloned items.
        /// </summary>
        [JsonProperty("_ip33")]
        public List<InsuranceCodeCoverageItem> CodeCoverageItems = new List<InsuranceCodeCoverageItem>();

        /// <summary>
        /// Only this constructor sets Status to Active explicitly.
        /// </summary>
        public InsurancePolicy()
        {
            Status = StatusType.Active;
        }

        /// <summary>
        /// An empty string skips parsing and leaves every field at its initializer. Malformed XML
        /// or a parse failure is logged and not rethrown, so the caller still gets an object whose
        /// fields may be partly filled.
        /// </summary>
        public InsurancePolicy(string iXmlString, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            try
            {
                if (iXmlString != "")
                {
                    var document = new XmlDocument();
                    document.LoadXml(iXmlString);
                    parseXMLNode(document.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("InsurancePolicy", "BLUE", e);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one has no try block of its own, but parseXMLNode
        /// catches and logs its own errors.
        /// </summary>
        public InsurancePolicy(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Builds a policy from the current row of an open reader; the caller must already have
        /// advanced the reader to a row. The block below resets the fields to their usual initial
        /// values, so any column that fails to read leaves the matching field at that value.
        /// </summary>
        public InsurancePolicy(SqlDataReader iReader)
        {
            Timestamp = DateTime.Now;
            ByUserId = -1;
            OrgId = -1;
            RefId = -1;
            SubscriberClientId = -1;
            SubscriberCardNumber = string.Empty;
            SubscriberId = string.Empty;
            SubscriberName = string.Empty;
            InsuranceCarrierId = -1;
            InsuranceCarrierName = string.Empty;
            PolicyPlanN = string.Empty;
            PolicyDivSec = string.Empty;
            PolicyDescription = string.Empty;
            Carrier = new InsuranceCarrier();
            PlanFlag = PlanFlags.None;
            CompanyName = string.Empty;
            Payee = InsurancePayeeType.Dentist;
            Notes = string.Empty;
            AnniversaryDate = new DateTime(1900, 1, 1);
            PlanAjustAsOfDate = new DateTime(1900, 1, 1);
            RecallIntervalValue = 6;
            RecallIntervalType = TimeMajorTypes.Months;
            opAllowsAssignment = true;
            Basic = 1;
            Major = 1;
            Ortho = 1;
            Prevent = 1;
            SingleBasic = -1;
            SingleMajor = -1;
            SingleOrtho = -1;
            SinglePrevent = -1;
            FamilyBasic = -1;
            FamilyMajor = -1;
            FamilyOrtho = -1;
            FamilyPrevent = -1;
            SingleDeductible = -1;
            FamilyDeductible = -1;
            CombinedMax = -1;
            PlanMax = -1;
            AdjustSingleBasic = -1;
            AdjustSingleMajor = -1;
            AdjustSingleOrtho = -1;
            AdjustSinglePrevent = -1;
            AdjustFamilyBasic = -1;
            AdjustFamilyMajor = -1;
            AdjustFamilyOrtho = -1;
            AdjustFamilyPrevent = -1;
            AdjustSingleDeductible = -1;
            AdjustFamilyDeductible = -1;
            AdjustCombinedMax = -1;
            AdjustPlanMax = -1;
            TotalDedSingleBasic = -1;
            TotalDedSingleMajor = -1;
            TotalDedSingleOrtho = -1;
            TotalDedSinglePrevent = -1;
            TotalDedFamilyBasic = -1;
            TotalDedFamilyMajor = -1;
            TotalDedFamilyOrtho = -1;
            TotalDedFamilyPrevent = -1;
            TotalDedSingleDeductible = -1;
            TotalDedFamilyDeductible = -1;
            TotalDedCombinedMax = -1;
            TotalDedPlanMax = -1;
            CodeCoverageItems = new List<InsuranceCodeCoverageItem>();
            // Columns are read in this order, and the first failing conversion ends the block.
            // Fields read before it keep their new values and later ones keep their initial
            // values. For example, a null scpg_id throws, because Convert.ToInt32 cannot convert
            // DBNull, and RecallIntervalValue and every field after it are left unchanged.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = Convert.ToInt32(iReader["off_id"]);
                // Only ref_id, cardseq, planflag_typ, remarksCode, bandNo, familyNo and the two
                // date columns are checked for DBNull; each falls back to its field default.
                RefId = iReader["ref_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["ref_id"]);
                Payee = (InsurancePayeeType)Convert.ToInt16(iReader["payee_typ"]);
                SubscriberCardNumber = iReader["subsCardNo"].ToString();
                PolicyPlanN = iReader["policyNo"].ToString();
                PolicyDivSec = iReader["policyDiv"].ToString();
                PolicyDescription = iReader["policyDesc"].ToString();
                SubscriberId = iReader["subsId"].ToString();
                SubscriberClientId = Convert.ToInt32(iReader["subsclient_id"]);
                CompanyName = iReader["companyName"].ToString();
                CardSequence = iReader["cardseq"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["cardseq"]);
                PlanFlag = (PlanFlags)(iReader["planflag_typ"] == DBNull.Value
                    ? 32
                    : Convert.ToInt32(iReader["planflag_typ"]));
                RemarksCode = iReader["remarksCode"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["remarksCode"]);
                BandNumber = iReader["bandNo"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["bandNo"]);
                FamilyNumber = iReader["familyNo"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["familyNo"]);
                InsuranceCarrierId = Convert.ToInt32(iReader["insCarrier_id"]);
                ServiceCodeGroupId = Convert.ToInt32(iReader["scpg_id"]);
                RecallIntervalValue = Convert.ToInt32(iReader["recall_interval"]);
                RecallIntervalType = (TimeMajorTypes)Convert.ToInt16(iReader["recall_interval_typ"]);
                AnniversaryDate = iReader["date_anniversary"] == DBNull.Value
                    ? new DateTime(1900, 1, 1)
                    : Convert.ToDateTime(iReader["date_anniversary"]);
                PlanAjustAsOfDate = iReader["date_asof"] == DBNull.Value
                    ? new DateTime(1900, 1, 1)
                    : Convert.ToDateTime(iReader["date_asof"]);
                DependantAge = Convert.ToInt32(iReader["depAge"]);
                StudentCoveredUntil = Convert.ToInt32(iReader["stuCovTil"]);
                SubmitTo = (InsuranceSubmissionType)Convert.ToInt16(iReader["submission_typ"]);
                // These four columns go through the string property setters, which split them back
                // into the individual flag and amount fields; a blank options or planDetails value
                // leaves those fields untouched.
                Options = iReader["options"].ToString();
                PlanDetails = iReader["planDetails"].ToString();
                PlanAjustm = iReader["planAdj"].ToString();
                TotalDedPaid = iReader["totalDedPaid"].ToString();
                Notes = iReader["notes"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Timestamp = Convert.ToDateTime(iReader["tcreated"]);
                ByUserId = Convert.ToInt32(iReader["createdBy_id"]);
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so a half-filled policy is returned rather
                // than an exception.
                LogDAO.Write("InsurancePolicy.SqlDataReader", "BLUE", e);
            }
        }

        /// <summary>
        /// Produces an ip element whose x attribute holds the compact type as an integer and whose
        /// o attribute holds the numeric fields joined by commas. Text fields go into single-letter
        /// child elements. Any compact type other than SqlSmall or Complete yields an empty string.
        /// On an exception, the partial markup built so far is returned after logging.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            var stringBuilder = new StringBuilder();
            try
            {
                if (iCompactType == CompactType.SqlSmall)
                {
                    // SqlSmall packs 14 values in this exact order, and parseXMLNode reads them
                    // back by position. For example, Id 5, OrgId 2, OffId 3 and RefId -1 begin the
                    // attribute as "5,2,3,-1,". Dates are written as DateTime.Ticks.
                    stringBuilder.Append("<ip x='" + (int)iCompactType + "' o='" + Id + "," + OrgId + "," + OffId + "," +
                                         RefId + "," + SubscriberClientId + "," + CardSequence + "," + (short)PlanFlag +
                                         "," + RemarksCode + "," + BandNumber + "," + FamilyNumber + "," +
                                         InsuranceCarrierId + "," + (short)Payee + "," + PlanAjustAsOfDate.Ticks + "," +
                                         (short)Status + "'>");
                    // HtmlEncode escapes characters such as < and & so free text cannot break the
                    // surrounding markup; the parser reverses this with HtmlDecode.
                    stringBuilder.Append("<a>" + HttpUtility.HtmlEncode(SubscriberCardNumber) + "</a>");
                    stringBuilder.Append("<b>" + HttpUtility.HtmlEncode(PolicyPlanN) + "</b>");
                    stringBuilder.Append("<c>" + HttpUtility.HtmlEncode(PolicyDivSec) + "</c>");
                    stringBuilder.Append("<d>" + HttpUtility.HtmlEncode(PolicyDescription) + "</d>");
                    stringBuilder.Append("<e>" + HttpUtility.HtmlEncode(SubscriberId) + "</e>");
                    stringBuilder.Append("<f>" + HttpUtility.HtmlEncode(SubscriberName) + "</f>");
                    stringBuilder.Append("<g>" + HttpUtility.HtmlEncode(CompanyName) + "</g>");
                    stringBuilder.Append("<h>" + HttpUtility.HtmlEncode(InsuranceCarrierName) + "</h>");
                    stringBuilder.Append("<t>" + HttpUtility.HtmlEncode(TotalDedPaid) + "</t>");
                    stringBuilder.Append("<u>" + HttpUtility.HtmlEncode(PlanAjustm) + "</u>");
                    stringBuilder.Append("</ip>");
                }
                else if (iCompactType == CompactType.Complete)
                {
                    // Complete packs 23 values, adding ByUserId, Timestamp, AnniversaryDate and
                    // the recall, dependant, student, service-group and submission fields. The
                    // order must match the Complete branch of parseXMLNode exactly.
                    stringBuilder.Append("<ip x='" + (int)iCompactType + "' o='" + Id + "," + OrgId + "," + OffId + "," +
                                         RefId + "," + ByUserId + "," + Timestamp.Ticks + "," + SubscriberClientId + "," +
                                         CardSequence + "," + (short)PlanFlag + "," + RemarksCode + "," + BandNumber +
                                         "," + FamilyNumber + "," + InsuranceCarrierId + "," + (short)Payee + "," +
                                         AnniversaryDate.Ticks + "," + PlanAjustAsOfDate.Ticks + "," + DependantAge +
                                         "," + StudentCoveredUntil + "," + ServiceCodeGroupId + "," + RecallIntervalValue +
                                         "," + (short)RecallIntervalType + "," + (short)SubmitTo + "," + (short)Status + "'>");
                    stringBuilder.Append("<a>" + HttpUtility.HtmlEncode(SubscriberCardNumber) + "</a>");
                    stringBuilder.Append("<b>" + HttpUtility.HtmlEncode(PolicyPlanN) + "</b>");
                    stringBuilder.Append("<c>" + HttpUtility.HtmlEncode(PolicyDivSec) + "</c>");
                    stringBuilder.Append("<d>" + HttpUtility.HtmlEncode(PolicyDescription) + "</d>");
                    stringBuilder.Append("<e>" + HttpUtility.HtmlEncode(SubscriberId) + "</e>");
                    stringBuilder.Append("<g>" + HttpUtility.HtmlEncode(CompanyName) + "</g>");
                    stringBuilder.Append("<h>" + HttpUtility.HtmlEncode(InsuranceCarrierName) + "</h>");
                    stringBuilder.Append("<i>" + HttpUtility.HtmlEncode(Notes) + "</i>");
                    stringBuilder.Append("<j>" + HttpUtility.HtmlEncode(Options) + "</j>");
                    stringBuilder.Append("<k>" + HttpUtility.HtmlEncode(PlanDetails) + "</k>");
                    stringBuilder.Append("<t>" + HttpUtility.HtmlEncode(TotalDedPaid) + "</t>");
                    stringBuilder.Append("<u>" + HttpUtility.HtmlEncode(PlanAjustm) + "</u>");
                    // The carrier markup is embedded as a child element; the parser looks for it
                    // under the element name ic.
                    stringBuilder.Append(Carrier.ToXmlString());
                    // Coverage items are wrapped in an l element, which is written even when the
                    // list is empty, so the parser can always find it.
                    stringBuilder.Append("<l>");
                    foreach (var iCodeCoverageItem in CodeCoverageItems)
                        stringBuilder.Append(iCodeCoverageItem.ToXmlString(iCompactType));
                    stringBuilder.Append("</l>");
                    stringBuilder.Append("</ip>");
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("InsurancePolicy.ToXmlString", "BLUE", e);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// With no argument, the Complete form is used.
        /// </summary>
        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Complete);
        }

        /// <summary>
        /// Lists and text displays show a policy by its plan number alone.
        /// </summary>
        public override string ToString()
        {
            return PolicyPlanN;
        }

        /// <summary>
        /// Reverses ToXmlString. It reads the x attribute to choose the branch, splits o on commas
        /// and consumes the parts with a running index, then decodes the child elements. Only
        /// XmlStringTypes.XmlNode input is handled; any other type leaves the object as is.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.XmlNode)
                try
                {
                    // These three are shared scratch values: lTicks for every date and s for every
                    // short-backed enum, reused field after field.
                    long lTicks = 0;
                    short s = 0;
                    var iCnt = 0;
                    // Missing x or o attributes, too few comma parts or a missing child element
                    // throw here or later. The exception is logged, and the fields set before it
                    // keep their values.
                    var iCompactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
                    var iIDs = iNode.Attributes["o"].Value.Split(',');
                    if (iCompactType == CompactType.SqlSmall)
                    {
                        // A TryParse that fails stores 0 in its target, so an unreadable RefId
                        // becomes 0 rather than the usual -1.
                        int.TryParse(iIDs[iCnt++], out Id);
                        int.TryParse(iIDs[iCnt++], out OrgId);
                        int.TryParse(iIDs[iCnt++], out OffId);
                        int.TryParse(iIDs[iCnt++], out RefId);
                        int.TryParse(iIDs[iCnt++], out SubscriberClientId);
                        int.TryParse(iIDs[iCnt++], out CardSequence);
                        short.TryParse(iIDs[iCnt++], out s);
                        PlanFlag = (PlanFlags)s;
                        int.TryParse(iIDs[iCnt++], out RemarksCode);
                        int.TryParse(iIDs[iCnt++], out BandNumber);
                        int.TryParse(iIDs[iCnt++], out FamilyNumber);
                        int.TryParse(iIDs[iCnt++], out InsuranceCarrierId);
                        short.TryParse(iIDs[iCnt++], out s);
                        Payee = (InsurancePayeeType)s;
                        // Ticks are turned back into a DateTime directly. An unparsable part gives
                        // 0 ticks, which is 0001-01-01 rather than the 1900 value used elsewhere.
                        long.TryParse(iIDs[iCnt++], out lTicks);
                        PlanAjustAsOfDate = new DateTime(lTicks);
                        short.TryParse(iIDs[iCnt++], out s);
                        Status = (StatusType)s;
                        // SqlSmall reads only a through e, g, h, t and u; fields it does not carry
                        // keep whatever value they had before the call.
                        SubscriberCardNumber = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                        PolicyPlanN = HttpUtility.HtmlDecode(iNode["b"].InnerText);
                        PolicyDivSec = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                        PolicyDescription = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                        SubscriberId = HttpUtility.HtmlDecode(iNode["e"].InnerText);
                        CompanyName = HttpUtility.HtmlDecode(iNode["g"].InnerText);
                        InsuranceCarrierName = HttpUtility.HtmlDecode(iNode["h"].InnerText);
                        TotalDedPaid = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                        PlanAjustm = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                    }
                    else if (iCompactType == CompactType.Complete)
                    {
                        int.TryParse(iIDs[iCnt++], out Id);
                        int.TryParse(iIDs[iCnt++], out OrgId);
                        int.TryParse(iIDs[iCnt++], out OffId);
                        int.TryParse(iIDs[iCnt++], out RefId);
                        int.TryParse(iIDs[iCnt++], out ByUserId);
                        long.TryParse(iIDs[iCnt++], out lTicks);
                        Timestamp = new DateTime(lTicks);
                        int.TryParse(iIDs[iCnt++], out SubscriberClientId);
                        int.TryParse(iIDs[iCnt++], out CardSequence);
                        short.TryParse(iIDs[iCnt++], out s);
                        PlanFlag = (PlanFlags)s;
                        int.TryParse(iIDs[iCnt++], out RemarksCode);
                        int.TryParse(iIDs[iCnt++], out BandNumber);
                        int.TryParse(iIDs[iCnt++], out FamilyNumber);
                        int.TryParse(iIDs[iCnt++], out InsuranceCarrierId);
                        short.TryParse(iIDs[iCnt++], out s);
                        Payee = (InsurancePayeeType)s;
                        long.TryParse(iIDs[iCnt++], out lTicks);
                        AnniversaryDate = new DateTime(lTicks);
                        long.TryParse(iIDs[iCnt++], out lTicks);
                        PlanAjustAsOfDate = new DateTime(lTicks);
                        int.TryParse(iIDs[iCnt++], out DependantAge);
                        int.TryParse(iIDs[iCnt++], out StudentCoveredUntil);
                        int.TryParse(iIDs[iCnt++], out ServiceCodeGroupId);
                        int.TryParse(iIDs[iCnt++], out RecallIntervalValue);
                        short.TryParse(iIDs[iCnt++], out s);
                        RecallIntervalType = (TimeMajorTypes)s;
                        short.TryParse(iIDs[iCnt++], out s);
                        SubmitTo = (InsuranceSubmissionType)s;
                        short.TryParse(iIDs[iCnt++], out s);
                        Status = (StatusType)s;
                        SubscriberCardNumber = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                        PolicyPlanN = HttpUtility.HtmlDecode(iNode["b"].InnerText);
                        PolicyDivSec = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                        PolicyDescription = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                        SubscriberId = HttpUtility.HtmlDecode(iNode["e"].InnerText);
                        CompanyName = HttpUtility.HtmlDecode(iNode["g"].InnerText);
                        InsuranceCarrierName = HttpUtility.HtmlDecode(iNode["h"].InnerText);
                        Notes = HttpUtility.HtmlDecode(iNode["i"].InnerText);
                        Options = HttpUtility.HtmlDecode(iNode["j"].InnerText);
                        PlanDetails = HttpUtility.HtmlDecode(iNode["k"].InnerText);
                        PlanAjustm = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                        TotalDedPaid = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                        // The nested carrier element is passed to InsuranceCarrier's own XML
                        // constructor as a string.
                        Carrier = new InsuranceCarrier(iNode["ic"].OuterXml, XmlStringTypes.XmlNode);
                        // Items are appended to the existing list, so parsing into an object that
                        // already has items adds to them rather than replacing them.
                        if (iNode["l"].HasChildNodes)
                            foreach (XmlNode iChild in iNode["l"].ChildNodes)
                            {
                                var iCodeCoverageItem = new InsuranceCodeCoverageItem(iChild, iType);
                                CodeCoverageItems.Add(iCodeCoverageItem);
                            }
                    }
                }
                catch (Exception e)
                {
                    LogDAO.Write("InsurancePolicy.Parse", "BLUE", e);
                }
        }

        /// <summary>
        /// Encodes the three option flags as "1" or "0" parts, each followed by a comma.
        /// </summary>
        [JsonProperty("_ip34")]
        public string Options
        {
            // For example, assignment on and the other two off gives "1,0,0,". The trailing comma
            // makes Split return four parts, of which only the first three are used.
            get => (opAllowsAssignment ? "1," : "0,") +
                   (opDependantsCoveredSeparate ? "1," : "0,") +
                   (opRequiresSignature ? "1," : "0,");
            // Blank or whitespace input is ignored and the flags stay unchanged. Otherwise each
            // part goes through Convert.ToInt16 and then Convert.ToBoolean, so any nonzero number
            // means true, and fewer than three parts throws.
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                var optionFields = value.Split(',');

                opAllowsAssignment = Convert.ToBoolean(Convert.ToInt16(optionFields[0]));
                opDependantsCoveredSeparate = Convert.ToBoolean(Convert.ToInt16(optionFields[1]));
                opRequiresSignature = Convert.ToBoolean(Convert.ToInt16(optionFields[2]));
            }
        }

        /// <summary>
        /// Joins sixteen doubles with '|': the twelve single and family values first, then Basic,
        /// Major, Ortho and Prevent.
        /// </summary>
        [JsonProperty("_ip35")]
        public string PlanDetails
        {
            // With the field defaults, this gives twelve "-1" parts followed by "1|1|1|1". The
            // numbers are formatted with the current culture, and the setter parses them back the
            // same way.
            get => SingleBasic + "|" + SingleMajor + "|" + SingleOrtho + "|" + SinglePrevent + "|" +
                   FamilyBasic + "|" + FamilyMajor + "|" + FamilyOrtho + "|" + FamilyPrevent + "|" +
                   SingleDeductible + "|" + FamilyDeductible + "|" + CombinedMax + "|" + PlanMax + "|" + Basic + "|" +
                   Major + "|" + Ortho + "|" + Prevent;

            // Blank input is ignored. Otherwise at least sixteen parts are required, read back in
            // the same order the getter writes them.
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                var iDetails = value.Split('|');
                SingleBasic = Convert.ToDouble(iDetails[0]);
                SingleMajor = Convert.ToDouble(iDetails[1]);
                SingleOrtho = Convert.ToDouble(iDetails[2]);
                SinglePrevent = Convert.ToDouble(iDetails[3]);
                FamilyBasic = Convert.ToDouble(iDetails[4]);
                FamilyMajor = Convert.ToDouble(iDetails[5]);
                FamilyOrtho = Convert.ToDouble(iDetails[6]);
                FamilyPrevent = Convert.ToDouble(iDetails[7]);
                SingleDeductible = Convert.ToDouble(iDetails[8]);
                FamilyDeductible = Convert.ToDouble(iDetails[9]);
                CombinedMax = Convert.ToDouble(iDetails[10]);
                PlanMax = Convert.ToDouble(iDetails[11]);
                Basic = Convert.ToDouble(iDetails[12]);
                Major = Convert.ToDouble(iDetails[13]);
                Ortho = Convert.ToDouble(iDetails[14]);
                Prevent = Convert.ToDouble(iDetails[15]);
            }
        }

        /// <summary>
        /// Same '|' layout as PlanDetails but with only the twelve adjustment values.
        /// </summary>
        [JsonProperty("_ip36")]
        public string PlanAjustm
        {
            get => AdjustSingleBasic + "|" + AdjustSingleMajor + "|" + AdjustSingleOrtho + "|" + AdjustSinglePrevent + "|" +
                   AdjustFamilyBasic + "|" + AdjustFamilyMajor + "|" + AdjustFamilyOrtho + "|" + AdjustFamilyPrevent + "|" +
                   AdjustSingleDeductible + "|" + AdjustFamilyDeductible + "|" + AdjustCombinedMax + "|" + AdjustPlanMax;

            set
            {
                // Only the exact empty string is skipped; any other value must split into at least
                // twelve parts that parse as doubles.
                if (value == "")
                    return;

                var iDetails = value.Split('|');
                AdjustSingleBasic = Convert.ToDouble(iDetails[0]);
                AdjustSingleMajor = Convert.ToDouble(iDetails[1]);
                AdjustSingleOrtho = Convert.ToDouble(iDetails[2]);
                AdjustSinglePrevent = Convert.ToDouble(iDetails[3]);
                AdjustFamilyBasic = Convert.ToDouble(iDetails[4]);
                AdjustFamilyMajor = Convert.ToDouble(iDetails[5]);
                AdjustFamilyOrtho = Convert.ToDouble(iDetails[6]);
                AdjustFamilyPrevent = Convert.ToDouble(iDetails[7]);
                AdjustSingleDeductible = Convert.ToDouble(iDetails[8]);
                AdjustFamilyDeductible = Convert.ToDouble(iDetails[9]);
                AdjustCombinedMax = Convert.ToDouble(iDetails[10]);
                AdjustPlanMax = Convert.ToDouble(iDetails[11]);
            }
        }

        /// <summary>
        /// Same twelve-part '|' layout, filled from the deductible-paid totals.
        /// </summary>
        [JsonProperty("_ip37")]
        public string TotalDedPaid
        {
            get => TotalDedSingleBasic + "|" + TotalDedSingleMajor + "|" + TotalDedSingleOrtho + "|" + TotalDedSinglePrevent + "|" +
                   TotalDedFamilyBasic + "|" + TotalDedFamilyMajor + "|" + TotalDedFamilyOrtho + "|" + TotalDedFamilyPrevent + "|" +
                   TotalDedSingleDeductible + "|" + TotalDedFamilyDeductible + "|" + TotalDedCombinedMax + "|" + TotalDedPlanMax;

            set
            {
                if (value == "")
                    return;

                var iDetails = value.Split('|');
                TotalDedSingleBasic = Convert.ToDouble(iDetails[0]);
                TotalDedSingleMajor = Convert.ToDouble(iDetails[1]);
                TotalDedSingleOrtho = Convert.ToDouble(iDetails[2]);
                TotalDedSinglePrevent = Convert.ToDouble(iDetails[3]);
                TotalDedFamilyBasic = Convert.ToDouble(iDetails[4]);
                TotalDedFamilyMajor = Convert.ToDouble(iDetails[5]);
                TotalDedFamilyOrtho = Convert.ToDouble(iDetails[6]);
                TotalDedFamilyPrevent = Convert.ToDouble(iDetails[7]);
                TotalDedSingleDeductible = Convert.ToDouble(iDetails[8]);
                TotalDedFamilyDeductible = Convert.ToDouble(iDetails[9]);
                TotalDedCombinedMax = Convert.ToDouble(iDetails[10]);
                TotalDedPlanMax = Convert.ToDouble(iDetails[11]);
            }
        }


        public void Update(InsurancePolicy iPolicy)
        {
        }

        #region Compare Methods

        /// <summary>
        /// Compares content rather than identity. Id, OrgId, OffId, RefId, CardSequence,
        /// ServiceCodeGroupId, RecallIntervalType, Carrier and the coverage list are not part of
        /// this check, and CoverageItemsEqual compares the list.
        /// </summary>
        public bool Equals(InsurancePolicy iPolicy)
        {
            if (ByUserId != iPolicy.ByUserId)
                return false;

            // Dates are matched on day, hour, minute and second, so two values that differ only
            // below one second compare equal. The adjustment and deductible totals are compared
            // through their joined strings.
            if (!Timestamp.Date.Equals(iPolicy.Timestamp.Date) ||
                Timestamp.Hour != iPolicy.Timestamp.Hour ||
                Timestamp.Minute != iPolicy.Timestamp.Minute ||
                Timestamp.Second != iPolicy.Timestamp.Second ||
                !PolicyPlanN.Equals(iPolicy.PolicyPlanN) ||
                !PolicyDivSec.Equals(iPolicy.PolicyDivSec) ||
                !PolicyDescription.Equals(iPolicy.PolicyDescription) ||
                InsuranceCarrierId != iPolicy.InsuranceCarrierId ||
                !InsuranceCarrierName.Equals(iPolicy.InsuranceCarrierName) ||
                !Payee.Equals(iPolicy.Payee) ||
                !CompanyName.Equals(iPolicy.CompanyName) ||
                SubscriberClientId != iPolicy.SubscriberClientId ||
                !SubscriberId.Equals(iPolicy.SubscriberId) ||
                !SubscriberName.Equals(iPolicy.SubscriberName) ||
                SubscriberCardNumber != iPolicy.SubscriberCardNumber ||
                RemarksCode != iPolicy.RemarksCode ||
                BandNumber != iPolicy.BandNumber ||
                FamilyNumber != iPolicy.FamilyNumber ||
                PlanFlag != iPolicy.PlanFlag ||

                !AnniversaryDate.Date.Equals(iPolicy.AnniversaryDate.Date) ||
                AnniversaryDate.Hour != iPolicy.AnniversaryDate.Hour ||
                AnniversaryDate.Minute != iPolicy.AnniversaryDate.Minute ||
                AnniversaryDate.Second != iPolicy.AnniversaryDate.Second ||
                !PlanAjustAsOfDate.Date.Equals(iPolicy.PlanAjustAsOfDate.Date) ||
                PlanAjustAsOfDate.Hour != iPolicy.PlanAjustAsOfDate.Hour ||
                PlanAjustAsOfDate.Minute != iPolicy.PlanAjustAsOfDate.Minute ||
                PlanAjustAsOfDate.Second != iPolicy.PlanAjustAsOfDate.Second ||
                RecallIntervalValue != iPolicy.RecallIntervalValue ||
                DependantAge != iPolicy.DependantAge ||
                StudentCoveredUntil != iPolicy.StudentCoveredUntil ||
                SubmitTo != iPolicy.SubmitTo ||
                Basic != iPolicy.Basic || Major != iPolicy.Major || Ortho != iPolicy.Ortho || Prevent != iPolicy.Prevent ||
                FamilyBasic != iPolicy.FamilyBasic || FamilyMajor != iPolicy.FamilyMajor || FamilyOrtho != iPolicy.FamilyOrtho || FamilyPrevent != iPolicy.FamilyPrevent ||
                SingleBasic != iPolicy.SingleBasic || SingleMajor != iPolicy.SingleMajor || SingleOrtho != iPolicy.SingleOrtho || SinglePrevent != iPolicy.SinglePrevent ||
                SingleDeductible != iPolicy.SingleDeductible || FamilyDeductible != iPolicy.FamilyDeductible || CombinedMax != iPolicy.CombinedMax || PlanMax != iPolicy.PlanMax ||
                opAllowsAssignment != iPolicy.opAllowsAssignment ||
                opDependantsCoveredSeparate != iPolicy.opDependantsCoveredSeparate ||
                opRequiresSignature != iPolicy.opRequiresSignature ||
                Status != iPolicy.Status ||
                Notes != iPolicy.Notes ||
                PlanAjustm != iPolicy.PlanAjustm ||
                TotalDedPaid != iPolicy.TotalDedPaid ||
                PlanDetails != iPolicy.PlanDetails)
                return false;

            return true;
        }

        /// <summary>
        /// Compares items pairwise by position, so the same items in a different order are unequal.
        /// True requires this policy to hold at least one item, so two empty lists compare as
        /// false.
        /// </summary>
        public bool CoverageItemsEqual(List<InsuranceCodeCoverageItem> iItems)
        {
            if (CodeCoverageItems.Count > 0 &&
                CodeCoverageItems.Count == iItems.Count)
            {
                for (var i = 0; i < CodeCoverageItems.Count; i++)
                    if (!CodeCoverageItems[i].Equals(iItems[i]))
                        return false;
                return true;
            }
            return false;
        }

        #endregion

        #region Clone Methods

        /// <summary>
        /// Typed wrapper over Clone.
        /// </summary>
        public InsurancePolicy ClonePolicy()
        {
            return Clone() as InsurancePolicy;
        }

        /// <summary>
        /// MemberwiseClone copies every field, so value fields and strings are independent
        /// afterwards, but the copy shares the same Carrier object.
        /// </summary>
        public object Clone()
        {
            var iPolicy = MemberwiseClone() as InsurancePolicy;
            // The coverage list is rebuilt from CloneItem copies, so adding, removing or changing
            // items on the copy does not touch the original.
            iPolicy.CodeCoverageItems = new List<InsuranceCodeCoverageItem>();
            foreach (var InsuranceCodeCoverageItem in CodeCoverageItems)
                iPolicy.CodeCoverageItems.Add(InsuranceCodeCoverageItem.CloneItem());

            return iPolicy;
        }

        #endregion
    }
}
