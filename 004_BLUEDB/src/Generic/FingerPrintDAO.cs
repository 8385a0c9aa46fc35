/*
 * Stores and looks up user fingerprint records, and each method runs in one of two modes chosen by
 * AppSettings. On a networked client that is not the server, the request is wrapped in a small XML
 * message, sent through VSocketRef.SocketSend, and the reply is turned into the result. In any
 * other setup the method talks to SQL Server directly through a connection from ConnectionManager.
 * Passwords are lowered and passed through Transform.Encrypt before they are sent or stored, and
 * Save, GetByPss and UpdatePss all prepare them the same way. Errors from the database calls are
 * caught and handed back through the out parameter, while the method returns null, an empty list,
 * false or the object it was given.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

using BLUE.Global.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.DB.Generic {
    /// <summary>
    /// Holds no state of its own, and each SQL path opens its own connection and closes it before
    /// returning.
    /// </summary>
    public static class FingerPrintDAO {
        /// <summary>
        /// Inserts or updates a fingerprint through the UserFingerPrintSave procedure and returns
        /// the object carrying the Id that the procedure hands back. On a networked client the
        /// server's reply replaces the object instead.
        /// </summary>
        public static UserFingerPrint Save(UserFingerPrint iUserFingerPrint, out Exception iErr) {
            iErr = null;

            // In networked client mode the record is serialized by ToXmlString inside an <r
            // C='fp.s'> envelope. The reply is parsed into a new object only when neither the
            // socket nor the send reported an error; otherwise the caller gets back the object it
            // passed in.
            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err = null;
                string s = string.Concat("<r C='fp.s' o=''>", iUserFingerPrint.ToXmlString(), "</r>");

                string result = VSocketRef.SocketSend(s, out iErr, out err);
                if (err == null && iErr == null)
                    iUserFingerPrint = new UserFingerPrint(result, XmlStringTypes.XmlInnerText);

                return iUserFingerPrint;
            }


            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UserFingerPrintSave", conn); 
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@user_id", SqlDbType.Int);
            cmd.Parameters.Add("@finger", SqlDbType.Int);
            cmd.Parameters.Add("@buf", SqlDbType.NText);
            cmd.Parameters.Add("@qua", SqlDbType.Int);
            cmd.Parameters.Add("@size", SqlDbType.Int);
            cmd.Parameters.Add("@status", SqlDbType.Int);
            cmd.Parameters.Add("@pss", SqlDbType.NVarChar);

            cmd.Parameters["@org_id"].Value = iUserFingerPrint.OrgId;
            cmd.Parameters["@user_id"].Value = iUserFingerPrint.UserId;
            cmd.Parameters["@finger"].Value = (int)iUserFingerPrint.Finger;
            cmd.Parameters["@buf"].Value = iUserFingerPrint.BufferString;
            cmd.Parameters["@qua"].Value = iUserFingerPrint.Quality;
            cmd.Parameters["@size"].Value = iUserFingerPrint.Size;
            cmd.Parameters["@status"].Value = (short)iUserFingerPrint.Status;
            // The password is lowered before encryption, so 'Abc' and 'abc' give Transform.Encrypt
            // the same input; GetByPss and UpdatePss prepare the password the same way.
            cmd.Parameters["@pss"].Value = Transform.Encrypt(iUserFingerPrint.Password.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

            // @id is InputOutput: the current Id goes in, and the value the procedure leaves in it
            // is read back after ExecuteNonQuery.
            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iUserFingerPrint.Id;

            // For a Read object the command is never run and the finally block never runs either.
            // The else branch below closes the connection opened above on that path.
            if (!(iUserFingerPrint.ObjState == ObjectStatusType.Read)) {
                try {
                    cmd.ExecuteNonQuery();
                    // The cast needs an int in the output parameter; a DBNull there throws
                    // InvalidCastException, which the catch turns into iErr and leaves Id
                    // unchanged.
                    iUserFingerPrint.Id = (int)cmd.Parameters["@id"].Value;
                }
                catch (Exception err) {
                    // Failures are logged and returned through iErr, and the object is still
                    // returned to the caller.
                    iErr = err;
                    LogDAO.Write("UserFingerPrintDAO.Save", "BLUE", err, EventLogEntryType.Error);
                }
                finally {
                    if (!(cmd == null))
                        cmd.Dispose();
                    if (!(conn == null)) {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            else {
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
            }

            return iUserFingerPrint;
        }

        /// <summary>
        /// Sends a feature set to the server and returns the record built from its reply, or null
        /// when the send reports an error.
        /// </summary>
        public static UserFingerPrint Vertify(byte[] iFeatureSetBytes, out Exception iErr) {
            iErr = null;
            UserFingerPrint objResult = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err = null;

                string[] lstString = new string[iFeatureSetBytes.Length];
                for (int i = 0; i < iFeatureSetBytes.Length; i++)
                    lstString[i] = iFeatureSetBytes[i].ToString();


                // The bytes travel as decimal text, so {1, 200, 3} becomes <r C='fp.v'
                // o='3'><b>1,200,3</b></r>, with the byte count in o.
                string s = string.Concat("<r C='fp.v' o='", iFeatureSetBytes.Length.ToString(), "'><b>", string.Join(",", lstString), "</b></r>"); 

                string result = VSocketRef.SocketSend(s, out iErr, out err);

                if (err == null && iErr == null)
                    objResult = new UserFingerPrint(result, XmlStringTypes.XmlInnerText);
            }

            return objResult;
        }

        /// <summary>
        /// Finds the record in an organization with status 1 whose stored password equals the
        /// encrypted form of iPassword, and returns null when there is none.
        /// </summary>
        public static UserFingerPrint GetByPss(string iPassword, int iOrgId, out Exception iErr) {
            iErr = null;

            UserFingerPrint objResult = null;
            // Encryption happens before the mode check, so the remote request carries only the
            // encrypted value in its <p> element.
            string pss = Transform.Encrypt(iPassword.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err = null;

                string s = string.Concat("<r C='fp.gbp' o='", iOrgId.ToString(), "'><p>", pss, "</p></r>");

                string result = VSocketRef.SocketSend(s, out iErr, out err);

                if (err == null && iErr == null)
                    objResult = new UserFingerPrint(result, XmlStringTypes.XmlInnerText);

                return objResult;
            }


            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM UserFingerPrints WHERE pss = @pss AND org_id = " + iOrgId.ToString() + " AND status = 1", conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@pss", SqlDbType.NVarChar);
            // Falls back to DBNull.Value if Transform.Encrypt returns null.
            cmd.Parameters["@pss"].Value = (object)pss ?? DBNull.Value;
            SqlDataReader result1 = null;

            try {
                result1 = cmd.ExecuteReader();
                // Only the first row is turned into an object, and any further matches are
                // ignored.
                if (result1.HasRows) {
                    result1.Read();
                    objResult = new UserFingerPrint(result1);
                }
            }
            catch (Exception err) {
                iErr = err;
                LogDAO.Write("UserFingerPrintDAO.GetByUsrPss", "BLUE", err, EventLogEntryType.Error);
            }
            finally {
                if (!(result1 == null)) {
                    result1.Close();
                    result1.Dispose();
                }

                if (!(cmd == null))
                    cmd.Dispose();

                if (!(conn == null)) {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return objResult;
        }

        /// <summary>
        /// Loads one record by id, limited to the given organization, so an id belonging to another
        /// organization yields null.
        /// </summary>
        public static UserFingerPrint GetById(int iUserFingerPrintId, int iOrgId, out Exception iErr) {
            iErr = null;

            UserFingerPrint objResult = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err = null;
                // Both numbers travel comma-separated in o; for example, id 12 in org 3 gives
                // o='12,3'.
                string s = string.Concat("<r C='fp.gbi' o='", iUserFingerPrintId.ToString(), ",", iOrgId.ToString(), "' />");

                string result = VSocketRef.SocketSend(s, out iErr, out err);

                if (err == null && iErr == null)
                    objResult = new UserFingerPrint(result, XmlStringTypes.XmlInnerText);

                return objResult;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM UserFingerPrints WHERE id = " + iUserFingerPrintId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
            cmd.CommandType = CommandType.Text;
            SqlDataReader result1 = null;

            try {
                result1 = cmd.ExecuteReader();
                if (result1.HasRows) {
                    result1.Read();
                    objResult = new UserFingerPrint(result1);
                }
            }
            catch (Exception err) {
                iErr = err;
                LogDAO.Write("UserFingerPrintDAO.GetUserFingerPrintById", "BLUE", err, EventLogEntryType.Error);
            }
            finally {
                if (!(result1 == null)) {
                    result1.Close();
                    result1.Dispose();
                }

                if (!(cmd == null))
                    cmd.Dispose();

                if (!(conn == null)) {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return objResult;
        }

        /// <summary>
        /// Lists an organization's records ordered by user and finger, and passing -1 for user,
        /// finger or status drops that filter.
        /// </summary>
        public static List<UserFingerPrint> Get(int iOrgId, int iUserId, FingerTypes iFinger, StatusType iStatus, out Exception iErr) {
            iErr = null;

            List<UserFingerPrint> objResult = new List<UserFingerPrint>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err = null;
                // The remote request packs the four filters into o, and each child node of the
                // reply's root element becomes one record.
                string s = string.Concat("<r C='fp.g' o='", iOrgId.ToString(), ",", iUserId.ToString(), ",", ((int)iFinger).ToString(), ",", ((short)iStatus).ToString(), "' />");

                string result = VSocketRef.SocketSend(s, out iErr, out err);

                if (err == null && iErr == null) {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(result);

                    foreach (XmlNode xn in xd.DocumentElement.ChildNodes)
                        objResult.Add(new UserFingerPrint(xn, XmlStringTypes.XmlInnerText));
                }

                return objResult;
            }

            // Each optional filter is written as (-1 = v OR column = v). With iUserId = -1 the
            // first half is true and all users match; with iUserId = 7 it reduces to user_id = 7.
            string cmdText = "SELECT a.* FROM UserFingerPrints AS a  WHERE (a.org_id = " + iOrgId.ToString() + ") AND (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") AND (-1 = " + ((int)iFinger).ToString() + " OR a.finger = " + ((int)iFinger).ToString() + ") AND (-1 = " + ((int)iStatus).ToString() + " OR a.status = " + ((int)iStatus).ToString() + ") ORDER BY a.user_id, finger; ";

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand(cmdText, conn);

            cmd.CommandType = CommandType.Text;
            SqlDataReader result1 = null;

            try {
                result1 = cmd.ExecuteReader();
                if (result1.HasRows) {
                    while (result1.Read()) {
                        UserFingerPrint dt = new UserFingerPrint(result1);
                        objResult.Add(dt);
                    }
                }
            }
            catch (Exception err) {
                iErr = err;
                LogDAO.Write("UserFingerPrintDAO.Get", "BLUE", err, EventLogEntryType.Error);
            }
            finally {
                if (!(result1 == null)) {
                    result1.Close();
                    result1.Dispose();
                }

                if (!(cmd == null))
                    cmd.Dispose();

                if (!(conn == null)) {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return objResult;
        }

        /// <summary>
        /// Sets the status of one record by id. True means the statement ran without an exception,
        /// and it is true even when no row has that id.
        /// </summary>
        public static bool UpdateStatus(int iUserFingerPrintId, StatusType iStatus, out Exception err) {
            err = null;
            bool objResult = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err1 = null;
                string s = string.Concat("<r C='fp.us' o='", iUserFingerPrintId.ToString(), ",", ((short)iStatus).ToString(), "' />");

                string result = VSocketRef.SocketSend(s.ToString(), out err, out err1);
                // The server answers "1" for success, and any other reply or a send error gives
                // false.
                if (err1 == null && err == null)
                    objResult = result == "1";

                return objResult;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();

            string cmdText = "UPDATE UserFingerPrints SET status = " + ((short)iStatus).ToString() + " WHERE id = " + iUserFingerPrintId.ToString();
            SqlCommand cmd1 = new SqlCommand(cmdText, conn);
            cmd1.CommandType = CommandType.Text;

            try {
                cmd1.ExecuteNonQuery();
                objResult = true;
            }
            catch (Exception err2) {
                err = err2;
            }
            finally {
                if (!(cmd1 == null))
                    cmd1.Dispose();

                if (!(conn == null)) {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return objResult;
        }

        /// <summary>
        /// Replaces a record's stored password through the UserFingerPrintUpdPss procedure and
        /// returns true only when the procedure reports at least one affected row.
        /// </summary>
        public static bool UpdatePss(int iUserFingerPrintId, int iOrgId, string iPassword, out Exception err) {
            err = null;
            bool objResult = false;
            string pss = Transform.Encrypt(iPassword.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err1 = null;
                string s = string.Concat("<r C='fp.up' o='", iUserFingerPrintId.ToString(), ",", iOrgId.ToString(), "'><p>", pss, "</p></r>");

                string result = VSocketRef.SocketSend(s.ToString(), out err, out err1);
                if (err1 == null && err == null)
                    objResult = result == "1";

                return objResult;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();

            SqlCommand cmd = new SqlCommand("UserFingerPrintUpdPss", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@pss", SqlDbType.NVarChar);

            cmd.Parameters["@id"].Value = iUserFingerPrintId;
            cmd.Parameters["@org_id"].Value = iOrgId;
            cmd.Parameters["@pss"].Value = pss;

            try {
                // ExecuteNonQuery returns -1 when the procedure turns NOCOUNT on, which reads as
                // false here.
                objResult = cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception err2) {
                err = err2;
            }
            finally {
                if (!(cmd == null))
                    cmd.Dispose();

                if (!(conn == null)) {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return objResult;
        }
    }
}
