using System;
using System.Xml;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

/// <summary>
/// BLUE.Abstract.School is the Student object. The class derrives from the parent class User.
/// </summary>

namespace BLUE.Abstract.School
{
    /// <summary>
    /// Student extends User with school data: contact and address fields, emergency details, an
    /// admission checklist, funding and book status. It is stored in the database, compact XML and
    /// JSON with short keys.
    /// </summary>
    public class Student : User
    {
        #region Components

        // General Public Variables
        [JsonProperty("_s2")] public string StudentNum = "";
        [JsonProperty("_s3")] public string Address1 = "";
        [JsonProperty("_s4")] public string Address2 = "";
        [JsonProperty("_s5")] public string Unit = "";
        [JsonProperty("_s6")] public string City = "";
        [JsonProperty("_s7")] public string StateProvince = "";
        [JsonProperty("_s8")] public string Country = "";
        [JsonProperty("_s9")] public string ZipPostal = "";
        [JsonProperty("_s10")] public string EmergencyNum = "";
        [JsonProperty("_s11")] public DateTime DateCreated = DateTime.Now;
        [JsonProperty("_s12")] public StudentGroup Class = new StudentGroup();
        [JsonProperty("_s13")] public int SubClass = -1;
        [JsonProperty("_s16")] public DateTime BirthDate = DateTime.Now;
        [JsonProperty("_s17")] public DateTime DateGraduated = DateTime.Now;

        // General Public Variables
        public string _emergencyContName = "";
        public string _emergencyContRelation = "";

        public string _emergencySecContName = "";
        public string _emergencySecContRelation = "";
        public string _emergencySecNum = "";
        public string _medicalAlert = "";          // The student has health related condition!
        public DateTime _cprFirstAidExpiary = new DateTime(2000, 1, 1);

        public string _inernalEmail = "";
        public string _wifiPassword = "";
        public string _localPhoneNum = "";
        public string _permPhoneNum = "";
        public string _otherPhoneNum = "";
        public string _secretCode = "";
        public string _nickName = "";

        public DHBooks _firstYearBook = DHBooks.No;
        public DHBooks _secondYearBook = DHBooks.No;

        public DateTime _visaExpiryDate = new DateTime(2000, 1, 1);
        public DateTime _insuranceExpiryDate = new DateTime(2000, 1, 1);

        public string _stdClassId = "";

        public string _Address1 = "";
        public string _Address2 = "";
        public string _City = "";
        public string _StateProvince = "";
        public string _Country = "";
        public string _ZipPostal = "";

        public string _parkingSpot = "";
        public string _licnsePlate = "";
        public string _carModel = "";
        public string _parkingExpiry = "";

        [JsonProperty("_s24")] public string Locker = "";
        [JsonProperty("_s25")] public string Accommodations = "";
        [JsonProperty("_s27")] public ConnectItem MedicalAlert = new ConnectItem() ;
        [JsonProperty("_s28")] public List<ConnectItem> AdmissionInfo = new List<ConnectItem>();
        [JsonProperty("_s29")] public List<ConnectItem> StudentDocuments = new List<ConnectItem>();
        [JsonProperty("_s30")] public ConnectItem AccommodationList = new ConnectItem();
        [JsonProperty("_s31")] public List<ChangingStudentGroup> ChangingStudentGroups = new List<ChangingStudentGroup>();

