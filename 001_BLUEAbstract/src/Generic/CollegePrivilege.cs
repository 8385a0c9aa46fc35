/*
 * Holds a set of on/off flags for a user at a college, each a tuple of its kind (Role or
 * Privilege) and whether it is granted. Every flag is serialized to JSON under its own short key.
 * Value packs all twenty flags into one comma-separated string of "1" and "0" in a fixed order,
 * and unpacks such a string back into the flags. The order in the getter must match the indexes in
 * the setter, so a new flag has to be appended at the end of both.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// Tuples are immutable, so granting or revoking a flag means replacing the whole tuple, as the
    /// Value setter does. Every flag starts as not granted. Because Value is itself a JSON
    /// property, serialized output carries the flags twice: once as separate tuples and once as the
    /// packed string.
    /// </summary>
    public class CollegePrivilege
    {
        #region Fields

        //_cp1
        [JsonProperty("_cp1")]
        public Tuple<PrivilegeType, bool> Admin = new Tuple<PrivilegeType, bool>(PrivilegeType.Role, false);

        //_cp2
        [JsonProperty("_cp2")]
        public Tuple<PrivilegeType, bool> ITAdmin = new Tuple<PrivilegeType, bool>(PrivilegeType.Role, false);

        //_cp3
        [JsonProperty("_cp3")]
        public Tuple<PrivilegeType, bool> Instructor = new Tuple<PrivilegeType, bool>(PrivilegeType.Role, false);

        //_cp4
        [JsonProperty("_cp4")]
        public Tuple<PrivilegeType, bool> Student = new Tuple<PrivilegeType, bool>(PrivilegeType.Role, false);

        //_cp5
        [JsonProperty("_cp5")]
        public Tuple<PrivilegeType, bool> PrintClassList = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp6
        [JsonProperty("_cp6")]
        public Tuple<PrivilegeType, bool> CreateUsers = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp7
        [JsonProperty("_cp7")]
        public Tuple<PrivilegeType, bool> CreateAnnouncements = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp8
        [JsonProperty("_cp8")]
        public Tuple<PrivilegeType, bool> CreateAnnouncementsForCourses = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp9
        [JsonProperty("_cp9")]
        public Tuple<PrivilegeType, bool> TakeAttendance = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp10
        [JsonProperty("_cp10")]
        public Tuple<PrivilegeType, bool> UserManagement = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp11
        [JsonProperty("_cp11")]
        public Tuple<PrivilegeType, bool> EnterMarks = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp12
        [JsonProperty("_cp12")]
        public Tuple<PrivilegeType, bool> ViewCourses = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp13
        [JsonProperty("_cp13")]
        public Tuple<PrivilegeType, bool> CourseCurriculam = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp14
        [JsonProperty("_cp14")]
        public Tuple<PrivilegeType, bool> FindStudent = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp15
        [JsonProperty("_cp15")]
        public Tuple<PrivilegeType, bool> Assignments = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp16
        [JsonProperty("_cp16")]
        public Tuple<PrivilegeType, bool> ManagementTab = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp17
        [JsonProperty("_cp17")]
        public Tuple<PrivilegeType, bool> Transcripts = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp18
        [JsonProperty("_cp18")]
        public Tuple<PrivilegeType, bool> User = new Tuple<PrivilegeType, bool>(PrivilegeType.Role, false);

        //_cp19
        [JsonProperty("_cp19")]
        public Tuple<PrivilegeType, bool> CreateStudent = new Tuple<PrivilegeType, bool>(PrivilegeType.Privilege, false);

        //_cp21
        [JsonProperty("_cp21")]
        public Tuple<PrivilegeType, bool> LeadStudent = new Tuple<PrivilegeType, bool>(PrivilegeType.Role, false);

        //_cp20
        [JsonProperty("_cp20")]
        public string Value
        {
            // Appends one digit and a comma per flag, then drops the final comma, so the result
            // always has twenty digits and nineteen commas. For example, with only Admin and
            // TakeAttendance granted the string starts 1,0,0,0,0,0,0,0,1 and is followed by eleven
            // more 0 entries.
            get
            {
                StringBuilder toReturn = new StringBuilder();
                toReturn.Append((Admin.Item2 ? "1" : "0") + ",");
                toReturn.Append((ITAdmin.Item2 ? "1" : "0") + ",");
                toReturn.Append((Instructor.Item2 ? "1" : "0") + ",");
                toReturn.Append((Student.Item2 ? "1" : "0") + ",");
                toReturn.Append((PrintClassList.Item2 ? "1" : "0") + ",");
                toReturn.Append((CreateUsers.Item2 ? "1" : "0") + ",");
                toReturn.Append((CreateAnnouncements.Item2 ? "1" : "0") + ",");
                toReturn.Append((CreateAnnouncementsForCourses.Item2 ? "1" : "0") + ",");
                toReturn.Append((TakeAttendance.Item2 ? "1" : "0") + ",");
                toReturn.Append((UserManagement.Item2 ? "1" : "0") + ",");
                toReturn.Append((EnterMarks.Item2 ? "1" : "0") + ",");
                toReturn.Append((ViewCourses.Item2 ? "1" : "0") + ",");
                toReturn.Append((CourseCurriculam.Item2 ? "1" : "0") + ",");
                toReturn.Append((FindStudent.Item2 ? "1" : "0") + ",");
                toReturn.Append((Assignments.Item2 ? "1" : "0") + ",");
                toReturn.Append((ManagementTab.Item2 ? "1" : "0") + ",");
                toReturn.Append((Transcripts.Item2 ? "1" : "0") + ",");
                toReturn.Append((User.Item2 ? "1" : "0") + ",");
                toReturn.Append((CreateStudent.Item2 ? "1" : "0") + ",");
                toReturn.Append((LeadStudent.Item2 ? "1" : "0") + ",");
                // Removes the trailing comma left by the last append; the builder always holds
                // forty characters here, so Length - 1 is a valid index.
                toReturn = toReturn.Remove(toReturn.Length - 1, 1);
                return toReturn.ToString();
            }
            set
            {
                try
                {
                    // A null or empty string leaves every flag as it was rather than clearing
                    // them.
                    if (string.IsNullOrEmpty(value)) { return; }
                    string[] parts = value.Split(new char[] { ',' });
                    // The first seventeen flags, Admin through Transcripts, are set only when the
                    // string has at least seventeen entries; a shorter string sets none of them.
                    // An entry counts as granted only when it is exactly "1", so "0", "true", " 1"
                    // or an empty entry all give false.
                    if (parts.Length > 16)
                    {
                        Admin = new Tuple<PrivilegeType, bool>(Admin.Item1, parts[0] == "1");
                        ITAdmin = new Tuple<PrivilegeType, bool>(ITAdmin.Item1, parts[1] == "1");
                        Instructor = new Tuple<PrivilegeType, bool>(Instructor.Item1, parts[2] == "1");
                        Student = new Tuple<PrivilegeType, bool>(Student.Item1, parts[3] == "1");
                        PrintClassList = new Tuple<PrivilegeType, bool>(PrintClassList.Item1, parts[4] == "1");
                        CreateUsers = new Tuple<PrivilegeType, bool>(CreateUsers.Item1, parts[5] == "1");
                        CreateAnnouncements = new Tuple<PrivilegeType, bool>(CreateAnnouncements.Item1, parts[6] == "1");
                        CreateAnnouncementsForCourses = new Tuple<PrivilegeType, bool>(CreateAnnouncementsForCourses.Item1, parts[7] == "1");
                        TakeAttendance = new Tuple<PrivilegeType, bool>(TakeAttendance.Item1, parts[8] == "1");
                        UserManagement = new Tuple<PrivilegeType, bool>(UserManagement.Item1, parts[9] == "1");
                        EnterMarks = new Tuple<PrivilegeType, bool>(EnterMarks.Item1, parts[10] == "1");
                        ViewCourses = new Tuple<PrivilegeType, bool>(ViewCourses.Item1, parts[11] == "1");
                        CourseCurriculam = new Tuple<PrivilegeType, bool>(CourseCurriculam.Item1, parts[12] == "1");
                        FindStudent = new Tuple<PrivilegeType, bool>(FindStudent.Item1, parts[13] == "1");
                        Assignments = new Tuple<PrivilegeType, bool>(Assignments.Item1, parts[14] == "1");
                        ManagementTab = new Tuple<PrivilegeType, bool>(ManagementTab.Item1, parts[15] == "1");
                        Transcripts = new Tuple<PrivilegeType, bool>(Transcripts.Item1, parts[16] == "1");
                    }
                    // The last three flags are read only when the string is long enough. A
                    // seventeen-entry string still loads and leaves User, CreateStudent and
                    // LeadStudent unchanged, and an eighteen-entry string sets User but not the
                    // other two.
                    if (parts.Length > 17) { User = new Tuple<PrivilegeType, bool>(Student.Item1, parts[17] == "1"); }
                    if (parts.Length > 18) { CreateStudent = new Tuple<PrivilegeType, bool>(CreateStudent.Item1, parts[18] == "1"); }
                    if (parts.Length > 19) { LeadStudent = new Tuple<PrivilegeType, bool>(LeadStudent.Item1, parts[19] == "1"); }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the caller never sees an exception from
                    // setting Value.
                    BLUE.Global.DAO.LogDAO.Write("CollegePrivilege.value", "BLUE", ex);
                }
            }
        }

        #endregion
    }
}
