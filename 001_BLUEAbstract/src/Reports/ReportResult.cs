/*
 * Holds one aggregated row of a general report: amounts, payment, lab and collected totals, a code
 * group and subgroup, the service date, and user, office and calendar data with counts, durations
 * and bookings, plus service name and code. Rows come from a SqlDataReader, where only the columns
 * present in the result set are read, or from the compact XML written by ToXmlString. That XML
 * packs nineteen numeric and enum fields into one comma-separated attribute and three strings into
 * child elements. Writer and parser must keep the same field order. ToString shows the code
 * group's description, and fields also serialize to JSON under short keys.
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

using BLUE.Global.Tools;

namespace BLUE.Abstract.Reports
{
    /// <summary>
    /// JSON keys are the short JsonProperty names, not the field names, so changing a key changes
    /// the serialized form.
    /// </summary>
    public class ReportResult : ClassBase
    {
        #region Data Members

        [JsonProperty("_rr1")]
        public double Amount = 0.0;

        [JsonProperty("_rr2")]
        public double ClientAmount = 0.0;

        [JsonProperty("_rr3")]
        public double InsAmount = 0.0;

        /// <summary>
        /// Holds whatever integer the grp_id column gives; -1 from a NULL column is cast to the
        /// enum unchanged.
        /// </summary>
        [JsonProperty("_rr4")]
        public CodeGroupTypes CodeGroupName = CodeGroupTypes.None;

        /// <summary>
        /// CodeSubGroupType is set only by the reader constructor; the XML format does not carry
        /// it, so it keeps its default after an XML round trip.
        /// </summary>
        [JsonProperty("_rr5")]
        public CodeSubGroupTypes CodeSubGroupType = CodeSubGroupTypes.None;

        [JsonProperty("_rr6")]
        public DateTime Date_Service = DateTime.Now;

        /// <summary>
        /// Formats Date_Service as a two-digit day, the abbreviated month name and a four-digit
        /// year joined by hyphens. The month name comes from the current culture because no culture
        /// is passed.
        /// </summary>
        [JsonProperty("_rr24")]
        public string Date
        {
            get { return this.Date_Service.ToString("dd-MMM-yyyy"); }
        }

        [JsonProperty("_rr7")]
        public int UserId = -1;

        /// <summary>
        /// Enum fields without an initializer start at their zero value.
        /// </summary>
        [JsonProperty("_rr8")]
        public UserTypes UserType;

        [JsonProperty("_rr9")]
        public int Count = 0;

        [JsonProperty("_rr10")]
        public int OffId = -1;

        [JsonProperty("_rr11")]
        public int CalendarId = -1;

        [JsonProperty("_rr12")]
        public int Duration = 0;

        [JsonProperty("_rr13")]
        public int Booked = 0;

        [JsonProperty("_rr14")]
        public double Payment = 0.0;

        [JsonProperty("_rr15")]
        public double Lab = 0.0;

        [JsonProperty("_rr16")]
        public double Collected = 0.0;

        [JsonProperty("_rr17")]
        public string UserFullName = "";

        [JsonProperty("_rr18")]
        public CalendarTypes CalendarType;

        [JsonProperty("_rr19")]
        public Gender Gender;

        [JsonProperty("_rr20")]
        public Specialty Specialty;

        [JsonProperty("_rr21")]
        public AppStatusType AppStatus;


        [JsonProperty("_rr22")]
        public string ServiceName = "";

        [JsonProperty("_rr23")]
        public string ServiceCode = "";

        #endregion

        #region Constructors 

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        public ReportResult() { }

        /// <summary>
        /// Expects the reader to be positioned on a row already; it reads values by column name and
        /// never calls Read.
        /// </summary>
        public ReportResult(SqlDataReader iReader)
        {
            // These assignments restate the field initializers before any column is read.
            CodeGroupName = CodeGroupTypes.None;
            CodeSubGroupType = CodeSubGroupTypes.None;
            Date_Service = DateTime.Now;
            UserId = -1;
            OffId = -1;
            CalendarId = -1;
            UserFullName = "";
            ServiceName = "";
            ServiceCode = "";

            try
            {
                // Each column is read only if the schema table lists it, so queries returning
                // different column subsets share this constructor and an absent column keeps its
                // default. Numeric values go through Convert.ChangeType with the invariant culture
                // so that decimal, float and integer columns all become double; DBNull becomes 0.
                if (iReader.GetSchemaTable().Select("ColumnName='amount'").Length > 0)
                    this.Amount = (iReader["amount"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["amount"], typeof(double), CultureInfo.InvariantCulture));
                    
                if (iReader.GetSchemaTable().Select("ColumnName='clientAmount'").Length > 0)
                    this.ClientAmount = (iReader["clientAmount"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["clientAmount"], typeof(double), CultureInfo.InvariantCulture));

                if (iReader.GetSchemaTable().Select("ColumnName='insAmount'").Length > 0)
                    this.InsAmount = (iReader["insAmount"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["insAmount"], typeof(double), CultureInfo.InvariantCulture));

                // NULL grp_id and subGrp_id map to -1 before the enum cast, while NULL userType,
                // cal_typ, gender, specialty and status map to 0.
                if (iReader.GetSchemaTable().Select("ColumnName='grp_id'").Length > 0)
                    this.CodeGroupName = (CodeGroupTypes)(iReader["grp_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["grp_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='subGrp_id'").Length > 0)
                    this.CodeSubGroupType = (CodeSubGroupTypes)(iReader["subGrp_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["subGrp_id"]));

                // A NULL date becomes a fixed fallback date, not the current time from the
                // initializer.
                if (iReader.GetSchemaTable().Select("ColumnName='date'").Length > 0)
                    this.Date_Service = (iReader["date"] == DBNull.Value ? new DateTime(2000,1,1) : Convert.ToDateTime(iReader["date"]));

                // NULL ids become -1; NULL counts, durations and bookings become 0.
                if (iReader.GetSchemaTable().Select("ColumnName='user_id'").Length > 0)
                    this.UserId = (iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='userType'").Length > 0)
                    this.UserType = (UserTypes)(iReader["userType"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["userType"]));

                if (iReader.GetSchemaTable().Select("ColumnName='cal_typ'").Length > 0)
                    this.CalendarType = (CalendarTypes)(iReader["cal_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["cal_typ"]));

                if (iReader.GetSchemaTable().Select("ColumnName='count'").Length > 0)
                    this.Count = (iReader["count"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["count"]));

                if (iReader.GetSchemaTable().Select("ColumnName='off_id'").Length > 0)
                    this.OffId = (iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='cal_id'").Length > 0)
                    this.CalendarId = (iReader["cal_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["cal_id"]));

                if (iReader.GetSchemaTable().Select("ColumnName='duration'").Length > 0)
                    this.Duration = (iReader["duration"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["duration"]));

                if (iReader.GetSchemaTable().Select("ColumnName='booked'").Length > 0)
                    this.Booked = (iReader["booked"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["booked"]));

                if (iReader.GetSchemaTable().Select("ColumnName='payment'").Length > 0)
                    this.Payment = (iReader["payment"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["payment"], typeof(double), CultureInfo.InvariantCulture));

                if (iReader.GetSchemaTable().Select("ColumnName='lab'").Length > 0)
                    this.Lab = (iReader["lab"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["lab"],typeof(double), CultureInfo.InvariantCulture));

                // The raw user name is passed through Tools.GetFullName before it is stored.
                if (iReader.GetSchemaTable().Select("ColumnName='user_name'").Length > 0)
                    this.UserFullName = (iReader["user_name"] == DBNull.Value ? "" : Tools.GetFullName(iReader["user_name"].ToString()));

                if (iReader.GetSchemaTable().Select("ColumnName='gender'").Length > 0)
                    this.Gender = (Gender)(iReader["gender"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["gender"]));

                if (iReader.GetSchemaTable().Select("ColumnName='specialty'").Length > 0)
                    this.Specialty = (Specialty)(iReader["specialty"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["specialty"]));

                if (iReader.GetSchemaTable().Select("ColumnName='status'").Length > 0)
                    this.AppStatus = (AppStatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                
                if (iReader.GetSchemaTable().Select("ColumnName='collected'").Length > 0)
                    this.Collected = (iReader["collected"] == DBNull.Value ? 0 : (double)Convert.ChangeType(iReader["collected"], typeof(double), CultureInfo.InvariantCulture));

                if (iReader.GetSchemaTable().Select("ColumnName='serviceCode'").Length > 0)
                    this.ServiceCode = (iReader["serviceCode"] == DBNull.Value ? "" : iReader["serviceCode"].ToString());

                if (iReader.GetSchemaTable().Select("ColumnName='serviceName'").Length > 0)
                    this.ServiceName = (iReader["serviceName"] == DBNull.Value ? "" : iReader["serviceName"].ToString());
                
            }
            catch (Exception e)
            {
                // A conversion error is logged and swallowed: fields read before it keep their
                // values and later ones keep their defaults.
                LogDAO.Write("ReportResult.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// An empty string leaves the defaults. Malformed XML or a bad numeric field is caught and
        /// logged here.
        /// </summary>
        public ReportResult(string iXmlString, XmlStringTypes iType)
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
                LogDAO.Write("ReportResult", "BLUE", ex, EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one lets any parse exception propagate.
        /// </summary>
        public ReportResult(System.Xml.XmlNode iXmlNode, XmlStringTypes iType)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Only the Optimized format is parsed; any other XmlStringTypes value leaves all fields at
        /// their defaults.
        /// </summary>
        private void parseXMLNode(System.Xml.XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Optimized)
            {
                long dateTimeTick = 0;
                short tempValue = 0;
                int i = 0;
                // The o attribute holds nineteen parts in this order: code group, ticks, user id,
                // user type, calendar type, gender, specialty, status, count, office id, calendar
                // id, duration, booked, then Amount, ClientAmount, InsAmount, Payment, Lab and
                // Collected. Fewer parts throw IndexOutOfRangeException.
                string[] emailParts = iNode.Attributes["o"].Value.Split(',');
                
                // short.TryParse writes 0 on failure, so each unparseable enum part becomes the
                // enum's zero value; tempValue is reused for every enum.
                short.TryParse(emailParts[i++], out tempValue);
                this.CodeGroupName = (CodeGroupTypes)tempValue;

                // Unparseable ticks fall back to the current time.
                if (!long.TryParse(emailParts[i++], out dateTimeTick))
                    dateTimeTick = DateTime.Now.Ticks;
                this.Date_Service = new DateTime(dateTimeTick);

                // A failed int.TryParse leaves 0 in the field, not -1.
                int.TryParse(emailParts[i++], out this.UserId);

                short.TryParse(emailParts[i++], out tempValue);
                this.UserType = (UserTypes)tempValue;

                short.TryParse(emailParts[i++], out tempValue);
                this.CalendarType = (CalendarTypes)tempValue;

                short.TryParse(emailParts[i++], out tempValue);
                this.Gender = (Gender)tempValue;

                short.TryParse(emailParts[i++], out tempValue);
                this.Specialty = (Specialty)tempValue;

                short.TryParse(emailParts[i++], out tempValue);
                this.AppStatus = (AppStatusType)tempValue;

                // These five go straight into the fields through out parameters, so a bad part
                // yields 0.
                int.TryParse(emailParts[i++], out this.Count);
                int.TryParse(emailParts[i++], out this.OffId);
                int.TryParse(emailParts[i++], out this.CalendarId);
                int.TryParse(emailParts[i++], out this.Duration);
                int.TryParse(emailParts[i++], out this.Booked);

                this.Amount = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.ClientAmount = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.InsAmount = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.Payment = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.Lab = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);
                this.Collected = Convert.ToDouble(emailParts[i++], CultureInfo.InvariantCulture);

                // HtmlDecode reverses the HtmlEncode in ToXmlString. A missing u, n or c element
                // makes the indexer return null, so reading InnerText throws.
                this.UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                this.ServiceName = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                this.ServiceCode = HttpUtility.HtmlDecode(iNode["c"].InnerText);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Produces the Optimized XML that parseXMLNode reads back: the scg element's o attribute
        /// carries the numeric and enum fields, and the u, n and c children carry the user name,
        /// service name and service code.
        /// </summary>
        public override string ToXmlString()
        {
            StringBuilder ssb = new StringBuilder();

            try
            {

                // Enums are written as short values to match the short.TryParse on the read side.
                // Order must match parseXMLNode; for example, group 3, user 8, and user, calendar
                // and gender types 1, 2 and 0 give "3,", the ticks, then ",8,1,2,0,".
                ssb.Append("<scg o='" + ((short)CodeGroupName).ToString() + "," + Date_Service.Ticks.ToString() + "," + UserId.ToString() + "," + ((short)UserType).ToString() + "," + ((short)CalendarType).ToString() + "," + ((short)Gender).ToString() + ",");
                ssb.Append(((short)Specialty).ToString() + "," + ((short)AppStatus).ToString() + "," + Count.ToString() + "," + OffId.ToString() + "," + CalendarId.ToString() + "," + Duration.ToString() + "," + Booked.ToString() + ",");
                // The invariant culture keeps '.' as the decimal point, so 4.75 is written "4.75".
                // A comma decimal would split one value into two parts and shift every later field
                // on parsing.
                ssb.Append(Amount.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(ClientAmount.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(InsAmount.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(Payment.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(Lab.ToString(CultureInfo.InvariantCulture) + ",");
                ssb.Append(Collected.ToString(CultureInfo.InvariantCulture) + "'>");

                // HtmlEncode keeps characters such as < or & in names and codes from breaking the
                // XML.
                ssb.Append("<u>" + HttpUtility.HtmlEncode(UserFullName) + "</u>");
                ssb.Append("<n>" + HttpUtility.HtmlEncode(ServiceName) + "</n>");
                ssb.Append("<c>" + HttpUtility.HtmlEncode(ServiceCode) + "</c>");
                ssb.Append("</scg>");
            }
            catch (Exception e)
            {
                // On an exception the error is logged and the partly built string is returned.
                LogDAO.Write("ReportResult.ToXmlString", "BLUE", e, EventLogEntryType.Error, true, null);
            }

            return ssb.ToString();
        }

        public override string ToString()
        {
            // GetDescriptionFromEnumValue turns CodeGroupName into the text shown for the row.
            return this.CodeGroupName.GetDescriptionFromEnumValue();
        }
        #endregion
    }
}
