/*
 * Reads and writes rows of the Queue table, each mapped to a MediaQueue. Every public method
 * except IsQueueItemValid first checks AppSettings: a networked client, and for some methods an
 * enterprise relay server, forwards the call elsewhere, either as JSON posted through
 * GenericWebApi or as a short XML command sent over VSocket. A server or standalone install
 * instead opens its own SqlConnection and runs a stored procedure or a text query. Typed overloads
 * pack their arguments into an object[] so one entry point serves both local callers and requests
 * whose arguments arrive as JSON values. Errors come back through an out Exception alongside a
 * default result, and each database call disposes its reader, command and connection in finally.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Collections.Generic;
using BLUE.Global.Abstract;
using Newtonsoft.Json;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace BLUE.Global.DAO
{
    /// <summary>
    ///  This Class handles all CRUD operations for
    ///  Queue [table] in the MSP Database. This class is
    ///  taking into account that all parameters are non-null.
    /// </summary>
    public class QueueDAO
    {
        /// <summary>
        /// Wraps the single MediaQueue in a one-element array, so the remote payload is a JSON
        /// array whose first item is the queue object.
        /// </summary>
        public static MediaQueue MediaQueueSave(MediaQueue iQueue, out Exception iErr)
        {
            return MediaQueueSave(new object[] { iQueue }, out iErr);
        }
        public static MediaQueue MediaQueueSave(object[] iArgs, out Exception iErr)
        {
            /* Return var */
            iErr = null;
            MediaQueue mq = new MediaQueue();

            /* Getting parameters */
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The whole argument array is serialized, so the receiving side sees the same
                // one-element shape.
                string param = JsonConvert.SerializeObject(iArgs);

                // The response body replaces param. It is only deserialized when no error was
                // reported and the body is not blank.
                param = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), param, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(param))
                {
                    mq = JsonConvert.DeserializeObject<MediaQueue>(param);
                }
            }
            else
            {
                // After a JSON round trip the element is a JObject, which cannot be cast to
                // MediaQueue. Its JSON text is deserialized instead. A direct call passes the
                // object itself and takes the cast branch.
                if (iArgs[0] is JObject)
                {
                    mq = JsonConvert.DeserializeObject<MediaQueue>(iArgs[0].ToString());
                }
                else
                {
                    mq = (MediaQueue)iArgs[0];
                }
                
                /* Connect to DB */
                SqlConnection oCon = ConnectionManager.SqlConnect();
                // Everything up to the try, including the cast above and SqlConnect, runs outside
                // the catch, so failures there propagate to the caller instead of landing in iErr.
                SqlCommand oCmd = new SqlCommand("QueueSave", oCon);
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@profile_id", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@terminal_id", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@ref_id", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@res_typ", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar);
                oCmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
                oCmd.Parameters["@org_id"].Value = mq.OrgId;
                oCmd.Parameters["@off_id"].Value = mq.OffId;
                oCmd.Parameters["@profile_id"].Value = mq.ProfileId;
                oCmd.Parameters["@terminal_id"].Value = mq.TerminalId;
                oCmd.Parameters["@ref_id"].Value = mq.RefId;
                // ResourceType and Status are narrowed to short before being stored in Int
                // parameters, so their underlying values must fit in 16 bits.
                oCmd.Parameters["@res_typ"].Value = (short)mq.ResourceType;
                oCmd.Parameters["@filename"].Value = mq.Filename;
                oCmd.Parameters["@status"].Value = (short)mq.Status;
                oCmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                // @id is added last as InputOutput, so the procedure reads the caller's current Id
                // and can overwrite it. The returned value is read back after execution.
                oCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                oCmd.Parameters["@id"].Value = mq.Id;
                try
                {
                    oCmd.ExecuteNonQuery();

                    // If the procedure leaves @id as DBNull, Convert.ToInt32 throws
                    // InvalidCastException. The catch records it, and mq keeps its previous Id.
                    mq.Id = Convert.ToInt32(oCmd.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    // On failure mq is still returned with the caller's values, so callers must
                    // test iErr rather than the returned object.
                    iErr = ex;
                }
                finally
                {
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        // The connection is closed and disposed after the command, whether
                        // execution succeeded or not.
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }

            /* Teturn result */
            return mq;
        }

        /// <summary>
        /// Packs the id and the status into an array. On the database side the status is read back
        /// with Convert.ToInt16, so any numeric form survives the trip.
        /// </summary>
        public static bool QueueUpdateStatus(int iQueueId, StatusType iNewStatus, out Exception iErr)
        {
            return QueueUpdateStatus(new object[] { iQueueId, iNewStatus }, out iErr);
        }
        /// <summary>
        /// Unlike MediaQueueSave, this also forwards when running as an enterprise relay server.
        /// ret stays false on a transport error or an empty response.
        /// </summary>
        public static bool QueueUpdateStatus(object[] iArgs, out Exception iErr)
        {
            /* Return var */
            iErr = null;
            bool ret = false;

            /* Getting parameters */
            if ((AppSettings.IsNetwork && !AppSettings.IsServer)
                || AppSettings.IsEnterpriseRelayServer)
            {
                string param = JsonConvert.SerializeObject(iArgs);

                param = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), param, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(param))
                {
                    ret = JsonConvert.DeserializeObject<bool>(param);
                }
            }
            else
            {
                int iQueueId = Convert.ToInt32(iArgs[0]);
                // Convert.ToInt16 accepts either a boxed StatusType from a local call or a JSON
                // number from a remote one.
                StatusType iNewStatus = (StatusType)Convert.ToInt16(iArgs[1]);

                /* connect to DB */
                SqlConnection oCon = ConnectionManager.SqlConnect();
                // Builds the statement from the numeric status and id, for example status 2 and id
                // 42 give "UPDATE Queue SET status = 2, updated = GETDATE() WHERE id = 42". ret
                // becomes true whenever the statement runs, even if no row has that id.
                SqlCommand oCmd = new SqlCommand(
                    "UPDATE Queue SET status = " +
                    ((short)iNewStatus).ToString() + ", updated = GETDATE() WHERE id = " +
                    iQueueId.ToString(), oCon);
                oCmd.CommandType = CommandType.Text;

                try
                {
                    oCmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            /* Teturn result */
            return ret;
        }

        /// <summary>
        /// Remote callers send an XML command over VSocket rather than the web API. Priority 3 for
        /// queue 42 is sent as "&lt;r C='q.up' o='42,3' /&gt;". The socket reply is ignored;
        /// success only means neither error was set.
        /// </summary>
        public static bool UpdatePriority(int iQueueId, PriorityTypes iPriority, out Exception err)
        {
            err = null;
            bool retVal = false;

            if ((AppSettings.IsNetwork && !AppSettings.IsServer)
                || AppSettings.IsEnterpriseRelayServer)
            {
                SocketException socErr = null;

                //send updated queue 
                string xmlMsg = "<r C='q.up' o='" + iQueueId.ToString() + "," + ((short)iPriority).ToString() + "' />";
                xmlMsg = VSocket.VSocketRef.SocketSend(xmlMsg, out err, out socErr);
                // Both the general error and the socket error must be null for the call to count
                // as successful.
                retVal = socErr == null && err == null;
            }
            else
            {
                //connect to DB
                SqlConnection oCon = ConnectionManager.SqlConnect();
                // Locally, the MediaQueueUpdatePriority stored procedure does the update. retVal
                // is true once it executes without throwing.
                SqlCommand oCmd = new SqlCommand("MediaQueueUpdatePriority", oCon);
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                oCmd.Parameters.Add("@priority", System.Data.SqlDbType.Int);
                oCmd.Parameters["@id"].Value = iQueueId;
                oCmd.Parameters["@priority"].Value = iPriority;

                try
                {
                    oCmd.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            return retVal;
        }

#region Update Terminal Id overloads
        //When lastTerminalId isn't specified 0
        public static bool UpdateTerminalId(int iQueueId, int iTermId, out Exception err)
        {
            // Passes 0 as the last terminal, which takes the branch that leaves lastTer_id
            // untouched.
            return UpdateTerminalId(iQueueId, iTermId, 0, out err);
        }
        public static bool UpdateTerminalId(int iQueueId, int iTermId, int iLastTerminalId, out Exception iErr)
        {
            return UpdateTerminalId(new object[] { iQueueId, iTermId, iLastTerminalId }, out iErr);
        }
        /// <summary>
        /// Expects queue id, new terminal id and last terminal id in that order. Each is run
        /// through Convert.ToInt32, so JSON numbers and boxed ints both work.
        /// </summary>
        public static bool UpdateTerminalId(object[] iArgs, out Exception iErr)
        {
            /* Return var */
            iErr = null;
            bool ret = false;

            /* Getting parameters */
            if ((AppSettings.IsNetwork && !AppSettings.IsServer)
                || AppSettings.IsEnterpriseRelayServer)
            {
                string param = JsonConvert.SerializeObject(iArgs);

                param = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), param, MethodType.POST, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(param))
                {
                    ret = JsonConvert.DeserializeObject<bool>(param);
                }
            }
            else
            {
                int iQueueId = Convert.ToInt32(iArgs[0]);
                int iTermId = Convert.ToInt32(iArgs[1]);
                int iLastTerminalId = Convert.ToInt32(iArgs[2]);

                string sqlQuery = "";
                // Any last terminal id below 1 skips lastTer_id. Queue 42 moved to terminal 5 with
                // last terminal 0 updates only terminal_id and updated. With last terminal 7 it
                // also sets lastTer_id = 7.
                if (iLastTerminalId < 1)
                    sqlQuery = "UPDATE Queue SET terminal_id = " + iTermId.ToString() +
                        ", updated = GETDATE() WHERE id = " + iQueueId.ToString();
                else
                    sqlQuery = "UPDATE Queue SET terminal_id = " + iTermId.ToString() +
                        ", updated = GETDATE(), lastTer_id = " + iLastTerminalId.ToString() +
                        " WHERE id = " + iQueueId.ToString();
                /* connect to Db */
                SqlConnection oCon = ConnectionManager.SqlConnect();
                SqlCommand oCmd = new SqlCommand(sqlQuery, oCon);
                oCmd.CommandType = CommandType.Text;

                try
                {
                    // As with the status update, success is reported when the statement executes,
                    // regardless of how many rows matched.
                    oCmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            /* Teturn result */
            return ret;
        }
#endregion

        /// <summary>
        /// Only a networked non-server client forwards this query; a relay server reads the
        /// database directly. A missing row or a failure yields the parameterless MediaQueue.
        /// </summary>
        public static MediaQueue GetById(int iQueueId, out Exception err)
        {
            err = null;
            MediaQueue mq = new MediaQueue();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socErr = null;

                //send int to get a queued media file
                string xmlMsg = "<r C='q.gbi' o='" + iQueueId.ToString() + "' />";

                //get a queued media
                xmlMsg = VSocket.VSocketRef.SocketSend(xmlMsg, out err, out socErr);

                // The socket reply is parsed as a single XML element into a MediaQueue only when
                // both error outputs are null.
                if (socErr == null && err == null)
                {
                    //cast response to media queue object
                    mq = new MediaQueue(xmlMsg, XmlStringTypes.Element);
                }
            }
            else
            {
                //connect to Db
                SqlConnection oCon = ConnectionManager.SqlConnect();
                SqlCommand oCmd = new SqlCommand("SELECT * FROM Queue WHERE id = " + iQueueId.ToString(), oCon);
                oCmd.CommandType = CommandType.Text;
                SqlDataReader drInfo = null;

                try
                {
                    drInfo = oCmd.ExecuteReader();

                    if (drInfo.HasRows)
                    {
                        // Each row read replaces mq, so if several rows shared the id the last one
                        // read would be returned.
                        while (drInfo.Read())
                        {
                            mq = new MediaQueue(drInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    // The reader is closed before its command and connection are released.
                    if (drInfo != null)
                    {
                        drInfo.Close();
                        drInfo.Dispose();
                    }
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            
            return mq;
        }
        
        /// <summary>
        /// Finds the newest queue row, by highest id, for an organisation, profile, reference and
        /// resource type. Remotely it sends "q.gi" with the four values comma-separated, e.g.
        /// "1,2,3,4".
        /// </summary>
        public static MediaQueue GetId(int iOrgId, int iProfileId, int iRefId, ResourceType iResourceType, out Exception err)
        {
            err = null;
            MediaQueue mq = new MediaQueue();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socErr = null;

                //send int to get a queued media file
                string xmlMsg = "<r C='q.gi' o='" + iOrgId.ToString() + "," + iProfileId.ToString() + "," +
                    iRefId.ToString() + "," + ((short)iResourceType).ToString() + "' />";

                //get a queued media
                xmlMsg = VSocket.VSocketRef.SocketSend(xmlMsg, out err, out socErr);

                if (socErr == null && err == null)
                {
                    //cast response to media queue object
                    mq = new MediaQueue(xmlMsg, XmlStringTypes.Element);
                }
            }
            else
            {
                //connect to Db
                SqlConnection oCon = ConnectionManager.SqlConnect();
                // TOP(1) with ORDER BY id DESC picks the most recently inserted match, so the read
                // loop sees at most one row.
                SqlCommand oCmd = new SqlCommand(
                    "SELECT TOP(1) * FROM Queue WHERE org_id = " + iOrgId.ToString() +
                    " AND profile_id = " + iProfileId.ToString() +
                    " AND ref_id = " + iRefId.ToString() +
                    " AND res_typ = " + ((short)iResourceType).ToString() + " ORDER BY id DESC", oCon);
                oCmd.CommandType = CommandType.Text;
                SqlDataReader drInfo = null;

                try
                {
                    drInfo = oCmd.ExecuteReader();

                    if (drInfo.HasRows)
                    {
                        while (drInfo.Read())
                        {
                            mq = new MediaQueue(drInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (drInfo != null)
                    {
                        drInfo.Close();
                        drInfo.Dispose();
                    }
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            return mq;
        }

        /// <summary>
        /// Always queries the database, whatever the AppSettings flags. An iOffId of -1 drops the
        /// office filter. Only the first status value the query returns is considered; with no
        /// ORDER BY, which of several matching rows that is, is not fixed.
        /// </summary>
        public static bool IsQueueItemValid(int iOrgId, int iOffId, string iFileName)
        {
            bool retVal = false;
            
            //connect to DB
            SqlConnection oCon = ConnectionManager.SqlConnect();
            SqlCommand oCmd = new SqlCommand("SELECT status FROM Queue WHERE org_id = " +
                iOrgId.ToString() +  (iOffId == -1 ? "" : " AND off_id = " + iOffId.ToString()) +
                " AND filename = @filename", oCon);
            oCmd.CommandType = CommandType.Text;
            oCmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar);
            // A null name becomes DBNull. Under default ANSI_NULLS, "filename = NULL" matches
            // nothing, so the query behaves as for an unknown file.
            oCmd.Parameters["@filename"].Value = (object)iFileName ?? DBNull.Value;
            try
            {
                // With no matching row ExecuteScalar returns null and Convert.ToInt32 gives 0. A
                // DBNull status throws, and the empty catch leaves retVal false.
                int res = Convert.ToInt32(oCmd.ExecuteScalar());
                // True when the file has no queue entry (or a non-positive status), or when its
                // status is Available or CheckingIn. Any other status, or any exception, gives
                // false.
                retVal = res <= 0 || res == (int)StatusType.Available || res == (int)StatusType.CheckingIn;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (oCmd != null)
                    oCmd.Dispose();
                if (oCon != null)
                {
                    oCon.Close();
                    oCon.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// -1 for priority means "priority &gt; -1", and the next overload adds -1 for the
        /// quantity, meaning no row limit.
        /// </summary>
        public static List<MediaQueue> GetByTerId(int iTerId, StatusType iStatus, out Exception ioErr)
        {
            return GetByTerId(iTerId, iStatus, -1, out ioErr);
        }
        public static List<MediaQueue> GetByTerId(int iTerId, StatusType iStatus, int iPriority, out Exception ioErr)
        {
            return GetByTerId(iTerId, iStatus, iPriority, -1, out ioErr);
        }
        /// <summary>
        /// Returns queue rows assigned to a terminal with the given status and a priority above
        /// iPriority, highest priority first and ties by lowest id. Remote callers send all four
        /// values in the "q.gbti" command.
        /// </summary>
        public static List<MediaQueue> GetByTerId(int iTerId, StatusType iStatus, int iPriority, int iQua, out Exception iErr)
        {
            iErr = null;
            List<MediaQueue> ret = new List<MediaQueue>();

            if ((AppSettings.IsNetwork && !AppSettings.IsServer) || AppSettings.IsEnterpriseRelayServer)
            {
                SocketException socErr = null;
                string xmlMsg = "<r C='q.gbti' o='" + iTerId.ToString() + "," +
                    ((short)iStatus).ToString() + "," + iPriority.ToString() + "," + iQua.ToString() + "' />";

                //send queued media update request
                xmlMsg = VSocket.VSocketRef.SocketSend(xmlMsg, out iErr, out socErr);

                // LoadXml sits outside any try, so an empty or malformed reply throws XmlException
                // to the caller instead of setting iErr.
                if (iErr == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlMsg);

                    // Each child node of the reply's root element becomes one MediaQueue, in
                    // document order.
                    foreach (XmlNode xn in xmlDoc.DocumentElement.ChildNodes)
                    {
                        ret.Add(new MediaQueue(xn, XmlStringTypes.Element));
                    }
                }
            }
            else
            {
                //connect to Db
                SqlConnection oCon = ConnectionManager.SqlConnect();
                string sqlText = string.Empty;
                
                // A negative iQua returns all matches. Otherwise TOP(iQua) caps the count: iQua 10
                // returns at most ten rows, and iQua 0 returns an empty list.
                if (iQua < 0)
                    sqlText = "SELECT * FROM Queue WHERE terminal_id = " + iTerId.ToString() + " AND status = " +
                        ((short)iStatus).ToString() + " AND priority > " + iPriority.ToString() +
                        " ORDER BY priority DESC, id";
                else
                    sqlText = "SELECT TOP(" + iQua.ToString() + ") * FROM Queue WHERE terminal_id = " +
                        iTerId.ToString() + " AND status = " +
                        ((short)iStatus).ToString() + " AND priority > " + iPriority.ToString() +
                        " ORDER BY priority DESC, id";
                SqlCommand oCmd = new SqlCommand(sqlText, oCon);
                oCmd.CommandType = CommandType.Text;
                SqlDataReader drInfo = null;

                try
                {
                    drInfo = oCmd.ExecuteReader();

                    if (drInfo.HasRows)
                    {
                        while (drInfo.Read())
                        {
                            MediaQueue item = new MediaQueue(drInfo);
                            // Rows are appended in query order, so the list keeps the
                            // priority-then-id ordering.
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
                    if (drInfo != null)
                    {
                        drInfo.Close();
                        drInfo.Dispose();
                    }
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns every row of an organisation in the given status, with no priority or count
        /// filter, ordered by priority descending then id. Remotely the "q.gbs" command carries the
        /// org id and status.
        /// </summary>
        public static List<MediaQueue> GetByStatus(int iOrgId, StatusType iStatus, out Exception ioErr)
        {
            ioErr = null;
            List<MediaQueue> ret = new List<MediaQueue>();

            if ((AppSettings.IsNetwork && !AppSettings.IsServer) || AppSettings.IsEnterpriseRelayServer)
            {
                SocketException socErr = null;
                string xmlMsg = "<r C='q.gbs' o='" + iOrgId.ToString() + "," + ((short)iStatus).ToString() + "' />";

                //send queued media update request
                xmlMsg = VSocket.VSocketRef.SocketSend(xmlMsg, out ioErr, out socErr);

                // As in GetByTerId, only ioErr gates parsing, and a bad reply makes LoadXml throw
                // to the caller.
                if (ioErr == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlMsg);

                    foreach (XmlNode xn in xmlDoc.DocumentElement.ChildNodes)
                    {
                        ret.Add(new MediaQueue(xn, XmlStringTypes.Element));
                    }
                }
            }
            else
            {
                //connect to Db
                SqlConnection oCon = ConnectionManager.SqlConnect();
                string sqlText = string.Empty;
                // Same ordering as GetByTerId, so both lists can be consumed highest priority
                // first.
                sqlText = "SELECT * FROM Queue WHERE org_id = " + iOrgId.ToString() + " AND status = " +
                    ((short)iStatus).ToString() + " ORDER BY priority DESC, id";
                SqlCommand oCmd = new SqlCommand(sqlText, oCon);
                oCmd.CommandType = CommandType.Text;
                SqlDataReader drInfo = null;

                try
                {
                    drInfo = oCmd.ExecuteReader();

                    if (drInfo.HasRows)
                    {
                        while (drInfo.Read())
                        {
                            MediaQueue item = new MediaQueue(drInfo);
                            ret.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (drInfo != null)
                    {
                        drInfo.Close();
                        drInfo.Dispose();
                    }
                    if (oCmd != null)
                        oCmd.Dispose();
                    if (oCon != null)
                    {
                        oCon.Close();
                        oCon.Dispose();
                    }
                }
            }
            // On a database error the list holds whatever rows were added before the exception,
            // and ioErr is set.
            return ret;
        }
    }
}
