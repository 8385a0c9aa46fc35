/*
 * Reads and writes splash screen records, either by forwarding each request to a server or by
 * querying SQL Server directly. Every public method checks AppSettings.IsNetwork and
 * AppSettings.IsServer. A networked client that is not the server sends an XML command through
 * VSocketRef.SocketSend, or for the list query a JSON argument array through GenericWebApi, and
 * builds its result from the reply. Otherwise the method opens its own connection from
 * ConnectionManager.SqlConnect, runs a stored procedure or parameterized statement, and closes
 * everything in a finally block. Failures caught in the try blocks, and those reported by
 * SocketSend, come back through the out Exception parameter rather than being thrown, and the
 * return value then keeps its starting value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Holds no fields, so calls share no state; each SQL call opens and disposes its own
    /// connection and command.
    /// </summary>
    public class SplashScreenDAO
    {
        public static SplashScreen SplashScreenSave(SplashScreen iSplashScreen, out Exception ioErr)
        {
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder vSb = new StringBuilder();
                // The command code goes in the C attribute and o is left empty; the object's own
                // XML is sent as the inner content of the r element.
                vSb.Append("<r C='ss.s' o=''>");
                vSb.Append(iSplashScreen.ToXmlString());
                vSb.Append("</r>");
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSb.ToString(), ref ioErr, ref vSocketEx);
                vSb = null;
                // The object is replaced only when neither error is set, so after a failed send
                // the caller still holds the object it passed in.
                if (vSocketEx == null && ioErr == null) iSplashScreen = new SplashScreen(vResponse, XmlStringTypes.Send);
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("SplashScreenSave", vSqlConnection);
                vSqlCommand.CommandType = CommandType.StoredProcedure;
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@ter_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@typ", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@val", SqlDbType.NVarChar);
                vSqlCommand.Parameters.Add("@by_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@status", SqlDbType.Int);
                vSqlCommand.Parameters["@org_id"].Value = iSplashScreen.OrgId;
                vSqlCommand.Parameters["@off_id"].Value = iSplashScreen.OffId;
                vSqlCommand.Parameters["@ter_id"].Value = iSplashScreen.TerId;
                vSqlCommand.Parameters["@user_id"].Value = iSplashScreen.UserId;
                // The enum is narrowed to Int16 and then stored in an Int parameter, so the
                // procedure receives the enum's numeric value.
                vSqlCommand.Parameters["@typ"].Value = (Int16)iSplashScreen.SplashScreenType;
                vSqlCommand.Parameters["@val"].Value = iSplashScreen.Value;
                vSqlCommand.Parameters["@by_id"].Value = iSplashScreen.CreatedByUserId;
                vSqlCommand.Parameters["@status"].Value = (Int16)iSplashScreen.Status;
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                // InputOutput lets the procedure receive the current Id and also write back a
                // value, which the try block reads after execution.
                vSqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                vSqlCommand.Parameters["@id"].Value = iSplashScreen.Id;
                try
                {
                    vSqlCommand.ExecuteNonQuery();
                    // If ExecuteNonQuery throws, this line is skipped and the object keeps its
                    // previous Id.
                    iSplashScreen.Id = Convert.ToInt32(vSqlCommand.Parameters["@id"].Value);
                }
                catch (Exception oEx)
                {
                    // Nothing is logged here, unlike the other SQL branches; the exception reaches
                    // the caller only through ioErr.
                    ioErr = oEx;
                }
                finally
                {
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return iSplashScreen;
        }
        /// <summary>
        /// Loads one splash screen by id. When no row matches, or an error occurs, it returns a
        /// default-constructed SplashScreen rather than null, so callers must check ioErr or the
        /// returned fields.
        /// </summary>
        public static SplashScreen SplashScreenGetById(int iSplashScreenId, int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            SplashScreen vSplashScreen = new SplashScreen();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The o attribute carries "id,orgId"; for example, id 5 and org 12 produce
                // o='5,12'.
                String vSend = "<r C='ss.gbi' o='" + iSplashScreenId.ToString() + "," + iOrgId.ToString() + "' />";
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSend.ToString(), ref ioErr, ref vSocketEx);
                vSend = null;
                if (vSocketEx == null && ioErr == null) vSplashScreen = new SplashScreen(vResponse, XmlStringTypes.Send);
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                // The IN (0, @org_id) filter also matches rows stored with org_id 0. For example,
                // a row with id 5 and org_id 0 is returned for iOrgId 12, but a row with org_id 7
                // is not.
                SqlCommand vSqlCommand = new SqlCommand("SELECT * FROM SplashScreens WHERE id = @id AND org_id IN (0, @org_id)", vSqlConnection);
                vSqlCommand.CommandType = CommandType.Text;
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters["@id"].Value = iSplashScreenId;
                vSqlCommand.Parameters["@org_id"].Value = iOrgId;
                SqlDataReader vSqlReader = null;
                try
                {
                    vSqlReader = vSqlCommand.ExecuteReader();
                    // Only the first row is read, even if more than one matches.
                    if (vSqlReader.HasRows)
                    {
                        vSqlReader.Read();
                        vSplashScreen = new SplashScreen(vSqlReader);
                    }
                }
                catch (Exception oEx)
                {
                    ioErr = oEx;
                    LogDAO.Write("FormDAO.SplashScreenGetById", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlReader != null)
                    {
                        vSqlReader.Close();
                        vSqlReader.Dispose();
                    }
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vSplashScreen;
        }
        /// <summary>
        /// Packs the typed arguments into an object array whose order must match the index reads in
        /// the array overload: org, office, terminal, user, type, status, best-match flag.
        /// </summary>
        public static List<SplashScreen> SplashScreenGet(int iOrgId, int iOffId, int iTerId, int iUserId, SplashScreenTypes iSplashScreenType, StatusType iStatus, bool iBestMatchOnly, out Exception err)
        {
            return SplashScreenGet(new object[] { iOrgId, iOffId, iTerId, iUserId, iSplashScreenType, iStatus, iBestMatchOnly }, out err);
        }
        /// <summary>
        /// Returns the splash screens matching the packed arguments. In client mode the request
        /// goes through GenericWebApi as JSON instead of the socket. An empty list comes back when
        /// nothing matches, when the reply is blank, or when an error occurs before any row is
        /// read.
        /// </summary>
        public static List<SplashScreen> SplashScreenGet(object[] iArgs, out Exception err)
        {
            err = null;
            List<SplashScreen> vSplashScreenList = new List<SplashScreen>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Newtonsoft writes the array as a JSON array, with enums as numbers by default;
                // for example, [3,0,0,17,1,1,true].
                string javaScriptSerializer = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                javaScriptSerializer = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SplashScreenGet"), javaScriptSerializer, MethodType.GET, out err, "");
                // A null, empty or whitespace reply leaves the list empty instead of attempting to
                // deserialize it.
                if (err == null && !String.IsNullOrWhiteSpace(javaScriptSerializer))
                {
                    vSplashScreenList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SplashScreen>>(javaScriptSerializer);
                }
            }
            else
            {
                // Convert is used instead of casts, so any convertible boxed value at these
                // positions is accepted, such as an int, a long or an enum.
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iOffId = Convert.ToInt32(iArgs[1]);
                int iTerId = Convert.ToInt32(iArgs[2]);
                int iUserId = Convert.ToInt32(iArgs[3]);
                // Enum positions are read through Int16 and cast back, matching the Int16 values
                // written to the SQL parameters below.
                SplashScreenTypes iSplashScreenType = (SplashScreenTypes)Convert.ToInt16(iArgs[4]);
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                bool iBestMatchOnly = Convert.ToBoolean(iArgs[6]);

                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("SplashScreensGet", vSqlConnection);
                vSqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader vSqlReader = null;
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@ter_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@typ", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@status", SqlDbType.Int);
                vSqlCommand.Parameters["@org_id"].Value = iOrgId;
                vSqlCommand.Parameters["@off_id"].Value = iOffId;
                vSqlCommand.Parameters["@ter_id"].Value = iTerId;
                vSqlCommand.Parameters["@user_id"].Value = iUserId;
                vSqlCommand.Parameters["@typ"].Value = (Int16)iSplashScreenType;
                vSqlCommand.Parameters["@status"].Value = (Int16)iStatus;
                try
                {
                    vSqlReader = vSqlCommand.ExecuteReader();
                    if (vSqlReader.HasRows)
                    {
                        while (vSqlReader.Read())
                        {
                            SplashScreen vSplashScreen = new SplashScreen(vSqlReader);
                            vSplashScreenList.Add(vSplashScreen);
                            // With iBestMatchOnly set, the loop stops after the first row, so the
                            // list holds at most one item. Which item that is depends on the row
                            // order the procedure returns.
                            if (iBestMatchOnly) break;
                        }
                    }
                }
                catch (Exception oEx)
                {
                    // If a read fails partway, the rows already added stay in the returned list
                    // alongside the error.
                    err = oEx;
                    LogDAO.Write("FormDAO.SplashScreenGet", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlReader != null)
                    {
                        vSqlReader.Close();
                        vSqlReader.Dispose();
                    }
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vSplashScreenList;
        }
        /// <summary>
        /// Sets a splash screen's expiry date. In SQL mode it returns true whenever the UPDATE
        /// executes without an exception, even if no row has that id. In client mode it returns
        /// true only when the server replies exactly "1".
        /// </summary>
        public static bool SetExpiryDate(int iSplashScreenId, DateTime iExpiryDate, out Exception ioErr)
        {
            Boolean vSuccess = false;
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The date travels as DateTime.Ticks, which keeps full precision in one integer;
                // the DateTime Kind is not sent.
                String vSend = "<r C='ss.sed' o='" + iSplashScreenId.ToString() + "," + iExpiryDate.Ticks.ToString() + "' />";
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSend.ToString(), ref ioErr, ref vSocketEx);
                vSend = null;
                if (vSocketEx == null && ioErr == null)
                {
                    vSuccess = (vResponse == "1") ? true : false;
                }
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("UPDATE SplashScreens SET edate = @edate WHERE id = @id", vSqlConnection);
                vSqlCommand.CommandType = CommandType.Text;
                vSqlCommand.Parameters.Add("@edate", SqlDbType.DateTime);
                vSqlCommand.Parameters["@edate"].Value = iExpiryDate;
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                vSqlCommand.Parameters["@id"].Value = iSplashScreenId;
                try
                {
                    vSqlCommand.ExecuteNonQuery();
                    // The affected-row count from ExecuteNonQuery is ignored, so success does not
                    // mean a row changed.
                    vSuccess = true;
                }
                catch (Exception oEx)
                {
                    ioErr = oEx;
                    LogDAO.Write("FormDAO.SetExpiryDate", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vSuccess;
        }
        /// <summary>
        /// Changes a splash screen's status, matching both id and org_id exactly. Unlike GetById,
        /// rows with org_id 0 are therefore not reached with a nonzero org. The user id is sent in
        /// client mode but is not used by the SQL branch.
        /// </summary>
        public static bool SplashScreenUpdateStatus(int iSplashScreenId, int iOrgId, int iUserId, StatusType iNewStatus, out Exception ioErr)
        {
            Boolean vSuccess = false;
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Four comma-separated values go in o, in the order id, org, user, status; for
                // example, o='5,12,17,2' for status value 2.
                String vSend = "<r C='ss.us' o='" + iSplashScreenId.ToString() + "," + iOrgId.ToString() + "," + iUserId.ToString() + "," + ((Int16)iNewStatus).ToString() + "' />";
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSend.ToString(), ref ioErr, ref vSocketEx);
                vSend = null;
                if (vSocketEx == null && ioErr == null)
                {
                    vSuccess = (vResponse == "1") ? true : false;
                }
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("UPDATE SplashScreens SET status = @status WHERE id = @id AND org_id = @org_id", vSqlConnection);
                vSqlCommand.CommandType = CommandType.Text;
                vSqlCommand.Parameters.Add("@status", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters["@status"].Value = (Int16)iNewStatus;
                vSqlCommand.Parameters["@id"].Value = iSplashScreenId;
                vSqlCommand.Parameters["@org_id"].Value = iOrgId;
                try
                {
                    vSqlCommand.ExecuteNonQuery();
                    // Reported as success even when the id and org pair matched no row.
                    vSuccess = true;
                }
                catch (Exception oEx)
                {
                    ioErr = oEx;
                    LogDAO.Write("FormDAO.SplashScreenUpdateStatus", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vSuccess;
        }
    }
}
