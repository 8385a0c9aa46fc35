/*
 * Runs chairside-education calls against a live database. They cover presentations with scenes and
 * media items, categories, series, waiting-room TV lists, fun facts, search, second-language text
 * and a movie licence lookup. SavePresentation and Scene build the content each test saves.
 * Organisation 0 holds the central library, which every organisation can read; any other
 * organisation id keeps a presentation to that organisation. The 1 or 2 passed to most calls
 * selects the language, as the second-language test shows.
 */
using System;
using System.Drawing;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Generic;
using BLUE.DB.ChairSide;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Chairside education on a standalone terminal against the SQL Server stand-in;
    /// each test works under an organisation, a user and a category tree of its own.
    /// </summary>
    public class ChairsideJobTests
    {
        /// <summary>
        /// Shared by all instances. Each test instance draws its own organisation, user and
        /// root-category ids from it.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _userId = Ids.Next(1000, int.MaxValue);
        /// <summary>
        /// Categories are inserted under this random parent, so browsing by it lists only the
        /// test's own categories.
        /// </summary>
        private readonly int _rootId = Ids.Next(100000, int.MaxValue);

        public ChairsideJobTests()
        {
            // This is set on the type, so it stays in force across tests. It is assigned before
            // any call below.
            AppSettings.NetworkType = NetworkType.Single;
        }

        /// <summary>
        /// Saves a Slides presentation for office 3 whose description is the title plus "
        /// explained". Any save error fails the test. The returned object is what callers then use,
        /// including the ids of its scenes and media items.
        /// </summary>
        private PPresentation SavePresentation(string iTitle, int iOrgId, string iIndex = "", int iCategoryId = 1, bool iDeletable = true, params PScene[] iScenes)
        {
            var p = new PPresentation { categoryId = iCategoryId, title = iTitle, description = iTitle + " explained", index = iIndex, type = PresentationType.Slides, isDeletable = iDeletable, officeId = 3 };
            p.scenes.AddRange(iScenes);
            p = PPresentationDAO.PresentationSave(p, iOrgId, true, true, 1, out Exception err);
            Assert.Null(err);
            return p;
        }

        /// <summary>
        /// Builds an unsaved scene with a 5-second wait and one text media item per text. The first
        /// four numbers of the attribute string come back as the item's Bounds, 10,20,300,40.
        /// </summary>
        private static PScene Scene(string iTitle, params string[] iTexts)
        {
            var scene = new PScene { title = iTitle, secWait = 5 };
            scene.MediaItems.AddRange(iTexts.Select(t => new MediaItem(0, MediaItemType.Text, "10,20,300,40,1,-16777216,10,0,0,1,0", t)));
            return scene;
        }

        [Fact]
        public void APresentationAuthoredWithTwoScenesAndAMediaItemComesBackWhole()
        {
            // The category hangs under this test's own root, so it cannot collide with categories
            // from other runs.
            var category = PCategoryDAO.Insert(new PCategory { ParentId = _rootId, Title = "Implants", index = "imp" }, 1, out Exception err);
            Assert.Null(err);
            var p = SavePresentation("Implant basics", _orgId, "IB", category.Id, true, Scene("Intro", "A post replaces the root."), Scene("Healing"));
            int item = p.scenes[0].MediaItems[0].Id;
            // Rewrites the first scene's text in language 1 after the save. The reload below must
            // show the new text.
            Assert.True(MediaItemDAO.UpdateText(item, 1, "A titanium post replaces the root.", out err));
            Assert.Null(err);

            var back = PPresentationDAO.GetByPresId(p.Id, _orgId, 1, true, true, out err);

            Assert.Null(err);
            Assert.Equal(new object[] { "Implant basics", "Implant basics explained", "IB", category.Id, PresentationType.Slides, 3 },
                new object[] { back.title, back.description, back.index, back.categoryId, back.type, back.officeId });
            // Each scene's id, number and title must come back in the order the scenes were saved.
            Assert.Equal(p.scenes.Select(s => s.Id + ":" + s.sceneNum + ":" + s.title), back.scenes.Select(s => s.Id + ":" + s.sceneNum + ":" + s.title));
            Assert.Equal("Healing", PSceneDAO.GetById(p.scenes[1].Id, 1, false, out err).title);
            Assert.Null(err);
            // The first scene carries one media item and the second carries none.
            Assert.Equal(new[] { 1, 0 }, back.scenes.Select(s => s.MediaItems.Count));
            Assert.Equal("A titanium post replaces the root.", back.scenes[0].MediaItems[0].value);
            Assert.Equal(new Rectangle(10, 20, 300, 40), back.scenes[0].MediaItems[0].Bounds);
            Assert.Equal("Implants", PCategoryDAO.GetById(category.Id, 1, out err).Title);
        }

        [Fact]
        public void APresentationIsBrowsedByItsCategoryPlayedAndListedOnceAsLastViewed()
        {
            var category = PCategoryDAO.Insert(new PCategory { ParentId = _rootId, Title = "Hygiene" }, 1, out Exception err);
            var p = SavePresentation("Brushing", _orgId, "BR", category.Id, true, Scene("Circles", "Small circles."));
            var other = SavePresentation("Flossing", _orgId, "FL", category.Id);

            var browsed = PCategoryDAO.GetPCategoryByParentId(_rootId, 1, _orgId, true, true, true, out err);
            // The same presentation is played twice. The last-viewed list must still hold it only
            // once, with its title in value and its index in value2.
            var played = PPresentationDAO.GetByPresIdForView(_orgId, 3, p.Id, 1, _userId, 12, 0, PurposeOfView.View, out err);
            PPresentationDAO.GetByPresIdForView(_orgId, 3, p.Id, 1, _userId, 12, 0, PurposeOfView.View, out err);
            var lastViewed = PPresentationDAO.LastViewedPresentations(_userId, _orgId, 5, 1, out err);
            // This view passes false as the last argument, and the list is afterwards still
            // expected to hold a single entry.
            PPresentationDAO.GetByPresIdForView(_orgId, 3, other.Id, 1, _userId, 12, 0, PurposeOfView.View, out err, false);

            Assert.Null(err);
            // Browsing from the test's root yields its single subcategory, which holds both
            // presentations.
            Assert.Equal(new[] { "Hygiene" }, browsed.subCats.Select(c => c.Title));
            Assert.Equal(new[] { "Brushing", "Flossing" }, browsed.subCats[0].presentations.Select(x => x.title));
            Assert.Equal("Small circles.", played.scenes.Single().MediaItems.Single().value);
            Assert.Equal(new[] { p.Id + ":Brushing:BR" }, lastViewed.Select(l => l.presentationId + ":" + l.value + ":" + l.value2));
            Assert.Single(PPresentationDAO.LastViewedPresentations(_userId, _orgId, 5, 1, out err));
        }

        [Fact]
        public void ASeriesOfTwoPresentationsPlaysOnTheWaitingRoomTvInOrder()
        {
            var first = SavePresentation("Flossing", _orgId);
            var second = SavePresentation("Brushing", _orgId);
            // Saved under organisation 0 with index FFK, this presentation is expected among the
            // kids' fun facts the TV shows.
            var funFact = SavePresentation("Sharks grow new teeth", 0, "FFK");
            var series = new PSeries { title = "Hygiene", visibleToAll = true };
            series.presentations.AddRange(new[] { first, second });

            series = PSeriesDAO.Save(series, _orgId, 1, _userId, out Exception err);
            var saved = PSeriesDAO.Get(series.Id, _orgId, 1, out err);
            var listed = PSeriesDAO.GetPresentations(new PSeries { Id = series.Id }, _orgId, 1, false, out err);
            // The series id is passed as text. The TV order follows the order the presentations
            // were added, Flossing before Brushing, not their titles.
            var tv = PPresentationDAO.GetPresentationsForSPTV(series.Id.ToString(), _orgId, 1, true, out err);

            Assert.Null(err);
            // The saved series is expected to be Active, owned by the saving user, in category
            // 2000 and visible to all.
            Assert.Equal(new object[] { "Hygiene", StatusType.Active, _userId, 2000, true }, new object[] { saved.title, saved.Status, saved.UserId, saved.categoryId, saved.visibleToAll });
            Assert.Equal(new[] { "Flossing", "Brushing" }, listed.presentations.Select(x => x.title));
            Assert.Equal(new[] { first.Id, second.Id }, tv.Select(x => x.Id));
            Assert.Contains(funFact.Id, PPresentationDAO.GetKidsFunFactForSPTV(_orgId, 1, false, out err).Select(x => x.Id));
        }

        [Fact]
        public void FunFactsComeFromTheCentralLibraryOrFromTheOfficeItself()
        {
            // Both presentations carry index FF_nt. Only the central one is expected among the
            // all-ages fun facts.
            var allAges = SavePresentation("Enamel is the hardest tissue", 0, "FF_nt");
            var ours = SavePresentation("Our office opened in 1990", _orgId, "FF_nt");

            var central = PPresentationDAO.GetAllAgesFunFactForSPTV(_orgId, 1, false, out Exception err).Select(x => x.Id).ToList();
            // The office's own fun fact is expected in the custom list for office 3, the office
            // SavePresentation uses. Office 4 is expected to have none.
            var custom = PPresentationDAO.GetCustomFunFactForSPTV(_orgId, 3, 1, false, out err);

            Assert.Null(err);
            Assert.Contains(allAges.Id, central);
            Assert.DoesNotContain(ours.Id, central);
            Assert.Equal(new[] { "Our office opened in 1990" }, custom.Select(x => x.title));
            Assert.Empty(PPresentationDAO.GetCustomFunFactForSPTV(_orgId, 4, 1, false, out err));
        }

        [Fact]
        public void AHiddenPresentationLeavesItsCategoryAndTheCentralLibraryCannotBeHidden()
        {
            var category = PCategoryDAO.Insert(new PCategory { ParentId = _rootId, Title = "Crowns" }, 1, out Exception err);
            var p = SavePresentation("Crown prep", _orgId, "", category.Id);
            var central = SavePresentation("Crown types", 0, "", category.Id);

            // Hiding the organisation's own presentation succeeds, but hiding the central-library
            // one returns false.
            Assert.True(PPresentationDAO.UpdateStatus(p.Id, StatusType.Hidden, out err));
            Assert.False(PPresentationDAO.UpdateStatus(central.Id, StatusType.Hidden, out err));

            Assert.Null(err);
            // After hiding, the category shows only the central presentation, the hidden listing
            // shows only the organisation's own, and CustomPresentations is expected empty.
            Assert.Equal(new[] { central.Id }, PPresentationDAO.GetByCatId(category.Id, _orgId, 1, false, false, out err).Select(x => x.Id));
            Assert.Equal(new[] { p.Id }, PPresentationDAO.GetAllPresentation(StatusType.Hidden, _orgId, 1, false, false, out err).Select(x => x.Id));
            Assert.Empty(PPresentationDAO.CustomPresentations(_orgId, 1, out err));
        }

        [Fact]
        public void AnOrganisationsOwnPresentationsStayWithItWhileTheCentralLibraryIsShared()
        {
            var own = SavePresentation("Night guards", _orgId, "NG");
            var central = SavePresentation("Night guards in general", 0, "NG");
            // A neighbouring id serves as a second organisation. The own presentation is invisible
            // to it and comes back as NEW_ID, while the central one is found.
            int otherOrg = _orgId - 1;

            Assert.Equal(ClassBase.NEW_ID, PPresentationDAO.GetByPresId(own.Id, otherOrg, 1, false, false, out Exception err).Id);
            Assert.Equal(central.Id, PPresentationDAO.GetByPresId(central.Id, otherOrg, 1, false, false, out err).Id);
            // Presentations that belong to an organisation are expected to get ids of 5000 or
            // higher.
            Assert.True(own.Id >= 5000);
            Assert.Equal(new[] { own.Id }, PPresentationDAO.CustomPresentations(_orgId, 1, out err).Select(r => r.presentationId));
            Assert.Empty(PPresentationDAO.CustomPresentations(otherOrg, 1, out err));
            Assert.Null(err);
        }

        [Fact]
        public void SearchFindsPresentationsScenesAndMediaItemsWhateverTheCase()
        {
            string word = "Zirconia" + _orgId;
            // The word appears in the title, in the first scene's title and in a media item of the
            // second scene. A same-word presentation under another organisation is expected not to
            // be found.
            var p = SavePresentation(word + " crowns", _orgId, "ZC", 1, true, Scene("Why " + word), Scene("Cost", "Is " + word + " strong?"));
            SavePresentation(word + " elsewhere", _orgId - 1);

            var found = PPresentationDAO.SearchAll(_orgId, 1, word.ToLowerInvariant(), out Exception err);

            Assert.Null(err);
            // The search text is lower case, yet each hit is found. Presentation and first-scene
            // hits report scene 0, and the media-item hit reports scene 1.
            Assert.Equal(new[] { "Presentation:0", "Scene:0", "MediaItem:1" }, found.Select(r => r.itemType + ":" + r.sceneNum));
            Assert.All(found, r => Assert.Equal(p.Id, r.presentationId));
        }

        [Fact]
        public void TextSavedInASecondLanguageShowsThereAloneAndGoesWithoutTouchingTheFirst()
        {
            var p = SavePresentation("Fillings", _orgId, "", 1, true, Scene("Composite", "Tooth coloured."));
            var item = p.scenes[0].MediaItems[0];
            item.value = "Couleur de la dent.";

            // Saving in language 2 keeps the language-1 text, so value_e holds the first text and
            // value_n the second.
            MediaItemDAO.Update(item, 2, out Exception err);
            var bilingual = MediaItemDAO.GetByPresId(p.Id, 2, out err).Single();
            // Deleting in language 2 removes only that text: a language-2 read then gives NEW_ID,
            // while language 1 still returns the original text.
            Assert.True(MediaItemDAO.Delete(item.Id, 2, false, out err));

            Assert.Null(err);
            Assert.Equal("Tooth coloured./Couleur de la dent.", bilingual.value_e + "/" + bilingual.value_n);
            Assert.Equal(ClassBase.NEW_ID, MediaItemDAO.GetById(item.Id, 2, out err).Id);
            Assert.Equal("Tooth coloured.", MediaItemDAO.GetById(item.Id, 1, out err).value);
        }

        [Fact]
        public void DeletingAPresentationTakesItsScenesButSparesOneMarkedNotDeletable()
        {
            var p = SavePresentation("Extractions", _orgId, "", 1, true, Scene("After care", "No straws."));
            var kept = SavePresentation("Extractions, central", _orgId, "", 1, false);
            int scene = p.scenes[0].Id;

            // Both deletes return true, but only the deletable presentation goes. Its scene and
            // media item go with it, and the one saved as not deletable is still found.
            Assert.True(PPresentationDAO.Delete(p.Id, 1, true, out Exception err));
            Assert.True(PPresentationDAO.Delete(kept.Id, 1, true, out err));

            Assert.Null(err);
            Assert.Equal(ClassBase.NEW_ID, PPresentationDAO.GetByPresId(p.Id, _orgId, 1, false, false, out err).Id);
            Assert.Equal(ClassBase.NEW_ID, PSceneDAO.GetById(scene, 1, false, out err).Id);
            Assert.Equal(ClassBase.NEW_ID, MediaItemDAO.GetById(p.scenes[0].MediaItems[0].Id, 1, out err).Id);
            Assert.Equal(kept.Id, PPresentationDAO.GetByPresId(kept.Id, _orgId, 1, false, false, out err).Id);
        }

        [Fact]
        public void SavingASeriesAgainReplacesItsPresentationsAndAHiddenOrPrivateSeriesIsNotShown()
        {
            var first = SavePresentation("Whitening", _orgId);
            var second = SavePresentation("Bonding", _orgId);
            var series = new PSeries { title = "Cosmetic", visibleToAll = false };
            series.presentations.AddRange(new[] { first, second });
            series = PSeriesDAO.Save(series, _orgId, 1, _userId, out Exception err);
            // Dropping the first presentation and saving again replaces the series' list, so the
            // TV shows only the second.
            series.presentations.RemoveAt(0);

            PSeriesDAO.Save(series, _orgId, 1, _userId, out err);
            var onTv = PPresentationDAO.GetPresentationsForSPTV(series.Id.ToString(), _orgId, 1, false, out err);
            Assert.True(PSeriesDAO.UpdateStatus(series.Id, StatusType.Hidden, out err));

            Assert.Null(err);
            Assert.Equal(new[] { second.Id }, onTv.Select(x => x.Id));
            // Once the series is hidden, the TV list is empty. Its owner still finds it under
            // Hidden, but another user finds nothing because the series is not visible to all.
            Assert.Empty(PPresentationDAO.GetPresentationsForSPTV(series.Id.ToString(), _orgId, 1, false, out err));
            Assert.Equal(new[] { series.Id }, PSeriesDAO.PSeriesGetAll(_orgId, _userId, -1, 1, StatusType.Hidden, out err).Select(s => s.Id));
            Assert.Empty(PSeriesDAO.PSeriesGetAll(_orgId, _userId + 1, -1, 1, StatusType.All, out err));
            // A series id that is not a number gives null, with the error set.
            Assert.Null(PPresentationDAO.GetPresentationsForSPTV("none", _orgId, 1, false, out err));
            Assert.NotNull(err);
        }

        [Fact]
        public void TemplatesAreKeptApartFromThePresentationsScenes()
        {
            // The title carries the organisation id, so the template is picked out by its own id
            // among templates from earlier runs.
            var template = Scene("Two columns " + _orgId, "Left");
            template.isTemplate = true;
            PSceneDAO.Insert(template, true, 1, out Exception err);

            var templates = PSceneDAO.GetTemplates(0, 1, true, out err);

            Assert.Null(err);
            Assert.Equal("Left", templates.Single(t => t.Id == template.Id).MediaItems.Single().value);
            // Scenes of presentation 10000 are expected to be empty.
            Assert.Empty(PSceneDAO.GetbyPresId(10000, 1, false, out err));
        }

        [Fact]
        public void AMoviesNameIsGivenOnlyToAWebPlayerWithALicence()
        {
            // The movie code is unique per organisation, so GetMovieCode can be expected to return
            // it.
            string code = "MOV" + _orgId;
            var scene = PSceneDAO.Insert(new PScene { presentationId = SavePresentation("Braces", _orgId).Id, title = "Clip" }, false, 1, out Exception err);
            // The movie item's value is the organisation id as text, and its code is in value2. A
            // licensed web player gets the value back as the movie's name.
            MediaItemDAO.Insert(new MediaItem(scene.Id, MediaItemType.Movie, "0,0,640,480", _orgId.ToString()) { value2 = code }, scene.Id, 1, out err);
            // No licence row exists yet, so the lookup is expected to return an empty string.
            string unlicensed = PPresentationDAO.WebAppLicenseGetMovieName(_orgId, "c1", "u1", code, out err);

            // Nothing in the program grants a licence: the test writes one itself.
            TestData.Sql("INSERT INTO webapplicenses (org_id, cid, uid) VALUES (@p0, 'c1', 'u1')", _orgId);

            Assert.Null(err);
            Assert.Equal("", unlicensed);
            Assert.Equal(code, MediaItemDAO.GetMovieCode(_orgId, out err));
            Assert.Equal(_orgId.ToString(), PPresentationDAO.WebAppLicenseGetMovieName(_orgId, "c1", "u1", code, out err));
            // The same cid with another uid is not licensed and also gets an empty string.
            Assert.Equal("", PPresentationDAO.WebAppLicenseGetMovieName(_orgId, "c1", "u2", code, out err));
        }
    }
}
