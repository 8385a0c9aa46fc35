/*
 * Reads and writes presentations, their scenes and search results, either by querying the database
 * directly or by forwarding the request to a server when AppSettings says this process is on a
 * network but is not the server. Methods with an object[] overload serialize that positional array
 * as JSON for GenericWebApi, while the older ones build small XML requests for
 * VSocketRef.SocketSend and parse the XML reply. Local paths take a connection from
 * ConnectionManager.SqlConnect, run a stored procedure or SQL text, and map reader rows into
 * PPresentation, SearchResult or MediaItem objects. They then close the reader, command and
 * connection in a finally block. Failures are reported through an out Exception instead of being
 * thrown; after a caught failure some methods return null and others return an empty or partial
 * result. Scene and media item loading is passed on to PSceneDAO and MediaItemDAO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using static BLUE.Global.DAO.VSocket;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.ChairSide;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System.Data;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Web;

namespace BLUE.DB.ChairSide
{
    /// <summary>
    /// Holds no fields, so every method works only from its arguments and the AppSettings flags.
    /// Each local path obtains its own connection and releases it before returning.
    /// </summary>
    public static class PPresentationDAO 
    {
        /// <summary>
        /// Packs the arguments in the order the object[] overload decodes them: status at 0, org at
        /// 1, language at 2, the scenes flag at 3 and the media flag at 4. The same array is what
        /// gets serialized in client mode, so reordering it here without changing those indices
        /// would feed values into the wrong parameters.
        /// </summary>
        public static List<PPresentation> GetAllPresentation(StatusType iStatus, int iOrgId, int iLanguageId, bool iGetScenes, bool iGetMediaItems, out Exception err)
        {
            return GetAllPresentation(new object[] { iStatus, iOrgId, iLanguageId, iGetScenes, iGetMediaItems }, out err);
        }

        /// <summary>
        /// Returns the presentations that PresentationGetAll yields for a status, org and language,
        /// optionally with scenes and their media items. In client mode a failed or blank reply
        /// leaves the empty list with err set. Locally, a caught exception is logged, stored in err
        /// and turns the result into null, so callers must check both err and null.
        /// </summary>
        public static List<PPresentation> GetAllPresentation(object[] iArgs, out Exception err)
        {
            List<PPresentation> presentations = new List<PPresentation>();

            err = null;
            // Client mode means IsNetwork is on and IsServer is off; only then is the database
            // left alone and the call forwarded.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonParam = JsonConvert.SerializeObject(iArgs);

                jsonParam = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetAllPresentation"), jsonParam, MethodType.GET, out err);
                // A blank reply is treated like no data: the list stays empty, not null.
                if (err == null && !string.IsNullOrWhiteSpace(jsonParam))
                {
                    presentations = JsonConvert.DeserializeObject<List<BLUE.Abstract.ChairSide.PPresentation>>(jsonParam);
                }
            }
            else
            {
                //1) cast the parameters
                StatusType status = (StatusType)Convert.ToInt16(iArgs[0]);
                // Convert is used instead of casts so each index accepts any convertible form of
                // its value, not only the exact boxed type the typed overload puts there.
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int languageId = Convert.ToInt32(iArgs[2]);
                bool getScenes = Convert.ToBoolean(iArgs[3]);
                bool getMediaItems = Convert.ToBoolean(iArgs[4]);

                //2) execute the business logic
                SqlConnection sqlConnection = BLUE.Global.DAO.ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("PresentationGetAll", sqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@status", SqlDbType.Int);
                sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                // Status goes in through its short value into an Int parameter, so the procedure
                // sees the enum's plain number.
                sqlCommand.Parameters["@status"].Value = (short)status;
                sqlCommand.Parameters["@languageId"].Value = languageId;
                sqlCommand.Parameters["@org_id"].Value = iOrgId;
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    // With no rows the loop is skipped and the empty list comes back with err
                    // still null.
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            PPresentation presentation = new PPresentation(sqlDataReader);

                            if (getScenes)
                            {
                                // Scenes are fetched by a separate PSceneDAO call for each row
                                // while this reader is still open. That call writes err every
                                // time, so after the loop err holds only the last row's scene
                                // result, and an earlier row's scene error is overwritten.
                                presentation.scenes = PSceneDAO.GetbyPresId(presentation.Id, languageId, getMediaItems, out err);
                            }
                            presentations.Add(presentation);
                        }
                    }

                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("PPresentationDAO.GetAll", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                    presentations = null;
                }
                finally
                {
                    // The reader is null-checked because it stays null when ExecuteReader itself
                    // threw. Cleanup runs from reader to command to connection, the reverse of
                    // creation.
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return presentations;
        }

        /// <summary>
        /// Uses the same row mapping and scene loading as GetAllPresentation, but filters by
        /// category through PresentationGetByCat. It has no network branch, so it always queries
        /// the database from this process. It returns null after a caught exception and an empty
        /// list when nothing matches.
        /// </summary>
        public static List<PPresentation> GetByCatId(int categoryId, int iOrgId, int languageId, bool getScenes, bool getMediaItems, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
            SqlCommand sqlCommand = new SqlCommand("PresentationGetByCat", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@categoryId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
            sqlCommand.Parameters["@categoryId"].Value = categoryId;
            sqlCommand.Parameters["@languageId"].Value = languageId;
            sqlCommand.Parameters["@org_id"].Value = iOrgId;

            err = null;
            SqlDataReader sqlDataReader = null;
            List<PPresentation> presentations = new List<PPresentation>();

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        PPresentation presentation = new PPresentation(sqlDataReader);

                        if (getScenes)
                        {
                            presentation.scenes = PSceneDAO.GetbyPresId(presentation.Id, languageId, getMediaItems, out err);
                        }

                        presentations.Add(presentation);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.GetByCatId", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                presentations = null;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return presentations;
        }

        /// <summary>
        /// Builds the list from a fixed array of presentation ids, loaded one at a time through
        /// GetByPresId in the array's order. Every lookup passes language 1 and asks for scenes and
        /// media items whatever iLangId, iGetScenes and iGetMediaItems hold, and iUserId and
        /// iClientId are not read.
        /// </summary>
        public static List<PPresentation> GetPresForOrg(int iOrgId, int iUserId, int iClientId, int iLangId, bool iGetScenes, bool iGetMediaItems, out Exception err)
        {
            err = null;
            int[] presIds = { 543, 782, 158, 2, 12, 810, 40, 795, 1, 271, 286, 307, 333, 669, 689 };
            List<PPresentation> presentation = new List<PPresentation>();
            PPresentation newPres;
            foreach (int presId in presIds)
            {
                newPres = GetByPresId(presId, iOrgId, 1, true, true, out err);
                // A result is kept only when its own call left err null and returned an object
                // with an Id above zero, so ids that are not found drop out without notice. err is
                // reassigned on each pass, so after the loop it reflects only the last id.
                if (err == null && newPres != null && newPres.Id > 0)
                {
                    presentation.Add(newPres);
                }
            }

            return presentation;
        }

        /// <summary>
        /// Array order is id, org, language, scenes flag, media flag, matching iArgs[0] to iArgs[4]
        /// in the overload below.
        /// </summary>
        public static PPresentation GetByPresId(int iPresId, int iOrgId, int iLangId, bool iGetScenes, bool iGetMediaItems, out Exception iErr)
        {
            return GetByPresId( new object[] { iPresId, iOrgId, iLangId, iGetScenes, iGetMediaItems }, out iErr);
        }

        /// <summary>
        /// Loads one presentation by id through PresentationGet, optionally with its scenes. The
        /// result starts as a new PPresentation, and that same object is returned when the reply is
        /// blank, the query has no rows or an exception is caught. Callers therefore tell a miss
        /// from a hit by Id and iErr, as GetPresForOrg does with its Id &gt; 0 test.
        /// </summary>
        public static PPresentation GetByPresId(object[] iArgs, out Exception iErr)
        {            
            iErr = null;

            // Starting from an object rather than null lets every fallback path return something
            // callers can read Id from.
            PPresentation presentation = new PPresentation();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonParam = JsonConvert.SerializeObject(iArgs);

                jsonParam = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetByPresId"), jsonParam, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonParam))
                {
                    presentation = JsonConvert.DeserializeObject<PPresentation>(jsonParam);
                }
            }
            else
            {
                //1) cast the parameters
                int id = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int languageId = Convert.ToInt32(iArgs[2]);
                bool getScenes = Convert.ToBoolean(iArgs[3]);
                bool getMediaItems = Convert.ToBoolean(iArgs[4]);

                //2) complete the business logic
                SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
                SqlCommand sqlCommand = new SqlCommand("PresentationGet", sqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;
                sqlCommand.Parameters.Add("@presentationId", SqlDbType.Int);
                sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCommand.Parameters["@presentationId"].Value = id;
                sqlCommand.Parameters["@languageId"].Value = languageId;
                sqlCommand.Parameters["@org_id"].Value = iOrgId;
                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        // If the procedure returns several rows, each one replaces the previous
                        // presentation and only the last is returned, although scenes are loaded
                        // for every row along the way.
                        while (sqlDataReader.Read())
                        {
                            presentation = new PPresentation(sqlDataReader);

                            if (getScenes)
                            { 
                                presentation.scenes = PSceneDAO.GetbyPresId(presentation.Id, languageId, getMediaItems, out iErr);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the list methods, the result is not set to null here, so a half-built
                    // presentation may come back alongside iErr.
                    iErr = ex;
                    LogDAO.Write("PPresentationDAO.GetByPresId", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return presentation;
        }

        /// <summary>
        /// iSaveHistory defaults to true, so a plain call also asks the procedure to record the
        /// view. The array order is org, office, presentation, language, user, client, terminal,
        /// purpose and save flag, which is the order the object[] overload decodes.
        /// </summary>
        public static PPresentation GetByPresIdForView(int iOrgId, int iOffId, int iPresId, int iLangId, int iUserId, int iClientId, int iTerminalId, PurposeOfView iPurposeOfView, out Exception err, bool iSaveHistory = true)
        {
            return GetByPresIdForView(new object[] { iOrgId, iOffId, iPresId, iLangId, iUserId, iClientId, iTerminalId,iPurposeOfView,iSaveHistory }, out err);
        }

        /// <summary>
        /// Fetches a presentation for display through PresentationGetByIdAndRecord_220105, passing
        /// who is viewing, from which office and terminal, for what purpose, and whether to save
        /// history. Unlike GetByPresId, it always loads scenes together with their media items. The
        /// same empty PPresentation fallback applies when nothing is found or the call fails.
        /// </summary>
        public static PPresentation GetByPresIdForView(object[] iArgs, out Exception err)
        {
            err = null;
            PPresentation presentation = new PPresentation();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonParam = JsonConvert.SerializeObject(iArgs);

                jsonParam = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetByPresIdForView"), jsonParam, MethodType.GET, out err);
                if (err == null && !string.IsNullOrWhiteSpace(jsonParam))
                {
                    presentation = JsonConvert.DeserializeObject<PPresentation>(jsonParam);
                }
            }
            else
            {
                //1) cast the parameters
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int presId = Convert.ToInt32(iArgs[2]);
                int languageId = Convert.ToInt32(iArgs[3]);
                int userId = Convert.ToInt32(iArgs[4]);
                int clientId = Convert.ToInt32(iArgs[5]);
                int terId = Convert.ToInt32(iArgs[6]);
                // The purpose is rebuilt from its Int16 value, so the array must hold the enum's
                // number or something Convert can turn into one.
                PurposeOfView purpose = (PurposeOfView)Convert.ToInt16(iArgs[7]);
                bool iSaveHistory = Convert.ToBoolean(iArgs[8]);

                SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
                SqlCommand sqlCommand = new SqlCommand("PresentationGetByIdAndRecord_220105", sqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;
                sqlCommand.Parameters.Add("@pres_id", SqlDbType.Int).Value = presId;
                sqlCommand.Parameters.Add("@lang_id", SqlDbType.Int).Value = languageId;
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;
                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = clientId;
                sqlCommand.Parameters.Add("@ter_id", SqlDbType.Int).Value = terId;
                sqlCommand.Parameters.Add("@purpose", SqlDbType.Int).Value = (short)purpose;
                // The boolean becomes 1 or 0 for the Bit parameter.
                sqlCommand.Parameters.Add("@saveHis", SqlDbType.Bit).Value = (iSaveHistory ? 1 : 0);


                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            presentation = new PPresentation(sqlDataReader);
                            // The scene load writes err, so a scene error is reported even though
                            // the presentation row itself was read.
                            presentation.scenes = PSceneDAO.GetbyPresId(presentation.Id, languageId, true, out err);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("PPresentationDAO.GetByPresIdForView", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return presentation;
        }

        /// <summary>
        /// Searches presentations, scenes and media items for a phrase in one call. In client mode
        /// one XML request goes over the socket, and each child of the reply's document element
        /// becomes a SearchResult. Locally the method runs Search three times and concatenates the
        /// results: presentations first, then scenes, then media items.
        /// </summary>
        public static  List<SearchResult> SearchAll(int iOrgId, int languageId, string searchPhrase, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The request carries the command code p.sa and, in the o attribute, the org and
                // language separated by a comma. Only the phrase is HTML-encoded, since it is the
                // one free-text value and sits inside an element. Example: org 7, language 1 and
                // phrase a&b give <r C='p.sa' o='7,1'><s>a&amp;b</s></r>.
                string xmlRequest = "<r C='p.sa' o='" + iOrgId.ToString() + "," + languageId.ToString() + "'>" + "<s>" + HttpUtility.HtmlEncode(searchPhrase) + "</s></r>";
                SocketException socketException = null;
                string result = VSocketRef.SocketSend(xmlRequest.ToString(), ref err, ref socketException);
                xmlRequest = null;

                List<SearchResult> results = new List<SearchResult>();
                // After a socket or send failure, an empty list is returned with err set. LoadXml
                // and the SearchResult constructor sit outside any try, so a reply that is not
                // well-formed XML throws to the caller instead of setting err.
                if (socketException == null && err == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(result);
                    foreach (XmlNode node in xD.DocumentElement.ChildNodes)
                    {
                        results.Add(new SearchResult(node));
                    }
                }

                return results; 
            }
            else
            {                
                // The nested braces only scope the lists; results is the only list that is
                // returned.
                List<SearchResult> presentationResults = new List<SearchResult>();
                {                    
                    List<SearchResult> sceneResults = new List<SearchResult>();
                    {                        
                        List<SearchResult> mediaItemResults = new List<SearchResult>();
                        {                            
                            List<SearchResult> results = new List<SearchResult>();
                                                        
                            // Each Search call overwrites err, so after all three, err reflects
                            // only the media item search. A failure in the presentation or scene
                            // search shows only as a null list, which the checks below skip.
                            presentationResults = Search(LanguageLUT.Presentation, iOrgId, languageId, searchPhrase, out err);
                            sceneResults = Search(LanguageLUT.Scene, iOrgId, languageId, searchPhrase, out err);
                            mediaItemResults = Search(LanguageLUT.MediaItem, iOrgId, languageId, searchPhrase, out err);

                            // Search returns null after a caught exception, so each list is
                            // null-checked and a failed category simply adds nothing.
                            if (presentationResults != null)
                            {
                                foreach (SearchResult item in presentationResults)
                                {
                                    results.Add(item);
                                }
                            }
                            if (sceneResults != null)
                            {
                                foreach (SearchResult item in sceneResults)
                                {
                                    results.Add(item);
                                }
                            }
                            if (mediaItemResults != null)
                            {
                                foreach (SearchResult item in mediaItemResults)
                                {
                                    results.Add(item);
                                }
                            }
                            return results;
                        }
                    }
                }
            }
        }
                
        /// <summary>
        /// Returns an empty list, without any query or network call, when the org id is below 1 or
        /// the user id is 2.
        /// </summary>
        public static List<SearchResult> LastViewedPresentations(int iUserId, int iOrgId, int iHowMany, int iLangId, out Exception iErr)
        {
            iErr = null;
            if (iOrgId < 1 || iUserId == 2)
            {
                return new List<SearchResult>(); // don't display last viewed presentations for admin
            }
            return LastViewedPresentations(new Object[] {iUserId, iOrgId, iHowMany, iLangId }, out iErr);
        }

        /// <summary>
        /// Returns up to iHowMany distinct presentations the user recently viewed in the org, each
        /// as a presentation-level SearchResult. Client mode forwards the array as JSON. Locally
        /// the SQL text is built by concatenating the four numeric arguments. A caught exception
        /// sets iErr without logging and returns whatever rows were mapped before the failure.
        /// </summary>
        public static List<SearchResult> LastViewedPresentations(Object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<SearchResult> presentationResults = new List<SearchResult>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonParam = JsonConvert.SerializeObject(iArgs);

                jsonParam = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("LastViewedPresentations"), jsonParam, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonParam))
                {
                    presentationResults = JsonConvert.DeserializeObject<List<SearchResult>>(jsonParam);
                }
            }
            else
            {
                int iUserId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iHowMany = Convert.ToInt32(iArgs[2]);
                int languageId = Convert.ToInt32(iArgs[3]);

                // The inner query takes the 2 × iHowMany most recent view rows, newest first, and
                // the outer query keeps at most iHowMany distinct rows from them. Example:
                // iHowMany 5 reads the last 10 views, and if those 10 cover only 3 presentations,
                // 3 results come back. DISTINCT compares every selected column, and the outer
                // query has no ORDER BY of its own.
                string sql = "SELECT DISTINCT TOP(" + iHowMany.ToString() + ") aa.* FROM ( " +
                    " SELECT TOP(" + (iHowMany * 2).ToString() + ") b.id AS pPresentation_id, c.value1, b.filename, b.hashAddress AS value2, b.tPresentation_id AS pTyp" +
                    " FROM cClientHistory a " +
                    " INNER JOIN pPresentation AS b ON a._table1_id = b.id " +
                    " INNER JOIN LanguageLUT AS c ON (c._id = b.id AND c.tLanguageLUT_id = 2 AND c.tLanguage_id = " + languageId.ToString() + ")" +
                    " WHERE a.user_id = " + iUserId.ToString() + " AND a.org_id = " + iOrgId.ToString() + "" +
                    " AND a.tAction_id = 1 " + // action = 1 way viewed
                    " ORDER BY a.timestamp DESC) AS aa";

                SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
                SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            // itemId is -1 and sceneNum is 0 because the query selects no item or
                            // scene column; Search fills both from the row instead.
                            SearchResult dummySearchResoult = new SearchResult();
                            dummySearchResoult.itemId = -1;
                            dummySearchResoult.itemType = LanguageLUT.Presentation;
                            dummySearchResoult.presentationId = Convert.ToInt32(sqlDataReader["pPresentation_id"]);
                            dummySearchResoult.sceneNum = 0;
                            dummySearchResoult.value = sqlDataReader["value1"].ToString();
                            dummySearchResoult.filename = sqlDataReader["filename"].ToString();
                            dummySearchResoult.value2 =sqlDataReader["value2"].ToString();
                            // pTyp is the row's tPresentation_id cast straight to
                            // PresentationType; a number with no matching member is kept as a bare
                            // enum value.
                            dummySearchResoult.pType = (PresentationType)Convert.ToInt32(sqlDataReader["pTyp"]);
                            presentationResults.Add(dummySearchResoult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }
                return presentationResults;
        }
        
        /// <summary>
        /// Returns an empty list, with no query or network call, for an org id below 1.
        /// </summary>
        public static List<SearchResult> CustomPresentations(int iOrgId, int iLanguageId, out Exception iErr)
        {
            iErr = null;
            if (iOrgId < 1 )
            {
                return new List<SearchResult>();
            }
            return CustomPresentations(new Object[] { iOrgId, iLanguageId}, out iErr);
        }

        /// <summary>
        /// Lists the org's custom presentations, newest id first, as presentation-level
        /// SearchResults mapped the same way as in LastViewedPresentations. Client mode forwards
        /// the array as JSON, and a local failure sets iErr without logging.
        /// </summary>
        public static List<SearchResult> CustomPresentations(Object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<SearchResult> presentationResults = new List<SearchResult>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonParam = JsonConvert.SerializeObject(iArgs);

                jsonParam = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CustomPresentations"), jsonParam, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonParam))
                {
                    presentationResults = JsonConvert.DeserializeObject<List<SearchResult>>(jsonParam);
                }
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int languageId = Convert.ToInt32(iArgs[1]);

                // Rows qualify only if their id is greater than 4999, they belong to the given org
                // and their tStatus_id is 1; id 4999 is excluded and 5000 is the first that can
                // appear. The inner join drops presentations with no text row in the requested
                // language.
                string sql = "SELECT b.id AS pPresentation_id, c.value1, b.filename, b.hashAddress AS value2, b.tPresentation_id AS pTyp " +
                " FROM pPresentation AS b " +
                " INNER JOIN LanguageLUT AS c ON (c._id = b.id AND c.tLanguageLUT_id = 2 AND c.tLanguage_id = " + languageId.ToString() + ")" +
                " WHERE b.id > 4999 AND b.org_id = " + iOrgId.ToString() + " AND b.tStatus_id = 1" + 
                " ORDER BY b.id DESC";

                SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
                SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            SearchResult dummySearchResoult = new SearchResult();
                            dummySearchResoult.itemId = -1;
                            dummySearchResoult.itemType = LanguageLUT.Presentation;
                            dummySearchResoult.presentationId = Convert.ToInt32(sqlDataReader["pPresentation_id"]);
                            dummySearchResoult.sceneNum = 0;
                            dummySearchResoult.value = sqlDataReader["value1"].ToString();
                            dummySearchResoult.filename = sqlDataReader["filename"].ToString();
                            dummySearchResoult.value2 = sqlDataReader["value2"].ToString();
                            dummySearchResoult.pType = (PresentationType)Convert.ToInt32(sqlDataReader["pTyp"]);
                            presentationResults.Add(dummySearchResoult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }
            return presentationResults;
        }

        public static List<SearchResult> Search(LanguageLUT itemType, int iOrgId, int languageId, string searchPhrase, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;

                // Example: an item type with value 3, org 7 and language 1 give o='3,7,1',
                // followed by the encoded phrase in the s element.
                string xmlRequest = "<r C='p.se' o='" + ((short)itemType).ToString() + "," + iOrgId.ToString() + "," + languageId.ToString() + "'>" + "<s>" + HttpUtility.HtmlEncode(searchPhrase) + "</s></r>";//orgid,languageid
                string result = VSocketRef.SocketSend(xmlRequest, ref err, ref socketException);
                List<SearchResult> results = new List<SearchResult>();
                if (socketException == null && err == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(result);
                    foreach (XmlNode node in xD.DocumentElement.ChildNodes)
                    {
                        results.Add(new SearchResult(node));
                    }
                }
                return results;
            }

            else
            {                
                // The nested braces add no behavior; the connection, command and reader are all
                // released in the finally below.
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                {                    
                    SqlCommand sqlCommand = new SqlCommand("PresentationSearch", sqlConnection);
                    {                        
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@languageLutId", SqlDbType.Int);
                        sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
                        sqlCommand.Parameters.Add("@searchPhrase", SqlDbType.NVarChar);
                        sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                        // The enum is sent as int here but as short in the socket request; both
                        // carry the same number.
                        sqlCommand.Parameters["@languageLutId"].Value = (int)itemType;
                        sqlCommand.Parameters["@languageId"].Value = languageId;
                        sqlCommand.Parameters["@searchPhrase"].Value = searchPhrase;
                        sqlCommand.Parameters["@org_id"].Value = iOrgId;
                        
                        SqlDataReader sqlDataReader = null;

                        List<SearchResult> results = new List<SearchResult>();
                        try
                        {
                            sqlDataReader = sqlCommand.ExecuteReader();
                            if (sqlDataReader.HasRows)
                            {
                                while (sqlDataReader.Read())
                                {
                                    SearchResult dummySearchResoult = new SearchResult();
                                    // Unlike the presentation-only lists, these rows carry the
                                    // matched item's id in _id and its sceneNum, so a hit can
                                    // point inside a presentation.
                                    dummySearchResoult.itemId = Convert.ToInt32(sqlDataReader["_id"]);
                                    dummySearchResoult.itemType = itemType;
                                    dummySearchResoult.presentationId = Convert.ToInt32(sqlDataReader["pPresentation_id"]);
                                    dummySearchResoult.sceneNum = Convert.ToInt16(sqlDataReader["sceneNum"]);
                                    // Every ampersand in the display text becomes the word and, so
                                    // Bridges & Crowns is returned as Bridges and Crowns.
                                    dummySearchResoult.value = sqlDataReader["value1"].ToString().Replace("&", "and");
                                    dummySearchResoult.filename = sqlDataReader["filename"].ToString();
                                    dummySearchResoult.value2 = sqlDataReader["value2"].ToString();
                                    // value3 is checked for DBNull explicitly; value1, filename
                                    // and value2 call ToString directly, which also gives an empty
                                    // string for DBNull.
                                    dummySearchResoult.value3 = sqlDataReader["value3"] == DBNull.Value ? string.Empty : sqlDataReader["value3"].ToString();
                                    dummySearchResoult.pType = (PresentationType)Convert.ToInt32(sqlDataReader["pTyp"]);
                                    results.Add(dummySearchResoult);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            err = ex;
                            LogDAO.Write("PPresentationDAO.Search", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                            results = null;
                        }
                        finally
                        {
                            if (sqlDataReader != null)
                            {
                                sqlDataReader.Close();
                                sqlDataReader.Dispose();
                            }

                            if (sqlCommand != null)
                            {
                                sqlCommand.Dispose();
                            }

                            if (sqlConnection != null)
                            {
                                sqlConnection.Close();
                                sqlConnection.Dispose();
                            }
                        }
                        return results;
                    }
                }
            }
        }

        /// <summary>
        /// Array order is presentation, org, save-scenes flag, save-scene-content flag and
        /// language, matching iArgs[0] to iArgs[4] below.
        /// </summary>
        public static PPresentation PresentationSave(PPresentation iP, int iOrgId, bool iSaveScenes, bool iSaveSceneContent, int iLanguageId , out Exception  err)
        {
            return PresentationSave(new object[]{ iP, iOrgId,iSaveScenes, iSaveSceneContent, iLanguageId }, out err);
        }

        public static PPresentation PresentationSave(object[] iArgs, out Exception err)
        {
            // save scenes can differ to save scene content (media items)
            // this is because in admin presentations the scene content should not be saved
            // if the operator is editing mediaItems

            // Also i am adding the Bool saveSceneContent param because when scanning a whole presentation from the central network, the 
            // scanner will save the presentation first, then he will save scanned media items independently, otherwise there is a risk of
            // saving scene content before http download has finished and that will create a mismatch between scene content in the scanned presentation and 
            // the actual content in the media items folder, as http will overwrite the scene content opposed to the scene content being saved first/
            err = null;
            // This empty object is what the client branch returns when the server's reply is blank
            // or the request fails.
            PPresentation p = new PPresentation();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {                
                string jsonParam = JsonConvert.SerializeObject(iArgs);

                // Saving goes out as a POST, unlike the GET used by the read methods, with the
                // whole presentation serialized inside the argument array.
                jsonParam = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PresentationSave"), jsonParam, MethodType.POST, out err);
                if (err == null && !string.IsNullOrWhiteSpace(jsonParam))
                {
                    p = JsonConvert.DeserializeObject<BLUE.Abstract.ChairSide.PPresentation>(jsonParam);
                }
            }
            else
            {
                //1) recast the parameters
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    // Once the array has been through JSON, element 0 is a JObject rather than a
                    // PPresentation, so it is rebuilt from its JSON text. An object from a direct
                    // caller is used as is.
                    p = JsonConvert.DeserializeObject<PPresentation>(iArgs[0].ToString());
                }
                else
                {
                    p = (PPresentation)iArgs[0];
                }
                int iOrgId = Convert.ToInt32(iArgs[1]);
                bool iSaveScenes = Convert.ToBoolean(iArgs[2]);
                bool iSaveSceneContent = Convert.ToBoolean(iArgs[3]);
                int languageId = Convert.ToInt32(iArgs[4]);

                //2) ***********  complete the business logic
                if (p.Id < 1)
                {
                    // An Id below 1 means the presentation has not been stored yet, so it is
                    // inserted with the org id. Otherwise it is updated, and the org id is not
                    // passed on because Update takes no org parameter.
                    p = Insert(p, languageId, iOrgId, iSaveScenes, iSaveSceneContent, out err);
                }
                else
                {
                    p = Update(p, languageId, iSaveScenes, iSaveSceneContent, out err);
                }
            }
            return p;
        }

        private static PPresentation Insert(PPresentation iP, int iLanguageId, int iOrgId, bool iInsertScenes, bool iInsertSceneContent, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("PresentationInsert_200224", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            err = null;

            sqlCommand.Parameters.Add("@categoryId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@isDeletable", SqlDbType.Bit);
            sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@description", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@tPresentation_id", SqlDbType.TinyInt);
            sqlCommand.Parameters.Add("@index", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@value", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@timeRev", SqlDbType.DateTime);
            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@off_id", SqlDbType.Int);

            sqlCommand.Parameters["@categoryId"].Value = iP.categoryId;
            sqlCommand.Parameters["@isDeletable"].Value = iP.isDeletable ? 1 : 0;
            sqlCommand.Parameters["@languageId"].Value = iLanguageId;
            sqlCommand.Parameters["@description"].Value = iP.description;
            // @tPresentation_id is TinyInt, so the type's numeric value must lie between 0 and 255
            // for the insert to succeed.
            sqlCommand.Parameters["@tPresentation_id"].Value = (short)iP.type;
            sqlCommand.Parameters["@index"].Value = iP.index;
            sqlCommand.Parameters["@value"].Value = iP.title;

            // A null revision time is sent when lastRevised is DateTime.MinValue or
            // updateLastRevised is set; otherwise lastRevised is passed through. DateTime.MinValue
            // falls outside the SQL datetime range, which starts in 1753, so it could not be sent
            // as a value anyway.
            if (iP.lastRevised == DateTime.MinValue || iP.updateLastRevised )
            {
                sqlCommand.Parameters["@timeRev"].Value = DBNull.Value;
            }
            else
            {
                sqlCommand.Parameters["@timeRev"].Value = iP.lastRevised;
            }

            sqlCommand.Parameters["@org_id"].Value = iOrgId;
            sqlCommand.Parameters["@off_id"].Value = iP.officeId;

            sqlCommand.Parameters.Add("@oItemId", SqlDbType.Int);
            sqlCommand.Parameters["@oItemId"].Direction = ParameterDirection.Output;
            // The output parameter is seeded with -1, and after ExecuteNonQuery it holds whatever
            // the procedure assigned.
            sqlCommand.Parameters["@oItemId"].Value = -1;
            try
            {
                sqlCommand.ExecuteNonQuery();
                iP.Id = (int)sqlCommand.Parameters["@oItemId"].Value;

                // Scenes are inserted only after a positive id has come back, because each scene
                // needs that id as its presentationId.
                if (iP.Id > 0 & iInsertScenes && iP.scenes != null)
                {
                    for (int i = 0; i < iP.scenes.Count; i++)
                    {
                        // Scene numbers follow list position from 0, and each list entry is
                        // replaced by what PSceneDAO.Insert returns. err is reassigned for every
                        // scene, so only the last scene's outcome remains, and an exception thrown
                        // inside the loop ends it and is caught below.
                        iP.scenes[i].sceneNum = (short)i;
                        iP.scenes[i].presentationId = iP.Id;
                        iP.scenes[i] = PSceneDAO.Insert(iP.scenes[i], iInsertSceneContent, iLanguageId, out err);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.Insret", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            return iP;
        }

        /// <summary>
        /// Updates the presentation row through PresentationUpdate and, when updateScenes is set,
        /// reconciles the scene list. Scenes flagged toBeDeleted are deleted, scenes with Id &lt; 1
        /// are inserted, and the rest are updated. The same object is returned, with the
        /// successfully deleted scenes removed from its list.
        /// </summary>
        private static PPresentation Update(PPresentation p, int languageId, bool updateScenes, bool updateSceneContent, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("PresentationUpdate", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;

            sqlCommand.Parameters.Add("@id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@categoryId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@title", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@description", SqlDbType.NVarChar);
            // In this procedure call @tPresentation_id is declared NVarChar, not TinyInt as in
            // Insert, so the short type value is passed as text.
            sqlCommand.Parameters.Add("@tPresentation_id", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@index", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@timeRev", SqlDbType.DateTime);

            sqlCommand.Parameters["@id"].Value = p.Id;
            sqlCommand.Parameters["@categoryId"].Value = p.categoryId;
            sqlCommand.Parameters["@title"].Value = p.title;
            sqlCommand.Parameters["@description"].Value = p.description;
            sqlCommand.Parameters["@tPresentation_id"].Value = (short)p.type;
            sqlCommand.Parameters["@index"].Value = p.index;
            sqlCommand.Parameters["@languageId"].Value = languageId;

            // The revision time follows the same rule as in Insert: null for DateTime.MinValue or
            // when updateLastRevised is set.
            if (p.lastRevised == DateTime.MinValue || p.updateLastRevised)
            {
                sqlCommand.Parameters["@timeRev"].Value = DBNull.Value;
            }
            else
            {
                sqlCommand.Parameters["@timeRev"].Value = p.lastRevised;
            }                      
            
            // A language id of -1 stands for every language, the value Delete also sends when
            // deleteAllLanguages is set; here it reaches PSceneDAO.Delete as saveAll.
            bool saveAll = (languageId == -1 ? true : false);

            err = null;
            try
            {
                sqlCommand.ExecuteNonQuery();

                if (updateScenes && p.scenes != null)
                {
                    for (int i = 0; i < p.scenes.Count; i++)
                    {
                        PScene currentScene = p.scenes[i];
                        if (currentScene.toBeDeleted)
                        {
                            if (PSceneDAO.Delete(currentScene.Id, languageId, saveAll, out err))
                            {
                                p.scenes.Remove(currentScene);
                                // Stepping i back after a removal stops the loop from skipping the
                                // scene that slid into this slot. Example: with [A, B(delete), C],
                                // B is removed at i = 1, i drops to 0, the loop's increment
                                // returns it to 1, and C is handled next. A scene whose delete
                                // fails stays in the list.
                                i--;
                            }
                        }
                        else if (currentScene.Id < 1)
                        {
                            // New and existing scenes take sceneNum from their position after
                            // earlier deletions, so [A, B(delete), C] ends with A = 0 and C = 1. A
                            // scene whose delete failed keeps its slot and old number, and later
                            // scenes are numbered past it.
                            currentScene.sceneNum = (short)i;
                            // The scene returned by Insert is held only in currentScene; unlike in
                            // the Insert method above, p.scenes[i] is not replaced with it.
                            currentScene = PSceneDAO.Insert(currentScene, updateSceneContent, languageId, out err);
                        }
                        else
                        {
                            currentScene.sceneNum = (short)i;
                            currentScene = PSceneDAO.Update(currentScene, updateSceneContent, languageId, out err);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.Update", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            return p;
        }

        /// <summary>
        /// Sets a presentation's status and stamps timeStatusChanged, returning true when a row
        /// changed. Client mode sends p.us with the id and status and reads the reply as a number,
        /// so 1 gives true and 0 gives false; a reply that is not a number throws to the caller.
        /// Locally, errors are logged and give false with err set.
        /// </summary>
        public static bool UpdateStatus(int iId, StatusType iNewStatus, out Exception err)
        {
            err = null;            
            bool change = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {                
                StringBuilder sb = new StringBuilder();
                sb.Append("<r C='p.us' o='" + iId.ToString() + "," + ((int)iNewStatus).ToString() + "' />");
                SocketException socketException = null;
                string result = VSocketRef.SocketSend(sb.ToString(), ref err, ref socketException);
                sb = null;

                if (socketException == null && err == null)
                {
                    change = Convert.ToBoolean(Convert.ToInt16(result));
                }
                return change;
            }


            SqlConnection sqlConnection= ConnectionManager.SqlConnect();
            // The WHERE clause skips rows whose org_id is 0, so those presentations are never
            // changed and the method returns false for them. GETDATE() uses the database server's
            // clock, not this process's.
            SqlCommand sqlCommand = new SqlCommand("UPDATE pPresentation " +
                " SET tStatus_id = " + ((short)iNewStatus).ToString() + ", timeStatusChanged = GETDATE()" +
                " WHERE org_id <> 0 AND id = " + iId.ToString(), sqlConnection);

            sqlCommand.CommandType = CommandType.Text;            

            try
            {
                // The affected-row count decides the result: 0 rows, because the id does not exist
                // or its org_id is 0, gives false.
                change = sqlCommand.ExecuteNonQuery() > 0 ? true : false;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.UpdateStatus", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            return change;
            
        }

        /// <summary>
        /// Replaces a presentation's filename and returns true when a row changed. Remotely the
        /// filename travels HTML-encoded inside an f element and the reply is read as in
        /// UpdateStatus. Locally it goes in as a parameter, with null stored as an empty string.
        /// Unlike UpdateStatus, there is no org_id filter.
        /// </summary>
        public static bool UpdateFilename(int iId, string iFilename, out Exception err)
        {
            err = null;            
            bool change = false;
            
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<r C='p.uf' o='" + iId.ToString() + "' ><f>" + HttpUtility.HtmlEncode(iFilename) +  "</f></r>");
                SocketException socketException = null;
                string result = VSocketRef.SocketSend(sb.ToString(), ref err, ref socketException);
                sb = null;

                if (socketException == null && err == null)
                {
                    change = Convert.ToBoolean(Convert.ToInt16(result));
                }
                return change;
            }


            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            // Only the filename is parameterized; the int id is formatted into the SQL text.
            SqlCommand sqlCommand = new SqlCommand("UPDATE pPresentation SET filename = @filename WHERE id = " + iId.ToString(), sqlConnection);
            sqlCommand.Parameters.Add("@filename", SqlDbType.NVarChar).Value = iFilename ?? string.Empty;

            sqlCommand.CommandType = CommandType.Text;

            try
            {
                change = sqlCommand.ExecuteNonQuery() > 0 ? true : false;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.UpdateFilename", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
            }
            finally
            {
                if(sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if(sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            return change;
        }

        /// <summary>
        /// Deletes a presentation in one language or in all of them. Locally the result is true
        /// whenever PresentationDelete runs without throwing, even if no row matched; only an
        /// exception gives false.
        /// </summary>
        public static bool Delete(int presentationId, int languageId, bool deleteAllLanguages, out Exception err)
        {
            err = null;
            bool del = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;
                // Example: id 12, language 2 and all languages give o='12,2,1'. The socket request
                // carries the flag separately and does not replace the language with -1.
                string xmlRequest = "<r C='p.d' o='" + presentationId.ToString() + "," + languageId.ToString() + "," + (deleteAllLanguages ? 1 : 0).ToString() + "' />";
                string result = VSocketRef.SocketSend(xmlRequest.ToString(), ref err, ref socketException);

                if (socketException == null && err == null)
                {
                    // The reply is read as a number, as in UpdateStatus.
                    del = Convert.ToBoolean(Convert.ToInt16(result));
                }
                return del;
            }


            SqlConnection sqlConnection= ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("PresentationDelete", sqlConnection);
            cmd.CommandType = CommandType.StoredProcedure;

            // Locally, all languages is expressed by sending -1 as the language id, so the
            // caller's languageId is ignored in that case.
            if (deleteAllLanguages)
            {
                languageId = -1;
            }

            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters.Add("@languageId", SqlDbType.Int);
            cmd.Parameters["@id"].Value = presentationId;
            cmd.Parameters["@languageId"].Value = languageId;
            try
            {
                cmd.ExecuteNonQuery();
                del = true;
            }
            catch(Exception ex)
            {
                err = ex;                
                LogDAO.Write("PPresentationDAO.Delete", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                del = false;
            }
            finally
            {
                if(cmd != null)
                {
                    cmd.Dispose();
                }
                if(sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return del;
        }

        /// <summary>
        /// Lists the media items of one type across all scenes of a presentation, ordered by scene
        /// id. Client mode sends m.g with the id and type and builds a MediaItem from each child
        /// element of the reply. Locally one joined query feeds the MediaItem reader constructor. A
        /// local failure is not logged and returns the items read so far with err set.
        /// </summary>
        public static List<MediaItem> GetMediaItemsByPresId(int iPresentationId , MediaItemType iMediaItemType, out Exception err)
        {
            err = null;
            List<MediaItem> mediaItems = new List<MediaItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;
                string xmlRequest = "<r C='m.g' o='" + iPresentationId.ToString() + "," + ((short)iMediaItemType).ToString() + "' />";
                string result = VSocketRef.SocketSend(xmlRequest, ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(result);
                    foreach (XmlNode node in xD.DocumentElement.ChildNodes)
                    {
                        mediaItems.Add(new MediaItem(node));
                    }
                }
                return mediaItems;
            }

                SqlConnection sqlConnection= ConnectionManager.SqlConnect();
                // The text columns come from LanguageLUT with tLanguage_id fixed at 1 rather than
                // taken from a parameter, and are aliased as value, visData, value2 and
                // timeRevision next to all MediaItem columns. The inner join leaves out items that
                // have no such text row.
                SqlCommand sqlCommand = new SqlCommand("SELECT b.*, c.value1 AS value, c.value2 AS visData, c.value3 AS value2, c.timeRevision " + 
                    " FROM pScene AS a" +
                    " INNER JOIN " +
                    " MediaItem AS b ON a.id = b.scene_id" +
                    " INNER JOIN " +
                    " LanguageLUT AS c ON c._id = b.id AND c.tLanguageLUT_id = 4 AND c.tLanguage_id = 1 " +
                    " WHERE (a.pPresentation_id = " + iPresentationId.ToString() + ") AND " +
                    "(b.tMedia_id = " + ((short)iMediaItemType).ToString() + ") " +
                    " ORDER BY b.scene_id ASC", sqlConnection);


                sqlCommand.CommandType = CommandType.Text;
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            MediaItem mediaItem = new MediaItem(sqlDataReader);

                            mediaItems.Add(mediaItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }

            return mediaItems;
        }

        /// <summary>
        /// Loads bilingual presentation entries for a category and phrase through
        /// PresentationGetByCatBi, attaching each entry's media items from MediaItemDAO in the same
        /// language. There is no network branch. err is overwritten by each media item call, and a
        /// caught exception is logged and gives null.
        /// </summary>
        public static List<Abstract.ChairSide.PresBiLingual> GetBilingualByCatId(int categoryId, string searchPhrase, int iOrgId, int languageId, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
            SqlCommand sqlCommand = new SqlCommand("PresentationGetByCatBi", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@categoryId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCommand.Parameters.Add("@searchPhrase", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
            sqlCommand.Parameters["@categoryId"].Value = categoryId;
            sqlCommand.Parameters["@languageId"].Value = languageId;
            sqlCommand.Parameters["@searchPhrase"].Value = searchPhrase;
            sqlCommand.Parameters["@org_id"].Value = iOrgId;

            err = null;
            SqlDataReader sqlDataReader = null;
            List<Abstract.ChairSide.PresBiLingual> presentations = new List<Abstract.ChairSide.PresBiLingual>();

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        Abstract.ChairSide.PresBiLingual presentation = new Abstract.ChairSide.PresBiLingual(sqlDataReader);
                        presentation.mediaItems = MediaItemDAO.GetByPresId(presentation.id, languageId, out err);
                        presentations.Add(presentation);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.GetBilingualByCatId", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                presentations = null;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return presentations;
        }

        /// <summary>
        /// Looks up a movie name by org, customer id, unique id and movie id through
        /// WebAppLicenseGetMovieName. Only the first row is read. No row, a DBNull mov_name and a
        /// caught exception all give an empty string, told apart only by iErr, and errors are not
        /// logged.
        /// </summary>
        public static string WebAppLicenseGetMovieName(int iOrgId, string iCustomerId , string iUniqueId, string iMovieId, out Exception iErr)
        {
            iErr = null;
            string name = string.Empty;

            SqlConnection sqlConnection = ConnectionManager.SqlConnect(); ;
            SqlCommand sqlCommand = new SqlCommand("WebAppLicenseGetMovieName", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            SqlDataReader sqlDataReader = null;

            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@cid", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@uid", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@movie_id", SqlDbType.NVarChar);
            sqlCommand.Parameters["@org_id"].Value = iOrgId;
            sqlCommand.Parameters["@cid"].Value = iCustomerId;
            sqlCommand.Parameters["@uid"].Value = iUniqueId;
            sqlCommand.Parameters["@movie_id"].Value = iMovieId;




            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();
                    name = sqlDataReader["mov_name"] == DBNull.Value ? string.Empty : sqlDataReader["mov_name"].ToString();
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            return name;
        }

        /// <summary>
        /// Collects active presentations of org 0 whose hashAddress is FF_nt, in random order from
        /// ORDER BY NEWID(), then replaces each placeholder with a full GetByPresId load. The
        /// caller's org id is used only for that load, not for the selection, and getContent drives
        /// both the scenes flag and the media item flag. There is no network branch for the id
        /// query.
        /// </summary>
        public static List<PPresentation>  GetAllAgesFunFactForSPTV(int iOrgId, int languageId, bool getContent, out Exception err)
        {
            err = null;            
            List<PPresentation> presData = new List<PPresentation>();

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            // idx and seq are selected, but only pPresentation_id is read below.
            string sql = "SELECT 0 AS idx, id AS pPresentation_id, visOrder AS seq FROM pPresentation WHERE hashAddress = 'FF_nt' AND org_id = 0 AND tStatus_id = 1 ORDER BY NEWID()";
            
            SqlCommand cmd = new SqlCommand(sql, sqlConnection);
            cmd.CommandType = CommandType.Text;
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = cmd.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        // A NULL id returns at once with the placeholders gathered so far,
                        // skipping the detail loop. Example: rows 12 then NULL give a list holding
                        // only the bare placeholder built from 12.
                        if (sqlDataReader["pPresentation_id"] == DBNull.Value)
                        {
                            return presData;
                        }
                        else
                        {
                            PPresentation pData = new PPresentation(Convert.ToInt32(sqlDataReader["pPresentation_id"]), 0, "");
                            presData.Add(pData);
                        }
                    }
                }

                // Details are fetched only after the reader loop has finished. Each GetByPresId
                // call checks AppSettings itself, so in client mode this step goes through the web
                // API while the id query above still ran on the local connection. err is
                // reassigned for each id, and a failed lookup leaves GetByPresId's fallback object
                // in that slot.
                for (int i = 0; i < presData.Count; i++)
                {
                    presData[i] = GetByPresId(presData[i].Id, iOrgId, languageId, getContent, getContent /* get MediaItems */, out err);
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.GetAllAgesFunFactForSPTV", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                presData = null;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return presData;
        }

        /// <summary>
        /// Uses the same two-phase load as GetAllAgesFunFactForSPTV, but selects org 0 rows whose
        /// hashAddress is FFK.
        /// </summary>
        public static List<PPresentation> GetKidsFunFactForSPTV(int iOrgId, int languageId, bool getContent, out Exception err)
        {
            err = null;            
            List<PPresentation> presData = new List<PPresentation>();

            SqlConnection sqlConnection= ConnectionManager.SqlConnect();
            string sql = "SELECT 1 AS idx, id AS pPresentation_id, visOrder AS seq FROM pPresentation WHERE hashAddress = 'FFK' AND org_id = 0 AND tStatus_id = 1 ORDER BY NEWID()";

            SqlCommand cmd = new SqlCommand(sql, sqlConnection);
            cmd.CommandType = CommandType.Text;
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = cmd.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        // As in the other fun fact lists, a NULL id ends the method with bare
                        // placeholders and no detail load.
                        if (sqlDataReader["pPresentation_id"] == DBNull.Value)
                        {
                            return presData;
                        }
                        else
                        {
                            PPresentation pData = new PPresentation(Convert.ToInt32(sqlDataReader["pPresentation_id"]), 0, "");
                            presData.Add(pData);
                        }
                    }
                }

                for (int i = 0; i < presData.Count; i++)
                {
                    presData[i] = GetByPresId(presData[i].Id, iOrgId, languageId, getContent, getContent /* get MediaItems */, out err);
                }

            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.GetKidsFunFactForSPTV", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                presData = null;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return presData;
        }

        /// <summary>
        /// Uses the same two-phase load as GetAllAgesFunFactForSPTV with hashAddress FF_nt, but
        /// selects rows of the caller's org and office instead of org 0. Both ids are formatted
        /// into the SQL text.
        /// </summary>
        public static List<PPresentation> GetCustomFunFactForSPTV(int iOrgId, int iOffId, int languageId, bool getContent, out Exception err)
        {
            err = null;            
            List<PPresentation> presData = new List<PPresentation>();

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            string sql = "SELECT 2 AS idx, id AS pPresentation_id, visOrder AS seq FROM pPresentation WHERE hashAddress = 'FF_nt' AND org_id = " + iOrgId.ToString() + " AND off_id = " + iOffId.ToString() + " AND tStatus_id = 1 ORDER BY NEWID()";

            SqlCommand cmd = new SqlCommand(sql, sqlConnection);
            cmd.CommandType = CommandType.Text;
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = cmd.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        if (sqlDataReader["pPresentation_id"] == DBNull.Value)
                        {
                            return presData;
                        }
                        else
                        {
                            PPresentation pData = new PPresentation(Convert.ToInt32(sqlDataReader["pPresentation_id"]), 0, "");
                            presData.Add(pData);
                        }
                    }
                }

                for (int i = 0; i < presData.Count; i++)
                {
                    // The org passed to GetByPresId is the same one used in the selection here.
                    presData[i] = GetByPresId(presData[i].Id, iOrgId, languageId, getContent, getContent /* get MediaItems */, out err);
                }

            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.GetCustomFunFactForSPTV", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                presData = null;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return presData;
        }

        /// <summary>
        /// Loads the active entries of one or more series, in seq order, using the same
        /// id-then-detail pattern as the fun fact methods, so an entry with a NULL presentation id
        /// ends the method early with bare placeholders.
        /// </summary>
        public static List<PPresentation> GetPresentationsForSPTV(string seriesId, int iOrgId, int languageId, bool getContent, out Exception err)
        {
            err = null;            
            List<PPresentation> presData = new List<PPresentation>();

            List<string> seriesIds = new List<string>();
            // seriesId is a comma-separated list. Each trimmed part that parses as an int is kept
            // in its normalized form, and the others are dropped; ' 3, 07,x,12' becomes 3,7,12. A
            // null or blank string gives no ids.
            foreach (string part in (seriesId ?? string.Empty).Split(','))
            {
                int parsedId;
                if (int.TryParse(part.Trim(), out parsedId))
                {
                    seriesIds.Add(parsedId.ToString());
                }
            }

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            // With no valid ids the IN list is empty, which SQL Server rejects as a syntax error;
            // the catch then logs it, and the method returns null with err set.
            string sql = "SELECT 3 AS idx, pPresentation_id, seq FROM pSeries  WHERE id IN ("+ string.Join(",", seriesIds) +") AND status = 1  ORDER BY seq";
            SqlCommand cmd = new SqlCommand(sql, sqlConnection);
            cmd.CommandType = CommandType.Text;
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = cmd.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        if (sqlDataReader["pPresentation_id"] == DBNull.Value)
                        {
                            return presData;
                        }
                        else
                        {
                            PPresentation pData = new PPresentation(Convert.ToInt32(sqlDataReader["pPresentation_id"]), 0, "");
                            presData.Add(pData);
                        }
                    }
                }

                // The list is filled in reader order, so the loaded presentations keep the seq
                // order of the query.
                for (int i = 0; i < presData.Count; i++)
                {
                    presData[i] = GetByPresId(presData[i].Id, iOrgId, languageId, getContent,  getContent /* get MediaItems */, out err);
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PPresentationDAO.GetPresentationsForSPTV", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true);
                presData = null;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return presData;
        }
        
    }

}
