/*
 * Reads and writes client history entries and loads client signatures. Each public operation has a
 * typed overload that packs its arguments into an object array. The array overload then takes one
 * of two paths. On a networked client that is not the server, it serializes the array as JSON and
 * sends it to the web API. Otherwise it runs SQL against the local connection. History reads first
 * load raw HistoryItem rows and then pass them to ClientHistoryGetAux, which fills in the user,
 * office name, referenced object, status and latest revision of each entry. Exceptions raised
 * while SQL executes are caught and returned through an out Exception.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.DB.Briefcase;
using BLUE.DB.ChairSide;
using BLUE.DB.Financial;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Static class to encapsulate DB access to clients
    /// </summary>
    public static partial class ClientDAO
    {
        /// <summary>
        /// Loads one signature by the id held in the first element of iArgs. A networked client
        /// forwards the array to the web API and deserializes the reply; otherwise the cSigniture
        /// table is queried directly. A missing row, an empty reply or a caught error leaves the
        /// default-constructed ClientSigniture in res, with any error in iErr.
        /// </summary>
        public static ClientSigniture ClientSignitureGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            var res = new ClientSigniture();


            // The same argument array becomes the request body, so its element order must match
            // what the local branch below reads.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = JsonConvert.SerializeObject(iArgs);
                body = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), body, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(body))
                {
                    res = JsonConvert.DeserializeObject<ClientSigniture>(body);
                }

                return res;
            }

            // Convert.ToInt32 is used rather than a cast because the element may be an int from a
            // local caller or a long once Json.NET has deserialized the array.
            var id = Convert.ToInt32(iArgs[0]);

            var con = ConnectionManager.SqlConnect();
            var cmd = new SqlCommand("SELECT * FROM cSigniture WHERE id = @id", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;

            SqlDataReader reader = null;

            try
            {
                reader = cmd.ExecuteReader();
                // HasRows guards the single Read; with no matching row the empty instance created
                // above is returned.
                if (reader.HasRows)
                {
                    reader.Read();

                    res = new ClientSigniture(reader);
                }
            }
            catch (Exception Ex)
            {
                // The error goes back through iErr instead of being thrown; if the ClientSigniture
                // constructor failed, res is still the empty instance.
                iErr = Ex;
            }
            finally
            {
                // Cleanup runs on success and failure alike; the reader is still null when
                // ExecuteReader itself threw.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }

                if (cmd != null)
                    cmd.Dispose();

                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Wraps the item as the only array element, the shape that the array overload and the web
        /// API body expect.
        /// </summary>
        public static bool HistoryItemAdd(HistoryItem iHistItem, out Exception iErr)
        {
            return HistoryItemAdd(new object[] { iHistItem }, out iErr);
        }

        /// <summary>
        /// Saves one history entry and reports success as a bool. Only the local branch writes the
        /// database-generated id back into the item's Id; the network branch returns just the bool
        /// sent back by the server.
        /// </summary>
        public static bool HistoryItemAdd(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool retVal = false;

            // Network branch: the array is POSTed and the reply is read as a JSON bool; an error
            // or empty reply leaves false.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = JsonConvert.SerializeObject(iArgs);
                body = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), body, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(body))
                {
                    retVal = JsonConvert.DeserializeObject<bool>(body);
                }
            }
            else
            {
                HistoryItem iHistItem;

                // Json.NET turns an object inside an object[] into a JObject, so that form is
                // deserialized into a HistoryItem; a direct cast works only when a HistoryItem
                // instance was passed.
                if (iArgs[0] is JObject)
                {
                    iHistItem = JsonConvert.DeserializeObject<HistoryItem>(iArgs[0].ToString());
                }
                else
                {
                    iHistItem = (HistoryItem)iArgs[0];
                }

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("ClientHistorySave", con);
                cmd.CommandType = CommandType.StoredProcedure;

                // ByUser, RefPrimaryObject and RefSecondaryObject are dereferenced here, before
                // the try, so a null among them throws out of the method instead of being reported
                // through iErr.
                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iHistItem.ClientId;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = iHistItem.ByUser.Id;

                // The action enum is sent as its numeric code.
                cmd.Parameters.Add("@tAction_id", SqlDbType.Int).Value = (short)iHistItem.Type;
                cmd.Parameters.Add("@_table1_id", SqlDbType.Int).Value = iHistItem.RefPrimaryObject.Id;
                cmd.Parameters.Add("@_table2_id", SqlDbType.Int);
                cmd.Parameters.Add("@parent_id", SqlDbType.BigInt);

                // An Id of -1 means there is no secondary object and is stored as SQL NULL; for
                // example, Id -1 becomes NULL and Id 42 stays 42.
                if (iHistItem.RefSecondaryObject.Id == -1)
                {
                    cmd.Parameters["@_table2_id"].Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters["@_table2_id"].Value = iHistItem.RefSecondaryObject.Id;
                }

                // The same -1 convention applies to the session: an entry outside a client session
                // gets NULL in @parent_id.
                if (iHistItem.ClientSessionId == -1)
                {
                    cmd.Parameters["@parent_id"].Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters["@parent_id"].Value = iHistItem.ClientSessionId;
                }

                // The procedure returns the new entry's id through this output parameter; it is
                // typed BigInt, so it reads back as a long.
                cmd.Parameters.Add("@id", SqlDbType.BigInt);
                cmd.Parameters["@id"].Direction = ParameterDirection.Output;
                cmd.Parameters["@id"].Value = -1;

                try
                {
                    cmd.ExecuteNonQuery();

                    // The cast expects the procedure to have set @id; a NULL output would make the
                    // cast throw, and the catch then returns false with iErr set.
                    iHistItem.Id = (long)cmd.Parameters["@id"].Value;

                    retVal = true;
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();

                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Typed entry for one page of history around a point in time; the argument order here
        /// fixes the array positions 0 to 8 read by ClientHistoryGetQuickPage.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGetPage(int iClientId, int iOrgId, int iLanguageId, DateTime iSearchTime, string iFilter, int iUserId, int iPrevious, int iAfter, int iOffId, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
        {
            // The search time travels as its Ticks so it survives JSON as a plain number;
            // ClientHistoryGetQuickPage rebuilds the DateTime from it.
            return ClientHistoryGetPage(new object[] { iClientId, iOrgId, iLanguageId, iSearchTime.Ticks, iFilter, iUserId, iPrevious, iAfter, iOffId }, out iErr, iOnComplete);
        }

        /// <summary>
        /// Returns a page of enriched history items; on the network branch the result is null when
        /// the request fails or the reply is empty. Only the web API call receives iOnComplete; the
        /// local branch does not use it.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGetPage(object[] iArgs, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
        {
            iErr = null;
            List<HistoryItem> retVal = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = JsonConvert.SerializeObject(iArgs);
                // This SendWebApiRequest overload takes the completion handler and reports its
                // error through ref rather than out.
                body = GenericWebApi.SendWebApiRequest(iOnComplete, "DAO", GenericWebApi.GetCaller(), body, MethodType.GET, ref iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(body))
                {
                    retVal = HistoryItem.ParseClientHistoryItems(body);
                }
            }
            else
            {
                // Locally the raw page is loaded first and then enriched; an error from the page
                // query takes precedence over the error from ClientHistoryGetAux.
                var res = ClientHistoryGetQuickPage(iArgs, out iErr);
                Exception pageErr = iErr;

                // Org and language are needed again for enrichment, so they are read from the same
                // positions 1 and 2 used by the page query.
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iLanguageId = Convert.ToInt32(iArgs[2]);

                retVal = ClientHistoryGetAux(res, iOrgId, iLanguageId, out iErr);
                if (pageErr != null)
                    iErr = pageErr;
            }

            return retVal;
        }

        /// <summary>
        /// Runs the paging stored procedure and turns each row into a bare HistoryItem, with no
        /// users, offices or referenced objects resolved; ClientHistoryGetPage adds those
        /// afterwards.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGetQuickPage(object[] iArgs, out Exception iErr)
        {
            int iClientId = Convert.ToInt32(iArgs[0]);
            int iOrgId = Convert.ToInt32(iArgs[1]);
            int iLanguageId = Convert.ToInt32(iArgs[2]);

            // Element 3 holds ticks rather than a DateTime, matching how the typed overload packs
            // it.
            DateTime iSearchTime = new DateTime(Convert.ToInt64(iArgs[3]));
            // The filter element must be a string or null; any other type throws here, outside the
            // try.
            string iFilter = (string)iArgs[4];
            int iUserId = Convert.ToInt32(iArgs[5]);
            int iPrevious = Convert.ToInt32(iArgs[6]);
            int iAfter = Convert.ToInt32(iArgs[7]);
            // The office id is optional: an array of only eight elements gets -1.
            int iOffId = iArgs.Length > 8 ? Convert.ToInt32(iArgs[8]) : -1;

            var con = ConnectionManager.SqlConnect();
            var cmd = new SqlCommand("ClientHistoryGetPage_220221", con);
            cmd.CommandType = CommandType.StoredProcedure;

            var retVal = new List<HistoryItem>();
            SqlDataReader reader = null;
            iErr = null;

            // SqlDbType.DateTime cannot hold dates before 1753, so earlier values are raised to
            // 1900-01-01. A default DateTime (0 ticks, year 1) would otherwise fail when the
            // parameter is sent; after the clamp it goes out as 1900-01-01.
            var mMinimum = new DateTime(1900, 1, 1);
            if (iSearchTime < mMinimum)
                iSearchTime = mMinimum;

            cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
            cmd.Parameters.Add("@tSearch", SqlDbType.DateTime).Value = iSearchTime;
            cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = iFilter;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = iUserId;
            cmd.Parameters.Add("@previous", SqlDbType.Int).Value = iPrevious;
            cmd.Parameters.Add("@after", SqlDbType.Int).Value = iAfter;
            cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;

            // If reading fails partway, the rows already mapped stay in retVal and are returned
            // together with the error.
            try
            {
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var newItem = new HistoryItem(reader);
                        retVal.Add(newItem);
                    }
                }
            }
            catch (Exception Ex)
            {
                iErr = Ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }

                if (cmd != null)
                    cmd.Dispose();

                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Typed entry for a time range. From, to and the after marker are all passed as ticks, and
        /// positions 0 to 2 match the page variant, so org and language are read at 1 and 2 in
        /// both.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGet(int iClientId, int iOrgId, int iLanguageId, DateTime iFrom, DateTime iTo, string iFilter, int iUserId, long iAfterTicks, int iOffId, out Exception iErr)
        {
            return ClientHistoryGet(new object[] { iClientId, iOrgId, iLanguageId, iFrom.Ticks, iTo.Ticks, iFilter, iUserId, iAfterTicks, iOffId }, out iErr);
        }

        /// <summary>
        /// Returns enriched history for a range; on the network branch the result is null when the
        /// call fails or the reply is empty.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<HistoryItem> retVal = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = JsonConvert.SerializeObject(iArgs);
                body = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), body, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(body))
                {
                    retVal = HistoryItem.ParseClientHistoryItems(body);
                }
            }
            else
            {
                // Org and language are read here for the enrichment step; the other positions are
                // left to ClientHistoryGetQuick, which receives the whole array.
                int iClientId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iLanguageId = Convert.ToInt32(iArgs[2]);

                // As in ClientHistoryGetPage, an error from loading the raw rows takes precedence
                // over one from enrichment.
                var res = ClientHistoryGetQuick(iArgs, out iErr);
                Exception quickErr = iErr;

                retVal = ClientHistoryGetAux(res, iOrgId, iLanguageId, out iErr);
                if (quickErr != null)
                    iErr = quickErr;
            }

            return retVal;
        }

        /// <summary>
        /// The array order here is org, office, client, filter, unlike the other history calls; the
        /// array overload reads the elements in this same order.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGetByOffId(int iOrgId, int iOffId, int iClientId, string iFilter, out Exception iErr)
        {
            return ClientHistoryGetByOffId(new object[] { iOrgId, iOffId, iClientId, iFilter }, out iErr);
        }

        /// <summary>
        /// Loads history for one client, or for all clients when the client id is negative. Only
        /// entries whose office is null, 0 or the given office are kept, and only the listed action
        /// types, oldest first. The result starts as an empty list, so unlike the other history
        /// readers a failed network call returns an empty list rather than null.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGetByOffId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<HistoryItem> retVal = new List<HistoryItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = JsonConvert.SerializeObject(iArgs);
                body = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), body, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(body))
                {
                    retVal = HistoryItem.ParseClientHistoryItems(body);
                }
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int iClientId = Convert.ToInt32(iArgs[2]);
                // The filter is a comma-separated list of action type ids; a null filter is
                // treated like an empty one below.
                string iTypes = Convert.ToString(iArgs[3]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand(string.Empty, con);

                var typeParams = new List<string>();
                // Each token that parses as an integer after trimming becomes its own parameter,
                // @type0, @type1 and so on, and other tokens are skipped. For "3, 7,x,12" the
                // parameters are @type0=3, @type1=7 and @type2=12, and the IN list reads
                // @type0,@type1,@type2.
                foreach (var typeText in (iTypes ?? string.Empty).Split(','))
                {
                    int typeId;
                    if (int.TryParse(typeText.Trim(), out typeId))
                    {
                        var paramName = "@type" + typeParams.Count;
                        cmd.Parameters.Add(paramName, SqlDbType.Int).Value = typeId;
                        typeParams.Add(paramName);
                    }
                }

                // With no valid type id the condition becomes IN (NULL), which no row satisfies,
                // so nothing is returned. A negative client id drops the client condition;
                // @client_id is still added below but the text does not reference it.
                cmd.CommandText = "SELECT a.* FROM cClientHistory a  WHERE " + (iClientId < 0 ? "" : "a.client_id = @client_id AND ") + "( a.off_id is null OR a.off_id in ( 0, @off_id)) AND a.tAction_id in (" + (typeParams.Count > 0 ? string.Join(",", typeParams) : "NULL") + ") ORDER BY timeStamp ASC";
                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
                cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;

                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;
                iErr = null;

                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            HistoryItem newItem = new HistoryItem(reader);
                            retVal.Add(newItem);
                        }
                    }

                    // Enrichment runs inside the try with language id 1, so exceptions it throws
                    // are reported through iErr like query errors.
                    retVal = ClientHistoryGetAux(retVal, iOrgId, 1, out iErr);
                }
                catch (Exception Ex)
                {
                    // After a failure retVal holds whatever rows were read, possibly only partly
                    // enriched.
                    iErr = Ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fills in each history item in place and returns the same list instance. For each item it
        /// replaces the user stub with the loaded User and fills in the office name. It also swaps
        /// the reference stub for the object loaded by the DAO that matches the action type, copies
        /// that object's status and attaches the latest revision. The user and office dictionaries
        /// live only for this call. iHistoryItems must not be null, since it is enumerated
        /// directly.
        /// </summary>
        public static List<HistoryItem> ClientHistoryGetAux(List<HistoryItem> iHistoryItems, int iOrgId, int iLanguageId, out Exception iErr)
        {
            iErr = null;

            //Let's cache user name and avoid doing more then one request for every new user detected
            var cachedUsers = new Dictionary<int, User>();
            // Maps office id to name; it is filled the same way as the user cache.
            var cacheOff = new Dictionary<int, string>();

            foreach (var tmpObj in iHistoryItems)
            {
                // The stub's ByUser.Id selects the cache entry.
                if (cachedUsers.ContainsKey(tmpObj.ByUser.Id))
                {
                    tmpObj.ByUser = cachedUsers[tmpObj.ByUser.Id];
                }
                else
                {
                    tmpObj.ByUser = UserDAO.GetUserById(tmpObj.ByUser.Id, iOrgId, default(CompactType), out iErr, true);
                    // The entry is keyed by the Id of the user just returned, read after the
                    // assignment.
                    cachedUsers.Add(tmpObj.ByUser.Id, tmpObj.ByUser);
                }

                // Office ids of -1 or below mean there is no office, and the name is left as it
                // is.
                if (tmpObj.Off.Id > -1)
                {
                    if (cacheOff.ContainsKey(tmpObj.Off.Id))
                    {
                        tmpObj.Off.Name = cacheOff[tmpObj.Off.Id];
                    }
                    else
                    {
                        tmpObj.Off.Name = OfficeDAO.GetOfficeNameById(tmpObj.Off.Id, out iErr);
                        cacheOff.Add(tmpObj.Off.Id, tmpObj.Off.Name);
                    }
                }

                // The action type says what kind of record RefPrimaryObject.Id refers to, and the
                // matching loader replaces the stub with the loaded object. Several types share a
                // loader; for example, every note, star and message action uses GetNoteById.
                switch (tmpObj.Type)
                {
                    case ActionTypes.OPEN_PRESENTATION:
                    case ActionTypes.OPEN_VIRTUAL_PRESENTATION:
                        tmpObj.RefPrimaryObject = PPresentationDAO.GetByPresId(tmpObj.RefPrimaryObject.Id, iOrgId, iLanguageId, false, false, out iErr);
                        break;

                    case ActionTypes.OPEN_SERIES:
                        tmpObj.RefPrimaryObject = PSeriesDAO.Get(tmpObj.RefPrimaryObject.Id, iOrgId, iLanguageId, out iErr);
                        break;

                    case ActionTypes.OPEN_SCENE:
                        tmpObj.RefPrimaryObject = PSceneDAO.GetById(tmpObj.RefPrimaryObject.Id, iLanguageId, false, out iErr);
                        break;

                    case ActionTypes.OPEN_CLIENT:
                    case ActionTypes.CLOSE_CLIENT:
                    case ActionTypes.UPDATE_CLIENT:
                    case ActionTypes.MERGE_CLIENT:
                        tmpObj.RefPrimaryObject = GetClient(tmpObj.RefPrimaryObject.Id, iOrgId, false, false, false, false, -1, out iErr);
                        break;

                    case ActionTypes.ALERT_CLOSED:
                    case ActionTypes.ALERT_OPEN:
                        tmpObj.RefPrimaryObject = GetAlertById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.CONTACT_CREATED:
                    case ActionTypes.CONTACT_UPDATED:
                        tmpObj.RefPrimaryObject = GetContactById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.LOCATION_CREATED:
                    case ActionTypes.LOCATION_UPDATED:
                        tmpObj.RefPrimaryObject = GetLocationById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.NOTE_CREATED:
                    case ActionTypes.NOTE_UPDATED:
                    case ActionTypes.STAR_CREATED:
                    case ActionTypes.STAR_UPDATED:
                    case ActionTypes.MESSAGE_SENT:
                    case ActionTypes.MESSAGE_REPLIED:
                    case ActionTypes.MESSAGE_REPLY_SENT:
                    case ActionTypes.MESSAGE_READ:
                    case ActionTypes.NOTE_STAR_UPDATED:
                    case ActionTypes.NOTE_DELETED:
                        tmpObj.RefPrimaryObject = GetNoteById(tmpObj.RefPrimaryObject.Id, iOrgId, 2, out iErr);
                        break;

                    case ActionTypes.IMAGE_CREATED:
                    case ActionTypes.IMAGE_UPDATED:
                    case ActionTypes.IMAGE_DELETED:
                    case ActionTypes.VIDEO_ADDED:
                    case ActionTypes.ANALYSIS_ADDED:
                    case ActionTypes.IMAGE_SAVED_PREVIEW:
                    case ActionTypes.IMAGE_EDIT_DIGNOSTIC:
                    case ActionTypes.IMAGE_DELETE_DIGNOSTIC:
                    case ActionTypes.IMAGE_ADD_DIGNOSTIC:
                    case ActionTypes.VIDEO_UPDATED:
                        tmpObj.RefPrimaryObject = ClientImageDAO.ClientImageGetById(tmpObj.RefPrimaryObject.Id, iOrgId, false, out iErr);
                        break;

                    case ActionTypes.LAYOUT_CREATED:
                    case ActionTypes.LAYOUT_UPDATED:
                    case ActionTypes.INFORMS_TEMPLATE_CREATED:
                        tmpObj.RefPrimaryObject = LayoutDAO.LayoutGetById(tmpObj.RefPrimaryObject.Id, iOrgId, 2, false, false, out iErr);
                        break;

                    case ActionTypes.OFFICE_FILLED:
                    case ActionTypes.OFFICE_SIGNED:
                    case ActionTypes.OFFICE_DELETED:
                    case ActionTypes.INFORMS_COMPLETED:
                    case ActionTypes.INFORMS_SIGNED:
                    case ActionTypes.INFORMS_DELETED:
                        tmpObj.RefPrimaryObject = FormDAO.CompletedFormGetById(tmpObj.RefPrimaryObject.Id, iOrgId, false, out iErr);
                        break;

                    case ActionTypes.OFFICE_CREATED:
                    case ActionTypes.OFFICE_UPDATED:
                    case ActionTypes.OFFICE_UN_DELETED:
                    case ActionTypes.OFFICE_CHANGE_LOCK_STATE:
                        tmpObj.RefPrimaryObject = OfficeDAO.OfficeGetById(tmpObj.RefPrimaryObject.Id, iOrgId, out iErr, true);
                        break;

                    case ActionTypes.ANESTHETICS_CREATED:
                    case ActionTypes.ANESTHETICS_UPDATED:
                        tmpObj.RefPrimaryObject = AnestheticsDAO.AnestheticsGetById(tmpObj.RefPrimaryObject.Id, iOrgId, out iErr);
                        break;

                    case ActionTypes.FILLING_CREATED:
                    case ActionTypes.FILLING_UPDATED:
                        tmpObj.RefPrimaryObject = FillingDAO.FillingGetById(tmpObj.RefPrimaryObject.Id, iOrgId, out iErr);
                        break;

                    case ActionTypes.OPEN_SESSION:
                    case ActionTypes.CLOSE_SESSION:
                    case ActionTypes.CLOSE_CLIENT_SESSION:
                        tmpObj.RefPrimaryObject = ClientSessionGetById(tmpObj.RefPrimaryObject.Id, iOrgId, false, "", out iErr);
                        break;

                    case ActionTypes.CLIENT_MAIL_CREATED:
                    case ActionTypes.CLIENT_MAIL_DELETED:
                        tmpObj.RefPrimaryObject = MailDAO.EmailTransactionGetById(tmpObj.RefPrimaryObject.Id, iOrgId, out iErr);
                        break;

                    case ActionTypes.CLIENT_BODY_COMP_ADD:
                    case ActionTypes.CLIENT_BODY_COMP_EDIT:
                    case ActionTypes.CLIENT_BODY_COMP_DELETE:
                    case ActionTypes.CLIENT_BODY_COMP_GOAL_ADD:
                    case ActionTypes.CLIENT_BODY_COMP_GOAL_EDIT:
                    case ActionTypes.CLIENT_BODY_COMP_GOAL_DELETE:
                    case ActionTypes.CLIENT_BODY_COMP_GOAL_SUCCESS:
                    case ActionTypes.CLIENT_BODY_COMP_MEASURE_ADD:
                    case ActionTypes.CLIENT_BODY_COMP_MEASURE_EDIT:
                    case ActionTypes.CLIENT_BODY_COMP_MEASURE_DELETE:
                        tmpObj.RefPrimaryObject = ClientBodyRecordGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.CLIENT_CALL_OUT:
                    case ActionTypes.CLIENT_CALL_IN:
                        tmpObj.RefPrimaryObject = ClientCallTransactionGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.ASSINATURE_ADDED:
                    case ActionTypes.ASSINATURE_UPDATED:
                    case ActionTypes.ASSINATURE_DELETED:
                    case ActionTypes.ASSINATURE_SENDED:
                        tmpObj.RefPrimaryObject = ClientSignitureGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.CLIENT_MEDS_CREATE:
                        tmpObj.RefPrimaryObject = ClientMedsDAO.GetById(tmpObj.RefPrimaryObject.Id, -1, false, out iErr);
                        break;

                    case ActionTypes.CLIENT_MEDS_ITEM_NEW:
                        tmpObj.RefPrimaryObject = ClientMedsDAO.ItemGetById(tmpObj.RefPrimaryObject.Id, false, out iErr);
                        break;

                    case ActionTypes.CLIENT_MEDS_ITEM_UPDATE:
                    case ActionTypes.CLIENT_MEDS_ITEM_AGREE:
                    case ActionTypes.CLIENT_MEDS_ITEM_REMOVE:
                        tmpObj.RefPrimaryObject = ClientMedsDAO.ItemHistGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.CLIENT_BILL_CREATE:
                    case ActionTypes.CLIENT_BILL_CLOSE:
                        tmpObj.RefPrimaryObject = ServiceBillDAO.GetBillById(tmpObj.RefPrimaryObject.Id, iOrgId, true, out iErr);
                        break;

                    case ActionTypes.APPOINTMENT_ADDED:
                        tmpObj.RefPrimaryObject = ScheduleDAO.NextAppointmentGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.APPOINTMENT_MODIFIED:
                        tmpObj.RefPrimaryObject = ScheduleDAO.AppointmentGetById(tmpObj.RefPrimaryObject.Id, -1, out iErr);
                        break;

                    case ActionTypes.PEOPLELINK_ADDED:
                    case ActionTypes.PEOPLELINK_REMOVED:
                        tmpObj.RefPrimaryObject = PeopleLinkDAO.GetLinksById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.TREATMENT_ADDED:
                    case ActionTypes.TREATMENT_TOOTH_ACTION_ADDED:
                    case ActionTypes.TREATMENT_ACTION_REMOVED:
                    case ActionTypes.TREATMENT_ACTION_UPDATED:

                    case ActionTypes.TREATMENT_SKELETAL_ACTION_ADDED:
                        tmpObj.RefPrimaryObject = TreatmentDAO.TreatmentGetById(tmpObj.RefPrimaryObject.Id, iOrgId, out iErr);
                        break;

                    case ActionTypes.BROADCAST_ANNONCEMENT_SENT:
                    case ActionTypes.BROADCAST_ANNONCEMENT_READ:
                        tmpObj.RefPrimaryObject = BroadcastDAO.BroadcastItemGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.BROADCAST_SMS_SENT:
                    case ActionTypes.BROADCAST_SMS_READ:
                    case ActionTypes.BROADCAST_SMS_REPLY:
                        tmpObj.RefPrimaryObject = ConnectDAO.ConnectItemGetById(tmpObj.RefPrimaryObject.Id, iOrgId, iLanguageId, true, out iErr);
                        break;

                    case ActionTypes.BROADCAST_EMAIL_SENT:
                    case ActionTypes.BROADCAST_EMAIL_READ:
                        // Email broadcast entries resolve their reference as a contact, using the
                        // same loader as CONTACT_CREATED and CONTACT_UPDATED.
                        tmpObj.RefPrimaryObject = GetContactById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    case ActionTypes.INSURANCE_CLAIM_TRANSACTION:
                        tmpObj.RefPrimaryObject = InsuranceDAO.ClaimTransactionGetById(tmpObj.RefPrimaryObject.Id, out iErr);
                        break;

                    // Payment creation and liquidation resolve to the bill; the reversal types
                    // below resolve to the payment itself.
                    case ActionTypes.PAYMENT_CREATED:
                    case ActionTypes.PAYMENT_LIQUIDATED:
                        tmpObj.RefPrimaryObject = ServiceBillDAO.GetBillById(tmpObj.RefPrimaryObject.Id, iOrgId, true, out iErr);
                        break;

                    case ActionTypes.PAYMENT_REVERSAL_INSERTED:
                    case ActionTypes.PAYMENT_REVERSAL_PERFORMED:
                        tmpObj.RefPrimaryObject = ServiceBillDAO.PaymentGetById(tmpObj.RefPrimaryObject.Id, iOrgId, StatusType.Active, ((short)-1).ToString(), out iErr);
                        break;

                    // Consent entries load a ConnectItem just like the SMS types, but the second
                    // switch unwraps only the SMS types, so a consent entry keeps the ConnectItem
                    // itself.
                    case ActionTypes.CONSENT_SENT:
                        tmpObj.RefPrimaryObject = ConnectDAO.ConnectItemGetById(tmpObj.RefPrimaryObject.Id, iOrgId, iLanguageId, true, out iErr);
                        break;


                    // These types keep the reference exactly as it was read from the row; no
                    // lookup is made.
                    case ActionTypes.INFORMS_ACTIVATED:
                    case ActionTypes.INFORMS_DISABLED:
                    case ActionTypes.LOG_OFF:
                    case ActionTypes.CLIENT_OFF_NEW_CLIENT:
                    case ActionTypes.CLIENT_ID_UPDATED:
                        break;

                    // Any type not listed gets an empty ClassBase, so the status copy below reads
                    // from a fresh object.
                    default:
                        tmpObj.RefPrimaryObject = new ClassBase();
                        break;
                }

                if (iErr != null)
                    iErr = new Exception();

                // By default the entry takes the status of its referenced object; the second
                // switch overrides this for some types.
                tmpObj.Status = tmpObj.RefPrimaryObject.Status;

                // Attaches the entry's latest revision, looked up by the history id; the
                // presentation branch below checks it for null before using it.
                tmpObj.Rev = HistoryRevGetLast(tmpObj.Id, out iErr);

                switch (tmpObj.Type)
                {
                    case ActionTypes.OPEN_PRESENTATION:
                    case ActionTypes.OPEN_SERIES:
                    case ActionTypes.OPEN_SCENE:
                        // For opened presentations, series and scenes the revision decides the
                        // status: a Crossed_Out revision shows the entry as canceled, any other
                        // revision as published.
                        if (tmpObj.Rev != null)
                            tmpObj.Status = tmpObj.Rev.Type == HistRevActionTypes.Crossed_Out ? StatusType.CANCELED : StatusType.Active;
                        break;
                    // SMS entries take the status of the ConnectItem and then point
                    // RefPrimaryObject at the object that item refers to, its RefObj.
                    case ActionTypes.BROADCAST_SMS_SENT:
                    case ActionTypes.BROADCAST_SMS_READ:
                    case ActionTypes.BROADCAST_SMS_REPLY:
                        tmpObj.Status = tmpObj.RefPrimaryObject.Status;
                        // The cast relies on the first switch having loaded these same three types
                        // through ConnectDAO.ConnectItemGetById. The status is set first because
                        // after this swap RefPrimaryObject is no longer the ConnectItem.
                        tmpObj.RefPrimaryObject = ((ConnectItem)tmpObj.RefPrimaryObject).RefObj;
                        break;
                }
            }

            // The input list itself is returned, so the caller's list is modified whether or not
            // the return value is used.
            return iHistoryItems;
        }
    }
}
