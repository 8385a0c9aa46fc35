/*
 * Drives the mail code against the database and a real mailbox that TestData supplies. It covers
 * queuing and sending patient emails through MailDAO, SMTP and IMAP work through EmailUtil,
 * storing received messages through MailMessageDAO, and saving account settings. Each test
 * instance gets a random organisation id and a unique marker. The marker goes into sender names,
 * subjects, bodies, addresses and folder names and is then used in IMAP searches through
 * TestData.Arrived, so a test finds only its own mail in the shared mailbox. Sending is done
 * inside AsEnterpriseServer, which switches to enterprise server mode for the duration of a
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.DB;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Mail;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The mail jobs against the database and the mail servers of this machine that .ci/mail-setup
    /// sets up: Postfix and Dovecot behind mail.clinicmail.example, with the mailbox of TestData.
    /// </summary>
    public class MailJobTests
    {
        /// <summary>
        /// Shared by all instances, and each instance draws its organisation id from it.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        /// <summary>
        /// An "m" plus twelve hex digits of a new Guid, which is distinct for each test instance.
        /// </summary>
        private readonly string _marker = "m" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public MailJobTests()
        {
            AppSettings.NetworkType = NetworkType.Single;
            // Points the application path at a folder under the system temp directory before any
            // file is saved.
            FilePaths.AppPath = Path.Combine(Path.GetTempPath(), "TelnoNorTests");
        }

        /// <summary>
        /// The finally block restores single-terminal, non-server mode even when an assertion
        /// inside the delegate throws, so later tests are not left in server mode.
        /// </summary>
        private static void AsEnterpriseServer(Action iAction)
        {
            AppSettings.NetworkType = NetworkType.Enterprise;
            AppSettings.IsServer = true;
            try { iAction(); }
            finally
            {
                AppSettings.NetworkType = NetworkType.Single;
                AppSettings.IsServer = false;
            }
        }

        /// <summary>
        /// TimeSent starts at DateTime.MaxValue with Ready status. A failed or skipped send is
        /// expected to leave both unchanged. UserName carries the marker that the FROM search later
        /// matches.
        /// </summary>
        private EmailTransaction SaveEmail(string iAddress, EmailContentTypes iType, params string[] iFiles)
        {
            var email = new EmailTransaction { OrgId = _orgId, PersonId = 501, PersonName = "Anna Berg", Type = iType, EmailAddress = iAddress,
                UserId = 7, UserName = "Dr " + _marker, UserEmail = "lind@clinic.test", RefName = "bitewing", MailBody = "Before Monday.",
                Files = iFiles, TimeSent = DateTime.MaxValue, Status = StatusType.Ready };
            email = MailDAO.EmailTransactionSave(email, out Exception err);
            Assert.Null(err);
            return email;
        }

        [Fact]
        public void AQueuedEmailIsPickedUpSentThroughSmtpAndReadBackOverImap()
        {
            // Saves four bytes under person 501, the same person the email is for, so
            // "bitewing.png" resolves to these bytes as the attachment.
            FileDAO.SaveBytesLocal(ResourceType.ImageSingle, _orgId, -1, 501, "bitewing.png", new byte[] { 1, 2, 3, 4 });
            var email = SaveEmail(TestData.Mailbox, EmailContentTypes.SingleImage, "bitewing.png");
            bool sent = false;

            AsEnterpriseServer(() =>
            {
                using (var queue = new MailQueueManager())
                {
                    // Other organisations may have queued mail too, so only a count above zero is
                    // asserted.
                    queue.UpdateQueues();
                    Assert.True(queue.Count > 0);
                }
                // Single holds because only this organisation's one Ready email should be due.
                var due = MailDAO.EmailTransactionGetToBeSent(_orgId, StatusType.Ready, out Exception err);
                sent = MailDAO.SendEmail(due.Single(), out err);
            });

            var stored = MailDAO.EmailTransactionGetById(email.Id, _orgId, out Exception getErr);
            Assert.Null(getErr);
            Assert.True(sent);
            Assert.Equal(StatusType.MessageSent, stored.Status);
            // After sending, TimeToBeSend is expected to be reset to the fixed low date asserted
            // here, and TimeSent is expected to be recent.
            Assert.Equal(new DateTime(1900, 1, 1), stored.TimeToBeSend);
            Assert.True(stored.TimeSent > DateTime.Now.AddMinutes(-1));
            Assert.Empty(MailDAO.EmailTransactionGetToBeSent(_orgId, StatusType.Ready, out getErr));

            // The sender's display name contains the marker, so a FROM search finds only this
            // test's message.
            MailMessage arrived = TestData.Arrived("FROM \"" + _marker + "\"");
            Assert.Equal("Patient Image", arrived.Subject);
            Assert.Equal(TestData.Mailbox, arrived.EmailAddress);
            Assert.Contains("would like you to view an Image: bitewing", arrived.Body);
            Assert.Contains("Before Monday.", arrived.Body);
            Attachment image = Assert.Single(arrived.Attachments);
            Assert.Equal("bitewing.png", image.Filename);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, image.GetData());
        }

        [Fact]
        public void AnEmailThatCannotGoOutIsMarkedAsAnErrorWithItsReason()
        {
            // Three emails: an address with no domain, an address outside the local server, and
            // the local mailbox.
            var invalid = SaveEmail("anna.berg", EmailContentTypes.None);
            var outside = SaveEmail("anna@elsewhere.org", EmailContentTypes.None);
            var offServer = SaveEmail(TestData.Mailbox, EmailContentTypes.None);

            // Outside server mode the send returns false and leaves the row untouched: still
            // Ready, with TimeSent at MaxValue.
            Assert.False(MailDAO.SendEmail(offServer, out Exception err));
            AsEnterpriseServer(() =>
            {
                Assert.False(MailDAO.SendEmail(invalid, out Exception sendErr));
                Assert.False(MailDAO.SendEmail(outside, out sendErr));
            });

            // StatusType.All together with PeopleTypes.NotSet fetches every email for person 501,
            // keyed by id for the look-ups below.
            var all = MailDAO.EmailTransactionGet(_orgId, 501, PeopleTypes.NotSet, StatusType.All, out err).ToDictionary(e => e.Id);
            Assert.Equal(StatusType.MessageError, all[invalid.Id].Status);
            Assert.Contains("Patient Email address not valid", all[invalid.Id].Notes);
            Assert.Equal(StatusType.MessageError, all[outside.Id].Status);
            Assert.NotEmpty(all[outside.Id].Notes);
            Assert.Equal(StatusType.Ready, all[offServer.Id].Status);
            Assert.Equal(DateTime.MaxValue, all[offServer.Id].TimeSent);
        }

        [Fact]
        public void MailToAPatientAndMailToSupportGoOutOverStartTls()
        {
            var link = new EmailTransaction { OrgId = _orgId, PersonId = 501, Type = EmailContentTypes.Promotional, EmailAddress = TestData.Mailbox, MailBody = "Offer " + _marker };

            // The call is expected to store the passed object itself, since link.Id is checked to
            // be positive afterwards.
            bool queued = MailDAO.NewMailToPatient("", link, 7, "Clinic", "clinic@clinic.test", false, true, 0, out Exception err);
            // SendMail returns nothing, so the only check is that the message arrives, found by
            // its marker in the body.
            MailDAO.SendMail("Recall " + _marker, "Clinic", null, new List<string> { TestData.Mailbox }, "Recall", "support@clinicmail.example", "pw");

            Assert.True(queued);
            Assert.Null(err);
            Assert.True(link.Id > 0);
            var mail = new EmailUtil(TestData.MailAccount());
            Assert.Contains("Offer " + _marker, TestData.Arrived("BODY \"Offer " + _marker + "\"", mail).Body);
            Assert.Equal("Recall", TestData.Arrived("BODY \"Recall " + _marker + "\"", mail).Subject);
        }

        [Fact]
        public void ALinkForAPatientIsQueuedWithItsDefaultsAndKeepsCountOfViewsAndNotes()
        {
            // An empty address is refused before anything is saved.
            Assert.False(MailDAO.NewMailToPatientnNotUrl(new EmailTransaction { EmailAddress = "" }, _orgId, 7, false, false, out Exception err));
            var link = new EmailTransaction { PersonId = 502, EmailAddress = TestData.Mailbox };

            Assert.True(MailDAO.NewMailToPatientnNotUrl(link, _orgId, 7, false, false, out err));
            // Two increments are expected to read back as NumViewed 2.
            MailDAO.EmailTransactionIncrementNumViewed(link.Id, out err);
            MailDAO.EmailTransactionIncrementNumViewed(link.Id, out err);
            // The two calls are expected to join to "opened, opened again".
            MailDAO.EmailTransactionAppendNotes(link.Id, "opened", true, out err);
            MailDAO.EmailTransactionAppendNotes(link.Id, ", opened again", false, out err);
            MailDAO.EmailTransactionUpdateObjData(link.Id, _orgId, "{\"page\":2}", out err);
            // The new link is queued, so exactly one message of this organisation is due.
            Assert.Single(MailDAO.EmailTransactionGetToBeSent(_orgId, StatusType.MessageQued, out err));
            // After the times are updated the link is no longer due. The MinValue passed last is
            // expected to read back as the low date asserted below.
            MailDAO.EmailTransactionUpdTimes(_orgId, (int)link.Id, DateTime.Now.AddDays(1), DateTime.Now, DateTime.MinValue, out err);

            Assert.Null(err);
            var stored = Assert.Single(MailDAO.EmailTransactionGet(_orgId, 502, PeopleTypes.Client, StatusType.MessageQued, out err));
            // 5 is the default view limit the queuing call stores.
            Assert.Equal(5, stored.MaxNumViews);
            Assert.Equal(2, stored.NumViewed);
            Assert.Equal("opened, opened again", stored.Notes);
            Assert.Equal("{\"page\":2}", stored.ObjData);
            Assert.Equal(new DateTime(1900, 1, 1), stored.TimeContentExpires);
            Assert.Empty(MailDAO.EmailTransactionGetToBeSent(_orgId, StatusType.MessageQued, out err));
            // Recording history with ActionTypes.None fails, and the recording with MagLinkSent
            // creates an entry that ClientDAO can find.
            Assert.False(MailDAO.EmailTransactionAddHist(502, 7, (int)link.Id, ActionTypes.None, out err));
            Assert.True(MailDAO.EmailTransactionAddHist(502, 7, (int)link.Id, ActionTypes.MagLinkSent, out err));
            Assert.True(ClientDAO.HistoryItemGetId(502, ActionTypes.MagLinkSent, (int)link.Id, out err) > 0);
            Assert.Null(err);
        }

        [Fact]
        public void ASentMessageArrivesAsNewMailAndIsStoredWithItsAttachment()
        {
            var account = TestData.MailAccount();
            account.OrgId = _orgId;
            account.Status = StatusType.Active;
            account = EmailAccountSettingDAO.EmailAccountSettingSave(account, out Exception err);
            Assert.Null(err);
            // Re-reading by id checks the connection with the settings as stored rather than with
            // the object in memory.
            account = EmailAccountSettingDAO.EmailAccountSettingsGetById(account.Id, out err);
            Assert.True(EmailUtil.TryConnectionDetails(account));
            Assert.True(EmailUtil.TrySmtpConnectionDetails(account));
            var mail = new EmailUtil(account);
            Assert.Null(mail.CheckConnection());
            Assert.Contains("Sent", mail.GetFolders().Item1.Keys);
            // Item1 is the next UID of INBOX. It is kept so that only messages arriving after this
            // point are fetched later.
            int uidNext = mail.SelectFolder("INBOX").Item1;

            string subject = "Scan & notes " + _marker;
            var message = new MailMessage { Sender = new System.Net.Mail.MailAddress(TestData.Mailbox, "Front desk"), Subject = subject, Body = "The scan of today." };
            message.To.Add(TestData.Mailbox);
            // Round-trips the message through its XML form and checks that subject and sender name
            // survive.
            var copy = new MailMessage(message.ToXmlString());
            Assert.Equal(new[] { subject, "Front desk" }, new[] { copy.Subject, copy.Sender.DisplayName });
            var scan = new Attachment { RawHeaders = "Content-Type: application/octet-stream; name=\"scan.bin\"\r\nContent-Disposition: attachment; filename=\"scan.bin\"\r\n" };
            scan.SetBody("xray");
            message.Attachments.Add(scan);
            // Item2 is the error slot, and null means the send succeeded.
            Assert.Null(mail.SendMessage(new System.Net.Mail.SmtpClient(account.OutServer, account.OutPort), message).Item2);
            // A copy of the sent message is expected at the top of the Sent folder.
            Assert.Equal(subject, mail.GetMessages("Sent", 1, 1, false, null).Item1.EmailMessages.Single().Subject);
            TestData.Arrived("SUBJECT \"" + _marker + "\"", mail);

            // Collects the UIDs that arrived since uidNext, and picks this test's message out by
            // subject.
            List<int> uids = mail.GetUidsForUidNext(uidNext);
            MailMessage read = mail.GetMessagesByUids("INBOX", uids).Item1.Single(m => m.Subject == subject);
            // Two encoded words on one header line are decoded each, and the space between them is dropped.
            Assert.Equal("Subject: Scan notes", mail.ToHeaderLines("Subject: =?utf-8?q?Sc?= =?utf-8?b?YW4gbm90ZXM=?=\r\n")[1]);
            // Only messages with attachments are returned, and this one should be among them.
            Assert.Contains(read.Uid, mail.CheckAttachments(uids));
            Assert.Equal(TestData.Mailbox, read.Sender.Address);
            read.OrgId = _orgId;
            read.Folder = "INBOX";
            // "501," + _orgId lists _orgId as a client id, which is why
            // GetMessageIdsForClient(_orgId, _orgId) finds the message below.
            read.ToClientIdString = "501," + _orgId;
            // The order matters: attachment file names are read first, the save gives the message
            // its Id, and only then are the attachments stored under that Id.
            MailMessageDAO.GetAttachmentFilenames(read, out err);
            read = MailMessageDAO.MailMessageSave(read, out err);
            MailMessageDAO.SaveAttachments(read, out err);
            Assert.Null(err);
            Assert.True(read.Attachments[0].Id > 0);

            Assert.Contains(read.Id, MailMessageDAO.GetMessageIdsForFolder(TestData.Mailbox, "INBOX", out err));
            Assert.Equal(new[] { read.Id }, MailMessageDAO.GetMessageIdsForClient(_orgId, _orgId, out err));
            Assert.Equal(read.Id, MailMessageDAO.GetMessageIDForMailMessageID(TestData.Mailbox, read.MessageID, out err));
            MailMessage stored = MailMessageDAO.GetMailMessageById(read.Id, out err);
            Assert.Null(err);
            Assert.Equal(subject, stored.Subject);
            Assert.Equal(TestData.Mailbox, stored.Sender.Address);
            Assert.Equal("xray", Encoding.ASCII.GetString(Assert.Single(stored.Attachments).GetData()));

            var uid = new List<string> { read.Uid.ToString() };
            Assert.Null(mail.MarkAsRead(uid, "INBOX"));
            // Once marked as read on the server, the message is fetched with Seen set.
            Assert.True(mail.GetMessagesByUids("INBOX", new List<int> { read.Uid }, true).Item1.Single().Seen);
            // A deleted-items folder that the server can't copy to keeps the message where it is.
            Assert.NotNull(mail.DeleteMessages(uid, "INBOX", "Trash " + _marker));
            Assert.NotNull(mail.GetMessagesByUids("INBOX", new List<int> { read.Uid }).Item1);
            // Expunging removes the message, so fetching its UID afterwards gives a null list.
            Assert.Null(mail.DeleteAndExpunge(uid, "INBOX"));
            Assert.Null(mail.GetMessagesByUids("INBOX", new List<int> { read.Uid }).Item1);
        }

        [Fact]
        public void AStoredMessageTakesItsFlagsAndFolderAndAMissingOneIsNotFound()
        {
            // Both messages go straight into the database with no server involved. The first is
            // unseen with UID 4, the second is seen.
            var first = MailMessageDAO.MailMessageSave(new MailMessage { OrgId = _orgId, EmailAddress = _marker + "@clinic.test", Folder = "INBOX", Subject = "First", Uid = 4 }, out Exception err);
            var second = MailMessageDAO.MailMessageSave(new MailMessage { OrgId = _orgId, EmailAddress = _marker + "@clinic.test", Folder = "INBOX", Subject = "Second", Seen = true }, out err);

            // Going by the assertions, the first three flags are seen, answered and flagged.
            // (1,0,1) makes the first message seen and flagged, and (0,1,0) makes the second
            // unseen and answered.
            MailMessageDAO.SetFlags(first.Id, 1, 0, 1, 0, 0, 0, out err);
            MailMessageDAO.SetFlags(second.Id, 0, 1, 0, 0, 0, 0, out err);
            MailMessageDAO.UpdateMessage(second.Id, "Archive", 9, out err);

            Assert.Null(err);
            // The result follows the requested order and skips the missing id -1.
            var both = MailMessageDAO.GetMessagesForMessageIds(new List<int> { second.Id, -1, first.Id }, true, out err);
            Assert.Equal(new[] { "Second", "First" }, both.Select(m => m.Subject));
            Assert.True(both[1].Seen && both[1].Flagged && !both[1].Answered);
            Assert.True(!both[0].Seen && both[0].Answered && !both[0].Flagged);
            Assert.Equal("Archive", both[0].Folder);
            Assert.Equal(9, both[0].Uid);
            // Only the first message is left in INBOX, because the second was moved to "Archive".
            Assert.Equal(new[] { first.Id }, MailMessageDAO.GetMessageIdsForFolder(_marker + "@clinic.test", "INBOX", out err));
            // Lookups for missing rows give null, an empty list and 0 respectively.
            Assert.Null(MailMessageDAO.GetMailMessageById(-1, out err));
            Assert.Empty(MailMessageDAO.GetMessageIdsForClient(_orgId, -_orgId, out err));
            Assert.Equal(0, MailMessageDAO.GetMessageIDForMailMessageID(TestData.Mailbox, "<none@clinic.test>", out err));
            Assert.Null(err);
        }

        [Fact]
        public void AFolderIsMadeRenamedAndDeletedAndANewOneIsEmpty()
        {
            var mail = new EmailUtil(TestData.MailAccount());

            Assert.Null(mail.CreateFolder(_marker));
            Assert.Null(mail.RenameFolder(_marker, _marker + "x"));
            var folders = mail.GetFolders().Item1;
            var empty = mail.GetMessages(_marker + "x", 1, 20, false, null);
            // An empty UID list is expected to draw a BAD response, returned in Item2.
            var refused = mail.GetMessagesByUids(_marker + "x", new List<int>());
            var status = mail.CheckMailboxStatus(_marker + "x");
            Assert.Null(mail.DeleteFolder(_marker + "x"));

            // The server's folders should be no more than INBOX, Sent and the renamed folder, and
            // the old name must be gone.
            Assert.Superset(new HashSet<string> { "INBOX", "Sent", _marker + "x" }, new HashSet<string>(folders.Keys));
            Assert.DoesNotContain(_marker, folders.Keys);
            Assert.Null(empty.Item2);
            Assert.Equal(0, empty.Item1.NumTotalMessages);
            Assert.Empty(empty.Item1.EmailMessages);
            Assert.Contains("BAD", refused.Item2.Message);
            Assert.Equal(0, status.Item1);
            Assert.Empty(MailMessageDAO.GetMessageIdsForFolder(TestData.Mailbox, _marker + "x", out Exception err));
            Assert.Null(err);
            Assert.DoesNotContain(_marker + "x", mail.GetFolders().Item1.Keys);
            // Deleting a folder that no longer exists returns an error.
            Assert.NotNull(mail.DeleteFolder(_marker + "x"));
        }

        [Fact]
        public void AWrongPasswordIsRefusedByTheServer()
        {
            // Prefixing the password guarantees it differs from the right one.
            var account = TestData.MailAccount("not-" + TestData.MailPassword);

            Exception refused = new EmailUtil(account).CheckConnection();

            Assert.False(EmailUtil.TryConnectionDetails(account));
            Assert.Contains("AUTHENTICATIONFAILED", refused.Message);
            // Besides the server's reply, the exception carries a readable message under
            // Data["Text"].
            Assert.Equal("Email server rejected login details.  Please check email address and password", refused.Data["Text"]);
            Assert.NotNull(new EmailUtil(account).GetMessages("INBOX", 1, 20, false, null).Item2);
        }

        [Fact]
        public void AccountsAreFilteredByStatusTextAndChangeTimeAndSavedAgainInPlace()
        {
            var account = TestData.MailAccount();
            account.OrgId = _orgId;
            account.DisplayName = "Reception " + _marker;
            account.Status = StatusType.Active;
            account = EmailAccountSettingDAO.EmailAccountSettingSave(account, out Exception err);
            int id = account.Id;
            account.InPort = 143;
            account.InSsl = false;
            // Saving again with changed incoming settings is expected to update the same row,
            // keeping its id.
            EmailAccountSettingDAO.EmailAccountSettingSave(account, out err);
            Assert.True(EmailAccountSettingDAO.EmailAccountSettingsUpdateStatus(id, _orgId, EmailAccountStatus.Deleted, out err));

            Assert.Null(err);
            Assert.Equal(id, account.Id);
            // The upper-case marker still matches the display name, so the text filter ignores
            // case. Accounts are filtered by change time from a day back, and
            // EmailAccountStatus.All includes the deleted account.
            var byText = EmailAccountSettingDAO.EmailAccountSettingsGet(_orgId, -1, -1, EmailAccountStatus.All, EmailAccountType.All, _marker.ToUpper(), DateTime.Now.AddDays(-1).Ticks, out err);
            var stored = Assert.Single(byText);
            Assert.Equal(143, stored.InPort);
            Assert.False(stored.InSsl);
            Assert.Equal(TestData.MailPassword, stored.InPassword);
            // The only account of this organisation is deleted, and no account changed after
            // tomorrow's ticks, so both queries are expected to give null rather than an empty
            // list.
            Assert.Null(EmailAccountSettingDAO.EmailAccountSettingsGet(_orgId, -1, -1, EmailAccountStatus.Active, EmailAccountType.All, "", 0, out err));
            Assert.Null(EmailAccountSettingDAO.EmailAccountSettingsGet(_orgId, -1, -1, EmailAccountStatus.All, EmailAccountType.All, "", DateTime.Now.AddDays(1).Ticks, out err));
            Assert.True(EmailUtil.TryConnectionDetails(stored));
        }
    }
}
