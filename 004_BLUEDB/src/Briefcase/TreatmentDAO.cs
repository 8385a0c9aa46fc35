/*
 * Reads and writes treatments, the tree of treatment items under each treatment, and the action
 * items attached to those items, using SQL Server tables and stored procedures. Each operation has
 * a typed overload that packs its arguments into an object array, and an object[] overload that
 * does the work. When Utils.IsRemoting is set, that overload sends the array as JSON to a web API.
 * Otherwise it reads the array by position and runs the database work itself. Loading a treatment
 * also loads its items, and the item loader rebuilds the parent-child tree and fetches products,
 * properties and action items for each item. Saving a treatment writes the header, the items and
 * the action items in one transaction over one shared connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using BLUE.Global.DAO;
using BLUE.Abstract.Briefcase;
using Newtonsoft.Json;

namespace BLUE.DB.Briefcase
{

    /// <summary>
    /// Stateless static data-access class. Every public method reports database errors raised
    /// inside its try block through an out Exception rather than throwing them, and returns a
    /// default-constructed object, an empty list or false in that case. Each call opens and closes
    /// its own connection, except the private item and action-item save methods, which can run on a
    /// connection and transaction that the caller owns.
    /// </summary>
    public class TreatmentDAO
    {
        /// <summary>
        /// Packs the arguments as org, client, type, status, office. The object[] overload reads
        /// them back by these positions, so the order must stay the same in both places.
        /// </summary>
        public static Treatment TreatmentGetRecent(int iOrgId, int iClientId, TreatmentTypes iTreatmentType, StatusType iStatus, int iOffId, out Exception iErr)
        {
            return TreatmentGetRecent(new object[] { iOrgId, iClientId, iTreatmentType, iStatus, iOffId }, out iErr);
        }
        /// <summary>
        /// Returns the newest matching treatment, with its item tree loaded, or a new empty
        /// Treatment when nothing matches. In the remote branch, the server's JSON replaces that
        /// default only when the call reports no error and the response is not blank.
        /// </summary>
        public static Treatment TreatmentGetRecent(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Treatment Treatment = new Treatment();
            // Remote path: the whole argument array is serialized as a JSON array, and lArguments
            // is reused to hold the response text. SendWebApiRequest sets iErr, and that value
            // decides whether the response is deserialized.
            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentGetRecent"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    Treatment = JsonConvert.DeserializeObject<Treatment>(lArguments);
                }
            }
            else //dao
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lClientId = Convert.ToInt32(iArgs[1]);
                // Convert.ToInt16 accepts both a boxed enum and a plain number, so this cast works
                // whether the array came from the typed overload or from deserialized JSON.
                TreatmentTypes lTreatmentType = (TreatmentTypes)Convert.ToInt16(iArgs[2]);
                StatusType lStatus = (StatusType)Convert.ToInt16(iArgs[3]);
                // The office id is optional. An array with only four entries gets -1, and -1 turns
                // off the office filter in the query below.
                int lOffId = (iArgs.Length > 4) ? Convert.ToInt32(iArgs[4]) : -1;

                SqlConnection conn = ConnectionManager.SqlConnect();
                // A value of -1 for office or type acts as a wildcard through the "(-1 = x OR
                // column = x)" pattern. For example, lOffId = -1 produces "-1 = -1", which is true
                // for every row, so office is not filtered, while lOffId = 7 keeps only rows with
                // off_id 7. Status is always filtered. TOP(1) combined with ORDER BY tcreated DESC
                // picks the row created most recently.
                SqlCommand comm = new SqlCommand("SELECT TOP(1) a.*" +
                                                   " FROM Treatments AS a" +
                                                  " WHERE a.client_id = " + lClientId + " AND a.org_id = " + lOrgId +
                                                  " AND (-1 = " + lOffId + " OR a.off_id = " + lOffId + ")" +
                                                  " AND (-1 = " + (Int16)lTreatmentType + " OR a.typ = " + (Int16)lTreatmentType + ")" +
                                                  " AND status=" + (Int16)lStatus +
                                                  " ORDER BY a.tcreated DESC", conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    // The HasRows check avoids reading from an empty result. With no rows, the
                    // default Treatment from the start of the method is returned.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        Treatment = new Treatment(dr);
                        // TreatmentItemGet opens a separate connection while this reader is still
                        // open. Its iErr becomes this call's error, but the treatment header read
                        // above is still returned.
                        Treatment.TreatmentItems = TreatmentItemGet(Treatment.Id, true, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    // Runs on success and on failure. It closes the reader before disposing the
                    // command and the connection that the reader depends on.
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return Treatment;
        }
        /// <summary>
        /// Packs the treatment and the two flags in this order. The flags choose whether items, and
        /// then action items, are written after the header.
        /// </summary>
        public static Treatment TreatmentSave(Treatment iTreatment, bool iSaveTreatmentItems, bool iSaveTreatmentActionItems, out Exception iErr)
        {
            return TreatmentSave(new object[] { iTreatment, iSaveTreatmentItems, iSaveTreatmentActionItems }, out iErr);
        }
        /// <summary>
        /// Saves the header through the stored procedure. If item saving is enabled, each item in
        /// the flattened item list is then saved, together with its action items and its resolved
        /// parent link, all in one transaction. The Treatment is returned with the Id the procedure
        /// assigned, or with Id = -1 when an item-level error caused a rollback.
        /// </summary>
        public static Treatment TreatmentSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Treatment Treatment = new Treatment();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentSave"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    Treatment = JsonConvert.DeserializeObject<Treatment>(lArguments);
                }
            }
            else //dao
            {
                // After a JSON round trip, iArgs[0] arrives as a JObject rather than a Treatment.
                // It is re-read from its JSON text. Any other value is cast directly and must
                // already be a Treatment.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject) Treatment = JsonConvert.DeserializeObject<Treatment>(iArgs[0].ToString()); else Treatment = (Treatment)iArgs[0];
                bool lSaveTreatmentItems = Convert.ToBoolean(iArgs[1]);
                bool lSaveTreatmentActionItems = Convert.ToBoolean(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // Every command in this save, including those issued by the item, action-item and
                // product-property helpers, receives trx. SqlClient refuses to run a command on a
                // connection that has a pending local transaction unless the command is enlisted
                // in that transaction.
                SqlTransaction trx = conn.BeginTransaction();
                SqlCommand comm = new SqlCommand("TreatmentSave_170314", conn, trx);
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@org_id", SqlDbType.Int).Value = Treatment.OrgId;
                comm.Parameters.Add("@off_id", SqlDbType.Int).Value = Treatment.OffId;
                comm.Parameters.Add("@user_id", SqlDbType.Int).Value = Treatment.UserId;
                comm.Parameters.Add("@client_id", SqlDbType.Int).Value = Treatment.ClientId;
                comm.Parameters.Add("@typ", SqlDbType.Int).Value = (Int16)Treatment.TreatmentType;
                comm.Parameters.Add("@preTreatment_id", SqlDbType.Int).Value = Treatment.PreviousTreatmentId;
                comm.Parameters.Add("@name", SqlDbType.NVarChar).Value = Treatment.Name;
                comm.Parameters.Add("@dsc", SqlDbType.NVarChar).Value = Treatment.Description;
                comm.Parameters.Add("@filenames", SqlDbType.NVarChar).Value = Treatment.FilenamesDB;
                comm.Parameters.Add("@reference_id", SqlDbType.Int).Value = Treatment.ReferenceId;
                comm.Parameters.Add("@status", SqlDbType.Int).Value = (Int16)Treatment.Status;
                comm.Parameters.Add("@fill_typ", SqlDbType.Int).Value = (Int16)Treatment.FillingDetailType;
                comm.Parameters.Add("@viewUpdated_typ", SqlDbType.Int).Value = (Int16)Treatment.ViewsUpdated;
                // @id is both input and output: the current Id goes in, and the value the
                // procedure leaves in @id is read back after execution.
                comm.Parameters.Add("@id", SqlDbType.Int);
                comm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                comm.Parameters["@id"].Value = Treatment.Id;
                try
                {
                    comm.ExecuteNonQuery();
                    // The header's Id must be known before the item loop, because every item and
                    // action item is stamped with it as TreatmentId.
                    Treatment.Id = Convert.ToInt32(comm.Parameters["@id"].Value);

                    // Maps each item's client-side InternalId to the database Id returned when
                    // that item was saved. Child items use this map to find their parent's real
                    // Id.
                    Dictionary<int, int> lIdDictionary = new Dictionary<int, int>();
                    if (lSaveTreatmentItems)
                    {
                        // Each parent must come before its children in this list. If a child comes
                        // first, its InternalParentId is not yet in the dictionary, the error
                        // below is raised, and the whole save is rolled back.
                        List<TreatmentItem> lFlattenedList = Treatment.GetFlattenChildList();
                        for (int lIndex = 0; lIndex < lFlattenedList.Count; lIndex++)
                        {
                            TreatmentItem lTI = lFlattenedList[lIndex];
                            lTI.TreatmentId = Treatment.Id;
                            // First save of the item. It still carries its internal ids, and the
                            // Id returned here is what the action items and the dictionary use.
                            lTI = TreatmentItemSave(lTI, conn, trx, out iErr);
                            if (iErr != null) { break; }

                            if (lSaveTreatmentActionItems)
                            {
                                // Action items are linked to the item's database Id. Their
                                // internal attacher id is cleared to -1, because the real link is
                                // already known at this point.
                                foreach (TreatmentActionItem lTAI in lTI.TreatmentActionItems)
                                {
                                    lTAI.TreatmentId = Treatment.Id;
                                    lTAI.TreatmentItemIdAttacher = lTI.Id;
                                    lTAI.InternalTreatmentItemIdAttacher = -1;

                                    TreatmentActionItemSave(lTAI, conn, trx, out iErr);
                                    // This break leaves only the inner foreach. The check that
                                    // follows the loop is what ends the outer item loop.
                                    if (iErr != null) { break; }
                                }
                            }

                            if (iErr != null) { break; }

                            // Items with InternalId -1 are not mapped. If an InternalId appears
                            // twice, the first saved item keeps the mapping.
                            if (!lIdDictionary.ContainsKey(lTI.InternalId) && lTI.InternalId != -1) { lIdDictionary.Add(lTI.InternalId, lTI.Id); }
                            // A non-root item is saved a second time once its parent's database Id
                            // is known. For example, if the parent with InternalId 3 was saved as
                            // Id 57, a child with InternalParentId 3 gets TreatmentItemParentId 57
                            // and is written again with its internal ids reset to -1.
                            if (lTI.InternalParentId != -1)
                            {
                                if (lIdDictionary.ContainsKey(lTI.InternalParentId))
                                {
                                    lTI.TreatmentItemParentId = lIdDictionary[lTI.InternalParentId];

                                    lTI.InternalId = -1;
                                    lTI.InternalParentId = -1;

                                    // The second save sends the Id returned by the first save in
                                    // @id, together with the resolved parent id.
                                    lTI = TreatmentItemSave(lTI, conn, trx, out iErr);
                                    if (iErr != null) { break; }
                                }
                                else
                                {
                                    // Raised when the parent has not been saved earlier in the
                                    // loop. iErr being set leads to the rollback below.
                                    iErr = new Exception("Id of non-root element not found in Dictionary");
                                    break;
                                }
                            }
                            else
                            {
                                // Root items are also saved a second time, only to reset their
                                // internal ids to -1 in the database. The error from this call
                                // ends the loop and is checked at the commit step below.
                                lTI.InternalId = -1;
                                lTI.InternalParentId = -1;
                                lTI = TreatmentItemSave(lTI, conn, trx, out iErr);
                                if (iErr != null) { break; }
                            }
                        }
                    }
                    // Any error left in iErr by the header or item steps rolls back everything
                    // written so far. Setting Id to -1 tells the caller that the treatment was not
                    // stored. Only a clean run commits.
                    if (iErr != null) { trx.Rollback(); Treatment.Id = -1; } else { trx.Commit(); }
                }
                catch (Exception ex)
                {
                    // An exception from any step in the try block also undoes the whole
                    // transaction before being returned through iErr.
                    trx.Rollback();
                    iErr = ex;
                }
                finally
                {
                    // The transaction has already been committed or rolled back by now, so closing
                    // the connection does not leave work pending.
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return Treatment;
        }

        /// <summary>
        /// Packs treatment id then org id, which is the order the object[] overload reads them in.
        /// </summary>
        public static Treatment TreatmentGetById(int iTreatmentId, int iOrgId, out Exception iErr)
        {
            return TreatmentGetById(new object[] { iTreatmentId, iOrgId }, out iErr);
        }
        /// <summary>
        /// Loads one treatment by id, with its item tree, or returns an empty Treatment when no row
        /// matches.
        /// </summary>
        public static Treatment TreatmentGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Treatment Treatment = new Treatment();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentGetById"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    Treatment = JsonConvert.DeserializeObject<Treatment>(lArguments);
                }
            }
            else //dao
            {
                int lTreatmentId = Convert.ToInt32(iArgs[0]);
                int lOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // Rows with org_id 0 match for any org. For example, a lookup with lOrgId 12
                // returns a treatment whose org_id is either 12 or 0.
                SqlCommand comm = new SqlCommand("SELECT a.*" +
                                                   " FROM Treatments AS a" +
                                                  " WHERE a.id = " + lTreatmentId + " AND a.org_id IN (0, " + lOrgId + ")", conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        Treatment = new Treatment(dr);
                        // As in the other single-treatment loaders, the item loader's error
                        // replaces iErr while the header is kept.
                        Treatment.TreatmentItems = TreatmentItemGet(Treatment.Id, true, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return Treatment;
        }
        /// <summary>
        /// iTreatmentTypes is passed to the stored procedure as text. Its format is whatever the
        /// procedure expects.
        /// </summary>
        public static List<Treatment> TreatmentGet(int iOrgId, int iOffId, int iUserId, int iClientId, string iTreatmentTypes, StatusType iStatus, bool iGetItems, out Exception iErr)
        {
            return TreatmentGet(new object[] { iOrgId, iOffId, iUserId, iClientId, iTreatmentTypes, iStatus, iGetItems }, out iErr);
        }
        /// <summary>
        /// Returns the treatments produced by the stored procedure, in the order the procedure
        /// returns them. Each row becomes a Treatment without its items.
        /// </summary>
        public static List<Treatment> TreatmentGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Treatment> lTreatmentList = new List<Treatment>();
            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentGet"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentList = JsonConvert.DeserializeObject<List<Treatment>>(lArguments);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lUserId = Convert.ToInt32(iArgs[2]);
                int lClientId = Convert.ToInt32(iArgs[3]);
                string lTreatmentTypes = Convert.ToString(iArgs[4]);
                StatusType lStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                bool lGetItems = Convert.ToBoolean(iArgs[6]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("TreatmentsGet", conn);
                comm.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = null;
                comm.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                comm.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                comm.Parameters.Add("@user_id", SqlDbType.Int).Value = lUserId;
                comm.Parameters.Add("@client_id", SqlDbType.Int).Value = lClientId;
                // The types string goes to the procedure as NVarChar, unlike the single int type
                // used in the other calls.
                comm.Parameters.Add("@typ", SqlDbType.NVarChar).Value = lTreatmentTypes;
                // Status goes through Int16 and is sent as an int parameter, matching how status
                // is written elsewhere in this class.
                comm.Parameters.Add("@status", SqlDbType.Int).Value = (Int16)lStatus;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        Treatment lTreatment = null;
                        // Every row is read into a new Treatment, so an empty result leaves the
                        // list empty rather than null.
                        while (dr.Read())
                        {
                            lTreatment = new Treatment(dr);
                            lTreatmentList.Add(lTreatment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentList;
        }
        public static bool TreatmentUpdateStatus(int iTreatmentId, StatusType iNewStatus, out Exception iErr)
        {
            return TreatmentUpdateStatus(new object[] { iTreatmentId, iNewStatus }, out iErr);
        }
        /// <summary>
        /// Returns true only when exactly one row changed. An id that matches no row returns false
        /// with iErr left null, so callers must check both values.
        /// </summary>
        public static bool TreatmentUpdateStatus(object[] iArgs, out Exception iErr)
        {
            bool lRes = false;
            iErr = null;

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentUpdateStatus"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lRes = JsonConvert.DeserializeObject<bool>(lArguments);
                }
            }
            else
            {
                int lTreatmentId = Convert.ToInt32(iArgs[0]);
                StatusType lNewStatus = (StatusType)Convert.ToInt16(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("UPDATE Treatments SET status = " + (Int16)lNewStatus + " WHERE id = " + lTreatmentId + "", conn);
                comm.CommandType = CommandType.Text;
                try
                {
                    // ExecuteNonQuery returns the affected row count, and comparing it with 1
                    // turns that count into the result.
                    lRes = (comm.ExecuteNonQuery() == 1);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lRes;
        }
        /// <summary>
        /// Packs the parent treatment id then the org id.
        /// </summary>
        public static List<Treatment> TreatmentGetByParentId(int iTreatmentParentId, int iOrgId, out Exception iErr)
        {
            return TreatmentGetByParentId(new object[] { iTreatmentParentId, iOrgId }, out iErr);
        }
        /// <summary>
        /// Returns the treatments whose preTreatment_id equals the given id within one org. This is
        /// the column TreatmentSave fills from PreviousTreatmentId. Items are not loaded.
        /// </summary>
        public static List<Treatment> TreatmentGetByParentId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Treatment> lTreatmentList = new List<Treatment>();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentGetByParentId"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentList = JsonConvert.DeserializeObject<List<Treatment>>(lArguments);
                }
            }
            else
            {
                int lParentTreatmentId = Convert.ToInt32(iArgs[0]);
                int lOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SELECT a.* " +
                                                   "FROM Treatments AS a " +
                                                  "WHERE a.preTreatment_id = " + lParentTreatmentId + " AND a.org_id = " + lOrgId, conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        Treatment lTreatment = null;
                        while (dr.Read())
                        {
                            lTreatment = new Treatment(dr);
                            lTreatmentList.Add(lTreatment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentList;
        }
        public static Treatment TreatmentGetCurrentState(int iOrgId, int iClientId, out Exception iErr)
        {
            return TreatmentGetCurrentState(new object[] { iOrgId, iClientId }, out iErr);
        }
        /// <summary>
        /// Asks the stored procedure for the client's current treatment. Only the first returned
        /// row is used, and its item tree is loaded. With no rows, an empty Treatment is returned.
        /// </summary>
        public static Treatment TreatmentGetCurrentState(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Treatment Treatment = new Treatment();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentGetCurrentState"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    Treatment = JsonConvert.DeserializeObject<Treatment>(lArguments);
                }
            }
            else //dao
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lClientId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("TreatmentGetCurrentState", conn);
                comm.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = null;
                comm.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                comm.Parameters.Add("@client_id", SqlDbType.Int).Value = lClientId;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        Treatment = new Treatment(dr);
                        // Loads the item tree through a separate connection, as the other
                        // single-treatment loaders do.
                        Treatment.TreatmentItems = TreatmentItemGet(Treatment.Id, true, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return Treatment;
        }

        /// <summary>
        /// Saves one item on its own connection, without a transaction, and without touching its
        /// children or action items.
        /// </summary>
        public static TreatmentItem TreatmentItemSave(TreatmentItem iTreatmentItem, out Exception iErr)
        {
            return TreatmentItemSave(new object[] { iTreatmentItem }, out iErr);
        }
        /// <summary>
        /// When iArgs is null or empty, lArg is null and the default-constructed TreatmentItem is
        /// what gets saved.
        /// </summary>
        public static TreatmentItem TreatmentItemSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            TreatmentItem TreatmentItem = new TreatmentItem();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentItemSave"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    TreatmentItem = JsonConvert.DeserializeObject<TreatmentItem>(lArguments);
                }
            }
            else //dao
            {
                object lArg = (iArgs != null && iArgs.Length > 0) ? iArgs[0] : null;
                // A JObject from a JSON round trip is re-read as a TreatmentItem. Any other
                // non-null value must already be a TreatmentItem.
                if (lArg is Newtonsoft.Json.Linq.JObject) TreatmentItem = JsonConvert.DeserializeObject<TreatmentItem>(lArg.ToString()); else if (lArg != null) TreatmentItem = (TreatmentItem)lArg;
                // Null connection and transaction make the private overload open and close its own
                // connection.
                TreatmentItem = TreatmentItemSave(TreatmentItem, null, null, out iErr);
            }
            return TreatmentItem;
        }
        private static TreatmentItem TreatmentItemSave(TreatmentItem iTreatmentItem, SqlConnection iConn, SqlTransaction iTrx, out Exception ioErr)
        {
            ioErr = null;

            string lProcedure = "TreatmentItemSave_150119";

            SqlCommand comm = null;
            SqlConnection conn = null;
            if (iConn == null)
            {
                conn = ConnectionManager.SqlConnect();
                comm = new SqlCommand(lProcedure, conn);
            }
            else
            {
                conn = iConn;
                comm = new SqlCommand(lProcedure, conn, iTrx);
            }

            comm.CommandType = CommandType.StoredProcedure;
            comm.Parameters.Add("@t_id", SqlDbType.Int).Value = iTreatmentItem.TreatmentId;
            comm.Parameters.Add("@parent_id", SqlDbType.Int).Value = iTreatmentItem.TreatmentItemParentId;
            comm.Parameters.Add("@treatmentProd_typ", SqlDbType.Int).Value = (Int16)iTreatmentItem.TreatmentMedProductType;
            // Reads TreatmentMedProduct.Id, so the item must have a TreatmentMedProduct object
            // even when no product is chosen.
            comm.Parameters.Add("@product_id", SqlDbType.Int).Value = iTreatmentItem.TreatmentMedProduct.Id;
            comm.Parameters.Add("@visData", SqlDbType.NVarChar).Value = iTreatmentItem.VisualData;
            comm.Parameters.Add("@status", SqlDbType.Int).Value = (Int16)iTreatmentItem.Status;
            // The bool is written to the bit column as 1 or 0.
            comm.Parameters.Add("@local", SqlDbType.Bit).Value = (iTreatmentItem.LocalToSession ? 1 : 0);
            // The internal ids are stored as well. TreatmentSave relies on this when it saves
            // items a second time with both ids reset to -1.
            comm.Parameters.Add("@_id", SqlDbType.Int).Value = iTreatmentItem.InternalId;
            comm.Parameters.Add("@_parent_id", SqlDbType.Int).Value = iTreatmentItem.InternalParentId;
            comm.Parameters.Add("@val", SqlDbType.NVarChar).Value = iTreatmentItem.PerioVisualData;
            comm.Parameters.Add("@id", SqlDbType.Int);
            comm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            // The item's current Id is sent in, and the value left in @id after execution becomes
            // the item's Id.
            comm.Parameters["@id"].Value = iTreatmentItem.Id;

            try
            {
                comm.ExecuteNonQuery();
                iTreatmentItem.Id = Convert.ToInt32(comm.Parameters["@id"].Value);

                // The item's property links are replaced as a whole: all links are removed first
                // (-1 here), then the current list is added again. A remove or add error stops the
                // loop.
                MedProductDAO.MedProductPropertiesRemoveFromTreatmentItem(iTreatmentItem.Id, -1, conn, iTrx, out ioErr);
                // The property links are written with the Id just returned, so this must follow
                // the read-back of @id.
                foreach (MedProductProperty lMPP in iTreatmentItem.MedProductProperties)
                {
                    // The check comes before each add, so an error from the remove call, or from
                    // the previous add, stops further adds.
                    if (ioErr != null) break;
                    MedProductDAO.MedProductPropertiesAddToTreatmentItem(iTreatmentItem.Id, lMPP.Id, conn, iTrx, out ioErr);
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (comm != null) { comm.Dispose(); }
                // Only a connection opened by this method is closed here. A connection passed in
                // by the caller stays open for the rest of its transaction.
                if (iConn == null && conn != null) { conn.Close(); conn.Dispose(); }
            }
            return iTreatmentItem;
        }

        /// <summary>
        /// Packs the item id then the treatment id.
        /// </summary>
        public static TreatmentItem TreatmentItemGetById(int iTreatmentItemId, int iTreatmentId, out Exception iErr)
        {
            return TreatmentItemGetById(new object[] { iTreatmentItemId, iTreatmentId }, out iErr);
        }
        /// <summary>
        /// Loads one item, checked against its treatment id, together with its product and property
        /// links. The item's child items and action items are not loaded.
        /// </summary>
        public static TreatmentItem TreatmentItemGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            TreatmentItem lTreatmentItem = new TreatmentItem();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentItemGetById"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentItem = JsonConvert.DeserializeObject<TreatmentItem>(lArguments);
                }
            }
            else
            {
                int lTreatmentItemId = Convert.ToInt32(iArgs[0]);
                int lTreatmentId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SELECT a.* " +
                                                   "FROM TreatmentItems AS a " +
                                                  "WHERE a.id = " + lTreatmentItemId + " AND a.t_id = " + lTreatmentId, conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        lTreatmentItem = new TreatmentItem(dr);
                        // The product is fetched even when its id is 0 or negative, unlike
                        // TreatmentItemGet, which skips ids that are not positive.
                        lTreatmentItem.TreatmentMedProduct = new TreatmentMedProduct(MedProductDAO.MedProductGetById(lTreatmentItem.TreatmentMedProduct.Id, false, out iErr));
                        // This call reassigns iErr, so an error from the product lookup is
                        // replaced by the result of the property lookup.
                        lTreatmentItem.MedProductProperties = MedProductDAO.MedProductPropertiesGetByTreatmentItem(lTreatmentItem.Id, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentItem;
        }
        /// <summary>
        /// Packs the treatment id and the flag. The flag travels in the request but does not change
        /// what the local branch loads.
        /// </summary>
        public static List<TreatmentItem> TreatmentItemGet(int iTreatmentId, bool iGetItems, out Exception iErr)
        {
            return TreatmentItemGet(new object[] { iTreatmentId, iGetItems }, out iErr);
        }
        /// <summary>
        /// Returns only the root items of one treatment. Every other active item is reachable
        /// through its parent's TreatmentItems list, and each item carries its product, property
        /// links and action items.
        /// </summary>
        public static List<TreatmentItem> TreatmentItemGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<TreatmentItem> lTreatmentItemList = new List<TreatmentItem>();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentItemGet"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentItemList = JsonConvert.DeserializeObject<List<TreatmentItem>>(lArguments);
                }
            }
            else
            {
                int lTreatmentId = Convert.ToInt32(iArgs[0]);
                bool lGetItems = Convert.ToBoolean(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // Only rows with status 1 are read. Ordering by parent_id then id puts roots with
                // negative parent ids first, and groups siblings by parent.
                SqlCommand comm = new SqlCommand("SELECT a.* " +
                                                   "FROM TreatmentItems AS a " +
                                                  "WHERE a.t_id = " + lTreatmentId + " AND a.status = 1" + @" 
                                                  ORDER BY a.parent_id, a.id",
                                                 conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        TreatmentItem lTreatmentItem = null;
                        // Maps database id to the loaded item, so a child can be attached to its
                        // parent's object no matter where that parent sits in the tree.
                        Dictionary<int, TreatmentItem> lIdDictionary = new Dictionary<int, TreatmentItem>();
                        // Holds children whose parent row has not been read yet. The parent_id
                        // ordering does not guarantee that a parent comes first. For example, rows
                        // (parent 9, id 8) and (parent 10, id 9) arrive with the child 8 ahead of
                        // its parent 9.
                        IList<TreatmentItem> lUnlinkedChildTreatmentItemList = new List<TreatmentItem>();
                        while (dr.Read())
                        {
                            lTreatmentItem = new TreatmentItem(dr);
                            // A product is looked up only when the item has a positive product id.
                            // Otherwise the product object read from the row is kept.
                            if (lTreatmentItem.TreatmentMedProduct.Id > 0)
                            {
                                lTreatmentItem.TreatmentMedProduct = new TreatmentMedProduct(MedProductDAO.MedProductGetById(lTreatmentItem.TreatmentMedProduct.Id, false, out iErr));
                            }
                            // Each of these calls opens its own connection while this reader stays
                            // open, and each reassigns iErr, so only the last lookup's error
                            // survives.
                            lTreatmentItem.MedProductProperties = MedProductDAO.MedProductPropertiesGetByTreatmentItem(lTreatmentItem.Id, out iErr);
                            // Action items are loaded through their ti_aid link to this item, not
                            // through the treatment id.
                            lTreatmentItem.TreatmentActionItems = TreatmentActionItemGet2(lTreatmentItem.Id, out iErr);
                            if (!lIdDictionary.ContainsKey(lTreatmentItem.Id))
                            {
                                lIdDictionary.Add(lTreatmentItem.Id, lTreatmentItem);
                            }
                            // A negative parent id marks a root. Roots go straight into the
                            // returned list.
                            if (lTreatmentItem.TreatmentItemParentId < 0)
                            {
                                lTreatmentItemList.Add(lTreatmentItem);
                            }
                            else
                            {
                                if (lIdDictionary.ContainsKey(lTreatmentItem.TreatmentItemParentId))
                                {
                                    // Attaching to the dictionary's object grows the tree in
                                    // place. The item itself may later receive its own children
                                    // through the same dictionary entry.
                                    lIdDictionary[lTreatmentItem.TreatmentItemParentId].TreatmentItems.Add(lTreatmentItem);
                                }
                                else
                                {
                                    lUnlinkedChildTreatmentItemList.Add(lTreatmentItem);
                                }
                            }
                        }
                        // One pass is enough here, because every row is already in the dictionary.
                        // Items whose parent was never read, such as a parent whose status is not
                        // 1, stay unattached and are left out of the result.
                        foreach (TreatmentItem lUCTITem in lUnlinkedChildTreatmentItemList)
                        {
                            if (lIdDictionary.ContainsKey(lUCTITem.TreatmentItemParentId))
                            {
                                // Deferred children are appended after the siblings that were
                                // attached during the read loop, so sibling order can differ from
                                // id order.
                                lIdDictionary[lUCTITem.TreatmentItemParentId].TreatmentItems.Add(lUCTITem);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentItemList;
        }
        /// <summary>
        /// Packs the item id, the treatment id and the new status.
        /// </summary>
        public static bool TreatmentItemUpdateStatus(int iTreatmentItemId, int iTreatmentId, StatusType iNewStatus, out Exception iErr)
        {
            return TreatmentItemUpdateStatus(new object[] { iTreatmentItemId, iTreatmentId, iNewStatus }, out iErr);
        }
        /// <summary>
        /// Returns true only when exactly one row changed. The treatment id must match too, so an
        /// item id from another treatment gives false without an error.
        /// </summary>
        public static bool TreatmentItemUpdateStatus(object[] iArgs, out Exception iErr)
        {
            bool lRes = false;
            iErr = null;

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentItemUpdateStatus"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lRes = JsonConvert.DeserializeObject<bool>(lArguments);
                }
            }
            else
            {
                int lTreatmentItemId = Convert.ToInt32(iArgs[0]);
                int lTreatmentId = Convert.ToInt32(iArgs[1]);
                StatusType lNewStatus = (StatusType)Convert.ToInt16(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("UPDATE TreatmentItems SET status = " + (Int16)lNewStatus + " WHERE id = " + lTreatmentItemId + " AND t_id = " + lTreatmentId, conn);
                comm.CommandType = CommandType.Text;
                try
                {
                    lRes = (comm.ExecuteNonQuery() == 1);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lRes;
        }

        /// <summary>
        /// Saves one action item on its own connection, without a transaction.
        /// </summary>
        public static TreatmentActionItem TreatmentActionItemSave(TreatmentActionItem iTreatmentActionItem, out Exception iErr)
        {
            return TreatmentActionItemSave(new object[] { iTreatmentActionItem }, out iErr);
        }
        /// <summary>
        /// As with TreatmentItemSave, a null or empty iArgs saves a default-constructed
        /// TreatmentActionItem. A JObject is first re-read from its JSON text.
        /// </summary>
        public static TreatmentActionItem TreatmentActionItemSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            TreatmentActionItem TreatmentActionItem = new TreatmentActionItem();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentActionItemSave"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    TreatmentActionItem = JsonConvert.DeserializeObject<TreatmentActionItem>(lArguments);
                }
            }
            else //dao
            {
                object lArg = (iArgs != null && iArgs.Length > 0) ? iArgs[0] : null;
                if (lArg is Newtonsoft.Json.Linq.JObject) TreatmentActionItem = JsonConvert.DeserializeObject<TreatmentActionItem>(lArg.ToString()); else if (lArg != null) TreatmentActionItem = (TreatmentActionItem)lArg;
                TreatmentActionItem = TreatmentActionItemSave(TreatmentActionItem, null, null, out iErr);
            }
            return TreatmentActionItem;
        }
        private static TreatmentActionItem TreatmentActionItemSave(TreatmentActionItem iTreatmentActionItem, SqlConnection iConn, SqlTransaction iTrx, out Exception iErr)
        {
            iErr = null;

            string lProcedure = "TreatmentActionItemSave_12032020";

            SqlCommand comm = null;
            SqlConnection conn = null;
            if (iConn == null)
            {
                conn = ConnectionManager.SqlConnect();
                comm = new SqlCommand(lProcedure, conn);
            }
            else
            {
                conn = iConn;
                comm = new SqlCommand(lProcedure, conn, iTrx);
            }

            comm.CommandType = CommandType.StoredProcedure;
            comm.Parameters.Add("@t_id", SqlDbType.Int).Value = iTreatmentActionItem.TreatmentId;
            comm.Parameters.Add("@notes", SqlDbType.NVarChar).Value = iTreatmentActionItem.Notes;
            // Reads ServiceCode.ServiceCodeId, so the action item must have a ServiceCode object.
            comm.Parameters.Add("@serviceCode_id", SqlDbType.Int).Value = iTreatmentActionItem.ServiceCode.ServiceCodeId;
            comm.Parameters.Add("@status", SqlDbType.Int).Value = (Int16)iTreatmentActionItem.Status;
            // The link to the owning item. TreatmentSave sets it to the item's database Id and
            // TreatmentActionItemGet2 selects by it.
            comm.Parameters.Add("@ti_aid", SqlDbType.Int).Value = iTreatmentActionItem.TreatmentItemIdAttacher;
            comm.Parameters.Add("@_ti_aid", SqlDbType.Int).Value = iTreatmentActionItem.InternalTreatmentItemIdAttacher;
            // The four cost figures are sent as Money parameters.
            comm.Parameters.Add("@sc_cost", SqlDbType.Money).Value = iTreatmentActionItem.ServiceCodeCost;
            comm.Parameters.Add("@sc_lab", SqlDbType.Money).Value = iTreatmentActionItem.ServiceCodeLab;
            comm.Parameters.Add("@sc_mat", SqlDbType.Money).Value = iTreatmentActionItem.ServiceCodeMat;
            comm.Parameters.Add("@sc_other", SqlDbType.Money).Value = iTreatmentActionItem.ServiceCodeOther;
            // Completed is sent as a SmallInt, while the enum fields go through Int16 into int
            // parameters.
            comm.Parameters.Add("@completed", SqlDbType.SmallInt).Value = iTreatmentActionItem.Completed;
            comm.Parameters.Add("@nature", SqlDbType.Int).Value = (Int16)iTreatmentActionItem.TreatmentNature;
            comm.Parameters.Add("@note_typ", SqlDbType.Int).Value = (Int16)iTreatmentActionItem.NoteType;
            comm.Parameters.Add("@priority", SqlDbType.Int).Value = (Int16)iTreatmentActionItem.Priority;
            comm.Parameters.Add("@idx", SqlDbType.Int).Value = iTreatmentActionItem.Index;
            comm.Parameters.Add("@action_status", SqlDbType.Int).Value = (Int16)iTreatmentActionItem.ActionStatus;
            comm.Parameters.Add("@action_note", SqlDbType.NVarChar).Value = iTreatmentActionItem.ActionNote;
            comm.Parameters.Add("@id", SqlDbType.Int);
            comm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            // The current Id goes in, and the value the procedure leaves in @id is read back into
            // the item after execution.
            comm.Parameters["@id"].Value = iTreatmentActionItem.Id;

            try
            {
                comm.ExecuteNonQuery();
                iTreatmentActionItem.Id = Convert.ToInt32(comm.Parameters["@id"].Value);
            }
            catch (Exception ex)
            {
                iErr = ex;
            }
            finally
            {
                if (comm != null) { comm.Dispose(); }
                // Only a connection this method opened is closed. A caller's connection stays open
                // for its transaction.
                if (iConn == null && conn != null) { conn.Close(); conn.Dispose(); }
            }
            return iTreatmentActionItem;
        }

        /// <summary>
        /// Packs the action item id, the action status and the note in this order.
        /// </summary>
        public static bool TreatmentActionUpdateActionStatus(int iTreatmentActionItemId, ActionStatus iActionStatus, String iActionNote, out Exception iErr)
        {
            return TreatmentActionUpdateActionStatus(new object[] { iTreatmentActionItemId, iActionStatus, iActionNote }, out iErr);
        }
        /// <summary>
        /// Changes only action_status and action_note of one action item, and returns true when
        /// exactly one row changed.
        /// </summary>
        public static bool TreatmentActionUpdateActionStatus(object[] iArgs, out Exception iErr)
        {
            bool lRes = false;
            iErr = null;

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentActionUpdateActionStatus"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lRes = JsonConvert.DeserializeObject<bool>(lArguments);
                }
            }
            else
            {
                int lTreatmentActionItemId = Convert.ToInt32(iArgs[0]);
                ActionStatus lActionStatus = (ActionStatus)Convert.ToInt16(iArgs[1]);
                String lActionNote = Convert.ToString(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // The status and id are written into the SQL text, while the free-text note goes
                // through a parameter.
                SqlCommand comm = new SqlCommand("UPDATE TreatmentActionItems SET action_status = " + (Int16)lActionStatus + ", action_note = @action_note WHERE id = " + lTreatmentActionItemId, conn);
                comm.CommandType = CommandType.Text;
                // A null note is stored as an empty string. A null parameter Value would leave
                // @action_note unsupplied.
                comm.Parameters.Add("@action_note", SqlDbType.NVarChar).Value = (object)lActionNote ?? String.Empty;
                try
                {
                    lRes = (comm.ExecuteNonQuery() == 1);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lRes;
        }

        /// <summary>
        /// Packs the action item id then the treatment id.
        /// </summary>
        public static TreatmentActionItem TreatmentActionItemGetById(int iTreatmentActionItemId, int iTreatmentId, out Exception iErr)
        {
            return TreatmentActionItemGetById(new object[] { iTreatmentActionItemId, iTreatmentId }, out iErr);
        }
        /// <summary>
        /// Loads one action item, checked against its treatment id, and replaces its ServiceCode
        /// with the full record from ServiceCodeDAO. Returns an empty TreatmentActionItem when no
        /// row matches.
        /// </summary>
        public static TreatmentActionItem TreatmentActionItemGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            TreatmentActionItem lTreatmentActionItem = new TreatmentActionItem();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentActionItemGetById"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentActionItem = JsonConvert.DeserializeObject<TreatmentActionItem>(lArguments);
                }
            }
            else
            {
                int lTreatmentActionItemId = Convert.ToInt32(iArgs[0]);
                int lTreatmentId = Convert.ToInt32(iArgs[1]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SELECT a.* " +
                                                   "FROM TreatmentActionItems AS a " +
                                                  "WHERE a.id = " + lTreatmentActionItemId + " AND a.t_id = " + lTreatmentId, conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        lTreatmentActionItem = new TreatmentActionItem(dr);
                        // The lookup's error replaces iErr. The action item is returned even if
                        // the service code could not be loaded.
                        lTreatmentActionItem.ServiceCode = Financial.ServiceCodeDAO.ServiceCodeGetById(lTreatmentActionItem.ServiceCode.ServiceCodeId, -1, -1, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentActionItem;
        }
        /// <summary>
        /// Packs the treatment id.
        /// </summary>
        public static List<TreatmentActionItem> TreatmentActionItemGet(int iTreatmentId, out Exception iErr)
        {
            return TreatmentActionItemGet(new object[] { iTreatmentId }, out iErr);
        }
        /// <summary>
        /// Returns all action items of a treatment, regardless of status or owning item, ordered by
        /// id, each with its service code loaded.
        /// </summary>
        public static List<TreatmentActionItem> TreatmentActionItemGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<TreatmentActionItem> lTreatmentActionItemList = new List<TreatmentActionItem>();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentActionItemGet"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentActionItemList = JsonConvert.DeserializeObject<List<TreatmentActionItem>>(lArguments);
                }
            }
            else
            {
                int lTreatmentId = Convert.ToInt32(iArgs[0]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SELECT a.* " +
                                                   "FROM TreatmentActionItems AS a " +
                                                  "WHERE a.t_id = " + lTreatmentId + " ORDER BY a.id",
                                                 conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        TreatmentActionItem lTreatmentActionItem = null;
                        while (dr.Read())
                        {
                            lTreatmentActionItem = new TreatmentActionItem(dr);
                            // This opens a lookup per row while the reader is open, and each call
                            // reassigns iErr, so only the last row's lookup error is kept.
                            lTreatmentActionItem.ServiceCode = Financial.ServiceCodeDAO.ServiceCodeGetById(lTreatmentActionItem.ServiceCode.ServiceCodeId, -1, -1, out iErr);
                            lTreatmentActionItemList.Add(lTreatmentActionItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentActionItemList;
        }
        /// <summary>
        /// Packs the item id. Unlike TreatmentActionItemGet, this selects by the owning item rather
        /// than by the treatment.
        /// </summary>
        public static List<TreatmentActionItem> TreatmentActionItemGet2(int iTreatmentItemId, out Exception iErr)
        {
            return TreatmentActionItemGet2(new object[] { iTreatmentItemId }, out iErr);
        }
        /// <summary>
        /// Returns the action items whose ti_aid equals the given item id, ordered by id, each with
        /// its service code loaded. TreatmentItemGet calls this once per loaded item.
        /// </summary>
        public static List<TreatmentActionItem> TreatmentActionItemGet2(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<TreatmentActionItem> lTreatmentActionItemList = new List<TreatmentActionItem>();

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentActionItemGet2"), lArguments, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lTreatmentActionItemList = JsonConvert.DeserializeObject<List<TreatmentActionItem>>(lArguments);
                }
            }
            else
            {
                int lTreatmentItemId = Convert.ToInt32(iArgs[0]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("SELECT a.* " +
                                                   "FROM TreatmentActionItems AS a " +
                                                  "WHERE a.ti_aid = " + lTreatmentItemId + " ORDER BY a.id",
                                                 conn);
                comm.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = comm.ExecuteReader();
                    if (dr.HasRows)
                    {
                        TreatmentActionItem lTreatmentActionItem = null;
                        while (dr.Read())
                        {
                            lTreatmentActionItem = new TreatmentActionItem(dr);
                            // The service code lookup runs once per row, and its error replaces
                            // any earlier iErr.
                            lTreatmentActionItem.ServiceCode = Financial.ServiceCodeDAO.ServiceCodeGetById(lTreatmentActionItem.ServiceCode.ServiceCodeId, -1, -1, out iErr);
                            lTreatmentActionItemList.Add(lTreatmentActionItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lTreatmentActionItemList;
        }
        /// <summary>
        /// Packs the action item id, the treatment id and the new status.
        /// </summary>
        public static bool TreatmentActionItemUpdateStatus(int iTreatmentActionItemId, int iTreatmentId, StatusType iNewStatus, out Exception iErr)
        {
            return TreatmentActionItemUpdateStatus(new object[] { iTreatmentActionItemId, iTreatmentId, iNewStatus }, out iErr);
        }
        /// <summary>
        /// Unlike the other status updates in this class, this returns true whenever the UPDATE
        /// runs without an exception, even when no row matched the id and treatment id.
        /// </summary>
        public static bool TreatmentActionItemUpdateStatus(object[] iArgs, out Exception iErr)
        {
            bool lRes = false;
            iErr = null;

            if (Utils.IsRemoting) //dao-over-http
            {
                String lArguments = JsonConvert.SerializeObject(iArgs);
                lArguments = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("TreatmentActionItemUpdateStatus"), lArguments, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lArguments))
                {
                    lRes = JsonConvert.DeserializeObject<bool>(lArguments);
                }
            }
            else
            {
                int lTreatmentActionItemId = Convert.ToInt32(iArgs[0]);
                int lTreatmentId = Convert.ToInt32(iArgs[1]);
                StatusType lNewStatus = (StatusType)Convert.ToInt16(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand comm = new SqlCommand("UPDATE TreatmentActionItems SET status = " + (Int16)lNewStatus + " WHERE id = " + lTreatmentActionItemId + " AND t_id = " + lTreatmentId, conn);
                comm.CommandType = CommandType.Text;
                try
                {
                    // The affected row count is ignored here, so lRes depends only on whether the
                    // command ran without an exception.
                    comm.ExecuteNonQuery();
                    lRes = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (comm != null) { comm.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return lRes;
        }
    }
}