        #endregion

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public Student()
        {
            // General Init
            StudentNum = "";
            Address1 = "";
            Address2 = "";
            Unit = "";
            City = "";
            StateProvince = "";
            Country = "";
            ZipPostal = "";
            EmergencyNum = "";
            DateCreated = DateTime.Now;
            Class = new StudentGroup();
            SubClass = -1;
            BirthDate = DateTime.Now;
            DateGraduated = DateTime.Now;

            // Additional Information           
            _emergencyContName = "";
            _emergencyContRelation = "";

            _emergencySecContName = "";
            _emergencySecContRelation = "";
            _emergencySecNum = "";

            _medicalAlert = "";
            _cprFirstAidExpiary = new DateTime(2000, 1, 1);

            _inernalEmail = "";
            _wifiPassword = "";
            _localPhoneNum = "";
            _permPhoneNum = "";
            _otherPhoneNum = "";
            _secretCode = "";
            _nickName = "";

            _firstYearBook = DHBooks.No;
            _secondYearBook = DHBooks.No;

            _visaExpiryDate = new DateTime(2000, 1, 1);
            _insuranceExpiryDate = new DateTime(2000, 1, 1);

            _stdClassId = "";

            _Address1 = "";
            _Address2 = "";
            _City = "";
            _StateProvince = "";
            _Country = "";
            _ZipPostal = "";

            _parkingSpot = "";
            _licnsePlate = "";
            _carModel = "";
            _parkingExpiry = "";

            Locker = "";
            Accommodations = "";

            MedicalAlert = new ConnectItem();
            AdmissionInfo = new List<ConnectItem>();
            StudentDocuments = new List<ConnectItem>();
            AccommodationList = new ConnectItem();

            ChangingStudentGroups = new List<ChangingStudentGroup>();

            Status = StatusType.Active;
            UserLevel = UserLevels.Student;
        }
         
        //------------------------------------------------------------
        // Student
        //
        // Constructor
        //------------------------------------------------------------
        public Student(User iUser)
        {
            // General Init
            StudentNum = "";
            Address1 = "";
            Address2 = "";
            Unit = "";
            City = "";
            StateProvince = "";
            Country = "";
            ZipPostal = "";
            EmergencyNum = "";
            DateCreated = DateTime.Now;
            Class = new StudentGroup();
            SubClass = -1;
            BirthDate = DateTime.Now;
            DateGraduated = DateTime.Now;

            // Additional Information           
            _emergencyContName = "";
            _emergencyContRelation = "";

            _emergencySecContName = "";
            _emergencySecContRelation = "";
            _emergencySecNum = "";

            _medicalAlert = "";
            _cprFirstAidExpiary = new DateTime(2000, 1, 1);

            _inernalEmail = "";
            _wifiPassword = "";
            _localPhoneNum = "";
            _permPhoneNum = "";
            _otherPhoneNum = "";
            _secretCode = "";
            _nickName = "";

            _firstYearBook = DHBooks.No;
            _secondYearBook = DHBooks.No;

            _visaExpiryDate = new DateTime(2000, 1, 1);
            _insuranceExpiryDate = new DateTime(2000, 1, 1);

            _stdClassId = "";

            _Address1 = "";
            _Address2 = "";
            _City = "";
            _StateProvince = "";
            _Country = "";
            _ZipPostal = "";

            _parkingSpot = "";
            _licnsePlate = "";
            _carModel = "";
            _parkingExpiry = "";

            Locker = "";
            Accommodations = "";

            MedicalAlert = new ConnectItem();
            AdmissionInfo = new List<ConnectItem>();
            StudentDocuments = new List<ConnectItem>();
            AccommodationList = new ConnectItem();

            ChangingStudentGroups = new List<ChangingStudentGroup>();

            Id = iUser.Id;
            Status = iUser.Status;

            UserName = iUser.UserName;
            Password = iUser.Password;
            Priv = iUser.Priv;
            Org = iUser.Org;
            DefOffice = iUser.DefOffice;
            UserType = iUser.UserType;
            UserLevel = UserLevels.Student;
            UserStatus = iUser.UserStatus;
            LastIn = iUser.LastIn;
            Since = iUser.Since;
            IsFixed = iUser.IsFixed;
            IsProvider = iUser.IsProvider;

            Title = iUser.Title;
            FirstName = iUser.FirstName;
            MiddleName = iUser.MiddleName;
            LastName = iUser.LastName;
            ContactNum = iUser.ContactNum;
            Email = iUser.Email;
            ImageFile = iUser.ImageFile;
            Sex = iUser.Sex;
            Address = iUser.Address;
            PrimaryType = iUser.PrimaryType;
            SecondaryType = iUser.SecondaryType;
        }

        [JsonProperty("_s1")] public ProgramTypes StudentType;
        [JsonProperty("_s14")] public StudentProgress Progress;

