/*
 * Reads and writes a client's locations, typed contact entries, login credentials and
 * contact-based client lookups against the SQL Server tables cClientLocation, cClientContact and
 * cClient. Several public operations come in pairs: a typed wrapper packs its arguments into an
 * object[] by position. The object[] overload then either posts that array as JSON through
 * GenericWebApi, when AppSettings marks the process as networked but not the server, or unpacks it
 * and runs the SQL locally. Each database call opens its own connection from ConnectionManager,
 * disposes reader, command and connection in finally, and mostly reports failures through the out
 * Exception instead of throwing. The lookup-by-code and lookup-by-contact methods chain a contact
 * search, a GetClient load and an identity match before calling VerifyContact on the matched
 * contact.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
        #region Client's Locations
        /// <summary>
        /// Loads every cClientLocation row for the client, building one Location per row. An empty
        /// list can mean either no rows or a failure, so callers must check iErr. If reading fails
        /// midway, the rows already read stay in the returned list and the error is also written to
        /// the log.
        /// </summary>
        public static List<Location> GetLocations(int clientId, out Exception iErr)
        {
            iErr = null;

            List<Location> Locations = new List<Location>();
            SqlDataReader dr = null;
            SqlConnection dbCon = ConnectionManager.SqlConnect();
            SqlCommand com = new SqlCommand("SELECT * FROM cClientLocation WHERE cClient_id=" + clientId.ToString(), dbCon);
            com.CommandType = CommandType.Text;
            try
            {
                dr = com.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                        Locations.Add(new Location(dr));
                }
            }
            catch (Exception x)
            {
                iErr = x;
                LogDAO.Write("ClientDAO.GetLocations", "BLUE", x, EventLogEntryType.Error, true, null);
            }
            finally
            {
                // The reader is closed first, then the command, then the connection, because an
                // open reader keeps the connection busy until it is closed.
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return Locations;
        }

        /// <summary>
        /// Returns the first matching row as a Location, or a default-constructed Location when
        /// nothing matches or the query fails. Unlike GetLocations, failures only reach iErr and
        /// are not logged.
        /// </summary>
        public static Location GetLocationById(int LocationId, out Exception iErr)
        {
            iErr = null;

            Location Locations = new Location();
            SqlDataReader dr = null;
            SqlConnection dbCon = ConnectionManager.SqlConnect();
            SqlCommand com = new SqlCommand("SELECT * FROM cClientLocation WHERE id=" + LocationId.ToString(), dbCon);
            com.CommandType = CommandType.Text;
            try
            {
                dr = com.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    Locations = new Location(dr);
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return Locations;
        }

        /// <summary>
        /// Reports success whenever the DELETE runs without an exception, so deleting an id that
        /// does not exist still returns true.
        /// </summary>
        private static bool DeleteLocation(int clientLocationId, out Exception iErr)
        {
            iErr = null;
            SqlConnection dbCon = ConnectionManager.SqlConnect();
            bool iSuccess = false;
            SqlCommand com = new SqlCommand("DELETE cClientLocation WHERE id = " + clientLocationId.ToString(), dbCon);
            com.CommandType = CommandType.Text;
            try
            {
                com.ExecuteNonQuery();
                iSuccess = true;
            }
            catch (Exception x)
            {
                iErr = x;
                LogDAO.Write("ClientDAO.DeleteLocations", "BLUE", x, EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return iSuccess;
        }
        #endregion

        #region Client's Email and phones
        /// <summary>
        /// Packs the values in the order the object[] overload reads them: client id, email text,
        /// user id.
        /// </summary>
        public static Contact SaveClientEmail(int iClientId, string iEmail, int iUserId, out Exception iErr)
        {
            return SaveClientEmail(new object[] { iClientId, iEmail, iUserId }, out iErr);
        }

        /// <summary>
        /// On a networked non-server, the array is posted as JSON and the returned Contact is
        /// deserialized; an error or an empty reply leaves the blank Contact created at the start.
        /// Otherwise a new email Contact is built and saved through ClientSaveContact, and its
        /// result, including the id the procedure returns, is passed back.
        /// </summary>
        public static Contact SaveClientEmail(object[] iArgs, out Exception iErr)
        {
            Contact iNewContact = new Contact();
            iErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var sendObject = JsonConvert.SerializeObject(iArgs);
                sendObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SaveClientEmail"), sendObject, MethodType.SaveNewRecord, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sendObject))
                    iNewContact = JsonConvert.DeserializeObject<Contact>(sendObject);
            }
            else
            {

                int _iClientId = Convert.ToInt32(iArgs[0]);
                string _iEmail = Convert.ToString(iArgs[1]);
                int _iUserId = Convert.ToInt32(iArgs[2]);

                // Id -1 is what ClientSaveContact sends in @id for this entry; the procedure's
                // output value replaces it.
                iNewContact = new Contact(-1, ContactType.Email, _iEmail);
                iNewContact.ClientId = _iClientId;

                iNewContact = ClientSaveContact(iNewContact, _iUserId, out iErr);
            }
            return iNewContact;
        }

        public static List<Contact> GetClientEmails(int iClientId, out Exception iErr)
        {
            return GetClientEmails(new object[] { iClientId }, out iErr);
        }

        /// <summary>
        /// Lists the client's cClientContact rows whose tContact_id is 4, newest id first. The
        /// remote branch returns whatever list the web API sends back, and an error or empty reply
        /// leaves the list empty.
        /// </summary>
        public static List<Contact> GetClientEmails(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Contact> Emails = new List<Contact>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var sendObject = JsonConvert.SerializeObject(iArgs);
                sendObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetClientEmails"), sendObject, MethodType.GetListBySelect, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sendObject))
                    Emails = JsonConvert.DeserializeObject<List<Contact>>(sendObject);
            }
            else
            {
                int _iClientId = Convert.ToInt32(iArgs[0]);

                SqlConnection dbCon = ConnectionManager.SqlConnect();
                SqlCommand com = new SqlCommand("SELECT * FROM cClientContact WHERE tContact_id = 4 AND cClient_id = " + _iClientId.ToString() + " ORDER BY id DESC", dbCon);
                com.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = com.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Contact c = new Contact(dr);
                            Emails.Add(c);
                        }
                    }
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (com != null) { com.Dispose(); }
                    if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
                }
            }
            return Emails;
        }

        /// <summary>
        /// Has no web API branch, so it always queries the database directly, even on a networked
        /// client. Rows with tContact_id 1, 2 or 3 come back ordered by type id ascending.
        /// </summary>
        public static List<Contact> GetClientPhones(int iClientId, out Exception iErr)
        {
            iErr = null;
            List<Contact> Phones = new List<Contact>();

            SqlConnection dbCon = ConnectionManager.SqlConnect();
            SqlCommand com = new SqlCommand("SELECT * FROM cClientContact WHERE tContact_id IN (1,2,3) AND cClient_id = " + iClientId.ToString() + " ORDER BY tContact_id ASC", dbCon);
            com.CommandType = CommandType.Text;
            SqlDataReader dr = null;
            try
            {
                dr = com.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        Contact c = new Contact(dr);
                        Phones.Add(c);
                    }
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return Phones;
        }

        /// <summary>
        /// Summarises how a client can be reached. The phone and email stay "-", the preferred type
        /// "", and the status "Not Set" unless a client with a positive Id loads without error.
        /// Contacts are scanned in list order and later matches overwrite earlier ones, so the last
        /// sendable mobile and the last verified email win, and PreferredContactType reflects the
        /// last qualifying contact flagged preferred.
        /// </summary>
        public static void GetClientVerifiedContacts(int iClientId, int iOrgId, out string iPhoneNumber, out string iEmail, out string PreferredContactType, out bool isClientOnConnect, out string iclientCommunicationStatus, out Exception xErr)
            {
            try
            {
                // Defaults are assigned first so every out parameter holds a value even if
                // GetClient fails.
                iPhoneNumber = "-";
                iEmail = "-";
                PreferredContactType = "";
                isClientOnConnect = false;
                xErr = null;
                iclientCommunicationStatus = "Not Set";
                Client _client = GetClient(iClientId, iOrgId, true, false, DateTime.MaxValue, out xErr);
                if (_client.Id > 0 && xErr == null)
                {
                    iclientCommunicationStatus = _client.CommunicationStatus.ToString();
                    isClientOnConnect = _client.OnConnect;
                    foreach (Contact ct in _client.Contacts)
                    {
                        // A mobile only has to pass isMobileSendable and is not checked for
                        // IsVerified, whereas an email must be verified to count.
                        if (ct.Type == ContactType.Mobile)
                        {
                            if (isMobileSendable(ct.Value))
                            {
                                if (ct.IsPreferred)
                                    PreferredContactType = "sms";
                                iPhoneNumber = ct.Value;
                            }
                        }
                        else if (ct.Type == ContactType.Email && ct.IsVerified)
                        {
                            if (ct.IsPreferred)
                                PreferredContactType = "email";
                            iEmail = ct.Value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // The catch assigns every out parameter again because C# requires them definitely
                // assigned on this path too; callers then see the same defaults as for a client
                // that was not found.
                xErr = x;
                iPhoneNumber = "-";
                iEmail = "-";
                PreferredContactType = "";
                isClientOnConnect = false;
                iclientCommunicationStatus = "Not Set";
            }

        }

        /// <summary>
        /// True when the number normalises to exactly 11 digits. Example: "(555) 123-4567" becomes
        /// "15551234567" (11, sendable); "555-1234" becomes "15551234" (8, not sendable); text with
        /// no digits stays empty (0).
        /// </summary>
        public static bool isMobileSendable(string iMobileNumber)
        {
            return formatPhoneNumber(iMobileNumber).Length == 11;
        }
        /// <summary>
        /// Keeps every character that char.IsDigit accepts, which includes non-ASCII decimal
        /// digits, and prefixes "1" unless the result is empty or already starts with 1. Nothing is
        /// truncated, so "1 555 123 4567 ext 9" yields 12 digits and is not sendable.
        /// </summary>
        private static string formatPhoneNumber(string strPhoneNumber)
        {
            string allNumericCharacters = string.Join(string.Empty, strPhoneNumber.Where(chr => char.IsDigit(chr)).ToArray());

            // The empty check must come before Substring(0, 1), which would throw on an empty
            // string.
            return string.IsNullOrEmpty(allNumericCharacters) || string.Equals(allNumericCharacters.Substring(0, 1), "1")
                   ? allNumericCharacters
                   : string.Format("{0}{1}", "1", allNumericCharacters);
        }
        #endregion

        #region Client's Contacts (Phones, Email, Address)  
        /// <summary>
        /// Packs the contact and the user id, in that order, for the object[] overload.
        /// </summary>
        public static Contact ClientSaveContact(Contact iContact, int iUserId, out Exception iErr)
        {
            return ClientSaveContact(new Object[] { iContact, iUserId }, out iErr);
        }

        public static Contact ClientSaveContact(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Contact iNewContact = new Contact();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var sendObject = JsonConvert.SerializeObject(iArgs);
                sendObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientSaveContact"), sendObject, MethodType.SaveNewRecord, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sendObject))
                    iNewContact = JsonConvert.DeserializeObject<Contact>(sendObject);
            }
            else
            {
                // When the array arrived from JSON, the contact is a JObject rather than a
                // Contact, so it is deserialized from its text; a direct call passes the Contact
                // itself, which is just cast.
                if (iArgs[0] is JObject)
                    iNewContact = JsonConvert.DeserializeObject<Contact>(iArgs[0].ToString());
                else
                    iNewContact = (Contact)iArgs[0];
                int _iUserId = Convert.ToInt32(iArgs[1]);
                SqlConnection dbCon = ConnectionManager.SqlConnect();
                SqlCommand com = new SqlCommand("ClientContactSave_161219", dbCon);
                com.CommandType = CommandType.StoredProcedure;
                string _valrefined = string.Empty;
                // Only these four phone-like types get a digits-only refined value; every other
                // type sends an empty @val_refined.
                if (iNewContact.Type == ContactType.Mobile || iNewContact.Type == ContactType.ClientPhone ||
                    iNewContact.Type == ContactType.CoParentCellPhone || iNewContact.Type == ContactType.CoParentHomePhone)
                {
                    // Example: "(555) 123-4567" strips to "5551234567", ten digits, so it becomes
                    // "15551234567"; "+1 555 123 4567" already strips to eleven digits and is left
                    // as is. Unlike FormatMobileNumber, a ten-digit number starting with 1 still
                    // gets the prefix, and longer strings are not cut.
                    _valrefined = Regex.Replace(iNewContact.Value, "[^0-9]", "");
                    if (_valrefined.Length == 10)
                    {
                        _valrefined = "1" + _valrefined;
                    }
                }

                com.Parameters.Add("@cClient_id", SqlDbType.Int).Value = iNewContact.ClientId;
                // The TinyInt parameter receives the enum value cast to short.
                com.Parameters.Add("@tContact_id", SqlDbType.TinyInt).Value = (short)iNewContact.Type;
                // @value is always sent empty; the contact's text reaches the procedure only
                // through @ev and, for phone types, @val_refined.
                com.Parameters.Add("@value", SqlDbType.NVarChar).Value = "";
                com.Parameters.Add("@user_id", SqlDbType.Int).Value = _iUserId;
                com.Parameters.Add("@ev", SqlDbType.NVarChar).Value = iNewContact._value; //encript value
                com.Parameters.Add("@preferred", SqlDbType.Bit).Value = iNewContact.IsPreferred ? 1 : 0;
                com.Parameters.Add("@val_refined", SqlDbType.NVarChar).Value = _valrefined; //refine value
                // @id is InputOutput: the contact's current Id goes in, and whatever the procedure
                // leaves there is read back after execution.
                com.Parameters.Add("@id", SqlDbType.Int);
                com.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                com.Parameters["@id"].Value = iNewContact.Id;

                try
                {
                    com.ExecuteNonQuery();
                    iNewContact.Id = Convert.ToInt32(com.Parameters["@id"].Value);
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (com != null) { com.Dispose(); }
                    if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
                }
            }
            return iNewContact;
        }

        /// <summary>
        /// Packs the client id and the comma-separated type list, in that order.
        /// </summary>
        public static List<Contact> ClientGetContacts(int iClientId, string iContactTypes, out Exception iErr)
        {
            return ClientGetContacts(new object[] { iClientId, iContactTypes }, out iErr);
        }

        /// <summary>
        /// Returns a client's contacts, optionally limited to a comma-separated list of type ids;
        /// on a networked non-server it returns the web API's list instead.
        /// </summary>
        public static List<Contact> ClientGetContacts(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Contact> Phones = new List<Contact>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var sendObject = JsonConvert.SerializeObject(iArgs);
                sendObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientGetContacts"), sendObject, MethodType.GetListBySelect, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sendObject))
                    Phones = JsonConvert.DeserializeObject<List<Contact>>(sendObject);
            }
            else
            {
                int _iClientId = Convert.ToInt32(iArgs[0]);
                string _iContactTypes = Convert.ToString(iArgs[1]);
                // Only tokens that parse as integers survive, so "1, 2,x" becomes "1,2" and only
                // numbers and commas reach the IN list.
                string _safeTypes = string.Join(",", _iContactTypes.Split(',')
                    .Select(t => t.Trim())
                    .Where(t => { int n; return int.TryParse(t, out n); }));

                SqlConnection dbCon = ConnectionManager.SqlConnect();
                // An empty type string means no type filter, and Convert.ToString turns a null
                // argument into an empty string. A non-empty string with no numeric tokens
                // produces IN (NULL), which matches nothing, so the result is empty rather than
                // unfiltered; a lone space counts as non-empty and behaves the same way.
                SqlCommand com = new SqlCommand("SELECT * FROM cClientContact WHERE cClient_id = " + _iClientId.ToString() + (_iContactTypes == string.Empty ? "" : " AND tContact_id IN (" + (_safeTypes == string.Empty ? "NULL" : _safeTypes) + ")"), dbCon);
                com.CommandType = CommandType.Text;
                SqlDataReader dr = null;
                try
                {
                    dr = com.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Contact c = new Contact(dr);
                            Phones.Add(c);
                        }
                    }
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (com != null) { com.Dispose(); }
                    if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
                }
            }
            return Phones;
        }

        /// <summary>
        /// Returns the row with that id, or a default-constructed Contact when none exists or the
        /// query fails. ClientAuthAndVerifyContact checks for Id &gt; 0 to tell the two apart.
        /// </summary>
        public static Contact GetContactById(int ContactId, out Exception iErr)
        {
            SqlConnection dbCon = ConnectionManager.SqlConnect();
            SqlCommand com = new SqlCommand("SELECT * FROM cClientContact WHERE id = " + ContactId.ToString(), dbCon);
            com.CommandType = CommandType.Text;
            Contact c = new Contact();
            SqlDataReader dr = null;
            iErr = null;
            try
            {
                dr = com.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    c = new Contact(dr);
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return c;
        }

        /// <summary>
        /// As with DeleteLocation, success only means the DELETE ran without an exception, not that
        /// a row was removed.
        /// </summary>
        private static bool DeleteContact(int clientContactId, out Exception iErr)
        {
            iErr = null;
            SqlConnection dbCon = ConnectionManager.SqlConnect();
            bool iSuccess = false;
            SqlCommand com = new SqlCommand("DELETE cClientContact WHERE id = " + clientContactId.ToString(), dbCon);
            com.CommandType = CommandType.Text;
            try
            {
                com.ExecuteNonQuery();
                iSuccess = true;
            }
            catch (Exception x)
            {
                iErr = x;
                LogDAO.Write("ClientDAO.DeleteContacts", "BLUE", x, EventLogEntryType.Error, true, null);
            }
            finally
            {
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return iSuccess;
        }

        /// <summary>
        /// Refuses the lookup when the code is empty, or when no identity hint is given: both names
        /// empty and a birth date before the year 1900. The date travels as Ticks so it survives
        /// JSON as a long.
        /// </summary>
        public static Client ClientGetByCode(string iCode, string iFirstName, string iLastName, DateTime iDOB, out Exception iErr)
        {
            iErr = null;

            if (iCode.Length < 1 ||
                (iFirstName.Length < 1 && iLastName.Length < 1 && iDOB.Year < 1900))
                return null;

            return ClientGetByCode(new Object[] { iCode, iFirstName, iLastName, iDOB.Ticks }, out iErr);
        }

        /// <summary>
        /// Finds the contact for the code and loads its client. The client is accepted when its
        /// first name, last name (both compared lower-cased) or birth date matches, and only then
        /// is VerifyContact called; only a true result keeps the client. A missing or removed
        /// contact returns the blank Client created at the start, not null, while a found contact
        /// that fails matching or verification returns null.
        /// </summary>
        public static Client ClientGetByCode(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            Client c = new Client();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var sendObject = JsonConvert.SerializeObject(iArgs);
                sendObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientGetByCode"), sendObject, MethodType.GetListBySelect, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sendObject))
                    c = JsonConvert.DeserializeObject<Client>(sendObject);
            }
            else
            {
                string iCode = Convert.ToString(iArgs[0]);
                string iFirstName = Convert.ToString(iArgs[1]);
                string iLastName = Convert.ToString(iArgs[2]);
                // Rebuilds the date from the ticks written by the typed overload.
                DateTime iDOB = new DateTime(Convert.ToInt64(iArgs[3]));

                Contact iContact = ContactGetByCode(iCode, out iErr);
                if (iContact != null && iContact.Status != StatusType.Removed)
                {
                    bool connected = false;
                    c = GetClient(iContact.ClientId, -10, true, true, false, false, CallingForGet.PUBLIC, out iErr);
                    if (c != null)
                    {
                        if (c.FirstName.ToLower() == iFirstName.ToLower() || c.LastName.ToLower() == iLastName.ToLower()
                            || c.DateOfBirth.Date == iDOB.Date)
                            connected = VerifyContact(iContact.Id, out iErr);
                    }
                    // Covers both a failed identity match and a VerifyContact call that returns
                    // false or fails.
                    if (!connected)
                        c = null;
                }
            }
            return c;
        }

        /// <summary>
        /// Looks up a client by username, bound as a parameter with null turned into empty, and
        /// returns null when no row matches or the query fails. The three encrypted name columns
        /// are decrypted in SQL with DecryptByPassPhrase and aliased fn, mn and ln, so the Client
        /// reader constructor can read them alongside a.*.
        /// </summary>
        public static Client ClienGetByUserName(string iUsername, out Exception iErr)
        {
            iErr = null;
            Client c = null;
            SqlConnection dbCon = ConnectionManager.SqlConnect();
            SqlCommand com = new SqlCommand("SELECT a.*, CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.efn)) AS fn, " +
                                                         " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.emn)) AS mn, " +
                                                         " CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', a.eln)) AS ln " +
                                            " FROM cClient AS a WHERE a.username = @username", dbCon);
            com.CommandType = CommandType.Text;
            com.Parameters.Add("@username", SqlDbType.NVarChar).Value = iUsername ?? string.Empty;
            SqlDataReader dr = null;
            try
            {
                dr = com.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    c = new Client(dr);
                }
            }
            catch (Exception x)
            {
                iErr = x;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (com != null) { com.Dispose(); }
                if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
            }
            return c;
        }
        /// <summary>
        /// Resolves a code to its contact and client with no identity check and no verification.
        /// The contact must exist with an Id other than -1 and must not be removed. The client is
        /// loaded with all four flags false, and the found contact is appended to its Contacts
        /// list; an empty code or no usable contact returns null.
        /// </summary>
        public static Client ClientWithContactGetByCode(string iCode, out Exception iErr)
        {
            iErr = null;

            if (string.IsNullOrEmpty(iCode))
                return null;

            Client c = null;
            Contact iContact = ContactGetByCode(iCode, out iErr);
            if (iContact != null && iContact.Id != -1 && iContact.Status != StatusType.Removed)
            {
                c = GetClient(iContact.ClientId, -10, false, false, false, false, CallingForGet.PUBLIC, out iErr);
                c.Contacts.Add(iContact);
            }
            return c;
        }

        /// <summary>
        /// Authenticates first and requires a client with an Id of at least 1 that is OnConnect.
        /// The contact must then load with a positive Id and belong to that same client before
        /// VerifyContact runs. Any failed step returns null, with iErr holding the last error if
        /// one occurred.
        /// </summary>
        public static Client ClientAuthAndVerifyContact(string iUser, string iPass, int iContactId, out Exception iErr)
        {
            Client c = ClientAuth(iUser, iPass, out iErr);
            if (iErr != null || c == null || c.Id < 1 || !c.OnConnect)
                return null;
            Contact iContact = GetContactById(iContactId, out iErr);
            bool connected = false;
            if (iErr == null && iContact != null && iContact.Id > 0 && iContact.ClientId == c.Id)
                connected = VerifyContact(iContactId, out iErr);
            if (!connected)
                return null;
            return c;
        }

        /// <summary>
        /// Finds a single OnConnect client reachable through a contact-value search plus one
        /// identity match. Returns null when the inputs are too thin, on a networked non-server, or
        /// when the match is not unique.
        /// </summary>
        public static Client ClientGetByContact(string iContact, string iFirstName, string iLastName, DateTime iDOB, out Exception iErr)
        {
            iErr = null;
            Client c = null;

            if (iContact.Length < 1 || (iFirstName.Length < 1 && iLastName.Length < 1 && iDOB.Year < 1900))
                return c;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
                return c;

            List<Contact> iContacts = SearchContacts(iContact, out iErr);
            int iCount = 0;
            Client tempClient;
            bool go = true;
            // A DateTime.MinValue birth date turns date matching off, so a default date cannot
            // match a client whose stored date is also the default.
            if (iDOB == DateTime.MinValue)
                go = false;
            foreach (Contact cnt in iContacts)
            {
                if (cnt != null && cnt.Status != StatusType.Removed)
                {
                    tempClient = GetClient(cnt.ClientId, -10, true, true, false, false, CallingForGet.PUBLIC, out iErr);
                    if (tempClient != null && tempClient.OnConnect)
                    {
                        // Any one of first name, last name or, when enabled, birth date is enough;
                        // names are compared lower-cased.
                        if (!((tempClient.FirstName.ToLower() == iFirstName.ToLower())
                            || (tempClient.LastName.ToLower() == iLastName.ToLower())
                            || ((tempClient.DateOfBirth.Date == iDOB.Date) && go)))
                            continue;
                        iCount++;
                        c = tempClient;
                    }
                }

            }
            // iCount counts matching contacts, not distinct clients. A client whose phone and
            // email both contain the search text counts twice and yields null, as do zero matches.
            if (iCount != 1)
                c = null;
            return c;
        }

        /// <summary>
        /// Searches contacts across every client for a plain value that contains the lower-cased
        /// text, or an encrypted value equal to the text encrypted with Transform.Encrypt. Returns
        /// an empty list for null or empty input, and on a networked non-server, which has no
        /// remote path here.
        /// </summary>
        public static List<Contact> SearchContacts(string iContact, out Exception iErr)
        {
            iErr = null;
            List<Contact> iContacts = new List<Contact>();
            if (string.IsNullOrEmpty(iContact))
                return iContacts;
            iContact = iContact.ToLower();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                return iContacts;
            }
            else
            {
                string _code = Transform.Encrypt(iContact, Ramz.dnaRamz, Ramz.rnaRamz);
                // The parameter is wrapped in % inside SQL, so "555" matches a stored
                // "15551234567", and any % or _ in the input also act as LIKE wildcards; the
                // encrypted form matches only exactly.
                string _sqlQuery = "SELECT b.* FROM cClientContact AS b "+
                " WHERE (b.value LIKE ('%' + @value + '%') OR b.ev = @ev)";
                SqlConnection dbCon = ConnectionManager.SqlConnect();
                SqlCommand com = new SqlCommand(_sqlQuery, dbCon);
                com.CommandType = CommandType.Text;
                com.Parameters.Add("@value", SqlDbType.NVarChar).Value = iContact;
                com.Parameters.Add("@ev", SqlDbType.NVarChar).Value = _code ?? string.Empty;
                SqlDataReader dr = null;
                try
                {
                    dr = com.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Contact iC = new Contact(dr);
                            iContacts.Add(iC);
                        }
                    }
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (com != null) { com.Dispose(); }
                    if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
                }
            }
            return iContacts;
        }
        #endregion



        #region Others
        /// <summary>
        /// Packs the client id, username and password, in that order.
        /// </summary>
        public static bool UpdateUsernamePassword(int iClientId, string iUser, string iPass, out Exception iErr)
        {
            return UpdateUsernamePassword(new object[] { iClientId, iUser, iPass }, out iErr);
        }
        /// <summary>
        /// Sends the new username and password to the ClientUpdUsrPss procedure, or through the web
        /// API on a networked non-server. Success needs ExecuteNonQuery to report at least one
        /// affected row, so a count of 0 or -1 leaves it false even without an error.
        /// </summary>
        public static bool UpdateUsernamePassword(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool success = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                var sendObject = JsonConvert.SerializeObject(iArgs);
                sendObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("UpdateUsernamePassword"), sendObject, MethodType.SaveNewRecord, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(sendObject))
                    success = JsonConvert.DeserializeObject<bool>(sendObject);
            }
            else
            {
                int _iClientId = Convert.ToInt32(iArgs[0]);
                string _iUsername = Convert.ToString(iArgs[1]);
                string _iPassword = Convert.ToString(iArgs[2]);

                SqlConnection dbCon = ConnectionManager.SqlConnect();
                SqlCommand com = new SqlCommand("ClientUpdUsrPss", dbCon);
                com.CommandType = CommandType.StoredProcedure;
                com.Parameters.Add("@client_id", SqlDbType.Int).Value = _iClientId;
                com.Parameters.Add("@username", SqlDbType.NVarChar).Value = _iUsername;
                com.Parameters.Add("@password", System.Data.SqlDbType.NVarChar).Value = _iPassword;

                try
                {
                    if (com.ExecuteNonQuery() > 0)
                        success = true;
                }
                catch (Exception x)
                {
                    iErr = x;
                }
                finally
                {
                    if (com != null) { com.Dispose(); }
                    if (dbCon != null) { dbCon.Close(); dbCon.Dispose(); }
                }
            }
            return success;
        }
        #endregion

        /// <summary>
        /// Keeps only ASCII digits, adds a leading 1 only to a ten-digit number that does not
        /// already start with 1, and cuts anything past 11 digits. Example: "(555) 123-4567" gives
        /// "15551234567"; "1 555 123 4567 ext 9" gives "155512345679", which is cut to
        /// "15551234567".
        /// </summary>
        static public string FormatMobileNumber(string iUnformattedNumber)
        {
            string iFormattedNumber = string.Empty;
            foreach (char c in iUnformattedNumber)
            {
                int a = c;
                if (a >= 48 && a <= 57)       //48 = 0,..., 57 = 9
                    iFormattedNumber += c.ToString();
            }
            if (iFormattedNumber.Length == 10 && iFormattedNumber[0] != '1')
                iFormattedNumber = "1" + iFormattedNumber;
            if (iFormattedNumber.Length > 11)
                iFormattedNumber = iFormattedNumber.Substring(0, 11);
            return iFormattedNumber;
        }

        /// <summary>
        /// Forwards all seven values as one positional array, with iReason last, to the object[]
        /// overload.
        /// </summary>
        public static string SendConnectCodeEmail(int OrgId, int OffId, int iContactId, int iClientId, string iEmail, int iUserId, CodeSendReason iReason, out Exception iErr)
        {
            return SendConnectCodeEmail(new object[] { OrgId, OffId, iContactId, iClientId, iEmail, iUserId, iReason }, out iErr);

        }
    }
}
