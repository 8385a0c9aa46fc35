/*
 * Represents one chairside report record, built from a SQL result row. Each column is read only if
 * the result set contains it, so different queries can fill different subsets of fields. An absent
 * column keeps the -1, empty or construction-time initializer, while a null value becomes 0, an
 * empty string or 1 January 2000. Any conversion error is logged and stops further reading.
 */
#region NameSpaces
using System;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
#endregion

namespace BLUE.Abstract.Reports
{
    /// <summary>
    /// This class is returned by the server to query for the chairside report. It is populated for every record that matches the user filters.
    /// </summary>
    [Serializable]
    public class ChairsideReportResult
    {
        #region Local Members

        /// <summary>
        /// A read-only computed property, serialized under its own JSON key, that formats
        /// Action_Date as day-month-year. It uses the current thread culture for the month
        /// abbreviation; for example, 5 March 2021 becomes "05-Mar-2021" under an English culture.
        /// </summary>
        [JsonProperty("_crr")]    public string Date { get { return Action_Date.ToString("dd-MMM-yyyy"); } }
        [JsonProperty("_crr1")]    public int OffId = -1;
        [JsonProperty("_crr2")]    public int UserId = -1;
        [JsonProperty("_crr3")]    public int ClientId = -1;
        /// <summary>
        /// Starts as the construction time, so an absent t_date column leaves that time and also
        /// shows up in Date.
        /// </summary>
        [JsonProperty("_crr4")]    public DateTime Action_Date = DateTime.Now;
        /// <summary>
        /// Has no initializer, so it holds the enum's zero value when the action column is absent.
        /// </summary>
        [JsonProperty("_crr5")]    public ActionTypes Action;
        [JsonProperty("_crr6")]    public string UserFullName = string.Empty;
        /// <summary>
        /// Has no initializer; a null u_typ also maps to 0, so absent and null both end up as the
        /// zero value.
        /// </summary>
        [JsonProperty("_crr7")]    public UserTypes UserType;
        [JsonProperty("_crr8")]    public int RefId = -1;
        [JsonProperty("_crr9")]    public string RefDetail = string.Empty;
        [JsonProperty("_crr10")]    public int RefCategoryId = -1;
        [JsonProperty("_crr11")]    public string RefCategoryName = string.Empty;

        #endregion

        #region Constructors

        public ChairsideReportResult()
        {
        }

        /// <summary>
        /// if we are working with AdoNet and TSql params
        /// </summary>
        /// <param name="iReader"></param>
        public ChairsideReportResult(SqlDataReader iReader)
        {
            // A failing conversion is logged and ends parsing. Fields set before it keep their
            // values, and fields after it keep their initializers.
            try
            {
                // The schema table is fetched again for each column check. A missing column keeps
                // -1, while a present null gives 0, so the two cases stay distinguishable.
                if (iReader.GetSchemaTable().Select("ColumnName='off_id'").Length != 0)
                {
                    OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='user_id'").Length != 0)
                {
                    UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='client_id'").Length != 0)
                {
                    ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='t_date'").Length != 0)
                {
                    // A null date becomes 1 January 2000, and Date will then report "01-Jan-2000".
                    Action_Date = iReader["t_date"] == DBNull.Value ? new DateTime(2000, 1, 1) : Convert.ToDateTime(iReader["t_date"]);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='action'").Length != 0)
                {
                    Action = (ActionTypes)(iReader["action"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["action"]));
                }
                if (iReader.GetSchemaTable().Select("ColumnName='u_name'").Length != 0)
                {
                    // The stored user name goes through Tools.GetFullName, so UserFullName holds
                    // that helper's formatted form.
                    UserFullName = iReader["u_name"] == DBNull.Value ? "" : Tools.GetFullName(iReader["u_name"].ToString());
                }
                if (iReader.GetSchemaTable().Select("ColumnName='u_typ'").Length != 0)
                {
                    UserType = (UserTypes) (iReader["u_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["u_typ"]));
                }
                if (iReader.GetSchemaTable().Select("ColumnName='ref_id'").Length != 0)
                {
                    RefId = iReader["ref_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["ref_id"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='ref_detail'").Length != 0)
                {
                    RefDetail = iReader["ref_detail"] == DBNull.Value ? "" : iReader["ref_detail"].ToString();
                }
                if (iReader.GetSchemaTable().Select("ColumnName='pCategory_id'").Length != 0)
                {
                    // RefCategoryId comes from the pCategory_id column, and RefCategoryName comes
                    // from category_name.
                    RefCategoryId = iReader["pCategory_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["pCategory_id"], CultureInfo.InvariantCulture);
                }
                if (iReader.GetSchemaTable().Select("ColumnName='category_name'").Length != 0)
                {
                    RefCategoryName = iReader["category_name"] == DBNull.Value ? "" : iReader["category_name"].ToString();
                }
            }
            catch (Exception Ex)
            {
                // Errors are logged, not rethrown, so callers always receive an object, possibly
                // only partly filled.
                LogDAO.Write("ChairsideReportResult.Parse", "BLUE",
                             Ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        #endregion
    }
}
