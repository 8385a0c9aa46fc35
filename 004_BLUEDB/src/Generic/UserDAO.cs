using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.DB.Briefcase;
using BLUE.DB.ChairSide;
using BLUE.DB.Financial;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// All members are static, and the only state they share is the user cache below. The object[]
    /// overloads read their arguments by position with casts such as (bool)iArgs[3] and
    /// (string)iArgs[0], so anyone building an array by hand must match the order and types the
    /// typed overload uses. A wrong type or a short array throws before the try block, so the
    /// exception reaches the caller instead of landing in iErr.
    /// </summary>
    public static class UserDAO
    {
        /// <summary>
        /// Lock object for UsersDict. Both the cache reset and every cached lookup take it. The
        /// lookup holds it across the database fetch, so one slow fetch delays cached lookups for
        /// every other user as well.
        /// </summary>
        static readonly object padlock = new object();

        // dictionary caching
        public class UsersDictValue { public User User; public CompactType CompactType; public DateTime RefreshTime; }
        /// <summary>
        /// Cache of users keyed only by user id. Each UsersDictValue holds the User, the
        /// CompactType it was loaded with, and the time it was stored. The org id given to
        /// GetUserByIdWithDict is not part of the key, so a later call with another org id gets the
        /// entry stored by the first call. The stored User is the same object handed to callers, so
        /// a caller that changes it also changes what later callers receive until the entry is
        /// refreshed.
        /// </summary>
        private static Dictionary<int, UsersDictValue> UsersDict = new Dictionary<int, UsersDictValue>();

        /// <summary>
        /// Empties the user cache. On a network client the local dictionary is left alone and a
        /// fixed XML request is sent over VSocket instead. The method returns true in both branches
        /// whatever the send did, so a send failure shows up only in iErr.
        /// </summary>
        public static bool ClearServerUserCache(out Exception iErr)
        {
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xRes = "<r C='u.csuc' />";
                System.Net.Sockets.SocketException xSockErr = null;
                // The reply string is discarded and xSockErr is not passed back, so a failure
                // reported only through xSockErr is invisible to the caller.
                VSocket.VSocketRef.SocketSend(xRes, ref iErr, ref xSockErr);
            }
            else
            {
                lock (padlock)
                {                    
                    // Swapping in a new dictionary under the lock makes the next
                    // GetUserByIdWithDict find nothing and reload from the database. The field is
                    // private, so no other code keeps using the old dictionary.
                    UsersDict = new Dictionary<int, UsersDictValue>();
                }
            }

            return true;
        }

        /// <summary>
        /// Chooses the user id to use as the sender of a client email. The sender is loaded through
        /// the cache with CompactType.None, and a doctor or office administrator sends as
        /// themselves. Otherwise the first doctor in the client's ProviderList wins, then the first
        /// office administrator. If neither exists, or the list is empty, the fixed id 2 is
        /// returned. Example: a sender of another type with ProviderList [office administrator 12,
        /// doctor 9] gives 9, because doctors are searched before administrators whatever the list
        /// order.
        /// </summary>
        public static int GetFromEmailUserId(BLUE.Abstract.Generic.Client iClient, int iUserId)
        {
            Exception xErr;
            // xErr is not checked, so a failed lookup falls through to the type checks with
            // whatever User came back.
            var xUser = GetUserByIdWithDict(iUserId, AppProperties.OrgId, CompactType.None, out xErr);

            // return sender id if Doctor or Admin
            if (xUser.UserType == UserTypes.Doctor || xUser.UserType == UserTypes.OfficeAdministrator)
                return iUserId;

            // An empty provider list goes straight to the fixed fallback id at the end.
            if (iClient.ProviderList.Count > 0)
            {
                if (iClient.ProviderList.Where(x => x.UserType == UserTypes.Doctor).Count() > 0)
                    return iClient.ProviderList.Where(x => x.UserType == UserTypes.Doctor).First().UserId;

                if (iClient.ProviderList.Where(x => x.UserType == UserTypes.OfficeAdministrator).Count() > 0)
                    return iClient.ProviderList.Where(x => x.UserType == UserTypes.OfficeAdministrator).First().UserId;

                // Providers exist but none is a doctor or office administrator, so the same
                // fallback as an empty list applies.
                return 2;
            }

            return 2;
        }

        /// <summary>
        /// Returns a user from the cache when the cached copy is detailed enough and fresh enough;
        /// otherwise it loads the user with GetUserById (default office included) and stores it. A
        /// fresh load is stored only when it reported no error and its Id equals the requested id.
        /// A failed or not-found lookup is still returned to the caller, but it is not cached and
        /// any old entry stays. The whole check-load-store sequence runs inside the lock. So when
        /// two callers ask for the same missing user and the first load succeeds, the second caller
        /// waits and then finds the stored entry instead of loading again.
        /// </summary>
        public static User GetUserByIdWithDict(int iUserId, int iOrgId, CompactType iCompactType, TimeSpan iLongestTimeSinceRefresh, out Exception iErr)
        {
            iErr = null;
            User xRes;
            lock (padlock)
            {
                // check in dictionary
                if (UsersDict.ContainsKey(iUserId))
                {
                    var xValue = UsersDict[iUserId];
                    // An entry is usable when its CompactType is numerically at least the
                    // requested one and it is younger than iLongestTimeSinceRefresh. Example with
                    // the default 10-minute window: an entry stored at 09:00 satisfies a call at
                    // 09:09:59 but not one at 09:10:00, because the sum must be strictly later
                    // than DateTime.Now. A request for a higher CompactType than the stored one
                    // forces a reload even within the window.
                    if (xValue != null && (int)xValue.CompactType >= (int)iCompactType && (xValue.RefreshTime + iLongestTimeSinceRefresh) > DateTime.Now)
                        xRes = xValue.User;
                    else
                    {
                        // if value is not good then get new value
                        var xUser = GetUserById(iUserId, iOrgId, iCompactType, true, out iErr);
                        // The Id comparison keeps an empty User, which comes back when no row
                        // matches, from being cached under the requested id or replacing a good
                        // entry.
                        if (iErr == null && xUser.Id == iUserId)
                        {
                            var xNewV = new UsersDictValue();
                            xNewV.User = xUser;
                            xNewV.CompactType = iCompactType;
                            xNewV.RefreshTime = DateTime.Now;

                            // The indexer assignment replaces the stale entry in place. The new
                            // entry records the requested CompactType, so an expired entry loaded
                            // at a higher level can be replaced by one at a lower level.
                            UsersDict[iUserId] = xNewV;
                        }
                        xRes = xUser;
                    }
                }
                else
                {
                    // Cache miss: the same load-and-store rule as the stale case.
                    var xUser = GetUserById(iUserId, iOrgId, iCompactType, true, out iErr);
                    if (iErr == null && xUser.Id == iUserId)
                    {
                        var xNewV = new UsersDictValue();
                        xNewV.User = xUser;
                        xNewV.CompactType = iCompactType;
                        xNewV.RefreshTime = DateTime.Now;

                        // Add cannot meet an existing key here, because ContainsKey returned false
                        // while the same lock was held.
                        UsersDict.Add(iUserId, xNewV);
                    }
                    xRes = xUser;
                }
            }

            // xRes is either the cached User or the freshly loaded one, even when that load failed
            // and was not stored.
            return xRes;
        }

        /// <summary>
        /// Cached lookup with a fixed 10-minute freshness window.
        /// </summary>
        public static User GetUserByIdWithDict(int iUserId, int iOrgId, CompactType iCompactType, out Exception iErr)
        {
            return GetUserByIdWithDict(iUserId, iOrgId, iCompactType, TimeSpan.FromMinutes(10), out iErr);
        }

        /// <summary>
        /// Packs the credentials, the org id and the login office id in the order the object[]
        /// overload reads them.
        /// </summary>
        public static User AuthByOrg(string iUser, string iPass, int iOrgId, int iLogInAtOffId, out Exception iErr)
        {
            var xArgs = new object[] { iUser, iPass, iOrgId, iLogInAtOffId };
            return AuthByOrg(xArgs, out iErr);
        }

        /// <summary>
        /// Authenticates by username and password within a given org and login office. On a network
        /// client the arguments go to the web API with MethodType.Get, and the JSON reply is the
        /// user. Otherwise the UserAuth stored procedure runs with the username and password
        /// lowercased and passed through Transform.Encrypt with Ramz.dnaRamz and Ramz.rnaRamz, the
        /// same way UserSave writes them, so only encrypted forms are compared. The result has
        /// three shapes: a filled User on success, an empty new User when no row matches, and null
        /// after an exception or a failed or blank network reply.
        /// </summary>
        public static User AuthByOrg(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            var xUser = new User();
            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("AuthByOrg"), xStrArgs, MethodType.Get, out iErr);
                // A network error or a blank reply yields null rather than the empty User used for
                // a database no-match, so callers must handle both.
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xUser = JsonConvert.DeserializeObject<User>(xStrArgs);
                else
                    xUser = null;
            }

            #endregion Network

            #region Db

            else
            {
                // These casts happen before the try, so a missing or non-string username or
                // password throws to the caller. ToLower below also throws on a null username or
                // password, still outside the try.
                var xUsername = (String)iArgs[0];
                var xPass = (String)iArgs[1];
                var xOrgId = Convert.ToInt32(iArgs[2]);
                var xOffId = Convert.ToInt32(iArgs[3]);


                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand("UserAuth", xConn) { CommandType = CommandType.StoredProcedure };
                SqlDataReader xReader = null;

                //Username and password (encrypted) are appended as parameters
                xComm.Parameters.Add("@username", SqlDbType.NVarChar).Value = Transform.Encrypt(xUsername.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                // Lowercasing before encryption makes the check case-insensitive: 'Admin' and
                // 'ADMIN' both become 'admin' before Transform.Encrypt, matching the lowercase
                // form UserSave stores.
                xComm.Parameters.Add("@password", SqlDbType.NVarChar).Value = Transform.Encrypt(xPass.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xOffId;
                try
                {
                    //execue the command to get data
                    xReader = xComm.ExecuteReader();


                    //IF the above executed correctly, an actual Record was found
                    if (xReader.HasRows)
                    {
                        // Only the first row is used, even if the procedure returns several.
                        xReader.Read();
                        xUser = new User(xReader);
                    }
                }

                //If anything goes wronggggg, notify the click
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.Auth", "BLUE", xErr, EventLogEntryType.Error);
                    // Setting xUser to null makes an exception distinguishable from a no-match,
                    // which keeps the empty User.
                    xUser = null;
                }

                //LASTLY, no matter what happens, we gotta close the reader and the connection up
                finally
                {
                    // The reader is still null when ExecuteReader threw, hence the check. Closing
                    // the reader, then the command, then the connection releases them in reverse
                    // order of creation on both the success and the failure path.
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose(); //<--- LOOK UP THE "Dispose" aka: Garbage Collector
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

            #endregion Db

            return xUser;
        }

        public static User Auth(string iUser, string iPass, string iOrgKilid, out Exception iErr)
        {
            // Authenticates without loading the full default office.
            return Auth(iUser, iPass, iOrgKilid, false, out iErr);
        }

        public static User Auth(string iUser, string iPass, string iOrgKilid, bool iGetOffice, out Exception iErr)
        {
            // Argument order is username, password, org code, load-office flag. The object[]
            // overload casts the last one with (bool), so it must be a real boolean.
            var xArgs = new object[] { iUser, iPass, iOrgKilid, iGetOffice };
            return Auth(xArgs, out iErr);
        }

        /// <summary>
        /// Authenticates by username, password and organisation code through the UserAuthWeb2
        /// stored procedure. When asked, it replaces the user's DefOffice with the office loaded by
        /// id through OfficeDAO.GetOfficeByIdWithDict. The result shapes match AuthByOrg: a filled
        /// User, an empty User on no match, or null after an exception or a failed network call.
        /// </summary>
        public static User Auth(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            var xUser = new User();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("Auth"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xUser = JsonConvert.DeserializeObject<User>(xStrArgs);
                else
                    xUser = null;
            }

            #endregion Network

            #region Db

            else
            {
                var xUsername = (string)iArgs[0];
                var xPass = (string)iArgs[1];
                var xOrgKilid = (string)iArgs[2];
                // Newtonsoft reads JSON true and false into an object[] as bool, so this cast also
                // works for arrays that arrived as JSON.
                bool xGetOffice = (bool)iArgs[3];

                string codedUsername = Transform.Encrypt(xUsername.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                string codedPass = Transform.Encrypt(xPass.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                // The org code is uppercased while the username and password are lowercased. Each
                // must be in the case form used for the stored value, or the encrypted strings
                // will not match. Example: org code 'ab12' is sent as the encryption of 'AB12'.
                string codedOrgCode = Transform.Encrypt(xOrgKilid.ToUpper(), Ramz.dnaRamz, Ramz.rnaRamz);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand("UserAuthWeb2", xConn) { CommandType = CommandType.StoredProcedure };
                SqlDataReader xReader = null;

                //Username and password (encrypted) are appended as parameters
                xComm.Parameters.Add("@username", SqlDbType.NVarChar);
                xComm.Parameters.Add("@password", SqlDbType.NVarChar);
                xComm.Parameters.Add("@org_code", SqlDbType.NVarChar);

                // Parameters are declared above and filled here; the effect is the same as adding
                // each with its value in one step.
                xComm.Parameters["@username"].Value = codedUsername;
                xComm.Parameters["@password"].Value = codedPass;
                xComm.Parameters["@org_code"].Value = codedOrgCode;
                try
                {
                    //execue the command to get data
                    xReader = xComm.ExecuteReader();


                    //IF the above executed correctly, an actual Record was found
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xUser = new User(xReader);

                        // The office lookup writes iErr. If the office load fails, the
                        // authenticated user is still returned but with iErr set, so a non-null
                        // iErr here does not mean authentication failed.
                        if (xGetOffice)
                        {
                            xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xUser.Org.Id, out iErr);
                        }
                    }
                }

                //If anything goes wronggggg, notify the click
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.Auth", "BLUE", xErr, EventLogEntryType.Error);
                    xUser = null;
                }

                //LASTLY, no matter what happens, we gotta close the reader and the connection up
                finally
                {
                    if (xReader != null)
                    {
                        xReader.Close();
                        xReader.Dispose(); //<--- LOOK UP THE "Dispose" aka: Garbage Collector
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

            #endregion Db
            
            return xUser;
        }

        /// <summary>
        /// Runs the UserDupWeb stored procedure with the username and password lowercased and
        /// encrypted the way UserSave stores them, and returns its single scalar as an int. There
        /// is no network branch, so this method always talks to a local database. It returns -1 on
        /// any failure, including no result row: ExecuteScalar then returns null, unboxing null
        /// into int throws, and the catch turns that into -1 with iErr set. A scalar of another
        /// numeric type, such as bigint, fails the (int) cast the same way.
        /// </summary>
        public static int Duplicate(string iUser, string iPass, out Exception iErr)
        {
            iErr = null;

            int xRes = -1;

            // ToLower throws on a null username or password before any connection is opened.
            string codedUsername = Transform.Encrypt(iUser.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
            string codedPass = Transform.Encrypt(iPass.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object
            var xComm = new SqlCommand("UserDupWeb", xConn) { CommandType = CommandType.StoredProcedure };
            SqlDataReader xReader = null;

            //Username and password (encrypted) are appended as parameters
            xComm.Parameters.Add("@username", SqlDbType.NVarChar).Value = codedUsername;
            xComm.Parameters.Add("@password", SqlDbType.NVarChar).Value = codedPass;

            try
            {
                //execue the command to get data
                xRes = (int)xComm.ExecuteScalar();
            }
            //If anything goes wronggggg, notify the click
            catch (Exception xErr)
            {
                iErr = xErr;
                LogDAO.Write("UserDAO.Duplicate", "BLUE", xErr, EventLogEntryType.Error);
                xRes = -1;
            }

            //LASTLY, no matter what happens, we gotta close the reader and the connection up
            finally
            {
                if (xReader != null)
                {
                    xReader.Close();
                    xReader.Dispose(); //<--- LOOK UP THE "Dispose" aka: Garbage Collector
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

            return xRes;
        }

        #region User

        public static User GetUserById(int iUserId, int iOrgId, CompactType iCompactType, out Exception iErr, bool iIsWebApi = true)
        {
            // Shortcut that always asks for the default office.
            return GetUserById(iUserId, iOrgId, iCompactType, true, out iErr, iIsWebApi);
        }

        public static User GetUserById(int iUserId, int iOrgId, CompactType iCompactType, bool iGetDefaultOffice, out Exception iErr, bool iIsWebApi = true)
        {
            // Position 4 carries the transport choice on a network client: true sends a web API
            // request, false sends an XML request over VSocket.
            var xArgs = new object[] { iUserId, iOrgId, iCompactType, iGetDefaultOffice, iIsWebApi };
            return GetUserById(xArgs, out iErr);
        }

        /// <summary>
        /// Loads one user by id. A network client either posts the arguments to the web API or
        /// sends a compact XML request over VSocket, depending on iArgs[4]. The database path
        /// selects the row by id alone; the org id is used only for the office lookup. When the
        /// default office is requested and the CompactType is Compact or
        /// CompactWithoutChildrenHistory, DefOffice is replaced with the office from OfficeDAO's
        /// cache. No matching row returns the empty User created at the start, with iErr still
        /// null, and GetUserByIdWithDict's Id comparison keeps such a result out of the cache.
        /// </summary>
        public static User GetUserById(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            // Starting with an empty User means the error paths below return an object rather than
            // null.
            var xUser = new User();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // (bool)iArgs[4] needs a five-element array; a shorter array throws
                // IndexOutOfRangeException to the caller.
                if ((bool)iArgs[4])
                {
                    var xStrArgs = JsonConvert.SerializeObject(iArgs);
                    xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUserById"), xStrArgs, MethodType.Post, out iErr);
                    if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                        xUser = JsonConvert.DeserializeObject<User>(xStrArgs);
                }
                else
                {
                    var xUserId = Convert.ToInt32(iArgs[0]);
                    var xOrgId = Convert.ToInt32(iArgs[1]);
                    CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[2]);
                    var xGetDefaultOffice = (bool)iArgs[3];


                    // Builds the socket request as comma-separated values in a fixed order: user
                    // id, org id, CompactType as its number, and 1 or 0 for the office flag.
                    // Example: user 15, org 3, a CompactType whose value is 2, and the office
                    // wanted gives <r C='u.gubi' o='15,3,2,1' />.
                    StringBuilder xReq = new StringBuilder
                    (
                        "<r C='u.gubi' o='" +
                        xUserId.ToString() + "," +
                        xOrgId.ToString() + "," +
                        ((int)xCompactType).ToString() + "," +
                        (xGetDefaultOffice ? 1 : 0).ToString() + "' />"
                    );

                    System.Net.Sockets.SocketException xSockErr = null;
                    string xRes = VSocket.VSocketRef.SocketSend(xReq.ToString(), ref iErr, ref xSockErr);
                    // The reply is parsed only when neither error is set. If only xSockErr is set,
                    // the caller gets the empty User with iErr null, because xSockErr is not
                    // passed back.
                    if (xSockErr == null && iErr == null)
                        xUser = new User(xRes, XmlStringTypes.Message);
                }
            }
            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                var xOrgId = Convert.ToInt32(iArgs[1]);
                // CompactType arrives either as the enum itself or, after a JSON round trip, as a
                // number; Convert.ToInt16 accepts both before the cast back to the enum.
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[2]);
                var xGetDefaultOffice = (bool)iArgs[3];

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();
                //create a command object
                var xComm = new SqlCommand("SELECT * FROM Users WHERE id = " + xUserId.ToString(), xConn) { CommandType = CommandType.Text };
                SqlDataReader xReader = null;

                //execute it
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        xReader.Read();
                        xUser = new User(xReader);
                        // The office is loaded only for the two compact levels. Other levels keep
                        // whatever DefOffice the User constructor set, and the office lookup's
                        // outcome replaces iErr.
                        if (xGetDefaultOffice)
                        {
                            if (xCompactType == CompactType.Compact || xCompactType == CompactType.CompactWithoutChildrenHistory)
                                xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);
                        }
                    }
                }

                //just incase
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUserById", "BLUE", e, EventLogEntryType.Error);
                }
                //and alllwwways, close the damn things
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

            #endregion Db

            return xUser;
        }

        /// <summary>
        /// Argument order is dap_id, org id, CompactType.
        /// </summary>
        public static User GetUserByDAP(string iDAP_Id, int iOrgId, CompactType iCompactType, out Exception iErr)
        {
            var xArgs = new object[] { iDAP_Id, iOrgId, iCompactType };
            return GetUserByDAP(xArgs, out iErr);
        }

        /// <summary>
        /// Loads one user by its dap_id within an org. The dap_id goes in as a parameter, while the
        /// org id is written into the SQL text as a number. This path does no office lookup,
        /// whatever the CompactType. With several matching rows the first one returned is used;
        /// with none, the empty User comes back with iErr null.
        /// </summary>
        public static User GetUserByDAP(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            var xUser = new User();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUserByDAP"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xUser = JsonConvert.DeserializeObject<User>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xDAP_Id = (string)iArgs[0];
                var xOrgId = Convert.ToInt32(iArgs[1]);
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[2]);


                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand("SELECT * FROM Users WHERE dap_id = @dap_id AND org_id = " + xOrgId.ToString(), xConn) { CommandType = CommandType.Text };
                // A null dap_id is sent as an empty string, so it matches rows whose dap_id is
                // empty, never rows where it is NULL.
                xComm.Parameters.Add("@dap_id", SqlDbType.NVarChar).Value = xDAP_Id ?? "";
                SqlDataReader xReader = null;

                //execute it
                try
                {
                    xReader = xComm.ExecuteReader();
                    // HasRows describes the whole result set, not the cursor position, so reading
                    // first gives the same outcome: on an empty set Read returns false and HasRows
                    // is false.
                    xReader.Read();
                    if (xReader.HasRows)
                    {
                        xUser = new User(xReader);
                    }
                }

                //just incase
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUserByDAP_Id", "BLUE", e, EventLogEntryType.Error);
                }
                //and alllwwways, close the damn things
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
                #endregion Db
            }

            return xUser;
        }

        /// <summary>
        /// Returns a display name for a user by building 'title|first|last' in SQL and passing it
        /// to Tools.GetFullName. There is no network branch, and errors only reach iErr without
        /// being logged. An unknown id gives an empty string. If the title, first name or last name
        /// is NULL, SQL Server's + concatenation yields NULL under default settings, the reader
        /// value is DBNull, and GetFullName receives an empty string.
        /// </summary>
        public static string GetUsersNameById(int iUserId, out Exception iErr)
        {
            iErr = null;

            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object
            //parameters will be appended as part of the command text
            var xComm = new SqlCommand("SELECT CONVERT(VARCHAR, tTitle_id) + '|' + firstName + '|' + lastName AS name FROM Users WHERE id = " + iUserId.ToString(), xConn) { CommandType = CommandType.Text };
            string xRes = "";

            SqlDataReader xReader = null;
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                    xReader.Read();

                    //using the reader (which has all the fields in a record), it will populate one of our constructors here
                    xRes = Tools.GetFullName(xReader["name"].ToString());
                }
            }
            catch (Exception e)
            {
                iErr = e;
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

            return xRes;
        }

        public static string GetUsersEmailById(int iUserId, out Exception iErr)
        {
            // Wraps the id in a one-element array for the object[] overload.
            return GetUsersEmailById(new object[] { iUserId }, out iErr);
        }

        /// <summary>
        /// Returns a user's email address. The result is an empty string when the id is unknown,
        /// when the column is NULL (DBNull converts to an empty string), or when the query fails.
        /// On a network client the web API reply is deserialized as a JSON string.
        /// </summary>
        public static string GetUsersEmailById(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            string xRes = "";

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUsersEmailById"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<string>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);


                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand("SELECT email FROM Users WHERE id = " + xUserId.ToString(), xConn) { CommandType = CommandType.Text };

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                        xReader.Read();

                        //using the reader (which has all the fields in a record), it will populate one of our constructors here
                        xRes = xReader["email"].ToString();
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// The single argument is an org id, not a user id.
        /// </summary>
        public static string GetAdminUsersCredById(int iOrgId, out Exception iErr)
        {
            return GetAdminUsersCredById(new object[] { iOrgId }, out iErr);
        }

        /// <summary>
        /// Returns the stored userName and password of the lowest-id user in an org, joined as
        /// 'userName|||password', so a caller splits on the three bars. Both values come back in
        /// whatever form they are stored; UserSave and UpdateCredentials write both encrypted. An
        /// org with no users makes MIN(id) NULL, so no row matches and the result is an empty
        /// string. Any error gives the same empty string and is not logged.
        /// </summary>
        public static string GetAdminUsersCredById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            string xRes = "";

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetAdminUsersCredById"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<string>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOrgId = Convert.ToInt32(iArgs[0]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand("SELECT userName + '|||' + password AS usrpss FROM Users WHERE id = (SELECT MIN(id) FROM Users WHERE org_id = " + xOrgId.ToString() + ");", xConn) { CommandType = CommandType.Text };

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                        xReader.Read();

                        //using the reader (which has all the fields in a record), it will populate one of our constructors here
                        xRes = xReader["usrpss"].ToString();
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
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
            #endregion Db

            return xRes;
        }

        public static List<User> GetUsersOfToday(int iOfficeId, int iOrgId, bool iOnlyFixed, bool iOnlyToday, out Exception iErr)
        {
            // Argument order: office, org, fixed-only flag, today-only flag.
            var xArgs = new object[] { iOfficeId, iOrgId, iOnlyFixed, iOnlyToday };
            return GetUsersOfToday(xArgs, out iErr);
        }

        /// <summary>
        /// Lists users from the UsersGetLatestTopTen stored procedure for an office and org,
        /// passing the two flags as bits 1 or 0. Rows become User objects in the order returned,
        /// and no office or other detail is loaded. The result is empty when nothing matches or on
        /// error.
        /// </summary>
        public static List<User> GetUsersOfToday(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUsersOfToday"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOfficeId = Convert.ToInt32(iArgs[0]);
                var xOrgId = Convert.ToInt32(iArgs[1]);
                var xOnlyFixed = (bool)iArgs[2];
                var xOnlyToday = (bool)iArgs[3];


                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand("UsersGetLatestTopTen", xConn) { CommandType = CommandType.StoredProcedure };
                SqlDataReader xReader = null;

                xComm.Parameters.Add("@off_id", SqlDbType.Int).Value = xOfficeId;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@onlyFixed", SqlDbType.Bit).Value = xOnlyFixed ? 1 : 0;
                xComm.Parameters.Add("@onlyToday", SqlDbType.Bit).Value = xOnlyToday ? 1 : 0;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            var xUser = new User(xReader);
                            xRes.Add(xUser);
                        }
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUsersOfToday", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        public static List<User> Search(int iOfficeId, int iOrgId, string iUserTypeFilter, string iStatusFilter, string iNameFilter, CompactType iCompactType, out Exception iErr)
        {
            // Argument order is office, org, type filter, status filter, name prefix, CompactType.
            // The type and status filters are comma-separated lists of numbers.
            var xArgs = new object[] { iOfficeId, iOrgId, iUserTypeFilter, iStatusFilter, iNameFilter, iCompactType };
            return Search(xArgs, out iErr);
        }

        /// <summary>
        /// Searches users of an org by type, status and name prefix, sorted by last name. A
        /// positive office id restricts the search to users linked to that office through UsersLUT,
        /// with DISTINCT removing duplicates the join could create; zero or a negative id searches
        /// the whole org. An empty type or status filter adds no condition, and any other value
        /// goes through ToIntList, so only integers reach the SQL text. For the two compact levels
        /// each user's DefOffice is then loaded from OfficeDAO's cache.
        /// </summary>
        public static List<User> Search(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("Search"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);

            }
            #endregion Network

            #region Db

            else
            {
                var xOfficeId = Convert.ToInt32(iArgs[0]);
                var xOrgId = Convert.ToInt32(iArgs[1]);
                string UserTypeFilter = (string)iArgs[2];
                string StatusFilter = (string)iArgs[3];
                string iNameFilter = (string)iArgs[4];
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[5]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xSql = "";
                // A null type or status filter is not equal to string.Empty, so it reaches
                // ToIntList, becomes NULL and produces IN (NULL), which matches nothing. Pass an
                // empty string to turn a filter off.
                if (xOfficeId > 0)
                {
                    // Example: office 4, org 3, type filter '1,2', an empty status filter and name
                    // 'Sm' give conditions office_id = 4, org_id = 3, userType IN (1,2), and a
                    // first or last name starting with 'Sm'.
                    xSql = "SELECT DISTINCT b.* FROM UsersLUT AS a INNER JOIN  Users AS b ON a.user_id = b.id " +
                        " WHERE a.office_id = " + xOfficeId + " AND   b.org_id = " + xOrgId +
                        ((UserTypeFilter == string.Empty) ? "" : " AND   b.userType IN (" + ToIntList(UserTypeFilter) + ") ") +
                        ((StatusFilter == string.Empty) ? "" : " AND   b.status IN (" + ToIntList(StatusFilter) + ") ") +
                        " AND   (b.firstName LIKE @name_f + '%' OR b.lastName LIKE @name_f + '%') " +
                        " ORDER BY b.lastName";
                }
                else
                {
                    // Same conditions without the office join; DISTINCT is not needed because each
                    // Users row appears once.
                    xSql = "SELECT * FROM Users b " +
                        " WHERE b.org_id = " + xOrgId +
                        ((UserTypeFilter == string.Empty) ? "" : " AND   b.userType IN (" + ToIntList(UserTypeFilter) + ") ") +
                        ((StatusFilter == string.Empty) ? "" : " AND   b.status IN (" + ToIntList(StatusFilter) + ") ") +
                        " AND   (b.firstName LIKE @name_f + '%' OR b.lastName LIKE @name_f + '%') " +
                        " ORDER BY b.lastName";
                }

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand(xSql, xConn) { CommandType = CommandType.Text };
                // A null name filter becomes an empty string, so LIKE '' + '%' matches every
                // non-NULL first or last name. A row is left out only when neither name starts
                // with the prefix, which includes rows where both are NULL.
                xComm.Parameters.Add("@name_f", SqlDbType.NVarChar).Value = iNameFilter ?? "";

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            // Each office lookup reassigns iErr, so after the loop iErr reflects
                            // the last lookup; an earlier failure is overwritten by a later
                            // success.
                            if (xCompactType == CompactType.Compact || xCompactType == CompactType.CompactWithoutChildrenHistory)
                                xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);
                            xRes.Add(xUser);
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUsers", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Turns a comma-separated list into integers for an SQL IN clause, dropping every piece
        /// that does not parse. Example: ' 2, 5,abc,7' gives '2,5,7'. Null, empty or all-invalid
        /// input gives the text NULL. IN (NULL) then matches no rows, instead of producing an empty
        /// IN () that SQL Server would reject.
        /// </summary>
        private static string ToIntList(string iList)
        {
            var xIds = new List<string>();
            if (!String.IsNullOrEmpty(iList))
            {
                // Split keeps empty pieces: '1,,2' yields an empty piece that fails TryParse and
                // is dropped.
                foreach (var xPart in iList.Split(','))
                {
                    int xId;
                    // int.TryParse accepts a leading sign, so '-1' survives as -1.
                    if (int.TryParse(xPart.Trim(), out xId))
                        xIds.Add(xId.ToString());
                }
            }
            return xIds.Count > 0 ? String.Join(",", xIds) : "NULL";
        }

        public static List<User> SearchAssigned(int iOrgId, int iOffId, int iClassId, string iFilter, StatusType iStatus, int iCourseId, int iSection, out Exception iErr)
        {
            // Argument order: org, office, class, name filter, status, course, section.
            var xArgs = new object[] { iOrgId, iOffId, iClassId, iFilter, iStatus, iCourseId, iSection };
            return SearchAssigned(xArgs, out iErr);
        }

        /// <summary>
        /// Lists users enrolled in one course, sorted by last name. It joins users, as student_id,
        /// to sStudentCoursesLUT rows that have status 1, type ConnectItemTypes.Class and the given
        /// course id, within the org. Office, status and section each accept -1 to disable that
        /// condition. The name filter is a contains match on 'first last'. Each row becomes a User
        /// with no further loading.
        /// </summary>
        public static List<User> SearchAssigned(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SearchAssigned"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOrgId = Convert.ToInt32(iArgs[0]);
                var xOffId = Convert.ToInt32(iArgs[1]);
                var xClassId = Convert.ToInt32(iArgs[2]);
                var xFilter = Convert.ToString(iArgs[3]);
                var xStatus = (StatusType)Convert.ToInt16(iArgs[4]);
                var xCourseId = Convert.ToInt32(iArgs[5]);
                // A six-element array is accepted; without a seventh element the section filter is
                // off (-1).
                var xSection = iArgs.Length > 6 ? Convert.ToInt32(iArgs[6]) : -1;

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                // Each -1 test is written into the SQL so one statement covers both cases: (-1 = 4
                // OR a.off_id = 4) narrows to office 4, while (-1 = -1 OR ...) is always true.
                // Section is a bit mask, and T-SQL applies & before the comparison. With section
                // 6, a row whose section is 4 passes because 4 & 6 = 4 > 0, and a row with section
                // 1 fails because 1 & 6 = 0.
                var xSql =
                    "SELECT a.* FROM Users AS a " +
                    " INNER JOIN sStudentCoursesLUT AS c ON a.id = c.student_id AND c.status = 1 " +
                    " WHERE (a.org_id = " + xOrgId + ") AND (a.firstname + ' ' + a.lastname LIKE '%' + @filter + '%') " +
                    " AND (-1 = " + xOffId + " OR a.off_id = " + xOffId + ") AND (-1 = " + ((int)xStatus) + " OR a.status = " + ((int)xStatus) + ") " +
                    " AND (c.course_id = " + xCourseId + " AND c.status = 1) " +
                    " AND (-1 = " + xSection + " OR (c.section & " + xSection + " > 0 )) " +
                    " AND(c.typ = " + ((int)ConnectItemTypes.Class) + ") " +
                    " ORDER BY a.lastname ASC ";

                //create a command object
                var xComm = new SqlCommand(xSql, xConn) { CommandType = CommandType.Text };
                // A null filter becomes an empty string, and '%' + '' + '%' matches any non-NULL
                // full name.
                xComm.Parameters.Add("@filter", SqlDbType.NVarChar).Value = xFilter ?? "";

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            xRes.Add(xUser);
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.SearchAssigned", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        public static List<User> SearchHasStudent(int iOfficeId, int iOrgId, string iUserTypeFilter, string iStatusFilter, string iNameFilter, CompactType iCompactType, bool iHasStudent, out Exception iErr)
        {
            // No parking data: both parking flags are false.
            return SearchHasStudent(iOfficeId, iOrgId, iUserTypeFilter, iStatusFilter, iNameFilter, iCompactType, iHasStudent, false, false, out iErr);
        }

        public static List<User> SearchHasStudent(int iOfficeId, int iOrgId, string iUserTypeFilter, string iStatusFilter, string iNameFilter, CompactType iCompactType, bool iHasStudent, bool iGetParking, bool iHasParking, out Exception iErr)
        {
            // Argument order matches the object[] overload, where the last two elements are
            // optional.
            var xArgs = new object[] { iOfficeId, iOrgId, iUserTypeFilter, iStatusFilter, iNameFilter, iCompactType, iHasStudent, iGetParking, iHasParking };
            return SearchHasStudent(xArgs, out iErr);
        }

        /// <summary>
        /// Searches users like Search does, with four differences. Type and status filters use -1,
        /// not an empty string, as the 'no filter' value. Users whose userLevel is
        /// UserLevels.Provider can be dropped. A parking-lot join is optional. Each user also gets
        /// extra loading: its office ids, the default office for the compact levels and, when
        /// asked, the first parking-lot connect item. With the parking join on, the office id is
        /// ignored and the whole org is searched.
        /// </summary>
        public static List<User> SearchHasStudent(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SearchHasStudent"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                bool xGetParking = false;
                bool xHasParking = false;

                var xOfficeId = Convert.ToInt32(iArgs[0]);
                var xOrgId = Convert.ToInt32(iArgs[1]);
                string xUserTypeFilter = (string)iArgs[2];
                string xStatusFilter = (string)iArgs[3];
                string xNameFilter = (string)iArgs[4];
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[5]);
                var xHasStudent = (bool)iArgs[6];
                // Seven-element arrays are accepted with both parking flags false. A longer array
                // must carry both flags, because element 8 is read whenever element 7 exists.
                if (iArgs.Length > 7)
                {
                    xGetParking = (bool)iArgs[7];
                    xHasParking = (bool)iArgs[8];
                }

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xSql = "";

                // The parking join takes precedence over the office filter and keeps only users
                // with an active ParkingLot row in cLUT (status 1). A user with several such rows
                // appears once per row, because this branch has no DISTINCT.
                if (xHasParking)
                {
                    xSql = "SELECT * FROM Users b " +
                            " INNER JOIN cLUT AS c ON b.id = c.user_id AND c.status = 1 AND c.typ = " + ((int)ConnectItemTypes.ParkingLot).ToString() +
                            " WHERE b.org_id = " + xOrgId +
                            (xHasStudent ? "" : " AND  b.userLevel != " + ((int)UserLevels.Provider).ToString() + " ") +
                            ((xUserTypeFilter == "-1") ? "" : " AND   b.userType IN (" + ToIntList(xUserTypeFilter) + ") ") +
                            ((xStatusFilter == "-1") ? "" : " AND   b.status IN (" + ToIntList(xStatusFilter) + ") ") +
                            " AND   (b.firstName LIKE @name_f + '%' OR b.lastName LIKE @name_f + '%') " +
                            " ORDER BY b.lastName";
                }
                else if (xOfficeId > 0)
                {
                    // A true xHasStudent adds no level condition; false excludes users whose
                    // userLevel is UserLevels.Provider. A type or status filter of exactly '-1' is
                    // skipped, while an empty string reaches ToIntList, becomes NULL and matches
                    // nothing, which is the reverse of Search.
                    xSql = "SELECT DISTINCT b.* FROM UsersLUT AS a INNER JOIN  Users AS b ON a.user_id = b.id " +
                        " WHERE a.office_id = " + xOfficeId + " AND   b.org_id = " + xOrgId +
                        (xHasStudent ? "" : " AND  b.userLevel != " + ((int)UserLevels.Provider).ToString() + " ") +
                        ((xUserTypeFilter == "-1") ? "" : " AND   b.userType IN (" + ToIntList(xUserTypeFilter) + ") ") +
                        ((xStatusFilter == "-1") ? "" : " AND   b.status IN (" + ToIntList(xStatusFilter) + ") ") +
                        " AND   (b.firstName LIKE @name_f + '%' OR b.lastName LIKE @name_f + '%') " +
                        " ORDER BY b.lastName";
                }
                else
                {
                    xSql = "SELECT * FROM Users b " +
                            " WHERE b.org_id = " + xOrgId +
                            (xHasStudent ? "" : " AND  b.userLevel != " + ((int)UserLevels.Provider).ToString() + " ") +
                            ((xUserTypeFilter == "-1") ? "" : " AND   b.userType IN (" + ToIntList(xUserTypeFilter) + ") ") +
                            ((xStatusFilter == "-1") ? "" : " AND   b.status IN (" + ToIntList(xStatusFilter) + ") ") +
                            " AND   (b.firstName LIKE @name_f + '%' OR b.lastName LIKE @name_f + '%') " +
                            " ORDER BY b.lastName";
                }

                //create a command object
                var xComm = new SqlCommand(xSql, xConn) { CommandType = CommandType.Text };
                xComm.Parameters.Add("@name_f", SqlDbType.NVarChar).Value = xNameFilter ?? "";

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            // Each user costs an extra query for office ids, plus an office lookup
                            // and a parking query when those are enabled, so the cost grows with
                            // the number of matches. Each of these calls reassigns iErr, so only
                            // the last call's error state survives the loop.
                            xUser.OfficeIds = OfficeDAO.OfficesIdGetForUserId(xUser.Id, xOrgId, out iErr);

                            if (xCompactType == CompactType.Compact || xCompactType == CompactType.CompactWithoutChildrenHistory)
                                xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);

                            if (xGetParking)
                            {
                                // Only the first returned item becomes the user's Parking; users
                                // with none keep whatever Parking the constructor gave them. The
                                // iErr check below uses the value this call just wrote.
                                List<ConnectItem> xCns = ConnectDAO.ConnectItemGet(xOrgId, -1, xUser.Id, -1, ((short)ConnectItemTypes.ParkingLot).ToString(), ((short)ScheduleColumnTypes.Provider).ToString(), 1, false, out iErr, false);
                                if (iErr == null && xCns.Count > 0)
                                {
                                    xUser.Parking = xCns[0];
                                }
                            }

                            xRes.Add(xUser);
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUsers", "BLUE", e, EventLogEntryType.Error);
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
                #endregion Db
            }

            return xRes;
        }

        public static List<User> SearchForFinancial(int iOfficeId, int iOrgId, string iUserTypeFilter, string iStatusFilter, CompactType iCompactType, out Exception iErr)
        {
            // Argument order: office, org, type filter, status filter, CompactType.
            var xArgs = new object[] { iOfficeId, iOrgId, iUserTypeFilter, iStatusFilter, iCompactType };
            return SearchForFinancial(xArgs, out iErr);
        }

        /// <summary>
        /// Lists users who have at least one ServiceBillItems row, excluding userLevel 1, ordered
        /// by status and then last name. Office, type and status filters behave as in Search: a
        /// positive office id joins UsersLUT, an empty string disables a filter, and anything else
        /// goes through ToIntList. There is no name filter. Every user gets its office ids loaded,
        /// and for the compact levels also its default office.
        /// </summary>
        public static List<User> SearchForFinancial(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SearchForFinancial"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);

            }
            #endregion Network

            #region Db

            else
            {
                var xOfficeId = Convert.ToInt32(iArgs[0]);
                var xOrgId = Convert.ToInt32(iArgs[1]);
                string xUserTypeFilter = (string)iArgs[2];
                string xStatusFilter = (string)iArgs[3];
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[4]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xSql = "";
                if (xOfficeId > 0)
                {
                    // The COUNT subquery is evaluated per candidate user; a user passes if it
                    // appears in ServiceBillItems at least once.
                    xSql = "SELECT DISTINCT b.* FROM UsersLUT AS a INNER JOIN  Users AS b ON a.user_id = b.id " +
                        " WHERE a.office_id = " + xOfficeId + " AND b.org_id = " + xOrgId + " AND b.userLevel != 1 " +
                        ((xUserTypeFilter == string.Empty) ? "" : " AND   b.userType IN (" + ToIntList(xUserTypeFilter) + ") ") +
                        ((xStatusFilter == string.Empty) ? "" : " AND   b.status IN (" + ToIntList(xStatusFilter) + ") ") +
                        " AND (SELECT Count(*) FROM ServiceBillItems WHERE user_id = b.id) > 0 " +
                        " ORDER BY b.status, b.lastName";
                }
                else
                {
                    xSql = "SELECT * FROM Users b " +
                        " WHERE b.org_id = " + xOrgId + " AND  b.userLevel != 1 " +
                        ((xUserTypeFilter == string.Empty) ? "" : " AND   b.userType IN (" + ToIntList(xUserTypeFilter) + ") ") +
                        ((xStatusFilter == string.Empty) ? "" : " AND   b.status IN (" + ToIntList(xStatusFilter) + ") ") +
                        " AND (SELECT Count(*) FROM ServiceBillItems WHERE user_id = b.id) > 0 " +
                        " ORDER BY b.status, b.lastName";
                }

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand(xSql, xConn) { CommandType = CommandType.Text };

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            // Each user triggers an office-id query and, for the compact levels,
                            // an office lookup; each call reassigns iErr.
                            xUser.OfficeIds = OfficeDAO.OfficesIdGetForUserId(xUser.Id, xOrgId, out iErr);
                            if (xCompactType == CompactType.Compact || xCompactType == CompactType.CompactWithoutChildrenHistory)
                                xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);
                            xRes.Add(xUser);
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.SearchForFinancial", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        public static List<User> UsersGetByEmail(string iEmail, out Exception iErr)
        {
            // Wraps the email in a one-element array.
            return UsersGetByEmail(new object[] { iEmail }, out iErr);
        }

        /// <summary>
        /// Lists every user whose email equals the given string, sorted by last name. The email is
        /// compared as given, without the lowercasing and encryption applied to usernames, so
        /// whether case matters depends on the column's collation. A null email is sent as an empty
        /// string and matches users with an empty email.
        /// </summary>
        public static List<User> UsersGetByEmail(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UsersGetByEmail"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xEmail = (string)iArgs[0];

                var xSql =
                    "SELECT * FROM Users AS a WHERE a.email = @email " +
                    "ORDER BY a.lastName";

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand(xSql, xConn) { CommandType = CommandType.Text };
                xComm.Parameters.Add("@email", SqlDbType.NVarChar).Value = xEmail ?? "";

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            xRes.Add(xUser);
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.UsersGetByEmail", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Single-office form: the office id becomes a one-item string, hours are combined, and
        /// zero totals are included.
        /// </summary>
        public static List<User4PunchClock> PunchClockSearch(int iOfficeId, int iOrgId, string iUserTypeFilter, string iStatusFilter, string iNameFilter, DateTime iDateFrom, DateTime iDateTo, PunchInTypes iPITypes, CompactType iCompactType, out Exception iErr)
        {
            return PunchClockSearch(iOfficeId.ToString(), iOrgId, iUserTypeFilter, iStatusFilter, iNameFilter, iDateFrom, iDateTo, iPITypes, true, true, iCompactType, out iErr);
        }

        /// <summary>
        /// Dates go into the array as Ticks, so they cross JSON as plain numbers. They are rebuilt
        /// with new DateTime(ticks), which gives DateTimeKind.Unspecified.
        /// </summary>
        public static List<User4PunchClock> PunchClockSearch(string iOfficeIds, int iOrgId, string iUserTypeFilter, string iStatusFilter, string iNameFilter, DateTime iDateFrom, DateTime iDateTo, PunchInTypes iPITypes, bool iCombineHours, bool iIncludeZeroTotals, CompactType iCompactType, out Exception iErr)
        {
            var xArgs = new object[] { iOfficeIds, iOrgId, iUserTypeFilter, iStatusFilter, iNameFilter, iDateFrom.Ticks, iDateTo.Ticks, iPITypes, iCombineHours, iIncludeZeroTotals, iCompactType };
            return PunchClockSearch(xArgs, out iErr);
        }

        /// <summary>
        /// Returns punch-clock totals per user from the UsersSearch4PunchClock_300914 stored
        /// procedure, which takes the office ids as text and the filters and date range as
        /// parameters. Each row's default office is resolved once per office id through a local
        /// dictionary placed in front of OfficeDAO's cache. With hours combined, each row becomes
        /// one result. Otherwise consecutive rows of the same user are merged into one entry whose
        /// OfficeTotals maps office id to minutes and whose TotalMins is their sum.
        /// </summary>
        public static List<User4PunchClock> PunchClockSearch(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<User4PunchClock> xRes = new List<User4PunchClock>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PunchClockSearch"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User4PunchClock>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOfficeIds = (string)iArgs[0];
                var xOrgId = Convert.ToInt32(iArgs[1]);
                var xUserTypeFilter = (string)iArgs[2];
                var xStatusFilter = (string)iArgs[3];
                var xNameFilter = (string)iArgs[4];
                var xDateFrom = new DateTime(Convert.ToInt64(iArgs[5]));
                var xDateTo = new DateTime(Convert.ToInt64(iArgs[6]));
                var xPITypes = (PunchInTypes)Convert.ToInt16(iArgs[7]);
                var xCombineHours = (bool)iArgs[8];
                var xIncludeZeroTotals = (bool)iArgs[9];
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[10]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand("UsersSearch4PunchClock_300914", xConn) { CommandType = CommandType.StoredProcedure };

                // @off_ids takes the office ids as one text value exactly as the caller built it,
                // such as '4' from the single-office overload.
                xComm.Parameters.Add("@off_ids", SqlDbType.NVarChar).Value = xOfficeIds;
                xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = xOrgId;
                xComm.Parameters.Add("@typ_f", SqlDbType.NVarChar).Value = xUserTypeFilter;
                xComm.Parameters.Add("@status_f", SqlDbType.NVarChar).Value = xStatusFilter;
                xComm.Parameters.Add("@name_f", SqlDbType.NVarChar).Value = xNameFilter;
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = xDateFrom;
                xComm.Parameters.Add("@tto", SqlDbType.DateTime).Value = xDateTo;
                xComm.Parameters.Add("@pi_typ", SqlDbType.Int).Value = (int)xPITypes;
                xComm.Parameters.Add("@combine", SqlDbType.Bit).Value = xCombineHours ? 1 : 0;
                xComm.Parameters.Add("@incZeros", SqlDbType.Bit).Value = xIncludeZeroTotals ? 1 : 0;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        // A per-call memo, so each distinct office id is fetched at most once per
                        // search.
                        Dictionary<int, Office> xOffices = new Dictionary<int, Office>();
                        bool xOSwitch = false;
                        User4PunchClock xU4PC = null;

                        while (xReader.Read())
                        {
                            User4PunchClock xUser = new User4PunchClock(xReader);

                            // Rows whose default office id is -1 or lower keep the DefOffice the
                            // constructor built.
                            if (xUser.DefOffice.Id > -1)
                            {

                                if (xOffices.ContainsKey(xUser.DefOffice.Id))
                                {
                                    xUser.DefOffice = xOffices[xUser.DefOffice.Id];
                                }
                                else
                                {
                                    xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);
                                    // The memo key is the Id of the office that came back, which
                                    // equals the requested id when the lookup returns that office.
                                    xOffices.Add(xUser.DefOffice.Id, xUser.DefOffice);
                                }
                            }

                            // Combined mode adds each row as its own entry without merging.
                            if (xCombineHours)
                            {
                                xRes.Add(xUser);
                            }
                            else
                            {
                                // office_id is converted to short for the OfficeTotals key. An id
                                // above 32767 throws OverflowException, which ends the loop with
                                // the entries added so far and iErr set.
                                xUser.OfficeTotals.Add(Convert.ToInt16(xReader["office_id"]), xUser.TotalMins);
                                // Merge rule for rows that arrive grouped by user. Example rows:
                                // (user 5, office 1, 60 min), (user 5, office 2, 30), (user 8,
                                // office 1, 45). Row one becomes the current entry with {1:60}.
                                // Row two has the same Id, so {2:30} is added and TotalMins
                                // becomes 90. Row three has another Id, so user 5 is emitted and
                                // user 8 becomes current; user 8 is emitted after the loop. A user
                                // whose rows are separated by another user's rows yields two
                                // entries.
                                if (xU4PC == null)
                                {
                                    xU4PC = xUser;
                                }
                                else if (xU4PC.Id == xUser.Id)
                                {
                                    // The later row's own OfficeTotals entry, added just above, is
                                    // dropped with the row; only the current entry keeps the
                                    // merged totals.
                                    xU4PC.OfficeTotals.Add(Convert.ToInt16(xReader["office_id"]), xUser.TotalMins);
                                    xU4PC.TotalMins += xUser.TotalMins;
                                }
                                else
                                {
                                    xOSwitch = true;
                                }
                                if (xOSwitch)
                                {
                                    // On a change of user the finished entry is emitted and the
                                    // current row starts the next one.
                                    xRes.Add(xU4PC);
                                    xOSwitch = false;
                                    xU4PC = xUser;
                                }
                            }
                        }
                        // The last current entry is still pending when the loop ends. This add
                        // sits inside the HasRows block, so an empty result adds no null entry.
                        if (!xCombineHours)
                        {
                            xRes.Add(xU4PC);
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("User4PunchClock.Search", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Routes to GetUsersByStatus with StatusType.All, not to the object[] overload below. A
        /// negative office id therefore lists the whole org through GetAllByStatus, and
        /// iCompactType matters only in that case.
        /// </summary>
        public static List<User> GetUsersByOffId(int iOffId, int iOrgId, CompactType iCompactType, out Exception iErr)
        {
            return GetUsersByStatus(iOffId, iOrgId, StatusType.All, iCompactType, out iErr);
        }

        /// <summary>
        /// Lists users linked to an office through UsersLUT, in any status and from any org, sorted
        /// by first name. Only iArgs[0] is read, and users are built from their rows without office
        /// loading.
        /// </summary>
        public static List<User> GetUsersByOffId(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUsersByOffId"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOffId = Convert.ToInt32(iArgs[0]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand(
                    "SELECT * FROM Users WHERE id IN (SELECT user_id FROM UsersLUT WHERE office_id = " + xOffId.ToString() + ") " +
                    " ORDER BY firstname; ", xConn) { CommandType = CommandType.Text };

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                        while (xReader.Read())
                        {
                            //using the reader (which has all the fields in a record), it will populate one of our constructors here
                            User xUser = new User(xReader);
                            xRes.Add(xUser);
                        }
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUsersByOffId", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// A negative office id switches to the org-wide GetAllByStatus, which honours
        /// iCompactType. Otherwise only the office and status are packed, so office-scoped results
        /// do not get their default office loaded in the database path.
        /// </summary>
        public static List<User> GetUsersByStatus(int iOffId, int iOrgId, StatusType iStatus, CompactType iCompactType, out Exception iErr)
        {
            if (iOffId < 0)
            {
                return GetAllByStatus(iOrgId, iStatus, iCompactType, out iErr);
            }
            var xArgs = new object[] { iOffId, iStatus };
            return GetUsersByStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Lists users linked to an office through UsersLUT, optionally narrowed to one status,
        /// sorted by first name. StatusType.All adds no status condition. Example: office 4 with a
        /// status whose value is 1 gives ...WHERE office_id = 4) AND (status = 1 ) ORDER BY
        /// firstname.
        /// </summary>
        public static List<User> GetUsersByStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUsersByStatus"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOffId = Convert.ToInt32(iArgs[0]);
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[1]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand(
                    "SELECT * FROM Users WHERE id IN (SELECT user_id FROM UsersLUT WHERE office_id = " + xOffId.ToString() + ")" +
                    (xStatus == StatusType.All ? "" : " AND (status = " + ((int)xStatus).ToString() + " )") +
                    " ORDER BY firstname; ", xConn) { CommandType = CommandType.Text };

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        User xUser;
                        //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                        while (xReader.Read())
                        {
                            //using the reader (which has all the fields in a record), it will populate one of our constructors here
                            xUser = new User(xReader);
                            xRes.Add(xUser);
                        }
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUsersByStatus", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Argument order: office, org, CompactType, punch-clock flag.
        /// </summary>
        public static Dictionary<User, UserPunchIn> GetUserPunchInByOffId(int iOfficeId, int iOrgId, CompactType iCompactType, bool iGetPunchClockStatus, out Exception iErr)
        {
            var xArgs = new object[] { iOfficeId, iOrgId, iCompactType, iGetPunchClockStatus };
            return GetUserPunchInByOffId(xArgs, out iErr);
        }

        /// <summary>
        /// Returns the users of an office, or of the org when the office id is negative, as the
        /// keys of a dictionary. In the database path every value is null. The network path pairs
        /// each user with a new, empty UserPunchIn, so callers may see null or empty values
        /// depending on the mode.
        /// </summary>
        public static Dictionary<User, UserPunchIn> GetUserPunchInByOffId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Dictionary<User, UserPunchIn> xRes = new Dictionary<User, UserPunchIn>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetUserPunchInByOffId"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                {
                    // The web API reply is a plain list of users, which ToDictionary turns into
                    // the same shape the database path returns, with fresh UserPunchIn values.
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs).ToDictionary(x => x, x => new UserPunchIn());
                    // Early return on success. On a network error or a blank reply, control
                    // reaches the final return with the empty dictionary.
                    return xRes;
                }
            }
            #endregion Network

            #region Db

            else
            {
                var xOfficeId = Convert.ToInt32(iArgs[0]);
                var xOrgId = Convert.ToInt32(iArgs[1]);
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[2]);
                var xGetPunchClockStatus = (bool)iArgs[3];
                var xSql = "";

                // A negative office id lists users of the org plus those with org_id 0, the same
                // set GetAll uses.
                if (xOfficeId < 0)
                    xSql = "SELECT * FROM Users WHERE (org_id = 0 OR org_id = " + xOrgId.ToString() + ") ORDER BY firstname; ";
                else
                    xSql = "SELECT * FROM Users WHERE id IN (SELECT user_id FROM UsersLUT WHERE office_id = " + xOfficeId.ToString() + ") ORDER BY firstname; ";

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                //parameters will be appended as part of the command text
                var xComm = new SqlCommand(
                    xSql, xConn) { CommandType = CommandType.Text };

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        User xUser;
                        //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                        while (xReader.Read())
                        {
                            //using the reader (which has all the fields in a record), it will populate one of our constructors here
                            xUser = new User(xReader);
                            // The value is left null; the key alone carries the user.
                            UserPunchIn xUPI = null;
                            xRes.Add(xUser, xUPI);
                        }
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetUserPunchInByOffId", "BLUE", e, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Argument order: org, CompactType.
        /// </summary>
        public static List<User> GetAll(int iOrgId, CompactType iCompactType, out Exception iErr)
        {
            var xArgs = new object[] { iOrgId, iCompactType };
            return GetAll(xArgs, out iErr);
        }

        /// <summary>
        /// Lists users whose org_id is the given org or 0, sorted by first name, so org-0 users
        /// appear in every org's list. For the two compact levels each user's DefOffice is loaded
        /// from OfficeDAO's cache with the requested org id, and each lookup reassigns iErr.
        /// </summary>
        public static List<User> GetAll(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetAll"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xOrgId = Convert.ToInt32(iArgs[0]);
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[1]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();
                //create a command object
                var xComm = new SqlCommand("SELECT * FROM Users WHERE (org_id = 0 OR org_id = " + xOrgId.ToString() + ") ORDER BY firstname", xConn) { CommandType = CommandType.Text };
                SqlDataReader xReader = null;

                //execute it
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            if (xCompactType == CompactType.Compact || xCompactType == CompactType.CompactWithoutChildrenHistory)
                                xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);
                            xRes.Add(xUser);
                        }
                    }
                }

                //just incase
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetAll", "BLUE", e, EventLogEntryType.Error);
                }
                //and alllwwways, close the damn things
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
            #endregion Db

            return xRes;
        }

        public static List<User> GetAllByStatus(int iOrgId, StatusType iStatus, CompactType iCompactType, out Exception iErr)
        {
            var xArgs = new object[] { iOrgId, iStatus, iCompactType };
            return GetAllByStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Same as GetAll with an optional status condition; StatusType.All adds none. Example: org
        /// 3 with a status whose value is 2 gives WHERE (org_id = 0 OR org_id = 3) AND (status = 2
        /// ).
        /// </summary>
        public static List<User> GetAllByStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetAllByStatus"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);

            }
            #endregion Network

            #region Db

            else
            {
                var xOrgId = Convert.ToInt32(iArgs[0]);
                StatusType xStatus = (StatusType)Convert.ToInt16(iArgs[1]);
                CompactType xCompactType = (CompactType)Convert.ToInt16(iArgs[2]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand(
                    "SELECT * FROM Users WHERE (org_id = 0 OR org_id = " + xOrgId.ToString() + ")" +
                    (xStatus == StatusType.All ? "" : " AND (status = " + ((int)xStatus).ToString() + " )") +
                    " ORDER BY firstname", xConn) { CommandType = CommandType.Text };
                SqlDataReader xReader = null;

                //execute it
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUser = new User(xReader);
                            if (xCompactType == CompactType.Compact || xCompactType == CompactType.CompactWithoutChildrenHistory)
                                xUser.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUser.DefOffice.Id, xOrgId, out iErr);
                            xRes.Add(xUser);
                        }
                    }
                }

                //just incase
                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetAllByStatus", "BLUE", e, EventLogEntryType.Error);
                }
                //and alllwwways, close the damn things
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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Finds users of an org by a contact value through the UsersSearchByContact stored
        /// procedure, passing the contact type as its number. When that number is 3, the contact is
        /// lowercased and encrypted with the same Transform.Encrypt keys as usernames before
        /// sending; other types go as given. There is no network branch. Errors are logged and
        /// returned in ioErr, together with the users read so far.
        /// </summary>
        public static List<User> UsersSearchByContact(int iOrgId, string iContact, BroadContactType iContactType, out Exception ioErr)
        {
            //intialize an error string to empty
            ioErr = null;
            SqlDataReader xReader = null;
            List<User> xRes = new List<User>();

            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object identifying the stored procedure + connection
            var xComm = new SqlCommand("UsersSearchByContact", xConn) { CommandType = CommandType.StoredProcedure };

            //Zdencoded email address
            if ((int)iContactType == 3)
                iContact = Transform.Encrypt(iContact.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

            //Add the parameters
            xComm.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
            // For type 3 the value passed here is the encrypted form. A null contact with type 3
            // throws on ToLower before the try.
            xComm.Parameters.Add("@contact", SqlDbType.NVarChar).Value = iContact;
            xComm.Parameters.Add("@typ", SqlDbType.Int).Value = (int)iContactType;

            //and exute the query
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        User xUsr = new User(xReader);

                        xRes.Add(xUsr);
                    }
                }

            }
            catch (Exception xErr)
            {
                ioErr = xErr;
                LogDAO.Write("UserDAO.UsersSearchByContact", "BLUE", xErr, EventLogEntryType.Error);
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

            //and return the Client we created
            return xRes;
        }

        public static User UserSave(User iUser, out Exception iErr)
        {
            // Wraps the user in a one-element array.
            var xArgs = new object[] { iUser };
            return UserSave(xArgs, out iErr);
        }

        public static User UserSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // A failed network call returns this empty User.
            User xRes = new User();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UserSave"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<User>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                // Called with a User instance, the method updates and returns that same object, so
                // the caller's own User gets the new Id. A JObject, which is what a deserialized
                // object[] holds, is first rebuilt into a separate User from its JSON text.
                if (iArgs[0] is JObject)
                {
                    xRes = JsonConvert.DeserializeObject<User>(iArgs[0].ToString());
                }
                else
                {
                    xRes = (User)iArgs[0];
                }

                // A new provider (negative Id, level Provider) has its privilege replaced by the
                // result of Priv.getDefPriv on its current value before saving.
                if (xRes.Id < 0 && xRes.UserLevel == UserLevels.Provider)
                {
                    xRes.Priv.Value = xRes.Priv.getDefPriv(xRes.Priv.Value);
                }

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object identifying the stored procedure + connection
                var xComm = new SqlCommand("UserSave_210826", xConn) { CommandType = CommandType.StoredProcedure };

                //add the is for the update
                xComm.Parameters.Add("@tTitle_id", SqlDbType.TinyInt);
                // Parameters are declared by name here and filled below. Stored procedure
                // parameters bind by name, so the order of this list does not matter.
                xComm.Parameters.Add("@firstName", SqlDbType.NVarChar);
                xComm.Parameters.Add("@middleName", SqlDbType.NVarChar);
                xComm.Parameters.Add("@lastName", SqlDbType.NVarChar);
                xComm.Parameters.Add("@userName", SqlDbType.NVarChar);
                xComm.Parameters.Add("@password", SqlDbType.NVarChar);
                xComm.Parameters.Add("@contactNum", SqlDbType.NVarChar);
                xComm.Parameters.Add("@email", SqlDbType.NVarChar);
                xComm.Parameters.Add("@imageFile", SqlDbType.NVarChar);
                xComm.Parameters.Add("@gender", SqlDbType.TinyInt);
                xComm.Parameters.Add("@privilege", SqlDbType.NVarChar);
                xComm.Parameters.Add("@org_id", SqlDbType.Int);
                xComm.Parameters.Add("@off_id", SqlDbType.Int);
                xComm.Parameters.Add("@userType", SqlDbType.Int);
                xComm.Parameters.Add("@userLevel", SqlDbType.Int);
                xComm.Parameters.Add("@isAlways", SqlDbType.Bit);
                xComm.Parameters.Add("@since", SqlDbType.DateTime);
                xComm.Parameters.Add("@isProvider", SqlDbType.Bit);
                xComm.Parameters.Add("@associatedUsers", SqlDbType.NVarChar);
                xComm.Parameters.Add("@dap_id", SqlDbType.NVarChar);
                xComm.Parameters.Add("@specialty", SqlDbType.Int);
                xComm.Parameters.Add("@collegepriv", SqlDbType.NVarChar);

                //AND ADD THE VALUES THEY ARE TO BE PAIRED WITH
                xComm.Parameters["@tTitle_id"].Value = (short)(int)xRes.Title;
                xComm.Parameters["@firstName"].Value = xRes.FirstName;
                xComm.Parameters["@middleName"].Value = xRes.MiddleName;
                xComm.Parameters["@lastName"].Value = xRes.LastName;

                //Zcoding a password and username
                xComm.Parameters["@userName"].Value = Transform.Encrypt(xRes.UserName.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                // The username and password are lowercased and encrypted with Ramz.dnaRamz and
                // Ramz.rnaRamz, the transform Auth, AuthByOrg, IsUserUnique and UpdateCredentials
                // also apply, so later lookups can match them. A null username or password throws
                // here, outside the try.
                xComm.Parameters["@password"].Value = Transform.Encrypt(xRes.Password.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

                xComm.Parameters["@contactNum"].Value = xRes.ContactNum;
                xComm.Parameters["@email"].Value = xRes.Email;
                xComm.Parameters["@imageFile"].Value = xRes.ImageFile;
                // Title and gender go through int to short for TinyInt parameters; a value outside
                // 0 to 255 makes the execution fail, and the error lands in iErr.
                xComm.Parameters["@gender"].Value = (short)(int)xRes.Sex;
                // Privilege and college privilege use a different key pair, AppSession.SecretKey
                // and AppSession.InitializationVector; UpdatePrivilege encrypts the same way.
                xComm.Parameters["@privilege"].Value = Transform.Encrypt(xRes.Priv.Value, AppSession.SecretKey, AppSession.InitializationVector);
                xComm.Parameters["@org_id"].Value = xRes.Org.Id;
                xComm.Parameters["@off_id"].Value = xRes.DefOffice.Id;
                xComm.Parameters["@userType"].Value = (short)xRes.UserType;
                xComm.Parameters["@userLevel"].Value = (short)xRes.UserLevel;
                xComm.Parameters["@isAlways"].Value = xRes.IsFixed ? 1 : 0;
                xComm.Parameters["@since"].Value = xRes.Since;
                xComm.Parameters["@isProvider"].Value = xRes.IsProvider ? 1 : 0;
                xComm.Parameters["@associatedUsers"].Value = xRes.AssociatedUsersDB;
                xComm.Parameters["@dap_id"].Value = xRes.DAP_Id;
                xComm.Parameters["@specialty"].Value = (short)(int)xRes.Specialty;
                // @us_ext is added and valued in one step. Since parameters bind by name, it does
                // not matter that it was not declared with the others.
                xComm.Parameters.Add("@us_ext", SqlDbType.VarChar).Value = xRes.US_Extra;
                xComm.Parameters["@collegepriv"].Value = Transform.Encrypt(xRes.CollegePriv.Value, AppSession.SecretKey, AppSession.InitializationVector);

                xComm.Parameters.Add("@modby_id", SqlDbType.Int).Value = xRes.ModifiedBy;

                //Get the last ID from the function
                //add the is as an output
                xComm.Parameters.Add("@id", SqlDbType.Int);
                // InputOutput sends the current Id in, which the code treats as 'not yet saved'
                // when it is -1, and receives back the id the procedure leaves in it.
                xComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xComm.Parameters["@id"].Value = xRes.Id;

                //EXECUTE TIME
                try
                {
                    //get the new users Id and save it
                    int xAdd = (xRes.Id == -1) ? 1 : 0;
                    // xAdd, taken just before this call, records whether the Id was -1, because
                    // the next line overwrites the Id. If the procedure leaves @id NULL, the (int)
                    // cast throws and the error lands in iErr.
                    xComm.ExecuteNonQuery();
                    xRes.Id = (int)xComm.Parameters["@id"].Value;

                    // Only a brand-new user with a positive default office is linked to that
                    // office, with both assign and set-default on, through ChangeOfficeAssign.
                    // Saving an existing user changes no office links in this method. The outcome
                    // of that call replaces iErr.
                    if(xAdd!=0 && xRes.DefOffice.Id > 0)
                    {
                        ChangeOfficeAssign(xRes.Id, xRes.DefOffice.Id, true, true, out iErr);
                    }
                }
                catch (Exception xErr)
                {
                    // The error is returned but, unlike in most methods here, not logged.
                    iErr = xErr;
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

            #endregion Db

            return xRes;
        }

        #region User+Office
        /// <summary>
        /// Lists the offices of an org together with the user's link to each. IsAssigned is set
        /// when a UsersLUT row ties the user to the office, and IsDefault when that office is also
        /// the user's own off_id. With iGetAll the list holds every office of the org; without it,
        /// only the assigned ones. Office names are decrypted in the query with SQL Server's
        /// DecryptByPassPhrase and Ramz.spRamz. On a network client the request goes over VSocket
        /// as XML, and each child element of the reply becomes an Office.
        /// </summary>
        public static List<Office> GetAssociatedOfficesForUser(int iOrgId, int iUserId, bool iGetAll, out Exception iErr)
        {
            iErr = null;
            List<Office> xRes = new List<Office>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException xSockErr = null;
                // Example: org 3, user 12 and all offices wanted give <r C='u.gaofu' o='3,12,1'
                // />.
                var xReq =
                   "<r C='u.gaofu' o='" + iOrgId.ToString() + "," + iUserId.ToString() + "," + (iGetAll ? 1 : 0).ToString() + "' />";
                string xRes2 = VSocket.VSocketRef.SocketSend(xReq.ToString(), ref iErr, ref xSockErr);
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    // A malformed reply throws from LoadXml straight to the caller; this branch
                    // has no try.
                    xDoc.LoadXml(xRes2);
                    foreach (XmlNode xXmlNode in xDoc.DocumentElement.ChildNodes)
                    {
                        xRes.Add(new Office(xXmlNode));
                    }
                }
                // Returns here because the database code below is not in an else; without this
                // return it would also run in network-client mode.
                return xRes;
            }
            #endregion Network

            #region Db

            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object
            //parameters will be appended as part of the command text
            string xSql = "";
            SqlDataReader xReader = null;

            // A negative user id has no links to look up: with iGetAll the plain office list from
            // OfficeDAO.OfficeGetByOrgId is returned, otherwise an empty list. The connection
            // opened above is closed here because the try/finally below is never reached on this
            // path.
            if (iUserId < 0)
            {
                if (iGetAll)
                    xRes = OfficeDAO.OfficeGetByOrgId(iOrgId, out iErr);
                xConn.Close();
                xConn.Dispose();
                return xRes;
            }

            // Example: user 12 is linked to offices 3 and 5 with default 5, in an org with offices
            // 3, 5 and 7. With iGetAll the LEFT JOIN returns 3 (assigned), 5 (assigned and
            // default) and 7 (neither); without it the INNER JOIN returns only 3 and 5.
            if (iGetAll)
            {
                xSql =
                    "SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n, b.user_id as ass, c.off_id as def " +
                    "FROM Offices AS a " +
                    "LEFT OUTER JOIN UsersLUT AS b ON a.id = b.office_id AND b.user_id = " + iUserId.ToString() + " " +
                    "LEFT OUTER JOIN Users AS c ON c.id = b.user_id AND c.off_id = b.office_id " +
                    "WHERE (a.org_id = " + iOrgId + ")";
            }
            else
            {
                xSql = "SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n, b.user_id as ass, c.off_id as def " +
                    "FROM Offices AS a " +
                    "INNER JOIN UsersLUT AS b ON a.id = b.office_id AND b.user_id = " + iUserId.ToString() + " " +
                    "LEFT OUTER JOIN Users AS c ON c.id = b.user_id AND c.off_id = b.office_id " +
                    "WHERE (a.org_id = " + iOrgId + ")";
            }
            var xComm = new SqlCommand(xSql, xConn) { CommandType = CommandType.Text };

            //execute it
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        Office xOff = new Office(xReader);
                        // ass is non-NULL only when a UsersLUT row joined; def is non-NULL only
                        // when the user's off_id equals this office.
                        xOff.IsAssigned = xReader["ass"] == DBNull.Value ? false : true;
                        xOff.IsDefault = xReader["def"] == DBNull.Value ? false : true;
                        xRes.Add(xOff);
                    }
                }
            }

            //just incase
            catch (Exception e)
            {
                iErr = e;
                LogDAO.Write("UserDAO.GetAssociatedOfficesForUser", "BLUE", e, EventLogEntryType.Error);
            }
            //and alllwwways, close the damn things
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
            #endregion Db

            return xRes;
        }

        public static bool ChangeOfficeAssign(int iUserId, int iOfficeId, bool iDoAssign, bool iSetAsDefault, out Exception iErr)
        {
            var xArgs = new object[] { iUserId, iOfficeId, iDoAssign, iSetAsDefault };
            return ChangeOfficeAssign(xArgs, out iErr);
        }

        /// <summary>
        /// Links or unlinks a user and an office through the UserLUTSave stored procedure,
        /// optionally marking the office as the user's default. True means the procedure ran
        /// without an exception, not that anything changed; the network path returns the web API's
        /// boolean.
        /// </summary>
        public static bool ChangeOfficeAssign(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ChangeOfficeAssign"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                var xOfficeId = Convert.ToInt32(iArgs[1]);
                var xDoAssign = (bool)iArgs[2];
                var xSetAsDefault = (bool)iArgs[3];

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object identifying the stored procedure + connection
                SqlCommand xComm = new SqlCommand("UserLUTSave", xConn) { CommandType = CommandType.StoredProcedure };
                xComm.Parameters.Add("@office_id", SqlDbType.Int);
                xComm.Parameters.Add("@user_id", SqlDbType.Int);
                xComm.Parameters.Add("@doAssign", SqlDbType.Bit);
                xComm.Parameters.Add("@setDef", SqlDbType.Bit);
                xComm.Parameters["@office_id"].Value = xOfficeId;
                xComm.Parameters["@user_id"].Value = xUserId;
                xComm.Parameters["@doAssign"].Value = xDoAssign ? 1 : 0;
                xComm.Parameters["@setDef"].Value = xSetAsDefault ? 1 : 0;
                //EXECUTE TIME
                try
                {
                    xComm.ExecuteNonQuery();
                    xRes = true;
                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.ChangeOfficeAssign", "BLUE", xErr, EventLogEntryType.Error);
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

            #endregion Db

            return xRes;
        }

        #endregion

        public static bool UpdateImagefile(int iUserId, string iImagefile, out Exception iErr)
        {
            var xArgs = new object[] { iUserId, iImagefile };
            return UpdateImagefile(xArgs, out iErr);
        }

        /// <summary>
        /// Sets a user's imageFile column, storing null as an empty string. Returns true when the
        /// update ran without an exception, even if no row has that id.
        /// </summary>
        public static bool UpdateImagefile(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UpdateImagefile"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                var xImagefile = (string)iArgs[1];

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                var xComm = new SqlCommand("UPDATE Users SET imageFile=@imageFile WHERE id=" + xUserId.ToString(), xConn) { CommandType = CommandType.Text };
                xComm.Parameters.Add("@imageFile", SqlDbType.NVarChar).Value = xImagefile ?? "";

                //EXECUTE TIME
                try
                {
                    xComm.ExecuteNonQuery();
                    xRes = true;
                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.UpdateImagefile", "BLUE", xErr, EventLogEntryType.Error);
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

            #endregion Db

            return xRes;
        }

        /// <summary>
        /// A null privilege, or one with an empty Value, returns false at once with iErr null,
        /// before any network or database work.
        /// </summary>
        public static bool UpdatePrivilege(int iUserId, UserPrivilege iPrivilege, out Exception iErr)
        {
            iErr = null;
            if (iPrivilege == null || String.IsNullOrEmpty(iPrivilege.Value))
                return false;

            var xArgs = new object[] { iUserId, iPrivilege };
            return UpdatePrivilege(xArgs, out iErr);
        }

        /// <summary>
        /// Stores a user's privilege encrypted with AppSession.SecretKey and
        /// AppSession.InitializationVector, as UserSave does. The privilege may arrive as a
        /// UserPrivilege or, from JSON, as a JObject. This overload does not repeat the typed
        /// overload's null check, so a null privilege throws on .Value outside the try. True means
        /// the UPDATE ran, whether or not a row matched.
        /// </summary>
        public static bool UpdatePrivilege(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UpdatePrivilege"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                var xPrivilege = iArgs[1] is JObject ? JsonConvert.DeserializeObject<UserPrivilege>(iArgs[1].ToString()) : (UserPrivilege)iArgs[1];

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xComm = new SqlCommand("UPDATE Users SET privilege=@privilege WHERE id=" + xUserId.ToString(), xConn) { CommandType = CommandType.Text };
                // If Encrypt returns null, an empty string is stored instead.
                xComm.Parameters.Add("@privilege", SqlDbType.NVarChar).Value = Transform.Encrypt(xPrivilege.Value, AppSession.SecretKey, AppSession.InitializationVector) ?? "";

                //EXECUTE TIME
                try
                {
                    xComm.ExecuteNonQuery();
                    xRes = true;
                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.UpdatePrivilege", "BLUE", xErr, EventLogEntryType.Error);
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

            #endregion Db

            return xRes;
        }

        public static bool UpdateUserStatus(int iUserId, UserStatusTypes iUserStatus, out Exception iErr)
        {
            var xArgs = new object[] { iUserId, iUserStatus };
            return UpdateUserStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Writes the userStatus column, which is separate from the status column UpdateStatus
        /// writes. True means the UPDATE ran without an exception.
        /// </summary>
        public static bool UpdateUserStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UpdateUserStatus"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                var xUserStatus = (UserStatusTypes)Convert.ToInt16(iArgs[1]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                // The enum goes into the SQL as its number. Example: user 7 with a UserStatusTypes
                // value of 3 runs UPDATE Users SET userStatus = 3 WHERE id = 7.
                var xComm = new SqlCommand("UPDATE Users SET userStatus = " + ((int)xUserStatus).ToString() + " WHERE id = " + xUserId.ToString(), xConn) { CommandType = CommandType.Text };

                //EXECUTE TIME
                try
                {
                    xComm.ExecuteNonQuery();
                    xRes = true;
                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.UpdateUserStatus", "BLUE", xErr, EventLogEntryType.Error);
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

            #endregion Db

            return xRes;
        }

        public static bool UpdateStatus(int iUserId, StatusType iStatus, out Exception iErr)
        {
            var xArgs = new object[] { iUserId, iStatus };
            return UpdateStatus(xArgs, out iErr);
        }

        /// <summary>
        /// Writes the status column as a number. Example: user 7 with a StatusType whose value is 0
        /// runs UPDATE Users SET status = 0 WHERE id = 7. True means the UPDATE ran without an
        /// exception.
        /// </summary>
        public static bool UpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UpdateStatus"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                StatusType status = (StatusType)Convert.ToInt16(iArgs[1]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xComm = new SqlCommand("UPDATE Users SET status = " + ((int)status).ToString() + " WHERE id = " + xUserId.ToString(), xConn) { CommandType = CommandType.Text };

                //EXECUTE TIME
                try
                {
                    xComm.ExecuteNonQuery();
                    xRes = true;
                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.UpdateStatus", "BLUE", xErr, EventLogEntryType.Error);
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

            #endregion Db

            return xRes;
        }

        public static bool UpdateCredentials(int iUserId, string iPassword, string iUsername, out Exception iErr)
        {
            // The array order is id, password, username, matching this method's parameters; the
            // object[] overload reads the password from position 1.
            var xArgs = new object[] { iUserId, iPassword, iUsername };
            return UpdateCredentials(xArgs, out iErr);
        }

        /// <summary>
        /// Replaces a user's username and password with their lowercased, encrypted forms, the
        /// forms Auth and AuthByOrg look for. Convert.ToString turns a null argument into an empty
        /// string, so a null credential is stored as the encryption of an empty string instead of
        /// throwing. True means the UPDATE ran without an exception.
        /// </summary>
        public static bool UpdateCredentials(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UpdateCredentials"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                string xPass = Transform.Encrypt(Convert.ToString(iArgs[1]).ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                string xUser = Transform.Encrypt(Convert.ToString(iArgs[2]).ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xComm = new SqlCommand("UPDATE Users SET password = @password, userName = @userName  WHERE id = " + xUserId.ToString(), xConn) { CommandType = CommandType.Text };
                xComm.Parameters.Add("@password", SqlDbType.NVarChar).Value = xPass ?? "";
                xComm.Parameters.Add("@userName", SqlDbType.NVarChar).Value = xUser ?? "";

                //EXECUTE TIME
                try
                {
                    xComm.ExecuteNonQuery();
                    xRes = true;
                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.UpdateCredentials", "BLUE", xErr, EventLogEntryType.Error);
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

            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Sets or clears the isSuper flag (1 or 0) of one user. There is no network branch, so
        /// this writes to the local database in every mode; true means the UPDATE ran without an
        /// exception.
        /// </summary>
        public static bool SetSuper(int iUserId, bool iIsSuper, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            //acquire a data}pbase connection
            var xConn = ConnectionManager.SqlConnect();

            var xComm = new SqlCommand("UPDATE Users SET isSuper = " + ((iIsSuper) ? 1 : 0).ToString() + " WHERE id = " + iUserId.ToString(), xConn) { CommandType = CommandType.Text };

            //EXECUTE TIME
            try
            {
                xComm.ExecuteNonQuery();
                xRes = true;
            }
            catch (Exception xErr)
            {
                iErr = xErr;
                LogDAO.Write("UserDAO.SetSuper", "BLUE", xErr, EventLogEntryType.Error);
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

            return xRes;
        }

        /// <summary>
        /// Argument order: zip text, LatLng, zoom level.
        /// </summary>
        public static List<User> GetByZip(string iZip, LatLng iLatLng, int iZoom, out Exception iErr)
        {
            var xArgs = new object[] { iZip, iLatLng, iZoom };
            return GetByZip(xArgs, out iErr);
        }

        /// <summary>
        /// Finds users through offices near a zip code or point. The OfficesGetByZip stored
        /// procedure receives the zip, latitude, longitude, a distance chosen from the zoom level,
        /// and the Ramz.spRamz passphrase. Each row is an office. A row with a positive user_id
        /// produces that user, fully reloaded through GetUserById, with DefOffice replaced by the
        /// office from the row; rows without a usable user id are skipped. A LatLng that arrived as
        /// a JObject after JSON is rebuilt first.
        /// </summary>
        public static List<User> GetByZip(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<User> xRes = new List<User>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetByZip"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<User>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                string xZip = (string)iArgs[0];
                LatLng xLatLng = iArgs[1] is JObject ? JsonConvert.DeserializeObject<LatLng>(iArgs[1].ToString()) : (LatLng)iArgs[1];
                int xZoom = Convert.ToInt32(iArgs[2]);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xComm = new SqlCommand("OfficesGetByZip", xConn) { CommandType = CommandType.StoredProcedure };

                // Distance table indexed by zoom and multiplied by 1000 below. Example: zoom 12
                // gives 10, sent as 10000, and zooms 0 to 8 all give 1000. A zoom below 0 or above
                // 22 throws IndexOutOfRangeException before the try, so it reaches the caller
                // instead of iErr.
                int[] xDistArr = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 4, 5, 10, 20, 40, 80, 160, 250, 750, 1500, 3500, 7500, 20000 };

                xComm.Parameters.Add("@zip", SqlDbType.NVarChar).Value = xZip;
                xComm.Parameters.Add("@lat", SqlDbType.Float).Value = xLatLng.Lat;
                xComm.Parameters.Add("@lng", SqlDbType.Float).Value = xLatLng.Lng;
                xComm.Parameters.Add("@dist", SqlDbType.Int).Value = xDistArr[xZoom] * 1000;
                xComm.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;

                SqlDataReader xReader = null;
                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            User xUsr = null;
                            int xUserId = 0;
                            // A NULL or non-numeric user_id leaves 0, which the check below skips.
                            int.TryParse(xReader["user_id"].ToString(), out xUserId);

                            // The office is built from every row, but only rows with a user id use
                            // it.
                            Office xOff = new Office(xReader);

                            if (xUserId > 0)
                            {
                                // Each hit costs another query on its own connection while this
                                // reader stays open. The user is loaded with org -1,
                                // CompactType.None and no office, and a failed load overwrites
                                // iErr without stopping the loop.
                                xUsr = GetUserById(xUserId, -1, CompactType.None, false, out iErr);
                                // DefOffice becomes the office from this row, so a user named by
                                // several rows appears once per row, each time with that row's
                                // office.
                                xUsr.DefOffice = xOff;

                                xRes.Add(xUsr);
                            }
                        }
                    }
                }

                catch (Exception e)
                {
                    iErr = e;
                    LogDAO.Write("UserDAO.GetByZip", "BLUE", e, EventLogEntryType.Error);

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
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Finds the main users behind client correspondences for a login. It reads distinct
        /// mainUser_id, mainOff_id and mainOrg_id rows whose email and password equal the given
        /// strings exactly, with no lowercasing or encryption. Each row with a positive user id
        /// yields that user, loaded without an office, with DefOffice replaced by the row's office
        /// from OfficeDAO's cache. There is no network branch.
        /// </summary>
        public static List<User> GetByCorrespondence(string iUserEmail, string iUserPassword, out Exception iErr)
        {
            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();
            //create a command object
            var xComm = new SqlCommand(
                "SELECT DISTINCT mainUser_id, mainOff_id, mainOrg_id " +
                "FROM cClientCorrespondences WHERE user_email = @user_email AND user_pass = @user_pass", xConn) { CommandType = CommandType.Text };
            xComm.Parameters.Add("@user_email", SqlDbType.NVarChar).Value = iUserEmail ?? "";
            xComm.Parameters.Add("@user_pass", SqlDbType.NVarChar).Value = iUserPassword ?? "";

            iErr = null;
            List<User> xRes = new List<User>();

            SqlDataReader xReader = null;
            //execute it
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        User xUsr = null;
                        int xUserId, xOffId;
                        int xOrgId = 0;
                        // TryParse leaves 0 for NULL or non-numeric ids. A 0 user id skips the
                        // row, while a 0 office or org id is still passed to the office lookup.
                        int.TryParse(xReader["mainUser_id"].ToString(), out xUserId);
                        int.TryParse(xReader["mainOff_id"].ToString(), out xOffId);
                        int.TryParse(xReader["mainOrg_id"].ToString(), out xOrgId);

                        if (xUserId > 0)
                        {
                            xUsr = GetUserById(xUserId, -1, CompactType.None, false, out iErr);
                            // The office comes from the row's mainOff_id and mainOrg_id, not from
                            // the user's own record.
                            xUsr.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xOffId, xOrgId, out iErr);
                            xRes.Add(xUsr);
                        }
                    }
                }
            }

            //just incase
            catch (Exception e)
            {
                iErr = e;
                LogDAO.Write("UserDAO.GetByCorrespondence", "BLUE", e, EventLogEntryType.Error);
            }
            //and alllwwways, close the damn things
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

            return xRes;
        }

        /// <summary>
        /// Returns one User for a correspondence login, or null when no row matches. If the row
        /// carries a positive user_id, the full user is loaded and given an office from OfficeDAO's
        /// cache; otherwise a User is assembled from the row itself. In both cases Email and
        /// Password are then set from the row. When several distinct rows match, each replaces the
        /// previous result, so the last row read wins.
        /// </summary>
        public static User GetForCorrespondence(string iUserEmail, string iUserPassword, out Exception iErr)
        {
            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object
            var xComm = new SqlCommand(
                "SELECT DISTINCT user_name, user_email, user_pass, user_contacts, user_website, user_address, user_id, userOrg_id, userOff_id " +
                " FROM cClientCorrespondences WHERE user_email = @user_email AND user_pass = @user_pass", xConn) { CommandType = CommandType.Text };
            // Email and password are compared exactly as given, unlike the lowercased, encrypted
            // username checks on Users.
            xComm.Parameters.Add("@user_email", SqlDbType.NVarChar).Value = iUserEmail ?? "";
            xComm.Parameters.Add("@user_pass", SqlDbType.NVarChar).Value = iUserPassword ?? "";

            iErr = null;
            User xUsr = null;

            SqlDataReader xReader = null;

            //execute it
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        // A new User is created per row; only the last one survives the loop.
                        xUsr = new User();
                        // A NULL user_id becomes -10, which sends the row to the assembled-user
                        // branch.
                        xUsr.Id = xReader["user_id"] == DBNull.Value ? -10 : Convert.ToInt32(xReader["user_id"]);
                        if (xUsr.Id > 0)
                        {
                            // The org and office ids set here sit on a temporary User that the
                            // next statement replaces. The org id is passed to GetUserById, but
                            // the office fetched afterwards uses the loaded user's own
                            // DefOffice.Id and Org.Id.
                            xUsr.Org.Id = xReader["userOrg_id"] == DBNull.Value ? -10 : Convert.ToInt32(xReader["userOrg_id"]);
                            xUsr.DefOffice.Id = xReader["userOff_id"] == DBNull.Value ? -10 : Convert.ToInt32(xReader["userOff_id"]);
                            xUsr = GetUserById(xUsr.Id, xUsr.Org.Id, CompactType.CompactWithoutChildrenHistory, false, out iErr);
                            xUsr.DefOffice = OfficeDAO.GetOfficeByIdWithDict(xUsr.DefOffice.Id, xUsr.Org.Id, out iErr);
                        }
                        else
                        {
                            // user_name holds the title number, first name and last name separated
                            // by '|'. Example: '2|First|Last' gives Title (Salutation)2, FirstName
                            // 'First', LastName 'Last'. Fewer than three parts or a non-numeric
                            // title throws, ending the read; the partly built User is returned
                            // with iErr set.
                            string[] xNames = xReader["user_name"].ToString().Split('|');
                            xUsr.Title = (Salutation)Convert.ToInt32(xNames[0]);
                            xUsr.FirstName = xNames[1];
                            xUsr.LastName = xNames[2];
                            xUsr.ContactNum = xReader["user_contacts"].ToString();
                            // The office keeps id -10 and carries only the address and website
                            // copied from the row.
                            xUsr.DefOffice.Id = -10;
                            xUsr.DefOffice.AddressDB = xReader["user_address"].ToString();
                            xUsr.DefOffice.WebUrl = xReader["user_website"].ToString();

                        }
                        // These values overwrite whatever the loaded user had, so the returned
                        // Email and Password are the correspondence ones, not the user's own.
                        xUsr.Email = xReader["user_email"].ToString();
                        xUsr.Password = xReader["user_pass"].ToString();
                    }
                }
            }
            //just incase
            catch (Exception e)
            {
                iErr = e;
                LogDAO.Write("UserDAO.GetForCorrespondence", "BLUE", e, EventLogEntryType.Error);
            }
            //and alllwwways, close the damn things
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

            return xUsr;
        }

        /// <summary>
        /// Turns an XML reply into history items, one per child node of the root element. Malformed
        /// XML throws from LoadXml, and this method does not catch it.
        /// </summary>
        private static List<HistoryItem> ParseUserHistoryGet(string iXmlStr)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(iXmlStr);

            XmlNodeList xNodeList = xDoc.DocumentElement.ChildNodes;

            List<HistoryItem> xRes = new List<HistoryItem>();
            foreach (XmlNode xXmlNode in xNodeList)
            {
                xRes.Add(new HistoryItem(xXmlNode));
            }
            return xRes;
        }

        public static List<HistoryItem> UserHistoryGet(int iUserId, int iOrgId, int iLanguageId, DateTime iFrom, DateTime iTo, string iFilter, out Exception iErr)
        {
            // -1 leaves iFrom as given.
            return UserHistoryGet(iUserId, iOrgId, iLanguageId, iFrom, iTo, iFilter, -1, out iErr);
        }

        /// <summary>
        /// Returns a user's activity history between two dates, optionally limited to the last
        /// iFromMinAgo minutes, with each item's related object loaded. A network client sends an
        /// XML request over VSocketRef2 and parses the reply. The database path takes the raw items
        /// from UserHistoryGetQuick and then fills, item by item, the client name, the office name,
        /// a RefPrimaryObject chosen by the action type, the status taken from that object and, for
        /// revisions or notes, the last revision.
        /// </summary>
        public static List<HistoryItem> UserHistoryGet(int iUserId, int iOrgId, int iLanguageId, DateTime iFrom, DateTime iTo, string iFilter, int iFromMinAgo, out Exception iErr)
        {
            iErr = null;
            List<HistoryItem> xRes = null;
            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Example: user 7, org 3, language 1, iFromMinAgo -1 and filter 'a<b' give
                // o='7,3,1,<from ticks>,<to ticks>,-1' and <f>a&lt;b</f>; HtmlEncode keeps the
                // filter from breaking the XML.
                var xReq =
                   "<r C='x.uhg' o='" + iUserId.ToString() + "," + iOrgId.ToString() + "," + iLanguageId.ToString() + "," + iFrom.Ticks.ToString() + "," + iTo.Ticks.ToString() + "," + iFromMinAgo.ToString() + "'><f>" + HttpUtility.HtmlEncode(iFilter) + "</f></r>";
                System.Net.Sockets.SocketException xSockErr = null;
                // History requests go through VSocketRef2, while the other socket requests in this
                // class use VSocketRef.
                string xRes2 = VSocket.VSocketRef2.SocketSend(xReq.ToString(), ref iErr, ref xSockErr);
                // On error xRes stays null, unlike most methods here, which return an empty list.
                if (xSockErr == null && iErr == null)
                    xRes = ParseUserHistoryGet(xRes2);
            }
            #endregion Network

            #region Db

            else
            {
                // A positive iFromMinAgo replaces iFrom. Example: 30 at 14:00 sets iFrom to 13:30
                // whatever was passed; iTo is still capped at the present inside
                // UserHistoryGetQuick.
                if (iFromMinAgo > 0)
                    iFrom = DateTime.Now.AddMinutes(-iFromMinAgo);
                // If this call fails and returns no items, its error is what the caller gets; when
                // there are items, the per-item lookups below reassign iErr.
                xRes = UserHistoryGetQuick(iUserId, iFrom, iTo, iFilter, out iErr);

                var xCurDateMMddyy = DateTime.Now.ToString("MMddyy");

                // Each item costs one lookup for the client name, another for the office name when
                // Off.Id is above -1, usually one for the referenced object, and sometimes one for
                // a revision. The query count therefore grows several times faster than the item
                // count.
                foreach (HistoryItem xHIt in xRes)
                {
                    xHIt.ClientName = ClientDAO.GetClientNameById(xHIt.ClientId, out iErr);

                    if (xHIt.Off.Id > -1)
                        xHIt.Off.Name = OfficeDAO.GetOfficeNameById(xHIt.Off.Id, out iErr);

                    // Maps each action type to the DAO that loads its referenced object, using the
                    // RefPrimaryObject.Id read from the history row. Types listed with no call
                    // keep the RefPrimaryObject the item already had, and types not listed get an
                    // empty ClassBase. A new ActionTypes value whose object should be loaded must
                    // be added here.
                    switch (xHIt.Type)
                    {
                        case ActionTypes.LayoutScene:
                        case ActionTypes.LayoutOpenScene:
                            xHIt.RefPrimaryObject = ChairSide.PPresentationDAO.GetByPresId(xHIt.RefPrimaryObject.Id, iOrgId, iLanguageId, false, false, out iErr);
                            break;
                        case ActionTypes.LayoutOpenSeries:
                            xHIt.RefPrimaryObject = ChairSide.PSeriesDAO.Get(xHIt.RefPrimaryObject.Id, iOrgId, iLanguageId, out iErr);
                            break;
                        case ActionTypes.LayoutOpenLayout:  //deprecated but used in history data
                            xHIt.RefPrimaryObject = ChairSide.PSceneDAO.GetById(xHIt.RefPrimaryObject.Id, iLanguageId, false, out iErr);
                            break;
                        case ActionTypes.ClientCreated:
                        case ActionTypes.ClientUpdated:
                        case ActionTypes.ClientApplyCorrespondence:
                        case ActionTypes.TreatmentPlanningMailSent:
                            xHIt.RefPrimaryObject = ClientDAO.GetClient(xHIt.RefPrimaryObject.Id, iOrgId, false, false, false, false, -1, out iErr);
                            break;
                        case ActionTypes.ClientAlertCreated:
                        case ActionTypes.ClientAlertUpdated:
                            xHIt.RefPrimaryObject = ClientDAO.GetAlertById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ClientContactCreated:
                        case ActionTypes.ClientContactUpdated:
                            xHIt.RefPrimaryObject = ClientDAO.GetContactById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ClientLocationCreated:
                        case ActionTypes.ClientLocationUpdated:
                            xHIt.RefPrimaryObject = ClientDAO.GetLocationById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ClientNoteCreated:
                        case ActionTypes.ClientNoteUpdated:
                        case ActionTypes.NoteToothProcedurePrintCode:
                        case ActionTypes.NoteToothProcedureDeleteCode:
                        case ActionTypes.NoteSeatDelete:
                        case ActionTypes.NoteSeatPrint:
                        case ActionTypes.NoteToothBreakdownDelete:
                        case ActionTypes.NoteToothBreakdownPrint:
                        case ActionTypes.ConnectItemDeleted:
                        case ActionTypes.ConnectItemChanged:
                            xHIt.RefPrimaryObject = ClientDAO.GetNoteById(xHIt.RefPrimaryObject.Id, iOrgId, 2, out iErr);
                            break;
                        case ActionTypes.ClientClosedPresentation:
                        case ActionTypes.ClientPrintPresentation:
                        case ActionTypes.ImageDeleted:
                        case ActionTypes.ImagePrinted:
                        case ActionTypes.ImageAddedToBriefcase:
                        case ActionTypes.SeriesRemovedFromBriefcase:
                        case ActionTypes.PresentationRemovedFromBriefcase:
                        case ActionTypes.ClientPrintSeries:
                            xHIt.RefPrimaryObject = ClientImageDAO.ClientImageGetById(xHIt.RefPrimaryObject.Id, iOrgId, false, out iErr);
                            break;
                        case ActionTypes.ClientOpenLayout:
                        case ActionTypes.ClientClosedLayout:
                        case ActionTypes.ClientPrintedLayout:
                            xHIt.RefPrimaryObject = LayoutDAO.LayoutGetById(xHIt.RefPrimaryObject.Id, iOrgId, 2, false, false, out iErr);
                            break;
                        case ActionTypes.FormCreated:
                        case ActionTypes.FormUpdated:
                        case ActionTypes.ImageTaggedWithForm:
                        case ActionTypes.FormDeleted:
                        case ActionTypes.FormPrinted:
                        case ActionTypes.FormAddedToBriefcase:
                            xHIt.RefPrimaryObject = FormDAO.CompletedFormGetById(xHIt.RefPrimaryObject.Id, iOrgId, false, out iErr);
                            break;
                        case ActionTypes.OfficeCreated:
                        case ActionTypes.OfficeUpdated:
                        case ActionTypes.OfficeDeleted:
                        case ActionTypes.OfficeRestored:
                            xHIt.RefPrimaryObject = OfficeDAO.GetOfficeByIdWithDict(xHIt.RefPrimaryObject.Id, iOrgId, out iErr);
                            break;
                        case ActionTypes.ClientOpenSeries:
                        case ActionTypes.ClientOpenPresentation:
                            xHIt.RefPrimaryObject = AnestheticsDAO.AnestheticsGetById(xHIt.RefPrimaryObject.Id, iOrgId, out iErr);
                            break;
                        case ActionTypes.FillingDeleted:
                        case ActionTypes.FillingPrinted:
                            xHIt.RefPrimaryObject = FillingDAO.FillingGetById(xHIt.RefPrimaryObject.Id, iOrgId, out iErr);
                            break;
                        case ActionTypes.UserNotificationSent:
                        case ActionTypes.PatientNotificationSent:
                        case ActionTypes.PatientReported:
                            xHIt.RefPrimaryObject = ClientDAO.ClientSessionGetById(xHIt.RefPrimaryObject.Id, iOrgId, false, "", out iErr);
                            break;
                        case ActionTypes.TreatmentPlanningMailResendEmail:
                        case ActionTypes.TreatmentPlanningMailResendSms:
                            xHIt.RefPrimaryObject = MailDAO.EmailTransactionGetById(xHIt.RefPrimaryObject.Id, iOrgId, out iErr);
                            break;
                        case ActionTypes.ClientVitalsCreated:
                        case ActionTypes.ClientVitalsUpdated:
                        case ActionTypes.ClientVitalsDeleted:
                        case ActionTypes.ClientAddictionUpdated:
                        case ActionTypes.ClientDiagnosisCreated:
                        case ActionTypes.ClientDiagnosisUpdated:
                        case ActionTypes.ClientDiagnosisDeleted:
                        case ActionTypes.ClientAddictionTypesUpdated:
                        case ActionTypes.ClientBodyRecordsPrinted:
                        case ActionTypes.ClientBodyRecordsEmailed:
                            xHIt.RefPrimaryObject = ClientDAO.ClientBodyRecordGetById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ClientCallEmailSent:
                        case ActionTypes.ClientCallEmailResent:
                            xHIt.RefPrimaryObject = ClientDAO.ClientCallTransactionGetById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ClientSignitureRequestCreated:
                        case ActionTypes.ClientSignitureRequestResent:
                        case ActionTypes.ClientSignitureCreated:
                        case ActionTypes.ClientSignitureViewedByClient:
                            xHIt.RefPrimaryObject = ClientDAO.ClientSignitureGetById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        // A deleted meds record is not reloaded; the item keeps the object it
                        // already had.
                        case ActionTypes.ClientMedsDeleted:
                            break;
                        case ActionTypes.ClientMedsUpdatedStatus:
                            xHIt.RefPrimaryObject = ClientMedsDAO.GetById(xHIt.RefPrimaryObject.Id, -1, false, out iErr);
                            break;
                        case ActionTypes.ClientMedsCreatedMed:
                            xHIt.RefPrimaryObject = ClientMedsDAO.ItemGetById(xHIt.RefPrimaryObject.Id, false, out iErr);
                            break;
                        case ActionTypes.ClientMedsItemCreated:
                        case ActionTypes.ClientMedsItemUpdated:
                        case ActionTypes.ClientMedsItemDeleted:
                            xHIt.RefPrimaryObject = ClientMedsDAO.ItemHistGetById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ServiceBillUpdated:
                        case ActionTypes.ServiceBillItemPosted:
                            xHIt.RefPrimaryObject = ServiceBillDAO.GetBillById(xHIt.RefPrimaryObject.Id, iOrgId, true, out iErr);
                            break;
                        case ActionTypes.EventAppointmentCreated:
                            xHIt.RefPrimaryObject = ScheduleDAO.NextAppointmentGetById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.EventNoteCreated:
                            xHIt.RefPrimaryObject = ScheduleDAO.AppointmentGetById(xHIt.RefPrimaryObject.Id, -1, out iErr);
                            break;
                        case ActionTypes.PeopleLinkedWithClient:
                        case ActionTypes.PeopleUnlinkedWithClient:
                            xHIt.RefPrimaryObject = PeopleLinkDAO.GetLinksById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ClientRecordTreatmentPlanOnImage:
                        case ActionTypes.ClientRecordTreatmentProcOnImage:
                        case ActionTypes.ImageRxViewed:
                        case ActionTypes.ImageRxLayoutPrinted:
                        case ActionTypes.ImageToothChartViewed:
                            xHIt.RefPrimaryObject = TreatmentPlanDAO.TreatmentPlanningGetById(xHIt.RefPrimaryObject.Id, iOrgId, out iErr);
                            break;
                        case ActionTypes.ImageTagged:
                            xHIt.RefPrimaryObject = ClientImageDAO.ClientImageGetById(xHIt.RefPrimaryObject.Id, iOrgId, false, out iErr);
                            break;
                        case ActionTypes.ClaimTransactionUpdated:
                            xHIt.RefPrimaryObject = InsuranceDAO.ClaimTransactionGetById(xHIt.RefPrimaryObject.Id, out iErr);
                            break;
                        case ActionTypes.ServiceBillByInsuranceCreated:
                        case ActionTypes.ServiceBillInsuranceCreated:
                            xHIt.RefPrimaryObject = ServiceBillDAO.GetBillById(xHIt.RefPrimaryObject.Id, iOrgId, true, out iErr);
                            break;
                        case ActionTypes.ServicePaymentByStatementDelete:
                        case ActionTypes.ServicePaymentByInsuranceDelete:
                            xHIt.RefPrimaryObject = ServiceBillDAO.PaymentGetById(xHIt.RefPrimaryObject.Id, iOrgId, StatusType.Active, ((short)-1).ToString(), out iErr);
                            break;
                        case ActionTypes.ConnectItemCreated:
                            xHIt.RefPrimaryObject = ConnectDAO.ConnectItemGetById(xHIt.RefPrimaryObject.Id, iOrgId, iLanguageId, true, out iErr);
                            break;
                        case ActionTypes.ClientClosedSeries:
                            // Not Required
                            break;
                        case ActionTypes.ApplicationClosed:
                            // Not Required
                            break;
                        case ActionTypes.WebAppRated:
                            break;
                        case ActionTypes.Anesthetics:
                            // Not Required
                            break;

                        // Unlisted types get a blank ClassBase, so the Status read below has an
                        // object to read from.
                        default:
                            xHIt.RefPrimaryObject = new ClassBase();
                            break;
                    }

                    // Any lookup error for this item is replaced by a bare new Exception with no
                    // message or inner exception. The next item's calls reassign iErr, so the
                    // value the caller sees reflects the last item processed.
                    if (iErr != null)
                        iErr = new Exception();
                    // The item's status mirrors the referenced object's status; for types that
                    // keep their existing object, that object's status is used.
                    xHIt.Status = xHIt.RefPrimaryObject.Status;

                    // The last revision is fetched when the object's status is Revision, or when
                    // the object is a Note whatever its status.
                    if (xHIt.Status == StatusType.Revision || xHIt.RefPrimaryObject is Note)
                    {
                        xHIt.Rev = ClientDAO.HistoryRevGetLast(xHIt.Id, out iErr);
                    }
                }
            }
            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Runs the UserHistoryGet stored procedure for one user and date range and builds a
        /// HistoryItem from each row, with no related objects loaded. There is no network branch;
        /// UserHistoryGet calls this only in its database path.
        /// </summary>
        private static List<HistoryItem> UserHistoryGetQuick(int iUserId, DateTime iFrom, DateTime iTo, string iFilter, out Exception iErr)
        {
            //acquire a data}pbase connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object identifying the stored procedure + connection
            var xComm = new SqlCommand("UserHistoryGet", xConn) { CommandType = CommandType.StoredProcedure };

            List<HistoryItem> xRes = new List<HistoryItem>();
            SqlDataReader xReader = null;

            iErr = null;

            //truncate time 
            DateTime xBot = new DateTime(1900, 1, 1);
            // SqlDbType.DateTime cannot hold dates before 1753, so an unset iFrom such as
            // DateTime.MinValue would fail; clamping it to 1 January 1900 keeps the parameter in
            // range. Capping iTo at the present likewise lets a DateTime.MaxValue end through,
            // which is also outside that type's range.
            if (iFrom < xBot)
            {
                iFrom = xBot;
            }
            if (iTo > DateTime.Now)
            {
                iTo = DateTime.Now;
            }

            //add the proper input paramters so the sproc can actually use its where clause
            xComm.Parameters.Add("@user_id", SqlDbType.Int).Value = iUserId;
            xComm.Parameters.Add("@from", SqlDbType.DateTime).Value = iFrom;
            xComm.Parameters.Add("@to", SqlDbType.DateTime).Value = iTo;
            xComm.Parameters.Add("@filter", SqlDbType.NVarChar).Value = iFilter;

            //and exute the query
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        HistoryItem xHis = new HistoryItem(xReader);

                        xRes.Add(xHis);
                    }
                }

            }
            catch (Exception xErr)
            {
                iErr = xErr;
                LogDAO.Write("UserDAO.UserHistoryGetQuick", "BLUE", xErr, EventLogEntryType.Error);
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

            //and return the Client we created
            return xRes;
        }

        public static List<DateTime> UserHistoryGetDates(int iUserId, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            // Dates travel as Ticks, as in PunchClockSearch.
            var xArgs = new object[] { iUserId, iFrom.Ticks, iTo.Ticks };
            return UserHistoryGetDates(xArgs, out iErr);
        }

        /// <summary>
        /// Returns the dates on which a user has history between two dates: one DateTime per row of
        /// the UserHistoryGetDates stored procedure's hist_date column. The start is clamped to 1
        /// January 1900 as in UserHistoryGetQuick, but the end is passed as given.
        /// </summary>
        public static List<DateTime> UserHistoryGetDates(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<DateTime> xRes = new List<DateTime>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UserHistoryGetDates"), xStrArgs, MethodType.Post, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<List<DateTime>>(xStrArgs);
            }
            #endregion Network

            #region Db

            else
            {
                var xUserId = Convert.ToInt32(iArgs[0]);
                var xFrom = new DateTime(Convert.ToInt64(iArgs[1]));
                var xTo = new DateTime(Convert.ToInt64(iArgs[2]));
                if (xFrom < new DateTime(1900, 1, 1))
                    xFrom = new DateTime(1900, 1, 1);

                //acquire a database connection
                var xConn = ConnectionManager.SqlConnect();

                var xComm = new SqlCommand("UserHistoryGetDates", xConn) { CommandType = CommandType.StoredProcedure };

                SqlDataReader xReader = null;

                //add the proper input paramters so the sproc can actually use its where clause
                xComm.Parameters.Add("@user_id", SqlDbType.Int).Value = xUserId;
                xComm.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = xFrom;
                xComm.Parameters.Add("@tto", SqlDbType.DateTime).Value = xTo;

                try
                {
                    xReader = xComm.ExecuteReader();
                    if (xReader.HasRows)
                    {
                        while (xReader.Read())
                        {
                            // Convert.ToDateTime throws on a NULL hist_date, ending the loop with
                            // the dates read so far and iErr set.
                            xRes.Add(Convert.ToDateTime(xReader["hist_date"]));
                        }
                    }

                }
                catch (Exception xErr)
                {
                    iErr = xErr;
                    LogDAO.Write("UserDAO.UserHistoryGetDates", "BLUE", xErr, EventLogEntryType.Error);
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
            #endregion Db

            return xRes;
        }
        
        /// <summary>
        /// Searches the Doctors table for names containing the filter, optionally limited to rows
        /// whose tCert1 equals the doctor type; -1 turns that limit off. The database path connects
        /// with FilePaths.XtraDBFile, a different database from the other queries here. A network
        /// client sends an XML request over VSocket with the filter HTML-encoded and builds a
        /// Provider from each child node of the reply. Errors go to iErr without logging.
        /// </summary>
        public static List<Provider> ProviderSearchThru(string iFilter, DoctorTypes iDoctorType, out Exception iErr)
        {
            iErr = null;
            List<Provider> xRes = new List<Provider>();

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Example: a doctor type with value 2 and filter 'ab' give <r C='pr.st'
                // o='2'><i>ab</i></r>.
                string xReq =
                    "<r C='pr.st' o='" +
                        ((short)iDoctorType).ToString() +
                        "'><i>" + HttpUtility.HtmlEncode(iFilter) + "</i></r>";
                System.Net.Sockets.SocketException xSockErr = null;
                string xStrRes = VSocket.VSocketRef.SocketSend(xReq, ref iErr, ref xSockErr);
                xReq = null;
                if (xSockErr == null && iErr == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(xStrRes);
                    foreach (XmlNode xCnd in xDoc.DocumentElement.ChildNodes)
                    {
                        xRes.Add(new Provider(xCnd, XmlStringTypes.Message));
                    }
                }
                // Network results return here, so the database code below, which is not in an
                // else, runs only in local or server mode.
                return xRes;
            }
            #endregion Network

            #region Db

            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect(FilePaths.XtraDBFile);

            //create a command object
            var xComm = new SqlCommand("SELECT * FROM Doctors WHERE (fullname LIKE '%' + @filter + '%') " +
                " AND (-1 = " + ((short)iDoctorType) + " OR tCert1 = " + ((short)iDoctorType) + ") " +
                " ORDER BY id ASC", xConn) { CommandType = CommandType.Text };
            // A null filter becomes an empty string, so '%' + '' + '%' matches every non-NULL
            // fullname.
            xComm.Parameters.Add("@filter", SqlDbType.NVarChar).Value = iFilter ?? "";

            SqlDataReader xReader = null;
            //execute it
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        Provider x = new Provider(xReader);
                        xRes.Add(x);
                    }
                }
            }

            //just incase
            catch (Exception e) { iErr = e; }
            //and alllwwways, close the damn things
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
            #endregion Db

            return xRes;
        }

        #endregion

        #region Check user availability
        /// <summary>
        /// A null or empty username returns false at once, so it is reported as not unique.
        /// </summary>
        public static bool IsUserUnique(string userName, int orgId, out Exception iErr)
        {
            iErr = null;

            if (String.IsNullOrEmpty(userName))
                return false;

            object[] xArgs = { userName,orgId };
            return IsUserUnique(xArgs, out iErr);
        }

        /// <summary>
        /// Reports whether no user already has the given username, comparing the lowercased,
        /// encrypted form that UserSave stores. A positive org id checks only that org, and -1
        /// checks every org. Any other org id, such as 0, leaves the command text empty;
        /// ExecuteReader then throws InvalidOperationException, which is caught, giving false with
        /// iErr set. Example: 'Admin' becomes 'admin' before encryption, so an existing 'admin'
        /// makes the count 1 and the result false.
        /// </summary>
        public static bool IsUserUnique(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool xRes = false;

            #region Network

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var xStrArgs = JsonConvert.SerializeObject(iArgs);
                xStrArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("IsUserUnique"), xStrArgs, MethodType.Get, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(xStrArgs))
                    xRes = JsonConvert.DeserializeObject<bool>(xStrArgs);
            }

            #endregion Network

            #region Db
            else
            {
                string userName = (string)iArgs[0];
                int orgId = Convert.ToInt32(iArgs[1]);

                //acquire a database connection
                string checkUserName = Transform.Encrypt(userName.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);
                string sCommand = "";

                var xConn = ConnectionManager.SqlConnect();

                //create a command object
                if (orgId > 0)
                {
                    sCommand = "SELECT COUNT(id) AS cnt FROM Users WHERE userName = @userName AND org_id = " + orgId.ToString();
                }
                if (orgId == -1)
                {
                    sCommand = "SELECT COUNT(id) AS cnt FROM Users WHERE userName = @userName";
                }
                SqlCommand xComm = new SqlCommand(sCommand, xConn) { CommandType = CommandType.Text };
                xComm.Parameters.Add("@userName", SqlDbType.NVarChar).Value = checkUserName ?? "";

                try
                {
                    // COUNT without GROUP BY returns exactly one row, so a single Read is enough;
                    // the result is true only when that count is 0.
                    SqlDataReader xReader = xComm.ExecuteReader();
                    xReader.Read();

                    int xCnt = (xReader["cnt"] == DBNull.Value ? 0 : Convert.ToInt32(xReader["cnt"]));
                    if (xCnt == 0)
                        xRes = true;
                }
                catch (Exception e)
                {
                    iErr = e;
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

            #endregion Db

            return xRes;
        }

        /// <summary>
        /// Returns whole User rows, not just emails. It lists every user whose lowercased,
        /// encrypted username matches, across all organisations whose web_access is not empty and
        /// passes the LEFT(...) checks in the WHERE clause. A null or empty username returns an
        /// empty list without a query. There is no network branch, and errors are not logged.
        /// </summary>
        public static List<User> GetUserEmailByUsername(string userName, out Exception iErr)
        {
            iErr = null;

            List<User> xRes = new List<User>();

            if (String.IsNullOrEmpty(userName))
                return xRes;

            string checkUserName = Transform.Encrypt(userName.ToLower(), Ramz.dnaRamz, Ramz.rnaRamz);

            var xConn = ConnectionManager.SqlConnect();

            var xCommString = "SELECT a.* FROM Users AS a " +
             "INNER JOIN Organizations AS b ON a.org_id = b.id " +
             "WHERE b.web_access <> '' AND (LEFT(b.web_access, 1) > 0 OR LEFT(b.web_access, 2) = -1) AND " +
             "a.userName = @userName";


            SqlCommand xComm = new SqlCommand(xCommString, xConn) { CommandType = CommandType.Text };
            xComm.Parameters.Add("@userName", SqlDbType.NVarChar).Value = checkUserName ?? "";

            SqlDataReader xReader = null;
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    while (xReader.Read())
                    {
                        User xUser = new User(xReader);
                        xRes.Add(xUser);
                    }
                }
            }
            catch (Exception e)
            {
                iErr = e;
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

            return xRes;
        }
        #endregion

        #region School functions
        /// <summary>
        /// -1 as the org id means no org condition.
        /// </summary>
        public static Student StudentGetById(int iStudentId, out Exception iErr)
        {
            var xArgs = new object[] { iStudentId, -1 };
            return StudentGetById(xArgs, out iErr);
        }

        /// <summary>
        /// Loads a student: the Users row joined with its sStudents row by user id, restricted to
        /// an org when the org id is above -1. A user without an sStudents row is not found, and an
        /// unknown id returns an empty Student with iErr null. There is no network branch.
        /// </summary>
        public static Student StudentGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Student xRes = new Student();

            var iStudentId = Convert.ToInt32(iArgs[0]);
            var xOrgId = Convert.ToInt32(iArgs[1]);

            //acquire a database connection
            var xConn = ConnectionManager.SqlConnect();

            //create a command object
            //parameters will be appended as part of the command text
            var xComm = new SqlCommand(
                "SELECT a.*, b.* FROM Users AS a INNER JOIN sStudents AS b ON a.id = b.user_id " +
                " WHERE a.id = " + iStudentId.ToString() + (xOrgId > -1 ? " AND a.org_id = " + xOrgId.ToString() : ""), xConn) { CommandType = CommandType.Text };

            SqlDataReader xReader = null;
            try
            {
                xReader = xComm.ExecuteReader();
                if (xReader.HasRows)
                {
                    //a record has been found. XReader will automatically open with the cursor at the first position (which is where we want to be)
                    xReader.Read();

                    //using the reader (which has all the fields in a record), it will populate one of our constructors here
                    xRes = new Student(xReader);
                }
            }
            catch (Exception e)
            {
                iErr = e;
                LogDAO.Write("UserDAO.GetStudentById", "BLUE", e, EventLogEntryType.Error);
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

            return xRes;
        }
        #endregion
    }
}
