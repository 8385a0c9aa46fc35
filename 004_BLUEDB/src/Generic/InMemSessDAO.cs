/*
 * Keeps per-user pending items in the uInMemSessions table and turns them into saved domain
 * records. Every public method has two paths: when AppSettings.IsNetwork is set and
 * AppSettings.IsServer is not, the request goes to a server, either as an XML command over
 * VSocket.VSocketRef.SocketSend or as JSON through GenericWebApi.SendWebApiRequest; otherwise it
 * runs directly against SQL Server through a connection from ConnectionManager.SqlConnect.
 * ProcessInSessionItems reads a client's active items with InMemSessGet and saves each one as a
 * note, anesthetic, filling or next appointment plus appointment. It then marks each saved item
 * SL_Processed with UpdateStatus and moves it to the new user and client with
 * UpdateUserIdClientId. The SQL paths open and dispose their own connection per call and catch
 * exceptions into an out parameter instead of throwing them; the only shared state is the
 * AppSettings flags.
 */
using BLUE.Abstract.Generic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using BLUE.Global.DAO;
using BLUE.Global.Abstract;
using BLUE.Abstract;
using System.Data.SqlClient;
using BLUE.DB.Briefcase;
using System.Web;
using BLUE.Global.Tools;
using BLUE.Abstract.Schedule;
using BLUE.DB.Schedule;
using Newtonsoft.Json;

namespace BLUE.DB.Generic
{
    public static class InMemSessDAO
    {
        /// <summary>
        /// Turns a client's pending items into real records and returns the ones that could not be
        /// saved. On a networked client the server does the work and its XML reply lists the failed
        /// items. Locally, an empty list means every item was handled, or there were none. Null is
        /// returned only when the lookup found nothing and reported an error. After the local loop,
        /// ioErr holds whatever the last call for the last item set.
        /// </summary>
        public static List<InMemSession> ProcessInSessionItems(int iUserId, int iClientId, int iNewUserId, int iNewClientId, int iOrgId, DateTime iRevHistDate, out Exception ioErr)
        {
            ioErr = null;
            List<InMemSession> oItems = new List<InMemSession>();
            

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                // Attribute o carries six comma-separated values in a fixed order, with the review
                // date sent as DateTime.Ticks, a 64-bit count of 100-nanosecond intervals, rather
                // than as formatted text.
                string sSend = "<r C='ms.prc' o='" + iUserId.ToString() + "," + iClientId.ToString() +
                    "," + iNewUserId.ToString() + "," + iNewClientId.ToString() + 
                    "," + iOrgId.ToString() + "," + iRevHistDate.Ticks.ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend, ref ioErr, ref sckErr);

