/*
 * Runs the note template, country, log and media queue data access calls against a live database,
 * saving rows and reading them back through the list and lookup calls. Every DAO call reports
 * failure through an out Exception instead of throwing, and each test asserts that it is null
 * after the steps it cares about. A test that lists by category or terminal draws a random id for
 * that as well, so the listing holds only its own rows. The constructor sets the network type
 * before any DAO is used.
 */
using System;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The DAOs of a standalone terminal against the SQL Server stand-in; needs the database that
    /// stubs/SqlServer/setup creates. Each test works under ids of its own, so runs can repeat.
    /// </summary>
    public class DatabaseJobTests
    {
        /// <summary>
        /// One generator serves the whole class. xUnit creates a new instance for each test, so
        /// each test draws its own _orgId, between 1000 and int.MaxValue minus one.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);

        public DatabaseJobTests()
        {
            // Set in the constructor so the value is in place before each test's first DAO call.
            AppSettings.NetworkType = NetworkType.Single;
        }

        /// <summary>
        /// Saves a doctor's template for user 7 under this test's organisation, stops the test at
        /// once on an error, and returns the saved note with its id.
        /// </summary>
        private NoteTemplate SaveNote(int iCategoryId, string iValue)
        {
            var note = NoteDAO.Save(new NoteTemplate { CategoryId = iCategoryId, OrgId = _orgId, UserId = 7, UserType = UserTypes.Doctor, Value = iValue }, out Exception err);
            Assert.Null(err);
            return note;
        }

        [Fact]
        public void NoteTemplatesAreListedByCategoryAndByUserAndFilteredByStatus()
        {
            int category = Ids.Next(1000, int.MaxValue);
            var first = SaveNote(category, "Sutures removed.");
            var second = SaveNote(category, "Review in two weeks.");
            // Hiding the second note must remove it from user 7's Active list, but not from the
            // category list, which asks for StatusType.All.
            Assert.True(NoteDAO.UpdateStatus(_orgId, second.Id, StatusType.Hidden, out Exception err));

            // Both notes are expected back in the order they were saved, the hidden one included.
            var inCategory = NoteDAO.Get(category, _orgId, UserTypes.All, -1, StatusType.All, true, out err);
            var activeOfUser = NoteDAO.GetByUser(_orgId, 7, StatusType.Active, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "Sutures removed.", "Review in two weeks." }, inCategory.Select(n => n.Value));
            Assert.Equal(new[] { first.Id }, activeOfUser.Select(n => n.Id));
            Assert.Equal(UserTypes.Doctor, activeOfUser[0].UserType);
        }

        [Fact]
        public void SavingATemplateAgainSendsItsIdInAndUpdatesThatRow()
        {
            // Category 1 may be shared with other runs, which does no harm here because the test
            // reads the note back only by id.
            var note = SaveNote(1, "Draft");
            int id = note.Id;
            note.Value = "Final";

            // The note still carries the id from the first save, so this second Save is expected
            // to update that row: the id stays the same and the stored value becomes Final.
            NoteDAO.Save(note, out Exception err);

            Assert.Null(err);
            Assert.Equal(id, note.Id);
            Assert.Equal("Final", NoteDAO.GetById(id, _orgId, out err).Value);
        }

        [Fact]
        public void CountriesComeBackWithTheProvincesSavedUnderThem()
        {
            // The name and code include _orgId, so this country can be picked out of the full list
            // and found by the name search.
            string name = "Country " + _orgId;
            var country = new Country { Name = name, Code = "C" + _orgId };
            country.Provinces.Add(new Province { Name = "North", Code = "N" });

            CountryDAO.CountrySave(country, out Exception err);
            Assert.Null(err);
            var saved = CountryDAO.CountryGet(true, out err).Single(c => c.Name == name);
            // The search term is the end of the name in other letter case: for an _orgId of 1234
            // the country is Country 1234 and the term is TRY 1234. The name lookup is therefore
            // expected to match a substring and to ignore case.
            var byName = CountryDAO.CountryGetByName("TRY " + _orgId, false, out err);

            Assert.Null(err);
            Assert.Equal(country.Id, saved.Id);
            Assert.Equal(new[] { "North" }, saved.Provinces.Select(p => p.Name));
            // The saved province is expected to carry the id that the same save gave its country.
            Assert.Equal(country.Id, saved.Provinces[0].CountryId);
            Assert.Equal(new[] { name }, byName.Select(c => c.Name));

            // The first province of this second country has no name. The save reports an error,
            // yet the country and its named province are still expected to be stored, so provinces
            // are written one at a time and not all or nothing.
            var partly = new Country { Name = name + " b", Code = "D" + _orgId };
            partly.Provinces.Add(new Province { Name = null, Code = "X" });
            partly.Provinces.Add(new Province { Name = "South", Code = "S" });
            CountryDAO.CountrySave(partly, out err);
            Assert.NotNull(err);
            Assert.Equal(new[] { "South" }, CountryDAO.CountryGetById(partly.Id, out err).Provinces.Select(p => p.Name));
            Assert.Null(err);
        }

        [Fact]
        public void LogEntriesAreSavedListedByDateAndChangeStatus()
        {
            // The info text includes _orgId, so the text filter of LogsGet matches only this
            // test's entry.
            string info = "backup finished " + _orgId;
            var log = LogDAO.LogSave(new Log { OrgId = _orgId, LogType = LogTypes.Information, Status = StatusType.Active, AdditionalInfo = info, Data = "42 files" }, out Exception err);
            Assert.Null(err);

            // The window runs from one day before now to one day after and contains the save time.
            // The window at the end of the test starts tomorrow and is expected to be empty.
            var listed = LogDAO.LogsGet(-1, _orgId, -1, -1, -1, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), info, "", StatusType.All, LogTypes.All, out err);
            bool changed = LogDAO.LogUpdateStatus(log.Id, StatusType.Hidden, out err);
            // Filtering on Hidden and Information, with no text filter, must return only the entry
            // whose status was just changed.
            var hidden = LogDAO.LogsGet(-1, _orgId, -1, -1, -1, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), "", "", StatusType.Hidden, LogTypes.Information, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "42 files" }, listed.Select(l => l.Data));
            Assert.True(changed);
            Assert.Equal(new[] { log.Id }, hidden.Select(l => l.Id));
            Assert.Empty(LogDAO.LogsGet(-1, _orgId, -1, -1, -1, DateTime.Now.AddDays(1), DateTime.Now.AddDays(2), "", "", StatusType.All, LogTypes.All, out err));
        }

        [Fact]
        public void DeletingALogEntryRemovesItAndASecondChangeFindsNothing()
        {
            var log = LogDAO.LogSave(new Log { OrgId = _orgId, LogType = LogTypes.Error, AdditionalInfo = "disk full" }, out Exception err);

            Assert.True(LogDAO.LogUpdateStatus(log.Id, StatusType.Deleted, out err));
            // Once an entry is Deleted, a further status change returns false without setting err.
            // LogGetById then returns an object whose Id is ClassBase.NEW_ID, not null.
            Assert.False(LogDAO.LogUpdateStatus(log.Id, StatusType.Active, out err));
            Assert.Null(err);
            Assert.Equal(ClassBase.NEW_ID, LogDAO.LogGetById(log.Id, out err).Id);
        }

        [Fact]
        public void ATerminalsMediaQueueIsListedUpToTheNumberAsked()
        {
            // A fresh terminal id keeps other runs' entries out of this queue, so the first two
            // rows returned are the first two saved.
            int terminal = Ids.Next(1000, int.MaxValue);
            var saved = Enumerable.Range(1, 3)
                .Select(i => QueueDAO.MediaQueueSave(new MediaQueue { Filename = "scan" + i + ".jpg", OrgId = _orgId, TerminalId = terminal }, out Exception err))
                .ToList();

            // Asking for 2 of the 3 saved entries is expected to return the first two, in the
            // order they were saved.
            var firstTwo = QueueDAO.GetByTerId(terminal, StatusType.Active, -1, 2, out Exception listErr);

            Assert.Null(listErr);
            Assert.Equal(saved.Take(2).Select(q => q.Id), firstTwo.Select(q => q.Id));
        }
    }
}
