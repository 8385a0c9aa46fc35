/*
 * A lightweight name-and-status summary of a student, optionally paired with a second user's
 * names, built from a Student, a User or a SQL row and sent as JSON under short keys. Name and
 * UserName are computed on read from first and last names through Tools.GetFullName, so middle
 * names are stored but not used in them. The reader constructor fills only the columns present in
 * the result and maps NULLs to an empty string or -1.
 */
using System;
using System.Data.SqlClient;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{
    /// <summary>
    /// Short summary of a Student.
    /// </summary>
    public class TinyStudent : ClassBase
    {
        [JsonProperty("_ts1")]
        public string StudentNum = "";
        /// <summary>
        /// Holds the class name as text, not a class object.
        /// </summary>
        [JsonProperty("_ts2")]
        public string Class = "";
        [JsonProperty("_ts3")]
        public string FirstName = "";
        [JsonProperty("_ts4")]
        public string MiddleName = "";
        [JsonProperty("_ts5")]
        public string LastName = "";
        /// <summary>
        /// Has no setter and is recomputed from FirstName and LastName on every read.
        /// </summary>
        [JsonProperty("_ts6")]
        public string Name
        {
            get
            {
                return Tools.GetFullName(FirstName, LastName);
            }
        }
        [JsonProperty("_ts7")]
        public string Semester = "";
        [JsonProperty("_ts8")]
        public string Course = "";

        /// <summary>
        /// Separate from Id: Id identifies the student, and the reader fills UserId from user_id2.
        /// </summary>
        [JsonProperty("_ts9")]
        public int UserId = -1;
        [JsonProperty("_ts10")]
        public string UserFirstName = "";
        [JsonProperty("_ts11")]
        public string UserMiddleName = "";
        [JsonProperty("_ts12")]
        public string UserLastName = "";
        [JsonProperty("_ts13")]
        public int Count = -1;
        /// <summary>
        /// Built the same way as Name, but from the second user's first and last names.
        /// </summary>
        [JsonProperty("_ts14")]
        public string UserName
        {
            get
            {
                return Tools.GetFullName(UserFirstName, UserLastName);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iStudent">Student Object</param>
        public TinyStudent(Student iStudent)
        {
            StudentNum = "";
            Class = "";
            FirstName = "";
            MiddleName = "";
            LastName = "";
            Semester = "";
            Course = "";
            UserId = -1;
            UserFirstName = "";
            UserMiddleName = "";
            UserLastName = "";
            Count = -1;

            // This constructor has no try block, so any exception while copying reaches the
            // caller. Semester, Course and all the second-user fields keep their reset values.
            StudentNum = iStudent.StudentNum;
            Class = iStudent.Class.Name;
            FirstName = iStudent.FirstName;
            MiddleName = iStudent.MiddleName;
            LastName = iStudent.LastName;
            Status = iStudent.Status;
            Id = iStudent.Id;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iUser">User Object</param>
        public TinyStudent(User iUser)
        {
            // StudentNum, Class, Semester, Course and the second-user fields keep their
            // initializers ("" or -1).
            FirstName = iUser.FirstName;
            MiddleName = iUser.MiddleName;
            LastName = iUser.LastName;
            Status = iUser.Status;
            Id = iUser.Id;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iReader">SQL Data Reader Object</param>
        public TinyStudent(SqlDataReader iReader)
        {
            // Failures are swallowed without logging. Fields after the failing column keep their
            // defaults.
            try
            {
                // user_id fills Id, the student's own identity, while user_id2 later fills UserId.
                if (iReader.GetSchemaTable().Select("ColumnName='user_id'").Length > 0) 
                    Id = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='firstName'").Length > 0) 
                    FirstName = iReader["firstName"] == DBNull.Value ? "" : Convert.ToString(iReader["firstName"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='middleName'").Length > 0) 
                    MiddleName = iReader["middleName"] == DBNull.Value ? "" : Convert.ToString(iReader["middleName"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='lastName'").Length > 0) 
                    LastName = iReader["lastName"] == DBNull.Value ? "" : Convert.ToString(iReader["lastName"]); 
                // Has no DBNull check, so a NULL sstatus throws and ends the parse here.
                if (iReader.GetSchemaTable().Select("ColumnName='sstatus'").Length > 0) 
                    Status = (StatusType)Convert.ToInt32(iReader["sstatus"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='num'").Length > 0) 
                    StudentNum = iReader["num"] == DBNull.Value ? "" : Convert.ToString(iReader["num"]); 
                // cname fills Class and sname fills Semester, both as plain names.
                if (iReader.GetSchemaTable().Select("ColumnName='cname'").Length > 0) 
                    Class = iReader["cname"] == DBNull.Value ? "" : Convert.ToString(iReader["cname"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='sname'").Length > 0) 
                    Semester = iReader["sname"] == DBNull.Value ? "" : Convert.ToString(iReader["sname"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='crsname'").Length > 0) 
                    Course = iReader["crsname"] == DBNull.Value ? "" : Convert.ToString(iReader["crsname"]); 

                // These columns describe the second user: user_id2 and the u-prefixed name
                // columns.
                if (iReader.GetSchemaTable().Select("ColumnName='user_id2'").Length > 0) 
                    UserId = iReader["user_id2"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id2"]);
                if (iReader.GetSchemaTable().Select("ColumnName='ufirstName'").Length > 0) 
                    UserFirstName = iReader["ufirstName"] == DBNull.Value ? "" : Convert.ToString(iReader["ufirstName"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='umiddleName'").Length > 0) 
                    UserMiddleName = iReader["umiddleName"] == DBNull.Value ? "" : Convert.ToString(iReader["umiddleName"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='ulastName'").Length > 0) 
                    UserLastName = iReader["ulastName"] == DBNull.Value ? "" : Convert.ToString(iReader["ulastName"]);
                // A NULL count becomes -1, the same as the field default.
                if (iReader.GetSchemaTable().Select("ColumnName='count'").Length > 0) 
                    Count = iReader["count"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["count"]); 
            }
            catch
            { }
        }
    }
}
