/*
 * Holds request and caller data for the college pages as plain public fields with preset defaults.
 * Student holds one student's display data. UrlParams collects every id, flag, text, date and enum
 * filter a page may read from its address. CallerInfo tells who is calling. None of the members
 * does any work; other code fills and reads the values.
 */
using System;
using BLUE.Abstract;
using BLUE.Abstract.School;
using BLUE.Global.Abstract;

namespace BLUE.Web.Abstract.CPCollegeModels
{
    public class Student
    {
        /// <summary>
        /// Ids start at -1 and texts at empty, so an unfilled Student carries -1 ids and non-null,
        /// empty strings.
        /// </summary>
        public int Id = -1;
        public int OrgId = -1;
        public int OfficeId = -1;
        public string OfficeName = "";
        public string FullName = "";
        public string ImageFile = "";
    }

    public class UrlParams
    {
        #region Properties
        public int UserId = -1;
        public int OrgId = -1;
        public int OffId = -1;
        public int StudentId = -1;
        public int VarId = -1;
        public int Var2Id = -1;
        public int Var3Id = -1;
        public int Var4Id = -1;
        public string Filter = "";
        public bool Flag = false;
        public bool Flag2 = false;
        public bool Flag3 = false;
        public bool Flag4 = false;
        public bool Flag5 = false;
        public bool Flag6 = false;
        public string String1 = "";
        public string String2 = "";
        public string String3 = "";
        public string String4 = "";
        public string FileName = "";
        public string URL = "";
        public bool IsStudent = false;
        public bool IsInternationalStudent = false;
        public ResourceType ResourceType = ResourceType.Image;
        /// <summary>
        /// Both dates are read from the clock when the object is built, so unless they are set they
        /// hold the build time. The two readings may differ by a few ticks.
        /// </summary>
        public DateTime Date1 = DateTime.Now;
        public DateTime Date2 = DateTime.Now;
        public bool IsTumbNail = false;
        public ActionType ActionType = ActionType.Not_Set;
        public SearchType SearchType = SearchType.Not_Set;
        public ConnectItemTypes MaterialTypes = ConnectItemTypes.Card_Video_Report_PhotoBook_Url;
        public AnnouncementType AnnouncementType = AnnouncementType.Not_Set;
        public GroupType GroupType = GroupType.Not_Set;
        /// <summary>
        /// Fields with no initializer start at the enum value 0; this holds here and for
        /// CollegePrintTypes, StudentStatus, Role, AttendanceStatus and AdmissionStatus.
        /// AdmissionStatus has no named members, so its 0 stays a bare number.
        /// </summary>
        public CollegeUserType CollegeUserType;
        public CollegePrintTypes CollegePrintTypes;
        public StudentStatus StudentStatus;
        public StatusType StatusType = StatusType.Active;
        public double Val = 0.0;
        public RefType RefType = RefType.Not_Set;
        public Privilege Role;
        public AttendanceStatus AttendanceStatus;
        public int Section = -1;
        public AdmissionStatus AdmissionStatus;
        public ListBaseTypes ListBaseTypes = ListBaseTypes.Not_Set;
        public AnnouncementGroupType AnnouncementGroupType = AnnouncementGroupType.Not_Set;
        public WebActivityType Type = WebActivityType.OrgApp;
        public WebActivityAction Action = WebActivityAction.Login;

        public UrlParams()
        {
        }
        #endregion
    }

    public class CallerInfo
    {
        #region Properties
        /// <summary>
        /// Until set, a caller has id -2 and counts as a student.
        /// </summary>
        public int Id = -2;
        public bool IsStudent = true;

        public CallerInfo()
        {
        }
        #endregion // Properties
    }

    /// <summary>
    /// Where a student's admission stands; sent as a number. No member is named in the code.
    /// </summary>
    public enum AdmissionStatus
    {
    }
}
