/*
 * Reads and writes broadcasts and broadcast items (messages) in SQL Server, and sends SMS and
 * email notifications when an item is saved. Most public methods first test AppSettings.IsNetwork
 * and AppSettings.IsServer. A networked process that is not the server forwards the call, either
 * as a JSON array through GenericWebApi or as a short XML command over VSocket. The server, or a
 * process that is not networked, runs the SQL itself. Paired overloads pack typed arguments into
 * an object array so the server can run the object[] form on the same array once it is decoded
 * from JSON. Each SQL call reports failure through an out Exception and closes the reader, command
 * and connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Xml;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenleVio.GoToMeeting.Api.Model;
using BLUE.DB.Briefcase;

namespace BLUE.DB.Generic
{
    #region BroadcastDAO
    /// <summary>
    /// Every member is static, and no state is kept between calls. The only shared data are the
    /// lookup dictionaries that the list readers create for a single call and pass to the private
    /// helpers.
    /// </summary>
    public static class BroadcastDAO
    {
        /// <summary>
        /// Typed entry point. The array order must match the index reads in the object[] overload:
        /// org, user type, user id, distribution, status, office.
        /// </summary>
        public static List<Broadcast> BroadcastGet(int iOrgId, UserTypes iUserType, int iUserId, MessageDistributionTypes iDistribution,
            StatusType iStatus, int iOfficeId, out Exception iErr)
        {
            return BroadcastGet(new object[]{iOrgId, iUserType, iUserId, iDistribution, iStatus, iOfficeId}, out iErr);
        }

        /// <summary>
        /// Returns the broadcasts that are live now for an org, filtered by the other fields. A
        /// value of -1 for user type, user id, office or status turns that filter off. Rows with
        /// org_id 0 match every org. On a local SQL failure the exception goes to iErr, and any
        /// rows read before it stay in the list.
        /// </summary>
        public static List<Broadcast> BroadcastGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Broadcast> ret = new List<Broadcast>();
            // This test is repeated in most methods below: only a networked non-server process
            // takes the remote branch, and everything else runs the SQL directly.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The whole argument array is serialized as-is, and enums go out as numbers. That
                // is why the local branch converts each slot with Convert instead of casting it.
                var strParams = JsonConvert.SerializeObject(iArgs);
                strParams = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), strParams, MethodType.Get, out iErr);
                // An error or a blank reply leaves the empty list created above. The caller then
                // gets an empty list plus iErr, never null.
                if (iErr == null && !string.IsNullOrWhiteSpace(strParams))
                {
                    ret = JsonConvert.DeserializeObject<List<Broadcast>>(strParams);
                }
            }
            else
            {
                // When the array has come through JSON, integers arrive as Int64 and must be
                // converted. The same code also accepts the original int and enum values from an
                // in-process call. Enums are read back through Int16, so their values must fit in
                // a short.
                int iOrgId = Convert.ToInt32(iArgs[0]);
                UserTypes iUserType = (UserTypes) Convert.ToInt16(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                MessageDistributionTypes iDistribution = (MessageDistributionTypes) Convert.ToInt16(iArgs[3]);
                StatusType iStatus = (StatusType) Convert.ToInt16(iArgs[4]);
                int iOfficeId = Convert.ToInt32(iArgs[5]);
                // SqlConnect must hand back a connection that is already open, because the reader
                // runs on it with no Open call here.
                SqlConnection con = ConnectionManager.SqlConnect();
                // Each optional filter has the form (-1 = v OR column = v). With iUserId -1 this
                // reads (-1 = -1 OR a.user_id = -1), which is true for every row. With 42 it reads
                // (-1 = 42 OR a.user_id = 42) and keeps only user 42. The INNER JOIN drops
                // broadcasts whose sender has no Users row, while the LEFT JOIN keeps untargeted
                // ones with a null user_name. Only rows with fromDate <= now < toDate come back,
                // newest first.
                SqlCommand cmd = new SqlCommand("SELECT a.*, b.firstName + ' ' + b.lastName AS fromUser_name, c.firstName + ' ' + c.lastName AS user_name "
                                                + "FROM Broadcasts a "
                                                + " INNER JOIN Users b on a.fromUser_id = b.id "
                                                + " LEFT OUTER JOIN Users c on a.user_id = c.id "
                                                + " WHERE a.org_id IN (0, " + iOrgId.ToString() + ") AND "
                                                + " (a.distType = " + ((short) iDistribution).ToString() + ") AND "
                                                + " (-1 = " + ((short) iUserType).ToString() + " OR a.userType = " + ((short) iUserType).ToString() + ") AND "
                                                + " (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") AND "
                                                + " (-1 = " + iOfficeId.ToString() + " OR a.off_id = " + iOfficeId.ToString() + ") AND "
                                                + " (-1 = " + ((short) iStatus).ToString() + " OR a.status = " + ((short) iStatus).ToString() + ") AND "
                                                + " (GETDATE() >= a.fromDate AND GETDATE() < a.toDate) "
                                                + " ORDER BY a.fromDate DESC", con);
                cmd.CommandType = CommandType.Text;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // The constructor reads the reader's current row, including the
                            // computed fromUser_name and user_name columns, so it must run before
                            // the next Read.
                            Broadcast b = new Broadcast(dr);
                            ret.Add(b);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is kept but not logged here. The caller receives it together with
                    // any broadcasts built before the failure.
                    iErr = ex;
                }
                finally
                {
                    // Cleanup runs in reverse order of creation: reader, then command, then
                    // connection. dr is still null when ExecuteReader itself threw, so the check
                    // skips it.
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Packs user, current office, status and distribution in that order. The User object
        /// travels to the server as a nested JSON object.
        /// </summary>
        public static List<Broadcast> BroadcastGetForUser(User iUser, int iCurrentOfficeId, StatusType iStatus, 
            MessageDistributionTypes iDistribution, out Exception iErr)
        {
            return BroadcastGetForUser(new object[]{iUser, iCurrentOfficeId, iStatus, iDistribution}, out iErr);
        }

        /// <summary>
        /// Returns the broadcasts the given user should see now. A row matches if it names the user
        /// directly. It also matches if it names no user and its user type, org and office each
        /// equal either 0 or the user's own value. The office may be the user's default office or
        /// iCurrentOfficeId. Status -1 drops the status filter, while distribution is always
        /// matched exactly.
        /// </summary>
        public static List<Broadcast> BroadcastGetForUser(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Broadcast> ret = new List<Broadcast>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var strParams = JsonConvert.SerializeObject(iArgs);
                // Sent with Post, carrying the serialized User inside the argument array;
                // BroadcastGet uses Get.
                strParams = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), strParams, MethodType.Post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(strParams))
                {
                    ret = JsonConvert.DeserializeObject<List<Broadcast>>(strParams);
                }
            }
            else
            {
                User iUser;
                // After JSON decoding, the User slot is a JObject and is rebuilt from its text,
                // because a plain cast would fail on it. An in-process call passes the User
                // itself. iUser, its Org and its DefOffice must be non-null, since their ids are
                // read below.
                if (iArgs[0] is JObject)
                {
                    iUser = JsonConvert.DeserializeObject<User>(iArgs[0].ToString());
                }
                else
                {
                    iUser = (User)iArgs[0];
                }
                int iCurrentOfficeId = Convert.ToInt32(iArgs[1]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[2]);
                MessageDistributionTypes iDistribution = (MessageDistributionTypes)Convert.ToInt16(iArgs[3]);
                SqlConnection con = ConnectionManager.SqlConnect();
                // The parentheses decide scope. The OR between a direct user match and the
                // untargeted match is closed before the status, distribution and date tests, so
                // those three apply to both kinds of row. Example: a user with id 12 and type 2 in
                // org 5, default office 7, now in office 9, gets rows with user_id 12. They also
                // get rows with user_id NULL, userType 0 or 2, org 0 or 5, and office 0, 7 or 9.
                SqlCommand cmd = new SqlCommand("SELECT a.*, b.firstName + ' ' + b.lastName AS fromUser_name, c.firstName + ' ' + c.lastName AS user_name "
                                                + "FROM Broadcasts a "
                                                + " INNER JOIN Users b on a.fromUser_id = b.id "
                                                + " LEFT OUTER JOIN Users c on a.user_id = c.id "
                                                + " WHERE (a.user_id = " + iUser.Id + " OR "
                                                + " (a.user_id IS NULL AND "
                                                + "  a.userType IN (0, " + ((short) iUser.UserType) + ") AND "
                                                + "  a.org_id IN (0, " + iUser.Org.Id + ") AND "
                                                + "  a.off_id IN (0, " + iUser.DefOffice.Id + "," + iCurrentOfficeId.ToString() + ")))" 
                                                + " AND ((-1 = " + ((short) iStatus).ToString() + " OR a.status = " + ((short) iStatus).ToString() + ") "
                                                + " AND (a.distType = " + ((short) iDistribution).ToString() + ") "
                                                + " AND GETDATE() >= a.fromDate AND GETDATE() < a.toDate) "
                                                + " ORDER BY a.fromDate DESC", con);
                cmd.CommandType = CommandType.Text;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Broadcast b = new Broadcast(dr);
                            ret.Add(b);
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
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the broadcasts that iUserId sent and that are live now, limited to one office
        /// unless iForOfficeId is -1. Remote calls go over VSocket as an XML command whose o
        /// attribute holds the arguments comma-separated in a fixed order. Unlike the two readers
        /// above, a SQL failure here is also written to LogDAO.
        /// </summary>
        public static List<Broadcast> GetByUser(int iUserId, int iForOfficeId, StatusType iStatus,
            MessageDistributionTypes iDistribution, out Exception err)
        {
            err = null;
            List<Broadcast> ret = new List<Broadcast>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                // Enums are sent as their short values so the comma list holds only numbers.
                // Example: user 12, office -1, status 1, distribution 0 gives o='12,-1,1,0'.
                string socketResult = "<r C='bd.gbu' o='" + iUserId.ToString() + "," + iForOfficeId.ToString() + "," +
                                      ((short) iStatus).ToString() + "," + ((short) iDistribution).ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref err, ref soErr);
                // Both the general error and the socket error must be null before the reply is
                // parsed. Otherwise the list stays empty. LoadXml is outside any try, so a reply
                // that is not XML throws to the caller.
                if (soErr == null && err == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    XmlNode xNode = xDoc.DocumentElement;
                    foreach (XmlNode xN in xNode.ChildNodes)
                    {
                        // Each child element of the reply's root is one broadcast, read with
                        // XmlStringTypes.New.
                        ret.Add(new Broadcast(xN, XmlStringTypes.New));
                    }
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                // This query has the same shape as BroadcastGet but is keyed on the sender.
                // fromUser_id must equal iUserId, and only the office and status tests can be
                // turned off with -1. Distribution and the live time window always apply.
                SqlCommand cmd = new SqlCommand("SELECT a.*, b.firstName + ' ' + b.lastName AS fromUser_name, c.firstName + ' ' + c.lastName AS user_name "
                                                + "FROM Broadcasts a "
                                                + " INNER JOIN Users b on a.fromUser_id = b.id "
                                                + " LEFT OUTER JOIN Users c on a.user_id = c.id "
                                                + " WHERE (a.fromUser_id = " + iUserId.ToString() + " AND "
                                                + " (-1 = " + iForOfficeId.ToString() + " OR a.off_id = " + iForOfficeId.ToString() + "))"
                                                + " AND ((-1 = " + ((short) iStatus).ToString() + " OR a.status = " + ((short) iStatus).ToString() + ") "
                                                + " AND a.distType = " + ((short) iDistribution).ToString() + " "
                                                + " AND GETDATE() >= fromDate AND GETDATE() < toDate) ORDER BY a.fromDate DESC", con);
                cmd.CommandType = CommandType.Text;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Broadcast b = new Broadcast(dr);
                            ret.Add(b);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("Broadcast.Get", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the broadcast with the given id. When none is found or the call fails, it
        /// returns a new empty Broadcast, so the result is never null. Callers tell a miss apart by
        /// err or by the empty object's fields.
        /// </summary>
        public static Broadcast GetById(int iBroadcastId, out Exception err)
        {
            err = null;
            Broadcast ret = new Broadcast();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                string socketResult = "<r C='bd.gbi' o='" + iBroadcastId.ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref err, ref soErr);
                if (soErr == null && err == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    ret = new Broadcast(socketResult, XmlStringTypes.New);
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT a.*, b.firstName + ' ' + b.lastName AS fromUser_name, c.firstName + ' ' + c.lastName AS user_name "
                                                + "FROM Broadcasts a "
                                                + " INNER JOIN Users b on a.fromUser_id = b.id "
                                                + " LEFT OUTER JOIN Users c on a.user_id = c.id " 
                                                + " WHERE a.id = " + iBroadcastId.ToString(), con);
                cmd.CommandType = CommandType.Text;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        // Only the first row is read. Any further row with the same id is ignored.
                        dr.Read();
                        ret = new Broadcast(dr);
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
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sets the status column of one broadcast. Locally the result is true whenever the UPDATE
        /// runs without an exception, even if no row has that id. Remotely it is true only when the
        /// reply is exactly "1".
        /// </summary>
        public static bool UpdateStatus(int iBroadcastId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                string socketResult = "<r C='bd.us' o='" + iBroadcastId.ToString() + "," + ((short) iStatus).ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref err, ref soErr);
                if (soErr == null && err == null)
                {
                    // Any reply other than the exact string "1", such as "0" or an error text,
                    // counts as false.
                    ret = socketResult == "1";
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE Broadcasts SET status = " + ((short) iStatus).ToString() + " WHERE id = " +
                                          iBroadcastId.ToString(), con);
                cmd.CommandType = CommandType.Text;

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
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Moves the end of a broadcast's display window by iByMinutes, and a negative value moves
        /// toDate earlier. The return value follows the same rules as UpdateStatus: true locally on
        /// any update without an exception, and remotely only on a reply of "1".
        /// </summary>
        public static bool ExtendTime(int iBroadcastId, double iByMinutes, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                // Invariant culture keeps a decimal point in the value. A comma separator would
                // split it across two fields of the comma-separated list. For example, 1.5 minutes
                // is sent as 1.5, not 1,5.
                string socketResult = "<r C='b.et' o='" + iBroadcastId.ToString() + "," + iByMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture) + "'/>";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref err, ref soErr);
                if (soErr == null && err == null)
                {
                    ret = socketResult == "1";
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                // In T-SQL, adding a number to a datetime adds that many days, so minutes are
                // divided by 1440 first. For example, 90 minutes gives 0.0625, which moves toDate
                // later by an hour and a half. The number is written with a decimal point in any
                // culture.
                SqlCommand cmd = new SqlCommand("UPDATE Broadcasts SET toDate = toDate + " + (iByMinutes / 1440).ToString(System.Globalization.CultureInfo.InvariantCulture) 
                                                + " WHERE id = " + iBroadcastId.ToString(), con);
                cmd.CommandType = CommandType.Text;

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
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores a broadcast whose window opens iFromNow after the current time and lasts
        /// iDuration, and returns it with the id from the database. On failure the same object
        /// comes back with its id unchanged and err set.
        /// </summary>
        public static Broadcast Save(Broadcast iBroadcast, TimeSpan iFromNow, TimeSpan iDuration, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                // The two time spans travel as tick counts, so no date or number format is
                // involved. The broadcast itself goes as its XML string inside the r element. A
                // successful reply is parsed into a new Broadcast that replaces the one passed in.
                string socketResult = "<r C='bd.s' o='" + iFromNow.Ticks.ToString() + "," +
                                      iDuration.Ticks.ToString() + "'>" + iBroadcast.ToXmlString() + "</r>";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult.ToString(), ref err, ref soErr);
                if (soErr == null && err == null)
                {
                    iBroadcast = new Broadcast(socketResult, XmlStringTypes.New);
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastSave", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@userType", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@type", SqlDbType.Int);
                cmd.Parameters.Add("@distType", SqlDbType.Int);
                cmd.Parameters.Add("@filename", SqlDbType.NVarChar);
                cmd.Parameters.Add("@msg", SqlDbType.NVarChar);
                cmd.Parameters.Add("@fromDate", SqlDbType.DateTime);
                cmd.Parameters.Add("@toDate", SqlDbType.DateTime);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@fromUser_id", SqlDbType.Int);

                cmd.Parameters["@userType"].Value = (short) iBroadcast.UserType;
                // A negative UserId is stored as NULL. BroadcastGetForUser treats NULL as a
                // broadcast for everyone who matches its type, org and office.
                if (iBroadcast.UserId < 0)
                    cmd.Parameters["@user_id"].Value = DBNull.Value;
                else
                    cmd.Parameters["@user_id"].Value = iBroadcast.UserId;
                cmd.Parameters["@type"].Value = (short) iBroadcast.Type;
                cmd.Parameters["@distType"].Value = (short) iBroadcast.Distribution;
                cmd.Parameters["@filename"].Value = iBroadcast.Filename;
                cmd.Parameters["@msg"].Value = iBroadcast.Message;
                // fromDate is the local time now plus iFromNow, and toDate adds iDuration to that.
                // Example: at 09:00, 10 minutes ahead with a 2 hour duration gives 09:10 to 11:10.
                // The readers above compare these values against GETDATE() on the database server.
                cmd.Parameters["@fromDate"].Value = DateTime.Now.Add(iFromNow);
                cmd.Parameters["@toDate"].Value = DateTime.Now.Add(iFromNow).Add(iDuration);
                cmd.Parameters["@status"].Value = (short) iBroadcast.Status;
                cmd.Parameters["@org_id"].Value = iBroadcast.OrgId;
                cmd.Parameters["@off_id"].Value = iBroadcast.OffId;
                cmd.Parameters["@fromUser_id"].Value = iBroadcast.FromUserId;

                // stuff into the new item to return to the caller
                cmd.Parameters.Add("@id", SqlDbType.Int);
                // @id is both sent and read back. The current Id goes in, and whatever value the
                // procedure leaves in it is copied onto the broadcast after the call.
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iBroadcast.Id;

                try
                {
                    cmd.ExecuteNonQuery();
                    // The cast needs an integer in @id after the call. A DBNull there would throw,
                    // and the catch below would turn that into err.
                    iBroadcast.Id = (int)cmd.Parameters["@id"].Value;
                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("UserDAO.Save", "BLUE", ex, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return iBroadcast;
        }

        /// <summary>
        /// Typed entry point. The slots are item, connect item, notify preference, notify reason,
        /// appear-from id and include-message flag, in that order.
        /// </summary>
        public static BroadcastItem BroadcastItemSave(BroadcastItem iBroadcastItem, ConnectItem iConnectItem, ConnectNotifyPreference iNotifyPref,
            ConnectNotifyReason iNotifyReason, int iAppearFromId, bool iIncludeMessage, out Exception iErr)
        {
            return BroadcastItemSave(new object[] {iBroadcastItem, iConnectItem, iNotifyPref, iNotifyReason, iAppearFromId, iIncludeMessage}, out iErr);
        }

        /// <summary>
        /// Sends any notifications the item calls for, then stores the item through a stored
        /// procedure and returns it with the id from the database. Notification runs only when
        /// iNotifyPref is not None, and the save follows either way. The message and its recipients
        /// depend on iNotifyReason and on whether the item has a receiver user. The order of
        /// precedence is referrals, the three eConsult reasons, a receiving provider, and otherwise
        /// every contact of the patient.
        /// </summary>
        public static BroadcastItem BroadcastItemSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            BroadcastItem ret = new BroadcastItem();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var strParams = JsonConvert.SerializeObject(iArgs);
                strParams = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), strParams, MethodType.Post, out iErr);
                // Remotely, the server runs both the notifications and the save. An error or blank
                // reply returns the new empty BroadcastItem created above.
                if (iErr == null && !string.IsNullOrWhiteSpace(strParams))
                {
                    ret = JsonConvert.DeserializeObject<BroadcastItem>(strParams);
                }
            }
            else
            {
                // The item and the connect item are rebuilt from JObject when the array came
                // through JSON. The item then becomes the return value, so the id set by the save
                // below reaches the caller.
                if (iArgs[0] is JObject)
                {
                    ret = JsonConvert.DeserializeObject<BroadcastItem>(iArgs[0].ToString());
                }
                else
                {
                    ret = (BroadcastItem)iArgs[0];
                }

                ConnectItem iConnectItem;
                if (iArgs[1] is JObject)
                {
                    iConnectItem = JsonConvert.DeserializeObject<ConnectItem>(iArgs[1].ToString());
                }
                else
                {
                    iConnectItem = (ConnectItem) iArgs[1];
                }
                // Enum slots come back through Int16 and the flag through Convert.ToBoolean. Both
                // work on in-process values and on JSON-decoded ones.
                ConnectNotifyPreference iNotifyPref = (ConnectNotifyPreference)Convert.ToInt16(iArgs[2]);
                ConnectNotifyReason iNotifyReason = (ConnectNotifyReason)Convert.ToInt16(iArgs[3]);
                int iAppearFromId = Convert.ToInt32(iArgs[4]);
                bool iIncludeMessage = Convert.ToBoolean(iArgs[5]);

                // With None, everything below up to the save is skipped and no message is sent.
                if (iNotifyPref != ConnectNotifyPreference.None)
                {
                    // need notification address - it will differ based on the orgID
                    string xConnectAddress = AppProperties.GetConnectUrl(ret.OrgId);
                    // need to build extension - it will vary depending on the reason
                    string xUrlExtension = iConnectItem == null ? "" :
                        "?type=" + GenericAbstract.EncryptUrlSafe(((short) iConnectItem.ConnectItemType).ToString()) + "&rID=" +
                        GenericAbstract.EncryptUrlSafe(iConnectItem.Id.ToString());

                    // The link suffix above carries the connect item's type and id, each encrypted
                    // with EncryptUrlSafe, as ?type=...&rID=..., and is empty without a connect
                    // item. The patient is loaded only when the item has one, and a lookup error
                    // is written to iErr.
                    Client xClient = null;
                    if (ret.Patient != null)
                        xClient = ClientDAO.GetClient(ret.Patient.Id, ret.OrgId, true, true, false, false, -1, out iErr);

                    // The receiver is loaded as a provider only when its id is 0 or more. A loaded
                    // provider makes the item a message to that user rather than to the patient,
                    // unless an earlier reason branch handles it.
                    User xProvider = null;
                    if (ret.Receiver != null && ret.Receiver.Id > -1)
                        xProvider = UserDAO.GetUserById(ret.Receiver.Id, ret.ReceiverOrgId, CompactType.Medium, out iErr, true);

                    // figure out the sender name
                    int senderId = -1;
                    // For the three eConsult reasons the sender id is the connect item's UserId,
                    // and every other reason uses its ByUserId. Without a connect item the id
                    // stays -1.
                    if (iConnectItem != null)
                    {
                        switch (iNotifyReason)
                        {
                            case ConnectNotifyReason.CreateeConsult:
                            case ConnectNotifyReason.UpdateeConsult:
                            case ConnectNotifyReason.DeleteeConsult:
                                senderId = iConnectItem.UserId;
                                break;
                            default:
                            {
                                senderId = iConnectItem.ByUserId;
                                break;
                            }
                        }
                    }
                    Exception err;
                    // Only sender ids above 2 are looked up as users. Otherwise the name falls
                    // back to the name of the connect item's office, or to an empty string with no
                    // connect item. Example: senderId 15 gives the full name from GetUserFullName,
                    // and senderId -1 gives the office name.
                    var senderData = iConnectItem != null && senderId > 2
                        ? UserDAO.GetUserByIdWithDict(senderId, iConnectItem.OrgId, CompactType.Min, out err)
                        : null;
                    var strSenderName = senderData != null
                        ? BLUE.Global.Abstract.Tools.GetUserFullName(senderData.Sex, senderData.Title, senderData.FirstName, senderData.LastName)
                        : (iConnectItem != null
                            ? OfficeDAO.OfficeGetById(iConnectItem.OffId, iConnectItem.OrgId, out err, true).Name
                            : "");

                    // get the office name
                    Organization xOrg = OrganizationDAO.OrganizationGetById(ret.OrgId, false, out err, true);
                    // The item's own organization and office are always loaded. Both lookups must
                    // return an object, since Name is read from each at once.
                    string xOrgName = xOrg.Name;       
                    Office xOff = OfficeDAO.OfficeGetById(ret.OffId, ret.OrgId, out err, true);
                    string xOfficeName = xOff.Name;
                    // need the REAL content.
                    string xContentToInclude = iIncludeMessage ? "\"" + ret.Content + "\"" : string.Empty;
                    // send the email
                    Referral xReferral = null;
                    // When iIncludeMessage is set, the content is wrapped in double quotes.
                    // Otherwise the notifications below carry no message text from the item.
                    string xReferralClientName = "";
                    // Referral and ReferralUpdate both parse the referral from the connect item's
                    // Val, so a connect item is required here. Only Referral goes on to build and
                    // send a message.
                    if (iNotifyReason == ConnectNotifyReason.Referral | iNotifyReason == ConnectNotifyReason.ReferralUpdate)
                    {
                        xReferral = new Referral(iConnectItem.Val);
                        if (iNotifyReason == ConnectNotifyReason.Referral)
                        {
                            // The client named as the referrer in the message is loaded from the
                            // connect item's client and org.
                            xReferralClientName = ClientDAO.GetClient(iConnectItem.ClientId, iConnectItem.OrgId, false, false, false, false, 2, out iErr).FullName;
                            // If the item's office name is blank, the connect item's organization
                            // name is used in its place.
                            if (xOfficeName.Trim().Length < 1)
                                xOfficeName = OrganizationDAO.OrganizationGetById(iConnectItem.OrgId, false, out iErr, true).Name;
                            // For referrals the link suffix is replaced by the encrypted connect
                            // item id alone. The referral page therefore receives ?id=... instead
                            // of the type and rID pair.
                            xUrlExtension = "?id=" + GenericAbstract.EncryptUrlSafe(iConnectItem.Id.ToString());
                            
                            // The text starts with the referral's own message and a blank line, if
                            // there is a message, followed by a fixed sentence. Example: message
                            // "See attached", client "A B" and office "North" give "See attached",
                            // a blank line, then "A B has referred you to North". With an empty
                            // message only the sentence is sent.
                            string strSendMessage = string.Empty;
                            if (xReferral.Message.Trim().Length > 0)
                            {
                                strSendMessage += xReferral.Message;
                                strSendMessage += "\r\n\r\n";
                            }
                            strSendMessage += string.Format("{0} has referred you to {1}", xReferralClientName, xOfficeName);

                            // Email goes to the address stored on the referral, and SMS to the
                            // referral's mobile number, not to the patient's contacts. SmsOnly
                            // sends nothing here, because only Sms and EmailAndSms are checked for
                            // SMS.
                            if (iNotifyPref == ConnectNotifyPreference.Email ||
                                iNotifyPref == ConnectNotifyPreference.EmailAndSms)
                                SendEmailReferral(strSendMessage, xReferralClientName, xConnectAddress, xOfficeName,
                                    xUrlExtension, ret, xOrg, xReferral.Email);
                            if (iNotifyPref == ConnectNotifyPreference.Sms ||
                                iNotifyPref == ConnectNotifyPreference.EmailAndSms)
                                SendSms(iNotifyReason, strSendMessage, "", xConnectAddress, strSenderName,
                                    xOfficeName, xUrlExtension, xClient, ret, xReferral.Mobile);
                        }
                    }
                    else if (iNotifyReason == ConnectNotifyReason.CreateeConsult)
                    {
                        // The connect item's Val holds the meeting as JSON. It must deserialize to
                        // MeetingInformation, and xClient must be loaded, since both are
                        // dereferenced to build the text.
                        MeetingInformation meetingInfo = JsonConvert.DeserializeObject<MeetingInformation>(iConnectItem.Val);
                        string strMessage = "";

                        // A MeetingType equal to the enum's default value gives the "starting now"
                        // wording. Any other type names StartTime instead.
                        if (meetingInfo.MeetingType == default(MeetingType))
                        {
                            strMessage =
                                $"{xClient.FullName}, you have an eConsult scheduled with your dentist ({xOfficeName}) starting now." +
                                $" Please click on the link below to start your session: {meetingInfo.JoinUrl}  If prompted," +
                                $" your Meeting ID is {meetingInfo.MeetingId}. You can text back on this number.";
                        }
                        else
                        {
                            strMessage =
                                $"{xClient.FullName}, you have an eConsult scheduled with your dentist ({xOfficeName}) starting on {meetingInfo.StartTime}." +
                                $" Please click on the link below to start your session: {meetingInfo.JoinUrl}  If prompted," +
                                $" your Meeting ID is {meetingInfo.MeetingId}. You can text back on this number.";
                        }

                        // The text is built here and passed through unchanged. For eConsult
                        // reasons, SendSms and the short SendEmail use it as-is, with no template.
                        SendeConsultMessage(ret, iNotifyPref, iNotifyReason, xConnectAddress, xUrlExtension, 
                            xClient, strSenderName, xOfficeName, meetingInfo,
                            strMessage);
                    }
                    else if (iNotifyReason == ConnectNotifyReason.UpdateeConsult)
                    {
                        MeetingInformation meetingInfo = JsonConvert.DeserializeObject<MeetingInformation>(iConnectItem.Val);
                        string strMessage =
                            $"{xClient.FullName}, your eConsult with your dentist ({xOfficeName}) was moved to {meetingInfo.StartTime}." +
                            $" Please click on the link below to start your session: {meetingInfo.JoinUrl} If prompted," +
                            $" your Meeting ID is {meetingInfo.MeetingId}. You can text back on this number.";

                        SendeConsultMessage(ret, iNotifyPref, iNotifyReason, xConnectAddress, xUrlExtension, 
                            xClient, strSenderName, xOfficeName, meetingInfo,
                            strMessage);
                    }
                    else if (iNotifyReason == ConnectNotifyReason.DeleteeConsult)
                    {
                        // The cancellation text names the start time but carries no join link or
                        // meeting id.
                        MeetingInformation meetingInfo = JsonConvert.DeserializeObject<MeetingInformation>(iConnectItem.Val);
                        string strMessage =
                            $"{xClient.FullName}, your eConsult scheduled with your dentist ({xOfficeName}) starting on {meetingInfo.StartTime} is CANCELLED. You can text back on this number.  ";

                        SendeConsultMessage(ret, iNotifyPref, iNotifyReason, xConnectAddress, xUrlExtension, 
                            xClient, strSenderName, xOfficeName, meetingInfo,
                            strMessage);
                    }
                    else if (xProvider != null)
                    {
                        // send notification to connected dentist
                        User xSender = UserDAO.GetUserByIdWithDict(ret.Sender.Id, ret.OrgId, CompactType.Small, out iErr);
                        // The sender is reloaded from the item's Sender. The display name is the
                        // first name, the upper-cased first letter of the last name, and a period.
                        // Example: first name "Al" and last name "xu" give "Al X.". The last name
                        // must have at least one character for Substring.
                        strSenderName = string.Format("{0} {1}.", xSender.FirstName, xSender.LastName.Substring(0, 1).ToUpper());

                        // The sender's UserName is passed to the provider templates as the sender
                        // handle.
                        string strSenderHandle = xSender != null ? xSender.UserName : null;
                        // SMS goes to the provider only when a contact number exists and the
                        // preference includes SMS. This uses the short SendSms overload, which
                        // builds text only for the Share reason.
                        if (!string.IsNullOrEmpty(xProvider.ContactNum))
                        {
                            if (iNotifyPref == ConnectNotifyPreference.Sms
                                || iNotifyPref == ConnectNotifyPreference.EmailAndSms)
                            {
                                SendSms(iNotifyReason, xContentToInclude, strSenderName, strSenderHandle,
                                    ret.OffId, ret.OrgId, xOfficeName, xProvider.ContactNum);
                            }
                        }
                        // Email is sent only when the provider has an address and the preference
                        // includes email. The content is HTML-encoded before it goes into the
                        // email body.
                        if (!string.IsNullOrEmpty(xProvider.Email) &&
                            (iNotifyPref == ConnectNotifyPreference.Email ||
                             iNotifyPref == ConnectNotifyPreference.EmailAndSms))
                        {
                            SendEmail(iNotifyReason, HttpUtility.HtmlEncode(xContentToInclude), strSenderName, strSenderHandle,
                                xOfficeName, xProvider.Email);
                        }
                    }
                    else
                    {
                        // send notification to all patient contacts of type Sms & Email
                        string xCode = string.Empty;
                        // Each contact of the patient is handled on its own: mobile numbers get
                        // SMS and email addresses get email, according to the preference. xClient
                        // must be loaded here, so the item must have had a patient.
                        foreach (Contact c in xClient.Contacts)
                        {
                            if (c.Type == ContactType.Mobile)
                            {
                                // Mobile contacts accept SmsOnly as well as Sms and EmailAndSms.
                                // Email contacts below do not accept SmsOnly.
                                if (iNotifyPref == ConnectNotifyPreference.Sms || iNotifyPref == ConnectNotifyPreference.SmsOnly
                                    || iNotifyPref == ConnectNotifyPreference.EmailAndSms)
                                {
                                    // An unverified contact on one of the four collaboration
                                    // reasons first gets a code. The code, and an encrypted join
                                    // value, are then added to the link suffix.
                                    if (!c.IsVerified)
                                    {
                                        if (iNotifyReason == ConnectNotifyReason.CollabShareDelete ||
                                            iNotifyReason == ConnectNotifyReason.CollabShareUpdate ||
                                            iNotifyReason == ConnectNotifyReason.CollabShare ||
                                            iNotifyReason == ConnectNotifyReason.CollabDelete)
                                        {
                                            // The code is generated with the connect item's
                                            // ByUserId, or with the item's sender when there is no
                                            // connect item. Its error goes to the local err.
                                            xCode = ClientDAO.GenCodeForContactAndNotify(xOrg.Id, xOff.Id, c.Id, xClient.Id, c.Value,
                                                iConnectItem != null ? iConnectItem.ByUserId : ret.Sender.Id,
                                                CodeSendReason.Connect, out err);

                                            if (iNotifyReason == ConnectNotifyReason.CollabDelete)
                                                xUrlExtension = string.Empty; // forces the ?c=#### coming up

                                            // The code is joined with & when a suffix already
                                            // exists, and starts the query with ? otherwise.
                                            // Example: suffix "?type=X&rID=Y" and code 4821 give
                                            // "?type=X&rID=Y&c=4821", while an empty suffix gives
                                            // "?c=4821".
                                            xUrlExtension = !string.IsNullOrEmpty(xUrlExtension)
                                                ? xUrlExtension + "&c=" + xCode
                                                : "?c=" + xCode;

                                            // sharedjoin carries the contact type number, client
                                            // id and client org id joined by &, encrypted
                                            // together. Those & signs sit inside the encrypted
                                            // value rather than forming separate query fields.
                                            xUrlExtension += "&sharedjoin=" + GenericAbstract.EncryptUrlSafe((Convert.ToInt32(ContactType.Mobile).ToString() + "&"
                                                                           + xClient.Id.ToString() + "&" + xClient.Org.Id.ToString()));
                                        }
                                    }
                                    // The SMS is sent whether or not a code was generated. The
                                    // reason's template decides whether the link appears in it.
                                    SendSms(iNotifyReason, xContentToInclude, "", xConnectAddress, strSenderName,
                                        xOfficeName, xUrlExtension, xClient, ret, c.Value);
                                }
                            }
                            else if (c.Type == ContactType.Email)
                            {
                                if (iNotifyPref == ConnectNotifyPreference.Email ||
                                    iNotifyPref == ConnectNotifyPreference.EmailAndSms)
                                {
                                    if (!c.IsVerified)
                                    {
                                        if (iNotifyReason == ConnectNotifyReason.CollabShareDelete ||
                                            iNotifyReason == ConnectNotifyReason.CollabShareUpdate ||
                                            iNotifyReason == ConnectNotifyReason.CollabShare ||
                                            iNotifyReason == ConnectNotifyReason.CollabDelete)
                                        {
                                            // Email contacts get their code through
                                            // SendConnectCodeEmail, and its error goes to iErr
                                            // rather than the local err used for mobile codes.
                                            xCode = ClientDAO.SendConnectCodeEmail(xOrg.Id, xOff.Id, c.Id, xClient.Id, c.Value,
                                                iConnectItem != null ? iConnectItem.ByUserId : ret.Sender.Id,
                                                CodeSendReason.Connect, out iErr);

                                            if (iNotifyReason == ConnectNotifyReason.CollabDelete)
                                                xUrlExtension = string.Empty; // forces the ?c=#### coming up

                                            xUrlExtension = !string.IsNullOrEmpty(xUrlExtension)
                                                ? xUrlExtension + "&c=" + xCode
                                                : "?c=" + xCode;

                                            xUrlExtension += "&sharedjoin=" + GenericAbstract.EncryptUrlSafe((Convert.ToInt32(ContactType.Email).ToString() + "&"
                                                                           + xClient.Id.ToString() + "&" + xClient.Org.Id.ToString()));
                                        }
                                    }
                                    // This long SendEmail overload takes the encoded content and
                                    // the full link suffix, with an empty string in the xCode
                                    // slot.
                                    SendEmail(iNotifyReason, HttpUtility.HtmlEncode(xContentToInclude), "", xConnectAddress, strSenderName,
                                        xOfficeName, xUrlExtension, xClient, ret, xOrg, c.Value);
                                }
                            }
                        }
                    }
                }

                // The item is saved whether or not a notification was attempted. Patient, Sender
                // and Receiver must be non-null, because their ids are written as parameters.
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemSave_150623", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@client_id", SqlDbType.Int);
                cmd.Parameters.Add("@userTX_id", SqlDbType.Int);
                cmd.Parameters.Add("@userRX_id", SqlDbType.Int);
                cmd.Parameters.Add("@priority", SqlDbType.Int);
                cmd.Parameters.Add("@userRX_typ", SqlDbType.Int);
                cmd.Parameters.Add("@filenames", SqlDbType.NVarChar);
                cmd.Parameters.Add("@content", SqlDbType.NVarChar);
                cmd.Parameters.Add("@orgRX_id", SqlDbType.Int);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@typ", SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = ret.OrgId;
                cmd.Parameters["@off_id"].Value = ret.OffId;
                cmd.Parameters["@client_id"].Value = ret.Patient.Id;
                cmd.Parameters["@userTX_id"].Value = ret.Sender.Id;
                cmd.Parameters["@userRX_id"].Value = ret.Receiver.Id;
                cmd.Parameters["@priority"].Value = (short) ret.Priority;
                cmd.Parameters["@userRX_typ"].Value = (short) ret.BroadcastTargetUserType;
                cmd.Parameters["@filenames"].Value = ret.FileNames;
                cmd.Parameters["@content"].Value = ret.Content;
                cmd.Parameters["@orgRX_id"].Value = ret.ReceiverOrgId;
                cmd.Parameters["@status"].Value = (short) ret.MStatus;
                cmd.Parameters["@typ"].Value = (short) ret.BroadcastItemType;

                // stuff into the new item to return to the caller
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = ret.Id;

                try
                {
                    cmd.ExecuteNonQuery();
                    // If the call fails, the item keeps the id it had, and iErr holds the logged
                    // error.
                    ret.Id = (int) cmd.Parameters["@id"].Value;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    LogDAO.Write("BroadcastDAO.SaveItem", "BLUE", ex, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends an eConsult message to the client's first email contact and first mobile contact,
        /// when present, and ignores the other contacts. SMS goes out for Sms and EmailAndSms, and
        /// email for Email and EmailAndSms, so SmsOnly sends nothing here. The email subject is the
        /// meeting's Subject.
        /// </summary>
        private static void SendeConsultMessage(BroadcastItem iBroadcastItem, ConnectNotifyPreference iNotifyPref,
            ConnectNotifyReason iNotifyReason, string xConnectAddress, string xUrlExtension, Client xClient,
            string xProviderName, string xOfficeName, MeetingInformation xMeetingInfo, string xMessage)
        {
            string email = xClient.Contacts.FirstOrDefault(x => x.Type == ContactType.Email)?.Value;
            string cell = xClient.Contacts.FirstOrDefault(x => x.Type == ContactType.Mobile)?.Value;

            if (iNotifyPref == ConnectNotifyPreference.Sms
                || iNotifyPref == ConnectNotifyPreference.EmailAndSms)
            {
                if (!String.IsNullOrWhiteSpace(cell))
                {
                    SendSms(iNotifyReason, xMessage, "", xConnectAddress, xProviderName,
                        xOfficeName, xUrlExtension, xClient, iBroadcastItem, cell);    
                }
            }
            if (iNotifyPref == ConnectNotifyPreference.Email ||
                iNotifyPref == ConnectNotifyPreference.EmailAndSms)
            {
                if (!String.IsNullOrWhiteSpace(email))
                {
                    SendEmail(iNotifyReason, HttpUtility.HtmlEncode(xMessage), xProviderName,
                        "", xOfficeName, email, xMeetingInfo.Subject);    
                }
                
            }
        }

        /// <summary>
        /// Builds SMS text for a patient notification and sends it through ClientDAO.SendSMS with
        /// the item's office. The template is a content entry of text node 3, picked by reason.
        /// EvaluateTokens then receives content, link, sender name, an empty value and office name,
        /// in that order. The method returns false in every case.
        /// </summary>
        private static bool SendSms(ConnectNotifyReason iNotifyReason, string xContentToInclude, string xCode, string xConnectAddress, string xProviderName,
            string xOfficeName, string xUrlExtension, Client xClient, BroadcastItem iBroadcastItem, string xContact)
        {
            // get the sms text to send
            ServerTextNode xNode = ServerText.GetNode(3);
            string strSMS = string.Empty;
            switch (iNotifyReason)
            {
                case ConnectNotifyReason.Share:
                    // Share carries no link. Its name slot combines sender and office, for example
                    // provider "P" and office "North" give "P (North)".
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(1), xContentToInclude, string.Empty,
                        string.Format("{0} ({1})", xProviderName, xOfficeName), "", xOfficeName);
                    break;
                case ConnectNotifyReason.ShareUpdate:
                    // Share updates and deletions point to Mail.aspx under the connect address,
                    // passed through Utils.ShortenURL.
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(2), xContentToInclude, Utils.ShortenURL(string.Format("{0}/Mail.aspx", xConnectAddress)),
                        string.Format("{0} ({1})", xProviderName, xOfficeName), "", xOfficeName);
                    break;
                case ConnectNotifyReason.ShareDelete:
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(3), xContentToInclude, Utils.ShortenURL(string.Format("{0}/Mail.aspx", xConnectAddress)),
                        string.Format("{0} ({1})", xProviderName, xOfficeName), "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabShare:
                    // The collaboration reasons link to resourceviewer.aspx with the suffix built
                    // by the caller, so any code and sharedjoin values reach that page. Their name
                    // slot is the bare sender name, without the office.
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(4), xContentToInclude, Utils.ShortenURL(string.Format("{0}/resourceviewer.aspx{1}", xConnectAddress, xUrlExtension)),
                        xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabShareUpdate:
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(5), xContentToInclude, Utils.ShortenURL(string.Format("{0}/resourceviewer.aspx{1}", xConnectAddress, xUrlExtension)),
                        xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabShareDelete:
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(6), xContentToInclude, Utils.ShortenURL(string.Format("{0}/resourceviewer.aspx{1}", xConnectAddress, xUrlExtension)),
                        xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.Referral:
                    // Referrals link to messageReferral.aspx with the caller's suffix, which is
                    // ?id=... for this reason.
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(7), xContentToInclude, Utils.ShortenURL(string.Format("{0}/messageReferral.aspx{1}", xConnectAddress, xUrlExtension)),
                        xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.ReferralUpdate:
                    xUrlExtension = "?id=" + GenericAbstract.EncryptUrlSafe(xClient.Id.ToString());
                    // ReferralUpdate links to Login.aspx with no suffix, and its name slot
                    // includes the office.
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(8), xContentToInclude, Utils.ShortenURL(string.Format("{0}/Login.aspx", xConnectAddress)),
                        string.Format("{0} ({1})", xProviderName, xOfficeName), "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabDelete:
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(9), xContentToInclude, Utils.ShortenURL(string.Format("{0}/resourcepage.aspx{1}", xConnectAddress, xUrlExtension)),
                        xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.Message:
                    // Messages use content 11 unless the item is MessageSingle, which uses content
                    // 13. The item's Content fills the slot that holds a link for the other
                    // reasons.
                    string strBody = xNode.GetContent(11);
                    switch(iBroadcastItem.BroadcastItemType)
                    {
                        case BroadcastItemTypes.MessageByDropFolder:
                        {
                            strBody = xNode.GetContent(11);
                            break;
                        }
                        case BroadcastItemTypes.MessageSingle:
                        {
                            strBody = xNode.GetContent(13);
                            break;
                        }
                    }
                    strSMS = ServerText.EvaluateTokens(strBody, xContentToInclude, iBroadcastItem.Content,
                        xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.MessageNotify:
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(12), xContentToInclude, iBroadcastItem.Content,
                        xProviderName, "", xOfficeName);
                    break;
                // eConsult text arrives complete from the caller and is sent without a template.
                case ConnectNotifyReason.CreateeConsult:
                case ConnectNotifyReason.UpdateeConsult:
                case ConnectNotifyReason.DeleteeConsult:
                    strSMS = xContentToInclude;
                    break;
                // Collab leaves the text empty.
                case ConnectNotifyReason.Collab:
                    break;
                // Any reason not listed uses content 0 with no link.
                default:
                    strSMS = ServerText.EvaluateTokens(xNode.GetContent(0), xContentToInclude, string.Empty,
                        string.Format("{0} ({1})", xProviderName, xOfficeName), "", xOfficeName);
                    break;
            }
            // Patient messages pass false here, and the provider overload below passes true.
            ClientDAO.SendSMS(iBroadcastItem.OffId, false, xContact, strSMS);
            return false;
        }

        /// <summary>
        /// SMS to a provider, sent through the given office. Only Share builds text. With content
        /// it uses entry 10 of node 3 and the sender handle, and without content it sends a fixed
        /// sentence naming the sender. Every other reason leaves the text empty.
        /// </summary>
        private static bool SendSms(ConnectNotifyReason iNotifyReason, string xContentToInclude, string xSenderName, string strSenderHandle, int intOfficeID, int intOrgID,
            string xOfficeName, string xContact)
        {
            // get the sms text to send
            ServerTextNode xNode = ServerText.GetNode(3);
            string strSMS = string.Empty;
            switch (iNotifyReason)
            {
                case ConnectNotifyReason.Share:
                {
                    if (!string.IsNullOrEmpty(xContentToInclude))
                    {
                        strSMS = ServerText.EvaluateTokens(xNode.GetContent(10), xContentToInclude, string.Empty,
                            xSenderName, strSenderHandle, xOfficeName);
                    }
                    else
                    {
                        strSMS = $"{xSenderName} has sent you a message in TelnoNor.";
                    }
                    break;
                }
            }
            ClientDAO.SendSMS(intOfficeID, true, xContact, strSMS);
            return false;
        }

        /// <summary>
        /// Builds a patient email from text node 2, with content and subject entries picked by
        /// reason, and sends it on a background thread. Links here are not shortened, unlike in
        /// SendSms. A true result only means the thread was started.
        /// </summary>
        private static bool SendEmail(ConnectNotifyReason iNotifyReason, string xContentToInclude, string xCode, string xConnectAddress, string xProviderName,
            string xOfficeName, string xUrlExtension, Client xClient, BroadcastItem iBroadcastItem, Organization xOrg, string xContact)
        {
            // get the email to send
            var xMessage = "";
            var xSubject = "";
            ServerTextNode xNode = ServerText.GetNode(2);
            switch (iNotifyReason)
            {
                case ConnectNotifyReason.Share:
                    // For Share, the "Message: " label is added only when there is content, so an
                    // empty message leaves the slot empty rather than a bare label.
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(1), 
                        (string.IsNullOrEmpty(xContentToInclude) ? "" : "Message: " + xContentToInclude), string.Format("{0}/Mail.aspx", xConnectAddress), xProviderName, "", xOfficeName);
                    // Subjects are built from the same values as the body, except that the link
                    // slot is always empty.
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(1), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.ShareUpdate:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(2), xContentToInclude, string.Format("{0}/Mail.aspx", xConnectAddress), xProviderName, "",
                        xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(2), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.ShareDelete:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(3), xContentToInclude, string.Format("{0}/Mail.aspx", xConnectAddress), xProviderName,
                        "", xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(3), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabShare:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(4), xContentToInclude, string.Format("{0}/resourceviewer.aspx{1}", xConnectAddress, xUrlExtension),
                        xProviderName, "", xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(4), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabShareUpdate:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(5), xContentToInclude, string.Format("{0}/resourceviewer.aspx{1}", xConnectAddress, xUrlExtension),
                        xProviderName, "", xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(5), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabShareDelete:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(6), xContentToInclude, string.Format("{0}/resourceviewer.aspx{1}", xConnectAddress, xUrlExtension),
                        xProviderName, "", xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(6), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.Referral:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(7), xContentToInclude, string.Format("{0}/messageReferral.aspx{1}", xConnectAddress, xUrlExtension),
                        xProviderName, "", xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(7), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.ReferralUpdate:
                    xUrlExtension = "?id=" + GenericAbstract.EncryptUrlSafe(xClient.Id.ToString());
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(8), xContentToInclude, string.Format("{0}/Login.aspx", xConnectAddress), xProviderName, "",
                        xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(8), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                case ConnectNotifyReason.CollabDelete:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(9), xContentToInclude, string.Format("{0}/resourcepage.aspx{1}", xConnectAddress, xUrlExtension),
                        xProviderName, "", xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(9), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
                // Collab leaves body and subject empty.
                case ConnectNotifyReason.Collab:
                    break;
                default:
                    xMessage = ServerText.EvaluateTokens(xNode.GetContent(0), xContentToInclude, string.Format("{0}/Mail.aspx", xConnectAddress), xProviderName, "",
                        xOfficeName);
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(0), xContentToInclude, "", xProviderName, "", xOfficeName);
                    break;
            }

            // IsBackground means this thread does not keep the process alive, so a send still
            // running when the process ends is stopped. The caller returns at once and does not
            // wait for the send to finish.
            var thread = new Thread(() =>
            {
                InAppPurchaseDAO.Send(xMessage.ToString(), xOfficeName, string.Empty, new List<string> {xContact}, xSubject, "do-not-reply@mailer.example", "<SMTP_PASSWORD>");
            }) {IsBackground = true};
            thread.Start();

            return true;
        }

        /// <summary>
        /// Email to a provider or an eConsult recipient. Share uses entry 10 with the content
        /// labeled "Message: ", or a fixed sentence naming the sender when there is no content. The
        /// three eConsult reasons send the prepared text with iSubject as the subject. Any other
        /// reason leaves message and subject empty.
        /// </summary>
        private static bool SendEmail(ConnectNotifyReason iNotifyReason, string xContentToInclude, string xSenderName, string strSenderHandle,
            string xOfficeName, string xContact, string iSubject = "")
        {
            string xMessage = string.Empty;
            string xSubject = string.Empty;
            ServerTextNode xNode = ServerText.GetNode(2);
            switch (iNotifyReason)
            {
                case ConnectNotifyReason.Share:
                {
                    if (!string.IsNullOrEmpty(xContentToInclude))
                    {
                        xMessage = ServerText.EvaluateTokens(xNode.GetContent(10), "Message: " + xContentToInclude, null,
                            xSenderName, strSenderHandle, xOfficeName);
                    }
                    else
                    {
                        xMessage = $"{xSenderName} has sent you a message in TelnoNor.";
                    }
                    // The subject gets the raw content, without the "Message: " label used in the
                    // body.
                    xSubject = ServerText.EvaluateTokens(xNode.GetSubject(10), xContentToInclude, null, xSenderName, "", xOfficeName);
                    break;
                }
                case ConnectNotifyReason.CreateeConsult:
                case ConnectNotifyReason.UpdateeConsult:
                case ConnectNotifyReason.DeleteeConsult:
                    xMessage = xContentToInclude;
                    xSubject = iSubject;
                    break;
            }

            var thread = new Thread(() =>
            {
                InAppPurchaseDAO.Send(xMessage, xOfficeName, string.Empty, new List<string> { xContact }, xSubject, "do-not-reply@mailer.example", "<SMTP_PASSWORD>");
            }) { IsBackground = true };
            thread.Start();

            return true;
        }

        /// <summary>
        /// Email to a referral recipient, using entry 7 of node 2 with a shortened
        /// messageReferral.aspx link. The subject is evaluated with the referring client's name in
        /// the first slot, so the template decides where that name appears.
        /// </summary>
        private static bool SendEmailReferral(string xContentToInclude, string xReferralName, string xConnectAddress, string xOfficeName, string xUrlExtension,
            BroadcastItem iBroadcastItem, Organization xOrg, string xContact)
        {
            // get the email to send
            ServerTextNode xNode = ServerText.GetNode(2);
            string xMessage = ServerText.EvaluateTokens(xNode.GetContent(7), xContentToInclude, Utils.ShortenURL(string.Format("{0}/messageReferral.aspx{1}", xConnectAddress, xUrlExtension)),
                "", "", xOfficeName);
            string xSubject = ServerText.EvaluateTokens(xNode.GetSubject(7), xReferralName, "", "", "", xOfficeName);
           
            var thread = new Thread(() =>
            {
                InAppPurchaseDAO.Send(xMessage.ToString(), xOfficeName, string.Empty, new List<string> { xContact }, xSubject, "do-not-reply@mailer.example", "<SMTP_PASSWORD>");
            }) { IsBackground = true };
            thread.Start();

            return true;
        }

        /// <summary>
        /// Same as the full overload, with internal messaging off.
        /// </summary>
        public static List<BroadcastItem> GetItemsForList(int iOrgId, int iOffId, int iUserId, int iDeltaToReturn, string iFilter, 
            int iIdxBefore, out Exception ioErr)
        {
            return GetItemsForList(iOrgId, iOffId, iUserId, iDeltaToReturn, iFilter, iIdxBefore, false, out ioErr);
        }

        /// <summary>
        /// Returns up to iDeltaToReturn items for the org, office and user, passing iFilter and
        /// iIdxBefore to the procedure as search and idx_before. The result is null, not an empty
        /// list, when there are no rows or the call fails, so callers must check for null.
        /// </summary>
        public static List<BroadcastItem> GetItemsForList(int iOrgId, int iOffId, int iUserId, int iDeltaToReturn, string iFilter,
            int iIdxBefore, bool iInternalMessaging, out Exception ioErr)
        {
            ioErr = null;
            List<BroadcastItem> ret = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                // The filter is HTML-encoded because it sits as text inside the f element of the
                // XML command. The numeric arguments go in the o attribute.
                string socketResult = "<r C='bi.gil' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iUserId.ToString() + "," +
                                      iDeltaToReturn.ToString() + "'><f>" + HttpUtility.HtmlEncode(iFilter) + "</f></r>";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref ioErr, ref soErr);
                if (soErr == null && ioErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    XmlNode xNode = xDoc.DocumentElement;
                    ret = new List<BroadcastItem>();
                    foreach (XmlNode xN in xNode.ChildNodes)
                    {
                        ret.Add(new BroadcastItem(xN));
                    }
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemsGetList_140416", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@delta", SqlDbType.Int);
                cmd.Parameters.Add("@search", SqlDbType.NVarChar);
                cmd.Parameters.Add("@idx_before", SqlDbType.Int);
                cmd.Parameters.Add("@internal", SqlDbType.Bit);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@off_id"].Value = iOffId;
                cmd.Parameters["@user_id"].Value = iUserId;
                cmd.Parameters["@delta"].Value = iDeltaToReturn;
                cmd.Parameters["@search"].Value = iFilter;
                cmd.Parameters["@idx_before"].Value = iIdxBefore;
                cmd.Parameters["@internal"].Value = iInternalMessaging ? 1 : 0;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        // These three dictionaries exist only for this call and cache lookups by
                        // id, so each distinct user, patient or office is fetched once. Example:
                        // 40 rows from two senders to one receiver need three user lookups instead
                        // of 80, leaving owners aside.
                        ret = new List<BroadcastItem>();
                        var userDict = new Dictionary<int, User>();
                        var patientDict = new Dictionary<int, Client>();
                        var officeDict = new Dictionary<int, string>();
                        while (dr.Read())
                        {
                            BroadcastItem bi = new BroadcastItem(dr);
                            // The row carries only ids, and each reference with an id above 0 is
                            // replaced by a fuller object. Users and patients are looked up in
                            // iOrgId, while the office name uses the item's own OrgId.
                            if (bi.Sender != null && bi.Sender.Id > 0)
                                bi.Sender = GetSmallUserWithDict(bi.Sender.Id, iOrgId, userDict);
                            if (bi.Receiver != null && bi.Receiver.Id > 0)
                                bi.Receiver = GetSmallUserWithDict(bi.Receiver.Id, iOrgId, userDict);
                            if (bi.Patient != null && bi.Patient.Id > 0)
                                bi.Patient = GetClientWithDict(bi.Patient.Id, iOrgId, patientDict);
                            if (bi.Owner != null && bi.Owner.Id > 0)
                                bi.Owner = GetSmallUserWithDict(bi.Owner.Id, iOrgId, userDict);
                            if (bi.OffId > 0)
                                bi.OfficeName = GetOfficeNameWithDict(bi.OffId, bi.OrgId, officeDict);
                            ret.Add(bi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("BroadcastDAO.GetItems", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns items from the BroadcastItemsGet procedure for an org, office, two user ids,
        /// patient, starting id, count, message status and updater type. Like GetItemsForList, it
        /// returns null when nothing is found or the call fails. Each item's references are filled
        /// in through the per-call caches.
        /// </summary>
        public static List<BroadcastItem> GetItemsSingle(int iOrgId, int iOffId, int iUserId1, int iUserId2, int iPatientId, int iFromId, int iDeltaToReturn,
            MessageStatus iMStatus, MessageStatusUpdater iUpdater, out Exception ioErr)
        {
            ioErr = null;
            List<BroadcastItem> ret = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                // The nine values must stay in this order. iUserId2 is turned into text by the
                // concatenation itself.
                string socketResult = "<r C='bi.gis' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iUserId1.ToString() + "," + iUserId2 +
                                      "," + iPatientId.ToString() + "," + iFromId.ToString() + "," + iDeltaToReturn.ToString() + "," +
                                      ((short) iMStatus).ToString() + "," + ((short) iUpdater).ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref ioErr, ref soErr);
                // A null reply is treated as no result and leaves ret null.
                if (soErr == null && ioErr == null && socketResult != null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    XmlNode xNode = xDoc.DocumentElement;
                    ret = new List<BroadcastItem>();
                    foreach (XmlNode xN in xNode.ChildNodes)
                    {
                        ret.Add(new BroadcastItem(xN));
                    }
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemsGet", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@user1_id", SqlDbType.Int);
                cmd.Parameters.Add("@user2_id", SqlDbType.Int);
                cmd.Parameters.Add("@patient_id", SqlDbType.Int);
                cmd.Parameters.Add("@from_id", SqlDbType.Int);
                cmd.Parameters.Add("@results_delta", SqlDbType.Int);
                cmd.Parameters.Add("@message_status", SqlDbType.Int);
                cmd.Parameters.Add("@updater_typ", SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@off_id"].Value = iOffId;
                cmd.Parameters["@user1_id"].Value = iUserId1;
                cmd.Parameters["@user2_id"].Value = iUserId2;
                cmd.Parameters["@patient_id"].Value = iPatientId;
                cmd.Parameters["@from_id"].Value = iFromId;
                cmd.Parameters["@results_delta"].Value = iDeltaToReturn;
                cmd.Parameters["@message_status"].Value = ((int)iMStatus);
                cmd.Parameters["@updater_typ"].Value = ((int)iUpdater);

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        ret = new List<BroadcastItem>();
                        var userDict = new Dictionary<int, User>();
                        var patientDict = new Dictionary<int, Client>();
                        var officeDict = new Dictionary<int, string>();
                        while (dr.Read())
                        {
                            BroadcastItem bi = new BroadcastItem(dr);
                            if (bi.Sender != null && bi.Sender.Id > 0)
                                bi.Sender = GetSmallUserWithDict(bi.Sender.Id, iOrgId, userDict);
                            if (bi.Receiver != null && bi.Receiver.Id > 0)
                                bi.Receiver = GetSmallUserWithDict(bi.Receiver.Id, iOrgId, userDict);
                            if (bi.Patient != null && bi.Patient.Id > 0)
                                bi.Patient = GetClientWithDict(bi.Patient.Id, iOrgId, patientDict);
                            if (bi.Owner != null && bi.Owner.Id > 0)
                                bi.Owner = GetSmallUserWithDict(bi.Owner.Id, iOrgId, userDict);
                            if (bi.OffId > 0)
                                bi.OfficeName = GetOfficeNameWithDict(bi.OffId, bi.OrgId, officeDict);
                            ret.Add(bi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("BroadcastDAO.GetItems", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        public static List<BroadcastItem> GetItemsNew(int iOrgId, int iOffId, int iUserId, bool iInternalMessaging, out Exception iErr)
        {
            return GetItemsNew(new object[]{iOrgId, iOffId, iUserId, iInternalMessaging}, out iErr);
        }

        /// <summary>
        /// Returns items from BroadcastItemsGetNew for an org, office and user, with the internal
        /// flag sent as a bit. Remotely the array goes through GenericWebApi with Get. Both paths
        /// return null when there is nothing to return, and local rows get the same cached lookups
        /// as the other list readers.
        /// </summary>
        public static List<BroadcastItem> GetItemsNew(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BroadcastItem> ret = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var strParams = JsonConvert.SerializeObject(iArgs);
                strParams = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), strParams, MethodType.Get, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(strParams))
                {
                    ret = JsonConvert.DeserializeObject<List<BroadcastItem>>(strParams);
                }
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                bool iInternalMessaging = Convert.ToBoolean(iArgs[3]);
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemsGetNew", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@internal", SqlDbType.Bit);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@off_id"].Value = iOffId;
                cmd.Parameters["@user_id"].Value = iUserId;
                cmd.Parameters["@internal"].Value = iInternalMessaging ? 1 : 0;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        ret = new List<BroadcastItem>();
                        var userDict = new Dictionary<int, User>();
                        var patientDict = new Dictionary<int, Client>();
                        var officeDict = new Dictionary<int, string>();
                        while (dr.Read())
                        {
                            BroadcastItem bi = new BroadcastItem(dr);
                            if (bi.Sender != null && bi.Sender.Id > 0)
                                bi.Sender = GetSmallUserWithDict(bi.Sender.Id, iOrgId, userDict);
                            if (bi.Receiver != null && bi.Receiver.Id > 0)
                                bi.Receiver = GetSmallUserWithDict(bi.Receiver.Id, iOrgId, userDict);
                            if (bi.Patient != null && bi.Patient.Id > 0)
                                bi.Patient = GetClientWithDict(bi.Patient.Id, iOrgId, patientDict);
                            if (bi.Owner != null && bi.Owner.Id > 0)
                                bi.Owner = GetSmallUserWithDict(bi.Owner.Id, iOrgId, userDict);
                            if (bi.OffId > 0)
                                bi.OfficeName = GetOfficeNameWithDict(bi.OffId, bi.OrgId, officeDict);
                            ret.Add(bi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    LogDAO.Write("BroadcastDAO.GetItems", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns items of one type and status for a client in an org and office. Unlike the list
        /// readers, it gives an empty list when there are no rows or the call fails. Items keep the
        /// bare ids from their row, with no user, patient or office lookups.
        /// </summary>
        public static List<BroadcastItem> GetItemByType(int iOrgId, int iOffId, int iClientId, MessageStatus iMStatus,
            BroadcastItemTypes iBroadcastItemType, out Exception ioErr)
        {
            ioErr = null;
            List<BroadcastItem> ret = new List<BroadcastItem>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                string socketResult = "<r C='bi.gibt' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iClientId.ToString() + "," +
                                      ((short) iMStatus).ToString() + "," + ((short) iBroadcastItemType).ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref ioErr, ref soErr);
                if (soErr == null && ioErr == null && socketResult != null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    XmlNode xNode = xDoc.DocumentElement;
                    foreach (XmlNode xN in xNode.ChildNodes)
                    {
                        ret.Add(new BroadcastItem(xN));
                    }
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemsGetByType", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@client_id", SqlDbType.Int);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@typ", SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@off_id"].Value = iOffId;
                cmd.Parameters["@client_id"].Value = iClientId;
                cmd.Parameters["@status"].Value = (int)iMStatus;
                cmd.Parameters["@typ"].Value = (int) iBroadcastItemType;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            BroadcastItem bi = new BroadcastItem(dr);
                            ret.Add(bi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("BroadcastDAO.GetItemByType", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads one item by id straight from BroadcastItems, without the lookups of the list
        /// readers. A miss or a failure gives a new empty BroadcastItem, and the error is not
        /// logged.
        /// </summary>
        public static BroadcastItem BroadcastItemGetById(int iBroadcastItemId, out Exception ioErr)
        {
            ioErr = null;
            BroadcastItem ret = new BroadcastItem();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                string socketResult = "<r C='bi.bigbi' o='" + iBroadcastItemId.ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref ioErr, ref soErr);
                if (soErr == null && ioErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    ret = new BroadcastItem(socketResult);
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM BroadcastItems WHERE id = " + iBroadcastItemId.ToString(), con);
                cmd.CommandType = CommandType.Text;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        ret = new BroadcastItem(dr);
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the item with the highest id among the given clients, optionally within one org.
        /// It always runs SQL in this process, since there is no remote branch. Only
        /// comma-separated entries that parse as integers are kept, so " 12, x,7" becomes "12,7"
        /// and null input counts as empty. If no entry parses, the IN list is empty and the
        /// statement fails, so the error is logged and an empty item is returned.
        /// </summary>
        public static BroadcastItem BroadcastItemGetLastByListOfClientsId(int iOrgId, string iClientIds, out Exception ioErr)
        {
            ioErr = null;
            BroadcastItem ret = new BroadcastItem();
            SqlConnection con = ConnectionManager.SqlConnect();
            string strSql = "";
            var xClientIds = new List<string>();
            foreach (string xId in (iClientIds ?? string.Empty).Split(','))
            {
                int xParsedId;
                if (int.TryParse(xId.Trim(), out xParsedId))
                    xClientIds.Add(xParsedId.ToString());
            }
            string strClientIds = string.Join(",", xClientIds);
            // An org id of 0 or below drops the org filter and searches every org.
            if (iOrgId > 0)
            {
                // TOP 1 with ORDER BY id DESC picks the highest id. For example, ids 40, 52 and 47
                // give 52.
                strSql = "SELECT TOP 1 * FROM BroadcastItems WHERE org_id=" + iOrgId.ToString() + " AND client_id IN (" + strClientIds + ") ORDER BY id DESC";
            }
            else
            {
                strSql = "SELECT TOP 1 * FROM BroadcastItems WHERE client_id IN (" + strClientIds + ") ORDER BY id DESC";
            }
            SqlCommand cmd = new SqlCommand(strSql, con);
            cmd.CommandType = CommandType.Text;

            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    ret = new BroadcastItem(dr);
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
                LogDAO.Write("BroadcastItem.GetLastByListOfClientsId", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// The date is sent as ticks, so it passes through JSON with no date format. The local
        /// branch rebuilds it with new DateTime(ticks).
        /// </summary>
        public static List<BroadcastItem> BroadcastItemGetLastByType(int iOrgId, int iOffId, BroadcastItemTypes iBroadcastItemType, DateTime iQuestionnaireDate, out Exception iErr)
        {
            return BroadcastItemGetLastByType(new object[]{iOrgId, iOffId, iBroadcastItemType, iQuestionnaireDate.Ticks}, out iErr);
        }

        public static List<BroadcastItem> BroadcastItemGetLastByType(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BroadcastItem> ret = new List<BroadcastItem>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var strParams = JsonConvert.SerializeObject(iArgs);
                strParams = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(), strParams, MethodType.Get, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(strParams))
                {
                    ret = JsonConvert.DeserializeObject<List<BroadcastItem>>(strParams);
                }
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                var iBroadcastItemType = (BroadcastItemTypes)Convert.ToInt16(iArgs[2]);
                DateTime iQuestionnaireDate = new DateTime(Convert.ToInt64(iArgs[3]));
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemGetLastByType", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;
                // @typ is converted from the array again rather than from the cast enum, and both
                // give the same number.
                cmd.Parameters.Add("@typ", SqlDbType.Int).Value = Convert.ToInt16(iArgs[2]);
                cmd.Parameters.Add("@from", SqlDbType.DateTime).Value = iQuestionnaireDate;
                cmd.Parameters.Add("@to", SqlDbType.DateTime).Value = iQuestionnaireDate;

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            ret.Add(new BroadcastItem(dr));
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
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a user in Small form for the id and caches it in the caller's dictionary. Ids of
        /// 0 or below give null. The lookup error is discarded, and whatever GetUserById returns,
        /// null included, is cached, so a failing id is not retried within the same list.
        /// </summary>
        private static User GetSmallUserWithDict(int iUserId, int iOrgId, Dictionary<int, User> iUserDict)
        {
            if (iUserId > 0)
            {
                if (iUserDict.ContainsKey(iUserId))
                    return iUserDict[iUserId];
                else
                {
                    Exception err = null;
                    User us = UserDAO.GetUserById(iUserId, iOrgId, CompactType.Small, out err, true);
                    iUserDict.Add(iUserId, us);
                    return us;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Works like GetSmallUserWithDict for clients. The client is loaded with every include
        /// flag off, the error is discarded, and any result, null included, is cached by client id.
        /// </summary>
        private static Client GetClientWithDict(int iClientId, int iOrgId, Dictionary<int, Client> iPatientDict)
        {
            if (iClientId > 0)
            {
                if (iPatientDict.ContainsKey(iClientId))
                    return iPatientDict[iClientId];
                else
                {
                    Exception err = null;
                    Client cl = ClientDAO.GetClient(iClientId, iOrgId, false, false, false, false, -1, out err);
                    iPatientDict.Add(iClientId, cl);
                    return cl;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Caches office names by office id for one list. OfficeGetById must return an object,
        /// since Name is read from it at once. The org is used only for the first lookup of each
        /// office id.
        /// </summary>
        private static string GetOfficeNameWithDict(int iOffd, int iOrgId, Dictionary<int, string> iOfficeNameDict)
        {
            if (iOffd > 0)
            {
                if (iOfficeNameDict.ContainsKey(iOffd))
                    return iOfficeNameDict[iOffd];
                else
                {
                    Exception err = null;
                    string cl = OfficeDAO.OfficeGetById(iOffd, iOrgId, out err, true).Name;
                    iOfficeNameDict.Add(iOffd, cl);
                    return cl;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts matching items by running BroadcastItemsGet and reading every row. The count
        /// starts at -1 and becomes 0 only when rows exist, so no matches and a failure both give
        /// -1. Remotely, TryParse sets ret to 0 when the reply text is not a number.
        /// </summary>
        public static int GetNumMessages(int iOrgId, int iOffId, int iUserId1, int iUserId2, int iPatientId, int iFromId, MessageStatus iMStatus, MessageStatusUpdater iUpdater, out Exception ioErr)
        {
            ioErr = null;
            int ret = -1;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                string socketResult = "<r C='bi.gis' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iUserId1.ToString() + "," + iUserId2 + 
                                      "," + iPatientId.ToString() + "," + iFromId.ToString() + "," +
                                      ((short)iMStatus).ToString() + "," + ((short)iUpdater).ToString() + "' />";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref ioErr, ref soErr);
                if (soErr == null && ioErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(socketResult);
                    Int32.TryParse(xDoc.InnerText, out ret);
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemsGet", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@off_id", SqlDbType.Int);
                cmd.Parameters.Add("@user1_id", SqlDbType.Int);
                cmd.Parameters.Add("@user2_id", SqlDbType.Int);
                cmd.Parameters.Add("@patient_id", SqlDbType.Int);
                cmd.Parameters.Add("@from_id", SqlDbType.Int);
                cmd.Parameters.Add("@results_delta", SqlDbType.Int);
                cmd.Parameters.Add("@message_status", SqlDbType.Int);
                cmd.Parameters.Add("@updater_typ", SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iOrgId;
                cmd.Parameters["@off_id"].Value = iOffId;
                cmd.Parameters["@user1_id"].Value = iUserId1;
                cmd.Parameters["@user2_id"].Value = iUserId2;
                cmd.Parameters["@patient_id"].Value = iPatientId;
                cmd.Parameters["@from_id"].Value = iFromId;
                // 0 sets no limit, so every message is counted.
                cmd.Parameters["@results_delta"].Value = 0;
                cmd.Parameters["@message_status"].Value = ((int)iMStatus);
                cmd.Parameters["@updater_typ"].Value = ((int)iUpdater);

                SqlDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        ret = 0;
                        while (dr.Read())
                        {
                            ret++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("BroadcastDAO.GetItems", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Single-id form of the list overload.
        /// </summary>
        public static bool UpdateItemStatus(int iBroadcastItemId, int iUserId, MessageStatus iStatus, out Exception ioErr)
        {
            return UpdateItemStatus(new List<int>{iBroadcastItemId}, iUserId, iStatus, out ioErr);
        }

        /// <summary>
        /// Sets the message status of several items for one user. Remotely the ids go inside a b
        /// element joined with |, and locally as one comma-joined string parameter, so ids 3 and 8
        /// become "3|8" and "3,8". Locally the result is true only when the procedure reports at
        /// least one affected row. Remotely it is true only on a reply of "1". An empty id list
        /// sends an empty string.
        /// </summary>
        public static bool UpdateItemStatus(List<int> iBroadcastItemIds, int iUserId, MessageStatus iStatus, out Exception ioErr)
        {
            ioErr = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soErr = null;
                string socketResult = "<r C='bi.uis' o='" + iUserId.ToString() + "," + ((short)iStatus).ToString() + "'><b>" +
                                      string.Join("|", iBroadcastItemIds.Select(x => x.ToString()).ToArray()) + "</b></r>";
                socketResult = VSocket.VSocketRef.SocketSend(socketResult, ref ioErr, ref soErr);
                if (soErr == null && ioErr == null)
                {
                    ret = socketResult == "1";
                }
            }
            else
            {
                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("BroadcastItemUpdateStatus", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@item_ids", SqlDbType.NVarChar);
                cmd.Parameters.Add("@user_id", SqlDbType.Int);
                cmd.Parameters.Add("@message_status", SqlDbType.Int);

                cmd.Parameters["@item_ids"].Value = String.Join(",", iBroadcastItemIds.Select(x => x.ToString()).ToArray());
                cmd.Parameters["@user_id"].Value = iUserId;
                cmd.Parameters["@message_status"].Value = (int)iStatus;

                try
                {
                    ret = cmd.ExecuteNonQuery() > 0;
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("BroadcastDAO.UpdateItemStatus", "BLUE", ex, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the number column of the first row returned by BroadcastGetNumByOff for an office
        /// and returns it as text. It always runs locally. No row or a failure gives an empty
        /// string, and a DBNull value also becomes an empty string through ToString.
        /// </summary>
        public static string BroadcastGetNumByOff(int iOffId, bool iInternalMessaging, out Exception ioErr)
        {
            ioErr = null;
            string ret = string.Empty;

            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("BroadcastGetNumByOff", con);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@off_id", SqlDbType.Int);
            cmd.Parameters.Add("@internal", SqlDbType.Bit);

            cmd.Parameters["@off_id"].Value = iOffId;
            cmd.Parameters["@internal"].Value = iInternalMessaging ? 1 : 0;

            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    ret = dr["number"].ToString();
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
                LogDAO.Write("BroadcastDAO.GetItems", "BLUE", ex, EventLogEntryType.Error, true, null);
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
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return ret;
        }
    }
    #endregion
}
