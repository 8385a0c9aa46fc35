/*
 * Reads and writes punch-in records, and works out pay periods from an organization preference.
 * Each data method first tests AppSettings.IsNetwork && !AppSettings.IsServer. When that holds, it
 * forwards the request to a server as a short XML command through VSocketRef (UserPunchInGetLast
 * uses a JSON web API call instead) and rebuilds the result from the reply. Otherwise it runs a
 * stored procedure or a parameterized query on a connection that it disposes in its own finally
 * block. Save chains Open, UpdateNote and Close, and Close reloads the row through GetById. The
 * period methods all start from GetPeriod and step forward (or, in GetFirstStartDate, backward) by
 * the configured interval.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using System.Collections.Generic;
using BLUE.Abstract;
using static BLUE.Global.DAO.VSocket;

using BLUE.Abstract.Generic;

namespace BLUE.DB.Generic
{
    public static class UserPunchInDAO
    {
        public static UserPunchIn Open(UserPunchIn iUserPunchIn, out Exception iErr)
        {
            iErr = null;

            // A networked client that is not the server never touches SQL; it hands the work to
            // the server, which takes the else branch.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;

                // The whole record goes in serialized form under command 'pi.o'; the o attribute
                // is left empty because the record itself carries every value.
                string sXml = @"<r C='pi.o' o=''>" + iUserPunchIn.ToXmlString() + "</r>";

                string sResult = VSocketRef.SocketSend(sXml, ref iErr, ref sockEx);

                // The record is rebuilt from the reply only when neither error is set. On any
                // failure the caller's object comes back unchanged, and iErr or the socket
                // exception says why.
                if (sockEx == null && iErr == null)
                    iUserPunchIn = new UserPunchIn(sResult);
                return iUserPunchIn;
            }
            else
            {
                // An unset OpnTime is DateTime.MinValue (year 1), which lies below the range
                // SqlDbType.DateTime accepts, so anything earlier is raised to 1900-01-01 before
                // it is bound.
                DateTime minSqlDate = new DateTime(1900, 1, 1);

                if (iUserPunchIn.OpnTime < minSqlDate)
                    iUserPunchIn.OpnTime = minSqlDate;


                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("uPunchInOpen_530", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@opnTyp", SqlDbType.Int);
                cmd.Parameters.Add("@opnTime", SqlDbType.DateTime);
                cmd.Parameters.Add("@opnSrc_typ", SqlDbType.Int);
                cmd.Parameters.Add("@opnSrc_id", SqlDbType.Int);
                cmd.Parameters.Add("@opnTer_id", SqlDbType.Int);
                cmd.Parameters.Add("@room_id", SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iUserPunchIn.OrgId;
                cmd.Parameters["@off_id"].Value = iUserPunchIn.OffId;
                cmd.Parameters["@user_id"].Value = iUserPunchIn.UserId;
                // Enum values are bound through a short cast into Int parameters; the procedure
                // sees their numeric values.
                cmd.Parameters["@opnTyp"].Value = (short)iUserPunchIn.OpnPunchTyp;
                cmd.Parameters["@opnTime"].Value = iUserPunchIn.OpnTime;
                cmd.Parameters["@opnSrc_typ"].Value = (short)iUserPunchIn.OpnSrcTyp;
                cmd.Parameters["@opnSrc_id"].Value = iUserPunchIn.OpnSrcId;
                cmd.Parameters["@opnTer_id"].Value = iUserPunchIn.OpnTerId;
                // Room must be non-null here. This line runs before the try, so a null Room throws
                // to the caller instead of coming back in iErr.
                cmd.Parameters["@room_id"].Value = iUserPunchIn.Room.Id;


                // @id is sent in and read back. A record with an existing Id passes it to the
                // procedure, and the procedure's returned id replaces it after execution.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iUserPunchIn.Id;


                try
                {
                    cmd.ExecuteNonQuery();
                    // The value must be a non-null int after execution; a DBNull here makes the
                    // cast throw, and the catch turns that into iErr.
                    iUserPunchIn.Id = (int)cmd.Parameters["@id"].Value;
                }
                catch (Exception e)
                {
                    iErr = e;
                    // Failures are logged and returned through iErr, not thrown, so callers must
                    // check iErr before trusting the Id.
                    LogDAO.Write("UserPunchInDAO.Open", "BLUE", e);
                }
                finally
                {
                    // Command and connection are released on every outcome, success or failure, so
                    // each call uses its own connection.
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return iUserPunchIn;
        }

        /// <summary>
        /// Closes with the close-time flag off, so the close time the record carries is passed to
        /// the procedure as usual.
        /// </summary>
        public static UserPunchIn Close(UserPunchIn iUserPunchIn, out Exception iErr)
        {
            return Close(iUserPunchIn, false, out iErr);
        }

        /// <summary>
        /// Records the closing half of a punch. On the local path, a successful procedure call is
        /// followed by a fresh read of the row, so the returned object reflects what the database
        /// now holds rather than what was sent.
        /// </summary>
        public static UserPunchIn Close(UserPunchIn iUserPunchIn, bool iLeaveCLSTimeAlone, out Exception iErr)
        {
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The record is sent with ClsTime set to DateTime.MinValue, not the caller's
                // value; this also changes the caller's object before the call.
                iUserPunchIn.ClsTime = DateTime.MinValue;

                System.Net.Sockets.SocketException sockEx = null;

                // The o attribute carries the leave-close-time flag as 1 or 0 beside the
                // serialized record.
                string sXml = @"<r C='pi.c' o='" + (iLeaveCLSTimeAlone ? 1 : 0) + "'>" + iUserPunchIn.ToXmlString() + "</r>";
                string sResult = VSocketRef.SocketSend(sXml, ref iErr, ref sockEx);

                if (sockEx == null && iErr == null)
                    iUserPunchIn = new UserPunchIn(sResult);

                return iUserPunchIn;
            }
            else
            {
                DateTime minSqlDate = new DateTime(1900, 1, 1);

                // Same floor as in Open: a close time below 1900-01-01, including an unset one, is
                // raised to that date.
                if (iUserPunchIn.ClsTime < minSqlDate)
                    iUserPunchIn.ClsTime = minSqlDate;

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("uPunchInClose_141127", conn);

                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@clsTyp", SqlDbType.Int);
                cmd.Parameters.Add("@clsTime", SqlDbType.DateTime);
                cmd.Parameters.Add("@clsSrc_typ", SqlDbType.Int);
                cmd.Parameters.Add("@clsSrc_id", SqlDbType.Int);
                cmd.Parameters.Add("@clsTer_id", SqlDbType.Int);
                cmd.Parameters.Add("@leaveClsTime", SqlDbType.Bit);

                cmd.Parameters["@id"].Value = iUserPunchIn.Id;
                cmd.Parameters["@org_id"].Value = iUserPunchIn.OrgId;
                cmd.Parameters["@user_id"].Value = iUserPunchIn.UserId;
                cmd.Parameters["@clsTyp"].Value = (short)iUserPunchIn.ClsPunchTyp;
                cmd.Parameters["@clsTime"].Value = iUserPunchIn.ClsTime;
                cmd.Parameters["@clsSrc_typ"].Value = (short)iUserPunchIn.ClsSrcTyp;
                cmd.Parameters["@clsSrc_id"].Value = iUserPunchIn.ClsSrcId;
                cmd.Parameters["@clsTer_id"].Value = iUserPunchIn.ClsTerId;
                // Bound as 1 or 0 into a Bit parameter; the procedure receives the flag separately
                // from @clsTime.
                cmd.Parameters["@leaveClsTime"].Value = (iLeaveCLSTimeAlone ? 1 : 0);

                try
                {
                    cmd.ExecuteNonQuery();
                    // The reload replaces iErr. If the row is not found under this id and org,
                    // GetById returns null, and so does Close.
                    iUserPunchIn = GetById(iUserPunchIn.Id, iUserPunchIn.OrgId, out iErr);
                }
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserPunchInDAO.Close", "BLUE", e);
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return iUserPunchIn;
        }

        /// <summary>
        /// Returns the newest punch opened today for a user, or null if there is none.
        /// </summary>
        public static UserPunchIn UserPunchInGetLast(int iUserId, int iOrgId, out Exception iErr)
        {
            iErr = null;
            // The default user gets an empty new record straight away, with no database or network
            // call.
            if (Utils.IsDefaultUser(iUserId))
            {
                return new UserPunchIn();
            }
            else
            {
                // Packs user then org in that order; the object[] overload reads them back by
                // index.
                return UserPunchInGetLast(new object[] { iUserId, iOrgId }, out iErr);
            }
        }
        /// <summary>
        /// Array-based form of the same lookup, so the arguments can be serialized to JSON as a
        /// unit for the web API call.
        /// </summary>
        public static UserPunchIn UserPunchInGetLast(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            UserPunchIn userPunchIn = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Unlike the socket commands used elsewhere in this class, this path sends the
                // argument array as JSON through GenericWebApi with a GET request.
                string sData = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);

                sData = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UserPunchInGetLast"), sData, MethodType.Get, out iErr);

                // An empty or whitespace reply leaves the result null, the same as a local lookup
                // with no rows.
                if (iErr == null && !string.IsNullOrWhiteSpace(sData))
                    userPunchIn = Newtonsoft.Json.JsonConvert.DeserializeObject<UserPunchIn>(sData);

            }
            else
            {
                // Index 0 is the user id and index 1 the org id; Convert.ToInt32 accepts any
                // numeric type that deserialization may produce.
                int iUserId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // DATEADD(day, 0, DATEDIFF(day, 0, x)) drops the time of day. The filter therefore
                // keeps only rows whose opnTime falls on the database server's current date, and
                // ORDER BY id DESC with TOP(1) picks the newest of them.
                SqlCommand cmd = new SqlCommand("SELECT TOP(1) * FROM uPunchIns WHERE user_id = @user_id AND org_id = @org_id AND DATEADD(day, 0, DATEDIFF(day, 0, opnTime)) = DATEADD(day, 0, DATEDIFF(day, 0, GETDATE())) ORDER BY id DESC", conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters["@user_id"].Value = iUserId;
                cmd.Parameters["@org_id"].Value = iOrgId;
                SqlDataReader dr = null;

                try
                {
                    dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();
                        userPunchIn = new UserPunchIn(dr);
                        // The office-name lookup writes its own error into iErr, so a record can
                        // be returned with iErr still set.
                        userPunchIn.OfficeName = OfficeDAO.GetOfficeNameById(userPunchIn.OffId, out iErr);
                    }
                }
                catch (Exception exp)
                {
                    // This catch records the error but does not log it, unlike GetById and Get.
                    iErr = exp;

                }
                finally
                {

                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return userPunchIn;
        }

        /// <summary>
        /// Fetches one punch by id, scoped to an organization. Returns null when no row matches, or
        /// when the call fails.
        /// </summary>
        public static UserPunchIn GetById(int iUserPunchInId, int iOrgId, out Exception iErr)
        {
            iErr = null;
            UserPunchIn userPunchIn = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;

                // Both keys travel comma-separated in the o attribute of command 'pi.gbi', id
                // first.
                string sXml = @"<r C='pi.gbi' o='" + iUserPunchInId.ToString() + "," + iOrgId.ToString() + @"' />";
                string sResult = VSocketRef.SocketSend(sXml, ref iErr, ref sockEx);

                if (sockEx == null && iErr == null)
                    userPunchIn = new UserPunchIn(sResult);

                return userPunchIn;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The org_id condition means an id that belongs to another organization returns no
                // row.
                SqlCommand cmd = new SqlCommand("SELECT * FROM uPunchIns WHERE id = @id AND org_id = @org_id", conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters["@id"].Value = iUserPunchInId;
                cmd.Parameters["@org_id"].Value = iOrgId;
                SqlDataReader dr = null;

                try
                {
                    dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();
                        userPunchIn = new UserPunchIn(dr);
                        userPunchIn.OfficeName = OfficeDAO.GetOfficeNameById(userPunchIn.OffId, out iErr);
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                    LogDAO.Write("UserPunchInDAO.GetUserPunchInById", "BLUE", exp);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return userPunchIn;
        }

        /// <summary>
        /// Runs the full query with an empty office-id list.
        /// </summary>
        public static List<UserPunchIn> Get(int iOrgId, int iUserId, PunchInTypes iPunchInType, PunchInSourceTypes iSrcType,
            StatusType iStatus, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            return Get(iOrgId, string.Empty, iUserId, iPunchInType, iSrcType, iStatus, iFrom, iTo, out iErr);
        }

        /// <summary>
        /// Lists punches that match the filters in the time window. The list is always created; on
        /// failure it comes back empty or partly filled, with the cause in iErr.
        /// </summary>
        public static List<UserPunchIn> Get(int iOrgId, string iOfficeIds, int iUserId, PunchInTypes iPunchInType, PunchInSourceTypes iSrcType,
            StatusType iStatus, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            iErr = null;
            List<UserPunchIn> alUserPunchIns = new List<UserPunchIn>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;

                // Dates travel as DateTime.Ticks so they survive the string form. The command
                // carries org, user, type, source, status, from and to in that order; iOfficeIds
                // is not part of it.
                string sXml = @"<r C='pi.g' o='" + iOrgId.ToString() + "," + iUserId.ToString() + "," + ((int)iPunchInType).ToString() + "," +
                    ((short)iSrcType).ToString() + "," + ((short)iStatus).ToString() + "," + iFrom.Ticks.ToString() + "," +
                    iTo.Ticks.ToString() + "' />";
                string sResult = VSocketRef.SocketSend(sXml, ref iErr, ref sockEx);

                if (sockEx == null && iErr == null)
                {
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    // LoadXml sits outside any try, so a reply that is not well-formed XML throws
                    // to the caller. Each child of the root element becomes one record.
                    xmlDocument.LoadXml(sResult);

                    foreach (System.Xml.XmlNode xmlItem in xmlDocument.DocumentElement.ChildNodes)
                        alUserPunchIns.Add(new UserPunchIn(xmlItem));
                }
                return alUserPunchIns;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("uPunchInsGet_030914", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = null;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_ids", SqlDbType.NVarChar);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@typ", SqlDbType.Int);
                cmd.Parameters.Add("@src_typ", SqlDbType.Int);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
                cmd.Parameters.Add("@tto", SqlDbType.DateTime);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@off_ids"].Value = iOfficeIds;
                cmd.Parameters["@user_id"].Value = iUserId;
                cmd.Parameters["@typ"].Value = (short)iPunchInType;
                cmd.Parameters["@src_typ"].Value = (short)iSrcType;
                cmd.Parameters["@status"].Value = (short)iStatus;
                cmd.Parameters["@tfrom"].Value = iFrom;
                cmd.Parameters["@tto"].Value = iTo;

                try
                {
                    dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        // Caches office names for this call only, so rows that share an office
                        // need a single lookup. For example, 50 rows across 3 offices cost 3
                        // lookups.
                        Dictionary<int, string> _OfficeList = new Dictionary<int, string>();
                        UserPunchIn userPunchIn;
                        while (dr.Read())
                        {
                            userPunchIn = new UserPunchIn(dr);
                            // Negative office ids skip the lookup and keep whatever OfficeName the
                            // reader constructor set.
                            if (userPunchIn.OffId > -1)
                            {
                                if (_OfficeList.ContainsKey(userPunchIn.OffId))
                                    userPunchIn.OfficeName = _OfficeList[userPunchIn.OffId];
                                else
                                {
                                    // iErr holds only the outcome of the latest lookup, so an
                                    // earlier lookup error can be overwritten by a later success.
                                    userPunchIn.OfficeName = OfficeDAO.GetOfficeNameById(userPunchIn.OffId, out iErr);
                                    _OfficeList.Add(userPunchIn.OffId, userPunchIn.OfficeName);
                                }
                            }
                            alUserPunchIns.Add(userPunchIn);
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                    LogDAO.Write("UserPunchInDAO.Get", "BLUE", exp);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
                return alUserPunchIns;
            }
        }

        /// <summary>
        /// Returns the durTime total that the summary procedure reports for a user, type and
        /// window, rounded to two decimals. It returns 0 when there are no rows, the value is NULL,
        /// or the call fails.
        /// </summary>
        public static double GetSummary(int iOrgId, int iUserId, PunchInTypes iPunchInType, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            iErr = null;
            double dblSummary = 0;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                string sXml = @"<r C='pi.gs' o='" + iOrgId.ToString() + "," + iUserId.ToString() + "," + ((int)iPunchInType).ToString() + "," +
                                iFrom.Ticks.ToString() + "," + iTo.Ticks.ToString() + @"' />";

                string sResult = VSocketRef.SocketSend(sXml, ref iErr, ref sockEx);
                if (sockEx == null && iErr == null)
                    double.TryParse(sResult, out dblSummary);

                return dblSummary;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("uPunchInsGetSum", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = null;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@typ", SqlDbType.Int);
                cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
                cmd.Parameters.Add("@tto", SqlDbType.DateTime);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@user_id"].Value = iUserId;
                cmd.Parameters["@typ"].Value = ((short)iPunchInType);

                cmd.Parameters["@tfrom"].Value = iFrom;
                cmd.Parameters["@tto"].Value = iTo;

                try
                {
                    dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();
                        // NULL maps to 0, and any other value is rounded to two places, so 7.456
                        // becomes 7.46.
                        dblSummary = (dr["durTime"] == DBNull.Value ? 0 : Math.Round(Convert.ToDouble(dr["durTime"]), 2));
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                    LogDAO.Write("UserPunchInDAO.GetSummary", "BLUE", exp);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
                return dblSummary;
            }
        }

        /// <summary>
        /// Sets the status of one punch by id. The result says whether the call completed, not
        /// whether a row changed.
        /// </summary>
        public static bool UpdateStatus(int iUserPunchInId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool result = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                string sXml = @"<r C='pi.us' o='" + iUserPunchInId.ToString() + "," + ((short)iStatus).ToString() + @"' />";

                string sResult = VSocketRef.SocketSend(sXml.ToString(), ref err, ref sockEx);
                if (sockEx == null && err == null)
                {
                    // Only the exact reply "1" counts as success; anything else, including "true"
                    // or whitespace around the 1, yields false.
                    result = (sResult == "1");
                }
                return result;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The update is keyed on id alone, with no org_id condition.
                SqlCommand cmd = new SqlCommand("UPDATE uPunchIns SET status = @status WHERE id = @id", conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@status"].Value = (short)iStatus;
                cmd.Parameters["@id"].Value = iUserPunchInId;

                try
                {
                    cmd.ExecuteNonQuery();
                    // Becomes true whenever the statement runs without throwing, even if no row
                    // has that id.
                    result = true;
                }
                catch (Exception exp)
                {
                    err = exp;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Adds text to the note of one punch. The bool reports completion in the same way as
        /// UpdateStatus.
        /// </summary>
        public static bool UpdateNote(int iUserPunchInId, string iNote, out Exception err)
        {
            err = null;
            bool result = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                // The note is HTML-encoded so that characters such as < or & cannot break the XML
                // envelope; the id goes in the o attribute.
                string sXml = @"<r C='pi.un' o='" + iUserPunchInId.ToString() + "'><f>" + System.Web.HttpUtility.HtmlEncode(iNote) + @"</f></r>";

                string sResult = VSocketRef.SocketSend(sXml.ToString(), ref err, ref sockEx);
                if (sockEx == null && err == null)
                    result = (sResult == "1");

                return result;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // This appends rather than replaces: an existing note "abc" plus "de" becomes
                // "abcde". The CONVERT lets the concatenation work in NVARCHAR(MAX).
                SqlCommand cmd = new SqlCommand("UPDATE uPunchIns SET note = CONVERT(NVARCHAR(MAX), note) + @note WHERE id = @id", conn);
                cmd.CommandType = CommandType.Text;
                // A size of -1 declares the parameter as NVARCHAR(MAX), so long notes are not cut
                // to a default length.
                cmd.Parameters.Add("@note", SqlDbType.NVarChar, -1);
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@note"].Value = iNote;
                cmd.Parameters["@id"].Value = iUserPunchInId;

                try
                {
                    cmd.ExecuteNonQuery();
                    result = true;
                }
                catch (Exception exp)
                {
                    err = exp;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Saves with no time-zone conversion.
        /// </summary>
        public static UserPunchIn Save(UserPunchIn iUserPunchIn, out Exception iErr)
        {
            return Save(iUserPunchIn, null, out iErr);
        }

        /// <summary>
        /// Stores a whole punch: the open, then any note, then the close if the record has one. A
        /// client sends it as one 'pi.s' command; locally it takes up to three database steps.
        /// </summary>
        public static UserPunchIn Save(UserPunchIn iUserPunchIn, string iTimeZoneId, out Exception iErr)
        {
            iErr = null;

            // The time-zone id is not part of this request, so the conversion below runs only on
            // the local path.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;

                string sXml = @"<r C='pi.s' o=''>" + iUserPunchIn.ToXmlString() + "</r>";

                string sResult = VSocketRef.SocketSend(sXml, ref iErr, ref sockEx);

                if (sockEx == null && iErr == null)
                    iUserPunchIn = new UserPunchIn(sResult);
                return iUserPunchIn;
            }
            else
            {
                // Times are converted in place, before Open, from the given zone by
                // ConvertFromLocalToEastern; a null or empty id skips the conversion.
                if (!string.IsNullOrEmpty(iTimeZoneId))
                    iUserPunchIn.ConvertFromLocalToEastern(iTimeZoneId);

                // Open sets Id. The later note and close steps depend on that Id, so a failed open
                // returns at once.
                iUserPunchIn = UserPunchInDAO.Open(iUserPunchIn, out iErr);
                if (iErr != null)
                    return iUserPunchIn;

                // An UpdateNote failure stays in iErr only when no close follows, because Close
                // assigns iErr again.
                if (iUserPunchIn.Note != string.Empty)
                    UserPunchInDAO.UpdateNote(iUserPunchIn.Id, iUserPunchIn.Note, out iErr);

                // A ClsPunchTyp of 0 means no close is recorded, so the open-only record is
                // returned as it stands.
                if (iUserPunchIn.ClsPunchTyp != 0)
                    iUserPunchIn = UserPunchInDAO.Close(iUserPunchIn, out iErr);
            }

            return iUserPunchIn;
        }

        /// <summary>
        /// Builds the list of pay periods for a year. It begins with the first period whose payday
        /// falls after January 1 and keeps adding the next one until the look-ahead date reaches
        /// the following January 1.
        /// </summary>
        public static List<PeriodBase> GetPeriods(int iOrgId, int iYear)
        {
            // GetPeriod already returns a period whose payday is after this date, so the list
            // starts at the first period that pays in the year.
            PeriodBase pStart = UserPunchInDAO.GetPeriod(iOrgId, new DateTime(iYear, 1, 1));

            List<PeriodBase> lstPeriods = new List<PeriodBase>();
            // The working period starts as a new object built from pStart; the loop moves it
            // forward from there.
            PeriodBase pPeriod = new PeriodBase(pStart);

            DateTime periodsEnd = new DateTime(iYear + 1, 1, 1);


            // firstPeriod holds a look-ahead date one interval beyond the newly computed end. It
            // starts at MinValue so the loop always makes at least one pass.
            DateTime firstPeriod = DateTime.MinValue;

            // pStart is added as the list's first entry before any stepping.
            lstPeriods.Add(pStart);

            // The look-ahead is computed after the new period, so the period whose look-ahead
            // first reaches next January 1 is still added before the loop stops.
            while (firstPeriod < periodsEnd)
            {
                switch (pPeriod.Interval)
                {
                    // Daily and any unlisted interval both step 14 days. For example, a Jan 1
                    // start becomes Jan 15, with an end of Jan 29 before the trim.
                    case PeriodTypes.Daily:
                    default:
                        pPeriod.Start = pPeriod.Start.AddDays(14);
                        pPeriod.End = pPeriod.Start.AddDays(14);
                        // The look-ahead is the end, plus PayDayAfterEndDay, plus one more 14-day
                        // step.
                        firstPeriod = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay + 14);
                        break;
                    case PeriodTypes.Monthly:
                        pPeriod.Start = pPeriod.Start.AddMonths(1);
                        // Every end is recomputed from the new Start, not moved from the old
                        // End. This keeps the one-second trim below from adding up over the
                        // passes.
                        pPeriod.End = pPeriod.Start.AddMonths(1);

                        firstPeriod = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay).AddMonths(1);
                        break;
                    case PeriodTypes.Weekly:
                        pPeriod.Start = pPeriod.Start.AddDays(7);
                        pPeriod.End = pPeriod.Start.AddDays(7);
                        firstPeriod = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay + 7);
                        break;
                    case PeriodTypes.Semi_Monthly:
                        // Semi-monthly alternates by start day. A start on the 1st moves to the
                        // 15th, and the 15th moves back 14 days to the 1st and forward one month.
                        // So Jan 1 gives Jan 15, and Jan 15 gives Feb 1. Each End is Start plus
                        // one month.
                        if (pPeriod.Start.Day == 1)
                        {
                            pPeriod.Start = pPeriod.Start.AddDays(14);
                            pPeriod.End = pPeriod.Start.AddMonths(1);

                            firstPeriod = pPeriod.Start.AddDays(pPeriod.PayDayAfterEndDay).AddMonths(1);
                        }
                        else
                        {
                            pPeriod.Start = pPeriod.Start.AddDays(-14).AddMonths(1);
                            pPeriod.End = pPeriod.Start.AddMonths(1);

                            firstPeriod = pPeriod.Start.AddDays(pPeriod.PayDayAfterEndDay).AddMonths(1);
                        }

                        break;
                }

                // The end is trimmed by one second on each pass.
                pPeriod.End = pPeriod.End.AddSeconds(-1);

                // The number counts up from the previous period's value, one per pass.
                pPeriod.PeriodNumber++;
                // The payday falls PayDayAfterEndDay days plus half a day after the end. An end of
                // Jan 14 23:59:59 with a value of 1 gives Jan 16 11:59:59.
                pPeriod.PayDay = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay + 0.5);

                lstPeriods.Add(pPeriod);

                // The next pass changes a new object, so the entry just added to the list keeps
                // its values.
                pPeriod = new PeriodBase(pPeriod);
            }

            return lstPeriods;
        }

        /// <summary>
        /// Uses the same stepping as GetPeriods, but stops at the first period that reports
        /// CurrentPeriod, and returns it.
        /// </summary>
        public static PeriodBase GetCurrentPeriod(int iOrgId)
        {
            // The year comes from the local clock, DateTime.Now.
            int iYear = DateTime.Now.Year;
            PeriodBase pStart = UserPunchInDAO.GetPeriod(iOrgId, new DateTime(iYear, 1, 1));

            PeriodBase pPeriod = new PeriodBase(pStart);

            // The bound is February 1 of the next year, one month past the GetPeriods bound, so a
            // period that reaches into early next year can still be found.
            DateTime periodsEnd = new DateTime(iYear + 1, 2, 1);


            DateTime firstPeriod = DateTime.MinValue;

            // If the year's first period is already current, it is returned without stepping.
            if (pPeriod.CurrentPeriod)
                return pPeriod;

            while (firstPeriod < periodsEnd)
            {
                switch (pPeriod.Interval)
                {
                    case PeriodTypes.Daily:
                    default:
                        pPeriod.Start = pPeriod.Start.AddDays(14);
                        pPeriod.End = pPeriod.Start.AddDays(14);
                        firstPeriod = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay + 14);
                        break;
                    case PeriodTypes.Monthly:
                        pPeriod.Start = pPeriod.Start.AddMonths(1);
                        pPeriod.End = pPeriod.Start.AddMonths(1);

                        firstPeriod = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay).AddMonths(1);
                        break;
                    case PeriodTypes.Weekly:
                        pPeriod.Start = pPeriod.Start.AddDays(7);
                        pPeriod.End = pPeriod.Start.AddDays(7);
                        firstPeriod = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay + 7);
                        break;
                    case PeriodTypes.Semi_Monthly:
                        if (pPeriod.Start.Day == 1)
                        {
                            pPeriod.Start = pPeriod.Start.AddDays(14);
                            pPeriod.End = pPeriod.Start.AddMonths(1);

                            firstPeriod = pPeriod.Start.AddDays(pPeriod.PayDayAfterEndDay).AddMonths(1);
                        }
                        else
                        {
                            pPeriod.Start = pPeriod.Start.AddDays(-14).AddMonths(1);
                            pPeriod.End = pPeriod.Start.AddMonths(1);

                            firstPeriod = pPeriod.Start.AddDays(pPeriod.PayDayAfterEndDay).AddMonths(1);
                        }

                        break;
                }

                pPeriod.End = pPeriod.End.AddSeconds(-1);

                pPeriod.PeriodNumber++;
                pPeriod.PayDay = pPeriod.End.AddDays(pPeriod.PayDayAfterEndDay + 0.5);

                // Stops on the first match. If none matches before the look-ahead passes the
                // bound, the last computed period is returned even though it is not current.
                if (pPeriod.CurrentPeriod)
                    break;
            }
            return pPeriod;
        }

        /// <summary>
        /// Reads the organization's period preference and returns the first period whose payday
        /// falls after the given date, numbered 1.
        /// </summary>
        public static PeriodBase GetPeriod(int iOrgId, DateTime iFirstPeriodForThisDate)
        {
            Exception err;
            // The preference is read at org level (-1 for the office) under AppType.CCAPI as one
            // comma-separated string.
            string sPeriod = PreferenceDAO.GetPreferencesStringByOrgOffId(-1, iOrgId, AppType.CCAPI, out err);
            if (string.IsNullOrEmpty(sPeriod) || err != null)
            {
                // This default applies when the preference is missing, empty or fails to load, and
                // is parsed the same way as a stored value.
                sPeriod = "2,2,2013,12,30,2014,1,14";
            }

            PeriodBase pResult = new PeriodBase();
            //Type, PayDayAfterEndDay, FirstStartDate

            string[] splits = sPeriod.Split(',');
            int n;
            // Field 0 is the interval. TryParse leaves 0 on bad text, and 0 is then cast to
            // PeriodTypes as is.
            int.TryParse(splits[0], out n);
            pResult.Interval = (PeriodTypes)n;

            int.TryParse(splits[1], out n);
            // Field 1 is reduced by 2 for weekly and daily, and by 1 for the other intervals. A
            // stored 3 gives 1 or 2.
            if (pResult.Interval == PeriodTypes.Weekly || pResult.Interval == PeriodTypes.Daily)
                pResult.PayDayAfterEndDay = n - 2;
            else
                pResult.PayDayAfterEndDay = n - 1;

            int year = 0, month = 0, day = 0;
            int.TryParse(splits[2], out year);
            int.TryParse(splits[3], out month);
            int.TryParse(splits[4], out day);
            // Fields 2 to 4 are year, month and day. Any later fields are ignored. A field that
            // fails to parse becomes 0, and new DateTime then throws on year, month or day 0.
            pResult.Start = new DateTime(year, month, day);

            DateTime tmpStart = pResult.Start;
            DateTime tmpEnd = DateTime.MinValue;
            DateTime tmpPayDay = DateTime.MinValue;

            // The do-while always steps at least once, so the returned Start is one interval after
            // the configured start date, never the date itself. Stepping repeats while the payday
            // is on or before the target date.
            do
            {
                switch (pResult.Interval)
                {
                    case PeriodTypes.Daily:
                    default:
                        tmpStart = tmpStart.AddDays(14);
                        tmpEnd = tmpStart.AddDays(14);
                        break;
                    case PeriodTypes.Monthly:
                        tmpStart = tmpStart.AddMonths(1);
                        tmpEnd = tmpStart.AddMonths(1);
                        break;
                    case PeriodTypes.Weekly:
                        tmpStart = tmpStart.AddDays(7);
                        tmpEnd = tmpStart.AddDays(7);
                        break;
                    case PeriodTypes.Semi_Monthly:
                        // This tests the configured start's day, not tmpStart, so every pass takes
                        // the same branch, unlike the alternation in GetPeriods.
                        if (pResult.Start.Day == 1)
                        {
                            tmpStart = tmpStart.AddDays(14);
                            tmpEnd = tmpStart.AddMonths(1);
                        }
                        else
                        {
                            DateTime tD = tmpStart.AddDays(-14);
                            tmpStart = tD.AddMonths(1);
                            tmpEnd = tmpStart.AddMonths(1);
                        }

                        break;
                }

                // The end is set one second before the next boundary, so the period runs to
                // 23:59:59 of its last day.
                tmpEnd = tmpEnd.AddSeconds(-1);
                tmpPayDay = tmpEnd.AddDays(pResult.PayDayAfterEndDay + .5);
            }
            while (tmpPayDay <= iFirstPeriodForThisDate);

            pResult.Start = tmpStart;
            pResult.End = tmpEnd;
            pResult.PayDay = tmpPayDay;
            // The number is reset to 1 because the callers count their periods up from this one.
            pResult.PeriodNumber = 1;

            return pResult;
        }

        /// <summary>
        /// Steps a payday back by the interval until it falls before January 1 of its own year,
        /// then snaps the result to the start of its month or week.
        /// </summary>
        public static DateTime GetFirstStartDate(PeriodTypes iPeriod, DateTime iPayDay)
        {

            DateTime tmpFirstDayOfYear = new DateTime(iPayDay.Year, 1, 1);
            // Monthly and semi-monthly both go back a whole month at a time; daily and unlisted
            // intervals go back 14 days. For example, a monthly payday of Jan 15 steps once to Dec
            // 15 of the prior year.
            while (iPayDay >= tmpFirstDayOfYear)
            {
                switch (iPeriod)
                {
                    case PeriodTypes.Daily:
                    default:
                        iPayDay = iPayDay.AddDays(-14);
                        break;
                    case PeriodTypes.Monthly:
                        iPayDay = iPayDay.AddMonths(-1);
                        break;
                    case PeriodTypes.Weekly:
                        iPayDay = iPayDay.AddDays(-7);
                        break;
                    case PeriodTypes.Semi_Monthly:
                        iPayDay = iPayDay.AddMonths(-1);
                        break;
                }
            }

            DateTime zzz = DateTime.MinValue;

            switch (iPeriod)
            {
                case PeriodTypes.Monthly:
                case PeriodTypes.Semi_Monthly:
                    // Subtracting Day - 1 moves to the 1st of the same month, so Dec 15 becomes
                    // Dec 1. The time of day is kept.
                    zzz = iPayDay.AddDays(-iPayDay.Day + 1);
                    break;
                case PeriodTypes.Daily:
                case PeriodTypes.Weekly:
                default:
                    // DayOfWeek counts Sunday as 0, so a Wednesday (3) moves back 2 days to
                    // Monday, while a Sunday moves forward 1 day to the following Monday.
                    zzz = iPayDay.AddDays(-(int)(iPayDay.DayOfWeek) + 1);
                    break;
            }

            return zzz;

        }
    }
}