        public bool _applicationForm = false;
        public bool _transcripts = false;
        public bool _entranceExam = false;
        public bool _interview = false;
        public bool _prerequisites = false;
        public bool _international = false;
        public bool _financial = false;
        public bool _letterOfRef = false;
        public bool _immunization = false;
        public bool _cpicVss = false;
        public bool _resume = false;
        public bool _cprFirstAid = false;
        public bool _osap = false;
        public bool _internationalStudent = false;
        public bool _isPartTime = false;

        public bool _interstingParking = false;
        public FundingStatus _fundingStatus = FundingStatus.Nothing;

        [JsonProperty("_s15")]
        public string Checklist
        {
            get
            {
                // Twelve comma-separated 0/1 flags in a fixed order, for example "1,0,0,..." with
                // 12 entries. The setter reads them back by position, so a new flag must be
                // appended at the end in both the getter and the setter.
                return (_applicationForm ? "1," : "0,") +
                    (_transcripts ? "1," : "0,") +
                    (_entranceExam ? "1," : "0,") +
                    (_interview ? "1," : "0,") +
                    (_prerequisites ? "1," : "0,") +
                    (_international ? "1," : "0,") +
                    (_financial ? "1," : "0,") +
                    (_letterOfRef ? "1," : "0,") +
                    (_immunization ? "1," : "0,") +
                    (_cpicVss ? "1," : "0,") +
                    (_resume ? "1," : "0,") +
                    (_cprFirstAid ? "1" : "0");
            }
            set
            {
                // An empty string leaves the flags unchanged. A non-empty value with fewer than 12
                // parts throws IndexOutOfRange, and a non-numeric part throws FormatException.
                if (value == "")
                    return;

                // Convert.ToInt16 followed by ToBoolean treats any non-zero number as true.
                string[] _data = value.Split(new char[] { ',' });

                _applicationForm = Convert.ToBoolean(Convert.ToInt16(_data[0]));
                _transcripts = Convert.ToBoolean(Convert.ToInt16(_data[1]));
                _entranceExam = Convert.ToBoolean(Convert.ToInt16(_data[2]));
                _interview = Convert.ToBoolean(Convert.ToInt16(_data[3]));
                _prerequisites = Convert.ToBoolean(Convert.ToInt16(_data[4]));
                _international = Convert.ToBoolean(Convert.ToInt16(_data[5]));
                _financial = Convert.ToBoolean(Convert.ToInt16(_data[6]));
                _letterOfRef = Convert.ToBoolean(Convert.ToInt16(_data[7]));
                _immunization = Convert.ToBoolean(Convert.ToInt16(_data[8]));
                _cpicVss = Convert.ToBoolean(Convert.ToInt16(_data[9]));
                _resume = Convert.ToBoolean(Convert.ToInt16(_data[10]));
                _cprFirstAid = Convert.ToBoolean(Convert.ToInt16(_data[11]));
            }

        }

