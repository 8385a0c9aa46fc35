/*
 * Drives the data access calls for forms, patient images, categories, category groups, layouts and
 * object links against a live database, and checks what the list, count and lookup calls return.
 * The constructor sets the network type, then saves a user and a patient whose default user is
 * that user; the portfolio copy test uses that link to find where copies go. Small helpers build
 * categories, forms, answers and images for the current organisation and user 7, and stop the test
 * on the first error. One test holds a row lock on a second Npgsql connection while a save runs on
 * another thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Generic;
using BLUE.DB.Briefcase;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Npgsql;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Forms, patient images, categories, layouts and object links of a standalone terminal against
    /// the SQL Server stand-in; needs the database that stubs/SqlServer/setup creates. Each test works
    /// under an organisation and patients of its own, so runs can repeat.
    /// </summary>
    public class FormsAndImagesJobTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so _orgId, _userId and _clientId are new in
        /// each test; _orgId lies between 1000 and int.MaxValue minus one.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _userId;
        private readonly int _clientId;

        public FormsAndImagesJobTests()
        {
            // Set first, so the user and patient saves and every later DAO call run with it
            // already in place.
            AppSettings.NetworkType = NetworkType.Single;
            // A patient whose default user has the portfolio the copies go to.
            _userId = TestData.SaveUser(_orgId, "Ada", "Port").Id;
            // The lambda reads _userId, so the user must be saved on the line before.
            _clientId = TestData.SavePatient(_orgId, "Eva", "Lind", c => c.DefaultUserId = _userId).Id;
        }

        /// <summary>
        /// By default the category is private, belongs to user 7 and has a parent of -1, which is
        /// how the top-level categories in these tests are saved.
        /// </summary>
        private CategoryBase SaveCategory(string iTitle, int iParentId = -1, int iUserId = 7, bool iVisibleToAll = false)
        {
            var cat = CategoryBaseDAO.CatSave(new CategoryBase { Title = iTitle, ParentId = iParentId, UserId = iUserId, VisibleToAll = iVisibleToAll }, _orgId, out Exception err);
            Assert.Null(err);
            return cat;
        }

        private SmartForm SaveForm(int iCategoryId, params SmartFormItem[] iItems)
        {
            // The category is given by id only, with an empty title. Every form here is named
            // Consent, and the filed-form test later checks that name.
            var form = new SmartForm { Name = "Consent", OrgId = _orgId, UserId = 7, CreatedById = 7, Category = new CategoryBase(iCategoryId, ""), FileNamesDB = "consent.png" };
            form.Items.AddRange(iItems);
            FormDAO.SmartFormSave(form, true, out Exception err);
            Assert.Null(err);
            return form;
        }

        private SmartForm SaveCounterForm()
        {
            // The first item is the locked one whose value the counter test expects the save to
            // fill with a number; the second is a mandatory text box.
            return SaveForm(1, new SmartFormItem { ItemType = SmartFormItemTypes.Locked, Question = "No.", VisualDynamicData = "SmartOfficeSequentialCounter" },
                new SmartFormItem { ItemType = SmartFormItemTypes.TextBox, Question = "Name", IsMandatory = true });
        }

        private CompletedForm Answers(SmartForm iForm, params string[] iValues)
        {
            var done = new CompletedForm { SmartFormId = iForm.Id, OrgId = _orgId, UserId = 7, ClientId = _clientId, Name = iForm.Name, FileNamesDB = "page1.png", PreviewFileNames = new[] { "page1.png" } };
            // Zip pairs form items with values by position and stops at the shorter list, so
            // passing fewer values leaves the later items unanswered. Each answer points back at
            // its form item through the id that SmartFormSave gave it.
            done.Items.AddRange(iForm.Items.Zip(iValues, (item, value) => new CompletedFormItem { SmartFormItemId = item.Id, Value = value }));
            return done;
        }

        private ClientImage SaveImage(int iCategoryId, string iFile = "img.jpg", int iOffObjId = -1, bool iRetake = false, params ImageItem[] iItems)
        {
            // DateTaken is one hour in the past, which falls inside the windows that start a day
            // ago in the count and listing tests. OffObjId -1 marks an image that no office object
            // took.
            var image = new ClientImage { ClientId = _clientId, OrgId = _orgId, UserId = 7, Name = "Bitewing", Status = StatusType.Active, Category = new CategoryBase(iCategoryId, ""), FilenamesDB = iFile, DateTaken = DateTime.Now.AddHours(-1), OffObjId = iOffObjId, WasRetake = iRetake };
            image.ImageItems.AddRange(iItems);
            ClientImageDAO.ClientImageSave(image, out Exception err);
            Assert.Null(err);
            return image;
        }

        [Fact]
        public void AFormDesignedIsFilledForAPatientAndListedAmongThePatientsCompletedForms()
        {
            var form = SaveForm(1, new SmartFormItem { ItemType = SmartFormItemTypes.TextBox, Question = "Allergies", IsMandatory = true },
                new SmartFormItem { ItemType = SmartFormItemTypes.CheckBox, Question = "Smoker", WebData = "smoker|bool" });
            // The returned completed form carries the new id that the listing below is checked
            // against.
            var done = FormDAO.CompletedFormSave(Answers(form, "Penicillin", "no"), true, 1, out Exception err);
            Assert.Null(err);
            // A ClientForm files the form itself for the patient, separate from the completed
            // answers. FilledOutBy is given by id only.
            var kept = FormDAO.ClientFormSave(new ClientForm { ClientId = _clientId, Form = form, FilledOutBy = new User { Id = 7 }, Filename = "consent.pdf", Status = StatusType.Active }, _orgId, out err);

            var designed = FormDAO.SmartFormGetById(form.Id, _orgId, 7, true, out err);
            var listed = FormDAO.CompletedFormGet(_orgId, form.Id, -1, _clientId, StatusType.All, -1, true, -1, out err);
            var filed = FormDAO.ClientFormGetByClientId(_clientId, -1, _orgId, 7, true, false, out err);

            Assert.Null(err);
            // The items come back in the order they were saved, and the first keeps its mandatory
            // flag.
            Assert.Equal(new[] { "Allergies", "Smoker" }, designed.Items.Select(i => i.Question));
            Assert.True(designed.Items[0].IsMandatory);
            Assert.Equal(new[] { done.Id }, listed.Select(c => c.Id));
            Assert.Equal(new[] { "Penicillin", "no" }, listed[0].Items.Select(i => i.Value));
            // Only one completed form has been saved, so the count is 1; the ClientForm filed
            // above is not part of it.
            Assert.Equal(1, FormDAO.SmartFormNumCompleted(form.Id, _orgId, out err));
            Assert.Equal(new[] { kept.Id }, filed.Select(f => f.Id));
            Assert.Equal("Consent", filed[0].Form.Name);
            // This form is expected to be the only web-compatible form in the organisation.
            Assert.Equal(new[] { form.Id }, FormDAO.GetAllWebCompatibleSmartForms(_orgId, 3, false, out err).Select(f => f.Id));
        }

        [Fact]
        public void SmartFormsAndCompletedFormsAreFoundUnderACategoryItsSubcategoriesAndItsGroup()
        {
            // Consent sits under Forms, and the group holds only Forms. Finding the form through
            // either of them shows that the lookups reach into subcategories.
            var forms = SaveCategory("Forms");
            var consent = SaveCategory("Consent", forms.Id);
            var form = SaveForm(consent.Id, new SmartFormItem { Question = "Signed" });
            var group = CategoryGroupDAO.CategoryGroupSave(new CategoryGroup { Name = "Intake", OrgId = _orgId, UserId = 7, Status = StatusType.Active, CatGrpItms = { new CategoryGroupItem { Cat = forms } } }, out Exception err);
            var done = FormDAO.CompletedFormSave(Answers(form, "yes"), true, 1, out err);
            // A second form in the same category is saved and hidden at once, so the Active lists
            // below must leave it out.
            Assert.True(FormDAO.SmartFormUpdateStatus(SaveForm(consent.Id).Id, _orgId, 7, StatusType.Hidden, out err));

            Assert.Equal(new[] { form.Id }, FormDAO.SmartFormGet(_orgId, -1, -1, forms.Id, StatusType.Active, false, out err).Select(f => f.Id));
            Assert.Equal(new[] { form.Id }, FormDAO.SmartFormGetByCategoryGroup(_orgId, -1, -1, group.Id, StatusType.Active, false, out err).Select(f => f.Id));
            Assert.Equal(new[] { done.Id }, FormDAO.CompletedFormGetByCategoryGroup(_orgId, -1, -1, _clientId, -1, group.Id, StatusType.All, true, -1, out err).Select(c => c.Id));
            Assert.Equal(new[] { done.Id }, FormDAO.CompletedFormGetByDate(_orgId, -1, _clientId, StatusType.Active, false, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5), out err).Select(c => c.Id));
            // The same form's completed forms, asked for without the patient id and with the flag
            // after the status set to false, are expected to be empty.
            Assert.Empty(FormDAO.CompletedFormGet(_orgId, form.Id, -1, -1, StatusType.All, -1, false, -1, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ALockedCompletedFormIsNotWrittenOverButSavedAgainAsANewForm()
        {
            var form = SaveForm(1, new SmartFormItem { Question = "Signed" });
            var done = FormDAO.CompletedFormSave(Answers(form, "yes"), true, 1, out Exception err);
            int lockedId = done.Id;
            // Locking the first completed form is what makes the later save of the same object go
            // to a new row.
            Assert.True(FormDAO.CompletedFormUpdateStatus(lockedId, _orgId, 7, StatusType.Locked, out err));

            done.Name = "Consent, amended";
            done.Items[0].Value = "no";
            // done still carries lockedId, so this saves an existing row. The test expects a new
            // id and a SaveRetries of 2, and expects the locked row to keep its old name, status
            // and answer.
            FormDAO.CompletedFormSave(done, true, 1, out err);

            Assert.Null(err);
            Assert.NotEqual(lockedId, done.Id);
            Assert.Equal(2, done.SaveRetries);
            var locked = FormDAO.CompletedFormGetById(lockedId, _orgId, true, out err);
            Assert.Equal(("Consent", StatusType.Locked, "yes"), (locked.Name, locked.Status, locked.Items.Single().Value));
            Assert.Equal("no", FormDAO.CompletedFormGetById(done.Id, _orgId, true, out err).Items.Single().Value);
        }

        [Fact]
        public void CompletedFormsOfACounterFormAreNumberedAndASaveThatMeetsTheNumberOfAnotherTakesTheNext()
        {
            var form = SaveCounterForm();
            var first = FormDAO.CompletedFormSave(Answers(form, "", "Ann"), true, 1, out Exception err);
            // The first completed form of a new form is numbered 1. The number is written as text
            // into the counter item and also stored as that row's saved counter.
            Assert.Equal("1", first.Items[0].Value);
            Assert.Equal(1, FormDAO.GetCompletedFormSavedSequentialCounter(first.Id, out err));

            // A second connection opens its own transaction to act as the other terminal.
            using (var other = TestData.Connect())
            {
                // Another terminal takes number 2 and has not committed when this save takes it too.
                var trx = other.BeginTransaction();
                // Inserting number 2 for the same form and organisation inside an uncommitted
                // transaction is expected to make the save started next wait on a lock.
                new NpgsqlCommand("INSERT INTO completedforms (form_id, org_id, sequential_counter) VALUES (" + form.Id + ", " + _orgId + ", 2)", other, trx).ExecuteNonQuery();
                // Runs on a pool thread because the save is expected to block until the other
                // transaction ends; run inline, it would hang the test before the commit.
                var save = Task.Run(() => FormDAO.CompletedFormSave(Answers(form, "", "Bob"), true, 1, out Exception saveErr));
                // Asks pg_stat_activity on the other connection whether any session of this
                // database is waiting on a lock, which is the sign that the save is blocked on the
                // uncommitted row.
                var waiting = new NpgsqlCommand("SELECT EXISTS (SELECT FROM pg_stat_activity WHERE datname = current_database() AND wait_event_type = 'Lock')", other, trx);
                // Polls up to 200 times at 50 ms, about 10 seconds in all. If no wait shows up in
                // that time, the commit goes ahead anyway and the asserts decide the outcome.
                for (int i = 0; i < 200 && !(bool)waiting.ExecuteScalar(); i++)
                    Thread.Sleep(50);
                // Committing releases the lock. The save then finds number 2 taken, retries and
                // gets 3, and a SaveRetries of 2 records the retry.
                trx.Commit();

                // Result blocks until the save task ends and rethrows any exception from it,
                // wrapped in an AggregateException.
                var second = save.Result;
                Assert.True(second.Id > 0);
                Assert.Equal(2, second.SaveRetries);
                Assert.Equal("3", second.Items[0].Value);
            }
        }

        [Fact]
        public void FormsAndFieldsChangeAndAPatientsFiledFormShowsOnlyToItsUserUnlessVisibleToAll()
        {
            var form = SaveForm(1, new SmartFormItem { Question = "Kept" }, new SmartFormItem { Question = "Dropped" });
            // Deleting the second item leaves one item. The form is then moved to category id 171
            // and given the NeedsAuthorization type, and all three changes are read back together.
            Assert.True(FormDAO.SmartFormItemDelete(form.Items[1].Id, form.Id, out Exception err));
            Assert.True(FormDAO.SmartFormUpdateCategpry(form.Id, _orgId, 171, out err));
            Assert.True(FormDAO.SmartFormUpdateType(form.Id, _orgId, SmartFormType.NeedsAuthorization, out err));
            var changed = FormDAO.SmartFormGetById(form.Id, _orgId, 7, true, out err);
            Assert.Equal((171, SmartFormType.NeedsAuthorization, "Kept"), (changed.Category.Id, changed.FormType, changed.Items.Single().Question));

            var own = FormDAO.ClientFormSave(new ClientForm { ClientId = _clientId, Form = form, FilledOutBy = new User { Id = 7 }, Status = StatusType.Active }, _orgId, out err);
            // shared is saved with VisibleToAll and no status, while own has Active status; user 7
            // filled out both.
            var shared = FormDAO.ClientFormSave(new ClientForm { ClientId = _clientId, Form = form, FilledOutBy = new User { Id = 7 }, VisibleToAll = true }, _orgId, out err);
            Assert.True(FormDAO.ClientFormUpdateStatus(own.Id, StatusType.Completed, out err));
            Assert.Equal(StatusType.Completed, FormDAO.ClientFormGetById(own.Id, _orgId, 7, false, false, out err).Status);
            // User 8, asking for this form for the patient, sees only the shared one, because own
            // belongs to user 7 and is not visible to all.
            Assert.Equal(new[] { shared.Id }, FormDAO.ClientFormGetByClientId(_clientId, form.Id, _orgId, 8, false, false, out err).Select(f => f.Id));

            // User 8 deletes both, and both calls return true. Afterwards user 7 still sees own
            // but not shared, so the shared form is removed and user 7's private form stays.
            Assert.True(FormDAO.ClientFormDelete(shared.Id, _orgId, 8, out err));
            Assert.True(FormDAO.ClientFormDelete(own.Id, _orgId, 8, out err));
            Assert.Null(err);
            Assert.Equal(new[] { own.Id }, FormDAO.ClientFormGetByClientId(_clientId, -1, _orgId, 7, false, false, out err).Select(f => f.Id));
        }

        [Fact]
        public void AnImageSavedUnderACategoryIsFoundByItAndItsParentAndChangesCategoryAndStatus()
        {
            var xray = SaveCategory("X-ray");
            var bitewing = SaveCategory("Bitewing", xray.Id);
            var image = new ClientImage { ClientId = _clientId, OrgId = _orgId, UserId = 7, Name = "BW left", Status = StatusType.Active, Category = new CategoryBase(bitewing.Id, ""), FilenamesDB = "bw.jpg" };
            // The arrow type and depth are stored with the item; only its Title is checked when
            // read back.
            image.ImageItems.Add(new ImageItem { MediaType = MediaItemType.Arrow, Title = "caries", Depth = 2, UserId = 7 });
            ClientImageDAO.ClientImageSave(image, out Exception err);
            Assert.Null(err);

            // The image is saved under Bitewing but looked up by X-ray. With the third and sixth
            // arguments true it is found; with both false, the next call is expected to return
            // nothing.
            var found = ClientImageDAO.ClientImagesGetByClientId(_clientId, xray.Id, true, StatusType.Active, _orgId, true, -1, out err);
            Assert.Equal(new[] { image.Id }, found.Select(i => i.Id));
            Assert.Equal(("bw.jpg", "caries"), (found[0].FirstFile, found[0].ImageItems.Single().Title));
            Assert.Empty(ClientImageDAO.ClientImagesGetByClientId(_clientId, xray.Id, false, StatusType.Active, _orgId, false, -1, out err));

            // The image moves to X-ray itself and is then hidden, so the final Active query stays
            // empty even though the image now sits directly under X-ray.
            Assert.True(ClientImageDAO.ClientImageUpdateCategory(image.Id, _clientId, 7, xray.Id, out err));
            Assert.Null(err);
            Assert.True(ClientImageDAO.ClientImageUpdateStatus(image.Id, StatusType.Hidden, out err));
            Assert.True(ClientImageDAO.ClientImageUpdateDateTaken(image.Id, new DateTime(2024, 5, 6), out err));
            // The taken-by update is expected to set DoctorId to 12 and Description to the given
            // text.
            Assert.True(ClientImageDAO.ClientImageUpdateTakenBy(image.Id, 12, "by Dr. Lee", out err));
            var changed = ClientImageDAO.ClientImageGetById(image.Id, _orgId, false, out err);
            Assert.Equal((xray.Id, StatusType.Hidden, new DateTime(2024, 5, 6), 12, "by Dr. Lee"), (changed.Category.Id, changed.Status, changed.DateTaken, changed.DoctorId, changed.Description));
            Assert.Empty(ClientImageDAO.ClientImagesGetByClientId(_clientId, xray.Id, false, StatusType.Active, _orgId, false, -1, out err));
        }

        [Fact]
        public void AnImageCopiedToThePortfolioTakesItsBytesIsFoundByItsReferenceAndIsRemovedFromIt()
        {
            // FilePaths.Res is static, so pointing it at a folder under the temp path also changes
            // where every later file call in the process looks.
            FilePaths.Res = Path.Combine(Path.GetTempPath(), "TelnoNorTests") + "\\Res\\";
            // The three bytes are saved for the patient, and the returned name becomes the source
            // image's file name.
            string file = FileDAO.SaveBytesLocal(ResourceType.ePortfolio, _orgId, -1, _clientId, "pano.jpg", new byte[] { 1, 2, 3 });
            var source = SaveImage(2, file, iItems: new ImageItem { MediaType = MediaItemType.Arrow, Title = "caries", Depth = 2, UserId = 7 });

            // The copy goes to the client linked as ePortfolio to _userId, the patient's default
            // user, which is why the constructor sets DefaultUserId.
            var copy = ClientImageDAO.ClientImageCopyToPortfolio(source.Id, _orgId, 7, _clientId, 5, out Exception err);
            Assert.Null(err);
            // The source keeps its own item and the copy gets one of its own.
            var kept = ClientImageDAO.ClientImageGetById(source.Id, _orgId, true, out err);
            Assert.Null(err);
            Assert.Equal(new[] { "caries" }, kept.ImageItems.Select(i => i.Title));
            var copied = ClientImageDAO.ClientImageGetById(copy.Id, _orgId, true, out err);
            Assert.Null(err);
            Assert.NotEqual(kept.ImageItems[0].Id, copied.ImageItems.Single().Id);

            int dest = ClientDAO.GetLinkedClientId(_userId, LinkTypes.EPortfolio, _orgId, 7, false, out err);
            Assert.Equal(dest, copy.ClientId);
            // The copy gets a file name of its own under the destination, and that file holds the
            // same bytes as the source.
            Assert.NotEqual(file, copy.FirstFile);
            Assert.Equal(new byte[] { 1, 2, 3 }, FileDAO.GetBytesLocal(ResourceType.ePortfolio, _orgId, -1, dest, copy.FirstFile));
            // The copy refers to its source by img, a bar and the source id; for source 57 the key
            // is img|57. The reference ids, the id lookup and the filled-out check all use that
            // key, and they find it only for the destination patient.
            Assert.Equal(new[] { source.Id }, ClientImageDAO.GetReferenceIdsForeFile(dest, "img", out err));
            Assert.Equal(new[] { copy.Id }, ClientImageDAO.GetClientImageIdByRefId(dest, "img|" + source.Id, out err));
            Assert.True(ClientImageDAO.DocumentAlreadyFilledOut(dest, "img|" + source.Id, out err));
            Assert.False(ClientImageDAO.DocumentAlreadyFilledOut(_clientId, "img|" + source.Id, out err));
            Assert.Equal(new[] { copy.Id }, ClientImageDAO.GetAllFMSSubmittedResultsByClientId(dest, -1, false, StatusType.Active, _orgId, false, -1, out err).Select(i => i.Id));
            // Removing by the source id and the img prefix is expected to delete the copy's
            // reference, so the lookup by key comes back empty.
            Assert.True(ClientImageDAO.RemoveFromEPortfolio(source.Id, _orgId, _clientId, "img", out err));
            Assert.Empty(ClientImageDAO.GetClientImageIdByRefId(dest, "img|" + source.Id, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ImagesAreListedByCategoryGroupForAUserAndCountedByTheOfficeObjectThatTookThem()
        {
            // The group holds only category 3. Of the three images, only the one saved under 3 is
            // listed; the other two are under 4.
            var group = CategoryGroupDAO.CategoryGroupSave(new CategoryGroup { Name = "Perio", OrgId = _orgId, UserId = 7, CatGrpItms = { new CategoryGroupItem { Cat = new CategoryBase(3, "") } } }, out Exception err);
            int room = Ids.Next(1000, int.MaxValue);
            var charting = SaveImage(3, iOffObjId: room);
            var retake = SaveImage(4, iOffObjId: room, iRetake: true);
            var other = SaveImage(4);
            Assert.True(ClientImageDAO.ClientImageUpdateParent(other.Id, charting.Id, out err));

            Assert.Equal(new[] { charting.Id }, ClientImageDAO.ClientImagesGetByCategoryGroup(_orgId, _clientId, group.Id, false, false, StatusType.Active, -1, out err).Select(i => i.Id));
            Assert.Equal(charting.Id, ClientImageDAO.ClientImageGetById(other.Id, -1, false, out err).ParentId);
            // Counts are grouped by office object. Images without one fall under -1, with one
            // image and no retakes; the room has two images, one of them a retake. Each group's
            // Value reads Other.
            var counts = ClientImageDAO.ClientImagesGetTakeCount(_orgId, -1, 7, -1, DateTime.Now.AddDays(-1), DateTime.MaxValue, out err);
            Assert.Equal(new[] { (-1, 1, 0, "Other"), (room, 2, 1, "Other") }, counts.Select(c => (c.Num1, c.Num2, c.Num3, c.Value)));
            // With the flag true, only the retake among the room's images comes back; a window
            // that starts tomorrow finds none.
            Assert.Equal(new[] { retake.Id }, ClientImageDAO.ClientImagesGetByOffObjId(_orgId, -1, 7, room, DateTime.MinValue, DateTime.MaxValue, true, out err).Select(i => i.Id));
            Assert.Empty(ClientImageDAO.ClientImagesGetByOffObjId(_orgId, -1, 7, room, DateTime.Now.AddDays(1), DateTime.MaxValue, false, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ACategoryTreeComesBackWhole()
        {
            var root = SaveCategory("Documents");
            var letters = SaveCategory("Letters", root.Id);
            var referrals = SaveCategory("Referrals", letters.Id);
            // This category is saved by user 8 and is private, so user 7's tree leaves it out.
            // Shared also belongs to user 8 but is VisibleToAll.
            var others = SaveCategory("Someone else's", root.Id, 8);
            var shared = SaveCategory("Shared", root.Id, 8, true);
            SaveForm(letters.Id);
            SaveImage(letters.Id);

            // The shorter overload is expected to return only user 7's own subcategories, and the
            // one with an extra true also the shared one; both come back to the grandchild level.
            var tree = CategoryBaseDAO.CatGetById(root.Id, _orgId, 7, true, out Exception err);
            var withShared = CategoryBaseDAO.CatGetById(root.Id, _orgId, 7, true, true, out err);

            Assert.Null(err);
            Assert.Equal(new[] { "Letters" }, tree.SubCats.Select(c => c.Title));
            Assert.Equal("Referrals", tree.SubCats[0].SubCats.Single().Title);
            Assert.Equal(new[] { "Letters", "Shared" }, withShared.SubCats.Select(c => c.Title));
            // The root's children for user 7 are Letters and Shared, without user 8's private
            // category.
            Assert.Equal(new[] { letters.Id, shared.Id }, CategoryBaseDAO.CatGetByParentId(root.Id, _orgId, 7, out err).Select(c => c.Id));
            // Letters holds one form and one image, which gives the count of 2.
            Assert.Equal(2, CategoryBaseDAO.CatItemCount(letters.Id, _orgId, out err));
            // User 8 deletes its own category. Reading it afterwards returns an object with Id -1,
            // not null.
            Assert.True(CategoryBaseDAO.CatDelById(others.Id, _orgId, 8, out err));
            Assert.Equal(-1, CategoryBaseDAO.CatGetById(others.Id, _orgId, 8, false, out err).Id);
        }

        [Fact]
        public void ACategoryGroupIsListedWithItsActiveCategoriesInOrder()
        {
            var first = SaveCategory("Photos");
            var second = SaveCategory("Scans");
            var hidden = SaveCategory("Old");
            Assert.True(CategoryBaseDAO.CatUpdateStatus(hidden.Id, _orgId, StatusType.Hidden, out Exception err));
            var group = new CategoryGroup { Name = "Ortho", OrgId = _orgId, UserId = 7, Status = StatusType.Active };
            // Indx follows the array order: Scans 0, Old 1, Photos 2. With Old hidden, the group
            // is expected to list Scans then Photos, which follows Indx and not the save order of
            // the categories.
            group.CatGrpItms.AddRange(new[] { second, hidden, first }.Select((c, i) => new CategoryGroupItem { Cat = c, Indx = i }));
            CategoryGroupDAO.CategoryGroupSave(group, out err);
            // A group of user 8 in the same organisation must stay out of user 7's list but can
            // still be fetched by id.
            var othersGroup = CategoryGroupDAO.CategoryGroupSave(new CategoryGroup { Name = "Private", OrgId = _orgId, UserId = 8, Status = StatusType.Active }, out err);

            var listed = CategoryGroupDAO.CategoryGroupsGet(_orgId, 7, (CategoryTypes)(-1), StatusType.Active, out err);
            Assert.Equal(new[] { group.Id }, listed.Select(g => g.Id));
            Assert.Equal(new[] { "Scans", "Photos" }, listed[0].CatGrpItms.Select(i => i.Cat.Title));
            Assert.True(CategoryGroupDAO.CategoryGroupUpdateStatus(group.Id, StatusType.Hidden, out err));
            Assert.Empty(CategoryGroupDAO.CategoryGroupsGet(_orgId, 7, (CategoryTypes)(-1), StatusType.Active, out err));
            Assert.Equal("Private", CategoryGroupDAO.CategoryGroupGetById(othersGroup.Id, _orgId, out err).Name);
            Assert.Null(err);
        }

        private Layout SaveTemplate()
        {
            // The template is private to user 7 and has two placeholders in a set order, which the
            // layout tests expect back in that order.
            var template = new Layout { Name = "FMS 4", UserId = 7, VisibleToAll = false };
            template.Items.Add(new LayoutItem { Title = "UR", VisualData = "0,0" });
            template.Items.Add(new LayoutItem { Title = "UL", VisualData = "1,0" });
            LayoutDAO.LayoutSaveTemplate(template, _orgId, true, false, out Exception err);
            Assert.Null(err);
            return template;
        }

        [Fact]
        public void ALayoutTemplateWithItsPlaceholdersIsCopiedForAPatientWithImagesInThem()
        {
            var template = SaveTemplate();
            var image = SaveImage(2);

            // The template is read with its items and made into a patient layout by clearing
            // IsTemplate and setting ClientId. The saved copy is expected to get an id of its own,
            // because the template is still listed afterwards.
            var copy = LayoutDAO.LayoutGetById(template.Id, _orgId, 7, true, true, out Exception err);
            copy.IsTemplate = false;
            copy.ClientId = _clientId;
            // Only the image id and VisualData are set; the placeholder read back is expected to
            // carry the image's stored name as well.
            copy.Items[0].Images.Add(new ClientImage { Id = image.Id, VisualData = "fit" });
            LayoutDAO.LayoutSave(copy, _orgId, true, out err);
            Assert.Null(err);

            Assert.Equal(new[] { template.Id }, LayoutDAO.LayoutsGetTemplates(_orgId, 7, false, out err).Select(l => l.Id));
            var ofPatient = LayoutDAO.LayoutsGetByClientId(_clientId, _orgId, 7, true, out err);
            Assert.Equal(new[] { copy.Id }, ofPatient.Select(l => l.Id));
            Assert.Equal(new[] { "UR", "UL" }, ofPatient[0].Items.Select(i => i.Title));
            var placeholder = LayoutDAO.LayoutItemGetById(ofPatient[0].Items[0].Id, out err);
            Assert.Equal((image.Id, "fit", "Bitewing"), (placeholder.Images.Single().Id, placeholder.Images[0].VisualData, placeholder.Images[0].Name));
            // The viewer's object XML writes the flags as <true />, and they read back as set, with the images.
            placeholder.ShowTitle = placeholder.ShowDetails = true;
            // The placeholder goes through ToFlashObject and back through the constructor that
            // takes XmlStringTypes.Flash. The title, both flags and the image id must survive the
            // round trip.
            var inViewer = new LayoutItem(placeholder.ToFlashObject(), XmlStringTypes.Flash);
            Assert.Equal(("UR", true, true, image.Id), (inViewer.Title, inViewer.ShowTitle, inViewer.ShowDetails, inViewer.Images.Single().Id));
            Assert.Equal(1, LayoutDAO.LayoutNumForClient(_clientId, _orgId, 7, StatusType.All, out err));
            // User 8 does not see user 7's private template.
            Assert.Empty(LayoutDAO.LayoutsGetTemplates(_orgId, 8, false, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ALayoutSavedAgainKeepsOnlyItsPlaceholdersOfNowAndGoesWhenDeleted()
        {
            var template = SaveTemplate();
            // Saving the same template again with the two flags swapped must not double its
            // placeholders, so two items remain.
            LayoutDAO.LayoutSaveTemplate(template, _orgId, false, true, out Exception err);
            Assert.Equal(2, LayoutDAO.LayoutGetById(template.Id, _orgId, 7, true, out err).Items.Count);

            var placeholders = LayoutDAO.LayoutGetById(template.Id, _orgId, 7, true, out err).Items;
            // A deleted placeholder reads back with Id -1 instead of null.
            Assert.True(LayoutDAO.LayoutItemDeleteById(placeholders[1].Id, out err));
            Assert.Equal(-1, LayoutDAO.LayoutItemGetById(placeholders[1].Id, out err).Id);
            // Hiding the template removes it from the Active listing, and the delete that follows
            // is still expected to succeed on the hidden layout.
            Assert.True(LayoutDAO.LayoutUpdateStatus(template.Id, StatusType.Hidden, out err));
            Assert.Empty(LayoutDAO.LayoutsGetTemplates(_orgId, 7, false, StatusType.Active, out err));

            Assert.True(LayoutDAO.LayoutDeleteById(template.Id, _orgId, 7, out err));
            Assert.Null(err);
            Assert.Equal(-1, LayoutDAO.LayoutGetById(template.Id, _orgId, 7, false, out err).Id);
        }

        [Fact]
        public void ALinkIsFoundFromEitherEndWithTheObjectAtTheOtherEnd()
        {
            var image = SaveImage(2);
            // The links load a smart form as one of the shared forms (organisation 0).
            var form = new SmartForm { Name = "Shared consent", OrgId = 0 };
            FormDAO.SmartFormSave(form, false, out Exception err);
            // The image is saved as end 1 and the form as end 2.
            var link = ObjectLinkDAO.Save(new ObjectLink { Id1 = image.Id, Id1Type = ObjectTypes.ClientImage, Id2 = form.Id, Id2Type = ObjectTypes.SmartForm, LinkType = ObjectLinkTypes.RelatedLink }, out err);
            Assert.Null(err);

            // Looked up from the image, Object1 holds the form at the other end; looked up from
            // the form, Object1 holds the image. GetById keeps the saved order instead, with the
            // image in Object1 and the form in Object2.
            var fromImage = ObjectLinkDAO.GetLinksTo(image.Id, ObjectTypes.ClientImage, ObjectTypes.All, 1, true, out err);
            var fromForm = ObjectLinkDAO.GetLinksTo(form.Id, ObjectTypes.SmartForm, ObjectTypes.ClientImage, 1, true, out err);
            var byId = ObjectLinkDAO.GetById(link.Id, true, out err);

            Assert.Null(err);
            Assert.Equal(new[] { link.Id }, fromImage.Select(l => l.Id));
            Assert.Equal("Shared consent", ((SmartForm)fromImage[0].Object1).Name);
            Assert.Equal("Bitewing", ((ClientImage)fromForm.Single().Object1).Name);
            Assert.Equal((image.Id, form.Id), (((ClientImage)byId.Object1).Id, ((SmartForm)byId.Object2).Id));
            // Asking from the form for Patient objects finds none, because the only link goes to
            // an image.
            Assert.Empty(ObjectLinkDAO.GetLinksTo(form.Id, ObjectTypes.SmartForm, ObjectTypes.Patient, 1, false, out err));

            // Unlink is given the two ends in the reverse of the saved order and still removes the
            // link.
            Assert.True(ObjectLinkDAO.Unlink(form.Id, ObjectTypes.SmartForm, image.Id, ObjectTypes.ClientImage, out err));
            Assert.Empty(ObjectLinkDAO.GetLinksTo(image.Id, ObjectTypes.ClientImage, ObjectTypes.All, 1, false, out err));
        }

        [Fact]
        public void ALinkChangesStatusAndGoesByIdAndAPatientsObjectLinkIsFoundByPatientObjectAndOrganisation()
        {
            // Links the patient to person 5 with no link type. After UnlinkById, GetById is
            // expected to return an object with Id 0, where the other lookups in this class return
            // -1.
            var link = ObjectLinkDAO.Save(new ObjectLink { Id1 = _clientId, Id1Type = ObjectTypes.Patient, Id2 = 5, Id2Type = ObjectTypes.Person }, out Exception err);
            Assert.True(ObjectLinkDAO.ChangeStatus(link.Id, StatusType.Hidden, out err));
            Assert.Equal(StatusType.Hidden, ObjectLinkDAO.GetById(link.Id, false, out err).Status);
            Assert.True(ObjectLinkDAO.UnlinkById(link.Id, out err));
            Assert.Equal(0, ObjectLinkDAO.GetById(link.Id, false, out err).Id);

            // A new GUID in N format, 32 hex digits without dashes, makes the path unique to this
            // run.
            string path = @"\\nas\scans\" + Guid.NewGuid().ToString("N");
            var folder = ObjectLinkDAO.COLSave(new ClientObjectLink { OrgId = _orgId, ClientId = _clientId, LinkType = ClientObjectLinkTypes.ImageFolder, LinkObject = path }, out err);
            Assert.Null(err);
            Assert.Equal(path, ObjectLinkDAO.COLGetById(folder.Id, out err).LinkObject);
            Assert.Equal(folder.Id, ObjectLinkDAO.COLGetByClientId(_clientId, out err).Id);
            // Substring(2) drops the two leading backslashes and the rest is upper-cased, so the
            // lookup by link object is expected to ignore case and match part of the stored path.
            Assert.Equal(folder.Id, ObjectLinkDAO.COLGetByLinkObject(path.Substring(2).ToUpperInvariant(), out err).Id);
            // This fresh organisation has a link only for this test's patient.
            Assert.Equal(new[] { _clientId }, ObjectLinkDAO.COLGetByOrgId(_orgId, out err).Select(l => l.ClientId));
            Assert.Null(err);
        }
    }
}
