/*
 * Reads and edits a client's history timeline in SQL Server. It lists entries and their dates,
 * finds the time span, changes an entry's status, note type or time, records and reads revision
 * rows, and sets a client's group. Most public operations come in pairs: a typed overload packs
 * its arguments into a positional object array, and an object[] overload does the work, so the
 * same array can be sent over the wire with DateTime values carried as ticks. When AppSettings
 * marks the process as a networked non-server client, the object[] overload sends the array to the
 * server, as JSON through GenericWebApi or, for the range query, as an XML socket message, and
 * decodes the reply. Otherwise it runs the SQL itself, and each call creates and disposes its own
 * connection, command and reader. Status and note-type changes first update the owning record,
 * then append a cHistoryRevs row through HistoryRevRecord.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Xml;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
        /// <summary>
        /// Runs ClientHistoryGet_220221 directly against the database and turns each returned row
        /// into a HistoryItem. iArgs is positional: client id, two action values, from and to as
        /// ticks, filter text, user id, an index time as ticks, and an optional ninth office id.
        /// The arguments are converted before the try block, so a short array or an unconvertible
        /// value throws to the caller instead of landing in iErr.
        /// </summary>
        private static List<HistoryItem> ClientHistoryGetQuick(object[] iArgs, out Exception iErr)
        {
            var clientId = Convert.ToInt32(iArgs[0]);
            var actionTypes = Convert.ToInt32(iArgs[1]);
            var preferAction = Convert.ToInt32(iArgs[2]);
            var timeFrom = new DateTime(Convert.ToInt64(iArgs[3]));
            var timeTo = new DateTime(Convert.ToInt64(iArgs[4]));
            var filter = (string)iArgs[5];
            var userId = Convert.ToInt32(iArgs[6]);
            var idxTime = Convert.ToInt64(iArgs[7]);
            // An eight-element array is accepted, and off_id then goes to the procedure as -1.
            var offId = iArgs.Length > 8 ? Convert.ToInt32(iArgs[8]) : -1;

            // The connection is created outside the try, so a failure to connect throws rather
            // than being reported through iErr.
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("ClientHistoryGet_220221", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            List<HistoryItem> response = new List<HistoryItem>();
            SqlDataReader rdr = null;
            iErr = null;

            // Zero ticks give year 1, which the SQL DateTime type cannot hold because its range
            // starts in 1753. Clamping to 1900-01-01 keeps open-ended queries valid. For example,
            // a timeFrom passed as 0 ticks is sent as 1900-01-01 00:00.
            DateTime minDate = new DateTime(1900, 1, 1);
            DateTime timeIdx = new DateTime(idxTime);

            if (timeFrom < minDate)
                timeFrom = minDate;
            // The upper bound is capped at the current local time, so entries stamped later than
            // the moment of the call fall outside the requested range.
            if (timeTo > DateTime.Now)
                timeTo = DateTime.Now;
            // The index time gets the same floor, so an idxTime of 0 is sent as 1900-01-01.
            if (timeIdx < minDate)
                timeIdx = minDate;

            cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = clientId;
            cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = timeFrom;
            cmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = timeTo;
            cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = filter;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;
            cmd.Parameters.Add("@timeIdx", SqlDbType.DateTime).Value = timeIdx;
            cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = offId;

            try
            {
                rdr = cmd.ExecuteReader();
                // With no rows the method returns an empty list, not null. If reading fails
                // partway, the list keeps the rows read before the exception and iErr is set.
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        HistoryItem item = new HistoryItem(rdr);
                        response.Add(item);
                    }
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                // Reader, command and connection are released in that order whether or not the
                // query threw. The other methods here follow the same pattern.
                if (null != rdr)
                {
                    rdr.Close();
                    rdr.Dispose();
                }

                if (null != cmd)
                    cmd.Dispose();

                if (null != conn)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return response;
        }

        /// <summary>
        /// Returns a client's first and last history timestamps as a two-element array, with index
        /// 0 the earliest and index 1 the latest. Networked clients ask the server with a short XML
        /// message over VSocket. The server or a standalone install queries cClientHistory
        /// directly.
        /// </summary>
        public static DateTime[] ClientHistoryGetRange(int ClientId, out Exception iErr)
        {
            DateTime[] retObj = new DateTime[2];
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The request element carries a command code and the client id as attribute o. The
                // reply is read for tick counts in attributes a and b.
                string xmlMsg = "<r C='c.hgr' o='" + ClientId.ToString() + "' />";
                string xmlResponse = VSocket.VSocketRef.SocketSend(xmlMsg, ref iErr);
                xmlMsg = null;
                if ((null != xmlResponse) && (iErr == null))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(xmlResponse);

                    // If SocketSend reports an error or returns null, both slots stay at
                    // DateTime.MinValue. A missing attribute leaves its slot at that default, and
                    // text that fails long.TryParse sets t to 0, which gives the same value.
                    // LoadXml runs outside any try, so a malformed reply throws to the caller.
                    long t;
                    if (xmlDocument.DocumentElement.Attributes["a"] != null)
                    {
                        long.TryParse(xmlDocument.DocumentElement.Attributes["a"].Value, out t);
                        retObj[0] = new DateTime(t);
                    }

                    if (xmlDocument.DocumentElement.Attributes["b"] != null)
                    {
                        long.TryParse(xmlDocument.DocumentElement.Attributes["b"].Value, out t);
                        retObj[1] = new DateTime(t);
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // MIN and MAX over no matching rows still return one row of NULLs. That is why the
                // DBNull checks below, not HasRows, handle a client with no history.
                string cmdtxt = "SELECT MIN(timeStamp) AS firstEntry, MAX(timeStamp) AS lastEntry FROM  cClientHistory WHERE client_id = @client_id";
                SqlCommand cmd = new SqlCommand(cmdtxt, conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = ClientId;

                SqlDataReader rdr = null;

                try
                {
                    rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        // A client with no history gets January 1 of the previous year as the
                        // start and the current local time as the end. For example, a call made
                        // during year Y yields January 1 of year Y-1.
                        retObj[0] = rdr["firstEntry"] == DBNull.Value ? (new DateTime(DateTime.Now.Year - 1, 1, 1)) : (DateTime)rdr["firstEntry"];
                        retObj[1] = rdr["lastEntry"] == DBNull.Value ? (DateTime.Now) : (DateTime)rdr["lastEntry"];
                    }
                }
                catch (Exception x)
                {
                    // A failure here is also written to the error log before being returned in
                    // iErr, which the other queries in this file do not do.
                    iErr = x;
                    BLUE.Global.DAO.LogDAO.Write("ClientDAO.ClientHistoryGetRange", "BLUE", x, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (null != rdr)
                    {
                        rdr.Close();
                        rdr.Dispose();
                    }
                    if (null != cmd)
                        cmd.Dispose();

                    if (null != conn)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return retObj;
        }

        /// <summary>
        /// Packs the client id, the range as ticks and the office id into the positional array that
        /// the object[] overload reads.
        /// </summary>
        public static List<DateTime> ClientHistoryGetDates(int iClientId, DateTime iFrom, DateTime iTo, int iOffId, out Exception iErr)
        {
            return ClientHistoryGetDates(new object[] { iClientId, iFrom.Ticks, iTo.Ticks, iOffId }, out iErr);
        }

        /// <summary>
        /// Returns the hist_date values that ClientHistoryGetDates_220221 produces for a client and
        /// time range, in the order the procedure returns them. Networked clients send the argument
        /// array as JSON in a GET web API call. An error or a blank reply leaves the list empty.
        /// </summary>
        public static List<DateTime> ClientHistoryGetDates(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<DateTime> dates = new List<DateTime>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string response = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                response = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientHistoryGetDates"), response, MethodType.Get, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(response))
                {
                    dates = JsonConvert.DeserializeObject<List<DateTime>>(response);
                }
            }
            else
            {
                var clientId = Convert.ToInt32(iArgs[0]);
                // As in ClientHistoryGetQuick, the lower bound is raised to 1900-01-01, since the
                // SQL DateTime parameter cannot hold year 1.
                var timeFrom = new DateTime(Convert.ToInt64(iArgs[1]));
                if (timeFrom < new DateTime(1900, 1, 1))
                    timeFrom = new DateTime(1900, 1, 1);
                // timeTo is passed through as given, without the cap at the current time that
                // ClientHistoryGetQuick applies.
                var timeTo = new DateTime(Convert.ToInt64(iArgs[2]));
                // A three-element array is accepted, and off_id is then sent as -1.
                var offId = iArgs.Length > 3 ? Convert.ToInt32(iArgs[3]) : -1;

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("ClientHistoryGetDates_220221", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader rdr = null;

                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = clientId;
                cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = timeFrom;
                cmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = timeTo;
                cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = offId;

                try
                {
                    rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            // A value that cannot be converted throws and ends the loop. The dates
                            // read so far are kept and iErr is set.
                            dates.Add(Convert.ToDateTime(rdr["hist_date"]));
                        }
                    }
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (null != rdr)
                    {
                        rdr.Close();
                        rdr.Dispose();
                    }

                    if (null != cmd)
                        cmd.Dispose();

                    if (null != conn)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return dates;
        }

        /// <summary>
        /// Decides whether an entry of the given action type may be crossed out or restored. Keep
        /// the list in step with the switch in ClientHistoryUpdateStatus. Every type listed here
        /// has a case there, but FaxSent passes this check while its case in that switch reports
        /// false.
        /// </summary>
        public static bool ClientHistoryCanCrossout(ActionTypes iActionType)
        {
            var retVal = false;

            if ((iActionType == ActionTypes.ItemCreate) || (iActionType == ActionTypes.ItemCreate1) || (iActionType == ActionTypes.ClientRecord) ||
                (iActionType == ActionTypes.Printed) || (iActionType == ActionTypes.Mailed) || (iActionType == ActionTypes.Email) || (iActionType == ActionTypes.EmailCancelled) ||
                (iActionType == ActionTypes.PaymentProcessed) || (iActionType == ActionTypes.EOB) ||
                (iActionType == ActionTypes.IPPreOpNote) || (iActionType == ActionTypes.IPPreOpComplete) ||
                (iActionType == ActionTypes.IPCheckOutNote) || (iActionType == ActionTypes.IPCheckOutComplete) ||
                (iActionType == ActionTypes.ClinicalNote) || (iActionType == ActionTypes.ClinicalNoteComplete) || (iActionType == ActionTypes.FaxSent) ||
                (iActionType == ActionTypes.NextAppointmentCompleted) ||
                (iActionType == ActionTypes.BrochureSent) || (iActionType == ActionTypes.FormPageCompleted) || (iActionType == ActionTypes.FormCompleted) || iActionType == ActionTypes.PostOpProve || iActionType == ActionTypes.PostOpDisprove
                || iActionType == ActionTypes.PreOpProve || iActionType == ActionTypes.PreOpDisprove || (iActionType == ActionTypes.FillingNote) || (iActionType == ActionTypes.FillingNoteComplete) ||
                 ActionTypes.SMSSent == iActionType || ActionTypes.SMSSentCancelled == iActionType ||
                 ActionTypes.PaymentPendingProcessing == iActionType ||
                 ActionTypes.EOP == iActionType ||
                 ActionTypes.TransactionAuthorized == iActionType || ActionTypes.TransactionCaptured == iActionType)
                retVal = true;
            else
                retVal = false;

            return retVal;
        }

        /// <summary>
        /// Packs the arguments in the order the object[] overload reads them. The enums are boxed
        /// as enum values and converted back with Convert.ToInt16.
        /// </summary>
        public static bool ClientHistoryUpdateStatus(long iHistId, int iUserId, int iItemId, ActionTypes iActionType, StatusType iNewStatus, int iOrgId, out Exception iErr)
        {
            return ClientHistoryUpdateStatus(new object[] { iHistId, iUserId, iItemId, iActionType, iNewStatus, iOrgId }, out iErr);
        }

        /// <summary>
        /// Changes the status of the record behind a history entry, then logs the change as a
        /// revision. iArgs holds the history id, user id, owning item id, action type, new status,
        /// and an optional org id that defaults to -1.
        /// </summary>
        public static bool ClientHistoryUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            var retVal = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // If it's not the server, forward the request to the server.
                string response = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                response = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientHistoryUpdateStatus"), response, MethodType.Post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(response))
                {
                    retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response);
                }
            }
            else
            {
                var orgId = -1;
                var histId = Convert.ToInt64(iArgs[0]);
                var userId = Convert.ToInt32(iArgs[1]);
                var itemId = Convert.ToInt32(iArgs[2]);
                // Convert.ToInt16 accepts both the boxed enum from the typed overload and the
                // integer that JSON deserialization produces on the server. Both paths therefore
                // reach the same switch.
                var actionType = (ActionTypes)Convert.ToInt16(iArgs[3]);
                var statusType = (StatusType)Convert.ToInt16(iArgs[4]);
                if (iArgs.Length > 5)
                    orgId = Convert.ToInt32(iArgs[5]);

                // The action type selects which table owns the item, and itemId is that table's
                // key. Only the form path also passes orgId and userId. Item-creation and
                // client-record entries have no owning status to change, so they report success
                // and go straight to the revision row.
                switch (actionType)
                {
                    case ActionTypes.PostOpProve:
                    case ActionTypes.PostOpDisprove:
                        retVal = BLUE.DB.Briefcase.AnestheticsDAO.AnestheticsUpdateStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.FillingNote:
                    case ActionTypes.FillingNoteComplete:
                        retVal = BLUE.DB.Briefcase.FillingDAO.FillingUpdateStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.NextAppointmentCompleted:
                        retVal = BLUE.DB.Schedule.ScheduleDAO.NextAppointmentChangeStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.ClinicalNote:
                    case ActionTypes.ClinicalNoteComplete:
                    case ActionTypes.PaymentProcessed:
                    case ActionTypes.PaymentPendingProcessing:
                    case ActionTypes.IPPreOpNote:
                    case ActionTypes.IPPreOpComplete:
                    case ActionTypes.IPCheckOutNote:
                    case ActionTypes.IPCheckOutComplete:
                    case ActionTypes.EOB:
                    case ActionTypes.EOP:
                        retVal = NoteUpdateStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.SMSSent:
                    case ActionTypes.SMSSentCancelled:
                        retVal = AlertUpdateStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.Printed:
                    case ActionTypes.Mailed:
                    case ActionTypes.BrochureSent:
                    case ActionTypes.TransactionAuthorized:
                    case ActionTypes.TransactionCaptured:
                        retVal = BLUE.DB.Briefcase.ClientImageDAO.ClientImageUpdateStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.Email:
                    case ActionTypes.EmailCancelled:
                        retVal = BLUE.DB.Briefcase.LayoutDAO.LayoutUpdateStatus(itemId, statusType, out iErr);
                        break;
                    case ActionTypes.FormPageCompleted:
                    case ActionTypes.FormCompleted:
                    case ActionTypes.PreOpProve:
                    case ActionTypes.PreOpDisprove:
                        retVal = BLUE.DB.Briefcase.FormDAO.CompletedFormUpdateStatus(itemId, orgId, userId, statusType, out iErr);
                        break;
                    case ActionTypes.FaxSent:
                        retVal = false; // Not Reverse-able.
                        break;
                    case ActionTypes.ItemCreate:
                    case ActionTypes.ItemCreate1:
                    case ActionTypes.ClientRecord:
                        retVal = true;
                        break;
                    // Any type without a case, such as a newly added ActionTypes value, reports
                    // false and records no revision.
                    default:
                        retVal = false;
                        break;
                }

                // Only a successful status change on the owning record gets a revision row; a
                // failed or unsupported type leaves the history unchanged, so no Crossed_Out or
                // Uncrossed_Out appears without a real change.
                if (retVal)
                {
                    // Any status other than Cancelled is logged as Uncrossed_Out, so a new StatusType
                    // value reaching here would be recorded as a restore.
                    retVal = HistoryRevRecord(histId, userId, statusType == StatusType.Cancelled ? HistRevActionTypes.Crossed_Out : HistRevActionTypes.Uncrossed_Out, out iErr);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Packs the arguments for the object[] overload, with the note type carried as its enum
        /// value.
        /// </summary>
        public static bool ClientHistoryUpdateNoteType(long iHistId, int iUserId, int iItemId, NoteTypes iNoteType, out Exception iErr)
        {
            return ClientHistoryUpdateNoteType(new object[] { iHistId, iUserId, iItemId, iNoteType }, out iErr);
        }

        /// <summary>
        /// Changes a note's type and moves its history entry to the matching action. On the server
        /// the steps run in order: NoteUpdateType on the note, then ClientHistoryUpdateAction on
        /// the entry, then a Note_Type_Changed revision. The later two steps run only if the note
        /// update succeeded.
        /// </summary>
        public static bool ClientHistoryUpdateNoteType(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            var retVal = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // If it's not the server, forward the request to the server.
                string response = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                response = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientHistoryUpdateNoteType"), response, MethodType.Post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(response))
                {
                    retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response);
                }
            }
            else
            {
                var histId = Convert.ToInt64(iArgs[0]);
                var userId = Convert.ToInt32(iArgs[1]);
                var itemId = Convert.ToInt32(iArgs[2]);
                var noteType = (NoteTypes)Convert.ToInt16(iArgs[3]);

                retVal = NoteUpdateType(itemId, noteType, out iErr);
                if (retVal)
                {
                    // The mapping picks actions that ClientHistoryUpdateStatus routes to
                    // NoteUpdateStatus, so the retyped entry can still be crossed out. For
                    // example, NoteTypes.IPSurgical becomes IPCheckOutNote, and any unlisted note
                    // type becomes ClinicalNote.
                    var atype = ActionTypes.ClinicalNote;
                    switch (noteType)
                    {
                        case NoteTypes.Payment:
                            atype = ActionTypes.PaymentProcessed;
                            break;
                        case NoteTypes.IPPreOp:
                            atype = ActionTypes.IPPreOpNote;
                            break;
                        case NoteTypes.IPCheckOut:
                        case NoteTypes.IPSurgical:
                            atype = ActionTypes.IPCheckOutNote;
                            break;
                        case NoteTypes.EOBNote:
                            atype = ActionTypes.EOB;
                            break;
                        default:
                            atype = ActionTypes.ClinicalNote;
                            break;
                    }
                    retVal = ClientHistoryUpdateAction(histId, atype, out iErr);
                    // retVal and iErr end up holding the outcome of the revision insert, so the
                    // caller's result reflects that step rather than the action update.
                    retVal = HistoryRevRecord(histId, userId, HistRevActionTypes.Note_Type_Changed, out iErr);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sends the new time as ticks. Passing DateTime.MinValue becomes 0 ticks, which the
        /// object[] overload turns into a NULL parameter.
        /// </summary>
        public static bool ClientHistoryUpdateTime(long iHistId, int iUserId, DateTime iNewTime, out Exception iErr)
        {
            return ClientHistoryUpdateTime(new object[] { iHistId, iUserId, iNewTime.Ticks }, out iErr);
        }

        /// <summary>
        /// Sets a history entry's timestamp through ClientHistoryUpdTime. A result of true means
        /// the procedure ran without an exception. Rows affected are not checked, so an unknown
        /// hist_id still returns true.
        /// </summary>
        public static bool ClientHistoryUpdateTime(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // If it's not the server, forward the request to the server.
                string response = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                response = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientHistoryUpdateTime"), response, MethodType.Post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(response))
                {
                    retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response);
                }
            }
            else
            {
                var histId = Convert.ToInt64(iArgs[0]);
                var userId = Convert.ToInt32(iArgs[1]);
                var newTime = new DateTime(Convert.ToInt64(iArgs[2]));

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand cmd = new SqlCommand("ClientHistoryUpdTime", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@hist_id", SqlDbType.BigInt).Value = histId;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;
                cmd.Parameters.Add("@new_time", SqlDbType.DateTime);
                // DateTime.MinValue is sent as SQL NULL instead of a year-1 date, which the
                // DateTime parameter cannot hold.
                if (newTime == DateTime.MinValue)
                    cmd.Parameters["@new_time"].Value = DBNull.Value;
                else
                    cmd.Parameters["@new_time"].Value = newTime;
                try
                {
                    cmd.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (null != cmd)
                        cmd.Dispose();

                    if (null != conn)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Rewrites tAction_id on one history row. It has no network branch and is called from the
        /// server path of ClientHistoryUpdateNoteType. As with the other updates, true means the
        /// statement ran, not that a row matched.
        /// </summary>
        private static bool ClientHistoryUpdateAction(long iHistId, ActionTypes iActionType, out Exception iErr)
        {
            iErr = null;
            bool retVal = false;

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE cClientHistory SET tAction_id = @action_id WHERE id = @hist_id", conn);
            cmd.CommandType = CommandType.Text;
            // The enum is stored as its smallint value, so every ActionTypes value used here must
            // fit in a short.
            cmd.Parameters.Add("@action_id", SqlDbType.SmallInt).Value = (short)iActionType;
            cmd.Parameters.Add("@hist_id", SqlDbType.BigInt).Value = iHistId;
            try
            {
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (null != cmd)
                    cmd.Dispose();

                if (null != conn)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Finds the history entry for a given client, action type and referenced record id in
        /// _table1_id, querying locally with no network branch. It returns 0 when nothing matches.
        /// If several rows match, only the first one read is used, in whatever order the server
        /// returns them.
        /// </summary>
        public static int HistoryItemGetId(int iClientId, ActionTypes iAction, int iRefId, out Exception iErr)
        {
            iErr = null;
            int retVal = 0;
            SqlConnection conn = ConnectionManager.SqlConnect();
            string cmdtxt = "SELECT id FROM cClientHistory WHERE client_id = @client_id AND tAction_id = @action_id AND _table1_id = @ref_id";
            SqlCommand cmd = new SqlCommand(cmdtxt, conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
            cmd.Parameters.Add("@action_id", SqlDbType.SmallInt).Value = (short)iAction;
            cmd.Parameters.Add("@ref_id", SqlDbType.Int).Value = iRefId;

            SqlDataReader rdr = null;

            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    // The id is read through its text form, so a value outside the Int32 range
                    // leaves retVal at 0 rather than throwing.
                    Int32.TryParse(rdr["id"].ToString(), out retVal);
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (null != rdr)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (null != cmd)
                    cmd.Dispose();

                if (null != conn)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Appends one row to cHistoryRevs recording which user applied which revision action to a
        /// history entry; no time value is supplied here. Callers assign its result to their own
        /// return value. A failed insert therefore makes the whole operation report false even
        /// though the earlier change was already committed.
        /// </summary>
        private static bool HistoryRevRecord(long iHistId, int iUserId, HistRevActionTypes iRev, out Exception iErr)
        {
            iErr = null;
            bool retVal = false;
            SqlConnection conn = ConnectionManager.SqlConnect();
            string cmdtxt = "INSERT INTO cHistoryRevs (hist_id, user_id, revAction) " +
                " VALUES (@hist_id, @user_id, @rev_action)";
            SqlCommand cmd = new SqlCommand(cmdtxt, conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@hist_id", SqlDbType.BigInt).Value = iHistId;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = iUserId;
            cmd.Parameters.Add("@rev_action", SqlDbType.SmallInt).Value = (short)iRev;
            try
            {
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (null != cmd)
                    cmd.Dispose();

                if (null != conn)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the newest revision of a history entry, or null when there is none, querying
        /// locally with no network branch. The INNER JOIN leaves out revisions whose user_id has no
        /// Users row. user_name is built as the title id, first name and last name joined by '|'.
        /// </summary>
        public static HistoryRev HistoryRevGetLast(long iHistId, out Exception iErr)
        {
            iErr = null;
            HistoryRev retVal = null;
            SqlConnection conn = ConnectionManager.SqlConnect();
            // TOP(1) with ORDER BY ttimestamp DESC picks the latest revision. Two revisions
            // sharing a timestamp may come back in either order.
            string cmdtxt = "SELECT TOP(1) a.*, " +
                " CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName user_name " +
                " FROM cHistoryRevs a " +
                " INNER JOIN Users c on a.user_id = c.id " +
                " WHERE a.hist_id = @hist_id ORDER BY ttimestamp DESC";
            SqlCommand cmd = new SqlCommand(cmdtxt, conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@hist_id", SqlDbType.BigInt).Value = iHistId;

            SqlDataReader rdr = null;

            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    retVal = new HistoryRev(rdr);
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (null != rdr)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (null != cmd)
                    cmd.Dispose();

                if (null != conn)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Wraps the history id in the one-element array that the object[] overload reads.
        /// </summary>
        public static List<HistoryRev> HistoryRevGet(long iHistId, out Exception iErr)
        {
            return HistoryRevGet(new object[] { iHistId }, out iErr);
        }

        /// <summary>
        /// Returns every revision of a history entry, oldest first, using the same join and
        /// user_name format as HistoryRevGetLast. Networked clients forward the request as a GET
        /// web API call. An error or a blank reply yields an empty list.
        /// </summary>
        public static List<HistoryRev> HistoryRevGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            var retVal = new List<HistoryRev>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string response = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                response = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("HistoryRevGet"), response, MethodType.Get, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(response))
                {
                    retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistoryRev>>(response);
                }
            }
            else
            {
                var histId = Convert.ToInt64(iArgs[0]);
                SqlConnection conn = ConnectionManager.SqlConnect();
                string cmdtxt = "SELECT a.*, " +
                    " CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName user_name " +
                    " FROM cHistoryRevs a " +
                    " INNER JOIN Users c on a.user_id = c.id " +
                    " WHERE a.hist_id = @hist_id ORDER BY ttimestamp ASC";
                SqlCommand cmd = new SqlCommand(cmdtxt, conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@hist_id", SqlDbType.BigInt).Value = histId;

                SqlDataReader rdr = null;

                try
                {
                    rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            HistoryRev item = new HistoryRev(rdr);
                            retVal.Add(item);
                        }
                    }
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (null != rdr)
                    {
                        rdr.Close();
                        rdr.Dispose();
                    }
                    if (null != cmd)
                        cmd.Dispose();

                    if (null != conn)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Packs the client id and then the group id for the object[] overload.
        /// </summary>
        public static bool ClientSetClientGroup(int iClientId, int iClientGroupId, out Exception iErr)
        {
            return ClientSetClientGroup(new object[] { iClientId, iClientGroupId }, out iErr);
        }

        /// <summary>
        /// Assigns a client to a client group through the ClientSetGroup procedure, forwarding to
        /// the server when running as a networked client. A result of true means the procedure
        /// completed without an exception.
        /// </summary>
        public static bool ClientSetClientGroup(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // If it's not the server, forward the request to the server.
                string response = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                response = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientSetClientGroup"), response, MethodType.Post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(response))
                {
                    retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response);
                }
            }
            else
            {
                var clientId = Convert.ToInt32(iArgs[0]);
                var clientGroupId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand cmd = new SqlCommand("ClientSetGroup", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = clientId;
                cmd.Parameters.Add("@group_id", SqlDbType.Int).Value = clientGroupId;
                try
                {
                    cmd.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (null != cmd)
                        cmd.Dispose();

                    if (null != conn)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return retVal;
        }

        #region GetClients By Client Group
        /// <summary>
        /// Packs the group id and then the org id into an argument array and returns the result of
        /// the object[] overload.
        /// </summary>
        public static List<Client> ClientsGetByGrpId(int iClientGroupId, int iOrgId, out Exception iErr)
        {
            return ClientsGetByGrpId(new object[] { iClientGroupId, iOrgId }, out iErr);
        }
        #endregion
    }
}
