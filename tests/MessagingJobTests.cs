/*
 * Each test creates its own users, patients, forms and portal rows through the private helpers,
 * then reads them back through the DAO queries and checks ids, text, counts and statuses. Random
 * organisation and office ids keep the rows of different tests and runs apart. The constructor
 * puts the program in single-terminal mode before every test, and the one test that switches to
 * enterprise server mode restores it in a finally block. Answering lets tests that pop message
 * boxes run unattended, and TestData.TextReceiver captures the texts sent from an office's number
 * so that their From, To and Body can be checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.DB;
using BLUE.DB.Briefcase;
using BLUE.DB.Generic;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Generic;
using BLUE.Global.DAO.Generic;
using Xunit;
using Generic = BLUE.Common.Generic;

namespace Enterprise.Tests
{
    /// <summary>
    /// The messaging jobs (broadcasts and messages, portal items, client correspondence, links texted
    /// to patients, the working set) and the dental school's of a standalone terminal against the SQL
    /// Server stand-in. Users, patients and forms are saved through their DAOs; students, their courses
    /// and the offices' text numbers have no save in the program, so those rows are written straight to
    /// the database. Each test works in an organisation and office of its own.
    /// </summary>
    public class MessagingJobTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test draws fresh ids
        /// from this one shared generator. Starting at 1000 keeps them clear of the small fixed ids
        /// such as 5, 6, 7, 8 and 77 that the tests pass directly.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _officeId = Ids.Next(1000, int.MaxValue);

        public MessagingJobTests()
        {
            // Runs before every test. The enterprise test changes this mode and sets it back in
            // its finally block.
            AppSettings.NetworkType = NetworkType.Single;
        }

        private int AddUser(string iFirstName, string iLastName)
        {
            // Every user added this way is saved as a doctor in the test's office.
            return TestData.SaveUser(_orgId, iFirstName, iLastName, _officeId, u => u.UserType = UserTypes.Doctor).Id;
        }

        /// <summary>A patient of the office, with a mobile number and an e-mail address, when given.</summary>
        private int AddPatient(string iFirstName, string iLastName, string iMobile = null, string iEmail = null)
        {
            return TestData.SavePatient(_orgId, iFirstName, iLastName, c =>
            {
                // The default office is set so that queries filtered by the test's office find the
                // patient.
                c.DefOffice.Id = _officeId;
                if (iMobile != null)
                    c.Contacts.Add(new Contact(-1, ContactType.Mobile, iMobile));
                if (iEmail != null)
                    c.Contacts.Add(new Contact(-1, ContactType.Email, iEmail));
            }).Id;
        }

        private SmartForm SaveForm(string iName, SmartFormType iType)
        {
            // Forms are saved active in the test's organisation. The Null check stops the test at
            // the first failed save.
            var form = FormDAO.SmartFormSave(new SmartForm { Name = iName, OrgId = _orgId, FormType = iType, Status = StatusType.Active }, false, out Exception err);
            Assert.Null(err);
            return form;
        }

        private BroadcastItem Send(int iFromUserId, int iToUserId, int iPatientId, string iContent)
        {
            // The tests pass -1 as the sender for a message from the patient and -1 as the
            // receiver for a message to the patient. The receiving organisation is always the
            // test's own.
            var item = new BroadcastItem { OrgId = _orgId, OffId = _officeId, ReceiverOrgId = _orgId, Content = iContent, BroadcastItemType = BroadcastItemTypes.Message };
            item.Sender.Id = iFromUserId;
            item.Receiver.Id = iToUserId;
            item.Patient.Id = iPatientId;
            item = BroadcastDAO.BroadcastItemSave(item, null, ConnectNotifyPreference.None, ConnectNotifyReason.Message, -1, false, out Exception err);
            Assert.Null(err);
            return item;
        }

        private ConnectItem SaveItem(ConnectItemTypes iType, int iUserId, int iClientId, int iRefId, string iVal, DateTime iFrom, DateTime iTo,
            StatusType iStatus = StatusType.Active)
        {
            // Every item gets ByUserId 7 and Section 1. DateValue and DateValue2 are the from and
            // to dates that the expiry and listing checks vary, and one query later looks items up
            // by user 7.
            var item = new ConnectItem { OrgId = _orgId, OffId = _officeId, ConnectItemType = iType, UserId = iUserId, ClientId = iClientId, Val = iVal,
                DateValue = iFrom, DateValue2 = iTo, ByUserId = 7, Section = 1, Status = iStatus };
            // Depending on the test, the reference id points at a parent item, a form or a course
            // id.
            item.RefObj.Id = iRefId;
            item = ConnectDAO.ConnectItemSave(item, false, ConnectNotifyPreference.None, out Exception err);
            Assert.Null(err);
            return item;
        }

        /// <summary>
        /// Runs iAction, answering each message box it shows with iAnswer, and gives back their captions.
        /// </summary>
        private static List<string> Answering(DialogResult iAnswer, Action iAction)
        {
            // A WinForms timer ticks every 50 ms while iAction runs. A modal message box keeps the
            // message loop pumping, so the tick still fires, and setting DialogResult on each open
            // form not seen before closes it with iAnswer. Captions are returned in the order the
            // boxes appeared; an empty list means none was shown.
            var boxes = new List<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The ToList snapshot is taken before boxes changes inside the loop, and
                    // Except keeps a box from being answered twice.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Except(boxes).ToList())
                    {
                        boxes.Add(box);
                        box.DialogResult = iAnswer;
                    }
                };
                timer.Start();
                iAction();
            }
            // The captions stay readable after the forms have closed.
            return boxes.Select(b => b.Text).ToList();
        }

        private static User Staff(int iUserId, int iOrgId, int iOfficeId)
        {
            // Builds an unsaved doctor with only its id, organisation and default office set,
            // which is all these tests pass to BroadcastGetForUser.
            var user = new User { Id = iUserId, UserType = UserTypes.Doctor };
            user.Org.Id = iOrgId;
            user.DefOffice.Id = iOfficeId;
            return user;
        }

        [Fact]
        public void ABroadcastToTwoStaffIsSeenByEachAndTheirMessagesReadInEachOnesThread()
        {
            int sender = AddUser("Sam", "Sender");
            // A broadcast to UserType Other with these two spans is expected to be visible to both
            // staff at once, as the loop below checks.
            var notice = BroadcastDAO.Save(new Broadcast { UserType = UserTypes.Other, OrgId = _orgId, FromUserId = sender, Message = "Fire drill at noon" },
                TimeSpan.Zero, TimeSpan.FromHours(2), out Exception err);
            Assert.Null(err);

            foreach (int staff in new[] { AddUser("Ann", "Able"), AddUser("Bob", "Baker") })
            {
                // Each staff member sees exactly this one broadcast, and the sender's name comes
                // back as first and last name joined by a space.
                var seen = Assert.Single(BroadcastDAO.BroadcastGetForUser(Staff(staff, _orgId, _officeId), _officeId, StatusType.Active, MessageDistributionTypes.Public, out err));
                Assert.Equal(new object[] { notice.Id, "Fire drill at noon", "Sam Sender" }, new object[] { seen.Id, seen.Message, seen.FromUserName });

                var item = Send(sender, staff, -1, "Lunch moved to one");
                // The new message makes one unalerted item in the thread between this staff member
                // and the sender.
                Assert.Equal(1, BroadcastDAO.GetNumMessages(_orgId, _officeId, staff, sender, -1, 0, MessageStatus.UnAlerted, MessageStatusUpdater.User, out err));
                var read = Assert.Single(BroadcastDAO.GetItemsSingle(_orgId, _officeId, staff, sender, -1, 0, 0, MessageStatus.All, MessageStatusUpdater.None, out err));
                Assert.Equal(new object[] { item.Id, "Lunch moved to one", "Sam", staff }, new object[] { read.Id, read.Content, read.Sender.FirstName, read.Receiver.Id });

                Assert.True(BroadcastDAO.UpdateItemStatus(item.Id, staff, MessageStatus.Read, out err));
                var stored = BroadcastDAO.BroadcastItemGetById(item.Id, out err);
                // Marking the item read also records the reader as its owner.
                Assert.Equal(new object[] { MessageStatus.Read, staff }, new object[] { stored.MStatus, stored.Owner.Id });
                // When a thread has no unalerted items left, the count comes back as -1, not 0.
                Assert.Equal(-1, BroadcastDAO.GetNumMessages(_orgId, _officeId, staff, sender, -1, 0, MessageStatus.UnAlerted, MessageStatusUpdater.User, out err));
            }
            // err is overwritten by every call in the loop, so this checks only the last call's
            // error.
            Assert.Null(err);
        }

        [Fact]
        public void ABroadcastShowsOnlyInItsTimeToWhomItIsForAndWhileActive()
        {
            int sender = AddUser("Sam", "Sender"), ann = AddUser("Ann", "Able"), bob = AddUser("Bob", "Baker");
            // Addressed to Ann only. With spans of minus two and one hour, the note is not shown
            // to her until ExtendTime runs.
            var note = BroadcastDAO.Save(new Broadcast { UserId = ann, OrgId = _orgId, FromUserId = sender, Message = "For Ann" },
                TimeSpan.FromHours(-2), TimeSpan.FromHours(1), out Exception err);
            // The lambda writes into the outer err, so each call to shownTo replaces the error
            // that the later checks read.
            Func<int, IEnumerable<int>> shownTo = u => BroadcastDAO.BroadcastGetForUser(Staff(u, _orgId, _officeId), _officeId, StatusType.Active,
                MessageDistributionTypes.Public, out err).Select(b => b.Id);
            Assert.Empty(shownTo(ann));

            // A culture that writes a decimal comma still extends the broadcast.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                Assert.True(BroadcastDAO.ExtendTime(note.Id, 120, out err));
            }
            finally
            {
                // Restored in finally so that a failed assertion cannot leave the thread in the
                // French culture for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Null(err);
            Assert.Equal(new[] { note.Id }, shownTo(ann));
            // Bob is not the addressee, so he sees nothing even though he is in the same
            // organisation and office.
            Assert.Empty(shownTo(bob));
            // GetByUser finds the broadcast by its sender.
            Assert.Equal(new[] { note.Id }, BroadcastDAO.GetByUser(sender, -1, StatusType.Active, MessageDistributionTypes.Public, out err).Select(b => b.Id));
            Assert.Equal(new[] { note.Id }, BroadcastDAO.BroadcastGet(_orgId, UserTypes.All, ann, MessageDistributionTypes.Public, StatusType.All, -1, out err).Select(b => b.Id));
            // The broadcast sets no distribution type, and it appears under Public but not under
            // Instant.
            Assert.Empty(BroadcastDAO.BroadcastGet(_orgId, UserTypes.All, ann, MessageDistributionTypes.Instant, StatusType.All, -1, out err));
            // UserName on the stored broadcast is the recipient's full name, not the sender's.
            Assert.Equal("Ann Able", BroadcastDAO.GetById(note.Id, out err).UserName);

            // Hiding the broadcast takes it off Ann's list, even though its time has been
            // extended.
            Assert.True(BroadcastDAO.UpdateStatus(note.Id, StatusType.Hidden, out err));
            Assert.Empty(shownTo(ann));
            Assert.Null(err);
        }

        [Fact]
        public void TheConversationListHasTheLastItemOfEachThreadNewestFirst()
        {
            int sam = AddUser("Sam", "Sender"), ann = AddUser("Ann", "Able"), bob = AddUser("Bob", "Baker");
            int patient = AddPatient("Jane", "Doe");
            Send(sam, ann, -1, "Chart ready");
            var reply = Send(ann, sam, -1, "Thanks");
            var toBob = Send(sam, bob, -1, "Room 2 please");
            // Sender and receiver are both -1 with a patient set, so this is a message from the
            // patient.
            var fromPatient = Send(-1, -1, patient, "Can I come earlier?");
            // The arguments are the user, delta, a search text and an item id to list before. With
            // the flag true, only staff threads are returned; the overload without the flag, used
            // below, returns only the patient thread.
            Func<int, int, string, int, IEnumerable<int>> list = (u, delta, search, before) =>
                BroadcastDAO.GetItemsForList(_orgId, _officeId, u, delta, search, before, true, out Exception err).Select(i => i.Id);

            // Each thread shows only its latest item, so Sam's thread with Ann shows Ann's reply
            // and not the first message. Newest first puts Bob's thread above it.
            Assert.Equal(new[] { toBob.Id, reply.Id }, list(sam, 0, "", 0));
            Assert.Equal(new[] { reply.Id }, list(ann, 0, "", 0));
            // With a delta of 1, only the newest thread is left.
            Assert.Equal(new[] { toBob.Id }, list(sam, 1, "", 0));
            // Passing toBob's id as the last argument leaves only the threads whose last item
            // comes before it.
            Assert.Equal(new[] { reply.Id }, list(sam, 0, "", toBob.Id));
            // The search text matches the item's content without regard to case.
            Assert.Equal(new[] { reply.Id }, list(sam, 0, "THANKS", 0));
            var external = Assert.Single(BroadcastDAO.GetItemsForList(_orgId, _officeId, sam, 0, "", 0, out Exception listErr));
            Assert.Equal(new object[] { fromPatient.Id, "Jane" }, new object[] { external.Id, external.Patient.FirstName });
            Assert.Null(listErr);
        }

        [Fact]
        public void NewItemsAndCountsAreTheOnesOthersSentAndAStatusChangeNeedsAnItem()
        {
            int sam = AddUser("Sam", "Sender"), ann = AddUser("Ann", "Able");
            int jane = AddPatient("Jane", "Doe"), joe = AddPatient("Joe", "Roe");
            var toAnn = Send(sam, ann, -1, "Chart ready");
            Send(ann, sam, -1, "On my way");
            var fromJane = Send(-1, -1, jane, "Running late");
            var toJane = Send(sam, -1, jane, "No problem");
            var toJoe = Send(sam, -1, joe, "See you Monday");

            // The user's own message to Sam is not new for Ann. Only what others sent her counts,
            // and the true flag limits it to staff messages.
            Assert.Equal(new[] { toAnn.Id }, BroadcastDAO.GetItemsNew(_orgId, _officeId, ann, true, out Exception err).Select(i => i.Id));
            // With the flag false, Sam's new items are the patient message only, not his own
            // replies to patients.
            Assert.Equal(new[] { fromJane.Id }, BroadcastDAO.GetItemsNew(_orgId, _officeId, sam, false, out err).Select(i => i.Id));
            // With the Patient updater, only the item Jane sent is counted, not the reply to her.
            Assert.Equal(1, BroadcastDAO.GetNumMessages(_orgId, _officeId, sam, -1, jane, 0, MessageStatus.All, MessageStatusUpdater.Patient, out err));
            // Both a starting id just below Jane's message and a starting id of 1 give 2, which is
            // Jane's message and its reply.
            Assert.Equal(2, BroadcastDAO.GetNumMessages(_orgId, _officeId, sam, -1, jane, fromJane.Id - 1, MessageStatus.All, MessageStatusUpdater.None, out err));
            Assert.Equal(2, BroadcastDAO.GetNumMessages(_orgId, _officeId, sam, -1, jane, 1, MessageStatus.All, MessageStatusUpdater.None, out err));
            // The ids are given as one comma-separated string, and the non-numeric entry does not
            // stop the lookup from finding the latest item among Jane and Joe.
            Assert.Equal(toJoe.Id, BroadcastDAO.BroadcastItemGetLastByListOfClientsId(_orgId, jane + ", x," + joe, out err).Id);
            // There is one latest message for each patient, so the ids are sorted because the
            // query's order is not part of the check.
            Assert.Equal(new[] { toJane.Id, toJoe.Id }, BroadcastDAO.BroadcastItemGetLastByType(_orgId, _officeId, BroadcastItemTypes.Message, DateTime.Now, out err)
                .Select(i => i.Id).OrderBy(i => i));

            // The list overload changes both items in one call.
            Assert.True(BroadcastDAO.UpdateItemStatus(new List<int> { fromJane.Id, toJane.Id }, sam, MessageStatus.Addressed, out err));
            // Once both items are addressed nothing is new. The test accepts either a null or an
            // empty result.
            Assert.Empty(BroadcastDAO.GetItemsNew(_orgId, _officeId, sam, false, out err) ?? new List<BroadcastItem>());
            // Id 0 names no item, and the update returns false.
            Assert.False(BroadcastDAO.UpdateItemStatus(0, sam, MessageStatus.Read, out err));
            // Only the last call's error is held in err here.
            Assert.Null(err);
        }

        [Fact]
        public void ALinkIsTextedToThePatientsPhoneFromTheOfficesNumber()
        {
            int patient = AddPatient("Jane", "Doe", "555-0199");
            // Collects the texts sent from this office's number while the using block is open.
            using (var receiver = new TestData.TextReceiver(_officeId, "+15550001"))
            {
                bool sent = false;
                // The send shows one box captioned "Survey", which Answering closes with OK.
                var boxes = Answering(DialogResult.OK, () => sent = Generic.SendLinkToClient(_orgId, _officeId, patient, "Tell us how we did: https://survey.example/1",
                    BroadcastItemTypes.SurveySent, ConnectNotifyReason.Survey, null, false));

                Assert.True(sent);
                Assert.Equal(new[] { "Survey" }, boxes);
                var text = Assert.Single(receiver.Texts);
                // The text goes from the office number to the patient's mobile, with the body
                // wrapped in double quotes.
                Assert.Equal(new[] { "+15550001", "555-0199", "\"Tell us how we did: https://survey.example/1\"" }, new[] { text["From"], text["To"], text["Body"] });
                // The stored item keeps the content without the quotes.
                var item = Assert.Single(BroadcastDAO.GetItemByType(_orgId, _officeId, patient, MessageStatus.All, BroadcastItemTypes.SurveySent, out Exception err));
                Assert.Equal("Tell us how we did: https://survey.example/1", item.Content);
            }
        }

        [Fact]
        public void ASmartFormLinkIsTextedOnceUnlessTheUserSendsItAgainAndNeedsAPhoneOnFile()
        {
            int user = AddUser("Sam", "Sender");
            int form = SaveForm("Medical history", SmartFormType.Client).Id;
            var patient = new Client { Id = AddPatient("Jane", "Doe", "555-0199") };
            // SendSmartForm takes a Client object, so the mobile number is also added to the
            // in-memory copy passed to it.
            patient.Contacts.Add(new Contact(1, ContactType.Mobile, "555-0199"));
            using (var receiver = new TestData.TextReceiver(_officeId, "+15550001"))
            {
                var boxes = Answering(DialogResult.OK, () => Generic.SendSmartForm(_orgId, _officeId, user, form, patient));
                var item = Assert.Single(BroadcastDAO.GetItemByType(_orgId, _officeId, patient.Id, MessageStatus.All, BroadcastItemTypes.SmartFormSent, out Exception err));
                Assert.Equal(new[] { "SmartFormSent" }, boxes);
                // FileNames holds the form id and the form name separated by a pipe.
                Assert.Equal(form + "|Medical history", item.FileNames);
                Assert.Contains("/resourcepage.aspx?id=", item.Content);
                // The texted body is the stored content in double quotes.
                Assert.Equal("\"" + item.Content + "\"", Assert.Single(receiver.Texts)["Body"]);

                bool again = true;
                // With the final flag true, resending asks a "Send Link" question; answering No
                // makes the call return false and sends nothing more.
                boxes = Answering(DialogResult.No, () => again = Generic.SendLinkToClient(_orgId, _officeId, patient.Id, form, user, "",
                    BroadcastItemTypes.SmartFormSent, ConnectNotifyReason.SmartForm, null, true));
                Assert.False(again);
                Assert.Equal(new[] { "Send Link" }, boxes);
                Assert.Single(receiver.Texts);

                int noPhone = AddPatient("Joe", "Roe");
                // A patient without a mobile number gets a "No Mobile Number" box, the call
                // returns false, and no item of any type is stored.
                boxes = Answering(DialogResult.OK, () => again = Generic.SendLinkToClient(_orgId, _officeId, noPhone, "Survey", BroadcastItemTypes.SurveySent,
                    ConnectNotifyReason.Survey, null, false));
                Assert.False(again);
                Assert.Equal(new[] { "No Mobile Number" }, boxes);
                Assert.Empty(BroadcastDAO.GetItemByType(_orgId, _officeId, noPhone, MessageStatus.All, BroadcastItemTypes.All, out err));
            }
        }

        [Fact]
        public void TheOfficeServerTextsTheFormLinkAfterTheCallersWordsAndMailsIt()
        {
            // The sender's last name is unique to this test's organisation, so the mailbox search
            // by sender finds only this test's mail.
            string sender = "Sender" + _orgId;
            int user = TestData.SaveUser(_orgId, "Sam", sender, _officeId, u => u.Email = "sam@clinic.test").Id;
            int form = SaveForm("Consent", SmartFormType.Client).Id;
            int patient = AddPatient("Jane", "Doe", "555-0199", TestData.Mailbox);
            // Enterprise network mode on the server path; the finally block puts both settings
            // back.
            AppSettings.NetworkType = NetworkType.Enterprise;
            AppSettings.IsServer = true;
            try
            {
                using (var receiver = new TestData.TextReceiver(_officeId, "+15550002"))
                {
                    // The caller's words come first in the content, followed by a space and a link
                    // that carries an "&ref=" part.
                    Assert.True(Generic.SendLinkToClientweb(_orgId, _officeId, patient, form, user, "Please sign:", "visit 3", BroadcastItemTypes.SmartFormSent,
                        ConnectNotifyReason.SmartForm, null, false));

                    var item = Assert.Single(BroadcastDAO.GetItemByType(_orgId, _officeId, patient, MessageStatus.All, BroadcastItemTypes.SmartFormSent, out Exception err));
                    Assert.Null(err);
                    Assert.StartsWith("Please sign: ", item.Content);
                    Assert.Contains("&ref=", item.Content);
                    Assert.Equal(form + "|Consent", item.FileNames);
                    Assert.Equal(new[] { "+15550002", "555-0199", "\"" + item.Content + "\"" }, new[] { Assert.Single(receiver.Texts)["From"], receiver.Texts[0]["To"], receiver.Texts[0]["Body"] });

                    // The e-mail is also logged as a transaction for the patient: sent, of the
                    // form type, referring to the form, to the patient's address.
                    var email = Assert.Single(MailDAO.EmailTransactionGet(_orgId, patient, PeopleTypes.Client, StatusType.All, out err));
                    Assert.Null(err);
                    Assert.Equal((StatusType.MessageSent, EmailContentTypes.Form, form, TestData.Mailbox), (email.Status, email.Type, email.RefId, email.EmailAddress));
                    var mail = TestData.Arrived("FROM \"" + sender + "\"");
                    Assert.Equal("Patient Form", mail.Subject);
                    Assert.Contains("would like you to view a form: Consent", mail.Body);
                    // The mail body contains the same link as the text, without the caller's words
                    // in front of it.
                    Assert.Contains(item.Content.Substring("Please sign: ".Length), mail.Body);
                }
            }
            finally
            {
                AppSettings.NetworkType = NetworkType.Single;
                AppSettings.IsServer = false;
            }
        }

        [Fact]
        public void AnEConsultCalendarGetsAWeekOfWorkingHoursFromSevenToSeven()
        {
            int user = AddUser("Ann", "Able");

            // The calendar is created for the given user with the Appointment calendar type.
            Generic.CreateCalendarAndUserSchedule(_orgId, _officeId, user, CalendarTypes.Appointment);

            int calendar = Assert.Single(ScheduleDAO.CalenderGetIds(user, ProviderTypes.Provider, out Exception err));
            // Today and six days on each have exactly one 7:00 to 19:00 block, and day seven has
            // none, so the schedule covers seven days starting today.
            foreach (int day in new[] { 0, 6 })
            {
                var hours = Assert.Single(ScheduleDAO.UserSchedulesGetByCalendar(calendar, StatusType.Active, DateTime.Today.AddDays(day), out err));
                Assert.Equal(new[] { DateTime.Today.AddDays(day).AddHours(7), DateTime.Today.AddDays(day).AddHours(19) }, new[] { hours.From, hours.To });
            }
            Assert.Empty(ScheduleDAO.UserSchedulesGetByCalendar(calendar, StatusType.Active, DateTime.Today.AddDays(7), out err));
            Assert.Null(err);
        }

        [Fact]
        public void APortalAnnouncementIsListedForThePatientUntilItExpiresOrIsHidden()
        {
            int patient = AddPatient("Jane", "Doe");
            // The announcement runs from today to a week from today.
            var notice = SaveItem(ConnectItemTypes.Announcement, -1, patient, -1, "Office closed Friday", DateTime.Today, DateTime.Today.AddDays(7));
            Func<DateTime, IEnumerable<string>> shownOn = d => ConnectDAO.GetAnnouncement(_orgId, -1, -1, "1", true, AnnouncementGroupType.All, -1, -1,
                ConnectItemTypes.Announcement, -1, d, out Exception err).Select(a => a.Val);

            Assert.Equal(new[] { notice.Id }, ConnectDAO.ConnectItemGet(_orgId, -1, -1, patient, "24", "1", -1, false, out Exception listErr).Select(i => i.Id));
            Assert.Equal(new[] { "Office closed Friday" }, shownOn(DateTime.Now));
            // On day eight the announcement is past its end date and is no longer listed.
            Assert.Empty(shownOn(DateTime.Today.AddDays(8)));

            // User 8 hides the item; the stored row then records the previous status and who
            // changed it.
            Assert.True(ConnectDAO.ConnectItemUpdateStatus(notice.Id, 8, StatusType.Hidden, out Exception err));
            Assert.Empty(ConnectDAO.ConnectItemGet(_orgId, -1, -1, patient, "24", "1", -1, false, out listErr));
            var hidden = ConnectDAO.ConnectItemGetById(notice.Id, _orgId, 1, false, out err);
            Assert.Equal(new object[] { StatusType.Hidden, StatusType.Active, 8 }, new object[] { hidden.Status, hidden.PreviousStatus, hidden.ModifiedBy });
            // The check passes only when both errors are null.
            Assert.Null(listErr ?? err);

            // A form shared with the patient comes with the form itself.
            var form = SaveForm("Consent", SmartFormType.Client);
            var shared = SaveItem(ConnectItemTypes.SmartForm, -1, patient, form.Id, "Please fill in", DateTime.Today, DateTime.Today.AddDays(7));
            // With the last flag true, the listed item's RefObj is loaded as the shared SmartForm,
            // so its name can be read.
            var listed = Assert.Single(ConnectDAO.ConnectItemGet(_orgId, -1, -1, patient, ((int)ConnectItemTypes.SmartForm).ToString(), "1", -1, true, out listErr));
            Assert.Null(listErr);
            Assert.Equal((shared.Id, "Consent"), (listed.Id, ((SmartForm)listed.RefObj).Name));
        }

        [Fact]
        public void PortalItemsAreFoundByWhatTheyBelongToTheirValuesTheirUserAndExpiry()
        {
            // The parent runs until tomorrow, the child ended yesterday and the page ends today.
            var parent = SaveItem(ConnectItemTypes.Connect, 5, -1, -1, "Shared folder", DateTime.Today, DateTime.Today.AddDays(1));
            var child = SaveItem(ConnectItemTypes.Connect, 5, -1, parent.Id, "X-ray set", DateTime.Today, DateTime.Today.AddDays(-1));
            var page = SaveItem(ConnectItemTypes.HtmlPage, -1, -1, -1, "Welcome", DateTime.Today, DateTime.Today);

            // Reading the parent with the flag true fills Items with the items that refer to it.
            Assert.Equal(new[] { child.Id }, ConnectDAO.ConnectItemGetById(parent.Id, _orgId, 1, true, out Exception err).Items.Select(i => i.Id));
            // The value search matches without regard to case.
            Assert.Equal(new[] { child.Id }, ConnectDAO.SeachConnectValues(_orgId, -1, ConnectItemTypes.All, "x-RAY SET", "", "", "", out err).Select(i => i.Id));
            // At the current time the child and the page are expired but the parent is not, and
            // the results come in id order here.
            Assert.Equal(new[] { child.Id, page.Id }, ConnectDAO.SeachForExpiredData(_orgId, _officeId, ConnectItemTypes.All, DateTime.Now, out err).Select(i => i.Id));
            // The instructor's result is a list of maps from item id to a tuple, whose first
            // element is the page value; a student gets nothing.
            Assert.Equal("Welcome", ConnectDAO.GetHtmlPage(_orgId, -1, ConnectItemTypes.HtmlPage, Privilege.Instructor, out err).Single()[page.Id].Item1);
            Assert.Empty(ConnectDAO.GetHtmlPage(_orgId, -1, ConnectItemTypes.HtmlPage, Privilege.Student, out err));

            Assert.True(ConnectDAO.ConnectItemUpdateUserId(child.Id, 6, out err));
            Assert.Equal(new[] { child.Id }, ConnectDAO.ConnectItemGet(_orgId, -1, 6, -1, "-1", "-1", -1, false, out err).Select(i => i.Id));
            // Three items were saved in this test, all with ByUserId 7 from SaveItem, and the
            // query for user 7 with the extra true argument counts all three.
            Assert.Equal(3, ConnectDAO.ConnectItemGet(_orgId, -1, 7, -1, "44,36", "1", -1, false, out err, true).Count);
            Assert.Equal(new[] { child.Id }, ConnectDAO.ConnectItemGetByRefId(_orgId, -1, -1, ConnectItemTypes.Connect, "1", parent.Id, false, out err).Select(i => i.Id));
            // After moving to another organisation, the child is still found by id with
            // organisation -1 but no longer by reference within the original organisation.
            Assert.True(ConnectDAO.ConnectItemUpdateOrgTer(child.Id, _orgId + 1, out err));
            Assert.Equal(_orgId + 1, ConnectDAO.ConnectItemGetById(child.Id, -1, 1, false, out err).OrgId);
            Assert.Empty(ConnectDAO.ConnectItemGetByRefId(_orgId, -1, -1, ConnectItemTypes.Connect, "1", parent.Id, false, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ReferrersAndPortalPatientsAreCounted()
        {
            int jane = AddPatient("Jane", "Doe"), joe = AddPatient("Joe", "Roe");
            // The single & makes both status calls run even if the first returns false; err then
            // holds the second call's error.
            Assert.True(ClientDAO.SetConnectStatus(jane, ConnectStatusTypes.Active, out Exception err) & ClientDAO.SetConnectStatus(joe, ConnectStatusTypes.Invited, out err));
            var pending = SaveItem(ConnectItemTypes.BReferor, -1, jane, -1, "", DateTime.Today, DateTime.Today, StatusType.Pending);
            SaveItem(ConnectItemTypes.BReferor, -1, jane, -1, "", DateTime.Today, DateTime.Today, StatusType.Completed);
            SaveItem(ConnectItemTypes.BReferor, -1, joe, -1, "", DateTime.Today, DateTime.Today, StatusType.Active);

            var referrers = ConnectDAO.ReferralsGetReferrers(_orgId, -1, 0, out err);
            // Each referrer maps to four numbers. In these rows the first is the total, and the
            // next three match Jane's one pending and one completed item and Joe's one active
            // item.
            Assert.Equal(new[] { "Jane Doe:2,1,0,1", "Joe Roe:1,0,1,0" }, referrers.Select(r => r.Key.FirstName + " " + r.Key.LastName + ":" + string.Join(",", r.Value)));
            // With 1 as the last argument, only Jane is left.
            Assert.Equal(new[] { jane }, ConnectDAO.ReferralsGetReferrers(_orgId, -1, 1, out err).Keys.Select(c => c.Id));
            Assert.Equal(new[] { pending.Id }, ConnectDAO.ReferralsGetDetail(_orgId, jane, StatusType.Pending, out err).Select(i => i.Id));
            Assert.Equal(new[] { 0, 1, 1, 0, 0, 0 }, ConnectDAO.ConnectNumClientsGet(_orgId, _officeId, -1, out err));
            // Num2 differs between the two patients, following the connect status each one was
            // given above: Active for Jane, Invited for Joe.
            Assert.Equal(new[] { jane + ":1:Jane Doe", joe + ":2:Joe Roe" },
                ConnectDAO.ConnectClientsGet(_orgId, _officeId, -1, 30, out err).Select(c => c.Num1 + ":" + c.Num2 + ":" + c.Value));
            Assert.Null(err);
        }

        private ClientCorrespondence SaveCorrespondence(int iMainUserId, string iWriterEmail, string iQuestion)
        {
            // UserFullName is pipe-separated, and the author check reads it back as title, first
            // name and last name. The writer's e-mail and password are what the user lookups below
            // match on.
            var mail = new ClientCorrespondence { ClientId = 77, ClientFullName = "Jane Doe", ClientEmail = "jane@example.org", MainUserId = iMainUserId,
                MainOrgId = _orgId, MainOffId = _officeId, UserFullName = "4|Rob|Ross", UserEmail = iWriterEmail, UserPassword = "pw", UserContacts = "555-0142",
                UserId = -1, Type = 2, Obj1 = iQuestion, Status = StatusType.Active };
            mail = ClientCorrespondenceDAO.ClientCorrespondenceSave(mail, out Exception err);
            Assert.Null(err);
            return mail;
        }

        [Fact]
        public void ACorrespondenceAwaitingAReplyIsCountedAndAnswered()
        {
            int dentist = AddUser("Ann", "Able");
            string writer = "rob" + _orgId + "@example.org";
            var mail = SaveCorrespondence(dentist, writer, "Is my crown ready?");

            Assert.Equal(1, ClientCorrespondenceDAO.ClientCorrespondenceGetCount(dentist, "1", "2", out Exception err));
            Assert.Contains(dentist, ClientCorrespondenceDAO.ClientCorrespondenceGetUserIds("1", "2", out err));
            // The search text matches the question without regard to case.
            Assert.Equal(new[] { mail.Id }, ClientCorrespondenceDAO.ClientCorrespondenceGet(_orgId, -1, dentist, "1", "2", "CROWN", out err).Select(c => c.Id));
            // Looking up by the writer's e-mail and password gives the dentist the correspondence
            // was addressed to.
            Assert.Equal(new[] { dentist }, UserDAO.GetByCorrespondence(writer, "pw", out err).Select(u => u.Id));
            var author = UserDAO.GetForCorrespondence(writer, "pw", out err);
            Assert.Equal(new object[] { Salutation.Dr, "Rob", "Ross", "555-0142" }, new object[] { author.Title, author.FirstName, author.LastName, author.ContactNum });

            Assert.True(ClientCorrespondenceDAO.ClientCorrespondenceUpdateStatus(mail.Id, _orgId, StatusType.Replied, out err));
            // Once replied, the correspondence drops out of the count.
            Assert.Equal(0, ClientCorrespondenceDAO.ClientCorrespondenceGetCount(dentist, "1", "2", out err));
            var answered = ClientCorrespondenceDAO.ClientCorrespondenceGetById(mail.Id, _orgId, out err);
            Assert.Equal(new object[] { StatusType.Replied, "Jane Doe", "Is my crown ready?" }, new object[] { answered.Status, answered.ClientFullName, answered.Obj1 });
            Assert.Null(err);
        }

        [Fact]
        public void AReminderHoldsACorrespondenceOutOfTheCountForADayAndOnlyItsOrganisationAnswersIt()
        {
            int dentist = AddUser("Ann", "Able");
            var first = SaveCorrespondence(dentist, "rob@example.org", "Is my crown ready?");
            SaveCorrespondence(dentist, "rob@example.org", "Can I pay by card?");

            Assert.True(ClientCorrespondenceDAO.ClientCorrespondenceReminderEmailSent(first.Id, out Exception err));
            // The reminded correspondence is held out, so only the second one is counted.
            Assert.Equal(1, ClientCorrespondenceDAO.ClientCorrespondenceGetCount(dentist, "1,52", "2", out err));
            // Moving the last-reminded time back one day brings the first correspondence back into
            // the count.
            TestData.Sql("UPDATE cclientcorrespondences SET tlastreminded = localtimestamp - interval '1 day' WHERE id = @p0", first.Id);
            Assert.Equal(2, ClientCorrespondenceDAO.ClientCorrespondenceGetCount(dentist, "1,52", "2", out err));
            // Both correspondences have Type 2, so asking for "3" finds none.
            Assert.Equal(0, ClientCorrespondenceDAO.ClientCorrespondenceGetCount(dentist, "1", "3", out err));

            // The update with another organisation still returns true but changes nothing, as the
            // next line shows.
            Assert.True(ClientCorrespondenceDAO.ClientCorrespondenceUpdateStatus(first.Id, _orgId + 1, StatusType.Replied, out err));
            Assert.Equal(StatusType.Active, ClientCorrespondenceDAO.ClientCorrespondenceGetById(first.Id, _orgId, out err).Status);
            // Read from the wrong organisation, the correspondence comes back as an object with Id
            // -1 rather than null.
            Assert.Equal(-1, ClientCorrespondenceDAO.ClientCorrespondenceGetById(first.Id, _orgId + 1, out err).Id);
            Assert.Null(err);
        }

        private InMemSession Keep(int iUserId, int iClientId, ClassTypes iType, InMemSessGrpTypes iGroup, int iIndex, string iNote = "")
        {
            var item = new InMemSession { UserId = iUserId, ClientId = iClientId, ClassType = iType, GroupType = iGroup, Index = iIndex };
            // Note-template items carry their text in RefObj, and the working-set checks read it
            // back from there.
            if (iType == ClassTypes.NoteTemplate)
                item.RefObj = new NoteTemplate { Value = iNote };
            item = InMemSessDAO.Save(item, out Exception err);
            Assert.Null(err);
            return item;
        }

        [Fact]
        public void AWorkingSetItemIsKeptReorderedChangedAndDropped()
        {
            // The user id is random and no user is saved for it; only the patient is a stored row.
            int user = Ids.Next(1000, int.MaxValue), patient = AddPatient("Jane", "Doe");
            var first = Keep(user, patient, ClassTypes.NoteTemplate, InMemSessGrpTypes.Clients, 1, "Sutures removed.");
            var second = Keep(user, patient, ClassTypes.NoteTemplate, InMemSessGrpTypes.Clients, 2, "Review in two weeks.");
            Func<IEnumerable<string>> notes = () => InMemSessDAO.InMemSessGet(user, patient, ClassTypes.All, InMemSessGrpTypes.Clients, StatusType.All,
                out Exception err).Select(i => ((NoteTemplate)i.RefObj).Value);
            Assert.Equal(new[] { "Sutures removed.", "Review in two weeks." }, notes());

            Assert.True(InMemSessDAO.SwapIndices(user, first.Id, second.Id, out Exception err));
            Assert.Equal(new[] { "Review in two weeks.", "Sutures removed." }, notes());
            // The new value is passed as the template's XML string.
            Assert.True(InMemSessDAO.UpdateValue(user, second.Id, new NoteTemplate { Value = "Review in a month." }.ToXmlString(), out err));
            // Index 9 moves the changed note behind the other one.
            Assert.True(InMemSessDAO.UpdateIndex(user, second.Id, 9, out err));
            Assert.Equal(new[] { "Sutures removed.", "Review in a month." }, notes());
            Assert.Equal(new[] { "Jane" }, InMemSessDAO.GetClientInMemSessions(user, ClassTypes.All, InMemSessGrpTypes.All, StatusType.All, 5, out err).Select(c => c.FirstName));

            Assert.True(InMemSessDAO.Delete(user, first.Id, out err));
            Assert.Equal(new[] { "Review in a month." }, notes());
            Assert.Null(err);
        }

        [Fact]
        public void PendingItemsAreProcessedOntoTheNewUserAndPatientAndOnlyTheirOwnerChangesThem()
        {
            int user = Ids.Next(1000, int.MaxValue), patient = AddPatient("Jane", "Doe"), newPatient = AddPatient("Jane", "Roe");
            var pending = Keep(user, patient, ClassTypes.Appointment, InMemSessGrpTypes.Clients, 0);
            var draft = Keep(user, patient, ClassTypes.Appointment, InMemSessGrpTypes.WorkPadCurrentNote, 1);

            // The item in the Clients group moves to the new user and patient and is marked
            // SL_Processed. The WorkPadCurrentNote draft stays with the old user, and the call
            // returns an empty list.
            Assert.Empty(InMemSessDAO.ProcessInSessionItems(user, patient, user + 1, newPatient, _orgId, DateTime.MinValue, out Exception err));
            var moved = InMemSessDAO.GetById(pending.Id, user + 1, out err);
            Assert.Equal(new object[] { StatusType.SL_Processed, newPatient }, new object[] { moved.Status, moved.ClientId });
            Assert.Equal(new[] { draft.Id }, InMemSessDAO.InMemSessGet(user, patient, ClassTypes.All, InMemSessGrpTypes.All, StatusType.All, out err).Select(i => i.Id));

            // Another user's status change and delete both return true, but the draft stays
            // Active, as the read-back shows.
            Assert.True(InMemSessDAO.UpdateStatus(user + 2, draft.Id, StatusType.Deleted, out err));
            Assert.True(InMemSessDAO.Delete(user + 2, draft.Id, out err));
            Assert.Equal(StatusType.Active, InMemSessDAO.GetById(draft.Id, user, out err).Status);
            Assert.True(InMemSessDAO.UpdateUserIdClientId(draft.Id, user + 2, newPatient, out err));
            // After the draft is moved to another user, its old user reads it back as an object
            // with Id -1.
            Assert.Equal(-1, InMemSessDAO.GetById(draft.Id, user, out err).Id);
            Assert.Null(err);
        }

        private int AddStudent(string iFirstName, int iCourseId, int iSection, int iStatus)
        {
            // The student number is "S-" followed by the user id; the course row gets the given
            // section and status.
            int student = AddUser(iFirstName, "Student");
            TestData.Sql("INSERT INTO sstudents (user_id, num, sstatus) VALUES (@p0, @p1, 1)", student, "S-" + student);
            TestData.Sql("INSERT INTO sstudentcourseslut (student_id, course_id, section, status, typ) VALUES (@p0, @p1, @p2, @p3, 42)", student, iCourseId, iSection, iStatus);
            return student;
        }

        [Fact]
        public void AStudentAssignedToACourseIsGivenWorkMarkedPresentAndGraded()
        {
            // The course id is random and only appears in the rows written here.
            int course = Ids.Next(1000, int.MaxValue), student = AddStudent("Sue", course, 1, 1);
            Assert.Equal("S-" + student, UserDAO.StudentGetById(student, out Exception err).StudentNum);
            Assert.Equal(new[] { student }, UserDAO.SearchAssigned(_orgId, -1, -1, "sue", StatusType.All, course, 1, out err).Select(u => u.Id));

            var task = SaveItem(ConnectItemTypes.Assignment, student, -1, course, "Crown prep", DateTime.Today, DateTime.Today.AddDays(7));
            Assert.Equal(new[] { task.Id }, ConnectDAO.GetGroupAssignment(_orgId, -1, student, "1", course, 1, true, -1, out err).Select(a => a.Id));
            SaveItem(ConnectItemTypes.Attendance, student, -1, course, "1", DateTime.Today, DateTime.Today);
            SaveItem(ConnectItemTypes.Attendance, student, -1, course, "4", DateTime.Today.AddDays(1), DateTime.Today.AddDays(1));
            // The two attendance rows fold into one row per student: a count of 2, with the "1"
            // record counted in Val1 and the "4" record in Val4.
            var attendance = Assert.Single(ConnectDAO.GetAttendance(_orgId, -1, -1, course, "1", true, DateTime.Today, DateTime.Today.AddDays(2), out err));
            Assert.Equal(new object[] { student, 2, 1, 0, 0, 1, "Sue" }, new object[] { attendance.StudentId, attendance.Count, attendance.Val1, attendance.Val2,
                attendance.Val3, attendance.Val4, ((TinyStudent)attendance.RefObj).FirstName });

            int form = SaveForm("Crown prep grading", SmartFormType.GeniusForm).Id;
            // A completed grading form is tied to the student through StudentId.
            int graded = FormDAO.CompletedFormSave(new CompletedForm { SmartFormId = form, OrgId = _orgId, StudentId = student, Name = "Crown prep: B+",
                FileNamesDB = "page1.png", PreviewFileNames = new[] { "page1.png" } }, false, 1, out err).Id;
            Assert.Null(err);
            Assert.Equal(new[] { graded }, FormDAO.ClinicalCompletedFormsGetByStudent(form, student, false, out err).Select(f => f.Id));
            Assert.Equal(new[] { "Crown prep grading" }, FormDAO.GetAllFilledOutGeniusFormsByStudentId(_orgId, student, StatusType.Active, false, out err).Select(f => f.Name));
            Assert.Null(err);
        }

        [Fact]
        public void SchoolListsFollowSectionsStatusDatesAndOffices()
        {
            int course = Ids.Next(1000, int.MaxValue), sue = AddStudent("Sue", course, 1, 1);
            int sam = AddStudent("Sam", course, 2, 0);
            SaveItem(ConnectItemTypes.Assignment, sue, -1, course, "Old task", DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-2));
            var today = SaveItem(ConnectItemTypes.Attendance, sue, -1, course, "2", DateTime.Today, DateTime.Today);
            SaveItem(ConnectItemTypes.ParkingLot, sue, -1, -1, "Lot B", DateTime.Today, DateTime.Today);

            // Section 2 lists no one, even though Sam was assigned to it with status 0.
            Assert.Empty(UserDAO.SearchAssigned(_orgId, -1, -1, "", StatusType.All, course, 2, out Exception err));
            Assert.Equal(new[] { "Sue" }, UserDAO.SearchAssigned(_orgId, _officeId, -1, "", StatusType.All, course, -1, out err).Select(u => u.FirstName));
            // The old task ended two days ago; with the flag true it is left out, and with false
            // it is listed.
            Assert.Empty(ConnectDAO.GetGroupAssignment(_orgId, -1, sue, "1", course, -1, true, -1, out err));
            Assert.Single(ConnectDAO.GetGroupAssignment(_orgId, -1, sue, "1", course, -1, false, -1, out err));
            var day = Assert.Single(ConnectDAO.GetAttendance(_orgId, -1, sue, course, "1", false, DateTime.Today, DateTime.Today, out err));
            // A single attendance record with value "2" gives Val1 0 and Val2 1.
            Assert.Equal(new[] { today.Id, 0, 1 }, new[] { day.Id, day.Val1, day.Val2 });

            // A search for "s" matches both students; the ids are sorted because the query's order
            // is not part of the check.
            Assert.Equal(new[] { sue, sam }, UserDAO.SearchHasStudent(_officeId, _orgId, "-1", "1", "s", CompactType.None, true, out err).Select(u => u.Id).OrderBy(i => i));
            Assert.Equal(new[] { _officeId }, UserDAO.SearchHasStudent(_officeId, _orgId, "1", "-1", "SUE", CompactType.None, true, out err).Single().OfficeIds);
            // A first filter of "0" lists no one here.
            Assert.Empty(UserDAO.SearchHasStudent(_officeId, _orgId, "0", "-1", "", CompactType.None, true, out err));
            Assert.Equal(new[] { sue }, UserDAO.SearchHasStudent(-1, _orgId, "-1", "-1", "", CompactType.None, true, false, true, out err).Select(u => u.Id));
            Assert.Null(err);
        }
    }
}
