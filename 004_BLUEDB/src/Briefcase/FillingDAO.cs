/*
 * Saves and loads fillings together with their filling items, and updates the status of either.
 * Every public method first checks whether the application is a networked client. If so, it wraps
 * its arguments in a small XML request, sends it through VSocketRef.SocketSend and rebuilds the
 * result from the reply; otherwise it works directly on the database through a connection from
 * ConnectionManager. A save writes the filling row first, then passes its id to each item and
 * saves the items on the same connection and transaction, so the filling and its items commit or
 * roll back together. Reads build each Filling from a joined row and then load its items, products
 * and services through separate queries, and database errors are caught and returned through the
 * out parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.DB.Briefcase
{
    public class FillingDAO
    {
        public static Filling FillingSave(Filling iFilling, out Exception err)
        {
            err = null;


            // The call is forwarded only when IsNetwork is true and IsServer is false; in every
            // other case it falls through to the database code below.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                // The filling's own XML becomes the body of the request element, and the o
                // attribute is left empty.
                String reqStr = "<r C='fl.s' o=''>" + iFilling.ToXmlString() + "</r>";
                String solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    // The reply is parsed as a complete filling, so any id the server assigned
                    // replaces the local one.
                    iFilling = new Filling(solStr, XmlStringTypes.Network);
                }
                return iFilling;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            // BeginTransaction is called right after SqlConnect, so the connection has to come
            // back already open. The same transaction is later handed to FillingItemSave for each
            // item.
            SqlTransaction trx = conn.BeginTransaction();


            SqlCommand cmd = new SqlCommand("aFillingSave", conn, trx);
            cmd.CommandType = CommandType.StoredProcedure;


            cmd.Parameters.Add("@client_id", SqlDbType.Int);
            cmd.Parameters.Add("@user_id", SqlDbType.Int);
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@objData", SqlDbType.NText);
            cmd.Parameters.Add("@status", SqlDbType.Int);


            cmd.Parameters["@client_id"].Value = iFilling.ClientId;
            cmd.Parameters["@user_id"].Value = iFilling.UserId;
            cmd.Parameters["@org_id"].Value = iFilling.OrgId;
            cmd.Parameters["@objData"].Value = iFilling.ObjData;
            // Status is cast to Int16 to get its numeric value before it goes into the Int
            // parameter.
            cmd.Parameters["@status"].Value = (Int16)iFilling.Status;


            // @id is InputOutput: the current Id goes in, and the procedure's value is read back
            // after execution.
            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iFilling.Id;


            try
            {
                cmd.ExecuteNonQuery();
                // The id read back here is needed before any item is saved, because each item
                // carries it as its FillingId.
                iFilling.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

                FillingItem tmpFI;

                for (int i = 0; i < iFilling.FillingItems.Count; i++)
                {
                    iFilling.FillingItems[i].FillingId = iFilling.Id;
                    // Each item is saved on the same connection and transaction. The returned item
                    // replaces the list entry so that its new id is kept.
                    tmpFI = FillingItemSave(iFilling.FillingItems[i], conn, trx, out err);
                    iFilling.FillingItems[i] = tmpFI;

                    // The loop stops at the first failing item and leaves err set. The check after
                    // the loop turns that into a rollback of the filling and of every item saved
                    // so far.
                    if (err != null)
                    {
                        break;
                    }
                }

                if (err != null)
                {
                    trx.Rollback();
                    // -1 tells the caller that the save did not go through.
                    iFilling.Id = -1;

                }
                else
                {
                    trx.Commit();
                }


            }
            catch (Exception e)
            {
                // An exception from the filling procedure or from reading @id lands here. Item
                // failures do not, because FillingItemSave catches its own exceptions and returns
                // them through err.
                trx.Rollback();
                err = e;
            }
            finally
            {
                // The connection is closed here because FillingItemSave only borrows it and leaves
                // its lifetime to this method.
                if (cmd != null)
                    cmd.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return iFilling;
        }


        /// <summary>
        /// Loads one filling by id, limited to the given org, with its items filled in. When no row
        /// matches, a new empty Filling is returned and err stays null.
        /// </summary>
        public static Filling FillingGetById(int iFillingId, int iOrgId, out Exception err)
        {
            err = null;
            Filling tmpFilling = new Filling();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                string reqStr = "<r C='fl.gbi' o='" + iFillingId.ToString() + "," + iOrgId.ToString() + "' />";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    tmpFilling = new Filling(solStr, XmlStringTypes.Network);
                }
                return tmpFilling;
            }


            SqlConnection conn = ConnectionManager.SqlConnect();
            // The joined user_name column packs title id, first name and last name into one string
            // separated by '|'. For example, title id 3 with names A and B gives 3|A|B. Because
            // this is an INNER JOIN, a filling whose user_id has no Users row is not returned.
            SqlCommand cmd = new SqlCommand("SELECT a.*, " +
                                            " CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName AS user_name"
                                        + " FROM aFillings a "
                                        + " INNER JOIN Users c on a.user_id = c.id "
                                        + " WHERE a.id = " + iFillingId.ToString()
                                        + " AND a.org_id = " + iOrgId.ToString(), conn);
            cmd.CommandType = CommandType.Text;

            SqlDataReader dr = null;

            try
            {
                dr = cmd.ExecuteReader();

                // Only the first row is used, even if the query returned more.
                if (dr.HasRows)
                {
                    dr.Read();
                    tmpFilling = new Filling(dr);
                    // FillingItemsGet opens its own connection, so the items are read while this
                    // reader is still open on the first one.
                    tmpFilling.FillingItems = FillingItemsGet(tmpFilling.Id, out err);
                }
            }
            catch (Exception e)
            {
                err = e;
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

            return tmpFilling;
        }

        /// <summary>
        /// Returns the fillings of one client in the given org, ordered by id, each with its items
        /// loaded. The list is empty when nothing matched or when the query failed; in the failure
        /// case err is set.
        /// </summary>
        public static List<Filling> FillingGet(int iClientId, int iOrgId, out Exception err)
        {
            err = null;
            List<Filling> tmpFillings = new List<Filling>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                string reqStr = "<r C='fl.g' o='" + iClientId.ToString() + "," + iOrgId.ToString() + "' />";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    XmlDocument solDoc = new XmlDocument();
                    solDoc.LoadXml(solStr);
                    // Each child of the reply's root element is one serialized filling.
                    foreach (XmlNode solNode in solDoc.DocumentElement.ChildNodes)
                    {
                        tmpFillings.Add(new Filling(solNode, XmlStringTypes.Network));
                    }
                }
                return tmpFillings;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT a.*, " +
                                            " CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName AS user_name"
                                        + " FROM aFillings a "
                                        + " INNER JOIN Users c on a.user_id = c.id "
                                        + " WHERE a.client_id = " + iClientId.ToString()
                                        + " AND a.org_id = " + iOrgId.ToString()
                                        + " ORDER BY a.id", conn);
            cmd.CommandType = CommandType.Text;

            SqlDataReader dr = null;

            try
            {
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        Filling tmpF = new Filling(dr);
                        // Items take one extra query per filling, on a second connection that is
                        // opened while this reader stays open.
                        tmpF.FillingItems = FillingItemsGet(tmpF.Id, out err);
                        tmpFillings.Add(tmpF);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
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

            return tmpFillings;
        }

        /// <summary>
        /// Sets a filling's status. On a networked client the result is true only when the server
        /// replies with exactly "1". Locally it is true whenever the UPDATE runs without an
        /// exception, including when no row has that id.
        /// </summary>
        public static bool FillingUpdateStatus(int iFillingId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                string reqStr = "<r C='fl.cs' o='" + iFillingId.ToString() + "," + ((Int16)iStatus).ToString() + "' />";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    ret = solStr == "1" ? true : false;
                }
                return ret;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE aFillings SET status = " + ((Int16)iStatus).ToString()
                                    + " WHERE id = " + iFillingId.ToString(), conn);
            cmd.CommandType = CommandType.Text;


            try
            {
                cmd.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception e)
            {
                err = e;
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

            return ret;
        }

        private static FillingItem FillingItemSave(FillingItem iFillingItem, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            SqlCommand cmd = new SqlCommand("aFillingItemSave", iConn, iTrx);
            cmd.CommandType = CommandType.StoredProcedure;


            err = null;

            cmd.Parameters.Add("@filling_id", SqlDbType.Int);
            cmd.Parameters.Add("@prod_id", SqlDbType.Int);
            cmd.Parameters.Add("@color", SqlDbType.Int);
            cmd.Parameters.Add("@tooth", SqlDbType.Int);
            cmd.Parameters.Add("@spots", SqlDbType.NVarChar);
            cmd.Parameters.Add("@status", SqlDbType.Int);
            cmd.Parameters.Add("@objData", SqlDbType.NText);
            cmd.Parameters.Add("@service_id", SqlDbType.Int);


            cmd.Parameters["@filling_id"].Value = iFillingItem.FillingId;
            cmd.Parameters["@prod_id"].Value = iFillingItem.Product.Id;
            cmd.Parameters["@color"].Value = (Int16)iFillingItem.Color;
            cmd.Parameters["@tooth"].Value = iFillingItem.ToothId;
            cmd.Parameters["@spots"].Value = iFillingItem.ToothSpotsDB;
            cmd.Parameters["@status"].Value = (Int16)iFillingItem.Status;
            cmd.Parameters["@objData"].Value = iFillingItem.ObjData;
            // An item without a service is stored with -1 in service_id.
            cmd.Parameters["@service_id"].Value = iFillingItem.Service == null ? -1 : iFillingItem.Service.ServiceCodeId;


            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iFillingItem.Id;


            try
            {
                cmd.ExecuteNonQuery();
                // If the procedure throws, this line is skipped and the item keeps the Id it came
                // in with.
                iFillingItem.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
            }
            return iFillingItem;
        }


        /// <summary>
        /// Reads all items of one filling in id order, then replaces each item's product, and its
        /// service when present, with full objects loaded by their own DAOs. So one call makes one
        /// query for the items plus one or two per item, each on connections separate from this
        /// one.
        /// </summary>
        private static List<FillingItem> FillingItemsGet(int iFillingId, out Exception err)
        {
            err = null;
            List<FillingItem> tmpFillingItems = new List<FillingItem>();

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT a.* "
                                        + " FROM aFillingItems a "
                                        + " WHERE a.filling_id = " + iFillingId.ToString()
                                        + " ORDER BY a.id", conn);
            cmd.CommandType = CommandType.Text;

            SqlDataReader dr = null;

            try
            {
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        FillingItem tmpFI = new FillingItem(dr);
                        // The Product.Id taken from the row is used to fetch the full product,
                        // which is then wrapped as a RestorativeMedProduct.
                        tmpFI.Product = new RestorativeMedProduct(MedProductDAO.MedProductGetById(tmpFI.Product.Id, out err));
                        if (tmpFI.Service != null)
                        {
                            // The service is looked up only when the row produced one, and the
                            // loaded service code replaces it.
                            tmpFI.Service = Financial.ServiceCodeDAO.ServiceCodeGetById(tmpFI.Service.ServiceCodeId, -1, -1, out err);
                        }
                        tmpFillingItems.Add(tmpFI);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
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

            return tmpFillingItems;
        }

        /// <summary>
        /// Sets one item's status. The UPDATE matches both id and filling_id, so an item id that
        /// belongs to another filling updates nothing, yet still returns true locally. On a
        /// networked client only an exact "1" reply counts as success.
        /// </summary>
        public static bool FillingItemUpdateStatus(int iFillingId, int iFillingItemId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                string reqStr = "<r C='fi.cs' o='" + iFillingId.ToString() + "," + iFillingItemId.ToString() + "," + ((Int16)iStatus).ToString() + "' />";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    ret = solStr == "1" ? true : false;
                }
                return ret;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE aFillingItems SET status = " + ((Int16)iStatus).ToString()
                                    + " WHERE id = " + iFillingItemId.ToString() + " AND filling_id = " + iFillingId.ToString(), conn);
            cmd.CommandType = CommandType.Text;


            try
            {
                cmd.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception e)
            {
                err = e;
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

            return ret;
        }
    }
}
