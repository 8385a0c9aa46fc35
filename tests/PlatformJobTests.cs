/*
 * Drives the platform data-access jobs of a single-network terminal end to end. Each test writes
 * rows or files through a DAO, then reads them back through the same DAO or through TestData.Sql,
 * and asserts on the values and on the shared out Exception. That Exception is overwritten by
 * every call, so each Assert.Null(err) covers only the call just before it. Random organisation
 * and user ids keep each test's rows apart, which is why lists are filtered to the test's own ids
 * before comparing. File tests point FilePaths.AppPath at a folder under the temp directory before
 * touching files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Briefcase.InAppPurchase;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Preferences;
using BLUE.DB.Briefcase;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The platform jobs of a standalone terminal against the SQL Server stand-in: servers,
    /// preferences, favourites, what's-new notices, splash screens, the web activity log, server
    /// time and updates, and in-app purchases. Each test works under ids of its own.
    /// </summary>
    public class PlatformJobTests
    {
        /// <summary>
        /// One Random serves every instance. xUnit builds a new instance for each test, so each
        /// test draws fresh ids.
        /// </summary>
        private static readonly Random Ids = new Random();
        /// <summary>
        /// Next(1000, int.MaxValue) yields 1000 up to int.MaxValue - 1, so the _userId + 1 used
        /// below as a second user cannot overflow.
        /// </summary>
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _userId = Ids.Next(1000, int.MaxValue);

        public PlatformJobTests()
        {
            // NetworkType is static and set before any DAO call, so every test runs under the
            // single-network paths.
            AppSettings.NetworkType = NetworkType.Single;
        }

        [Fact]
        public void ServersAreListedByTypeAndStatusInTheirPrimaryOrder()
        {
            // PrimaryIndex is 2 for data and 1 for media, so the expected listing order (media
            // first) differs from the save order.
            var data = ServerDAO.Save(new Server { Name = "data " + _orgId, ServerType = ServerTypes.Data_Server, IP = "localhost", Port = 8100, PrimaryIndex = 2, Status = StatusType.Active }, out Exception err);
            var media = ServerDAO.Save(new Server { Name = "media " + _orgId, ServerType = ServerTypes.Media, IP = "localhost", Port = 8200, PrimaryIndex = 1, Status = StatusType.Active }, out err);
            // The table may hold other servers, so results are narrowed to these two ids.
            var mine = new[] { data.Id, media.Id };

            // Fetched before media is hidden, so both servers are active here.
            var active = ServerDAO.Get(ServerTypes.All, StatusType.Active, out err).Where(s => mine.Contains(s.Id));
            // Saving the same object again updates its row rather than adding one, as the GetById
            // read below shows.
            media.Status = StatusType.Hidden;
            ServerDAO.Save(media, out err);
            var activeMedia = ServerDAO.Get(ServerTypes.Media, StatusType.Active, out err).Where(s => mine.Contains(s.Id));
            var stored = ServerDAO.GetById(media.Id, out err);

            // Covers only the last call, the GetById.
            Assert.Null(err);
            // Media comes before data because PrimaryIndex 1 sorts before 2.
            Assert.Equal(new[] { media.Id, data.Id }, active.Select(s => s.Id));
            Assert.Empty(activeMedia);
            Assert.Equal(new object[] { "media " + _orgId, ServerTypes.Media, 8200, StatusType.Hidden }, new object[] { stored.Name, stored.ServerType, stored.Port, stored.Status });
        }

        [Fact]
        public void AUsersPreferencesComeBackAsTheirModuleClassUntilDeletedApartFromTheOfficesOfThatModule()
        {
            // Two user-level saves with an office-level save between them. The later user save,
            // Large, is expected to replace Small.
            Assert.True(PreferenceDAO.Save(_userId, new FontPreferences { HistoryNote = FontSize.Small }, out Exception err));
            Assert.Null(err);
            Assert.True(PreferenceDAO.Save(_userId, 5, _orgId, new FontPreferences { HistoryNote = FontSize.Medium }, out err));
            Assert.Null(err);
            Assert.True(PreferenceDAO.Save(_userId, new FontPreferences { HistoryNote = FontSize.Large }, out err));
            Assert.Null(err);

            // The cast holds because the read returns the module's own preference class for the
            // given AppType.
            var font = (FontPreferences)PreferenceDAO.GetPreferencesByUserId(_userId, AppType.PrefsFontPreferences, out err);
            Assert.Null(err);
            Assert.Equal(FontSize.Large, font.HistoryNote);
            Assert.True(PreferenceDAO.Delete(_userId, AppType.PrefsFontPreferences, out err));
            Assert.Null(err);
            // After Delete the user's stored string reads back as empty, not null.
            Assert.Equal("", PreferenceDAO.GetPreferencesStringByUserId(_userId, AppType.PrefsFontPreferences, out err));
            Assert.Null(err);
            // The row saved for office 5 of this organisation survives the user-level delete and
            // still reads Medium.
            var office = (FontPreferences)PreferenceDAO.GetPreferencesByOrgOffId(5, _orgId, AppType.PrefsFontPreferences, out err);
            Assert.Null(err);
            Assert.Equal(FontSize.Medium, office.HistoryNote);

            // A list of keywords keeps its commas, and the fields after it stay in place.
            Assert.True(PreferenceDAO.Save(_userId, new CPTVPreferences { Keywords = "news,sport", Channels = "1,4", Audio = 2 }, out err));
            Assert.Null(err);
            var tv = (CPTVPreferences)PreferenceDAO.GetPreferencesByUserId(_userId, AppType.TVPlayer, out err);
            Assert.Null(err);
            // Audio is boxed as short because a boxed int 2 would not Equal a boxed short 2.
            Assert.Equal(new object[] { "news,sport", "1,4", (short)2 }, new object[] { tv.Keywords, tv.Channels, tv.Audio });
        }

        [Fact]
        public void OrganisationAndOfficePreferencesAreKeptApartAndASecondSaveReplacesTheFirst()
        {
            // Office -1 is the organisation-wide row. A second user saving it next must replace
            // it, which the read at -1 checks.
            PreferenceDAO.PreferencesSave(_userId, AppType.CCAPI, -1, _orgId, "1,2,2013,12,30", out Exception err);
            PreferenceDAO.PreferencesSave(_userId + 1, AppType.CCAPI, -1, _orgId, "2,2,2014,1,6", out err);
            PreferenceDAO.PreferencesSave(_userId, AppType.CCAPI, 5, _orgId, "0,1,2015,3,2", out err);
            // A user-level save of the same module must leave the organisation and office rows
            // alone.
            PreferenceDAO.Save(_userId, AppType.CCAPI, "mine", out err);

            Assert.Null(err);
            Assert.Equal("2,2,2014,1,6", PreferenceDAO.GetPreferencesStringByOrgOffId(-1, _orgId, AppType.CCAPI, out err));
            Assert.Equal("0,1,2015,3,2", PreferenceDAO.GetPreferencesStringByOrgOffId(5, _orgId, AppType.CCAPI, out err));
            // Finding the row by off_id IS NULL shows that office -1 is stored as NULL. Single
            // shows that the two organisation-level saves left one row.
            Assert.Single(TestData.Sql("SELECT 1 FROM preference WHERE org_id = @p0 AND off_id IS NULL", _orgId));
        }

        [Fact]
        public void AFavouriteIsListedWithItsItemAndIsGoneOnceDeleted()
        {
            var note = NoteDAO.Save(new NoteTemplate { CategoryId = 1, OrgId = _orgId, Value = "Floss daily." }, out Exception err);
            FavoriteDAO.Save(_userId, new Favorite(note.Id, ItemType.NoteTemplate) { FavTyp = 2 }, out err);

            // Read before the delete, so the list still holds the favourite.
            var listed = FavoriteDAO.FavoriteGetByUserId(_userId, _orgId, ItemType.NoteTemplate, 1, out err);
            // Delete matches by item id and type only; FavTyp stays at its default here.
            Assert.True(FavoriteDAO.Delete(_userId, new Favorite(note.Id, ItemType.NoteTemplate), out err));

            Assert.Null(err);
            // ItemObj carries the loaded NoteTemplate, so its text can be compared.
            Assert.Equal(new[] { "Floss daily." }, listed.Select(f => ((NoteTemplate)f.ItemObj).Value));
            Assert.Equal(2, listed[0].FavTyp);
            Assert.Null(FavoriteDAO.Get(_userId, note.Id, ItemType.NoteTemplate, _orgId, false, out err));
        }

        [Fact]
        public void SavingAFavouriteAgainChangesItsTypeAndOneWhoseItemIsGoneIsLeftOutOfTheList()
        {
            var note = NoteDAO.Save(new NoteTemplate { CategoryId = 1, OrgId = _orgId, Value = "Rinse." }, out Exception err);
            FavoriteDAO.Save(_userId, new Favorite(note.Id, ItemType.NoteTemplate) { FavTyp = 1 }, out err);
            // Saving the same item again is expected to update it, leaving one listed entry with
            // FavTyp 3.
            FavoriteDAO.Save(_userId, new Favorite(note.Id, ItemType.NoteTemplate) { FavTyp = 3 }, out err);
            // int.MaxValue is an item id no note in this test has, so this favourite points at a
            // missing item.
            FavoriteDAO.Save(_userId, new Favorite(int.MaxValue, ItemType.NoteTemplate) { FavTyp = 1 }, out err);

            var listed = FavoriteDAO.FavoriteGetByUserId(_userId, _orgId, ItemType.NoteTemplate, 1, out err);

            Assert.Null(err);
            // Only the note that exists is listed; the orphan favourite is left out.
            Assert.Equal(new[] { note.Id }, listed.Select(f => f.ItemId));
            Assert.Equal(3, FavoriteDAO.Get(_userId, note.Id, ItemType.NoteTemplate, _orgId, true, out err).FavTyp);
            // A direct Get still finds the orphan favourite with its FavTyp 1.
            Assert.Equal(1, FavoriteDAO.Get(_userId, int.MaxValue, ItemType.NoteTemplate, _orgId, false, out err).FavTyp);
        }

        /// <summary>
        /// Builds a SchedulePro notice for this test's organisation with one image per file name,
        /// indexed by position (0, 1, ...). It saves the notice and returns the stored copy, whose
        /// ids the callers use.
        /// </summary>
        private WhatsNew SaveWhatsNew(string iVersion, DateTime iExpiry, params string[] iImages)
        {
            var notice = new WhatsNew { OrgId = _orgId, Module = AppType.SchedulePro, Version = iVersion, ExpiryDate = iExpiry };
            for (int i = 0; i < iImages.Length; i++)
                notice.Images.Add(new WhatsNewImage { FileName = iImages[i], Index = i });
            notice = WhatsNewDAO.WhatsNewSave(notice, out Exception err);
            Assert.Null(err);
            return notice;
        }

        [Fact]
        public void AWhatsNewNoticeComesBackWithItsImagesUntilTheUserHasSeenThemAll()
        {
            var notice = SaveWhatsNew("7.2", DateTime.Now.AddDays(30), "calendar.png", "week.png");

            var forUser = WhatsNewDAO.WhatsNewGet(_orgId, _userId, AppType.SchedulePro, "7.2", true, StatusType.Active, out Exception err);
            // All stops at the first false, so seen is true only if each image was marked seen.
            bool seen = notice.Images.All(i => WhatsNewDAO.WhatsNewSeen(_userId, i, out err));
            var afterSeen = WhatsNewDAO.WhatsNewGet(_orgId, _userId, AppType.SchedulePro, "7.2", true, StatusType.Active, out err);
            // A second user has seen nothing, so the notice still comes back for them.
            var forAnother = WhatsNewDAO.WhatsNewGet(_orgId, _userId + 1, AppType.SchedulePro, "7.2", false, StatusType.Active, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "calendar.png", "week.png" }, forUser.Single().Images.Select(i => i.FileName));
            Assert.True(seen);
            // Once every image is seen, the same read returns no notice for this user.
            Assert.Empty(afterSeen);
            Assert.Equal(new[] { notice.Id }, forAnother.Select(w => w.Id));
            // Marking an image id no saved image has returns false.
            Assert.False(WhatsNewDAO.WhatsNewSeen(_userId, int.MaxValue, out err));
        }

        [Fact]
        public void WhatsNewFindSearchesByVersionAndExpiryWhileGetSkipsExpiredNotices()
        {
            // One notice valid for ten more days and one that expired yesterday. Both versions
            // begin with "8.".
            var current = SaveWhatsNew("8.1", DateTime.Now.AddDays(10), "a.png");
            var expired = SaveWhatsNew("8.0", DateTime.Now.AddDays(-1), "b.png");
            // Index 5 places c.png after a.png, which has index 0.
            WhatsNewDAO.WhatsNewImageSave(new WhatsNewImage { WhatsNewId = current.Id, FileName = "c.png", Index = 5 }, out Exception err);

            // A window from two days ago to twenty days ahead covers both expiry dates, so both
            // notices are found.
            var found = WhatsNewDAO.WhatsNewFind(_orgId, "8.", AppType.SchedulePro, DateTime.Now.AddDays(-2), DateTime.Now.AddDays(20), StatusType.All, out err);
            // A window starting now excludes the notice that expired yesterday.
            var inRange = WhatsNewDAO.WhatsNewFind(_orgId, "", AppType.SchedulePro, DateTime.Now, DateTime.Now.AddDays(20), StatusType.All, out err);
            // Get skips the expired notice even with StatusType.All.
            var shown = WhatsNewDAO.WhatsNewGet(_orgId, -1, AppType.SchedulePro, "", false, StatusType.All, out err);

            Assert.Null(err);
            // The unexpired notice is listed before the expired one.
            Assert.Equal(new[] { current.Id, expired.Id }, found.Select(w => w.Id));
            // Images come back in index order, 0 then 5, including the one added separately.
            Assert.Equal(new[] { "a.png", "c.png" }, found[0].Images.Select(i => i.FileName));
            Assert.Equal(new[] { current.Id }, inRange.Select(w => w.Id));
            Assert.Equal(new[] { current.Id }, shown.Select(w => w.Id));
        }

        /// <summary>
        /// Saves an active home-screen splash for this organisation, created by user 7, and returns
        /// the stored copy with its Id.
        /// </summary>
        private SplashScreen SaveSplash(int iTerminalId, int iUserId, string iValue)
        {
            var screen = new SplashScreen { OrgId = _orgId, TerId = iTerminalId, UserId = iUserId, SplashScreenType = SplashScreenTypes.Home_Screen, Value = iValue, CreatedByUserId = 7, Status = StatusType.Active };
            screen = SplashScreenDAO.SplashScreenSave(screen, out Exception err);
            Assert.Null(err);
            return screen;
        }

        [Fact]
        public void ASplashScreenIsSavedFoundByIdAndHiddenByItsStatus()
        {
            var screen = SaveSplash(5, -1, "welcome.png");

            var byId = SplashScreenDAO.SplashScreenGetById(screen.Id, _orgId, out Exception err);
            Assert.True(SplashScreenDAO.SplashScreenUpdateStatus(screen.Id, _orgId, 7, StatusType.Hidden, out err));
            // Once the screen is hidden, an active-only read across all types no longer includes
            // it.
            var active = SplashScreenDAO.SplashScreenGet(_orgId, -1, 5, -1, SplashScreenTypes.All, StatusType.Active, false, out err);
            // A read for hidden home screens on terminal 5 finds only this one.
            var hidden = SplashScreenDAO.SplashScreenGet(_orgId, -1, 5, -1, SplashScreenTypes.Home_Screen, StatusType.Hidden, false, out err);

            Assert.Null(err);
            Assert.Equal(new object[] { "welcome.png", 5, 7, SplashScreenTypes.Home_Screen }, new object[] { byId.Value, byId.TerId, byId.CreatedByUserId, byId.SplashScreenType });
            Assert.DoesNotContain(active, s => s.Id == screen.Id);
            Assert.Equal(new[] { screen.Id }, hidden.Select(s => s.Id));
        }

        [Fact]
        public void TheBestSplashScreenIsTheMostSpecificUnexpiredOne()
        {
            // Three levels for one organisation: terminal 0 and no user, terminal 5 and no user,
            // and terminal 5 with this user.
            SaveSplash(0, -1, "org.png");
            SaveSplash(5, -1, "terminal.png");
            var forUser = SaveSplash(5, _userId, "user.png");

            // Single fails the test unless exactly one screen comes back for a terminal and user
            // pair.
            Func<int, int, string> best = (terminal, user) => SplashScreenDAO.SplashScreenGet(_orgId, 3, terminal, user, SplashScreenTypes.Home_Screen, StatusType.Active, true, out Exception err).Single().Value;

            Assert.Equal("user.png", best(5, _userId));
            // Another user on terminal 5 has no screen of their own, so the terminal's screen
            // wins.
            Assert.Equal("terminal.png", best(5, _userId + 1));
            // Terminal 6 has no screen, so this user falls back to the organisation's one despite
            // having a screen on terminal 5.
            Assert.Equal("org.png", best(6, _userId));
            // An expiry one minute in the past drops the user's screen, so terminal 5 serves its
            // own again.
            Assert.True(SplashScreenDAO.SetExpiryDate(forUser.Id, DateTime.Now.AddMinutes(-1), out Exception expiryErr));
            Assert.Equal("terminal.png", best(5, _userId));
        }

        [Fact]
        public void WebActivityIsSavedWithItsSourceAddressAndFields()
        {
            // WebActivitySave returns the new row id, which the query below reads.
            int first = LogDAO.WebActivitySave(3, "127.0.0.1", "GET", "/portal/login", _orgId.ToString(), out Exception err);
            int second = LogDAO.WebActivitySave(3, "127.0.0.1", "POST", "/portal/login", _orgId.ToString(), out err);

            Assert.Null(err);
            // Ids are positive and rise with each save.
            Assert.True(second > first && first > 0);
            // The method and path land in field_1 and field_2.
            Assert.Equal(new object[] { 3, "127.0.0.1", "GET", "/portal/login" }, TestData.Sql("SELECT src_id, ip, field_1, field_2 FROM webactivity WHERE id = @p0", first).Single());
        }

        [Fact]
        public void AStandaloneTerminalTakesTheServerTimeFromItsOwnClockAndAsksNoVersion()
        {
            // Taken before the reads, so both times must fall between it and the later
            // DateTime.Now.
            DateTime before = DateTime.Now;

            DateTime server = GenericDAO.ServerTimeAsDateTime(out Exception err);
            DateTime asClient = GenericDAO.ServerTimeAsClientDateTime(out err);

            Assert.Null(err);
            Assert.InRange(server, before, DateTime.Now);
            Assert.InRange(asClient, before, DateTime.Now);
            // On a single network the ping succeeds and no server version is returned.
            Assert.True(GenericDAO.CanPingServer());
            Assert.Null(GenericDAO.ServerVersionGet(out err));
        }

        [Fact]
        public void AnUpdateFileOfANewMajorVersionForcesTheUpdateButNotOnWindowsXPAndWithoutOneNoneIsNeeded()
        {
            FilePaths.AppPath = Path.Combine(Path.GetTempPath(), "TelnoNorTests");
            string dir = FileDAO.GetResourceDir(ResourceType.Upgrade, _orgId, 2);
            Exception err = null;
            // Every call overwrites err, and every call checks against current version 1.2.3.4.
            Func<int, UpdateInfo> check = iTerminalId => GenericDAO.RequiresUpdate(new UpdateInfo { OrgId = _orgId, OffId = 2, TermId = iTerminalId, NetType = NetworkType.Single, CurrentVersion = new AppVersion("1.2.3.4") }, out err);
            // With no update file yet, no update is needed, and NewVersion repeats the current
            // version.
            var none = check(-1);
            // The file name takes the integer value of NetworkType.Single. The first line carries
            // the offered version, and the second names the setup file created next.
            File.WriteAllLines(dir + "UpdateInfo_" + (int)NetworkType.Single + ".xml", new[] { "1.3.5.0", "setup.exe", "0" });
            // An empty setup.exe is enough for UpdateFileAvailable to report true.
            File.WriteAllText(dir + "setup.exe", "");
            var xp = TestData.SaveTerminal(_orgId, 2);
            // Records the terminal's last login as Windows XP, which the onXp check reads back.
            TerminalDAO.UpdateLastLogin(xp.Id, "127.0.0.1", "en-CA", "", "Windows XP", "", out err);

            var major = check(-1);
            // The same file offered to the Windows XP terminal yields neither flag.
            var onXp = check(xp.Id);

            Assert.Null(err);
            Assert.False(none.NeedsUpdate);
            Assert.Equal("1.2.3.4", none.NewVersion.Version);
            Assert.Equal(new object[] { true, true, "1.3.5.0", true }, new object[] { major.NeedsUpdate, major.Inforced, major.NewVersion.Version, major.UpdateFileAvailable });
            Assert.Equal((false, false), (onXp.NeedsUpdate, onXp.Inforced));
        }

        [Fact]
        public void ALogFileIsKeptUnderTheDaysFolderAndABlankOneIsNot()
        {
            FilePaths.AppPath = Path.Combine(Path.GetTempPath(), "TelnoNorTests");
            // Built from the arguments passed below: organisation, 2, 5 and then 1.
            string name = "XLog_1_" + _orgId + "_2_5_Log_*.xml";
            // Logs go in a per-day folder named by month, day and two-digit year.
            string day = FilePaths.LogDir + DateTime.Now.ToString("MM-dd-yy") + "\\";

            // Whitespace-only content returns false and writes no file.
            Assert.False(GenericDAO.SendLogFile(_orgId, 2, 5, 1, " ", out Exception err));
            Assert.False(Directory.Exists(day) && Directory.GetFiles(day, name).Any());
            Assert.True(GenericDAO.SendLogFile(_orgId, 2, 5, 1, "<log>disk full</log>", out err));

            Assert.Null(err);
            // Single also fails the test if the earlier blank call had left a file.
            Assert.Equal("<log>disk full</log>", File.ReadAllText(Directory.GetFiles(day, name).Single()));
        }

        [Fact]
        public void APurchaseIsRecordedInTheHistoryAndTurnsTheModuleOnForTheOrganisationsTerminals()
        {
            // The user's email is the test mailbox, where the purchase mail is later looked for.
            int user = TestData.SaveUser(_orgId, "Ada", "Byron", 2, u => u.Email = TestData.Mailbox).Id;
            int terminal = TestData.SaveTerminal(_orgId, 2).Id;
            // Before any purchase, the status holds one '0' per InAppDecisionPoints value, so n
            // values give n zeros.
            string unpaid = InAppPurchaseDAO.GetOrgStatus(_orgId, terminal, out Exception err);
            Assert.Null(err);
            Assert.Equal(new string('0', Enum.GetValues(typeof(InAppDecisionPoints)).Length), unpaid);
            InAppPurchaseDAO.InAppPurchaseHistoryItemSave(new InAppPurchaseHistoryItem { OrgId = _orgId, OffId = 2, TerId = terminal, UserId = user, ActionType = InAppPurchaseActionTypes.Open_InAppPurchase }, out err);
            Assert.Null(err);

            // The note text carries the organisation id, so the history row and the mail for this
            // test can be found by it.
            bool submitted = InAppPurchaseDAO.SubmitPurchase(new List<ProductSelection> { new ProductSelection(PurchaseSelection.FormPro, PurchaseType.Purchase, "form", "Forms", 0) }, "invoice me " + _orgId, user, _orgId, 2, terminal, out err);
            Assert.Null(err);
            Assert.True(submitted);
            string status = InAppPurchaseDAO.GetOrgStatus(_orgId, terminal, out err);
            Assert.Null(err);
            // Each character of the status string sits at the integer value of its
            // InAppDecisionPoints member.
            Assert.Equal(('1', '0'), (status[(int)InAppDecisionPoints.Has_FormPro], status[(int)InAppDecisionPoints.Has_NotePro]));
            var history = TestData.Sql("SELECT action, selection FROM inapppurchasehistory WHERE org_id = @p0 ORDER BY id", _orgId);

            // The submit is recorded after the open, with action UserExitSelection_Click.
            Assert.Equal(new[] { (int)InAppPurchaseActionTypes.Open_InAppPurchase, (int)InAppPurchaseActionTypes.UserExitSelection_Click }, history.Select(h => (int)h[0]));
            // The note is stored wrapped in a c element within the selection column.
            Assert.Contains("<c>invoice me " + _orgId + "</c>", (string)history[1][1]);
            // The mail is found by searching message bodies for the note text.
            var mail = TestData.Arrived("BODY \"invoice me " + _orgId + "\"");
            Assert.Equal("TelnoNor Purchase", mail.Subject);
            Assert.Contains("Forms", mail.Body);

            foreach (var bought in new[] { PurchaseSelection.Suite, PurchaseSelection.Chairside, PurchaseSelection.MessagePro })
            {
                submitted = InAppPurchaseDAO.SubmitPurchase(new List<ProductSelection> { new ProductSelection(bought, PurchaseType.Purchase, "", bought.ToString(), 0) }, bought + " " + _orgId, user, _orgId, 2, terminal, out err);
                Assert.Null(err);
                Assert.True(submitted);
            }
            status = InAppPurchaseDAO.GetOrgStatus(_orgId, terminal, out err);
            Assert.Null(err);
            // Buying Suite also sets Has_DocumentPro, along with the flags for the other
            // purchases.
            Assert.Equal("1111", new string(new[] { InAppDecisionPoints.Has_Suite, InAppDecisionPoints.Has_DocumentPro, InAppDecisionPoints.Has_Chairside, InAppDecisionPoints.Has_MessagePro }.Select(d => status[(int)d]).ToArray()));
            var rights = TerminalDAO.GetTerminalById(terminal, out err).ModRights;
            Assert.Null(err);
            // Besides the Basic and messaging editions, the terminal also has FormPRO, ImagePRO
            // and NotePRO on.
            Assert.Equal(new object[] { ModuleEdition.Basic, ModuleEdition.Basic, MessagingModuleEdition.Patient | MessagingModuleEdition.Staff, true, true, true }, new object[] { rights.DocumentPRO, rights.Chairside, rights.MessagePRO, rights.FormPRO, rights.ImagePRO, rights.NotePRO });
        }

        [Fact]
        public void TheOrganisationsStatusFollowsTheModulesOnItsTerminals()
        {
            int first = TestData.SaveTerminal(_orgId, 2).Id;
            // Two terminals of the same organisation and office, each given a different module.
            int second = TestData.SaveTerminal(_orgId, 2).Id;
            Exception err = null;
            // ToString serialises the rights, and err is passed by ref.
            TerminalDAO.UpdateModRights(first, new TerminalModRight { NotePRO = true }.ToString(), ref err);
            TerminalDAO.UpdateModRights(second, new TerminalModRight { FormPRO = true }.ToString(), ref err);

            string status = InAppPurchaseDAO.GetOrgStatus(_orgId, first, out err);

            Assert.Null(err);
            // NotePro and FormPro count for the organisation although they sit on different
            // terminals. ChartPro is off, and Term_Has_FormPro is 0 because the first terminal
            // lacks FormPro.
            Assert.Equal("1010", new string(new[] { InAppDecisionPoints.Has_NotePro, InAppDecisionPoints.Has_ChartPro, InAppDecisionPoints.Has_FormPro, InAppDecisionPoints.Term_Has_FormPro }.Select(d => status[(int)d]).ToArray()));
        }

        [Fact]
        public void APurchaseMailThatCannotBeSentIsWrittenToTheLog()
        {
            FilePaths.AppPath = Path.Combine(Path.GetTempPath(), "TelnoNorTests");
            // With log transmission off, the error is expected to be written to a local file.
            AppSettings.Terminal.CanTxLog = false;
            // Existing log files are noted, so only files written by this call are checked.
            var before = new HashSet<string>(Directory.GetFiles(FilePaths.LogDir, "log_*.xml"));

            InAppPurchaseDAO.Send("Order " + _orgId, "Clinic", "", new List<string> { "ada@clinic.example" }, "Purchase", "iap@clinic.example", "");

            // Keeps only log files that did not exist before the send.
            var written = Directory.GetFiles(FilePaths.LogDir, "log_*.xml").Where(f => !before.Contains(f)).Select(File.ReadAllText);
            Assert.Contains(written, t => t.Contains("Error sending email.  System.Net.Mail.SmtpFailedRecipientsException"));
        }
    }
}
