/*
 * Saves, reads, updates and deletes application log records, and turns exceptions into throttled
 * log entries. Each data method first checks AppSettings: a networked client that is not a server,
 * plus an enterprise relay server in the case of LogSave, forwards the call over the web API or
 * socket and parses the reply. Otherwise the method opens a SQL connection, runs a stored
 * procedure or parameterized text command, stores any execution exception in its out parameter,
 * and disposes the command and connection in finally. Write builds an XML payload and filters
 * repeated exception types through the shared static _exceptionList. It then saves through LogSave
 * or falls back to a file, and can raise the static ExceptionFatal or ExceptionCritical events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using BLUE.Global.Abstract;
using Newtonsoft.Json;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Security.Claims;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Web;
using System.Net.NetworkInformation;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// All members used for logging are static, so every caller in the process shares the throttle
    /// state and the events.
    /// </summary>
    public class LogDAO
    {
        /// <summary>
        /// Maps an exception type to the last time an entry of that type was accepted for logging.
        /// AddToDictionaryCheck reads and updates it, and Write uses it to drop repeats.
        /// </summary>
        public static Dictionary<Type, DateTime> _exceptionList = new Dictionary<Type, DateTime>();
        /// <summary>
        /// Throttle window in milliseconds. A repeated exception type is logged again only when
        /// more than this much time has passed since its last accepted entry.
        /// </summary>
        private static int _internal = 5000;

        /// <summary>
        /// Raised by ExceptionEncountered for ExternalException types other than SocketException.
        /// The sender argument is the exception itself.
        /// </summary>
        public static event EventHandler<ExceptionWarningEventArgs> ExceptionCritical;
        /// <summary>
        /// Raised by ExceptionEncountered for OutOfMemoryException. This is checked before the
        /// critical case, so a fatal exception never also raises ExceptionCritical.
        /// </summary>
        public static event EventHandler<ExceptionWarningEventArgs> ExceptionFatal;

        /// <summary>
        /// Wraps the log in a one-element array so that local callers and web API callers share the
        /// same argument shape.
        /// </summary>
        public static Log LogSave(Log iLog, out Exception iErr)
        {
            return LogSave(new object[] { iLog }, out iErr);
        }

        public static Log LogSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Log lRes = new Log();

            // On the remote path, the whole argument array is serialized and posted to the "DAO"
            // endpoint, and the reply is deserialized back into a Log.
            if ((AppSettings.IsNetwork && !AppSettings.IsServer) || AppSettings.IsEnterpriseRelayServer)
            {
                var jsonRequest = JsonConvert.SerializeObject(iArgs);
                jsonRequest = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), jsonRequest, MethodType.Post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonRequest))
                {
                    lRes = JsonConvert.DeserializeObject<Log>(jsonRequest);
                }
                return lRes;
            }

            // When the call arrives through the web API, the argument is a JSON object rather than
            // a Log, so it is deserialized before use.
            if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
            {
                lRes = JsonConvert.DeserializeObject<Log>(iArgs[0].ToString());
            }
            else
            {
                lRes = (Log)iArgs[0];
            }

            SqlConnection lSqlCon = ConnectionManager.SqlConnect();
            SqlCommand lSqlCmd = new SqlCommand("LogSave", lSqlCon);
            lSqlCmd.CommandType = CommandType.StoredProcedure;

            lSqlCmd.Parameters.Add("@cus_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@org_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@off_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@ter_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@srvr_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@typ", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@info", SqlDbType.NVarChar);
            lSqlCmd.Parameters.Add("@val", SqlDbType.NText);
            lSqlCmd.Parameters.Add("@status", SqlDbType.Int);

            lSqlCmd.Parameters["@cus_id"].Value = lRes.CusId;
            lSqlCmd.Parameters["@org_id"].Value = lRes.OrgId;
            lSqlCmd.Parameters["@off_id"].Value = lRes.OffId;
            lSqlCmd.Parameters["@ter_id"].Value = lRes.TerId;
            lSqlCmd.Parameters["@srvr_id"].Value = lRes.SrvrId;
            // The enum values are cast to short and then assigned to Int parameters, so only their
            // numeric value reaches the procedure.
            lSqlCmd.Parameters["@typ"].Value = (short)lRes.LogType;
            lSqlCmd.Parameters["@info"].Value = lRes.AdditionalInfo;
            lSqlCmd.Parameters["@val"].Value = lRes.Data;
            lSqlCmd.Parameters["@status"].Value = (short)lRes.Status;

            // @id is input/output: the current Id is sent in, and whatever value the procedure
            // writes back becomes the returned Log's Id.
            lSqlCmd.Parameters.Add("@id", SqlDbType.Int);
            lSqlCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            lSqlCmd.Parameters["@id"].Value = lRes.Id;

            try
            {
                lSqlCmd.ExecuteNonQuery();
                lRes.Id = Convert.ToInt32(lSqlCmd.Parameters["@id"].Value);
            }
            catch (Exception lErr)
            {
                // A null result is how Write detects a failed save and switches to the file
                // fallback.
                lRes = null;
                iErr = lErr;
            }
            finally
            {
                if (lSqlCmd != null)
                    lSqlCmd.Dispose();

                if (lSqlCon != null)
                {
                    lSqlCon.Close();
                    lSqlCon.Dispose();
                }
            }
            return lRes;
        }

        /// <summary>
        /// Returns an empty Log, not null, when no row matches or an error occurs, so callers must
        /// check err to tell these cases apart.
        /// </summary>
        public static Log LogGetById(int iLogId, out Exception err)
        {
            err = null;
            Log lRes = new Log();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Remote request: command "lg.gbi" with the id in attribute o. The XML reply is
                // parsed by the Log constructor.
                string lSend = "<r C='lg.gbi' o='" + iLogId.ToString() + "' />";
                SocketException lSocketErr = null;
                var xml = VSocketRef.SocketSend(lSend, out err, out lSocketErr);
                if (lSocketErr == null && err == null)
                {
                    lRes = new Log(xml, XmlStringTypes.XML);
                }
                return lRes;
            }

            SqlConnection lSqlCon = ConnectionManager.SqlConnect();
            SqlCommand lSqlCmd = new SqlCommand("SELECT * FROM Logs WHERE id = @id", lSqlCon);
            lSqlCmd.CommandType = CommandType.Text;
            lSqlCmd.Parameters.Add("@id", SqlDbType.Int).Value = iLogId;

            err = null;
            SqlDataReader lDataReader = null;
            try
            {
                lDataReader = lSqlCmd.ExecuteReader();
                // Only the first row is read, since ids are matched by equality.
                if (lDataReader.HasRows)
                {
                    lDataReader.Read();
                    lRes = new Log(lDataReader);
                }
            }
            catch (Exception lErr)
            {
                err = lErr;
            }
            finally
            {
                if (lDataReader != null)
                {
                    lDataReader.Close();
                    lDataReader.Dispose();
                }

                if (lSqlCmd != null)
                    lSqlCmd.Dispose();

                if (lSqlCon != null)
                {
                    lSqlCon.Close();
                    lSqlCon.Dispose();
                }
            }
            return lRes;
        }

        /// <summary>
        /// Returns every log matching the ids, time range, header/content filters, status and type.
        /// On error the list may be partly filled or empty, and ioErr holds the exception.
        /// </summary>
        public static List<Log> LogsGet(int iCusId, int iOrgId, int iOffId, int iTerId, int iSrvrId, DateTime iFrom, DateTime iTo, string iFilterHeader, string iFilterContent, StatusType iStatus, LogTypes iLogType, out Exception ioErr)
        {
            ioErr = null;
            List<Log> lRes = new List<Log>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var lSend = new StringBuilder();
                // The remote form packs nine values into attribute o in this fixed order. The
                // dates travel as DateTime.Ticks and the enums as ints, so the server must split
                // them in the same order.
                lSend.AppendFormat("<r C='lg.g' o='{0},{1},{2},{3},{4},{5},{6},{7},{8}' >", iCusId, iOrgId, iOffId, iTerId, iSrvrId, iFrom.Ticks, iTo.Ticks, (int)iStatus, (int)iLogType);
                // The two text filters go in child elements h and c rather than in the
                // comma-separated attribute.
                lSend.AppendFormat("<h>{0}</h><c>{1}</c>", iFilterHeader, iFilterContent);
                lSend.Append("</r>");

                SocketException lSocketErr = null;
                var xml = VSocketRef.SocketSend(lSend.ToString(), out ioErr, out lSocketErr);
                if (lSocketErr == null && ioErr == null)
                {
                    XmlDocument lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(xml);
                    // Each child of the reply's root element becomes one Log. An empty root yields
                    // an empty list.
                    foreach (XmlNode lXml in lXmlDoc.DocumentElement.ChildNodes)
                    {
                        lRes.Add(new Log(lXml, XmlStringTypes.XML));
                    }
                }
                return lRes;
            }

            string lSp = "LogsGet";
            SqlConnection lSqlCon = ConnectionManager.SqlConnect();
            SqlCommand lSqlCmd = new SqlCommand(lSp, lSqlCon);
            lSqlCmd.CommandType = CommandType.StoredProcedure;
            SqlDataReader lDataReader = null;

            lSqlCmd.Parameters.Add("@cus_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@org_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@off_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@ter_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@srvr_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
            lSqlCmd.Parameters.Add("@tto", SqlDbType.DateTime);
            lSqlCmd.Parameters.Add("@fHeader", SqlDbType.NVarChar);
            lSqlCmd.Parameters.Add("@fContent", SqlDbType.NVarChar);
            lSqlCmd.Parameters.Add("@status", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@logType", SqlDbType.Int);

            lSqlCmd.Parameters["@cus_id"].Value = iCusId;
            lSqlCmd.Parameters["@org_id"].Value = iOrgId;
            lSqlCmd.Parameters["@off_id"].Value = iOffId;
            lSqlCmd.Parameters["@ter_id"].Value = iTerId;
            lSqlCmd.Parameters["@srvr_id"].Value = iSrvrId;
            lSqlCmd.Parameters["@logType"].Value = (short)iLogType;
            lSqlCmd.Parameters["@status"].Value = (short)iStatus;
            lSqlCmd.Parameters["@tfrom"].Value = iFrom;
            lSqlCmd.Parameters["@tto"].Value = iTo;
            lSqlCmd.Parameters["@fHeader"].Value = iFilterHeader;
            lSqlCmd.Parameters["@fContent"].Value = iFilterContent;

            try
            {
                lDataReader = lSqlCmd.ExecuteReader();
                // The read loop adds one Log per row. When there are no rows, the list stays empty
                // and no error is set.
                if (lDataReader.HasRows)
                {
                    while (lDataReader.Read())
                    {
                        Log lLog = new Log(lDataReader);
                        lRes.Add(lLog);
                    }
                }
            }
            catch (Exception lErr)
            {
                ioErr = lErr;
            }
            finally
            {
                if (lDataReader != null)
                {
                    lDataReader.Close();
                    lDataReader.Dispose();
                }

                if (lSqlCmd != null)
                    lSqlCmd.Dispose();

                if (lSqlCon != null)
                {
                    lSqlCon.Close();
                    lSqlCon.Dispose();
                }
            }
            return lRes;
        }

        /// <summary>
        /// Returns true only when exactly one row was affected. Setting status Deleted removes the
        /// row instead of updating it.
        /// </summary>
        public static bool LogUpdateStatus(int iLogId, StatusType iNewStatus, out Exception ioErr)
        {
            bool lRes = false;
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var lSend = "<r C='lg.us' o='" + iLogId.ToString() + "," + ((short)iNewStatus).ToString() + "' />";
                SocketException lSocketErr = null;
                var xml = VSocketRef.SocketSend(lSend, out ioErr, out lSocketErr);
                if (lSocketErr == null && ioErr == null)
                {
                    // The remote side signals success with the exact reply "1". Any other text
                    // yields false.
                    lRes = xml == "1";
                }
                return lRes;
            }

            SqlConnection lSqlCon = ConnectionManager.SqlConnect();
            string lSp = "UPDATE Logs SET status = @status WHERE id = @id";
            // Deleted is handled as a physical delete, so that status value is never written to
            // the table.
            if (iNewStatus == StatusType.Deleted)
            {
                lSp = "DELETE FROM Logs WHERE id = @id";
            }
            SqlCommand lSqlCmd = new SqlCommand(lSp, lSqlCon);
            lSqlCmd.CommandType = CommandType.Text;
            lSqlCmd.Parameters.Add("@status", SqlDbType.SmallInt).Value = (short)iNewStatus;
            lSqlCmd.Parameters.Add("@id", SqlDbType.Int).Value = iLogId;

            try
            {
                // Compares the affected row count to 1. For example, a missing id gives 0 rows and
                // therefore false.
                lRes = lSqlCmd.ExecuteNonQuery() == 1;
            }
            catch (Exception lErr)
            {
                ioErr = lErr;
            }
            finally
            {
                if (lSqlCmd != null)
                    lSqlCmd.Dispose();

                if (lSqlCon != null)
                {
                    lSqlCon.Close();
                    lSqlCon.Dispose();
                }
            }
            return lRes;
        }

        public static int WebActivitySave(int iSourceId, string iIP, string iField1, string iField2, string iField3, out Exception ioErr)
        {
            SqlConnection lSqlCon = ConnectionManager.SqlConnect();
            SqlCommand lSqlCmd = new SqlCommand("WebActivitySave", lSqlCon);
            lSqlCmd.CommandType = CommandType.StoredProcedure;
            ioErr = null;
            int lRes = -1;

            lSqlCmd.Parameters.Add("@src_id", SqlDbType.Int);
            lSqlCmd.Parameters.Add("@ip", SqlDbType.NVarChar);
            lSqlCmd.Parameters.Add("@field_1", SqlDbType.NVarChar);
            lSqlCmd.Parameters.Add("@field_2", SqlDbType.NVarChar);
            lSqlCmd.Parameters.Add("@field_3", SqlDbType.NVarChar);

            lSqlCmd.Parameters["@src_id"].Value = iSourceId;
            lSqlCmd.Parameters["@ip"].Value = iIP;
            lSqlCmd.Parameters["@field_1"].Value = iField1;
            lSqlCmd.Parameters["@field_2"].Value = iField2;
            lSqlCmd.Parameters["@field_3"].Value = iField3;

            lSqlCmd.Parameters.Add("@id", SqlDbType.Int);
            lSqlCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            lSqlCmd.Parameters["@id"].Value = lRes;

            try
            {
                lSqlCmd.ExecuteNonQuery();
                lRes = Convert.ToInt32(lSqlCmd.Parameters["@id"].Value);
            }
            catch (Exception lErr)
            {
                ioErr = lErr;
            }
            finally
            {
                if (lSqlCmd != null)
                    lSqlCmd.Dispose();

                if (lSqlCon != null)
                {
                    lSqlCon.Close();
                    lSqlCon.Dispose();
                }
            }
            return lRes;

        }

        /// <summary>
        /// Returns true when an entry of this exception type should be logged now. The first
        /// occurrence of a type is recorded and accepted. A later one is accepted only after more
        /// than _internal ms, and acceptance refreshes the stored time. Example: accepted at t=0,
        /// rejected at t=3000 (time unchanged), accepted at t=6000 since 6000 &gt; 5000, and the
        /// stored time becomes 6000.
        /// </summary>
        private static bool AddToDictionaryCheck(Exception iErr)
        {
            if (!_exceptionList.ContainsKey(iErr.GetType()))
            {
                _exceptionList.Add(iErr.GetType(), DateTime.Now);
                return true;
            }
            else
            {
                DateTime lOldDateTime = _exceptionList[iErr.GetType()];
                DateTime lNewDateTime = DateTime.Now;

                TimeSpan lSpan = lNewDateTime - lOldDateTime;
                double lTest = lSpan.TotalMilliseconds;
                if (lTest > _internal)
                {
                    _exceptionList[iErr.GetType()] = lNewDateTime;
                    return true;
                }
            }
            return false;
        }
      
        /// <summary>
        /// Convenience overload that forwards with no extra text.
        /// </summary>
        public static void Write(string iSource, string iLogName, Exception e, EventLogEntryType EntryType = EventLogEntryType.Error, bool isFatal = true, IEnumerable<Claim> iClaims = null)
        {
            Write(iSource, iLogName, e, EntryType, null, isFatal, iClaims);
        }

        /// <summary>
        /// Builds an XML entry with environment attributes, the source, the exception text and
        /// type, and iExtra. Exceptions pass through the repeat filter first. The entry is then
        /// saved to the database, a file, or both, and fatal or critical events may be raised. Any
        /// failure inside is handled by falling back to a file, then to the event log.
        /// </summary>
        public static void Write(string iSource, string iLogName, Exception iErr, EventLogEntryType EntryType, string iExtra, bool isFatal = true, IEnumerable<Claim> iClaims = null)
        {
            bool lExceptionTest = false;

            StringBuilder lSb = new StringBuilder();

            // Seeded from a new GUID's hash so that separate calls are unlikely to produce the
            // same file-name number.
            Random lRandom = new Random(Guid.NewGuid().GetHashCode());

            Exception lErr = null;
            try
            {
                string lErrType = "";
                // The o attribute holds the server flag, relay flag, app version, terminal id and
                // network type in that order. Attribute t is the local time.
                lSb.Append("<l o='" + ((AppSettings.IsServer) ? "1" : "0") + "," + ((AppSettings.HasRelayServer) ? "1" : "0") + "," + AppSettings.AppVer.Version + "," + AppSettings.Terminal.Id + "," + ((int)AppSettings.NetworkType) + "' n='" + iLogName + "' t='" + DateTime.Now.ToString("MMM dd,yy hh:mm tt") + "' >");
                if (iErr != null)
                {
                    // HtmlEncode escapes characters such as < and & so the source, exception text
                    // and type do not break the XML.
                    lSb.Append("<src>" + HttpUtility.HtmlEncode(iSource) + "</src>");
                    lSb.Append("<str>" + HttpUtility.HtmlEncode(iErr.ToString()) + "</str>");
                    lErrType = "<t>" + HttpUtility.HtmlEncode(iErr.GetType().ToString()) + "</t>";
                    // Only entries that carry an exception are throttled. Entries without one are
                    // always processed.
                    lExceptionTest = AddToDictionaryCheck(iErr);
                }

                lSb.Append("<ext>" + iExtra + "</ext>");
                lSb.Append("</l>");

                Log lLog = new Log();

                lLog.CusId = -1;
                // Server ids above 9000 take the organization, office and terminal ids from the
                // caller's claims. A missing claim gives a null value, which Convert.ToInt32 turns
                // into 0.
                if (AppSettings.ServerId > 9000 && iClaims != null)
                {
                    lLog.OrgId = Convert.ToInt32(iClaims.Where(x => x.Type == "OrgId").FirstOrDefault()?.Value);

                    lLog.OffId = Convert.ToInt32(iClaims.Where(x => x.Type == "OffId").FirstOrDefault()?.Value);

                    lLog.TerId = Convert.ToInt32(iClaims.Where(x => x.Type == "TermianlId").FirstOrDefault()?.Value);
                }
                else
                {
                    lLog.OrgId = BLUE.Global.Abstract.AppSettings.Terminal.OrganizationId;
                    lLog.OffId = BLUE.Global.Abstract.AppSettings.Terminal.OfficeId;
                    lLog.TerId = BLUE.Global.Abstract.AppSettings.Terminal.Id;
                }

                lLog.SrvrId = AppSettings.ServerId;
                lLog.LogType = LogTypes.Error;
                lLog.AdditionalInfo = "<i><v>" + AppSettings.AppVer.Version + "</v>" + lErrType + "</i>";
                // Overrides the Error value set just above: Information entries become Transaction
                // logs, and every other entry type becomes Error.
                lLog.LogType = (EntryType == EventLogEntryType.Information) ? LogTypes.Transaction : LogTypes.Error;
                lLog.Data = lSb.ToString();

                // A throttled repeat skips everything below, including the database save, the file
                // write and the events.
                if (iErr == null || lExceptionTest)
                {
                    bool lCanTxLog = false;
                    // A server always saves. A terminal flagged CanTxLog asks TerminalDAO for
                    // permission each time, and a refusal clears the flag so later calls skip both
                    // the check and the save.
                    if (AppSettings.IsServer || AppSettings.Terminal.CanTxLog)
                    {
                        if (!AppSettings.IsServer)
                        {
                            lCanTxLog = TerminalDAO.CanTxLog(AppSettings.Terminal.Id, out lErr);

                        }

                        if (AppSettings.IsServer || lCanTxLog)
                        {
                            lLog = LogDAO.LogSave(lLog, out lErr);
                        }
                        else
                        {
                            BLUE.Global.Abstract.AppSettings.Terminal.CanTxLog = false;
                        }
                    }
                    // The file copy is written on servers even after a successful save, and on
                    // terminals when logging is disabled, the save returned null, or either call
                    // reported an error.
                    if (!AppSettings.Terminal.CanTxLog || AppSettings.IsServer || lLog == null || lErr != null)
                    {
                        // The file name is log_ followed by a random number from 100 to 4999, then
                        // the current ticks, with extension .xml. For example:
                        // log_1234_638000000000000000.xml.
                        File.WriteAllText(BLUE.Global.Abstract.FilePaths.LogDir + "log_" + lRandom.Next(100, 5000).ToString() + "_" + DateTime.Now.Ticks.ToString() + ".xml", lSb.ToString());
                    }
                    // When iErr is null, both IsFatal and IsCritical return false, so no event is
                    // raised.
                    if (isFatal)
                    {
                        ExceptionEncountered(iErr);
                    }

                }
            }
            catch (Exception)
            {
                // If anything above throws, the XML built so far is written to a file. If that
                // write also fails, the exception goes to the Windows event log. In both cases the
                // events are checked in finally whatever the value of isFatal.
                try
                {
                    try
                    {
                        File.WriteAllText(BLUE.Global.Abstract.FilePaths.LogDir + "log_" + lRandom.Next(100, 5000).ToString() + "_" + DateTime.Now.Ticks.ToString() + ".xml", lSb.ToString());
                    }
                    catch (Exception)
                    {
                        BLUE.Global.Abstract.Logger.WriteToEventLog("BLUE", "Logger", iErr, EventLogEntryType.Error);
                    }
                }
                finally
                {
                    ExceptionEncountered(iErr);
                }
            }
        }

        /// <summary>
        /// The sender passed to each handler is the exception itself, and the args carry no
        /// details.
        /// </summary>
        private static void ExceptionEncountered(Exception iException)
        {
            if (IsFatal(iException))
            {
                if (ExceptionFatal != null)
                {
                    ExceptionFatal(iException, new ExceptionWarningEventArgs());
                }
            }
            else if (IsCritical(iException))
            {
                if (ExceptionCritical != null)
                {
                    ExceptionCritical(iException, new ExceptionWarningEventArgs());
                }
            }
        }

        /// <summary>
        /// Only OutOfMemoryException counts as fatal.
        /// </summary>
        private static bool IsFatal(Exception iException)
        {
            if (iException is OutOfMemoryException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// SocketException is excluded because it derives from ExternalException through
        /// Win32Exception, so ordinary network failures do not raise ExceptionCritical.
        /// </summary>
        private static bool IsCritical(Exception iException)
        {
            if (iException is System.Runtime.InteropServices.ExternalException && !(iException is SocketException))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Instances hold no state, so the constructor does nothing and every operation is static.
        /// </summary>
        public LogDAO()
        {

        }
        
    }

    /// <summary>
    /// Event data for the warnings. LogDAO creates it without setting ExceptionType, so handlers
    /// see its default value.
    /// </summary>
    public class ExceptionWarningEventArgs : EventArgs
    {
        public EventLogEntryType ExceptionType { get; set; }

        public ExceptionWarningEventArgs()
            : base()
        {

        }
    }
}
