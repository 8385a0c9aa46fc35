/*
 * Reads and writes procedure templates and their ordered items. When the app runs as a network
 * client, each call sends an XML request over the socket. Otherwise it queries SQL Server
 * directly. Each public method tests AppSettings first. The client branch builds one element with
 * a command code and comma-separated arguments in attribute o, then parses the reply as XML or
 * compares it with "1". The direct branch opens its own connection and closes it in finally, and
 * errors raised while a command runs are caught and returned through the out Exception. Save
 * writes a template and, optionally, its items in one transaction, using ItemSave and DeleteItem
 * on the shared connection and transaction, then reloads the items through GetItems.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Xml;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Stateless static class with no fields, so every call is independent and builds and releases
    /// its own command and, except inside a Save transaction, its own connection.
    /// </summary>
    public static class ProcedureDAO
    {
        #region ProcedureTemplate

        public static List<ProcedureTemplate> Get(int iCatId, int iOrgId, int iOffId, UserTypes iUserType, int iUserId, StatusType iStatus, bool iGetItems, bool iGetRecursively, out Exception err)
        {
            // err starts null so callers can test it after any return path, including the early
            // socket return.
            err = null;
            List<ProcedureTemplate> procedureTemplates = new List<ProcedureTemplate>();
            // Only a networked client that is not the server takes this branch; servers and
            // standalone installs fall through to direct SQL.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                // The eight arguments travel in a fixed order that the receiving side must split
                // the same way: enums are cast to short and booleans become 1 or 0, e.g. cat 3,
                // org 1, no office filter, user type 2, user 10, status 1, with items, not
                // recursive gives o='3,1,-1,2,10,1,1,0'.
                string str = "<r C='pt.g' o='" + iCatId.ToString() + "," + iOrgId.ToString() + "," + iOffId.ToString() + "," + ((short)iUserType).ToString() + "," + iUserId.ToString() + "," + ((short)iStatus).ToString() + "," + (iGetItems ? 1 : 0).ToString() + "," + (iGetRecursively ? 1 : 0).ToString() + "' />";
                string strRet = VSocket.VSocketRef.SocketSend(str, ref err, ref sockEx);
                // On a socket or send error nothing is parsed and an empty list is returned, with
                // the error left in err or sockEx.
                if (sockEx == null && err == null)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(strRet);
                    // Each child of the reply's root element becomes one template, so an empty
                    // root yields an empty list.
                    foreach (XmlNode xn in xd.DocumentElement.ChildNodes)
                        procedureTemplates.Add(new ProcedureTemplate(xn, XmlStringTypes.NtpXml));
                }
                return procedureTemplates;
            }

            // The connection is obtained outside the try, so an exception here reaches the caller
            // instead of being placed in err.
            SqlConnection conn = ConnectionManager.SqlConnect();

            string query = "";
            if (iGetRecursively)
            {
                // The recursive query first selects iCatId, then repeatedly adds every category
                // whose parent_id is already selected. For example, category 5 with child 7 and
                // grandchild 9 returns templates in 5, 7 and 9. Here -1 is not a category
                // wildcard: the anchor looks for a category whose id is -1.
                query = "WITH iCats(id) AS (" +
                        "  SELECT id FROM iCategory WHERE id = " + iCatId.ToString() +
                        " UNION ALL " +
                        " SELECT nex.id FROM iCategory AS nex " +
                        " INNER JOIN iCats ON iCats.id = nex.parent_id)" +
                        " SELECT a.* FROM ProcedureTemplates a " +
                        " INNER JOIN iCats ON iCats.id = a.cat_id " +
                        " WHERE a.org_id IN (0, " + iOrgId.ToString() + ") AND " +
                        " (-1 = " + iOffId.ToString() + " OR a.off_id = " + iOffId.ToString() + ") AND " +
                        " (-1 = " + ((short)iUserType).ToString() + " OR a.userTyp = " + ((short)iUserType).ToString() + ") AND " +
                        " (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") AND " +
                        " (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ") ORDER BY a.id ASC";
            }
            else
            {
                // Every filter except org uses -1 as "any". org_id always matches either 0 or
                // iOrgId, so templates stored with org 0 appear for every organization.
                query = "SELECT a.* FROM ProcedureTemplates a " +
                        " WHERE a.org_id IN (0, " + iOrgId.ToString() + ") AND " +
                        " (-1 = " + iCatId.ToString() + " OR a.cat_id = " + iCatId.ToString() + ") AND " +
                        " (-1 = " + iOffId.ToString() + " OR a.off_id = " + iOffId.ToString() + ") AND " +
                        " (-1 = " + ((short)iUserType).ToString() + " OR a.userTyp = " + ((short)iUserType).ToString() + ") AND " +
                        " (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") AND " +
                        " (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ") ORDER BY a.id ASC";
            }

            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.CommandType = CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                // Rows come back in ascending id order, so the list order is stable between calls.
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ProcedureTemplate pt = new ProcedureTemplate(dr);
                        if (iGetItems)
                            pt.Items = ProcedureDAO.GetItems(pt.Id, iOrgId, out err);

                        procedureTemplates.Add(pt);
                    }
                }
            }
            catch (Exception exc)
            {
                // Templates read before the failure stay in the returned list, so callers must
                // check err rather than the list being empty.
                err = exc;
                LogDAO.Write("ProcedureDAO.Get", "BLUE", exc, EventLogEntryType.Error);
            }
            finally
            {
                // Reader, command and connection are released in that order whether or not the
                // read succeeded.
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
            return procedureTemplates;
        }
        /// <summary>
        /// Get all the procedure template that the user created
        /// </summary>
        /// <param name="iOrgId"></param>
        /// <param name="iUserId"></param>
        /// <param name="iStatus"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static List<ProcedureTemplate> GetByUser(int iOrgId, int iUserId, StatusType iStatus, bool iGetItems, out Exception err)
        {
            // Like Get, every path returns a list, never null.
            err = null;
            List<ProcedureTemplate> procedureTemplates = new List<ProcedureTemplate>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                // Four arguments in order: org, user, status as short, and 1 or 0 for loading
                // items.
                string str = "<r C='pt.gbu' o='" + iOrgId.ToString() + "," + iUserId.ToString() + "," + ((short)iStatus).ToString() + "," + (iGetItems ? 1 : 0).ToString() + "' />";
                string strRet = VSocket.VSocketRef.SocketSend(str, ref err, ref sockEx);
                if (sockEx == null && err == null)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(strRet);
                    foreach (XmlNode xn in xd.DocumentElement.ChildNodes)
                        procedureTemplates.Add(new ProcedureTemplate(xn, XmlStringTypes.NtpXml));
                }
                return procedureTemplates;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            // The user id has no -1 wildcard here: only templates whose user_id equals iUserId
            // match. Status -1 still means any status, and org 0 rows are included.
            SqlCommand cmd = new SqlCommand("SELECT a.* FROM ProcedureTemplates a " +
                                            " WHERE a.user_id = " + iUserId.ToString() +
                                            " AND (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ")" +
                                            " AND a.org_id in (0, " + iOrgId.ToString() + ") ORDER BY a.id ASC", conn);
            cmd.CommandType = CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ProcedureTemplate pt = new ProcedureTemplate(dr);
                        if (iGetItems)
                            pt.Items = ProcedureDAO.GetItems(pt.Id, iOrgId, out err);
                        procedureTemplates.Add(pt);
                    }
                }
            }
            catch (Exception exc)
            {
                err = exc;
                // Log entries from this method carry the same source label as Get.
                LogDAO.Write("ProcedureDAO.Get", "BLUE", exc, EventLogEntryType.Error);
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
            return procedureTemplates;
        }
        /// <summary>
        /// Get procedure info by procedure id
        /// </summary>
        /// <param name="iProcedureTemplateId"></param>
        /// <param name="iOrgId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static ProcedureTemplate GetById(int iProcedureTemplateId, int iOrgId, out Exception err)
        {
            // A default-constructed template, not null, is returned when no row matches or a call
            // fails, so callers cannot test for null.
            err = null;
            ProcedureTemplate pt = new ProcedureTemplate();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                string str = "<r C='pt.gbi' o='" + iProcedureTemplateId.ToString() + "," + iOrgId.ToString() + "' />";
                string strRet = VSocket.VSocketRef.SocketSend(str, ref err, ref sockEx);
                if (sockEx == null && err == null)
                {
                    XmlDocument xd = new XmlDocument();
                    // LoadXml throws on a reply that is not well-formed XML. That exception is not
                    // caught here.
                    xd.LoadXml(strRet);
                    // The template is built from the whole reply string rather than from child
                    // nodes as in Get.
                    pt = new ProcedureTemplate(strRet, XmlStringTypes.NtpXml);
                }
                return pt;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            // Matches the id only within iOrgId or the shared org 0.
            SqlCommand cmd = new SqlCommand("SELECT a.* FROM ProcedureTemplates a WHERE a.id = " + iProcedureTemplateId.ToString() + " AND a.org_id in (0, " + iOrgId.ToString() + ")", conn);
            cmd.CommandType = System.Data.CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    // Only the first returned row is read.
                    dr.Read();
                    pt = new ProcedureTemplate(dr);
                    // Unlike Get, items are always loaded here, and err then carries the GetItems
                    // result.
                    pt.Items = ProcedureDAO.GetItems(iProcedureTemplateId, iOrgId, out err);
                }
            }
            catch (Exception exc)
            {
                // Errors here are returned but not logged, unlike Get and GetByUser.
                err = exc;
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
            return pt;
        }
        /// <summary>
        /// Update status
        /// </summary>
        /// <param name="iOrgId"></param>
        /// <param name="iProcedureTemplateId"></param>
        /// <param name="iStatus"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool UpdateStatus(int iOrgId, int iProcedureTemplateId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool oRet = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                // Three arguments: org, template id and the new status cast to short.
                string str = "<r C='pt.cs' o='" + iOrgId.ToString() + "," + iProcedureTemplateId.ToString() + "," + ((short)iStatus).ToString() + "' />";
                string strRet = VSocket.VSocketRef.SocketSend(str.ToString(), ref err, ref sockEx);
                if (sockEx == null && err == null)
                    oRet = strRet == "1";
                return oRet;
            }
            SqlConnection conn = ConnectionManager.SqlConnect();
            // org_id must equal iOrgId exactly, so a shared template stored with org 0 is changed
            // only when iOrgId is 0, even though reads return it for any org.
            SqlCommand cmd = new SqlCommand("UPDATE ProcedureTemplates SET status = " + ((short)iStatus).ToString() + " WHERE id = " + iProcedureTemplateId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
            cmd.CommandType = System.Data.CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                // True means the statement ran, not that a row changed: the affected-row count is
                // ignored, so an unknown id also returns true.
                oRet = true;
            }
            catch (Exception exc)
            {
                err = exc;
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
            return oRet;
        }
        /// <summary>
        /// Update name
        /// </summary>
        /// <param name="iOrgId"></param>
        /// <param name="iProcedureTemplateId"></param>
        /// <param name="iName"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool UpdateName(int iOrgId, int iProcedureTemplateId, string iName, out Exception err)
        {
            err = null;
            bool oRet = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer) 
            {
                System.Net.Sockets.SocketException sockEx = null;
                // The name goes in a child element and is HTML-encoded so characters such as < or
                // & cannot break the request XML.
                string str = "<r C='pt.cn' o='" + iOrgId.ToString() + "," + iProcedureTemplateId.ToString() + "'><n>" + System.Web.HttpUtility.HtmlEncode(iName) + "</n></r>";
                string strRet = VSocket.VSocketRef.SocketSend(str.ToString(), ref err, ref sockEx);
                if (sockEx == null && err == null)
                    oRet = strRet == "1";
                return oRet;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE ProcedureTemplates SET name = @name WHERE id = " + iProcedureTemplateId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
            // A null name is stored as an empty string. Passing it as a parameter keeps its text
            // out of the SQL statement.
            cmd.Parameters["@name"].Value = iName ?? string.Empty;
            try
            {
                cmd.ExecuteNonQuery();
                oRet = true;
            }
            catch (Exception exc)
            {
                err = exc;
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
            return oRet;
        }
        /// <summary>
        /// Save procedure template
        /// </summary>
        /// <param name="iProcedureTemplate"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static ProcedureTemplate Save(ProcedureTemplate iProcedureTemplate, bool iSaveItems, out Exception err)
        {
            err = null;
            
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                //create xml
                string str = "<r C='pt.s' o='" + (iSaveItems ? 1 : 0).ToString() + "'>" + iProcedureTemplate.ToXmlString() + "</r>";
                string strRet = VSocket.VSocketRef.SocketSend(str.ToString(), ref err, ref sockEx);
                //interpret returned procedure template
                if (sockEx == null && err == null)
                    iProcedureTemplate = new ProcedureTemplate(strRet, XmlStringTypes.NtpXml);
                return iProcedureTemplate;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            //start transaction to save procedure and its items
            SqlTransaction trx = conn.BeginTransaction();
            SqlCommand cmdpts = new SqlCommand("ProcedureTemplateSave", conn, trx);
            cmdpts.CommandType = System.Data.CommandType.StoredProcedure;
            cmdpts.Parameters.Add("@cat_id", System.Data.SqlDbType.Int);
            cmdpts.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
            cmdpts.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
            cmdpts.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
            cmdpts.Parameters.Add("@userTyp", System.Data.SqlDbType.Int);
            cmdpts.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
            cmdpts.Parameters.Add("@status", System.Data.SqlDbType.Int);
            cmdpts.Parameters["@cat_id"].Value = iProcedureTemplate.CatId;
            cmdpts.Parameters["@org_id"].Value = iProcedureTemplate.OrgId;
            cmdpts.Parameters["@off_id"].Value = iProcedureTemplate.OffId;
            cmdpts.Parameters["@user_id"].Value = iProcedureTemplate.UserId;
            cmdpts.Parameters["@userTyp"].Value = ((short)iProcedureTemplate.UserType);
            cmdpts.Parameters["@name"].Value = iProcedureTemplate.Name;
            cmdpts.Parameters["@status"].Value = ((short)iProcedureTemplate.Status);
            // @id is both sent and read back: the current Id goes in, and whatever the stored
            // procedure leaves in it becomes the template's Id.
            cmdpts.Parameters.Add("@id", System.Data.SqlDbType.Int);
            cmdpts.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            cmdpts.Parameters["@id"].Value = iProcedureTemplate.Id;
            try
            {
                cmdpts.ExecuteNonQuery();
                // The returned id is written into the caller's own object, which is also the value
                // returned.
                iProcedureTemplate.Id = (int)cmdpts.Parameters["@id"].Value;
                if (iSaveItems)
                {
                    // Removed items are handled before saving the rest, in the same transaction. The
                    // first error stops the loop and leads to rollback below.
                    for (int i = 0; i < iProcedureTemplate.ItemsToBeDeleted.Count; i++)
                    {
                        ProcedureDAO.DeleteItem(iProcedureTemplate.Id, iProcedureTemplate.ItemsToBeDeleted[i].Id, out err, conn, trx);
                        if (err != null)
                            break;
                    }
                    //procedure template was saved save the items here
                    for (int i = 0; i < iProcedureTemplate.Items.Count; i++)
                    {
                        // Items still in the list but flagged ToBeDeleted are removed instead of
                        // saved.
                        if (iProcedureTemplate.Items[i].ToBeDeleted)
                        {
                            ProcedureDAO.DeleteItem(iProcedureTemplate.Id, iProcedureTemplate.Items[i].Id, out err, conn, trx);
                        }
                        else
                        {
                            // Each kept item is pointed at the id just returned, so items of a
                            // template that had no row yet link to its new id.
                            iProcedureTemplate.Items[i].ProcedureTemplateId = iProcedureTemplate.Id;
                            // ItemSave runs on the same connection and transaction and returns the
                            // item with its stored id.
                            iProcedureTemplate.Items[i] = ProcedureDAO.ItemSave(iProcedureTemplate.Items[i], conn, trx, out err);
                        }
                        if (err != null) //there was a problem saving detail rollback everything and return error
                            break;
                    }
                    if (err == null)
                    {
                        // Commit happens before the reload. GetItems uses a fresh connection, so
                        // Items is replaced by the stored rows ordered by idx, and err then
                        // reflects that reload.
                        trx.Commit();
                        iProcedureTemplate.Items = ProcedureDAO.GetItems(iProcedureTemplate.Id, iProcedureTemplate.OrgId, out err);
                    }
                    else
                    {
                        trx.Rollback();
                        // Id -1 marks the template as not saved. DeleteItem later refuses any
                        // negative template id.
                        iProcedureTemplate.Id = -1;
                    }
                }
                else
                {
                    // Without item saving, only the template row is committed.
                    trx.Commit();
                }
            }
            catch (Exception exc)
            {
                err = exc;
                // Errors thrown by the template procedure or by the commit land here and are
                // logged.
                LogDAO.Write("ProcedureDAO.Save", "BLUE", exc, EventLogEntryType.Error);
            }
            finally
            {
                if (cmdpts != null)
                    cmdpts.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return iProcedureTemplate;
        }

        #endregion

        #region ProcedureTemplateItem

        /// <summary>
        /// Save items inside a transaction started inside procedure
        /// </summary>
        /// <param name="iProcedureTemplateItem"></param>
        /// <param name="iConn"></param>
        /// <param name="iTrx"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private static ProcedureTemplateItem ItemSave(ProcedureTemplateItem iProcedureTemplateItem, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            // The command joins the caller's connection and transaction, so the connection is
            // neither opened nor closed here; Save owns both.
            SqlCommand cmd = new SqlCommand("ProcedureTemplateItemSave", iConn, iTrx);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            err = null;
            cmd.Parameters.Add("@pTemplate_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@idx", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@ref_id", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@refTyp", System.Data.SqlDbType.Int);
            cmd.Parameters["@pTemplate_id"].Value = iProcedureTemplateItem.ProcedureTemplateId;
            cmd.Parameters["@idx"].Value = iProcedureTemplateItem.Index;
            cmd.Parameters["@ref_id"].Value = iProcedureTemplateItem.RefId;
            cmd.Parameters["@refTyp"].Value = ((short)iProcedureTemplateItem.RefType);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            // Same id round trip as the template: the item's current Id goes in and the
            // procedure's value is read back.
            cmd.Parameters["@id"].Value = iProcedureTemplateItem.Id;
            try
            {
                cmd.ExecuteNonQuery();
                iProcedureTemplateItem.Id = (int)cmd.Parameters["@id"].Value;
            }
            catch (Exception exc)
            {
                // On failure the item keeps its previous Id and err tells Save to stop and roll
                // back.
                err = exc; 
                LogDAO.Write("ProcedureDAO.SaveItem", "BLUE", exc, EventLogEntryType.Error);
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
            }
            return iProcedureTemplateItem;
        }
        /// <summary>
        /// Get Items by procedure id
        /// </summary>
        /// <param name="iProcedureTemplateId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static List<ProcedureTemplateItem> GetItems(int iProcedureTemplateId, int iOrgId, out Exception err)
        {
            // iOrgId does not filter items; it is passed only to NoteDAO when a referenced note is
            // loaded.
            err = null;
            List<ProcedureTemplateItem> procedureTemplateItems = new List<ProcedureTemplateItem>();
            SqlConnection conn = ConnectionManager.SqlConnect();
            // Items are selected by template id alone and ordered by idx, so the list follows each
            // item's Index.
            SqlCommand cmd = new SqlCommand("SELECT * FROM ProcedureTemplateItems WHERE pTemplate_id = " + iProcedureTemplateId.ToString() + " ORDER BY idx ASC", conn);
            cmd.CommandType = System.Data.CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ProcedureTemplateItem pti = new ProcedureTemplateItem(dr);
                        // Only note template references get their object loaded. Other types keep
                        // RefObject unset. err reflects the last note loaded.
                        if (pti.RefType == ReferenceTypes.NoteTemplate)
                            pti.RefObject = NoteDAO.GetById(pti.RefId, iOrgId, out err);
                        procedureTemplateItems.Add(pti);
                    }
                }
            }
            catch (Exception exc)
            {
                // Items read before the error are still returned.
                err = exc; 
                LogDAO.Write("ProcedureDAO.Get", "BLUE", exc, EventLogEntryType.Error);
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
            return procedureTemplateItems;
        }
        public static bool DeleteItem(int iProcedureTemplateId, int iProcedureTemplateItemId, out Exception err, SqlConnection iConn = null, SqlTransaction iTrx = null)
        {
            err = null;
            bool oRet = false;
            // A negative template id, such as the -1 that Save sets after a rollback, returns
            // false without touching the socket or database.
            if (iProcedureTemplateId < 0)
                return oRet;
            // In client mode the request goes over the socket, and any connection or transaction
            // passed in is ignored.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;
                // Two arguments: template id, then item id.
                string str = "<r C='pti.d' o='" + iProcedureTemplateId.ToString() + "," + iProcedureTemplateItemId.ToString() + "' />";
                string strRet = VSocket.VSocketRef.SocketSend(str.ToString(), ref err, ref sockEx);
                if (sockEx == null && err == null)
                    oRet = strRet == "1";
                return oRet;
            }
            // Save passes its own connection and transaction, which stay open here.
            SqlConnection conn = iConn ?? ConnectionManager.SqlConnect();
            // Both ids must match, so an item id that belongs to another template deletes nothing.
            SqlCommand cmd = new SqlCommand("DELETE FROM ProcedureTemplateItems WHERE id = " + iProcedureTemplateItemId.ToString() + " AND pTemplate_id = " + iProcedureTemplateId.ToString(), conn, iTrx);
            cmd.CommandType = System.Data.CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                // True means the statement ran; zero deleted rows still returns true.
                oRet = true;
            }
            catch (Exception exc)
            {
                err = exc;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                // The connection is closed only when this method opened it; one passed in by Save
                // stays open for the rest of the transaction.
                if (conn != null && iConn == null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return oRet;

        }
        #endregion
    }
}
