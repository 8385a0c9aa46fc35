/*
 * Saves and loads anesthetic records with their item rows, and changes the status of a record or
 * of one item. Each public method picks one of two paths. When AppSettings marks the process as a
 * networked client, the method packs its arguments into a small XML request, sends it through
 * VSocket and parses the string reply. Otherwise it calls SQL Server directly on a connection from
 * ConnectionManager. Saving writes the header and then every item inside one transaction, and
 * loading reads the header and then its items with their two products. Failures come back through
 * the out Exception rather than being thrown, and the return value falls back to the input object,
 * an empty object or false.
 */
using System;
using System.Collections.Generic;
using BLUE.Abstract.Briefcase;
using System.Data.SqlClient;
using System.Data;
using BLUE.Global.DAO;
using System.Net.Sockets;
using BLUE.Global.Abstract;

namespace BLUE.DB.Briefcase
{
    public class AnestheticsDAO
    {
        /// <summary>
        /// Returns the record with its Id taken from the database, or a new object parsed from the
        /// server reply on the client path. The header is saved first because each item needs the
        /// header's id as its AnestheticId. If an item save fails, everything is rolled back and Id
        /// is set to -1.
        /// </summary>
        public static BLUE.Abstract.Briefcase.Anesthetics AnestheticsSave(BLUE.Abstract.Briefcase.Anesthetics iAnesthetics, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;
                // The whole object is serialized into the request body. The reply is parsed back
                // into an Anesthetics, so ids assigned on the server reach the client.
                string indata = "<r C='an.s' o=''>" + iAnesthetics.ToXmlString() + "</r>";
                string respStr = VSocket.VSocketRef.SocketSend(indata, out err, out socketException);

                // On a transport or server error, the input object is returned as it was and err
                // carries the failure.
                if (socketException == null && err == null)
                {
                    iAnesthetics = new Anesthetics(respStr, XmlStringTypes.Normal);
                }
            }
            else
            {
                SqlConnection conn;
                SqlTransaction trx;
                SqlCommand cmd;

                conn = ConnectionManager.SqlConnect();
                // The same connection and transaction are handed to AnestheticItemSave, so the
                // header and every item are committed or rolled back as one unit.
                trx = conn.BeginTransaction();
                cmd = new SqlCommand("aAnestheticSave", conn, trx);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@client_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@objData", SqlDbType.NText);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters["@client_id"].Value = iAnesthetics.ClientId;
                cmd.Parameters["@user_id"].Value = iAnesthetics.UserId;
                cmd.Parameters["@org_id"].Value = iAnesthetics.OrgId;
                cmd.Parameters["@objData"].Value = iAnesthetics.ObjData;
                cmd.Parameters["@status"].Value = iAnesthetics.Status;

                // @id is InputOutput. The current Id goes in, and whatever the procedure leaves in
                // the parameter is copied back to iAnesthetics.Id after execution.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iAnesthetics.Id;

                try
                {
                    cmd.ExecuteNonQuery();

                    iAnesthetics.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

                    // Each item is stamped with the header id before it is saved. For example, a
                    // header saved as id 57 gives every item AnestheticId 57. The loop stops at
                    // the first item that reports an error, so later items are not attempted.
                    for (int i = 0; i < iAnesthetics.AnestheticItems.Count; i++)
                    {
                        iAnesthetics.AnestheticItems[i].AnestheticId = iAnesthetics.Id;
                        iAnesthetics.AnestheticItems[i] = AnestheticItemSave(iAnesthetics.AnestheticItems[i], conn, trx, out err);
                        if (err != null) break;
                    }

                    // The commit happens only when every item saved without error. Otherwise the
                    // rollback also undoes the header row, and Id is set to -1.
                    if (err == null)
                        trx.Commit();
                    else
                    {
                        trx.Rollback();
                        iAnesthetics.Id = -1;
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the header procedure, or anything thrown inside the loop,
                    // rolls back the transaction. In that case Id keeps whatever value it had
                    // reached.
                    trx.Rollback();
                    err = ex;
                }
                finally
                {
                    // This cleanup runs on every path, after the commit or rollback, so the
                    // connection opened above is always closed here.
                    if (cmd != null) cmd.Dispose();
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return iAnesthetics;
        }

        /// <summary>
        /// Returns an empty Anesthetics, not null, when no row matches or an error occurs. A match
        /// needs both the id and the org id, so a record belonging to another organization is not
        /// returned.
        /// </summary>
        public static BLUE.Abstract.Briefcase.Anesthetics AnestheticsGetById(int iAnestheticsId, int iOrgId, out Exception err)
        {
            err = null;
            BLUE.Abstract.Briefcase.Anesthetics ret = new Anesthetics();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;
                // Both ids travel as a comma-separated list in the o attribute. For example, id 12
                // and org 3 become o='12,3'.
                string indata = "<r C='an.gbi' o='" + iAnestheticsId.ToString() + "," + iOrgId.ToString() + "' />";
                string respStr = VSocket.VSocketRef.SocketSend(indata, out err, out socketException);

                if (socketException == null && err == null)
                {
                    ret = new Anesthetics(respStr, XmlStringTypes.Normal);
                }
            }
            else
            {
                SqlConnection conn;
                SqlCommand cmd;

                conn = ConnectionManager.SqlConnect();
                // The user_name column packs the title id, first name and last name separated by
                // '|', for example "2|First|Last". Because of the INNER JOIN, a record whose
                // user_id has no Users row is not found.
                string sql = @"SELECT a.*, 
                                                CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName AS user_name
                                        FROM aAnesthetics a
                                        INNER JOIN Users c on a.user_id = c.id
                                        WHERE a.id = @id AND a.org_id = @org_id";


                cmd = new SqlCommand(sql, conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = iAnestheticsId;
                cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        // Only the first row is read, even if the reader holds more.
                        dr.Read();

                        ret = new Anesthetics(dr);
                        // Items are loaded over a separate connection by AnestheticItemsGet. The
                        // err it returns replaces the one set here.
                        ret.AnestheticItems = AnestheticItemsGet(ret.Id, out err);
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// On the direct path this returns true whenever the UPDATE runs without an exception, even
        /// if no row has that id. On the client path it returns true only when the server replies
        /// exactly "1".
        /// </summary>
        public static bool AnestheticsUpdateStatus(int iAnestheticsId, StatusType iStatus, out Exception err)
        {
            err = null;

            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;
                // The status is sent as its short numeric value. For example, id 12 with status
                // value 2 becomes o='12,2'.
                string indata = "<r C='an.cs' o='" + iAnestheticsId.ToString() + "," + (short)iStatus + "' />";
                string respStr = VSocket.VSocketRef.SocketSend(indata.ToString(), out err, out socketException);

                if (socketException == null && err == null)
                {
                    ret = (respStr == "1" ? true : false);
                }
            }
            else
            {
                SqlConnection conn;
                SqlCommand cmd;

                conn = ConnectionManager.SqlConnect();
                string sql = @"UPDATE aAnesthetics SET status = @status" + 
                                  " WHERE id = @id";
                cmd = new SqlCommand(sql, conn);
                cmd.CommandType = CommandType.Text;
                // The status is written as SmallInt, using the same short cast as the client
                // request above.
                cmd.Parameters.Add("@status", SqlDbType.SmallInt).Value = (short)iStatus;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = iAnestheticsId;

                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs on the caller's open connection and transaction and closes neither. The caller owns
        /// them and decides whether to commit or roll back. Exceptions are caught into err so the
        /// caller's loop can stop. On success the item is returned with its Id from the procedure.
        /// </summary>
        private static AnestheticItem AnestheticItemSave(AnestheticItem iAnestheticItem, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            SqlCommand cmd = new SqlCommand("aAnestheticItemSave", iConn, iTrx);
            cmd.CommandType = CommandType.StoredProcedure;
            err = null;

            cmd.Parameters.Add("@anesthetic_id", SqlDbType.Int);
            cmd.Parameters.Add("@prod_id", SqlDbType.Int);
            cmd.Parameters.Add("@applied_to", SqlDbType.Int);
            cmd.Parameters.Add("@objData", SqlDbType.NText);
            cmd.Parameters.Add("@carpules", SqlDbType.Float);
            cmd.Parameters.Add("@status", SqlDbType.Int);
            cmd.Parameters.Add("@prod2_id", SqlDbType.Int); 
            cmd.Parameters["@anesthetic_id"].Value = iAnestheticItem.AnestheticId;
            // Product1 and Product2 must not be null, because their Id is read here. Only the
            // product ids are stored with the item.
            cmd.Parameters["@prod_id"].Value = iAnestheticItem.Product1.Id;
            cmd.Parameters["@applied_to"].Value = iAnestheticItem.AppliedTo;
            cmd.Parameters["@objData"].Value = iAnestheticItem.ObjData;
            cmd.Parameters["@carpules"].Value = iAnestheticItem.Carpules;
            cmd.Parameters["@status"].Value = iAnestheticItem.Status;
            cmd.Parameters["@prod2_id"].Value = iAnestheticItem.Product2.Id;

            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iAnestheticItem.Id;

            try
            {
                cmd.ExecuteNonQuery();

                iAnestheticItem.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }
            return iAnestheticItem;
        }

        /// <summary>
        /// Opens its own connection and reads the items of one header ordered by id. Each item's
        /// two product objects are replaced with ones loaded through MedProductDAO. The method
        /// returns an empty list when there are no rows or when the query fails.
        /// </summary>
        private static List<AnestheticItem> AnestheticItemsGet(int iAnestheticId, out Exception err)
        {
            err = null;
            List<AnestheticItem> ret = new List<AnestheticItem>();

            SqlConnection conn;
            SqlCommand cmd;

            conn = ConnectionManager.SqlConnect();
            cmd = new SqlCommand(@"SELECT a.* 
                                        FROM aAnestheticItems a
                                        WHERE a.anesthetic_id = @anesthetic_id
                                        ORDER BY a.id", conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@anesthetic_id", SqlDbType.Int).Value = iAnestheticId;

            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        AnestheticItem item = new AnestheticItem(dr);
                        // The product objects built from the row supply the ids for these lookups.
                        // Every lookup writes err, so after the loop err holds the result of the
                        // last lookup unless the catch below sets it.
                        item.Product1 = MedProductDAO.MedProductGetById(item.Product1.Id, out err);
                        item.Product2 = MedProductDAO.MedProductGetById(item.Product2.Id, out err);

                        ret.Add(item);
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
                if (cmd != null) cmd.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Both the item id and the header id must match. An item id paired with the wrong header
        /// therefore updates nothing, yet the direct path still returns true.
        /// </summary>
        public static bool AnestheticItemUpdateStatus(int iAnestheticsId, int iAnestheticItemId, StatusType iStatus, out Exception err)
        {
            err = null;

            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketException = null;
                // For example, header 12, item 40 and status 2 give o='12,40,2'.
                string indata = "<r C='ai.cs' o='" + iAnestheticsId.ToString() + "," + iAnestheticItemId.ToString() + "," + (short)iStatus + "' />";
                string respStr = VSocket.VSocketRef.SocketSend(indata.ToString(), out err, out socketException);

                if (socketException == null && err == null)
                {
                    ret = (respStr == "1" ? true : false);
                }
            }
            else
            {
                SqlConnection conn;
                SqlCommand cmd;

                conn = ConnectionManager.SqlConnect();
                string sql = @"UPDATE aAnestheticItems SET status = @status" + 
                                  " WHERE id = @id AND anesthetic_id = @anesthetic_id";
                cmd = new SqlCommand(sql, conn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@status", SqlDbType.SmallInt).Value = (short)iStatus;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = iAnestheticItemId;
                cmd.Parameters.Add("@anesthetic_id", SqlDbType.Int).Value = iAnestheticsId;

                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }
    }
}
