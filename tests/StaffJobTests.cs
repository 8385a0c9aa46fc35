/*
 * Runs the staff, organisation, office, terminal, punch-clock and rating jobs of the DAO classes
 * under the single-terminal setting, then checks what each read returns after the writes. Each
 * test instance draws a random organisation id and a six-digit tag. The tag is appended to user
 * names, e-mails, phone numbers and codes so that values from repeated runs don't clash.
 * SaveOffice and SaveUser build offices and users under that organisation, and Punch opens and
 * then closes a punch-clock entry. Errors come back through out or ref Exception parameters, which
 * the tests check with Assert.Null.
 */
using System;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Generic;
using BLUE.DB.Financial;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Staff, organisations, offices and terminals of a standalone terminal against
    /// the SQL Server stand-in; needs the database that stubs/SqlServer/setup creates. Each test works
    /// under an organisation id of its own, so runs can repeat.
    /// </summary>
    public class StaffJobTests
    {
        /// <summary>
        /// Shared by all instances; each instance takes an organisation id from 1000 to
        /// int.MaxValue - 1 and a six-digit tag.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        /// <summary>
        /// Appended to names, e-mails, phone numbers, codes and a postal code; only its first
        /// character is used in the postal code.
        /// </summary>
        private readonly string _tag = Ids.Next(100000, 999999).ToString();

        public StaffJobTests()
        {
            // Set in the constructor, so it holds before any DAO call of each test.
            AppSettings.NetworkType = NetworkType.Single;
        }

        /// <summary>
        /// Saves an office under this test's organisation; iAddress takes the pipe-separated
        /// address text that one test passes.
        /// </summary>
        private Office SaveOffice(string iName, string iAddress = "")
        {
            return TestData.SaveOffice(_orgId, iName, iAddress);
        }

        /// <summary>
        /// Saves a user whose last name is "Doe" plus the tag. The user name defaults to the first
        /// name plus the tag, the e-mail is the first name and tag at a fixed domain, and the
        /// contact number is "555" plus the tag. Later tests search by all of these.
        /// </summary>
        private User SaveUser(string iFirstName, int iOfficeId, string iUserName = null, string iPassword = "Secret1")
        {
            return TestData.SaveUser(_orgId, iFirstName, "Doe" + _tag, iOfficeId, u => { u.UserName = iUserName ?? iFirstName + _tag; u.Password = iPassword;
                u.Email = iFirstName + _tag + "@clinic.test"; u.ContactNum = "555" + _tag; });
        }

        [Fact]
        public void AUserIsSavedFoundByNameAndSignsInOnlyWithItsPassword()
        {
            var office = SaveOffice("Main");
            var user = SaveUser("Anna", office.Id, "Anna" + _tag, "Tulip7");

            // The search text "ann" finds the user named "Anna" plus the tag, so the name match is
            // partial and ignores case.
            var found = UserDAO.Search(office.Id, _orgId, "", "", "ann", CompactType.Compact, out Exception err);
            // Sign-in succeeds with the user name in upper case and the password in lower case, so
            // both compare without case. A wrong password yields an object with the new-id marker
            // rather than an error.
            var signedIn = UserDAO.AuthByOrg("ANNA" + _tag, "tulip7", _orgId, office.Id, out err);
            var refused = UserDAO.AuthByOrg("anna" + _tag, "Tulip8", _orgId, office.Id, out err);

            Assert.Null(err);
            Assert.Equal(new[] { user.Id }, found.Select(u => u.Id));
            Assert.Equal("Main", found[0].DefOffice.Name);
            Assert.Equal(user.Id, signedIn.Id);
            // The user name comes back in lower case, whatever case it was saved with.
            Assert.Equal("anna" + _tag, signedIn.UserName);
            // The full JSON form carries the status under the key "st".
            Assert.Contains("\"st\":\"Active\"", signedIn.ToJsonString(CompactType.Full));
            Assert.Equal(ClassBase.NEW_ID, refused.Id);
        }

        [Fact]
        public void SignInIsRefusedToAHiddenUserAndAtAnOfficeNotAssigned()
        {
            var office = SaveOffice("Main");
            var other = SaveOffice("Other");
            var user = SaveUser("Bert", office.Id);

            // The user is assigned only to office, so signing in at other is refused.
            Assert.Equal(ClassBase.NEW_ID, UserDAO.AuthByOrg("bert" + _tag, "Secret1", _orgId, other.Id, out Exception err).Id);
            Assert.True(UserDAO.UpdateStatus(user.Id, StatusType.Hidden, out err));
            // Once the user is hidden, the same credentials are refused even at the user's own
            // office.
            Assert.Equal(ClassBase.NEW_ID, UserDAO.AuthByOrg("bert" + _tag, "Secret1", _orgId, office.Id, out err).Id);
            Assert.Null(err);
        }

        [Fact]
        public void NewCredentialsReplaceTheOldAndAUserNameInUseIsNotUnique()
        {
            var user = SaveUser("Cleo", -1);
            // The user name check ignores case and is scoped by organisation; with -1, an unused
            // name is reported unique.
            Assert.False(UserDAO.IsUserUnique("CLEO" + _tag, _orgId, out Exception err));
            Assert.True(UserDAO.IsUserUnique("nobody" + _tag, -1, out err));
            // Duplicate counts the users matching the lower-cased name and password, here the one
            // just saved.
            Assert.Equal(1, UserDAO.Duplicate("cleo" + _tag, "secret1", out err));

            // The arguments are the user id, the new password and then the new user name.
            Assert.True(UserDAO.UpdateCredentials(user.Id, "Orchid2", "cleo.d" + _tag, out err));

            // The old pair no longer signs in. Office -1 matches a user saved with no office.
            Assert.Equal(ClassBase.NEW_ID, UserDAO.AuthByOrg("cleo" + _tag, "Secret1", _orgId, -1, out err).Id);
            Assert.Equal(user.Id, UserDAO.AuthByOrg("cleo.d" + _tag, "orchid2", _orgId, -1, out err).Id);
            // The flag set by SetSuper is read back through IsSuper.
            Assert.True(UserDAO.SetSuper(user.Id, true, out err));
            Assert.True(UserDAO.GetUserById(user.Id, _orgId, CompactType.None, out err).IsSuper);
            Assert.Null(err);
        }

        [Fact]
        public void WebSignInGoesByTheOrganisationCodeAndWebAccessListsTheUser()
        {
            var org = OrganizationDAO.OrganizationSave(new Organization { Name = "Web " + _tag }, false, out Exception err);
            var user = UserDAO.UserSave(new User { FirstName = "Dina", UserName = "dina" + _tag, Password = "Lily3", Org = org }, out err);
            // Gives the organisation a code; the web sign-in below goes by that code instead of an
            // organisation id.
            Assert.True(OrganizationDAO.SetKilid(org.Id, "code" + _tag, out err));

            // The code compares without case, and a different code refuses the user.
            Assert.Equal(user.Id, UserDAO.Auth("dina" + _tag, "lily3", "CODE" + _tag, out err).Id);
            Assert.Equal(ClassBase.NEW_ID, UserDAO.Auth("dina" + _tag, "lily3", "other" + _tag, out err).Id);
            // Before web access is set, the e-mail lookup by user name finds nothing. After it is
            // set, the user is found, even with the name in another case.
            Assert.Empty(UserDAO.GetUserEmailByUsername("dina" + _tag, out err));
            Assert.True(OrganizationDAO.SetWebAccess(org.Id, 0, "2|1,0,0,0,1,0", out err));
            Assert.Equal(new[] { user.Id }, UserDAO.GetUserEmailByUsername("Dina" + _tag, out err).Select(u => u.Id));
            Assert.Null(err);
        }

        [Fact]
        public void UsersAreAssignedToOfficesAndListedByOfficeAndStatus()
        {
            var main = SaveOffice("Main");
            var branch = SaveOffice("Branch");
            var eve = SaveUser("Eve", main.Id);
            var finn = SaveUser("Finn", main.Id);

            // Assigns eve to the branch and makes it her default; the main office stays assigned
            // but is no longer default.
            Assert.True(UserDAO.ChangeOfficeAssign(eve.Id, branch.Id, true, true, out Exception err));
            Assert.True(UserDAO.UpdateStatus(finn.Id, StatusType.Hidden, out err));
            var offices = UserDAO.GetAssociatedOfficesForUser(_orgId, eve.Id, false, out err).OrderBy(o => o.Id).ToList();

            // The office list includes the hidden finn, while the status list keeps only the
            // active eve. The search with status text "1" also picks eve alone.
            Assert.Equal(new[] { eve.Id, finn.Id }, UserDAO.GetUsersByOffId(main.Id, _orgId, CompactType.None, out err).Select(u => u.Id));
            Assert.Equal(new[] { eve.Id }, UserDAO.GetUsersByStatus(main.Id, _orgId, StatusType.Active, CompactType.None, out err).Select(u => u.Id));
            Assert.Equal(new[] { finn.Id }, UserDAO.GetAllByStatus(_orgId, StatusType.Hidden, CompactType.None, out err).Select(u => u.Id));
            Assert.Equal(new[] { eve.Id }, UserDAO.Search(-1, _orgId, "", "1", "", CompactType.None, out err).Select(u => u.Id));
            Assert.Equal(new[] { "Main", "Branch" }, offices.Select(o => o.Name));
            // Offices are ordered by id, main before branch, and only the branch is marked
            // default.
            Assert.Equal(new[] { false, true }, offices.Select(o => o.IsDefault));
            Assert.Equal(branch.Id, UserDAO.GetUserById(eve.Id, _orgId, CompactType.None, out err).DefOffice.Id);

            // With both flags false, the main office is unassigned, leaving only the branch.
            Assert.True(UserDAO.ChangeOfficeAssign(eve.Id, main.Id, false, false, out err));
            Assert.Equal(new[] { branch.Id }, OfficeDAO.OfficesIdGetForUserId(eve.Id, _orgId, out err));
            Assert.Null(err);
        }

        [Fact]
        public void OnlyUsersWithBilledItemsAreListedForTheFinancesByOfficeAndStatus()
        {
            var office = SaveOffice("Main");
            var billed = SaveUser("Pia", office.Id);
            SaveUser("Quinn", office.Id);
            // One billed item ties the first user to the finances; the second user has none.
            ServiceBillDAO.ItemSave(new ServiceBillItem { Service = new ServiceCode { ServiceCodeId = 1 }, OrgId = _orgId, OffId = office.Id, UserId = billed.Id, Amount = 10, Status = StatusType.Active }, out Exception err);
            Assert.Null(err);

            // Only the user with billed items is listed, and the compact form still fills in the
            // default office's name.
            var atOffice = UserDAO.SearchForFinancial(office.Id, _orgId, "", "", CompactType.Compact, out err);
            Assert.Equal(new[] { billed.Id }, atOffice.Select(u => u.Id));
            Assert.Equal("Main", atOffice[0].DefOffice.Name);
            // The status text is the number of the status. Asking for hidden users returns none,
            // because the billed user is active.
            Assert.Equal(new[] { billed.Id }, UserDAO.SearchForFinancial(-1, _orgId, "", ((int)StatusType.Active).ToString(), CompactType.None, out err).Select(u => u.Id));
            Assert.Empty(UserDAO.SearchForFinancial(-1, _orgId, "", ((int)StatusType.Hidden).ToString(), CompactType.None, out err));
            Assert.Null(err);
        }

        [Fact]
        public void UsersAreFoundByEmailContactHandleAndDapId()
        {
            var user = SaveUser("Gus", -1);
            user.DAP_Id = "dap" + _tag;
            user.Title = Salutation.Dr;
            // Saves the user again with a DAP id and a title after the first save.
            UserDAO.UserSave(user, out Exception err);

            // The e-mail lookup ignores case.
            Assert.Equal(new[] { user.Id }, UserDAO.UsersGetByEmail("GUS" + _tag + "@clinic.test", out err).Select(u => u.Id));
            // The number search matches the contact number and the handle search matches the user
            // name in lower case, while an e-mail search for the number text finds nothing.
            Assert.Equal(new[] { user.Id }, UserDAO.UsersSearchByContact(_orgId, "555" + _tag, BroadContactType.Number, out err).Select(u => u.Id));
            Assert.Equal(new[] { user.Id }, UserDAO.UsersSearchByContact(_orgId, "gus" + _tag, BroadContactType.Handle, out err).Select(u => u.Id));
            Assert.Empty(UserDAO.UsersSearchByContact(_orgId, "555" + _tag, BroadContactType.Email, out err));
            // The DAP id is scoped by organisation, so the next organisation id finds no user.
            Assert.Equal(user.Id, UserDAO.GetUserByDAP("dap" + _tag, _orgId, CompactType.None, out err).Id);
            Assert.Equal(ClassBase.NEW_ID, UserDAO.GetUserByDAP("dap" + _tag, _orgId + 1, CompactType.None, out err).Id);
            // The e-mail comes back in the case it was saved with.
            Assert.Equal("Gus" + _tag + "@clinic.test", UserDAO.GetUsersEmailById(user.Id, out err));
            Assert.Contains("Gus", UserDAO.GetUsersNameById(user.Id, out err));
            Assert.Null(err);
        }

        [Fact]
        public void TheUsersOfTodayAreTheOfficesUsersLastSignedInAndOnlyFixedKeepsTheFixedOnes()
        {
            var office = SaveOffice("Main");
            // A fixed user saved directly, with the office as its default and no sign-in.
            var user = new User { FirstName = "Hal", UserName = "hal" + _tag, Password = "x", IsFixed = true, Org = new Organization { Id = _orgId }, DefOffice = office };
            var fixedUser = UserDAO.UserSave(user, out Exception err);
            var other = SaveUser("Ida", office.Id);
            // This sign-in is what puts the second user among today's users.
            UserDAO.AuthByOrg("ida" + _tag, "Secret1", _orgId, office.Id, out err);

            // With the flags false and true, the signed-in user comes before the fixed one; with
            // true and false, only the fixed one is left.
            Assert.Equal(new[] { other.Id, fixedUser.Id }, UserDAO.GetUsersOfToday(office.Id, _orgId, false, true, out err).Select(u => u.Id));
            Assert.Equal(new[] { fixedUser.Id }, UserDAO.GetUsersOfToday(office.Id, _orgId, true, false, out err).Select(u => u.Id));
            Assert.Null(err);
        }

        [Fact]
        public void UserTypesOfAnOrganisationAreSavedAndChangeStatus()
        {
            var type = UserTypeDAO.Save(new UserType { OrgId = _orgId, Type = 2, Name = "Surgeon" }, out Exception err);
            Assert.True(UserTypeDAO.UpdateStatus(type.Id, StatusType.Hidden, out err));

            // The hidden type is still listed for the organisation, and its status reads back as
            // Hidden.
            var byOrg = UserTypeDAO.GetByOrgId(_orgId, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "Surgeon" }, byOrg.Select(t => t.Name));
            Assert.Equal(StatusType.Hidden, UserTypeDAO.GetById(type.Id, out err).Status);
            // Unlike most lookups here, an unknown id gives null rather than an object with the
            // new-id marker.
            Assert.Null(UserTypeDAO.GetById(-5, out err));
        }

        [Fact]
        public void AFingerprintIsEnrolledAndFoundByItsPassCodeWhileActive()
        {
            // The template bytes are stored as given and compared byte for byte when read back.
            var print = new UserFingerPrint { OrgId = _orgId, UserId = 9, Finger = FingerTypes.Right_Index, Quality = 80, Password = "Pin" + _tag, TemplateByte = new byte[] { 7, 200, 33 } };
            print = FingerPrintDAO.Save(print, out Exception err);

            // The pass code compares without case.
            var byPss = FingerPrintDAO.GetByPss("PIN" + _tag, _orgId, out err);
            Assert.Equal(new byte[] { 7, 200, 33 }, byPss.TemplateByte);
            Assert.Equal(print.Id, FingerPrintDAO.GetById(print.Id, _orgId, out err).Id);
            // A read under another organisation gives null.
            Assert.Null(FingerPrintDAO.GetById(print.Id, _orgId + 1, out err));
            Assert.Equal(new[] { print.Id }, FingerPrintDAO.Get(_orgId, -1, FingerTypes.Right_Index, StatusType.All, out err).Select(f => f.Id));

            // Changing the pass code under another organisation fails. Under its own organisation
            // it succeeds, and the old code no longer matches.
            Assert.False(FingerPrintDAO.UpdatePss(print.Id, _orgId + 1, "new" + _tag, out err));
            Assert.True(FingerPrintDAO.UpdatePss(print.Id, _orgId, "New" + _tag, out err));
            Assert.Null(FingerPrintDAO.GetByPss("pin" + _tag, _orgId, out err));
            Assert.Equal(print.Id, FingerPrintDAO.GetByPss("new" + _tag, _orgId, out err).Id);
            // Once hidden, the print is no longer found by its pass code.
            Assert.True(FingerPrintDAO.UpdateStatus(print.Id, StatusType.Hidden, out err));
            Assert.Null(FingerPrintDAO.GetByPss("new" + _tag, _orgId, out err));
            Assert.Null(err);
        }

        /// <summary>
        /// Opens a check-in at iIn, sets the check-out type and time on the entry Open returned,
        /// which carries its new id, and closes it. Returns the closed entry.
        /// </summary>
        private UserPunchIn Punch(int iUserId, int iOfficeId, DateTime iIn, DateTime iOut)
        {
            var punch = UserPunchInDAO.Open(new UserPunchIn { OrgId = _orgId, OffId = iOfficeId, UserId = iUserId, OpnPunchTyp = PunchInTypes.Checked_In, OpnTime = iIn }, out Exception err);
            punch.ClsPunchTyp = PunchInTypes.Checked_Out;
            punch.ClsTime = iOut;
            punch = UserPunchInDAO.Close(punch, out err);
            Assert.Null(err);
            return punch;
        }

        [Fact]
        public void APunchInAndOutIsListedInTheTimesheet()
        {
            var office = SaveOffice("Main");
            var user = SaveUser("Jon", office.Id);
            DateTime day = DateTime.Today.AddDays(-3);
            // From 08:00 to 12:30 is 4.5 hours, i.e. 270 minutes, which the summary and the clock
            // search both report.
            var punch = Punch(user.Id, office.Id, day.AddHours(8), day.AddHours(12).AddMinutes(30));

            var sheet = UserPunchInDAO.Get(_orgId, user.Id, PunchInTypes.All, PunchInSourceTypes.All, StatusType.All, day, day.AddDays(1), out Exception err);
            double sum = UserPunchInDAO.GetSummary(_orgId, user.Id, PunchInTypes.All, day, day.AddDays(1), out err);
            var clock = UserDAO.PunchClockSearch(office.Id, _orgId, "", "", "", day, day.AddDays(1), PunchInTypes.All, CompactType.None, out err);

            Assert.Null(err);
            Assert.Equal(new[] { punch.Id }, sheet.Select(p => p.Id));
            Assert.Equal(day.AddHours(12).AddMinutes(30), sheet[0].ClsTime);
            Assert.Equal("Main", sheet[0].OfficeName);
            Assert.Equal(270, sum);
            Assert.Equal(270, clock.Single().TotalMins);
            Assert.Equal("Main", clock[0].DefOffice.Name);
        }

        [Fact]
        public void HiddenPunchesLeaveTheTotalsAndOpenOrSavedAgainOnesAreCounted()
        {
            var main = SaveOffice("Main");
            var branch = SaveOffice("Branch");
            var user = SaveUser("Kim", main.Id);
            // Adds the branch to the user's offices without making it the default, so punches
            // there still count.
            UserDAO.ChangeOfficeAssign(user.Id, branch.Id, true, false, out Exception err);
            DateTime day = DateTime.Today.AddDays(-3);
            Punch(user.Id, main.Id, day.AddHours(8), day.AddHours(9));
            var edited = Punch(user.Id, branch.Id, day.AddHours(10), day.AddHours(11));
            // The main punch from 08:00 to 09:00 gives 60 minutes. The branch punch from 10:00 to
            // 11:00 is later saved to end at 11:30, giving 90. This 13:00–17:00 punch, 240
            // minutes, is hidden below and drops out.
            var hidden = Punch(user.Id, main.Id, day.AddHours(13), day.AddHours(17));
            // Left open with no check-out, this punch adds no minutes but is counted as needing
            // attention.
            UserPunchInDAO.Open(new UserPunchIn { OrgId = _orgId, OffId = main.Id, UserId = user.Id, OpnPunchTyp = PunchInTypes.Checked_In, OpnTime = day.AddHours(18) }, out err);
            edited.Note = "left early";
            edited.ClsTime = day.AddHours(11).AddMinutes(30);
            // Saving the closed punch again with a new end and a note counts it as edited.
            UserPunchInDAO.Save(edited, out err);
            Assert.True(UserPunchInDAO.UpdateStatus(hidden.Id, StatusType.Hidden, out err));

            // The clock search takes the office ids as comma-separated text.
            string offices = main.Id + "," + branch.Id;
            // With the first flag false, the row splits the minutes per office. With it true, the
            // offices are combined into one total, 60 + 90 = 150, with one open and one edited
            // punch.
            var perOffice = UserDAO.PunchClockSearch(offices, _orgId, "", "", "", day, day.AddDays(1), PunchInTypes.All, false, true, CompactType.None, out err).Single();
            var combined = UserDAO.PunchClockSearch(offices, _orgId, "", "", "", day, day.AddDays(1), PunchInTypes.All, true, true, CompactType.None, out err).Single();

            Assert.Null(err);
            Assert.Equal(150, UserPunchInDAO.GetSummary(_orgId, user.Id, PunchInTypes.All, day, day.AddDays(1), out err));
            Assert.Equal(60, perOffice.OfficeTotals[main.Id]);
            Assert.Equal(90, perOffice.OfficeTotals[branch.Id]);
            Assert.Equal((150, 1, 1), (combined.TotalMins, combined.NeedsAttention, combined.BeenEdited));
            Assert.Equal("left early", UserPunchInDAO.GetById(edited.Id, _orgId, out err).Note);
        }

        [Fact]
        public void TodaysLastPunchComesBackAndPayPeriodsFollowOnEachOther()
        {
            // No open time is given, yet the entry reads back as opened today.
            var punch = UserPunchInDAO.Open(new UserPunchIn { OrgId = _orgId, OffId = -1, UserId = 7, OpnPunchTyp = PunchInTypes.Checked_In }, out Exception err);
            Assert.Null(err);

            var last = UserPunchInDAO.UserPunchInGetLast(7, _orgId, out err);
            // Pay periods of 14 days for the year. PeriodNumber starts at 1, so
            // periods[p.PeriodNumber - 2] is the period before p, and each period ends one second
            // before the next one starts.
            var periods = UserPunchInDAO.GetPeriods(_orgId, 2025);

            Assert.Null(err);
            Assert.Equal(punch.Id, last.Id);
            Assert.Equal(DateTime.Today, last.OpnTime.Date);
            Assert.Equal(new DateTime(2024, 12, 30), periods[0].Start);
            Assert.All(periods.Skip(1), p => Assert.Equal(14, (p.Start - periods[p.PeriodNumber - 2].Start).Days));
            Assert.All(periods, p => Assert.Equal(p.Start.AddDays(14).AddSeconds(-1), p.End));
        }

        [Fact]
        public void ActiveRatingsMakeTheAverageAndTheLastComeFirst()
        {
            // A user id of its own, so ratings from other runs don't enter the average.
            int user = Ids.Next(1000, int.MaxValue);
            var first = UserRatingDAO.Save(new UserRating { UserId = user, OfficeId = 3, ClientFullName = "Lea", Rating = 4, Note = "kind", Status = StatusType.Active }, out Exception err);
            var second = UserRatingDAO.Save(new UserRating { UserId = user, OfficeId = 3, ClientFullName = "Max", Rating = 5, Status = StatusType.Active }, out err);
            var third = UserRatingDAO.Save(new UserRating { UserId = user, OfficeId = 3, ClientFullName = "Ned", Rating = 1, Status = StatusType.Active }, out err);
            // The average of 4, 5 and 1 is 10 / 3, reported rounded to two places as 3.33.
            Assert.Equal(3.33, UserRatingDAO.GetRating(user, out err));

            Assert.True(UserRatingDAO.UpdateStatus(third.Id, StatusType.Hidden, out err));

            // Hiding the 1 leaves (4 + 5) / 2 = 4.5.
            Assert.Equal(4.5, UserRatingDAO.GetRating(user, out err));
            // With a count of 1, only the newest active rating of today comes back: the second,
            // since the third is hidden.
            Assert.Equal(new[] { second.Id }, UserRatingDAO.Get(user, 3, StatusType.Active, DateTime.Today, DateTime.Now, 1, out err).Select(r => r.Id));
            Assert.Equal("kind", UserRatingDAO.GetById(first.Id, user, out err).Note);
            // A read under another user id gives null.
            Assert.Null(UserRatingDAO.GetById(first.Id, user + 1, out err));
            Assert.Null(err);
        }

        [Fact]
        public void AnOrganisationIsSavedWithItsOfficeFoundAndGivenAccess()
        {
            var org = new Organization { Name = "Smile " + _tag, Address = "1 Main St", Email = "info@smile.test" };
            org.Offices.Add(new Office { Name = "Downtown" });
            // Saves the organisation together with the office added to its list.
            org = OrganizationDAO.OrganizationSave(org, true, out Exception err);
            // The count before the bar comes back as NumEdulinkLic, here 4.
            Assert.True(OrganizationDAO.SetEduAccess(org.Id, -1, "4|1,0", out err));

            var byId = OrganizationDAO.OrganizationGetById(org.Id, true, out err);
            // The search by name ignores case.
            var found = OrganizationDAO.OrganizationSearch("SMILE " + _tag, false, out err);

            Assert.Null(err);
            Assert.Equal("info@smile.test", byId.Email);
            Assert.Equal(new[] { "Downtown" }, byId.Offices.Select(o => o.Name));
            Assert.Equal(4, byId.NumEdulinkLic);
            Assert.Equal(new[] { org.Id }, found.Select(o => o.Id));
            Assert.Contains(org.Id, OrganizationDAO.GetEnterpriseOrgIds(out err));
            // Copying a saved organisation succeeds, and an unknown id returns false.
            Assert.True(OrganizationDAO.CopyOrgFromCpToIMS(org.Id, out err));
            Assert.False(OrganizationDAO.CopyOrgFromCpToIMS(-5, out err));
            // A new organisation reads back with none of these values set.
            Assert.Equal("", OrganizationDAO.GetInst(org.Id, out err));
            Assert.Equal(ClassBase.NEW_ID, OrganizationDAO.ExclusionOrgGet(org.Id, -1, "", -1, StatusType.All, out err).Id);
            Assert.Equal("", OrganizationDAO.GetKilid(org.Id, KilidTypes.Asymmetric, out err).Cell1);
            Assert.Null(err);
        }

        [Fact]
        public void TheNextFreeTerminalIsTheFirstWithNoOfficeAndStatusNone()
        {
            // Both terminals have status None; the first has an office, so the second is the next
            // free one.
            var busy = TerminalDAO.Save(new Terminal { OrganizationId = _orgId, OfficeId = 4, Status = StatusType.None }, out Exception err);
            var free = TerminalDAO.Save(new Terminal { OrganizationId = _orgId, Status = StatusType.None }, out err);

            Assert.Equal(free.Id, OrganizationDAO.NxtTer(_orgId, out err));
            Assert.Equal(free.Id, TerminalDAO.GetNextAvailable(_orgId, out err).Id);
            Assert.Equal(_orgId, OrganizationDAO.GetIdByTerId(busy.Id, out err));
            // An organisation with no terminals gives 0 from NxtTer and null from
            // GetNextAvailable.
            Assert.Equal(0, OrganizationDAO.NxtTer(_orgId + 1, out err));
            Assert.Null(TerminalDAO.GetNextAvailable(_orgId + 1, out err));
            Assert.Null(err);
        }

        [Fact]
        public void TheLicenceCheckRefusesWithoutAKey()
        {
            // Without a key device, the registration reads as missing information and the check
            // fails with CannotFindDevice; a key request fails the same way.
            var customer = SecurityDAO.GetRegistration(out Exception err, false);
            var kilid = SecurityDAO.KilidKon(customer, false);

            Assert.True(customer.MissingInfo);
            Assert.False(kilid.IsValid);
            Assert.False(kilid.OtherInfo.KilidHast);
            Assert.Equal((int)ErrorCode.CannotFindDevice, kilid.OtherInfo.ErrorCode);
            Assert.Equal("", kilid.Shomareh);
            Assert.False(SecurityDAO.RequestKilid(new EncMessage(), out err, false).KilidHast);
            Assert.Equal(new ushort[5], SecurityDAO.GetCellsABC());
        }

        [Fact]
        public void AnOfficeHasARoomWithAChairAndIsFoundByItsPostalCode()
        {
            // The address is pipe-separated text whose last field is the postal code that GetByZip
            // looks up.
            var office = SaveOffice("Lakeside", "1 Lake Rd||||ON|CA|K1A 0B" + _tag.Substring(0, 1));
            // A room of an x-ray machine type, found later by that type's number.
            var room = OfficeDAO.OfficeObjectSave(new OfficeObject { OfficeId = office.Id, Name = "Operatory 1", Type = XrayMachineType.Pan }, out Exception err);
            // The chair belongs to the room through OfficeRoomId.
            var chair = OfficeDAO.ChairSave(new Chair { OfficeId = office.Id, OfficeRoomId = room.Id, Name = "Chair A" }, out err);

            Assert.Equal(new[] { "Operatory 1" }, OfficeDAO.OfficeObjectsGetByOffId(office.Id, out err).Select(r => r.Name));
            Assert.Equal(new[] { room.Id }, OfficeDAO.OfficeObjectGetByType(office.Id, (int)XrayMachineType.Pan, out err).Select(r => r.Id));
            Assert.Equal(new[] { chair.Id }, OfficeDAO.ChairsGetByRoomId(room.Id, office.Id, out err).Select(c => c.Id));
            Assert.Equal("Chair A", OfficeDAO.ChairGetById(chair.Id, office.Id, out err).Name);
            Assert.Equal("Lakeside", OfficeDAO.GetOfficeNameById(office.Id, out err));
            Assert.Contains(office.Id, OfficeDAO.GetByZip("K1A 0B" + _tag.Substring(0, 1), out err).Select(o => o.Id));

            // Once hidden, the room drops out of the office's list and reads by id as an object
            // with the new-id marker.
            Assert.True(OfficeDAO.OfficeObjectUpdateStatus(room.Id, StatusType.Hidden, out err));
            Assert.Empty(OfficeDAO.OfficeObjectsGetByOffId(office.Id, out err));
            Assert.Equal(ClassBase.NEW_ID, OfficeDAO.OfficeObjectGetById(room.Id, office.Id, out err).Id);
            Assert.Null(err);
        }

        [Fact]
        public void AnOfficesProvidersAreFoundNearItsCoordinates()
        {
            var office = SaveOffice("Harbour");
            var user = SaveUser("Olga", office.Id);
            // Sets the office's coordinates. The near point is 0.01 degrees off in each direction
            // and the far one several degrees away, with 12 as the radius argument in both
            // searches.
            Assert.True(OfficeDAO.OfficeUpdateLatLng(office.Id, new LatLng { Lat = 43.6F, Lng = -79.4F }, out Exception err));

            var near = UserDAO.GetByZip("", new LatLng { Lat = 43.61F, Lng = -79.41F }, 12, out err);
            var far = UserDAO.GetByZip("", new LatLng { Lat = 45.5F, Lng = -73.6F }, 12, out err);

            Assert.Null(err);
            // Other offices may lie near the point too, so this check only looks at users whose
            // default office is this one.
            Assert.Contains(user.Id, near.Where(u => u.DefOffice.Id == office.Id).Select(u => u.Id));
            Assert.DoesNotContain(office.Id, far.Select(u => u.DefOffice.Id));
        }

        [Fact]
        public void AnOfficesSettingsAreKeptAndATrialOfficeMovesToAnotherOrganisation()
        {
            var office = SaveOffice("Trial");
            Assert.True(OfficeDAO.OfficeSetTimeZone(office.Id, "Pacific Standard Time", out Exception err));
            // The social-media text holds the tag as user_id, which FindOfficeByInstagramUserId
            // then matches to this office.
            Assert.True(OfficeDAO.SetSocialMedia(_orgId, office.Id, "{\"user_id\": " + _tag + "}", out err));
            // Setting the coordinates this way clears the office's UpdateLatLng flag.
            Assert.True(OfficeDAO.OfficeUpdateLatLngUnsetFlag(office.Id, new LatLng { Lat = 1, Lng = 2 }, out err));

            Assert.Equal("Pacific Standard Time", OfficeDAO.GetTimeZoneString(_orgId, office.Id, out err));
            Assert.Equal(office.Id, OfficeDAO.FindOfficeByInstagramUserId(_tag, out err));
            Assert.False(OfficeDAO.OfficeGetById(office.Id, _orgId, out err).UpdateLatLng);
            // Moves the trial office to the next organisation id, after which it is missing under
            // the old one and listed under the new. An unknown office id returns false.
            Assert.True(OfficeDAO.TrialOfficeMigration(_orgId + 1, office.Id, out err));
            Assert.False(OfficeDAO.TrialOfficeMigration(_orgId + 1, -5, out err));
            Assert.Equal(ClassBase.NEW_ID, OfficeDAO.OfficeGetById(office.Id, _orgId, out err).Id);
            Assert.Equal(new[] { office.Id }, OfficeDAO.OfficeGetByOrgId(_orgId + 1, out err).Select(o => o.Id));
            Assert.Null(err);
        }

        [Fact]
        public void ATerminalIsRegisteredAndItsSettingsComeBack()
        {
            var office = SaveOffice("Front desk");
            var terminal = TerminalDAO.Save(new Terminal { OrganizationId = _orgId, OfficeId = office.Id, HardwareKeyId = 5, Value = "PC-1" }, out Exception err);
            // The five values land in LastIP and Value2 to Value5, in that order.
            Assert.True(TerminalDAO.UpdateLastLogin(terminal.Id, "10.0.0.7", "en-CA", "lid", "stamps", "v5", out err));
            // Rights are passed as the text TerminalModRight gives from ToString and come back
            // parsed in ModRights. This call and GetByOrgId take err by ref, so its value carries
            // over from the earlier calls.
            Assert.True(TerminalDAO.UpdateModRights(terminal.Id, new TerminalModRight { PunchClock = true }.ToString(), ref err));
            Assert.True(TerminalDAO.UpdateSerialNumber(terminal.Id, "SN42", out err));
            // SetName overwrites Value, so the "PC-1" given at save reads back as "Reception".
            Assert.True(TerminalDAO.SetName(terminal.Id, "Reception", out err));
            Assert.True(TerminalDAO.UpdateOfficeRoom(terminal.Id, 8, out err));
            Assert.True(TerminalDAO.UpdateStatus(terminal.Id, StatusType.Hidden, out err));

            var back = TerminalDAO.GetTerminalById(terminal.Id, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "10.0.0.7", "en-CA", "lid", "stamps", "v5" }, new[] { back.LastIP, back.Value2, back.Value3, back.Value4, back.Value5 });
            Assert.True(back.ModRights.PunchClock);
            Assert.Equal(("Reception", 8, StatusType.Hidden), (back.Value, back.OfficeRoomId, back.Status));
            Assert.Equal("SN42", TerminalDAO.GetSerialById(terminal.Id, out err));
            Assert.False(TerminalDAO.CanTxLog(terminal.Id, out err));
            // The hidden terminal is still listed for its organisation.
            Assert.Equal(new[] { terminal.Id }, TerminalDAO.GetByOrgId(_orgId, ref err).Select(t => t.Id));
            Assert.Contains(terminal.Id, TerminalDAO.GetByHWDId(5, out err).Select(t => t.Id));
            Assert.Equal("Front desk", OfficeDAO.OfficeGetByTerminalId(terminal.Id, out err).Name);
            // The overload with only an address leaves Value2 as the earlier call set it.
            Assert.True(TerminalDAO.UpdateLastLogin(terminal.Id, "10.0.0.8", out err));
            Assert.Equal("en-CA", TerminalDAO.GetTerminalById(terminal.Id, out err).Value2);
            Assert.Null(err);
        }
    }
}
