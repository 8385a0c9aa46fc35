/*
 * Reads and writes user rating records either by sending a short XML request over the socket link
 * or by talking to SQL Server directly. Every public method first checks the two AppSettings
 * flags. A networked instance that is not the server packs its arguments into an r element and
 * rebuilds the result from the reply. A server or standalone instance runs a stored procedure or a
 * parameterized query. Failures during execution are not thrown but handed back through the out
 * Exception, while the method returns null, an empty list, 0, false or its unchanged input, and
 * every database path releases its reader, command and connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Xml;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;

using BLUE.Abstract.Generic;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Holds no fields, and each call opens and closes its own connection, so the methods share no
    /// state and need no particular call order.
    /// </summary>
    public static class UserRatingDAO
    {
        /// <summary>
        /// Create a new user rating
        /// </summary>
        /// <param name="iUserRating"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static UserRating Save(UserRating iUserRating, out Exception iErr)
        {
            SqlConnection con;
            SqlCommand cmd;

            iErr = null;

            // Client side of the split, where the request goes over the socket instead of to the
            // database. The reply is parsed only when SocketSend leaves both se and iErr null;
            // otherwise the argument comes back unchanged, and a failure set only in se leaves
            // iErr null for the caller.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // The whole rating is serialized as the element body with an empty o attribute,
                // unlike the lookups below that pass comma-joined arguments in o.
                string cmdString = "<r C='ur.s' o=''>" + iUserRating.ToXmlString() + "</r>";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    // On success a new object built from the server's serialized copy replaces the
                    // argument, so callers must use the return value to see the assigned Id.
                    iUserRating = new UserRating(cmdRes, XmlStringTypes.CDATA_ENCODED);
                }

                return iUserRating;
            }

            // Executing the command needs an open connection, so SqlConnect is relied on to return
            // one; it sits outside the try, so a failure here reaches the caller as an exception
            // instead of landing in iErr.
            con = ConnectionManager.SqlConnect();

            cmd = new SqlCommand("uRatingSave", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@client_name", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@client_displayed", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@rating", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@note", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);

            cmd.Parameters["@user_id"].Value = iUserRating.UserId;
            cmd.Parameters["@off_id"].Value = iUserRating.OfficeId;
            cmd.Parameters["@client_name"].Value = iUserRating.ClientFullName;
            cmd.Parameters["@client_displayed"].Value = iUserRating.ClientDisplayedName;
            cmd.Parameters["@rating"].Value = iUserRating.Rating;
            cmd.Parameters["@note"].Value = iUserRating.Note;
            cmd.Parameters["@status"].Value = (short)iUserRating.Status;

            // @id is InputOutput: the current Id goes in, and whatever the procedure leaves in it
            // is read back after execution, which is how a saved rating gets its key.
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iUserRating.Id;

            try
            {
                cmd.ExecuteNonQuery();
                // Reached only if ExecuteNonQuery returns; if it throws, Id keeps its old value
                // and the object is returned with iErr set.
                iUserRating.Id = (int)cmd.Parameters["@id"].Value;
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserRating.Open", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                // Runs on success and after a caught exception alike, so the connection is closed
                // before the method returns either way.
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return iUserRating;
        }

        /// <summary>
        /// Get a user rating by its id
        /// </summary>
        /// <param name="iUserRatingId"></param>
        /// <param name="iUserId"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static UserRating GetById(int iUserRatingId, int iUserId, out Exception iErr)
        {
            iErr = null;
            UserRating userRating = null;
            SqlConnection con;
            SqlCommand cmd;
            SqlDataReader dr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // Both ids travel in one comma-joined o attribute, e.g. rating 12 for user 5
                // becomes o='12,5'.
                string cmdString = "<r C='ur.gbi' o='" + iUserRatingId.ToString() + "," + iUserId.ToString() + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    userRating = new UserRating(cmdRes, XmlStringTypes.CDATA_ENCODED);
                }

                return userRating;
            }

            con = ConnectionManager.SqlConnect();

            // Matching on user_id as well as id means a rating owned by another user yields no
            // row, so null is returned just as for an unknown id.
            cmd = new SqlCommand("SELECT * FROM uRatings WHERE id = @id AND user_id = @user_id", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = iUserRatingId;
            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = iUserId;
            try
            {
                dr = cmd.ExecuteReader();
                // Only the first row is read, and userRating stays null when nothing matches.
                if (dr.HasRows)
                {
                    dr.Read();
                    userRating = new UserRating(dr);
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserRating.GetUserRatingById", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return userRating;
        }

        /// <summary>
        /// Get a list of user ratings
        /// </summary>
        /// <param name="iUserId"></param>
        /// <param name="iOffId"></param>
        /// <param name="iStatus"></param>
        /// <param name="iFrom"></param>
        /// <param name="iTo"></param>
        /// <param name="iLast"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static List<UserRating> Get(int iUserId, int iOffId, StatusType iStatus, DateTime iFrom, DateTime iTo, int iLast, out Exception iErr)
        {
            iErr = null;
            List<UserRating> userRatings = new List<UserRating>();
            SqlConnection con;
            SqlCommand cmd;
            SqlDataReader dr = null;
            // Lower bound for iFrom on the database path.
            DateTime vDate = new DateTime(2000, 1, 1);

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // Six arguments in fixed order, with the dates sent as raw Ticks; the range
                // clamping further down is not applied on this path.
                string cmdString = "<r C='ur.g' o='" + iUserId.ToString() + "," + iOffId.ToString() + "," + ((int)iStatus).ToString() + "," + iFrom.Ticks.ToString() + "," + iTo.Ticks.ToString() + "," + iLast.ToString() + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(cmdRes);
                    // Each child of the reply's root element becomes one rating; a root with no
                    // children, or a failed send, gives an empty list rather than null.
                    foreach (XmlNode xmlCurNode in xmlDoc.DocumentElement.ChildNodes)
                    {
                        userRatings.Add(new UserRating(xmlCurNode, XmlStringTypes.CDATA_ENCODED));
                    }
                }

                return userRatings;
            }

            con = ConnectionManager.SqlConnect();

            cmd = new SqlCommand("uRatingsGet", con);
            cmd.CommandType = CommandType.StoredProcedure;

            // An iFrom earlier than vDate is raised to vDate, and an iTo later than the present is
            // cut to DateTime.Now, so the procedure never receives an end in the future.
            if (iFrom < vDate)
                iFrom = vDate;
            if (iTo > DateTime.Now)
                iTo = DateTime.Now;

            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
            cmd.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);
            cmd.Parameters.Add("@last", System.Data.SqlDbType.Int);

            cmd.Parameters["@user_id"].Value = iUserId;
            cmd.Parameters["@off_id"].Value = iOffId;
            cmd.Parameters["@status"].Value = (short)iStatus;
            cmd.Parameters["@tfrom"].Value = iFrom;
            cmd.Parameters["@tto"].Value = iTo;
            cmd.Parameters["@last"].Value = iLast;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    // Rows are added in the order the procedure returns them; if reading fails
                    // midway, the items already added are kept and iErr is set.
                    while (dr.Read())
                    {
                        UserRating item = new UserRating(dr);
                        userRatings.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserRating.Get", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return userRatings;
        }

        /// <summary>
        /// Get user total rating
        /// </summary>
        /// <param name="iUserId"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static Double GetRating(int iUserId, out Exception iErr)
        {
            iErr = null;
            Double userRating = 0.0;
            SqlConnection con;
            SqlCommand cmd;
            SqlDataReader dr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                string cmdString = "<r C='ur.gr' o='" + iUserId.ToString() + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    // If the reply does not parse, TryParse leaves 0, the same value as for a
                    // failed send.
                    Double.TryParse(cmdRes, out userRating);
                }

                return userRating;
            }

            con = ConnectionManager.SqlConnect();

            // Averages only rows with status 1; as an aggregate without GROUP BY it yields one row
            // even when the user has no such ratings, with a NULL average.
            cmd = new SqlCommand("SELECT AVG(rating) AS avgRate FROM uRatings WHERE (user_id = @user_id) AND (status = 1); ", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = iUserId;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    // A NULL average maps to 0; otherwise the value is rounded to two places, e.g.
                    // ratings 4, 4 and 5 average 4.333… and return 4.33.
                    userRating = (dr["avgRate"] == DBNull.Value) ? 0 : Math.Round(Convert.ToDouble(dr["avgRate"]), 2);
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserRating.GetSummary", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return userRating;
        }
        
        /// <summary>
        /// Update a user rating status
        /// </summary>
        /// <param name="iUserRatingId"></param>
        /// <param name="iStatus"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool UpdateStatus(int iUserRatingId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // The status travels as its short numeric value, e.g. id 7 with status value 1
                // sends o='7,1'; only a reply of exactly "1" yields true.
                string cmdString = "<r C='ur.us' o='" + iUserRatingId + "," + (short)iStatus + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString.ToString(), ref err, ref se);
                if (se == null && err == null)
                {
                    retVal = (cmdRes == "1");
                }

                return retVal;
            }

            SqlConnection con = ConnectionManager.SqlConnect();
            // Also stamps tstatusupd with the database server's current time.
            SqlCommand cmd = new SqlCommand("UPDATE uRatings SET status = @status, tstatusupd = GETDATE() WHERE id = @id", con);

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)iStatus;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = iUserRatingId;
            try
            {
                cmd.ExecuteNonQuery();
                // True means only that the statement ran without error; the affected-row count is
                // ignored, so an id that matches no row still returns true.
                retVal = true;
            }
            catch (Exception ex)
            {
                // The failure is returned in err only; this method writes no LogDAO entry.
                err = ex;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return retVal;
        }
    }
}
