/*
 * Runs reporting stored procedures on SQL Server and turns each returned row into a report result
 * object. Most report methods come in pairs. A typed overload packs its arguments into an object
 * array, with dates as tick counts, and calls the array overload. The array overload does one of
 * two things. On a network client it serializes the array to JSON and sends it through the generic
 * web API. Otherwise it unpacks the array, opens a connection, binds parameters and reads the rows
 * itself. Exceptions raised while executing and reading are caught and returned through the out
 * parameter, and the reader, command and connection are disposed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BLUE.DB.Reports
{
    /// <summary>
    /// Holds only static methods and no fields. Each call that queries the database gets its own
    /// connection from Global.DAO.ConnectionManager.SqlConnect and closes it before returning, so
    /// calls never share a connection object.
    /// </summary>
    public class ReportDAO
    {
        /// <summary>
        /// Typed entry point for the grouped reports. Dates go in as Ticks (Int64) so the array can
        /// travel as plain JSON numbers and be rebuilt exactly with new DateTime(ticks); the report
        /// type enum is boxed as is. The element order here (org, office filter, user filter, from,
        /// to, type) is the order the array overload reads by index, so the two must change
        /// together.
        /// </summary>
        public static List<Abstract.Reports.ReportResult> ReportGet(
            Int32 iOrgId, 
            String iOffIdFilter,
            String iUserIdFilter,
            DateTime iFrom,
            DateTime iTo,
            Abstract.GetReportTypes iGetReportTypes,
            out Exception iErr)
        {
            return ReportGet(new object[] { iOrgId, iOffIdFilter, iUserIdFilter, iFrom.Ticks, iTo.Ticks, iGetReportTypes }, out iErr);
        }

        /// <summary>
        /// Chooses where the query runs. When AppSettings.IsNetwork is true and IsServer is false,
        /// the array is sent as JSON to the web API under this method's caller name and the reply
        /// is deserialized into the list. In every other case, standalone or the server itself, the
        /// stored procedure is run right here.
        /// </summary>
        public static List<Abstract.Reports.ReportResult> ReportGet(
            object[] iArgs,
            out Exception iErr)
        {
            iErr = null;
            List<Abstract.Reports.ReportResult> aResults = new List<Abstract.Reports.ReportResult>();

            if (Global.Abstract.AppSettings.IsNetwork && (!Global.Abstract.AppSettings.IsServer))
            {
                String aStr = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                aStr = Global.DAO.GenericWebApi.SendWebApiRequest("DAO", Global.DAO.GenericWebApi.GetCaller("ReportGet"), aStr, Global.Abstract.MethodType.get, out iErr);

                // If the web call set iErr, or the reply is empty or whitespace, the list stays as
                // the empty one created above.
                if (iErr == null && !String.IsNullOrWhiteSpace(aStr))
                {
                    // The reply is expected to be a JSON array of ReportResult objects; a reply
                    // that does not parse makes DeserializeObject throw, and this branch has no
                    // try block to catch it.
                    aResults = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Abstract.Reports.ReportResult>>(aStr);
                }
            }
            else
            {
                // Elements are read back by position with Convert rather than direct casts, so a
                // value works whether it is the boxed original from the typed overload or another
                // numeric type. The two filters are cast to string, and a null element stays null.
                Int32 aOrgId = Convert.ToInt32(iArgs[0]);
                String aOffIdFilter = (String)iArgs[1];
                String aUserIdFilter = (String)iArgs[2];
                DateTime aFrom = new DateTime(Convert.ToInt64(iArgs[3]));
                DateTime aTo = new DateTime(Convert.ToInt64(iArgs[4]));
                // The enum is converted through Int16, so the element may be the boxed enum itself
                // or any integer that fits in 16 bits. A number outside that range makes
                // Convert.ToInt16 throw OverflowException before any connection is opened.
                Abstract.GetReportTypes aGetReportTypes = (Abstract.GetReportTypes)Convert.ToInt16(iArgs[5]);
                

                // The connection is obtained before the try block, so any exception thrown here,
                // while building the command or while binding parameters, reaches the caller
                // directly rather than being stored in iErr.
                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();

                String aStoredProcedure = "";
                // Maps each report type to the stored procedure that builds it. All four receive
                // the same parameters bound below, and their rows are all read through the
                // ReportResult constructor.
                switch (aGetReportTypes)
                {
                    
                    case Abstract.GetReportTypes.SERVICE_CODE_GROUP:

                        aStoredProcedure = "ReportServiceCodeGroup";
                        break;
                    case Abstract.GetReportTypes.APPOINTMENT:

                        aStoredProcedure = "ReportAppointment";
                        break;
                    case Abstract.GetReportTypes.FEE_AND_PAYMENT:

                        aStoredProcedure = "ReportFeeAndPayment";
                        break;
                    case Abstract.GetReportTypes.SERVICE_CODES_DETAILED:

                        aStoredProcedure = "ReportServiceCodes";
                        break;
                    

                }
                // With CommandType.StoredProcedure the command text is a procedure name and
                // parameters are matched by their names, so the order of the Add calls below does
                // not matter.
                SqlCommand aCommand = new SqlCommand(aStoredProcedure, aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                // A start before 1 Jan 1900 is raised to 1 Jan 1900. For example, an unset From of
                // default(DateTime) has 0 ticks, which is year 1 and outside the SQL datetime
                // range, so it is replaced before being bound as @tfrom.
                if (aFrom < aMin)
                {
                    aFrom = aMin;
                }

                // @org_id is an int, while the office and user filters are sent as NVarChar
                // strings whose format the procedure interprets. @ramz gets
                // Global.Abstract.Ramz.spRamz on every call, as in the other report procedures of
                // this class that bind it.
                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = aOrgId;
                aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.NVarChar).Value = aOffIdFilter;
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = aUserIdFilter;
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime).Value = aFrom;
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime).Value = aTo;
                aCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Global.Abstract.Ramz.spRamz;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    // The HasRows guard only skips the loop, because Read would return false on
                    // its first call anyway. Rows are appended in the order the procedure returns
                    // them.
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            // The ReportResult constructor receives the reader positioned on the
                            // current row, so it must read its columns there before the next Read
                            // moves the reader on.
                            Abstract.Reports.ReportResult aReport = new Abstract.Reports.ReportResult(aSqlDataReader);
                            aResults.Add(aReport);

                        }
                    }
                }
                catch (Exception aErr)
                {
                    // Any exception while executing or reading is stored in iErr instead of
                    // thrown. Rows already added stay in aResults, so a caller can get a partial
                    // list together with an error and should check iErr first.
                    iErr = aErr;
                }
                finally 
                {
                    // The reader is closed first, then the command disposed, then the connection
                    // closed, releasing each object before the one it depends on. The null check
                    // on the reader covers a failure inside ExecuteReader, where it is still null.
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;

        }
        /// <summary>
        /// Receivable report entry point. Here the office is a single Int32 id instead of a filter
        /// string, and a Boolean flag is added. The array layout is org, office, user filter, from
        /// ticks, to ticks, flag.
        /// </summary>
        public static List<Abstract.Reports.ReceivableReportResult> ReceivableReportGet(
            Int32 iOrgId,
            Int32 iOffId,
            String iUserIdFilter,
            DateTime iFrom,
            DateTime iTo,
            Boolean iIsIns,
            out Exception iErr)
        {
            return ReceivableReportGet(new object[] { iOrgId, iOffId, iUserIdFilter, iFrom.Ticks, iTo.Ticks, iIsIns }, out iErr);
        }

        /// <summary>
        /// Same client/local split as ReportGet, but there is only one procedure, ReportReceivable,
        /// so no report type is needed.
        /// </summary>
        public static List<Abstract.Reports.ReceivableReportResult> ReceivableReportGet(
            object[] iArgs,
            out Exception iErr)
        {
            iErr = null;
            List<Abstract.Reports.ReceivableReportResult> aResults = new List<Abstract.Reports.ReceivableReportResult>();

            if (Global.Abstract.AppSettings.IsNetwork && (!Global.Abstract.AppSettings.IsServer))
            {
                String aStr = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // The request is tagged with ReceivableReportGet, so the receiving side dispatches
                // to the method of that name.
                aStr = Global.DAO.GenericWebApi.SendWebApiRequest("DAO", Global.DAO.GenericWebApi.GetCaller("ReceivableReportGet"), aStr, Global.Abstract.MethodType.get, out iErr);

                if (iErr == null && !String.IsNullOrWhiteSpace(aStr))
                {
                    aResults = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Abstract.Reports.ReceivableReportResult>>(aStr);
                }
            }
            else
            {
                Int32 aOrgId = Convert.ToInt32(iArgs[0]);
                // The office id is converted with Convert.ToInt32, so a boxed Int32 or a larger
                // integer that still fits both work.
                Int32 aOffId = Convert.ToInt32(iArgs[1]);
                String aUserIdFilter = (String)iArgs[2];
                DateTime aFrom = new DateTime(Convert.ToInt64(iArgs[3]));
                DateTime aTo = new DateTime(Convert.ToInt64(iArgs[4]));
                // Unlike the other elements, the flag is unboxed with a direct cast, so iArgs[5]
                // must hold a boxed Boolean. A number or string there throws InvalidCastException
                // outside the try block.
                Boolean aIsIns = (Boolean)iArgs[5];


                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();
                
                 SqlCommand aCommand = new SqlCommand("ReportReceivable", aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                // Same lower clamp as in ReportGet: a From earlier than 1 Jan 1900 is replaced by
                // 1 Jan 1900.
                if (aFrom < aMin)
                {
                    aFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = aOrgId;
                // Here @off_id is bound as an Int rather than the NVarChar used by ReportGet,
                // matching the Int32 office id in the array.
                aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = aOffId;
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = aUserIdFilter;
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime).Value = aFrom;
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime).Value = aTo;
                aCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Global.Abstract.Ramz.spRamz;
                // The flag is sent as a bit, true as 1 and false as 0.
                aCommand.Parameters.Add("@isIns", System.Data.SqlDbType.Bit).Value = aIsIns ? 1 : 0;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    // Each row becomes one ReceivableReportResult built from the reader's current
                    // row. An exception part way through leaves the earlier rows in the list.
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            Abstract.Reports.ReceivableReportResult aReport = new Abstract.Reports.ReceivableReportResult(aSqlDataReader);
                            aResults.Add(aReport);

                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;

        }
        /// <summary>
        /// Billing report entry point. It uses the ReportGet array layout, except that the office
        /// is a single Int32 id and the type comes from GetBillingReportTypes.
        /// </summary>
        public static List<Abstract.Reports.BillingReportResult> BillingReportGet(
            Int32 iOrgId,
            Int32 iOffId,
            String iUserIdFilter,
            DateTime iFrom,
            DateTime iTo,
            Abstract.GetBillingReportTypes iGetReportTypes,
            out Exception iErr)
        {
            return BillingReportGet(new object[] { iOrgId, iOffId, iUserIdFilter, iFrom.Ticks, iTo.Ticks, iGetReportTypes }, out iErr);
        }

        /// <summary>
        /// Same flow as ReportGet: JSON to the web API on a network client, otherwise a local
        /// stored procedure chosen by report type.
        /// </summary>
        public static List<Abstract.Reports.BillingReportResult> BillingReportGet(
            object[] iArgs,
            out Exception iErr)
        {
            iErr = null;
            List<Abstract.Reports.BillingReportResult> aResults = new List<Abstract.Reports.BillingReportResult>();

            if (Global.Abstract.AppSettings.IsNetwork && (!Global.Abstract.AppSettings.IsServer))
            {
                String aStr = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                aStr = Global.DAO.GenericWebApi.SendWebApiRequest("DAO", Global.DAO.GenericWebApi.GetCaller("BillingReportGet"), aStr, Global.Abstract.MethodType.get, out iErr);

                if (iErr == null && !String.IsNullOrWhiteSpace(aStr))
                {
                    aResults = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Abstract.Reports.BillingReportResult>>(aStr);
                }
            }
            else
            {
                Int32 aOrgId = Convert.ToInt32(iArgs[0]);
                Int32 aOffId = Convert.ToInt32(iArgs[1]);
                String aUserIdFilter = (String)iArgs[2];
                DateTime aFrom = new DateTime(Convert.ToInt64(iArgs[3]));
                DateTime aTo = new DateTime(Convert.ToInt64(iArgs[4]));
                // As in ReportGet, the type goes through Int16, so a boxed enum or a small integer
                // both convert.
                Abstract.GetBillingReportTypes aGetReportTypes = (Abstract.GetBillingReportTypes)Convert.ToInt16(iArgs[5]);


                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();

                String aStoredProcedure = "";
                // Four billing types map to four procedures. They take the same six parameters,
                // and all their rows are read into BillingReportResult.
                switch (aGetReportTypes)
                {
                    case Abstract.GetBillingReportTypes.FEE_AND_PAYMENT:

                        aStoredProcedure = "ReportBillingFeeAndPayment";
                        break;
                    case Abstract.GetBillingReportTypes.USERS_RECONCILIATION:

                        aStoredProcedure = "ReportUsersReconciliation";
                        break;
                    case Abstract.GetBillingReportTypes.SERVICE_CODES_DETAILED:

                        aStoredProcedure = "ReportBillingServiceCodes";
                        break;
                    case Abstract.GetBillingReportTypes.RECONCILIATION:
                        aStoredProcedure = "ReportReconciliation";
                        break;

                }

                SqlCommand aCommand = new SqlCommand(aStoredProcedure, aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                if (aFrom < aMin)
                {
                    aFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = aOrgId;
                aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = aOffId;
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = aUserIdFilter;
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime).Value = aFrom;
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime).Value = aTo;
                aCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Global.Abstract.Ramz.spRamz;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    // Every row is built into a BillingReportResult, and on an exception the rows
                    // read so far are kept and iErr is set.
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            Abstract.Reports.BillingReportResult aReport = new Abstract.Reports.BillingReportResult(aSqlDataReader);
                            aResults.Add(aReport);

                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;
        }

        /// <summary>
        /// Billing service-code report limited to a range of codes. iFromCode and iToCode follow
        /// the date ticks, giving a seven-element array.
        /// </summary>
        public static List<Abstract.Reports.BillingReportResult> BillingReportGetByRange(
            Int32 iOrgId,
            Int32 iOffId,
            String iUserIdFilter,
            DateTime iFrom,
            DateTime iTo,
            String iFromCode,
            String iToCode,
            out Exception iErr)
        {
            return BillingReportGetByRange(new object[] { iOrgId, iOffId, iUserIdFilter, iFrom.Ticks, iTo.Ticks, iFromCode, iToCode }, out iErr);
        }

        /// <summary>
        /// Same client/local split. Locally it always runs ReportBillingServiceCodesRange, and the
        /// code bounds are read as strings at index 5 and 6.
        /// </summary>
        public static List<Abstract.Reports.BillingReportResult> BillingReportGetByRange(
            object[] iArgs,
            out Exception iErr)
        {
            iErr = null;
            List<Abstract.Reports.BillingReportResult> aResults = new List<Abstract.Reports.BillingReportResult>();

            if (Global.Abstract.AppSettings.IsNetwork && (!Global.Abstract.AppSettings.IsServer))
            {
                String aStr = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                aStr = Global.DAO.GenericWebApi.SendWebApiRequest("DAO", Global.DAO.GenericWebApi.GetCaller("BillingReportGetByRange"), aStr, Global.Abstract.MethodType.get, out iErr);

                if (iErr == null && !String.IsNullOrWhiteSpace(aStr))
                {
                    aResults = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Abstract.Reports.BillingReportResult>>(aStr);
                }
            }
            else
            {
                Int32 aOrgId = Convert.ToInt32(iArgs[0]);
                Int32 aOffId = Convert.ToInt32(iArgs[1]);
                String aUserIdFilter = (String)iArgs[2];
                DateTime aFrom = new DateTime(Convert.ToInt64(iArgs[3]));
                DateTime aTo = new DateTime(Convert.ToInt64(iArgs[4]));
                String aFromCode = (String)iArgs[5];
                String aToCode = (String)iArgs[6];



                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();

                SqlCommand aCommand = new SqlCommand("ReportBillingServiceCodesRange", aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                if (aFrom < aMin)
                {
                    aFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = aOrgId;
                aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = aOffId;
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = aUserIdFilter;
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime).Value = aFrom;
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime).Value = aTo;
                aCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Global.Abstract.Ramz.spRamz;
                // The code bounds are bound as NVarChar strings to @cfrom and @cto; how they are
                // compared is decided inside the procedure.
                aCommand.Parameters.Add("@cfrom", System.Data.SqlDbType.NVarChar).Value = aFromCode;
                aCommand.Parameters.Add("@cto", System.Data.SqlDbType.NVarChar).Value = aToCode;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            Abstract.Reports.BillingReportResult aReport = new Abstract.Reports.BillingReportResult(aSqlDataReader);
                            aResults.Add(aReport);

                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;
        }

        /// <summary>
        /// Payment report entry point. It returns BillingReportResult rows, using the same array
        /// layout as BillingReportGet with a GetPaymentReportTypes value at index 5.
        /// </summary>
        public static List<Abstract.Reports.BillingReportResult> PaymentReportGet(
           Int32 iOrgId,
           Int32 iOffId,
           String iUserIdFilter,
           DateTime iFrom,
           DateTime iTo,
           Abstract.GetPaymentReportTypes iGetReportTypes,
           out Exception iErr)
        {
            return PaymentReportGet(new object[] { iOrgId, iOffId, iUserIdFilter, iFrom.Ticks, iTo.Ticks, iGetReportTypes }, out iErr);
        }

        /// <summary>
        /// Same flow and parameter set as BillingReportGet; only the type-to-procedure mapping
        /// differs.
        /// </summary>
        public static List<Abstract.Reports.BillingReportResult> PaymentReportGet(
            object[] iArgs,
            out Exception iErr)
        {
            iErr = null;
            List<Abstract.Reports.BillingReportResult> aResults = new List<Abstract.Reports.BillingReportResult>();

            if (Global.Abstract.AppSettings.IsNetwork && (!Global.Abstract.AppSettings.IsServer))
            {
                String aStr = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                aStr = Global.DAO.GenericWebApi.SendWebApiRequest("DAO", Global.DAO.GenericWebApi.GetCaller("PaymentReportGet"), aStr, Global.Abstract.MethodType.get, out iErr);

                if (iErr == null && !String.IsNullOrWhiteSpace(aStr))
                {
                    aResults = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Abstract.Reports.BillingReportResult>>(aStr);
                }
            }
            else
            {
                Int32 aOrgId = Convert.ToInt32(iArgs[0]);
                Int32 aOffId = Convert.ToInt32(iArgs[1]);
                String aUserIdFilter = (String)iArgs[2];
                DateTime aFrom = new DateTime(Convert.ToInt64(iArgs[3]));
                DateTime aTo = new DateTime(Convert.ToInt64(iArgs[4]));
                Abstract.GetPaymentReportTypes aGetReportTypes = (Abstract.GetPaymentReportTypes)Convert.ToInt16(iArgs[5]);


                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();

                String aStoredProcedure = "";
                // UNALLOCATED_PAYMENT runs ReportUnallocatedPayment and ALLOCATED_DEPOSIT runs
                // ReportAllocatedDeposit.
                switch (aGetReportTypes)
                {
                    case Abstract.GetPaymentReportTypes.UNALLOCATED_PAYMENT:

                        aStoredProcedure = "ReportUnallocatedPayment";
                        break;
                    case Abstract.GetPaymentReportTypes.ALLOCATED_DEPOSIT:

                        aStoredProcedure = "ReportAllocatedDeposit";
                        break;

                }

                SqlCommand aCommand = new SqlCommand(aStoredProcedure, aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                if (aFrom < aMin)
                {
                    aFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = aOrgId;
                aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = aOffId;
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = aUserIdFilter;
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime).Value = aFrom;
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime).Value = aTo;
                aCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Global.Abstract.Ramz.spRamz;
               

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            Abstract.Reports.BillingReportResult aReport = new Abstract.Reports.BillingReportResult(aSqlDataReader);
                            aResults.Add(aReport);

                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;
        }


        /// <summary>
        /// Returns a single total instead of rows. It has no typed/array pair and no network
        /// branch, so it always opens a connection and runs ReportGetCollected here. The user is a
        /// single Int32 id, while the office filter is a string.
        /// </summary>
        public static double ReportGetCollected(
            Int32 iOrgId,
            String iOffIdFilter,
            Int32 iUserId,
            DateTime iFrom,
            DateTime iTo,
            out Exception iErr)
        {
            iErr = null;
            double aResults = 0;

            SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();

            SqlCommand aCommand = new SqlCommand("ReportGetCollected", aConnection);
            aCommand.CommandType = System.Data.CommandType.StoredProcedure;

            //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
            //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
            DateTime aMin = new DateTime(1900, 1, 1);
            if (iFrom < aMin)
            {
                iFrom = aMin;
            }

            // Parameters are declared first and given values by name afterwards. Renaming one in
            // only one of the two groups would make the name indexer throw.
            aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.NVarChar);
            aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
            aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
            aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
            aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);
            aCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar);

            aCommand.Parameters["@org_id"].Value = iOrgId;
            aCommand.Parameters["@off_id"].Value = iOffIdFilter;
            aCommand.Parameters["@user_id"].Value = iUserId;
            aCommand.Parameters["@tfrom"].Value = iFrom;
            aCommand.Parameters["@tto"].Value = iTo;
            aCommand.Parameters["@ramz"].Value = Global.Abstract.Ramz.spRamz;

            try
            {
                aResults = Convert.ToDouble(aCommand.ExecuteScalar());


            }
            catch (Exception aErr)
            {
                iErr = aErr;
            }
            finally
            {
                // There is no reader here, so cleanup only disposes the command and closes the
                // connection, in that order.
                if (aCommand != null)
                {
                    aCommand.Dispose();
                }
                if (aConnection != null)
                {
                    aConnection.Close();
                    aConnection.Dispose();
                }
            }
            return aResults;
        }

        public static List<Abstract.Reports.ChairsideReportResult> ChairsideHistoryReport(
            Int32 iOrgId,
            String iOffIdFilter,
            Int32 iUserIdFilter,
            DateTime iFrom,
            DateTime iTo,
            String iActionTypes,
            out Exception iErr)
        {
            iErr = null;

            List<Abstract.Reports.ChairsideReportResult> aResults = new List<Abstract.Reports.ChairsideReportResult>();

            if (Global.Abstract.AppSettings.IsNetwork && Global.Abstract.AppSettings.IsServer)
            {
                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();
                SqlCommand aCommand = new SqlCommand("ClientHistoryReportGet", aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;


                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                if (iFrom < aMin)
                {
                    iFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                // @offices takes the office filter string, @actions the action type string, and
                // @user_id a single Int32 user.
                aCommand.Parameters.Add("@offices", System.Data.SqlDbType.NVarChar);
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                aCommand.Parameters.Add("@actions", System.Data.SqlDbType.NVarChar);
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);

                aCommand.Parameters["@org_id"].Value = iOrgId;
                aCommand.Parameters["@offices"].Value = iOffIdFilter;
                aCommand.Parameters["@user_id"].Value = iUserIdFilter;
                aCommand.Parameters["@actions"].Value = iActionTypes;
                aCommand.Parameters["@tfrom"].Value = iFrom;
                aCommand.Parameters["@tto"].Value = iTo;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            // Each row is read by the ChairsideReportResult constructor while the
                            // reader sits on it. Rows before a failure stay in the list.
                            Abstract.Reports.ChairsideReportResult aResult = new Abstract.Reports.ChairsideReportResult(aSqlDataReader);
                            aResults.Add(aResult);
                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;

        }

        /// <summary>
        /// Same conditions, parameters and cleanup as ChairsideHistoryReport, but it runs
        /// ReportChairsidePopularitybyCategory and builds a
        /// ChairsideReportHierarchyPresentationDetails from each row.
        /// </summary>
        public static List<Abstract.Reports.ChairsideReportHierarchyPresentationDetails> ChairsideReportPopularitybyCategory(
           Int32 iOrgId,
           String iOffIdFilter,
           Int32 iUserIdFilter,
           DateTime iFrom,
           DateTime iTo,
           String iActionTypes,
           out Exception iErr)
        {
            iErr = null;

            List<Abstract.Reports.ChairsideReportHierarchyPresentationDetails> aResults = new List<Abstract.Reports.ChairsideReportHierarchyPresentationDetails>();

            // As with the history report, this runs only on a networked server; otherwise the
            // empty list is returned untouched.
            if (Global.Abstract.AppSettings.IsNetwork && Global.Abstract.AppSettings.IsServer)
            {
                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();
                SqlCommand aCommand = new SqlCommand("ReportChairsidePopularitybyCategory", aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;


                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                if (iFrom < aMin)
                {
                    iFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                aCommand.Parameters.Add("@offices", System.Data.SqlDbType.NVarChar);
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                aCommand.Parameters.Add("@actions", System.Data.SqlDbType.NVarChar);
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);

                aCommand.Parameters["@org_id"].Value = iOrgId;
                aCommand.Parameters["@offices"].Value = iOffIdFilter;
                aCommand.Parameters["@user_id"].Value = iUserIdFilter;
                aCommand.Parameters["@actions"].Value = iActionTypes;
                aCommand.Parameters["@tfrom"].Value = iFrom;
                aCommand.Parameters["@tto"].Value = iTo;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            Abstract.Reports.ChairsideReportHierarchyPresentationDetails aResult = new Abstract.Reports.ChairsideReportHierarchyPresentationDetails(aSqlDataReader);
                            aResults.Add(aResult);
                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            return aResults;

        }

        public static List<Tuple<double, String>> CloudentReportGetProductionSubSubCodeGroups(
            Int32 iOrgId,
            String iOffIdFilter,
            Int32 iUserIdFilter,
            DateTime iFrom,
            DateTime iTo,
            Int32 iSubGroupId,
            out Exception iErr)
        {
            iErr = null;
            List<Tuple<double, String>> aResults = new List<Tuple<double, String>>();

            if (Global.Abstract.AppSettings.IsNetwork && Global.Abstract.AppSettings.IsServer)
            {
                SqlConnection aConnection = Global.DAO.ConnectionManager.SqlConnect();
                SqlCommand aCommand = new SqlCommand("ReportServiceSubSubCodeGroup", aConnection);
                aCommand.CommandType = System.Data.CommandType.StoredProcedure;


                SqlDataReader aSqlDataReader = null;

                //SQL server date time range is 1 Jan 1753 - 31 Dec 9999
                //datetime is accurate to 3.33 ms to the time precision shows is not actually the correct value
                DateTime aMin = new DateTime(1900, 1, 1);
                if (iFrom < aMin)
                {
                    iFrom = aMin;
                }

                aCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                aCommand.Parameters.Add("@off_id", System.Data.SqlDbType.NVarChar);
                aCommand.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                aCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
                aCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);
                aCommand.Parameters.Add("@main_sub_id", System.Data.SqlDbType.Int);

                aCommand.Parameters["@org_id"].Value = iOrgId;
                aCommand.Parameters["@off_id"].Value = iOffIdFilter;
                aCommand.Parameters["@user_id"].Value = iUserIdFilter;
                // Values are assigned by parameter name, so setting @main_sub_id before the dates
                // has no effect on binding.
                aCommand.Parameters["@main_sub_id"].Value = iSubGroupId;
                aCommand.Parameters["@tfrom"].Value = iFrom;
                aCommand.Parameters["@tto"].Value = iTo;

                try
                {
                    aSqlDataReader = aCommand.ExecuteReader();
                    if (aSqlDataReader.HasRows)
                    {
                        while (aSqlDataReader.Read())
                        {
                            Tuple<double, String> aResult = new Tuple<double, string>(Convert.ToDouble(aSqlDataReader["amount"]), Convert.ToString(aSqlDataReader["name"]));
                            aResults.Add(aResult);
                        }
                    }
                }
                catch (Exception aErr)
                {
                    iErr = aErr;
                }
                finally
                {
                    if (aSqlDataReader != null)
                    {
                        aSqlDataReader.Close();
                        aSqlDataReader.Dispose();
                    }
                    if (aCommand != null)
                    {
                        aCommand.Dispose();
                    }
                    if (aConnection != null)
                    {
                        aConnection.Close();
                        aConnection.Dispose();
                    }
                }
            }

            // Returns the list as filled, which is empty when the mode check failed or no rows
            // came back.
            return aResults;

        }





    }
}
