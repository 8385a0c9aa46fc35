/*
 * Stores and loads service bills, their line items, the payments made against them, per-client
 * balance snapshots and starting balances in SQL Server. Most public methods first test
 * AppSettings: on a networked client that is not the server, the call goes to a remote service
 * instead. The object[] overloads send their argument array as JSON through GenericWebApi, and the
 * older methods send small XML messages through VSocketRef. Otherwise the method opens its own
 * connection from ConnectionManager, runs a stored procedure or inline SQL, and builds entities
 * from the reader. Bill saves write the bill, its items and, in BillSaveAll, the items' payments
 * in one transaction, and the status updates can finish by calling CalculateSnapshot.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Web;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.Tools;
using BLUE.Abstract.Financial;
using BLUE.Abstract;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BLUE.DB.Financial
{
    /// <summary>
    /// Has only static methods and no fields, so no state carries over between calls. Each database
    /// method opens and closes its own connection, except the ItemSave and PaymentSave overloads
    /// that take a caller's SqlConnection and SqlTransaction. Failures raised inside a method's try
    /// block are caught and handed back through the out Exception parameter, so callers must check
    /// it as well as the return value.
    /// </summary>
    public class ServiceBillDAO
    {
        /// <summary>
        /// Wraps the bill in a one-element array so that a local call and a request relayed from a
        /// remote client both run through the same object[] overload below.
        /// </summary>
        public static ServiceBill BillSave(ServiceBill iServiceBill, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBill };
            return BillSave(xArgs, out iErr);
        }

        /// <summary>
        /// Returns the saved bill, with Id and InvoiceNo taken from the procedure's output
        /// parameters, or a default-constructed ServiceBill when a remote call fails or answers
        /// with nothing. In local mode with a ServiceBill argument, the caller's own instance is
        /// changed in place and returned, including its BillItems entries. A -1 Id and InvoiceNo
        /// mean an item failed and the whole save was rolled back.
        /// </summary>
        public static ServiceBill BillSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServiceBill xServiceBill = new ServiceBill();
            // The test for a networked client that is not the server: such a client has no
            // database of its own, so it hands the whole call to the remote side and only
            // deserializes the reply.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The whole argument array is serialized, not only the bill. On the server the
                // array's first element therefore arrives as a JObject, and the branch at the
                // local path converts it back.
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("BillSave"), xMsg, MethodType.POST, out iErr);
                // An empty or whitespace reply with no error leaves the default ServiceBill in
                // place, so callers cannot rely on iErr alone to know that something was saved.
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBill = JsonConvert.DeserializeObject<ServiceBill>(xMsg);
                }
            }
            else
            {
                // Requests relayed through the web API deliver the bill as a JObject rather than a
                // ServiceBill. Turning it back into text and deserializing it gives a typed bill
                // built from the JSON.
                if (iArgs[0] is JObject)
                {
                    xServiceBill = JsonConvert.DeserializeObject<ServiceBill>(iArgs[0].ToString());
                }
                else
                {
                    // A direct local call passes the caller's own instance, so the Id and
                    // InvoiceNo assignments and the item replacements further down are visible to
                    // the caller even if it ignores the return value.
                    xServiceBill = (ServiceBill)iArgs[0];
                }

                // The transaction begun here spans the bill command and every item save in the
                // loop below, which all receive xTrx. A failure in any item can therefore undo the
                // bill row as well.
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlTransaction xTrx = xConn.BeginTransaction();
                // Binding the command to xTrx is required. A command on a connection with an open
                // local transaction must carry that transaction, or SqlClient refuses to execute
                // it.
                SqlCommand xComm = new SqlCommand("ServiceBillsSave_210604", xConn, xTrx);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.Int);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@byUser_id", SqlDbType.Int);
                xComm.Parameters.Add("@invoice_no", SqlDbType.Int);
                xComm.Parameters.Add("@scpg_id", SqlDbType.Int);
                xComm.Parameters.Add("@amount", SqlDbType.Money);
                xComm.Parameters.Add("@ins_balance", SqlDbType.Money);
                xComm.Parameters.Add("@pat_balance", SqlDbType.Money);
                xComm.Parameters.Add("@cur", SqlDbType.Int);
                xComm.Parameters.Add("@tinvoice", SqlDbType.DateTime);
                xComm.Parameters.Add("@status", SqlDbType.Int);
                xComm.Parameters.Add("@notes", SqlDbType.NText);
                xComm.Parameters.Add("@discount", SqlDbType.Money);
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int);
                xComm.Parameters.Add("@options", SqlDbType.NVarChar);
                xComm.Parameters.Add("@iscarryforw", SqlDbType.Bit);
                xComm.Parameters.Add("@isestimate", SqlDbType.Bit);
                xComm.Parameters.Add("@treat_id", SqlDbType.Int);

                xComm.Parameters["@org_id"].Value = xServiceBill.OrgId;
                xComm.Parameters["@off_id"].Value = xServiceBill.OffId;
                xComm.Parameters["@user_id"].Value = xServiceBill.UserId;
                xComm.Parameters["@client_id"].Value = xServiceBill.ClientId;
                xComm.Parameters["@byUser_id"].Value = xServiceBill.ByUserId;
                xComm.Parameters["@invoice_no"].Value = xServiceBill.InvoiceNo;
                xComm.Parameters["@scpg_id"].Value = xServiceBill.ServiceCodePGroupId;
                xComm.Parameters["@amount"].Value = xServiceBill.Amount;
                xComm.Parameters["@ins_balance"].Value = xServiceBill.InsBalance;
                xComm.Parameters["@pat_balance"].Value = xServiceBill.ClientBalance;
                // Currency and Status are enums. Casting to short sends their numeric value into
                // the Int parameters. Without the cast, the boxed enum would be handed to the
                // parameter as is.
                xComm.Parameters["@cur"].Value = (short)xServiceBill.Currency;
                xComm.Parameters["@tinvoice"].Value = xServiceBill.Time_Invoice;
                xComm.Parameters["@status"].Value = (short)xServiceBill.Status;
                xComm.Parameters["@notes"].Value = xServiceBill.Note;
                xComm.Parameters["@discount"].Value = xServiceBill.Discount;
                xComm.Parameters["@clientgrp_id"].Value = xServiceBill.ClientGroupId;
                xComm.Parameters["@options"].Value = xServiceBill.ServiceBillOpt;
                // The flags are sent as 1 or 0 into Bit parameters. For example, an estimate that
                // is not carried forward sends iscarryforw 0 and isestimate 1.
                xComm.Parameters["@iscarryforw"].Value = xServiceBill.IsCarryForward ? 1 : 0;
                xComm.Parameters["@isestimate"].Value = xServiceBill.IsEstimate ? 1 : 0;
                xComm.Parameters["@treat_id"].Value = xServiceBill.TreatmentId;
                // Parameters are matched by name for a stored procedure, so adding @us_ext here,
                // after the block above, does not change how the procedure receives it.
                xComm.Parameters.Add("@us_ext", SqlDbType.VarChar).Value = xServiceBill.US_Extra;
                // InputOutput lets the procedure both read the bill's current invoice number and
                // hand back the number it settles on. That value is read back right after the
                // call.
                xComm.Parameters["@invoice_no"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters.Add("@id", SqlDbType.Int);
                // The current Id goes in, and the procedure's value comes out in the same
                // parameter. Whatever the procedure writes here becomes the bill's Id and decides
                // whether the items get saved.
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = xServiceBill.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    // Convert.ToInt32 reads the boxed output values. Both are copied onto the bill
                    // before the items are touched, so each item can be stamped with the final
                    // bill Id.
                    xServiceBill.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                    xServiceBill.InvoiceNo = Convert.ToInt32(xComm.Parameters["@invoice_no"].Value);
                    // Items are saved only when the procedure returned a positive Id. With a zero
                    // or negative Id the loop is skipped, iErr stays null, and the transaction is
                    // committed with just the bill command's effects.
                    if (xServiceBill.Id > 0)
                    {
                        for (int i = 0; i < xServiceBill.BillItems.Count; i++)
                        {
                            // Each item is stamped with the bill's Id before its save, which links
                            // items of a newly created bill to the row that was just written.
                            xServiceBill.BillItems[i].ServiceBillId = xServiceBill.Id;
                            // The connection-sharing ItemSave overload runs inside this
                            // transaction and returns the same item with its Id filled in. That
                            // return value replaces the list entry.
                            xServiceBill.BillItems[i] = ItemSave(xServiceBill.BillItems[i], xConn, xTrx, out iErr);
                            // The loop stops at the first failing item, so later items are never
                            // sent. For example, with five items and the third failing, items one
                            // and two already have Ids in memory, and items four and five are
                            // untouched.
                            if (iErr != null)
                            {
                                break;
                            }
                        }
                    }

                    // Commit happens only when every item saved. Otherwise the rollback discards
                    // the bill row and the saved items, and Id and InvoiceNo are set to -1 so the
                    // caller can tell nothing persisted. The item objects keep whatever Ids their
                    // saves assigned before the rollback.
                    if (iErr == null)
                    {
                        xTrx.Commit();
                    }
                    else
                    {
                        xTrx.Rollback();
                        xServiceBill.Id = -1;
                        xServiceBill.InvoiceNo = -1;
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    // Cleanup runs on every path: the command is disposed, then the connection is
                    // closed and disposed. The transaction is finished before this only on the
                    // commit and rollback paths above.
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServiceBill;
        }

        /// <summary>
        /// Same wrapping as the BillSave typed overload. The difference lies in the object[]
        /// overload, which also saves each item's payments.
        /// </summary>
        public static ServiceBill BillSaveAll(ServiceBill iServiceBill, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBill };
            return BillSaveAll(xArgs, out iErr);
        }

        /// <summary>
        /// Works like BillSave but passes iIsAll true to ItemSave. Each item's ServicePayments are
        /// then written in the same transaction, so a failed payment rolls back the bill, all items
        /// and all earlier payments together.
        /// </summary>
        public static ServiceBill BillSaveAll(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServiceBill xServiceBill = new ServiceBill();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("BillSaveAll"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBill = JsonConvert.DeserializeObject<ServiceBill>(xMsg);
                }
            }
            else
            {
                if (iArgs[0] is JObject)
                {
                    xServiceBill = JsonConvert.DeserializeObject<ServiceBill>(iArgs[0].ToString());
                }
                else
                {
                    xServiceBill = (ServiceBill)iArgs[0];
                }

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlTransaction xTrx = xConn.BeginTransaction();
                SqlCommand xComm = new SqlCommand("ServiceBillsSave_210604", xConn, xTrx);
                xComm.CommandType = CommandType.StoredProcedure;
                // The same parameters as BillSave, with each one added and given its value in one
                // statement. Keep the two lists in step if the procedure's signature changes.
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xServiceBill.OrgId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xServiceBill.OffId;
                xComm.Parameters.Add("@user_id", SqlDbType.Int).Value = xServiceBill.UserId;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = xServiceBill.ClientId;
                xComm.Parameters.Add("@byUser_id", SqlDbType.Int).Value = xServiceBill.ByUserId;
                xComm.Parameters.Add("@invoice_no", SqlDbType.Int).Value = xServiceBill.InvoiceNo;
                xComm.Parameters.Add("@scpg_id", SqlDbType.Int).Value = xServiceBill.ServiceCodePGroupId;
                xComm.Parameters.Add("@amount", SqlDbType.Money).Value = xServiceBill.Amount;
                xComm.Parameters.Add("@ins_balance", SqlDbType.Money).Value = xServiceBill.InsBalance;
                xComm.Parameters.Add("@pat_balance", SqlDbType.Money).Value = xServiceBill.ClientBalance;
                xComm.Parameters.Add("@cur", SqlDbType.Int).Value = (short)xServiceBill.Currency;
                xComm.Parameters.Add("@tinvoice", SqlDbType.DateTime).Value = xServiceBill.Time_Invoice;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = (short)xServiceBill.Status;
                xComm.Parameters.Add("@notes", SqlDbType.NText).Value = xServiceBill.Note;
                xComm.Parameters.Add("@discount", SqlDbType.Money).Value = xServiceBill.Discount;
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int).Value = xServiceBill.ClientGroupId;
                xComm.Parameters.Add("@options", SqlDbType.NVarChar).Value = xServiceBill.ServiceBillOpt;
                xComm.Parameters.Add("@iscarryforw", SqlDbType.Bit).Value = xServiceBill.IsCarryForward ? 1 : 0;
                xComm.Parameters.Add("@isestimate", SqlDbType.Bit).Value = xServiceBill.IsEstimate ? 1 : 0;
                xComm.Parameters.Add("@treat_id", SqlDbType.Int).Value = xServiceBill.TreatmentId;
                xComm.Parameters.Add("@us_ext", SqlDbType.VarChar).Value = xServiceBill.US_Extra;
                xComm.Parameters["@invoice_no"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters.Add("@id", SqlDbType.Int);
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = xServiceBill.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    xServiceBill.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                    xServiceBill.InvoiceNo = Convert.ToInt32(xComm.Parameters["@invoice_no"].Value);
                    if (xServiceBill.Id > 0)
                    {
                        for (int i = 0; i < xServiceBill.BillItems.Count; i++)
                        {
                            xServiceBill.BillItems[i].ServiceBillId = xServiceBill.Id;
                            // The trailing true turns on the payment loop inside ItemSave. Any
                            // payment error comes back through iErr, stops this loop, and leads to
                            // the rollback below.
                            xServiceBill.BillItems[i] = ItemSave(xServiceBill.BillItems[i], xConn, xTrx, out iErr, true);
                            if (iErr != null)
                            {
                                break;
                            }
                        }
                    }

                    if (iErr == null)
                    {
                        xTrx.Commit();
                    }
                    else
                    {
                        xTrx.Rollback();
                        xServiceBill.Id = -1;
                        xServiceBill.InvoiceNo = -1;
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServiceBill;
        }
        /// <summary>
        /// Packs the bill id, organization id and the load-items flag in the order the object[]
        /// overload reads them back.
        /// </summary>
        public static ServiceBill GetBillById(int iServiceBillId, int iOrgId, bool iGetItems, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBillId, iOrgId, iGetItems };
            return GetBillById(xArgs, out iErr);
        }

        /// <summary>
        /// Returns the bill with the given id within the given organization. When no row matches,
        /// the result is a default-constructed ServiceBill with iErr still null. When iGetItems is
        /// set, only Active items are attached.
        /// </summary>
        public static ServiceBill GetBillById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServiceBill xServiceBill = new ServiceBill();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetBillById"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBill = JsonConvert.DeserializeObject<ServiceBill>(xMsg);
                }
            }
            else
            {
                // Convert copes both with the boxed int of a local call and with the numeric value
                // a JSON round trip produces, so the same code serves both kinds of caller.
                int xServiceBillId = Convert.ToInt32(iArgs[0]);
                int xOrgId = Convert.ToInt32(iArgs[1]);
                bool xGetItems = Convert.ToBoolean(iArgs[2]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // The inner joins mean a bill with no matching Users, cClient or Offices row is
                // not found at all. user_name and client_name are built as "title id|first|last",
                // and the client's names are decrypted in SQL with the passphrase from
                // Ramz.spRamz. The ids are typed ints written into the text, for example "WHERE
                // a.id = 57 AND a.org_id = 3".
                SqlCommand xComm = new SqlCommand("SELECT a.*, d.name AS off_name, " +
                    " CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName AS user_name, " +
                    " CONVERT(VARCHAR, c.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.eln)) AS client_name " +
                    " FROM ServiceBills a " +
                    " INNER JOIN Users b ON a.user_id = b.id " +
                    " INNER JOIN cClient c ON a.client_id = c.id " +
                    " INNER JOIN Offices d ON a.off_id = d.id " +
                    " WHERE a.id = " + xServiceBillId.ToString() + " AND a.org_id = " + xOrgId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    // Only the first row is read. The filter on id within one organization is
                    // expected to match at most one bill.
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xServiceBill = new ServiceBill(xReader);
                        // ItemsGetByBillId opens its own connection while this reader is still
                        // open. It assigns iErr itself, so a failure there is reported even though
                        // the bill was read.
                        if (xGetItems)
                        {
                            xServiceBill.BillItems = ItemsGetByBillId(xServiceBill.Id, xOrgId, StatusType.Active, out iErr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServiceBill;
        }

        /// <summary>
        /// Packs the treatment id, organization id, the load-items flag and the pending flag in the
        /// order the object[] overload expects.
        /// </summary>
        public static ServiceBill GetByTreatmentId(int iTreatmentId, int iOrgId, bool iGetItems, bool iIsPending, out Exception iErr)
        {
            object[] xArgs = new object[] { iTreatmentId, iOrgId, iGetItems, iIsPending };
            return GetByTreatmentId(xArgs, out iErr);
        }

        /// <summary>
        /// Finds a bill by the treatment it belongs to, split by pending status. For the same
        /// treatment, iIsPending true finds a bill whose status is Pending, and false finds one
        /// whose status is anything else.
        /// </summary>
        public static ServiceBill GetByTreatmentId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServiceBill xServiceBill = new ServiceBill();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetByTreatmentId"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBill = JsonConvert.DeserializeObject<ServiceBill>(xMsg);
                }
            }
            else
            {
                // Positions 0 to 3 must match the array built by the typed overload above.
                int xTreatmentId = Convert.ToInt32(iArgs[0]);
                int xOrgId = Convert.ToInt32(iArgs[1]);
                bool xGetItems = Convert.ToBoolean(iArgs[2]);
                bool xIsPending = Convert.ToBoolean(iArgs[3]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // With several matching bills, the first row the server returns wins, because the
                // query has no ORDER BY. Example: treatment 12, pending false, org 3 gives
                // "a.treat_id = 12" plus "a.status <>" the Pending value plus "a.org_id = 3".
                SqlCommand xComm = new SqlCommand("SELECT a.*, d.name AS off_name, " +
                    " CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName AS user_name, " +
                    " CONVERT(VARCHAR, c.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.eln)) AS client_name " +
                    " FROM ServiceBills a " +
                    " INNER JOIN Users b ON a.user_id = b.id " +
                    " INNER JOIN cClient c ON a.client_id = c.id " +
                    " INNER JOIN Offices d ON a.off_id = d.id " +
                    " WHERE a.treat_id = " + xTreatmentId.ToString() + (xIsPending ? " AND a.status = " + ((short) StatusType.Pending).ToString() : "AND a.status <> " + ((short)StatusType.Pending).ToString()) + " AND a.org_id = " + xOrgId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xServiceBill = new ServiceBill(xReader);
                        // As in GetBillById, only Active items are attached, whatever the bill's
                        // own status is.
                        if (xGetItems)
                        {
                            xServiceBill.BillItems = ItemsGetByBillId(xServiceBill.Id, xOrgId, StatusType.Active, out iErr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServiceBill;
        }

        /// <summary>
        /// The two DateTimes are sent as Ticks so they cross JSON as plain longs. The object[]
        /// overload rebuilds them with new DateTime(ticks), which keeps the clock value but leaves
        /// Kind as Unspecified.
        /// </summary>
        public static List<ServiceBill> GetBill(string iUserIdFilter, int iGroupId, int iClientId, int iOffId, int iOrgId, StatusType iStatus, DateTime iFrom, DateTime iTo, bool iIsInsPaid, bool iIsPatPaid, bool iIsFull, short iIsCarryForw, short iIsEstimate, bool iGetItems, bool iGetPayments, out Exception iErr)
        {
            object[] xArgs = new object[] { iUserIdFilter, iGroupId, iClientId, iOffId, iOrgId, iStatus, iFrom.Ticks, iTo.Ticks, iIsInsPaid, iIsPatPaid, iIsFull, iIsCarryForw, iIsEstimate, iGetItems, iGetPayments };
            return GetBill(xArgs, out iErr);
        }

        /// <summary>
        /// Lists bills through the ServiceBillsGet procedure. For each bill it can also load items
        /// with the same status filter and payments of the Unidentified transaction type. The
        /// fifteen argument positions read below must match the typed overload exactly.
        /// </summary>
        public static List<ServiceBill> GetBill(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServiceBill> xServiceBills = new List<ServiceBill>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetBill"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBills = JsonConvert.DeserializeObject<List<ServiceBill>>(xMsg);
                }
            }
            else
            {
                string xUserIdFilter = Convert.ToString(iArgs[0]);
                int xGroupId = Convert.ToInt32(iArgs[1]);
                int xClientId = Convert.ToInt32(iArgs[2]);
                int xOffId = Convert.ToInt32(iArgs[3]);
                int xOrgId = Convert.ToInt32(iArgs[4]);
                // The status may arrive as a boxed enum locally or as a number after JSON.
                // Convert.ToInt16 reads both before the cast back to StatusType.
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                DateTime xFrom = new DateTime(Convert.ToInt64(iArgs[6]));
                DateTime xTo = new DateTime(Convert.ToInt64(iArgs[7]));
                bool xIsInsPaid = Convert.ToBoolean(iArgs[8]);
                bool xIsPatPaid = Convert.ToBoolean(iArgs[9]);
                bool xIsFull = Convert.ToBoolean(iArgs[10]);
                short xIsCarryForw = Convert.ToInt16(iArgs[11]);
                short xIsEstimate = Convert.ToInt16(iArgs[12]);
                bool xGetItems = Convert.ToBoolean(iArgs[13]);
                bool xGetPayments = Convert.ToBoolean(iArgs[14]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServiceBillsGet", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                // A From value below xMinSqlTime is raised to it before binding. The usual case is
                // an unset DateTime (year 1), which an SQL DateTime parameter cannot hold. Only
                // xFrom is clamped; xTo is passed as given.
                DateTime xMinSqlTime = new DateTime(1900, 1, 1);
                if (xFrom < xMinSqlTime)
                {
                    xFrom = xMinSqlTime;
                }

                // The user filter is a string handed to the procedure as NVarChar, not a single
                // id. It does not go through CleanIdList, because the procedure receives it as a
                // parameter value.
                xComm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = xUserIdFilter;
                xComm.Parameters.Add("@group_id", SqlDbType.Int).Value = xGroupId;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = xClientId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xOffId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = (short)xStatus;
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = xFrom;
                xComm.Parameters.Add("@tto", SqlDbType.DateTime).Value = xTo;
                xComm.Parameters.Add("@IsInsPaid", SqlDbType.Bit).Value = xIsInsPaid ? 1 : 0;
                xComm.Parameters.Add("@IsPatPaid", SqlDbType.Bit).Value = xIsPatPaid ? 1 : 0;
                xComm.Parameters.Add("@Isfull", SqlDbType.Bit).Value = xIsFull ? 1 : 0;
                // The carry-forward and estimate filters are shorts sent as Int, not Bit like the
                // same fields in the save procedures. How the procedure reads their values is
                // defined inside it.
                xComm.Parameters.Add("@iscarryforw", SqlDbType.Int).Value = xIsCarryForw;
                xComm.Parameters.Add("@isestimate", SqlDbType.Int).Value = xIsEstimate;

                // The procedure receives the passphrase as a parameter so it can decrypt client
                // names the way the inline queries in this class do.
                xComm.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServiceBill xServiceBill = new ServiceBill(xReader);
                            // Items are filtered by the same status as the bills. Each lookup
                            // opens a separate connection while this reader stays open.
                            if (xGetItems)
                            {
                                xServiceBill.BillItems = ItemsGetByBillId(xServiceBill.Id, xOrgId, xStatus, out iErr);
                            }
                            if (xGetPayments)
                            {
                                // Payments are loaded with isParent false, so no isPrntpay
                                // condition is added. The type filter is a one-element list
                                // holding the numeric value of
                                // ServicePaymentTraxTypes.Unidentified. Each nested call assigns
                                // iErr again, so after the loop it holds the outcome of the last
                                // lookup made.
                                xServiceBill.PaymentItems = PaymentGetByBillId(xServiceBill.Id, xOrgId, false, xStatus, ((short)ServicePaymentTraxTypes.Unidentified).ToString(), out iErr);
                            }
                            xServiceBills.Add(xServiceBill);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServiceBills;
        }

        /// <summary>
        /// Packs the organization id, bill id, new status and snapshot flag for the object[]
        /// overload.
        /// </summary>
        public static bool BillUpdateStatus(int iOrgId, int iServiceBillId, StatusType iStatus, bool iUpdateSnapshot, out Exception iErr)
        {
            object[] xArgs = new object[] { iOrgId, iServiceBillId, iStatus, iUpdateSnapshot };
            return BillUpdateStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Sets a bill's status and, if asked, recalculates the owning client's snapshot. The
        /// UPDATE matches on the bill id alone. xOrgId only scopes the reload and the snapshot
        /// call.
        /// </summary>
        public static bool BillUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("BillUpdateStatus"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xOk = JsonConvert.DeserializeObject<bool>(xMsg);
                }
            }
            else
            {
                int xOrgId = Convert.ToInt32(iArgs[0]);
                int xServiceBillId = Convert.ToInt32(iArgs[1]);
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[2]);
                bool iUpdateSnapshot = Convert.ToBoolean(iArgs[3]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Both values are numeric: the status as its short value and the id as an int.
                // Example: id 57 set to a status with value 2 gives "UPDATE ServiceBills SET
                // status = 2 WHERE id = 57".
                SqlCommand xComm = new SqlCommand("UPDATE ServiceBills SET status = " + ((short)xStatus).ToString() + " WHERE id = " + xServiceBillId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    if (iUpdateSnapshot)
                    {
                        // The bill is reloaded without items only to learn its office, client
                        // group and client, which CalculateSnapshot needs. If the reload finds
                        // nothing, the default bill's values are passed on.
                        ServiceBill xServiceBill = GetBillById(xServiceBillId, xOrgId, false, out iErr);
                        CalculateSnapshot(xOrgId, xServiceBill.OffId, xServiceBill.ClientGroupId, xServiceBill.ClientId, out iErr);
                    }
                    // xOk becomes true once the UPDATE ran and no exception reached the catch. An
                    // error that the reload or snapshot reports through iErr does not clear it, so
                    // check iErr too.
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Packs the bill id and the text to append for the object[] overload.
        /// </summary>
        public static bool BillUpdateNote(int iBillId, string iNote, out Exception iErr)
        {
            object[] xArgs = new object[] { iBillId, iNote };
            return BillUpdateNote(xArgs, out iErr);
        }

        /// <summary>
        /// Appends text to the end of a bill's existing notes rather than replacing them. Returns
        /// true once the UPDATE runs without an exception.
        /// </summary>
        public static bool BillUpdateNote(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("BillUpdateNote"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xOk = JsonConvert.DeserializeObject<bool>(xMsg);
                }
            }
            else
            {
                int iBillId = Convert.ToInt32(iArgs[0]);
                string xNote = Convert.ToString(iArgs[1]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Single quotes are doubled because the note is placed inside a quoted SQL
                // literal. For example, "it's paid" becomes "it''s paid" in the statement and is
                // stored as "it's paid".
                xNote = xNote.Replace("'", "''");
                // The CONVERT to NVARCHAR(MAX) lets the + concatenation work on the notes column,
                // which the save procedure receives as NText.
                SqlCommand xComm = new SqlCommand("UPDATE ServiceBills SET notes = CONVERT(NVARCHAR(MAX), notes) + '" + xNote + "' WHERE id = " + iBillId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }
        
        /// <summary>
        /// Wraps the item for the object[] overload. This path saves the item alone, outside any
        /// transaction, and never touches its payments.
        /// </summary>
        public static ServiceBillItem ItemSave(ServiceBillItem iServiceBillItem, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBillItem };
            return ItemSave(xArgs, out iErr);
        }

        /// <summary>
        /// Inserts or updates a single item on its own connection and returns it with the Id from
        /// the procedure. A direct local call changes the caller's instance in place, as BillSave
        /// does.
        /// </summary>
        public static ServiceBillItem ItemSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServiceBillItem xServiceBillItem = new ServiceBillItem();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemSave"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBillItem = JsonConvert.DeserializeObject<ServiceBillItem>(xMsg);
                }
            }
            else
            {
                // A relayed request delivers the item as a JObject, which is turned back into a
                // ServiceBillItem. A local call passes the instance itself.
                if (iArgs[0] is JObject)
                {
                    xServiceBillItem = JsonConvert.DeserializeObject<ServiceBillItem>(iArgs[0].ToString());
                }
                else
                {
                    xServiceBillItem = (ServiceBillItem)iArgs[0];
                }

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServiceBillItemsSave_210406", xConn);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@bill_id", SqlDbType.Int).Value = xServiceBillItem.ServiceBillId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xServiceBillItem.OrgId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xServiceBillItem.OffId;
                // Service must be set on the item. This dereference runs before the try block, so
                // a null Service throws out of the method instead of being returned through iErr.
                xComm.Parameters.Add("@sc_id", SqlDbType.Int).Value = xServiceBillItem.Service.ServiceCodeId;
                xComm.Parameters.Add("@user_id", SqlDbType.Int).Value = xServiceBillItem.UserId;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = xServiceBillItem.ClientId;
                xComm.Parameters.Add("@byUser_id", SqlDbType.Int).Value = xServiceBillItem.ByUserId;
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int).Value = xServiceBillItem.ClientGroupId;
                xComm.Parameters.Add("@amnt", SqlDbType.Money).Value = xServiceBillItem.Amount;
                xComm.Parameters.Add("@amnt_orig", SqlDbType.Money).Value = xServiceBillItem.OrigAmount;
                xComm.Parameters.Add("@amnt_client", SqlDbType.Money).Value = xServiceBillItem.ClientAmount;
                xComm.Parameters.Add("@amnt_ins", SqlDbType.Money).Value = xServiceBillItem.InsuranceAmount;
                xComm.Parameters.Add("@discount", SqlDbType.Money).Value = xServiceBillItem.Discount;
                xComm.Parameters.Add("@tooth", SqlDbType.Int).Value = xServiceBillItem.ToothId;
                xComm.Parameters.Add("@surface", SqlDbType.VarChar).Value = xServiceBillItem.ToothSurfacesName;
                xComm.Parameters.Add("@typecode", SqlDbType.VarChar).Value = xServiceBillItem.ProcedureTypeCodeName;
                xComm.Parameters.Add("@tservice", SqlDbType.DateTime).Value = xServiceBillItem.Time_Service;
                xComm.Parameters.Add("@isLabserv", SqlDbType.Bit).Value = xServiceBillItem.IsLabService ? 1 : 0;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = xServiceBillItem.Status;
                xComm.Parameters.Add("@note", SqlDbType.VarChar).Value = xServiceBillItem.Note;
                xComm.Parameters.Add("@iscarryforw", SqlDbType.Bit).Value = xServiceBillItem.IsCarryForward ? 1 : 0;
                xComm.Parameters.Add("@isestimate", SqlDbType.Bit).Value = xServiceBillItem.IsEstimate ? 1 : 0;
                xComm.Parameters.Add("@resUser_id", SqlDbType.Int).Value = xServiceBillItem.ResponsibleUserId;
                xComm.Parameters.Add("@us_ext", SqlDbType.VarChar).Value = xServiceBillItem.US_Extra;
                // @id is InputOutput: the item's current Id is sent in, and the value the
                // procedure leaves there becomes the item's Id after the call.
                xComm.Parameters.Add("@id", SqlDbType.Int);
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = xServiceBillItem.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    xServiceBillItem.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServiceBillItem;
        }

        /// <summary>
        /// Used by BillSave and BillSaveAll. It runs inside the caller's transaction and never
        /// closes iConn, because the caller owns the connection and the transaction and decides
        /// whether to commit. With iIsAll set, it also saves the item's ServicePayments through the
        /// matching PaymentSave overload in the same transaction.
        /// </summary>
        public static ServiceBillItem ItemSave(ServiceBillItem iServiceBillItem, SqlConnection iConn, SqlTransaction iTrx, out Exception iErr, bool iIsAll = false)
        {
            iErr = null;
            {
                SqlCommand xComm = new SqlCommand("ServiceBillItemsSave_210406", iConn, iTrx);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@bill_id", SqlDbType.Int).Value = iServiceBillItem.ServiceBillId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = iServiceBillItem.OrgId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = iServiceBillItem.OffId;
                // As in the standalone overload, a null Service throws here, outside the try. The
                // exception then escapes to BillSave's own try, which hands it back through iErr.
                xComm.Parameters.Add("@sc_id", SqlDbType.Int).Value = iServiceBillItem.Service.ServiceCodeId;
                xComm.Parameters.Add("@user_id", SqlDbType.Int).Value = iServiceBillItem.UserId;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = iServiceBillItem.ClientId;
                xComm.Parameters.Add("@byUser_id", SqlDbType.Int).Value = iServiceBillItem.ByUserId;
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int).Value = iServiceBillItem.ClientGroupId;
                xComm.Parameters.Add("@amnt", SqlDbType.Money).Value = iServiceBillItem.Amount;
                xComm.Parameters.Add("@amnt_orig", SqlDbType.Money).Value = iServiceBillItem.OrigAmount;
                xComm.Parameters.Add("@amnt_client", SqlDbType.Money).Value = iServiceBillItem.ClientAmount;
                xComm.Parameters.Add("@amnt_ins", SqlDbType.Money).Value = iServiceBillItem.InsuranceAmount;
                xComm.Parameters.Add("@discount", SqlDbType.Money).Value = iServiceBillItem.Discount;
                xComm.Parameters.Add("@tooth", SqlDbType.Int).Value = iServiceBillItem.ToothId;
                xComm.Parameters.Add("@surface", SqlDbType.VarChar).Value = iServiceBillItem.ToothSurfacesName;
                xComm.Parameters.Add("@typecode", SqlDbType.VarChar).Value = iServiceBillItem.ProcedureTypeCodeName;
                xComm.Parameters.Add("@tservice", SqlDbType.DateTime).Value = iServiceBillItem.Time_Service;
                xComm.Parameters.Add("@isLabserv", SqlDbType.Bit).Value = iServiceBillItem.IsLabService ? 1 : 0;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = iServiceBillItem.Status;
                xComm.Parameters.Add("@note", SqlDbType.VarChar).Value = iServiceBillItem.Note;
                xComm.Parameters.Add("@iscarryforw", SqlDbType.Bit).Value = iServiceBillItem.IsCarryForward ? 1 : 0;
                xComm.Parameters.Add("@isestimate", SqlDbType.Bit).Value = iServiceBillItem.IsEstimate ? 1 : 0;
                xComm.Parameters.Add("@resUser_id", SqlDbType.Int).Value = iServiceBillItem.ResponsibleUserId;
                xComm.Parameters.Add("@us_ext", SqlDbType.VarChar).Value = iServiceBillItem.US_Extra;
                xComm.Parameters.Add("@id", SqlDbType.Int);
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = iServiceBillItem.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    iServiceBillItem.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                    // Payments are written only for BillSaveAll (iIsAll) and only when the item
                    // came back with a positive Id, so every payment can be linked to a real item
                    // row.
                    if (iIsAll && iServiceBillItem.Id > 0)
                    {
                        for (int i = 0; i < iServiceBillItem.ServicePayments.Count; i++)
                        {
                            // Each payment takes the bill id, the item id, the item's user as
                            // provider, and the item's status. The payments therefore follow their
                            // item no matter what the client sent for those fields.
                            iServiceBillItem.ServicePayments[i].ServiceBillId = iServiceBillItem.ServiceBillId;
                            iServiceBillItem.ServicePayments[i].ServiceBillItemId = iServiceBillItem.Id;
                            iServiceBillItem.ServicePayments[i].ProvUserId = iServiceBillItem.UserId;
                            iServiceBillItem.ServicePayments[i].Status = iServiceBillItem.Status;
                            // A payment with a zero amount takes the item's service time as both
                            // its payment time and its original payment time. For example, a
                            // zero-amount line on an item served on a given day is dated that day
                            // rather than keeping its own times.
                            if (iServiceBillItem.ServicePayments[i].Amount == 0)
                            {
                                iServiceBillItem.ServicePayments[i].TimeOfPayment = iServiceBillItem.ServicePayments[i].TimeOfOrigPayment = iServiceBillItem.Time_Service;
                            }
                            // The provider was just set from the item's user. If that id is
                            // negative, the payment's ForUserId is used instead. Example: an item
                            // with user -1 and a payment for user 12 ends up with provider 12.
                            if (iServiceBillItem.ServicePayments[i].ProvUserId < 0)
                            {
                                iServiceBillItem.ServicePayments[i].ProvUserId = iServiceBillItem.ServicePayments[i].ForUserId;
                            }
                            // The saved payment replaces the list entry. On the first error the
                            // loop stops, and the error goes back through iErr to BillSaveAll,
                            // which then rolls the whole bill back.
                            iServiceBillItem.ServicePayments[i] = PaymentSave(iServiceBillItem.ServicePayments[i], iConn, iTrx, out iErr);
                            if (iErr != null)
                            {
                                break;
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
                    // Only the command is disposed here. The connection and transaction stay open
                    // for the caller's further items and the final commit or rollback.
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                }
            }

            return iServiceBillItem;
        }

        /// <summary>
        /// Packs the item id, organization id and status filter for the object[] overload.
        /// </summary>
        public static ServiceBillItem ItemGetById(int iServiceBillItemId, int iOrgId, StatusType iStatus, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBillItemId, iOrgId, iStatus };
            return ItemGetById(xArgs, out iErr);
        }

        /// <summary>
        /// Loads one item within an organization, with the same joined office, user and client name
        /// columns as the bill queries. It then replaces the item's Service with the full service
        /// code record.
        /// </summary>
        public static ServiceBillItem ItemGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServiceBillItem xServiceBillItem = new ServiceBillItem();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemGetById"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServiceBillItem = JsonConvert.DeserializeObject<ServiceBillItem>(xMsg);
                }
            }
            else
            {
                int iServiceBillItemId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[2]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("SELECT a.*, d.name AS off_name, " +
                    " CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName AS user_name, " +
                    " CONVERT(VARCHAR, c.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.eln)) AS client_name " +
                    " FROM ServiceBillItems a " +
                    " INNER JOIN Users b ON a.user_id = b.id " +
                    " INNER JOIN cClient c ON a.client_id = c.id " +
                    " INNER JOIN Offices d ON a.off_id = d.id " +
                    " WHERE a.id = " + iServiceBillItemId.ToString() + ((int)iStatus == -1 ? "" : " AND a.status = " + ((short)iStatus).ToString()) + " AND a.org_id = " + iOrgId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xServiceBillItem = new ServiceBillItem(xReader);
                        // The reader gives only the service code id. ServiceCodeGetById with -1
                        // for its two further arguments fetches the full record, and its iErr
                        // replaces the one from this method.
                        xServiceBillItem.Service = ServiceCodeDAO.ServiceCodeGetById(xServiceBillItem.Service.ServiceCodeId, -1, -1, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServiceBillItem;
        }

        /// <summary>
        /// Packs the bill id, organization id and status filter for the object[] overload.
        /// </summary>
        public static List<ServiceBillItem> ItemsGetByBillId(int iServiceBillId, int iOrgId, StatusType iStatus, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBillId, iOrgId, iStatus };
            return ItemsGetByBillId(xArgs, out iErr);
        }

        /// <summary>
        /// Returns a bill's items in id order, each with its full service code loaded. An unknown
        /// bill gives an empty list and a null iErr.
        /// </summary>
        public static List<ServiceBillItem> ItemsGetByBillId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServiceBillItem> xBillItems = new List<ServiceBillItem>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemsGetByBillId"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xBillItems = JsonConvert.DeserializeObject<List<ServiceBillItem>>(xMsg);
                }
            }
            else
            {
                int iServiceBillId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[2]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Example: bill 57, org 3, status -1 gives "bill_id = 57AND org_id =3 ORDER BY
                // id". A status whose numeric value is -1 drops the status condition. Any other
                // status adds " AND status = n". Ordering by id keeps items in the order their
                // rows got ids.
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServiceBillItems WHERE bill_id = " + iServiceBillId.ToString() + "AND org_id =" + iOrgId.ToString() + ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) +" ORDER BY id", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServiceBillItem xServiceBillItem = new ServiceBillItem(xReader);
                            // Each row triggers a separate service code lookup on its own
                            // connection. iErr is assigned by every lookup, so after the loop it
                            // reflects the last one.
                            xServiceBillItem.Service = ServiceCodeDAO.ServiceCodeGetById(xServiceBillItem.Service.ServiceCodeId, -1, -1, out iErr);
                            xBillItems.Add(xServiceBillItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xBillItems;
        }

        /// <summary>
        /// The argument order here differs from ItemsGet. The organization and office come first,
        /// then the user filter, group, client and bill. Positions 0 to 9 must match the reads in
        /// the object[] overload.
        /// </summary>
        public static List<ServiceBillItem> ItemsGetByBillIdDate(int iOrgId, int iOffId, string iUserIdFilter, int iGroupId, int iClientId, int iServiceBillId, StatusType iStatus, DateTime iFrom, DateTime iTo, bool iIsFull, out Exception iErr)
        {
            object[] xArgs = new object[] { iOrgId, iOffId, iUserIdFilter, iGroupId, iClientId, iServiceBillId, iStatus, iFrom.Ticks, iTo.Ticks, iIsFull };
            return ItemsGetByBillIdDate(xArgs, out iErr);
        }

        /// <summary>
        /// Lists items through ServiceBillItemsGetByBillIdDate, filtered by organization, office,
        /// users, group, client, bill, status and a date range, and loads each item's full service
        /// code.
        /// </summary>
        public static List<ServiceBillItem> ItemsGetByBillIdDate(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServiceBillItem> xBillItems = new List<ServiceBillItem>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemsGetByBillIdDate"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xBillItems = JsonConvert.DeserializeObject<List<ServiceBillItem>>(xMsg);
                }
            }
            else
            {
                int xOrgId = Convert.ToInt32(iArgs[0]);
                int xOffId = Convert.ToInt32(iArgs[1]);
                string xUserIdFilter = Convert.ToString(iArgs[2]);
                int xGroupId = Convert.ToInt32(iArgs[3]);
                int xClientId = Convert.ToInt32(iArgs[4]);
                int xServiceBillId = Convert.ToInt32(iArgs[5]);
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[6]);
                DateTime xFrom = new DateTime(Convert.ToInt64(iArgs[7]));
                DateTime xTo = new DateTime(Convert.ToInt64(iArgs[8]));
                bool xIsFull = Convert.ToBoolean(iArgs[9]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServiceBillItemsGetByBillIdDate", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                // Same floor as in GetBill: an unset or very early From is raised to xMinSqlTime
                // so that the SQL DateTime parameter accepts it.
                DateTime xMinSqlTime = new DateTime(1900, 1, 1);
                if (xFrom < xMinSqlTime)
                {
                    xFrom = xMinSqlTime;
                }

                xComm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = xUserIdFilter;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = xClientId;
                xComm.Parameters.Add("@group_id", SqlDbType.Int).Value = xGroupId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xOffId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@sb_id", SqlDbType.Int).Value = xServiceBillId;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = (short)xStatus;
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = xFrom;
                xComm.Parameters.Add("@tto", SqlDbType.DateTime).Value = xTo;
                xComm.Parameters.Add("@Isfull", SqlDbType.Bit).Value = xIsFull ? 1 : 0;

                // The procedure receives the passphrase so it can decrypt client data, as the
                // other list procedures do.
                xComm.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
 
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServiceBillItem xServiceBillItem = new ServiceBillItem(xReader);
                            xServiceBillItem.Service = ServiceCodeDAO.ServiceCodeGetById(xServiceBillItem.Service.ServiceCodeId, -1, -1, out iErr);
                            xBillItems.Add(xServiceBillItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xBillItems;
        }

        /// <summary>
        /// Packs the bill id, organization id, user id and status filter for the object[] overload.
        /// </summary>
        public static List<ServiceBillItem> ItemsGetByBillUserId(int iServiceBillId, int iOrgId, int iUserId, StatusType iStatus, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBillId, iOrgId, iUserId, iStatus };
            return ItemsGetByBillUserId(xArgs, out iErr);
        }

        /// <summary>
        /// Returns only the items of one bill whose user_id equals the given user, ordered by id,
        /// each with its service code loaded.
        /// </summary>
        public static List<ServiceBillItem> ItemsGetByBillUserId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServiceBillItem> xBillItems = new List<ServiceBillItem>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemsGetByBillUserId"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xBillItems = JsonConvert.DeserializeObject<List<ServiceBillItem>>(xMsg);
                }
            }
            else
            {
                int iServiceBillId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[3]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Example: bill 57, org 3, user 8, status -1 gives "bill_id = 57 AND org_id =3 AND
                // user_id = 8 ORDER BY id". A status whose numeric value is -1 leaves the status
                // condition out.
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServiceBillItems WHERE bill_id = " + iServiceBillId.ToString() + " AND org_id =" + iOrgId.ToString() + " AND user_id = " + iUserId.ToString() + ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) + " ORDER BY id", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServiceBillItem xServiceBillItem = new ServiceBillItem(xReader);
                            xServiceBillItem.Service = ServiceCodeDAO.ServiceCodeGetById(xServiceBillItem.Service.ServiceCodeId, -1, -1, out iErr);
                            xBillItems.Add(xServiceBillItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xBillItems;
        }

        /// <summary>
        /// The DateTimes travel as Ticks, and the three short flags are passed through unchanged
        /// for the procedure to interpret.
        /// </summary>
        public static List<ServiceBillItem> ItemsGet(string iUserIdFilter, int iGroupId, int iClientId, int iOffId, int iOrgId, StatusType iStatus, DateTime iFrom, DateTime iTo, bool iIsFull, short iIsCarryForw, short iIsEstimate, short iHasIns, out Exception iErr)
        {
            object[] xArgs = new object[] { iUserIdFilter, iGroupId, iClientId, iOffId, iOrgId, iStatus, iFrom.Ticks, iTo.Ticks, iIsFull, iIsCarryForw, iIsEstimate, iHasIns };
            return ItemsGet(xArgs, out iErr);
        }

        /// <summary>
        /// Lists items across bills through ServiceBillItemsGet, with user, group, client, office,
        /// status, date, carry-forward, estimate and insurance filters, and loads each item's full
        /// service code. Positions 0 to 11 must match the typed overload.
        /// </summary>
        public static List<ServiceBillItem> ItemsGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServiceBillItem> xBillItems = new List<ServiceBillItem>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemsGet"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xBillItems = JsonConvert.DeserializeObject<List<ServiceBillItem>>(xMsg);
                }
            }
            else
            {
                string xUserIdFilter = Convert.ToString(iArgs[0]);
                int xGroupId = Convert.ToInt32(iArgs[1]);
                int xClientId = Convert.ToInt32(iArgs[2]);
                int xOffId = Convert.ToInt32(iArgs[3]);
                int xOrgId = Convert.ToInt32(iArgs[4]);
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                DateTime xFrom = new DateTime(Convert.ToInt64(iArgs[6]));
                DateTime xTo = new DateTime(Convert.ToInt64(iArgs[7]));
                bool xIsFull = Convert.ToBoolean(iArgs[8]);
                short xIsCarryForw = Convert.ToInt16(iArgs[9]);
                short xIsEstimate = Convert.ToInt16(iArgs[10]);
                short xHasIns = Convert.ToInt16(iArgs[11]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServiceBillItemsGet", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                DateTime xMinSqlTime = new DateTime(1900, 1, 1);
                if (xFrom < xMinSqlTime)
                {
                    xFrom = xMinSqlTime;
                }

                xComm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = xUserIdFilter;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = xClientId;
                xComm.Parameters.Add("@group_id", SqlDbType.Int).Value = xGroupId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xOffId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = (short)xStatus;
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = xFrom;
                xComm.Parameters.Add("@tto", SqlDbType.DateTime).Value = xTo;
                xComm.Parameters.Add("@Isfull", SqlDbType.Bit).Value = xIsFull ? 1 : 0;
                xComm.Parameters.Add("@iscarryforw", SqlDbType.Int).Value = xIsCarryForw;
                xComm.Parameters.Add("@isestimate", SqlDbType.Int).Value = xIsEstimate;
                // The insurance filter is the one parameter ItemsGet adds over the bill listing.
                // Like the other short flags, it is sent as Int.
                xComm.Parameters.Add("@hasins", SqlDbType.Int).Value = xHasIns;
                
                xComm.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
     
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServiceBillItem xServiceBillItem = new ServiceBillItem(xReader);
                            xServiceBillItem.Service = ServiceCodeDAO.ServiceCodeGetById(xServiceBillItem.Service.ServiceCodeId, -1, -1, out iErr);
                            xBillItems.Add(xServiceBillItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xBillItems;
        }

        /// <summary>
        /// Packs the organization id, item id, new status and snapshot flag for the object[]
        /// overload.
        /// </summary>
        public static bool ItemUpdateStatus(int iOrgId, int iServiceBillItemId, StatusType iStatus, bool iUpdateSnapshot, out Exception iErr)
        {
            object[] xArgs = new object[] { iOrgId, iServiceBillItemId, iStatus, iUpdateSnapshot };
            return ItemUpdateStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Sets one item's status and, if asked, recalculates the snapshot of the item's client. As
        /// with bills, the UPDATE matches on the item id alone.
        /// </summary>
        public static bool ItemUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemUpdateStatus"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xOk = JsonConvert.DeserializeObject<bool>(xMsg);
                }
            }
            else
            {
                int xOrgId = Convert.ToInt32(iArgs[0]);
                int xServiceBillItemId = Convert.ToInt32(iArgs[1]);
                StatusType xIsActive = (StatusType)Convert.ToInt16(iArgs[2]);
                bool xUpdateSnapshot = Convert.ToBoolean(iArgs[3]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // xIsActive holds the new status value, not a flag. Its short value is written
                // into the SQL. Example: item 9 and a status with value 2 give "UPDATE
                // ServiceBillItems SET status = 2 WHERE id = 9".
                SqlCommand xComm = new SqlCommand("UPDATE ServiceBillItems SET status = " + ((short)xIsActive).ToString() + " WHERE id = " + xServiceBillItemId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    if (xUpdateSnapshot)
                    {
                        // StatusType.All is passed so the reload is not limited to a particular
                        // status, because the status was just changed above.
                        ServiceBillItem xBillItem = ItemGetById(xServiceBillItemId, xOrgId, StatusType.All, out iErr);
                        // The item's office, client group and client drive the recalculation. If
                        // the reload found no row, the default item's values are passed.
                        CalculateSnapshot(xOrgId, xBillItem.OffId, xBillItem.ClientGroupId, xBillItem.ClientId, out iErr);
                    }
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Packs the item id and the target bill id for the object[] overload.
        /// </summary>
        public static bool ItemSetBill(int iServiceBillItemId, int iNewServiceBill, out Exception iErr)
        {
            object[] xArgs = new object[] { iServiceBillItemId, iNewServiceBill };
            return ItemSetBill(xArgs, out iErr);
        }

        /// <summary>
        /// Moves an item to another bill or detaches it from any bill. It only changes bill_id.
        /// Payments keep whatever bill_id they already hold.
        /// </summary>
        public static bool ItemSetBill(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ItemSetBill"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xOk = JsonConvert.DeserializeObject<bool>(xMsg);
                }
            }
            else
            {
                int iItemId = Convert.ToInt32(iArgs[0]);
                int iBillId = Convert.ToInt32(iArgs[1]);

                SqlConnection xConn = ConnectionManager.SqlConnect();

                string xSql = "";
                // A negative bill id means "no bill", and bill_id is written as NULL. For example,
                // -1 detaches the item, while 42 moves it to bill 42.
                if (iBillId < 0)
                {
                    xSql = "UPDATE ServiceBillItems SET bill_id = NULL WHERE id = " + iItemId.ToString();
                }
                else
                {
                    xSql = "UPDATE ServiceBillItems SET bill_id = " + iBillId.ToString() + " WHERE id = " + iItemId.ToString();
                }

                SqlCommand xComm = new SqlCommand(xSql, xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// The child list is replaced with an empty one before the save, so the payment is
        /// serialized or passed on without its children. When the list is non-empty, the caller's
        /// payment is left with an empty Children afterwards.
        /// </summary>
        public static ServicePayment PaymentSave(ServicePayment iServicePayment, out Exception iErr)
        {
            if (iServicePayment.Children.Count > 0)
            {
                iServicePayment.Children = new List<ServicePayment>();
            }

            object[] xArgs = new object[] { iServicePayment };
            return PaymentSave(xArgs, out iErr);
        }

        /// <summary>
        /// Saves one payment on its own connection. For a parent payment, it then re-saves every
        /// stored child payment with the parent's payment times, user and payment type, so the
        /// children stay in line with their parent.
        /// </summary>
        public static ServicePayment PaymentSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ServicePayment xServicePayment = new ServicePayment();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PaymentSave"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServicePayment = JsonConvert.DeserializeObject<ServicePayment>(xMsg);
                }
            }
            else
            {
                // A relayed request brings the payment as a JObject, which is converted back. A
                // local call passes the caller's instance, which receives the new Id.
                if (iArgs[0] is JObject)
                {
                    xServicePayment = JsonConvert.DeserializeObject<ServicePayment>(iArgs[0].ToString());
                }
                else
                {
                    xServicePayment = (ServicePayment)iArgs[0];
                }

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServicePaymentsSave", xConn);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@parent_id", SqlDbType.Int);
                xComm.Parameters.Add("@bill_id", SqlDbType.Int);
                xComm.Parameters.Add("@billItem_id", SqlDbType.Int);
                xComm.Parameters.Add("@carrier_id", SqlDbType.Int);
                xComm.Parameters.Add("@byclient_id", SqlDbType.Int);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@byuser_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.Int);
                xComm.Parameters.Add("@amount", SqlDbType.Money);
                xComm.Parameters.Add("@orig_amount", SqlDbType.Money);
                xComm.Parameters.Add("@billed_amount", SqlDbType.Money);
                xComm.Parameters.Add("@pay_typ", SqlDbType.Int);
                xComm.Parameters.Add("@trax_typ", SqlDbType.Int);
                xComm.Parameters.Add("@timestamp", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeofpay", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeoforigpay", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeofdeposit", SqlDbType.DateTime);
                xComm.Parameters.Add("@note", SqlDbType.NText);
                xComm.Parameters.Add("@ref_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int);
                xComm.Parameters.Add("@isInspay", SqlDbType.Bit);
                xComm.Parameters.Add("@isPrntpay", SqlDbType.Bit);
                xComm.Parameters.Add("@insname", SqlDbType.Text);
                xComm.Parameters.Add("@paydocno", SqlDbType.Text);
                xComm.Parameters.Add("@depositto", SqlDbType.Text);
                xComm.Parameters.Add("@status", SqlDbType.Int);
                xComm.Parameters.Add("@insType_typ", SqlDbType.Int);
                xComm.Parameters.Add("@provUser_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientins_id", SqlDbType.Int);

                xComm.Parameters["@parent_id"].Value = xServicePayment.ParentId;
                xComm.Parameters["@bill_id"].Value = xServicePayment.ServiceBillId;
                xComm.Parameters["@billItem_id"].Value = xServicePayment.ServiceBillItemId;
                xComm.Parameters["@byclient_id"].Value = xServicePayment.ByClientId;
                xComm.Parameters["@client_id"].Value = xServicePayment.ForClientId;
                xComm.Parameters["@org_id"].Value = xServicePayment.OrgId;
                xComm.Parameters["@off_id"].Value = xServicePayment.OffId;
                xComm.Parameters["@byuser_id"].Value = xServicePayment.ByUserId;
                xComm.Parameters["@user_id"].Value = xServicePayment.ForUserId;
                xComm.Parameters["@amount"].Value = xServicePayment.Amount;
                xComm.Parameters["@orig_amount"].Value = xServicePayment.OrigAmount;
                xComm.Parameters["@billed_amount"].Value = xServicePayment.BilledAmount;
                xComm.Parameters["@pay_typ"].Value = (short)xServicePayment.PaymentType;
                xComm.Parameters["@trax_typ"].Value = (short)xServicePayment.TransactionType;
                xComm.Parameters["@timestamp"].Value = xServicePayment.TimeStamp;
                xComm.Parameters["@timeofpay"].Value = xServicePayment.TimeOfPayment;
                xComm.Parameters["@timeoforigpay"].Value = xServicePayment.TimeOfOrigPayment;
                xComm.Parameters["@timeofdeposit"].Value = xServicePayment.TimeOfDeposit;
                xComm.Parameters["@note"].Value = xServicePayment.Note;
                xComm.Parameters["@ref_id"].Value = xServicePayment.RefId;
                xComm.Parameters["@clientgrp_id"].Value = xServicePayment.ClientGroupId;
                xComm.Parameters["@carrier_id"].Value = xServicePayment.CarrierId;
                // The two flags are bound as bools directly, and SqlClient turns them into Bit
                // values. The bill and item saves instead pass 1 or 0 explicitly.
                xComm.Parameters["@isInspay"].Value = xServicePayment.IsInsurancePayment;
                xComm.Parameters["@isPrntpay"].Value = xServicePayment.IsParentPayment;
                xComm.Parameters["@insname"].Value = xServicePayment.CarrierName;
                xComm.Parameters["@paydocno"].Value = xServicePayment.PayDocNo;
                xComm.Parameters["@depositto"].Value = xServicePayment.PaymentDepositTo;
                xComm.Parameters["@status"].Value = (short)xServicePayment.Status;
                xComm.Parameters["@insType_typ"].Value = (short)xServicePayment.InsuranceType;
                xComm.Parameters["@provUser_id"].Value = xServicePayment.ProvUserId;
                xComm.Parameters["@clientins_id"].Value = xServicePayment.InsuranceId;
                // @id is InputOutput: the current Id goes in and the procedure's value is read
                // back as the payment's Id.
                xComm.Parameters.Add("@id", SqlDbType.Int);
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = xServicePayment.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    xServicePayment.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                    // Only parent payments cascade. The children are looked up after the save,
                    // using the Id just returned, so a parent that was only now created is handled
                    // as well.
                    if(xServicePayment.IsParentPayment)
                    {
                        // Children are found by this payment's Id, with the parent's status and a
                        // type filter holding only the parent's transaction type number. For
                        // example, a parent with type value 2 finds children whose trax_typ is in
                        // (2).
                        List<ServicePayment> xChildren = PaymentGetByParentId(xServicePayment.Id, xServicePayment.OrgId, xServicePayment.Status, ((short)xServicePayment.TransactionType).ToString(), out iErr);
                        foreach (ServicePayment item in xChildren)
                        {
                            // The payment times, the for-user and the payment type are copied from
                            // the parent. Amounts, notes and other fields of each child stay as
                            // stored.
                            item.TimeOfOrigPayment = xServicePayment.TimeOfOrigPayment;
                            item.TimeOfPayment = xServicePayment.TimeOfPayment;
                            item.ForUserId = xServicePayment.ForUserId;
                            item.PaymentType = xServicePayment.PaymentType;
                            // Each child goes through the typed PaymentSave, which opens its own
                            // connection outside this one. If a child is itself a parent payment,
                            // the cascade continues from there. Each call reassigns iErr, so only
                            // the last child's outcome remains.
                            PaymentSave(item, out iErr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }

                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServicePayment;
        }

        /// <summary>
        /// Used by ItemSave inside BillSaveAll's transaction. It binds the same parameters as the
        /// standalone save but skips the child cascade, and it leaves the caller's connection open.
        /// </summary>
        public static ServicePayment PaymentSave(ServicePayment iServicePayment, SqlConnection iConn, SqlTransaction iTrx, out Exception iErr)
        {
            iErr = null;
            {
                SqlCommand xComm = new SqlCommand("ServicePaymentsSave", iConn, iTrx);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@parent_id", SqlDbType.Int);
                xComm.Parameters.Add("@bill_id", SqlDbType.Int);
                xComm.Parameters.Add("@billItem_id", SqlDbType.Int);
                xComm.Parameters.Add("@carrier_id", SqlDbType.Int);
                xComm.Parameters.Add("@byclient_id", SqlDbType.Int);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@byuser_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.Int);
                xComm.Parameters.Add("@amount", SqlDbType.Money);
                xComm.Parameters.Add("@orig_amount", SqlDbType.Money);
                xComm.Parameters.Add("@billed_amount", SqlDbType.Money);
                xComm.Parameters.Add("@pay_typ", SqlDbType.Int);
                xComm.Parameters.Add("@trax_typ", SqlDbType.Int);
                xComm.Parameters.Add("@timestamp", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeofpay", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeoforigpay", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeofdeposit", SqlDbType.DateTime);
                xComm.Parameters.Add("@note", SqlDbType.NText);
                xComm.Parameters.Add("@ref_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int);
                xComm.Parameters.Add("@isInspay", SqlDbType.Bit);
                xComm.Parameters.Add("@isPrntpay", SqlDbType.Bit);
                xComm.Parameters.Add("@insname", SqlDbType.Text);
                xComm.Parameters.Add("@paydocno", SqlDbType.Text);
                xComm.Parameters.Add("@depositto", SqlDbType.Text);
                xComm.Parameters.Add("@status", SqlDbType.Int);
                xComm.Parameters.Add("@insType_typ", SqlDbType.Int);
                xComm.Parameters.Add("@provUser_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientins_id", SqlDbType.Int);

                xComm.Parameters["@parent_id"].Value = iServicePayment.ParentId;
                xComm.Parameters["@bill_id"].Value = iServicePayment.ServiceBillId;
                xComm.Parameters["@billItem_id"].Value = iServicePayment.ServiceBillItemId;
                xComm.Parameters["@byclient_id"].Value = iServicePayment.ByClientId;
                xComm.Parameters["@client_id"].Value = iServicePayment.ForClientId;
                xComm.Parameters["@org_id"].Value = iServicePayment.OrgId;
                xComm.Parameters["@off_id"].Value = iServicePayment.OffId;
                xComm.Parameters["@byuser_id"].Value = iServicePayment.ByUserId;
                xComm.Parameters["@user_id"].Value = iServicePayment.ForUserId;
                xComm.Parameters["@amount"].Value = iServicePayment.Amount;
                xComm.Parameters["@orig_amount"].Value = iServicePayment.OrigAmount;
                xComm.Parameters["@billed_amount"].Value = iServicePayment.BilledAmount;
                xComm.Parameters["@pay_typ"].Value = (short)iServicePayment.PaymentType;
                xComm.Parameters["@trax_typ"].Value = (short)iServicePayment.TransactionType;
                xComm.Parameters["@timestamp"].Value = iServicePayment.TimeStamp;
                xComm.Parameters["@timeofpay"].Value = iServicePayment.TimeOfPayment;
                xComm.Parameters["@timeoforigpay"].Value = iServicePayment.TimeOfOrigPayment;
                xComm.Parameters["@timeofdeposit"].Value = iServicePayment.TimeOfDeposit;
                xComm.Parameters["@note"].Value = iServicePayment.Note;
                xComm.Parameters["@ref_id"].Value = iServicePayment.RefId;
                xComm.Parameters["@clientgrp_id"].Value = iServicePayment.ClientGroupId;
                xComm.Parameters["@carrier_id"].Value = iServicePayment.CarrierId;
                xComm.Parameters["@isInspay"].Value = iServicePayment.IsInsurancePayment;
                xComm.Parameters["@isPrntpay"].Value = iServicePayment.IsParentPayment;
                xComm.Parameters["@insname"].Value = iServicePayment.CarrierName;
                xComm.Parameters["@paydocno"].Value = iServicePayment.PayDocNo;
                xComm.Parameters["@depositto"].Value = iServicePayment.PaymentDepositTo;
                xComm.Parameters["@status"].Value = (short)iServicePayment.Status;
                xComm.Parameters["@insType_typ"].Value = (short)iServicePayment.InsuranceType;
                xComm.Parameters["@provUser_id"].Value = iServicePayment.ProvUserId;
                xComm.Parameters["@clientins_id"].Value = iServicePayment.InsuranceId;
                xComm.Parameters.Add("@id", SqlDbType.Int);
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = iServicePayment.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    // The Id is read back so the payment list held by the item carries the stored
                    // ids after the transaction commits.
                    iServicePayment.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                }
            }

            return iServicePayment;
        }

        /// <summary>
        /// Wraps the list as one array element for the object[] overload.
        /// </summary>
        public static List<ServicePayment> PaymentsSave(List<ServicePayment> iServicePayments, out Exception iErr)
        {
            object[] xArgs = new object[] { iServicePayments };
            return PaymentsSave(xArgs, out iErr);
        }

        /// <summary>
        /// Saves a list of payments one after another on a single connection, without a
        /// transaction. An exception stops the loop, and the payments already written stay stored
        /// with their new Ids.
        /// </summary>
        public static List<ServicePayment> PaymentsSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PaymentsSave"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServicePayments = JsonConvert.DeserializeObject<List<ServicePayment>>(xMsg);
                }
            }
            else
            {
                // A relayed request brings the list as a JArray, which is turned back into a typed
                // list. A local call passes the caller's own list, whose entries get their Ids set
                // in place.
                if (iArgs[0] is JArray)
                {
                    xServicePayments = JsonConvert.DeserializeObject<List<ServicePayment>>(iArgs[0].ToString());
                }
                else
                {
                    xServicePayments = (List<ServicePayment>)iArgs[0];
                }

                SqlConnection xConn = ConnectionManager.SqlConnect();
                // One command is built once and reused for every payment. Each pass overwrites all
                // parameter values before executing, so no value leaks from one payment to the
                // next.
                SqlCommand xComm = new SqlCommand("ServicePaymentsSave", xConn) { CommandType = CommandType.StoredProcedure };
                xComm.Parameters.Add("@parent_id", SqlDbType.Int);
                xComm.Parameters.Add("@bill_id", SqlDbType.Int);
                xComm.Parameters.Add("@billItem_id", SqlDbType.Int);
                xComm.Parameters.Add("@carrier_id", SqlDbType.Int);
                xComm.Parameters.Add("@byclient_id", SqlDbType.Int);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@byuser_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.Int);
                xComm.Parameters.Add("@amount", SqlDbType.Money);
                xComm.Parameters.Add("@orig_amount", SqlDbType.Money);
                xComm.Parameters.Add("@billed_amount", SqlDbType.Money);
                xComm.Parameters.Add("@pay_typ", SqlDbType.Int);
                xComm.Parameters.Add("@trax_typ", SqlDbType.Int);
                xComm.Parameters.Add("@timestamp", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeofpay", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeoforigpay", SqlDbType.DateTime);
                xComm.Parameters.Add("@timeofdeposit", SqlDbType.DateTime);
                xComm.Parameters.Add("@note", SqlDbType.NText);
                xComm.Parameters.Add("@ref_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int);
                xComm.Parameters.Add("@isInspay", SqlDbType.Bit);
                xComm.Parameters.Add("@isPrntpay", SqlDbType.Bit);
                xComm.Parameters.Add("@insname", SqlDbType.Text);
                xComm.Parameters.Add("@paydocno", SqlDbType.Text);
                xComm.Parameters.Add("@depositto", SqlDbType.Text);
                xComm.Parameters.Add("@status", SqlDbType.Int);
                xComm.Parameters.Add("@insType_typ", SqlDbType.Int);
                xComm.Parameters.Add("@provUser_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientins_id", SqlDbType.Int);
                // @id is added once here without a value. Its direction and value are set on each
                // pass, so the previous payment's output Id is replaced before the next execution.
                xComm.Parameters.Add("@id", SqlDbType.Int);

                try
                {
                    foreach (ServicePayment xServicePayment in xServicePayments)
                    {
                        xComm.Parameters["@parent_id"].Value = xServicePayment.ParentId;
                        xComm.Parameters["@bill_id"].Value = xServicePayment.ServiceBillId;
                        xComm.Parameters["@billItem_id"].Value = xServicePayment.ServiceBillItemId;
                        xComm.Parameters["@carrier_id"].Value = xServicePayment.CarrierId;
                        xComm.Parameters["@byclient_id"].Value = xServicePayment.ByClientId;
                        xComm.Parameters["@client_id"].Value = xServicePayment.ForClientId;
                        xComm.Parameters["@org_id"].Value = xServicePayment.OrgId;
                        xComm.Parameters["@off_id"].Value = xServicePayment.OffId;
                        xComm.Parameters["@byuser_id"].Value = xServicePayment.ByUserId;
                        xComm.Parameters["@user_id"].Value = xServicePayment.ForUserId;
                        xComm.Parameters["@amount"].Value = xServicePayment.Amount;
                        xComm.Parameters["@orig_amount"].Value = xServicePayment.OrigAmount;
                        xComm.Parameters["@billed_amount"].Value = xServicePayment.BilledAmount;
                        xComm.Parameters["@pay_typ"].Value = (short)xServicePayment.PaymentType;
                        xComm.Parameters["@trax_typ"].Value = (short)xServicePayment.TransactionType;
                        xComm.Parameters["@timestamp"].Value = xServicePayment.TimeStamp;
                        xComm.Parameters["@timeofpay"].Value = xServicePayment.TimeOfPayment;
                        xComm.Parameters["@timeoforigpay"].Value = xServicePayment.TimeOfOrigPayment;
                        xComm.Parameters["@timeofdeposit"].Value = xServicePayment.TimeOfDeposit;
                        xComm.Parameters["@note"].Value = xServicePayment.Note;
                        xComm.Parameters["@ref_id"].Value = xServicePayment.RefId;
                        xComm.Parameters["@clientgrp_id"].Value = xServicePayment.ClientGroupId;
                        xComm.Parameters["@isInspay"].Value = xServicePayment.IsInsurancePayment;
                        xComm.Parameters["@isPrntpay"].Value = xServicePayment.IsParentPayment;
                        xComm.Parameters["@insname"].Value = xServicePayment.CarrierName;
                        xComm.Parameters["@paydocno"].Value = xServicePayment.PayDocNo;
                        xComm.Parameters["@depositto"].Value = xServicePayment.PaymentDepositTo;
                        xComm.Parameters["@status"].Value = (short)xServicePayment.Status;
                        xComm.Parameters["@insType_typ"].Value = (short)xServicePayment.InsuranceType;
                        xComm.Parameters["@provUser_id"].Value = xServicePayment.ProvUserId;
                        xComm.Parameters["@clientins_id"].Value = xServicePayment.InsuranceId;
                        xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                        xComm.Parameters["@id"].Value = xServicePayment.Id;

                        // Each payment is written and its new Id read back before the next one, so
                        // a parent's Id is known when its children are looked up just below.
                        xComm.ExecuteNonQuery();
                        xServicePayment.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                        if (xServicePayment.IsParentPayment)
                        {
                            // The same parent-to-child cascade as PaymentSave: the children take
                            // the parent's payment times, for-user and payment type, and each is
                            // saved on its own connection.
                            List<ServicePayment> xChildren = PaymentGetByParentId(xServicePayment.Id, xServicePayment.OrgId, xServicePayment.Status, ((short)xServicePayment.TransactionType).ToString(), out iErr);
                            foreach (ServicePayment item in xChildren)
                            {
                                item.TimeOfOrigPayment = xServicePayment.TimeOfOrigPayment;
                                item.TimeOfPayment = xServicePayment.TimeOfPayment;
                                item.ForUserId = xServicePayment.ForUserId;
                                item.PaymentType = xServicePayment.PaymentType;
                                PaymentSave(item, out iErr);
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
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Fetches one payment by id within an organization, optionally filtered by status and by a
        /// list of transaction types. A remote client sends an XML request over VSocketRef instead
        /// of the JSON web API.
        /// </summary>
        public static ServicePayment PaymentGetById(int iServicePaymentId, int iOrgId, StatusType iStatus, string iTraxTypeFilter, out Exception iErr)
        {
            iErr = null;
            ServicePayment xServicePayment = new ServicePayment();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // The ids and status are written as a comma-separated attribute value, and the
                // type filter is HTML-encoded inside the f element so characters such as "<" do
                // not break the XML.
                string xMsg = "<r C='sy.gbi' o='" + iServicePaymentId.ToString() + "," + iOrgId.ToString() + "," + ((short)iStatus).ToString() + "'><f>" + HttpUtility.HtmlEncode(iTraxTypeFilter) + "</f></r>";
                // SocketSend reports failures in two ways, as a general error and as a socket
                // error. The reply is used only when both are null.
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    xServicePayment = new ServicePayment(xMsg);
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // A filter of "-1" drops the type condition. Any other filter is reduced by
                // CleanIdList to digits, commas, minus signs and spaces. For example, "2,5" adds
                // "trax_typ in ( 2,5 )". A status whose numeric value is -1 likewise drops the
                // status condition.
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServicePayments " +
                    " WHERE id = " + iServicePaymentId.ToString() + " AND org_id = " + iOrgId.ToString() +
                    ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) +
                    ((iTraxTypeFilter == "-1") ? "" : " AND trax_typ in ( " + CleanIdList(iTraxTypeFilter) + " )"), xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        // Only the first row is read. If nothing matches, the default
                        // ServicePayment is returned with a null iErr.
                        xReader.Read();
                        xServicePayment = new ServicePayment(xReader);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayment;
        }

        /// <summary>
        /// Returns the client's payment with the highest id among those with a positive amount and
        /// the requested insurance flag, or a default ServicePayment when none exists.
        /// </summary>
        public static ServicePayment PaymentGetLastByClientId(int iClientId, int iOrgId, StatusType iStatus, bool iIsInsurance, out Exception iErr)
        {
            iErr = null;
            ServicePayment xServicePayment = new ServicePayment();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.glbci' o='" + iClientId.ToString() + "," + iOrgId.ToString() + "," + ((short)iStatus).ToString() + "," + ((iIsInsurance) ? "1" : "0") + "' />";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    xServicePayment = new ServicePayment(xMsg);
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // TOP 1 with ORDER BY id DESC picks the highest id. Because of amount > 0,
                // zero-amount lines such as the ones ItemSave dates from the service time are
                // never returned. Example: client 40, org 3, insurance true gives "isInspay = 1AND
                // amount > 0".
                SqlCommand xComm = new SqlCommand("SELECT TOP 1 * FROM ServicePayments " +
                    " WHERE client_id = " + iClientId.ToString() + " AND org_id = " + iOrgId.ToString() +
                    ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) +
                    " AND isInspay = " + ((iIsInsurance) ? "1" : "0") + "AND amount > 0 ORDER BY id DESC", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xServicePayment = new ServicePayment(xReader);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayment;
        }

        /// <summary>
        /// Lists the payments attached to a bill. iIsParent limits the result to parent payments,
        /// and iGetPolicyId fills PolicyId for payments linked to an insurance record.
        /// </summary>
        public static List<ServicePayment> PaymentGetByBillId(int iServiceBillId, int iOrgId, bool iIsParent, StatusType iStatus, string iTraxTypeFilter, out Exception iErr, bool iGetPolicyId = false)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // The remote request carries five comma-separated values, including both flags as
                // 1 or 0, plus the encoded type filter in the f element.
                string xMsg = "<r C='sy.gbbi' o='" + iServiceBillId.ToString() + "," + iOrgId.ToString() + "," + ((iIsParent) ? "1" : "0") + "," + ((short)iStatus).ToString() + "," + ((iGetPolicyId) ? "1" : "0") + "'><f>" + HttpUtility.HtmlEncode(iTraxTypeFilter) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    // The reply is an XML document. Each child node of its root element becomes
                    // one ServicePayment, in document order.
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                      xServicePayments.Add(new ServicePayment(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // iIsParent false adds no isPrntpay condition at all, so parents and children are
                // both returned. The type and status filters drop out for "-1" and for a status
                // valued -1, as in PaymentGetById.
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServicePayments " +
                    " WHERE bill_id = " + iServiceBillId.ToString() + " AND org_id = " + iOrgId.ToString() +
                    ((iIsParent) ? " AND isPrntpay = 1 " : "") +
                    ((iTraxTypeFilter == "-1") ? "" : " AND trax_typ in ( " + CleanIdList(iTraxTypeFilter) + " )") +
                    ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) +
                    " ORDER BY id ", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            // An InsuranceId of -1 or less means no insurance record to look up.
                            // Otherwise InsuranceDAO supplies the policy id, and its iErr replaces
                            // this method's.
                            if (iGetPolicyId && xServicePayment.InsuranceId > -1)
                            {
                                xServicePayment.PolicyId = InsuranceDAO.GetPolicyId(xServicePayment.InsuranceId, out iErr);
                            }

                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Lists the payments attached to one bill item, with the same parent, type and status
        /// filters as PaymentGetByBillId but no policy lookup.
        /// </summary>
        public static List<ServicePayment> PaymentGetByBillItemId(int iServiceBillItemId, int iOrgId, bool iIsParent, StatusType iStatus, string iTraxTypeFilter, out Exception iErr)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.gbbii' o='" + iServiceBillItemId.ToString() + "," + iOrgId.ToString() + "," + ((iIsParent) ? "1" : "0") + "," + ((short)iStatus).ToString() + "'><f>" + HttpUtility.HtmlEncode(iTraxTypeFilter) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xServicePayments.Add(new ServicePayment(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Example: item 9, org 3, iIsParent true, filter "-1", status -1 gives "WHERE
                // billItem_id = 9 AND org_id = 3 AND isPrntpay = 1 ORDER BY id".
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServicePayments " +
                    " WHERE billItem_id = " + iServiceBillItemId.ToString() + " AND org_id = " + iOrgId.ToString() +
                    ((iIsParent) ? " AND isPrntpay = 1 " : "") +
                    ((iTraxTypeFilter == "-1") ? "" : " AND trax_typ in ( " + CleanIdList(iTraxTypeFilter) + " )") +
                    ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) +
                    " ORDER BY id ", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Lists the child payments of a parent. The save methods use this to find the children
        /// they re-save after a parent payment changes.
        /// </summary>
        public static List<ServicePayment> PaymentGetByParentId(int iParentId, int iOrgId, StatusType iStatus, string iTraxTypeFilter, out Exception iErr, bool iGetPolicyId = false)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.gbpi' o='" + iParentId.ToString() + "," + iOrgId.ToString() + "," + ((short)iStatus).ToString() + "," + ((iGetPolicyId)?"1":"0") + "'><f>" + HttpUtility.HtmlEncode(iTraxTypeFilter) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xServicePayments.Add(new ServicePayment(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Example: parent 100, org 3, a status valued 1, filter "2" gives "parent_id = 100
                // AND org_id = 3 AND status = 1 AND trax_typ in ( 2 ) ORDER BY id".
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServicePayments WHERE parent_id = " + iParentId.ToString() +
                    " AND org_id = " + iOrgId.ToString() + ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) + ((iTraxTypeFilter == "-1") ? "" : " AND trax_typ in ( " + CleanIdList(iTraxTypeFilter) + " ) ") + " ORDER BY id ", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            if (iGetPolicyId && xServicePayment.InsuranceId > -1)
                            {
                                xServicePayment.PolicyId = InsuranceDAO.GetPolicyId(xServicePayment.InsuranceId, out iErr);
                            }
                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Lists payments whose ref_id equals the given id, with the usual status and type filters,
        /// in id order.
        /// </summary>
        public static List<ServicePayment> PaymentGetByRefId(int iRefId, int iOrgId, StatusType iStatus, string iTraxTypeFilter, out Exception iErr)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.gbri' o='" + iRefId.ToString() + "," + iOrgId.ToString() + "," + ((short)iStatus).ToString() + "'><f>" + HttpUtility.HtmlEncode(iTraxTypeFilter) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xServicePayments.Add(new ServicePayment(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServicePayments WHERE ref_id = " + iRefId.ToString() +
                    " AND org_id = " + iOrgId.ToString() + ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) + ((iTraxTypeFilter == "-1") ? "" : " AND trax_typ in ( " + CleanIdList(iTraxTypeFilter) + " ) " ) + " ORDER BY id ", xConn);
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Lists the parent payments within one office whose paydocno equals the given check
        /// number. The number goes in as an SQL parameter rather than as text in the query.
        /// </summary>
        public static List<ServicePayment> PaymentGetByCheckNumber(string iCheckNo, int iOrgId, int iOffId, StatusType iStatus, string iTraxTypeFilter, out Exception iErr)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // The check number and the type filter each travel HTML-encoded in their own
                // element, c and f, so any characters in them survive inside the XML message.
                string xMsg = "<r C='sy.gbcn' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + ((short)iStatus).ToString() + "'><c>" + HttpUtility.HtmlEncode(iCheckNo) + "</c><f>" + HttpUtility.HtmlEncode(iTraxTypeFilter) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xServicePayments.Add(new ServicePayment(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("SELECT * FROM ServicePayments WHERE paydocno = @paydocno AND org_id = " + iOrgId.ToString() + " AND off_id = " + iOffId.ToString() +
                    " AND isprntpay = 1 " +
                    ((int)iStatus == -1 ? "" : " AND status = " + ((short)iStatus).ToString()) + ((iTraxTypeFilter == "-1") ? "" : " AND trax_typ in ( " + CleanIdList(iTraxTypeFilter) + " ) ") + " ORDER BY id ", xConn);
                // A null check number is bound as an empty string, so the query then looks for
                // parent payments whose paydocno is empty.
                xComm.Parameters.Add("@paydocno", SqlDbType.NVarChar).Value = iCheckNo ?? "";
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Finds parent payments in one office and time window whose document number appears on
        /// more than one parent payment in that same window and user filter, ordered by payment
        /// time.
        /// </summary>
        public static List<ServicePayment> PaymentGetBulkCheck(int iOrgId, int iOffId, string iUserIdFilter, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.gbc' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," +
                    iFrom.Ticks.ToString() + "," + iTo.Ticks.ToString() + "'><f>" + HttpUtility.HtmlEncode(iUserIdFilter) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xServicePayments.Add(new ServicePayment(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // The subquery groups parent payments with a non-empty paydocno and keeps the
                // numbers that occur more than once. The outer query returns every parent payment
                // carrying one of those numbers. Example: two parent payments with document "1001"
                // are both returned, and a lone "1002" is not. The window includes @tfrom and
                // excludes @tto.
                SqlCommand xComm = new SqlCommand("SELECT a.*, CONVERT(VARCHAR, c.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', c.eln)) AS client_name " +
                    " FROM ServicePayments AS a " +
                    " INNER JOIN cClient c ON a.client_id = c.id " +
                    " WHERE a.org_id = @org_id AND a.off_id = @off_id AND a.timeofpay >= @tfrom AND a.timeofpay < @tto " + ((iUserIdFilter == "-1") ? "" : " AND a.provUser_id IN ( " + CleanIdList(iUserIdFilter) + " ) ") +
                    " AND  a.isprntpay = 1  AND a.paydocno in (SELECT paydocno " +
                    " FROM ServicePayments AS b" +
                    " WHERE  b.org_id = @org_id AND b.off_id = @off_id AND b.timeofpay >= @tfrom AND b.timeofpay < @tto " + ((iUserIdFilter == "-1") ? "" : " AND b.provUser_id IN ( " + CleanIdList(iUserIdFilter) + " ) ") + " AND b.paydocno <> '' AND b.isprntpay = 1 GROUP BY b.paydocno HAVING COUNT(*) > 1 )" +
                    " order by a.timeofpay", xConn);
                // The same four parameters serve both the outer query and the subquery, so both
                // look at the same organization, office and time range.
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime);
                xComm.Parameters.Add("@tto", SqlDbType.DateTime);
                xComm.Parameters["@org_id"].Value = iOrgId;
                xComm.Parameters["@off_id"].Value = iOffId;
                xComm.Parameters["@tfrom"].Value = iFrom;
                xComm.Parameters["@tto"].Value = iTo;
                xComm.CommandType = CommandType.Text;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }

                }
            }

            return xServicePayments;
        }
        
        /// <summary>
        /// Packs the payment id, amount and organization id for the object[] overload.
        /// </summary>
        public static bool PaymentRollBack(int iPaymentId, double iAmount, int iOrgId, out Exception iErr)
        {
            object[] xArgs = new object[] {iPaymentId, iAmount, iOrgId };
            return PaymentRollBack(xArgs, out iErr);
        }

        /// <summary>
        /// Hands the payment id, an amount and the organization id to the ServicePaymentRollBack
        /// procedure, which does the actual change. Returns true when it runs without an exception.
        /// </summary>
        public static bool PaymentRollBack(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PaymentRollBack"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xOk = JsonConvert.DeserializeObject<bool>(xMsg);
                }
            }
            else
            {
                int iPaymentId = Convert.ToInt32(iArgs[0]);
                double iAmount = Convert.ToDouble(iArgs[1]);
                int iOrgId = Convert.ToInt32(iArgs[2]);
                
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServicePaymentRollBack", xConn) { CommandType = CommandType.StoredProcedure };
                xComm.Parameters.Add("@payment_id", SqlDbType.Int).Value = iPaymentId;
                // The double amount is bound to a Money parameter, so the value is converted to
                // SQL money, which keeps four decimal places.
                xComm.Parameters.Add("@amount", SqlDbType.Money).Value = iAmount;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                
                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Shorter form of the typed PaymentGet that fills the last two filters, iIsRef and
        /// iHasBilled, with -1.
        /// </summary>
        public static List<ServicePayment> PaymentGet(string iUserIdFilter, int iGroupId, int iClientId, int iOffId, int iOrgId, StatusType iStatus, string iTraxTypeFilter, DateTime iFrom, DateTime iTo, short iIsParent, short iIsSpent, short iIsInsPay, short iIsFull , out Exception iErr)
        {
            return PaymentGet(iUserIdFilter, iGroupId, iClientId, iOffId, iOrgId, iStatus, iTraxTypeFilter, iFrom, iTo, iIsParent, iIsSpent, iIsInsPay, iIsFull, -1, -1, out iErr);
        }

        /// <summary>
        /// DateTimes are sent as Ticks. The flags stay shorts, and the procedure decides what each
        /// of their values selects.
        /// </summary>
        public static List<ServicePayment> PaymentGet(string iUserIdFilter, int iGroupId, int iClientId, int iOffId, int iOrgId, StatusType iStatus, string iTraxTypeFilter, DateTime iFrom, DateTime iTo, short iIsParent, short iIsSpent, short iIsInsPay, short iIsFull, short iIsRef, short iHasBilled, out Exception iErr)
        {
            object[] xArgs = new object[] { iUserIdFilter, iGroupId, iClientId, iOffId, iOrgId, iStatus, iTraxTypeFilter, iFrom.Ticks, iTo.Ticks, iIsParent, iIsSpent, iIsInsPay, iIsFull, iIsRef, iHasBilled };
            return PaymentGet(xArgs, out iErr);
        }

        /// <summary>
        /// Lists payments through ServicePaymentGet with user, group, client, office, status, type,
        /// date and several short flag filters. Positions 0 to 14 must match the typed overload.
        /// </summary>
        public static List<ServicePayment> PaymentGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ServicePayment> xServicePayments = new List<ServicePayment>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PaymentGet"), xMsg, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xServicePayments = JsonConvert.DeserializeObject<List<ServicePayment>>(xMsg);
                }
            }
            else
            {
                string xUserIdFilter = Convert.ToString(iArgs[0]);
                int xGroupId = Convert.ToInt32(iArgs[1]);
                int xClientId = Convert.ToInt32(iArgs[2]);
                int xOffId = Convert.ToInt32(iArgs[3]);
                int xOrgId = Convert.ToInt32(iArgs[4]);
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                string xTraxTypeFilter = Convert.ToString(iArgs[6]);
                DateTime xFrom = new DateTime(Convert.ToInt64(iArgs[7]));
                DateTime xTo = new DateTime(Convert.ToInt64(iArgs[8]));
                short xIsParent = Convert.ToInt16(iArgs[9]);
                short xIsSpent = Convert.ToInt16(iArgs[10]);
                short xIsInsPay = Convert.ToInt16(iArgs[11]);
                short xIsFull = Convert.ToInt16(iArgs[12]);
                short xIsRef = Convert.ToInt16(iArgs[13]);
                short xHasBilled = Convert.ToInt16(iArgs[14]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ServicePaymentGet", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                DateTime xMinSqlTime = new DateTime(1900, 1, 1);
                // Same floor as the other date-ranged lists: From is raised to xMinSqlTime before
                // binding, and To is left as given.
                if (xFrom < xMinSqlTime)
                {
                    xFrom = xMinSqlTime;
                }

                xComm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = xUserIdFilter;
                xComm.Parameters.Add("@group_id", SqlDbType.Int).Value = xGroupId;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = xClientId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xOffId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@status", SqlDbType.Int).Value = (short)xStatus;
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = xFrom;
                xComm.Parameters.Add("@tto", SqlDbType.DateTime).Value = xTo;
                xComm.Parameters.Add("@isparent", SqlDbType.Int).Value = xIsParent;
                xComm.Parameters.Add("@isspent", SqlDbType.Int).Value = xIsSpent;
                xComm.Parameters.Add("@isinspay", SqlDbType.Int).Value = xIsInsPay;
                xComm.Parameters.Add("@isfull", SqlDbType.Int).Value = xIsFull;
                xComm.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
                // The type filter goes to the procedure as an NVarChar value. It is not passed
                // through CleanIdList, which only the inline queries use.
                xComm.Parameters.Add("@trax_typ", SqlDbType.NVarChar).Value = xTraxTypeFilter;
                xComm.Parameters.Add("@isref", SqlDbType.Int).Value = xIsRef;
                xComm.Parameters.Add("@hasbilled", SqlDbType.Int).Value = xHasBilled;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            ServicePayment xServicePayment = new ServicePayment(xReader);
                            xServicePayments.Add(xServicePayment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xServicePayments;
        }

        /// <summary>
        /// Packs the organization id, payment id, new status and snapshot flag for the object[]
        /// overload.
        /// </summary>
        public static bool PaymentUpdateStatus(int iOrgId, int iServicePaymentId, StatusType iStatus, bool iUpdateSnapshot, out Exception iErr)
        {
            object[] xArgs = new object[] { iOrgId, iServicePaymentId, iStatus, iUpdateSnapshot };
            return PaymentUpdateStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Sets one payment's status and, if asked, recalculates the snapshot of the client the
        /// payment was made for. The UPDATE matches on the payment id alone.
        /// </summary>
        public static bool PaymentUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xMsg = JsonConvert.SerializeObject(iArgs);
                xMsg = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PaymentUpdateStatus"), xMsg, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xMsg))
                {
                    xOk = JsonConvert.DeserializeObject<bool>(xMsg);
                }
            }
            else
            {
                int xOrgId = Convert.ToInt32(iArgs[0]);
                int xServicePaymentId = Convert.ToInt32(iArgs[1]);
                StatusType xIsActive = (StatusType)Convert.ToInt16(iArgs[2]);
                bool xUpdateSnapshot = Convert.ToBoolean(iArgs[3]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("UPDATE ServicePayments SET status = " + ((short)xIsActive).ToString() + " WHERE id = " + xServicePaymentId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    if (xUpdateSnapshot)
                    {
                        // The reload uses StatusType.All and a filter of "-1", so the payment is
                        // found whatever its new status and type are.
                        ServicePayment xServicePayment = PaymentGetById(xServicePaymentId, xOrgId, StatusType.All, "-1", out iErr);
                        // The snapshot is recalculated for the payment's office, client group and
                        // ForClientId, the client the payment is for, not ByClientId.
                        CalculateSnapshot(xOrgId, xServicePayment.OffId, xServicePayment.ClientGroupId, xServicePayment.ForClientId, out iErr);
                    }
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Changes one payment's transaction type. A remote client gets success only when the reply
        /// is exactly "1".
        /// </summary>
        public static bool PaymentUpdateTransType(int iServicePaymentId, ServicePaymentTraxTypes iTraxType, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.ct' o='" + iServicePaymentId.ToString() + "," + ((short)iTraxType).ToString() + "' />";
                xMsg = VSocketRef.SocketSend(xMsg.ToString(), ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    xOk = (xMsg == "1") ? true : false;
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Example: payment 100 changed to a type valued 3 gives "UPDATE ServicePayments
                // SET trax_typ = 3 WHERE id = 100". Children are not updated here.
                SqlCommand xComm = new SqlCommand("UPDATE ServicePayments SET trax_typ = " + ((short)iTraxType).ToString() + " WHERE id = " + iServicePaymentId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Appends text to a payment's note rather than replacing it. The error parameter is named
        /// xErr here but serves the same purpose as iErr elsewhere.
        /// </summary>
        public static bool PaymentUpdateNote(int iPaymentId, string iNote, out Exception xErr)
        {
            xErr = null;
            bool xOk = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.un' o='" + iPaymentId.ToString() + "'><f>" + HttpUtility.HtmlEncode(iNote) + "</f></r>";
                xMsg = VSocketRef.SocketSend(xMsg.ToString(), ref xErr, ref xSockErr);
                if (xSockErr == null && xErr == null)
                {
                    xOk = (xMsg == "1") ? true : false;
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // Single quotes are doubled because the note sits inside a quoted SQL literal.
                // Example: "client's check" is written as "client''s check" and stored with one
                // quote.
                iNote = iNote.Replace("'", "''");
                SqlCommand xComm = new SqlCommand("UPDATE ServicePayments SET note = CONVERT(NVARCHAR(MAX), note) + '" + iNote + "' WHERE id = " + iPaymentId.ToString(), xConn);
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    xErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
            
        }

        /// <summary>
        /// Moves a client's zero-amount payments for one insurance record from the current carrier
        /// to a new carrier id and name. Payments with an amount are left as they are.
        /// </summary>
        public static bool PaymentUpdateInsCarrier(int iCurCarId, int iNewCarId, string iNewCarName, int iClientId, int iInsId, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sy.ui' o='" + iCurCarId.ToString() + "," + iNewCarId.ToString() + "," + iClientId.ToString() + "," + iInsId.ToString() + "'><n>" + HttpUtility.HtmlEncode(iNewCarName) + "</n></r>";
                xMsg = VSocketRef.SocketSend(xMsg.ToString(), ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    xOk = (xMsg == "1") ? true : false;
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                // All four conditions must hold: current carrier, amount exactly 0, client, and
                // clientins_id. The new name is bound as @insname, and a null name becomes an
                // empty string.
                SqlCommand xComm = new SqlCommand("UPDATE ServicePayments SET carrier_id = " + iNewCarId.ToString() + ", insname = @insname WHERE carrier_id = " 
                    + iCurCarId.ToString() + " AND amount = 0 AND client_id = " + iClientId.ToString() + " AND clientins_id = " + iInsId.ToString(), xConn);
                xComm.Parameters.Add("@insname", SqlDbType.NVarChar).Value = iNewCarName ?? "";
                xComm.CommandType = CommandType.Text;

                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Inserts or updates one client balance snapshot and returns it with its Id. A remote
        /// client sends it as XML and gets back a snapshot rebuilt from the reply.
        /// </summary>
        public static ClientSnapshot SnapshotSave(ClientSnapshot iClientSnapshot, out Exception iErr)
        {
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // The snapshot's own ToXmlString output is wrapped in the request element, and the
                // empty o attribute means no extra arguments.
                string xMsg = "<r C='cst.s' o=''>" + iClientSnapshot.ToXmlString() + "</r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    iClientSnapshot = new ClientSnapshot(xMsg);
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ClientSnapshotsSaveSimple_20190325", xConn);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int);
                xComm.Parameters.Add("@pat_bill", SqlDbType.Money);
                xComm.Parameters.Add("@ins_bill", SqlDbType.Money);
                xComm.Parameters.Add("@pat_credit", SqlDbType.Money);
                xComm.Parameters.Add("@ins_credit", SqlDbType.Money);
                xComm.Parameters.Add("@pat_balance", SqlDbType.Money);
                xComm.Parameters.Add("@ins_balance", SqlDbType.Money);
                xComm.Parameters.Add("@discount", SqlDbType.Money);
                xComm.Parameters.Add("@adjusted", SqlDbType.Money);
                xComm.Parameters.Add("@pat_bill_yd", SqlDbType.Money);
                xComm.Parameters.Add("@ins_bill_yd", SqlDbType.Money);
                xComm.Parameters.Add("@pat_credit_yd", SqlDbType.Money);
                xComm.Parameters.Add("@ins_credit_yd", SqlDbType.Money);
                xComm.Parameters.Add("@pat_bill_ly", SqlDbType.Money);
                xComm.Parameters.Add("@ins_bill_ly", SqlDbType.Money);
                xComm.Parameters.Add("@pat_credit_ly", SqlDbType.Money);
                xComm.Parameters.Add("@ins_credit_ly", SqlDbType.Money);
                xComm.Parameters.Add("@Ins_unaccounted", SqlDbType.Money);
                xComm.Parameters.Add("@Pat_unaccounted", SqlDbType.Money);
                xComm.Parameters.Add("@typ", SqlDbType.Int);
                xComm.Parameters.Add("@tservice", SqlDbType.DateTime);

                xComm.Parameters["@org_id"].Value = iClientSnapshot.OrgId;
                xComm.Parameters["@off_id"].Value = iClientSnapshot.OffId;
                xComm.Parameters["@client_id"].Value = iClientSnapshot.ClientId;
                xComm.Parameters["@clientgrp_id"].Value = iClientSnapshot.ClientGroupId;
                xComm.Parameters["@pat_bill"].Value = iClientSnapshot.BilledPatient;
                xComm.Parameters["@ins_bill"].Value = iClientSnapshot.BilledInsurance;
                xComm.Parameters["@pat_credit"].Value = iClientSnapshot.CreditPatient;
                xComm.Parameters["@ins_credit"].Value = iClientSnapshot.CreditInsurance;
                xComm.Parameters["@pat_balance"].Value = iClientSnapshot.BalancePatient;
                xComm.Parameters["@ins_balance"].Value = iClientSnapshot.BalanceInsurance;
                xComm.Parameters["@discount"].Value = iClientSnapshot.DisCount;
                xComm.Parameters["@adjusted"].Value = iClientSnapshot.Adjusted;
                xComm.Parameters["@pat_bill_yd"].Value = iClientSnapshot.BilledPatientYear2Date;
                xComm.Parameters["@ins_bill_yd"].Value = iClientSnapshot.BilledInsuranceYear2Date;
                xComm.Parameters["@pat_credit_yd"].Value = iClientSnapshot.CreditPatientYear2Date;
                xComm.Parameters["@ins_credit_yd"].Value = iClientSnapshot.CreditInsuranceYear2Date;
                xComm.Parameters["@pat_bill_ly"].Value = iClientSnapshot.BilledPatientLast;
                xComm.Parameters["@ins_bill_ly"].Value = iClientSnapshot.BilledInsuranceLast;
                xComm.Parameters["@pat_credit_ly"].Value = iClientSnapshot.CreditPatientLast;
                xComm.Parameters["@ins_credit_ly"].Value = iClientSnapshot.CreditInsuranceLast;
                xComm.Parameters["@Ins_unaccounted"].Value = iClientSnapshot.InsUnAccounted;
                xComm.Parameters["@Pat_unaccounted"].Value = iClientSnapshot.PatUnAccounted;
                // The snapshot type is sent as its short value. SnapshotGet's typed overload reads
                // snapshots back by that same value.
                xComm.Parameters["@typ"].Value = (short)iClientSnapshot.SnapShotType;
                xComm.Parameters["@tservice"].Value = iClientSnapshot.TimeOfService;
                xComm.Parameters.Add("@id", SqlDbType.Int);
                // @id is InputOutput: the current Id goes in and the procedure's value comes back
                // as the snapshot's Id.
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = iClientSnapshot.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    iClientSnapshot.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return iClientSnapshot;
        }

        /// <summary>
        /// Reads the snapshot of one client in one office and organization through
        /// ClientSnapshotsGet. Only the first row is used, and a default snapshot is returned when
        /// there is none.
        /// </summary>
        public static ClientSnapshot SnapshotGet(int iClientId, int iOffId, int iOrgId, out Exception iErr)
        {
            iErr = null;
            ClientSnapshot xClientSnapshot = new ClientSnapshot();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='cst.g' o='" + iClientId.ToString() + "," + iOffId.ToString() + "," + iOrgId.ToString() + "' />";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    xClientSnapshot = new ClientSnapshot(xMsg);
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ClientSnapshotsGet", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters["@client_id"].Value = iClientId;
                xComm.Parameters["@off_id"].Value = iOffId;
                xComm.Parameters["@org_id"].Value = iOrgId;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xClientSnapshot = new ClientSnapshot(xReader);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xClientSnapshot;
        }

        /// <summary>
        /// Like the overload above, but also passes the snapshot type, so the
        /// ClientSnapshotsGetByType procedure can choose among a client's snapshots by type.
        /// </summary>
        public static ClientSnapshot SnapshotGet(int iClientId, int iOffId, int iOrgId, SnapShotTypes iSnapShotTypes, out Exception iErr)
        {
            iErr = null;
            ClientSnapshot xClientSnapshot = new ClientSnapshot();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='cst.gt' o='" + iClientId.ToString() + "," + iOffId.ToString() + "," + iOrgId.ToString() + "," + ((short)iSnapShotTypes).ToString() + "' />";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    xClientSnapshot = new ClientSnapshot(xMsg);
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ClientSnapshotsGetByType", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@typ", SqlDbType.Int);
                xComm.Parameters["@client_id"].Value = iClientId;
                xComm.Parameters["@off_id"].Value = iOffId;
                xComm.Parameters["@org_id"].Value = iOrgId;
                xComm.Parameters["@typ"].Value = (short)iSnapShotTypes;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xClientSnapshot = new ClientSnapshot(xReader);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xClientSnapshot;
        }

        /// <summary>
        /// Asks the ClientSnapshotCalculate procedure to recompute a client's snapshot for the
        /// given office and group. It has no network branch, so it always opens a connection
        /// through ConnectionManager. The three status-update methods call it after changing a
        /// bill, item or payment.
        /// </summary>
        public static bool CalculateSnapshot(int iOrgId, int iOffId, int iClientGrpId, int iClientId, out Exception iErr)
        {
            iErr = null;
            bool xOk = false;
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ClientSnapshotCalculate", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                xComm.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int).Value = iClientGrpId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;

                try
                {
                    xComm.ExecuteNonQuery();
                    xOk = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    // xOk is set back to false so the return value and iErr agree that the
                    // recalculation failed.
                    xOk = false;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xOk;
        }

        /// <summary>
        /// Returns the snapshots of every client in a group for one office and organization, one
        /// entry per row the procedure returns.
        /// </summary>
        public static List<ClientSnapshot> SnapshotGetByGroupId(int iClientGroupId, int iOffId, int iOrgId, out Exception iErr)
        {
            iErr = null;
            List<ClientSnapshot> xClientSnapshots = new List<ClientSnapshot>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // The group, office and organization ids travel in the o attribute. The reply's
                // root children each become one ClientSnapshot.
                string xMsg = "<r C='cst.gbg' o='" + iClientGroupId.ToString() + "," + iOffId.ToString() + "," + iOrgId.ToString() + "' />";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xClientSnapshots.Add(new ClientSnapshot(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("ClientSnapshotsGetByGroupId", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                xComm.Parameters.Add("@clientgrp_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters["@clientgrp_id"].Value = iClientGroupId;
                xComm.Parameters["@off_id"].Value = iOffId;
                xComm.Parameters["@org_id"].Value = iOrgId;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            xClientSnapshots.Add(new ClientSnapshot(xReader));
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xClientSnapshots;
        }

        /// <summary>
        /// Inserts or updates a client's starting balance and returns it with its Id. A remote
        /// client sends it as XML and gets back a balance rebuilt from the reply.
        /// </summary>
        public static StartingBalance StartingBalanceSave(StartingBalance iStartingBalance, out Exception iErr)
        {
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                string xMsg = "<r C='sbc.s' o=''>" + iStartingBalance.ToXmlString() + "</r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    iStartingBalance = new StartingBalance(xMsg);
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("StartingBalancesSave", xConn);
                xComm.CommandType = CommandType.StoredProcedure;
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.Int);
                xComm.Parameters.Add("@amount", SqlDbType.Money);
                xComm.Parameters.Add("@tcreated", SqlDbType.DateTime);
                xComm.Parameters.Add("@tmodified", SqlDbType.DateTime);
                xComm.Parameters.Add("@tapply", SqlDbType.DateTime);
                xComm.Parameters.Add("@status", SqlDbType.Int);
                xComm.Parameters.Add("@notes", SqlDbType.NText);

                xComm.Parameters["@org_id"].Value = iStartingBalance.OrgId;
                xComm.Parameters["@off_id"].Value = iStartingBalance.OffId;
                xComm.Parameters["@client_id"].Value = iStartingBalance.ClientId;
                xComm.Parameters["@user_id"].Value = iStartingBalance.UserId;
                xComm.Parameters["@amount"].Value = iStartingBalance.Amount;
                xComm.Parameters["@tcreated"].Value = iStartingBalance.TimeCreated;
                xComm.Parameters["@tmodified"].Value = iStartingBalance.TimeModified;
                xComm.Parameters["@tapply"].Value = iStartingBalance.TimeApply;
                // Unlike the bill and payment saves, Status is bound without a short cast, so
                // whatever type the property has goes to the Int parameter as is.
                xComm.Parameters["@status"].Value = iStartingBalance.Status;
                xComm.Parameters["@notes"].Value = iStartingBalance.Note;
                xComm.Parameters.Add("@id", SqlDbType.Int);
                // @id is InputOutput: the current Id goes in and the procedure's value becomes the
                // balance's Id.
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = iStartingBalance.Id;

                try
                {
                    xComm.ExecuteNonQuery();
                    iStartingBalance.Id = Convert.ToInt32(xComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return iStartingBalance;
        }

        /// <summary>
        /// Lists starting balances for an organization and office, filtered by a user filter string
        /// and a client, through the StartingBalanceGet procedure.
        /// </summary>
        public static List<StartingBalance> StartingBalanceGet(int iOrgId, int iOffId, string iUserIdFilter, int iClientId, out Exception iErr)
        {
            iErr = null;
            List<StartingBalance> xStartingBalances = new List<StartingBalance>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // The user filter travels HTML-encoded in the f element, while the organization,
                // office and client ids go in the o attribute.
                string xMsg = "<r C='sbc.g' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iClientId.ToString() + "'><f>" + HttpUtility.HtmlEncode(iUserIdFilter) + "</f> </r>";
                xMsg = VSocketRef.SocketSend(xMsg, ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xMsg);
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xStartingBalances.Add(new StartingBalance(xNode));
                    }
                }
            }
            else
            {
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xComm = new SqlCommand("StartingBalanceGet", xConn);
                xComm.CommandType = CommandType.StoredProcedure;

                SqlDataReader xReader = null;
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.NVarChar);
                xComm.Parameters.Add("@client_id", SqlDbType.Int);

                xComm.Parameters["@org_id"].Value = iOrgId;
                xComm.Parameters["@off_id"].Value = iOffId;
                // The user filter is passed as an NVarChar value, so the procedure, not this
                // method, interprets its contents.
                xComm.Parameters["@user_id"].Value = iUserIdFilter;
                xComm.Parameters["@client_id"].Value = iClientId;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            xStartingBalances.Add(new StartingBalance(xReader));
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose();
                    }
                    if (xComm != null)
                    {
                        xComm.Dispose();
                    }
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xStartingBalances;
        }

        /// <summary>
        /// Reduces a user-supplied id list to characters that can appear in a list of integers,
        /// before it is written into an IN ( ) clause. A null list is returned unchanged.
        /// </summary>
        private static string CleanIdList(string iIdList)
        {
            if (iIdList == null)
            {
                return iIdList;
            }

            // Keeps only digits, commas, minus signs and spaces, in their original order. Example:
            // "3, 7;DROP" becomes "3, 7", and "-1,4" stays "-1,4".
            return new string(iIdList.Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == '-' || ch == ' ').ToArray());
        }
    }
}
