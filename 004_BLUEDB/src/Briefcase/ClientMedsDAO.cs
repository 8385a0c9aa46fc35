/*
 * Reads and writes client medication headers, their items and each item's dispense history. Every
 * public method takes one of two paths. When AppSettings.IsNetwork is true and
 * AppSettings.IsServer is false, it forwards the call to a server and rebuilds objects from the
 * reply. ClientMedsGetByClient sends JSON through GenericWebApi, and the other public methods send
 * an XML request through VSocketRef. Otherwise the method runs SQL on a connection from
 * ConnectionManager.SqlConnect. Failures are returned through the out Exception parameter rather
 * than thrown from the SQL block, and the return value stays at its default: an empty list, a new
 * object or false. Header reads pull items through ItemsGet, which fills product and strength
 * details from MedProductDAO and, on request, dispense history through ItemHistsGet. Save writes
 * the header and its items in one transaction by handing its connection and transaction to the
 * private ItemSave overload.
 */
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Xml;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Holds no state. Each method opens, closes and disposes its own SqlConnection, except the
    /// private ItemSave overload, which works on the connection and transaction its caller owns.
    /// </summary>
    public static class ClientMedsDAO
    {
        #region Clients

        /// <summary>
        /// Typed entry point. It packs the arguments in the order client id, status, get-items,
        /// because the array overload reads them back by position.
        /// </summary>
        public static List<ClientMeds> ClientMedsGetByClient(int iClientId, StatusType iStatus, bool iGetItems, out Exception iErr)
        {
            object[] args = new object[] { iClientId, iStatus, iGetItems };
            // The array overload does the real work, so both entry points behave the same on both
            // the remote and the local path.
            return ClientMedsGetByClient(args, out iErr);
        }

        /// <summary>
        /// Takes its arguments as an object array so the same array can be serialized to JSON for
        /// the remote path. The result is an empty list when nothing matches or when an error
        /// occurs before any row is read.
        /// </summary>
        public static List<ClientMeds> ClientMedsGetByClient(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            var objs = new List<ClientMeds>();

            // This test is repeated in every public method. A networked client forwards the call;
            // a server or a standalone install runs the SQL directly.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var send = JsonConvert.SerializeObject(iArgs);

                // The variable send is reused to hold the reply text. iErr is filled by
                // SendWebApiRequest, so a transport failure arrives here as a non-null error
                // rather than an exception.
                send = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientMedsGetByClient"), send, MethodType.GET, out iErr);

                // On an error or a blank reply the method returns the empty list created above
                // rather than null.
                if (iErr == null && !string.IsNullOrWhiteSpace(send))
                {
                    objs = JsonConvert.DeserializeObject<List<ClientMeds>>(send);
                }
            }
            else
            {
                // Convert.To* accepts a boxed int, a long or a numeric string, so the array need
                // not hold exactly typed values. The status goes through Int16 because it is sent
                // to SQL as a short.
                int id = Convert.ToInt32(iArgs[0]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[1]);
                bool iGetItems = Convert.ToBoolean(iArgs[2]);

                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                // The user_name column joins the user's title id, first name and last name with
                // '|', as in "3|Ann|Lee". The LEFT JOIN keeps medication rows with no matching
                // user. The status test lets one query serve two cases: a status of -1 makes the
                // first half true for every row and returns all statuses, while any other value
                // keeps only rows with exactly that status.
                SqlCommand sqlCommand = new SqlCommand("SELECT a.*, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName user_name" +
                    " FROM cClientMeds a " +
                    " LEFT OUTER JOIN Users b on b.id = a.user_id " +
                    " WHERE a.client_id = @client_id" +
                    " AND (-1 = @status OR a.status = @status)" +
                    " ORDER BY a.id ASC", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@client_id", id);
                // To get every status, a caller passes the StatusType whose numeric value is -1.
                // The short cast sends that -1 to the '-1 = @status' test above.
                sqlCommand.Parameters.AddWithValue("@status", (short)iStatus);
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    // HasRows guards the loop, so an empty result leaves objs empty without
                    // calling Read.
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            var cMed = new ClientMeds(sqlDataReader);
                            // Items are loaded one header at a time inside the read loop. ItemsGet
                            // opens its own connection, so it does not clash with this open
                            // reader, but N headers cost N extra item queries plus the product
                            // lookups inside each one.
                            if (iGetItems)
                            {
                                // Dispense history is never fetched on this path. iErr reflects
                                // only the last ItemsGet call, because each call starts by
                                // resetting it to null.
                                cMed.Items = ItemsGet(cMed.Id, false, out iErr);
                            }

                            objs.Add(cMed);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Headers read before the failure stay in objs, so the caller can receive a
                    // partial list together with a non-null iErr.
                    iErr = ex;
                    LogDAO.Write("ClientMedDAO.Get", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    // Cleanup order is reader, then command, then connection. The reader keeps the
                    // connection busy until it is closed.
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// Returns the active favourites visible to a user: their own rows, plus organisation-wide
        /// rows that have no user. With iGetItems each header also gets its items, without dispense
        /// history.
        /// </summary>
        public static List<ClientMeds> GetFavs(int iOrgId, int iUserId, bool iGetItems, out Exception err)
        {
            err = null;

            var objs = new List<ClientMeds>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // The request is a single XML element with a command code in C and comma-joined
                // arguments in o. Booleans travel as 1 or 0, so org 5, user 9 with items becomes
                // o='5,9,1'.
                string send = "<r C='cm.gf' o='" + iOrgId + "," + iUserId + "," + (iGetItems ? 1 : 0) + "' />";
                // SocketSend reports failures through two ref parameters instead of throwing. The
                // reply is parsed only when both come back null.
                string value = VSocketRef.SocketSend(send, ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    var doc = new XmlDocument();
                    // LoadXml throws on a reply that is not well-formed XML. The exception
                    // propagates to the caller rather than landing in err.
                    doc.LoadXml(value);

                    // Each child of the reply's root element becomes one ClientMeds, so a root
                    // with no children yields an empty list.
                    foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                    {
                        objs.Add(new ClientMeds(child, XmlStringTypes.CLASS));
                    }
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();
                // Worked case for user 9 in org 5: a row with user_id 9 matches whatever its org.
                // A row with org 5 and user_id NULL matches. A row with org 5 and user_id 7 does
                // not. The active status is written into the SQL text as the enum's numeric value
                // rather than passed as a parameter.
                SqlCommand sqlCommand = new SqlCommand("SELECT a.*, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName user_name" +
                    " FROM cClientMeds a " +
                    " LEFT OUTER JOIN Users b on b.id = a.user_id " +
                    " WHERE (a.user_id = @user_id OR (a.org_id = @org_id AND a.user_id IS NULL))" +
                    " AND a.status = " + (short)StatusType.Active +
                    " AND a.isFav = 1 " +
                    " ORDER BY a.id ASC", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@user_id", iUserId);
                sqlCommand.Parameters.AddWithValue("@org_id", iOrgId);
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            var cMed = new ClientMeds(sqlDataReader);
                            // This works like ClientMedsGetByClient. Items come without dispense
                            // history, and err keeps only the last ItemsGet result.
                            if (iGetItems)
                            {
                                cMed.Items = ItemsGet(cMed.Id, false, out err);
                            }

                            objs.Add(cMed);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // As in the other list reader, favourites read before the failure stay in the
                    // returned list.
                    err = ex;
                    LogDAO.Write("ClientMedDAO.Get", "BLUE", ex, EventLogEntryType.Error, true);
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

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// Returns a new, empty ClientMeds when no row matches. On the local path, a header that is
        /// found always gets its items, and iGetDispenseHistory only decides whether each item also
        /// carries its history.
        /// </summary>
        public static ClientMeds GetById(int iClientMedsId, int iClientId, bool iGetDispenseHistory, out Exception err)
        {
            err = null;

            var obj = new ClientMeds();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // Three arguments travel in o: the header id, the client id and the history flag
                // as 1 or 0, for example o='40,12,1'.
                string send = "<r C='cm.gbi' o='" + iClientMedsId + "," + iClientId + "," + (iGetDispenseHistory ? 1 : 0) + "' />";
                string value = VSocketRef.SocketSend(send, ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(value);

                    // On the remote path the object is rebuilt from the whole reply string. Items
                    // and history therefore depend on what the server puts in that reply.
                    obj = new ClientMeds(value, XmlStringTypes.CLASS);
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                string sql;
                // A negative client id drops the ownership filter. For example, -1 finds header 40
                // whoever owns it, while 12 finds it only if it belongs to client 12; otherwise
                // the empty object is returned.
                if (iClientId < 0)
                {
                    sql = "SELECT a.*, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName user_name" +
                        " FROM cClientMeds a " +
                        " LEFT OUTER JOIN Users b on a.user_id = b.id" +
                        " WHERE a.id = @id";
                }
                else
                {
                    sql = "SELECT a.*, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName user_name" +
                        " FROM cClientMeds a " +
                        " LEFT OUTER JOIN Users b on a.user_id = b.id" +
                        " WHERE a.id = @id AND a.client_id = @client_id";
                }

                SqlCommand sqlCommand = new SqlCommand(sql, sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsId);
                // @client_id is added in both branches. The query without the client filter simply
                // never references it.
                sqlCommand.Parameters.AddWithValue("@client_id", iClientId);
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        // Only the first row is read, and the header id is the only key used.
                        sqlDataReader.Read();

                        obj = new ClientMeds(sqlDataReader);
                        // Items are loaded with the id that was asked for, which equals obj.Id for
                        // the matched row. Their error replaces err.
                        obj.Items = ItemsGet(iClientMedsId, iGetDispenseHistory, out err);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the list readers, this path returns the exception without writing a
                    // LogDAO entry.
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

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Changes the status of one header, but only when it belongs to iUserId. Locally the
        /// method returns true whenever the UPDATE runs without throwing, because the affected-row
        /// count is not checked; a header owned by another user leaves the table unchanged and
        /// still returns true.
        /// </summary>
        public static bool UpdateStatus(int iUserId, int iClientMedsId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                var send = "<r C='cm.cs' o='" + iUserId + "," + iClientMedsId + "," + (short)iStatus + "' />";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    // On the remote path, success means the server replied with exactly the string
                    // "1". Any other reply, including an empty one, gives false with err still
                    // null.
                    retVal = value == "1";
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                // Matching on both id and user_id means a user can only change headers recorded
                // under their own id. Headers with a NULL user_id, such as organisation-wide
                // favourites, never match.
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientMeds" +
                                        " SET status = @status" +
                                        " WHERE id = @id" +
                                        " AND user_id = @user_id", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@status", (short)iStatus);
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsId);
                sqlCommand.Parameters.AddWithValue("@user_id", iUserId);

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sets or clears the favourite flag on one header. It uses the same ownership rule and the
        /// same return convention as UpdateStatus.
        /// </summary>
        public static bool SetAsFav(int iUserId, int iClientMedsId, bool iIsFav, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // The flag is sent as 1 or 0 after the user and header ids, for example
                // o='9,40,1'.
                var send = "<r C='cm.sf' o='" + iUserId + "," + iClientMedsId + "," + (iIsFav ? 1 : 0) + "' />";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    retVal = value == "1";
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientMeds" +
                                        " SET isFav = @isFav" +
                                        " WHERE id = @id" +
                                        " AND user_id = @user_id", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                // The flag is written as the integer 1 or 0. GetFavs later selects favourites with
                // isFav = 1.
                sqlCommand.Parameters.AddWithValue("@isFav", (iIsFav ? 1 : 0));
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsId);
                sqlCommand.Parameters.AddWithValue("@user_id", iUserId);

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Saves a header and, optionally, its items. Locally the method returns the same instance
        /// with Id taken from the procedure. Remotely it returns a new instance built from the
        /// reply. If the item saves fail, the returned Id is -1.
        /// </summary>
        public static ClientMeds Save(ClientMeds iClientMeds, bool iSaveItems, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // The save-items flag goes in o, and the header's own XML forms the element body.
                string send = "<r C='cm.s' o='" + (iSaveItems ? 1 : 0) + "'>" + iClientMeds.ToXmlString() + "</r>";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    iClientMeds = new ClientMeds(value, XmlStringTypes.CLASS);
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();
                // The transaction is opened before the command and passed to it. SqlClient refuses
                // to run a command on a connection with a pending local transaction unless the
                // command is enlisted in it.
                SqlTransaction sqlTransaction = sqlConnect.BeginTransaction();
                SqlCommand sqlCommand = new SqlCommand("ClientMedSave", sqlConnect, sqlTransaction);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@ttimestamp", SqlDbType.DateTime);
                sqlCommand.Parameters.Add("@status", SqlDbType.Int);
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@isFav", SqlDbType.Bit);

                sqlCommand.Parameters["@client_id"].Value = iClientMeds.ClientId;
                sqlCommand.Parameters["@user_id"].Value = iClientMeds.UserId;
                // DateTime.MinValue means "no timestamp" and is sent as NULL. SQL Server's
                // datetime type cannot hold year 1, so sending it as a date would fail.
                if (iClientMeds.Timestamp == DateTime.MinValue)
                {
                    sqlCommand.Parameters["@ttimestamp"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@ttimestamp"].Value = iClientMeds.Timestamp;
                }
                sqlCommand.Parameters["@org_id"].Value = iClientMeds.OrgId;
                sqlCommand.Parameters["@status"].Value = (short)iClientMeds.Status;
                sqlCommand.Parameters["@isFav"].Value = (iClientMeds.IsFav ? 1 : 0);

                // @id is InputOutput. The header's current Id goes in, and whatever the procedure
                // leaves in @id comes back and replaces iClientMeds.Id before the items are saved.
                sqlCommand.Parameters.Add("@id", SqlDbType.Int);
                sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                sqlCommand.Parameters["@id"].Value = iClientMeds.Id;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    iClientMeds.Id = (int)sqlCommand.Parameters["@id"].Value;

                    // When iSaveItems is false, only the header row is committed.
                    if (iSaveItems)
                    {
                        // Every item is given the header's id first, so items of a header that was
                        // just created point at its new id. The loop stops at the first failed
                        // item.
                        for (int i = 0; i < iClientMeds.Items.Count; i++)
                        {
                            iClientMeds.Items[i].ClientMedsId = iClientMeds.Id;

                            // The private overload shares this connection and transaction, so the
                            // header and all its items commit or roll back together. Each element
                            // of the list is replaced with the object that overload returns.
                            iClientMeds.Items[i] = ItemSave(iClientMeds.Items[i], iClientMeds.ClientId, iClientMeds.UserId, sqlConnect, sqlTransaction, out err);
                            if (err != null) break;
                        }

                        if (err == null)
                            sqlTransaction.Commit();
                        else
                        {
                            // After a failed item, Id is set to -1 and the whole transaction is
                            // rolled back, including the header. Items saved earlier in the loop
                            // keep the ids they were given inside the rolled-back transaction.
                            iClientMeds.Id = -1;
                            sqlTransaction.Rollback();
                        }
                    }
                    else
                        sqlTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // An exception from the header procedure or from Commit lands here without an
                    // explicit Rollback. Closing the connection in finally ends the uncommitted
                    // transaction, and SqlClient rolls it back.
                    err = ex;
                    LogDAO.Write("ClientMedDAO.Save", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return iClientMeds;
        }

        #endregion

        #region Items

        /// <summary>
        /// Saves one item on its own connection with no explicit transaction. Its Medication,
        /// Strength and SuggestedPharmacy must be non-null, because their Id is read while the
        /// parameters are built, before the try block.
        /// </summary>
        public static ClientMedsItem ItemSave(ClientMedsItem iClientMedsItem, int iClientId, int iUserId, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // Here o is empty. The body holds the item's XML followed by ",clientId,userId",
                // for example the item XML and then ",12,9".
                string send = "<r C='cmi.s' o=''>" + iClientMedsItem.ToXmlString() + "," + iClientId + "," + iUserId + "</r>";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    iClientMedsItem = new ClientMedsItem(value, XmlStringTypes.CLASS);
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientMedItemSave", sqlConnect);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // This parameter list matches the one in the private overload. A change to
                // ClientMedItemSave's parameters has to be made in both places.
                sqlCommand.Parameters.Add("@cMed_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@prod_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@typ", SqlDbType.Int);
                sqlCommand.Parameters.Add("@route", SqlDbType.Int);
                sqlCommand.Parameters.Add("@strength", SqlDbType.Int);
                sqlCommand.Parameters.Add("@qua", SqlDbType.Int);
                sqlCommand.Parameters.Add("@freq", SqlDbType.Int);
                sqlCommand.Parameters.Add("@how", SqlDbType.Int);
                sqlCommand.Parameters.Add("@note", SqlDbType.NVarChar);
                sqlCommand.Parameters.Add("@sug_phar_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int);

                sqlCommand.Parameters["@cMed_id"].Value = iClientMedsItem.ClientMedsId;
                sqlCommand.Parameters["@prod_id"].Value = iClientMedsItem.Medication.Id;
                sqlCommand.Parameters["@typ"].Value = (short)iClientMedsItem.PrescriptionType;
                sqlCommand.Parameters["@route"].Value = (short)iClientMedsItem.Route;
                sqlCommand.Parameters["@strength"].Value = iClientMedsItem.Strength.Id;
                sqlCommand.Parameters["@qua"].Value = iClientMedsItem.Quantity;
                sqlCommand.Parameters["@freq"].Value = (short)iClientMedsItem.Frequency;
                sqlCommand.Parameters["@how"].Value = (short)iClientMedsItem.When;
                sqlCommand.Parameters["@note"].Value = iClientMedsItem.Note;
                sqlCommand.Parameters["@sug_phar_id"].Value = iClientMedsItem.SuggestedPharmacy.Id;
                sqlCommand.Parameters["@user_id"].Value = iUserId;
                sqlCommand.Parameters["@client_id"].Value = iClientId;

                sqlCommand.Parameters.Add("@id", SqlDbType.Int);
                sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                // The item's current Id goes in, and the value the procedure writes back becomes
                // the item's Id.
                sqlCommand.Parameters["@id"].Value = iClientMedsItem.Id;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    // Only Id is refreshed from the database. All other fields of the returned
                    // item are the caller's own values.
                    iClientMedsItem.Id = (int)sqlCommand.Parameters["@id"].Value;
                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("ClientMedDAO.SaveItem", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return iClientMedsItem;
        }

        /// <summary>
        /// Runs the item procedure inside the caller's transaction. It never opens, closes, commits
        /// or rolls back anything; it only disposes its command, and committing or undoing the work
        /// is left to Save.
        /// </summary>
        private static ClientMedsItem ItemSave(ClientMedsItem iClientMedsItem, int iClientId, int iUserId, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            // Both the connection and the transaction must be passed. A command created without
            // the transaction would be rejected while Save's transaction is pending.
            SqlCommand sqlCommand = new SqlCommand("ClientMedItemSave", iConn, iTrx);
            sqlCommand.CommandType = CommandType.StoredProcedure;

            err = null;

            sqlCommand.Parameters.Add("@cMed_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@prod_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@typ", SqlDbType.Int);
            sqlCommand.Parameters.Add("@route", SqlDbType.Int);
            sqlCommand.Parameters.Add("@strength", SqlDbType.Int);
            sqlCommand.Parameters.Add("@qua", SqlDbType.Int);
            sqlCommand.Parameters.Add("@freq", SqlDbType.Int);
            sqlCommand.Parameters.Add("@how", SqlDbType.Int);
            sqlCommand.Parameters.Add("@note", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@sug_phar_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@client_id", SqlDbType.Int);

            sqlCommand.Parameters["@cMed_id"].Value = iClientMedsItem.ClientMedsId;
            sqlCommand.Parameters["@prod_id"].Value = iClientMedsItem.Medication.Id;
            sqlCommand.Parameters["@typ"].Value = (short)iClientMedsItem.PrescriptionType;
            sqlCommand.Parameters["@route"].Value = (short)iClientMedsItem.Route;
            sqlCommand.Parameters["@strength"].Value = iClientMedsItem.Strength.Id;
            sqlCommand.Parameters["@qua"].Value = iClientMedsItem.Quantity;
            sqlCommand.Parameters["@freq"].Value = (short)iClientMedsItem.Frequency;
            sqlCommand.Parameters["@how"].Value = (short)iClientMedsItem.When;
            sqlCommand.Parameters["@note"].Value = iClientMedsItem.Note;
            sqlCommand.Parameters["@sug_phar_id"].Value = iClientMedsItem.SuggestedPharmacy.Id;
            sqlCommand.Parameters["@user_id"].Value = iUserId;
            sqlCommand.Parameters["@client_id"].Value = iClientId;

            sqlCommand.Parameters.Add("@id", SqlDbType.Int);
            sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            sqlCommand.Parameters["@id"].Value = iClientMedsItem.Id;

            try
            {
                sqlCommand.ExecuteNonQuery();
                iClientMedsItem.Id = (int)sqlCommand.Parameters["@id"].Value;
            }
            catch (Exception ex)
            {
                // The exception is handed back through err instead of being rethrown, so Save's
                // loop can stop and roll back the transaction.
                err = ex;
                LogDAO.Write("ClientMedDAO.SaveItem", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
            }

            return iClientMedsItem;
        }

        /// <summary>
        /// Loads every item of one header in id order and adds each item's total taken quantity.
        /// For example, history rows for item 7 with taken values 2 and 3 give taken 5, and an item
        /// with no history gets NULL from the LEFT JOIN.
        /// </summary>
        private static List<ClientMedsItem> ItemsGet(int iClientMedsId, bool iGetDispenseHistory, out Exception err)
        {
            err = null;

            var cMedItems = new List<ClientMedsItem>();

            // The subquery sums taken per item first, so joining it keeps exactly one row per item
            // instead of one per history row.
            string sql = "SELECT a.*, b.taken FROM cClientMedItems AS a" +
                " LEFT OUTER JOIN" +
                "  (SELECT meditem_id, SUM(taken) AS taken FROM cClientMedItemHists GROUP BY meditem_id) AS b" +
                " ON a.id = b.meditem_id" +
                "  WHERE a.cMed_id = @cMed_id" +
                " ORDER BY a.id ASC";

            SqlConnection sqlConnect = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand(sql, sqlConnect);
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Parameters.AddWithValue("@cMed_id", iClientMedsId);
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        var cMedItem = new ClientMedsItem(sqlDataReader);
                        
                        // The row supplies only the product and strength ids. These calls replace
                        // those objects with what MedProductDAO returns for each id, costing two
                        // lookups per item, and each call overwrites err.
                        cMedItem.Medication = MedProductDAO.MedProductGetById(cMedItem.Medication.Id, out err);
                        cMedItem.Strength = MedProductDAO.MedProdStrengthGetById(cMedItem.Strength.Id, out err);

                        if (iGetDispenseHistory)
                        {
                            // History is read with a further query per item, so asking for history
                            // adds one more round trip for each item.
                            cMedItem.DispenseHistory = ItemHistsGet(cMedItem.Id, out err);
                        }

                        cMedItems.Add(cMedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("ClientMedDAO.Get", "BLUE", ex, EventLogEntryType.Error, true);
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

                if (sqlConnect != null)
                {
                    sqlConnect.Close();
                    sqlConnect.Dispose();
                }
            }

            return cMedItems;
        }

        /// <summary>
        /// Reads a single item by its own id, with the same taken total and product lookups as
        /// ItemsGet. It returns a new, empty item when nothing matches.
        /// </summary>
        public static ClientMedsItem ItemGetById(int iClientMedsItemId, bool iGetDispenseHistory, out Exception err)
        {
            err = null;

            var cMedItem = new ClientMedsItem();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // Two arguments travel in o, the item id and the history flag, for example
                // o='55,0'.
                string send = "<r C='cmi.gbi' o='" + iClientMedsItemId + "," + (iGetDispenseHistory ? 1 : 0) + "' />";
                string value = VSocketRef.SocketSend(send, ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(value);

                    cMedItem = new ClientMedsItem(value, XmlStringTypes.CLASS);
                }
            }
            else
            {
                string sql = "SELECT a.*, b.taken FROM cClientMedItems AS a" +
                    " LEFT OUTER JOIN" +
                    "  (SELECT meditem_id, SUM(taken) AS taken FROM cClientMedItemHists GROUP BY meditem_id) AS b" +
                    " ON a.id = b.meditem_id" +
                    "  WHERE a.id = @id";

                SqlConnection sqlConnect = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand(sql, sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsItemId);
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    // When no row matches, cMedItem stays the empty item created above and err
                    // stays null.
                    if (sqlDataReader.HasRows)
                    {
                        sqlDataReader.Read();
                        cMedItem = new ClientMedsItem(sqlDataReader);

                        cMedItem.Medication = MedProductDAO.MedProductGetById(cMedItem.Medication.Id, out err);
                        cMedItem.Strength = MedProductDAO.MedProdStrengthGetById(cMedItem.Strength.Id, out err);

                        if (iGetDispenseHistory)
                        {
                            cMedItem.DispenseHistory = ItemHistsGet(cMedItem.Id, out err);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Like GetById, this path returns the error without a LogDAO entry.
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

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return cMedItem;
        }

        /// <summary>
        /// Deletes one item, but only through its own header. Locally the method returns true
        /// whenever the DELETE runs without throwing, even if no row matched.
        /// </summary>
        public static bool ItemDelete(int iClientMedsId, int iClientMedsItemId, out Exception err)
        {
            err = null;
            bool retVal = false;

            // A negative header id returns false at once, without a server call or a query, and
            // with err left null.
            if (iClientMedsId < 0) return retVal;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                var send = "<r C='cmi.d' o='" + iClientMedsId + "," + iClientMedsItemId + "' />";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    retVal = value == "1";
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                // Requiring both ids means an item id paired with the wrong header deletes
                // nothing.
                SqlCommand sqlCommand = new SqlCommand("DELETE FROM cClientMedItems WHERE id = @id AND cMed_id = @cMed_id", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsItemId);
                sqlCommand.Parameters.AddWithValue("@cMed_id", iClientMedsId);

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return retVal;
        }
        #endregion

        #region ItemHist

        /// <summary>
        /// Writes one dispense-history row through ClientMedItemHistSave and returns it with Id
        /// filled in. The lock flag travels as 1 or 0, and Pharmacy must be non-null because its Id
        /// is read.
        /// </summary>
        public static ClientMedsItemHist ItemHistLock(ClientMedsItemHist iClientMedsItemHist, int iClientId, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // As in ItemSave, o is empty and the body holds the history XML followed by
                // ",clientId".
                string send = "<r C='cmih.s' o=''>" + iClientMedsItemHist.ToXmlString() + "," + iClientId + "</r>";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    iClientMedsItemHist = new ClientMedsItemHist(value, XmlStringTypes.CLASS);
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientMedItemHistSave", sqlConnect);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@meditem_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@isLock", SqlDbType.Bit);
                sqlCommand.Parameters.Add("@phar_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@taken", SqlDbType.Int);
                sqlCommand.Parameters.Add("@note", SqlDbType.NVarChar);
                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int);

                sqlCommand.Parameters["@meditem_id"].Value = iClientMedsItemHist.ClientMedsItemId;
                sqlCommand.Parameters["@isLock"].Value = (iClientMedsItemHist.IsLock ? 1 : 0);
                sqlCommand.Parameters["@phar_id"].Value = iClientMedsItemHist.Pharmacy.Id;
                sqlCommand.Parameters["@taken"].Value = iClientMedsItemHist.Taken;
                sqlCommand.Parameters["@note"].Value = iClientMedsItemHist.Note;
                sqlCommand.Parameters["@client_id"].Value = iClientId;

                sqlCommand.Parameters.Add("@id", SqlDbType.Int);
                sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                // As in the other save methods, the row's current Id goes in and the procedure's
                // value comes back through @id.
                sqlCommand.Parameters["@id"].Value = iClientMedsItemHist.Id;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    iClientMedsItemHist.Id = (int)sqlCommand.Parameters["@id"].Value;
                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("ClientMedDAO.SaveItem", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return iClientMedsItemHist;
        }

        /// <summary>
        /// Stamps the dispense time on one locked history row, then records a dispense entry in the
        /// client's history. A negative history id returns false without doing anything.
        /// </summary>
        public static bool ItemHistDispense(int iClientMedsItemHistId, int iClientMedsItemId, int iClientId, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (iClientMedsItemHistId < 0) return retVal;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // Three arguments travel in o: the history id, the item id and the client id.
                var send = "<r C='cmih.d' o='" + iClientMedsItemHistId + "," + iClientMedsItemId + "," + iClientId + "' />";
                string value = VSocketRef.SocketSend(send.ToString(), ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    retVal = value == "1";
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                // GETDATE() takes the database server's clock. Only a row that matches both ids
                // and has isLock = 1 is stamped, so an unlocked row is left unchanged while the
                // method still goes on.
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientMedItemHists SET disptime = GETDATE() WHERE id = @id AND meditem_id = @meditem_id AND isLock = 1", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsItemHistId);
                sqlCommand.Parameters.AddWithValue("@meditem_id", iClientMedsItemId);

                try
                {
                    sqlCommand.ExecuteNonQuery();

                    // The history entry is written after the UPDATE on a separate call, outside
                    // any transaction. If HistoryItemAdd fails, err is set but retVal still
                    // becomes true.
                    var hiD = new BLUE.Abstract.Generic.HistoryItem(iClientId, (int)ThingTypes.APPLICATION, ActionTypes.DisptenseMeds);
                    hiD.RefPrimaryObject = new ClientMedsItemHist();
                    hiD.RefPrimaryObject.Id = iClientId;

                    Generic.ClientDAO.HistoryItemAdd(hiD, out err);

                    retVal = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Local-only helper that returns every history row of one item in id order. It is used by
        /// ItemsGet and ItemGetById when history is requested.
        /// </summary>
        private static List<ClientMedsItemHist> ItemHistsGet(int iClientMedsItemId, out Exception err)
        {
            err = null;

            var objs = new List<ClientMedsItemHist>();

            SqlConnection sqlConnect = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("SELECT * FROM cClientMedItemHists WHERE meditem_id = @meditem_id ORDER BY id ASC", sqlConnect);
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Parameters.AddWithValue("@meditem_id", iClientMedsItemId);
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        var obj = new ClientMedsItemHist(sqlDataReader);
                        objs.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                // Rows read before a failure stay in the returned list, and the error is both
                // logged and returned.
                LogDAO.Write("ClientMedDAO.Get", "BLUE", ex, EventLogEntryType.Error, true);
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

                if (sqlConnect != null)
                {
                    sqlConnect.Close();
                    sqlConnect.Dispose();
                }
            }

            return objs;
        }

        /// <summary>
        /// Reads one history row by id. It returns a new, empty ClientMedsItemHist when the id is
        /// not found.
        /// </summary>
        public static ClientMedsItemHist ItemHistGetById(int iClientMedsItemHistId, out Exception err)
        {
            err = null;

            var obj = new ClientMedsItemHist();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                //socket
                SocketException socketException = null;

                // Only the history id travels in o, for example o='71'.
                string send = "<r C='cmih.gbi' o='" + iClientMedsItemHistId + "' />";
                string value = VSocketRef.SocketSend(send, ref err, ref socketException);
                if (socketException == null && err == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(value);

                    obj = new ClientMedsItemHist(value, XmlStringTypes.CLASS);
                }
            }
            else
            {
                SqlConnection sqlConnect = ConnectionManager.SqlConnect();

                SqlCommand sqlCommand = new SqlCommand("SELECT a.* FROM cClientMedItemHists a " +
                    " WHERE a.id = @id", sqlConnect);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.AddWithValue("@id", iClientMedsItemHistId);
                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        // Only the first row is read. The row is mapped as it stands, with no
                        // product or pharmacy lookups.
                        sqlDataReader.Read();
                        obj = new ClientMedsItemHist(sqlDataReader);
                    }
                }
                catch (Exception ex)
                {
                    // The error is returned without a log entry, and obj stays the empty history
                    // object.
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

                    if (sqlConnect != null)
                    {
                        sqlConnect.Close();
                        sqlConnect.Dispose();
                    }
                }
            }

            return obj;
        }

        #endregion
    }
}
