/*
 * Saves client alerts, issues connect codes to client contacts and sends them by email or SMS, and
 * updates a client's connect and communication status. Most public operations have a typed
 * overload that packs its arguments into an object array, plus an array overload. When the app is
 * a networked client rather than the server, the array overload sends that array as JSON to the
 * web API. Otherwise it unpacks the array and calls SQL Server directly. Both code-issuing paths
 * reuse the contact's stored code or generate a new unique six-character one, store it, send the
 * invitation, and then record a broadcast item, plus a history entry for initial invitations. Each
 * database helper opens its own connection, catches command failures into the out Exception, and
 * closes and disposes everything in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Twilio;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using BLUE.DB.Briefcase;
using Newtonsoft.Json;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
        #region Alerts
        /// <summary>
        /// Packs the alert and the acting user into the array form and hands it to the array
        /// overload, so the same call works in local and networked modes.
        /// </summary>
        public static ClientAlert ClientSaveAlert(ClientAlert iClientAlert, int iUserId, out Exception iErr)
        {
            return ClientSaveAlert(new object[] { iClientAlert, iUserId }, out iErr);
        }
        /// <summary>
        /// Inserts or updates a client alert through the ClientAlertSave procedure and returns it
        /// with the id the procedure reports. iArgs[0] is the alert and iArgs[1] is the acting user
        /// id. In networked client mode, an error or an empty reply returns a blank ClientAlert,
        /// not the alert that was passed in.
        /// </summary>
        public static ClientAlert ClientSaveAlert(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            ClientAlert xClientAlert = new ClientAlert();

            // A networked client that is not the server does no database work itself: the
            // serialized arguments are posted under the name returned by GetCaller, and the JSON
            // reply becomes the result.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xArgsString = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                xArgsString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), xArgsString, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xArgsString))
                {
                    xClientAlert = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientAlert>(xArgsString);
                }
            }
            else
            {
                // Arguments that arrived as JSON hold the alert as a JObject rather than a
                // ClientAlert, so it is deserialized again; a direct call passes the real object,
                // which is simply cast.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    xClientAlert = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientAlert>(iArgs[0].ToString());
                }
                else
                {
                    xClientAlert = (ClientAlert)iArgs[0];
                }
                // Convert.ToInt32 accepts both an int from a direct call and the long that
                // Newtonsoft produces for a JSON number inside an object array.
                int xUserId = Convert.ToInt32(iArgs[1]);

                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xCmd = new SqlCommand("ClientAlertSave", xConn);

                xCmd.CommandType = CommandType.StoredProcedure;

                xCmd.Parameters.Add("@cClient_id", SqlDbType.Int).Value = xClientAlert.ClientId;
                // The enum values are cast to Int16 but sent as TinyInt, so they must stay within
                // 0 to 255 for the parameter to accept them.
                xCmd.Parameters.Add("@tAlert_id", SqlDbType.TinyInt).Value = (Int16)xClientAlert.Type;
                xCmd.Parameters.Add("@tColor_id", SqlDbType.TinyInt).Value = (Int16)xClientAlert.Color;
                // @value is always sent as an empty string; the alert's text goes in @ev instead.
                xCmd.Parameters.Add("@value", SqlDbType.NVarChar).Value = "";
                xCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = xUserId;
                xCmd.Parameters.Add("@ref_id", SqlDbType.Int).Value = xClientAlert.RefId;
                // @tfrom and @tto are declared without values here; the two checks below fill them
                // according to the sentinel dates.
                xCmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
                xCmd.Parameters.Add("@tto", SqlDbType.DateTime);
                xCmd.Parameters.Add("@ev", SqlDbType.NVarChar).Value = xClientAlert._value;

                // DateTime.MinValue stands for "no start date" and is stored as NULL.
                if (xClientAlert.From == DateTime.MinValue)
                {
                    xCmd.Parameters["@tfrom"].Value = DBNull.Value;
                }
                else
                {
                    xCmd.Parameters["@tfrom"].Value = xClientAlert.From;
                }

                // DateTime.MaxValue stands for "no end date" and is stored as NULL.
                if (xClientAlert.To == DateTime.MaxValue)
                {
                    xCmd.Parameters["@tto"].Value = DBNull.Value;
                }
                else
                {
                    xCmd.Parameters["@tto"].Value = xClientAlert.To;
                }

                // @id is input/output: the alert's current Id goes in, and whatever the procedure
                // leaves in the parameter is read back as the alert's Id.
                xCmd.Parameters.Add("@id", SqlDbType.Int);
                xCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xCmd.Parameters["@id"].Value = xClientAlert.Id;

                try
                {
                    xCmd.ExecuteNonQuery();
                    // This is reached only after the command succeeds; on failure the alert keeps
                    // its incoming Id and iErr carries the exception.
                    xClientAlert.Id = Convert.ToInt32(xCmd.Parameters["@id"].Value);
                }
                catch (Exception err)
                {
                    iErr = err;
                }
                finally
                {
                    // The command and the connection are released whether or not the save
                    // succeeded, so no path leaves the connection open.
                    if (xCmd != null) xCmd.Dispose();

                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }

            return xClientAlert;
        }
        /// <summary>
        /// Packs the client id and status into the array form and delegates to the array overload
        /// of ClientGetAlerts.
        /// </summary>
        public static List<ClientAlert> ClientGetAlerts(int iClientId, StatusType iStatus, out Exception iErr)
        {
            return ClientGetAlerts(new object[] { iClientId, iStatus }, out iErr);
        }
        
        #endregion
        #region ConnectCode
        /// <summary>
        /// Gives a client contact a connect code and records the send. Unless the reason is
        /// Reimburse, it also emails the code as a signup link. iArgs holds, in order: org id,
        /// office id, contact id, client id, email address, acting user id and CodeSendReason.
        /// Returns the stored code, or an empty string when no code could be stored or the web API
        /// returned nothing. Later calls can overwrite iErr, so a returned code may come with a
        /// non-null iErr.
        /// </summary>
        public static string SendConnectCodeEmail(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            string strCode = string.Empty;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xArgs = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                xArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), xArgs, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xArgs))
                {
                    strCode = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(xArgs);
                }
            }
            else
            {
                int intOrgID = Convert.ToInt32(iArgs[0]);
                int intOffID = Convert.ToInt32(iArgs[1]);
                int intContactID = Convert.ToInt32(iArgs[2]);
                int intClientID = Convert.ToInt32(iArgs[3]);
                string strEmail = Convert.ToString(iArgs[4]);
                int intUserID = Convert.ToInt32(iArgs[5]);
                // Convert.ToInt16 accepts either the enum value from a direct call or the number
                // that JSON produces.
                CodeSendReason enuReason = (CodeSendReason)Convert.ToInt16(iArgs[6]);
                
                // A code the contact already has is reused, so resending keeps the earlier code. A
                // failed lookup also yields an empty string, and the generation loop below then
                // resets iErr and generates a code anyway.
                string strGenCode = ContactGetCode(intContactID, out iErr);

                if (strGenCode.Length < 1)
                {
                    // The loop starts with the empty code, which ContactIsCodeUnique always
                    // reports as not unique, so at least one code is generated. A failed lookup
                    // ends the loop with the error in iErr, and then no code is stored.
                    while (!ContactIsCodeUnique(strGenCode, out iErr) && iErr == null)
                        strGenCode = GenerateCode(6);
                }

                // Both the result and iErr are checked. ContactSetCode returns false with iErr
                // still null when the procedure touched no rows; in that case nothing is sent and
                // the method returns an empty code.
                if (iErr == null && ContactSetCode(intClientID, intContactID, strGenCode, out iErr) && iErr == null)
                {
                    strCode = strGenCode;

                    // Reimburse stores the code without any email, but it still gets the Initial
                    // broadcast and history further down.
                    if (enuReason != CodeSendReason.Reimburse)
                    {
                        Exception xErr = null;
                        // Errors from the organization and link lookups go to a local variable, so
                        // they never replace iErr on this email path.
                        Organization xOrg = OrganizationDAO.OrganizationGetById(intOrgID, true, out xErr, true);
                        
                        xOrg.Offices.Where(x => x.Id == intOffID).FirstOrDefault();

                        //start email
                        string strClientName = "";
                        // The client name is the Id1Value of the first ClientWithCaseMgr link;
                        // when there are no links it stays empty.
                        List<PeopleLink> xLinks = PeopleLinkDAO.GetLinksForClient(intClientID, LinkTypes.ClientWithCaseMgr, out xErr);
                        if (xLinks.Count > 0)
                            strClientName = xLinks.First().Id1Value;

                        ServerTextNode xAdminNotify = ServerText.GetNode((int)ServerTextIndex.AdminNotificationTexts);
                        // Initial selects the new-account invitation body; every other reason that
                        // reaches here uses the regenerate-code body.
                        string strMsg = enuReason == CodeSendReason.Initial ? xAdminNotify.GetContent((int)ServerTextIndexAdminNotificationTexts.NewAccInvitationBody) : xAdminNotify.GetContent((int)ServerTextIndexAdminNotificationTexts.RegenerateCodeBody);
                        // The second token slot gets the shortened signup URL, built from the
                        // organization's connect URL with the code as the ct query value; the
                        // client name and organization name fill later slots.
                        string sMsg = ServerText.EvaluateTokens(strMsg,
                                                                "",
                                                                Utils.ShortenURL(string.Format("{0}/Signup.aspx?ct={1}", AppProperties.GetConnectUrl(intOrgID), strCode)),
                                                                strClientName,
                                                                "",
                                                                xOrg.Name);

                        // Subject selection follows the same Initial versus other-reason choice as
                        // the body; the subject gets no link.
                        string strSub = enuReason == CodeSendReason.Initial ? xAdminNotify.GetSubject((int)ServerTextIndexAdminNotificationTexts.NewPatientSubject) : xAdminNotify.GetSubject((int)ServerTextIndexAdminNotificationTexts.RegenerateCodeSubject);
                        string sSubject = ServerText.EvaluateTokens(strSub,
                                                                    "",
                                                                    "",
                                                                    strClientName,
                                                                    "",
                                                                    xOrg.Name);

                        // Delivery runs on a background thread, so the caller does not wait for
                        // mail to be sent and learns nothing of its outcome; being a background
                        // thread, it does not keep the process alive.
                        new Thread(() =>
                        {
                            InAppPurchaseDAO.Send(sMsg, xOrg.Name, "do-not-reply@mailer.example", new List<string> { strEmail }, sSubject, "do-not-reply@mailer.example", "<relay-password>");
                        })
                        { IsBackground = true }.Start();
                        //end email
                    }

                    // From here on, Reimburse is treated as Initial, so it gets the same broadcast
                    // and history as a first invitation.
                    enuReason = enuReason == CodeSendReason.Reimburse ? CodeSendReason.Initial : enuReason;

                    BroadcastItem xBrd = new BroadcastItem();

                    // Initial records a ConnectInvitationSent broadcast carrying the email
                    // address, plus a history item. ResendInvitationSameDay records only a
                    // ContactForDevice broadcast. Any other reason records nothing beyond the
                    // stored code.
                    if (enuReason == CodeSendReason.Initial)
                    {
                        xBrd.Sender = new User() { Id = (int)AppInternalUser.System };

                        xBrd.OrgId = intOrgID;
                        xBrd.OffId = intOffID;
                        xBrd.ReceiverOrgId = intOrgID;
                        xBrd.Patient = new Client() { Id = intClientID };
                        xBrd.Content = strEmail;
                        xBrd.BroadcastItemType = BroadcastItemTypes.ConnectInvitationSent;

                        // The broadcast save writes into iErr, so its failure is reported even
                        // though the code was already stored and returned.
                        BroadcastDAO.BroadcastItemSave(xBrd, null, ConnectNotifyPreference.Undefined, ConnectNotifyReason.None, -1, true, out iErr);

                        //save history
                        HistoryItem xHist = new HistoryItem();
                        xHist.ClientId = intClientID;
                        xHist.ByUser = new User() { Id = intUserID };
                        xHist.Type = ActionTypes.ConnectCodeSentSMS;
                        xHist.RefPrimaryObject = new Contact() { Id = intContactID };

                        // History errors land in their own variable and are not looked at, so they
                        // never affect the result or iErr.
                        Exception xErrHist;
                        HistoryItemAdd(xHist, out xErrHist);
                        //save history
                    }
                    else if (enuReason == CodeSendReason.ResendInvitationSameDay)
                    {
                        xBrd.Sender = new User() { Id = (int)AppInternalUser.System };

                        xBrd.OrgId = intOrgID;
                        xBrd.OffId = intOffID;
                        xBrd.ReceiverOrgId = intOrgID;
                        xBrd.Patient = new Client() { Id = intClientID };
                        xBrd.BroadcastItemType = BroadcastItemTypes.ContactForDevice;

                        BroadcastDAO.BroadcastItemSave(xBrd, null, ConnectNotifyPreference.Undefined, ConnectNotifyReason.None, -1, true, out iErr);
                    }
                }
            }
            return strCode;
        }

        /// <summary>
        /// Packs the typed arguments, in the order the array overload unpacks them, and delegates
        /// to that overload.
        /// </summary>
        public static string GenCodeForContactAndNotify(int OrgId, int OffId, int iContactId, int iClientId, string iMobileNum, int iUserId, CodeSendReason iReason, out Exception iErr)
        {
            return GenCodeForContactAndNotify(new object[] { OrgId, OffId, iContactId, iClientId, iMobileNum, iUserId, iReason }, out iErr);
        }
        /// <summary>
        /// SMS counterpart of SendConnectCodeEmail. It makes sure a mobile contact exists and holds
        /// the given number, then reuses or generates that contact's code. Unless the reason is
        /// Reimburse, it texts the signup link. Finally it records the same broadcast and history
        /// items. iArgs holds org id, office id, contact id, client id, mobile number, acting user
        /// id and reason, and the method returns the stored code or an empty string.
        /// </summary>
        public static string GenCodeForContactAndNotify(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            string strCode = string.Empty;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xArgs = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                xArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), xArgs, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xArgs))
                {
                    strCode = JsonConvert.DeserializeObject<string>(xArgs);
                }
            }
            else
            {
                int intOrgID = Convert.ToInt32(iArgs[0]);
                int intOffID = Convert.ToInt32(iArgs[1]);
                int intContactID = Convert.ToInt32(iArgs[2]);
                int intClientID = Convert.ToInt32(iArgs[3]);
                string strMobileNum = Convert.ToString(iArgs[4]);
                int intUserID = Convert.ToInt32(iArgs[5]);
                CodeSendReason enuReason = (CodeSendReason)Convert.ToInt16(iArgs[6]);

                bool blnNew = false;
                Contact xCont = null;

                // A new unverified mobile contact is created only when no contact id is given and
                // the number has more than nine characters. For example, id 0 with a ten-digit
                // number creates one, while id 0 with a nine-digit number creates none and the
                // method returns an empty code.
                if (intContactID < 1 && strMobileNum.Length > 9)
                {
                    xCont = new Contact(-1, ContactType.Mobile, strMobileNum);
                    xCont.ClientId = intClientID;
                    xCont.Status = StatusType.Unverified;

                    // The new contact is saved with user id -1. If saving fails, intContactID
                    // stays below 1, the block below is skipped, and the save error is returned
                    // with an empty code.
                    xCont = ClientSaveContact(xCont, -1, out iErr);
                    // blnNew skips the reload below, because this contact was just saved with
                    // exactly this number.
                    blnNew = true;

                    if (iErr == null)
                        intContactID = xCont.Id;
                }

                if (intContactID > 0)
                {
                    // An existing contact is reloaded and, when its stored value differs from the
                    // number being texted, updated to that number, so the code belongs to the
                    // number that receives it.
                    if (!blnNew) //not saved/created from reg/new page
                    {
                        xCont = GetContactById(intContactID, out iErr);

                        if (xCont.Value != strMobileNum)
                        {
                            xCont.Value = strMobileNum;
                            xCont = ClientSaveContact(xCont,intUserID, out iErr);
                        }
                    }

                    // As in the email path, a stored code is reused and only an empty one triggers
                    // generation of a new unique code.
                    string strGenCode = ContactGetCode(intContactID, out iErr);

                    if (strGenCode.Length < 1)
                    {
                        while (!ContactIsCodeUnique(strGenCode, out iErr) && iErr == null)
                            strGenCode = GenerateCode(6);
                    }

                    if (iErr == null && ContactSetCode(intClientID, intContactID, strGenCode, out iErr) && iErr == null)
                    {
                        strCode = strGenCode;

                        if (enuReason != CodeSendReason.Reimburse)
                        {
                            //start text
                            string strClientName = "";
                            // Unlike the email path, these lookups write into iErr, so their
                            // errors can surface, unless the broadcast save below overwrites iErr
                            // again.
                            List<PeopleLink> xLinks = PeopleLinkDAO.GetLinksForClient(intClientID, LinkTypes.ClientWithCaseMgr, out iErr);
                            if (xLinks.Count > 0)
                                strClientName = xLinks.First().Id1Value;

                            Organization xOrg = OrganizationDAO.OrganizationGetById(intOrgID, true, out iErr, true);

                            ServerTextNode xText = ServerText.GetNode((int)ServerTextIndex.InvitationTexts);
                            string strBody = ServerText.EvaluateTokens(enuReason == CodeSendReason.Initial ? xText.GetContent((int)ServerTextIndexInvitationTexts.NewPatientBody) : xText.GetContent((int)ServerTextIndexInvitationTexts.SendCodeAgainBody),
                                                                       "",
                                                                       Utils.ShortenURL(string.Format("{0}/Signup.aspx?ct={1}", AppProperties.GetConnectUrl(intOrgID), strCode)),
                                                                       strClientName,
                                                                       "",
                                                                       xOrg.Name);

                            // SendSMS resolves the office's sending number and sends
                            // synchronously; its failures are logged there and never reach this
                            // method's result or iErr.
                            SendSMS(intOffID, false, strMobileNum, strBody);
                        }
                        //end text
                        
                        enuReason = enuReason == CodeSendReason.Reimburse ? CodeSendReason.Initial : enuReason;

                        BroadcastItem xBrd = new BroadcastItem();

                        // Same bookkeeping as the email path, except that the broadcast content is
                        // the mobile number.
                        if (enuReason == CodeSendReason.Initial)
                        {
                            xBrd.Sender = new User() { Id = (int)AppInternalUser.System };

                            xBrd.OrgId = intOrgID;
                            xBrd.OffId = intOffID;
                            xBrd.ReceiverOrgId = intOrgID;
                            xBrd.Patient = new Client() { Id = intClientID };
                            xBrd.Content = strMobileNum;
                            xBrd.BroadcastItemType = BroadcastItemTypes.ConnectInvitationSent;

                            BroadcastDAO.BroadcastItemSave(xBrd, null, ConnectNotifyPreference.Undefined, ConnectNotifyReason.None, -1, true, out iErr);

                            //save history
                            HistoryItem xHist = new HistoryItem();
                            xHist.ClientId = intClientID;
                            xHist.ByUser = new User() { Id = intUserID };
                            xHist.Type = ActionTypes.ConnectCodeSentSMS;
                            xHist.RefPrimaryObject = new Contact() { Id = intContactID };

                            Exception xErrHist;
                            HistoryItemAdd(xHist, out xErrHist);
                            //save history
                        }
                        else if (enuReason == CodeSendReason.ResendInvitationSameDay)
                        {
                            xBrd.Sender = new User() { Id = (int)AppInternalUser.System };

                            xBrd.OrgId = intOrgID;
                            xBrd.OffId = intOffID;
                            xBrd.ReceiverOrgId = intOrgID;
                            xBrd.Patient = new Client() { Id = intClientID };
                            xBrd.BroadcastItemType = BroadcastItemTypes.ContactForDevice;

                            BroadcastDAO.BroadcastItemSave(xBrd, null, ConnectNotifyPreference.Undefined, ConnectNotifyReason.None, -1, true, out iErr);
                        }

                    }
                }
            }
            return strCode;
        }
        /// <summary>
        /// Runs ClientContactVerify for one contact id and returns true only when the procedure
        /// reports at least one affected row; zero rows or an error gives false.
        /// </summary>
        public static bool VerifyContact(int iClientContactId, out Exception iErr)
        {
            iErr = null;
            bool blnRes = false;

            string QueryString = "ClientContactVerify";

            SqlConnection xconn = ConnectionManager.SqlConnect();
            SqlCommand xcmd = new SqlCommand(QueryString, xconn);
            xcmd.CommandType = CommandType.StoredProcedure;

            xcmd.Parameters.Add("@id", SqlDbType.Int);
            xcmd.Parameters["@id"].Value = iClientContactId;

            try
            {
                // If the procedure suppresses row counts, ExecuteNonQuery returns -1 and this
                // method reports false even when the procedure ran.
                if (xcmd.ExecuteNonQuery() > 0)
                    blnRes = true;
            }
            catch (Exception err)
            {
                iErr = err;
            }
            finally
            {
                if (xcmd != null)
                    xcmd.Dispose();

                if (xconn != null)
                {
                    xconn.Close();
                    xconn.Dispose();
                }
            }

            return blnRes;
        }

        /// <summary>
        /// Looks up the contact whose code equals iCode. When no row matches or the query fails, it
        /// returns a default Contact rather than null, so callers must check the result rather than
        /// test for null. A null code is searched as the empty string.
        /// </summary>
        public static Contact ContactGetByCode(string iCode, out Exception iErr)
        {
            SqlConnection xconn = ConnectionManager.SqlConnect();
            SqlCommand xcmd = new SqlCommand("SELECT * FROM cClientContact WHERE code = @code", xconn);
            xcmd.CommandType = CommandType.Text;
            xcmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = iCode ?? "";

            iErr = null;
            SqlDataReader oReader = null;
            Contact xCont = new Contact();

            try
            {
                oReader = xcmd.ExecuteReader();
                // Only the first matching row is read; any further rows with the same code are
                // ignored.
                if (oReader.HasRows)
                {
                    oReader.Read();
                    xCont = new Contact(oReader);
                }
            }
            catch (Exception err)
            {
                iErr = err;
            }
            finally
            {
                if (oReader != null)
                {
                    oReader.Close();
                    oReader.Dispose();
                }
                if (xcmd != null)
                    xcmd.Dispose();

                if (xconn != null)
                {
                    xconn.Close();
                    xconn.Dispose();
                }
            }

            return xCont;
        }
        /// <summary>
        /// Stores a code on a contact through ClientContactSetCode, passing the client id along
        /// with it. Returns true only when the procedure reports affected rows, which is why both
        /// callers check the result as well as iErr.
        /// </summary>
        private static bool ContactSetCode(int iClientId, int iContactId, string iCode, out Exception iErr)
        {
            iErr = null;
            bool blnResult = false;

            SqlConnection xconn = ConnectionManager.SqlConnect();
            SqlCommand xcmd = new SqlCommand("ClientContactSetCode", xconn);

            xcmd.CommandType = CommandType.StoredProcedure;
            xcmd.Parameters.Add("@id", SqlDbType.Int).Value = iContactId;
            xcmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = iCode;
            xcmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;

            try
            {
                if (xcmd.ExecuteNonQuery() > 0)
                    blnResult = true;
            }
            catch (Exception err)
            {
                iErr = err;
            }
            finally
            {
                if (xcmd != null)
                    xcmd.Dispose();

                if (xconn != null)
                {
                    xconn.Close();
                    xconn.Dispose();
                }
            }

            return blnResult;
        }
        /// <summary>
        /// Returns the contact's stored code as text. The result is an empty string when no row
        /// exists, when the column is NULL (DBNull converts to an empty string), or when the query
        /// fails; the code-issuing methods treat all three cases as "generate a new code".
        /// </summary>
        public static string ContactGetCode(int iContactId, out Exception iErr)
        {
            SqlConnection xconn = ConnectionManager.SqlConnect();
            SqlCommand xcmd = new SqlCommand("SELECT code FROM cClientContact WHERE id = " + iContactId, xconn);
            xcmd.CommandType = CommandType.Text;

            iErr = null;
            SqlDataReader oReader = null;
            string strCode = string.Empty;

            try
            {
                oReader = xcmd.ExecuteReader();
                if (oReader.HasRows)
                {
                    oReader.Read();
                    strCode = oReader["code"].ToString();
                }
            }
            catch (Exception err)
            {
                iErr = err;
            }
            finally
            {
                if (oReader != null)
                {
                    oReader.Close();
                    oReader.Dispose();
                }
                if (xcmd != null)
                    xcmd.Dispose();

                if (xconn != null)
                {
                    xconn.Close();
                    xconn.Dispose();
                }
            }

            return strCode;
        }
        /// <summary>
        /// Resolves the sending number for the office, internal or not. A message is sent only when
        /// that lookup reports no error; otherwise nothing is sent and nothing is logged here.
        /// </summary>
        public static void SendSMS(int intOfficeID, bool blnIsInternal, string iPhoneNum, string iBody)
        {
            Exception xErr = null;
            string strBroadcastNum = BroadcastDAO.BroadcastGetNumByOff(intOfficeID, blnIsInternal, out xErr);

            if (xErr == null)
            {
                SendSMS(strBroadcastNum, iPhoneNum, iBody);
            }
        }
        /// <summary>
        /// Sends one SMS through the Twilio REST client. A response carrying a RestException is
        /// turned into an exception whose message joins status, sid, body and error text with '|',
        /// so it goes through the same catch and is written to the log. Nothing is thrown to the
        /// caller.
        /// </summary>
        public static void SendSMS(String strFromNumber, String iPhoneNum, String iBody)
        {
            try
            {
                var twilio = new TwilioRestClient(AccountSid, AuthToken);
                Message xSmsRes = twilio.SendMessage(strFromNumber, iPhoneNum, iBody);

                string strRestErr = (xSmsRes.RestException == null) ? "" : xSmsRes.RestException.Message;

                if (xSmsRes.RestException != null)
                    throw new Exception(xSmsRes.Status + "|" + xSmsRes.Sid + "|" + xSmsRes.Body + "|" + strRestErr);
            }
            catch (Exception err)
            {
                LogDAO.Write("ClientDAO.SendSMS", "BLUE", err);
            }
        }
        /// <summary>
        /// Sets the process-wide security protocol to TLS 1.2 and then, in the background, requests
        /// the Twilio API host on port 8443. The result and any exception are discarded, so the
        /// caller gets no outcome.
        /// </summary>
        public static void TwilioConnectivityTest()
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            Task.Run(async () =>
            {
                using (var httpClient = new HttpClient())
                {
                    try
                    {
                        // The first request is waited on synchronously; only an OK status leads to
                        // the second request, which is awaited.
                        var contents = httpClient.GetAsync(new Uri("https://api.twilio.com:8443")).Result;

                        if (contents?.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            await httpClient.GetStringAsync(new Uri("https://api.twilio.com:8443"));
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            });
        }
        /// <summary>
        /// Builds a code of iLen characters from a 33-symbol alphabet without I, O or 0. Each
        /// symbol comes from four cryptographically random bytes read as a uint and reduced modulo
        /// 33; for example, 100 gives index 1, which is 'B'. Six symbols allow 33^6 = 1,291,467,969
        /// codes, and a length of 0 returns an empty string.
        /// </summary>
        public static string GenerateCode(int iLen)
        {
            string strChars = "ABCDEFGHJKLMNPQRSTUVWXYZ123456789";
            string strCode = "";

            using (RandomNumberGenerator xRng = RandomNumberGenerator.Create())
            {
                byte[] arrBytes = new byte[4];
                for (int i = 0; i < iLen; i++)
                {
                    xRng.GetBytes(arrBytes);
                    uint uintValue = BitConverter.ToUInt32(arrBytes, 0);
                    strCode += strChars[(int)(uintValue % (uint)strChars.Length)].ToString();
                }
            }

            return strCode;
        }
        /// <summary>
        /// Returns true only when no contact already holds iCode. A query error returns false with
        /// iErr set, which is what stops the callers' generation loops.
        /// </summary>
        private static bool ContactIsCodeUnique(string iCode, out Exception iErr)
        {
            iErr = null;
            bool blnResult = false;

            if (string.IsNullOrEmpty(iCode))
                return blnResult;

            SqlConnection xconn = ConnectionManager.SqlConnect();
            SqlCommand xcmd = new SqlCommand("SELECT COUNT(id) AS cnt FROM cClientContact WHERE code = @code", xconn);
            xcmd.CommandType = CommandType.Text;
            xcmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = iCode;

            SqlDataReader oReader = null;

            try
            {
                // A COUNT query always yields one row, so that row is read without checking
                // whether it exists.
                oReader = xcmd.ExecuteReader();
                oReader.Read();

                // COUNT never returns NULL, but any DBNull would be treated as zero, meaning the
                // code is unique.
                int intCount = oReader["cnt"] == DBNull.Value ? 0 : Convert.ToInt32(oReader["cnt"]);
                if (intCount == 0)
                    blnResult = true;
            }
            catch (Exception err)
            {
                iErr = err;
            }
            finally
            {
                if (xcmd != null)
                    xcmd.Dispose();

                if (xconn != null)
                {
                    xconn.Close();
                    xconn.Dispose();
                }
            }

            return blnResult;
        }
        #endregion
        #region Other
        /// <summary>
        /// Packs the client id and connect status into the array form and delegates to the array
        /// overload.
        /// </summary>
        public static bool SetConnectStatus(int iClientId, ConnectStatusTypes iConnectStatus, out Exception iErr)
        {
            return SetConnectStatus(new object[] { iClientId, iConnectStatus }, out iErr);
        }
        /// <summary>
        /// Writes the connect status's numeric value to cClient.connect_typ for one client. Returns
        /// true whenever the statement runs without error, even when no row matched that id.
        /// </summary>
        public static bool SetConnectStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool blnReturn = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xArgs = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                xArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), xArgs, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xArgs))
                {
                    blnReturn = JsonConvert.DeserializeObject<bool>(xArgs);
                }
            }
            else
            {
                int intClientId = Convert.ToInt32(iArgs[0]);
                ConnectStatusTypes enuConnectStatus = (ConnectStatusTypes)Convert.ToInt16(iArgs[1]);

                SqlConnection xconn = ConnectionManager.SqlConnect();
                // Both values are numeric (Int16 and int), so they appear in the statement as
                // plain digits.
                SqlCommand xcmd = new SqlCommand("UPDATE cClient SET connect_typ=" + (Int16)enuConnectStatus + " WHERE id=" + intClientId, xconn);
                xcmd.CommandType = CommandType.Text;

                try
                {
                    xcmd.ExecuteNonQuery();
                    blnReturn = true;
                }
                catch (Exception err)
                {
                    iErr = err;
                }
                finally
                {
                    if (xcmd != null)
                        xcmd.Dispose();

                    if (xconn != null)
                    {
                        xconn.Close();
                        xconn.Dispose();
                    }
                }
            }

            return blnReturn;
        }
        /// <summary>
        /// Packs the client id and both statuses into the array form and delegates to the array
        /// overload.
        /// </summary>
        public static bool SetConnectAndCommunicationStatus(int iClientId, ConnectStatusTypes iConnectStatus, CommunicationStatusTypes iCommunicationStatus, out Exception iErr)
        {
            return SetConnectAndCommunicationStatus(new object[] { iClientId, iConnectStatus, iCommunicationStatus }, out iErr);
        }
        /// <summary>
        /// Updates a client's connect and communication status together through
        /// ClientSetConnectCommStatus. Unlike SetConnectStatus, it returns true only when the
        /// procedure reports affected rows.
        /// </summary>
        public static bool SetConnectAndCommunicationStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool blnReturn= false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string xArgs = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                xArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller(), xArgs, MethodType.post, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(xArgs))
                {
                    blnReturn = JsonConvert.DeserializeObject<bool>(xArgs);
                }
            }
            else
            {
                int intClientId = Convert.ToInt32(iArgs[0]);
                ConnectStatusTypes enuConnectStatus = (ConnectStatusTypes)Convert.ToInt16(iArgs[1]);
                CommunicationStatusTypes enuCommunicationStatus = (CommunicationStatusTypes)Convert.ToInt16(iArgs[2]);

                SqlConnection xconn = ConnectionManager.SqlConnect();
                SqlCommand xcmd = new SqlCommand("ClientSetConnectCommStatus", xconn);

                xcmd.CommandType = CommandType.StoredProcedure; 
                xcmd.Parameters.Add("@client_id", SqlDbType.Int).Value = intClientId;
                // Both enums are cast to Int16 and sent through Int parameters, so any value they
                // can hold fits.
                xcmd.Parameters.Add("@connect_typ", SqlDbType.Int).Value = (Int16)enuConnectStatus;
                xcmd.Parameters.Add("@comm_typ", SqlDbType.Int).Value = (Int16)enuCommunicationStatus;

                try
                {
                    blnReturn = xcmd.ExecuteNonQuery() > 0;
                }
                catch (Exception err)
                {
                    iErr = err;
                }
                finally
                {
                    if (xcmd != null)
                        xcmd.Dispose();

                    if (xconn != null)
                    {
                        xconn.Close();
                        xconn.Dispose();
                    }
                }
            }
            
            return blnReturn;
        }

        #endregion
    }
}
