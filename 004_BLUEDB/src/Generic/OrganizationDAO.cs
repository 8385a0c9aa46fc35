/*
 * Reads and writes organization records, plus a few related lookups of terminals, offices, keys
 * and access settings. Most methods first test AppSettings.IsNetwork && !AppSettings.IsServer.
 * When that holds, the request goes out as a small XML envelope over a socket, or as a JSON
 * argument array to the web API, and the reply is parsed into the result. Otherwise the method
 * queries SQL Server directly, opening a connection from ConnectionManager for that call and
 * releasing the reader, command and connection in a finally block. Failures come back through an
 * out Exception rather than being thrown, and the method then returns an empty object, -1, 0, an
 * empty list or false. Encrypted organization columns are decrypted inside SQL with
 * DecryptByPassPhrase, using Ramz.spRamz as the passphrase.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Xml;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Has only static methods and no fields of its own. Calls are independent apart from the
    /// shared AppSettings flags and the shared VSocket.VSocketRef socket.
    /// </summary>
    public class OrganizationDAO
    {
        /// <summary>
        /// Opens a fresh connection and passes iCloseConnection true, so the core overload closes
        /// the connection in its finally block. The using block then disposes it again once the
        /// call returns.
        /// </summary>
        public static Organization OrganizationSave(Organization iOrg, bool iSaveOffices, out Exception ioErr)
        {
            using (SqlConnection sqlConn = ConnectionManager.SqlConnect())
                return OrganizationSave(sqlConn, true, null, iOrg, iSaveOffices, out ioErr);
        }
        
        /// <summary>
        /// Forwards the caller's socket with no SQL connection and iCloseConnection false, for use
        /// where the request travels over that socket.
        /// </summary>
        public static Organization OrganizationSave(object iSocket, Organization iOrg, bool iSaveOffice, out Exception ioErr)
        {
            return OrganizationSave(null, false, iSocket, iOrg, iSaveOffice, out ioErr);
        }

        /// <summary>
        /// On the network-client path, sends the organization as XML and replaces iOrg with the
        /// Organization parsed from the reply. Otherwise it runs the OrgSave stored procedure on
        /// the given connection, copies the resulting id back, and can then save each office under
        /// that id. It returns either the same instance with an updated Id or the instance built
        /// from the reply.
        /// </summary>
        public static Organization OrganizationSave(SqlConnection iSqlConn, bool iCloseConnection, object iSocket, Organization iOrg, bool iSaveOffices, out Exception ioErr)
        {
            ioErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException ex = null;
                // The o attribute is 1 when offices should be saved too and 0 when not, and the
                // element body is the organization's own XML.
                string tBufferStr = "<r C='o.s' o='" + (iSaveOffices ? 1 : 0).ToString() + "'>" + iOrg.ToXmlString() + "</r>";
                // A SocketBase reports failure only through ioErr, so ex stays null on that route;
                // the shared VSocket can also fill ex.
                if (iSocket is SocketBase)
                    tBufferStr = ((SocketBase)iSocket).SendRecieveString(tBufferStr, ref ioErr);
                else
                    tBufferStr = VSocket.VSocketRef.SocketSend(tBufferStr, ref ioErr, ref ex);
                // If either error slot is set, the reply is not parsed and the caller gets back
                // the iOrg it passed in.
                if (ex == null && ioErr == null)
                    iOrg = new Organization(tBufferStr);
            }
            else
            {
                SqlCommand orgCommand = new SqlCommand("OrgSave", iSqlConn);
                orgCommand.CommandType = CommandType.StoredProcedure;

                orgCommand.Parameters.Add("@name", SqlDbType.NVarChar);
                orgCommand.Parameters.Add("@address", SqlDbType.NVarChar);
                orgCommand.Parameters.Add("@email", SqlDbType.NVarChar);
                orgCommand.Parameters.Add("@contact", SqlDbType.NVarChar);
                orgCommand.Parameters.Add("@logo", SqlDbType.NVarChar);
                orgCommand.Parameters.Add("@ramz", SqlDbType.NVarChar);
                orgCommand.Parameters.Add("@kilid", SqlDbType.NVarChar);

                orgCommand.Parameters["@name"].Value = iOrg.Name;
                orgCommand.Parameters["@address"].Value = iOrg.Address;
                orgCommand.Parameters["@email"].Value = iOrg.Email;
                orgCommand.Parameters["@contact"].Value = iOrg.Contact;
                orgCommand.Parameters["@logo"].Value = iOrg.Logo;
                // @ramz is filled from Ramz.spRamz, the same value the read queries in this class
                // pass as their DecryptByPassPhrase passphrase, rather than from a field of the
                // organization.
                orgCommand.Parameters["@ramz"].Value = Ramz.spRamz;
                orgCommand.Parameters["@kilid"].Value = iOrg.KilidDB;

                // @id is InputOutput: it goes in with the current iOrg.Id, and whatever the
                // procedure leaves in it is copied back to iOrg.Id once the command has run.
                orgCommand.Parameters.Add("@id", SqlDbType.Int);
                orgCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                orgCommand.Parameters["@id"].Value = iOrg.Id;

                try
                {
                    orgCommand.ExecuteNonQuery();
                    iOrg.Id = Convert.ToInt32(orgCommand.Parameters["@id"].Value);
                    // Offices are saved only after the organization's id is known, so each office
                    // is stamped with that OrgId first. The entry returned by OfficeDAO.OfficeSave
                    // then replaces the list entry.
                    if(iSaveOffices)
                    {
                        for (int i = 0; i < iOrg.Offices.Count; i++)
                        {
                            iOrg.Offices[i].OrgId = iOrg.Id;
                            // ioErr keeps the first error reported by any office save.
                            Exception tOffErr;
                            iOrg.Offices[i] = OfficeDAO.OfficeSave(iOrg.Offices[i], out tOffErr);
                            if (ioErr == null)
                                ioErr = tOffErr;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown while saving the organization or any office ends the
                    // loop, so later offices are not attempted. It also overwrites any office
                    // error already recorded.
                    ioErr = ex;
                }
                finally
                {
                    if (orgCommand != null)
                    {
                        orgCommand.Dispose();
                        orgCommand = null;
                    }

                    // The connection is closed only when the caller asked for it. The socket
                    // overload passes null here, so nothing is closed on that route.
                    if (iCloseConnection && iSqlConn != null)
                    {
                        iSqlConn.Close();
                        iSqlConn.Dispose();
                        iSqlConn = null;
                    }
                }
            }
            return iOrg;
        }
        
        /// <summary>
        /// Packs the arguments in the order the array overload reads them: [0] id, [1] whether to
        /// load offices, [2] whether a network client should use the web API rather than the
        /// socket.
        /// </summary>
        public static Organization OrganizationGetById(int iOrgId, bool iGetOffices, out Exception iErr, bool iIsWebApi = true)
        {
            return OrganizationGetById(new object[] { iOrgId, iGetOffices, iIsWebApi }, out iErr);
        }

        /// <summary>
        /// Returns an empty new Organization when the row is missing, the reply is empty or an
        /// error occurs, so callers must check iErr or the Id rather than test for null.
        /// </summary>
        public static Organization OrganizationGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Organization tOrg = new Organization();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                if (Convert.ToBoolean(iArgs[2]))
                {
                    // The whole argument array is sent as JSON. For example, org 5 with offices
                    // over the web API serializes as [5,true,true].
                    string tArgs = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                    
                    tArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("OrganizationGetById"), tArgs, MethodType.post, out iErr, "");

                    // A blank reply leaves tOrg as the empty Organization created above.
                    if (iErr == null && !string.IsNullOrWhiteSpace(tArgs))
                    {
                        tOrg = Newtonsoft.Json.JsonConvert.DeserializeObject<Organization>(tArgs);
                    }
                }
                else
                {
                    int tOrgId = Convert.ToInt32(iArgs[0]);
                    bool tGetOffices = Convert.ToBoolean(iArgs[1]);
                    // o carries the id and the offices flag separated by a comma. For example, org
                    // 5 with offices gives o='5,1'.
                    string tBufferStr = "<r C='o.gbi' o='" + tOrgId.ToString() + ","
                                                            + (tGetOffices ? 1 : 0).ToString() + "' />";
                    SocketException ex = null;

                    tBufferStr = VSocket.VSocketRef.SocketSend(tBufferStr, ref iErr, ref ex);
                    if (ex == null && iErr == null)
                        tOrg = new Organization(tBufferStr);
                }
            }
            else
            {
                int tOrgId = Convert.ToInt32(iArgs[0]);
                bool tGetOffices = Convert.ToBoolean(iArgs[1]);
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // The id is an int turned into digits, so only a number ends up in the WHERE
                // clause. The short aliases are the column names the row carries when it is passed
                // to new Organization(orgReader). Unlike the search query, this one also selects
                // edu_access and inst.
                SqlCommand orgCommand = new SqlCommand("SELECT a.id, CONVERT(NVARCHAR(200), DecryptByPassPhrase(@ramz, a.name)) AS n, " +
                    " CONVERT(NVARCHAR(200), DecryptByPassPhrase(@ramz, a.address)) AS a, " +
                    " CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.email)) AS e, " +
                    " CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.contact)) AS c, " +
                    " CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.logo)) AS l, a.kilid, a.web_access, a.edu_access, a.inst " +
                    " FROM Organizations AS a WHERE a.id = " + tOrgId.ToString(), sqlConn);
                orgCommand.CommandType = CommandType.Text;
                orgCommand.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
                SqlDataReader orgReader = null;
                try
                {
                    orgReader = orgCommand.ExecuteReader();
                    // Only the first matching row is read. With no row, tOrg stays empty and iErr
                    // stays null.
                    if (orgReader.HasRows)
                    {
                        orgReader.Read();
                        tOrg = new Organization(orgReader);
                        // Offices come from a separate OfficeDAO call, which writes its own result
                        // into iErr and so sets it back to null when that load succeeds.
                        if (tGetOffices)
                            tOrg.Offices = OfficeDAO.OfficeGetByOrgId(tOrgId, out iErr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (orgReader != null)
                    {
                        orgReader.Close();
                        orgReader.Dispose();
                    }

                    if (orgCommand != null)
                        orgCommand.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return tOrg;
        }
        
        /// <summary>
        /// Maps a terminal id to its organization id. The result is -1 when no terminal row is
        /// found or an error occurs before a value is read.
        /// </summary>
        public static int GetIdByTerId(int iTerId, out Exception err)
        {
            err = null;
            int orgId = -1;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string tBufferStr = "<r C='o.gibti' o='" + iTerId.ToString() + "' />";
                SocketException ex = null;

                tBufferStr = VSocket.VSocketRef.SocketSend(tBufferStr, ref err, ref ex);
                // The socket reply is decrypted with Transform.Decrypt using Ramz.dnaRamz and
                // Ramz.rnaRamz before parsing. int.TryParse writes 0 when parsing fails, so an
                // unparsable reply yields 0 rather than -1.
                if (ex == null && err == null)
                    int.TryParse(Transform.Decrypt(tBufferStr, Ramz.dnaRamz, Ramz.rnaRamz), out orgId);
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand termCommand = new SqlCommand("SELECT org_id FROM Terminals WHERE id = " + iTerId.ToString(), sqlConn);
                termCommand.CommandType = CommandType.Text;
                SqlDataReader termReader = null;

                try
                {
                    termReader = termCommand.ExecuteReader();
                    if (termReader.HasRows)
                    {
                        termReader.Read();
                        orgId = Convert.ToInt32(termReader["org_id"]);
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (termReader != null)
                    {
                        termReader.Close();
                        termReader.Dispose();
                    }

                    if (termCommand != null)
                        termCommand.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return orgId;
        }
        
        /// <summary>
        /// Uses the shared VSocket.VSocketRef as the socket argument.
        /// </summary>
        public static List<Organization> OrganizationSearch(string iFilter, bool iGetOffices, out Exception err)
        {
            return OrganizationSearch(VSocket.VSocketRef, iFilter, iGetOffices, out err);
        }

        /// <summary>
        /// Finds organizations whose decrypted name contains iFilter, ordered by decrypted name,
        /// and can load each one's offices too. Because the filter is placed between '%' wildcards,
        /// "ab" matches a name such as "Cabin", and any % or _ typed in the filter also acts as a
        /// LIKE wildcard.
        /// </summary>
        public static List<Organization> OrganizationSearch(object iSocket, string iFilter, bool iGetOffices, out Exception err)
        {
            err = null;
            List<Organization> orgs = new List<Organization>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException ex = null;

                // The filter is HTML-encoded so it cannot break the XML envelope. For example
                // "A&B" is sent as "A&amp;B".
                string tBufferStr = "<r C='o.se' o='" + (iGetOffices ? 1 : 0).ToString() + "'><f>" + System.Web.HttpUtility.HtmlEncode(iFilter) + "</f></r>";
                if (iSocket is SocketBase)
                    tBufferStr = ((SocketBase)iSocket).SendRecieveString(tBufferStr, ref err);
                else                
                    tBufferStr = VSocket.VSocketRef.SocketSend(tBufferStr, ref err, ref ex);
                if (ex == null && err == null)
                {
                    XmlDocument tDoc = new XmlDocument();
                    // Each child of the reply's root element becomes one Organization, so a root
                    // with no children gives an empty list. This branch has no try block, so a
                    // reply that is not well-formed XML throws out of the method.
                    tDoc.LoadXml(tBufferStr);
                    foreach (XmlNode tNd in tDoc.DocumentElement.ChildNodes)
                        orgs.Add(new Organization(tNd));
                }
            }
            else
            {
                // This query selects no edu_access or inst columns, so organizations found by
                // search carry fewer fields than those returned by OrganizationGetById.
                string sql = "SELECT a.id, CONVERT(NVARCHAR(200), DecryptByPassPhrase(@ramz, a.name)) AS n, " +
                    " CONVERT(NVARCHAR(200), DecryptByPassPhrase(@ramz, a.address)) AS a, " +
                    " CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.email)) AS e, " +
                    " CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.contact)) AS c, " +
                    " CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.logo)) AS l, a.kilid, a.web_access " +
                    " FROM Organizations AS a " +
                    " WHERE CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.name)) LIKE '%' + @filter + '%' " +
                    " ORDER BY CONVERT(NVARCHAR(100), DecryptByPassPhrase(@ramz, a.name))";
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand orgCommand = new SqlCommand(sql, sqlConn);
                orgCommand.CommandType = CommandType.Text;
                orgCommand.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
                // A null filter becomes empty, turning the condition into LIKE '%%', which matches
                // every row whose decrypted name is not null.
                orgCommand.Parameters.Add("@filter", SqlDbType.NVarChar).Value = iFilter ?? string.Empty;
                SqlDataReader orgReader = null;

                try
                {
                    orgReader = orgCommand.ExecuteReader();

                    if (orgReader.HasRows)
                    {
                        while (orgReader.Read())
                        {
                            Organization org = new Organization(orgReader);
                            // Every office load overwrites err, so when several organizations are
                            // read, only the outcome of the last office load is left in err.
                            if (iGetOffices)
                                org.Offices = OfficeDAO.OfficeGetByOrgId(org.Id, out err);
                            orgs.Add(org);
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (orgReader != null)
                    {
                        orgReader.Close();
                        orgReader.Dispose();
                    }

                    if (orgCommand != null)
                        orgCommand.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return orgs;
        }
                
        /// <summary>
        /// Fetches one of an organization's keys, chosen by iKilidType. It returns a default
        /// RSAKilid when nothing is found or an error occurs.
        /// </summary>
        public static RSAKilid GetKilid(int iOrgId, KilidTypes iKilidType, out Exception err)
        {
            err = null;
            RSAKilid tKilid = new RSAKilid();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The key type goes out as the enum's numeric value after the organization id,
                // separated by a comma.
                string tBufferStr = "<r C='o.gk' o='" + iOrgId.ToString() + "," + ((short)iKilidType).ToString() + "' />";
                SocketException ex = null;

                string tResponse = VSocket.VSocketRef.SocketSend(tBufferStr, ref err, ref ex);
                tBufferStr = null;

                if (ex == null && err == null)
                    tKilid = new RSAKilid(tResponse, iKilidType);
            }
            else
            {
                string selectQuery = "";
                // Symmetric reads column symm and Asymmetric reads column asymm. Any other value
                // leaves the query empty, and executing an empty command raises an exception that
                // lands in err.
                if (iKilidType == KilidTypes.Symmetric)
                    selectQuery = "SELECT symm FROM Organizations WHERE id = " + iOrgId.ToString();
                else if (iKilidType == KilidTypes.Asymmetric)
                    selectQuery = "SELECT asymm FROM Organizations WHERE id = " + iOrgId.ToString();
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand keyComm = new SqlCommand(selectQuery, sqlConn);
                keyComm.CommandType = CommandType.Text;
                SqlDataReader keyDR = null;
                try
                {
                    keyDR = keyComm.ExecuteReader();
                    if (keyDR.HasRows)
                    {
                        keyDR.Read();
                        // The key type is passed along with the row, since the constructor
                        // receives a reader holding only the one selected column.
                        tKilid = new RSAKilid(keyDR, iKilidType);
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (keyDR != null)
                    {
                        keyDR.Close();
                        keyDR.Dispose();
                    }
                    if (keyComm != null)
                        keyComm.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return tKilid;
        }

        /// <summary>
        /// Returns the lowest id among the organization's terminals that have office_id 0 and
        /// status 0. The result is -1 only when an error stops it before a value is read.
        /// </summary>
        public static int NxtTer(int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            int tTerId = -1;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string tBufferStr = "<r C='o.nt' o='" + iOrgId.ToString() + "' />";
                SocketException ex = null;

                string tResponse = VSocket.VSocketRef.SocketSend(tBufferStr, ref ioErr, ref ex);
                tBufferStr = null;

                // int.TryParse writes 0 when parsing fails, so a non-numeric reply gives 0.
                if (ex == null && ioErr == null)
                    int.TryParse(tResponse, out tTerId);
            }
            else
            {
                // MIN over no rows still yields one row whose value is NULL. That makes HasRows
                // true, ToString gives an empty string and TryParse sets tTerId to 0, so "no
                // matching terminal" shows up as 0 rather than -1.
                string selectQuery = "SELECT MIN(id) AS ter_id FROM TERMINALS WHERE org_id = " + iOrgId.ToString() + " AND office_id = 0 AND status = 0";
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand keyComm = new SqlCommand(selectQuery, sqlConn);
                keyComm.CommandType = CommandType.Text;
                SqlDataReader keyDR = null;
                try
                {
                    keyDR = keyComm.ExecuteReader();
                    if (keyDR.HasRows)
                    {
                        keyDR.Read();
                        int.TryParse(keyDR["ter_id"].ToString(), out tTerId);
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (keyDR != null)
                    {
                        keyDR.Close();
                        keyDR.Dispose();
                    }
                    if (keyComm != null)
                        keyComm.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return tTerId;
        }
        
        /// <summary>
        /// Returns the organization's inst value, from the socket reply or from the OrgGetInst
        /// stored procedure, and an empty string when there is no row or an error occurs.
        /// </summary>
        public static string GetInst(int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            string tInst = string.Empty;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string tBufferStr = "<r C='o.gi' o='" + iOrgId.ToString() + "' />";
                SocketException ex = null;

                string tResponse = VSocket.VSocketRef.SocketSend(tBufferStr, ref ioErr, ref ex);
                tBufferStr = null;

                if (ex == null && ioErr == null)
                    tInst = tResponse;
            }
            else
            {
                string selectQuery = "OrgGetInst";
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand orgComm = new SqlCommand(selectQuery, sqlConn);
                orgComm.CommandType = CommandType.StoredProcedure;
                SqlDataReader orgDR = null;
                orgComm.Parameters.Add("@org_id", SqlDbType.Int);
                orgComm.Parameters["@org_id"].Value = iOrgId;
                try
                {
                    orgDR = orgComm.ExecuteReader();
                    if (orgDR.HasRows)
                    {
                        orgDR.Read();
                        // A NULL inst column turns into an empty string through DBNull's ToString.
                        tInst = orgDR["inst"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (orgDR != null)
                    {
                        orgDR.Close();
                        orgDR.Dispose();
                    }
                    if (orgComm != null)
                        orgComm.Dispose();
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return tInst;
        }
        
        /// <summary>
        /// Lists, in ascending order, the distinct positive org_id values found in Offices. The
        /// network path returns the same set as comma-separated text.
        /// </summary>
        public static List<int> GetEnterpriseOrgIds(out Exception err)
        {
            err = null;
            List<int> orgIds = new List<int>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException ex = null;

                string tBufferStr = "<r C='o.ge' o='' />";
                tBufferStr = VSocket.VSocketRef.SocketSend(tBufferStr, ref err, ref ex);
                if (ex == null && err == null)
                {
                    XmlDocument tDoc = new XmlDocument();
                    tDoc.LoadXml(tBufferStr);
                    // The root's text is split on commas. For example, "3,8,12" becomes [3, 8,
                    // 12], and empty text gives an empty list. A piece that is not an integer
                    // makes Convert.ToInt32 throw out of the method, since this branch has no try
                    // block.
                    if (tDoc.DocumentElement.InnerText != "")
                    {
                        foreach (string tId in tDoc.DocumentElement.InnerText.Split(','))
                            orgIds.Add(Convert.ToInt32(tId));
                    }
                }
            }
            else
            {
                string sql = "SELECT DISTINCT org_id FROM Offices WHERE (org_id > 0) ORDER BY org_id";
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand orgCommand = new SqlCommand(sql, sqlConn);
                orgCommand.CommandType = CommandType.Text;
                SqlDataReader orgReader = null;

                try
                {
                    orgReader = orgCommand.ExecuteReader();

                    if (orgReader.HasRows)
                    {
                        while (orgReader.Read())
                        {
                            orgIds.Add(Convert.ToInt32(orgReader["org_id"]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (orgReader != null)
                    {
                        orgReader.Close();
                        orgReader.Dispose();
                    }

                    if (orgCommand != null)
                        orgCommand.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return orgIds;
        }
        
        /// <summary>
        /// Always writes to the database, with no network branch. The value is upper-cased and then
        /// encrypted with Transform.Encrypt before storage, and iKilid must not be null because
        /// ToUpper runs before the try block.
        /// </summary>
        public static bool SetKilid(int iOrgId, string iKilid, out Exception err)
        {
            string sql = "UPDATE Organizations SET kilid = @kilid WHERE id = " + iOrgId.ToString();
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand kilidComm = new SqlCommand(sql, sqlConn);
            kilidComm.CommandType = CommandType.Text;
            // If Encrypt returns null, an empty string is stored instead.
            kilidComm.Parameters.Add("@kilid", SqlDbType.NVarChar).Value = (object)Transform.Encrypt(iKilid.ToUpper(), Ramz.dnaRamz, Ramz.rnaRamz) ?? string.Empty;
            err = null;
            bool tRes = false;

            try
            {
                kilidComm.ExecuteNonQuery();
                // true means the statement ran, not that a row changed; an id with no matching row
                // still returns true.
                tRes = true;
            }
            catch (Exception ex)
            {
                err = ex;
            }
            finally
            {
                if (kilidComm != null)
                    kilidComm.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return tRes;
        }
        
        /// <summary>
        /// Stores a web-access string either on the organization or on one of its offices. An
        /// iOrgId below 1 returns false without touching the database, and a null iWebAccess is
        /// stored as an empty string.
        /// </summary>
        public static bool SetWebAccess(int iOrgId, int iOff_id, string iWebAccess, out Exception ioErr)
        {
            ioErr = null;

            if (iOrgId < 1)
            {
                return false;
            }

            // Office id 0 becomes -1. Either value falls into the organization-level branch below.
            if(iOff_id == 0)
            {
                iOff_id = -1;
            }

            string sqlQuery = string.Empty;
            // IF office is not supplied, then save Org as default in Organizations table
            if (iOff_id < 1)
            {
                // For example, (5, 0) updates Organizations row 5, while (5, 12) updates Offices
                // row 12 only when that office's org_id is 5.
                sqlQuery = "UPDATE Organizations SET web_access = @web_access WHERE id = " + iOrgId.ToString();
            }
            else // otherwise save it against office
            {
                sqlQuery = "UPDATE Offices SET web_access = @web_access WHERE id = " + iOff_id.ToString()
                + " AND org_id = " + iOrgId.ToString();
            }

            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand orgComm = new SqlCommand(sqlQuery, sqlConn);
            orgComm.CommandType = CommandType.Text;
            orgComm.Parameters.Add("@web_access", SqlDbType.NVarChar).Value = iWebAccess ?? string.Empty;
            
            bool tRes = false;
            try
            {
                orgComm.ExecuteNonQuery();
                // As with the other setters, true reports that the update ran, even if its WHERE
                // clause matched no row.
                tRes = true;
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (orgComm != null)
                    orgComm.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return tRes;
        }

        /// <summary>
        /// Writes edu_access on the Organizations row only. iOff_id does not change which row is
        /// updated, and a null iEduAccess is stored as an empty string.
        /// </summary>
        public static bool SetEduAccess(int iOrgId, int iOff_id, string iEduAccess, out Exception ioErr)
        {
            ioErr = null;

            if (iOrgId < 1)
            {
                return false;
            }
            
            string sqlQuery = "UPDATE Organizations SET edu_access = @edu_access WHERE id = " + iOrgId.ToString();

            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand orgComm = new SqlCommand(sqlQuery, sqlConn);
            orgComm.CommandType = CommandType.Text;
            orgComm.Parameters.Add("@edu_access", SqlDbType.NVarChar).Value = iEduAccess ?? string.Empty;

            bool tRes = false;
            try
            {
                orgComm.ExecuteNonQuery();
                tRes = true;
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (orgComm != null)
                    orgComm.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return tRes;
        }

        /// <summary>
        /// Runs the CopyOrgFromCpToIMS stored procedure for one organization on the main
        /// connection.
        /// </summary>
        public static bool CopyOrgFromCpToIMS(int iOrgId, out Exception ioErr)
        {
            ioErr = null;

            bool tRes = false;
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand orgComm = new SqlCommand("CopyOrgFromCpToIMS", sqlConn);
            orgComm.CommandType = CommandType.StoredProcedure;
            orgComm.Parameters.Add("@org_id", SqlDbType.Int);
            orgComm.Parameters["@org_id"].Value = iOrgId;
            try
            {
                // Success requires a positive affected-row count. If the procedure suppresses row
                // counts, ExecuteNonQuery returns -1 and the result is false.
                tRes = orgComm.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (orgComm != null)
                    orgComm.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return tRes;
        }
        
        /// <summary>
        /// Unlike the other methods, this one connects through ConnectionManager.SqlIMSConnect. It
        /// returns the lowest Organizations id with cus_id 2 and an empty email, or -1 when none
        /// exists or the query fails.
        /// </summary>
        public static int GetNextPlaceholderOrgId(out Exception ioErr)
        {
            ioErr = null;
            int tPlaceholderOrgId = -1;

            SqlConnection sqlConn = ConnectionManager.SqlIMSConnect();
            SqlCommand orgComm = new SqlCommand("SELECT TOP(1) id FROM Organizations WHERE cus_id = 2 AND email = '' ORDER BY id", sqlConn);
            orgComm.CommandType = CommandType.Text;
            SqlDataReader orgDR = null;
            try
            {
                orgDR = orgComm.ExecuteReader();
                if (orgDR.HasRows)
                {
                    orgDR.Read();
                    tPlaceholderOrgId = Convert.ToInt32(orgDR["id"]);
                }
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            finally
            {
                if (orgComm != null)
                    orgComm.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return tPlaceholderOrgId;
        }
        public static int GetOrgIdByMessagingContactNumber(string iContactNumber, ref bool isPatientContact, out Exception ioErr)
        {
            ioErr = null;
            return -1;
        }

        /// <summary>
        /// Retrieves Org's exclusion
        /// </summary>
        public static ExclusionOrg ExclusionOrgGet(int iOrgId, int iTableId, string iTableName, int iType, StatusType iStatusType, out Exception iErr)
        {
            // Packs the arguments in the order documented on the array overload, with the status
            // left as the enum value.
            return ExclusionOrgGet(new object[] { iOrgId, iTableId, iTableName, iType, iStatusType }, out iErr);
        }

        /// <summary>
        /// Retrieves Org's exclusion
        /// </summary>
        /// <param name="iArgs">
        /// iArgs[0] orgId
        /// iArgs[1] tableId
        /// iArgs[2] tableName
        /// iArgs[3] type
        /// iArgs[4] status type
        /// </param>
        public static ExclusionOrg ExclusionOrgGet(object[] iArgs, out Exception iErr)
        {
            // A network client always uses the web API here, never the socket. An empty
            // ExclusionOrg is returned when there is no row, the reply is blank or an error
            // occurs.
            iErr = null;
            ExclusionOrg tEO = new ExclusionOrg();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string tMethod = "ExclusionOrgGet";
                // The whole argument array is serialized as JSON, in the same order the database
                // branch reads it back.
                string tArgs = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                string tApi = "DAO";

                tArgs = GenericWebApi.SendWebApiRequest(tApi, GenericWebApi.GetCaller(tMethod), tArgs, MethodType.post, out iErr, "");

                if (iErr == null && !string.IsNullOrWhiteSpace(tArgs))
                {
                    tEO = Newtonsoft.Json.JsonConvert.DeserializeObject<ExclusionOrg>(tArgs);
                }
            }
            else
            {
                int tOrgId = Convert.ToInt32(iArgs[0]);
                int tTableId = Convert.ToInt32(iArgs[1]);
                string tTableName = Convert.ToString(iArgs[2]);
                int tTyp = Convert.ToInt32(iArgs[3]);
                // Convert.ToInt16 accepts the boxed StatusType from the typed overload as well as
                // a plain number, and the enum is rebuilt from that value.
                StatusType tSt = (StatusType)Convert.ToInt16(iArgs[4]);

                SqlConnection tSqlConn = null;
                SqlCommand tSqlComm = null;
                SqlDataReader tSqlDr = null;
                string tSqlStatement = "ExclusionOrgsGet";

                tSqlConn = ConnectionManager.SqlConnect();
                tSqlComm = new SqlCommand(tSqlStatement, tSqlConn);
                tSqlComm.CommandType = CommandType.StoredProcedure;
                tSqlComm.Parameters.Add("@orgId", SqlDbType.Int).Value = tOrgId;
                tSqlComm.Parameters.Add("@typ", SqlDbType.Int).Value = tTyp;
                tSqlComm.Parameters.Add("@tableId", SqlDbType.Int).Value = tTableId;
                // The status goes to the procedure as the enum's numeric value.
                tSqlComm.Parameters.Add("@status", SqlDbType.Int).Value = (short)tSt;
                tSqlComm.Parameters.Add("@tableName", SqlDbType.VarChar).Value = tTableName;
                try
                {
                    tSqlDr = tSqlComm.ExecuteReader();
                    if (tSqlDr.HasRows)
                    {
                        // Only the first row returned by ExclusionOrgsGet is used.
                        tSqlDr.Read();
                        tEO = new ExclusionOrg(tSqlDr);
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (tSqlDr != null)
                    {
                        tSqlDr.Close();
                        tSqlDr.Dispose();
                    }                   

                    if (tSqlComm != null)
                    {
                        tSqlComm.Dispose();
                    }

                    if (tSqlConn != null)
                    {
                        tSqlConn.Close();
                        tSqlConn.Dispose();
                    }
                }
            }
            return tEO;
        }        
    }
}