        [JsonProperty("_s18")]
        public string ExtendedInfo
        {
            get
            {
                // The string is pipe-delimited and ends with a trailing '|', so a full value
                // splits into 25 parts, indexes 0 to 24. Index 2 is always empty. Field values
                // must not contain '|', or every later index shifts.
                return _emergencyContName + "|" +
                    _emergencyContRelation + "|" +
                    "|" +

                    _cprFirstAidExpiary.Ticks.ToString() + "|" +

                    (_osap ? "1|" : "0|") +
                    (_internationalStudent ? "1|" : "0|") +
                    (_interstingParking ? "1|" : "0|") +
                    ((short)(_fundingStatus)).ToString() + "|" +

                    _inernalEmail + "|" +
                    _wifiPassword + "|" +
                    _localPhoneNum + "|" +

                    _permPhoneNum + "|" +
                    _otherPhoneNum + "|" +
                    _secretCode + "|" +
                    _nickName + "|" +
                    (_isPartTime ? "1|" : "0|") +
                    ((short)(_firstYearBook)).ToString() + "|" +
                    ((short)(_secondYearBook)).ToString() + "|" +

                    _visaExpiryDate.Ticks.ToString() + "|" +
                    _insuranceExpiryDate.Ticks.ToString() + "|" +

                    _emergencySecContName + "|" +
                    _emergencySecContRelation + "|" +
                    _emergencySecNum + "|" +

                    _stdClassId + "|";
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                string[] _data = value.Split(new char[] { '|' });

                // Older strings carry fewer fields, so each block of fields is read only when the
                // split is long enough. Fields missing from the string keep their current values
                // rather than being reset.
                if (_data.Length > 8)
                {
                    _emergencyContName = Convert.ToString(_data[0]);
                    _emergencyContRelation = Convert.ToString(_data[1]);
                    // Index 2 is skipped: the getter writes an empty slot there ("||"), so the
                    // ticks for the CPR expiry are always at index 3.
                    _cprFirstAidExpiary = new DateTime(Convert.ToInt64(_data[3]));

                    _osap = Convert.ToBoolean(Convert.ToInt16(_data[4]));
                    _internationalStudent = Convert.ToBoolean(Convert.ToInt16(_data[5]));
                    _interstingParking = Convert.ToBoolean(Convert.ToInt16(_data[6]));
                    _fundingStatus = (FundingStatus)Convert.ToInt16(_data[7]);

                    _inernalEmail = Convert.ToString(_data[8]);
                    _wifiPassword = Convert.ToString(_data[9]);
                    _localPhoneNum = Convert.ToString(_data[10]);

                    // The getter always writes every field. These length gates only matter for
                    // shorter strings written earlier. For example, 15 parts load indexes 0 to 14
                    // but leave the book and visa fields alone.
                    if (_data.Length > 14)
                    {
                        _permPhoneNum = Convert.ToString(_data[11]);
                        _otherPhoneNum = Convert.ToString(_data[12]);
                        _secretCode = Convert.ToString(_data[13]);
                        _nickName = Convert.ToString(_data[14]);
                    }

                    if (_data.Length > 17)
                    {
                        _isPartTime = Convert.ToBoolean(Convert.ToInt16(_data[15]));
                        _firstYearBook = (DHBooks)Convert.ToInt16(_data[16]);
                        _secondYearBook = (DHBooks)Convert.ToInt16(_data[17]);
                    }

                    // More than 23 parts are needed to reach index 23 (_stdClassId). A full value
                    // from the getter has 25 parts because of the trailing '|'.
                    if (_data.Length > 23)
                    {
                        _visaExpiryDate = new DateTime(Convert.ToInt64(_data[18]));
                        _insuranceExpiryDate = new DateTime(Convert.ToInt64(_data[19]));

                        _emergencySecContName = Convert.ToString(_data[20]);
                        _emergencySecContRelation = Convert.ToString(_data[21]);
                        _emergencySecNum = Convert.ToString(_data[22]);

                        _stdClassId = Convert.ToString(_data[23]);
                    }
                }
            }
        }

        [JsonProperty("_s19")]
        public string PAddress
        {
            get
            {
                // The permanent address is stored as six pipe-delimited parts with a trailing '|'.
                // Unit is not included in this string.
                return Address1 + "|" +
                    Address2 + "|" +
                    City + "|" +
                    StateProvince + "|" +
                    Country + "|" +
                    ZipPostal + "|";
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                string[] _data = value.Split(new char[] { '|' });

                // Anything with six or more parts is accepted. A shorter value is ignored and
                // leaves the current address as it is.
                if (_data.Length > 5)
                {
                    Address1 = Convert.ToString(_data[0]);
                    Address2 = Convert.ToString(_data[1]);
                    City = Convert.ToString(_data[2]);
                    StateProvince = Convert.ToString(_data[3]);
                    Country = Convert.ToString(_data[4]);
                    ZipPostal = Convert.ToString(_data[5]);
                }
            }
        }
        [JsonProperty("_s20")]
        public string LAddress
        {
            get
            {
                // LAddress is a second address with the same six-part layout as PAddress, backed
                // by the underscore-prefixed fields.
                return _Address1 + "|" +
                    _Address2 + "|" +
                    _City + "|" +
                    _StateProvince + "|" +
                    _Country + "|" +
                    _ZipPostal + "|";
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                string[] _data = value.Split(new char[] { '|' });

                if (_data.Length > 5)
                {
                    _Address1 = Convert.ToString(_data[0]);
                    _Address2 = Convert.ToString(_data[1]);
                    _City = Convert.ToString(_data[2]);
                    _StateProvince = Convert.ToString(_data[3]);
                    _Country = Convert.ToString(_data[4]);
                    _ZipPostal = Convert.ToString(_data[5]);
                }
            }
        }

