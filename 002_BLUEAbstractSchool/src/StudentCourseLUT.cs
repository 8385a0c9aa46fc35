/*
 * Links a student to a course and carries the grade record for that link. It also holds copied
 * course, semester and class details, is filled from a SQL row, and is exchanged as JSON under
 * short keys. The SQL constructor reads columns one at a time, and the extendedInfo column goes
 * through the write-only ExtendedInfo property, which pulls SecretCode out of a pipe-separated
 * list. GradeValue, GradeValueRounded and AverageValue turn Grade and Average into display text:
 * numbers for Normal courses, S or U otherwise, and an empty string for negative values. Student
 * and Course are excluded from JSON, and the reader does not fill them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using BLUE.Global.Abstract;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{ 
    /// <summary>
    /// Lookup Table for Student Courses
    /// </summary>
    public class StudentCourseLUT : ClassBase
    {
        [JsonProperty("_scl1")]
        public int StudentId = -1;
        [JsonProperty("_scl2")]
        public int CourseId = -1;
        /// <summary>
        /// -1 means no grade. Every display property returns an empty string for any negative
        /// value.
        /// </summary>
        [JsonProperty("_scl3")]
        public double Grade = -1;
        [JsonProperty("_scl4")]
		public DateTime CreatedDate = DateTime.Now;
        [JsonProperty("_scl5")]
        public int AssignedById = -1;
        [JsonProperty("_scl6")]
        public int OrgId = -1;
        [JsonProperty("_scl7")]
        public string Note = "";
        [JsonProperty("_scl8")]
        public string CourseName = "";
        [JsonProperty("_scl9")]
        public string SemesterName = "";
        [JsonProperty("_scl10")]
        public int SemesterId = -1;
        [JsonProperty("_scl11")]
        public CollegeUserType CollegeUserType = CollegeUserType.Not_Set;
        /// <summary>
        /// Both objects start empty, and no constructor here fills them.
        /// </summary>
        [JsonIgnore]
        public Student Student = new Student();
        [JsonIgnore]
        public Course Course = new Course();

        /// <summary>
        /// Neither constructor fills this list.
        /// </summary>
        [JsonProperty("_scl12")]
        public List<GradeItem> GradeItems = new List<GradeItem>();
        [JsonProperty("_scl13")]
        public double Bonus = 0;
        /// <summary>
        /// Normal is the default, and the reader also uses it when courseTyp is NULL.
        /// </summary>
        [JsonProperty("_scl14")]
        public CourseType CourseType = CourseType.Normal;

        /// <summary>
        /// Set only through the ExtendedInfo setter.
        /// </summary>
        [JsonProperty("_scl15")]
        public string SecretCode = "";


        //extended Info
        public string ExtendedInfo
        {
            // Blank or whitespace input is ignored, so SecretCode keeps its value. Otherwise the
            // text is split on '|' and the fourteenth piece (index 13) becomes SecretCode. With 13
            // or fewer pieces nothing changes; with 14 pieces ending in "X", SecretCode becomes
            // "X".
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                var strs = value.Split('|');
                if (strs.Length > 13)
                {
                    SecretCode = Convert.ToString(strs[13]);
                }
            }
        }

        /// <summary>
        /// The keys from here on use the _sc prefix. They are names on the wire, so changing one
        /// changes the JSON.
        /// </summary>
        [JsonProperty("_sc18")]
        public int Section = -1;

        /// <summary>
        /// Released is the default, and the reader also uses it when coursestatus is NULL.
        /// </summary>
        [JsonProperty("_sc19")]
        public StatusType CourseStatus = StatusType.Released;
        [JsonProperty("_sc20")]
        public int CourseParentId = -1;
        /// <summary>
        /// A new object defaults to 70, but the reader stores 0 when passGrade is NULL.
        /// </summary>
        [JsonProperty("_sc21")]
        public double PassingGrade = 70;
        [JsonProperty("_sc22")]
        public string ClassName = "";
        /// <summary>
        /// A new object starts at -1, which displays as empty, but the reader stores 0 when avg is
        /// NULL.
        /// </summary>
        [JsonProperty("_sc23")]
        public double Average = -1;
        [JsonProperty("_sc24")]
        public bool SupplementalWritten = false;
        [JsonProperty("_sc25")]
        public bool CourseFailed = false;
        [JsonProperty("_sc26")]
        public bool CourseRepeated = false;
        /// <summary>
        /// The reader sets only Parent.Id.
        /// </summary>
        [JsonProperty("_sc27")]
        public ClassBase Parent = new ClassBase();

        /// <summary>
        /// Gets a GradeValue per CourseType
        /// </summary>
        public string GradeValue
        {
            get
            {
                // A negative grade means ungraded and shows as an empty string.
                if (Grade < 0)
                    return "";

                // Normal courses show two decimals using the current culture: 84.456 rounds to
                // 84.46 and prints as "84.46".
                if (CourseType == CourseType.Normal)
                    return Math.Round(Grade, 2).ToString("0.00");
                // Any other course type, including None and S_U, shows S for a positive grade and
                // U for exactly 0.
                if (Grade > 0)
                    return "S";
                return "U";
            }
        }

        /// <summary>
        /// Gets a GradeValue per CourseType
        /// </summary>
        public string GradeValueRounded
        {
            get
            {
                if (Grade < 0)
                    return "";

                // Rounds half away from zero, so 84.5 prints "85". Math.Round's default banker's
                // rounding would give 84.
                if (CourseType == CourseType.Normal)
                    return Math.Round(Grade, MidpointRounding.AwayFromZero).ToString();
                if (Grade > 0)
                    return "S";
                return "U";
            }
        }

        /// <summary>
        /// Gets an AverageValue per CourseType
        /// </summary>
        public string AverageValue
        {
            get
            {
                if (Average < 0)
                    return "";

                // Printed unrounded in the current culture, so 84.456 stays "84.456".
                if (CourseType == CourseType.Normal)
                    return Average.ToString();
                // Same S/U rule as GradeValue: positive gives S, and 0 gives U.
                if (Average > 0)
                    return "S";
                return "U";
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StudentCourseLUT()
        {
            // New links start Active. The reader takes Status from the row instead.
            Status = StatusType.Active;
        }

        /// <summary>
        ///Constructor that Parses a SQL Data Reader into an Object
        /// </summary>
        /// <param name="iReader">SQL Data Reader Object</param>
        public StudentCourseLUT(SqlDataReader iReader)
        {
            // Columns read without a DBNull check, such as grade, bonus, courseparent_id and the
            // three flags, must be non-NULL. A NULL or missing column throws, gets logged, and
            // leaves every later field at its default.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                StudentId = Convert.ToInt32(iReader["student_id"]);
                CourseId = Convert.ToInt32(iReader["course_id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                AssignedById = Convert.ToInt32(iReader["byuser_id"]);
                CreatedDate = Convert.ToDateTime(iReader["tcreated"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Grade = Convert.ToDouble(iReader["grade"]);
                Note = Convert.ToString(iReader["note"]);
                CourseName = iReader["coursename"] == DBNull.Value ? "" : Convert.ToString(iReader["coursename"]);
                SemesterName = iReader["semname"] == DBNull.Value ? "" : Convert.ToString(iReader["semname"]);
                SemesterId = iReader["semId"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["semId"]);
                CollegeUserType = (CollegeUserType)Convert.ToInt32(iReader["typ"]);
                Bonus = Convert.ToDouble(iReader["bonus"]);
                // A NULL courseTyp becomes Normal before the cast.
                CourseType = (CourseType)(iReader["courseTyp"] == DBNull.Value ? (int)CourseType.Normal : Convert.ToInt32(iReader["courseTyp"]));

                // Goes through the ExtendedInfo setter. A NULL becomes an empty string, which the
                // setter ignores.
                ExtendedInfo = iReader["extendedInfo"] == DBNull.Value ? "" : Convert.ToString(iReader["extendedInfo"]);
                // A NULL section gives 0, not the field default -1.
                Section = iReader["section"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["section"]);
                CourseStatus = (BLUE.Global.Abstract.StatusType)(iReader["coursestatus"] == DBNull.Value ? (int)StatusType.Released : Convert.ToInt32(iReader["coursestatus"]));
                CourseParentId = Convert.ToInt32(iReader["courseparent_id"]);
                // A NULL passGrade gives 0, not the field default 70.
                PassingGrade = iReader["passGrade"]==DBNull.Value?0: Convert.ToDouble(iReader["passGrade"]);
                ClassName = iReader["classname"] == DBNull.Value ? "" : Convert.ToString(iReader["classname"]);
                // A NULL avg gives 0, so for a Normal course AverageValue shows "0" rather than an
                // empty string.
                Average = iReader["avg"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["avg"]);
                SupplementalWritten= Convert.ToBoolean(iReader["isSup"]) ;
                CourseFailed = Convert.ToBoolean(iReader["isFailed"]);
                CourseRepeated = Convert.ToBoolean(iReader["isRepeated"]);
                // Only the parent's Id is stored, and NULL becomes -1.
                Parent.Id = iReader["parent_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["parent_id"]);
            }
            catch (Exception e)
            {
                Global.DAO.LogDAO.Write("StudentCourseLUT.Parse", "BLUE", e);
            }
        }

        /// <summary>
        /// For Use when debugging Only
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows Grade with up to two decimals: 84.456 becomes "84.46", 80 becomes "80", and an
            // ungraded -1 becomes "-1".
            return Grade.ToString("0.##");
        }
    }
}
