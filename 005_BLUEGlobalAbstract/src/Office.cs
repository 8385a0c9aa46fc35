/*
 * Holds one office: its contact details, address, coordinates, time zone, web feature flags and
 * two US-specific identifiers. It is filled from a SQL reader row or from a compact `<of>` XML
 * element, and written to XML at a chosen CompactType level or to a small hand-built JSON object.
 * Several string properties are packed database encodings whose setters unpack into fields:
 * AddressDB joins seven address parts with '|', WebAccess packs the web license count and feature
 * flags, and US_Extra packs the TIN and license number. The reader constructor fills those fields
 * through these setters. In XML the Name is carried encrypted with Transform and the Ramz values,
 * then HTML-encoded.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class Office : ClassBase
    {
        #region Properties

        [JsonProperty("_of1")]
        public int OrgId = -1;

        [JsonProperty("_of2")]
        public string Name = "";
        [JsonProperty("_of3")]
        public string Email = "";
        [JsonProperty("_of4")]
        public string PhoneNum = "";
        [JsonProperty("_of5")]
        public string FaxNum = "";
        [JsonProperty("_of6")]
        public string OtherNum = "";
        [JsonProperty("_of7")]
        public string WebUrl = "";
        [JsonProperty("_of8")]
        public string Logo = "";
        [JsonProperty("_of9")]
        public LatLng OfficeLatLng = new LatLng();
        /// <summary>
        /// Kept when neither source supplies a zone; the XML path overwrites it only when a t
        /// element is present.
        /// </summary>
        [JsonProperty("_of10")]
        public string TimeZoneInfoId = "Eastern Standard Time";
        [JsonProperty("_of11")]
        public bool UpdateLatLng;
        /// <summary>
        /// MinValue and MaxValue leave the association range open. These two are set only by the
        /// Medium/Full XML path, from ticks.
        /// </summary>
        [JsonProperty("_of12")]
        public DateTime AssociatedToClientFrom = DateTime.MinValue;
        [JsonProperty("_of13")]
        public DateTime AssociatedToClientTo = DateTime.MaxValue;
        [JsonProperty("_of14")]
        public bool IsAssigned;
        [JsonProperty("_of15")]
        public bool IsDefault;

        #region [web suite]
        /// <summary>
        /// Removes spaces, then ( ) - + # and dots, and prepends "1" unless the result already
        /// starts with 1. For example, "(555) 123-4567" becomes "5551234567" and then
        /// "15551234567", and "+1 555.123.4567" becomes "15551234567". A blank number returns with
        /// only its spaces removed. Other characters, such as letters, are kept.
        /// </summary>
        [JsonProperty("_of16")]
        public string PhoneNumberPAsNumber
        {
            get
            {
                string pa_number = PhoneNum.Replace(" ", "");
                if (!string.IsNullOrWhiteSpace(pa_number))
                {
                    pa_number = pa_number.Replace("(", "");
                    pa_number = pa_number.Replace(")", "");
                    pa_number = pa_number.Replace("-", "");
                    pa_number = pa_number.Replace("+", "");
                    pa_number = pa_number.Replace("#", "");
                    pa_number = pa_number.Replace(".", "");
                    if (pa_number.Substring(0, 1) != "1")
                    {
                        pa_number = "1" + pa_number;
                    }
                }
                return pa_number;

            }
        }

        /// <summary>
        /// Holds the parsed address parts; the AddressDB setter fills it when given a full
        /// seven-part value.
        /// </summary>
        [JsonProperty("_of17")]
        public Location AddressFormatted = new Location();
        [JsonProperty("_of18")]
        public string Address = "";
        /// <summary>
        /// The getter joins Address1, Address2, Unit, City, StateProvince, Country and ZipPostal
        /// with '|'. Null parts concatenate as empty text.
        /// </summary>
        [JsonProperty("_of19")]
        public string AddressDB
        {
            get
            {
                string o = "";
                o += AddressFormatted.Address1;
                o += "|" + AddressFormatted.Address2;
                o += "|" + AddressFormatted.Unit;
                o += "|" + AddressFormatted.City;
                o += "|" + AddressFormatted.StateProvince;
                o += "|" + AddressFormatted.Country;
                o += "|" + AddressFormatted.ZipPostal;

                if (o.Length == 6) // only the 6 | separators, all address parts are empty
                {
                    return Address;
                }
                return o;
            }
            set
            {
                // Needs at least seven '|' pieces; pieces after the seventh are ignored. For
                // example, "12 Main St||Unit 4|Springfield|IL|US|62701" fills all seven parts, and
                // Address is then rebuilt from them with Location.ToString(true). Any shorter
                // value, including "", is stored as free-text Address and leaves AddressFormatted
                // as it was.
                string[] address = value.Split('|');

                if (address.Length > 6)
                {
                    // ClientId is set to -10 before the parts are copied.
                    AddressFormatted.ClientId = -10;
                    AddressFormatted.Address1 = address[0];
                    AddressFormatted.Address2 = address[1];
                    AddressFormatted.Unit = address[2];
                    AddressFormatted.City = address[3];
                    AddressFormatted.StateProvince = address[4];
                    AddressFormatted.Country = address[5];
                    AddressFormatted.ZipPostal = address[6];
                    Address = AddressFormatted.ToString(true);
                }
                else
                {
                    Address = value;
                }
            }
        }

        [JsonProperty("_of20")]
        public string CleanPhoneNumber
        {
            get
            {
                // Formatting is delegated entirely to Tools.CleanPhoneNumber.
                return Tools.CleanPhoneNumber(PhoneNum);
            }
        }

        [JsonProperty("_of21")]
        public string DAO_Id = "";

        /// <summary>
        /// Defaults to 0. It stays 0 when the database value is NULL or when the XML "o" attribute
        /// has no seventh value.
        /// </summary>
        [JsonProperty("_of22")]
        public int FirstInvNo = 0;

        [JsonProperty("_of23")]
        public string InsurancePath = "";

        [JsonProperty("_of24")]
        public string AvailableFeeGuides;

        [JsonProperty("_of25")]
        public int NumWebLic;
        [JsonProperty("_of26")]
        public bool ChairsideOnWeb = false;
        [JsonProperty("_of27")]
        public bool DocumentsOnWeb = false;
        [JsonProperty("_of28")]
        public bool CPTVOnWeb = false;
        [JsonProperty("_of29")]
        public bool RepotrsOnWeb = false;
        [JsonProperty("_of30")]
        public string MessagingOnWeb = "0";
        /// <summary>
        /// The getter writes NumWebLic, a '|', then ChairsideVersions followed by the documents,
        /// CPTV and reports flags as 1/0, the raw MessagingOnWeb text and the EduLink flag, all
        /// comma-separated. ChairsideOnWeb is not written; the setter derives it from
        /// ChairsideVersions.
        /// </summary>
        [JsonProperty("_of31")]
        public string WebAccess
        {
            get
            {
                return NumWebLic.ToString() + "|" + ChairsideVersions.ToString() + "," + (DocumentsOnWeb == true ? 1 : 0) + "," + (CPTVOnWeb == true ? 1 : 0) + "," + (RepotrsOnWeb == true ? 1 : 0) + "," + MessagingOnWeb + "," + (EduLinkOnWeb == true ? 1 : 0);
            }
            set
            {
                // A null or empty value changes nothing. Trailing values may be omitted, and their
                // fields keep their current values. A flag becomes true only for exactly "1". Any
                // parse error is swallowed by the empty catch, so fields assigned before it keep
                // their new values.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                try
                {
                    //11|1,1,0,0,3,1
                    string[] data = value.Split('|');
                    NumWebLic = int.Parse(data[0]);
                    if (data.Length > 1)
                    {
                        data = data[1].Split(',');
                        ChairsideVersions = Convert.ToInt32(data[0]);
                        // Any chairside version of 1 or higher turns the web chairside flag on; 0
                        // or a negative version turns it off.
                        ChairsideOnWeb = ChairsideVersions >= 1;
                        if (data.Length > 1)
                        {
                            DocumentsOnWeb = data[1] == "1" ? true : false;
                        }
                        if (data.Length > 2)
                        {
                            CPTVOnWeb = data[2] == "1" ? true : false;
                        }
                        if (data.Length > 3)
                        {
                            RepotrsOnWeb = data[3] == "1" ? true : false;
                        }
                        if (data.Length > 4)
                        {
                            MessagingOnWeb = data[4];
                        }
                        if (data.Length > 5)
                        {
                            EduLinkOnWeb = data[5] == "1" ? true : false; ;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        [JsonProperty("_of32")]
        public int ChairsideVersions = 0;

        [JsonProperty("_of33")]
        public string TIN = "";
        [JsonProperty("_of34")]
        public string LicenseNo = "";
        [JsonProperty("_of35")]
        public bool EduLinkOnWeb = false;

        /// <summary>
        /// The getter returns "" when both values are blank, otherwise "TIN|LicenseNo|" with a
        /// trailing pipe. The setter needs more than two '|' pieces, which that trailing pipe
        /// provides: "12|AB|" splits into three pieces and is accepted, while "12|AB" splits into
        /// two and is ignored, leaving TIN and LicenseNo unchanged.
        /// </summary>
        public string US_Extra
        {
            get
            {
                if (string.IsNullOrWhiteSpace(TIN) && string.IsNullOrWhiteSpace(LicenseNo))
                    return "";
                return TIN + "|" + LicenseNo + "|";
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var tmp = value.Split('|');

                    if (tmp.Length > 2)
                    {
                        TIN = tmp[0];
                        LicenseNo = tmp[1];
                    }
                }
            }
        }
        #endregion


        [JsonProperty("_of36")]
        public string RatingUrl = string.Empty;

        #endregion

        #region Constructors
        public Office() { }
        /// <summary>
        /// Sets only Id and Name; every other field keeps its default.
        /// </summary>
        public Office(int iId, string iName)
        {
            Id = iId;
            Name = iName;
        }
        /// <summary>
        /// DBNull.ToString() yields "", so text columns that are NULL become empty. An empty
        /// address then falls through AddressDB to an empty free-text Address. upd_ll is cast
        /// directly, so a NULL there throws; the exception is caught and logged, and later fields
        /// keep their defaults.
        /// </summary>
        public Office(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Name = iReader["n"].ToString();
                AddressDB = iReader["address"].ToString();
                Email = iReader["email"].ToString();
                PhoneNum = iReader["contact"].ToString();
                FaxNum = iReader["fax"].ToString();
                OtherNum = iReader["other"].ToString();
                WebUrl = iReader["weburl"].ToString();
                Logo = iReader["logo"].ToString();
                OfficeLatLng = new LatLng(iReader["latlng"].ToString());
                TimeZoneInfoId = iReader["tz"].ToString();
                UpdateLatLng = (bool)iReader["upd_ll"];
                DAO_Id = iReader["dao_id"] == DBNull.Value ? "" : iReader["dao_id"].ToString();
                FirstInvNo = iReader["invoice_no"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["invoice_no"]);
                WebAccess = iReader["web_access"].ToString();
                US_Extra = iReader["us_ext"].ToString();
                RatingUrl = iReader["rating_url"].ToString();
            }
            catch (Exception ex)
            {
                Logger.Write("Office.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// An empty string skips parsing. On failure, the raw XML is passed to Logger.Write as
        /// extra text, so it ends up in the log file's ext element.
        /// </summary>
        public Office(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmlStr = new XmlDocument();
                    xmlStr.LoadXml(iXmlString);
                    parseXMLNode(xmlStr.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Office", "BLUE", ex, EventLogEntryType.Error, iXmlString);
            }
        }
        /// <summary>
        /// No catch here, so a malformed node throws to the caller.
        /// </summary>
        public Office(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }
        #endregion Constructors

        /// <summary>
        /// The x attribute selects the level. Id and Name are always read; the Name is HTML-decoded
        /// before decrypting, the reverse of how ToXmlString writes it. Only Medium and Full read
        /// the remaining values, and any other level leaves them at their defaults.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            CompactType compactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
            string[] l_Data = iNode.Attributes["o"].Value.Split(',');

            long datAssoToClFrom, datAssoToClTo;
            int.TryParse(l_Data[0], out this.Id);
            this.Name = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["n"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
            if (compactType == CompactType.Medium || compactType == CompactType.Full)
            {
                int.TryParse(l_Data[1], out this.OrgId);
                long.TryParse(l_Data[2], out datAssoToClFrom);
                long.TryParse(l_Data[3], out datAssoToClTo);
                AssociatedToClientFrom = new DateTime(datAssoToClFrom);
                AssociatedToClientTo = new DateTime(datAssoToClTo);
                // At least six "o" values are required at these levels. The seventh, FirstInvNo,
                // is read only when present.
                IsAssigned = l_Data[4] == "1" ? true : false;
                IsDefault = l_Data[5] == "1" ? true : false;
                if (l_Data.Length > 6)
                {
                    int.TryParse(l_Data[6], out this.FirstInvNo);
                }
                // The child element named "o" used below is OtherNum and is distinct from the "o"
                // attribute. Elements a, e, c, f, w and l must exist or a NullReferenceException
                // is thrown; ll, t and da are optional.
                this.AddressDB = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                this.Email = HttpUtility.HtmlDecode(iNode["e"].InnerText);
                this.PhoneNum = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                this.FaxNum = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                this.OtherNum = HttpUtility.HtmlDecode(iNode["o"].InnerText);
                this.WebUrl = HttpUtility.HtmlDecode(iNode["w"].InnerText);
                this.Logo = HttpUtility.HtmlDecode(iNode["l"].InnerText);
                if (iNode["ll"] != null) this.OfficeLatLng = new LatLng(iNode["ll"]);
                if (iNode["t"] != null) this.TimeZoneInfoId = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                if (iNode["da"] != null) this.DAO_Id = HttpUtility.HtmlDecode(iNode["da"].InnerText);
            }
        }
        #region Helper Functions
        /// <summary>
        /// For None or Tiny, only Id and the encrypted Name are written. Any other level writes the
        /// seven-value "o" attribute and every child element, in the shape parseXMLNode reads at
        /// Medium and Full. The address is written through the AddressDB getter, so its structured
        /// parts survive the round trip. WebAccess, US_Extra, RatingUrl and UpdateLatLng are not
        /// written, so they return at their defaults after a round trip.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder XmlString = new StringBuilder();
            try
            {
                if (iCompactType == CompactType.None || iCompactType == CompactType.Tiny)
                {
                    XmlString.Append("<of x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "'>");
                    // The Name is encrypted first and then HTML-encoded; parseXMLNode undoes these
                    // steps in the reverse order.
                    XmlString.Append("<n>" + HttpUtility.HtmlEncode(Transform.Encrypt(this.Name, Ramz.dnaRamz, Ramz.rnaRamz)) + "</n>");
                    XmlString.Append("</of>");
                }
                else
                {
                    XmlString.Append("<of x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "," + this.OrgId.ToString() + "," + this.AssociatedToClientFrom.Ticks.ToString() + "," + this.AssociatedToClientTo.Ticks.ToString() + "," + (this.IsAssigned == true ? "1" : "0") + "," + (this.IsDefault == true ? "1" : "0") + "," + this.FirstInvNo.ToString() + "'>");
                    XmlString.Append("<n>" + HttpUtility.HtmlEncode(Transform.Encrypt(this.Name, Ramz.dnaRamz, Ramz.rnaRamz)) + "</n>");
                    XmlString.Append("<a>" + HttpUtility.HtmlEncode(this.AddressDB) + "</a>");
                    XmlString.Append("<e>" + HttpUtility.HtmlEncode(this.Email) + "</e>");
                    XmlString.Append("<c>" + HttpUtility.HtmlEncode(this.PhoneNum) + "</c>");
                    XmlString.Append("<f>" + HttpUtility.HtmlEncode(this.FaxNum) + "</f>");
                    XmlString.Append("<o>" + HttpUtility.HtmlEncode(this.OtherNum) + "</o>");
                    XmlString.Append("<w>" + HttpUtility.HtmlEncode(this.WebUrl) + "</w>");
                    XmlString.Append("<l>" + HttpUtility.HtmlEncode(this.Logo) + "</l>");
                    XmlString.Append("<t>" + HttpUtility.HtmlEncode(this.TimeZoneInfoId) + "</t>");
                    // With a null OfficeLatLng no coordinate element is written, and parseXMLNode
                    // then keeps its default LatLng.
                    if (this.OfficeLatLng != null)
                    {
                        XmlString.Append(this.OfficeLatLng.ToXmlString(iCompactType));
                    }
                    XmlString.Append("<da>" + HttpUtility.HtmlEncode(this.DAO_Id) + "</da>");
                    XmlString.Append("</of>");
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Office.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }

            return XmlString.ToString();
        }
        /// <summary>
        /// Builds a three-key object by hand: n is the plain, unencrypted Name, id is Id as a
        /// quoted string, and l is the Logo. These keys differ from the JsonProperty names used by
        /// Json.NET serialization.
        /// </summary>
        public override string ToJsonString()
        {
            StringBuilder JsonString = new StringBuilder();
            try
            {
                JsonString.Append("{\"n\":\"" + this.Name + "\",\"id\":\"" + this.Id.ToString() + "\",\"l\":\"" + this.Logo + "\"}");
            }
            catch (Exception ex)
            {
                Logger.Write("Office.ToJsonString", "BLUE", ex, EventLogEntryType.Error);
            }
            return JsonString.ToString();
        }

        #endregion Helper Functions

        /// <summary>
        ///   Override the method and return the value to be displayed in the control
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
