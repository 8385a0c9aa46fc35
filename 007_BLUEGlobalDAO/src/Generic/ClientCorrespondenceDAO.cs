/*
 * Reads and writes client correspondence records and returns every failure through an out
 * Exception ioErr instead of throwing it. Save, GetById, Get and UpdateStatus check AppSettings
 * first: a networked client that is not the server sends a small XML envelope through
 * VSocket.VSocketRef and parses the reply. Otherwise they run stored procedures or SQL text on a
 * connection from ConnectionManager.SqlConnect. The reminder, user-id and count methods always go
 * to the database, and the last two use AddInParameters to expand comma lists into IN clauses.
 * Every database path disposes its reader, command and connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Generic;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.Global.DAO.Generic
{
    /// <summary>
    /// Only static members, so no instance state is shared between calls; each call opens and
    /// closes its own connection or socket exchange.
    /// </summary>
    public class ClientCorrespondenceDAO
    {
        public static ClientCorrespondence ClientCorrespondenceSave(ClientCorrespondence iClientCorrespondence, out Exception ioErr)
        {
            ioErr = null;

            // Branches on the network client mode. A server, or a machine not in network mode,
            // talks to the database directly.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // The envelope carries the command code in C, an empty o, and the record's own XML
                // as its body.
                sb.Append("<r C='cc.s' o=''>");
                sb.Append(iClientCorrespondence.ToXmlString());
                sb.Append("</r>");

                System.Net.Sockets.SocketException sockEx = null;
                // The socket exception comes back only in the local sockEx and is not passed to
                // the caller, so the caller learns of a failure only through ioErr.
                string x = VSocket.VSocketRef.SocketSend(sb.ToString(), out ioErr, out sockEx);
                sb = null;

                // The reply is parsed only when both errors are null; otherwise
                // iClientCorrespondence keeps the caller's values.
                if (sockEx == null && ioErr == null)
                {
                    iClientCorrespondence = new ClientCorrespondence(x);
                }
            }
            else
            {
                // SqlConnect and the command setup sit outside the try below, so an exception here
                // reaches the caller instead of ioErr.
                SqlConnection objConnection = ConnectionManager.SqlConnect();
                //----------------------
                SqlCommand objCommand = new SqlCommand("ClientCorrespondenceSave_220513", objConnection);
                objCommand.CommandType = CommandType.StoredProcedure;

                // Parameters are added by name without sizes. Each name must match a parameter of
                // the stored procedure, and the values are assigned by the same names further
                // down.
                objCommand.Parameters.Add("@client_id", SqlDbType.Int);
                objCommand.Parameters.Add("@client_name", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@client_zip", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@client_contact", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@client_email", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@client_dob", SqlDbType.DateTime);
                objCommand.Parameters.Add("@mainUser_id", SqlDbType.Int);
                objCommand.Parameters.Add("@mainOrg_id", SqlDbType.Int);
                objCommand.Parameters.Add("@mainOff_id", SqlDbType.Int);
                objCommand.Parameters.Add("@user_name", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@user_email", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@user_pass", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@user_contacts", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@user_website", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@user_address", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@user_id", SqlDbType.Int);
                objCommand.Parameters.Add("@userOff_id", SqlDbType.Int);
                objCommand.Parameters.Add("@userOrg_id", SqlDbType.Int);
                objCommand.Parameters.Add("@obj1", SqlDbType.NText);
                objCommand.Parameters.Add("@obj2", SqlDbType.NText);
                objCommand.Parameters.Add("@attach1", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@attach2", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@notes1", SqlDbType.NText);
                objCommand.Parameters.Add("@notes2", SqlDbType.NText);
                objCommand.Parameters.Add("@status", SqlDbType.Int);
                objCommand.Parameters.Add("@client_pref", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@typ", SqlDbType.Int);

                objCommand.Parameters["@client_id"].Value = iClientCorrespondence.ClientId;
                objCommand.Parameters["@client_name"].Value = iClientCorrespondence.ClientFullName;
                objCommand.Parameters["@client_zip"].Value = iClientCorrespondence.ClientZipCode;
                objCommand.Parameters["@client_contact"].Value = iClientCorrespondence.ClientContact;
                objCommand.Parameters["@client_email"].Value = iClientCorrespondence.ClientEmail;
                objCommand.Parameters["@client_dob"].Value = iClientCorrespondence.ClientDOB;
                objCommand.Parameters["@mainUser_id"].Value = iClientCorrespondence.MainUserId;
                objCommand.Parameters["@mainOrg_id"].Value = iClientCorrespondence.MainOrgId;
                objCommand.Parameters["@mainOff_id"].Value = iClientCorrespondence.MainOffId;
                objCommand.Parameters["@user_name"].Value = iClientCorrespondence.UserFullName;
                objCommand.Parameters["@user_email"].Value = iClientCorrespondence.UserEmail;
                objCommand.Parameters["@user_pass"].Value = iClientCorrespondence.UserPassword;
                objCommand.Parameters["@user_contacts"].Value = iClientCorrespondence.UserContacts;
                objCommand.Parameters["@user_website"].Value = iClientCorrespondence.UserWebsite;
                objCommand.Parameters["@user_address"].Value = iClientCorrespondence.UserAddressDB;
                objCommand.Parameters["@user_id"].Value = iClientCorrespondence.UserId;
                objCommand.Parameters["@userOff_id"].Value = iClientCorrespondence.UserOffId;
                objCommand.Parameters["@userOrg_id"].Value = iClientCorrespondence.UserOrgId;
                objCommand.Parameters["@obj1"].Value = iClientCorrespondence.Obj1;
                objCommand.Parameters["@obj2"].Value = iClientCorrespondence.Obj2;
                objCommand.Parameters["@attach1"].Value = iClientCorrespondence.Attachments1;
                objCommand.Parameters["@attach2"].Value = iClientCorrespondence.Attachments2;
                objCommand.Parameters["@notes1"].Value = iClientCorrespondence.Note1;
                objCommand.Parameters["@notes2"].Value = iClientCorrespondence.Note2;
                // Status and Type are enums cast to short, so their numeric values are sent into
                // the Int parameters.
                objCommand.Parameters["@status"].Value = (short)iClientCorrespondence.Status;
                objCommand.Parameters["@client_pref"].Value = iClientCorrespondence.Options;
                objCommand.Parameters["@typ"].Value = (short)iClientCorrespondence.Type;


                // @id is InputOutput, so the current Id goes in and whatever value the procedure
                // leaves in @id is read back after execution.
                objCommand.Parameters.Add("@id", SqlDbType.Int);
                objCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                objCommand.Parameters["@id"].Value = iClientCorrespondence.Id;
                try
                {
                    objCommand.ExecuteNonQuery();
                    // If @id comes back as DBNull, Convert.ToInt32 throws. The catch then stores
                    // that exception in ioErr, and Id keeps its previous value.
                    iClientCorrespondence.Id = Convert.ToInt32(objCommand.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                //------------------------
                finally
                {
                    if (objCommand != null)
                    {
                        objCommand.Dispose();
                    }

                    if (objConnection != null)
                    {
                        // The connection is closed and disposed even when execution failed, so no
                        // connection is held after the method returns.
                        objConnection.Close();
                        objConnection.Dispose();
                    }
                }
            }

            return iClientCorrespondence;
        }

        /// <summary>
        /// Never returns null. When no row matches, or on any caught error, the result is an empty
        /// ClientCorrespondence from the parameterless constructor. Callers must check ioErr or the
        /// fields to tell these cases apart.
        /// </summary>
        public static ClientCorrespondence ClientCorrespondenceGetById(int iClientCorrespondenceId, int iMainOrgId, out Exception ioErr)
        {
            ioErr = null;
            var cc = new ClientCorrespondence();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The id and organisation travel as a comma list in the o attribute; for example,
                // id 42 and org 7 give <r C='cc.gbi' o='42,7' />.
                var s = "<r C='cc.gbi' o='" + iClientCorrespondenceId.ToString() + "," + iMainOrgId.ToString() + "' />";

                System.Net.Sockets.SocketException sockEx = null;
                string x = VSocket.VSocketRef.SocketSend(s.ToString(), out ioErr, out sockEx);
                s = null;

                if (sockEx == null && ioErr == null)
                {
                    // Only replaces the empty default when the exchange succeeded.
                    cc = new ClientCorrespondence(x);
                }
            }
            else
            {
                //----------------------
                SqlConnection objConnection = ConnectionManager.SqlConnect();
                //----------------------
                SqlCommand objCommand = new SqlCommand("ClientCorrespondenceGetById", objConnection);
                objCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader objReader = null;
                //----------------------
                objCommand.Parameters.Add("@id", SqlDbType.Int);
                objCommand.Parameters.Add("@mainOrg_id", SqlDbType.Int);
                objCommand.Parameters.Add("@ramz", SqlDbType.NVarChar);

                objCommand.Parameters["@id"].Value = iClientCorrespondenceId;
                objCommand.Parameters["@mainOrg_id"].Value = iMainOrgId;
                // Every database read in this class passes Ramz.spRamz as @ramz alongside its own
                // filters.
                objCommand.Parameters["@ramz"].Value = Ramz.spRamz;

                try
                {
                    objReader = objCommand.ExecuteReader();
                    // Only the first row is read; any further rows from the procedure are ignored.
                    if (objReader.HasRows)
                    {
                        objReader.Read();
                        // Built from the reader positioned on that row, so Read must come before
                        // this constructor.
                        cc = new ClientCorrespondence(objReader);
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                //------------------------
                finally
                {
                    if (objReader != null)
                    {
                        objReader.Close();
                        objReader.Dispose();
                    }

                    if (objCommand != null)
                    {
                        objCommand.Dispose();
                    }

                    if (objConnection != null)
                    {
                        objConnection.Close();
                        objConnection.Dispose();
                    }
                }
            }

            return cc;
        }

        /// <summary>
        /// Returns an empty list, not null, when nothing matches or an error is caught. Only the
        /// database path applies iStatus, iTypes and iFilter; the network request sends just the
        /// organisation, office and user ids.
        /// </summary>
        public static List<ClientCorrespondence> ClientCorrespondenceGet(int iMainOrgId, int iMainOffId, int iMainUserId, string iStatus, string iTypes, string iFilter, out Exception ioErr)
        {
            ioErr = null;
            List<ClientCorrespondence> aa = new List<ClientCorrespondence>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // For example, org 7, office 3 and user 12 give o='7,3,12'.
                var s = "<r C='cc.g' o='" + iMainOrgId.ToString() + "," + iMainOffId.ToString() + "," + iMainUserId.ToString() + "' />";

                System.Net.Sockets.SocketException sockEx = null;

                var convs = VSocket.VSocketRef.SocketSend(s, out ioErr, out sockEx);

                s = null;

                if (sockEx == null && ioErr == null)
                {
                    System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();

                    // LoadXml is not inside a try, so a malformed reply throws out of the method
                    // instead of setting ioErr.
                    xdoc.LoadXml(convs);

                    // Every child of the reply's root element becomes one item, in document order.
                    foreach (System.Xml.XmlNode xn in xdoc.DocumentElement.ChildNodes)
                    {
                        aa.Add(new ClientCorrespondence(xn));
                    }
                }
            }
            else
            {
                //----------------------
                SqlConnection objConnection = ConnectionManager.SqlConnect();
                //----------------------
                SqlCommand objCommand = new SqlCommand("ClientCorrespondenceGet_220513", objConnection);
                objCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader objReader = null;
                //----------------------
                objCommand.Parameters.Add("@mainUser_id", SqlDbType.Int);
                objCommand.Parameters.Add("@mainOff_id", SqlDbType.Int);
                objCommand.Parameters.Add("@mainOrg_id", SqlDbType.Int);
                // Status, types and filter go to the procedure as the strings the caller gave,
                // unparsed.
                objCommand.Parameters.Add("@status", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@ramz", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@types", SqlDbType.NVarChar);
                objCommand.Parameters.Add("@filter", SqlDbType.NVarChar);

                objCommand.Parameters["@mainUser_id"].Value = iMainUserId;
                objCommand.Parameters["@mainOff_id"].Value = iMainOffId;
                objCommand.Parameters["@mainOrg_id"].Value = iMainOrgId;
                objCommand.Parameters["@status"].Value = iStatus;
                objCommand.Parameters["@ramz"].Value = Ramz.spRamz;
                objCommand.Parameters["@types"].Value = iTypes;
                objCommand.Parameters["@filter"].Value = iFilter;

                try
                {
                    objReader = objCommand.ExecuteReader();
                    if (objReader.HasRows)
                    {
                        // One object per row, appended in the order the procedure returns them.
                        while (objReader.Read())
                        {
                            var cc = new ClientCorrespondence(objReader);

                            aa.Add(cc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                //------------------------
                finally
                {
                    if (objReader != null)
                    {
                        objReader.Close();
                        objReader.Dispose();
                    }

                    if (objCommand != null)
                    {
                        objCommand.Dispose();
                    }

                    if (objConnection != null)
                    {
                        objConnection.Close();
                        objConnection.Dispose();
                    }
                }
            }

            return aa;
        }

        /// <summary>
        /// Returns true when the update ran without error, even if no row matched the id and
        /// organisation. In network mode it returns true only when the server's reply is exactly
        /// "1".
        /// </summary>
        public static bool ClientCorrespondenceUpdateStatus(int iClientCorrespondenceId, int iMainOrgId, StatusType iNewStatus, out Exception ioErr)
        {
            bool x = false;

            ioErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The status is sent as its numeric value, for example o='42,7,<status number>'.
                var s = "<r C='cc.us' o='" + iClientCorrespondenceId.ToString() + "," + iMainOrgId.ToString() + "," + ((short)iNewStatus).ToString() + "' />";

                System.Net.Sockets.SocketException sockEx = null;

                var result = VSocket.VSocketRef.SocketSend(s.ToString(), out ioErr, out sockEx);
                s = null;

                if (sockEx == null && ioErr == null)
                {
                    // Any other reply, including an empty one, leaves the result false.
                    x = result == "1" ? true : false;
                }

                return x;
            }

            // This database path is reached only when the network branch above did not return.
            SqlConnection objConnection = ConnectionManager.SqlConnect();
            //----------------------
            string strQry = "UPDATE cClientCorrespondences SET status = " + ((short)iNewStatus).ToString() + (iNewStatus == StatusType.Replied ? ", treplied = GETDATE()" : "") + " WHERE id = " + iClientCorrespondenceId.ToString() + " AND mainOrg_id = " + iMainOrgId.ToString();
            //----------------------
            SqlCommand objCommand = new SqlCommand(strQry, objConnection);
            objCommand.CommandType = CommandType.Text;
            //----------------------
            try
            {
                // The values are built into the text as integers. When the new status is Replied,
                // treplied is also set to the server's current time; for example: SET status = n,
                // treplied = GETDATE() WHERE id = 42 AND mainOrg_id = 7.
                objCommand.ExecuteNonQuery();
                x = true;
            }
            catch (Exception ex)
            {
                ioErr = ex;
                // Besides setting ioErr, this method writes failures to the log as Error entries;
                // no other method here logs.
                LogDAO.Write("FormDAO.ClientCorrespondenceDelete", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error);
            }
            //------------------------
            finally
            {
                if (objCommand != null)
                {
                    objCommand.Dispose();
                }

                if (objConnection != null)
                {
                    objConnection.Close();
                    objConnection.Dispose();
                }
            }

            return x;
        }

        /// <summary>
        /// Stamps tlastreminded with the database server's current time for one row. There is no
        /// organisation filter and no network branch, so it always runs against the database. It
        /// returns true whenever the statement ran, even if the id matched nothing.
        /// </summary>
        public static bool ClientCorrespondenceReminderEmailSent(int iClientCorrespondenceId, out Exception ioErr)
        {
            bool x = false;

            ioErr = null;

            SqlConnection objConnection = ConnectionManager.SqlConnect();
            //----------------------
            string strQry = "UPDATE cClientCorrespondences SET tlastreminded = GETDATE() WHERE id = " + iClientCorrespondenceId.ToString();
            //----------------------
            SqlCommand objCommand = new SqlCommand(strQry, objConnection);
            objCommand.CommandType = CommandType.Text;
            //----------------------
            try
            {
                // Once this stamp is set, ClientCorrespondenceGetCount skips the row until about
                // 23 hours 45 minutes have passed.
                objCommand.ExecuteNonQuery();
                x = true;
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            //------------------------
            finally
            {
                if (objCommand != null)
                {
                    objCommand.Dispose();
                }

                if (objConnection != null)
                {
                    objConnection.Close();
                    objConnection.Dispose();
                }
            }

            return x;
        }

        /// <summary>
        /// Returns the distinct mainUser_id values of rows whose status and typ are in the given
        /// comma lists. The result is null rather than an empty list when no rows match or an error
        /// is caught, so callers must null-check it.
        /// </summary>
        public static List<int> ClientCorrespondenceGetUserIds(string iStatus, string iTypes, out Exception ioErr)
        {
            ioErr = null;
            List<int> ids = null;

            SqlConnection objConnection = ConnectionManager.SqlConnect();
            //----------------------
            SqlCommand objCommand = new SqlCommand();
            objCommand.Connection = objConnection;
            // AddInParameters runs twice on the same command with different prefixes, so the names
            // never collide. For example, iStatus "1, 2" and iTypes "3" give status IN
            // (@status0,@status1) AND typ IN (@typ0). A null or empty list produces IN (), which
            // SQL Server rejects, and that error ends up in ioErr.
            string strQry = "SELECT DISTINCT mainUser_id FROM cClientCorrespondences WHERE status IN (" + AddInParameters(objCommand, "status", iStatus) + ") AND typ IN (" + AddInParameters(objCommand, "typ", iTypes) + ")";
            //----------------------
            objCommand.CommandText = strQry;
            objCommand.CommandType = CommandType.Text;
            SqlDataReader objReader = null;
            //----------------------

            try
            {
                objReader = objCommand.ExecuteReader();

                if (objReader.HasRows)
                {
                    ids = new List<int>();

                    while (objReader.Read())
                    {
                        // Ids are collected in the order the reader returns them; DISTINCT keeps
                        // each user once.
                        var id = Convert.ToInt32(objReader["mainUser_id"]);
                        ids.Add(id);
                    }
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            //------------------------
            finally
            {
                if (objReader != null)
                {
                    objReader.Close();
                    objReader.Dispose();
                }

                if (objCommand != null)
                {
                    objCommand.Dispose();
                }

                if (objConnection != null)
                {
                    objConnection.Close();
                    objConnection.Dispose();
                }
            }

            return ids;
        }

        /// <summary>
        /// Counts one user's rows whose status and typ are in the given lists and that were either
        /// never reminded or last reminded before GETDATE() - 0.99. In SQL Server that subtracts
        /// 0.99 of a day, about 23 hours 45.6 minutes. Returns 0 when an error is caught.
        /// </summary>
        public static int ClientCorrespondenceGetCount(int iMainUserId, string iStatus, string iTypes, out Exception ioErr)
        {
            ioErr = null;

            int res = 0;

            SqlConnection objConnection = ConnectionManager.SqlConnect();
            //----------------------
            SqlCommand objCommand = new SqlCommand();
            objCommand.Connection = objConnection;
            // iMainUserId is formatted into the text as an integer, while the status and type
            // values go in as parameters; empty lists behave as in ClientCorrespondenceGetUserIds.
            string strQry = "SELECT COUNT(id) AS cnt FROM cClientCorrespondences WHERE mainUser_id = " + iMainUserId.ToString() + " AND status IN (" + AddInParameters(objCommand, "status", iStatus) + ") AND typ IN (" + AddInParameters(objCommand, "typ", iTypes) + ") AND (tlastreminded IS NULL OR tlastreminded < GETDATE() - 0.99)";
            //----------------------
            objCommand.CommandText = strQry;
            objCommand.CommandType = CommandType.Text;
            SqlDataReader objReader = null;
            //----------------------

            try
            {
                objReader = objCommand.ExecuteReader();

                if (objReader.HasRows)
                {
                    // COUNT yields a single row, so the loop assigns res once.
                    while (objReader.Read())
                    {
                        // Guards against DBNull before converting, leaving the count at 0 in that
                        // case.
                        res = objReader["cnt"] == DBNull.Value ? 0 : Convert.ToInt32(objReader["cnt"]);
                    }
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            //------------------------
            finally
            {
                if (objReader != null)
                {
                    objReader.Close();
                    objReader.Dispose();
                }

                if (objCommand != null)
                {
                    objCommand.Dispose();
                }

                if (objConnection != null)
                {
                    objConnection.Close();
                    objConnection.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Turns a comma list into one parameter per entry and returns their comma-joined names for
        /// an IN clause. Each value is added as a trimmed string through AddWithValue.
        /// </summary>
        private static string AddInParameters(SqlCommand iCommand, string iPrefix, string iValues)
        {
            var names = new List<string>();
            // RemoveEmptyEntries drops only entries that are empty before trimming. For example,
            // "1, ,2" still yields three parameters, the middle one holding an empty string after
            // Trim. Null is treated like an empty string.
            var parts = (iValues ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < parts.Length; i++)
            {
                // Names are numbered from 0 for each prefix, so each call on one command needs its
                // own prefix.
                string name = "@" + iPrefix + i.ToString();
                iCommand.Parameters.AddWithValue(name, parts[i].Trim());
                names.Add(name);
            }

            // Returns an empty string when no entries remain, which leaves the caller's IN clause
            // empty.
            return string.Join(",", names);
        }
    }
}
