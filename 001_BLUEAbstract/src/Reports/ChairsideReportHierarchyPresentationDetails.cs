/*
 * Holds one presentation row, with its subcategory and main category, for a chairside report
 * hierarchy. The SQL constructor reads a fixed set of columns, and a null value becomes 0 or an
 * empty string. Any failure is logged and leaves the remaining fields at their defaults.
 */
#region NameSpaces
using System;
using System.Data.SqlClient;
using System.Globalization;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
#endregion

namespace BLUE.Abstract.Reports
{
    [Serializable]
    public class ChairsideReportHierarchyPresentationDetails
    {
        #region Local Members

        [JsonProperty("_crhpd1")]    public int Id = -1;
        [JsonProperty("_crhpd2")]    public int SubCatergoryId = -1;
        [JsonProperty("_crhpd3")]    public int MainCategoryId = -1;
        /// <summary>
        /// TotalTimesShown is not read by the SQL constructor, so it stays -1 unless something else
        /// sets it.
        /// </summary>
        [JsonProperty("_crhpd4")]    public int TotalTimesShown = -1;
        [JsonProperty("_crhpd5")]    public string Name = string.Empty;
        [JsonProperty("_crhpd6")]    public string FileName = string.Empty;
        [JsonProperty("_crhpd7")]    public string SubCategoryName = string.Empty;
        [JsonProperty("_crhpd8")]    public string MainCategoryName = string.Empty;
        [JsonProperty("_crhpd9")]    public ActionTypes Action = 0;

        #endregion

        #region Constructors

        public ChairsideReportHierarchyPresentationDetails()
        {
        }

        /// <summary>
        /// if we are working with AdoNet and TSql params
        /// </summary>
        /// <param name="iReader"></param>
        public ChairsideReportHierarchyPresentationDetails(SqlDataReader iReader)
        {
            // Every column is read without a schema check. A column the query did not return makes
            // the reader throw, which is logged here, and every field after that one keeps its
            // initializer.
            try
            {
                // A null value becomes 0, not the -1 initializer, so a null id can be told apart
                // from a row that was never read.
                Id = iReader["presentationId"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["presentationId"], CultureInfo.InvariantCulture);
                Name = iReader["presentationTitle"] == DBNull.Value ? "" : iReader["presentationTitle"].ToString();
                FileName = iReader["fileName"] == DBNull.Value ? "" : iReader["fileName"].ToString();
                SubCatergoryId = iReader["subCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["subCategoryId"], CultureInfo.InvariantCulture);
                SubCategoryName = iReader["SubCatTitle"] == DBNull.Value ? "" : iReader["SubCatTitle"].ToString();
                MainCategoryId = iReader["MainCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["MainCategoryId"], CultureInfo.InvariantCulture);
                MainCategoryName = iReader["MainCatTitle"] == DBNull.Value ? "" : iReader["MainCatTitle"].ToString();
                // A null action becomes ActionTypes value 0, the same as the field initializer.
                Action = (ActionTypes)(iReader["action"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["action"]));
            }
            catch (Exception Ex)
            {
                // The log entry is written under the ChairsideReportResult.Parse source name, so
                // this class's failures show up under that name.
                LogDAO.Write("ChairsideReportResult.Parse", "BLUE",
                             Ex, System.Diagnostics.EventLogEntryType.Error);
            }

        }

        #endregion

    }
}
