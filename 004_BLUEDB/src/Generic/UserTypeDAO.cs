/*
 * Stores and looks up user types, each tied to an organization, using the same split as the rating
 * data class. A networked instance that is not the server wraps its arguments in an XML r element
 * and rebuilds objects from the socket reply. Any other instance calls a stored procedure or
 * queries the UserTypes table directly. Execution failures come back through the out Exception
 * instead of being thrown, alongside null, an empty list, false or the unchanged input, and
 * connections, commands and readers are created per call and released in finally.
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
    public static class UserTypeDAO
    {
        /// <summary>
        /// Create a new user type
        /// </summary>
        /// <param name="iUserType"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static UserType Save(UserType iUserType, out Exception iErr)
        {
            SqlConnection con;
            SqlCommand cmd;

            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // The full user type is serialized as the element body; on success the server's
                // copy replaces the argument, so the returned object is the one that carries the
                // assigned Id.
                string cmdString = "<r C='ut.s' o=''>" + iUserType.ToXmlString() + "</r>";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    iUserType = new UserType(cmdRes, XmlStringTypes.CDATA_ENCODED);
                }

                return iUserType;
            }

            con = ConnectionManager.SqlConnect();

            // Parameter names must match those of the UserTypesSave procedure; SqlConnect is
            // outside the try, so a connection failure is thrown to the caller rather than set in
            // iErr.
            cmd = new SqlCommand("UserTypesSave", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@typ", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);

            cmd.Parameters["@org_id"].Value = iUserType.OrgId;
            cmd.Parameters["@typ"].Value = iUserType.Type;
            cmd.Parameters["@name"].Value = iUserType.Name;
            cmd.Parameters["@status"].Value = (short)iUserType.Status;

            // @id is sent with the current Id and read back after the call, which is how the key
            // chosen by the procedure reaches the object.
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iUserType.Id;

            try
            {
                cmd.ExecuteNonQuery();
                // Skipped if execution throws, leaving the old Id in place and the exception in
                // iErr.
                iUserType.Id = (int)cmd.Parameters["@id"].Value;
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserType.Open", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return iUserType;
        }

        /// <summary>
        /// Get a user type by its id
        /// </summary>
        /// <param name="iId"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static UserType GetById(int iId, out Exception iErr)
        {
            iErr = null;
            UserType userType = null;
            SqlConnection con;
            SqlCommand cmd;
            SqlDataReader dr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // Only the id is sent; unlike the rating lookup there is no owner argument, so any
                // existing id is returned.
                string cmdString = "<r C='ut.gbi' o='" + iId.ToString() + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    userType = new UserType(cmdRes, XmlStringTypes.CDATA_ENCODED);
                }

                return userType;
            }

            con = ConnectionManager.SqlConnect();

            cmd = new SqlCommand("SELECT * FROM UserTypes WHERE id = @id", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = iId;
            try
            {
                dr = cmd.ExecuteReader();
                // A missing id leaves userType null, the same result a socket failure gives, so
                // callers must check iErr to tell the two apart.
                if (dr.HasRows)
                {
                    dr.Read();
                    userType = new UserType(dr);
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserType.GetUserTypeById", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return userType;
        }

        /// <summary>
        /// Get a list of user types related to one organization
        /// </summary>
        /// <param name="iOrgId"></param>
        /// <param name="iErr"></param>
        /// <returns></returns>
        public static List<UserType> GetByOrgId(int iOrgId, out Exception iErr)
        {
            iErr = null;
            List<UserType> userTypes = new List<UserType>();
            SqlConnection con;
            SqlCommand cmd;
            SqlDataReader dr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                string cmdString = "<r C='ut.gbo' o='" + iOrgId.ToString() + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString, ref iErr, ref se);
                if (se == null && iErr == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(cmdRes);
                    // Builds one UserType per child of the reply's root element; the list stays
                    // empty when the root has no children or the send failed.
                    foreach (XmlNode xmlCurNode in xmlDoc.DocumentElement.ChildNodes)
                    {
                        userTypes.Add(new UserType(xmlCurNode, XmlStringTypes.CDATA_ENCODED));
                    }
                }

                return userTypes;
            }

            con = ConnectionManager.SqlConnect();

            // Returns every type of the organization whatever its status, since no status filter
            // is applied.
            cmd = new SqlCommand("SELECT * FROM UserTypes WHERE org_id = @org_id", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    // Rows are added in reader order; a failure partway keeps the types already
                    // read and sets iErr.
                    while (dr.Read())
                    {
                        UserType item = new UserType(dr);
                        userTypes.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
                LogDAO.Write("UserType.GetUserTypeByOrgId", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (con != null) { con.Close(); con.Dispose(); }
            }

            return userTypes;
        }

        /// <summary>
        /// Update a user type status
        /// </summary>
        /// <param name="iId"></param>
        /// <param name="iStatus"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool UpdateStatus(int iId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException se = null;
                // Arguments are joined as id then status, with the status as its short value, e.g.
                // id 3 with status value 0 sends o='3,0'; only a reply of exactly "1" counts as
                // success.
                string cmdString = "<r C='ut.us' o='" + iId + "," + (short)iStatus + "' />";
                string cmdRes = VSocketRef.SocketSend(cmdString.ToString(), ref err, ref se);
                if (se == null && err == null)
                {
                    retVal = (cmdRes == "1");
                }

                return retVal;
            }

            SqlConnection con = ConnectionManager.SqlConnect();
            // Changes only the status column, with no timestamp stamped alongside it as in the
            // rating update.
            SqlCommand cmd = new SqlCommand("UPDATE UserTypes SET status = @status WHERE id = @id", con);

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)iStatus;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = iId;
            try
            {
                cmd.ExecuteNonQuery();
                // Set whenever the statement runs without error, even if no row has that id,
                // because the affected-row count is ignored.
                retVal = true;
            }
            catch (Exception ex)
            {
                // The exception is handed back in err only; no LogDAO entry is written on this
                // path.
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
