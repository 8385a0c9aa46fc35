/*
 * Holds one row of a billing report, filled from a SQL result row, from a compact XML string or
 * node, or left at its defaults. The SQL constructor reads only the columns the result set
 * actually has. Any column that is absent keeps its field initializer. ToXmlString writes the
 * numeric fields as one comma-separated "o" attribute and each text field as an HTML-encoded child
 * element. parseXMLNode reads that same layout back by position, so the two must list values in
 * the same order. Exceptions in the reader, string and ToXmlString paths are logged through LogDAO
 * rather than rethrown, which can leave an object only partly filled.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract;
using System.Web;
using System.Data.SqlClient;
#endregion

namespace BLUE.Abstract.Reports
{
	/// <summary>
	/// Derives from ClassBase and overrides its ToXmlString. The Clone methods give callers a
	/// shallow copy of a row.
	/// </summary>
	[Serializable]
	public class BillingReportResult : ClassBase
	{

        #region Local Members

        /// <summary>
        /// Each field is serialized to JSON under a short key instead of its name. Renaming a key
        /// changes the JSON this class produces and accepts.
        /// </summary>
        [JsonProperty("_brr1")]    public int OffId = -1;
        [JsonProperty("_brr2")]    public int ClientId = -1;
        [JsonProperty("_brr3")]    public string ClientFullName = string.Empty;
        [JsonProperty("_brr4")]    public string ClientFirstName = string.Empty;
        [JsonProperty("_brr5")]    public string ClientLastName = string.Empty;
        [JsonProperty("_brr6")]    public Salutation ClientSalutation = Salutation.None;
        /// <summary>
        /// Both dates start as the construction time. A missing reader column keeps that time,
        /// while a null column value becomes 1 January 2000 instead.
        /// </summary>
        [JsonProperty("_brr7")]    public DateTime Date_Service = DateTime.Now;
        [JsonProperty("_brr8")]    public DateTime Date_Payment = DateTime.Now;
        [JsonProperty("_brr9")]    public int UserId = -1;
        [JsonProperty("_brr10")]    public string UserFullName = string.Empty;
        /// <summary>
        /// Has no initializer, so it holds the enum's zero value until a reader or XML value sets
        /// it.
        /// </summary>
        [JsonProperty("_brr11")]    public UserTypes UserType;
        [JsonProperty("_brr12")]    public int BillItemId = -1;
        [JsonProperty("_brr13")]    public int BillId = -1;
        [JsonProperty("_brr14")]    public double Expense = 0;
        [JsonProperty("_brr15")]    public double Amount = 0;
        [JsonProperty("_brr16")]    public double Lab = 0;
        [JsonProperty("_brr17")]    public double Discount = 0;
        [JsonProperty("_brr18")]    public string PayDocNo = string.Empty;
        /// <summary>
        /// The initializer is Other, but a null pay_typ from the reader becomes the raw value 10,
        /// and an XML value is cast straight from its number.
        /// </summary>
        [JsonProperty("_brr19")]    public ServicePaymentGeneralTypes PaymentType = ServicePaymentGeneralTypes.Other;
        /// <summary>
        /// The initializer is All, while a null trax_typ from the reader becomes the raw value -1.
        /// </summary>
        [JsonProperty("_brr20")]    public ServicePaymentTraxTypes TransactionType = ServicePaymentTraxTypes.All;
        [JsonProperty("_brr21")]    public double ClientPayment = 0;
        [JsonProperty("_brr22")]    public double InsPayment = 0;
        [JsonProperty("_brr23")]    public int InvoiceNo = -1;
        [JsonProperty("_brr24")]    public string ServiceCode = string.Empty;
        [JsonProperty("_brr25")]    public string CarrierName = string.Empty;
        [JsonProperty("_brr26")]    public string ServiceName = string.Empty;
        [JsonProperty("_brr27")]    public string Note = string.Empty;
        [JsonProperty("_brr28")]    public string Surface = string.Empty;
        [JsonProperty("_brr29")]    public string Description = string.Empty;
        [JsonProperty("_brr30")]    public int ToothNo = -1;
        [JsonProperty("_brr31")]    public double Payment = 0;
        [JsonProperty("_brr32")]    public double Refund = 0;
        [JsonProperty("_brr33")]    public double Adjustment = 0;
        [JsonProperty("_brr34")]    public double NSF = 0;
        [JsonProperty("_brr35")]    public double Credit = 0;

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public BillingReportResult() { }

        /// <summary>
        /// Sql Constructor
        /// </summary>
        /// <param name="iReader"></param>
        public BillingReportResult(SqlDataReader iReader)
        {
            // If any conversion throws, the exception is logged and the constructor returns.
            // Fields assigned before the failure keep their values and the rest stay at their
            // initializers.
            try
            {
                // Each column is looked up in the schema table before it is read, because indexing
                // a column the query did not return would throw. The schema table is fetched again
                // for every check.
                if (iReader.GetSchemaTable().Select("ColumnName='off_id'").Length != 0)
                {
                    OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='client_id'").Length != 0)
                {
                    ClientId = iReader["client_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["client_id"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='client_name'").Length != 0)
                {
                    // A null name is passed on as an empty string, so all four name fields are
                    // still set through the Tools helpers.
                    PopulateClientName(iReader["client_name"] == DBNull.Value ? "" : iReader["client_name"].ToString());
                }
                if (iReader.GetSchemaTable().Select("ColumnName='date'").Length != 0)
                {
                    // A null date becomes 1 January 2000, while an absent column leaves the
                    // construction-time default.
                    Date_Service = iReader["date"] == DBNull.Value ? new DateTime(2000, 01, 01) : Convert.ToDateTime(iReader["date"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='pay_date'").Length != 0)
                {
                    Date_Payment = iReader["pay_date"] == DBNull.Value ? new DateTime(2000, 01, 01) : Convert.ToDateTime(iReader["pay_date"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='user_id'").Length != 0)
                {
                    UserId = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='user_name'").Length != 0)
                {
                    // The raw user name goes through Tools.GetFullName, so UserFullName holds that
                    // helper's formatted name rather than the stored text.
                    UserFullName = iReader["user_name"] == DBNull.Value ? "" : Tools.GetFullName(iReader["user_name"].ToString());
                }
                if (iReader.GetSchemaTable().Select("ColumnName='userType'").Length != 0)
                {
                    // A null user type becomes enum value 0.
                    UserType = (UserTypes) (iReader["userType"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["userType"]));
                }
                if (iReader.GetSchemaTable().Select("ColumnName='item_id'").Length != 0)
                {
                    BillItemId = iReader["item_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["item_id"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='exp'").Length != 0)
                {
                    // The invariant culture matters only when the provider returns the value as
                    // text. In that case a '.' decimal separator is expected whatever the thread
                    // culture is.
                    Expense = iReader["exp"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["exp"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='amount'").Length != 0)
                {
                    Amount = iReader["amount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["amount"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='lab'").Length != 0)
                {
                    Lab = iReader["lab"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["lab"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='discount'").Length != 0)
                {
                    Discount = iReader["discount"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["discount"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='pay_typ'").Length != 0)
                {
                    // A null payment type becomes the raw value 10 and not the Other initializer.
                    PaymentType = (ServicePaymentGeneralTypes) (iReader["pay_typ"] ==
                                                                DBNull.Value
                                                                    ? 10
                                                                    : Convert.ToInt32(iReader["pay_typ"]));
                }
                if (iReader.GetSchemaTable().Select("ColumnName='trax_typ'").Length != 0)
                {
                    TransactionType = (ServicePaymentTraxTypes) (iReader["trax_typ"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["trax_typ"]));
                }
                if (iReader.GetSchemaTable().Select("ColumnName='clientPayment'").Length != 0)
                {
                    ClientPayment = iReader["clientPayment"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["clientPayment"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='insPayment'").Length != 0)
                {
                    InsPayment = iReader["insPayment"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["insPayment"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='invoice_no'").Length != 0)
                {
                    InvoiceNo = iReader["invoice_no"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["invoice_no"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='code'").Length != 0)
                {
                    ServiceCode = iReader["code"] == DBNull.Value ? "" : iReader["code"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='insname'").Length != 0)
                {
                    CarrierName = iReader["insname"] == DBNull.Value ? "" : iReader["insname"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='paydocno'").Length != 0)
                {
                    PayDocNo = iReader["paydocno"] == DBNull.Value ? "" : iReader["paydocno"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='serviceName'").Length != 0)
                {
                    ServiceName = iReader["serviceName"] == DBNull.Value ? "" : iReader["serviceName"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='bill_id'").Length != 0)
                {
                    BillId = iReader["bill_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["bill_id"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='tooth'").Length != 0)
                {
                    ToothNo = iReader["tooth"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["tooth"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='surface'").Length != 0)
                {
                    Surface = iReader["surface"] == DBNull.Value ? "" : iReader["surface"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='note'").Length != 0)
                {
                    Note = iReader["note"] == DBNull.Value ? "" : iReader["note"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='description'").Length != 0)
                {
                    Description = iReader["description"] == DBNull.Value ? "" : iReader["description"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='payment'").Length != 0)
                {
                    Payment = iReader["payment"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["payment"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='refund'").Length != 0)
                {
                    Refund = iReader["refund"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["refund"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='adjustment'").Length != 0)
                {
                    Adjustment = iReader["adjustment"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["adjustment"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='NSF'").Length != 0)
                {
                    NSF = iReader["NSF"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["NSF"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='credit'").Length != 0)
                {
                    Credit = iReader["credit"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["credit"], CultureInfo.InvariantCulture);
                }
            }
            catch (Exception Ex)
            {
                // Errors are logged, not rethrown, so the caller gets an object whether or not
                // parsing finished.
                LogDAO.Write("BillingReportResult.Parse", "BLUE",
                             Ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Split the iClientName
        /// into Salutation,FirstName,LastName, and FullName components
        /// </summary>
        /// <param name="iClientName"></param>
        private void PopulateClientName(string iClientName)
        {
            // All four name parts come from the same raw string. Each Tools helper does its own
            // splitting, so the parts are only as consistent as those helpers are with each other.
            ClientFirstName = Tools.GetFirstName(iClientName);
            ClientLastName = Tools.GetLastName(iClientName);
            ClientSalutation = Tools.GetSalutation(iClientName);
            ClientFullName = Tools.GetFullName(iClientName);
        }

        /// <summary>
        /// Custom Constructor
        /// if iType=0 then format is o1,o2,o3..|u|c|f|l
        /// </summary>
        /// <param name="iXmlString"></param>
        public BillingReportResult(string iXmlString, XmlStringTypes iType)
        {
            // Malformed XML and missing elements are caught and logged here, leaving the fields
            // that were not yet parsed at their defaults.
            try
            {
                // An empty string skips parsing, so the result is the same as the default
                // constructor.
                if (iXmlString != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    // The root element is handed over, so the "o" attribute and the child elements
                    // must sit on the document's top-level element.
                    parseXMLNode(doc.DocumentElement, iType);
                }
            }
            catch (Exception Ex)
            {
                LogDAO.Write("BillingReportResult", "BLUE",
                             Ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Xml Constructor
        /// </summary>
        /// <param name="iXmlNode"></param>
        public BillingReportResult(XmlNode iXmlNode, XmlStringTypes iType)
        {
            // There is no try/catch here, unlike the string constructor, so a parse failure
            // propagates to the caller.
            parseXMLNode(iXmlNode, iType);
        }


        /// <summary>
        /// Only XmlStringTypes.SingleTag is handled; any other type leaves every field at its
        /// initializer.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.SingleTag)
            {
                #region Single List of values with nodes for each exception

                long lngValue = 0;
                short srtValue = 0;
                int _iv = 0;

                // The values are read by position, and _iv advances one slot per field in exactly
                // the order ToXmlString writes them. Reordering one side without the other
                // silently shifts every later field.
                string[] atts = iNode.Attributes["o"].Value.Split(',');

                // Dates are stored as tick counts. If TryParse fails, the value is 0, which gives
                // DateTime.MinValue. The rebuilt DateTime has Unspecified kind.
                Int64.TryParse(atts[_iv++], out lngValue);
                Date_Service = new DateTime(lngValue);
                Int64.TryParse(atts[_iv++], out lngValue);
                Date_Payment = new DateTime(lngValue);
                // TryParse writes straight into the field and stores 0 on failure. So a bad value
                // gives 0 here, not the -1 initializer.
                Int32.TryParse(atts[_iv++], out OffId);
                Int32.TryParse(atts[_iv++], out ClientId);
                Int32.TryParse(atts[_iv++], out UserId);
                // Enums travel as short values, matching the (short)(int) casts in ToXmlString,
                // and are cast back without range checks.
                Int16.TryParse(atts[_iv++], out srtValue);
                UserType = (UserTypes)srtValue;
                Int32.TryParse(atts[_iv++], out BillItemId);
                Int16.TryParse(atts[_iv++], out srtValue);
                PaymentType = (ServicePaymentGeneralTypes)srtValue;
                Int16.TryParse(atts[_iv++], out srtValue);
                TransactionType = (ServicePaymentTraxTypes)srtValue;
                Int16.TryParse(atts[_iv++], out srtValue);
                ClientSalutation = (Salutation)srtValue;
                Int32.TryParse(atts[_iv++], out InvoiceNo);
                Int32.TryParse(atts[_iv++], out BillId);
                Int32.TryParse(atts[_iv++], out ToothNo);
                Expense = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                Amount = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                Lab = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                Discount = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                ClientPayment = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                InsPayment = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                // The first 19 values have been consumed at this point, so _iv is 19. The five
                // trailing amounts are read only when at least 24 values exist, which is what
                // ToXmlString writes. A shorter 19-value list leaves Payment through Credit at 0.
                if (atts.Length >= _iv + 5)
                {
                    Payment = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                    Refund = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                    Adjustment = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                    NSF = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                    Credit = Convert.ToDouble(atts[_iv++], CultureInfo.InvariantCulture);
                }
                // Each child is found by element name. If an element is missing, the indexer
                // returns null and reading InnerText throws. HtmlDecode mirrors the HtmlEncode
                // applied in ToXmlString.
                UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                ClientFullName = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                ClientFirstName = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                ClientLastName = HttpUtility.HtmlDecode(iNode["l"].InnerText);
                ServiceCode = HttpUtility.HtmlDecode(iNode["s"].InnerText);
                CarrierName = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                PayDocNo = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                ServiceName = HttpUtility.HtmlDecode(iNode["sn"].InnerText);
                Surface = HttpUtility.HtmlDecode(iNode["sf"].InnerText);
                Note = HttpUtility.HtmlDecode(iNode["nt"].InnerText);
                Description = HttpUtility.HtmlDecode(iNode["de"].InnerText);

                #endregion
            }
        }

        /// <summary>
        /// Generate Xml Representation of Class
        /// </summary>
        /// <returns></returns>
        public override string ToXmlString()
        {
            // The builder is created outside the try, so a failure partway through returns
            // whatever XML was appended so far.
            StringBuilder Xml = new StringBuilder();
            try
            {
                // The numeric fields go into a single-quoted attribute as plain numbers, so none
                // of them needs escaping. Dates are written as Ticks, which keeps full precision
                // but drops DateTimeKind.
                Xml.Append("<scg o='" + Date_Service.Ticks + "," + Date_Payment.Ticks + "," + OffId + "," + ClientId + "," + UserId + "," + (short)(int) UserType + "," +
                           BillItemId + "," + (short)(int)PaymentType + "," + (short)(int)TransactionType + "," + (short)(int)ClientSalutation + "," + InvoiceNo + "," + BillId + "," + ToothNo + ",");
                // Invariant formatting keeps '.' as the decimal point. In a culture that uses ','
                // as the decimal separator, the amounts would split into extra values when parsed.
                Xml.Append(Expense.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(Amount.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(Lab.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(Discount.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(ClientPayment.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(InsPayment.ToString (CultureInfo.InvariantCulture)+ ",");
                // These five values are the optional tail that parseXMLNode reads only when all
                // five are present.
                Xml.Append(Payment.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(Refund.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(Adjustment.ToString(CultureInfo.InvariantCulture) + ",");
                Xml.Append(NSF.ToString(CultureInfo.InvariantCulture) + ",");
                // The last value closes the attribute and the opening tag. From here on, text
                // fields go into HTML-encoded child elements whose names parseXMLNode looks up.
                Xml.Append(Credit.ToString(CultureInfo.InvariantCulture) + "'>");
                Xml.Append("<u>" + HttpUtility.HtmlEncode(UserFullName) + "</u>");
                Xml.Append("<c>" + HttpUtility.HtmlEncode(ClientFullName) + "</c>");
                Xml.Append("<f>" + HttpUtility.HtmlEncode(ClientFirstName) + "</f>");
                Xml.Append("<l>" + HttpUtility.HtmlEncode(ClientLastName) + "</l>");
                Xml.Append("<s>" + HttpUtility.HtmlEncode(ServiceCode) + "</s>");
                Xml.Append("<n>" + HttpUtility.HtmlEncode(CarrierName) + "</n>");
                Xml.Append("<d>" + HttpUtility.HtmlEncode(PayDocNo) + "</d>");
                Xml.Append("<sn>" + HttpUtility.HtmlEncode(ServiceName) + "</sn>");
                Xml.Append("<sf>" + HttpUtility.HtmlEncode(Surface) + "</sf>");
                Xml.Append("<nt>" + HttpUtility.HtmlEncode(Note) + "</nt>");
                Xml.Append("<de>" + HttpUtility.HtmlEncode(Description) + "</de>");
                Xml.Append("</scg>");


            }
            catch (Exception Ex)
            {
                LogDAO.Write("BillingReportResult.ToXmlString", "BLUE",
                             Ex, System.Diagnostics.EventLogEntryType.Error);

            }
            // Returns partial XML if an exception was logged, so callers cannot assume the output
            // is well formed.
            return Xml.ToString();
        }
        #endregion

        #region Clone methods
        /// <summary>
        /// Typed wrapper around Clone that returns the copy as a BillingReportResult.
        /// </summary>
        public BillingReportResult CloneBillingReportResult()
        {
            return Clone() as BillingReportResult;
        }

        /// <summary>
        /// MemberwiseClone copies every field value, so the copy shares string references. It is
        /// still independent because strings and the other field types are immutable or value
        /// types.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as BillingReportResult;
        }
        #endregion
    }
}
