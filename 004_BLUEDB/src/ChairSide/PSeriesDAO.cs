/*
 * Reads and writes presentation series, either by forwarding each request to a server or by
 * running stored procedures directly. The check `AppSettings.IsNetwork && !AppSettings.IsServer`
 * picks the path: a networked client sends an XML message over VSocket or a JSON array to
 * GenericWebApi, and otherwise the method runs a stored procedure. Save stores one row per
 * presentation through InsertSingle, passing the same PSeries along so the Id returned by one
 * insert goes into the next. GetPresentations first collects presentation ids, then loads each one
 * in full through PPresentationDAO. Failures come back through out Exception parameters and are
 * not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BLUE.Abstract.ChairSide;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.DB.ChairSide
{
    /// <summary>
    /// Holds no state: each database call gets a connection from ConnectionManager.SqlConnect and
    /// closes and disposes it in a finally block, so the methods can be called in any order.
    /// </summary>
    public static class PSeriesDAO
    {
        /// <summary>
        /// Used to Save PPresentation series
        /// </summary>
        public static PSeries Save(PSeries s, int iOrgId, int languageId, int userId, out Exception err)
        {
            err = null;
            // Only a networked client forwards the request; a server or a standalone install falls
            // through to the database code below.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder sbXml = new StringBuilder();

                //send org id, languageId, userId on xml request
                sbXml.Append("<r C='se.s'");
                // The o attribute packs org, language and user as a comma list, e.g. org 5,
                // language 1, user 42 gives o='5,1,42'; the series body from ToXmlString goes
                // inside the r element.
                sbXml.Append(" o='" + iOrgId + "," + languageId + "," + userId + "'>");
                sbXml.Append(s.ToXmlString() + "</r>");

                System.Net.Sockets.SocketException se = null;

                string e = VSocket.VSocketRef.SocketSend(sbXml.ToString(), ref err, ref se);
                sbXml = null;

                // If the send fails, the caller gets an empty PSeries rather than null, so err is
                // the only sign of failure.
                PSeries s2 = new PSeries();
                if (se == null && err == null)
                {
                    s2 = new PSeries(e);
                }
                return s2;
            }

            // A series with no presentations still gets one row, with presentation id -1 and seq
            // 0, so the series itself is stored.
            if (s.presentations.Count == 0)
            {
                //still create a blank record
                s = InsertSingle(s, -1, userId, iOrgId, languageId, 0, out err);
            }

            // Each call gets the current s, whose Id was set by the previous insert, so later rows
            // reuse that Id; j becomes the seq, e.g. three presentations give 0, 1, 2.
            // InsertSingle returns null on failure, and the s != null test stops the loop there,
            // before s.presentations is read again, with err still set.
            for (short j = 0; s != null && j < s.presentations.Count; j++)
            {
                s = InsertSingle(s, s.presentations[j].Id, userId, iOrgId, languageId, j, out err);
            }

            return s;
        }

        /// <summary>
        /// Runs SeriesInsert for one series and presentation pair and returns the same PSeries with
        /// Id and UserId updated, or null if the call throws.
        /// </summary>
        private static PSeries InsertSingle(PSeries s, int presentationId, int userId, int iOrgId, int languageId, short orderSeq, out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand comm = new SqlCommand("SeriesInsert", conn);

            comm.CommandType = CommandType.StoredProcedure;
            comm.Parameters.Add("@title", SqlDbType.NVarChar);
            comm.Parameters.Add("@languageId", SqlDbType.Int);
            comm.Parameters.Add("@presentationId", SqlDbType.Int);
            comm.Parameters.Add("@categoryId", SqlDbType.Int);
            comm.Parameters.Add("@seq", SqlDbType.Int);
            comm.Parameters.Add("@status", SqlDbType.Int);
            comm.Parameters.Add("@userId", SqlDbType.Int);
            comm.Parameters.Add("@visibleToAll", SqlDbType.Bit);
            comm.Parameters.Add("@org_id", SqlDbType.Int);

            comm.Parameters["@title"].Value = s.title;
            comm.Parameters["@languageId"].Value = languageId;
            comm.Parameters["@presentationId"].Value = presentationId;
            comm.Parameters["@categoryId"].Value = s.categoryId;
            comm.Parameters["@seq"].Value = orderSeq;
            // The status enum goes in as its short value, and visibleToAll goes in as 1 or 0 for
            // the bit column.
            comm.Parameters["@status"].Value = (short)s.Status;
            comm.Parameters["@userId"].Value = userId;
            comm.Parameters["@visibleToAll"].Value = s.visibleToAll ? 1 : 0;
            comm.Parameters["@org_id"].Value = iOrgId;

            // @oItemId is both input and output: the current s.Id is sent, and whatever the
            // procedure leaves in it becomes the new s.Id.
            comm.Parameters.Add("@oItemId", SqlDbType.Int);
            comm.Parameters["@oItemId"].Direction = ParameterDirection.InputOutput;
            comm.Parameters["@oItemId"].Value = s.Id;

            err = null;
            try
            {
                comm.ExecuteNonQuery();
                // The unboxing cast needs an int here; any other value, such as DBNull, throws
                // InvalidCastException, which the catch turns into a null result.
                s.Id = (int)comm.Parameters["@oItemId"].Value;
                s.UserId = userId;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSeriesDAO.InsertSingle", "BLUE", ex, EventLogEntryType.Error);
                // Returning null is how Save's loop learns that this insert failed.
                s = null;
            }
            finally
            {
                if (comm != null) { comm.Dispose(); }
                if (conn != null) { conn.Close(); conn.Dispose(); }
            }

            return s;
        }

        /// <summary>
        /// Used to update the status of a PPresentation series
        /// </summary>
        public static bool UpdateStatus(int iSeriesId, StatusType iStatus, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The message is self-closing, with o holding series id and status, e.g. series 12
                // with status value 1 gives o='12,1'.
                string sXml = "<r C='se.us' o='" + iSeriesId + "," + (short)iStatus + "' />";
                
                System.Net.Sockets.SocketException se = null;

                string s2 = VSocket.VSocketRef.SocketSend(sXml.ToString(), ref err, ref se);
                sXml = null;

                bool bRet = false;
                if (se == null && err == null)
                {
                    // The reply is read as a number and then as a bool: "0" gives false and any
                    // other number gives true; a non-numeric reply makes Convert.ToInt16 throw,
                    // and nothing here catches it.
                    bRet = System.Convert.ToBoolean(System.Convert.ToInt16(s2));
                }
                return bRet;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand comm = new SqlCommand("SeriesUpdateStatus", conn);

            comm.CommandType = CommandType.StoredProcedure;
            comm.Parameters.Add("@id", SqlDbType.Int);
            comm.Parameters.Add("@status", SqlDbType.Int);

            comm.Parameters["@id"].Value = iSeriesId;
            comm.Parameters["@status"].Value = (short)iStatus;

            bool ret = false;
            try
            {
                comm.ExecuteNonQuery();
                // True means only that the procedure ran without an exception; the number of
                // affected rows is not checked.
                ret = true;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSeriesDAO.UpdateStatus", "BLUE", ex, EventLogEntryType.Error);
            }
            finally
            {
                if (comm != null) { comm.Dispose(); }
                if (conn != null) { conn.Close(); conn.Dispose(); }
            }

            return ret;
        }

        /// <summary>
        /// Packs the arguments in the fixed order that the object[] overload reads by index: org,
        /// user, category, language, status.
        /// </summary>
        public static List<PSeries> PSeriesGetAll(int iOrgId, int userId, int categoryId, int languageId, StatusType iStatus, out Exception iErr)
        {
            return PSeriesGetAll(new object[] { iOrgId, userId, categoryId, languageId, iStatus }, out iErr);
        }

        /// <summary>
        /// On a networked client the whole array is sent as JSON and the reply is parsed into the
        /// list; on the server or a standalone install each element is converted by index.
        /// </summary>
        public static List<PSeries> PSeriesGetAll(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            // The list stays empty when a web API call fails or returns a blank reply, but becomes
            // null when the database call throws, so callers must handle both.
            List<PSeries> arr = new List<PSeries>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string sRequest = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);

                sRequest = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PSeriesGetAll"), sRequest, MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(sRequest))
                {
                    arr = JsonConvert.DeserializeObject<List<PSeries>>(sRequest);
                }
            }
            else
            {
                // Convert is used here instead of casts so the values work both as the original
                // boxed ints and enum and as values parsed from JSON.
                int orgId = Convert.ToInt32(iArgs[0]);
                int userId = Convert.ToInt32(iArgs[1]);
                int categoryId = Convert.ToInt32(iArgs[2]);
                int languageId = Convert.ToInt32(iArgs[3]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[4]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SeriesGetAll", conn);

                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@userId", SqlDbType.Int);
                comm.Parameters.Add("@categoryId", SqlDbType.Int);
                comm.Parameters.Add("@languageId", SqlDbType.Int);
                comm.Parameters.Add("@status", SqlDbType.Int);
                comm.Parameters.Add("@org_id", SqlDbType.Int);

                comm.Parameters["@userId"].Value = userId;
                comm.Parameters["@categoryId"].Value = categoryId;
                comm.Parameters["@languageId"].Value = languageId;
                comm.Parameters["@status"].Value = iStatus;
                comm.Parameters["@org_id"].Value = orgId;

                SqlDataReader reader = null;
                try
                {
                    reader = comm.ExecuteReader();
                    // Builds one PSeries from each row the reader returns.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            arr.Add(new PSeries(reader));
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    arr = null;
                }
                finally
                {
                    if (reader != null) { reader.Close(); reader.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return arr;
        }

        public static PSeries Get(int seriesId, int iOrgId, int languageId, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Packs series id, org and language into o, e.g. '12,5,1'.
                string sXml = "<r C='se.g' o='" + seriesId + "," + iOrgId + "," + languageId + "' />";

                System.Net.Sockets.SocketException se = null;

                string stringer = VSocket.VSocketRef.SocketSend(sXml.ToString(), ref err, ref se);
                sXml = null;

                // If the send fails the caller gets an empty PSeries, and err tells them why.
                PSeries psTh = new PSeries();
                if (se == null && err == null)
                {
                    psTh = new PSeries(stringer);
                }

                return psTh;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand comm = new SqlCommand("SeriesGet", conn);

            comm.CommandType = CommandType.StoredProcedure;
            comm.Parameters.Add("@seriesId", SqlDbType.Int);
            comm.Parameters.Add("@languageId", SqlDbType.Int);
            comm.Parameters.Add("@org_id", SqlDbType.Int);

            comm.Parameters["@seriesId"].Value = seriesId;
            comm.Parameters["@languageId"].Value = languageId;
            comm.Parameters["@org_id"].Value = iOrgId;

            SqlDataReader reader = null;
            PSeries s = new PSeries();
            try
            {
                reader = comm.ExecuteReader();
                // Only the first row is read; with no rows, s stays the default PSeries made
                // above, and err stays null.
                reader.Read();
                if(reader.HasRows)
                {
                    s = new PSeries(reader);
                }
            }
            catch(Exception ex)
            {
                err = ex;
                LogDAO.Write("PSeriesDAO.Get", "BLUE", ex, EventLogEntryType.Error);
            }
            finally
            {
                if (reader != null) { reader.Close(); reader.Dispose(); }
                if (comm != null ) { comm.Dispose(); }
                if (conn != null) { conn.Close(); conn.Dispose(); }
            }

            return s;
        }

        /// <summary>
        /// Packs the arguments in the order the object[] overload reads: series, org, language,
        /// getContent.
        /// </summary>
        public static PSeries GetPresentations(PSeries iPSeries, int iOrgId, int languageId, bool getContent, out Exception iErr)
        {
            return GetPresentations(new object[] { iPSeries, iOrgId, languageId, getContent }, out iErr);
        }

        public static PSeries GetPresentations(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            PSeries ps = new PSeries();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string sRequest = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);

                sRequest = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetPresentations"), sRequest, MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(sRequest))
                {
                    ps = JsonConvert.DeserializeObject<PSeries>(sRequest);
                }
            }
            else
            {
                // When the arguments arrive as parsed JSON, the series is a JObject and is
                // deserialized again; in-process it is the caller's own instance, so presentations
                // are added to that object.
                if (iArgs[0] is JObject)
                {
                    ps = JsonConvert.DeserializeObject<PSeries>(iArgs[0].ToString());
                }
                else
                {
                    ps = (PSeries)iArgs[0];
                }

                int orgId = Convert.ToInt32(iArgs[1]);
                int languageId = Convert.ToInt32(iArgs[2]);
                bool getContent = Convert.ToBoolean(iArgs[3]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SeriesGetPresentations_170726", conn);

                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@languageId", SqlDbType.Int);
                comm.Parameters.Add("@seriesId", SqlDbType.Int);
                comm.Parameters.Add("@orgId", SqlDbType.Int);

                comm.Parameters["@seriesId"].Value = ps.Id;
                comm.Parameters["@languageId"].Value = languageId;
                comm.Parameters["@orgId"].Value = orgId;

                SqlDataReader reader = null;
                try
                {
                    reader = comm.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // A row with a null presentation id returns at once, skipping the
                            // detail loop below, so any ids already added stay placeholders; the
                            // finally block still releases the reader and connection.
                            if (reader["pPresentation_id"] == DBNull.Value)
                            {
                                return ps;
                            }
                            // Placeholder that holds only the id until the loop below fills it in.
                            ps.presentations.Add(new PPresentation(Convert.ToInt32(reader["pPresentation_id"]), 0, ""));
                        }
                    }
                    // Replaces each placeholder with the full presentation, passing getContent for
                    // both content flags. iErr is overwritten on each pass, so only the last
                    // lookup's error remains, and a placeholder is replaced with whatever
                    // GetByPresId returns.
                    for (int i = 0; i < ps.presentations.Count; i++)
                    {
                        ps.presentations[i] = PPresentationDAO.GetByPresId(ps.presentations[i].Id, orgId, languageId, getContent, getContent, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    // On a database error the result is null, unlike the networked path, which
                    // leaves an empty PSeries.
                    ps = null;
                }
                finally
                {
                    if (reader != null) { reader.Close(); reader.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return ps;
        }
    }
}
