/*
 * Holds a provider's name parts, primary and secondary DoctorTypes, contact number and address,
 * and converts between a SQL row, a compact XML element and JSON. The JSON form carries both the
 * plain name fields and encrypted copies made through Transform with the Ramz values, plus several
 * name variants computed by Tools. Only Id, the two types, LastName, Address and ContactNum travel
 * through SQL and XML. FirstName, MiddleName, Title, Sex, Email and ImageFile are carried only in
 * JSON.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System.Xml;
using Newtonsoft.Json;



namespace BLUE.Abstract.Generic
{
    public class Provider : FlashClassBase
    {

        [JsonProperty("_p11")]
        public Gender Sex;
        [JsonProperty("_p13")]
        public DoctorTypes PrimaryType;
        [JsonProperty("_p14")]
        public DoctorTypes SecondaryType;
        //=======================
        // Crypted fields
        //=======================
        [JsonProperty("_p3")]
        public string _firstname
        {
            // Serialising emits FirstName passed through Transform.Encrypt; deserialising decrypts
            // into FirstName. A null or whitespace value is ignored, so it cannot blank a name
            // already set. The middle and last name properties below follow the same pattern.
            get { return Transform.Encrypt(FirstName, Ramz.dnaRamz, Ramz.rnaRamz); }
            set { if (!String.IsNullOrWhiteSpace(value)) { FirstName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); } }
        }
        [JsonProperty("_p5")]
        public string _middlename
        {
            get { return Transform.Encrypt(MiddleName, Ramz.dnaRamz, Ramz.rnaRamz); }
            set { if (!String.IsNullOrWhiteSpace(value)) { MiddleName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); } }
        }
        [JsonProperty("_p7")]
        public string _lastname
        {
            get { return Transform.Encrypt(LastName, Ramz.dnaRamz, Ramz.rnaRamz); }
            set { if (!String.IsNullOrWhiteSpace(value)) { LastName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); } }
        }
        //=====================================

        [JsonProperty("_p1")]
        public Salutation Title = Salutation.None;
        [JsonProperty("_p2")]
        public string FirstName = "";
        [JsonProperty("_p4")]
        public string MiddleName = "";
        [JsonProperty("_p6")]
        public string LastName = "";
        [JsonProperty("_p8")]
        public string ContactNum = "";
        [JsonProperty("_p9")]
        public string Email = "";
        [JsonProperty("_p10")]
        public string ImageFile = "";
        [JsonProperty("_p12")]
        public string Address = "";
        //=================
        // Additional Info
        //=================
        [JsonProperty("_p15")]
        public string FullName
        {
            // These name properties are recomputed on every read from the stored parts. Their
            // setters do nothing, so JSON carries them out, but any values read back in are
            // discarded.
            get { return Tools.GetFullName(Sex, Title, FirstName, LastName); }
            set { }
        }
        [JsonProperty("_p16")]
        public string ShortName
        {
            get { return Tools.GetShortName(Title, FirstName, LastName); }
            set { }
        }
        [JsonProperty("_p17")]
        public string Name
        {
            get { return Tools.GetFullName(FirstName, LastName); }
            set { }
        }
        [JsonProperty("_p18")]
        public string TinyName
        {
            get { return Tools.GetTinyName(FirstName, LastName); }
            set { }
        }
        [JsonProperty("_p19")]
        public string FullNameWithAbbreviationLastName
        {
            get { return Tools.GetFullNameWithAbbreviationLastName(Title, FirstName, LastName); }
            set { }
        }

        // -----------------------------------------------------
        // Constructor
        // -----------------------------------------------------
        public Provider() { }

        /// <summary>
        /// The whole fullname column goes into LastName and FirstName stays "", so computed names
        /// are built with an empty first name. Columns are read in order; a failure keeps earlier
        /// values and is logged.
        /// </summary>
        public Provider(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                LastName = iReader["fullname"].ToString();
                PrimaryType = (DoctorTypes)Convert.ToInt32(iReader["tCert1"]);
                SecondaryType = (DoctorTypes)Convert.ToInt32(iReader["tCert2"]);
                Address = iReader["address"].ToString();
                ContactNum = iReader["contact"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("Provider.Parse", "BLUE", ex);
            }
        }


        /// <summary>
        /// Exceptions from parsing reach the caller here.
        /// </summary>
        public Provider(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }


        /// <summary>
        /// An empty string leaves defaults; bad XML or a missing element is logged, not thrown.
        /// </summary>
        public Provider(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(iXmlString);
                    parseXMLNode(xmldoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("Provider.FromXMLString", "BLUE", ex);
            }
        }


        // -----------------------------------------------------
        // XML string functions
        // -----------------------------------------------------
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only the Internal format is read; other types leave the fields at their defaults.
            if (iType == XmlStringTypes.Internal)
            {
                int Comp = Convert.ToInt32(iNode.Attributes["x"].Value);

                string[] arr = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                Int32.TryParse(arr[0], out Id);
                Int16 doctorType;
                // The secondary type is read from the third value of "o", as written by
                // ToXmlString.
                Int16 typ_2 = 0;
                Int16.TryParse(arr[1], out doctorType);
                // With only two values in "o", SecondaryType becomes (DoctorTypes)0.
                if (arr.Length > 2) Int16.TryParse(arr[2], out typ_2);
                PrimaryType = ((DoctorTypes)doctorType);
                SecondaryType = ((DoctorTypes)typ_2);

                // Elements l, a and c are all required; a missing one throws
                // NullReferenceException.
                LastName = System.Web.HttpUtility.HtmlDecode(iNode["l"].InnerText);
                Address = System.Web.HttpUtility.HtmlDecode(iNode["a"].InnerText);
                ContactNum = System.Web.HttpUtility.HtmlDecode(iNode["c"].InnerText);
            }
        }

        /// <summary>
        /// Writes o as Id, PrimaryType, SecondaryType, matching the parse order; for example, Id 12
        /// with types 2 and 0 gives o='12,2,0'. Only LastName, Address and ContactNum are written
        /// as elements, HTML-encoded. On an exception, the error is logged and the partial string
        /// is returned.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xmlstr = new StringBuilder();

            try
            {
                xmlstr.Append("<pr x='" + ((int)iCompactType).ToString()); 
                xmlstr.Append("' o='" + Id.ToString() + "," + ((Int16)PrimaryType).ToString() + "," + ((Int16)SecondaryType).ToString() + "'>");
                xmlstr.Append("<l>" + System.Web.HttpUtility.HtmlEncode(LastName) + "</l>");
                xmlstr.Append("<a>" + System.Web.HttpUtility.HtmlEncode(Address) + "</a>");
                xmlstr.Append("<c>" + System.Web.HttpUtility.HtmlEncode(ContactNum) + "</c>");
                xmlstr.Append("</pr>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("Provider.ToXmlString", "BLUE", ex);
            }

            return xmlstr.ToString();
        }

        // -----------------------------------------------------
        // Flash Object functions
        // -----------------------------------------------------
        public override string ToFlashObject()
        {
            StringBuilder fClassBase = new StringBuilder();

            return fClassBase.ToString();
        }

        /// <summary>
        /// Shows FullName, which Tools builds from Sex, Title, FirstName and LastName.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }
    }
}
