/*
 * Reads and writes client groups (including each group's default client and default user) and
 * client sessions. Most operations come as a typed overload that packs its arguments into an
 * object array, plus an object-array overload that does the work. When AppSettings marks the
 * process as networked and not the server, the array is serialized to JSON and sent through
 * GenericWebApi, and the reply is deserialized into the return type. Otherwise the method runs SQL
 * directly on a connection from ConnectionManager, decrypting stored client names with
 * DecryptByPassPhrase and Ramz.spRamz. SQL failures are caught and returned through iErr, and
 * group lookups chain into ClientsGetByGrpId, which loads contacts and locations for each client.
 */
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {

        /// <summary>
        /// Returns every client of one group within one organization, ordered by client id, with
        /// each client's contacts and locations filled in. iArgs must be {groupId, orgId}. If
        /// nothing matches or the query fails, the result is an empty list, and any SQL error is in
        /// iErr.
        /// </summary>
        public static List<Client> ClientsGetByGrpId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Client> lRetVal = new List<Client>();

            // This test picks the path: a networked process that is not the server forwards the
            // call over the web API, while a server or standalone process queries the database
            // itself.
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                // The whole argument array is sent as JSON and the reply text replaces lJsonIn.
                // The reply is only deserialized when no error came back and the text is not
                // blank, so a failed request returns the empty list created above.
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<List<Client>>(lJsonIn);
                }
            }
            else
            {
                // Convert is used instead of a cast because, when the array has come through JSON,
                // whole numbers arrive as long rather than int, and a direct (int) unboxing of a
                // long would throw.
                int lGroupId = System.Convert.ToInt32(iArgs[0]);
                int lOrgId = System.Convert.ToInt32(iArgs[1]);

                SqlConnection lCon = ConnectionManager.SqlConnect();
                // The encrypted name columns efn, emn and eln are decrypted in SQL with the pass
                // phrase from Ramz.spRamz and returned as fn, mn and ln, which the Client reader
                // constructor can then read alongside a.*. The group and organization ids are
                // inserted as the text of already converted ints.
                SqlCommand lCmd = new SqlCommand(
                    "SELECT a.*, CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.efn)) AS fn,  CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.emn)) AS mn,  CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.eln)) AS ln  FROM cClient AS a WHERE a.org_id = " + lOrgId.ToString() + " AND a.group_id = " + lGroupId.ToString() + " ORDER BY a.id", lCon);

                lCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        // Each row becomes one Client. Contacts and locations are fetched inside
                        // the loop, so a group of N clients costs 2N further queries while this
                        // reader is still open on its own connection.
                        while (lRdr.Read())
                        {
                            Client lClient = new Client(lRdr);
                            // The empty string is passed as the contacts filter. Both calls write
                            // to iErr, so after the loop iErr reflects only the last call made,
                            // and an error from an earlier client can be replaced by null.
                            lClient.Contacts = ClientGetContacts(lClient.Id, "", out iErr);
                            lClient.Locations = GetLocations(lClient.Id, out iErr);
                            lRetVal.Add(lClient);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Any exception from executing or reading stops the loop, and the clients
                    // added so far are still returned alongside the error.
                    iErr = Ex;
                }
                finally
                {
                    // The reader is closed first, then the command and connection, so cleanup runs
                    // whether the query succeeded or threw.
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Retorna el cliente por defecto de un grupo de clientes.
        /// </summary>
        /// <param name="iClientGroupId">El id del grupo del cliente.</param>
        /// <param name="iOrgId">El Id de la organización.</param>
        /// <param name="iGetContacts">Trae los contactos.</param>
        /// <param name="iGetLocations">Trae las localizaciones.</param>
        /// <returns></returns>
        public static Client ClientGetDefaultForGroup(int iClientGroupId, int iOrgId, bool iGetContacts,
            bool iGetLocations, out Exception iErr)
        {
            // Packs the typed arguments in the order the object-array overload reads them: group
            // id, organization id, load contacts, load locations.
            return ClientGetDefaultForGroup(new object[] { iClientGroupId, iOrgId, iGetContacts, iGetLocations }, out iErr);
        }


        /// <summary>
        /// Retorna el cliente por defecto de un grupo de clientes.
        /// </summary>
        /// <param name="iArgs">The i arguments.  {iClientGroupId, iOrgId, iGetContacts, iGetLocations}</param>
        /// <returns></returns>
        public static Client ClientGetDefaultForGroup(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Starts as an empty Client, so the caller gets an object with default values rather
            // than null when the group has no default client or the query fails.
            Client lRetVal = new Client();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<Client>(lJsonIn);
                }
            }
            else
            {
                int lClientGroupId = System.Convert.ToInt32(iArgs[0]);
                int lOrgId = System.Convert.ToInt32(iArgs[1]);
                // The two flags control whether the follow-up queries for contacts and locations
                // run. When they are false, those properties stay as the Client constructor left
                // them.
                bool lGetContacts = System.Convert.ToBoolean(iArgs[2]);
                bool lGetLocations = System.Convert.ToBoolean(iArgs[3]);
                SqlConnection lCon = ConnectionManager.SqlConnect();
                // The INNER JOIN through defClient_id returns a row only when the group exists in
                // that organization and has a default client set. A group whose defClient_id is
                // NULL therefore yields the empty Client from above.
                SqlCommand lCmd = new SqlCommand(
                    "SELECT b.*, CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.efn)) AS fn,  CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.emn)) AS mn,  CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.eln)) AS ln  FROM cClientGroups a  INNER JOIN cClient b on a.defClient_id = b.id  WHERE a.id = " + lClientGroupId.ToString() + " AND a.org_id = " + lOrgId.ToString(), lCon);

                lCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        // Only the first row is read. With the id and organization filter, at most
                        // one group matches, so at most one default client is returned.
                        lRdr.Read();
                        lRetVal = new Client(lRdr);

                        if (lGetContacts)
                        {
                            // As in ClientsGetByGrpId, the contacts filter is empty. If both flags
                            // are set, iErr holds the result of the locations call.
                            lRetVal.Contacts = ClientGetContacts(lRetVal.Id, "", out iErr);
                        }

                        if (lGetLocations)
                        {
                            lRetVal.Locations = GetLocations(lRetVal.Id, out iErr);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }

        #region SAVE

        /// <summary>
        /// Crea y guarda un grupo de un cliente.
        /// </summary>
        /// <param name="iClientGroup">Un grupo de cliente.</param>
        /// <param name="iErr">El error.</param>
        /// <returns>Un <see cref="ClientGroup"/></returns>
        public static ClientGroup ClientGroupSave(ClientGroup iClientGroup, out Exception iErr)
        {
            // Wraps the single group in a one-element array, which is the shape
            // ClientGroupSave(object[]) reads from index 0.
            return ClientGroupSave(new object[] { iClientGroup }, out iErr);
        }


        /// <summary>
        /// Crea y guarda un grupo de un cliente.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iClientGroup}</param>
        /// <returns>Un <see cref="ClientGroup"/></returns>
        public static ClientGroup ClientGroupSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // In the network path this placeholder is replaced by the group the server sends back,
            // with its assigned id. On a failed request the caller receives this empty group.
            ClientGroup lRetVal = new ClientGroup();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                // POST is used for the save, while the lookups in this class send GET.
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientGroup>(lJsonIn);
                }
            }
            else
            {
                // When the group arrives as parsed JSON it is a JObject and must be deserialized
                // into a ClientGroup. A locally passed group is cast directly, so the id written
                // after the save lands on the caller's own object.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientGroup>(iArgs[0].ToString());
                }
                else
                {
                    lRetVal = (ClientGroup)iArgs[0];
                }

                // No Open call follows, so the commands here rely on ConnectionManager.SqlConnect
                // handing back an already open connection.
                SqlConnection lCon = ConnectionManager.SqlConnect();
                SqlCommand lCmd = new SqlCommand("ClientGroupSave", lCon);
                lCmd.CommandType = CommandType.StoredProcedure;
                lCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lRetVal.OrgId;
                lCmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = lRetVal.Name;
                lCmd.Parameters.Add("@defClient_id", SqlDbType.Int).Value = lRetVal.DefClientId;
                // @id is both input and output: the group's current Id is sent to the
                // ClientGroupSave procedure, and whatever value the procedure leaves in @id is
                // read back after execution.
                lCmd.Parameters.Add("@id", SqlDbType.Int); lCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput; lCmd.Parameters["@id"].Value = lRetVal.Id;

                try
                {
                    lCmd.ExecuteNonQuery();
                    // Copying @id back means a group saved through here carries the database id
                    // the procedure returned. If ExecuteNonQuery throws, this line is skipped and
                    // Id keeps its old value.
                    lRetVal.Id = System.Convert.ToInt32(lCmd.Parameters["@id"].Value);
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }
        #endregion END SAVE

        /// <summary>
        /// Returns one group by id within an organization, and optionally its member clients.
        /// </summary>
        public static ClientGroup ClientGroupGetById(int iClientGroupId, int iOrgId, bool iGetClients, out Exception iErr)
        {
            // Packs the arguments as {groupId, orgId, loadClients} for the object-array overload.
            return ClientGroupGetById(new object[] { iClientGroupId, iOrgId, iGetClients }, out iErr);
        }


        public static ClientGroup ClientGroupGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Stays an empty ClientGroup when no group matches the id and organization, or when
            // the query fails.
            ClientGroup lRetVal = new ClientGroup();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientGroup>(lJsonIn);
                }
            }
            else
            {
                int lGrpId = System.Convert.ToInt32(iArgs[0]);
                int lOrgId = System.Convert.ToInt32(iArgs[1]);
                bool lGetClients = System.Convert.ToBoolean(iArgs[2]);

                SqlConnection lCon = ConnectionManager.SqlConnect();
                // The LEFT OUTER JOINs keep the group row even with no default client or default
                // user. Each display name is built as title id, first, middle and last name joined
                // by '|', for example "3|Ana|María|Pérez". Under SQL Server's default null
                // handling, a missing default client, user or name part makes the whole
                // concatenated value NULL.
                SqlCommand lCmd = new SqlCommand("SELECT a.*,  CONVERT(VARCHAR, b.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.emn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.eln)) AS defClient_name,  CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.middleName+ '|' + c.lastName defUser_name  FROM cClientGroups a  LEFT OUTER JOIN cClient b on a.defClient_id = b.id  LEFT OUTER JOIN Users c on a.defUser_id = c.id  WHERE a.id = " + lGrpId.ToString() + " AND a.org_id = " + lOrgId.ToString(), lCon);

                lCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        lRdr.Read();
                        lRetVal = new ClientGroup(lRdr);

                        // Member clients are loaded only on request. ClientsGetByGrpId also
                        // fetches contacts and locations for every member, which can cost many
                        // queries.
                        if (lGetClients)
                        {
                            lRetVal.Clients = ClientsGetByGrpId(lGrpId, lOrgId, out iErr);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }



        /// <summary>
        /// Busca por criterio un grupo de un cliente.
        /// </summary>
        /// <param name="iFilter">El criterio de búsqueda.</param>
        /// <param name="iOrgId">El Id de la organización.</param>
        /// <returns></returns>
        public static List<ClientGroup> ClientGroupSearch(string iFilter, int iOrgId, out Exception iErr)
        {
            // Packs {filter, orgId} for the object-array overload.
            return ClientGroupSearch(new object[] { iFilter, iOrgId }, out iErr);
        }


        /// <summary>
        /// Busca por criterio un grupo de un cliente.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iFilter, iOrgId}</param>
        /// <returns></returns>
        public static List<ClientGroup> ClientGroupSearch(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Returns all groups in the organization whose name contains the filter text, each
            // with its default client and default user display names and its member clients.
            List<ClientGroup> lRetVal = new List<ClientGroup>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<List<ClientGroup>>(lJsonIn);
                }
            }
            else
            {
                string lFilter = System.Convert.ToString(iArgs[0]);
                int lOrgId = System.Convert.ToInt32(iArgs[1]);

                SqlConnection lCon = ConnectionManager.SqlConnect();
                // Unlike ClientGroupGetById, these display names leave out the middle name, so
                // they look like "3|Ana|Pérez". The filter is wrapped in wildcards: a filter of
                // "Nor" matches group names such as "North" or "Norway Office".
                SqlCommand lCmd = new SqlCommand("SELECT a.*,  CONVERT(VARCHAR, b.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.eln)) AS defClient_name,  CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName defUser_name  FROM cClientGroups a  LEFT OUTER JOIN cClient b on a.defClient_id = b.id  LEFT OUTER JOIN Users c on a.defUser_id = c.id  WHERE a.name LIKE '%' + @filter + '%' AND a.org_id = " + lOrgId.ToString(), lCon);

                lCmd.CommandType = CommandType.Text;
                // The filter goes in as a parameter, and a null filter becomes the empty string.
                // The pattern then becomes '%%', which matches every group with a non-null name in
                // the organization.
                lCmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = lFilter ?? string.Empty;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            ClientGroup lClientGroup = new ClientGroup(lRdr);
                            // Each matching group triggers its own member lookup, and through it
                            // contact and location queries per client. iErr is overwritten on each
                            // pass, so after the loop it reflects the last group's member lookup.
                            lClientGroup.Clients = ClientsGetByGrpId(lClientGroup.Id, lOrgId, out iErr);
                            lRetVal.Add(lClientGroup);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Asigna el cliente por defecto de un grupo de clientes.
        /// </summary>
        /// <param name="iClientGroupId">El id del grupo del cliente.</param>
        /// <param name="iDefClientId">El id del cliente por defecto.</param>
        /// <returns></returns>
        public static bool ClientGroupSetDefaultClient(int iClientGroupId, int iDefClientId, out Exception iErr)
        {
            // Packs {groupId, defaultClientId}. Passing -1 as the client id clears the default.
            return ClientGroupSetDefaultClient(new object[] { iClientGroupId, iDefClientId }, out iErr);
        }


        /// <summary>
        /// Asigna el cliente por defecto de un grupo de clientes.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iClientGroupId, iDefClientId}</param>
        /// <returns></returns>
        public static bool ClientGroupSetDefaultClient(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Stays false unless the UPDATE executes without an exception. The number of affected
            // rows is not checked, so an id that matches no group still returns true.
            bool lRetVal = false;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<bool>(lJsonIn);
                }
            }
            else
            {
                int lClientGroupId = System.Convert.ToInt32(iArgs[0]);
                int lDefClientId = System.Convert.ToInt32(iArgs[1]);

                SqlConnection lCon = ConnectionManager.SqlConnect();

                string lQryStmt = "";
                // -1 is the sentinel for "no default client" and stores NULL. For example, group 7
                // with -1 becomes "UPDATE cClientGroups SET defClient_id = NULL WHERE id = 7".
                if (lDefClientId == -1)
                {
                    lQryStmt = "UPDATE cClientGroups SET defClient_id = NULL WHERE id = " + lClientGroupId.ToString();
                }
                else
                {
                    // For group 7 and client 12, this builds "UPDATE cClientGroups SET
                    // defClient_id = 12 WHERE id = 7". The update is filtered only by group id,
                    // not by organization.
                    lQryStmt = "UPDATE cClientGroups SET defClient_id = " + lDefClientId.ToString() + " WHERE id = " + lClientGroupId.ToString();
                }

                SqlCommand lCmd = new SqlCommand(lQryStmt, lCon);

                lCmd.CommandType = CommandType.Text;

                try
                {
                    lCmd.ExecuteNonQuery();
                    lRetVal = true;
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }


        /// <summary>
        /// Asigna el usuario por defecto de un grupo de clientes.
        /// </summary>
        /// <param name="iClientGroupId">El id del grupo del cliente.</param>
        /// <param name="iDefUserId">El id del usuario por defecto.</param>
        /// <returns></returns>
        public static bool ClientGroupSetDefaultUser(int iClientGroupId, int iDefUserId, out Exception iErr)
        {
            // Packs {groupId, defaultUserId}. Passing -1 as the user id clears the default user.
            return ClientGroupSetDefaultUser(new object[] { iClientGroupId, iDefUserId }, out iErr);
        }


        /// <summary>
        /// Asigna el usuario por defecto de un grupo de clientes.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iClientGroupId, iDefUserId}</param>
        /// <returns></returns>
        public static bool ClientGroupSetDefaultUser(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool lRetVal = false;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<bool>(lJsonIn);
                }
            }
            else
            {
                int lClientGroupId = System.Convert.ToInt32(iArgs[0]);
                int lDefUserId = System.Convert.ToInt32(iArgs[1]);

                SqlConnection lCon = ConnectionManager.SqlConnect();

                string lQryStmt = "";
                // Follows the same rule as the default client: -1 stores NULL in defUser_id, and
                // any other value is written as given. Success means only that the statement ran
                // without an exception.
                if (lDefUserId == -1)
                {
                    lQryStmt = "UPDATE cClientGroups SET defUser_id = NULL WHERE id = " + lClientGroupId.ToString();
                }
                else
                {
                    lQryStmt = "UPDATE cClientGroups SET defUser_id = " + lDefUserId.ToString() + " WHERE id = " + lClientGroupId.ToString();
                }

                SqlCommand lCmd = new SqlCommand(lQryStmt, lCon);

                lCmd.CommandType = CommandType.Text;

                try
                {
                    lCmd.ExecuteNonQuery();
                    lRetVal = true;
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }




        /// <summary>
        /// Crea y guarda una sesión de un cliente.
        /// </summary>
        /// <param name="iClientSession">Una sesión de cliente.</param>
        /// <param name="iErr">El error.</param>
        /// <returns>Un <see cref="ClientSession"/></returns>
        public static ClientSession ClientSessionSave(ClientSession iClientSession, out Exception iErr)
        {
            // Wraps the session in a one-element array, which ClientSessionSave(object[]) reads
            // from index 0.
            return ClientSessionSave(new object[] { iClientSession }, out iErr);
        }


        /// <summary>
        /// Crea y guarda una sesión de un cliente.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iClientSession}</param>
        /// <returns>Un <see cref="ClientSession"/></returns>
        public static ClientSession ClientSessionSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // In the network path this is replaced by the session the server returns. On failure
            // the caller receives an empty ClientSession.
            ClientSession lRetVal = new ClientSession();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.POST, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientSession>(lJsonIn);
                }
            }
            else
            {
                // As in ClientGroupSave, a JObject comes from JSON and is deserialized into a new
                // object. A locally passed session is cast and then updated in place with its
                // saved id.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientSession>(iArgs[0].ToString());
                }
                else
                {
                    lRetVal = (ClientSession)iArgs[0];
                }

                SqlConnection lCon = ConnectionManager.SqlConnect();
                SqlCommand lCmd = new SqlCommand("ClientSessionSave", lCon);
                lCmd.CommandType = CommandType.StoredProcedure;
                lCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lRetVal.OrgId;
                lCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lRetVal.OffId;
                lCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = lRetVal.UserId;
                lCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = lRetVal.ClientId;
                // Type and Status are sent to the ClientSessionSave procedure as plain ints,
                // alongside the organization, office, user and client ids.
                lCmd.Parameters.Add("@typ", SqlDbType.Int).Value = lRetVal.Type;
                lCmd.Parameters.Add("@status", SqlDbType.Int).Value = lRetVal.Status;
                // @id is declared BigInt and used in both directions: the current Id goes in, and
                // the value the procedure sets is read back after execution.
                lCmd.Parameters.Add("@id", SqlDbType.BigInt); lCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput; lCmd.Parameters["@id"].Value = lRetVal.Id;

                try
                {
                    lCmd.ExecuteNonQuery();
                    lRetVal.Id = System.Convert.ToInt32(lCmd.Parameters["@id"].Value);
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }


        /// <summary>
        /// Busca una sesion de un cliente basado en su id.
        /// </summary>
        /// <param name="iClientSessionId">El id de la sesión del cliente.</param>
        /// <param name="iOrgId">El id de la organización.</param>
        /// <param name="iGetHistItems">Si es <c>TRUE</c> trae los elementos del historial, de lo contrario no.</param>
        /// <param name="iFilter">El criterio de búsqueda.</param>
        /// <returns></returns>
        public static ClientSession ClientSessionGetById(long iClientSessionId, int iOrgId, bool iGetHistItems, string iFilter,
            out Exception iErr)
        {
            // Packs {sessionId, orgId, loadHistItems, filter} for the object-array overload.
            return ClientSessionGetById(new object[] { iClientSessionId, iOrgId, iGetHistItems, iFilter }, out iErr);
        }


        /// <summary>
        /// Busca una sesion de un cliente basado en su id.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iClientSessionId, iOrgId, iGetHistItems, iFilter}</param>
        /// <returns></returns>
        public static ClientSession ClientSessionGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Returns the session with the given id in the given organization, or an empty
            // ClientSession when none matches or the query fails.
            ClientSession lRetVal = new ClientSession();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientSession>(lJsonIn);
                }
            }
            else
            {
                int lClientSessionId = System.Convert.ToInt32(iArgs[0]);
                int lOrgId = System.Convert.ToInt32(iArgs[1]);
                bool lGetHistItems = System.Convert.ToBoolean(iArgs[2]);
                string lFilter = System.Convert.ToString(iArgs[3]);

                SqlConnection lCon = ConnectionManager.SqlConnect();
                // The session id and organization are the only filters. Only columns from
                // cClientSessions are loaded.
                SqlCommand lCmd = new SqlCommand("SELECT a.* FROM cClientSessions a  WHERE a.id = " + lClientSessionId.ToString() + " AND a.org_id = " + lOrgId.ToString(), lCon);

                lCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        lRdr.Read();
                        // The id filter matches at most one row, so only the first Read is needed.
                        lRetVal = new ClientSession(lRdr);
                    }
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }


        /// <summary>
        /// Busca la última sesión activa de un cliente basado en su id.
        /// </summary>
        /// <param name="iClientId">El id del cliente.</param>
        /// <param name="iOrgId">El id de la organización.</param>
        /// <param name="iGetHistItems">Si es <c>TRUE</c> trae los elementos del historial, de lo contrario no.</param>
        /// <param name="iFilter">El criterio de búsqueda.</param>
        /// <returns></returns>
        public static ClientSession ClientSessionGetActiveByClientId(int iClientId, int iOrgId, bool iGetHistItems,
            string iFilter, out Exception iErr)
        {
            // Packs {clientId, orgId, loadHistItems, filter} for the object-array overload.
            return ClientSessionGetActiveByClientId(new object[] { iClientId, iOrgId, iGetHistItems, iFilter }, out iErr);
        }


        /// <summary>
        /// Busca la última sesión activa de un cliente basado en su id.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iClientId, iOrgId, iGetHistItems, iFilter}</param>
        /// <returns></returns>
        public static ClientSession ClientSessionGetActiveByClientId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Returns the client's open session in the organization, or an empty ClientSession
            // when the client has none.
            ClientSession lRetVal = new ClientSession();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<ClientSession>(lJsonIn);
                }
            }
            else
            {
                int lClientId = System.Convert.ToInt32(iArgs[0]);
                int lOrgId = System.Convert.ToInt32(iArgs[1]);
                bool lGetHistItems = System.Convert.ToBoolean(iArgs[2]);
                string lFilter = System.Convert.ToString(iArgs[3]);

                SqlConnection lCon = ConnectionManager.SqlConnect();
                // An active session here is one whose tClosed is NULL and whose status is 1. There
                // is no ORDER BY, so if several rows qualify, the one read first is whichever SQL
                // Server returns first.
                SqlCommand lCmd = new SqlCommand("SELECT * FROM	cClientSessions WHERE client_id = " + lClientId.ToString() + " AND org_id = " + lOrgId.ToString() + " AND tClosed IS NULL AND status = 1", lCon);

                lCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        lRdr.Read();
                        // Only the first qualifying row is turned into a session; any others are
                        // ignored.
                        lRetVal = new ClientSession(lRdr);
                    }
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }


        /// <summary>
        /// Retorna las sesiones de un cliente.
        /// </summary>
        /// <param name="iOrgId">El id de la organización.</param>
        /// <param name="iClientId">El id del cliente.</param>
        /// <param name="iStatus">Trae solo las sesiones con este estado; -1 trae todas.</param>
        /// <param name="iHowManySessionsToGetItems">Especifica cuantas sesiones tomar </param>
        /// <param name="iFilter">El criterio de busqueda.</param>
        /// <returns></returns>
        public static List<ClientSession> ClientSessionGet(int iOrgId, int iClientId, StatusType iStatus, 
            int iHowManySessionsToGetItems, string iFilter, out Exception iErr)
        {
            // Packs {orgId, clientId, status, howMany, filter}. The status enum is placed in the
            // array as is and converted to short on the reading side.
            return ClientSessionGet(new object[] { iOrgId, iClientId, iStatus, iHowManySessionsToGetItems, iFilter }, out iErr);
        }


        /// <summary>
        /// Retorna las sesiones de un cliente.
        /// </summary>
        /// <param name="iArgs">The i arguments. {iOrgId, iClientId, iStatus, iHowManySessionsToGetItems, iFilter}</param>
        /// <returns></returns>
        public static List<ClientSession> ClientSessionGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Returns the client's sessions in ascending id order, optionally narrowed to one
            // status. Any query failure leaves this list empty or partly filled.
            List<ClientSession> lRetVal = new List<ClientSession>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string lJsonIn = JsonConvert.SerializeObject(iArgs);
                lJsonIn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), lJsonIn, MethodType.GET, out iErr);
                if (iErr == null && !String.IsNullOrWhiteSpace(lJsonIn))
                {
                    lRetVal = JsonConvert.DeserializeObject<List<ClientSession>>(lJsonIn);
                }
            }
            else
            {
                int lOrgId = System.Convert.ToInt32(iArgs[0]);
                int lClientId = System.Convert.ToInt32(iArgs[1]);
                // The status goes through Int16 so that both the enum value and a JSON number can
                // be converted, and the same short is then written into the SQL.
                StatusType lStatus = (StatusType)System.Convert.ToInt16(iArgs[2]);
                int lHowManySessionsToGetItems = System.Convert.ToInt32(iArgs[3]);
                string lFilter = System.Convert.ToString(iArgs[4]);

                SqlConnection lCon = ConnectionManager.SqlConnect();
                // The status test lets -1 mean "all". With status -1 the clause becomes "(-1 = -1
                // OR a.status = -1)", which is true for every row. With status 2 it becomes "(-1 =
                // 2 OR a.status = 2)", which keeps only rows with status 2.
                SqlCommand lCmd = new SqlCommand("SELECT a.* FROM cClientSessions a  WHERE a.org_id = " + lOrgId.ToString() + " AND a.client_id = " + lClientId.ToString() + " AND (-1 = " + ((short)lStatus).ToString() + " OR a.status = " + ((short)lStatus).ToString() + ") ORDER BY id ASC", lCon);

                lCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            // Each row becomes a ClientSession in read order, so the list stays
                            // sorted by ascending id as the query returns it.
                            lRetVal.Add(new ClientSession(lRdr));
                        }
                    }

                    int lHowMany = 1;
                    for (int i = lRetVal.Count; i > 0; i--)
                    {
                        ClientSession lTmp = lRetVal[i - 1];
                        lHowMany++;
                        if (lHowMany > lHowManySessionsToGetItems) { break; }
                    }
                }
                catch (Exception Ex)
                {
                    iErr = Ex;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lCmd != null)
                    {
                        lCmd.Dispose();
                    }

                    if (lCon != null)
                    {
                        lCon.Close();
                        lCon.Dispose();
                    }
                }
            }

            return lRetVal;
        }


        /// <summary>
        /// Cierra una sesi&uoacute;n abierta de un cliente.
        /// </summary>
        /// <param name="iClientSessionId">The id of the client session.</param>
        /// <param name="iClientId">The id of the client.</param>
        /// <param name="iUserId">The user's id that is closing the client session.</param>
        /// <param name="iOrgId">The user's organization identifier.</param>
        /// <returns></returns>
        public static bool ClientSessionClose(int iClientSessionId, int iClientId, int iUserId, int iOrgId,
            out Exception iErr)
        {
            // Packs {sessionId, clientId, userId, orgId} in that order for the object-array
            // ClientSessionClose overload.
            return ClientSessionClose(new object[] { iClientSessionId, iClientId, iUserId, iOrgId }, out iErr);
        }
    }
}
