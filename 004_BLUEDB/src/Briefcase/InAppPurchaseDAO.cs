/*
 * Handles in-app module purchases for an organization and reports which modules its terminals
 * already hold. Each public method has two paths chosen by AppSettings. A networked client that is
 * not the server wraps its arguments in an XML request and passes it to VSocketRef.SocketSend. Any
 * other setup works on the data directly. On the direct path, SubmitPurchase turns on rights
 * through EnableTerminals, saves every terminal, mails a summary and a confirmation on background
 * threads through Send, and records the order with InAppPurchaseHistoryItemSave. GetOrgStatus
 * reads those rights back as a string of flags, using the same edition tests that EnableTerminals
 * matches.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using BLUE.Abstract;
using InAppPurchase = BLUE.Abstract.Briefcase.InAppPurchase;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Mail;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.Tools;
using BLUE.Global.Tools;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Diagnostics;
using BLUE.DB.Generic;
using MailMessage = System.Net.Mail.MailMessage;

namespace BLUE.DB.Briefcase
{
    public class InAppPurchaseDAO
    {
        /// <summary>
        /// Fallback recipient, used when the recipient list from language text cannot be read and
        /// by both Send overloads when they are given no addresses. It is public and static, so
        /// changing it affects every later send in the process.
        /// </summary>
        public static string EmailToSendTo = "orders@telnonor.example";

        /// <summary>
        /// This method enables the modules selected by a cloud user on all terminals of the organization, emails the selection
        /// to the sales dept, sends a confirmation email to the user and then writes to db that the selection was made.
        /// If an email cannot be created the failure is written to the log.
        /// </summary>
        /// <param name="iSelections"></param>
        /// <param name="iUserComments"></param>
        /// <param name="iUserId"></param>
        /// <param name="iOrgId"></param>
        /// <param name="iOffId"></param>
        /// <param name="iTerId"></param>
        /// <param name="ioErr"></param>
        /// <returns></returns>
        public static bool SubmitPurchase(List<InAppPurchase.ProductSelection> iSelections, string iUserComments, int iUserId,
            int iOrgId, int iOffId, int iTerId, out Exception ioErr)
        {
            // Later lookups reassign ioErr through their out and ref parameters, so when the
            // method ends it holds whatever the last of them left.
            ioErr = null;
            // Client path: the order is forwarded as one request, and this process does none of
            // the terminal, mail or history work.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder xSb = new StringBuilder();
                // The ids go into the o attribute as a comma-separated list in the order user,
                // org, office, terminal.
                xSb.Append("<r C='iap.sp' o='" + iUserId + "," + iOrgId +
                            "," + iOffId + "," + iTerId + "'>");
                // Comments are HTML-encoded so that characters such as < or & in user text cannot
                // break the request XML.
                xSb.Append("<uc>" + HttpUtility.HtmlEncode(iUserComments) + "</uc>");
                xSb.Append("<ps>");
                foreach (InAppPurchase.ProductSelection xSelection in iSelections)
                {
                    xSb.Append(xSelection.ToXmlString());
                }
                xSb.Append("</ps>");
                xSb.Append("</r>");

                SocketException xSocEx = null;
                // Transport and server errors come back through ioErr and xSocEx, and the method
                // still returns true.
                string xReturn = VSocketRef.SocketSend(xSb.ToString(), ref ioErr, ref xSocEx);
                xSb = null;
            }
            else
            {

                // The user must exist with a default office and an organization, because the
                // fallbacks below read usr.DefOffice and usr.Org directly.
                var usr = UserDAO.GetUserById(iUserId, iOrgId, CompactType.None, out ioErr);
                string xEmail = usr.Email;
                // The reply address falls back from the user, to the user's default office, to the
                // organization. If all three are empty, no confirmation is mailed (see the check
                // before the second thread).
                if (string.IsNullOrEmpty(xEmail))
                {
                    var off = OfficeDAO.GetOfficeByIdWithDict(usr.DefOffice.Id, usr.Org.Id, out ioErr);
                    xEmail = off.Email;
                }
                if (string.IsNullOrEmpty(xEmail))
                {
                    var org = OrganizationDAO.OrganizationGetById(usr.Org.Id, false, out ioErr);
                    xEmail = org.Email;
                }


                //assemble message
                StringBuilder xMessageToUserBody = new StringBuilder();
                // Opening of the purchaser's confirmation. The visible text of each selection is
                // appended further down, after the terminal work.
                xMessageToUserBody.Append("Dear " + usr.FullName + ",\n\n");
                xMessageToUserBody.Append("Thank you for your order of the additional modules for TelnoNor Cloud.   Please " +
                                          "see information below regarding the modules that have been activated.\n\n");

                xMessageToUserBody.Append("Selected Items: \n");

                // Summary for the sales mail. Each EnableTerminals call appends one line to it.
                StringBuilder xSb = new StringBuilder();
                xSb.Append("OrgId : " + iOrgId + "\n\n");
                xSb.Append("Purchaser information: \n");
                xSb.Append("UserId : " + iUserId + "\n");
                xSb.Append("Name : " + usr.FullName + "\n");
                xSb.Append("Email: " + xEmail + "\n\n");
                xSb.Append("User Comments: \n");
                xSb.Append(iUserComments + "\n\n");

                // All terminals of the organization are loaded once. The switch edits these
                // objects in memory, and nothing is stored until the save loop below.
                List<Terminal> xTerminals = TerminalDAO.GetByOrgId(iOrgId, ref ioErr);

                foreach (InAppPurchase.ProductSelection xSelection in iSelections)
                {
                    // Suite turns on four modules in one selection. A selection with no matching
                    // case changes nothing. A duplicate selection finds no terminal left to change
                    // and reports "0 of N".
                    switch (xSelection.PSelection)
                    {
                        //this is one stop shopping
                        case PurchaseSelection.Suite:
                            EnableTerminals(xTerminals, xSb, "DocumentPRO");
                            EnableTerminals(xTerminals, xSb, "FormPRO");
                            EnableTerminals(xTerminals, xSb, "ImagePRO");
                            EnableTerminals(xTerminals, xSb, "NotePRO");
                            break;
                        case PurchaseSelection.FormPro:
                            EnableTerminals(xTerminals, xSb, "FormPRO");
                            break;
                        case PurchaseSelection.DocumentPro:
                            EnableTerminals(xTerminals, xSb, "DocumentPRO");
                            break;
                        case PurchaseSelection.ImagePro:
                            EnableTerminals(xTerminals, xSb, "ImagePRO");
                            break;
                        case PurchaseSelection.PunchClock:
                            EnableTerminals(xTerminals, xSb, "PunchClock");
                            break;
                        case PurchaseSelection.ChartPro:
                            EnableTerminals(xTerminals, xSb, "ChartPRO");
                            break;
                        case PurchaseSelection.NotePro:
                            EnableTerminals(xTerminals, xSb, "NotePRO");
                            break;
                        case PurchaseSelection.BroadcastPro:
                            EnableTerminals(xTerminals, xSb, "BroadcastPRO");
                            break;
                        case PurchaseSelection.EduLink:
                            EnableTerminals(xTerminals, xSb, "EduLink");
                            break;
                        case PurchaseSelection.ProcedurePro:
                            EnableTerminals(xTerminals, xSb, "ProcedurePRO");
                            break;
                        case PurchaseSelection.Referral:
                            EnableTerminals(xTerminals, xSb, "Referral");
                            break;
                        case PurchaseSelection.Weblink:
                            EnableTerminals(xTerminals, xSb, "WebLink");
                            break;
                        case PurchaseSelection.MessagePro:
                            EnableTerminals(xTerminals, xSb, "MessagePRO");
                            break;
                        case PurchaseSelection.Chairside:
                            EnableTerminals(xTerminals, xSb, "Chairside");
                            break;
                    }
                }

                //save updated terminal data
                foreach (Terminal xTerminal in xTerminals)
                {
                    // Every loaded terminal is written back, whether or not its rights changed.
                    // The rights are stored in the text form produced by ModRights.ToString().
                    TerminalDAO.UpdateModRights(xTerminal.Id, xTerminal.ModRights.ToString(), ref ioErr);
                }

                // Lists every terminal id of the organization, for example "Terminals: 12,15,20".
                xSb.Append("\n\n Terminals: " +
                       string.Join(",", xTerminals.Select(x => x.Id.ToString()).ToArray()));

                // ioErr here may come from the lookups, the terminal load or the saves above. When
                // it is set, a marked block is added for sales and processing continues.
                if (ioErr != null)
                {
                    xSb.Append("********************** \n");
                    xSb.Append("Error in processing changes to terminal permissions, please check. \n");
                    xSb.Append(ioErr + " \n");
                    xSb.Append("********************** \n");
                }

                xSb.Append("\n\nSelected Items : \n");

                // Each selection adds an info line to the sales summary and its visible text to
                // the purchaser's mail, so both list the same items in the same order.
                foreach (InAppPurchase.ProductSelection xSelection in iSelections)
                {
                    //used in email sent to sales dept
                    xSb.Append(xSelection.ToInfoString() + "\n");

                    xMessageToUserBody.Append(xSelection.VisibleSelectedString + "\n");
                }
                xSb.Append("\n End");
                string xMessageBody = xSb.ToString();

                // The full sales summary is logged as Information before any mail is attempted.
                LogDAO.Write("InAppPurchaseDAO.SubmitPurchase", "BLUE", null, EventLogEntryType.Information,
                "InAppPurchase made : " + xMessageBody);

                List<string> xToAddresses = null;
                try
                {
                    // The recipients come from the text for LangKey.VAR1363, split on '|', so
                    // "a|b" gives two addresses. Any exception while reading it falls back to
                    // EmailToSendTo alone.
                    xToAddresses =
                        LanguageText.GetLangText(LangKey.VAR1363)
                        .Split(new[] { '|' })
                        .ToList();
                }
                catch
                {
                    xToAddresses = new List<string> { EmailToSendTo };
                }


                try
                {
                    // Mail goes out on a background thread so the caller does not wait for SMTP.
                    // Send logs its own failures, so this catch covers only creating or starting
                    // the thread. IsBackground means the thread will not keep the process alive.
                    Thread xThread = new Thread(() => Send(xMessageBody,
                        "iap@telnonor.example",
                        "sales@telnonor.example",
                        xToAddresses,
                        "TelnoNor Purchase",
                        "iap@telnonor.example",
                        "<smtp-password>"
                        ));
                    xThread.IsBackground = true;
                    xThread.Start();
                }
                catch (Exception xEx)
                {
                    LogDAO.Write("InAppPurchaseDAO", "BLUE", xEx, EventLogEntryType.Error,
                        "ERROR creating InAppPurchase email to sales. " + xMessageBody);
                }
                try
                {
                    // The closing text is appended before the thread is created, so the ToString
                    // call inside the lambda sees the finished message.
                    xMessageToUserBody.Append("Your comments:\n");
                    xMessageToUserBody.Append(iUserComments + "\n\n");
                    xMessageToUserBody.Append("This is an automatically generated message to confirm your order. " +
                        "For any questions or concerns regarding this order, please contact us toll free at  " +
                        LanguageText.GetLangText(LangKey.VAR1352) + " or " + LanguageText.GetLangText(LangKey.VAR1337) + "\n\n");
                    xMessageToUserBody.Append("TelnoNor\n");
                    xMessageToUserBody.Append("World's Best Patient Education and more\n");

                    // No confirmation is sent when none of the three fallback addresses was found.
                    if (!string.IsNullOrEmpty(xEmail))
                    {
                        Thread xThread = new Thread(() => Send(xMessageToUserBody.ToString(),
                            "iap@telnonor.example",
                            "sales@telnonor.example",
                            new List<string> { xEmail },
                            "TelnoNor Purchase",
                            "iap@telnonor.example",
                            "<smtp-password>"
                        ));
                        xThread.IsBackground = true;
                        xThread.Start();
                    }
                }
                catch (Exception xEx)
                {
                    LogDAO.Write("InAppPurchaseDAO", "BLUE", xEx, EventLogEntryType.Error,
                        "ERROR creating InAppPurchase email to purchaser. " + xMessageToUserBody.ToString());
                }


                // History record in the form <h><c>comments</c><ps><p>info</p>...</ps></h>. The
                // <c> element is left out when there are no comments.
                StringBuilder xSbMod = new StringBuilder();

                xSbMod.Append("<h>");
                if (!string.IsNullOrEmpty(iUserComments))
                    xSbMod.Append("<c>" + iUserComments + "</c>");

                xSbMod.Append("<ps>");
                foreach (InAppPurchase.ProductSelection xSelection in iSelections)
                    xSbMod.Append("<p>" + xSelection.ToInfoString() + "</p>");

                xSbMod.Append("</ps>");
                xSbMod.Append("</h>");


                // Id is not set here, so the item reaches the save with the default value of its
                // type.
                InAppPurchase.InAppPurchaseHistoryItem xHistory =
                    new InAppPurchase.InAppPurchaseHistoryItem
                    {
                        OrgId = iOrgId,
                        OffId = iOffId,
                        UserId = iUserId,
                        TerId = iTerId,
                        ActionType = InAppPurchaseActionTypes.UserExitSelection_Click,
                        Selections = xSbMod.ToString()
                    };

                // This call resets ioErr, so afterwards the caller sees only the outcome of the
                // history save. Earlier terminal errors appear only in the sales mail and the log.
                InAppPurchaseHistoryItemSave(xHistory, out ioErr);

            }
            // Both paths return true once they finish. Outcomes are reported through ioErr or by
            // exceptions.
            return true;
        }

        /// <summary>
        /// Turns on one module right on each terminal that lacks it, in memory only, and appends a
        /// count line to iSb. The caller must save the terminals.
        /// </summary>
        private static StringBuilder EnableTerminals(List<Terminal> iTerminals, StringBuilder iSb, string iModName)
        {
            // iModName must exactly match a public field name of TerminalModRight, because
            // GetField matching is case-sensitive and the value is read and written by reflection.
            var xField = typeof(TerminalModRight).GetField(iModName);
            //an edition right is on when it holds what GetOrgStatus counts: Basic, or for MessagePRO (whose order names no edition) either edition
            int xEdition = iModName == "MessagePRO" ? (int)(MessagingModuleEdition.Patient | MessagingModuleEdition.Staff) : (int)ModuleEdition.Basic;
            // A terminal qualifies when a bool right is false, or when an enum right shares no bit
            // with the mask. Example: DocumentPRO at 0 gives 0 & Basic = 0, so it is selected.
            var xTers = iTerminals.Where(x => xField.FieldType == typeof(bool) ? !(bool)xField.GetValue(x.ModRights) : ((int)xField.GetValue(x.ModRights) & xEdition) == 0).ToList();

            // A bool right becomes true. An enum right is OR'ed with the mask, which keeps its
            // other bits. Enum.ToObject converts the int back to the field's enum type so SetValue
            // accepts it.
            xTers.ForEach(x => xField.SetValue(x.ModRights, xField.FieldType == typeof(bool) ? true : Enum.ToObject(xField.FieldType, (int)xField.GetValue(x.ModRights) | xEdition)));

            // Gives a line such as "Enabled FormPRO for 3 of 5 terminals.", where 3 is the number
            // changed and 5 is the number loaded.
            iSb.Append("Enabled " + iModName + " for " + xTers.Count.ToString() + " of " + iTerminals.Count.ToString() + " terminals. \n");

            // Returns the same builder it was given.
            return iSb;
        }

        /// <summary>
        /// Sends one message with every address in iToAdds on the To line. iFrom is the display
        /// name and iSendEmail is both the sender address and the SMTP login.
        /// </summary>
        public static void Send(String iBody, String iFrom, String iReplyTo, List<String> iToAdds, String iSubject, String iSendEmail,
            String iPass)
        {
            try
            {
                MailMessage mail = new MailMessage();
                SmtpClient SmtpServer = new SmtpClient("mail.telnonor.example");

                mail.From = new MailAddress(iSendEmail, iFrom);
                if (!string.IsNullOrEmpty(iReplyTo))
                    mail.ReplyTo = new MailAddress(iReplyTo);

                // An empty or null list sends the message to EmailToSendTo instead.
                if (iToAdds != null && iToAdds.Count > 0)
                {
                    foreach (String xToA in iToAdds)
                        mail.To.Add(xToA);
                }
                else
                    //never in prod since we always send a list of addresses
                    mail.To.Add(InAppPurchaseDAO.EmailToSendTo);

                mail.Subject = iSubject;
                // The plain-text body is converted by EmailUtil.GetHtmlFromText and attached as a
                // text/html alternate view.
                AlternateView xAltView = AlternateView.CreateAlternateViewFromString(EmailUtil.GetHtmlFromText(iBody),
                    null, "text/html");

                mail.AlternateViews.Add(xAltView);
                mail.IsBodyHtml = true;

                SmtpServer.Port = 25;
                SmtpServer.Credentials = new NetworkCredential(iSendEmail, iPass);
                SmtpServer.EnableSsl = true;
                // ServicePointManager is process-wide, so this callback also governs other SSL
                // connections in the process. It accepts a certificate only when there are no
                // policy errors.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object s,
                    X509Certificate certificate,
                    X509Chain chain,
                    SslPolicyErrors sslPolicyErrors)
                { return sslPolicyErrors == SslPolicyErrors.None; };
                SmtpServer.Send(mail);

                mail.Dispose();
            }
            catch (Exception xEx)
            {
                // Exceptions are logged and not rethrown, so callers on background threads never
                // see them.
                LogDAO.Write("InAppPurchaseDAO.Send", "BLUE", null, EventLogEntryType.Error,
                "Error sending email.  " + xEx);
            }
        }

        /// <summary>
        /// Send will emails to individual addresses, send all at once multiple persons in the to field, or send multiple emails with
        /// a delay of 2 minutes waited after every 30 emails. 
        /// If iToAdds is null or empty the email will be sent to EmailToSendTo(if not set this is our mailbox).
        /// </summary>
        /// <param name="iBody"></param>
        /// <param name="iFrom"></param>
        /// <param name="iReplyTo"></param>
        /// <param name="iToAdds"></param>
        /// <param name="iSubject"></param>
        /// <param name="iSendEmail"></param>
        /// <param name="iPass"></param>
        /// <param name="blnSendMultipleMessages"></param>
        public static void Send(String iBody, String iFrom, String iReplyTo, List<String> iToAdds, String iSubject, String iSendEmail,
           String iPass, bool blnSendMultipleMessages)
        {
            // Batch size for the pause: messages go out in runs of this many with a wait between
            // runs.
            const int MAX_EMAILS = 30;
            try
            {
                SmtpClient SmtpServer = new SmtpClient("mail.telnonor.example");
                SmtpServer.Port = 25;
                SmtpServer.Credentials = new NetworkCredential(iSendEmail, iPass);
                SmtpServer.EnableSsl = true;
                ServicePointManager.ServerCertificateValidationCallback = delegate (object s,
                    X509Certificate certificate,
                    X509Chain chain,
                    SslPolicyErrors sslPolicyErrors)
                { return sslPolicyErrors == SslPolicyErrors.None; };

                List<string> xToAdds = null;
                // Counts which batch boundary comes next. After each pause it moves the trigger
                // index up by MAX_EMAILS.
                int xTimesSleep = 1;

                if (iToAdds == null || iToAdds.Count == 0)
                {
                    xToAdds = new List<string>();
                    xToAdds.Add(EmailToSendTo);
                }
                else
                {
                    // The loop works on its own copy of the caller's list.
                    xToAdds = new List<string>(iToAdds);
                }

                for (int i = 0; i < xToAdds.Count; i++)
                {
                    // The pause comes before sending index 29, 59, 89 and so on. With 65
                    // addresses, it waits before the 30th and the 60th message, about four minutes
                    // in total.
                    if (i == xTimesSleep * MAX_EMAILS - 1)
                    {
                        Thread.Sleep(120000); //2 minutes
                        xTimesSleep += 1;
                    }

                    MailMessage mail = new MailMessage();

                    mail.From = new MailAddress(iSendEmail, iFrom);
                    if (!string.IsNullOrEmpty(iReplyTo))
                        mail.ReplyTo = new MailAddress(iReplyTo);

                    mail.Subject = iSubject;

                    AlternateView xAltView = AlternateView.CreateAlternateViewFromString(EmailUtil.GetHtmlFromText(iBody),
                    null, "text/html");

                    mail.AlternateViews.Add(xAltView);
                    mail.IsBodyHtml = true;

                    // With blnSendMultipleMessages set, each address gets its own message.
                    // Otherwise one message carries every address.
                    if (blnSendMultipleMessages)
                    {
                        mail.To.Add(xToAdds[i]);
                    }
                    else
                    {
                        foreach (string xW in xToAdds)
                            mail.To.Add(xW);

                        // Setting i to Count ends the loop after this single send, because the
                        // loop's i++ then moves i past the end.
                        i = xToAdds.Count; // kludge to stop loop
                    }

                    // One SmtpClient, with its credentials and port, is reused for every message
                    // in the loop.
                    SmtpServer.Send(mail);

                    mail.Dispose();
                }
            }
            catch (Exception xEx)
            {
                // The catch is outside the loop, so an exception on any send stops it and later
                // addresses are not mailed.
                LogDAO.Write("InAppPurchaseDAO.Send", "BLUE", null, EventLogEntryType.Error,
                    "Error sending email.  " + xEx);
            }
        }


        /// <summary>
        /// Returns one character, '1' or '0', for each InAppDecisionPoints value, saying whether
        /// any matching terminal holds that right.
        /// </summary>
        public static string GetOrgStatus(int iOrgId, int iTerId, out Exception ioErr)
        {
            ioErr = null;
            string xStatus = string.Empty;

            // Client path: the server's reply string is returned as is. Any exception is swallowed
            // and leaves the result empty.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                try
                {
                    StringBuilder xSb = new StringBuilder();
                    xSb.Append("<r C='iap.gos' o='" + iOrgId + "," +
                               iTerId + "'>");
                    xSb.Append("</r>");

                    SocketException xSocEx = null;
                    xStatus = VSocketRef.SocketSend(xSb.ToString(), ref ioErr, ref xSocEx);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                var xTers = TerminalDAO.GetByOrgId(iOrgId, ref ioErr);

                var sb = new StringBuilder();
                int xCount = 0;
                // Characters follow the Enum.GetValues order, which is ascending by value, so a
                // position in the string maps to an enum value. For example, three values where
                // only the second matches give "010".
                foreach (InAppDecisionPoints xDec in Enum.GetValues(typeof(InAppDecisionPoints)))
                {
                    xCount = 0;
                    switch (xDec)
                    {
                        // All four rights must be on the same terminal. Rights spread across
                        // different terminals do not count as the suite.
                        case InAppDecisionPoints.Has_Suite:
                            xCount =
                                xTers.Where(
                                    x =>
                                        x.ModRights.FormPRO && x.ModRights.DocumentPRO.HasFlagExt(ModuleEdition.Basic) && x.ModRights.ImagePRO &&
                                        x.ModRights.NotePRO).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_FormPro:
                            xCount = xTers.Where(x => x.ModRights.FormPRO).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_DocumentPro:
                            xCount = xTers.Where(x => x.ModRights.DocumentPRO.HasFlagExt(ModuleEdition.Basic)).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_ImagePro:
                            xCount = xTers.Where(x => x.ModRights.ImagePRO).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_PunchClock:
                            xCount = xTers.Where(x => x.ModRights.PunchClock).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_ChartPro:
                            xCount = xTers.Where(x => x.ModRights.ChartPRO).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_NotePro:
                            xCount = xTers.Where(x => x.ModRights.NotePRO).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_SchedulePro:
                            xCount = xTers.Where(x => x.ModRights.SchedulePRO.HasFlagExt(ScheduleModuleEdition.Basic)).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_Treatment:
                            xCount = xTers.Where(x => x.ModRights.TreatmentPRO.HasFlagExt(TreatmentModuleEdition.Basic)).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_MessagePro:
                            // Any edition bit counts, matching the Patient|Staff mask that
                            // EnableTerminals sets.
                            xCount = xTers.Where(x => (int)x.ModRights.MessagePRO > 0).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Term_Has_FormPro:
                            // Checks only the terminal with id iTerId, not the whole organization.
                            xCount = xTers.Where(x => x.ModRights.FormPRO && x.Id == iTerId).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_Chairside:
                            xCount = xTers.Where(x => x.ModRights.Chairside.HasFlagExt(ModuleEdition.Basic)).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        case InAppDecisionPoints.Has_Weblink:
                            xCount = xTers.Where(x => x.ModRights.WebLink).Count();
                            sb.Append(xCount > 0 ? "1" : "0");
                            break;
                        // Values without a case still write '0', which keeps every later position
                        // aligned with its enum value.
                        default: 
                            sb.Append("0");
                            break;
                    }
                }
                xStatus = sb.ToString();
            }
            return xStatus;
        }

        /// <summary>
        /// Stores a history item and returns it, carrying its new id on the server path or the
        /// server's copy on the client path.
        /// </summary>
        public static InAppPurchase.InAppPurchaseHistoryItem InAppPurchaseHistoryItemSave(
            InAppPurchase.InAppPurchaseHistoryItem
            iInAppPurchaseHistoryItem, out Exception ioErr)
        {
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder xSb = new StringBuilder();
                // The whole item is sent as its own XML, under the iap.sh command.
                xSb.Append("<r C='iap.sh' >");
                xSb.Append(iInAppPurchaseHistoryItem.ToXmlString());
                xSb.Append("</r>");

                SocketException xSocEx = null;
                string xReturn = VSocketRef.SocketSend(xSb.ToString(), ref ioErr, ref xSocEx);
                xSb = null;

                // Only a clean exchange replaces the item with one parsed from the reply.
                // Otherwise the item passed in is returned unchanged.
                if (xSocEx == null && ioErr == null)
                {
                    iInAppPurchaseHistoryItem = new InAppPurchase.InAppPurchaseHistoryItem(xReturn, XmlStringTypes.Data);
                }
            }
            else
            {
                // ExecuteNonQuery needs an open connection, so SqlConnect must return one already
                // open. It is called outside the try, so its exceptions go to the caller.
                SqlConnection xConn = ConnectionManager.SqlConnect();
                SqlCommand xCmd = new SqlCommand("InAppPurchaseHistorytSave", xConn);

                xCmd.CommandType = CommandType.StoredProcedure;
                xCmd.Parameters.Add("@org_id", SqlDbType.Int);
                xCmd.Parameters.Add("@off_id", SqlDbType.Int);
                xCmd.Parameters.Add("@ter_id", SqlDbType.Int);
                xCmd.Parameters.Add("@user_id", SqlDbType.Int);
                xCmd.Parameters.Add("@action", SqlDbType.Int);
                xCmd.Parameters.Add("@selection", SqlDbType.NVarChar);

                xCmd.Parameters["@org_id"].Value = iInAppPurchaseHistoryItem.OrgId;
                xCmd.Parameters["@off_id"].Value = iInAppPurchaseHistoryItem.OffId;
                xCmd.Parameters["@ter_id"].Value = iInAppPurchaseHistoryItem.TerId;
                xCmd.Parameters["@user_id"].Value = iInAppPurchaseHistoryItem.UserId;
                xCmd.Parameters["@action"].Value = (int)iInAppPurchaseHistoryItem.ActionType;
                xCmd.Parameters["@selection"].Value = iInAppPurchaseHistoryItem.Selections;

                // @id is InputOutput: the item's current id is sent, and the value the procedure
                // leaves in it is read back after execution.
                xCmd.Parameters.Add("@id", SqlDbType.Int);
                xCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                xCmd.Parameters["@id"].Value = iInAppPurchaseHistoryItem.Id;

                try
                {
                    xCmd.ExecuteNonQuery();
                    iInAppPurchaseHistoryItem.Id = Convert.ToInt32(xCmd.Parameters["@id"].Value);
                }
                catch (Exception xEx)
                {
                    // SQL errors are returned in ioErr instead of thrown, and the item keeps its
                    // earlier Id.
                    ioErr = xEx;
                }
                finally
                {
                    // The command and connection are released in finally, so they are closed on
                    // failure too.
                    if (xCmd != null)
                        xCmd.Dispose();
                    if (xConn != null)
                    {
                        xConn.Close();
                        xConn.Dispose();
                    }
                }
            }
            // On the server path this is the same instance that was passed in, now carrying the id
            // from the procedure.
            return iInAppPurchaseHistoryItem;
        }
    }
}
