/*
 * Saves and loads briefcase layouts and their placeholder items, either directly in SQL Server or,
 * when AppSettings marks this process as a networked client rather than the server, by forwarding
 * the request to the server. Forwarding uses either a short XML command over VSocket or a JSON
 * argument array posted to a web API. A save writes the layout row through a stored procedure,
 * then each item and optionally its image links on the same connection and transaction, and
 * commits only if no step reported an error. Reads build Layout objects from reader rows and can
 * fill their Items; each item then loads its image links and the referenced client images on
 * separate connections. Failures are caught and handed back through the out Exception parameter
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

using Newtonsoft.Json;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract.Briefcase;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Has only static methods and holds no state. Every method opens and closes its own
    /// connection, except the two item-save helpers, which work on the connection and transaction
    /// passed in by LayoutSave.
    /// </summary>
    public class LayoutDAO
    {
        /// <summary>
        /// Plain save that neither treats the layout as a new template nor clears item ids
        /// afterwards.
        /// </summary>
        public static Layout LayoutSave(Layout iLayout, Int32 iOrgId, Boolean iSaveImages, out Exception err)
        {
            return LayoutSave(iLayout, iOrgId, iSaveImages, false, false, out err);
        }

        /// <summary>
        /// Returns the layout with its stored Id and item ids filled in. In network-client mode it
        /// returns a new object parsed from the server's reply, so callers must use the return
        /// value and not the instance they passed in.
        /// </summary>
        public static Layout LayoutSave(Layout iLayout, Int32 iOrgId, Boolean iSaveImages, Boolean iNewTemplate, Boolean iClear, out Exception err)
        {
            err = null;
            // Only a networked client that is not the server forwards the call; a standalone
            // install or the server itself goes to SQL.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The o attribute carries the org id and three flags as 0/1, in order. For
                // example, org 7 with images saved and no template or clear flag gives
                // o='7,1,0,0'. The serialized layout is the element body.
                string iX = "<r C='l.ls' o='" + iOrgId.ToString() + "," + Convert.ToInt32(iSaveImages).ToString() + "," +
                    Convert.ToInt32(iNewTemplate).ToString() + "," + Convert.ToInt32(iClear).ToString() + "'>" + iLayout.ToXmlString() + "</r>";

                SocketException SockErr = null;
                // SocketSend reports transport and remote failures through the two ref parameters;
                // both must be null before the reply is parsed.
                string xRet = VSocket.VSocketRef.SocketSend(iX, ref err, ref SockErr);
                if (SockErr == null && err == null)
                {
                    iLayout = new Layout(xRet, XmlStringTypes.DBP);
                }
                else
                {
                    // On failure the caller gets null rather than its original layout, so both the
                    // return value and err need checking.
                    iLayout = null;
                }
            }
            else
            {
                // BeginTransaction on the next line needs an open connection, so SqlConnect must
                // return one already opened.
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlTransaction trx = conn.BeginTransaction();
                // The layout command and every item and image command share this connection and
                // transaction, so the whole save commits or rolls back as one unit.
                SqlCommand cmd = new SqlCommand("LayoutSave2", conn, trx);

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@name", SqlDbType.NVarChar);
                cmd.Parameters.Add("@client_id", SqlDbType.Int);
                cmd.Parameters.Add("@isTemplate", SqlDbType.Bit);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@visibleToAll", SqlDbType.Bit);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@gridSize", SqlDbType.Int);
                cmd.Parameters.Add("@filename", SqlDbType.NVarChar);

                cmd.Parameters["@name"].Value = iLayout.Name;
                // Templates are stored with a NULL client_id, which is what LayoutsGetByClientId
                // matches when it is asked for templates with a negative client id.
                if (iLayout.IsTemplate)
                {
                    cmd.Parameters["@client_id"].Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters["@client_id"].Value = iLayout.ClientId;
                }
                cmd.Parameters["@isTemplate"].Value = iLayout.IsTemplate;
                cmd.Parameters["@user_id"].Value = iLayout.UserId;
                cmd.Parameters["@visibleToAll"].Value = iLayout.VisibleToAll;
                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@gridSize"].Value = iLayout.GridSize;
                cmd.Parameters["@filename"].Value = iLayout.Filename;
                
                // @id goes in as the current Id (-1 for a layout marked new) and is read back
                // after execution as whatever id the procedure leaves in it.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iLayout.Id;

                try
                {
                    cmd.ExecuteNonQuery();
                    // Must be read only after ExecuteNonQuery. The loop below stamps this id into
                    // each item's LayoutId before saving it.
                    iLayout.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
                    
                    // Items are saved in list order, and the loop stops at the first item whose
                    // save sets err.
                    for (int i = 0; i < iLayout.Items.Count; i++)
                    {
                        iLayout.Items[i].LayoutId = iLayout.Id;

                        if (iNewTemplate)
                        {
                            iLayout.Items[i].Id = -1;
                        }
                        iLayout.Items[i].Id = -1;
                        // LayoutItemSave returns the same item with the Id from the placeholder
                        // procedure, and the result is written back into the same list slot.
                        iLayout.Items[i] = LayoutItemSave(iLayout.Items[i], iSaveImages, conn, trx, out err);
                        if (err != null) { break; }

                        // With iClear set, the returned layout keeps its saved layout id, but each
                        // saved item's Id is reset to -1 in memory after it has been written.
                        if (iClear)
                        {
                            iLayout.Items[i].Id = -1;
                        }
                    }
                    // Any item or image error rolls back the layout row too. Id is set to -1 so
                    // the returned object no longer looks stored.
                    if (err == null)
                    { trx.Commit(); }
                    else
                    { trx.Rollback(); iLayout.Id = -1; }
                }
                catch (Exception ex)
                {
                    // A failure in the layout procedure or the item loop ends up here. The
                    // returned layout keeps whatever Id it held when the failure occurred.
                    err = ex;
                }
                finally
                { if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            }

            return iLayout;
        }

        /// <summary>
        /// Forces the layout into template form and saves it without image links. With iNewTemplate
        /// set, the layout is sent with Id -1 instead of its current id.
        /// </summary>
        public static Layout LayoutSaveTemplate(Layout iLayout, Int32 iOrgId, Boolean iNewTemplate, Boolean iClear, out Exception err)
        {
            if (iNewTemplate)
            {
                iLayout.Id = -1;
            }

            iLayout.IsTemplate = true;
            // LayoutSave sends NULL as client_id for any template, whatever this value is.
            iLayout.ClientId = -1;

            iLayout = LayoutSave(iLayout, iOrgId, false, iNewTemplate, iClear, out err);

            return iLayout;
        }

        /// <summary>
        /// Same lookup without clearing ids when the layout is a template.
        /// </summary>
        public static Layout LayoutGetById(Int32 iLayoutid, Int32 iOrgId, Int32 iUserId, Boolean iGetItems, out Exception err)
        {
            return LayoutGetById(iLayoutid, iOrgId, iUserId, iGetItems, false, out err);
        }

        /// <summary>
        /// Returns an empty new Layout, not null, when no visible row matches, when the query
        /// fails, or when the remote call fails. Check err or the Id to tell these cases apart.
        /// </summary>
        public static Layout LayoutGetById(Int32 iLayoutId, Int32 iOrgId, Int32 iUserId, Boolean iGetItems, Boolean iClearIfTemplate, out Exception err)
        {
            err = null;
            Layout iLayout = new Layout();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder iX = new StringBuilder();
                // The o attribute is id, org, user, getItems and clear. For example, layout 12 for
                // org 3 and user 5 with items and no clear gives o='12,3,5,1,0'.
                iX.Append("<r C='l.lgbi' o='" + iLayoutId.ToString() + "," + iOrgId.ToString() + "," + iUserId.ToString() + ",");
                iX.Append(Convert.ToInt32(iGetItems).ToString() + "," + Convert.ToInt32(iClearIfTemplate).ToString() + "' />");

                SocketException SockErr = null;
                string xRet = VSocket.VSocketRef.SocketSend(iX.ToString(), ref err, ref SockErr);
                iX = null;
                if (SockErr == null && err == null)
                {
                    iLayout = new Layout(xRet, XmlStringTypes.DBP);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The visibility rule repeated in the reads: a row is returned if its org_id is 0
                // or the caller's org, and it is visibleToAll or owned by user 2 or the caller.
                // With org 3 and user 5, a private row of org 0 owned by user 5 matches, but one
                // owned by user 6 does not.
                SqlCommand cmd = new SqlCommand("SELECT * FROM iLayouts WHERE id = " + iLayoutId.ToString() +
                    " AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + "))", conn);
                cmd.CommandType = CommandType.Text;
                err = null;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        // Only the first matching row is read.
                        reader.Read();
                        iLayout = new Layout(reader);
                        if (iGetItems)
                        {
                            // Items are fetched on separate connections while this reader is still
                            // open.
                            iLayout.Items = LayoutItemsGetByLayoutId(iLayout.Id, out err);
                        }
                        // When a template is loaded with clearing requested, its layout and item
                        // ids become -1, so passing it to LayoutSave afterwards sends -1 as @id
                        // for the layout and each item.
                        if (iLayout.IsTemplate & iClearIfTemplate)
                        {
                            iLayout.Id = -1;
                            foreach (LayoutItem item in iLayout.Items)
                            {
                                item.Id = -1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                { if (reader != null) { reader.Close(); reader.Dispose(); } if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            }
            return iLayout;
        }

        /// <summary>
        /// A client id of -1 routes to the query that selects templates, those rows whose client_id
        /// is NULL.
        /// </summary>
        public static List<Layout> LayoutsGetTemplates(Int32 iOrgId, Int32 iUserId, Boolean iGetItems, StatusType iStatus, out Exception err)
        {
            return LayoutsGetByClientId(-1, iOrgId, iUserId, iGetItems, iStatus, out err);
        }

        /// <summary>
        /// Template lookup with no status filter, through the StatusType.All overload.
        /// </summary>
        public static List<Layout> LayoutsGetTemplates(Int32 iOrgId, Int32 iUserId, Boolean iGetItems, out Exception err)
        {
            return LayoutsGetByClientId(-1, iOrgId, iUserId, iGetItems, out err);
        }

        /// <summary>
        /// Defaults the status filter to StatusType.All.
        /// </summary>
        public static List<Layout> LayoutsGetByClientId(Int32 iClientId, Int32 iOrgId, Int32 iUserId, Boolean iGetItems, out Exception err)
        {
            return LayoutsGetByClientId(iClientId, iOrgId, iUserId, iGetItems, StatusType.All, out err);
        }

        public static List<Layout> LayoutsGetByClientId(Int32 iClientId, Int32 iOrgId, Int32 iUserId, Boolean iGetItems, StatusType iStatus, out Exception iErr)
        {
            // Packs the arguments into an object array, so the same array shape serves the local
            // query and the JSON body sent to the web API.
            return LayoutsGetByClientId(new object[] { iClientId, iOrgId, iUserId, iGetItems, iStatus }, out iErr);
        }

        /// <summary>
        /// Expects iArgs in the order client id, org id, user id, getItems, status. A remote
        /// failure or a blank reply leaves the result an empty list, not null.
        /// </summary>
        public static List<Layout> LayoutsGetByClientId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Layout> iList = new List<Layout>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string retVal = JsonConvert.SerializeObject(iArgs);
                retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("LayoutsGetByClientId"), retVal, MethodType.Post, out iErr);
                if (iErr == null && string.IsNullOrWhiteSpace(retVal) == false)
                {
                    iList = JsonConvert.DeserializeObject<List<Layout>>(retVal);
                }
            }
            else
            {
                Int32 iClientId = Convert.ToInt32(iArgs[0]);
                Int32 iOrgId = Convert.ToInt32(iArgs[1]);
                Int32 iUserId = Convert.ToInt32(iArgs[2]);
                Boolean iGetItems = Convert.ToBoolean(iArgs[3]);
                // Convert.ToInt16 accepts the boxed enum passed in locally as well as a plain
                // number such as one deserialized from JSON.
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[4]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                string iQuery;
                // A negative client id means templates. Any other id returns that client's layouts
                // plus those of directly linked clients.
                if (iClientId < 0)
                {
                    // The status test is written so that -1 disables it. Status -1 produces (-1 =
                    // -1 OR ...), which is true for every row, while status 2 produces (2 = -1 OR
                    // status = 2).
                    iQuery = "SELECT * FROM iLayouts WHERE client_id is NULL AND (org_id = 0 OR org_id = " + iOrgId.ToString() +
                        ") AND (" + ((Int16)iStatus).ToString() + " = -1 OR status = " + ((Int16)iStatus).ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + ")) Order By id";
                }
                else
                {
                    // xClients is the given client plus every client linked to it in cClientLinks
                    // in either direction, one hop deep. For client 10 with links 4→10 and 10→7 it
                    // yields {10, 4, 7}; UNION drops duplicates.
                    iQuery = "WITH xClients(id) AS (SELECT " + iClientId.ToString() + " UNION SELECT id_from FROM cClientLinks WHERE id_to = " + iClientId.ToString() + " UNION SELECT id_to FROM cClientLinks WHERE id_from = " + iClientId.ToString() + ") ";
                    iQuery += "SELECT * FROM iLayouts " +
                       " WHERE client_id IN (SELECT id FROM xClients) " +
                       " AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (" + ((Int16)iStatus).ToString() + " = -1 OR status = " + ((Int16)iStatus).ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + ")) Order By id";
                }
                SqlCommand cmd = new SqlCommand(iQuery, conn);
                cmd.CommandType = CommandType.Text;

                iErr = null;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            Layout iLayout = new Layout(reader);
                            if (iGetItems)
                            {
                                // Items for each layout are loaded with their own queries while
                                // this reader is still iterating.
                                iLayout.Items = LayoutItemsGetByLayoutId(iLayout.Id, out iErr);
                            }
                            iList.Add(iLayout);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                { if (reader != null) { reader.Close(); reader.Dispose(); } if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            }
            return iList;
        }

        /// <summary>
        /// Always runs against SQL, whatever the network settings. org_id must equal the caller's
        /// org exactly, so shared org-0 rows are not deleted here. It returns true whenever the
        /// statement runs, even if no row matched.
        /// </summary>
        public static Boolean LayoutDeleteById(Int32 iLayoutId, Int32 iOrgId, Int32 iUserId, out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand(
                "DELETE FROM iLayouts WHERE id = " + iLayoutId.ToString() +
                " AND (org_id = " + iOrgId.ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + "))", conn);
            cmd.CommandType = CommandType.Text;
            err = null;
            Boolean retVal = false;
            try
            {
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            { if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }

            return retVal;
        }

        /// <summary>
        /// Sets a layout's status by id alone, with no org or user condition.
        /// </summary>
        public static Boolean LayoutUpdateStatus(Int32 iLayoutId, StatusType iStatus, out Exception err)
        {
            err = null;
            Boolean retVal = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException SockErr = null;
                string iX = "<r C='l.us' o='" + iLayoutId.ToString() + "," + ((Int16)iStatus).ToString() + "' />";
                iX = VSocket.VSocketRef.SocketSend(iX, ref err, ref SockErr);
                if (SockErr == null && err == null)
                {
                    // The server replies with the string "1" on success; any other reply counts as
                    // failure without setting err.
                    retVal = ("1" == iX);
                }
                return retVal;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE iLayouts SET status = " + ((Int16)iStatus).ToString() +
                    " WHERE id = " + iLayoutId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                try
                {
                    cmd.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                { if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            }
            return retVal;
        }

        /// <summary>
        /// Packs the arguments as client id, org id, user id, status for the shared array overload.
        /// </summary>
        public static Int32 LayoutNumForClient(Int32 iClientId, Int32 iOrgId, Int32 iUserId, StatusType iStatus, out Exception iErr)
        {
            return LayoutNumForClient(new object[] { iClientId, iOrgId, iUserId, iStatus }, out iErr);
        }

        /// <summary>
        /// Counts the client's and directly linked clients' layouts with the same visibility and
        /// status filters as LayoutsGetByClientId. There is no separate template branch here.
        /// Returns 0 on any failure.
        /// </summary>
        public static Int32 LayoutNumForClient(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Int32 iNum = 0;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string retVal = JsonConvert.SerializeObject(iArgs);
                retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("LayoutNumForClient"), retVal, MethodType.Post, out iErr);
                if (iErr == null && string.IsNullOrWhiteSpace(retVal) == false)
                {
                    // The web API reply is a bare JSON integer.
                    iNum = JsonConvert.DeserializeObject<Int32>(retVal);
                }
            }
            else
            {
                Int32 iClientId = Convert.ToInt32(iArgs[0]);
                Int32 iOrgId = Convert.ToInt32(iArgs[1]);
                Int32 iUserId = Convert.ToInt32(iArgs[2]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[3]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                string iQuery = "WITH xClients(id) AS (SELECT " + iClientId.ToString() + " UNION SELECT id_from FROM cClientLinks WHERE id_to = " + iClientId.ToString() + " UNION SELECT id_to FROM cClientLinks WHERE id_from = " + iClientId.ToString() + ") ";
                iQuery += "SELECT COUNT(id) AS cnt FROM iLayouts " +
                   " WHERE client_id IN (SELECT id FROM xClients) " +
                   " AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (" + ((Int16)iStatus).ToString() + " = -1 OR status = " + ((Int16)iStatus).ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + "))";

                SqlCommand cmd = new SqlCommand(iQuery, conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // COUNT yields exactly one row, so cnt is read once.
                        iNum = Convert.ToInt32(reader["cnt"]);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    // This is the only method in the class that also writes its failure to the
                    // log.
                    LogDAO.Write("LayoutDAO.LayoutNumForClient", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                { if (reader != null) { reader.Close(); reader.Dispose(); } if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            }

            return iNum;
        }

        /// <summary>
        /// Runs inside the caller's transaction and never commits, rolls back or closes the
        /// connection; LayoutSave owns those steps. A failed image link stops the image loop and is
        /// returned in err, which makes LayoutSave roll back.
        /// </summary>
        private static LayoutItem LayoutItemSave(LayoutItem iItem, Boolean SaveImages, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            SqlCommand cmd = new SqlCommand("LayoutPlaceHolderSave", iConn, iTrx);
            cmd.CommandType = CommandType.StoredProcedure;
            err = null;

            cmd.Parameters.Add("@layout_id", SqlDbType.Int);
            cmd.Parameters.Add("@name", SqlDbType.NVarChar);
            cmd.Parameters.Add("@visData", SqlDbType.NVarChar);

            cmd.Parameters["@layout_id"].Value = iItem.LayoutId;
            cmd.Parameters["@name"].Value = iItem.Title;
            cmd.Parameters["@visData"].Value = iItem.VisualData;

            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iItem.Id;

            try
            {
                cmd.ExecuteNonQuery();

                // A direct cast is used here, so a NULL @id from the procedure would throw and be
                // reported through err.
                iItem.Id = (Int32)cmd.Parameters["@id"].Value;

                if (SaveImages)
                {
                    foreach (ClientImage ci in iItem.Images)
                    {
                        LayoutItemAddImage(iItem.Id, ci.Id, ci.VisualData, iConn, iTrx, out err);
                        if (err != null) { break; }
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (cmd != null) { cmd.Dispose(); }
            }

            return iItem;
        }

        /// <summary>
        /// Links one client image to a placeholder and stores that placement's visual data on the
        /// link row. The bool result is not used by LayoutItemSave, which relies on err.
        /// </summary>
        private static Boolean LayoutItemAddImage(Int32 LayoutItemId, Int32 ClientImageId, string ClientImageVisData, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            SqlCommand cmd = new SqlCommand("LayoutPlaceHolderAddImage", iConn, iTrx);
            cmd.CommandType = CommandType.StoredProcedure;
            Boolean retVal = false;
            err = null;

            cmd.Parameters.Add("@image_id", SqlDbType.Int);
            cmd.Parameters.Add("@placeHolder_id", SqlDbType.Int);
            cmd.Parameters.Add("@visData", SqlDbType.NVarChar);

            cmd.Parameters["@image_id"].Value = ClientImageId;
            cmd.Parameters["@placeHolder_id"].Value = LayoutItemId;
            cmd.Parameters["@visData"].Value = ClientImageVisData;

            try
            {
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (cmd != null) { cmd.Dispose(); }
            }

            return retVal;
        }

        /// <summary>
        /// Loads one placeholder with its linked images. Returns an empty LayoutItem when the id is
        /// not found, the query fails or the remote call fails.
        /// </summary>
        public static LayoutItem LayoutItemGetById(Int32 iLayoutItemId, out Exception err)
        {
            err = null;
            LayoutItem iItem = new LayoutItem();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The o attribute holds only the item id; for example, item 42 gives o='42'.
                string iX = "<r C='l.ligbi' o='" + iLayoutItemId.ToString() + "' />";

                SocketException SockErr = null;
                string xRet = VSocket.VSocketRef.SocketSend(iX.ToString(), ref err, ref SockErr);
                iX = null;
                if (SockErr == null && err == null)
                {
                    iItem = new LayoutItem(xRet, XmlStringTypes.DBP);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM iLayoutPlaceHolders WHERE id = " + iLayoutItemId.ToString(), conn);
                cmd.CommandType = CommandType.Text;
                err = null;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        iItem = new LayoutItem(reader);
                        // Image links are loaded on their own connection while this reader remains
                        // open.
                        iItem.Images = LayoutItemGetImages(iItem.Id, out err);
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                { if (reader != null) { reader.Close(); reader.Dispose(); } if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            }
            return iItem;
        }

        /// <summary>
        /// Loads every placeholder of a layout, each with its images. Returns an empty list when
        /// the layout has none.
        /// </summary>
        private static List<LayoutItem> LayoutItemsGetByLayoutId(Int32 LayoutId, out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM iLayoutPlaceHolders WHERE layout_id = " + LayoutId.ToString(), conn);
            cmd.CommandType = CommandType.Text;
            err = null;
            List<LayoutItem> iItems = new List<LayoutItem>();
            SqlDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    LayoutItem iItem = new LayoutItem();
                    while (reader.Read())
                    {
                        iItem = new LayoutItem(reader);
                        iItem.Images = LayoutItemGetImages(iItem.Id, out err);
                        iItems.Add(iItem);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            { if (reader != null) { reader.Close(); reader.Dispose(); } if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            return iItems;
        }

        /// <summary>
        /// Reads the link rows for one placeholder and loads each referenced image in full through
        /// ClientImageDAO. It then overwrites the image's VisualData with the link row's visData,
        /// so the same image can carry different placement data in different placeholders.
        /// </summary>
        private static List<ClientImage> LayoutItemGetImages(Int32 LayoutItemId, out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM iPlaceHolderLUT WHERE placeHolder_id = " + LayoutItemId.ToString(), conn);
            cmd.CommandType = CommandType.Text;
            err = null;
            List<ClientImage> iCIs = new List<ClientImage>();
            SqlDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    ClientImage iCI = new ClientImage();
                    while (reader.Read())
                    {
                        Int32 CIId = Convert.ToInt32(reader["image_id"]);
                        string visData = reader["visData"].ToString();
                        iCI = ClientImageDAO.ClientImageGetById(CIId, -1, true, out err);
                        iCI.VisualData = visData;
                        iCIs.Add(iCI);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            { if (reader != null) { reader.Close(); reader.Dispose(); } if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }
            return iCIs;
        }

        /// <summary>
        /// Removes the placeholder's image links before the placeholder itself, in one batch, so no
        /// iPlaceHolderLUT row is left pointing at a deleted placeholder. Returns true when the
        /// batch runs, even if nothing matched.
        /// </summary>
        public static Boolean LayoutItemDeleteById(Int32 LayoutItemId, out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand(
                "DELETE FROM iPlaceHolderLUT WHERE placeHolder_id = " + LayoutItemId.ToString() + "; " +
                "DELETE FROM iLayoutPlaceHolders WHERE id = " + LayoutItemId.ToString(),
                conn);
            cmd.CommandType = CommandType.Text;
            err = null;
            Boolean retVal = false;
            try
            {
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            { if (cmd != null) { cmd.Dispose(); } if (conn != null) { conn.Close(); conn.Dispose(); } }

            return retVal;
        }
    }
}