        //------------------------------------------------------------
        // Student
        //
        // Constructor
        //------------------------------------------------------------
        public Student(SqlDataReader iReader)
            : base(iReader)
        {
            #region Read
            // Any read or parse error is logged and swallowed. Fields assigned before the failure
            // keep their values and the rest keep their defaults, so the object may be only partly
            // filled.
            try
            {
                StudentType = (ProgramTypes)Convert.ToInt32(iReader["typ"]);
                StudentNum = iReader["num"].ToString();
                // A NULL group or subgroup maps to -1, the same value the constructors use for "no
                // group".
                Class.Id = (iReader["group_id"] == DBNull.Value) ? (-1) : Convert.ToInt32(iReader["group_id"]);
                SubClass = (iReader["subgroup_id"] == DBNull.Value) ? (-1) : Convert.ToInt32(iReader["subgroup_id"]);

                EmergencyNum = iReader["emergencyNum"].ToString();
                DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                Progress = (StudentProgress)Convert.ToInt32(iReader["progress"]);

                // Checklist must be assigned through its setter so the individual flags get
                // filled. An empty column leaves them false.
                Checklist = iReader["checklist"].ToString();

                // A NULL birth or graduation date falls back to the current time, which cannot be
                // told apart from a real date.
                BirthDate = (iReader["tbirthDate"] == DBNull.Value) ? DateTime.Now : Convert.ToDateTime(iReader["tbirthDate"]);
                DateGraduated = (iReader["tgraduated"] == DBNull.Value) ? DateTime.Now : Convert.ToDateTime(iReader["tgraduated"]);

                // NULL becomes an empty string, which the setters treat as "leave defaults".
                ExtendedInfo = (iReader["extendedInfo"] == DBNull.Value) ? "" : iReader["extendedInfo"].ToString();
                PAddress = (iReader["pAddress"] == DBNull.Value) ? "" : iReader["pAddress"].ToString();
                LAddress = (iReader["lAddress"] == DBNull.Value) ? "" : iReader["lAddress"].ToString();
                IsCourseRegisterd = Convert.ToBoolean(iReader["isCourseReg"]);
                StudentStatus = (StudentStatus)Convert.ToInt32(iReader["sstatus"]); 
                 
                IsInternationalStudent = iReader["intStd"] == DBNull.Value ? false : Convert.ToBoolean(iReader["intStd"]);
            }
            catch (Exception exc)
            {
                LogDAO.Write("Student.Parse", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error, true);
            }
            #endregion
        }

        [JsonProperty("_s22")] 
        public bool IsCourseRegisterd; 
        [JsonProperty("_s23")] 
        public StudentStatus StudentStatus;
        [JsonProperty("_s26")]
        public bool IsInternationalStudent;
        
        #region IDataContract Members

        //------------------------------------------------------------
        // Student
        //
        // Constructor
        //------------------------------------------------------------
        public Student(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        //------------------------------------------------------------
        // Student
        //
        // Constructor
        //------------------------------------------------------------
        public Student(string iXmlString, XmlStringTypes iType)
        {
            #region Read & Parse
            // An empty string skips parsing and leaves every field at its initializer value.
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument _doc = new XmlDocument();
                    _doc.LoadXml(iXmlString);

                    parseXMLNode(_doc.DocumentElement, iType);
                }
            }
            catch (Exception exc)
            {
                LogDAO.Write("Student.FromXMLString", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error, true);
            }
            #endregion
        }