                // The reply is parsed only when both the socket error and the general error are
                // still null; otherwise oItems stays empty, so the caller sees an empty list
                // alongside the error.
                if (sckErr == null && ioErr == null)
                {
                    XmlDocument loInSessionDoc = new XmlDocument();
                    loInSessionDoc.LoadXml(sRetVal);
                    foreach (XmlNode oInSessionNode in loInSessionDoc.DocumentElement.ChildNodes)
                    {
                        // Each child of the reply's root element becomes one returned item, built
                        // with the network XML format flag.
                        oItems.Add(new InMemSession(oInSessionNode, XmlStringTypes.eNetwork));
                    }
                }
            }
            else 
            {
                // Fetches items of every class type in the Clients group with Active status for
                // the original user and client. InMemSessGet returns an empty list without
                // querying when either id is a default id.
                List<InMemSession> items = InMemSessGet(iUserId, iClientId, ClassTypes.All, InMemSessGrpTypes.Clients, StatusType.Active, out ioErr);
                if (items.Count > 0)
                {
                    // A new id replaces the original only when it is positive and differs from it.
                    // For example, iUserId 5 with iNewUserId 0 keeps 5, and with iNewUserId 9
                    // becomes 9. From here on, every save and the final reassignment use the
                    // replaced values.
                    if (iNewUserId > 0 && iNewUserId != iUserId)
                    {
                        iUserId = iNewUserId;
                    }
                    if (iNewClientId > 0 && iNewClientId != iClientId)
                    {
                        iClientId = iNewClientId;
                    }

                    foreach (InMemSession ims in items)
                    {
                        // Each case leaves its outcome in ioErr, and the check after the switch
                        // uses it to mark the item processed or return it as failed. Class types
                        // without a case change nothing, so ioErr keeps its current value.
                        switch (ims.ClassType)
                        {
                            // Questionnaire and motivation items are stored as a new normal note
                            // whose text is RefObj.ToString(). The note is visible to all and
                            // stamped with the review date under the target org.
                            case ClassTypes.ClientIdQuestionnaire:
                            case ClassTypes.ClientMotivation:
                                ClientDAO.ClientSaveNote(new Note() { UserId = iUserId, ClientId = iClientId,
                                    Type = NoteTypes.Normal, VisibleToAll = true, Value = ims.RefObj.ToString(), 
                                    TimeStamp = iRevHistDate, }, iOrgId, out ioErr);
                                break;
                            case ClassTypes.Note:
                                // A stored note object is reused as is, but it is re-pointed to
                                // the possibly replaced user and client, made visible to all and
                                // restamped before saving.
                                Note loNt = (Note)ims.RefObj;
                                loNt.UserId = iUserId;
                                loNt.ClientId = iClientId;
                                loNt.VisibleToAll = true;
                                loNt.TimeStamp = iRevHistDate;
                                ClientDAO.ClientSaveNote(loNt, iOrgId, out ioErr);
                                break;
                            case ClassTypes.Anesthetics:
                                // Anesthetics are saved as a New record under the target org. The
                                // id on the object after the save is then used to find the
                                // matching Medications history entry.
                                BLUE.Abstract.Briefcase.Anesthetics loAnesth = (BLUE.Abstract.Briefcase.Anesthetics)ims.RefObj;
                                loAnesth.ClientId = iClientId;
                                loAnesth.UserId = iUserId;
                                loAnesth.OrgId = iOrgId;
                                loAnesth.Status = StatusType.New;
                                AnestheticsDAO.AnestheticsSave(loAnesth, out ioErr);
                                // DateTime.MinValue means no review date was given, so the history
                                // time written by the save is left alone. The lookup also runs
                                // only when the save reported no error.
                                if (iRevHistDate > DateTime.MinValue && ioErr == null)
                                {
                                    int nHistItemId = ClientDAO.HistoryItemGetId(iClientId, ActionTypes.Medications, loAnesth.Id, out ioErr);
                                    // A non-positive history id is treated as no entry found, and
                                    // the time update is skipped.
                                    if (nHistItemId > 0)
                                    {
                                        ClientDAO.ClientHistoryUpdateTime(nHistItemId, iUserId, iRevHistDate, out ioErr);
                                    }
                                }
                                break;
                            case ClassTypes.Filling:
                                // Fillings follow the same steps as anesthetics, except that the
                                // history entry is looked up under the Filling action type.
                                BLUE.Abstract.Briefcase.Filling loFilling = (BLUE.Abstract.Briefcase.Filling)ims.RefObj;
                                loFilling.ClientId = iClientId;
                                loFilling.UserId = iUserId;
                                loFilling.OrgId = iOrgId;
                                loFilling.Status = StatusType.New;
                                FillingDAO.FillingSave(loFilling, out ioErr);
                                if (iRevHistDate > DateTime.MinValue && ioErr == null)
                                {
                                    int nHistItemId = ClientDAO.HistoryItemGetId(iClientId, ActionTypes.Filling, loFilling.Id, out ioErr);
                                    if (nHistItemId > 0)
                                    {
                                        ClientDAO.ClientHistoryUpdateTime(nHistItemId, iUserId, iRevHistDate, out ioErr);
                                    }
                                }
                                break;
                            case ClassTypes.NextAppointment:
                                // The next appointment is first passed through
                                // ScheduleDAO.NextAppointmentAdvise, and its return value replaces
                                // the local object. All fields read below therefore come from the
                                // advised version, not from RefObj.
                                NextAppointment loNextApp = (NextAppointment)ims.RefObj;
                                loNextApp.ClientId = iClientId;
                                loNextApp.OrgId = iOrgId;
                                loNextApp.Status = StatusType.New;
                                loNextApp = ScheduleDAO.NextAppointmentAdvise(loNextApp, out ioErr);
                                if (iRevHistDate > DateTime.MinValue && ioErr == null)
                                {
                                    // TimeAdvised is overwritten with the review date before it is
                                    // copied into the appointment's AppPlaced below. Without a
                                    // review date, AppPlaced gets whatever the advise call left
                                    // there.
                                    loNextApp.TimeAdvised = iRevHistDate;
                                    int nHistItemId = ClientDAO.HistoryItemGetId(iClientId, ActionTypes.NextAppointment, loNextApp.Id, out ioErr);
                                    if (nHistItemId > 0)
                                    {
                                        ClientDAO.ClientHistoryUpdateTime(nHistItemId, iUserId, iRevHistDate, out ioErr);
                                    }
                                }
                                //now create the Appointment                                
                                if (ioErr != null)
                                {
                                    // Leaving the switch here with ioErr set sends the item to the
                                    // failed list without creating an appointment.
                                    break;
                                }
                                // Only the first calendar id found for the provider as a doctor is
                                // used. When there is none, no appointment is created, and the
                                // error from this lookup alone decides the item's outcome.
                                List<int> loCals = ScheduleDAO.CalenderGetIds(loNextApp.UserId, ProviderTypes.Doctor, out ioErr);
                                if (loCals.Count > 0)
                                {
                                    // The name resolved here is used only as the name on the
                                    // appointment's history record below.
                                    loNextApp.UserFullName = UserDAO.GetUsersNameById(loNextApp.UserId, out ioErr);

                                    Appointment loApp = new Appointment();

                                    loApp.ClientId = iClientId;
                                    loApp.CalendarId = loCals[0];
                                    loApp.OfficeId = loNextApp.AppForOfficeId;
                                    // The reason is "RE: " plus the advised reasons. When the
                                    // on-the-side flag is set, a line break and "On the side" are
                                    // appended.
                                    loApp.Reason = "RE: " + loNextApp.AppReasonsToString();
                                    loApp.Reason += loNextApp.IsAppOnTheSide ? "\n\r On the side" : "";

                                    // AddDays(.5) starts the appointment 12 hours after DateDue,
                                    // and the end adds the duration. For example, a DateDue at
                                    // 00:00 with AppDurationInMins 30 gives 12:00 to 12:30 on the
                                    // same day.
                                    loApp.AppFrom = loNextApp.DateDue.AddDays(.5);
                                    loApp.AppTo = loApp.AppFrom.AddMinutes(loNextApp.AppDurationInMins);
                                    loApp.AppPlaced = loNextApp.TimeAdvised;

                                    loApp.IsConfirmed = false;
                                    loApp.Status = AppStatusType.Open;
                                    loApp.ProviderId = loNextApp.UserId;
                                    loApp.AppPlacedByUserId = loNextApp.AdvisedById;
                                    // FollowUpId stores the negated next-appointment id, so an id
                                    // of 42 is stored as -42.
                                    loApp.FollowUpId = -loNextApp.Id;

                                    // The saved appointment replaces loApp, so the loApp.Id used
                                    // for the note below is the one returned by the save.
                                    loApp = ScheduleDAO.AppointmentSave(loApp, out ioErr);
                                    if (ioErr == null)
                                    {
                                        // The history record is built from iUserId, the name
                                        // fetched above and the current local time. It records a
                                        // NewAppointment change with the preferred booking time
                                        // and office name, and its XML is written as the
                                        // appointment's note.
                                        Appointment.AppHistoryItem loHistoryItem = new Appointment.AppHistoryItem(iUserId, loNextApp.UserFullName, DateTime.Now);
                                        loHistoryItem.AddHistoryRecord(AppChangeType.NewAppointment, string.Empty, loNextApp.PrefBookingTimeToString() + " at " + loNextApp.AppForOfficeName + " Office");
                                        ScheduleDAO.AppointmentUpdateNote(loApp.Id, loHistoryItem.ToXmlString(), out ioErr);
                                    }
                                }
                                break;
                            case ClassTypes.Appointment:
                                // Appointment items need no saving of their own; clearing ioErr
                                // lets them be marked processed.
                                ioErr = null;
                                break;
                        }
                        if (ioErr == null)
                        {
                            // UpdateStatus matches on the item's stored user_id, so it has to run
                            // before UpdateUserIdClientId changes that column.
                            UpdateStatus(ims.UserId, ims.Id, StatusType.SL_Processed, out ioErr);

                            //we want to first save and the assign the ids for any subobjects, so that they'll have the correct Id when saved locally
                            if (iUserId != ims.UserId || iClientId != ims.ClientId)
                            {
                                // UpdateUserIdClientId matches on the row id alone. Its error
                                // overwrites any error from UpdateStatus, and neither of them
                                // moves the item to the failed list.
                                UpdateUserIdClientId(ims.Id, iUserId, iClientId, out ioErr);
                            }
                        }
                        else
                        {
                            // Only items whose save step left an error are collected, so the
                            // caller gets back exactly the items that were not processed.
                            oItems.Add(ims);//something wrong
                        }

                    }

                }
                else if (ioErr != null)
                {
                    // The underlying error is replaced by a generic message, and null is returned
                    // so the caller can tell a failed lookup apart from an empty one.
                    ioErr = new Exception("Error processing pending Items, please contact support");
                    return null;
                }
            }
            return oItems;
        }

        /// <summary>
        /// Returns an empty list without any query when Utils reports a default user or client.
        /// Otherwise the filters are packed in a fixed order (user, client, class type, group type,
        /// status), which the array overload reads by position.
        /// </summary>
        public static List<InMemSession> InMemSessGet(int iUserId, int iClientId, ClassTypes iClassType, InMemSessGrpTypes iGroupType, StatusType iStatus, out Exception iErr)
        {
            iErr = null;
            List<InMemSession> loItems = new List<InMemSession>();
            if (Utils.IsDefaultUser(iUserId))
            {
                return loItems;
            }
            if (Utils.IsDefaultClient(iClientId))
            {
                return loItems;
            }
            object[] loArgs = { iUserId, iClientId, iClassType, iGroupType, iStatus };
            return InMemSessGet(loArgs,out iErr);
        }
        /// <summary>
        /// On a networked client, posts the argument array as JSON to the "DAO" web API and
        /// deserialises the reply. An error or a blank reply leaves the list empty. Locally, it
        /// runs the filtered query itself.
        /// </summary>
        public static List<InMemSession> InMemSessGet( object[] iArgs,out Exception iErr)
            {
            iErr = null;

            List<InMemSession> loItems = new List<InMemSession>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string sJson = JsonConvert.SerializeObject(iArgs);
                sJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("InMemSessGet"), sJson, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sJson))
                {
                    loItems = JsonConvert.DeserializeObject<List<InMemSession>>(sJson);
                }
            }
            else
            {
                // Each slot is read through Convert rather than a direct cast, so the same code
                // accepts the boxed enums from the typed overload and the plain numbers that JSON
                // deserialisation yields.
                int user_id = Convert.ToInt32(iArgs[0]);
                int client_id = Convert.ToInt32(iArgs[1]);
                ClassTypes typ = (ClassTypes)Convert.ToInt16(iArgs[2]);
                InMemSessGrpTypes groupTyp = (InMemSessGrpTypes)Convert.ToInt16(iArgs[3]);
                
                StatusType status = (StatusType)Convert.ToInt16(iArgs[4]);


                SqlConnection loCn = ConnectionManager.SqlConnect();


                // Each filter equal to -1 is switched off by the "-1 = value OR column = value"
                // pattern; for example, client_id -1 returns every client's items for the user.
                // user_id is always matched. Rows are ordered by idx, then id, which is the order
                // ProcessInSessionItems handles them in.
                SqlCommand loQry = new SqlCommand("SELECT a.* FROM uInMemSessions a " +
                    " WHERE a.user_id = " + user_id + " AND (-1 = " + client_id + " OR a.client_id = " + client_id + ") " +
                    "AND (-1 = " + (short)typ + " OR a.typ = " + (short)typ + ") " +
                    "AND (-1 = " + (short)groupTyp + " OR a.groupTyp = " + (short)groupTyp + ") " +
                    "AND (-1 = " + (short)status + " OR a.status = " + (short)status + ") " +
                    "ORDER BY a.idx ASC, a.id ASC", loCn);
                loQry.CommandType = CommandType.Text;
                SqlDataReader loRdr = null;
                try
                {
                    loRdr = loQry.ExecuteReader();

                    // With no rows, the list stays empty and iErr stays null.
                    if (loRdr.HasRows)
                    {
                        while (loRdr.Read())
                        {
                            InMemSession ims = new InMemSession(loRdr);
                            loItems.Add(ims);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rows read before a failure stay in the list and are returned together with
                    // the error, which is also written to the log.
                    iErr = ex;
                    LogDAO.Write("InMemSession.Get", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    // The reader, command and connection are closed and disposed in that order on
                    // every path, including after an exception.
                    if (loRdr != null)
                    {
                        loRdr.Close();
                        loRdr.Dispose();
                    }
                    if (loQry != null)
                    {
                        loQry.Dispose();
                    }
                    if (loCn != null)
                    {
                        loCn.Close();
                        loCn.Dispose();
                    }

                }
            }


            return loItems;
        }

        /// <summary>
        /// The argument order here (user, class type, group type, status, count) differs from
        /// InMemSessGet's, and the array overload reads it by position.
        /// </summary>
        public static List<Client> GetClientInMemSessions(int iUserId, ClassTypes iClassType, InMemSessGrpTypes iGroupType, StatusType iStatus, int iHowMany, out Exception iErr)
        {
            object[] loArgs = { iUserId, iClassType, iGroupType, iStatus, iHowMany };
            return GetClientInMemSessions(loArgs, out iErr);
        }
        /// <summary>
        /// Returns Client objects built from rows of the stored procedure uInMemSessionsGet, not
        /// session items. How the filters and the count are applied is decided inside the
        /// procedure. The networked path mirrors InMemSessGet with its own caller name.
        /// </summary>
        public static List<Client> GetClientInMemSessions(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            

            List<Client> loItems = new List<Client>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string sJson = JsonConvert.SerializeObject(iArgs);
                sJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetClientInMemSessions"), sJson, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sJson))
                {
                    loItems = JsonConvert.DeserializeObject<List<Client>>(sJson);
                }
            }
            else
            {
                int user_id = Convert.ToInt32(iArgs[0]);
                ClassTypes typ = (ClassTypes)Convert.ToInt16(iArgs[1]);
                InMemSessGrpTypes groupTyp = (InMemSessGrpTypes)Convert.ToInt16(iArgs[2]);

                StatusType status = (StatusType)Convert.ToInt16(iArgs[3]);
                int nHowMany = Convert.ToInt32(iArgs[4]);


                SqlConnection loCn = ConnectionManager.SqlConnect();

                SqlCommand loQry = new SqlCommand("uInMemSessionsGet", loCn);
                loQry.CommandType = CommandType.StoredProcedure;
                SqlDataReader loRdr = null;
                
                // Parameters are declared by name and type. The enum filters are sent as their
                // short values into Int parameters, and @ramz takes Ramz.spRamz.
                loQry.Parameters.Add("@howmany", SqlDbType.Int);
                loQry.Parameters.Add("@user_id", SqlDbType.Int);
                loQry.Parameters.Add("@typ", SqlDbType.Int);
                loQry.Parameters.Add("@groupTyp", SqlDbType.Int);
                loQry.Parameters.Add("@status", SqlDbType.Int);
                loQry.Parameters.Add("@ramz", SqlDbType.NVarChar);

                loQry.Parameters["@howmany"].Value = nHowMany;
                loQry.Parameters["@user_id"].Value = user_id;
                loQry.Parameters["@typ"].Value = (short)typ;
                loQry.Parameters["@groupTyp"].Value = (short)groupTyp;
                loQry.Parameters["@status"].Value = (short)status;
                loQry.Parameters["@ramz"].Value = Ramz.spRamz;

                try
                {
                    loRdr = loQry.ExecuteReader();

                    if (loRdr.HasRows)
                    {
                        while (loRdr.Read())
                        {
                            Client loItem = new Client(loRdr);
                            
                            loItems.Add(loItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is handed back to the caller but not logged, and any clients read
                    // before the failure stay in the list.
                    iErr = ex;
                }
                finally
                {
                    if (loRdr != null)
                    {
                        loRdr.Close();
                        loRdr.Dispose();
                    }
                    if (loQry != null)
                    {
                        loQry.Dispose();
                    }
                    if (loCn != null)
                    {
                        loCn.Close();
                        loCn.Dispose();
                    }

                }
            }

            return loItems;
        }

        /// <summary>
        /// Never returns null. It starts with an empty InMemSession, which comes back unchanged
        /// when the server call fails or no row matches both the id and the user.
        /// </summary>
        public static InMemSession GetById(int iInMemSessionId, int iUserId, out Exception err)
        {
            err = null;
            InMemSession inMemSession = new InMemSession();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                string sSend = "<r C='ms.gbi' o='" + iInMemSessionId.ToString() + "," + iUserId.ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend, ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    XmlDocument loNoteDoc = new XmlDocument();
                    loNoteDoc.LoadXml(sRetVal);

                    // The item is built from the raw reply string; LoadXml above throws on a
                    // malformed reply before this point is reached.
                    inMemSession = new InMemSession(sRetVal, XmlStringTypes.eNetwork);
                }
            }
            else
            {
                SqlConnection loCn = ConnectionManager.SqlConnect();


                SqlCommand loQry = new SqlCommand("SELECT a.* FROM uInMemSessions a WHERE a.id = " + iInMemSessionId.ToString() + " AND a.user_id = " + iUserId.ToString(), loCn);
                loQry.CommandType = CommandType.Text;
                SqlDataReader loRdr = null;
                try
                {
                    loRdr = loQry.ExecuteReader();

                    if (loRdr.HasRows)
                    {
                        // Only the first matching row is read.
                        loRdr.Read();
                        inMemSession = new InMemSession(loRdr);
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (loRdr != null)
                    {
                        loRdr.Close();
                        loRdr.Dispose();
                    }
                    if (loQry != null)
                    {
                        loQry.Dispose();
                    }

                    if (loCn != null)
                    {
                        loCn.Close();
                        loCn.Dispose();
                    }

                }
            }


            return inMemSession;
        }
        /// <summary>
        /// Calls the stored procedure uInMemSessionSwapIdx with the user and both item ids; what it
        /// changes is decided inside the procedure. On a networked client, true means the server
        /// replied exactly "1".
        /// </summary>
        public static bool SwapIndices(int iUserId, int iInMemSession1Id, int iInMemSession2Id, out Exception err)
        {
            err = null;

            bool blRetVal = false;


            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                string sSend = "<r C='ms.si' o='" + iUserId.ToString() + "," + iInMemSession1Id.ToString() + "," + iInMemSession2Id.ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend.ToString(), ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    blRetVal = sRetVal == "1";
                }

                // The networked path always returns here; the SQL code below runs only on a server
                // or a standalone install.
                return blRetVal;
            }

            SqlConnection loCn = ConnectionManager.SqlConnect();

            SqlCommand loQry = new SqlCommand("uInMemSessionSwapIdx", loCn);
            loQry.CommandType = CommandType.StoredProcedure;

            loQry.Parameters.Add("@user_id", SqlDbType.Int);
            loQry.Parameters.Add("@id1", SqlDbType.Int);
            loQry.Parameters.Add("@id2", SqlDbType.Int);

            loQry.Parameters["@user_id"].Value = iUserId;
            loQry.Parameters["@id1"].Value = iInMemSession1Id;
            loQry.Parameters["@id2"].Value = iInMemSession2Id;

            try
            {
                loQry.ExecuteNonQuery();
                // True means ExecuteNonQuery did not throw. The affected-row count is not checked,
                // so ids that match nothing still return true.
                blRetVal = true;
                
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }
            return blRetVal;
        }
        /// <summary>
        /// Sets the status column on the row matching both the item id and the user id. It returns
        /// true when the command ran, even if no row matched.
        /// </summary>
        public static bool UpdateStatus(int iUserId, int iInMemSessionId, StatusType iStatus, out Exception err)
        {
            err = null;

            bool blRetVal = false;


            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                // The status is sent as its numeric short value, the same form the SQL branch
                // writes into the column.
                string sSend = "<r C='ms.us' o='" + iUserId.ToString() + "," + iInMemSessionId.ToString() + "," + ((short)iStatus).ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend, ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    blRetVal = sRetVal == "1";
                }

                return blRetVal;
            }

            SqlConnection loCn = ConnectionManager.SqlConnect();


            SqlCommand loQry = new SqlCommand("UPDATE uInMemSessions SET status = " + ((short)iStatus).ToString()
                + " WHERE id = " + iInMemSessionId.ToString() + " AND user_id = " + iUserId.ToString(), loCn);
            loQry.CommandType = CommandType.Text;

            try
            {
                loQry.ExecuteNonQuery();
                blRetVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }
            return blRetVal;
        }

        /// <summary>
        /// Sets idx, the first sort key InMemSessGet orders by, on the row matching both the item
        /// id and the user id. It returns true when the command ran.
        /// </summary>
        public static bool UpdateIndex(int iUserId, int iInMemSessionId, int iIndex,  out Exception err)
        {
            err = null;

            bool blRetVal = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                string sSend = "<r C='ms.ui' o='" + iUserId.ToString() + "," + iInMemSessionId.ToString()
                    + "," + iIndex.ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend, ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    blRetVal = sRetVal == "1";
                }

                return blRetVal;
            }


            SqlConnection loCn = ConnectionManager.SqlConnect();


            SqlCommand loQry = new SqlCommand("UPDATE uInMemSessions SET idx = " + iIndex.ToString()
                    + " WHERE id = " + iInMemSessionId.ToString() + " AND user_id = " + iUserId.ToString(), loCn);
            loQry.CommandType = CommandType.Text;
            
            try
            {
                loQry.ExecuteNonQuery();
                blRetVal = true;

            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }
            return blRetVal;
        }
       
        /// <summary>
        /// Moves a row to another user and client, matching on the item id alone with no user
        /// check. ProcessInSessionItems calls it after marking an item processed.
        /// </summary>
        public static bool UpdateUserIdClientId(int iInMemSessionId, int iUserId, int iClientId, out Exception err)
        {
            err = null;

            bool blRetVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                string sSend = "<r C='ms.uuc' o='" + iInMemSessionId.ToString() + "," + iUserId.ToString() + "," + iClientId.ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend.ToString(), ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    blRetVal = sRetVal == "1";
                }

                return blRetVal;
            }

            SqlConnection loCn = ConnectionManager.SqlConnect();


            SqlCommand loQry = new SqlCommand("UPDATE uInMemSessions SET user_id = " + iUserId.ToString() + ", client_id = " + iClientId.ToString()
                + " WHERE id = " + iInMemSessionId.ToString(), loCn);
            loQry.CommandType = CommandType.Text;

            try
            {
                loQry.ExecuteNonQuery();
                blRetVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }
            return blRetVal;
        }

        /// <summary>
        /// Replaces the stored value of the row matching the item id and the user id. The value is
        /// sent as an NText parameter, and null is stored as an empty string.
        /// </summary>
        public static bool UpdateValue(int iUserId, int iInMemSessionId, string iValue, out Exception err)
        {
            err = null;

            bool blRetVal = false;


            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                // The value is HTML-encoded inside a v element so that characters such as < and &
                // do not break the XML message.
                string sSend = "<r C='ms.uv' o='" + iUserId.ToString() + "," + iInMemSessionId.ToString() + "'><v>" + HttpUtility.HtmlEncode(iValue) + "</v></r>";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend, ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    blRetVal = sRetVal == "1";
                }

                return blRetVal;
            }

            SqlConnection loCn = ConnectionManager.SqlConnect();


            SqlCommand loQry = new SqlCommand("UPDATE uInMemSessions SET value = @value"
                    + " WHERE id = " + iInMemSessionId.ToString() + " AND user_id = " + iUserId.ToString(), loCn);
            loQry.CommandType = CommandType.Text;
            loQry.Parameters.Add("@value", SqlDbType.NText);
            loQry.Parameters["@value"].Value = iValue ?? string.Empty;
            try
            {
                loQry.ExecuteNonQuery();
                blRetVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }
            return blRetVal;

        }

        /// <summary>
        /// Removes the row matching both the item id and the user id. It returns true whenever the
        /// command ran, even if no row was deleted.
        /// </summary>
        public static bool Delete(int iUserId, int iInMemSessionId, out Exception err)
        {
            err = null;

            bool blRetVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                string sSend = "<r C='ms.d' o='" + iUserId.ToString() + "," + iInMemSessionId.ToString() + "' />";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend.ToString(), ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    blRetVal = sRetVal == "1";
                }

                return blRetVal;
            }


            SqlConnection loCn = ConnectionManager.SqlConnect();


            SqlCommand loQry = new SqlCommand("DELETE FROM uInMemSessions"
                    + " WHERE id = " + iInMemSessionId.ToString() + " AND user_id = " + iUserId.ToString(), loCn);
            loQry.CommandType = CommandType.Text;
            try
            {
                loQry.ExecuteNonQuery();
                blRetVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }

            return blRetVal;
        }

        /// <summary>
        /// Inserts or updates an item through the stored procedure uInMemSessionSave. On a
        /// networked client, the object's XML is sent and replaced by the server's returned item;
        /// when the call fails, the input object comes back unchanged.
        /// </summary>
        public static InMemSession Save(InMemSession iInMemSession, out Exception err)
        {
            err = null;


            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sckErr = null;
                string sSend = "<r C='ms.s' o=''>" + iInMemSession.ToXmlString() + "</r>";
                string sRetVal = VSocket.VSocketRef.SocketSend(sSend.ToString(), ref err, ref sckErr);

                if (sckErr == null && err == null)
                {
                    iInMemSession = new InMemSession(sRetVal, XmlStringTypes.eNetwork);
                }

                return iInMemSession;
            }


            SqlConnection loCn = ConnectionManager.SqlConnect();


            SqlCommand loQry = new SqlCommand("uInMemSessionSave", loCn);
            loQry.CommandType = CommandType.StoredProcedure;

            loQry.Parameters.Add("@user_id", SqlDbType.Int);
            loQry.Parameters.Add("@client_id", SqlDbType.Int);
            loQry.Parameters.Add("@typ", SqlDbType.Int);
            loQry.Parameters.Add("@value", SqlDbType.NText);
            loQry.Parameters.Add("@grp", SqlDbType.Int);
            loQry.Parameters.Add("@idx", SqlDbType.Int);
            loQry.Parameters.Add("@status", SqlDbType.Int);


            loQry.Parameters["@user_id"].Value = iInMemSession.UserId;
            loQry.Parameters["@client_id"].Value = iInMemSession.ClientId;
            loQry.Parameters["@typ"].Value = (short)iInMemSession.ClassType;
            loQry.Parameters["@value"].Value = iInMemSession.Value;
            loQry.Parameters["@grp"].Value = (short)iInMemSession.GroupType;
            loQry.Parameters["@idx"].Value = iInMemSession.Index;
            loQry.Parameters["@status"].Value = (short)iInMemSession.Status;


            loQry.Parameters.Add("@id", SqlDbType.Int);
            // @id is both input and output: the current Id goes in, and the value the procedure
            // leaves in it is read back after execution.
            loQry.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            loQry.Parameters["@id"].Value = iInMemSession.Id;

            try
            {
                loQry.ExecuteNonQuery();
                // If the procedure leaves @id as DBNull, this cast throws, and the exception is
                // reported through err with the Id left unchanged.
                iInMemSession.Id = (int)loQry.Parameters["@id"].Value;
                
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("NoteDAO.Save", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (loQry != null)
                {
                    loQry.Dispose();
                }

                if (loCn != null)
                {
                    loCn.Close();
                    loCn.Dispose();
                }

            }


            return iInMemSession;
        }
    }
}
