/*
 * Reads and writes form templates (SmartForms with their SmartFormItems), filled-in copies
 * (CompletedForms with CompletedFormItems) and client form records in SQL Server, or forwards the
 * same call to a web API. Most public operations come in pairs. A typed overload packs its
 * arguments into an object array in a fixed order. The array overload then does one of two things:
 * on a networked client, as AppSettings marks it, it sends that array as JSON to the "DAO"
 * endpoint; otherwise it unpacks the array by position and runs SQL itself. No method throws its
 * database errors to the caller; they land in an out Exception, and the return value stays at its
 * initial value. A form and its items are saved on one connection and transaction through private
 * item helpers, while item loads open a connection of their own for each parent row.
 */
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Holds no state of its own. Each call opens and closes its own connection from
    /// ConnectionManager, except the helpers that take a connection and transaction from their
    /// caller and leave them open. The order of elements in each object array is the contract
    /// between the typed overload, the JSON request and the unpacking code, so a new argument must
    /// go in the same place in all three.
    /// </summary>
    public class FormDAO
    {
        #region SmartForm

        /// <summary>
        /// Puts the form in element 0 and the save-items flag in element 1, the positions the array
        /// overload reads.
        /// </summary>
        public static SmartForm SmartFormSave(SmartForm iSmartForm, bool iSaveItems, out Exception iErr)
        {
            return SmartFormSave(new object[] { iSmartForm, iSaveItems }, out iErr);
        }

        public static SmartForm SmartFormSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            SmartForm ret = new SmartForm();

            // A networked client never touches the database here. The array goes out as JSON, and
            // an error or a blank reply leaves ret as the empty SmartForm created above.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                // The form travels in a POST body. The reply is the saved form as JSON and is
                // deserialized into ret only when no error came back and the text isn't blank.
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormSave"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<SmartForm>(retVal);
            }
            else
            {
                // When the array was rebuilt from JSON, element 0 arrives as a JObject and is
                // turned back into a SmartForm through its JSON text. A local caller's SmartForm
                // is cast instead, so ret is the very object the caller holds and the caller sees
                // the Id changes made below.
                if (iArgs[0] is JObject)
                    ret = JsonConvert.DeserializeObject<SmartForm>(iArgs[0].ToString());
                else
                    ret = (SmartForm)iArgs[0];

                // Convert.ToBoolean accepts either a real bool from a local caller or the JSON
                // value a remote request produced.
                bool iSaveItems = Convert.ToBoolean(iArgs[1]);

                // SqlConnect has to hand back an already open connection, because BeginTransaction
                // and the commands below need one.
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlTransaction trx = conn.BeginTransaction();

                // The command must be given the transaction. SqlClient refuses to execute a
                // command on a connection with a pending local transaction unless the command is
                // enlisted in it.
                SqlCommand command = new SqlCommand("SmartFormSave", conn, trx);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("@name", SqlDbType.NVarChar).Value = ret.Name;
                command.Parameters.Add("@org_id", SqlDbType.Int).Value = ret.OrgId;
                command.Parameters.Add("@off_id", SqlDbType.Int).Value = ret.OffId;
                command.Parameters.Add("@user_id", SqlDbType.Int).Value = ret.UserId;
                command.Parameters.Add("@by_id", SqlDbType.Int).Value = ret.CreatedById;
                // Category must be set before saving. Its Id is read here, before the try, so a
                // null Category throws to the caller rather than landing in iErr.
                command.Parameters.Add("@cat_id", SqlDbType.Int).Value = ret.Category.Id;
                // Enum members are sent as their numeric value; the short cast fits into the Int
                // parameter.
                command.Parameters.Add("@typ", SqlDbType.Int).Value = (short)ret.FormType;
                command.Parameters.Add("@status", SqlDbType.Int).Value = (short)ret.Status;
                command.Parameters.Add("@filename", SqlDbType.NVarChar).Value = ret.FileNamesDB;
                // @id is InputOutput: the form's current Id goes in, and the procedure's id is
                // read back out after execution.
                command.Parameters.Add("@id", SqlDbType.Int);
                command.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                command.Parameters["@id"].Value = ret.Id;
                try
                {
                    command.ExecuteNonQuery();
                    // Output values are only filled after the procedure has run, so the id is read
                    // here. The items need it as their form id.
                    ret.Id = Convert.ToInt32(command.Parameters["@id"].Value);

                    if (iSaveItems)
                    {
                        // Each item gets the parent id before it is saved, so a new form's items
                        // point at the id just assigned. The returned item, carrying its own id,
                        // replaces the list entry.
                        for (int i = 0; i < ret.Items.Count; i++)
                        {
                            ret.Items[i].SmartFormId = ret.Id;
                            ret.Items[i] = SmartFormItemSave(ret.Items[i], conn, trx, out iErr);

                            // The first failing item stops the loop, and its error is what iErr
                            // carries into the rollback decision below.
                            if (iErr != null)
                                break;
                        }

                        //update the web compatible flag in the html db if there's any web field in it
                        if (iErr == null && ret.Items.Count > 0 && ret.Items.Any(itm => !string.IsNullOrEmpty(itm.WebData) && itm.WebData.IndexOf('|') > 0))
                            UpdateSmartFormWebCompatible(ret.Id, true, conn, trx, out iErr);
                    }

                    // Commit happens only when the header and every item saved. The web-compatible
                    // update, when it ran, uses the same transaction, and its error also decides
                    // this branch. A pipe counts only after position 0: WebData "a|b" has IndexOf
                    // 1 and sets the flag, while "|b" gives 0 and does not. Any error rolls back
                    // the header as well and marks the returned form with Id -1.
                    if (iErr == null)
                        trx.Commit();
                    else
                    {
                        trx.Rollback();
                        ret.Id = -1;
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the procedure or an item lands here with no Commit done.
                    // Closing the connection in finally ends the pending transaction without
                    // keeping its work.
                    iErr = ex;
                }
                finally
                {
                    // Disposal runs on every path. Command and connection were both created before
                    // the try, so the null checks are always passed.
                    if (command != null) command.Dispose();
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
        /// Element order is form id, org id, user id, then the get-items flag.
        /// </summary>
        public static SmartForm SmartFormGetById(int iSmartFormId, int iOrgId, int iUserId, bool iGetItems, out Exception iErr)
        {
            return SmartFormGetById(new object[] { iSmartFormId, iOrgId, iUserId, iGetItems }, out iErr);
        }

        /// <summary>
        /// Loads one form template by id when it belongs to the given org or to org 0. When no row
        /// matches, the empty SmartForm created at the start is returned with no error, so callers
        /// have to test its Id rather than iErr.
        /// </summary>
        public static SmartForm SmartFormGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            SmartForm ret = new SmartForm();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                // Reads use GET with the same JSON array; only the method type differs from the
                // saves.
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormGetById"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<SmartForm>(retVal);
            }
            else
            {
                int iSmartFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                bool iGetItems = Convert.ToBoolean(iArgs[3]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // org_id IN (0, x) makes forms stored under org 0 visible to every org. The ids
                // are ints, so only their digits go into the SQL text.
                SqlCommand command = new SqlCommand("SELECT * FROM SmartForms WHERE id = " + iSmartFormId.ToString() + " AND org_id IN (0, " + iOrgId.ToString() + ")", conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    // HasRows guards the single Read. Only the first matching row is turned into
                    // the result.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        ret = new SmartForm(dr);

                        // SmartFormItemGet opens a second connection while this reader is still
                        // open, and its outcome overwrites iErr.
                        if (iGetItems)
                            ret.Items = SmartFormItemGet(iSmartFormId, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Element order is org, office, user, category, status, then the get-items flag. A value
        /// of -1 in the office, user, category or status slot turns that filter off.
        /// </summary>
        public static List<SmartForm> SmartFormGet(int iOrgId, int iOffId, int iUserId, int iCatId, StatusType iStatus, bool iGetItems, out Exception iErr)
        {
            return SmartFormGet(new object[] { iOrgId, iOffId, iUserId, iCatId, iStatus, iGetItems }, out iErr);
        }

        /// <summary>
        /// Lists the form templates of an org, or of org 0, with optional filters, where each -1
        /// argument disables its condition. The category filter takes in every descendant category,
        /// so asking for a parent also returns forms filed under its children.
        /// </summary>
        public static List<SmartForm> SmartFormGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<SmartForm> ret = new List<SmartForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormGet"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<SmartForm>>(retVal);
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                int iCatId = Convert.ToInt32(iArgs[3]);
                // The status arrives either as the enum or as its JSON number. Convert.ToInt16
                // handles both before the cast back to StatusType.
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[4]);
                bool iGetItems = Convert.ToBoolean(iArgs[5]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // The recursive cats CTE starts at iCatId and keeps adding categories whose
                // parent_id is already in the set. For category 5 with child 8 and grandchild 12
                // it yields 5, 8 and 12. Each optional filter has the form (-1 = v OR column = v).
                // With iUserId -1 the text reads -1 = -1 and every row passes; with 7 it becomes
                // (-1 = 7 OR user_id = 7). The office test also admits rows with off_id 0.
                SqlCommand command = new SqlCommand(
                            @"WITH cats(id) AS (SELECT id FROM iCategory WHERE (id = " + iCatId.ToString() + @")  UNION ALL SELECT nx.id FROM iCategory AS nx,cats WHERE nx.parent_id = cats.id) " + @" SELECT * FROM SmartForms " +
                            " WHERE org_id IN (0, " + iOrgId.ToString() + ") " +
                            " AND (-1 = " + iOffId.ToString() + " OR off_id IN (0, " + iOffId.ToString() + ")) " +
                            " AND (-1 = " + iUserId.ToString() + " OR user_id = " + iUserId.ToString() + ") " +
                            " AND (-1 = " + ((short)iStatus).ToString() + " OR status = " + ((short)iStatus).ToString() + ") " +
                            " AND (-1 = " + iCatId.ToString() + " OR cat_id IN (SELECT id FROM cats)); ", conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        // Each form's items are loaded right after the form is added, which costs
                        // one more query and connection per row when iGetItems is set. Every item
                        // load resets iErr, so after the loop it reflects only the last one.
                        while (dr.Read())
                        {
                            SmartForm item = new SmartForm(dr);
                            ret.Add(item);

                            if (iGetItems)
                                item.Items = SmartFormItemGet(item.Id, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Element order is form id, org id, user id, then the new status.
        /// </summary>
        public static bool SmartFormUpdateStatus(int iSmartFormId, int iOrgId, int iUserId, StatusType iNewStatus, out Exception iErr)
        {
            return SmartFormUpdateStatus(new object[] { iSmartFormId, iOrgId, iUserId, iNewStatus }, out iErr);
        }

        /// <summary>
        /// Sets a template's status where both the id and the org match, so a form of another org
        /// is never changed through this call. It returns true whenever the UPDATE runs, even when
        /// no row matched, and false only with an error.
        /// </summary>
        public static bool SmartFormUpdateStatus(object[] iArgs, out Exception iErr)
        {
            bool ret = false;
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormUpdateStatus"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<bool>(retVal);
            }
            else
            {
                int iSmartFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                StatusType iNewStatus = (StatusType)Convert.ToInt16(iArgs[3]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(
                            @" UPDATE SmartForms SET status = " + ((short)iNewStatus).ToString() + @" WHERE id = " + iSmartFormId.ToString() + @" AND org_id = " + iOrgId.ToString(), conn);
                command.CommandType = CommandType.Text;
                try
                {
                    command.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();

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
        /// Element order is form id, org id, then the new category id.
        /// </summary>
        public static bool SmartFormUpdateCategpry(int iSmartFormId, int iOrgId, int iNewCatId, out Exception iErr)
        {
            return SmartFormUpdateCategpry(new object[] { iSmartFormId, iOrgId, iNewCatId }, out iErr);
        }

        /// <summary>
        /// Moves a template into another category, matched on id and org. As with the status
        /// update, true means the statement ran, not that a row changed.
        /// </summary>
        public static bool SmartFormUpdateCategpry(object[] iArgs, out Exception iErr)
        {
            bool ret = false;
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormUpdateCategpry"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<bool>(retVal);
            }
            else
            {
                int iSmartFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iNewCatId = Convert.ToInt32(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(
                            @" UPDATE SmartForms SET cat_id = " + iNewCatId.ToString() + @" WHERE id = " + iSmartFormId.ToString() + @" AND org_id = " + iOrgId.ToString(), conn);
                command.CommandType = CommandType.Text;
                try
                {
                    command.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();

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
        /// Element order is form id, org id, then the type; the type is stored as its short value
        /// in the typ column.
        /// </summary>
        public static bool SmartFormUpdateType(int iSmartFormId, int iOrgId, SmartFormType iType, out Exception iErr)
        {
            return SmartFormUpdateType(new object[] { iSmartFormId, iOrgId, iType }, out iErr);
        }

        /// <summary>
        /// Overwrites the typ column of the template matching id and org, and reports true once the
        /// UPDATE has run.
        /// </summary>
        public static bool SmartFormUpdateType(object[] iArgs, out Exception iErr)
        {
            bool ret = false;
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormUpdateType"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<bool>(retVal);
            }
            else
            {
                int iSmartFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                SmartFormType iType = (SmartFormType)Convert.ToInt16(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(
                            @" UPDATE SmartForms SET typ = " + ((short)iType).ToString() + @" WHERE id = " + iSmartFormId.ToString() + @" AND org_id = " + iOrgId.ToString(), conn);
                command.CommandType = CommandType.Text;
                try
                {
                    command.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        //approval: count how many given smart forms are in status completed
        public static int SmartFormNumCompleted(int iSmartFormId, int iOrgId, out Exception iErr)
        {
            // Element order is form id, then org id.
            return SmartFormNumCompleted(new object[] { iSmartFormId, iOrgId }, out iErr);
        }

        //approval: count how many given smart forms are in status completed 
        public static int SmartFormNumCompleted(object[] iArgs, out Exception iErr)
        {
            // Returns 0 both on error and when nothing matches, so only iErr tells the two apart.
            // The query has no condition on status; it counts every CompletedForms row with this
            // form id and org.
            iErr = null;
            int ret = 0;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormNumCompleted"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<int>(retVal);
            }
            else
            {
                int iSmartFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // COUNT always returns exactly one row even when nothing matches, so cnt is read
                // as 0 in that case. COUNT(id) skips rows whose id is null.
                SqlCommand command = new SqlCommand(@"SELECT COUNT(id) AS cnt FROM CompletedForms WHERE form_id = " + iSmartFormId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();
                        ret = Convert.ToInt32(dr["cnt"]);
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
                    if (command != null) command.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        #endregion

        #region Smart Form Item

        private static SmartFormItem SmartFormItemSave(SmartFormItem iSmartFormItem, SqlConnection iConn, SqlTransaction iTrx, out Exception ioErr)
        {
            SqlCommand command = new SqlCommand("SmartFormItemSave_210719", iConn, iTrx);
            command.CommandType = CommandType.StoredProcedure;
            ioErr = null;

            command.Parameters.Add("@form_id", SqlDbType.Int).Value = iSmartFormItem.SmartFormId;
            command.Parameters.Add("@typ", SqlDbType.TinyInt).Value = (short)iSmartFormItem.ItemType;
            command.Parameters.Add("@isMandatory", SqlDbType.NVarChar).Value = iSmartFormItem.IsMandatory ? 1 : 0;
            command.Parameters.Add("@tag", SqlDbType.NVarChar).Value = iSmartFormItem.FieldTag;
            command.Parameters.Add("@q", SqlDbType.NVarChar).Value = iSmartFormItem.Question;
            command.Parameters.Add("@a", SqlDbType.NVarChar).Value = iSmartFormItem.Answer;
            command.Parameters.Add("@vis", SqlDbType.NVarChar).Value = iSmartFormItem.VisualData;
            command.Parameters.Add("@val", SqlDbType.NText).Value = iSmartFormItem.VisualDynamicData;
            command.Parameters.Add("@webData", SqlDbType.NVarChar).Value = iSmartFormItem.WebData;
            command.Parameters.Add("@id", SqlDbType.Int);
            command.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            command.Parameters["@id"].Value = iSmartFormItem.Id;
            try
            {
                command.ExecuteNonQuery();
                iSmartFormItem.Id = Convert.ToInt32(command.Parameters["@id"].Value);
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (command != null) command.Dispose();
            }
            return iSmartFormItem;
        }

        /// <summary>
        /// Loads all items of one form on a connection of its own. The query has no ORDER BY, so
        /// they come back in whatever order the server returns. An error is both logged and
        /// returned, along with any rows read before it.
        /// </summary>
        private static List<SmartFormItem> SmartFormItemGet(int iSmartFormId, out Exception ioErr)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand command = new SqlCommand(@"SELECT * FROM SmartFormItems WHERE form_id = " + iSmartFormId.ToString(), conn);
            command.CommandType = CommandType.Text;
            ioErr = null;
            List<SmartFormItem> ret = new List<SmartFormItem>();
            SqlDataReader dr = null;
            try
            {
                dr = command.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ret.Add(new SmartFormItem(dr));
                    }
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
                LogDAO.Write("FormDAO.SmartFormItemGetById", "BLUE", ex, EventLogEntryType.Error);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
                if (command != null) command.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Element order is item id, then form id.
        /// </summary>
        public static bool SmartFormItemDelete(int iSmartFormItemId, int iSmartFormId, out Exception iErr)
        {
            return SmartFormItemDelete(new object[] { iSmartFormItemId, iSmartFormId }, out iErr);
        }

        /// <summary>
        /// Deletes a template item only when it belongs to the given form. A mismatched pair
        /// deletes nothing and still returns true.
        /// </summary>
        public static bool SmartFormItemDelete(object[] iArgs, out Exception iErr)
        {
            bool ret = false;
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormItemDelete"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<bool>(retVal);
            }
            else
            {
                int iSmartFormItemId = Convert.ToInt32(iArgs[0]);
                int iSmartFormId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(@"DELETE SmartFormItems WHERE id = " + iSmartFormItemId.ToString() + " AND form_id = " + iSmartFormId.ToString(), conn);
                command.CommandType = CommandType.Text;
                try
                {
                    command.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        #endregion

        #region Completed Form

        /// <summary>
        /// Checks the pages before any save. The file name text must be non-blank and contain a
        /// dot, and at least iPreviewFileNames preview names must be non-blank. With
        /// iPreviewFileNames 3 and previews {"p1", "", "p3"} only 2 count, so the form comes back
        /// unchanged with an error and nothing is sent or written. Passing 0 leaves only the file
        /// name test.
        /// </summary>
        public static CompletedForm CompletedFormSave(CompletedForm iCompletedForm, bool iSaveItems, int iPreviewFileNames, out Exception iErr)
        {
            iErr = null;

            if (string.IsNullOrWhiteSpace(iCompletedForm.FileNamesDB) || !iCompletedForm.FileNamesDB.Contains(".") ||
                    iCompletedForm.PreviewFileNames.Where(x => !string.IsNullOrWhiteSpace(x)).Count() < iPreviewFileNames)
            {
                iErr = new Exception("Completed form pages are not in expected range!");
                return iCompletedForm;
            }

            // Only the form and the save-items flag go on; the page count was used just for the
            // check above.
            return CompletedFormSave(new object[] { iCompletedForm, iSaveItems }, out iErr);
        }

        /// <summary>
        /// Saves a filled-in form and, optionally, its values in one transaction, through a stored
        /// procedure that is also given a bit for the sequential counter. A duplicate-key or raised
        /// error from the procedure makes it release everything, reset the ids and save again
        /// through the checked overload, up to a retry limit. On success the returned form carries
        /// the new Id, and its counter field may hold the stored number. After a rollback or
        /// exhausted retries the Id is -1.
        /// </summary>
        public static CompletedForm CompletedFormSave(object[] iArgs, out Exception iErr)
        {
            CompletedForm ret = new CompletedForm();
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CompletedFormSave"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<CompletedForm>(retVal);
            }
            else
            {
                if (iArgs[0] is JObject)
                    ret = JsonConvert.DeserializeObject<CompletedForm>(iArgs[0].ToString());
                else
                    ret = (CompletedForm)iArgs[0];

                bool iSaveItems = Convert.ToBoolean(iArgs[1]);

                //get smart form items
                Exception counterErr;
                // The template and its items are read first, on their own connection and outside
                // the transaction, to find out whether the template has a counter field. An error
                // from this read stays in counterErr and is not checked.
                SmartForm smartf = FormDAO.SmartFormGetById(ret.SmartFormId, ret.OrgId, ret.UserId, true, out counterErr);

                //is sequential counter is supported
                bool isSequentialCounterOn = false;
                int sequentialCounterSmartFormItemId = -1;

                // Only a positive template Id counts as found; otherwise the counter stays off.
                // The counter field is the first Locked item whose VisualDynamicData contains the
                // marker text. The counter is switched on only if this completed form has a value
                // for that field that is still null or empty, so a value already filled in is
                // kept.
                if (smartf.Id > 0)
                    //check if smart form got sequential counter
                    if (smartf.Items.Any(itm => itm.ItemType == SmartFormItemTypes.Locked && itm.VisualDynamicData.Contains("SmartOfficeSequentialCounter")))
                    {
                        sequentialCounterSmartFormItemId = smartf.Items.Where(itm => itm.ItemType == SmartFormItemTypes.Locked && itm.VisualDynamicData.Contains("SmartOfficeSequentialCounter")).First().Id;
                        isSequentialCounterOn = ret.Items.Any(itm => itm.SmartFormItemId == sequentialCounterSmartFormItemId && string.IsNullOrEmpty(itm.Value));
                    }

                // From here on the header and every value share conn and trx, and none of their
                // writes are kept unless Commit runs.
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlTransaction trx = conn.BeginTransaction();

                SqlCommand command = new SqlCommand("CompletedFormSave_290621", conn, trx);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("@form_id", SqlDbType.Int).Value = ret.SmartFormId;
                command.Parameters.Add("@org_id", SqlDbType.Int).Value = ret.OrgId;
                command.Parameters.Add("@off_id", SqlDbType.Int).Value = ret.OffId;
                command.Parameters.Add("@user_id", SqlDbType.Int).Value = ret.UserId;
                command.Parameters.Add("@client_id", SqlDbType.Int).Value = ret.ClientId;
                command.Parameters.Add("@name", SqlDbType.NVarChar).Value = ret.Name;
                command.Parameters.Add("@status", SqlDbType.Int).Value = (short)ret.Status;
                command.Parameters.Add("@filename", SqlDbType.NVarChar).Value = ret.FileNamesDB;
                command.Parameters.Add("@student_id", SqlDbType.Int).Value = ret.StudentId;
                // @save_counter carries isSequentialCounterOn as a bit. The number that ends up
                // stored is read back from the sequential_counter column after the procedure has
                // run.
                command.Parameters.Add("@save_counter", SqlDbType.Bit).Value = isSequentialCounterOn == true ? 1 : 0;
                command.Parameters.Add("@id", SqlDbType.Int);
                command.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                command.Parameters["@id"].Value = ret.Id;

                try
                {
                    command.ExecuteNonQuery();
                    ret.Id = Convert.ToInt32(command.Parameters["@id"].Value);

                    if (iSaveItems)
                    {
                        //The Sequential Counter got saved incase there's Sequential Counter field on the Form and Status is submitted
                        int sequential_counter_value = -1;
                        if (isSequentialCounterOn)
                        {
                            // The counter is read on the same connection and transaction, so the
                            // row just written but not yet committed is visible. counterErr is not
                            // consulted; a failed read just leaves -1.
                            sequential_counter_value = FormDAO.GetCompletedFormSavedSequentialCounter(ret.Id, conn, trx, out counterErr);
                        }

                        for (int i = 0; i < ret.Items.Count; i++)
                        {
                            // The number is written into the field only when it is positive, so -1
                            // from a failed or empty read leaves the value as it came in. For
                            // example, if the read returns 42, the field's value becomes "42"
                            // before CompletedFormItemSave stores it.
                            if (isSequentialCounterOn && ret.Items[i].SmartFormItemId == sequentialCounterSmartFormItemId && sequential_counter_value > 0)
                                ret.Items[i].Value = sequential_counter_value.ToString();

                            ret.Items[i].CompletedFormId = ret.Id;
                            ret.Items[i] = CompletedFormItemSave(ret.Items[i], conn, trx, out iErr);

                            if (iErr != null)
                                break;
                        }
                    }

                    // Commit needs the header and every value saved. The first failing value rolls
                    // everything back and sets the form's Id to -1.
                    if (iErr == null)
                        trx.Commit();
                    else
                    {
                        trx.Rollback();
                        ret.Id = -1;
                    }
                }
                catch (SqlException ex)
                {
                    // Any SQL error number other than the two below ends here with iErr set.
                    // Closing the connection in finally then discards the uncommitted work.
                    iErr = ex;

                    //locked (already exist with same credentials) -->>> so store again
                    if (ex.Number == 2627 || ex.Number == 50000)
                    {
                        if (command != null) command.Dispose();

                        if (trx != null)
                        {
                            trx.Rollback();
                            trx.Dispose();
                        }

                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }

                        // The ids of the form and its items go back to -1, so the next attempt
                        // sends -1 rather than ids from the rolled-back attempt.
                        ret.Id = -1;
                        if (iSaveItems && ret.Items != null)
                            for (int i = 0; i < ret.Items.Count; i++)
                                ret.Items[i].Id = -1;

                        // SaveRetries travels on the form itself, so each nested call sees the
                        // count so far. Starting from 0, failures raise it to 1 through 5, and
                        // each of those retries. The sixth consecutive failure reaches 6, skips
                        // the retry and returns the form with Id -1 and the SqlException in iErr.
                        // The retry goes through the four-argument overload with the current count
                        // of non-blank previews, so that check can only fail on the file name
                        // text.
                        ret.SaveRetries = ret.SaveRetries + 1;
                        if (ret.SaveRetries < 6)
                        {
                            ret = FormDAO.CompletedFormSave(ret, iSaveItems, ret.PreviewFileNames.Where(x => !string.IsNullOrWhiteSpace(x)).Count(), out iErr);
                            return ret;
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();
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
        /// Element order is completed form id, org id, then the get-items flag.
        /// </summary>
        public static CompletedForm CompletedFormGetById(int iCompletedFormId, int iOrgId, bool iGetItems, out Exception iErr)
        {
            return CompletedFormGetById(new object[] { iCompletedFormId, iOrgId, iGetItems }, out iErr);
        }

        /// <summary>
        /// Loads one completed form by id within exactly the given org; unlike templates, org 0 is
        /// not shared here. When nothing matches, the empty CompletedForm comes back with no error.
        /// </summary>
        public static CompletedForm CompletedFormGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            CompletedForm ret = new CompletedForm();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CompletedFormGetById"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<CompletedForm>(retVal);
            }
            else
            {
                int iCompletedFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                bool iGetItems = Convert.ToBoolean(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand("SELECT * FROM CompletedForms WHERE id = " + iCompletedFormId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();
                        ret = new CompletedForm(dr);

                        if (iGetItems)
                            ret.Items = CompletedFormItemGet(iCompletedFormId, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Passes -1 as the student id, which the query treats as no student filter.
        /// </summary>
        public static List<CompletedForm> CompletedFormGet(int iOrgId, int iSmartFormId, int iUserId, int iClientId, StatusType iStatus, int iCatId, bool iGetItems, int iOffId, out Exception ioErr)
        {
            return CompletedFormGet(iOrgId, iSmartFormId, iUserId, iClientId, -1, iStatus, iCatId, iGetItems, iOffId, out ioErr);
        }

        /// <summary>
        /// Packs nine elements in the order the array overload reads them: org, form, user, client,
        /// student, status, category, get-items flag, office.
        /// </summary>
        public static List<CompletedForm> CompletedFormGet(int iOrgId, int iSmartFormId, int iUserId/*VSTF=1678*/, int iClientId, int iStudentId/*VSTF=2414*/, StatusType iStatus, int iCatId, bool iGetItems, int iOffId, out Exception iErr)
        {
            return CompletedFormGet(new object[] { iOrgId, iSmartFormId, iUserId, iClientId, iStudentId, iStatus, iCatId, iGetItems, iOffId }, out iErr);
        }
        /// <summary>
        /// Lists the completed forms of one org, joined to their templates, with -1 disabling most
        /// filters. Two filters differ. Rows with a null student_id always pass the student test. A
        /// client id of -1 does not mean any client; it selects only forms with no client at all.
        /// </summary>
        public static List<CompletedForm> CompletedFormGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<CompletedForm> ret = new List<CompletedForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CompletedFormGet"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<CompletedForm>>(retVal);
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iSmartFormId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                int iClientId = Convert.ToInt32(iArgs[3]);
                int iStudentId = Convert.ToInt32(iArgs[4]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                int iCatId = Convert.ToInt32(iArgs[6]);
                bool iGetItems = Convert.ToBoolean(iArgs[7]);
                // An array of only eight elements, without the office, still works: the office
                // filter then defaults to -1 and is off.
                int iOffId = iArgs.Length > 8 ? Convert.ToInt32(iArgs[8]) : -1;//VSTF-1684

                SqlConnection conn = ConnectionManager.SqlConnect();

                // xClients holds the client plus every client linked to it in either direction,
                // one link deep. For client 10 with links from 10 to 11 and from 12 to 10, it is
                // {10, 11, 12}, and UNION drops duplicates. cats is the same recursive category
                // subtree as in SmartFormGet, but here it is tested against the template's cat_id
                // through the join.
                string sSQL = @"WITH xClients(id) AS (SELECT " + iClientId.ToString() + " UNION SELECT id_from FROM cClientLinks WHERE id_to = " + iClientId.ToString() + " UNION SELECT id_to FROM cClientLinks WHERE id_from = " + iClientId.ToString() + "), " +
                              @" cats(id) AS (SELECT id FROM iCategory WHERE (id = " + iCatId.ToString() + @")  UNION ALL SELECT nx.id FROM iCategory AS nx,cats WHERE nx.parent_id = cats.id)  SELECT a.* FROM CompletedForms AS a " +
                              " INNER JOIN SmartForms AS b on a.form_id = b.id " +
                              " WHERE a.org_id = " + iOrgId.ToString() +
                              " AND (-1 = " + iSmartFormId.ToString() + " OR a.form_id = " + iSmartFormId.ToString() + ") " +
                              " AND (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") " +
                              " AND (-1 = " + iOffId.ToString() + " OR a.off_id IN (0, " + iOffId.ToString() + ")) " + //VSTF-1684
                              " AND (a.student_id IS NULL OR -1 = " + iStudentId.ToString() + " OR a.student_id = " + iStudentId.ToString() + ") " +  //VSTF-2414
                              " AND (-1 = " + iCatId.ToString() + " OR b.cat_id IN (SELECT id FROM cats)) " +
                              " AND " + (iClientId == -1 ? "a.client_id IS NULL" : " a.client_id IN (SELECT id FROM xClients) ") +
                              " AND (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ")";

                SqlCommand command = new SqlCommand(sSQL, conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            CompletedForm item = new CompletedForm(dr);
                            ret.Add(item);

                            // As in SmartFormGet, each item load replaces iErr, so after the loop
                            // it reflects only the last load.
                            if (iGetItems)
                                item.Items = CompletedFormItemGet(item.Id, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Dates go into the array as Ticks, so they travel through JSON as plain numbers. Element
        /// order is org, office, client, status, get-items flag, from, to.
        /// </summary>
        public static List<CompletedForm> CompletedFormGetByDate(int iOrgId, int iOffId, int iClientId, StatusType iStatus, bool iGetItems, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            return CompletedFormGetByDate(new object[] { iOrgId, iOffId, iClientId, iStatus, iGetItems, iFrom.Ticks, iTo.Ticks }, out iErr);
        }

        /// <summary>
        /// Lists completed forms within a date range, filtered by org, office, client and status
        /// inside the CompletedFormGetByDate procedure. How -1 values and the range ends are
        /// treated is up to that procedure.
        /// </summary>
        public static List<CompletedForm> CompletedFormGetByDate(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<CompletedForm> ret = new List<CompletedForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CompletedFormGetByDate"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<CompletedForm>>(retVal);
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int iClientId = Convert.ToInt32(iArgs[2]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[3]);
                bool iGetItems = Convert.ToBoolean(iArgs[4]);
                // new DateTime(long) rebuilds the moment but not its DateTimeKind, so the values
                // are Unspecified. Ticks outside DateTime's range throw
                // ArgumentOutOfRangeException here, before the try, and reach the caller.
                DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[5]));
                DateTime iTo = new DateTime(Convert.ToInt64(iArgs[6]));

                SqlConnection conn = ConnectionManager.SqlConnect();
                string sqlStr = "CompletedFormGetByDate";

                SqlDataReader dr = null;
                SqlCommand command = new SqlCommand(sqlStr, conn);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                command.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;
                command.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
                command.Parameters.Add("@status", SqlDbType.Int).Value = (short)iStatus;
                // SqlDbType.DateTime covers a narrower range than DateTime and starts in 1753, so
                // an open start such as DateTime.MinValue fails at execution and ends up in iErr.
                command.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = iFrom;
                command.Parameters.Add("@tto", SqlDbType.DateTime).Value = iTo;

                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            CompletedForm item = new CompletedForm(dr);
                            ret.Add(item);

                            if (iGetItems)
                                item.Items = CompletedFormItemGet(item.Id, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Element order is completed form id, org, user, then the new status.
        /// </summary>
        public static bool CompletedFormUpdateStatus(int iCompletedFormId, int iOrgId, int iUserId, StatusType iNewStatus, out Exception iErr)
        {
            return CompletedFormUpdateStatus(new object[] { iCompletedFormId, iOrgId, iUserId, iNewStatus }, out iErr);
        }

        /// <summary>
        /// Changes a completed form's status where id and org match. True means the UPDATE ran, not
        /// that a row changed.
        /// </summary>
        public static bool CompletedFormUpdateStatus(object[] iArgs, out Exception iErr)
        {
            bool ret = false;
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CompletedFormUpdateStatus"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<bool>(retVal);
            }
            else
            {
                int iCompletedFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                StatusType iNewStatus = (StatusType)Convert.ToInt16(iArgs[3]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(
                            @" UPDATE CompletedForms SET status = " + ((short)iNewStatus).ToString() + @" WHERE id = " + iCompletedFormId.ToString() + @" AND org_id = " + iOrgId.ToString(), conn);
                command.CommandType = CommandType.Text;
                try
                {
                    command.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        #endregion

        #region Completed Form Item

        private static CompletedFormItem CompletedFormItemSave(CompletedFormItem iCompletedFormItem, SqlConnection iConn, SqlTransaction iTrx, out Exception ioErr)
        {
            SqlCommand command = new SqlCommand("CompletedFormItemSave", iConn, iTrx);
            command.CommandType = CommandType.StoredProcedure;
            ioErr = null;

            if (iCompletedFormItem.Value == null)
                iCompletedFormItem.Value = "";

            command.Parameters.Add("@cf_id", SqlDbType.Int);
            command.Parameters.Add("@sfi_id", SqlDbType.Int);
            command.Parameters.Add("@val", SqlDbType.NVarChar);
            command.Parameters["@cf_id"].Value = iCompletedFormItem.CompletedFormId;
            command.Parameters["@sfi_id"].Value = iCompletedFormItem.SmartFormItemId;
            command.Parameters["@val"].Value = iCompletedFormItem.Value;

            command.Parameters.Add("@id", SqlDbType.Int);
            command.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            command.Parameters["@id"].Value = iCompletedFormItem.Id;
            try
            {
                command.ExecuteNonQuery();
                iCompletedFormItem.Id = Convert.ToInt32(command.Parameters["@id"].Value);
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (command != null) command.Dispose();
            }
            return iCompletedFormItem;
        }

        /// <summary>
        /// Loads every answer row of one completed form on a separate connection. On an error it
        /// returns the rows read so far along with that error, which is also logged.
        /// </summary>
        private static List<CompletedFormItem> CompletedFormItemGet(int iCompletedFormId, out Exception ioErr)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand command = new SqlCommand("SELECT * FROM CompletedFormItems WHERE cf_id = " + iCompletedFormId.ToString(), conn);
            command.CommandType = CommandType.Text;
            ioErr = null;
            List<CompletedFormItem> ret = new List<CompletedFormItem>();
            SqlDataReader dr = null;
            try
            {
                dr = command.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ret.Add(new CompletedFormItem(dr));
                    }
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
                LogDAO.Write("FormDAO.SmartFormItemGetById", "BLUE", ex, EventLogEntryType.Error);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
                if (command != null) command.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }

        #endregion

        #region Client Form

        /// <summary>
        /// Element order is the client form, then the org id.
        /// </summary>
        public static ClientForm ClientFormSave(ClientForm iForm, int iOrgId, out Exception iErr)
        {
            return ClientFormSave(new object[] { iForm, iOrgId }, out iErr);
        }

        /// <summary>
        /// Inserts or updates a client form record through the ClientFormSave procedure, without a
        /// transaction. The template and the user are referenced by ids read from ret.Form and
        /// ret.FilledOutBy, so both objects must be set. The org comes from the argument, not from
        /// the record.
        /// </summary>
        public static ClientForm ClientFormSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ClientForm ret = new ClientForm();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientFormSave"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<ClientForm>(retVal);
            }
            else
            {
                if (iArgs[0] is JObject)
                    ret = JsonConvert.DeserializeObject<ClientForm>(iArgs[0].ToString());
                else
                    ret = (ClientForm)iArgs[0];

                int iOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand("ClientFormSave", conn);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("@smartform_id", SqlDbType.Int).Value = ret.Form.Id;
                command.Parameters.Add("@client_id", SqlDbType.Int).Value = ret.ClientId;
                command.Parameters.Add("@user_id", SqlDbType.Int).Value = ret.FilledOutBy.Id;
                command.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                command.Parameters.Add("@status_id", SqlDbType.TinyInt).Value = (short)ret.Status;
                command.Parameters.Add("@filename", SqlDbType.NVarChar).Value = ret.Filename;
                // The bool goes straight into the Bit parameter, which SqlClient stores as 1 or 0.
                command.Parameters.Add("@visibleToAll", SqlDbType.Bit).Value = ret.VisibleToAll;
                command.Parameters.Add("@id", SqlDbType.Int);
                command.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                command.Parameters["@id"].Value = ret.Id;
                try
                {
                    command.ExecuteNonQuery();
                    ret.Id = Convert.ToInt32(command.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();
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
        /// Element order is record id, org, user, then the load-template and load-user flags.
        /// </summary>
        public static ClientForm ClientFormGetById(int ClientFormId, int iOrgId, int iUserId, bool GetSmartForm, bool GetUser, out Exception iErr)
        {
            return ClientFormGetById(new object[] { ClientFormId, iOrgId, iUserId, GetSmartForm, GetUser }, out iErr);
        }

        /// <summary>
        /// Loads one client form the user may see. Its org must be 0 or the given org, and it must
        /// either be visible to all or have a user_id equal to the given user or to 2. GetSmartForm
        /// reloads the template without items. GetUser replaces the FilledOutBy built from the row
        /// with the record UserDAO returns.
        /// </summary>
        public static ClientForm ClientFormGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ClientForm ret = new ClientForm();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientFormGetById"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<ClientForm>(retVal);
            }
            else
            {
                int ClientFormId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                bool GetSmartForm = Convert.ToBoolean(iArgs[3]);
                bool GetUser = Convert.ToBoolean(iArgs[4]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand("SELECT * FROM cClientForms WHERE id = " + ClientFormId.ToString() +
                    " AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + "))", conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        dr.Read();
                        ret = new ClientForm(dr);

                        // These nested loads run while this reader's connection is still open,
                        // each on a connection of its own, and each one replaces iErr.
                        if (GetSmartForm)
                            ret.Form = FormDAO.SmartFormGetById(ret.Form.Id, iOrgId, iUserId, false, out iErr);

                        if (GetUser)
                            ret.FilledOutBy = UserDAO.GetUserById(ret.FilledOutBy.Id, iOrgId, CompactType.All, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Element order is client id, template id (-1 for any), org, user, then the two load
        /// flags.
        /// </summary>
        public static List<ClientForm> ClientFormGetByClientId(int ClientId, int SmartFormId, int iOrgId, int iUserId, bool GetSmartForm, bool GetUser, out Exception iErr)
        {
            return ClientFormGetByClientId(new object[] { ClientId, SmartFormId, iOrgId, iUserId, GetSmartForm, GetUser }, out iErr);
        }

        /// <summary>
        /// Lists client forms for a client and its directly linked clients, newest timeStamp first.
        /// The org and visibility rules are the same as in ClientFormGetById.
        /// </summary>
        public static List<ClientForm> ClientFormGetByClientId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ClientForm> ret = new List<ClientForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientFormGetByClientId"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<ClientForm>>(retVal);
            }
            else
            {
                int ClientId = Convert.ToInt32(iArgs[0]);
                int SmartFormId = Convert.ToInt32(iArgs[1]);
                int iOrgId = Convert.ToInt32(iArgs[2]);
                int iUserId = Convert.ToInt32(iArgs[3]);
                bool GetSmartForm = Convert.ToBoolean(iArgs[4]);
                bool GetUser = Convert.ToBoolean(iArgs[5]);

                string sql;
                // A template id of -1 drops the smartform_id condition; any other value adds it.
                // Otherwise the two queries are identical.
                if (SmartFormId == -1)
                {
                    sql = @"WITH xClients(id) AS (SELECT " + ClientId.ToString() + " UNION SELECT id_from FROM cClientLinks WHERE id_to = " + ClientId.ToString() + " UNION SELECT id_to FROM cClientLinks WHERE id_from = " + ClientId.ToString() + ") " +
                        "SELECT * FROM cClientForms  WHERE client_id IN (SELECT id FROM xClients)  AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + ")) ORDER BY timeStamp DESC";
                }
                else
                {
                    sql = @"WITH xClients(id) AS (SELECT " + ClientId.ToString() + " UNION SELECT id_from FROM cClientLinks WHERE id_to = " + ClientId.ToString() + " UNION SELECT id_to FROM cClientLinks WHERE id_from = " + ClientId.ToString() + ") " +
                        "SELECT * FROM cClientForms  WHERE client_id IN (SELECT id FROM xClients)  AND smartform_id = " + SmartFormId.ToString() +
                        " AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + ")) ORDER BY timeStamp DESC";
                }

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(sql, conn);
                command.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            ClientForm item = new ClientForm(dr);

                            // Template and user are loaded for each row before it is added, so
                            // with both flags set every row costs two more lookups.
                            if (GetSmartForm)
                                item.Form = FormDAO.SmartFormGetById(item.Form.Id, iOrgId, iUserId, false, out iErr);
                            if (GetUser)
                                item.FilledOutBy = UserDAO.GetUserById(item.FilledOutBy.Id, iOrgId, CompactType.All, out iErr);

                            ret.Add(item);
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
                    if (command != null) command.Dispose();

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
        /// Deletes a client form only when the org and visibility rules of the single read let this
        /// user see it. There is no networked branch, so this always runs SQL on the local
        /// connection. True means the DELETE ran, even if it matched nothing, and errors are also
        /// logged.
        /// </summary>
        public static bool ClientFormDelete(int ClientFormId, int iOrgId, int iUserId, out Exception ioErr)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand command = new SqlCommand("DELETE cClientForms WHERE id = " + ClientFormId.ToString() +
                " AND (org_id = 0 OR org_id = " + iOrgId.ToString() + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId.ToString() + "))", conn);
            command.CommandType = CommandType.Text;
            bool ret = false;
            ioErr = null;
            try
            {
                command.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception ex)
            {
                ioErr = ex;
                LogDAO.Write("FormDAO.ClientFormDelete", "BLUE", ex, EventLogEntryType.Error);
            }
            finally
            {
                if (command != null) command.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Element order is record id, then the new status.
        /// </summary>
        public static bool ClientFormUpdateStatus(int iClientFormId, StatusType iStatus, out Exception iErr)
        {
            return ClientFormUpdateStatus(new object[] { iClientFormId, iStatus }, out iErr);
        }

        /// <summary>
        /// Sets a client form's status, matched on its id alone, with no org or user condition.
        /// </summary>
        public static bool ClientFormUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientFormUpdateStatus"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<bool>(retVal);
            }
            else
            {
                int iClientFormId = Convert.ToInt32(iArgs[0]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand command = new SqlCommand(
                            @"UPDATE cClientForms SET status_id = " + ((short)iStatus).ToString() + @" WHERE id = " + iClientFormId.ToString(), conn);
                command.CommandType = CommandType.Text;
                try
                {
                    command.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (command != null) command.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Element order is org, template, user, client, student, category group, status, get-items
        /// flag, office.
        /// </summary>
        public static List<CompletedForm> CompletedFormGetByCategoryGroup(int iOrgId, int iSmartFormId, int iUserId, int iClientId, int iStudentId, int iCatGroupId, StatusType iStatus, bool iGetItems, int iOffId, out Exception iErr)
        {
            return CompletedFormGetByCategoryGroup(new object[] { iOrgId, iSmartFormId, iUserId, iClientId, iStudentId, iCatGroupId, iStatus, iGetItems, iOffId }, out iErr);
        }

        /// <summary>
        /// Filters like CompletedFormGet but by category group instead of category, all evaluated
        /// by a stored procedure that receives every value, including the -1 ones. An eight-element
        /// array again leaves the office at -1.
        /// </summary>
        public static List<CompletedForm> CompletedFormGetByCategoryGroup(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<CompletedForm> ret = new List<CompletedForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CompletedFormGetByCategoryGroup"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<CompletedForm>>(retVal);
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iSmartFormId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                int iClientId = Convert.ToInt32(iArgs[3]);
                int iStudentId = Convert.ToInt32(iArgs[4]);
                int iCatGroupId = Convert.ToInt32(iArgs[5]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[6]);
                bool iGetItems = Convert.ToBoolean(iArgs[7]);
                int iOffId = iArgs.Length > 8 ? Convert.ToInt32(iArgs[8]) : -1;//VSTF-1684

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlDataReader dr = null;

                string sqlStr = "CompletedFormGetByCategoryGroup_210218";
                SqlCommand command = new SqlCommand(sqlStr, conn);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                command.Parameters.Add("@smartform_id", SqlDbType.Int).Value = iSmartFormId;
                command.Parameters.Add("@user_id", SqlDbType.Int).Value = iUserId;
                command.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
                command.Parameters.Add("@student_id", SqlDbType.Int).Value = iStudentId;
                command.Parameters.Add("@status", SqlDbType.Int).Value = (short)iStatus;
                command.Parameters.Add("@cg_id", SqlDbType.Int).Value = iCatGroupId;
                command.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;//VSTF-1684
                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            CompletedForm item = new CompletedForm(dr);
                            ret.Add(item);

                            if (iGetItems)
                                item.Items = CompletedFormItemGet(item.Id, out iErr);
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

                    if (command != null) command.Dispose();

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
        /// Element order is org, office, user, category group, status, then the get-items flag.
        /// </summary>
        public static List<SmartForm> SmartFormGetByCategoryGroup(int iOrgId, int iOffId, int iUserId, int iCatGroupId, StatusType iStatus, bool iGetItems, out Exception iErr)
        {
            return SmartFormGetByCategoryGroup(new object[] { iOrgId, iOffId, iUserId, iCatGroupId, iStatus, iGetItems }, out iErr);
        }

        /// <summary>
        /// Lists templates by category group through a stored procedure and, when asked, loads each
        /// form's items on a connection of its own.
        /// </summary>
        public static List<SmartForm> SmartFormGetByCategoryGroup(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<SmartForm> ret = new List<SmartForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SmartFormGetByCategoryGroup"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<SmartForm>>(retVal);
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                int iCatGroupId = Convert.ToInt32(iArgs[3]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[4]);
                bool iGetItems = Convert.ToBoolean(iArgs[5]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand command = new SqlCommand("SmartFormGetByCategoryGroup", conn);
                command.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = null;

                command.Parameters.Add("@org_id", SqlDbType.Int);
                command.Parameters.Add("@off_id", SqlDbType.Int);
                command.Parameters.Add("@user_id", SqlDbType.Int);
                command.Parameters.Add("@cg_id", SqlDbType.Int);
                command.Parameters.Add("@status", SqlDbType.Int);
                command.Parameters["@org_id"].Value = iOrgId;
                command.Parameters["@off_id"].Value = iOffId;
                command.Parameters["@user_id"].Value = iUserId;
                command.Parameters["@cg_id"].Value = iCatGroupId;
                // The int cast gives the same number as the short casts used elsewhere, so @status
                // receives the same value.
                command.Parameters["@status"].Value = (int)iStatus;

                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            SmartForm item = new SmartForm(dr);
                            ret.Add(item);

                            if (iGetItems)
                                item.Items = SmartFormItemGet(item.Id, out iErr);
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
                    if (command != null) command.Dispose();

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
        /// Element order is template id, student id, then the get-items flag.
        /// </summary>
        public static List<CompletedForm> ClinicalCompletedFormsGetByStudent(int iSmartFormId, int iStudentId, bool iGetItems, out Exception iErr)
        {
            return ClinicalCompletedFormsGetByStudent(new object[] { iSmartFormId, iStudentId, iGetItems }, out iErr);
        }

        /// <summary>
        /// Lists the completed forms of one template for one student through the
        /// CompletedFormGetByStudent procedure, which takes no org parameter.
        /// </summary>
        public static List<CompletedForm> ClinicalCompletedFormsGetByStudent(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<CompletedForm> ret = new List<CompletedForm>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClinicalCompletedFormsGetByStudent"), inputRequestJson, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<List<CompletedForm>>(retVal);
            }
            else
            {
                int iSmartFormId = Convert.ToInt32(iArgs[0]);
                int iStudentId = Convert.ToInt32(iArgs[1]);
                bool iGetItems = Convert.ToBoolean(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand command = new SqlCommand("CompletedFormGetByStudent", conn);
                command.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = null;
                command.Parameters.Add("@smartform_id", SqlDbType.Int);
                command.Parameters.Add("@student_id", SqlDbType.Int);
                command.Parameters["@smartform_id"].Value = iSmartFormId;
                command.Parameters["@student_id"].Value = iStudentId;

                try
                {
                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            CompletedForm item = new CompletedForm(dr);

                            if (iGetItems)
                                item.Items = CompletedFormItemGet(item.Id, out iErr);

                            ret.Add(item);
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
                    if (command != null) command.Dispose();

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
        /// Lists the templates with type value 3 and the given status for which the student has at
        /// least one completed form in the org. There is no networked branch. The org filters only
        /// the completed forms, not the templates themselves. GROUP BY in the subquery just
        /// collapses repeated form ids, which IN would accept either way.
        /// </summary>
        public static List<SmartForm> GetAllFilledOutGeniusFormsByStudentId(int iOrgId, int iStudentId, StatusType iStatus, bool iGetItems, out Exception iErr)
        {
            iErr = null;
            List<SmartForm> ret = new List<SmartForm>();

            SqlConnection conn = ConnectionManager.SqlConnect();

            SqlCommand command = new SqlCommand(String.Format(@"SELECT * FROM SmartForms WHERE id IN (SELECT form_id FROM CompletedForms WHERE org_id = {0} AND student_id = {1} GROUP BY form_id) AND typ = 3 AND status = {2}", iOrgId, iStudentId, (int)iStatus), conn);
            command.CommandType = CommandType.Text;
            SqlDataReader dr = null;

            try
            {
                dr = command.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        SmartForm item = new SmartForm(dr);
                        ret.Add(item);

                        if (iGetItems)
                            item.Items = SmartFormItemGet(item.Id, out iErr);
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
                if (command != null) command.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Rejects ids of 0 or below before any remote or database call, returning -1 with an
        /// error.
        /// </summary>
        public static int GetCompletedFormSavedSequentialCounter(int iCompletedFormId, out Exception iErr)
        {
            iErr = null;
            int ret = -1;

            if (iCompletedFormId <= 0)
            {
                iErr = new Exception("It's not a valid Completed form!");
                return ret;
            }

            return GetCompletedFormSavedSequentialCounter(new object[] { iCompletedFormId }, out iErr);
        }

        /// <summary>
        /// Reads the stored counter inside a short transaction of its own and commits when the read
        /// succeeded. A result of -1 means no row, a failed read or a rollback. A networked client
        /// sends the request as POST.
        /// </summary>
        public static int GetCompletedFormSavedSequentialCounter(object[] iArgs, out Exception iErr)
        {
            int ret = -1;
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string inputRequestJson = JsonConvert.SerializeObject(iArgs);
                string retVal = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetCompletedFormSavedSequentialCounter"), inputRequestJson, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(retVal))
                    ret = JsonConvert.DeserializeObject<int>(retVal);
            }
            else
            {
                int iCompletedFormId = Convert.ToInt32(iArgs[0]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlTransaction trx = conn.BeginTransaction();

                try
                {
                    // With four arguments, overload resolution picks the
                    // connection-and-transaction version, so this call does not recurse into
                    // itself.
                    ret = GetCompletedFormSavedSequentialCounter(iCompletedFormId, conn, trx, out iErr);

                    if (iErr == null)
                        trx.Commit();
                    else
                    {
                        trx.Rollback();
                        ret = -1;
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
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
        /// Reads sequential_counter for one completed form on the caller's connection and
        /// transaction and leaves both open. If several rows came back the last would win, and none
        /// leaves -1. A NULL column makes Convert.ToInt32 throw InvalidCastException, which ends up
        /// in iErr with the result -1.
        /// </summary>
        public static int GetCompletedFormSavedSequentialCounter(int iCompletedFormId, SqlConnection iConn, SqlTransaction iTrx, out Exception iErr)
        {
            iErr = null;
            int ret = -1;

            SqlCommand command = new SqlCommand(String.Format(@"SELECT sequential_counter FROM CompletedForms WHERE id ={0}", iCompletedFormId), iConn, iTrx);
            command.CommandType = CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                dr = command.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ret = Convert.ToInt32(dr["sequential_counter"]);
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
                if (command != null) command.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Sets or clears the webCompatible bit of one template on the caller's connection and
        /// transaction. The UPDATE runs through ExecuteReader, which yields no rows here, and
        /// reaching the next line counts as success. The reader is closed in finally, because the
        /// connection can't run the caller's next command while a reader is open on it.
        /// </summary>
        public static bool UpdateSmartFormWebCompatible(int iSmartFormId, bool isWebCompatible, SqlConnection iConn, SqlTransaction iTrx, out Exception iErr)
        {
            iErr = null;
            bool ret = false;

            SqlCommand command = new SqlCommand(String.Format(@"UPDATE SmartForms SET webCompatible = {0} WHERE id = {1}", isWebCompatible ? 1 : 0, iSmartFormId), iConn, iTrx);
            command.CommandType = CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                dr = command.ExecuteReader();
                ret = true;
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
                if (command != null) command.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Lists the templates of one org whose status value is 1 and whose webCompatible bit is
        /// set, for the given office or with no office at all. Unlike SmartFormGet, org 0 rows are
        /// not included, and it is a null off_id, not 0, that admits every office. There is no
        /// networked branch.
        /// </summary>
        public static List<SmartForm> GetAllWebCompatibleSmartForms(int iOrgId, int iOfficeId, bool iGetItems, out Exception iErr)
        {
            iErr = null;
            List<SmartForm> ret = new List<SmartForm>();

            SqlConnection conn = ConnectionManager.SqlConnect();

            SqlCommand command = new SqlCommand(String.Format(@"SELECT * FROM SmartForms WHERE org_id = {0} AND (off_id = {1} OR off_id IS NULL ) AND status = 1 AND webCompatible = 1", iOrgId, iOfficeId), conn);
            command.CommandType = CommandType.Text;
            SqlDataReader dr = null;

            try
            {
                dr = command.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        SmartForm item = new SmartForm(dr);
                        ret.Add(item);

                        if (iGetItems)
                            item.Items = SmartFormItemGet(item.Id, out iErr);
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
                if (command != null) command.Dispose();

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
