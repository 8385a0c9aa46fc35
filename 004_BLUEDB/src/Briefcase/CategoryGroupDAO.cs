/*
 * Saves, lists, fetches and changes the status of category groups and their ordered items. Each
 * public method checks AppSettings first: a networked client that is not the server forwards the
 * call (saves and status changes as XML over VSocket, reads as a JSON array posted through
 * GenericWebApi), and every other setup talks to SQL Server directly. A save writes the group
 * through a stored procedure, then writes each item inside the same transaction, so a failing item
 * also undoes the group. Reads build each group from a row and then load its items with a separate
 * query, keeping only items whose category is Active or Protected. Exceptions raised inside the
 * try blocks come back through out parameters instead of being thrown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// All members are static and the class has no fields. CategoryGroupItemSave uses the
    /// connection and transaction its caller passes in; every other database path opens its own
    /// connection and closes it in finally.
    /// </summary>
    public class CategoryGroupDAO
    {
        /// <summary>
        /// Returns the group with its Id and item Ids taken from the stored procedures' output
        /// values. On the client path it returns a new object parsed from the server's reply, or
        /// the input unchanged if the send reported an error.
        /// </summary>
        public static CategoryGroup CategoryGroupSave(CategoryGroup iCategoryGroup, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;

                // Client payload: command 'icg.s' with the whole group serialized as XML inside
                // the element.
                string socketData = "<r C='icg.s' o=''>" + iCategoryGroup.ToXmlString() + "</r>";

                string response = VSocket.VSocketRef.SocketSend(socketData, ref err, ref sockEx);

                if ((sockEx == null) && (err == null))
                {
                    // The reply is parsed into a fresh CategoryGroup, so the returned object is
                    // not the one the caller passed in.
                    iCategoryGroup = new CategoryGroup(response, 0);
                }
            }
            else
            {                
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The transaction starts before any command, so the group row and all item rows
                // commit or roll back as one unit.
                SqlTransaction trx = conn.BeginTransaction();

                SqlCommand cmd = new SqlCommand("CategoryGroupSave", conn, trx);
                cmd.CommandType = CommandType.StoredProcedure;
                
                cmd.Parameters.Add("@name", SqlDbType.NText);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@vta", SqlDbType.Bit);
                cmd.Parameters.Add("@typ", SqlDbType.Int);
                
                cmd.Parameters.Add("@status", SqlDbType.Int);
                
                cmd.Parameters["@name"].Value = iCategoryGroup.Name;
                cmd.Parameters["@user_id"].Value = iCategoryGroup.UserId;
                cmd.Parameters["@org_id"].Value = iCategoryGroup.OrgId;
                cmd.Parameters["@vta"].Value = iCategoryGroup.VisibleToAll ? 1 : 0;
                // Enum values go to the database as their numeric short value.
                cmd.Parameters["@typ"].Value = (short)iCategoryGroup.CatType;

                cmd.Parameters["@status"].Value = (short)iCategoryGroup.Status;
                
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iCategoryGroup.Id;

                try
                {
                    cmd.ExecuteNonQuery();

                    iCategoryGroup.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

                    // Each item gets the group's Id from the procedure output before it is saved,
                    // so items of a newly created group point at that new Id. The loop stops at
                    // the first item that reports an error.
                    for (int i = 0; i < iCategoryGroup.CatGrpItms.Count; i++)
                    {
                        iCategoryGroup.CatGrpItms[i].CategoryGroupId = iCategoryGroup.Id;
                        iCategoryGroup.CatGrpItms[i] = CategoryGroupItemSave(iCategoryGroup.CatGrpItms[i], conn, trx, out err);

                        if (err != null) break;
                    }

                    if (err == null)
                    {
                        trx.Commit();
                    }
                    else
                    {
                        // An item failure undoes the group write as well, and Id = -1 tells the
                        // caller the save did not persist.
                        trx.Rollback();
                        iCategoryGroup.Id = -1;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the group command or the item loop rolls back the whole
                    // transaction and is passed back through err.
                    trx.Rollback();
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

            return iCategoryGroup;
        }

        /// <summary>
        /// Packs the arguments in the fixed order the object[] overload reads them: org, user,
        /// category type, status.
        /// </summary>
        public static List<CategoryGroup> CategoryGroupsGet(int iOrgId, int iUserId, CategoryTypes iCategoryType, StatusType iStatus, out Exception iErr)
        {
            object[] args = new object[] { iOrgId, iUserId, iCategoryType, iStatus };

            return CategoryGroupsGet(args, out iErr);
        }

        /// <summary>
        /// Returns an empty list rather than null when no rows match or the client request fails.
        /// If an exception occurs partway through the reader, the groups read so far are returned
        /// together with the error.
        /// </summary>
        public static List<CategoryGroup> CategoryGroupsGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<CategoryGroup> categoryGroups = new List<CategoryGroup>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // The array is posted as JSON to the "DAO" endpoint for the method name built by
                // GetCaller; the reply is expected to be a JSON list of groups.
                body = GenericWebApi.SendWebApiRequest("DAO",
                        GenericWebApi.GetCaller("CategoryGroupsGet"), body,
                        MethodType.POST, out iErr);

                if ((iErr == null) && (!string.IsNullOrWhiteSpace(body)))
                {
                    categoryGroups = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CategoryGroup>>(body);
                }
            }
            else
            {
                int orgId = Convert.ToInt32(iArgs[0]);
                int userId = Convert.ToInt32(iArgs[1]);
                // Convert.ToInt16 accepts both the boxed enum from the typed overload and a plain
                // integer value.
                CategoryTypes catType = (CategoryTypes)Convert.ToInt16(iArgs[2]);
                StatusType status = (StatusType)Convert.ToInt16(iArgs[3]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                
                // Matches groups in org 0 or the given org that the user owns or that are visible
                // to all. A value of -1 turns off the type or status filter. Example: catType -1
                // and status 1 give "(-1 = -1 OR a.typ = -1)", which matches every row, and "(-1 =
                // 1 OR a.status = 1)", which matches only rows with status 1.
                SqlCommand cmd = new SqlCommand("SELECT a.* " +
                        "FROM iCategoryGroups a " +
                        " WHERE (a.org_id = 0 " +
                        "OR a.org_id = " + orgId.ToString() + ") " +
                        "AND (a.user_id = " + userId.ToString() + 
                        " OR a.vta = 1) " +
                        "AND (-1 = " + ((short)catType).ToString() + 
                        " OR a.typ = " + ((short)catType).ToString() + ") " +
                        " AND (-1 = " + ((short)status).ToString() + 
                        " OR a.status = " + ((short)status).ToString() + ") " +
                        " ORDER BY a.id",
                        conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            CategoryGroup cg = new CategoryGroup(reader);
                            // Each group runs its own item query on its own connection while this
                            // reader stays open. The items come back ordered by indx.
                            cg.CatGrpItms = CategoryGroupItemsGet(cg.Id, cg.OrgId, cg.UserId, out iErr);

                            categoryGroups.Add(cg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null) cmd.Dispose();
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return categoryGroups;
        }

        /// <summary>
        /// Packs the arguments in the order the object[] overload expects: group id, then org id.
        /// </summary>
        public static CategoryGroup CategoryGroupGetById(int iCategoryGroupId, int iOrgId, out Exception iErr)
        {
            object[] args = new object[] { iCategoryGroupId, iOrgId };

            return CategoryGroupGetById(args, out iErr);
        }

        /// <summary>
        /// Returns a new empty CategoryGroup, not null, when no row matches or an error occurs, so
        /// callers must check iErr or the returned Id.
        /// </summary>
        public static CategoryGroup CategoryGroupGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            CategoryGroup categoryGroup = new CategoryGroup();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string body = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                body = GenericWebApi.SendWebApiRequest("DAO",
                        GenericWebApi.GetCaller("CategoryGroupGetById"), body,
                        MethodType.POST, out iErr);

                if ((iErr == null) && (!string.IsNullOrWhiteSpace(body)))
                {
                    categoryGroup = Newtonsoft.Json.JsonConvert.DeserializeObject<CategoryGroup>(body);
                }
            }
            else
            {
                int categoryGroupId = Convert.ToInt32(iArgs[0]);
                int orgId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                // Only org 0 or the given org limits the lookup by id. Unlike the list query, it
                // does not filter on owner or visible-to-all.
                SqlCommand cmd = new SqlCommand("SELECT a.* " +
                             "FROM iCategoryGroups a " +
                             "WHERE a.id = " + categoryGroupId.ToString() +
                            " AND (a.org_id = 0" +
                            " OR a.org_id = " + orgId.ToString() + ")" ,
                            conn);
                
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        // Only the first row is read, because id is expected to match a single
                        // group.
                        reader.Read();
                        categoryGroup = new CategoryGroup(reader);
                        categoryGroup.CatGrpItms = CategoryGroupItemsGet(categoryGroup.Id, categoryGroup.OrgId, categoryGroup.UserId, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null) cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return categoryGroup;
        }

        /// <summary>
        /// Returns true on the direct path when the UPDATE runs without an exception, and on the
        /// client path only when the server replies exactly "1".
        /// </summary>
        public static bool CategoryGroupUpdateStatus(int iCategoryGroupId,
                                                     StatusType iStatus, out Exception err)
        {
            err = null;
            bool success = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sockEx = null;

                // The o attribute carries "id,status"; for example, group 42 with a status whose
                // numeric value is 2 sends o='42,2'.
                string socketData = "<r C='icg.cs' o='" + iCategoryGroupId.ToString() + 
                                    "," + ((short)iStatus).ToString() + "' />";

                string response = VSocket.VSocketRef.SocketSend(socketData.ToString(), ref err, ref sockEx);

                if ((sockEx == null) && (err == null))
                {
                    success = (response == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand cmd = new SqlCommand("UPDATE iCategoryGroups SET status = " +
                                                ((short)iStatus).ToString() +
                                                " WHERE id = " + iCategoryGroupId.ToString(),
                                                conn);
                cmd.CommandType = CommandType.Text;

                try
                {
                    cmd.ExecuteNonQuery();
                    // The affected-row count is not checked, so an id with no matching row still
                    // reports success.
                    success = true;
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

            return success;
        }

        /// <summary>
        /// Runs on the caller's connection and transaction and disposes only its own command, so
        /// the caller still commits or rolls back. The item's Cat must be set, because Cat.Id is
        /// read. On an exception, err is set and the item is returned with its Id unchanged.
        /// </summary>
        private static CategoryGroupItem CategoryGroupItemSave(CategoryGroupItem iCategoryGroupItem, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            SqlCommand cmd = new SqlCommand("CategoryGroupItemSave", iConn, iTrx);
            cmd.CommandType = CommandType.StoredProcedure;
            err = null;

            cmd.Parameters.Add("@cg_id", SqlDbType.Int);
            cmd.Parameters.Add("@indx", SqlDbType.Int);
            cmd.Parameters.Add("@cat_id", SqlDbType.Int);
            
            cmd.Parameters["@cg_id"].Value = iCategoryGroupItem.CategoryGroupId;
            cmd.Parameters["@indx"].Value = iCategoryGroupItem.Indx;
            cmd.Parameters["@cat_id"].Value = iCategoryGroupItem.Cat.Id;

            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iCategoryGroupItem.Id;

            try
            {
                cmd.ExecuteNonQuery();

                iCategoryGroupItem.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }

            return iCategoryGroupItem;
        }

        /// <summary>
        /// Loads a group's item rows in indx order and replaces each item's Cat with the full
        /// category from CategoryBaseDAO. The org and user ids are used only for that category
        /// lookup.
        /// </summary>
        private static List<CategoryGroupItem> CategoryGroupItemsGet(int iCategoryGroupId, int iOrgId, int iUserId, out Exception err)
        {
            err = null;

            List<CategoryGroupItem> categoryGroupItems = new List<CategoryGroupItem>();

            SqlConnection conn = ConnectionManager.SqlConnect();
            
            SqlCommand cmd = new SqlCommand("SELECT a.* " +
                                            "FROM iCategoryGroupItems a " +
                                            " WHERE a.cg_id = " + iCategoryGroupId.ToString() +
                                            " ORDER BY a.indx", conn);
            cmd.CommandType = CommandType.Text;

            SqlDataReader reader = null;

            try
            {
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        CategoryGroupItem cgItm = new CategoryGroupItem(reader);
                        // The row constructor must fill at least Cat.Id, because the full category
                        // is looked up by that id. err is overwritten by each lookup.
                        cgItm.Cat = CategoryBaseDAO.CatGetById(cgItm.Cat.Id, iOrgId, iUserId, false, out err);

                        // Items whose category is in any other status are dropped. For example,
                        // items with indx 0, 1 and 2 where item 1's category is not Active or
                        // Protected return only 0 and 2, leaving a gap in indx.
                        if ((cgItm.Cat.Status == StatusType.Active) ||
                            (cgItm.Cat.Status == StatusType.Protected))
                        {
                            categoryGroupItems.Add(cgItm);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The items collected before the exception are still returned along with err.
                err = ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }

                if (cmd != null) cmd.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return categoryGroupItems;
        }
    }
}
