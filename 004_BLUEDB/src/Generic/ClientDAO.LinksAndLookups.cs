/*
 * Data-access methods for client records that run in one of two modes chosen by AppSettings. A
 * networked process that is not the server serializes its arguments to JSON and sends them through
 * GenericWebApi, or through VSocket for the email lookup, then deserializes the reply. A server or
 * standalone process opens a connection from ConnectionManager and runs SQL directly. Typed
 * overloads pack their parameters into an object array, so the same positional arguments travel
 * over the wire and are unpacked with Convert on the receiving side. Errors come back through the
 * out parameter instead of being thrown, and each local path closes its reader, command and
 * connection in a finally block.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using static BLUE.Abstract.LangEnums;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
        /// <summary>
        /// Records when a user last verified a client's information, with iArgs holding client id,
        /// user id and a tick count. Returns true only when the remote call answers true, or when
        /// the local stored procedure reports at least one affected row.
        /// </summary>
        public static bool ClientSetInfoLastVerified(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ok = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                // The current method's name is passed to GetCaller to name the remote operation. A
                // reply that carries an error or is blank leaves ok false.
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    ok = JsonConvert.DeserializeObject<bool>(argsJson);
                }
            }
            else
            {
                // The positional order must match what the typed callers and the remote side put
                // into iArgs: client id, then user id, then ticks.
                int clientId = Convert.ToInt32(iArgs[0]);
                int userId = Convert.ToInt32(iArgs[1]);
                // The third argument is read as a tick count rather than a DateTime. For example,
                // 0 ticks yields DateTime.MinValue, which the check below turns into a NULL
                // @tverified.
                DateTime lastVerified = new DateTime(Convert.ToInt64(iArgs[2]));
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // The stored procedure is named after this method through reflection, so the
                // method name and the procedure name must stay identical.
                SqlCommand sqlCmd = new SqlCommand(System.Reflection.MethodInfo.GetCurrentMethod().Name, sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@client_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@tverified", SqlDbType.DateTime);
                sqlCmd.Parameters["@client_id"].Value = clientId;
                sqlCmd.Parameters["@user_id"].Value = userId;
                // Any time later than DateTime.MinValue is stored as given. MinValue itself is
                // sent as DBNull, so the column is cleared rather than set to year 1.
                if (lastVerified > DateTime.MinValue)
                    sqlCmd.Parameters["@tverified"].Value = lastVerified;
                else
                    sqlCmd.Parameters["@tverified"].Value = DBNull.Value;
                try
                {
                    // Success means one or more affected rows. A count of zero, or -1 when row
                    // counts are not reported, leaves ok false even though no exception occurred.
                    ok = sqlCmd.ExecuteNonQuery() > 0;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    // Once the try block is entered, this runs whether or not the command failed,
                    // so the command and the connection from ConnectionManager are released before
                    // returning.
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return ok;
        }
        /// <summary>
        /// Packs the client id and factor into the positional array that the general overload and
        /// the remote endpoint both read.
        /// </summary>
        public static bool ClientUpdateDifficultyFactor(int iClientId, ClientDifficultyFactor iDifficultyFactor, out Exception iErr)
        {
            return ClientUpdateDifficultyFactor(new object[] { iClientId, iDifficultyFactor }, out iErr);
        }
        /// <summary>
        /// Sets d_factor on the cClient row whose id is iArgs[0] to the short value of the
        /// ClientDifficultyFactor in iArgs[1].
        /// </summary>
        public static bool ClientUpdateDifficultyFactor(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ok = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    ok = JsonConvert.DeserializeObject<bool>(argsJson);
                }
            }
            else
            {
                int clientId = Convert.ToInt32(iArgs[0]);
                // Convert.ToInt16 accepts the factor as an enum, a boxed integer, or the long that
                // JSON deserialization produces for a number. All three end as the same short.
                ClientDifficultyFactor diffFactor = (ClientDifficultyFactor)Convert.ToInt16(iArgs[1]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // Both values are numeric and formatted straight into the statement text. For
                // example, factor 2 for client 15 yields UPDATE cClient SET d_factor = 2 WHERE id
                // = 15.
                string sqlText = "UPDATE cClient SET d_factor = "+((short)diffFactor).ToString()+" WHERE id = "+clientId.ToString();
                SqlCommand sqlCmd = new SqlCommand(sqlText, sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                try
                {
                    sqlCmd.ExecuteNonQuery();
                    // ok becomes true whenever the statement runs without throwing, even if no row
                    // has that id. ClientSetInfoLastVerified, by contrast, checks the row count.
                    ok = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return ok;
        }
        public static Client ClientAuth(string iUser, string iPass, out Exception iErr)
        {
            return ClientAuth(new object[] { iUser, iPass }, out iErr);
        }
        /// <summary>
        /// Looks up a client by username and password. When no row matches, the call fails, or the
        /// remote reply is blank, the result is a freshly constructed empty Client rather than
        /// null, so callers must inspect its fields or iErr.
        /// </summary>
        public static Client ClientAuth(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Client c = new Client();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    c = JsonConvert.DeserializeObject<Client>(argsJson);
                }
            }
            else
            {
                // Convert.ToString turns a null argument into null, which is then sent as the
                // parameter value as is.
                string user = Convert.ToString(iArgs[0]);
                string pass = Convert.ToString(iArgs[1]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlCmd = new SqlCommand(System.Reflection.MethodInfo.GetCurrentMethod().Name, sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlRd = null;
                sqlCmd.Parameters.Add("@username", SqlDbType.NVarChar).Value = user;
                sqlCmd.Parameters.Add("@password", SqlDbType.NVarChar).Value = pass;
                // The procedure also receives Ramz.spRamz as @ramz, the same value the inline
                // queries in this file pass to DecryptByPassPhrase.
                sqlCmd.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
                try
                {
                    sqlRd = sqlCmd.ExecuteReader();
                    // Only the first row is read; any further rows the procedure returns are
                    // ignored.
                    if (sqlRd.HasRows)
                    {
                        sqlRd.Read();
                        c = new Client(sqlRd);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlRd != null)
                    {
                        sqlRd.Close();
                        sqlRd.Dispose();
                    }
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return c;
        }
        public static List<Client> ClientsGetByEmail(string iEmail, out Exception iErr)
        {
            return ClientsGetByEmail(new object[] { iEmail }, out iErr);
        }
        /// <summary>
        /// Finds clients having a contact of type 4 whose value equals the given text, either as
        /// stored or as Transform.Encrypt renders it. It attaches at most one matching contact to
        /// each client found.
        /// </summary>
        public static List<Client> ClientsGetByEmail(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    // A remote failure or blank reply returns null, while the local path returns
                    // an empty list when nothing matches, so callers must handle both.
                    return Client.ParseClientList(argsJson, true);
                }
                else
                    return null;
            }
            else
            {
                string mail = Convert.ToString(iArgs[0]);
                // Name columns are decrypted inside the query with DecryptByPassPhrase and aliased
                // fn, mn and ln. Since only cClient columns are selected, DISTINCT folds a client
                // that matches through two contact rows into one row.
                string cs = "SELECT DISTINCT a.*, CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.efn)) AS fn, " +
                                 " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.emn)) AS mn, " +
                                 " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.eln)) AS ln " +
                                 " FROM cClient AS a INNER JOIN cClientContact AS b ON a.id = b.cClient_id " +
                                 " WHERE b.tContact_id = 4 AND (b.value = @mail OR b.ev = @ev)";
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlCmd = new SqlCommand(cs, sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                // A null email is sent as an empty string rather than DBNull, so it is compared
                // against an empty value instead of matching nothing through NULL.
                sqlCmd.Parameters.Add("@mail", SqlDbType.NVarChar).Value = mail ?? string.Empty;
                // The encrypted form is compared with b.ev, so a contact held only in that column
                // can still match. Equality here requires Transform.Encrypt to give the same
                // output for the same input.
                sqlCmd.Parameters.Add("@ev", SqlDbType.NVarChar).Value = Transform.Encrypt(mail, Ramz.dnaRamz, Ramz.rnaRamz) ?? string.Empty;
                List<Client> collection = new List<Client>();
                SqlDataReader sqlRd = null;
                try
                {
                    sqlRd = sqlCmd.ExecuteReader();
                    if (sqlRd.HasRows)
                    {
                        while (sqlRd.Read())
                        {
                            Client c = new Client(sqlRd);
                            // A second query per client, through ClientGetContacts with type "4",
                            // runs while this reader is still open. Each call overwrites iErr, so
                            // after the loop iErr holds the last client's lookup result.
                            List<Contact> ct = ClientGetContacts(c.Id, "4", out iErr);
                            // A failing contact lookup does not drop the client; it is still
                            // added, just without an attached contact.
                            if (iErr == null && ct != null)
                            {
                                for (int x = 0; x < ct.Count; x++)
                                {
                                    // The C# comparison is ordinal and case-sensitive, so a row
                                    // the SQL match accepted may still get no contact here. Only
                                    // the first equal contact is attached, because of the break.
                                    if (ct[x].Value == mail)
                                    {
                                        c.Contacts.Add(ct[x]);
                                        break;
                                    }
                                }
                            }
                            collection.Add(c);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlRd != null)
                    {
                        sqlRd.Close();
                        sqlRd.Dispose();
                    }
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
                return collection;
            }
        }
        /// <summary>
        /// A null or empty contact returns null before any query or remote call, with iErr left
        /// null.
        /// </summary>
        public static List<Client> ClientsSearchByContact(string iContact, BroadContactType iContactType, out Exception iErr)
        {
            iErr = null;
            if (string.IsNullOrEmpty(iContact))
                return null;
            return ClientsSearchByContact(new object[] { iContact, iContactType }, out iErr);
        }
        /// <summary>
        /// Substring search over active clients (status = 1), where the contact type value decides
        /// which branch of the WHERE clause can match.
        /// </summary>
        public static List<Client> ClientsSearchByContact(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    return Client.ParseClientList(argsJson, true);
                }
                else
                    return null;
            }
            else
            {
                string mail = Convert.ToString(iArgs[0]);
                // The type arrives as an enum in-process or as a number after JSON.
                // Convert.ToInt16 handles both before the cast back.
                BroadContactType bContactType = (BroadContactType)Convert.ToInt16(iArgs[1]);
                // The encrypted text is computed once and matched against b.ev with LIKE. It only
                // finds stored values whose encrypted form contains this whole encrypted string.
                string vEnc = Transform.Encrypt(mail, Ramz.dnaRamz, Ramz.rnaRamz);
                // The numeric type is formatted into each branch as a constant, so at most one OR
                // arm can be true. -1 searches value or encrypted value of any contact, 2 does the
                // same for type-4 contacts only, and 1 searches val_refined of contacts other than
                // type 4. Any other value matches nothing. For example, type 2 produces 2 = -1, 2
                // = 2 and 2 = 1, leaving only the middle arm live.
                string cs = "SELECT DISTINCT a.*, CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.efn)) AS fn, " +
                                 " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.emn)) AS mn, " +
                                 " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.eln)) AS ln " +
                                 " FROM cClient AS a INNER JOIN cClientContact AS b ON a.id = b.cClient_id " +
                                 " WHERE a.status = 1 AND ((" + ((int)bContactType).ToString() + " = -1 AND (b.value LIKE '%' + @contact + '%' OR b.ev LIKE '%' + @enc + '%')) " +
                                 "OR (" + ((int)bContactType).ToString() + " = 2 AND b.tContact_id = 4 AND (b.value LIKE '%' + @contact + '%' OR b.ev LIKE '%' + @enc + '%')) " +
                                 "OR (" + ((int)bContactType).ToString() + " = 1 AND b.tContact_id <> 4 AND (b.val_refined LIKE '%' + @contact + '%')))";
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlCmd = new SqlCommand(cs, sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.Parameters.Add("@contact", SqlDbType.NVarChar).Value = mail ?? string.Empty;
                sqlCmd.Parameters.Add("@enc", SqlDbType.NVarChar).Value = vEnc ?? string.Empty;
                SqlDataReader sqlRd = null;
                List<Client> collection = new List<Client>();
                try
                {
                    sqlRd = sqlCmd.ExecuteReader();
                    if (sqlRd.HasRows)
                    {
                        while (sqlRd.Read())
                        {
                            Client c = new Client(sqlRd);
                            // Contacts are fetched with string.Empty as the type filter rather
                            // than "4", and the result replaces c.Contacts outright. As in
                            // ClientsGetByEmail, iErr ends up with the last lookup's outcome.
                            c.Contacts = ClientGetContacts(c.Id, string.Empty, out iErr);
                            collection.Add(c);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlRd != null)
                    {
                        sqlRd.Close();
                        sqlRd.Dispose();
                    }
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
                return collection;
            }
        }
        public static List<Office> GetAssociatedOfficesForClient(int iOrgId, int iClientId, bool iGetAll, out Exception iErr)
        {
            return GetAssociatedOfficesForClient(new object[] { iOrgId, iClientId, iGetAll }, out iErr);
        }
        /// <summary>
        /// Returns offices of an organisation with per-client association details. With iGetAll,
        /// every office of the org comes back flagged; otherwise only offices linked to the client
        /// through cClientLUT come back.
        /// </summary>
        public static List<Office> GetAssociatedOfficesForClient(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Office> collection = new List<Office>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    collection = JsonConvert.DeserializeObject<List<Office>>(argsJson);
                    // On a networked process whose own org is in the exception list, the reply is
                    // trimmed to the office this process runs under, whatever org was requested.
                    // For example, offices 3, 5 and 7 with AppProperties.OffId 5 leave only office
                    // 5.
                    if(OrgProperties.GetExceptionOrgs().Contains(AppProperties.OrgId))
                    {
                        // ToList iterates over a copy, so removing from collection inside the loop
                        // does not invalidate the enumeration.
                        foreach(Office iOff in collection.ToList())
                        {
                            if(iOff.Id != AppProperties.OffId)
                            {
                                collection.Remove(iOff);
                            }
                        }
                    }
                }
            }
            else
            {
                int iOrgid = Convert.ToInt32(iArgs[0]);
                int clientid = Convert.ToInt32(iArgs[1]);
                bool getAll = Convert.ToBoolean(iArgs[2]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                string sqlText = "";
                SqlDataReader sqlRd = null;
                // A negative client id skips the association query. With getAll, this delegates to
                // OfficeDAO.OfficeGetByOrgId; otherwise it returns the empty list. The connection
                // is closed here because this early return bypasses the finally block below.
                if (clientid < 0)
                {
                    if (getAll)
                        collection = OfficeDAO.OfficeGetByOrgId(iOrgid, out iErr);
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                    return collection;
                }
                // The two statements differ only in the join to cClientLUT. LEFT OUTER keeps
                // offices with no link row, for which ass is NULL; INNER keeps linked offices
                // only. The cClient join matches only when the office equals the client's off_id,
                // which is what makes def non-null.
                if (getAll)
                    sqlText = "SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n, b.client_id as ass, c.off_id as def, b.tFrom, b.tTo FROM Offices AS a LEFT OUTER JOIN cClientLUT AS b ON a.id = b.office_id AND b.client_id = " + clientid.ToString() + " LEFT OUTER JOIN cClient AS c ON c.id = b.client_id AND c.off_id = b.office_id WHERE (a.org_id = " + iOrgid.ToString() + ")";
                else
                    sqlText = "SELECT a.*, CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', a.name)) AS n, b.client_id as ass, c.off_id as def, b.tFrom, b.tTo FROM Offices AS a INNER JOIN cClientLUT AS b ON a.id = b.office_id AND b.client_id = " + clientid.ToString() + " LEFT OUTER JOIN cClient AS c ON c.id = b.client_id AND c.off_id = b.office_id WHERE (a.org_id = " + iOrgid.ToString() + ")";
                SqlCommand sqlCmd = new SqlCommand(sqlText, sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                try
                {
                    sqlRd = sqlCmd.ExecuteReader();
                    if (sqlRd.HasRows)
                    {
                        while (sqlRd.Read())
                        {
                            Office c = new Office(sqlRd);
                            // Missing dates widen to an open range: no tFrom gives
                            // DateTime.MinValue and no tTo gives DateTime.MaxValue.
                            c.AssociatedToClientFrom = sqlRd["tFrom"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(sqlRd["tFrom"]);
                            c.AssociatedToClientTo = sqlRd["tTo"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(sqlRd["tTo"]);
                            // IsAssigned and IsDefault depend only on whether the joined id
                            // columns are NULL. In the INNER form, every returned row is therefore
                            // assigned.
                            c.IsAssigned = sqlRd["ass"] == DBNull.Value ? false : true;
                            c.IsDefault = sqlRd["def"] == DBNull.Value ? false : true;
                            collection.Add(c);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlRd != null)
                    {
                        sqlRd.Close();
                        sqlRd.Dispose();
                    }
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return collection;
        }
        public static bool ClientsLink(int iClientIdFrom, int iClientIdTo, int iUserId, bool iUnLink, out Exception iErr)
        {
            return ClientsLink(new object[] { iClientIdFrom, iClientIdTo, iUserId, iUnLink }, out iErr);
        }
        /// <summary>
        /// Links two clients or, when the fourth argument is true, unlinks them, through the stored
        /// procedure named after this method, passing the acting user id as well.
        /// </summary>
        public static bool ClientsLink(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ok = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    ok = JsonConvert.DeserializeObject<bool>(argsJson);
                }
            }
            else
            {
                int fromId = Convert.ToInt32(iArgs[0]);
                int toId = Convert.ToInt32(iArgs[1]);
                int userId = Convert.ToInt32(iArgs[2]);
                bool unLink = Convert.ToBoolean(iArgs[3]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlCmd = new SqlCommand(System.Reflection.MethodInfo.GetCurrentMethod().Name, sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@id_from", SqlDbType.Int).Value = fromId;
                sqlCmd.Parameters.Add("@id_to", SqlDbType.Int).Value = toId;
                sqlCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;
                // The boolean is sent to the bit parameter as 1 or 0.
                sqlCmd.Parameters.Add("@unlink", SqlDbType.Bit).Value = unLink ? 1 : 0;
                try
                {
                    sqlCmd.ExecuteNonQuery();
                    // ok only shows that no exception was thrown; the affected row count is not
                    // checked.
                    ok = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return ok;
        }
        public static List<Client> ClientsLinkedTo(int iClientId, out Exception iErr)
        {
            return ClientsLinkedTo(new object[] { iClientId }, out iErr);
        }
        /// <summary>
        /// Returns every client on either side of a cClientLinks row involving the given id. The
        /// given client itself is included, because the join accepts a match on either column.
        /// </summary>
        public static List<Client> ClientsLinkedTo(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Client> collection = new List<Client>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    // A failed or blank remote reply falls through and returns the empty list, not
                    // null, unlike ClientsGetByEmail.
                    return Client.ParseClientList(argsJson, true);
                }
            }
            else
            {
                int iFromId = Convert.ToInt32(iArgs[0]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // Passing -1 makes the first WHERE term -1 = -1, returning every client that
                // appears in any link. Otherwise, id 12 for example gives 12 = -1 OR (b.id_from =
                // 12 OR b.id_to = 12). DISTINCT collapses clients reached through several links.
                SqlCommand sqlCmd = new SqlCommand("SELECT DISTINCT a.*, CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.efn)) AS fn, " +
                                                    " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.emn)) AS mn, " +
                                                    " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.eln)) AS ln " +
                                                    " FROM cClient a " +
                                                    " INNER JOIN cClientLinks b ON a.id in (b.id_from, b.id_to) " +
                                                    " WHERE (" + iFromId.ToString() + " = -1) OR " +
                                                    " (b.id_from = " + iFromId.ToString() + " OR b.id_to = " + iFromId.ToString() + ")", sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                SqlDataReader sqlRd = null;
                try
                {
                    sqlRd = sqlCmd.ExecuteReader();
                    if (sqlRd.HasRows)
                    {
                        while (sqlRd.Read())
                        {
                            Client c = new Client(sqlRd);
                            collection.Add(c);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlRd != null)
                    {
                        sqlRd.Close();
                        sqlRd.Dispose();
                    }
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return collection;
        }
        /// <summary>
        /// Gathers users and clients sharing an email into one ClassBase list. Locally, users come
        /// first and then clients. The result is null on any failure path.
        /// </summary>
        public static List<ClassBase> GetPersonsByEmail(string iEmail, out Exception iErr)
        {
            iErr = null;
            List<ClassBase> result = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException sEx = null;
                // This remote path uses the VSocket XML exchange instead of GenericWebApi. The
                // email is HTML-encoded so characters such as < or & do not break the s1 element.
                string req = "<r C='c.gpbe' o=''><s1>" + HttpUtility.HtmlEncode(iEmail) + "</s1></r>";
                req = VSocketRef.SocketSend(req, ref iErr, ref sEx);
                // Both the socket exception and the general error must be null before the reply is
                // parsed; otherwise result stays null.
                if (sEx == null && iErr == null)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(req);
                        XmlNodeList xnl = doc.DocumentElement.ChildNodes;
                        result = new List<ClassBase>();
                        // Each child of the root becomes a Client if it has a c child element,
                        // otherwise a User if it has a u child. Nodes with neither are skipped.
                        foreach (XmlNode xn in xnl)
                        {
                            if (xn["c"] != null)
                            {
                                result.Add(new Client(xn));
                            }
                            else if (xn["u"] != null)
                            {
                                result.Add(new User(xn));
                            }
                        }
                    }
                    catch
                    {
                        // Any parse or construction failure yields null without setting iErr, so
                        // null with a null iErr means a bad reply.
                        result = null;
                    }
                }
            }
            else
            {
                // Both lookups write iErr, so only the client lookup's error survives. A failed
                // user lookup alone still lets the result build, with lUser possibly null.
                List<User> lUser = UserDAO.UsersGetByEmail(iEmail, out iErr);
                List<Client> lClient = ClientsGetByEmail(iEmail, out iErr);
                if (iErr == null)
                {
                    result = new List<ClassBase>();
                    // Either list may be null; the checks let one source contribute even when the
                    // other returned nothing.
                    if (lUser != null)
                        foreach (User u in lUser)
                            result.Add(u);
                    if (lClient != null)
                        foreach (Client c in lClient)
                            result.Add(c);
                }
            }
            return result;
        }
        public static Location ClientSaveLocation(Location iLocation, int iUserId, out Exception iErr)
        {
            return ClientSaveLocation(new object[] { iLocation, iUserId}, out iErr);
        }
        public static Location ClientSaveLocation(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Location loc = new Location();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string argsJson = JsonConvert.SerializeObject(iArgs);
                argsJson = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(System.Reflection.MethodInfo.GetCurrentMethod().Name), argsJson, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(argsJson))
                {
                    loc = JsonConvert.DeserializeObject<Location>(argsJson);
                }
            }
            else
            {
                // Arguments that arrived through JSON hold the location as a JObject, which is
                // rebuilt by reserializing it. A Location passed in-process is used as is.
                if (iArgs[0] is JObject)
                    loc = JsonConvert.DeserializeObject<Location>(iArgs[0].ToString());
                else
                    loc = (Location)iArgs[0];
                int userId = Convert.ToInt32(iArgs[1]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlCmd = new SqlCommand("ClientLocationSave", sqlConn);
                iErr = null;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@cClient_id", SqlDbType.Int).Value = loc.ClientId;
                // Each address part is passed through Transform.Encrypt with the dnaRamz and
                // rnaRamz values before it is sent. This is the same transform the searches above
                // use to build their encrypted match strings.
                sqlCmd.Parameters.Add("@address1", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.Address1, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@address2", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.Address2, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@unit", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.Unit, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@city", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.City, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@state_province", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.StateProvince, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@country", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.Country, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@zip_postal", SqlDbType.NVarChar).Value = Transform.Encrypt(loc.ZipPostal, Ramz.dnaRamz, Ramz.rnaRamz);
                sqlCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;
                // @id is input-output: the current loc.Id goes in, and the value the procedure
                // leaves there comes back into loc.Id. For example, if the procedure sets @id to
                // 57, loc.Id becomes 57.
                sqlCmd.Parameters.Add("@id", SqlDbType.Int);
                sqlCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                sqlCmd.Parameters["@id"].Value = loc.Id;
                try
                {
                    sqlCmd.ExecuteNonQuery();
                    // On error, loc keeps its earlier Id and iErr is set, so callers must check
                    // iErr rather than rely on the returned object.
                    loc.Id = Convert.ToInt32(sqlCmd.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (sqlCmd != null)
                        sqlCmd.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return loc;
        }
    }
}
