/*
 * Reads and writes offices and the records that belong to them (office rooms or objects, chairs,
 * social media text, rating links and time zones) in SQL Server. Many methods first check
 * AppSettings.IsNetwork && !AppSettings.IsServer: a networked client then forwards the call to the
 * server, either as JSON over GenericWebApi or as an XML message over VSocketRef, and returns
 * whatever comes back. Otherwise the method runs SQL on a connection from
 * ConnectionManager.SqlConnect and closes it in a finally block. Failures are reported through an
 * out Exception, and the method returns an empty or default result rather than throwing. A static,
 * lock-guarded dictionary caches offices by id; GetOfficeByIdWithDict fills it, and OfficeSave and
 * ClearServerOfficeCache remove entries from it. Office names are stored encrypted and are
 * decrypted inside SQL with DecryptByPassPhrase, using Ramz.spRamz as the passphrase.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using BLUE.Global.Abstract;
using System.Net.Sockets;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.DAO;
using AppProperties = BLUE.Abstract.AppProperties;
using OrgProperties = BLUE.Abstract.OrgProperties;
using Ramz = BLUE.Global.Abstract.Ramz;
using ConnectionManager = BLUE.Global.DAO.ConnectionManager;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Static-only data access class; the only instance state is OfficesDictValue, used as the
    /// value type of the shared cache.
    /// </summary>
    public class OfficeDAO
    {
        /// <summary>
        /// Cache entry pairing a fetched office with the moment it was stored, so
        /// GetOfficeByIdWithDict can decide whether it is still fresh.
        /// </summary>
        public class OfficesDictValue
        {
            public Office Office = null;
            /// <summary>
            /// MinValue means the entry is already stale for any positive refresh window.
            /// </summary>
            public DateTime RefreshTime = DateTime.MinValue;
        }

/// <summary>
/// Guards every read and write of OfficesDict, including the dictionary replacement in
/// ClearServerOfficeCache.
/// </summary>
private static readonly object padlock = new object();
/// <summary>
/// Process-wide office cache keyed by office id; it is not thread-safe alone, so it is touched only
/// inside lock (padlock).
/// </summary>
private static Dictionary<int, OfficesDictValue> OfficesDict = new Dictionary<int, OfficesDictValue>();

       #region Office
        /// <summary>
        /// Wraps the office in an object array so the same body serves both direct calls and calls
        /// that arrive from the web API with JSON arguments.
        /// </summary>
        public static Office OfficeSave(Office iOffice, out Exception iErr)
        {
            return OfficeSave(new object[] { iOffice }, out iErr);
        }

        /// <summary>
        /// Upserts an office through a stored procedure, writes its coordinates when they are set,
        /// then evicts the office from the cache. It returns the office with its id as reported by
        /// the database.
        /// </summary>
        public static Office OfficeSave(object[] iArgs, out Exception iErr)
        {
            iErr                = null;
            Office ioOffice     = new Office();

            // Networked clients never touch SQL here; the server runs this same method and its
            // JSON result is deserialized back into an Office.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string Args     = JsonConvert.SerializeObject(iArgs);
                // GetCaller builds the route from this method's own name, so renaming the method
                // changes which server endpoint is called.
                Args            = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Insert, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                {
                    ioOffice = JsonConvert.DeserializeObject<Office>(Args);
                }
                // If the request failed or returned blank text, the caller gets the empty Office
                // created above, and iErr carries the error.
                return ioOffice;
            }

            // When the call came in through the web API, the argument is a JObject, so it is
            // turned back into an Office; a direct call passes the Office itself and is cast.
            ioOffice            = iArgs[0] is Newtonsoft.Json.Linq.JObject ? JsonConvert.DeserializeObject<Office>(iArgs[0].ToString()) : (Office)iArgs[0];
            SqlConnection con   = ConnectionManager.SqlConnect();
            SqlCommand cmd      = new SqlCommand("OfficeSave_210416", con);
			cmd.CommandType     = CommandType.StoredProcedure;
			cmd.Parameters.Add("@org_id",       SqlDbType.Int);
            cmd.Parameters.Add("@name",         SqlDbType.NVarChar);
            cmd.Parameters.Add("@address",      SqlDbType.NVarChar);
            cmd.Parameters.Add("@email",        SqlDbType.NVarChar);
            cmd.Parameters.Add("@contact",      SqlDbType.NVarChar);
            cmd.Parameters.Add("@fax",          SqlDbType.NVarChar);
            cmd.Parameters.Add("@other",        SqlDbType.NVarChar);
            cmd.Parameters.Add("@weburl",       SqlDbType.NVarChar);
            cmd.Parameters.Add("@logo",         SqlDbType.NVarChar);
            cmd.Parameters.Add("@ramz",         SqlDbType.NVarChar);
            cmd.Parameters.Add("@dao_id",       SqlDbType.NVarChar);     
            cmd.Parameters.Add("@invoice_no",   SqlDbType.Int);
			cmd.Parameters["@org_id"].Value     = ioOffice.OrgId;
            cmd.Parameters["@name"].Value       = ioOffice.Name;
            cmd.Parameters["@address"].Value    = ioOffice.AddressDB;
            cmd.Parameters["@email"].Value      = ioOffice.Email;
            cmd.Parameters["@contact"].Value    = ioOffice.PhoneNum;
            cmd.Parameters["@fax"].Value        = ioOffice.FaxNum;
            cmd.Parameters["@other"].Value      = ioOffice.OtherNum;
            cmd.Parameters["@weburl"].Value     = ioOffice.WebUrl;
            cmd.Parameters["@logo"].Value       = ioOffice.Logo;
            // The same passphrase value that the read queries pass to DecryptByPassPhrase is
            // handed to the procedure.
            cmd.Parameters["@ramz"].Value       = Ramz.spRamz;
            cmd.Parameters["@dao_id"].Value     = ioOffice.DAO_Id;
            cmd.Parameters["@invoice_no"].Value = ioOffice.FirstInvNo;
            cmd.Parameters.Add("@us_ext",       SqlDbType.VarChar).Value = ioOffice.US_Extra;
            cmd.Parameters.Add("@id",           SqlDbType.Int);
            // InputOutput lets the procedure take the current id and write back the id of the row
            // it saved, which is read into ioOffice.Id after execution.
            cmd.Parameters["@id"].Direction     = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value         = ioOffice.Id;
            try
            {
                cmd.ExecuteNonQuery();
                // This runs only if ExecuteNonQuery succeeded; on an exception, Id keeps the value
                // the caller passed in.
                ioOffice.Id     = Convert.ToInt32(cmd.Parameters["@id"].Value);
                if (ioOffice.OfficeLatLng != null)
                {
                    // A point at exactly 0,0 is treated as "no location" and is not written, so an
                    // office cannot be stored at that coordinate through this path.
                    if(ioOffice.OfficeLatLng.Lat != 0 || ioOffice.OfficeLatLng.Lng != 0)
                    {
                        // This call resets iErr, so a failed coordinate update is reported even
                        // though the office row itself was saved.
                        OfficeUpdateLatLng(ioOffice.Id, ioOffice.OfficeLatLng,out iErr);
                    }

                }
            }
            catch (Exception ex)
            {
                iErr    = ex;
            }
            finally
            {
				if (cmd != null)
				{
					cmd.Dispose();
				}
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            // Eviction runs after the finally block on both success and failure, so the next
            // GetOfficeByIdWithDict reloads the office from the database. Networked clients
            // returned earlier and never reach this.
            lock (padlock)
            {
                // Ids of 0 or below are skipped; for example, a failed insert that kept Id 0 does
                // not touch the cache.
                if (ioOffice.Id>0 && OfficesDict.ContainsKey(ioOffice.Id))
                {
                    OfficesDict.Remove(ioOffice.Id);
                }
            }
            return ioOffice;    
        }

        /// <summary>
        /// Returns just the decrypted name of one office, or an empty string when there is no such
        /// row or an error occurs.
        /// </summary>
        public static string GetOfficeNameById(int iOfficeId, out Exception err)
        {
            err = null;
            string ret = "";

            //***** Via Socket
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                // On a networked client, the name comes back as the raw socket reply text. It is
                // used only when both the socket error and the general error are null.
                string x = VSocketString.GetXml.OfficeGetNameById(iOfficeId);
                x = VSocketRef.SocketSend(x, ref err, ref soe);
                if (soe == null && err == null)
                {
                    ret = x;
                }
                return ret;
            }

            //***** Via DB
            SqlConnection con   = ConnectionManager.SqlConnect();
            // The name column is decrypted in the query and converted to NVARCHAR(200), so longer
            // decrypted values are cut to 200 characters.
            SqlCommand cmd      = new SqlCommand("SELECT CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', name)) AS name FROM Offices WHERE id = " + iOfficeId, con);
            cmd.CommandType     = CommandType.Text;
            SqlDataReader rdr   = null;
            try
            {
                rdr             = cmd.ExecuteReader();
                // Read is called before HasRows is tested; with no matching row, Read returns
                // false and ret stays empty.
                rdr.Read();
                if (rdr.HasRows)
                {
                    ret         = rdr["name"].ToString();
                }
            }
            catch (Exception ex)
            {
                err             = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret; 
        }

        /// <summary>
        /// On a networked client, this asks the server to drop its cache and leaves the local cache
        /// alone. On the server or in standalone mode, it empties the local cache.
        /// </summary>
        public static bool ClearServerOfficeCache(out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                string x = VSocketString.OfficeClearCache();
                // The socket reply and any error written into err are ignored for the return
                // value.
                VSocketRef.SocketSend(x, ref err, ref soe);
            }
            else
            {
                lock (padlock)
                {
                    // Swapping in a new dictionary under the lock discards every cached office at
                    // once.
                    OfficesDict = new Dictionary<int, OfficesDictValue>();
                }
            }
            // Always returns true; a socket failure shows up only in err.
            return true;
       }

        /// <summary>
        /// Returns a cached office if it was stored less than iLongestTimeSinceRefresh ago;
        /// otherwise it fetches the office through OfficeGetById and caches the result.
        /// </summary>
        public static Office GetOfficeByIdWithDict(int iOfficeId, int iOrgId, TimeSpan iLongestTimeSinceRefresh, out Exception err)
        {
            err                 = null;
            // The lock is held through the database or web call as well, so concurrent lookups of
            // any office wait for one fetch to finish.
            lock (padlock)
            {
                if (OfficesDict.ContainsKey(iOfficeId))
                {
                    OfficesDictValue OfDictVal = OfficesDict[iOfficeId];
                    // Freshness check: with a one-hour window, an entry stored 59 minutes ago is
                    // returned; one stored 60 minutes ago is fetched again. The Id check also
                    // rejects an entry whose office no longer carries the key's id.
                    if (OfDictVal.RefreshTime + iLongestTimeSinceRefresh > DateTime.Now && iOfficeId == OfDictVal.Office.Id)
                    {
                        return OfDictVal.Office;
                    }
                    else
                    {
                        Office newOffice = OfficeGetById(iOfficeId, iOrgId, out err, true);
                        // Only a fetch that returned the requested id replaces the entry; a miss
                        // or failure is returned to the caller but leaves the old entry in place.
                        if (iOfficeId == newOffice.Id)
                        {
                            // The indexer overwrites the existing key, and RefreshTime restarts
                            // the freshness window.
                            OfficesDict[iOfficeId] = new OfficesDictValue() { Office = newOffice, RefreshTime = DateTime.Now };
                        }
                        return newOffice;
                    }
                }
                else
                {
                    // First lookup for this id; err from the fetch is passed straight to the
                    // caller.
                    Office Of       = OfficeGetById(iOfficeId, iOrgId, out err, true);
                    if (iOfficeId == Of.Id)
                    {
                        // Add is safe here because the whole check-and-add runs under the lock, so
                        // no other thread can insert the same key in between.
                        OfficesDict.Add(iOfficeId, new OfficesDictValue() { Office = Of, RefreshTime = DateTime.Now });
                    }
                    return Of;
                }
            }
        }

        /// <summary>
        /// Default freshness window of one hour.
        /// </summary>
        public static Office GetOfficeByIdWithDict(int iOfficeId, int iOrgId, out Exception err)
        {
            return GetOfficeByIdWithDict(iOfficeId, iOrgId, TimeSpan.FromHours(1), out err);
        }   

        /// <summary>
        /// The argument order (office id, org id, web-API flag) is the contract the object[]
        /// overload reads by index.
        /// </summary>
        public static Office OfficeGetById(int iOfficeId, int iOrgId, out Exception iErr, bool iIsWebApi = true)
        {
            return OfficeGetById(new object[] { iOfficeId, iOrgId, iIsWebApi }, out iErr);
        }

        /// <summary>
        /// Loads one office by id, limited to an organization unless the org id is negative.
        /// </summary>
        public static Office OfficeGetById(object[] iArgs, out Exception iErr)
        {
            iErr                        = null;
            Office ioOffice             = new Office();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The third argument selects the client transport: true sends JSON through
                // GenericWebApi, false sends an XML request over the socket.
                if (Convert.ToBoolean(iArgs[2]))
                {
                    string Args         = JsonConvert.SerializeObject(iArgs);
                    Args                = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Read, out iErr);
                    if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                    {
                        ioOffice    = JsonConvert.DeserializeObject<Office>(Args);
                    }
                }
                else
                {
                    // Only the socket path needs the ids unpacked on the client side; the web API
                    // path forwards the whole array.
                    int OfId        = Convert.ToInt32(iArgs[0]);
                    int OrgId       = Convert.ToInt32(iArgs[1]);
                    //***** Via Socket
                    SocketException soe = null;
                    string x        = VSocketString.GetXml.OfficeGetById(OfId, OrgId);
                    x               = VSocketRef.SocketSend(x, ref iErr, ref soe);
                    if (soe == null && iErr == null)
                    {
                        // The Office is built from the socket's reply string.
                        ioOffice    = new Office(x);
                    }
                }
                return ioOffice;
            }

            // Convert.ToInt32 accepts both boxed ints from direct calls and the long values JSON
            // deserialization produces.
            int iOfficeId           = Convert.ToInt32(iArgs[0]);
            int iOrgId              = Convert.ToInt32(iArgs[1]);
            //***** Via DB
            SqlConnection con       = ConnectionManager.SqlConnect();
            // A negative org id drops the org filter. Otherwise, offices in org 0 match as well;
            // for example, org 5 adds "AND a.org_id in (0, 5)". The decrypted name is returned as
            // column n for the Office constructor to read.
            SqlCommand cmd          = new SqlCommand("SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n " +
                                        " FROM Offices AS a WHERE a.id = " + iOfficeId +
                                        ((iOrgId < 0) ? "" : " AND a.org_id in (0, " + iOrgId + ")"), con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                // Only the first row is read; with no row, the empty Office from the start is
                // returned.
                if (rdr.HasRows)
                {
                    rdr.Read();
                    ioOffice        = new Office(rdr);    
                }
            }
            catch (Exception ex)
            {
                iErr                = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOffice; 
        }

        /// <summary>
        /// Finds the office that a terminal belongs to, through a subquery on Terminals. It has no
        /// network branch, so it always queries SQL directly.
        /// </summary>
        public static Office OfficeGetByTerminalId(int iTerminalId, out Exception err)
        {
            err                 = null;
            Office ioOffice     = new Office();
            SqlConnection  con  = ConnectionManager.SqlConnect();
            // If the terminal does not exist, the subquery yields NULL, no office matches, and an
            // empty Office is returned.
            SqlCommand cmd      = new SqlCommand("SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n " +
                                        " FROM Offices AS a WHERE a.id = (select office_id from Terminals where id = " + iTerminalId + ")" , con);
            cmd.CommandType = CommandType.Text;
            SqlDataReader rdr   = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    ioOffice    = new Office(rdr);    
                }
            }
            catch (Exception ex)
            {
                err             = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOffice; 
        }

        /// <summary>
        /// Wraps the org id so the object[] overload can also be reached through the web API.
        /// </summary>
        public static List<Office> OfficeGetByOrgId(int iOrgId, out Exception iErr)
        {
            return OfficeGetByOrgId(new object[] { iOrgId }, out iErr);
        }

        /// <summary>
        /// Lists every office of an organization, ordered by id.
        /// </summary>
        public static List<Office> OfficeGetByOrgId(object[] iArgs, out Exception iErr)
        {
            iErr                        = null;
            List<Office> ioOfficeList   = new List<Office>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string Args             = JsonConvert.SerializeObject(iArgs);
                Args                    = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Read, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                {
                    ioOfficeList        = JsonConvert.DeserializeObject<List<Office>>(Args);
                }
                // For a client whose own organization is in the exception list, only the client's
                // own office (AppProperties.OffId) is kept from the server's answer.
                if (OrgProperties.GetExceptionOrgs().Contains(AppProperties.OrgId))
                {
                    ioOfficeList.RemoveAll(x => x.Id != AppProperties.OffId);
                }
                return ioOfficeList;
            }

            // The server side returns all offices of the org unfiltered; any exception-org
            // filtering happens on the client above.
            int OrgId                   = Convert.ToInt32(iArgs[0]);
            SqlConnection con           = ConnectionManager.SqlConnect();
            SqlCommand cmd              = new SqlCommand("SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n " +
                                            " FROM Offices AS a WHERE a.org_id = " + OrgId + " ORDER BY a.id", con);
            cmd.CommandType             = CommandType.Text;
            SqlDataReader rdr           = null;
            List<int> exceptionOrgs     = OrgProperties.GetExceptionOrgs();
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        Office of = new Office(rdr);
                        ioOfficeList.Add(of);        
                    }
                }
            }
            catch (Exception ex)
            {
                iErr                    = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOfficeList;
        }

        /// <summary>
        /// Same query as the single-argument overload, but filtered on the SQL side. For an org in
        /// the exception list, only the office iOffId is returned; any other org gets all its
        /// offices. There is no network branch.
        /// </summary>
        public static List<Office> OfficeGetByOrgId(int iOrgId, int iOffId, out Exception err)
        {
            err                         = null;
            List<Office> ioOfficeList   = new List<Office>();
            SqlConnection  con          = ConnectionManager.SqlConnect();
            SqlCommand cmd              = new SqlCommand("SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n " +
                                            " FROM Offices AS a WHERE a.org_id = " + iOrgId + " ORDER BY a.id" , con);
            cmd.CommandType             = CommandType.Text;
            SqlDataReader rdr           = null;
            List<int> exceptionOrgs     = OrgProperties.GetExceptionOrgs();
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        Office of       = new Office(rdr);
                        // Example: if org 7 is an exception org and iOffId is 12, only office 12
                        // is kept; if org 7 is not listed, every row is kept.
                        if(!exceptionOrgs.Contains(iOrgId) || of.Id == iOffId)
                        {
                            ioOfficeList.Add(of);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                err             = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOfficeList;
        }

        /// <summary>
        /// Private helper that deletes an office row by id and returns true when the statement ran
        /// without error, even if no row matched.
        /// </summary>
        static bool OfficeDeleteById(int OfficeId, out Exception err)
        {
            SqlConnection con   = ConnectionManager.SqlConnect();
            SqlCommand cmd      = new SqlCommand("DELETE FROM Offices WHERE id = " + OfficeId, con);
            cmd.CommandType     = CommandType.Text;
            err                 = null;
            bool ret            = false;
            try
            {
                cmd.ExecuteNonQuery();
                ret             = true;
            }
            catch (Exception ex)
            {
                err             = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Private helper that resolves every office linked to a user in UsersLUT into a full
        /// Office, one lookup per row.
        /// </summary>
        static List<Office> OfficesGetForUserId(int iUserId, int iOrgId, out Exception err)
        {
            SqlConnection con                   = ConnectionManager.SqlConnect();
            SqlCommand cmd                      = new SqlCommand("SELECT office_id FROM UsersLUT WHERE user_id = " + iUserId + " ORDER BY office_id", con);
            cmd.CommandType                     = CommandType.Text;
            err                                 = null;
            List<Office> ioOfficesList          = new List<Office>();
            SqlDataReader rdr                   = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // Each OfficeGetById call resets err, so after the loop err reflects only
                        // the last office fetched. Offices that were not found are still added as
                        // empty Office objects.
                        Office of               = OfficeGetById(Convert.ToInt32(rdr["office_id"]), iOrgId, out err, true);
                        ioOfficesList.Add(of);
                    }
                }
            }
            catch (Exception ex)
            {
                err                             = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOfficesList;
        }

        /// <summary>
        /// Returns only the office ids linked to the user in UsersLUT, in ascending order, without
        /// loading the offices. The org id is not used in the query.
        /// </summary>
        public static List<int> OfficesIdGetForUserId(int iUserId, int iOrgId, out Exception err)
        {
            SqlConnection con                   = ConnectionManager.SqlConnect();
            SqlCommand cmd                      = new SqlCommand("SELECT office_id FROM UsersLUT WHERE user_id = " + iUserId + " ORDER BY office_id", con);
            cmd.CommandType                     = CommandType.Text;
            err                                 = null;
            List<int> ioOfficesList             = new List<int>();
            SqlDataReader rdr                   = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        ioOfficesList.Add(Convert.ToInt32(rdr["office_id"]));
                    }
                }
            }
            catch (Exception ex)
            {
                err                             = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOfficesList;
        }

        /// <summary>
        /// Private helper that resolves the offices linked to a client in cClientLUT through the
        /// cache, so repeated calls within an hour avoid a query per office.
        /// </summary>
        static List<Office> OfficesGetForClientId(int iClientId, int iOrgId, out Exception err)
        {
            SqlConnection con                   = ConnectionManager.SqlConnect();
            SqlCommand cmd                      = new SqlCommand("SELECT office_id FROM cClientLUT WHERE client_id = " + iClientId + " ORDER BY office_id", con);
            cmd.CommandType                     = CommandType.Text;
            err                                 = null;
            List<Office> ioOfficesList          = new List<Office>();
            SqlDataReader rdr                   = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // As with the user variant, err is overwritten by each lookup, so only the
                        // last one's error remains.
                        Office Of               = GetOfficeByIdWithDict(Convert.ToInt32(rdr["office_id"]), iOrgId, out err);
                        ioOfficesList.Add(Of);
                    }
                }
            }
            catch (Exception ex)
            {
                err                             = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioOfficesList;
        }

        /// <summary>
        /// set latlng = to received latlng
        /// </summary>
        public static bool OfficeUpdateLatLng(int iOfficeId, LatLng iLatLng, out Exception ioErr)
        {
            // On a networked client, the update goes to the server over the socket, and success
            // means neither the socket nor the general error was set.
            ioErr                       = null;
            bool ret                    = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe     = null;
                string x                = VSocketString.GetXml.OfficeUpdateLatLng(iOfficeId, iLatLng);
                VSocketRef.SocketSend(x, ref ioErr, ref soe);
                ret                     = soe == null && ioErr == null;
                return ret;
            }
            SqlConnection con           = ConnectionManager.SqlConnect();
            // The latlng column receives the text that LatLng's string conversion produces; a null
            // iLatLng concatenates as an empty string.
            SqlCommand cmd              = new SqlCommand("UPDATE Offices SET latlng = '" + iLatLng + "' WHERE id = " + iOfficeId, con);
            cmd.CommandType             = CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                ret                     = true;
            }
            catch (Exception ex)
            {
                ioErr                   = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            // True means the UPDATE ran without error, not that a row with that id existed.
            return ret;
        }
        /// <summary>
        /// set latlng = to received latlng and reset upd_ll flag = 0
        /// </summary>
        public static bool OfficeUpdateLatLngUnsetFlag(int iOfficeId, LatLng iLatLng, out Exception ioErr)
        {
            // Like OfficeUpdateLatLng, but it also sets upd_ll to 0 in the same statement. It has
            // no network branch, so it runs on SQL directly.
            ioErr = null;
            bool ret = false;

            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE Offices SET latlng = '" + iLatLng + "', upd_ll = 0 WHERE id = " + iOfficeId, con);
            cmd.CommandType = CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores a time zone id on an office so GetTimeZone can later resolve it with
        /// TimeZoneInfo.FindSystemTimeZoneById.
        /// </summary>
        public static bool OfficeSetTimeZone(int iOfficeId, string iTimeZoneStandardName, out Exception ioErr)
        {
            ioErr           = null;
            bool ret        = false;

            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd  = new SqlCommand("UPDATE Offices SET tz = @tz WHERE id = " + iOfficeId, con);
            cmd.CommandType = CommandType.Text;
            // Null is stored as an empty string; GetTimeZone then fails to find that id and falls
            // back to Eastern Standard Time.
            cmd.Parameters.Add("@tz", SqlDbType.NVarChar).Value = iTimeZoneStandardName ?? "";
            try
            {
                cmd.ExecuteNonQuery();
                ret         = true;
            }
            catch (Exception ex)
            {
                ioErr       = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Great-circle distance in whole meters between two coordinates, using the spherical law
        /// of cosines on a sphere of radius 6371 km.
        /// </summary>
        public static int DistanceBetween(LatLng iGLatLng1, LatLng iGLatLng2)
        {
            // The degrees are converted to radians because Math.Sin and Math.Cos work in radians.
            double lat1     = Math.PI * iGLatLng1.Lat / 180;
            double lat2     = Math.PI * iGLatLng2.Lat / 180;
            double dLng     = Math.PI * (iGLatLng2.Lng - iGLatLng1.Lng) / 180;
            // Acos gives the central angle in radians. Identical points give cos 1, so the angle
            // is 0 and the distance is 0.
            double angle    = Math.Acos(Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(dLng));
            // Radius 6371 times 1000 turns the angle into meters; for example, an angle of 0.001
            // rad gives 6371 m.
            return (int)Math.Round(angle * 6371 * 1000, 0);
        }

        /// <summary>
        /// Searches by zip alone: with no point, the coordinates are sent as 0,0 and zoom 0 selects
        /// a 1 km radius.
        /// </summary>
        public static List<Office> GetByZip(string iZip, out Exception ioErr)
        {
            return GetByZip(iZip, null, 0, out ioErr);
        }

        /// <summary>
        /// Runs OfficesGetByZip with a zip, a center point and a radius taken from the map zoom
        /// level, and builds an Office from each returned row.
        /// </summary>
        public static List<Office> GetByZip(string iZip, LatLng iLatLng, int iZoom, out Exception ioErr)
        {
            SqlConnection con               = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand cmd                  = new SqlCommand("OfficesGetByZip", con);
            cmd.CommandType                 = CommandType.StoredProcedure;
            // Radius in kilometers per zoom level: indexes 0 to 8 are 1 km, and the radius then
            // grows to 20000 km at index 22. Any zoom outside 0 to 22 throws
            // IndexOutOfRangeException before the try block, so it reaches the caller.
            int[] dist = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 4, 5, 10, 20, 40, 80, 160, 250, 750, 1500, 3500, 7500, 20000 };

            cmd.Parameters.Add("@zip",      SqlDbType.NVarChar);
            cmd.Parameters.Add("@lat",      SqlDbType.Float);
            cmd.Parameters.Add("@lng",      SqlDbType.Float);
            cmd.Parameters.Add("@dist",     SqlDbType.Int);
            cmd.Parameters.Add("@ramz", SqlDbType.NVarChar);

            cmd.Parameters["@zip"].Value    = iZip;
            // A missing point is sent as latitude and longitude 0.
            cmd.Parameters["@lat"].Value    = iLatLng != null ? iLatLng.Lat : 0;
            cmd.Parameters["@lng"].Value    = iLatLng != null ? iLatLng.Lng : 0;
            // Example: zoom 10 reads dist[10] = 4, and 4 × 1000 sends 4000 as @dist.
            cmd.Parameters["@dist"].Value   = dist[iZoom] * 1000;
            cmd.Parameters["@ramz"].Value = Ramz.spRamz;
            ioErr                           = null;
            List<Office> ret                = new List<Office>();
            SqlDataReader rdr               = null;
            try
            {
                //***** Via DB
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        Office of           = new Office(rdr);
                        ret.Add(of); 
                    }
                }
            }
            catch (Exception ex)
            {
                ioErr                       = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }
        #endregion

        #region SocialMedia
        /// <summary>
        /// Returns the raw media text of one office within an org.
        /// </summary>
        public static string GetSocialMedia(int iOrgId, int iOffId, out Exception iErr)
        {
            iErr                    = null;
            string ret              = "";
            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("SELECT media From Offices WHERE org_id = @org_id AND id = @off_id", con);
            cmd.CommandType         = CommandType.Text;
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@off_id", SqlDbType.Int);
            cmd.Parameters["@org_id"].Value = iOrgId;
            cmd.Parameters["@off_id"].Value = iOffId;
            try
            {
                // With no matching row, ExecuteScalar returns null, and a NULL column comes back
                // as DBNull; Convert.ToString turns both into an empty string.
                ret                 = Convert.ToString(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                iErr                = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Overwrites the media text of one office in one org. It returns true unless the statement
        /// throws, so a missing office still reports true.
        /// </summary>
        public static bool SetSocialMedia(int iOrgId, int iOffId, string iSocialMedai, out Exception iErr)
        {
            iErr = null;
            bool ret = true;
            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("Update Offices SET media = @media WHERE org_id = @org_id AND id = @off_id", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@off_id", SqlDbType.Int);
            cmd.Parameters.Add("@media", SqlDbType.NVarChar);
            cmd.Parameters["@org_id"].Value = iOrgId;
            cmd.Parameters["@off_id"].Value = iOffId;
            cmd.Parameters["@media"].Value = iSocialMedai;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ret = false;
                iErr = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Overwrites the rating link of one office in one org. As with SetSocialMedia, success
        /// means only that no exception occurred.
        /// </summary>
        public static bool SetRatingUrl(int iOrgId, int iOffId, string iRatingUrl, out Exception iErr)
        {
            iErr = null;
            bool ret = true;
            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("Update Offices SET rating_url = @rating_url WHERE org_id = @org_id AND id = @off_id", con);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@off_id", SqlDbType.Int);
            cmd.Parameters.Add("@rating_url", SqlDbType.NVarChar);
            cmd.Parameters["@org_id"].Value = iOrgId;
            cmd.Parameters["@off_id"].Value = iOffId;
            cmd.Parameters["@rating_url"].Value = iRatingUrl;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ret = false;
                iErr = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds the office whose media text contains the given id after the text "user_id": with
        /// one space, matched with LIKE.
        /// </summary>
        public static int FindOfficeByInstagramUserId(string iInstagramUserId, out Exception iErr)
        {
            iErr = null;
            int ret = -1;
            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT id from Offices WHERE media like @media", con);
            cmd.CommandType = CommandType.Text;
            // The id is embedded inside the LIKE pattern with % on both sides, so the match works
            // on any part of the stored text.
            cmd.Parameters.Add("@media", SqlDbType.NVarChar).Value = "%\"user_id\": " + iInstagramUserId + "%";
            SqlDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    // If several offices match, the loop keeps overwriting ret, so the id of the
                    // last row read is returned; -1 means no match or an error.
                    while (rdr.Read())
                    {
                        ret = Convert.ToInt32(rdr["id"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ret = -1;
                iErr = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }
        #endregion

        #region TrialOffice

        /// <summary>
        /// Runs the TrialOfficeMigration procedure for a trial office and a target organization.
        /// </summary>
        public static bool TrialOfficeMigration(int iToOrgId, int iTrialOffid, out Exception ioErr)
        {
            ioErr = null;
            bool ret = false;
            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("TrialOfficeMigration", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@org_id", SqlDbType.Int);
            cmd.Parameters.Add("@off_id", SqlDbType.Int);
            cmd.Parameters["@org_id"].Value = iToOrgId;
            cmd.Parameters["@off_id"].Value = iTrialOffid;
            try
            {
                // Success depends on the reported row count; if the procedure suppresses row
                // counts, ExecuteNonQuery returns -1 and this yields false even when it ran.
                ret = cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }
        #endregion

        #region TimeZone
        /// <summary>
        /// Returns only the Id of the resolved TimeZoneInfo, so it inherits the Eastern Standard
        /// Time fallback below.
        /// </summary>
        public static string GetTimeZoneString(int iOrgId, int iOfficeId, out Exception ioErr)
        {
            return GetTimeZone(iOrgId, iOfficeId, out ioErr).Id;
        }

        /// <summary>
        /// Resolves an office's stored time zone id, falling back to Eastern Standard Time when
        /// there is no row, the value is unknown, or the client is networked.
        /// </summary>
        public static TimeZoneInfo GetTimeZone(int iOrgId, int iOfficeId, out Exception ioErr)
        {
            ioErr                   = null;
            // The default is used as-is when the query returns no row.
            TimeZoneInfo tzi        = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            // Networked clients always get the default here; no server call is made.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                return tzi;
            }

            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("SELECT tz FROM Offices WHERE id = " + iOfficeId + " AND org_id = " + iOrgId, con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    // A blank or unrecognized tz value makes FindSystemTimeZoneById throw, which
                    // the catch below handles.
                    tzi             = TimeZoneInfo.FindSystemTimeZoneById(rdr["tz"].ToString());
                }
            }
            catch (Exception ex)
            {
                ioErr               = ex;
                // On any error the fallback is restored, so the caller always receives a usable
                // TimeZoneInfo together with the error.
                tzi                 = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return tzi; 
        }
        #endregion
        /// <summary>
        /// Wraps the object so the object[] overload can serve both direct and web API calls.
        /// </summary>
        public static OfficeObject OfficeObjectSave(OfficeObject iOfficeObject, out Exception iErr)
        {
            return OfficeObjectSave(new object[] { iOfficeObject }, out iErr);
        }

        #region GenericObject
        public static OfficeObject OfficeObjectSave(object[] iArgs, out Exception iErr)
        {
            iErr                    = null;
            OfficeObject ioFAObject = new OfficeObject();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string Args         = JsonConvert.SerializeObject(iArgs);
                Args                = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Insert, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                {
                    ioFAObject      = JsonConvert.DeserializeObject<OfficeObject>(Args);
                }
                return ioFAObject;
            }

            // Arguments that arrive through the web API are JObjects and are deserialized again;
            // direct calls pass the OfficeObject and are cast.
            ioFAObject              = iArgs[0] is Newtonsoft.Json.Linq.JObject ? JsonConvert.DeserializeObject<OfficeObject>(iArgs[0].ToString()) : (OfficeObject)iArgs[0];
            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("OfficeRoomSave", con);
			cmd.CommandType         = CommandType.StoredProcedure;
			cmd.Parameters.Add("@off_id",    SqlDbType.Int).Value       = ioFAObject.OfficeId;
            cmd.Parameters.Add("@name",      SqlDbType.NVarChar).Value  = ioFAObject.Name;
            cmd.Parameters.Add("@dsc",       SqlDbType.NVarChar).Value  = ioFAObject.Description;
            // The status enum is cast to short and bound to an Int parameter.
            cmd.Parameters.Add("@status",    SqlDbType.Int).Value       = (short)ioFAObject.Status;
            cmd.Parameters.Add("@value",     SqlDbType.NText).Value     = ioFAObject.Value;
            cmd.Parameters.Add("@typ",       SqlDbType.Int).Value       = ioFAObject.Type;
            cmd.Parameters.Add("@id",        SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value     = ioFAObject.Id;
            try
            {
                cmd.ExecuteNonQuery();
                ioFAObject.Id               = Convert.ToInt32(cmd.Parameters["@id"].Value); 
            }
            catch (Exception ex)
            {
                iErr                        = ex;
            }
            finally
            {
				if (cmd != null)
				{
					cmd.Dispose();
				}
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioFAObject;    
        }

        /// <summary>
        /// Loads one office object by id, but only when it belongs to the given office and has
        /// status 1; otherwise an empty OfficeObject is returned.
        /// </summary>
        public static OfficeObject OfficeObjectGetById(int iOfficeObjectId, int iOfficeId, out Exception err)
        {
            err                     = null;
            OfficeObject ioFAObject = new OfficeObject();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                string x            = VSocketString.GetXml.OfficeObjectGetById(iOfficeObjectId, iOfficeId);
                x                   = VSocketRef.SocketSend(x, ref err, ref soe);
                if (soe == null && err == null)
                {
                    ioFAObject      = new OfficeObject(x);
                }
                return ioFAObject; 
            }

            SqlConnection con       = ConnectionManager.SqlConnect();
            // The status=1 filter hides objects whose status was changed through
            // OfficeObjectUpdateStatus.
            SqlCommand cmd          = new SqlCommand("SELECT * FROM OfficeRooms WHERE status=1 AND id = " + iOfficeObjectId + " AND off_id = " + iOfficeId, con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    ioFAObject = new OfficeObject(rdr);
                }
            }
            catch (Exception ex)
            {
                err                 = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ioFAObject; 
        }

        /// <summary>
        /// Argument order (office id, type) is what the object[] overload reads by index.
        /// </summary>
        public static List<OfficeObject> OfficeObjectGetByType(int iOfficeId, int iType, out Exception iErr)
        {
            return OfficeObjectGetByType(new object[] { iOfficeId, iType }, out iErr);
        }

        /// <summary>
        /// Lists the office objects of one office and one type, ordered by id, and builds an
        /// OfficeObject from each row.
        /// </summary>
        public static List<OfficeObject> OfficeObjectGetByType(object[] iArgs, out Exception iErr)
        {
            iErr                    = null;
            List<OfficeObject> ret  = new List<OfficeObject>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string Args         = JsonConvert.SerializeObject(iArgs);
                Args                = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Read, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                {
                    ret             = JsonConvert.DeserializeObject<List<OfficeObject>>(Args);
                }
                return ret;
            }

            int iOfficeId           = Convert.ToInt32(iArgs[0]);
            int iType               = Convert.ToInt32(iArgs[1]);
            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("SELECT * FROM OfficeRooms WHERE off_id = " + iOfficeId + " AND typ = " + iType + "AND status=1 ORDER BY id", con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        OfficeObject fao = new OfficeObject(rdr);
                        ret.Add(fao);
                    }
                }
            }
            catch (Exception ex)
            {
                iErr                = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        public static List<OfficeObject> OfficeObjectsGetByOffId(int iOfficeId, out Exception iErr)
        {
            return OfficeObjectsGetByOffId(new object[] { iOfficeId }, out iErr);
        }

        /// <summary>
        /// Lists every office object of one office, ordered by id; the query adds a status=1
        /// condition.
        /// </summary>
        public static List<OfficeObject> OfficeObjectsGetByOffId(object[] iArgs, out Exception iErr)
        {
            iErr                    = null;
            List<OfficeObject> ret  = new List<OfficeObject>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string Args         = JsonConvert.SerializeObject(iArgs);
                Args                = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Read, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                {
                    ret             = JsonConvert.DeserializeObject<List<OfficeObject>>(Args);
                }
                return ret;
            }

            int iOfficeId           = Convert.ToInt32(iArgs[0]);
            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("SELECT * FROM OfficeRooms WHERE off_id = " + iOfficeId + "AND status=1 ORDER BY id", con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        OfficeObject fao = new OfficeObject(rdr);
                        ret.Add(fao);
                    }
                }
            }
            catch (Exception ex)
            {
                iErr                = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Packs the id and the status enum so the same body serves direct calls and web API calls.
        /// </summary>
        public static bool OfficeObjectUpdateStatus(int iId, StatusType iStatus, out Exception iErr)
        {
            return OfficeObjectUpdateStatus(new object[] { iId, iStatus }, out iErr);
        }

        /// <summary>
        /// Sets the status column of one office object; the read methods above then include or skip
        /// it by status.
        /// </summary>
        public static bool OfficeObjectUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr                = null;
            bool ret            = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string Args     = JsonConvert.SerializeObject(iArgs);
                Args            = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(MethodInfo.GetCurrentMethod().Name), Args, MethodType.Insert, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(Args))
                {
                    ret         = JsonConvert.DeserializeObject<bool>(Args);
                }
                return ret;
            }

            int iId             = Convert.ToInt32(iArgs[0]);
            // Convert.ToInt16 accepts the StatusType enum from a direct call as well as the plain
            // number that JSON serialization produces.
            int iStatus         = Convert.ToInt16(iArgs[1]);
            SqlConnection con   = ConnectionManager.SqlConnect();
            // True means only that the UPDATE executed without error; an unknown id still returns
            // true.
            SqlCommand cmd      = new SqlCommand("UPDATE OfficeRooms SET status = " + iStatus + " WHERE id = " + iId, con);
            cmd.CommandType     = CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                ret             = true;
            }
            catch (Exception ex)
            {
                iErr            = ex;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;      
        }
        #endregion

        #region Chair

        /// <summary>
        /// Upserts a chair. A networked client sends the chair's XML to the server and replaces
        /// iChair with the reply; otherwise the ChairSave procedure runs and writes the id back.
        /// </summary>
        public static Chair ChairSave(Chair iChair, out Exception err)
        {
            err                     = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                // The request wraps the chair's own XML in an r element whose C attribute selects
                // the server operation.
                string rec          = "<r C='ch.s'>" + iChair.ToXmlString() + "</r>";
                string x            = VSocketRef.SocketSend(rec, ref err, ref soe);
                if (soe == null && err == null)
                {
                    // On a socket or general error, the caller's chair is returned unchanged and
                    // err holds the error.
                    iChair          = new Chair(x);
                }
                return iChair;
            }

            // The chair object passed in is modified in place here: its Id is set from the
            // procedure's output.
            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("ChairSave", con);
			cmd.CommandType         = CommandType.StoredProcedure;
			cmd.Parameters.Add("@off_id",       SqlDbType.Int);
            cmd.Parameters.Add("@room_id",      SqlDbType.Int);
            cmd.Parameters.Add("@name",         SqlDbType.NVarChar);
            cmd.Parameters.Add("@typ",          SqlDbType.Int);
            cmd.Parameters.Add("@status",       SqlDbType.Int);
			cmd.Parameters["@off_id"].Value     = iChair.OfficeId;
            cmd.Parameters["@room_id"].Value    = iChair.OfficeRoomId;
            cmd.Parameters["@name"].Value       = iChair.Name;
            // The enums are cast to short before binding to Int parameters.
            cmd.Parameters["@typ"].Value        = (short)iChair.ChairType;
            cmd.Parameters["@status"].Value     = (short)iChair.Status;
            cmd.Parameters.Add("@id",           SqlDbType.Int);
            cmd.Parameters["@id"].Direction     = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value         = iChair.Id;
            try
            {
                cmd.ExecuteNonQuery();
                iChair.Id       = Convert.ToInt32(cmd.Parameters["@id"].Value); 
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
				if (cmd != null)
				{
					cmd.Dispose();
				}
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return iChair;
        }

        /// <summary>
        /// Loads one chair, limited to the given office; an empty Chair is returned when there is
        /// no match or an error occurs.
        /// </summary>
        public static Chair ChairGetById(int iChairId, int iOfficeId, out Exception err)
        {
            err                     = null;
            Chair OF                = new Chair();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                string x            = VSocketString.GetXml.ChairGetById(iChairId, iOfficeId);
                x                   = VSocketRef.SocketSend(x, ref err, ref soe);
                if (soe == null && err == null)
                {
                    OF              = new Chair(x);
                }
                return OF;
            }

            SqlConnection con       = ConnectionManager.SqlConnect();
            // Pairing the chair id with off_id means a chair id from another office returns no
            // row.
            SqlCommand cmd          = new SqlCommand("SELECT * FROM Chairs WHERE id = " + iChairId + " AND off_id = " + iOfficeId, con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr                 = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    rdr.Read();
                    OF              = new Chair(rdr);
                }
            }
            catch (Exception ex)
            {
                err                 = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return OF; 
        }

        /// <summary>
        /// Lists all chairs of an office ordered by id, either parsed from the server's XML reply
        /// or read from SQL.
        /// </summary>
        public static List<Chair> ChairsGetByOffId(int iOfficeId, out Exception err)
        {
            err                     = null;
            List<Chair> fa          = new List<Chair>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                string x            = VSocketString.GetXml.ChairGetByOfId(iOfficeId);
                x                   = VSocketRef.SocketSend(x, ref err, ref soe);
                if (soe == null && err == null)
                {
                    // Each child element of the reply's root becomes one Chair. This parsing is
                    // outside any try block, so malformed XML throws an XmlException to the
                    // caller.
                    XmlDocument xml     = new XmlDocument();
                    xml.LoadXml(x);
                    foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                    {
                        fa.Add(new Chair(node));
                    }
                }
                return fa; 
            }

            SqlConnection con       = ConnectionManager.SqlConnect();
            SqlCommand cmd          = new SqlCommand("SELECT * FROM Chairs WHERE off_id = " + iOfficeId + " ORDER BY id", con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        Chair ch    = new Chair(rdr);
                        fa.Add(ch);
                    }
                }
            }
            catch (Exception ex)
            {
                err                 = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return fa; 
        }

        /// <summary>
        /// Lists the chairs of one room within one office, ordered by id, using the same XML or SQL
        /// paths as ChairsGetByOffId.
        /// </summary>
        public static List<Chair> ChairsGetByRoomId(int iOfficeRoomId, int iOfficeId, out Exception err)
        {
            err                     = null;
            List<Chair> fa          = new List<Chair>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException soe = null;
                string x            = VSocketString.GetXml.ChairGetByRoomId(iOfficeRoomId, iOfficeId);
                x                   = VSocketRef.SocketSend(x, ref err, ref soe);
                if (soe == null && err == null)
                {
                    XmlDocument xml     = new XmlDocument();
                    xml.LoadXml(x);
                    foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                    {
                        fa.Add(new Chair(node));
                    }
                }
                return fa; 
            }

            SqlConnection con       = ConnectionManager.SqlConnect();
            // Both the room and the office must match, so a room id paired with the wrong office
            // yields an empty list.
            SqlCommand cmd          = new SqlCommand("SELECT * FROM Chairs WHERE room_id = " + iOfficeRoomId + " AND off_id = " + iOfficeId + " ORDER BY id", con);
            cmd.CommandType         = CommandType.Text;
            SqlDataReader rdr       = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        Chair ch    = new Chair(rdr);
                        fa.Add(ch);
                    }
                }
            }
            catch (Exception ex)
            {
                err                 = ex;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return fa; 
        }

        #endregion
    }
}
