/*
 * Holds one bill: client, office and user references, amounts and balances, billing flags, its
 * line items and payments, plus a history of notes and changes. A bill is loaded either from a
 * database row through SqlDataReader or from the compact XML that ToXmlString writes, and the two
 * XML paths must keep the same field order. The notes column is kept as a raw XML fragment in
 * _note and is parsed into InvHistoryItem objects only when InvHistoryItems is first read. Note
 * hands back the XML re-serialized from those items, so edits to the item list flow back into the
 * stored notes. CloneServiceBill and Equals copy and compare a bill together with its item lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract.Generic;
using Newtonsoft.Json;
using System.Web;
using System.Security.Claims;
using System.Data;
using System.Globalization;


namespace BLUE.Abstract.Financial
{
    public class ServiceBill : ClassBase
    {
        #region  Fields
        /// <summary>
        /// Every field is written to JSON under a short key such as _sb1 and not under its own
        /// name, so renaming a field leaves the JSON unchanged but editing a key changes the
        /// serialized format.
        /// </summary>
        [JsonProperty("_sb1")]
        public int UserId = -1;
        [JsonProperty("_sb2")]
        public string UserFullName = "";
        [JsonProperty("_sb3")]
        public int ByUserId = -1;
        [JsonProperty("_sb4")]
        public int ClientId = -1;
        [JsonProperty("_sb5")]
        public int ClientGroupId = -1;
        [JsonProperty("_sb6")]
        public string ClientFullName = "";
        [JsonProperty("_sb7")]
        public string ClientFirstName = "";
        [JsonProperty("_sb8")]
        public string ClientLastName = "";
        [JsonProperty("_sb9")]
        public Salutation ClientSalutation = Salutation.None;
        [JsonProperty("_sb10")]
        public int OffId;
        [JsonProperty("_sb11")]
        public string OffName = "";
        [JsonProperty("_sb12")]
        public int OrgId = -1;
        [JsonProperty("_sb13")]
        public CurrencyTypes Currency;
        [JsonProperty("_sb14")]
        public DateTime Timestamp = DateTime.Now;
        [JsonProperty("_sb15")]
        public DateTime Time_Invoice = DateTime.Now;
        [JsonProperty("_sb16")]
        public int InvoiceNo = -1;
        [JsonProperty("_sb17")]
        public int ServiceCodePGroupId = -1;
        [JsonProperty("_sb18")]
        public double Amount;
        [JsonProperty("_sb19")]
        public double InsBalance;
        [JsonProperty("_sb20")]
        public double ClientBalance;
        [JsonProperty("_sb21")]
        public double Discount;
        [JsonProperty("_sb22")]
        public User Responsible = new User();
        [JsonProperty("_sb23")]
        public bool IsAccident = false;
        /// <summary>
        /// The default of 1 January 2000 also stands for "not set"; ServiceBillOpt writes this
        /// value as ticks in the same way as any real date.
        /// </summary>
        [JsonProperty("_sb24")]
        public DateTime TimeAccident = new DateTime(2000, 1, 1).Date;
        [JsonProperty("_sb25")]
        public bool IsInitialPlacement = true;
        [JsonProperty("_sb26")]
        public DateTime TimeInitial = new DateTime(2000, 1, 1).Date;
        [JsonProperty("_sb27")]
        public bool IsOrthodontic = false;
        [JsonProperty("_sb28")]
        public bool IsCarryForward = false;
        [JsonProperty("_sb29")]
        public bool IsEstimate = false;
        [JsonProperty("_sb30")]
        public List<ServiceBillItem> BillItems = new List<ServiceBillItem>();
        [JsonProperty("_sb31")]
        public List<ServicePayment> PaymentItems = new List<ServicePayment>();
        [JsonProperty("_sb32")]
        public int TreatmentId = -1;
        [JsonProperty("_sb34")]
        public string InsNote = String.Empty;
        /// <summary>
        /// Raw XML fragment of history items as read from storage; it has no single root element,
        /// so ParseHistoryXml wraps it before loading.
        /// </summary>
        private string _note = "";
        [JsonProperty("_sb35")]
        public string Note
        {
            // The getter does not return _note; it rebuilds the XML from InvHistoryItems, which
            // parses _note on first use. Edits made to the items therefore show up here, but an
            // unparsable _note comes back as an empty string.
            get { return InvHistoryItemsToXmlStr(InvHistoryItems); }
            set
            {
                // The cache is dropped only when the new text differs and a parsed list already
                // exists, so the next read of InvHistoryItems parses the new text. Setting the
                // same text again keeps any edits made to the items.
                if (!_note.Equals(value)
                    && _invHistoryItems != null)
                {
                    _invHistoryItems.Clear();
                    _invHistoryItems = null;    // this will force InvHistoryItems to refresh when it's next called.
                }
                _note = value;
            }

        }

        [JsonProperty("_sb36")]
        public bool HasNotes
        {
            get 
            { 
                // NoteContainingItems already yields only items whose HasNote is true, so the
                // first item returned here answers true.
                foreach(InvHistoryItem ihi in NoteContainingItems) 
                {
                    if (ihi.HasNote) return true;
                } 
                return false;
            }
        }

        [JsonProperty("_sb37")]
        public IEnumerable<InvHistoryItem> NoteContainingItems
        {
            get
            {
                // Enumerated lazily through yield, so this reads InvHistoryItems, and may trigger
                // parsing of _note, only when the caller iterates.
                foreach (InvHistoryItem ihi in InvHistoryItems)
                {
                    if (ihi.HasNote) yield return ihi;
                }
            }
        }

        [JsonProperty("_sb38")]
        public List<InvHistoryItem> InvHistoryItems 
        { 
            get {
                // The list is created before ParseHistoryXml runs because that method adds items
                // through this same getter; with a null field it would recurse back here.
                if (_invHistoryItems == null)
                {
                    _invHistoryItems = new List<InvHistoryItem>();
                    ParseHistoryXml();
                }
                return _invHistoryItems;
            }
            // Assigning a list replaces the parsed items without touching _note; Note's getter
            // will still serialize the assigned list.
            set { _invHistoryItems = value; }
        }
        private List<InvHistoryItem> _invHistoryItems;

        #region  US Extra fields
        [JsonProperty("_sb39")]
        public AccidentType AccidentResultFrom = 0;
        [JsonProperty("_sb40")]
        public int LengthofTreatment = 0;          //Orthodontic Treatment months
        /// <summary>
        /// This default date is what the US_Extra getter checks for when it decides whether the
        /// extra fields are all unset.
        /// </summary>
        [JsonProperty("_sb41")]
        public DateTime OrthodonticDate = new DateTime(2000, 1, 1);
        [JsonProperty("_sb42")]
        public DiagnosisCodeListQualifier DiagnosisCodeListQualifier;
        [JsonProperty("_sb43")]
        public string Remarks = "";
        /// <summary>
        /// Serialized as one JSON object through the DiagnosisCode property when packed into
        /// US_Extra.
        /// </summary>
        [JsonProperty("_sb44")]
        public Dictionary<string, string> DiagnosisCodes = new Dictionary<string, string>();
        [JsonProperty("_sb45")]
        public Boolean Enclosures = false;
        [JsonProperty("_sb46")]
        public string StateCode = "";
        #endregion

        #endregion

        #region  Properties

        /// <summary>
        /// Packs five options into one pipe-separated string with a trailing pipe. For example, an
        /// accident bill that is not orthodontic but is an initial placement gives
        /// "1|0|1|&lt;TimeInitial ticks&gt;|&lt;TimeAccident ticks&gt;|".
        /// </summary>
        public string ServiceBillOpt
        {
            get { return (IsAccident ? "1" : "0") + '|' + (IsOrthodontic ? "1" : "0") + '|' +
                (IsInitialPlacement ? "1" : "0") + '|' + TimeInitial.Ticks.ToString() + '|' + 
                TimeAccident.Ticks.ToString() + '|'; }
            set
            {
                // An empty string keeps the current values; any other value must have at least
                // five pipe-separated parts, or the indexing below throws.
                if(value == "")
                    return;
                // Because of the trailing pipe, a value written by the getter splits into six
                // parts, and the last one is empty and ignored.
                var tmpOpt = value.Split( new char[] { '|' });
                long ltemp = 0;
                IsAccident = (tmpOpt[0] == "1");
                IsOrthodontic = (tmpOpt[1] == "1");
                IsInitialPlacement = (tmpOpt[2] == "1");
                // If parsing fails, TryParse leaves ltemp at 0, so the date becomes
                // DateTime.MinValue and not the 2000-01-01 default.
                long.TryParse(tmpOpt[3], out ltemp);
                TimeInitial = new DateTime(ltemp);
                long.TryParse(tmpOpt[4], out ltemp);
                TimeAccident = new DateTime(ltemp);
            }
        }

        public string DiagnosisCode
        {
            // Newtonsoft.Json writes the dictionary as a JSON object such as {"A":"B"}; an empty
            // dictionary gives "{}".
            get { return JsonConvert.SerializeObject(DiagnosisCodes); }
            set
            {
                // Blank input keeps the current dictionary rather than clearing it.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DiagnosisCodes = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                }
            }
        }

        public string US_Extra
        {
            get 
            { 
                // When every extra field still holds its default, the result is an empty string,
                // so bills without US data store nothing in us_ext.
                if(LengthofTreatment == 0 
                    && OrthodonticDate == new DateTime(2000, 1, 1) 
                    && AccidentResultFrom == 0 
                    && DiagnosisCodeListQualifier == 0 
                    && string.IsNullOrWhiteSpace(Remarks) 
                    && DiagnosisCodes.Count == 0 
                    && !Enclosures 
                    && string.IsNullOrWhiteSpace(StateCode))
                    return String.Empty;

                // Layout is accident type | treatment length | orthodontic date ticks | qualifier
                // | remarks | diagnosis JSON | enclosures 0/1 | state code, which is eight parts
                // when Remarks has no pipe.
                return ((short)AccidentResultFrom).ToString() + '|' +
                    LengthofTreatment.ToString() + '|' +
                    OrthodonticDate.Ticks.ToString() + '|' +
                    ((short)DiagnosisCodeListQualifier).ToString() + '|' +
                    Remarks + '|' +
                    DiagnosisCode + '|' +
                    (Enclosures ? 1 : 0).ToString()  + '|' +
                    StateCode;
            }
            set 
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    string[] parts = value.Split(new char[] { '|' });
                    // Values with fewer than eight parts are ignored as a whole, and the current
                    // fields stay unchanged.
                    if (parts.Length > 7)
                    {
                        AccidentResultFrom = (AccidentType)(Convert.ToInt16(parts[0]));
                        LengthofTreatment = Convert.ToInt32(parts[1]);
                        OrthodonticDate = new DateTime(Convert.ToInt64(parts[2]));
                        DiagnosisCodeListQualifier = (DiagnosisCodeListQualifier)(Convert.ToInt16(parts[3]));
                        int last = parts.Length - 1;
                        // Remarks may itself contain pipes, so it takes every part between the
                        // four fixed leading fields and the three fixed trailing fields. With 10
                        // parts, Remarks joins parts 4 to 6 (count 3) and the trailing fields are
                        // parts 7, 8 and 9.
                        Remarks = string.Join("|", parts, 4, parts.Length - 7);
                        // Trailing fields are indexed from the end so that pipes inside Remarks do
                        // not shift them.
                        DiagnosisCode = parts[last - 2];
                        Enclosures = parts[last - 1] == "1" ? true : false;
                        StateCode = parts[last];
                    }
                }
            }
        }
        #endregion

        #region  Init/Clean Up

        /// <summary>
        /// Only the parameterless constructor sets Status to Active; the other constructors take
        /// Status from their source.
        /// </summary>
        public ServiceBill()
        {
            Status = StatusType.Active;
        }

        /// <summary>
        /// Reads one bill row; the column names used here must exist in the query, except user_name
        /// and client_name, which are checked for first.
        /// </summary>
        public ServiceBill(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = Convert.ToInt32(iReader["off_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);

                // user_name and client_name are optional columns, detected through the reader's
                // schema table so that queries without them still load.
                if (iReader.GetSchemaTable().Select("ColumnName='user_name'").Length > 0)
                {
                    UserFullName = Tools.GetFullName(iReader["user_name"].ToString());
                }
                ClientId = Convert.ToInt32(iReader["client_id"]);
                // A NULL client group maps to -1, the same value as the field default.
                ClientGroupId = iReader["clientgrp_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["clientgrp_id"]);

                if (iReader.GetSchemaTable().Select("ColumnName='client_name'").Length > 0)
                {
                    PopulateClientName(iReader["client_name"].ToString());
                }

                ByUserId = Convert.ToInt32(iReader["byUser_id"]);
                InvoiceNo = Convert.ToInt32(iReader["invoice_no"]);
                ServiceCodePGroupId = Convert.ToInt32(iReader["scpg_id"]);
                Amount = Convert.ToDouble(iReader["amount"]);
                InsBalance = Convert.ToDouble(iReader["ins_balance"]);
                ClientBalance = Convert.ToDouble(iReader["pat_balance"]);
                Discount = Convert.ToDouble(iReader["discount"]);
                Currency = (CurrencyTypes)(Convert.ToInt32(iReader["cur"]));
                Timestamp = Convert.ToDateTime(iReader["tcreated"]);
                Time_Invoice = Convert.ToDateTime(iReader["tinvoice"]);
                Status = (StatusType)(Convert.ToInt32(iReader["status"]));
                // Setting Note stores the raw history XML; it is parsed only when InvHistoryItems
                // is first read.
                Note = iReader["notes"].ToString();
                ServiceBillOpt = iReader["options"].ToString();
                IsCarryForward = Convert.ToBoolean(iReader["iscarryforw"]);
                IsEstimate = Convert.ToBoolean(iReader["isestimate"]);
                TreatmentId = iReader["treat_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["treat_id"]);

                // The setter ignores blank values and values with fewer than eight parts, so those
                // rows keep the default US fields.
                US_Extra = iReader["us_ext"].ToString();

            }
            catch (Exception ex)
            {
                // Any failed conversion stops loading at that column; the error is logged and
                // fields not yet read keep their defaults.
                LogDAO.Write("ServiceBill.Parse", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// Splits one stored name string into first name, last name, salutation and full name
        /// through the shared Tools helpers.
        /// </summary>
        private void PopulateClientName(string iClientName)
        {
            ClientFirstName = Tools.GetFirstName(iClientName);
            ClientLastName = Tools.GetLastName(iClientName);
            ClientSalutation = Tools.GetSalutation(iClientName);
            ClientFullName = Tools.GetFullName(iClientName);
        }

        /// <summary>
        /// An empty string gives a bill with default fields. Malformed XML or missing elements are
        /// logged here and not thrown, and the bill keeps whatever was parsed before the failure.
        /// </summary>
        public ServiceBill(string iXmlString, XmlStringTypes iType = XmlStringTypes.ServiceBill)
        {
            try
            {
                // Only the exact empty string is skipped; null or whitespace goes to LoadXml, and
                // the resulting exception is logged.
                if (iXmlString != "")
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(iXmlString);
                    parseXMLNode(xd.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceBill", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one has no try block, so a node missing an expected
        /// attribute or child element throws to the caller.
        /// </summary>
        public ServiceBill(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.ServiceBill)
        {
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Reads the &lt;sb&gt; element that ToXmlString writes; for any iType other than
        /// ServiceBill, nothing is read and every field keeps its default.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.ServiceBill)
            {
                int itmp = 0, cx = 0;
                long ltmp = 0;
                // The comma-separated "o" attribute holds 21 values in a fixed order, and cx walks
                // it by position, so this order must match the order in ToXmlString exactly.
                string[] sb = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                CompactType ct  = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);

                // A value that fails to parse sets its target field to 0 rather than keeping the
                // field default.
                int.TryParse(sb[cx++], out Id);
                int.TryParse(sb[cx++], out OrgId);
                int.TryParse(sb[cx++], out OffId);
                int.TryParse(sb[cx++], out UserId);
                int.TryParse(sb[cx++], out ClientId);
                int.TryParse(sb[cx++], out ClientGroupId);
                int.TryParse(sb[cx++], out ByUserId);
                int.TryParse(sb[cx++], out InvoiceNo);
                int.TryParse(sb[cx++], out ServiceCodePGroupId);
                // Amounts are parsed with the invariant culture to match ToXmlString, so a decimal
                // point reads the same on any server culture.
                double.TryParse(sb[cx++], NumberStyles.Float, CultureInfo.InvariantCulture, out Amount);
                double.TryParse(sb[cx++], NumberStyles.Float, CultureInfo.InvariantCulture, out InsBalance);
                double.TryParse(sb[cx++], NumberStyles.Float, CultureInfo.InvariantCulture, out ClientBalance);
                int.TryParse(sb[cx++], out itmp); Currency = (CurrencyTypes)itmp;
                long.TryParse(sb[cx++], out ltmp); Timestamp = new DateTime(ltmp);
                long.TryParse(sb[cx++], out ltmp); Time_Invoice = new DateTime(ltmp);
                int.TryParse(sb[cx++], out itmp); Status = (StatusType)itmp;
                double.TryParse(sb[cx++], NumberStyles.Float, CultureInfo.InvariantCulture, out Discount);
                // Flags are written as 1 or 0; any value other than "1" reads as false.
                IsCarryForward = (sb[cx++] == "1");
                IsEstimate = (sb[cx++] == "1");
                int.TryParse(sb[cx++], out itmp); ClientSalutation = (Salutation)itmp;
                int.TryParse(sb[cx++], out TreatmentId);


                // Each text element is decoded once more after XML parsing, matching the
                // HtmlEncode applied when writing.
                UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                ClientFullName = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                ClientFirstName = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                ClientLastName = HttpUtility.HtmlDecode(iNode["l"].InnerText);
                OffName = HttpUtility.HtmlDecode(iNode["o"].InnerText);
                Note = iNode["n"].InnerXml; // the HTML decode of the child-nodes form a wrong xml node. Thus, use "InnerXML" instead.
                ServiceBillOpt = HttpUtility.HtmlDecode(iNode["s"].InnerText);

                // Bill items are present only for compact types 1 and 2, which are the same types
                // for which ToXmlString writes the <z> element.
                if (ct == CompactType.Type1 || ct == CompactType.Type2)
                {
                    // Parse the billing items.
                    if (iNode["z"].HasChildNodes)
                        foreach (XmlNode node in iNode["z"].ChildNodes)
                        {
                            ServiceBillItem sbi = new ServiceBillItem(node, iType);
                            BillItems.Add(sbi);
                        }

                    // Ignore payment items. They should not be included in the XML.
                }
            }
        }

        #endregion

        #region  Methods

        /// <summary>
        /// The parameterless form always writes Type2, which includes the bill items.
        /// </summary>
        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Type2);
        }

        /// <summary>
        /// Builds the compact XML by string concatenation. If any step throws, the error is logged
        /// and whatever was appended so far is returned, which may be an unclosed fragment.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();

            try
            {
                // Enum values are written as short integers and dates as ticks, and amounts use
                // the invariant culture, so parseXMLNode can read them back by position.
                xml.Append("<sb x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + ',' + OrgId.ToString() + ',' +
                    OffId.ToString() + ',' + UserId.ToString() + ',' +
                    ClientId.ToString() + ',' + ClientGroupId.ToString() + ',' +
                    ByUserId.ToString() + ',' + InvoiceNo.ToString() + ',' +
                    ServiceCodePGroupId.ToString() + ',' + Amount.ToString(CultureInfo.InvariantCulture) + ',' +
                    InsBalance.ToString(CultureInfo.InvariantCulture) + ',' + ClientBalance.ToString(CultureInfo.InvariantCulture) + ',' +
                    ((short)Currency).ToString() + ',' + Timestamp.Ticks.ToString() + ',' +
                    Time_Invoice.Ticks.ToString() + ',' + ((short)Status).ToString() + ',' +
                    Discount.ToString(CultureInfo.InvariantCulture) + ',' +
                    (IsCarryForward ? 1 : 0).ToString() + ',' + (IsEstimate ? 1 : 0).ToString() + ',' +
                   ((short)ClientSalutation).ToString() + ',' + TreatmentId.ToString() + "'>");

                // Names are HtmlEncoded so that characters such as < or & do not break the element
                // markup.
                xml.Append("<u>" + HttpUtility.HtmlEncode(UserFullName) + "</u>");
                xml.Append("<c>" + HttpUtility.HtmlEncode(ClientFullName) + "</c>");
                xml.Append("<f>" + HttpUtility.HtmlEncode(ClientFirstName) + "</f>");
                xml.Append("<l>" + HttpUtility.HtmlEncode(ClientLastName) + "</l>");
                xml.Append("<o>" + HttpUtility.HtmlEncode(OffName) + "</o>");
                // The history XML is inserted without encoding so it stays real child elements;
                // parseXMLNode reads it back through InnerXml.
                xml.Append("<n>" + InvHistoryItemsToXmlStr(InvHistoryItems) + "</n>"); //Note for client/patient
                xml.Append("<s>" + HttpUtility.HtmlEncode(ServiceBillOpt)  + "</s>");

                // Payment items are never written, so a bill read back from this XML has an empty
                // PaymentItems list.
                if (iCompactType == CompactType.Type1 || iCompactType == CompactType.Type2)
                {
                    xml.Append("<z>");
                    foreach (ServiceBillItem sbi in BillItems)
                    {
                        // Each item is written as Type2 whatever compact type the bill itself
                        // uses.
                        xml.Append(sbi.ToXmlString(CompactType.Type2));
                    }
                    xml.Append("</z>");
                }
                xml.Append("</sb>");


            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                LogDAO.Write("ServiceBill.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            return xml.ToString();
        }

        /// <summary>
        /// Concatenates each item's XML with no wrapper element; an empty list gives an empty
        /// string, and items without records add nothing.
        /// </summary>
        public static string InvHistoryItemsToXmlStr(List<InvHistoryItem> iInvHistoryItems) 
        {
            StringBuilder xml = new StringBuilder();

            foreach(InvHistoryItem ihi in iInvHistoryItems)
            {
                xml.Append(ihi.ToXmlString());
            }
            return xml.ToString();
        }

        /// <summary>
        /// Returns the same fixed text for every bill, whatever its fields hold.
        /// </summary>
        public override string ToString()
        {
            return "Bill";
        }

        /// <summary>
        /// Fills the already-created _invHistoryItems list from _note. It must be called only from
        /// the InvHistoryItems getter after that list exists.
        /// </summary>
        private void ParseHistoryXml()
        {
            try
            {
                // An empty or null note leaves the list empty.
                if (!string.IsNullOrEmpty(_note))
                {
                        XmlDocument xd = new XmlDocument();
                        // The stored fragment may hold several sibling <i> elements, so it is
                        // wrapped in a temporary root so that it loads as one document.
                        xd.LoadXml("<h>" + _note + "</h>");
                        XmlNodeList nodes = xd.DocumentElement.ChildNodes;
                        if (nodes.Count > 0)
                        {
                            for (int i = 0; i < nodes.Count; i++)
                            {
                                InvHistoryItem ihr = new InvHistoryItem(nodes[i]);
                                // Any exception is swallowed by the empty catch, so malformed
                                // notes give a partial or empty list rather than an error.
                                InvHistoryItems.Add(ihr);
                            }
                        }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region  Clone and ToString

        // This also clones the bill items, it also clone other objects recursively
        // If any modification are made to the fields in this class, please make them in ToString and Equals as well
        public ServiceBill CloneServiceBill()
        {
            // Clone already gives new BillItems copies; those are then replaced again with fresh
            // copies here, and payments and history items are copied as well.
            ServiceBill sb = this.Clone() as ServiceBill;

            // Clone the item objects manually.
            List<ServiceBillItem> items = new List<ServiceBillItem>();
            foreach (ServiceBillItem sbi in BillItems)
            {
                items.Add(sbi.CloneServiceBillItem());
            }
            sb.BillItems = items;

            // Clone the payment objects manually.
            List<ServicePayment> sp = new List<ServicePayment>();
            foreach (ServicePayment sps in PaymentItems)
            {
                sp.Add(sps.CloneServicePayment());
            }
            sb.PaymentItems = sp;

            // Clone the history item objects manually.
            List<InvHistoryItem> ihi = new List<InvHistoryItem>();
            // Reading InvHistoryItems here parses _note if that has not happened yet, so the copy
            // receives parsed items.
            foreach (InvHistoryItem ihis in InvHistoryItems)
            {
                ihi.Add(ihis.CloneInvHistoryItem());
            }
            sb.InvHistoryItems = ihi;

            return sb;
        }

        /// <summary>
        /// MemberwiseClone copies every field by reference, so only BillItems is replaced with new
        /// items here; the other lists and Responsible still refer to the original objects.
        /// </summary>
        public object Clone()
        {
            // Get the shallow copy from the base
            ServiceBill sb = this.MemberwiseClone() as ServiceBill;

            // Clone our list objects manually.
            List<ServiceBillItem> items = new List<ServiceBillItem>();
            for (int i = 0; i < sb.BillItems.Count; i++)
            {
                items.Add(sb.BillItems[i].CloneServiceBillItem());
            }
            sb.BillItems = items;

            return sb;
        }

        // If any modification are made to the fields in this class, please make them in ToString and Equals as well
        public bool Equals(ServiceBill iServiceBill)
        {
            // Dates are compared down to whole seconds, so values that differ only in milliseconds
            // count as equal. Names, notes and payments are not compared, and US_Extra is compared
            // through its packed string.
            if (this.UserId == iServiceBill.UserId &&
                this.ByUserId == iServiceBill.ByUserId &&
                this.ClientId == iServiceBill.ClientId &&
                this.ClientGroupId == iServiceBill.ClientGroupId &&
                this.OffId == iServiceBill.OffId &&
                this.OrgId == iServiceBill.OrgId &&
                this.Currency == iServiceBill.Currency &&
                this.Timestamp.Date == iServiceBill.Timestamp.Date &&
                this.Timestamp.Hour == iServiceBill.Timestamp.Hour &&
                this.Timestamp.Minute == iServiceBill.Timestamp.Minute &&
                this.Timestamp.Second == iServiceBill.Timestamp.Second &&
                this.Time_Invoice.Date == iServiceBill.Time_Invoice.Date &&
                this.Time_Invoice.Hour == iServiceBill.Time_Invoice.Hour &&
                this.Time_Invoice.Minute == iServiceBill.Time_Invoice.Minute &&
                this.Time_Invoice.Second == iServiceBill.Time_Invoice.Second &&
                this.InvoiceNo == iServiceBill.InvoiceNo &&
                this.ServiceCodePGroupId == iServiceBill.ServiceCodePGroupId &&
                this.Amount == iServiceBill.Amount &&
                this.InsBalance == iServiceBill.InsBalance &&
                this.ClientBalance == iServiceBill.ClientBalance &&
                this.Discount == iServiceBill.Discount &&
                this.IsAccident == iServiceBill.IsAccident &&
                this.TimeAccident.Date == iServiceBill.TimeAccident.Date &&
                this.TimeAccident.Hour == iServiceBill.TimeAccident.Hour &&
                this.TimeAccident.Minute == iServiceBill.TimeAccident.Minute &&
                this.TimeAccident.Second == iServiceBill.TimeAccident.Second &&
                this.TimeInitial.Date == iServiceBill.TimeInitial.Date &&
                this.TimeInitial.Hour == iServiceBill.TimeInitial.Hour &&
                this.TimeInitial.Minute == iServiceBill.TimeInitial.Minute &&
                this.TimeInitial.Second == iServiceBill.TimeInitial.Second &&
                this.IsInitialPlacement == iServiceBill.IsInitialPlacement &&
                this.IsOrthodontic == iServiceBill.IsOrthodontic &&
                this.IsCarryForward == iServiceBill.IsCarryForward &&
                this.IsEstimate == iServiceBill.IsEstimate &&
                this.TreatmentId == iServiceBill.TreatmentId &&
                this.BillItems.Count == iServiceBill.BillItems.Count &&
                this.US_Extra == iServiceBill.US_Extra)
            {

                // Counts already match at this point, so the check goes on to item-by-item
                // equality.
                return BillItemsIsEqual(this.BillItems, iServiceBill.BillItems);

            }
            else
                return false;
        }

        /// <summary>
        /// Compares item by item at the same index, so the same items in a different order count as
        /// unequal.
        /// </summary>
        private bool BillItemsIsEqual(List<ServiceBillItem> iBillItems, List<ServiceBillItem> iServiceBillItems)
        {
            bool isEqual = true;
            if (iBillItems.Count != iServiceBillItems.Count)
                return false;

            for (int i = 0; i < iBillItems.Count; i++)
            {
                // Stops at the first unequal pair; two empty lists are equal.
                isEqual = iBillItems[i].Equals(iServiceBillItems[i]);
                if (isEqual == false)
                    return isEqual;
            }
            return isEqual;
        }

        #endregion

        #region Inner Classes

        /// <summary>
        /// One entry in a bill's history: who made a change, when, and a list of typed records.
        /// Note and insurance text is kept as separate &lt;t&gt; elements, and other change types
        /// are packed into a single &lt;c&gt; element.
        /// </summary>
        public class InvHistoryItem
        {
            [JsonProperty("_ihi1")]
            public int ModifiedById;
            [JsonProperty("_ihi2")]
            public string ModifiedByName;
            [JsonProperty("_ihi3")]
            public DateTime ModifiedTime;
            private List<InvHistoryRecord> _historyRecords;

            /// <summary>
            /// Reading this property creates an empty record list if none exists.
            /// </summary>
            [JsonProperty("_ihi4")]
            public bool HasNote
            {
                get
                {
                    foreach (InvHistoryRecord ihr in HistoryRecords)
                    {
                        if (ihr.ChangeType == InvChangeType.Note)
                            return true;
                    }
                    return false;
                }
            }

            [JsonProperty("_ihi5")]
            public bool HasInsurance
            {
                get
                {
                    foreach (InvHistoryRecord ihr in HistoryRecords)
                    {
                        if (ihr.ChangeType == InvChangeType.Insurance)
                            return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Returns the first record of type Note, or null when there is none.
            /// </summary>
            [JsonProperty("_ihi6")]
            public InvHistoryRecord Note
            {
                get
                {
                    foreach (InvHistoryRecord ihr in HistoryRecords)
                    {
                        if (ihr.ChangeType == InvChangeType.Note)
                            return ihr;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Reads the backing field directly so that checking does not allocate a list; this is
            /// the same null test ToXmlString uses to decide whether anything is written.
            /// </summary>
            [JsonProperty("_ihi7")]
            public bool HasRecords
            {
                get
                {
                    if (_historyRecords == null) return false;
                    if (_historyRecords.Count == 0) return false;
                    return true;
                }
            }

            // Initialise the list during get only if it's required.
            [JsonProperty("_ihi8")]
            public List<InvHistoryRecord> HistoryRecords
            {
                // Created on first access, so a getter call alone makes ToXmlString treat the item
                // as having records.
                get
                {
                    if (_historyRecords == null)
                    {
                        _historyRecords = new List<InvHistoryRecord>();
                    }
                    return _historyRecords;
                }
                // Private so callers add records through AddHistoryRecord; the constructor that
                // takes a list stores that list itself, not a copy.
                private set { _historyRecords = value; }
            }

            #region Constructors

            /// <summary>
            /// Sets the modifier id to a fixed value and the time to the local current time.
            /// </summary>
            public InvHistoryItem()
            {
                ModifiedById = 2;
                ModifiedTime = DateTime.Now;
            }

            /// <summary>
            /// ModifiedByName stays null with this overload; HtmlEncode then writes an empty
            /// &lt;n&gt; element.
            /// </summary>
            public InvHistoryItem(int iUserId,
                                  DateTime iTimeModified)
            {
                this.ModifiedById = iUserId;
                this.ModifiedTime = iTimeModified;
            }

            public InvHistoryItem(int iUserId,
                                  string iUserFullName,
                                  DateTime iTimeModified)
                : this(iUserId, iTimeModified)
            {
                this.ModifiedByName = iUserFullName;
            }

            /// <summary>
            /// Chains through the two simpler constructors, then assigns the given list as the
            /// record list.
            /// </summary>
            public InvHistoryItem(int iUserId,
                                  string iUserFullName,
                                  DateTime iTimeModified,
                                  List<InvHistoryRecord> iHistoryRecords)
                : this(iUserId, iUserFullName, iTimeModified)
            {
                this.HistoryRecords = iHistoryRecords;
            }

            /// <summary>
            /// Reads one &lt;i&gt; element. Each of the three parts below has its own catch, so a
            /// failure in one still lets the others run.
            /// </summary>
            public InvHistoryItem(XmlNode iNode)
            {
                #region  Parse Info
                try
                {
                    // A node without the "o" attribute, such as whitespace text inside the
                    // wrapper, leaves every field at its default and reads no records.
                    if (iNode.Attributes == null || iNode.Attributes["o"] == null)
                        return;

                    // The "o" attribute must hold exactly "userId,ticks"; any other count of parts
                    // leaves the id at 0 and the time at DateTime.MinValue.
                    string[] userInfo = iNode.Attributes["o"].InnerText.Split(new char[] { ',' });
                    if (userInfo.Length == 2)
                    {
                        long tmp;
                        // Parsed as long and then cast to int, so values outside the int range
                        // wrap rather than fail.
                        if (long.TryParse(userInfo[0], out tmp)) ModifiedById = (int)tmp;
                        if (long.TryParse(userInfo[1], out tmp)) ModifiedTime = new DateTime(tmp);
                    }

                    XmlNode n = iNode.SelectSingleNode("n");
                    if (n != null) ModifiedByName = n.InnerText;
                }
                catch { /* We don't really want to continue this function but cannot afford to disrupt the app usage*/ }
                #endregion

                #region  Parse old-style CHANGE records.
                try
                {
                    // Reads <t> elements, which hold note and insurance text.
                    if (iNode.HasChildNodes)
                    {
                        XmlNodeList nodes = iNode.SelectNodes("t");
                        if (nodes.Count > 0)
                        {
                            foreach (XmlNode node in nodes)
                            {
                                if (node.Attributes.Count > 0)
                                {
                                    short tmp;
                                    // Text that fails to parse gives type 0; only Note and
                                    // Insurance types are kept below, and other types are dropped.
                                    short.TryParse(node.Attributes["o"].InnerText, out tmp);
                                    InvChangeType tChange = (InvChangeType)tmp;
                                    if (!string.IsNullOrEmpty(node.InnerText))
                                    {
                                        // Empty <t> elements are skipped, so a blank note produces
                                        // no record.
                                        if (tChange == InvChangeType.Note ||
                                            tChange == InvChangeType.Insurance)
                                        {
                                            // Reverses the escaping from ToXmlString: [lt] back to
                                            // <, [and] back to &, and also [comma] back to a
                                            // comma. Value_1 is set to an empty string.
                                            AddHistoryRecord((InvChangeType)tmp, String.Empty, node.InnerText.Replace("[lt]", "<").Replace("[and]", "&").Replace("[comma]", ","));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { /* We don't really want to continue this function but cannot afford to disrupt the app usage*/ }
                #endregion

                #region Parse new-style Change Records
                try
                {
                    // Reads the <c> element, whose text holds "type,value1,value2" entries joined
                    // by pipes.
                    XmlNode changes = iNode.SelectSingleNode("c");
                    if (changes != null)
                    {
                        // Splits on pipes and then on commas, so a value that contains either
                        // character shifts the fields of its entry.
                        string[] splitChanges = changes.InnerText.Split(new char[] { '|' });
                        foreach (string s in splitChanges)
                        {
                            string[] fields = s.Split(new char[] { ',' });
                            // Entries that do not split into exactly three fields are skipped
                            // without any error.
                            if(fields.Length == 3)
                            {
                                short t;
                                short.TryParse(fields[0], out t);
                                // Type text that fails to parse becomes type 0, and the record is
                                // still added.
                                AddHistoryRecord((InvChangeType)t, fields[1], fields[2]);
                            }
                        }
                    }
                }
                catch { /* We don't really want to continue this function but cannot afford to disrupt the app usage*/ }
                #endregion
            }
            #endregion

            #region  Methods
            /// <summary>
            /// Adding a record allocates the list if needed, which makes ToXmlString write this
            /// item.
            /// </summary>
            public void AddHistoryRecord(InvHistoryRecord iItem)
            {
                HistoryRecords.Add(iItem);
            }

            public void AddHistoryRecord(InvChangeType iChangeType, string iValue_1, string iValue_2)
            {
                HistoryRecords.Add(new InvHistoryRecord(iChangeType, iValue_1, iValue_2));
            }

            /// <summary>
            /// Writes &lt;i o='id,ticks'&gt;&lt;n&gt;name&lt;/n&gt;, then an optional &lt;c&gt;
            /// with the packed records, then a &lt;t&gt; per note or insurance record, then
            /// &lt;/i&gt;, in the layout the XmlNode constructor reads.
            /// </summary>
            public string ToXmlString()
            {
                // An item whose list was never created returns an empty string and so disappears
                // from the notes XML.
                if (_historyRecords != null)
                {
                    // COMPACTED USER INFO
                    string tStr = "<i o='" + ModifiedById.ToString() + "," + ModifiedTime.Ticks.ToString() + "'><n>" +
                    HttpUtility.HtmlEncode(ModifiedByName) + "</n>";

                    // PLAIN TEXT NOTE
                    string sNote = String.Empty;

                    /* COMPACTED STRINGS OF INDIVIDUAL HISTORY RECORDS */
                    StringBuilder s = new StringBuilder();
                    // Records are sorted into two outputs: note and insurance text go to sNote,
                    // and all other types are packed into s.
                    foreach (InvHistoryRecord ihr in _historyRecords)
                    {
                        InvChangeType ct = ihr.ChangeType;
                        // Only Value_2 is kept for notes and insurance; Value_1 is not written for
                        // these two types.
                        switch (ct)
                        {
                            case InvChangeType.Note:
                                sNote = sNote + "<t o='" + ((short)ihr.ChangeType).ToString() + "'>" +
                                    ihr.Value_2.Replace("&", "[and]").Replace("<", "[lt]") +
                                    "</t>";
                                break;
                            case InvChangeType.Insurance:
                                sNote = sNote + "<t o='" + ((short)ihr.ChangeType).ToString() + "'>" +
                                    ihr.Value_2.Replace("&", "[and]").Replace("<", "[lt]") +
                                    "</t>";
                                break;
                            default:
                                // Other types keep both values unescaped and separated by commas,
                                // and each entry ends with a pipe. For example, type 3 with "a"
                                // and "b" gives "3,a,b|".
                                s.Append(((short)ihr.ChangeType).ToString() + ',' + ihr.Value_1 + ',' + ihr.Value_2 + '|');
                                break;
                        }
                    }

                    // An item with only note or insurance records writes no <c> element.
                    if (s.Length > 0)
                    {
                        // Bump off the last '|'.
                        s.Remove(s.Length - 1, 1);

                        // Wrap the entire thing around in <c> entities.
                        s.Insert(0, "<c>");
                        // With entries "3,a,b|4,c,d|", the trailing pipe is removed and the result
                        // is <c>3,a,b|4,c,d</c>.
                        s.Append("</c>");
                        tStr += s.ToString();
                    }
                    
                    // Append our note and insurance entries
                    if (!string.IsNullOrEmpty(sNote))
                    {
                        // <t> elements always follow <c>, but the reader finds each one by name,
                        // so their order does not matter when parsing.
                        tStr += sNote;
                    }
                    
                    tStr += "</i>";
                    return tStr;
                }
                else return string.Empty;
            }

            /// <summary>
            /// Returns a member-wise copy, so the copy's HistoryRecords refers to the same list as
            /// the original.
            /// </summary>
            public InvHistoryItem CloneInvHistoryItem()
            {
                return this.Clone() as InvHistoryItem;
            }

            /// <summary>
            /// MemberwiseClone copies fields by reference, so the record list and its records are
            /// shared with the original.
            /// </summary>
            public object Clone()
            {
                // Get the shallow copy from the base
                return this.MemberwiseClone() as InvHistoryItem;
            }
            #endregion
        }

        /// <summary>
        /// One typed change inside a history item. The XML writer uses Value_1 and Value_2 together
        /// only for types other than Note and Insurance.
        /// </summary>
        public class InvHistoryRecord
        {
            [JsonProperty("_ihr1")]
            public InvChangeType ChangeType;
            [JsonProperty("_ihr2")]
            public string Value_1;
            [JsonProperty("_ihr3")]
            public string Value_2;

            #region Constructors

            /// <summary>
            /// Stores the arguments as given, without copying or checking them, so null values are
            /// possible and stay null.
            /// </summary>
            public InvHistoryRecord(InvChangeType iChangeType,
                                   string iOldValue,
                                   string iCurrValue)
            {
                this.ChangeType = iChangeType;
                this.Value_1 = iOldValue;
                this.Value_2 = iCurrValue;
            }
            #endregion
        }
        #endregion
    }
}
