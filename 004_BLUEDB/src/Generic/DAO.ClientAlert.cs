/*
 * Reads and writes client alerts, client notes and client signatures for the static partial
 * ClientDAO. Most public operations come in pairs: a typed overload packs its arguments into an
 * object[], and the object[] overload does the work. On a networked install that is not the
 * server, that overload serialises the array to JSON, sends it to the web API and deserialises the
 * reply. Otherwise it runs SQL directly on a connection opened per call and disposed in finally.
 * Failures come back through the out Exception instead of being thrown, and alerts and notes are
 * filled in further by MedProductDAO and ServiceCodeDAO lookups.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.DB.Briefcase;
using BLUE.DB.Financial;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
        /// <summary>
        /// Returns alerts for a client and for every client linked to it in either direction,
        /// optionally filtered by status. iArgs[0] is the client id and iArgs[1] a StatusType
        /// value, where -1 means any status. When the query finds nothing or fails, the result is
        /// the empty list created below, and the error is reported in iErr.
        /// </summary>
        public static List<ClientAlert> ClientGetAlerts(object[] iArgs, out Exception iErr)
        {
            List<ClientAlert> serial = new List<ClientAlert>();
            iErr = null;

            // A networked non-server install forwards the arguments to the web API under the name
            // given to GetCaller. Servers and non-networked installs fall through to the local SQL
            // branch.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                // The reply replaces jSon. It is deserialised only when no error came back and the
                // text is not blank; otherwise the empty list is returned unchanged.
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientGetAlerts"), jSon, MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) serial = JsonConvert.DeserializeObject<List<ClientAlert>>(jSon);
            }
            else
            {

                // Convert.ToInt32 and Convert.ToInt16 accept both the typed values the overloads
                // pass and the boxed long integers that JSON deserialisation produces for untyped
                // array elements.
                int clientId = Convert.ToInt32(iArgs[0]);
                StatusType status = (StatusType) Convert.ToInt16(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                // The CTE xClients holds the client itself plus every client on the other end of a
                // cClientLinks row, and UNION drops duplicates. Example: for client 5, links 8→5
                // and 5→3 give xClients = {5, 8, 3}, so alerts for all three clients are returned.
                string sql = "WITH xClients(id) AS (SELECT " + clientId + " UNION SELECT id_from FROM cClientLinks WHERE id_to = " + clientId + 
                    " UNION SELECT id_to FROM cClientLinks WHERE id_from = " + clientId + ") ";
                // For the sentinel -1, the condition "-1 = -1" is true, so the status filter is
                // switched off. For any other value, such as 2, it becomes "(-1 = 2 OR status =
                // 2)", and only rows with that exact status match.
                sql += "SELECT * FROM cClientAlert " +
                        " WHERE cClient_id IN (SELECT id FROM xClients) " +
                        " AND (-1 = " + ((short)status) + " OR status = " + ((short)status) + ")";

                SqlCommand cmd = new SqlCommand(sql, con);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)    // The Record EXISTS!!!!
                    {
                        while (reader.Read())
                        {
                            ClientAlert alert = new ClientAlert(reader);
                            // Only alerts with a positive RefId get a reference lookup. For the
                            // two medical-product types, RefObj becomes the product with that id,
                            // and every other type gets RefObj set to null. Alerts with RefId 0 or
                            // below keep whatever the ClientAlert constructor set.
                            if (alert.RefId > 0)
                            {
                                switch (alert.Type)
                                {
                                    case AlertType.MedProductExpiration:
                                    case AlertType.MedProductLowSupply:
                                        // Each product lookup writes its own result into iErr.
                                        // After the loop, iErr therefore holds the outcome of the
                                        // last lookup made, unless the catch below replaces it.
                                        alert.RefObj = MedProductDAO.MedProductGetById(alert.RefId, out iErr);
                                        break;
                                    default:
                                        alert.RefObj = null;
                                        break;
                                }
                            }
                            serial.Add(alert);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception part-way through reading keeps the alerts already added, so the
                    // caller can receive a partial list together with the error.
                    iErr = ex;
                }
                finally
                {
                    // Cleanup runs whether or not the query succeeded. The reader is still null
                    // here if ExecuteReader threw, hence the null check.
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null) cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return serial;
        }

        /// <summary>
        /// Packs the client id and alert type in the order that the object[] overload reads them.
        /// </summary>
        public static List<ClientAlert> AlertsGetByType(int iClientId, AlertType iAlertType, out Exception iErr)
        {
            return AlertsGetByType(new object[] { iClientId, iAlertType }, out iErr);
        }

        /// <summary>
        /// Returns the alerts of one AlertType for exactly one client, ordered by id ascending.
        /// Unlike ClientGetAlerts, it does not widen the search through cClientLinks and has no
        /// status filter. RefObj is filled in the same way as in ClientGetAlerts.
        /// </summary>
        public static List<ClientAlert> AlertsGetByType(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ClientAlert> alerts = new List<ClientAlert>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("AlertsGetByType"), jSon, MethodType.Post, out iErr);

                // A blank reply or an error leaves the empty list in place.
                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) alerts = JsonConvert.DeserializeObject<List<ClientAlert>>(jSon);
            }
            else
            {
                int clientId = Convert.ToInt32(iArgs[0]);
                // The alert type arrives either as an AlertType or as a number from JSON; both
                // convert through Int16 before the cast back to the enum.
                AlertType alertType = (AlertType) Convert.ToInt16(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT a.* FROM cClientAlert a " +
                    " WHERE a.cClient_id = " + clientId + " AND a.tAlert_id = " + ((short)alertType) +
                    " ORDER BY a.id ASC", con);
                cmd.CommandType = CommandType.Text;
                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    // With no rows, the loop is skipped and the empty list is returned with iErr
                    // still null.
                    if (reader.HasRows)    // The Record EXISTS!!!!
                    {
                        while (reader.Read())
                        {
                            ClientAlert alert = new ClientAlert(reader);
                            if (alert.RefId > 0)
                            {
                                switch (alert.Type)
                                {
                                    case AlertType.MedProductExpiration:
                                    case AlertType.MedProductLowSupply:
                                        // As in ClientGetAlerts, each product lookup overwrites
                                        // iErr, so the last lookup's outcome is what the caller
                                        // sees.
                                        alert.RefObj = MedProductDAO.MedProductGetById(alert.RefId, out iErr);
                                        break;
                                    default:
                                        alert.RefObj = null;
                                        break;
                                }
                            }
                            alerts.Add(alert);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null) cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return alerts;
        }

        /// <summary>
        /// Reads a single alert by id. It has no web-API branch and always queries through
        /// ConnectionManager. When no row has that id, it returns a default-constructed ClientAlert
        /// rather than null, so callers must inspect the fields to detect "not found".
        /// </summary>
        public static ClientAlert GetAlertById(int AlertId, out Exception iErr)
        {
            SqlConnection con = ConnectionManager.SqlConnect();
            string sql = "SELECT * FROM cClientAlert WHERE id = " + AlertId;
            SqlCommand cmd = new SqlCommand(sql, con);
            cmd.CommandType = CommandType.Text;

            ClientAlert alert = new ClientAlert();
            SqlDataReader reader = null;
            iErr = null;
            try
            {
                reader = cmd.ExecuteReader();

                if (reader.HasRows)    // The Record EXISTS!!!!
                {
                    // Only the first row is read; a lookup by id is expected to yield at most one.
                    reader.Read();

                    alert = new ClientAlert(reader);
                    if (alert.RefId > 0)
                    {
                        switch (alert.Type)
                        {
                            case AlertType.MedProductExpiration:
                            case AlertType.MedProductLowSupply:
                                // Fills RefObj for the medical-product alert types exactly as the
                                // list methods do. A failed lookup is reported through iErr while
                                // the alert itself is still returned.
                                alert.RefObj = MedProductDAO.MedProductGetById(alert.RefId, out iErr);
                                break;
                            default:
                                alert.RefObj = null;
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
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }

                if (cmd != null) cmd.Dispose();
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return alert;
        }

        /// <summary>
        /// Packs the alert id and the new status for the object[] overload.
        /// </summary>
        public static bool AlertUpdateStatus(int iAlertId, StatusType iStatus, out Exception iErr)
        {
            return AlertUpdateStatus(new object[] {iAlertId, iStatus}, out iErr);
        }

        /// <summary>
        /// Sets the status of one alert, using PUT when forwarded to the web API. Locally it
        /// returns true whenever the UPDATE executes without an exception, including when no row
        /// has that id.
        /// </summary>
        public static bool AlertUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("AlertUpdateStatus"), jSon, MethodType.Put, out iErr);

                // The remote reply is the server's boolean result; a blank reply or an error
                // leaves ret false.
                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) ret = JsonConvert.DeserializeObject<bool>(jSon);
            }
            else
            {
                int alertId = Convert.ToInt32(iArgs[0]);
                StatusType status = (StatusType) Convert.ToInt16(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE cClientAlert SET status = " + (short) status +
                                                " WHERE id = " + alertId, con);
                cmd.CommandType = CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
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
        /// Packs the note and the organisation id for the object[] overload.
        /// </summary>
        public static Note ClientSaveNote(Note iClientNote, int iOrgId, out Exception iErr)
        {
            return ClientSaveNote(new object[] { iClientNote, iOrgId }, out iErr);
        }

        /// <summary>
        /// Saves a note through a stored procedure and returns it with the id the procedure
        /// reports. iArgs[0] is the note and iArgs[1] the organisation id.
        /// </summary>
        public static Note ClientSaveNote(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Note serial = new Note();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientSaveNote"), jSon, MethodType.Put, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) serial = JsonConvert.DeserializeObject<Note>(jSon);
            }
            else
            {
                // When iArgs came from JSON, the note can arrive as a JObject and is rebuilt into
                // a Note. Otherwise it is cast directly; that cast sits outside the try, so a
                // wrong type throws to the caller instead of landing in iErr.
                if (iArgs[0] is JObject)
                {
                    serial = JsonConvert.DeserializeObject<Note>(iArgs[0].ToString());
                }
                else
                {
                    serial = (Note) iArgs[0];
                }
                int iOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("ClientNoteSave_160929", con);
                cmd.CommandType = CommandType.StoredProcedure;

                // @value is always sent empty; the note's content goes in @ev, taken from _value.
                cmd.Parameters.Add("@value", SqlDbType.NText).Value = "";
                // Type and Priority are cast to short before being assigned to the TinyInt and Int
                // parameters.
                cmd.Parameters.Add("@tNote_id", SqlDbType.TinyInt).Value = (short)serial.Type;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = serial.UserId;
                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = serial.ClientId;
                cmd.Parameters.Add("@ttimestamp", SqlDbType.DateTime);
                cmd.Parameters.Add("@visibleToAll", SqlDbType.Bit).Value = serial.VisibleToAll;
                cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                // A note without a Service sends -1 for @service_id.
                cmd.Parameters.Add("@service_id", SqlDbType.Int).Value = (serial.Service == null) ? -1 : serial.Service.ServiceCodeId;
                cmd.Parameters.Add("@ev", SqlDbType.NText).Value = serial._value;
                cmd.Parameters.Add("@priority", SqlDbType.Int).Value = (short)serial.Priority;

                // DateTime.MinValue, the default for an unset DateTime, lies below the range of
                // SQL Server's datetime type, so it is sent as NULL instead.
                if (serial.TimeStamp == DateTime.MinValue)
                    cmd.Parameters["@ttimestamp"].Value = DBNull.Value;
                else
                    cmd.Parameters["@ttimestamp"].Value = serial.TimeStamp;

                // @id is InputOutput. The note's current id goes in, and after execution the value
                // the procedure leaves in @id replaces serial.Id. If execution throws, serial.Id
                // keeps the value that was passed in.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = serial.Id;

                try
                {
                    cmd.ExecuteNonQuery();
                    serial.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }

            }
            return serial;
        }

        /// <summary>
        /// Packs the client, organisation and user ids in the order that the object[] overload
        /// reads them.
        /// </summary>
        public static List<Note> GetNotes(int iClientId, int iOrgId, int iUserId, out Exception iErr)
        {
            return GetNotes(new object[] { iClientId, iOrgId, iUserId }, out iErr);
        }

        /// <summary>
        /// Returns a client's notes, newest first, filtered for visibility. A row qualifies when
        /// its org_id is 0 or the caller's organisation, and it is either visibleToAll or its
        /// user_id is in the listed set, which includes the caller's user id.
        /// </summary>
        public static List<Note> GetNotes(object[] iArgs, out Exception iErr)
        {
            List<Note> serials = new List<Note>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetNotes"), jSon, MethodType.Post, out iErr);

                // iErr is assigned by SendWebApiRequest on this branch; the local branch clears it
                // before querying.
                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) serials = JsonConvert.DeserializeObject<List<Note>>(jSon);
            }
            else
            {
                int iClientId = Convert.ToInt32(iArgs[0]);
                int iOrgId = Convert.ToInt32(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM Notes " +
                    " WHERE " + " client_id =" + iClientId + " AND (org_id = 0 OR org_id = " + iOrgId + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId + "))" +
                    " ORDER BY ttimestamp DESC", con);
                cmd.CommandType = CommandType.Text;
                SqlDataReader reader = null;
                iErr = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)    // The Record EXISTS!!!!
                    {
                        while (reader.Read())
                        {
                            Note x = new Note(reader);
                            // Replaces the Service built from the row with the record
                            // ServiceCodeDAO returns for its Id. Each lookup overwrites iErr, so
                            // the caller sees the last lookup's outcome unless an exception
                            // replaces it.
                            if (x.Service != null)
                            {
                                x.Service = ServiceCodeDAO.ServiceCodeGetById(x.Service.Id, -1, -1, out iErr);
                            }
                            serials.Add(x);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure mid-read returns the notes read so far together with the error.
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    if (cmd != null) cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            return serials;
        }

        /// <summary>
        /// Reads one note by id under the same organisation and visibility filter as GetNotes. It
        /// has no web-API branch. A note that is missing or hidden from this user yields a
        /// default-constructed Note, not null.
        /// </summary>
        public static Note GetNoteById(int NoteId, int iOrgId, int iUserId, out Exception iErr)
        {
            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM Notes" +
                " WHERE id = " + NoteId + " AND (org_id = 0 OR org_id = " + iOrgId + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId + "))", con);
            cmd.CommandType = CommandType.Text;
            Note x = new Note();
            SqlDataReader reader = null;
            iErr = null;
            try
            {
                reader = cmd.ExecuteReader();

                if (reader.HasRows)    // The Record EXISTS!!!!
                {
                    reader.Read();
                    x = new Note(reader);

                    if (x.Service != null)
                    {
                        // Loads the full service record for the note's Service, as GetNotes does.
                        x.Service = ServiceCodeDAO.ServiceCodeGetById(x.Service.Id, -1, -1, out iErr);
                    }
                }
            }
            catch (Exception ex)
            {
                iErr = ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (cmd != null) cmd.Dispose();
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return x;
        }

        /// <summary>
        /// Deletes a note only if it passes the same organisation and visibility filter used when
        /// reading notes. It returns true whenever the statement runs without an exception, even if
        /// the filter matched no row.
        /// </summary>
        private static bool DeleteNote(int NoteId, int iOrgId, int iUserId, out Exception iErr)
        {
            iErr = null;
            SqlConnection con = ConnectionManager.SqlConnect();
            bool ndl = false;
            SqlCommand cmd = new SqlCommand("DELETE Notes" +
             " WHERE id = " + NoteId + " AND (org_id = 0 OR org_id = " + iOrgId + ") AND (visibleToAll = 1 OR user_id IN (2, " + iUserId + "))", con);
            cmd.CommandType = CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                ndl = true;
            }
            catch (Exception ex)
            {
                iErr = ex;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ndl;
        }

        /// <summary>
        /// Packs the note id and the new status for the object[] overload.
        /// </summary>
        public static bool NoteUpdateStatus(int iNoteId, StatusType iStatus, out Exception iErr)
        {
            return NoteUpdateStatus(new object[] { iNoteId, iStatus }, out iErr);
        }

        /// <summary>
        /// Sets a note's status, using PUT when forwarded. Locally it returns true whenever the
        /// UPDATE executes, whether or not a row matched.
        /// </summary>
        public static bool NoteUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("NoteUpdateStatus"), jSon, MethodType.Put, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) ret = JsonConvert.DeserializeObject<bool>(jSon);
            }
            else
            {
                int iNoteId = Convert.ToInt32(iArgs[0]);
                // The status arrives as a StatusType or as a JSON number; both go through Int16
                // before the enum cast.
                StatusType iStatus = (StatusType) Convert.ToInt16(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE Notes SET status = " + (short) iStatus +
                                                " WHERE id = " + iNoteId, con);
                cmd.CommandType = CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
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
        /// Packs the note id and the priority for the object[] overload.
        /// </summary>
        public static bool NoteSetPriority(int iNoteId, PriorityTypes iPriority, out Exception iErr)
        {
            return NoteSetPriority(new object[] { iNoteId, iPriority }, out iErr);
        }

        /// <summary>
        /// Sets a note's priority. Unlike the status updates, the local branch returns true only
        /// when at least one row changed, so an unknown id gives false with iErr still null.
        /// </summary>
        public static bool NoteSetPriority(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("NoteSetPriority"), jSon, MethodType.Put, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) ret = JsonConvert.DeserializeObject<bool>(jSon);
            }
            else
            {
                int iNoteId = Convert.ToInt32(iArgs[0]);
                PriorityTypes iPriority = (PriorityTypes) Convert.ToInt16(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE Notes SET priority = " + (short) iPriority + " WHERE id = " + iNoteId, con);
                cmd.CommandType = CommandType.Text;
                try
                {
                    ret = cmd.ExecuteNonQuery() > 0;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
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
        /// Changes a note's type by id. It returns true whenever the UPDATE runs without an
        /// exception, whether or not a row matched.
        /// </summary>
        private static bool NoteUpdateType(int iNoteId, NoteTypes iNoteType, out Exception iErr)
        {
            iErr = null;
            bool ret = false;
            SqlConnection con = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE Notes SET tNote_id = " + (short) iNoteType + " WHERE id = " + iNoteId, con);
            cmd.CommandType = CommandType.Text;
            try
            {
                cmd.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception ex)
            {
                iErr = ex;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Packs the client id and the note type for the object[] overload.
        /// </summary>
        public static bool ClientHasNote(int iClientId, NoteTypes iNoteType, out Exception iErr)
        {
            return ClientHasNote(new object[] { iClientId, iNoteType }, out iErr);
        }

        /// <summary>
        /// Reports whether the client has at least one note of the given type. There is no
        /// organisation or user visibility filter, so notes the caller could not read through
        /// GetNotes still count.
        /// </summary>
        public static bool ClientHasNote(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientHasNote"), jSon, MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) ret = JsonConvert.DeserializeObject<bool>(jSon);
            }
            else
            {
                int iClientId = Convert.ToInt32(iArgs[0]);
                NoteTypes iNoteType = (NoteTypes) Convert.ToInt16(iArgs[1]);

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT COUNT(id) AS cnt FROM Notes WHERE client_id = " + iClientId + " AND tNote_id = " + (short) iNoteType, con);
                cmd.CommandType = CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();

                    // COUNT without GROUP BY always returns exactly one row, so on success this
                    // branch is always taken. A count of 0 leaves ret false.
                    if (reader.HasRows)    // The Record EXISTS!!!!
                    {
                        reader.Read();
                        if (Convert.ToInt32(reader["cnt"]) > 0) ret = true;
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    if (cmd != null) cmd.Dispose();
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
        /// Wraps the signature in a one-element array for the object[] overload.
        /// </summary>
        public static ClientSigniture ClientSignitureSave(ClientSigniture iClientSigniture, out Exception iErr)
        {
            return ClientSignitureSave(new object[] { iClientSigniture }, out iErr);
        }

        /// <summary>
        /// Saves a signature through the SignitureSave procedure and returns it with the id the
        /// procedure reports. When the signature carries a timestamp, it then re-times the matching
        /// client history entry.
        /// </summary>
        public static ClientSigniture ClientSignitureSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ClientSigniture serial = new ClientSigniture();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jSon = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jSon = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientSignitureSave"), jSon, MethodType.Put, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(jSon)) serial = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientSigniture>(jSon);
            }
            else
            {
                // As with notes, a JObject from JSON is rebuilt into a ClientSigniture, and
                // anything else is cast outside the try.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    serial = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientSigniture>(iArgs[0].ToString());
                }
                else
                {
                    serial = (ClientSigniture) iArgs[0];
                }

                SqlConnection con = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SignitureSave", con);
                cmd.CommandType = CommandType.StoredProcedure;


                cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = serial.ClientId;
                cmd.Parameters.Add("@filename", SqlDbType.NVarChar).Value = serial.Filename;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = serial.UserId;
                // SignatureType is cast to short before being assigned to the Int parameter @typ.
                cmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short) serial.SignatureType;
                cmd.Parameters.Add("@note", SqlDbType.NVarChar).Value = serial.Note;

                // As in ClientSaveNote, the current id goes in and the procedure's value for @id
                // is read back into serial.Id.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = serial.Id;

                try
                {
                    cmd.ExecuteNonQuery();
                    serial.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

                    // A timestamp later than DateTime.MinValue triggers the history step. Initial
                    // maps to the customer-initial action and every other SignatureType maps to
                    // the supervisor action. HistoryItemGetId looks up the entry for this client,
                    // action and saved signature id. When that id is positive,
                    // ClientHistoryUpdateTime gives the entry the signature's user and timestamp.
                    if (serial.Timestamp > DateTime.MinValue)
                    {
                        ActionTypes typ = (serial.SignatureType == SignatureTypes.Initial) ? ActionTypes.Signature_Customer_Initial : ActionTypes.Signature_Supervisor;
                        // These calls overwrite iErr. After a successful save, iErr can therefore
                        // carry a history-step error while the returned signature already has its
                        // new id.
                        int id = HistoryItemGetId(serial.ClientId, typ, serial.Id, out iErr);
                        if (id > 0) ClientHistoryUpdateTime(id, serial.UserId, serial.Timestamp, out iErr);
                    }

                }
                catch (Exception ex)
                {
                    // An exception after ExecuteNonQuery still returns the signature with its
                    // updated id.
                    iErr = ex;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (con != null)
                    {
                        con.Close();
                        con.Dispose();
                    }
                }

            }
            return serial;
        }

        /// <summary>
        /// Forwards the id in a one-element array to the object[] overload.
        /// </summary>
        public static ClientSigniture ClientSignitureGetById(int iClientSignitureId, out Exception iErr)
        {
            return ClientSignitureGetById(new object[] { iClientSignitureId }, out iErr);
        }

        } // class
} // namespace