        //------------------------------------------------------------
        // parseXMLNode
        //
        // Parse XMLDocument node
        //------------------------------------------------------------
        protected override void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Long)
            {
                // The x attribute is read here but not used. The o attribute holds ticks, type,
                // subclass and an optional progress value, in the order ToXmlString writes them.
                int _id = Convert.ToInt32(iNode.Attributes["x"].Value);
                string[] _attrs = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                short _temp = 0;

                long _l;
                long.TryParse(_attrs[0], out _l);
                DateCreated = new DateTime(_l);
                short.TryParse(_attrs[1], out _temp);
                StudentType = (ProgramTypes)_temp;
                // TryParse writes 0 on failure, so a bad subclass becomes 0, not -1.
                int.TryParse(_attrs[2], out SubClass);

                // Progress is optional because o may hold only three values. When it is absent,
                // Progress keeps its default.
                if (_attrs.Length > 3)
                {
                    short.TryParse(_attrs[3], out _temp);
                    Progress = (StudentProgress)_temp;
                }

                // The User part is parsed from the nested "u" element, which must exist or the
                // call throws.
                base.parseXMLNode(iNode["u"], iType);
                EmergencyNum = HttpUtility.HtmlDecode(iNode["g"].InnerText);

                StudentNum = HttpUtility.HtmlDecode(iNode["i"].InnerText);
                Address1 = HttpUtility.HtmlDecode(iNode["j"].InnerText);
                Address2 = HttpUtility.HtmlDecode(iNode["k"].InnerText);
                Unit = HttpUtility.HtmlDecode(iNode["l"].InnerText);
                City = HttpUtility.HtmlDecode(iNode["m"].InnerText);
                StateProvince = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                Country = HttpUtility.HtmlDecode(iNode["o"].InnerText);
                ZipPostal = HttpUtility.HtmlDecode(iNode["p"].InnerText);

                // A missing or malformed checklist element is ignored and leaves the flags at
                // their defaults.
                try
                {
                    Checklist = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                }
                catch { }

                Class = new StudentGroup(iNode["sg"].OuterXml, XmlStringTypes.Long);
            }
        }

        //------------------------------------------------------------
        // ToXmlString
        //
        // Convert to XmlString
        //------------------------------------------------------------
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder _sb = new StringBuilder();
            #region Build
            try
            {
                // The order of values in o must match parseXMLNode: ticks, type, subclass,
                // progress. Text fields are HTML-encoded so markup characters survive inside
                // elements.
                _sb.Append("<su x='" +
                    ((int)iCompactType).ToString() + "' o='" +
                    DateCreated.Ticks.ToString() + "," +
                    ((short)StudentType).ToString() + "," +
                    SubClass.ToString() + "," +
                    ((short)Progress).ToString() + "'" +
                    ">");

                // The base User XML is appended as a nested element. parseXMLNode reads it back
                // from the child named "u".
                _sb.Append(base.ToXmlString(iCompactType));
                _sb.Append("<g>" + HttpUtility.HtmlEncode(EmergencyNum) + "</g>");
                _sb.Append("<i>" + HttpUtility.HtmlEncode(StudentNum) + "</i>");
                _sb.Append("<j>" + HttpUtility.HtmlEncode(Address1) + "</j>");
                _sb.Append("<k>" + HttpUtility.HtmlEncode(Address2) + "</k>");
                _sb.Append("<l>" + HttpUtility.HtmlEncode(Unit) + "</l>");
                _sb.Append("<m>" + HttpUtility.HtmlEncode(City) + "</m>");
                _sb.Append("<n>" + HttpUtility.HtmlEncode(StateProvince) + "</n>");
                _sb.Append("<o>" + HttpUtility.HtmlEncode(Country) + "</o>");
                _sb.Append("<p>" + HttpUtility.HtmlEncode(ZipPostal) + "</p>");
                _sb.Append("<c>" + HttpUtility.HtmlEncode(Checklist) + "</c>");
                _sb.Append(Class.ToXmlString(iCompactType));
                _sb.Append("</su>");
            }
            catch (Exception exc)
            {
                // On failure the partial XML built so far is still returned, and it may be
                // malformed.
                LogDAO.Write("Student.ToXmlString", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error, true);
            }
            #endregion

            return _sb.ToString();
        }
        #endregion

        //------------------------------------------------------------
        // ToString
        //
        // Returns this items, Full Name
        //------------------------------------------------------------
        public override string ToString()
        {
            return FullName;
        }

    }
}
