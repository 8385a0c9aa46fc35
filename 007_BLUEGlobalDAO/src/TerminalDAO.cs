/*
 * Reads and writes rows of the Terminals table, choosing the transport on every call from
 * AppSettings. A networked process that is not the server forwards the request instead of touching
 * SQL. Some calls go as XML command envelopes over a socket (VSocketRef or a supplied SocketBase),
 * and others go as positional argument arrays serialized to JSON for the generic web API. Any
 * other process runs SQL directly on a connection from ConnectionManager. Several update and query
 * methods have no forwarding branch and always use SQL. Exceptions from executing SQL are caught
 * and returned through an out or ref Exception, and the return value is a flag, an empty or
 * default object, or null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using BLUE.Global.Abstract;
using System.Windows.Forms;
using System.Xml;
using static BLUE.Global.DAO.VSocket;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Management;
using System.Security.Cryptography;

namespace BLUE.Global.DAO
{
 	/// <summary>
 	/// Holds no state. Every member is static, and the network-or-direct decision is read again
 	/// from AppSettings inside each method, so a change to those settings affects the next call.
 	/// </summary>
 	public class TerminalDAO
	{
        /// <summary>
        /// Direct-database entry point. It opens a new connection and passes true, so the main
        /// overload closes and disposes that connection when it finishes.
        /// </summary>
        public static BLUE.Global.Abstract.Terminal Save(BLUE.Global.Abstract.Terminal iTerminal, out System.Exception ioErr)
        {
            return TerminalDAO.Save(ConnectionManager.SqlConnect(), true, null, iTerminal, out ioErr);
        }

        /// <summary>
        /// Supplies a socket and no SQL connection. On the forwarding branch a SocketBase is used
        /// for the round trip, and a null socket falls back to the shared VSocketRef.
        /// </summary>
        public static BLUE.Global.Abstract.Terminal Save(BLUE.Global.Abstract.Terminal iTerminal, object iSocket, out System.Exception ioErr)
        {
            return TerminalDAO.Save(null, false, iSocket, iTerminal, out ioErr);
        }

        /// <summary>
        /// Persists a terminal and returns the resulting object. On the forwarding branch that is a
        /// new Terminal parsed from the server's reply. On the direct branch it is the same
        /// instance, with Id updated from the stored procedure.
        /// </summary>
        public static BLUE.Global.Abstract.Terminal Save(SqlConnection iSqlConn, bool iCloseConnection, object iSocket, BLUE.Global.Abstract.Terminal iTerminal, out System.Exception ioErr)
        {
            ioErr = null;
            // A client in network mode never opens SQL here. Servers and standalone installs take
            // the direct branch below.
            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException nErr = null;
                // Request envelope: the C attribute names the remote command and the body carries
                // the terminal's own XML, so the server rebuilds it with the same serializer.
                string sendStr = "<r C='te.s' o=''>" + iTerminal.ToXmlString() + "</r>";
                // With no socket supplied, the shared VSocketRef connection is used, and it also
                // reports socket-level errors through nErr.
                if (iSocket == null)
                {
                    sendStr = VSocketRef.SocketSend(sendStr, out ioErr, out nErr);
                }
                else
                {
                    // A supplied SocketBase reports only through ioErr, so nErr stays null on this
                    // path.
                    if (iSocket is SocketBase)
                        sendStr = ((SocketBase)iSocket).SendRecieveString(sendStr, out ioErr);
                }
                // The reply replaces the terminal only when it is non-null and no error was
                // reported. On failure the caller gets its own unchanged object back, with ioErr
                // set.
                if (sendStr != null && nErr == null && ioErr == null)
                    iTerminal = new BLUE.Global.Abstract.Terminal(sendStr, XmlStringTypes.NormalStringXml);
            }
            else
            {
                // Uses the caller's connection as given. Nothing here opens it, so it must already
                // be open when passed in.
                SqlCommand cmd = new SqlCommand("TerminalSave", iSqlConn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@HWK_id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@office_id", SqlDbType.Int);
                cmd.Parameters.Add("@value", SqlDbType.NVarChar);
                cmd.Parameters.Add("@serialNumber", SqlDbType.NVarChar);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@lastIP", SqlDbType.NVarChar);
                cmd.Parameters.Add("@lastLogged", SqlDbType.DateTime);
                cmd.Parameters.Add("@isServer", SqlDbType.Bit);

                cmd.Parameters["@HWK_id"].Value = iTerminal.HardwareKeyId;
                cmd.Parameters["@org_id"].Value = iTerminal.OrganizationId;
                cmd.Parameters["@office_id"].Value = iTerminal.OfficeId;
                cmd.Parameters["@value"].Value = iTerminal.Value;
                // SerialNum is sent as its string form, because the parameter is NVarChar.
                cmd.Parameters["@serialNumber"].Value = iTerminal.SerialNum.ToString();
                // Status is an enum; casting to short gives its numeric value for the Int
                // parameter.
                cmd.Parameters["@status"].Value = ((short)iTerminal.Status);
                cmd.Parameters["@lastIP"].Value = iTerminal.LastIP;
                cmd.Parameters["@lastLogged"].Value = iTerminal.LastLogged;
                // The bool is sent as 1 or 0 to match the Bit parameter.
                cmd.Parameters["@isServer"].Value = ((iTerminal.IsServer) ? 1 : 0);

                // @id is input and output: the terminal's current Id goes in, and whatever the
                // procedure leaves in it is read back after execution.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iTerminal.Id;

                try
                {
                    cmd.ExecuteNonQuery();
                    // Overwrites the in-memory Id with the procedure's output. If the output comes
                    // back as DBNull, Convert.ToInt32 throws, and the catch reports it through
                    // ioErr.
                    iTerminal.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                }
                catch (Exception err)
                {
                    ioErr = err;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    // The connection is closed only when this method owns it (iCloseConnection
                    // true). Callers passing false keep their connection open for further work.
                    if (iCloseConnection && iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
            // On a direct-path failure the terminal is still returned, with Id left at its input
            // value; check ioErr before trusting it.
            return iTerminal;
        }

        /// <summary>
        /// Sets the serial number of one row, returning true when the update ran without error.
        /// </summary>
        public static bool UpdateSerialNumber(int iTerminalId, string iSerialNumber, out System.Exception ioErr)
		{
            ioErr = null;
            bool hasUpdate = false;
            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException nErr = null;
                // Arguments travel in the o attribute as "id,serial", e.g. id 12 and serial "AB7"
                // give o='12,AB7'.
                string socketCmd = "<r C='te.userial' o='" + iTerminalId.ToString() + "," + iSerialNumber + "' />";
                    // The reply string is discarded; success on this branch means only that
                    // neither socket nor send error was reported.
                    VSocketRef.SocketSend(socketCmd, out ioErr, out nErr);

                if (nErr != null || ioErr != null)
                    hasUpdate = false;
                else
                    hasUpdate = true;
            }
            else
            {
                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE Terminals SET serialNumber = @serialNumber" +
                    " WHERE id = " + iTerminalId.ToString(), iSqlConn);
                cmd.CommandType = CommandType.Text;
                // A null serial is stored as an empty string rather than NULL.
                cmd.Parameters.Add("@serialNumber", SqlDbType.NVarChar).Value = iSerialNumber ?? string.Empty;

                try
                {
                    cmd.ExecuteNonQuery();
                    // True once the statement executes, even if no row has that id, because the
                    // affected-row count is not checked.
                    hasUpdate = true;
                }
                catch (Exception err)
                {
                    ioErr = err;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
			return hasUpdate;
		}

        /// <summary>
        /// Packs the two values into the positional array used by the other overload. The ref
        /// parameter is passed on as out, so any incoming exception value is overwritten.
        /// </summary>
        public static bool UpdateModRights(int iTerminalId, string iModRights, ref System.Exception iErr)
        {
            return UpdateModRights(new object[] { iTerminalId, iModRights }, out iErr);
        }

        /// <summary>
        /// iArgs must hold the terminal id at index 0 and the rights string at index 1. The same
        /// array is what gets serialized for the web API.
        /// </summary>
        public static bool UpdateModRights(object[] iArgs, out System.Exception iErr)
        {
            iErr = null;
            bool hasUpdate = false;
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork && !BLUE.Global.Abstract.AppSettings.IsServer))
            {
                // The whole array is serialized, so id 5 and rights "rw" are sent as the JSON
                // array [5,"rw"].
                string jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // Sent as POST through the generic web API. The reply body is expected to be a
                // JSON boolean.
                jsonInput = DAO.GenericWebApi.SendWebApiRequest("DAO", DAO.GenericWebApi.GetCaller("UpdateModRights"), jsonInput, MethodType.POST, out iErr);
                // An error or a blank reply leaves hasUpdate false; otherwise the server's own
                // boolean result is returned.
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonInput))
                    hasUpdate = JsonConvert.DeserializeObject<bool>(jsonInput);
            }
            else
            {
                // Convert.ToInt32 accepts the id whether it arrives as an int or as a number
                // parsed from JSON, such as a long.
                int terminalId = System.Convert.ToInt32(iArgs[0]);
                string modRights = System.Convert.ToString(iArgs[1]);

                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE Terminals SET modRights = @modRights" +
                    " WHERE id = " + terminalId.ToString(), iSqlConn);
                cmd.CommandType = CommandType.Text;
                // A null rights string is stored as an empty string.
                cmd.Parameters.Add("@modRights", SqlDbType.NVarChar).Value = modRights ?? string.Empty;

                try
                {
                    cmd.ExecuteNonQuery();
                    hasUpdate = true;
                }
                catch (Exception err)
                {
                    iErr = err;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
            return hasUpdate;
        }

        /// <summary>
        /// Records the address a terminal last logged in from, with the current time as the login
        /// time.
        /// </summary>
        public static bool UpdateLastLogin(int iTerminalId, string iLastIP, out System.Exception ioErr)
		{
            ioErr = null;
            bool hasUpdate = false;
            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException nErr = null;
                string socketCmd = "<r C='te.ulast' o='" + iTerminalId.ToString() + "," + iLastIP + "' />";
                    VSocketRef.SocketSend(socketCmd, out ioErr, out nErr);

                if (nErr != null || ioErr != null)
                    hasUpdate = false;
                else
                    hasUpdate = true;
            }
            else
            {
               // The direct path writes only lastIP and lastLogged, leaving val2 to val5 as they
               // are.
               SqlConnection iSqlConn = ConnectionManager.SqlConnect();
               // lastLogged is set by the database server's GETDATE(), so it uses the server
               // clock, not the client's.
               SqlCommand cmd = new SqlCommand("UPDATE Terminals SET lastIP = @lastIP, lastLogged = GETDATE() " +
                   "WHERE id = " + iTerminalId.ToString(), iSqlConn);
               cmd.CommandType = CommandType.Text;
               cmd.Parameters.Add("@lastIP", SqlDbType.NVarChar).Value = iLastIP ?? string.Empty;

               try
               {
                   cmd.ExecuteNonQuery();
                   hasUpdate = true;
               }
               catch (Exception err)
               {
                   ioErr = err;
               }
               finally
               {
                   if (cmd != null)
                       cmd.Dispose();
                   if (iSqlConn != null)
                   {
                       iSqlConn.Close();
                       iSqlConn.Dispose();
                   }
               }
            }
			return hasUpdate;
		}
        /// <summary>
        /// Same update plus val2 to val5, but with no forwarding branch: it always connects to SQL
        /// directly, even in network-client mode.
        /// </summary>
        public static bool UpdateLastLogin(int iTerminalId, string iLastIP, string iValue2, string iValue3, string iValue4, string iValue5, out System.Exception ioErr)
        {
            ioErr = null;
            bool hasUpdate = false;

            SqlConnection iSqlConn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE Terminals SET lastIP = @lastIP" +
                ", val2 = @val2, val3 = @val3, val4 = @val4, val5 = @val5, lastLogged = GETDATE() " +
                "WHERE id = " + iTerminalId.ToString(), iSqlConn);
            cmd.CommandType = CommandType.Text;
            // Each null argument is written as an empty string, so these columns never receive
            // NULL from this method.
            cmd.Parameters.Add("@lastIP", SqlDbType.NVarChar).Value = iLastIP ?? string.Empty;
            cmd.Parameters.Add("@val2", SqlDbType.NVarChar).Value = iValue2 ?? string.Empty;
            cmd.Parameters.Add("@val3", SqlDbType.NVarChar).Value = iValue3 ?? string.Empty;
            cmd.Parameters.Add("@val4", SqlDbType.NVarChar).Value = iValue4 ?? string.Empty;
            cmd.Parameters.Add("@val5", SqlDbType.NVarChar).Value = iValue5 ?? string.Empty;

            try
            {
                cmd.ExecuteNonQuery();
                hasUpdate = true;
            }
            catch (Exception err)
            {
                ioErr = err;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (iSqlConn != null)
                {
                    iSqlConn.Close();
                    iSqlConn.Dispose();
                }
            }

            return hasUpdate;
        }
        /// <summary>
        /// Writes only val6 for one terminal, always through a direct SQL connection. A null value
        /// is stored as an empty string.
        /// </summary>
        public static bool UpdateWebApiLink(int iTerminalId, string iValue6, out System.Exception ioErr)
        {
            ioErr = null;
            bool hasUpdate = false;

            SqlConnection iSqlConn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE Terminals SET val6 = @val6" +
                " WHERE id = " + iTerminalId.ToString(), iSqlConn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@val6", SqlDbType.NVarChar).Value = iValue6 ?? string.Empty;

            try
            {
                cmd.ExecuteNonQuery();
                // True once the statement runs, whether or not a row with that id exists.
                hasUpdate = true;
            }
            catch (Exception err)
            {
                ioErr = err;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (iSqlConn != null)
                {
                    iSqlConn.Close();
                    iSqlConn.Dispose();
                }
            }

            return hasUpdate;
        }

        /// <summary>
        /// Changes a terminal's status to the numeric value of the enum.
        /// </summary>
        public static bool UpdateStatus(int iTerminalId, StatusType iNewStatus, out System.Exception ioErr)
        {
            ioErr = null;
            bool hasUpdate = false;
            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException nErr = null;
                // The status travels as its short value, e.g. id 12 and a status whose value is 3
                // give o='12,3'.
                string socketCmd = "<r C='te.ustatus' o='" + iTerminalId.ToString() + "," + ((short)iNewStatus).ToString() + "' />";
                    VSocketRef.SocketSend(socketCmd, out ioErr, out nErr);

                if (nErr != null || ioErr != null)
                    hasUpdate = false;
                else
                    hasUpdate = true;
            }
            else
            {
                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                // The status number is written into the SQL text itself, e.g. "UPDATE Terminals
                // SET status = 3 WHERE id = 12".
                SqlCommand cmd = new SqlCommand("UPDATE Terminals SET status = " + ((short)iNewStatus).ToString() +
                    " WHERE id = " + iTerminalId.ToString(), iSqlConn);
                cmd.CommandType = CommandType.Text;

                try
                {
                    cmd.ExecuteNonQuery();
                    hasUpdate = true;
                }
                catch (Exception err)
                {
                    ioErr = err;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
            return hasUpdate;
        }

        /// <summary>
        /// Ids below 1 return false at once with no error and no network or database call.
        /// </summary>
        public static bool CanTxLog(int iTerminalId, out System.Exception iErr)
        {
            iErr = null;
            if (iTerminalId < 1)
                return false;
            return CanTxLog(new object[] { iTerminalId }, out iErr);
        }

        /// <summary>
        /// Reports the txLog flag of one terminal; iArgs[0] is the terminal id.
        /// </summary>
        public static bool CanTxLog(object[] iArgs, out System.Exception iErr)
        {
            iErr = null;
            bool canLog = false;
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork && !BLUE.Global.Abstract.AppSettings.IsServer))
            {
                string jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // Sent as GET through the generic web API. A blank reply or an error leaves the
                // result false.
                jsonInput = DAO.GenericWebApi.SendWebApiRequest("DAO", DAO.GenericWebApi.GetCaller("CanTxLog"), jsonInput, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonInput))
                    canLog = JsonConvert.DeserializeObject<bool>(jsonInput);
            }
            else
            {
                int terminalId = System.Convert.ToInt32(iArgs[0]);

                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT txLog FROM Terminals WHERE id = " + terminalId.ToString(), iSqlConn);
                cmd.CommandType = CommandType.Text;
                SqlDataReader dr = null;

                try
                {
                    dr = cmd.ExecuteReader();
                    // No matching row leaves canLog false with no error set.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // The cast requires a bit value. A NULL txLog throws InvalidCastException,
                        // which the catch turns into false plus the exception.
                        canLog = (bool)dr["txLog"];
                    }
                }
                catch (Exception err)
                {
                    iErr = err;
                    // Forced back to false so a failure never reads as permission to log.
                    canLog = false;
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
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
            return canLog;
        }

        /// <summary>
        /// Assigns a terminal to an office room by setting room_id.
        /// </summary>
        public static bool UpdateOfficeRoom(int iTerminalId, int iOfficeRoomId, out System.Exception ioErr)
		{
            ioErr = null;
            bool hasUpdate = false;
            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException nErr = null;
                // Sent as o='terminalId,roomId', e.g. o='12,4'. The reply body is not inspected.
                string socketCmd = "<r C='te.uor' o='" + iTerminalId.ToString() + "," + iOfficeRoomId.ToString() + "' />";
                    VSocketRef.SocketSend(socketCmd, out ioErr, out nErr);

                if (nErr != null || ioErr != null)
                    hasUpdate = false;
                else
                    hasUpdate = true;
            }
            else
            {
                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                // Both ids are integers formatted straight into the statement text.
                SqlCommand cmd = new SqlCommand("UPDATE Terminals SET room_id = " + iOfficeRoomId.ToString() +
                    " WHERE id = " + iTerminalId.ToString(), iSqlConn);
                cmd.CommandType = CommandType.Text;

                try
                {
                    cmd.ExecuteNonQuery();
                    hasUpdate = true;
                }
                catch (Exception err)
                {
                    ioErr = err;
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
			return hasUpdate;
        }

        /// <summary>
        /// Stores a signature string in the sigi column, always through a direct SQL connection. A
        /// null signature becomes an empty string.
        /// </summary>
        public static bool UpdateSignature(int iTerminalId, string iSignature, out System.Exception ioErr)
        {
            SqlConnection iSqlConn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE Terminals SET sigi = @sigi" +
                " WHERE id = " + iTerminalId.ToString(), iSqlConn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@sigi", SqlDbType.NVarChar).Value = iSignature ?? string.Empty;

            ioErr = null;
            bool hasUpdate = false;
            try
            {
                cmd.ExecuteNonQuery();
                hasUpdate = true;
            }
            catch (Exception err)
            {
                ioErr = err;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (iSqlConn != null)
                {
                    iSqlConn.Close();
                    iSqlConn.Dispose();
                }
            }

            return hasUpdate;
        }

        /// <summary>
        /// Renames a terminal by writing its value column, the same column Save fills from
        /// Terminal.Value. The update always runs through a direct SQL connection.
        /// </summary>
        public static bool SetName(int iTerminalId, string iTerminalName, out Exception err)
        {
            SqlConnection iSqlConn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE Terminals SET value = @value" +
                " WHERE id = " + iTerminalId.ToString(), iSqlConn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@value", SqlDbType.NVarChar).Value = iTerminalName ?? string.Empty;

            err = null;
            bool hasUpdate = false;
            try
            {
                cmd.ExecuteNonQuery();
                hasUpdate = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (iSqlConn != null)
                {
                    iSqlConn.Close();
                    iSqlConn.Dispose();
                }
            }

            return hasUpdate;
        }

        /// <summary>
        /// Wraps the id in the positional argument array used by the forwarding and direct branches
        /// alike.
        /// </summary>
        public static Terminal GetTerminalById(int iTerminalId, out Exception err)
        {
            return GetTerminalById(new object[] { iTerminalId }, out err);
        }

        /// <summary>
        /// Never returns null: it starts with a default Terminal, so a missing row, a blank reply
        /// or a failure all yield an empty object, and err is the only error signal.
        /// </summary>
        public static Terminal GetTerminalById(object[] iArgs, out Exception err)
        {
            err = null;
            Terminal term = new Terminal();
            
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // Sent as GET to the generic web API. The reply is a JSON-serialized Terminal,
                // deserialized in place of the default.
                jsonInput = DAO.GenericWebApi.SendWebApiRequest("DAO", DAO.GenericWebApi.GetCaller("GetTerminalById"), jsonInput, MethodType.GET, out err);
                if (err == null && !string.IsNullOrWhiteSpace(jsonInput))
                    term = JsonConvert.DeserializeObject<Terminal>(jsonInput);
            }
            else
            {
                int terminalId = System.Convert.ToInt32(iArgs[0]);

                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM Terminals WHERE id = " + terminalId.ToString(), sqlConn);
                cmd.CommandType = CommandType.Text;
                SqlDataReader dr = null;
    
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        // Each row builds a new Terminal, so if several rows shared an id the last
                        // one read would be returned.
                        while (dr.Read())
                            term = new Terminal(dr);
                    }
                }
                catch (Exception errs)
                {
                    err = errs;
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
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return term;
        }

		/// <summary>
		/// Reads one terminal's serial number, always through a direct SQL connection.
		/// </summary>
		public static string GetSerialById(int iTerminalId, out Exception err)
		{
            string serialNum = "";
			err = null;
			SqlConnection iSqlConn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("SELECT serialNumber FROM Terminals WHERE id = " + iTerminalId.ToString(), iSqlConn);
			cmd.CommandType = CommandType.Text;

			try
			{
                // ExecuteScalar gives null when no row matches and DBNull when the column is NULL.
                // Convert.ToString turns both into an empty string, so a missing terminal and a
                // blank serial look the same.
                serialNum = System.Convert.ToString(cmd.ExecuteScalar());
			}
			catch (Exception errs)
			{
				err = errs;
			}
			finally
			{
                if (cmd != null)
                    cmd.Dispose();
                if (iSqlConn != null)
                {
                    iSqlConn.Close();
                    iSqlConn.Dispose();
                }
			}

            return serialNum;
		}

		/// <summary>
		/// Uses the shared socket, since the null socket fails the SocketBase test below.
		/// </summary>
		public static BLUE.Global.Abstract.Terminal GetNextAvailable(int iOrgId, out Exception ioErr)
		{
			return GetNextAvailable(null, iOrgId, out ioErr);
		}

		/// <summary>
		/// Finds a terminal in the organization that has no office yet (office_id 0). It returns
		/// null when none exists or the request fails.
		/// </summary>
		public static BLUE.Global.Abstract.Terminal GetNextAvailable(object iSocket, int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            BLUE.Global.Abstract.Terminal term = null;
            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException nErr = null;
                // The organization id is the only argument, e.g. o='7'.
                string socketCmd = "<r C='te.gna' o='" + iOrgId.ToString() + "' />";
                if (iSocket is SocketBase)
                {
                    socketCmd = ((SocketBase)iSocket).SendRecieveString(socketCmd, out ioErr);
                }
                else
                {
                    socketCmd = VSocketRef.SocketSend(socketCmd, out ioErr, out nErr);
                }
                // A reply is parsed only when neither error is set.
                if (nErr == null && ioErr == null)
                    term = new BLUE.Global.Abstract.Terminal(socketCmd, XmlStringTypes.NormalStringXml);
            }
            else
            {
                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                // TOP (1) without ORDER BY, so which unassigned terminal comes back is left to the
                // database server when several qualify.
                SqlCommand cmd = new SqlCommand("SELECT TOP (1) * FROM Terminals WHERE org_id = " + iOrgId.ToString() + " AND office_id = 0", iSqlConn);
                cmd.CommandType = CommandType.Text;
                SqlDataReader dr = null;

                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                            term = new BLUE.Global.Abstract.Terminal(dr);
                    }
                }
                catch (Exception err)
                {
                    ioErr = err;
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
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
            return term;
        }

        /// <summary>
        /// Uses the shared socket. The ref parameter is passed on as out, so its incoming value is
        /// replaced.
        /// </summary>
        public static List<Terminal> GetByOrgId(int iOrgId, ref Exception err)
        {
            return GetByOrgId(null, iOrgId, out err);
        }

        /// <summary>
        /// Returns all terminals of one organization, or of every organization when iOrgId is -1 on
        /// the direct branch. The list is empty rather than null on no match or error.
        /// </summary>
        public static List<Terminal> GetByOrgId(object iSocket, int iOrgId, out Exception err)
        {
            List<Terminal> terminals = new List<Terminal>();
            err = null;

            if ((AppSettings.IsNetwork && !AppSettings.IsServer))
            {
                SocketException sErr = null;
                // Requests the list with the organization id in o, e.g. o='7'.
                string socketCmd = "<r C='te.gboi' o='" + iOrgId.ToString() + "'/>";
                if (iSocket is SocketBase)
                {
                    socketCmd = ((SocketBase)iSocket).SendRecieveString(socketCmd, out err);
                }
                else
                {
                    socketCmd = VSocketRef.SocketSend(socketCmd, out err, out sErr);
                }
                // The reply is an XML document whose root element has one child per terminal. Each
                // child is passed to the Terminal XML constructor.
                if (sErr == null && err == null)
                {
                    XmlDocument termList = new XmlDocument();
                    // LoadXml sits outside any try, so a malformed reply throws to the caller
                    // instead of being returned through err.
                    termList.LoadXml(socketCmd);

                    foreach (XmlNode node in termList.DocumentElement.ChildNodes)
                    {
                        terminals.Add(new Terminal(node, XmlStringTypes.NormalStringXml));
                    }
                }
            }
            else
            {
                SqlConnection iSqlConn = ConnectionManager.SqlConnect();
                // -1 works as a wildcard. With iOrgId -1 the clause becomes "-1 = -1 OR org_id =
                // -1", which matches every row. With 7 it becomes "-1 = 7 OR org_id = 7", which
                // matches only organization 7.
                SqlCommand cmd = new SqlCommand("SELECT * FROM Terminals WHERE -1 = " + iOrgId.ToString() +
                    " OR org_id = " + iOrgId.ToString() + " ORDER BY id", iSqlConn);
                cmd.CommandType = CommandType.Text;
                SqlDataReader dr = null;

                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Terminal term = new Terminal(dr);
                            terminals.Add(term);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rows read before the failure stay in the list, so a non-null err can come
                    // with a partly filled result.
                    err = ex;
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
                    if (iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                    }
                }
            }
            return terminals;
        }

        /// <summary>
        /// Lists the terminals registered to one hardware key id, ordered by id, always through a
        /// direct SQL connection.
        /// </summary>
        public static List<Terminal> GetByHWDId(int iHWDId, out Exception err)
        {
            SqlConnection iSqlConn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM Terminals WHERE HWK_id = " + iHWDId.ToString() +
                " ORDER BY id", iSqlConn);
            cmd.CommandType = CommandType.Text;
            err = null;
            SqlDataReader dr = null;
            List<Terminal> terminals = new List<Terminal>();

            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        Terminal term = new Terminal(dr);
                        terminals.Add(term);
                    }
                }
            }
            catch (Exception ex)
            {
                // As in GetByOrgId, any rows added before the exception remain in the returned
                // list.
                err = ex;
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
                if (iSqlConn != null)
                {
                    iSqlConn.Close();
                    iSqlConn.Dispose();
                }
            }
            return terminals;
        }

	}
}
