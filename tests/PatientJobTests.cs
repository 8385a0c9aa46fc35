/*
 * Runs the patient data-access calls end to end against a live database in single-terminal mode
 * and checks each result with xUnit assertions. Every record a test makes is tied to a random
 * organisation id drawn for that test instance, so searches and lists filtered by organisation see
 * only that test's rows. The private helpers hold the shared steps: SavePatient and StaffUser
 * create rows under that organisation, and Load rereads a patient in full and fails the test on
 * any error. Most tests build records first, then call one DAO area, then read the data back and
 * compare it.
 */
using System;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Schedule;
using BLUE.DB;
using BLUE.DB.ChairSide;
using BLUE.DB.Financial;
using BLUE.DB.Generic;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The patient jobs of a standalone terminal against the SQL Server stand-in; needs the
    /// database that stubs/SqlServer/setup creates. Each test works in an organisation of its own.
    /// </summary>
    public class PatientJobTests
    {
        /// <summary>
        /// Passed as the acting user to the DAO calls that take one. Tests that need a user with a
        /// real row of its own create it through StaffUser instead.
        /// </summary>
        private const int UserId = 7;
        /// <summary>
        /// Static so that one generator serves every instance; xUnit builds a new instance of the
        /// class for each test.
        /// </summary>
        private static readonly Random Ids = new Random();
        /// <summary>
        /// Drawn from [1000, int.MaxValue), since Next excludes its upper bound, once per test. It
        /// is also appended to e-mails, user names and last names so that exact-match lookups in
        /// later asserts can't hit another test's rows.
        /// </summary>
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);

        /// <summary>
        /// Runs before each test. NetworkType is static, process-wide state, so every test in this
        /// class runs with single-terminal settings.
        /// </summary>
        public PatientJobTests()
        {
            AppSettings.NetworkType = NetworkType.Single;
        }

        /// <summary>
        /// The optional iFill callback lets a test add contacts, addresses, alerts or a default
        /// user that the later asserts expect to be stored with the patient. The patient always
        /// belongs to this test's organisation.
        /// </summary>
        private Client SavePatient(string iFirst, string iLast, Action<Client> iFill = null)
        {
            return TestData.SavePatient(_orgId, iFirst, iLast, iFill);
        }

        /// <summary>
        /// Rereads the patient by id within this organisation. The tests rely on this read
        /// returning status fields, contacts, locations, alerts and the default office. A non-null
        /// err fails the test here, so callers need not check it again.
        /// </summary>
        private Client Load(Client iClient)
        {
            var client = ClientDAO.GetClient(iClient.Id, _orgId, true, true, true, false, UserId, out Exception err);
            Assert.Null(err);
            return client;
        }

        /// <summary>
        /// Returns only the new user's id. Callers pass a last name with the org id appended, so
        /// name lookups and formatted link text can be matched exactly.
        /// </summary>
        private int StaffUser(string iLast)
        {
            return TestData.SaveUser(_orgId, "Ada", iLast).Id;
        }

        [Fact]
        public void TwoPatientsAreSavedAndTheSearchFindsTheRightOneByPartOfItsNameOrByItsContact()
        {
            // The phone is the last seven digits of the org id, zero-padded. For example, org id
            // 123456789 gives 123456789 % 10000000 = 3456789, which is "3456789", and org id 1000
            // gives "0001000".
            string email = "marta" + _orgId + "@example.com", phone = (_orgId % 10000000).ToString("D7");
            var marta = SavePatient("Marta", "Quintero", c => c.Contacts.Add(new Contact(-1, ContactType.Email, email)));
            // Insert(3, "-") stores the mobile in punctuated form, such as "(902) 345-6789" for
            // the phone above. The digit-only query below is expected to match it anyway.
            var jonas = SavePatient("Jonas", "Berg", c => c.Contacts.Add(new Contact(-1, ContactType.Mobile, "(902) " + phone.Insert(3, "-"))));

            // An upper-case fragment from the middle of the last name, so the search is expected
            // to match a substring regardless of case.
            var byName = ClientDAO.SearchClients("UINTER", "", _orgId, -1, UserId, true, out Exception err);
            // Gives the last name first and then only the start of the first name, in lower case,
            // and expects only the second patient back.
            var byStatus = ClientDAO.SearchClientsByStatus("berg jo", StatusType.Active, _orgId, -1, UserId, true, out err);
            var byEmail = ClientDAO.ClientsSearchByContact(email, BroadContactType.Email, out err);
            // Area code and phone are joined with no spaces or punctuation, so a number search
            // must ignore the formatting stored at save time.
            var byPhone = ClientDAO.ClientsSearchByContact("902" + phone, BroadContactType.Number, out err);
            var persons = ClientDAO.GetPersonsByEmail(email, out err);

            // err is reassigned by each call above, so this assert checks only the error from the
            // last one.
            Assert.Null(err);
            Assert.Equal(new[] { "Marta Quintero" }, byName.Select(c => c.FirstName + " " + c.LastName));
            Assert.Equal(new[] { jonas.Id }, byStatus.Select(c => c.Id));
            Assert.Equal(new[] { marta.Id }, byEmail.Select(c => c.Id));
            // The contact search is expected to return the patient carrying just the matching
            // contact, so Single() fails if more come back.
            Assert.Equal(email, byEmail[0].Contacts.Single().Value);
            Assert.Equal(new[] { jonas.Id }, byPhone.Select(c => c.Id));
            Assert.Equal(new[] { marta.Id }, persons.Select(p => p.Id));
            Assert.Equal(new[] { marta.Id }, ClientDAO.SearchContacts(email, out err).Select(c => c.ClientId));
        }

        [Fact]
        public void TheSearchKeepsToTheStatusTheOfficeAndThePatientsOfAUserNotPrivyToAll()
        {
            var mine = SavePatient("Ana", "Ruiz", c => c.DefaultUserId = UserId);
            var other = SavePatient("Ana", "Rios");
            // One patient is marked Deleted and then moved to another office, so that status,
            // office and user filters each keep it apart from the untouched one.
            ClientDAO.ClientUpdateStatus(other.Id, UserId, StatusType.Deleted, out Exception err);
            ClientDAO.ClientChangeOfficeAssign(other.Id, 4242, UserId, true, false, DateTime.MinValue, DateTime.MaxValue, out err);

            // The second argument is a comma-separated filter. With "1" only the untouched patient
            // comes back and with "4,35" only the Deleted one, so the test expects it to select by
            // status.
            Assert.Equal(new[] { mine.Id }, ClientDAO.SearchClients("ana", "1", _orgId, -1, UserId, true, out err).Select(c => c.Id));
            Assert.Equal(new[] { other.Id }, ClientDAO.SearchClients("ana", "4,35", _orgId, -1, UserId, true, out err).Select(c => c.Id));
            // With StatusType.All, only the office argument separates the two. 4242 must return
            // just the patient moved there.
            Assert.Equal(new[] { other.Id }, ClientDAO.SearchClientsByStatus("ana", StatusType.All, _orgId, 4242, UserId, true, out err).Select(c => c.Id));
            // The last flag is false here, so only the patient whose DefaultUserId is the acting
            // user may appear.
            Assert.Equal(new[] { mine.Id }, ClientDAO.SearchClientsByStatus("ana", StatusType.All, _orgId, -1, UserId, false, out err).Select(c => c.Id));
            Assert.Equal(new[] { mine.Id }, ClientDAO.SearchNotFoundClients(_orgId, -1, out err).Select(c => c.Id));
            // Checks only the error left by the last call, as each call overwrites err.
            Assert.Null(err);
        }

        [Fact]
        public void APatientIsSavedWithItsContactAddressAndAlertAndLoadedBack()
        {
            var saved = SavePatient("Marta", "Quintero", c =>
            {
                c.Contacts.Add(new Contact(-1, ContactType.Mobile, "902 555 0101"));
                c.Locations.Add(new Location { Address1 = "12 Spring St", City = "Halifax" });
                c.Alerts.Add(new ClientAlert(AlertType.Allergy, ColorType.Red, "Penicillin"));
            });
            // The record is changed after its first save and saved again. The Single() calls below
            // fail if that second save added the contact, address or alert a second time.
            saved.LastName = "Quintero-Diaz";
            ClientDAO.ClientSave(saved, UserId, true, false, false, false, out Exception err);

            var loaded = Load(saved);
            // The window runs from midnight to one minute ahead so that a patient created during
            // this test falls inside it.
            var listed = ClientDAO.GetClients(_orgId, -1, "", false, false, DateTime.Today, DateTime.Now.AddMinutes(1), PatientReportType.PATIENT_INFO, out err);

            Assert.Null(err);
            Assert.Equal("Marta Quintero-Diaz", loaded.FirstName + " " + loaded.LastName);
            // No birth date is set in this test, so the expected value comes from the default used
            // by the TestData helper.
            Assert.Equal(new DateTime(1984, 5, 17), loaded.DateOfBirth);
            Assert.Equal("902 555 0101", loaded.Contacts.Single().Value);
            Assert.Equal("Halifax", loaded.Locations.Single().City);
            Assert.Equal("Penicillin", loaded.Alerts.Single().Value);
            Assert.Equal(new[] { saved.Id }, listed.Select(c => c.Id));
            Assert.Contains("Quintero-Diaz", ClientDAO.GetClientNameById(saved.Id, out err));
        }

        [Fact]
        public void ThePatientRecordTakesItsChangesAndItsOffices()
        {
            var client = SavePatient("Lena", "Park");
            int office = TestData.SaveOffice(_orgId, "North clinic").Id;

            // Both flags are true, and the test later expects the office to be both assigned and
            // the patient's default office.
            Assert.True(ClientDAO.ClientChangeOfficeAssign(client.Id, office, UserId, true, true, DateTime.MinValue, DateTime.MaxValue, out Exception err));
            // The snapshot search runs once before and once after a billed snapshot is saved. The
            // patient is expected in the first result and absent from the second, so the order of
            // these three calls matters.
            var unbilled = ClientDAO.SearchClientSnapShot(_orgId, office, out err);
            ServiceBillDAO.SnapshotSave(new ClientSnapshot { OrgId = _orgId, OffId = office, ClientId = client.Id, BilledPatient = 40 }, out err);
            var billed = ClientDAO.SearchClientSnapShot(_orgId, office, out err);
            Assert.True(ClientDAO.ClientUpdateStatus(client.Id, UserId, StatusType.Hidden, out err));
            Assert.True(ClientDAO.ClientUpdateImagefile(client.Id, UserId, "lena.jpg", out err));
            // The tooth string is expected back exactly as given, separators included.
            Assert.True(ClientDAO.ClientUpdateExtractedTeeth(client.Id, UserId, "18,1|", out err));
            Assert.True(ClientDAO.ClientUpdateDefaultUser(client.Id, 12, out err));
            Assert.True(ClientDAO.ClientUpdateDifficultyFactor(client.Id, (LangEnums.ClientDifficultyFactor)2, out err));
            Assert.True(ClientDAO.ClientSetInfoLastVerified(client.Id, UserId, new DateTime(2024, 3, 1), out err));
            var offices = ClientDAO.GetAssociatedOfficesForClient(_orgId, client.Id, false, out err);
            var loaded = Load(client);

            Assert.Null(err);
            Assert.Equal(StatusType.Hidden, loaded.Status);
            Assert.Equal("lena.jpg", loaded.ImageFile);
            Assert.Equal("18,1|", loaded.ExtractedTooth);
            Assert.Equal(12, loaded.DefaultUserId);
            Assert.Equal(2, (int)loaded.DifficultyFactor);
            Assert.Equal(new DateTime(2024, 3, 1), loaded.DateInfoLastVerified);
            Assert.Equal(office, loaded.DefOffice.Id);
            Assert.Equal("North clinic", offices.Single().Name);
            Assert.Equal(new[] { client.Id }, unbilled.Select(c => c.Id));
            Assert.Empty(billed);
            Assert.True(offices[0].IsAssigned && offices[0].IsDefault);
            // An id with no row is expected to give false rather than throw.
            Assert.False(ClientDAO.ClientSetInfoLastVerified(-5, UserId, DateTime.Now, out err));
        }

        [Fact]
        public void ContactsAndAddressesAreSavedAndReadBack()
        {
            var client = SavePatient("Omar", "Haddad");
            // The address is given in mixed case, and the e-mail list below expects it back in
            // lower case.
            var email = ClientDAO.SaveClientEmail(client.Id, "Omar@Example.com", UserId, out Exception err);
            var phone = ClientDAO.ClientSaveContact(new Contact(-1, ContactType.Mobile, "(902) 555-0199") { ClientId = client.Id, IsPreferred = true }, UserId, out err);
            var address = ClientDAO.ClientSaveLocation(new Location { ClientId = client.Id, Address1 = "4 Bay Rd", City = "Truro", ZipPostal = "B2N 1A1" }, UserId, out err);
            // Marks the e-mail contact verified. Without this step GetClientVerifiedContacts would
            // have no verified e-mail to return.
            ClientDAO.VerifyContact(email.Id, out err);

            ClientDAO.GetClientVerifiedContacts(client.Id, _orgId, out string mobile, out string verifiedEmail, out string preferred, out bool onConnect, out string comm, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "omar@example.com" }, ClientDAO.GetClientEmails(client.Id, out err).Select(c => c.Value));
            Assert.Equal(new[] { phone.Id }, ClientDAO.GetClientPhones(client.Id, out err).Select(c => c.Id));
            // With filter "4" only the e-mail contact comes back, and with an empty filter both
            // do, so an empty string applies no filter.
            Assert.Equal(new[] { email.Id }, ClientDAO.ClientGetContacts(client.Id, "4", out err).Select(c => c.Id));
            Assert.Equal(2, ClientDAO.ClientGetContacts(client.Id, "", out err).Count);
            Assert.True(ClientDAO.GetContactById(phone.Id, out err).IsPreferred);
            Assert.Equal("Truro", ClientDAO.GetLocations(client.Id, out err).Single().City);
            Assert.Equal("B2N 1A1", ClientDAO.GetLocationById(address.Id, out err).ZipPostal);
            // The phone was saved with IsPreferred set, and the preferred channel is expected as
            // "sms".
            Assert.Equal(("(902) 555-0199", "omar@example.com", "sms"), (mobile, verifiedEmail, preferred));
        }

        [Fact]
        public void APatientEnrolsInThePortalWithTheCodeOfAContactAndSignsInWithItsCredentials()
        {
            var client = SavePatient("Marta", "Quintero");
            var contact = ClientDAO.SaveClientEmail(client.Id, "mq" + _orgId + "@example.com", UserId, out Exception err);
            int office = TestData.SaveOffice(_orgId, "North clinic").Id;
            // Declared with using var, so the receiver stays open for the whole test and is
            // disposed at its end. The template's %L% slot is expected to become the sign-up link
            // checked near the end.
            using var receiver = new TestData.TextReceiver(office, "19025550000", "<t><n><s>Welcome</s><c/><c>Join: %L%</c></n><n><c>Join: %L%</c></n></t>");

            // The code goes to the test mailbox, not to the contact's own address. The mail found
            // at the end of the test confirms delivery.
            string code = ClientDAO.SendConnectCodeEmail(_orgId, office, contact.Id, client.Id, TestData.Mailbox, UserId, CodeSendReason.Initial, out err);
            Assert.Null(err);
            Assert.Equal(6, code.Length);
            Assert.Equal(code, ClientDAO.ContactGetCode(contact.Id, out err));
            Assert.Equal(client.Id, ClientDAO.ClientWithContactGetByCode(code, out err).Id);
            // Lower-case first name, empty last name and DateTime.MinValue still match. Compare
            // the failing case in the next test, where wrong names leave the contact unverified; a
            // successful match here is expected to verify it.
            Assert.Equal(client.Id, ClientDAO.ClientGetByCode(code, "marta", "", DateTime.MinValue, out err).Id);
            Assert.True(ClientDAO.ContactGetByCode(code, out err).IsVerified);

            string user = "mq" + _orgId;
            Assert.True(ClientDAO.UpdateUsernamePassword(client.Id, user, "s3cret", out err));
            var signedIn = ClientDAO.ClientAuth(user, "s3cret", out err);
            Assert.Equal(client.Id, signedIn.Id);
            // Signing in with the new credentials is expected to mark the patient as connected.
            Assert.True(signedIn.OnConnect);
            Assert.Equal(client.Id, ClientDAO.ClienGetByUserName(user, out err).Id);
            Assert.Equal(client.Id, ClientDAO.ClientAuthAndVerifyContact(user, "s3cret", contact.Id, out err).Id);
            Assert.Equal(client.Id, ClientDAO.ClientGetByContact(contact.Value, "", "Quintero", DateTime.MinValue, out err).Id);

            // Both statuses are set together first. SetConnectStatus then changes only the connect
            // status, and the DND communication status must survive, as checked after the reload.
            Assert.True(ClientDAO.SetConnectAndCommunicationStatus(client.Id, ConnectStatusTypes.Invited, CommunicationStatusTypes.DND, out err));
            Assert.True(ClientDAO.SetConnectStatus(client.Id, ConnectStatusTypes.Active, out err));
            // No contact id (-1) is given, only a number. The call is expected to create a contact
            // holding that number, tie the new code to it and text the code through the office's
            // receiver.
            string smsCode = ClientDAO.GenCodeForContactAndNotify(_orgId, office, -1, client.Id, "9025550123", UserId, CodeSendReason.Initial, out err);
            Assert.Null(err);
            var loaded = Load(client);
            Assert.Equal((ConnectStatusTypes.Active, CommunicationStatusTypes.DND), (loaded.ConnectStatus, loaded.CommunicationStatus));
            Assert.Equal("9025550123", ClientDAO.ContactGetByCode(smsCode, out err).Value);
            // Assert.Single both checks that exactly one text arrived and returns it for the body
            // check.
            Assert.EndsWith("/Signup.aspx?ct=" + smsCode, Assert.Single(receiver.Texts)["Body"]);
            // Looks up the delivered e-mail by a body search for the code sent at the start of the
            // test.
            Assert.Contains("/Signup.aspx?ct=" + code, TestData.Arrived("BODY \"ct=" + code + "\"").Body);
        }

        [Fact]
        public void APortalSignInNeedsTheRightPasswordAUserNameOfItsOwnAndAMatchingName()
        {
            var first = SavePatient("Iris", "Lund");
            var second = SavePatient("Ivo", "Lund");
            var contact = ClientDAO.SaveClientEmail(second.Id, "ivo" + _orgId + "@example.com", UserId, out Exception err);
            // Office 0 and the contact's own address are used here. The code matters only for the
            // failed lookup below.
            string code = ClientDAO.SendConnectCodeEmail(_orgId, 0, contact.Id, second.Id, contact.Value, UserId, CodeSendReason.Reimburse, out err);
            string user = "lund" + _orgId;

            Assert.True(ClientDAO.UpdateUsernamePassword(first.Id, user, "pw1", out err));
            // The same user name in upper case is refused for a second patient, so user names are
            // expected to be unique regardless of case.
            Assert.False(ClientDAO.UpdateUsernamePassword(second.Id, user.ToUpper(), "pw2", out err));
            // A wrong password yields a client object with NEW_ID as its id, not null. Callers
            // test the id.
            Assert.Equal(ClassBase.NEW_ID, ClientDAO.ClientAuth(user, "wrong", out err).Id);
            // A code lookup with names that don't match returns null, and the contact must stay
            // unverified.
            Assert.Null(ClientDAO.ClientGetByCode(code, "Someone", "Else", new DateTime(2000, 1, 1), out err));
            Assert.False(ClientDAO.GetContactById(contact.Id, out err).IsVerified);
            Assert.Null(err);
        }

        [Fact]
        public void ATextMessageGoesToTheFormattedMobileNumberFromTheOfficesNumber()
        {
            int office = TestData.SaveOffice(_orgId, "North clinic").Id;
            // The using block disposes the receiver once the single text has been checked.
            using (var receiver = new TestData.TextReceiver(office, "19025550000"))
            {
                // Formatting is expected to keep the country code and the digits, drop the
                // punctuation and the extension, and give the To value asserted below.
                string number = ClientDAO.FormatMobileNumber("+1 (902) 555-0147 x9");

                Assert.True(ClientDAO.isMobileSendable(number));
                // A bare seven-digit local number is expected not to be sendable.
                Assert.False(ClientDAO.isMobileSendable("555-0147"));
                ClientDAO.SendSMS(office, false, number, "Your code is ABC123");

                var text = Assert.Single(receiver.Texts);
                // From is the number the receiver was opened with for the office, and To is the
                // formatted number.
                Assert.Equal(new[] { "19025550000", "19025550147", "Your code is ABC123" }, new[] { text["From"], text["To"], text["Body"] });
            }
        }

        [Fact]
        public void AnAlertIsSavedListedByTypeAndDeactivated()
        {
            var client = SavePatient("Paul", "Meyer");
            var alert = ClientDAO.ClientSaveAlert(new ClientAlert(AlertType.Medical_Condition, ColorType.Red, "Diabetic") { ClientId = client.Id }, UserId, out Exception err);

            Assert.Equal("Diabetic", ClientDAO.GetAlertById(alert.Id, out err).Value);
            Assert.Equal(new[] { alert.Id }, ClientDAO.AlertsGetByType(client.Id, AlertType.Medical_Condition, out err).Select(a => a.Id));
            // Alerts of another type must not appear, so the query filters by type.
            Assert.Empty(ClientDAO.AlertsGetByType(client.Id, AlertType.Financial, out err));
            Assert.True(ClientDAO.AlertUpdateStatus(alert.Id, StatusType.Hidden, out err));
            // A Hidden alert drops out of the Active list but is still returned with
            // StatusType.All.
            Assert.Empty(ClientDAO.ClientGetAlerts(client.Id, StatusType.Active, out err));
            Assert.Equal(StatusType.Hidden, ClientDAO.ClientGetAlerts(client.Id, StatusType.All, out err).Single().Status);
            Assert.Null(err);
        }

        [Fact]
        public void AlertsOfALinkedRecordShowOnBothUntilTheyAreUnlinked()
        {
            var first = SavePatient("Sara", "Lind");
            var second = SavePatient("Sara", "Lind");
            ClientDAO.ClientSaveAlert(new ClientAlert(AlertType.Financial, ColorType.Red, "Owes 40") { ClientId = first.Id }, UserId, out Exception err);

            // The false flag links the two records. An alert saved on the first patient is then
            // expected among the second patient's alerts.
            Assert.True(ClientDAO.ClientsLink(first.Id, second.Id, UserId, false, out err));
            Assert.Equal(new[] { "Owes 40" }, ClientDAO.ClientGetAlerts(second.Id, StatusType.All, out err).Select(a => a.Value));
            // The linked set includes the queried patient itself. OrderBy is needed because the
            // order of the returned rows isn't asserted.
            Assert.Equal(new[] { first.Id, second.Id }, ClientDAO.ClientsLinkedTo(second.Id, out err).Select(c => c.Id).OrderBy(i => i));
            // The same call with the flag true unlinks, even with the two ids in reverse order,
            // and the shared alert then vanishes from the second patient.
            Assert.True(ClientDAO.ClientsLink(second.Id, first.Id, UserId, true, out err));
            Assert.Empty(ClientDAO.ClientGetAlerts(second.Id, StatusType.All, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ANoteIsSavedRaisedListedAndHiddenFromOtherUsersWhenPrivate()
        {
            var client = SavePatient("Rita", "Moss");
            // The org id makes the service code unique to this test.
            var exam = TestData.SaveServiceCode(_orgId, UserId, "N" + _orgId, 50);
            var note = ClientDAO.ClientSaveNote(new Note { ClientId = client.Id, UserId = UserId, Type = NoteTypes.Payment, Value = "Pays in June", Service = exam }, _orgId, out Exception err);
            Assert.Null(err);
            // A private note, visible only to its author.
            var secret = ClientDAO.ClientSaveNote(new Note { ClientId = client.Id, UserId = UserId, Value = "Private", VisibleToAll = false }, _orgId, out err);
            Assert.Null(err);

            Assert.True(ClientDAO.NoteSetPriority(note.Id, PriorityTypes.High, out err));
            // A note id with no row gives false.
            Assert.False(ClientDAO.NoteSetPriority(-5, PriorityTypes.High, out err));
            Assert.True(ClientDAO.ClientHasNote(client.Id, NoteTypes.Payment, out err));
            Assert.False(ClientDAO.ClientHasNote(client.Id, NoteTypes.EOBNote, out err));
            // The author sees both notes. OrderBy fixes the order for the compare.
            Assert.Equal(new[] { "Pays in June", "Private" }, ClientDAO.GetNotes(client.Id, _orgId, UserId, out err).Select(n => n.Value).OrderBy(v => v));
            // Any other user, here UserId + 1, sees only the note visible to all.
            Assert.Equal(new[] { note.Id }, ClientDAO.GetNotes(client.Id, _orgId, UserId + 1, out err).Select(n => n.Id));
            var byId = ClientDAO.GetNoteById(note.Id, _orgId, UserId, out err);
            Assert.Null(err);
            Assert.Equal((PriorityTypes.High, exam.ServiceCodeId), (byId.Priority, byId.Service.ServiceCodeId));
            Assert.True(ClientDAO.NoteUpdateStatus(note.Id, StatusType.Deleted, out err));
            // A Deleted note can still be read by id and carries its new status.
            Assert.Equal(StatusType.Deleted, ClientDAO.GetNoteById(note.Id, _orgId, UserId, out err).Status);
            Assert.Null(err);
        }

        [Fact]
        public void HistoryEntriesArePagedMovedCancelledAndReported()
        {
            int staff = StaffUser("Nurse" + _orgId);
            var client = SavePatient("Tom", "Ng");
            var created = new HistoryItem(client.Id, staff, ActionTypes.ItemCreate);
            var viewed = new HistoryItem(client.Id, staff, ActionTypes.Viewed);
            // HistoryItemAdd fills each item's Id, which the later update and lookup calls use.
            Assert.True(ClientDAO.HistoryItemAdd(created, out Exception err));
            Assert.True(ClientDAO.HistoryItemAdd(viewed, out err));

            // Moves the first entry to 09:00 three days ago, which writes a Time_Changed revision.
            Assert.True(ClientDAO.ClientHistoryUpdateTime(created.Id, staff, DateTime.Today.AddDays(-3).AddHours(9), out err));
            ClientDAO.ClientHistoryUpdateTime(viewed.Id, staff, DateTime.Now.AddSeconds(-2), out err); // the report counts to the second before now
            // Cancelling a crossable entry writes a Crossed_Out revision after the time change, so
            // the revision list below is in call order.
            Assert.True(ClientDAO.ClientHistoryUpdateStatus(created.Id, staff, 0, ActionTypes.ItemCreate, StatusType.Cancelled, _orgId, out err));
            var page = ClientDAO.ClientHistoryGetPage(client.Id, _orgId, 1, DateTime.Today, "", -1, 5, 5, -1, out err);
            var recent = ClientDAO.ClientHistoryGet(client.Id, _orgId, 1, DateTime.Today, DateTime.Now, "", -1, 0, -1, out err);

            Assert.Null(err);
            // The page lists the older entry first. page[0].Rev carries that entry's latest
            // revision.
            Assert.Equal(new[] { created.Id, viewed.Id }, page.Select(h => h.Id));
            Assert.Equal(HistRevActionTypes.Crossed_Out, page[0].Rev.Type);
            Assert.Equal(new[] { "Time_Changed", "Crossed_Out" }, ClientDAO.HistoryRevGet(created.Id, out err).Select(r => r.Type.ToString()));
            // Only the entry still dated today falls in the window from midnight to now.
            Assert.Equal(new[] { viewed.Id }, recent.Select(h => h.Id));
            // Dates come back as whole days with the time dropped, one per day that has entries:
            // three days ago and today.
            Assert.Equal(new[] { DateTime.Today.AddDays(-3), DateTime.Today }, ClientDAO.ClientHistoryGetDates(client.Id, DateTime.Today.AddDays(-7), DateTime.Now, -1, out err));
            // The first range value is the earliest entry time, the exact 09:00 set above.
            Assert.Equal(DateTime.Today.AddDays(-3).AddHours(9), ClientDAO.ClientHistoryGetRange(client.Id, out err)[0]);
            Assert.Equal(created.Id, ClientDAO.HistoryItemGetId(client.Id, ActionTypes.ItemCreate, -1, out err));
            Assert.Equal(new[] { viewed.Id }, ClientDAO.ClientHistoryGetByOffId(_orgId, 0, client.Id, "1, x", out err).Select(h => h.Id));
            Assert.Equal(new[] { client.Id }, ClientDAO.ClientsWithHistoryGet(_orgId, -1, DateTime.Today, DateTime.Now, staff, out err).Select(c => c.Id));
            Assert.Equal(new[] { viewed.Id }, UserDAO.UserHistoryGet(staff, _orgId, 1, DateTime.Today, DateTime.Now, "1", out err).Select(h => h.Id));
            Assert.Equal(2, UserDAO.UserHistoryGetDates(staff, DateTime.Today.AddDays(-7), DateTime.Now, out err).Count);
            // With -2 as the third argument, rows are keyed by the user who made the entries. The
            // single Viewed entry in the window gives both counts one.
            var report = HistoryReportDAO.HistoryReportGet(_orgId, -1, -2, DateTime.Today, DateTime.Now.AddMinutes(1), ActionTypes.Viewed, out err);
            Assert.Equal((staff, 1, 1), (report.Single().ObjId, report[0].Count, report[0].Count2));
            var old = new HistoryItem(client.Id, staff, ActionTypes.Viewed);
            Assert.True(ClientDAO.HistoryItemAdd(old, out err));
            Assert.Null(err);
            // Moves the added Viewed entry far into the past, so only a window opening at
            // DateTime.MinValue can include it.
            Assert.True(ClientDAO.ClientHistoryUpdateTime(old.Id, staff, new DateTime(1999, 6, 1, 15, 0, 0), out err));
            Assert.Null(err);
            var sinceEver = HistoryReportDAO.HistoryReportGet(_orgId, -1, -2, DateTime.MinValue, DateTime.Now.AddMinutes(1), ActionTypes.Viewed, out err);
            Assert.Null(err);
            // Count rises to two for the two Viewed entries while Count2 stays at one; both
            // entries belong to the same patient.
            Assert.Equal((staff, 2, 1), (sinceEver.Single().ObjId, sinceEver[0].Count, sinceEver[0].Count2));

            var shown = PPresentationDAO.PresentationSave(new PPresentation { categoryId = 1, title = "Whitening", type = PresentationType.Slides }, _orgId, false, false, 1, out err);
            var mail = MailDAO.EmailTransactionSave(new EmailTransaction { OrgId = _orgId, PersonId = client.Id, EmailAddress = "tom@example.com", RefId = shown.Id }, out err);
            // The Sent entry points at the e-mail transaction, and that transaction points at the
            // presentation through RefId. The (int) cast narrows the transaction's Id to fit
            // ClassBase.Id.
            var sent = new HistoryItem(client.Id, UserId, ActionTypes.Sent) { RefPrimaryObject = new ClassBase { Id = (int)mail.Id } };
            ClientDAO.HistoryItemAdd(sent, out err);
            ClientDAO.ClientHistoryUpdateTime(sent.Id, UserId, DateTime.Now.AddSeconds(-2), out err);
            // With -1 the report is keyed by the item the entry refers to. The row carries the
            // presentation's id and title, so the report follows the entry through the transaction
            // to the presentation.
            var byItem = HistoryReportDAO.HistoryReportGet(_orgId, -1, -1, DateTime.Today, DateTime.Now, ActionTypes.Sent, out err);
            Assert.Null(err);
            Assert.Equal((shown.Id, 1, 1, "Whitening"), (byItem.Single().ObjId, byItem[0].Count, byItem[0].Count2, byItem[0].Value));
        }

        [Fact]
        public void OnlyACrossableEntryWithAStatusChangeGetsARevision()
        {
            var client = SavePatient("Uma", "Roy");
            var viewed = new HistoryItem(client.Id, UserId, ActionTypes.Viewed);
            var fax = new HistoryItem(client.Id, UserId, ActionTypes.FaxSent);
            ClientDAO.HistoryItemAdd(viewed, out Exception err);
            ClientDAO.HistoryItemAdd(fax, out err);

            Assert.False(ClientDAO.ClientHistoryCanCrossout(ActionTypes.Viewed));
            Assert.True(ClientDAO.ClientHistoryCanCrossout(ActionTypes.FaxSent));
            // Viewed entries can't be crossed out, so the status change is refused.
            Assert.False(ClientDAO.ClientHistoryUpdateStatus(viewed.Id, UserId, 0, ActionTypes.Viewed, StatusType.Cancelled, _orgId, out err));
            // FaxSent is crossable, yet this call is expected to return false, and the next line
            // confirms no revision was written.
            Assert.False(ClientDAO.ClientHistoryUpdateStatus(fax.Id, UserId, 0, ActionTypes.FaxSent, StatusType.Cancelled, _orgId, out err));
            Assert.Null(ClientDAO.HistoryRevGetLast(fax.Id, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ANoteTypeChangeMovesItsHistoryEntryToTheMatchingAction()
        {
            int staff = StaffUser("Clerk" + _orgId);
            var client = SavePatient("Vera", "Holt");
            var note = ClientDAO.ClientSaveNote(new Note { ClientId = client.Id, UserId = staff, Value = "Paid cash" }, _orgId, out Exception err);
            // The entry refers to the note, and the type change below uses that reference to find
            // the entry.
            var entry = new HistoryItem(client.Id, staff, ActionTypes.ClinicalNote) { RefPrimaryObject = new ClassBase { Id = note.Id } };
            ClientDAO.HistoryItemAdd(entry, out err);

            // Changing the note to Payment is expected to update the note, move the entry's action
            // to PaymentProcessed and write a Note_Type_Changed revision.
            Assert.True(ClientDAO.ClientHistoryUpdateNoteType(entry.Id, staff, note.Id, NoteTypes.Payment, out err));
            Assert.Equal(entry.Id, ClientDAO.HistoryItemGetId(client.Id, ActionTypes.PaymentProcessed, note.Id, out err));
            Assert.Equal(NoteTypes.Payment, ClientDAO.GetNoteById(note.Id, _orgId, staff, out err).Type);
            Assert.Equal(HistRevActionTypes.Note_Type_Changed, ClientDAO.HistoryRevGetLast(entry.Id, out err).Type);
            Assert.Null(err);
        }

        [Fact]
        public void AFamilyGroupGetsItsPatientsAndDefaultsAndAFamilyLinkIsReadBack()
        {
            int staff = StaffUser("Guardian" + _orgId);
            var mother = SavePatient("Eva", "Stone");
            var son = SavePatient("Leo", "Stone");
            var family = ClientDAO.ClientGroupSave(new ClientGroup { OrgId = _orgId, Name = "Stone family " + _orgId }, out Exception err);
            ClientDAO.ClientSetClientGroup(mother.Id, family.Id, out err);
            ClientDAO.ClientSetClientGroup(son.Id, family.Id, out err);
            Assert.True(ClientDAO.ClientGroupSetDefaultClient(family.Id, mother.Id, out err));
            Assert.True(ClientDAO.ClientGroupSetDefaultUser(family.Id, staff, out err));

            var group = ClientDAO.ClientGroupGetById(family.Id, _orgId, true, out err);
            // Asserted without sorting, so members are expected in the order they joined the
            // group.
            Assert.Equal(new[] { mother.Id, son.Id }, group.Clients.Select(c => c.Id));
            Assert.Contains("Eva", group.DefClientName);
            Assert.Contains("Guardian" + _orgId, group.DefUserName);
            Assert.Equal(mother.Id, ClientDAO.ClientGetDefaultForGroup(family.Id, _orgId, true, true, out err).Id);
            // The group search matches regardless of case.
            Assert.Equal(new[] { family.Id }, ClientDAO.ClientGroupSearch("STONE FAMILY", _orgId, out err).Select(g => g.Id));
            Assert.Equal(2, ClientDAO.ClientsGetByGrpId(family.Id, _orgId, out err).Count);

            var link = PeopleLinkDAO.PeopleLinkSave(new PeopleLink { Id1 = mother.Id, Id1Type = PeopleTypes.Client, Id3 = son.Id, Id3Type = PeopleTypes.Client, LinkType = LinkTypes.FAMILY, Note = "mother" }, false, UserId, out err);
            // The link was saved with the son as Id3 and is still found for him, with the names of
            // both sides filled in as Id1Value and Id3Value.
            var links = PeopleLinkDAO.GetLinksForClient(son.Id, LinkTypes.FAMILY, out err);
            Assert.Null(err);
            Assert.Equal(new[] { link.Id }, links.Select(l => l.Id));
            Assert.Contains("Eva", links[0].Id1Value);
            Assert.Contains("Leo", links[0].Id3Value);
            Assert.Equal("mother", PeopleLinkDAO.GetLinksById(link.Id, out err).Note);
            // GetLinksFrom matches on Id1 and its type.
            Assert.Equal(new[] { link.Id }, PeopleLinkDAO.GetLinksFrom(mother.Id, PeopleTypes.Client, out err).Select(l => l.Id));
            Assert.Contains(link.Id, PeopleLinkDAO.GetLinks(_orgId, -1, LinkTypes.FAMILY, PeopleTypes.Client, 3, DateTime.Today, DateTime.Now.AddMinutes(1), false, out err).Select(l => l.Id));
            Assert.Null(err);

            int doctor = StaffUser("Surgeon" + _orgId);
            PeopleLinkDAO.PeopleLinkSave(new PeopleLink { Id1 = staff, Id1Type = PeopleTypes.Provider, Id2 = doctor, Id2Type = PeopleTypes.Provider, Id3 = son.Id, Id3Type = PeopleTypes.Client, LinkType = LinkTypes.Referred_To }, false, UserId, out err);
            Assert.Null(err);
            var referral = Assert.Single(PeopleLinkDAO.GetLinksFrom(staff, PeopleTypes.Provider, out err));
            Assert.Null(err);
            // In the formatted referral, the patient is Id3, the provider after "To" is Id2, and
            // the provider after "from" is Id1. Each provider name is built from the user saved by
            // StaffUser.
            Assert.Equal("Current Patient: Leo Stone Referred Out - To Doctors / Hygienists: Mr. Ada Surgeon" + _orgId + " from Doctors / Hygienists: Mr. Ada Guardian" + _orgId, referral.ToString(true, false));
        }

        [Fact]
        public void ALinkSetAsideOrUnlinkedLeavesTheListsAndAUserGetsOneLinkedPatient()
        {
            int staff = StaffUser("Linked" + _orgId);
            var client = SavePatient("Kai", "West");
            var link = PeopleLinkDAO.PeopleLinkSave(new PeopleLink { Id1 = staff, Id1Type = PeopleTypes.Provider, Id2 = client.Id, Id2Type = PeopleTypes.Client, LinkType = LinkTypes.INSURED }, false, UserId, out Exception err);
            Assert.Equal(new[] { link.Id }, PeopleLinkDAO.GetLinksForClient(client.Id, LinkTypes.INSURED, out err).Select(l => l.Id));
            // A Hidden link no longer appears in the client's link list.
            Assert.True(PeopleLinkDAO.PeopleLinkSetStatus(link.Id, StatusType.Hidden, out err));
            Assert.Empty(PeopleLinkDAO.GetLinksForClient(client.Id, LinkTypes.INSURED, out err));

            Assert.True(PeopleLinkDAO.SaveEPortfolioClient(staff, client.Id, out err));
            Assert.Equal(new[] { client.Id }, PeopleLinkDAO.GetEPortfolioClient(staff, out err).Select(l => l.Id2));
            // Saving the same EPortfolio link with the flag true removes it, so the list is empty
            // afterwards.
            PeopleLinkDAO.PeopleLinkSave(new PeopleLink { Id1 = staff, Id1Type = PeopleTypes.Provider, Id2 = client.Id, Id2Type = PeopleTypes.Client, LinkType = LinkTypes.EPortfolio }, true, UserId, out err);
            Assert.Empty(PeopleLinkDAO.GetEPortfolioClient(staff, out err));

            // This test saves no patient for the user, yet a patient with the user's last name
            // comes back. One linked to the user is therefore expected to exist already or be made
            // on demand, and Load below finds it in this organisation.
            var linked = ClientDAO.GetLinkedClient(staff, LinkTypes.USER, _orgId, UserId, true, out err);
            Assert.Equal(linked.Id, ClientDAO.GetLinkedClientId(staff, LinkTypes.USER, _orgId, UserId, true, out err));
            Assert.Equal("Linked" + _orgId, linked.LastName);
            Assert.Equal(new[] { linked.Id }, PeopleLinkDAO.GetLinkedClient(staff, LinkTypes.USER, out err).Select(l => l.Id2));
            Assert.Equal("Linked" + _orgId, Load(linked).LastName);
            Assert.Null(err);
        }

        [Fact]
        public void AVisitOpensIsListedInTheHistoryAndClosesAndACallIsLogged()
        {
            var client = SavePatient("Noor", "Aziz");
            var visit = ClientDAO.ClientSessionSave(new ClientSession { OrgId = _orgId, OffId = 3, UserId = UserId, ClientId = client.Id }, out Exception err);
            var opened = new HistoryItem(client.Id, UserId, ActionTypes.OPEN_SESSION) { ClientSessionId = visit.Id, RefPrimaryObject = new ClassBase { Id = (int)visit.Id } };
            ClientDAO.HistoryItemAdd(opened, out err);

            var history = ClientDAO.ClientHistoryGetPage(client.Id, _orgId, 1, DateTime.Today, "", -1, 0, 10, -1, out err);
            // The page fills RefPrimaryObject with the session itself, and the cast throws if it
            // holds another type.
            Assert.Equal(visit.Id, ((ClientSession)history.Single().RefPrimaryObject).Id);
            Assert.Equal(visit.Id, history[0].ClientSessionId);
            Assert.Equal(visit.Id, ClientDAO.ClientSessionGetActiveByClientId(client.Id, _orgId, false, "", out err).Id);
            Assert.True(ClientDAO.ClientSessionClose((int)visit.Id, client.Id, UserId, _orgId, out err));
            // With no open session, the lookup returns an object whose id is NEW_ID, not null.
            Assert.Equal(ClassBase.NEW_ID, ClientDAO.ClientSessionGetActiveByClientId(client.Id, _orgId, false, "", out err).Id);
            // Closing must set TimeClosed to a time before DateTime.MaxValue.
            Assert.True(ClientDAO.ClientSessionGetById(visit.Id, _orgId, false, "", out err).TimeClosed < DateTime.MaxValue);
            // A closed session is still listed when all statuses are requested.
            Assert.Equal(new[] { visit.Id }, ClientDAO.ClientSessionGet(_orgId, client.Id, StatusType.All, 1, "", out err).Select(s => s.Id));

            var call = ClientDAO.ClientCallTransactionSave(new ClientCallTransaction { ClientId = client.Id, OrgId = _orgId, Type = ClientCallTransactionTypes.Confirmation, ContactNumber = "9025550111" }, out err);
            Assert.Equal("9025550111", ClientDAO.ClientCallTransactionGetById(call.Id, out err).ContactNumber);
            Assert.Equal(new[] { call.Id }, ClientDAO.ClientCallTransactionGet(_orgId, client.Id, StatusType.Active, out err).Select(c => c.Id));
            // A new call transaction is expected to count as Active, not Completed.
            Assert.Empty(ClientDAO.ClientCallTransactionGet(_orgId, client.Id, StatusType.Completed, out err));
            Assert.Null(err);
        }

        [Fact]
        public void VitalRecordsAreSavedAndTheLatestOfEachTypeComesBack()
        {
            var client = SavePatient("Ida", "Falk");
            var first = ClientDAO.ClientBodyRecordSave(new ClientBodyRecord { ClientId = client.Id, RecordType = BodyRecordType.Weight, Value = 71.5, Timestamp = DateTime.Today.AddDays(-30) }, UserId, out Exception err);
            var second = ClientDAO.ClientBodyRecordSave(new ClientBodyRecord { ClientId = client.Id, RecordType = BodyRecordType.Weight, Value = 70.2, Note = "after diet" }, UserId, out err);
            ClientDAO.ClientBodyRecordSave(new ClientBodyRecord { ClientId = client.Id, RecordType = BodyRecordType.Height, Value = 168 }, UserId, out err);

            // Weight records are listed oldest first, and the Height record is left out.
            Assert.Equal(new[] { first.Id, second.Id }, ClientDAO.ClientBodyRecordsGet(client.Id, BodyRecordType.Weight, out err).Select(r => r.Id));
            Assert.Equal("after diet", ClientDAO.ClientBodyRecordsGetLatest(client.Id, BodyRecordType.Weight, out err).Note);
            Assert.Equal(71.5, ClientDAO.ClientBodyRecordGetById(first.Id, out err).Value);
            // Each recorded type appears once, Height before Weight, although the weight records
            // were saved first.
            Assert.Equal(new[] { (int)BodyRecordType.Height, (int)BodyRecordType.Weight }, ClientDAO.ClientBodyRecordsGetTypes(client.Id, out err));
            Assert.Null(err);
        }

        [Fact]
        public void AConsentSignatureIsSavedReadBackAndItsHistoryEntryTakesItsTime()
        {
            var client = SavePatient("Yara", "Cole");
            var signedAt = DateTime.Today.AddHours(8);
            var signature = ClientDAO.ClientSignitureSave(new ClientSigniture { ClientId = client.Id, UserId = UserId, Filename = "consent.png", SignatureType = SignatureTypes.Initial, Timestamp = signedAt }, out Exception err);

            Assert.Equal("consent.png", ClientDAO.ClientSignitureGetById(signature.Id, out err).Filename);
            // Saving a signature is expected to add a history entry of the matching
            // initial-signature action that refers to it.
            long entry = ClientDAO.HistoryItemGetId(client.Id, ActionTypes.Signature_Customer_Initial, signature.Id, out err);
            // The dates have no time part, so adding 8 hours rebuilds the signing time. Today at
            // midnight plus 8 hours is today at 08:00, equal to signedAt, which shows the entry
            // took the signature's timestamp.
            Assert.Equal(new[] { signedAt }, ClientDAO.ClientHistoryGetDates(client.Id, DateTime.Today, DateTime.Now, -1, out err).Select(d => d.AddHours(8)));
            Assert.Equal(signedAt, ClientDAO.ClientHistoryGetRange(client.Id, out err)[0]);
            Assert.True(entry > 0);
            Assert.Null(err);
        }

        [Fact]
        public void AnArrivingPatientIsSeatedForItsAppointmentAndUnseated()
        {
            var client = SavePatient("Zoe", "Hart");
            int appointment = ScheduleDAO.AppointmentSave(new Appointment { ClientId = client.Id, AppFrom = DateTime.Today.AddHours(9), AppTo = DateTime.Today.AddHours(10), Options = "0,0,0,0" }, out Exception err).Id;
            Assert.Null(err);

            Assert.True(ClientDAO.ClientUpdateCurrentStatus(client.Id, UserId, ClientCurrentStatus.Waiting, out err));
            Assert.True(ClientDAO.ClientUpdateLastSeen(client.Id, UserId, appointment, false, new DateTime(2025, 6, 2), out err));
            // An earlier date with the flag false must not replace the later LastSeen, as the next
            // line checks.
            Assert.True(ClientDAO.ClientUpdateLastSeen(client.Id, UserId, appointment, false, new DateTime(2025, 1, 1), out err));
            Assert.Equal((ClientCurrentStatus.Waiting, new DateTime(2025, 6, 2)), (Load(client).CurrentStatus, Load(client).LastSeen));

            // An appointment id other than the one saved is refused without an error.
            Assert.False(ScheduleDAO.SeatingMasterMethod(client.Id, appointment + 1, out err));
            Assert.Null(err);
            Assert.True(ScheduleDAO.SeatClientForAppointment(client.Id, appointment, out err));
            Assert.Null(err);
            Assert.Equal(ClientCurrentStatus.Seated, Load(client).CurrentStatus);
            Assert.True(ScheduleDAO.UnseatClient(client.Id, out err));
            Assert.Null(err);
            // Unseating returns the patient to Waiting, the status held before seating.
            Assert.Equal(ClientCurrentStatus.Waiting, Load(client).CurrentStatus);
            Assert.False(ScheduleDAO.SeatingMasterMethod(client.Id, -1, out err));
            // With the flag true, an earlier date does replace LastSeen.
            Assert.True(ClientDAO.ClientUpdateLastSeen(client.Id, UserId, appointment, true, new DateTime(2025, 1, 1), out err));
            Assert.Equal(new DateTime(2025, 1, 1), Load(client).LastSeen);
            Assert.Null(err);
        }
    }
}
