/*
 * Loads and saves client records, either by forwarding the call to a web API or by running SQL
 * against the database directly, as chosen by AppSettings.IsNetwork and AppSettings.IsServer. Each
 * public operation has a typed overload that packs its arguments into an object array, and an
 * object-array overload that either serializes that array to JSON for the remote call or unpacks
 * it by position and runs the query; the server side reaches the same object-array overload with
 * the arguments rebuilt from JSON. Saving writes the client row first and its contacts, locations
 * and alerts afterwards, because those rows need the client's id. Clients linked to a user are
 * created on demand or filled in from that user's record. Errors come back through an out
 * Exception instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using Microsoft.AspNet.SignalR.Client;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
        /// <summary>
        /// SignalR hub proxy held in one static field, so every caller in the process shares the
        /// same instance; it has no initializer and stays null until something assigns it.
        /// </summary>
        public static IHubProxy MessagesHub;

        #region TWILIO SMS Configuration
        private const string AccountSid = "YOUR_TWILIO_ACCOUNT_SID";
        private const string AuthToken = "YOUR_TWILIO_AUTH_TOKEN";
        #endregion

        #region ClientSave
        /// <summary>
        /// The argument order in this array is the contract with the object-array overload, which
        /// reads the values back by index 0 to 5; reordering one side without the other breaks both
        /// the local and the remote path.
        /// </summary>
        public static Client ClientSave(Client iClient, int iUserId, bool iSaveClient, bool iSaveContacts, bool iSaveLocations, bool iSaveAlerts, out Exception iErr)
        {
            return ClientSave(new object[] { iClient, iUserId, iSaveClient, iSaveContacts, iSaveLocations, iSaveAlerts }, out iErr);
        }
        /// <summary>
        /// Returns a new, empty Client when the remote call fails or answers with blank text, so
        /// callers must check iErr rather than test for null.
        /// </summary>
        public static Client ClientSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Client loClient = new Client();
            // Only a networked client forwards the call; a server, or a stand-alone install, runs
            // the database code below.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The whole argument array goes over the wire as one JSON array, and the response
                // body is expected to be a serialized Client.
                var JsonData = JsonConvert.SerializeObject(iArgs);
                JsonData = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientSave"), JsonData, MethodType.POST, out iErr);
                if (iErr == null)
                {
                    if (!string.IsNullOrWhiteSpace(JsonData))
                    {
                        loClient = JsonConvert.DeserializeObject<Client>(JsonData);
                    }
                }
            }
            else
            {
                #region Extract Parameters
                // When the array was rebuilt from JSON on the server, the client arrives as a
                // JObject and has to be deserialized; a local caller passes a real Client, which
                // is simply cast.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    loClient = JsonConvert.DeserializeObject<Client>(iArgs[0].ToString());
                }
                else
                {
                    loClient = (Client)iArgs[0];
                }
                // Convert is used instead of casts because values rebuilt from JSON come back as
                // other numeric types, while local callers pass int and bool; Convert accepts
                // both.
                int UserId = Convert.ToInt32(iArgs[1]);
                bool SaveClient = Convert.ToBoolean(iArgs[2]);
                bool SaveContacts = Convert.ToBoolean(iArgs[3]);
                bool SaveLocations = Convert.ToBoolean(iArgs[4]);
                bool SaveAlerts = Convert.ToBoolean(iArgs[5]);
                #endregion

                #region Actual Code
                // The client row is saved first so that loClient.Id holds the id assigned by the
                // database before the child rows below copy it into their ClientId.
                if (SaveClient)
                {
                    loClient = Save(loClient, UserId, out iErr);
                    // A failed client save stops here, so no contacts, locations or alerts are
                    // written against an id that may still be new.
                    if (iErr != null)
                        return loClient;
                }

                // Each child is stamped with the parent id and then replaced by the object the
                // save call returns; a null or empty list is skipped.
                if (SaveContacts && loClient.Contacts != null && loClient.Contacts.Count > 0)
                {
                    for (int jj = 0; jj < loClient.Contacts.Count; jj++)
                    {
                        loClient.Contacts[jj].ClientId = loClient.Id;
                        loClient.Contacts[jj] = ClientSaveContact(loClient.Contacts[jj], UserId, out iErr);
                    }
                }
                if (SaveLocations && loClient.Locations != null && loClient.Locations.Count > 0)
                {
                    for (int jj = 0; jj < loClient.Locations.Count; jj++)
                    {
                        loClient.Locations[jj].ClientId = loClient.Id;
                        loClient.Locations[jj] = ClientSaveLocation(loClient.Locations[jj], UserId, out iErr);
                    }
                }
                if (SaveAlerts && loClient.Alerts != null && loClient.Alerts.Count > 0)
                {
                    for (int jj = 0; jj < loClient.Alerts.Count; jj++)
                    {
                        loClient.Alerts[jj].ClientId = loClient.Id;
                        loClient.Alerts[jj] = ClientSaveAlert(loClient.Alerts[jj], UserId, out iErr);
                    }
                }
                #endregion
            }
            return loClient;
        }
        private static Client Save(Client iClient, int iUserId, out Exception iErr)
        {
            iErr = null;
            // The connection is closed and disposed in the finally block whatever the outcome.
            SqlConnection loConn = ConnectionManager.SqlConnect();
            SqlCommand loCommand = new SqlCommand("ClientSave", loConn);
            loCommand.CommandType = CommandType.StoredProcedure;
            loCommand.Parameters.Add("@tTitle_id", SqlDbType.TinyInt);
            loCommand.Parameters.Add("@firstName", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@middleName", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@lastName", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@tClient_id", SqlDbType.TinyInt);
            loCommand.Parameters.Add("@tEthnicity_id", SqlDbType.TinyInt);
            loCommand.Parameters.Add("@timeBirthDate", SqlDbType.DateTime);
            loCommand.Parameters.Add("@nameEmergency", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@contactEmergency", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@imageFile", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@gender", SqlDbType.TinyInt);
            loCommand.Parameters.Add("@org_id", SqlDbType.Int);
            loCommand.Parameters.Add("@user_id", SqlDbType.Int);
            loCommand.Parameters.Add("@off_id", SqlDbType.Int);
            loCommand.Parameters.Add("@placeBirth", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@marital", SqlDbType.Int);
            loCommand.Parameters.Add("@ramz", SqlDbType.NVarChar);
            loCommand.Parameters.Add("@defUser_id", SqlDbType.Int);
            loCommand.Parameters.Add("@change_user_id", SqlDbType.Int);
            // Enum fields are sent as their integer values to match the TinyInt and Int parameter
            // types declared above.
            loCommand.Parameters["@tTitle_id"].Value = (int)iClient.Title;
            loCommand.Parameters["@firstName"].Value = iClient.FirstName;
            loCommand.Parameters["@middleName"].Value = iClient.MiddleName;
            loCommand.Parameters["@lastName"].Value = iClient.LastName;
            loCommand.Parameters["@tClient_id"].Value = (int)iClient.ClientType;
            loCommand.Parameters["@tEthnicity_id"].Value = (int)iClient.Ethnicity;
            loCommand.Parameters["@timeBirthDate"].Value = iClient.DateOfBirth;
            loCommand.Parameters["@nameEmergency"].Value = iClient.EmergencyName;
            loCommand.Parameters["@contactEmergency"].Value = iClient.EmergencyContact;
            loCommand.Parameters["@imageFile"].Value = iClient.ImageFile;
            loCommand.Parameters["@gender"].Value = (short)iClient.Sex;
            // iClient.Org is dereferenced here, so a Client without an Org object makes this line
            // throw before the try block, and that exception reaches the caller instead of going
            // into iErr.
            loCommand.Parameters["@org_id"].Value = iClient.Org.Id;
            loCommand.Parameters["@user_id"].Value = iUserId;
            loCommand.Parameters["@off_id"].Value = 0;
            loCommand.Parameters["@placeBirth"].Value = iClient.BirthPlace;
            loCommand.Parameters["@marital"].Value = (int)iClient.MaritalStatus;
            // The value of Ramz.spRamz is sent to the procedure as @ramz; the read queries in this
            // class pass the same value to DecryptByPassPhrase for the name columns.
            loCommand.Parameters["@ramz"].Value = Ramz.spRamz;
            loCommand.Parameters["@defUser_id"].Value = iClient.DefaultUserId;
            loCommand.Parameters["@change_user_id"].Value = iClient.ChangedById;
            //Out Put Values
            loCommand.Parameters.Add("@id", SqlDbType.Int);
            // InputOutput lets the current Id go in and the stored id come back out in the same
            // parameter.
            loCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            loCommand.Parameters["@id"].Value = iClient.Id;
            try
            {
                // Whether the client is new must be worked out before the procedure runs, because
                // the line after it replaces iClient.Id with the stored id.
                bool loIsNew = iClient.Id == ClassBase.NEW_ID;
                loCommand.ExecuteNonQuery();
                iClient.Id = (int)loCommand.Parameters["@id"].Value;
                // Only a newly created client with a default office set is assigned to that
                // office. For example, when Id starts as NEW_ID, the procedure returns 57 and
                // DefOffice.Id is 3, then client 57 is assigned to office 3 from DateTime.MinValue
                // to DateTime.MaxValue. Any error from that call replaces iErr.
                if (loIsNew && iClient.DefOffice.Id > ClassBase.NEW_ID) //assigns to default office if client is new
                    ClientChangeOfficeAssign(iClient.Id, iClient.DefOffice.Id, iUserId, true, true, DateTime.MinValue, DateTime.MaxValue, out iErr);
            }
            catch (Exception e)
            {
                // The client is still returned on failure; its Id is whatever it held before the
                // failed call.
                iErr = e;
            }
            finally
            {
                if (loCommand != null)
                    loCommand.Dispose();
                if (null != loConn)
                {
                    loConn.Close();
                    loConn.Dispose();
                }
            }
            return iClient;
        }
        #endregion ClientSave

        #region GetClient
        /// <summary>
        /// Returns null when the client's password was reset after the time the caller last
        /// recorded. For example, if DatePssReset is 10:05 and iLastRecordedSetPassword is 10:00,
        /// the client is dropped. A DatePssReset still at DateTime.MinValue never triggers this.
        /// </summary>
        public static Client GetClient(int iClientId, int iOrgId, bool iGetContacts, bool iGetLocations, DateTime iLastRecordedSetPassword, out Exception iErr)
        {
            // Loads only the base record with the requested child lists: no alerts and no history
            // entry, with NEW_ID standing in as the user id.
            Client loClient = GetClient(iClientId, iOrgId, iGetContacts, iGetLocations, false, false, ClassBase.NEW_ID, out iErr);
            if (loClient != null && loClient.DatePssReset > DateTime.MinValue && loClient.DatePssReset > iLastRecordedSetPassword)
                loClient = null;
            return loClient;
        }
        public static Client GetClient(int iClientId, int iOrgId, bool iGetContacts, bool iGetLocations, bool iGetAlerts, bool RecordHistory, int UserId, out Exception iErr)
        {
            return GetClient(new object[] { iClientId, iOrgId, iGetContacts, iGetLocations, iGetAlerts, RecordHistory,UserId }, out iErr);
        }
        /// <summary>
        /// The CallingForGet value is cast to int and passed in the UserId position, so the history
        /// entry, when one is recorded, stores that value as the user.
        /// </summary>
        public static Client GetClient(int iClientId, int iOrgId, bool iGetContacts, bool iGetLocations, bool iGetAlerts, bool RecordHistory, CallingForGet iCallingFor, out Exception iErr)
        {
            return GetClient(iClientId, iOrgId, iGetContacts, iGetLocations, iGetAlerts, RecordHistory, (int)iCallingFor, out iErr);
        }

        /// <summary>
        /// Returns null when no row matches, when the remote call fails, or when the query throws;
        /// iErr separates an error from a row that is simply missing.
        /// </summary>
        public static Client GetClient(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Client loClient = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var JsonData = JsonConvert.SerializeObject(iArgs);
                JsonData = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetClient"), JsonData, MethodType.GET, out iErr);
                if (iErr == null)
                {
                    if (!string.IsNullOrWhiteSpace(JsonData))
                    {
                        loClient = JsonConvert.DeserializeObject<Client>(JsonData);
                    }
                }
            }
            else
            {
                #region ExtractParameters
                int ClientId = Convert.ToInt32(iArgs[0]);
                int OrgId = Convert.ToInt32(iArgs[1]);
                bool GetContacts = Convert.ToBoolean(iArgs[2]);
                bool GetLocations = Convert.ToBoolean(iArgs[3]);
                bool GetAlerts = Convert.ToBoolean(iArgs[4]);
                bool RecordHistory = Convert.ToBoolean(iArgs[5]);
                int UserId = Convert.ToInt32(iArgs[6]);
                #endregion

                SqlConnection loConn = ConnectionManager.SqlConnect();
                // The first, middle and last names are read from encrypted columns through
                // DecryptByPassPhrase with @ramz. When OrgId is -10 the organisation filter is
                // left out; otherwise a row matches if its org_id is 0 or the given organisation.
                string loSqlQuery = "SELECT a.*, CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.efn)) AS fn,  CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.emn)) AS mn,  CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.eln)) AS ln  FROM cClient AS a WHERE a.id = @id" + (OrgId == -10 ? "" : " AND a.org_id IN (0, @org_id)");
                SqlCommand loSqlCommand = new SqlCommand(loSqlQuery, loConn);
                loSqlCommand.CommandType = System.Data.CommandType.Text;
                loSqlCommand.Parameters.Add("@ramz", System.Data.SqlDbType.VarChar).Value = Ramz.spRamz;
                loSqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = ClientId;
                // @org_id is always added, even when the query text omits it, which SQL Server
                // accepts.
                loSqlCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = OrgId;
                SqlDataReader loSqlReader = null;
                try
                {
                    loSqlReader = loSqlCommand.ExecuteReader();
                    if (loSqlReader.HasRows)
                    {
                        // Only the first row is read, since the query filters on a single id.
                        loSqlReader.Read();
                        loClient = new Client(loSqlReader);

                        // An imported client gets its details from the first USER or DOCTOR link
                        // to a person, not from its own contact, location and alert rows, so the
                        // Get flags are ignored for it.
                        if (loClient.Status == StatusType.IMPORTED)
                        {
                            List<PeopleLink> loLinks = PeopleLinkDAO.GetLinksFrom(loClient.Id, PeopleTypes.Client, out iErr);
                            if (iErr == null && loLinks != null && loLinks.Count > 0)
                            {
                                foreach (PeopleLink loLink in loLinks)
                                {
                                    if (loLink.LinkType == LinkTypes.USER || loLink.LinkType == LinkTypes.DOCTOR)
                                    {
                                        // Reads and copies that user's data into loClient, then
                                        // stops at the first matching link; later links are never
                                        // looked at.
                                        FillClientWithUserData(loLink.Id1, loClient.Org.Id, ref loClient, loLink.LinkType, out iErr);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (GetContacts)
                            {
                                // Each child load writes iErr, so a later successful load can
                                // replace an error set by an earlier one.
                                loClient.Contacts = ClientGetContacts(ClientId, string.Empty, out iErr);
                            }
                            if (GetLocations)
                            {
                                loClient.Locations = ClientDAO.GetLocations(ClientId, out iErr);
                            }
                            if (GetAlerts)
                            {
                                loClient.Alerts = ClientGetAlerts(ClientId, StatusType.All, out iErr);
                            }
                        }
                        //RecordHistory
                        if (RecordHistory)
                        {
                            // A VIEW history entry is written for the requested client id and user
                            // whenever RecordHistory is set, whether the client is imported or
                            // not.
                            HistoryItem loHistory = new HistoryItem(ClientId, UserId, ActionTypes.VIEW);
                            loHistory.RefPrimaryObject = new Client();
                            loHistory.RefPrimaryObject.Id = ClientId;
                            HistoryItemAdd(loHistory, out iErr);
                        }
                    }
                }
                catch (Exception loErr)
                {
                    iErr = loErr;
                }
                finally
                {
                    if (loSqlReader != null)
                    {
                        loSqlReader.Close();
                        loSqlReader.Dispose();
                    }
                    if (loSqlCommand != null)
                        loSqlCommand.Dispose();
                    if (null != loConn)
                    {
                        loConn.Close();
                        loConn.Dispose();
                    }
                }
            }
            return loClient;
        }
        #endregion GetClient

        #region GetClients
        /// <summary>
        /// The dates travel as Ticks so they survive the JSON round trip as plain integers and are
        /// rebuilt with new DateTime(ticks) on the other side.
        /// </summary>
        public static List<Client> GetClients(int iOrgId, int iOffId, string iUserIdFilter, bool iGetContacts, bool iGetLocations, DateTime iFrom, DateTime iTo, PatientReportType iReportType, out Exception iErr)
        {
            return GetClients(new object[] { iOrgId, iOffId, iUserIdFilter, iGetContacts, iGetLocations, iFrom.Ticks, iTo.Ticks, iReportType }, out iErr);
        }
        public static List<Client> GetClients(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Client> loClients = new List<Client>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var JsonData = JsonConvert.SerializeObject(iArgs);
                JsonData = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetClients"), JsonData, MethodType.GET, out iErr);
                if (iErr == null)
                {
                    if (!string.IsNullOrWhiteSpace(JsonData))
                    {
                        loClients = JsonConvert.DeserializeObject<List<Client>>(JsonData);
                    }
                }
            }
            else
            {
                #region ExtractParamters
                int iOrgId = Convert.ToInt32(iArgs[0]); // Organization Id
                int iOffId = Convert.ToInt32(iArgs[1]); // OfficeID
                string iUserIdFilter = Convert.ToString(iArgs[2]); // Provider Id
                bool iGetContacts = Convert.ToBoolean(iArgs[3]);
                bool iGetLocations = Convert.ToBoolean(iArgs[4]);
                DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[5]));
                DateTime iTo = new DateTime(Convert.ToInt64(iArgs[6]));
                // The report type picks the stored procedure. Any value other than the three
                // handled leaves the command text empty, so ExecuteReader throws and that
                // exception comes back in iErr with an empty list.
                PatientReportType iReportType = (PatientReportType)Convert.ToInt16(iArgs[7]);
                #endregion

                #region Actual Code
                SqlConnection loConn = ConnectionManager.SqlConnect();
                string loSqlQuery = String.Empty;
                switch (iReportType)
                {
                    case PatientReportType.PATIENT_INFO:
                        loSqlQuery = "ClientGet";
                        break;
                    case PatientReportType.EXAMINED_BY_USER:
                        loSqlQuery = "UserClientSeen";
                        break;
                    case PatientReportType.HISTORY_IN_TIME:
                        loSqlQuery = "ClientGetByHistory";
                        break;
                }
                SqlCommand loSqlCommand = new SqlCommand(loSqlQuery, loConn);
                loSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                SqlDataReader loSqlReader = null;
                // Start dates before 1 January 1900 are raised to that date before being sent as
                // DateTime parameters, so DateTime.MinValue can be used to mean no lower bound;
                // the end date is sent unchanged.
                var MinDate = new DateTime(1900, 1, 1);
                if (iFrom < MinDate)
                    iFrom = MinDate;
                loSqlCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;
                loSqlCommand.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = iOffId;
                // The provider filter is passed as text, not as an int, so the procedure receives
                // whatever string the caller supplied.
                loSqlCommand.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = iUserIdFilter;
                loSqlCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime).Value = iFrom;
                loSqlCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime).Value = iTo;
                loSqlCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Ramz.spRamz;
                try
                {
                    loSqlReader = loSqlCommand.ExecuteReader();
                    if (loSqlReader.HasRows)
                    {
                        while (loSqlReader.Read())
                        {
                            // Child lists are loaded per row while the reader is still open, using
                            // their own calls; iErr keeps the result of the last of those calls.
                            Client loClient = new Client(loSqlReader);
                            if (iGetContacts)
                            {
                                loClient.Contacts = ClientGetContacts(loClient.Id, string.Empty, out iErr);
                            }
                            if (iGetLocations)
                            {
                                loClient.Locations = GetLocations(loClient.Id, out iErr);
                            }
                            loClients.Add(loClient);
                        }
                    }
                }
                catch (Exception loErr)
                {
                    iErr = loErr;
                }
                finally
                {
                    if (loSqlReader != null)
                    {
                        loSqlReader.Close();
                        loSqlReader.Dispose();
                    }
                    if (loSqlCommand != null)
                        loSqlCommand.Dispose();
                    if (null != loConn)
                    {
                        loConn.Close();
                        loConn.Dispose();
                    }
                }
                #endregion
            }
            return loClients;
        }
        #endregion

        #region GetClientsByStatus
        public static List<Client> GetClientsByStatus(int iOrgId, int iOffId, int UserId, ClientCurrentStatus iStatus, out Exception iErr)
        {
            List<Client> liClients = new List<Client>();
            iErr = null;
            return liClients;
        }
        #endregion

        #region GetLinkedClient
        /// <summary>
        /// Finds, or creates when iForceCreate is set, the client linked to a user, then fills it
        /// from that user's data. Returns null when no id is found or the lookup failed.
        /// </summary>
        public static Client GetLinkedClient(int iLinkedUserId, LinkTypes iLinkType, int iOrgId, int iByUserId, bool iForceCreate, out Exception iErr)
        {
            Client loClient = null;
            var loClientId = GetLinkedClientId(iLinkedUserId, iLinkType, iOrgId, iByUserId, iForceCreate, out iErr);
            if (loClientId > ClassBase.NEW_ID && iErr == null)
            {
                loClient = new Client();
                loClient.Id = loClientId;
                // Org.Id and DefaultUserId are set first, but FillClientWithUserData overwrites
                // both from the user record when it succeeds.
                loClient.Org.Id = iOrgId;
                loClient.DefaultUserId = iLinkedUserId;
                FillClientWithUserData(iLinkedUserId, iOrgId, ref loClient, iLinkType, out iErr);
            }
            return loClient;
        }
        /// <summary>
        /// Takes Id2 of the first link returned. With no link and no lookup error, a client is
        /// created only when iForceCreate is set; otherwise ClassBase.NEW_ID comes back.
        /// </summary>
        public static int GetLinkedClientId(int iLinkedUserId, LinkTypes iLinkType, int iOrgId, int iByUserId, bool iForceCreate, out Exception iErr)
        {
            int loClientId = ClassBase.NEW_ID;
            List<PeopleLink> loLinks = PeopleLinkDAO.GetLinkedClient(iLinkedUserId, iLinkType, out iErr);
            if (loLinks.Count > 0)
            {
                loClientId = loLinks[0].Id2;
            }
            else if (loClientId == ClassBase.NEW_ID && iErr == null)
            {
                if (iForceCreate) //then create client
                    loClientId = CreateLinkedClient(iLinkedUserId, iLinkType, iOrgId, iByUserId, out iErr);
            }
            return loClientId;
        }
        /// <summary>
        /// Saves a new client that carries only the organisation and link references, then marks it
        /// IMPORTED and records the link. This makes later reads fill it from the user's data
        /// instead of its own columns.
        /// </summary>
        private static int CreateLinkedClient(int iLinkedUserId, LinkTypes iLinkType, int iOrgId, int iByUserId, out Exception iErr)
        {
            Client loClient = new Client();
            loClient.Org.Id = iOrgId;
            loClient.DefaultUserId = iLinkedUserId;
            loClient.ReferenceLinkId = iLinkedUserId;
            loClient.ReferenceLinkType = iLinkType;
            // Only the client row is saved; the three false flags skip contacts, locations and
            // alerts.
            int NewClientId = ClientSave(loClient, iByUserId, true, false, false, false, out iErr).Id;
            if (iErr == null && NewClientId > ClassBase.NEW_ID)
            {
                ClientUpdateStatus(NewClientId, iByUserId, StatusType.IMPORTED, out iErr);
                // The status update and the link save both write iErr, so an error from the first
                // is replaced by the result of the second. The new id is returned even if either
                // fails.
                PeopleLinkDAO.SaveLinkedClient(iLinkedUserId, NewClientId, iLinkType, out iErr);
            }
            return NewClientId;
        }

        /// <summary>
        /// Copies the user's identity, office, status, image, login details and organisation onto
        /// the client. It adds one mobile contact from ContactNum and one location from Address,
        /// and returns true on success. It expects ioClient's Contacts, Locations and
        /// AssociatedOffices to be non-null, since it adds to them.
        /// </summary>
        private static bool FillClientWithUserData(int iUserId, int iOrgId, ref Client ioClient, LinkTypes iLinkType, out Exception iErr)
        {
            User loUser = UserDAO.GetUserById(iUserId, iOrgId, CompactType.SIMPLE, out iErr, true);
            if (iErr == null)
            {
                ioClient.Title = loUser.Title;
                ioClient.FirstName = loUser.FirstName;
                ioClient.MiddleName = loUser.MiddleName;
                ioClient.LastName = loUser.LastName;
                ioClient.Sex = loUser.Sex;
                ioClient.DefaultUserId = iUserId;
                // The user's default office is both added to AssociatedOffices and made the
                // client's default office.
                ioClient.AssociatedOffices.Add(loUser.DefOffice);
                ioClient.DefOffice = loUser.DefOffice;
                ioClient.Status = loUser.Status;
                ioClient.ImageFile = loUser.ImageFile;
                Contact loContact = new Contact();
                loContact.Type = ContactType.Mobile;
                loContact.Value = loUser.ContactNum;
                ioClient.Contacts.Add(loContact);
                Location loLocation = new Location();
                loLocation.Address1 = loUser.Address;
                ioClient.Locations.Add(loLocation);
                // The client's Org object is replaced by the user's, so any Org.Id set earlier by
                // the caller does not survive.
                ioClient.Org = loUser.Org;
                ioClient.Password = loUser.Password;
                ioClient.Username = loUser.UserName;
                ioClient.ReferenceLinkId = iUserId;
                ioClient.ReferenceLinkType = iLinkType;
                return true;
            }
            return false;
        }
        #endregion GetLinkedClient

        #region GetClientNameById
        /// <summary>
        /// Returns an empty string when the client is not found or an error occurs.
        /// </summary>
        public static string GetClientNameById(int iClientId, out Exception iErr)
        {
            return GetClientNameById(new object[] { iClientId }, out iErr);
        }
        public static string GetClientNameById(object[] iArgs, out Exception iErr)
        {
            string ClientName = string.Empty;
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var JsonData = JsonConvert.SerializeObject(iArgs);
                JsonData = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetClientNameById"), JsonData, MethodType.GET, out iErr);
                if (iErr == null)
                {
                    if (!string.IsNullOrWhiteSpace(JsonData))
                    {
                        ClientName = JsonConvert.DeserializeObject<string>(JsonData);
                    }
                }
            }
            else
            {
                int ClientId = Convert.ToInt32(iArgs[0]);
                // Builds one text value as title id, first name and last name joined by '|', for
                // example "2|Ann|Lee", which GetFullName then formats. Under SQL Server's default
                // null handling, a null part makes the whole value null, which reads back as an
                // empty string.
                string loSqlQuery = "SELECT CONVERT(VARCHAR, a.tTitle_id) + '|' " +
                                    " + CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.efn)) + '|' " +
                                    " + CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.eln)) AS name " +
                                    " FROM cClient AS a WHERE a.id = @id";
                SqlConnection loConn = ConnectionManager.SqlConnect();
                SqlCommand loSqlCommand = new SqlCommand(loSqlQuery, loConn);
                loSqlCommand.CommandType = System.Data.CommandType.Text;
                loSqlCommand.Parameters.Add("@ramz", System.Data.SqlDbType.VarChar).Value = Ramz.spRamz;
                loSqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = ClientId;
                SqlDataReader loSqlReader = null;
                try
                {
                    loSqlReader = loSqlCommand.ExecuteReader();
                    if (loSqlReader.HasRows)
                    {
                        loSqlReader.Read();
                        ClientName = BLUE.Global.Abstract.Tools.GetFullName(loSqlReader["name"].ToString());
                    }
                }
                catch (Exception loErr)
                {
                    iErr = loErr;
                }
                finally
                {
                    if (loSqlReader != null)
                    {
                        loSqlReader.Close();
                        loSqlReader.Dispose();
                    }
                    if (loSqlCommand != null)
                        loSqlCommand.Dispose();
                    if (null != loConn)
                    {
                        loConn.Close();
                        loConn.Dispose();
                    }
                }
            }
            return ClientName;
        }
        #endregion

        #region ClientsWithHistoryGet
        /// <summary>
        /// iOnComplete is handed only to the remote request; on the local path it is never called.
        /// </summary>
        public static List<Client> ClientsWithHistoryGet(int iOrgId, int iOffId, DateTime iFrom, DateTime iTo, int iUserId, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete= null)
        {
            return ClientsWithHistoryGet(new object[] { iOrgId, iOffId, iFrom.Ticks, iTo.Ticks, iUserId }, out iErr, iOnComplete);
        }
        public static List<Client> ClientsWithHistoryGet(object[] iArgs, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
        {
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var JsonData = JsonConvert.SerializeObject(iArgs);
                // The overload that takes a completion handler is used here, and it reports its
                // error through ref instead of out.
                JsonData = GenericWebApi.SendWebApiRequest(iOnComplete, "DAO", GenericWebApi.GetCaller("ClientsWithHistoryGet"), JsonData, MethodType.GET, ref iErr);
                if (iErr == null)
                {
                    if (!string.IsNullOrWhiteSpace(JsonData))
                    {
                        // The response is parsed with Client.ParseClientList rather than plain
                        // deserialization, and the true flag marks the text as coming from the web
                        // API.
                        return Client.ParseClientList(JsonData, true); //because coming in from web api
                    }
                }
                // On the remote path a failure or an empty response returns null, while the local
                // path always returns a list, which is empty on error.
                return null;
            }
            else
            {
                #region ExtractParameters
                int OrgId = Convert.ToInt32(iArgs[0]);
                int OffId = Convert.ToInt32(iArgs[1]);
                DateTime From = new DateTime(Convert.ToInt64(iArgs[2]));
                DateTime To = new DateTime(Convert.ToInt64(iArgs[3]));
                int UserId = Convert.ToInt32(iArgs[4]);
                #endregion

                List<Client> loClients = new List<Client>();
                SqlConnection loConn = ConnectionManager.SqlConnect();
                SqlCommand loSqlCommand = new SqlCommand("ClientsWithHistoryGet_2", loConn);
                loSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                SqlDataReader loSqlReader = null;
                // From is raised to 1 January 1900 and To is capped at the current local time, so
                // open-ended ranges built from MinValue and MaxValue still fit the DateTime
                // parameters.
                var MinDate = new DateTime(1900, 1, 1);
                if (From < MinDate)
                    From = MinDate;
                if (To > DateTime.Now)
                    To = DateTime.Now;
                loSqlCommand.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = OrgId;
                loSqlCommand.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = OffId;
                loSqlCommand.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = UserId;
                loSqlCommand.Parameters.Add("@from", System.Data.SqlDbType.DateTime).Value = From;
                loSqlCommand.Parameters.Add("@to", System.Data.SqlDbType.DateTime).Value = To;
                loSqlCommand.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Ramz.spRamz;
                try
                {
                    loSqlReader = loSqlCommand.ExecuteReader();
                    if (loSqlReader.HasRows)
                    {
                        while (loSqlReader.Read())
                        {
                            // Rows are mapped directly by the Client constructor; this query loads
                            // no contacts or locations.
                            Client loClient = new Client(loSqlReader);
                            loClients.Add(loClient);
                        }
                    }
                }
                catch (Exception loErr)
                {
                    iErr = loErr;
                }
                finally
                {
                    if (loSqlReader != null)
                    {
                        loSqlReader.Close();
                        loSqlReader.Dispose();
                    }
                    if (loSqlCommand != null)
                        loSqlCommand.Dispose();
                    if (null != loConn)
                    {
                        loConn.Close();
                        loConn.Dispose();
                    }
                }
                return loClients;
            }
        }
        #endregion

        #region SearchClientsByStatus
        /// <summary>
        /// Forwards the filter, status, organisation, office, user and the flag for seeing all
        /// patients as one object array, in that order, along with the optional completion handler.
        /// </summary>
        public static List<Client> SearchClientsByStatus(string iFilter, StatusType iStatus, int iOrgId, int iOfficeId, int iUserId, bool iUserIsPrivyToAllPatients, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
        {
            return SearchClientsByStatus(new object[] { iFilter, iStatus, iOrgId, iOfficeId, iUserId, iUserIsPrivyToAllPatients }, out iErr, iOnComplete);
        }
        #endregion
    }
}
