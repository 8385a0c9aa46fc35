/*
 * A general report row whose fields are filled from whatever columns a query returns. Each field
 * is read only if its column appears in the reader's schema, so one class serves many report
 * queries and absent columns keep their defaults. The reader maps columns to fields by name, for
 * example user_id to StudentId and crsname to CourseName. It never fills RefObj through RefObj4.
 */
using System;
using System.Data.SqlClient;
using BLUE.Global.Abstract;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{
    /// <summary>
    /// Report class for Student
    /// </summary>
    public class StudentReport: ClassBase
    {
        [JsonProperty("_sr1")]
        public int StudentId = -1;
        [JsonProperty("_sr2")]
        public int Count = -1;
        [JsonProperty("_sr3")]
        public ClassBase RefObj = new ClassBase();
        [JsonProperty("_sr4")]
        public string CourseName = "";

        [JsonProperty("_sr5")]
        public int Val1 = -1;

        [JsonProperty("_sr6")]
        public int Val2 = -1;
        [JsonProperty("_sr7")]
        public int Val3 = -1;
        [JsonProperty("_sr8")]
        public int Val4 = -1;
        [JsonProperty("_sr9")]
        public string Name = "";

        [JsonProperty("_sr10")]
        public double Grade = -1;
        [JsonProperty("_sr11")]
        public DateTime DateValue = DateTime.Now;

        [JsonProperty("_sr12")]
        public int Val5 = -1;
        [JsonProperty("_sr13")]
        public int Val6 = -1;
        [JsonProperty("_sr14")]
        public int Val7 = -1;
        [JsonProperty("_sr15")]
        public ClassBase RefObj2 = new ClassBase();
        [JsonProperty("_sr16")]
        public ClassBase RefObj3 = new ClassBase();
        [JsonProperty("_sr17")]
        public ClassBase RefObj4 = new ClassBase();
        [JsonProperty("_sr18")]
        public string String1 = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public StudentReport()
        {
            // New rows start Active. The reader does not set Status.
            Status = StatusType.Active;
        }

        /// <summary>
        ///Constructor that Parses a SQL Data Reader into an Object
        /// </summary>
        /// <param name="iReader">SQL Data Reader Object</param>
        public StudentReport(SqlDataReader iReader)
        {
            try
            {

                // Each check fetches the schema table and filters it on ColumnName. A count above
                // zero means the column is present.
                if (iReader.GetSchemaTable().Select("ColumnName='user_id'").Length > 0) 
                    StudentId = Convert.ToInt32(iReader["user_id"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='count'").Length > 0) 
                    Count = Convert.ToInt32(iReader["count"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='crsname'").Length > 0) 
                    CourseName = Convert.ToString(iReader["crsname"]); 

                // The val columns have no DBNull check. A column that is present but NULL throws
                // and stops the parse at that point.
                if (iReader.GetSchemaTable().Select("ColumnName='val1'").Length > 0) 
                    Val1 = Convert.ToInt32(iReader["val1"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='val2'").Length > 0) 
                    Val2 = Convert.ToInt32(iReader["val2"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='val3'").Length > 0) 
                    Val3 = Convert.ToInt32(iReader["val3"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='val4'").Length > 0) 
                    Val4 = Convert.ToInt32(iReader["val4"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='val5'").Length > 0) 
                    Val5 = Convert.ToInt32(iReader["val5"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='val6'").Length > 0) 
                    Val6 = Convert.ToInt32(iReader["val6"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='val7'").Length > 0) 
                    Val7 = Convert.ToInt32(iReader["val7"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='name'").Length > 0) 
                    Name = Convert.ToString(iReader["name"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='grade'").Length > 0) 
                    Grade = Convert.ToDouble(iReader["grade"]); 
                // Id is read near the end, so a failure on any earlier column leaves Id at its
                // default.
                if (iReader.GetSchemaTable().Select("ColumnName='id'").Length > 0) 
                    Id = Convert.ToInt32(iReader["id"]);
                if (iReader.GetSchemaTable().Select("ColumnName='tVal'").Length > 0) 
                    DateValue = iReader["tVal"] == DBNull.Value ? new DateTime(2000, 1, 1) : Convert.ToDateTime(iReader["tVal"]); 
                if (iReader.GetSchemaTable().Select("ColumnName='string1'").Length > 0) 
                    String1 = Convert.ToString(iReader["string1"]); 
            }
            catch (Exception e)
            {
                // The failure is logged, and fields read before it keep their values.
                Global.DAO.LogDAO.Write("StudentReport.Parse", "BLUE", e);
            }
        }
    }
}
