/*
 * Holds one row of a receivables report: charged amounts split into client and insurance parts,
 * the matching payments, the service date, and the user, client, office and carrier ids and names.
 * An instance is filled in one of two ways. The first is a SqlDataReader row, where only the
 * columns the result set actually has are read. The second is the compact XML that ToXmlString
 * writes, with numbers and ids in one comma-separated attribute and names in child elements.
 * Writer and parser depend on the same field order, so a change to one must be mirrored in the
 * other.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Xml;
using System.Text;
using System.Globalization;

using Newtonsoft.Json;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Reports
{
    /// <summary>
    /// The JsonProperty attributes give each field a short JSON key; renaming a C# field leaves the
    /// JSON unchanged, while changing a key changes what serialized data must contain.
    /// </summary>
    public class ReceivableReportResult : ClassBase
    {
        #region Data Members

        /// <summary>
        /// Stays 0 when the reader has no amount column or the value is NULL.
        /// </summary>
        [JsonProperty("_rrr1")]
        public double Amount = 0.0;

        [JsonProperty("_rrr2")]
        public double ClientAmount = 0.0;

        [JsonProperty("_rrr3")]
        public double InsAmount = 0.0;

        /// <summary>
        /// DateTime.Now applies only when neither a date column nor the XML sets the field; a NULL
        /// date column gets the fixed fallback date in the reader constructor instead.
        /// </summary>
        [JsonProperty("_rrr4")]
        public DateTime Date_Service = DateTime.Now;

        /// <summary>
        /// -1 marks an id that was not set by the reader; note that the XML parser leaves 0, not
        /// -1, for an id it cannot parse.
        /// </summary>
        [JsonProperty("_rrr5")]
        public int UserId = -1;

        [JsonProperty("_rrr6")]
        public int ClientId = -1;

        [JsonProperty("_rrr7")]
        public int OffId = -1;

        [JsonProperty("_rrr8")]
        public double Payment = 0.0;

        [JsonProperty("_rrr9")]
        public double ClientPayment = 0.0;

        [JsonProperty("_rrr10")]
        public double InsPayment = 0.0;

        [JsonProperty("_rrr11")]
        public string UserFullName = "";

        [JsonProperty("_rrr12")]
        public string ClientFullName = "";

        [JsonProperty("_rrr13")]
        public string ClientFirstName = "";

        [JsonProperty("_rrr14")]
        public string ClientLastName = "";

        [JsonProperty("_rrr15")]
        public Salutation ClientSalutation = Salutation.None;

        [JsonProperty("_rrr16")]
        public string CarrierName = "";

        [JsonProperty("_rrr17")]
        public int CarrierId = -1;

        #endregion

        #region Constructors 

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        public ReceivableReportResult() { }

        /// <summary>
        /// Expects the reader to be positioned on a row already, since it only reads values by
        /// column name and never calls Read.
        /// </summary>
        public ReceivableReportResult(SqlDataReader iReader)
        {
            try
            {
                // Each column is read only if the schema table lists it, so one constructor serves
                // queries returning different subsets of these columns. Convert.ChangeType with
                // the invariant culture turns decimal, float or integer column values into double,
                // and DBNull becomes 0.
                if (iReader.GetSchemaTable().Select("ColumnName='amount'").Length > 0)
                    this.Amount = (iReader["amount"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["amount"], typeof(double), CultureInfo.InvariantCulture));
                    
                if (iReader.GetSchemaTable().Select("ColumnName='clientAmount'").Length > 0)
                    this.ClientAmount = (iReader["clientAmount"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["clientAmount"], typeof(double), CultureInfo.InvariantCulture));

                if (iReader.GetSchemaTable().Select("ColumnName='insAmount'").Length > 0)
                    this.InsAmount = (iReader["insAmount"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["insAmount"], typeof(double), CultureInfo.InvariantCulture));

                // A NULL date becomes a fixed date rather than the current time that the field
                // initializer would give.
                if (iReader.GetSchemaTable().Select("ColumnName='date'").Length > 0)
                    this.Date_Service = (iReader["date"] == DBNull.Value ? new DateTime(2000,1,1) : Convert.ToDateTime(iReader["date"]));

                // NULL ids map to -1, matching the field defaults.
                if (iReader.GetSchemaTable().Select("ColumnName='user_id'").Length > 0)
                    this.UserId = (iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='client_id'").Length > 0)
                    this.ClientId = (iReader["client_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["client_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='off_id'").Length > 0)
                    this.OffId = (iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='payment'").Length > 0)
                    this.Payment = (iReader["payment"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["payment"], typeof(double), CultureInfo.InvariantCulture));

                if (iReader.GetSchemaTable().Select("ColumnName='clientPayment'").Length > 0)
                    this.ClientPayment = (iReader["clientPayment"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["clientPayment"], typeof(double), CultureInfo.InvariantCulture));

                if (iReader.GetSchemaTable().Select("ColumnName='insPayment'").Length > 0)
                    this.InsPayment = (iReader["insPayment"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["insPayment"], typeof(double), CultureInfo.InvariantCulture));

                // The raw user name is passed through Tools.GetFullName before it is stored.
                if (iReader.GetSchemaTable().Select("ColumnName='user_name'").Length > 0)
                    this.UserFullName = (iReader["user_name"] == DBNull.Value ? "" : Tools.GetFullName(iReader["user_name"].ToString()));

                // A NULL client name is passed on as an empty string, so PopulateClientName still
                // sets all four name fields.
                if (iReader.GetSchemaTable().Select("ColumnName='client_name'").Length > 0)
                    this.PopulateClientName(iReader["client_name"] == DBNull.Value ? "" : iReader["client_name"].ToString());

                if (iReader.GetSchemaTable().Select("ColumnName='carrier_id'").Length > 0)
                    this.CarrierId = (iReader["carrier_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["carrier_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='insname'").Length > 0)
                    this.CarrierName = (iReader["insname"] == DBNull.Value ? "" : iReader["insname"].ToString());

            }
            catch (Exception e)
            {
                // Any conversion error is logged and swallowed: fields read before the failing
                // column keep their values and the rest keep their initializers.
                LogDAO.Write("ReceivableReportResult.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// Derives all four client name fields from the same raw string through the Tools helpers,
        /// so they stay consistent with one another.
        /// </summary>
        void PopulateClientName(string iClientName)
        {
            this.ClientFirstName = Tools.GetFirstName(iClientName);
            this.ClientLastName = Tools.GetLastName(iClientName);
            this.ClientSalutation = Tools.GetSalutation(iClientName);
            this.ClientFullName = Tools.GetFullName(iClientName);
        }

        /// <summary>
        /// An empty string skips parsing and leaves the defaults; malformed XML or a bad field
        /// inside the parse is caught and logged here.
        /// </summary>
        public ReceivableReportResult(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(iXmlString);
                    this.parseXMLNode(xDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ReceivableReportResult", "BLUE", ex, EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// No try/catch here, so any parse exception reaches the caller.
        /// </summary>
        public ReceivableReportResult(System.Xml.XmlNode iXmlNode, XmlStringTypes iType)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Only the Optimized format is understood; any other XmlStringTypes value leaves all
        /// fields at their defaults.
        /// </summary>
        private void parseXMLNode(System.Xml.XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Optimized)
            {
                long dateTimeTick = 0;
                short tempValue = 0;
                int i = 0;
                // The o attribute holds twelve values in this order: ticks, user id, client id,
                // carrier id, office id, salutation, then Amount, ClientAmount, InsAmount,
                // Payment, ClientPayment and InsPayment. Fewer parts throw
                // IndexOutOfRangeException.
                string[] emailParts = iNode.Attributes["o"].Value.Split(',');

                // Unparseable ticks fall back to the current time.
                if (!long.TryParse(emailParts[i++], out dateTimeTick))
                    dateTimeTick = DateTime.Now.Ticks;
                this.Date_Service = new DateTime(dateTimeTick);

                // int.TryParse writes 0 on failure, so a bad id becomes 0, not -1.
                int.TryParse(emailParts[i++], out this.UserId);
                int.TryParse(emailParts[i++], out this.ClientId);
                int.TryParse(emailParts[i++], out this.CarrierId);
                int.TryParse(emailParts[i++], out this.OffId);

                // A failed parse sets tempValue to 0, so it is reset to Salutation.None
                // explicitly.
                if (!short.TryParse(emailParts[i++], out tempValue))
                    tempValue = (short) Salutation.None;
                this.ClientSalutation = (Salutation)tempValue;

                this.Amount = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.ClientAmount = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.InsAmount = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.Payment = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.ClientPayment = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.InsPayment = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);

                // HtmlDecode reverses the HtmlEncode used in ToXmlString. A missing child element
                // makes the indexer return null, and reading InnerText then throws.
                this.UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                this.ClientFullName = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                this.ClientFirstName = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                this.ClientLastName = HttpUtility.HtmlDecode(iNode["l"].InnerText);
                this.CarrierName = HttpUtility.HtmlDecode(iNode["i"].InnerText);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Produces the Optimized form that parseXMLNode reads back: one scg element whose o
        /// attribute carries the numbers, followed by u, c, f, l and i elements holding the user,
        /// client full, first and last, and carrier names.
        /// </summary>
        public override string ToXmlString()
        {
            StringBuilder ssb = new StringBuilder();

            try
            {

                // Order must match parseXMLNode. For example, user 5, client 12, carrier -1,
                // office 2 and salutation 0 give the ticks followed by ",5,12,-1,2,0,".
                ssb.Append("<scg o='" + Date_Service.Ticks.ToString() + "," + UserId.ToString() + "," + ClientId.ToString() + "," + CarrierId.ToString() + "," + OffId.ToString() + "," + ((int)ClientSalutation).ToString() + "," );
                // The invariant culture keeps '.' as the decimal separator, so 12.5 is written
                // "12.5" and not "12,5". A comma decimal would add a part to the list and shift
                // every later field on parsing.
                ssb.Append(Amount.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(ClientAmount.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(InsAmount.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(Payment.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(ClientPayment.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(InsPayment.ToString(CultureInfo.InvariantCulture) + "'>");

                // HtmlEncode keeps characters such as < and & in names from breaking the XML.
                ssb.Append("<u>" + HttpUtility.HtmlEncode(UserFullName) + "</u>");
                ssb.Append("<c>" + HttpUtility.HtmlEncode(ClientFullName) + "</c>");
                ssb.Append("<f>" + HttpUtility.HtmlEncode(ClientFirstName) + "</f>");
                ssb.Append("<l>" + HttpUtility.HtmlEncode(ClientLastName) + "</l>");
                ssb.Append("<i>" + HttpUtility.HtmlEncode(CarrierName) + "</i>");
                ssb.Append("</scg>");
            }
            catch (Exception e)
            {
                // On an exception the error is logged and whatever was appended so far is
                // returned.
                LogDAO.Write("ReceivableReportResult.ToXmlString", "BLUE", e, EventLogEntryType.Error, true, null);
            }

            return ssb.ToString();
        }

        #endregion
    }
}
