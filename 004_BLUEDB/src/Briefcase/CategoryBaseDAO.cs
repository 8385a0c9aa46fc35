/*
 * Saves, reads, deletes and counts items of categories that form a tree through ParentId and
 * belong to an organization. Most methods either send an XML request through VSocket or call a
 * stored procedure directly, depending on whether the process is a networked client. CatItemCount
 * and CatUpdateStatus make that choice with Utils.IsRemoting instead of the AppSettings flags.
 * CatGetById uses a JSON web API request on the client path. On the direct path it rebuilds the
 * tree in memory from the flat rows the procedure returns. Errors are reported through an out
 * Exception, and results fall back to the input, an empty category, zero or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BLUE.Abstract.Briefcase;
using System.Data.SqlClient;
using BLUE.Global.DAO;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using System.Net.Sockets;
using System.Data;
using Newtonsoft.Json;

namespace BLUE.DB.Briefcase
{
    public class CategoryBaseDAO
    {
        public static CategoryBase CatSave(CategoryBase iCat,
                                           int iOrgId, 
                                           out Exception iErr)
        {
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder xml = new StringBuilder();
                // For example, org 3 produces <r C='cb.cs' o='3'> followed by the category's XML.
                xml.Append("<r C='cb.cs' o='" + iOrgId.ToString() + "'>");
                xml.Append(iCat.ToXmlString());
                xml.Append("</r>");

                SocketException socketException = null;
                string respStr = VSocket.VSocketRef.SocketSend(xml.ToString(), out iErr, out socketException);
                xml = null;

                // On a transport or server error, the input category is returned unchanged.
                if (socketException == null && iErr == null)
                {
                    iCat = new CategoryBase(respStr, XmlStringTypes.Normal);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand cmd;
                cmd = new SqlCommand("BaseCategorySave", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@parent_id", SqlDbType.Int);
                cmd.Parameters.Add("@title", SqlDbType.NVarChar);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@visibleToAll", SqlDbType.Bit);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@typ", SqlDbType.SmallInt);
                cmd.Parameters["@parent_id"].Value = iCat.ParentId;
                cmd.Parameters["@title"].Value = iCat.Title;
                cmd.Parameters["@user_id"].Value = iCat.UserId;
                cmd.Parameters["@visibleToAll"].Value = iCat.VisibleToAll;
                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@typ"].Value = iCat.CategoryType;

                // @id is InputOutput. The current Id is sent, and the value the procedure writes
                // back becomes iCat.Id.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iCat.Id;

                try
                {
                    cmd.ExecuteNonQuery();

                    iCat.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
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

            return iCat;
        }

        [Obsolete("I dont think this is ever used")]
        public static List<CategoryBase> CatGetByParentId(int iParentId, 
                                                          int iOrgId, 
                                                          int iUserId, 
                                                          out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();

            SqlCommand cmd;
            cmd = new SqlCommand("BaseCategoryGetByParentId", conn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@parent_id", SqlDbType.Int);
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@user_id", SqlDbType.Int);
            cmd.Parameters.Add("@status", SqlDbType.Int);
            cmd.Parameters["@parent_id"].Value = iParentId;
            cmd.Parameters["@org_id"].Value = iOrgId;
            cmd.Parameters["@user_id"].Value = iUserId;
            cmd.Parameters["@status"].Value = 0;

            err = null;
            List<CategoryBase> ret = new List<CategoryBase>();

            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        CategoryBase cat = new CategoryBase(dr);
                        // The outer reader stays open while the nested call uses its own
                        // connection. Recursion ends at categories whose query returns no rows.
                        cat.SubCats = CatGetByParentId(cat.Id, iOrgId, iUserId, out err);
                        ret.Add(cat);
                    }
                }
            }
            catch (Exception exc)
            {
                err = exc;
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
        /// Same as the fuller overload, with iGetVisibleToAlls fixed to false.
        /// </summary>
        public static CategoryBase CatGetById(int iId, int iOrgId, 
            int iUserId, bool iGetRecursively, out Exception err)
        {
            return CatGetById(iId, iOrgId, iUserId, iGetRecursively, false, out err);
        }

        public static CategoryBase CatGetById(int iId, 
                                              int iOrgId,
                                              int iUserId, 
                                              bool iGetRecursively,
                                              bool iGetVisibleToAlls,
                                              out Exception iErr)
        {
            // The arguments are packed in a fixed order: id, org, user, recursive flag,
            // visible-to-all flag. The object[] overload reads them back by these positions, so
            // the two must stay in step.
            return CatGetById(new object[] { iId, iOrgId, iUserId, iGetRecursively, iGetVisibleToAlls }, out iErr);
        }

        /// <summary>
        /// On the client path, the argument array is serialized to JSON and posted through
        /// GenericWebApi under the caller's name, and the JSON reply is deserialized into the
        /// result. On the direct path, the procedure's rows are linked into a tree. Either way, an
        /// empty CategoryBase is returned when nothing comes back or an error occurs.
        /// </summary>
        public static CategoryBase CatGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            CategoryBase ret = new CategoryBase();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string x = JsonConvert.SerializeObject(iArgs);
                x = GenericWebApi.SendWebApiRequest("DAO",
                                                    GenericWebApi.GetCaller(),
                                                    x,
                                                    MethodType.Post,
                                                    out iErr);
                // A blank or whitespace reply is treated as no result and leaves the empty
                // category.
                if ((iErr == null) && (!String.IsNullOrWhiteSpace(x)))
                {
                    ret = JsonConvert.DeserializeObject<CategoryBase>(x);
                }
            }
            else
            {
                // These indices must match the order built by the overload above.
                int iId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                bool iGetRecursively = Convert.ToBoolean(iArgs[3]);
                bool iGetVisibleToAlls = Convert.ToBoolean(iArgs[4]);

                string sql = "BaseCategoryGetById";

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand cmd;
                cmd = new SqlCommand(sql, conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@cat_Id", SqlDbType.Int).Value = iId;
                cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = iUserId;
                cmd.Parameters.Add("@get_recursively", SqlDbType.Int).Value = iGetRecursively;
                cmd.Parameters.Add("@get_visible_to_all", SqlDbType.Int).Value = iGetVisibleToAlls;
                cmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = "";

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        List<CategoryBase> cats = new List<CategoryBase>();
                        while (dr.Read())
                        {
                            CategoryBase rec = new CategoryBase(dr);

                            cats.Add(rec);
                        }

                        // The first row returned is taken as the result, and the tree is rebuilt
                        // beneath it.
                        ret = cats[0];
                        // Every row is keyed by its Id. A repeated Id makes Add throw, which the
                        // catch reports through iErr.
                        Dictionary<int, CategoryBase> flatList = new Dictionary<int, CategoryBase>();
                        foreach (var item in cats)
                        {
                            flatList.Add(item.Id, item);
                        }

                        // Each row is appended to its parent's SubCats when the parent is among
                        // the returned rows. A row whose parent is absent, such as the first one,
                        // stays unattached. For example, rows 5 (parent 0), 8 (parent 5) and 9
                        // (parent 8) give 5 → 8 → 9. SubCats is added to directly, so the row
                        // constructor must leave it non-null.
                        foreach (var item in flatList.Values)
                        {
                            if (flatList.ContainsKey(item.ParentId))
                                flatList[item.ParentId].SubCats.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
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
        /// On the client path, this returns true whenever the send reports no error; the reply text
        /// is not read. On the direct path, it returns true when the procedure runs without an
        /// exception.
        /// </summary>
        public static bool CatDelById(Int32 iId, 
                                      int iOrgId, 
                                      int iUserId,
                                      out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // For example, id 7, org 3 and user 11 give o='7,3,11'.
                string indata = "<r C='cb.cdbi' o='" + iId.ToString()
                                                + "," + iOrgId.ToString()
                                                + "," + iUserId.ToString()
                                                + "' />";
                SocketException socketException = null;
                VSocket.VSocketRef.SocketSend(indata.ToString(), out err, out socketException);
                indata = null;

                if (socketException == null && err == null) return true;
                else return false;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BaseCategoryDeleteById", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                bool success = false;

                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters["@id"].Value = iId;
                cmd.Parameters["@org_id"].Value = iOrgId; 
                cmd.Parameters["@user_id"].Value = iUserId;
               
                try
                {
                    cmd.ExecuteNonQuery();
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
                return success;
            }
        }

        /// <summary>
        /// Returns 0 when the count cannot be obtained. On the client path, the reply string is
        /// parsed as the count.
        /// </summary>
        public static int CatItemCount(Int32 iId, 
                                       Int32 iOrgId,
                                       out Exception iErr)
        {
            int ret = 0;
            iErr = null;

            if (Utils.IsRemoting)
            {
                string indata = "<r C='cb.ic' o='" + iId.ToString()
                                                + "," + iOrgId.ToString()
                                                + "' />";
                SocketException socketException = null;
                string respStr = VSocket.VSocketRef.SocketSend(indata, out iErr, out socketException);

                if (socketException == null && iErr == null)
                {
                    ret = Convert.ToInt32(respStr);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BaseCategoryItemCount", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@count", SqlDbType.Int);
                cmd.Parameters["@id"].Value = iId;
                cmd.Parameters["@org_id"].Value = iOrgId;
                // @count is output only. The procedure must set it, because the (int) cast below
                // throws on DBNull. That exception is caught, so iErr is set and 0 is returned.
                cmd.Parameters["@count"].Direction = ParameterDirection.Output;

                try
                {
                    cmd.ExecuteNonQuery();

                    ret = (int)cmd.Parameters["@count"].Value;
                }
                catch (Exception ex)
                {
                    iErr = ex;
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
        /// On the client path, this returns true only when the server replies exactly "1". On the
        /// direct path, it returns true when the procedure runs without an exception.
        /// </summary>
        public static bool CatUpdateStatus(Int32 iId,
                                           int iOrgId,
                                           StatusType iNewStatus,
                                           out Exception iErr)
        {
            bool ret = false;
            iErr = null;
            if (Utils.IsRemoting)
            {
                // The status is sent as its short numeric value. For example, id 7, org 3 and
                // status 1 give o='7,3,1'.
                string indata = "<r C='cb.us' o='" + iId.ToString() + ","
                                             + iOrgId.ToString() + ","
                                             + ((short)iNewStatus).ToString() +
                                             "' />";
                SocketException socketException = null;
                string respStr = VSocket.VSocketRef.SocketSend(indata, out iErr, out socketException);

                if (socketException == null && iErr == null)
                {
                    ret = (respStr == "1" ? true : false);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BaseCategoryUpdateStatus", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters["@id"].Value = iId;
                cmd.Parameters["@status"].Value = iNewStatus;
                cmd.Parameters["@org_id"].Value = iOrgId;

                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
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
