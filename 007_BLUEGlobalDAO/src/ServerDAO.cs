/*
 * Reads and writes Server records. Networked clients send an XML request over the VSocketRef
 * socket channel and rebuild Server objects from the XML reply. The server process, or a
 * non-networked install, queries SQL Server directly through ConnectionManager. Errors are
 * returned through the out parameter rather than thrown, and each SQL path disposes its reader,
 * command and connection in a finally block.
 */
using System;
using System.Collections.Generic;
using BLUE.Global.Abstract;
using System.Data.SqlClient;
using System.Xml;
using System.Net.Sockets;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.Global.DAO
{
    public class ServerDAO
    {

        /// <summary>
        /// On the client path the input object is returned unchanged if the socket call fails.
        /// Otherwise a new Server parsed from the reply replaces it.
        /// </summary>
        public static Server Save(Server iServer, out Exception err)
        {
            err = null;
            //If this is not the Server Send request to server
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                SocketException sockErr = null;
                string qry = "<r C='sr.s' o=''>" + iServer.ToXmlString() + "</r>";
                string qryret = VSocketRef.SocketSend(qry, out err, out sockErr);
                if (sockErr == null && err == null)
                {
                    iServer = new Server(qryret);
                }
                return iServer;
            }

            // If this is the Server Save Date
            // Open a Connection
            SqlConnection conn = ConnectionManager.SqlConnect();
            // Saves through the ServersSave stored procedure. Enum values are cast to short and
            // stored in Int parameters.
            SqlCommand cmd = new SqlCommand("ServersSave", conn);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@typ", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@ip", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@port", System.Data.SqlDbType.NVarChar);
            cmd.Parameters.Add("@primaryIdx", System.Data.SqlDbType.Int);
            cmd.Parameters["@name"].Value = iServer.Name;
            cmd.Parameters["@typ"].Value = (short)iServer.ServerType;
            cmd.Parameters["@status"].Value = (short)iServer.Status;
            cmd.Parameters["@ip"].Value = iServer.IP;
            cmd.Parameters["@port"].Value = iServer.Port;
            cmd.Parameters["@primaryIdx"].Value = iServer.PrimaryIndex;


            // @id is input-output: the current Id goes in, and whatever the procedure writes back
            // is copied onto iServer after execution.
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iServer.Id;
            try
            {
                cmd.ExecuteNonQuery();
                iServer.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

            }
            catch (Exception ex)
            {
                // On failure iServer is still returned, with its Id unchanged.
                err = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return iServer;

        }

        public static Server GetById(int iServerId, out Exception err)
        {
            err = null;
            Server _server = null;
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                //If Network and Not Server. get From Server.
                SocketException sockErr = null;
                // The Id travels as the o attribute of the request.
                string qry = "<r C='sr.gbi' o='" + iServerId.ToString() + "' />";
                string qryret = VSocketRef.SocketSend(qry, out err, out sockErr);
                if (sockErr == null && err == null)
                {
                    _server = new Server(qryret);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM Servers WHERE id=@id", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = iServerId;
                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        // If several rows match, the last one read wins. No rows leaves the result
                        // null.
                        while (dr.Read())
                        {
                            _server = new Server(dr);
                        }
                    }
                }
                catch (Exception ex)
                {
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
                    {
                        cmd.Dispose();
                    }

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return _server;
        }

        public static List<Server> Get(ServerTypes iServerType, StatusType iStatus, out Exception err)
        {
            err = null;
            List<Server> _servers = new List<Server>();
            //If Network and Not Server Type. get From Server.
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                SocketException sockErr = null;
                // Type and status go as one comma-separated pair; for example, values 2 and 1 give
                // o='2,1'.
                string qry = "<r C='sr.g' o='" + ((short)iServerType).ToString() + "," + ((short)iStatus).ToString() + "'/>";
                string qryret = VSocketRef.SocketSend(qry, out err, out sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(qryret);
                    // Each child element of the reply's root becomes one Server, in reply order.
                    foreach (XmlNode xnode in xmlDoc.DocumentElement.ChildNodes)
                    {
                        _servers.Add(new Server(xnode));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();

                // A value of -1 acts as a wildcard for either filter, so passing a type or status
                // whose short form is -1 matches all. Results come ordered by primaryIdx
                // ascending.
                string qry = "SELECT * FROM Servers a " +
                    " WHERE (-1 = @status OR a.status = @status) " +
                    " AND (-1 = @typ OR a.typ = @typ) " +
                    " ORDER BY primaryIdx ASC";

                SqlCommand cmd = new SqlCommand(qry, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)iStatus;
                cmd.Parameters.Add("@typ", System.Data.SqlDbType.Int).Value = (short)iServerType;
                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Server _server = new Server(dr);
                            _servers.Add(_server);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On a database error, the list keeps the rows read before the failure, and
                    // the method returns a list rather than null.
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
                    {
                        cmd.Dispose();
                    }
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return _servers;

        }

    }
}
