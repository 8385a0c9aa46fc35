/*
 * Runs the clinical data-access calls against a real database in single-terminal mode, one xUnit
 * fact per area: procedure templates, treatments, plans, the mouth chart, fillings, anaesthetics,
 * prescriptions, catalogue products, pharmacies and devices. Each fact saves objects, reads them
 * back through several getters, changes status or ownership, and checks what each getter then
 * returns. The random organisation, client and user ids keep each fact's rows apart from other
 * rows in the same database. The helpers create the prerequisite users, categories and products
 * and fail the fact as soon as a save reports an error. Every DAO call reports failure through its
 * out Exception, which the facts check with Assert.Null or Assert.NotNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Devices;
using BLUE.Abstract.Generic;
using BLUE.DB.Briefcase;
using BLUE.DB.Devices;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The clinical jobs (procedure templates, treatments and plans, the dental chart, fillings and
    /// anaesthetics, medications, the product catalogue, pharmacies, devices) of a standalone terminal
    /// against the SQL Server stand-in.
    /// </summary>
    public class ClinicalJobTests
    {
        /// <summary>
        /// One generator shared by every instance; Next(1000, int.MaxValue) yields values from 1000
        /// up to int.MaxValue - 1, so a drawn id is never -1 or 0, values the calls below use to
        /// mean no filter or no organisation.
        /// </summary>
        private static readonly Random Ids = new Random();
        /// <summary>
        /// xUnit builds a new instance for every fact, so each fact gets its own organisation,
        /// client and user ids.
        /// </summary>
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _clientId = Ids.Next(1000, int.MaxValue);
        private readonly int _userId = Ids.Next(1000, int.MaxValue);

        public ClinicalJobTests()
        {
            // The setting is static, so it holds for every fact in the process; it is set before
            // any DAO call runs.
            AppSettings.NetworkType = NetworkType.Single;
        }

        private int AddUser(string iLastName)
        {
            // Saves a user named Ann with the given last name under this fact's organisation and
            // returns the new id; the anaesthetic and device facts later find that last name in
            // what they read back.
            return TestData.SaveUser(_orgId, "Ann", iLastName).Id;
        }

        private int AddCategory(int iParentId, string iTitle)
        {
            // A parent id of -1 makes a top-level category, as the category-tree fact relies on.
            var category = CategoryBaseDAO.CatSave(new CategoryBase { ParentId = iParentId, Title = iTitle }, _orgId, out Exception err);
            // A failed save stops the fact here rather than at a later, less telling assertion.
            Assert.Null(err);
            return category.Id;
        }

        private MedProduct SaveProduct(string iName, MedProductTypes iType, string iStrength = null)
        {
            // Each product gets a new top-level category, and the organisation id is appended to
            // its name, so a search by name finds only this fact's product.
            var product = new MedProduct { CatId = AddCategory(-1, "Catalogue " + _orgId), Type = iType, Name = iName + " " + _orgId, Status = StatusType.Active };
            if (iStrength != null)
                product.Strengths.Add(new MedProdStrength { Name = iStrength, Status = StatusType.Active });
            // The save fills in the product's Id and its strengths' Ids on the passed object,
            // which callers read afterwards.
            MedProductDAO.MedProductSave(product, out Exception err);
            Assert.Null(err);
            return product;
        }

        [Fact]
        public void AProcedureTemplateKeepsItsItemsInOrderWithTheirNotesAndIsRenamedAndHidden()
        {
            // A random category id, so the category filter below matches only this fact's
            // template.
            int category = Ids.Next(1000, int.MaxValue);
            var note = NoteDAO.Save(new NoteTemplate { CategoryId = category, OrgId = _orgId, Value = "Rinse twice a day." }, out Exception err);
            Assert.Null(err);
            int office = Ids.Next(1000, int.MaxValue);
            var template = new ProcedureTemplate { CatId = category, OrgId = _orgId, OffId = office, UserId = _userId, UserType = UserTypes.Doctor, Name = "Extraction" };
            template.Items.Add(new ProcedureTemplateItem { Index = 2, RefId = 77, RefType = ReferenceTypes.Image });
            template.Items.Add(new ProcedureTemplateItem { Index = 1, RefId = note.Id, RefType = ReferenceTypes.NoteTemplate });
            ProcedureDAO.Save(template, true, out err);
            Assert.Null(err);

            // A second template in the same office but the next category, without a user, so the
            // office filter and the category filter can be told apart.
            ProcedureDAO.Save(new ProcedureTemplate { CatId = category + 1, OrgId = _orgId, OffId = office, Name = "Crown" }, true, out err);
            Assert.Null(err);
            // With category -1 and the office given, both templates of the office are counted,
            // whatever their user type or status.
            Assert.Equal(2, ProcedureDAO.Get(-1, _orgId, office, UserTypes.All, -1, StatusType.All, false, false, out err).Count);
            Assert.Null(err);

            // Filtering by category and doctor user type with items loaded leaves only Extraction.
            var listed = Assert.Single(ProcedureDAO.Get(category, _orgId, -1, UserTypes.Doctor, -1, StatusType.All, true, false, out err));
            Assert.Equal(new[] { note.Id, 77 }, listed.Items.Select(i => i.RefId));
            // The note item's RefObject is filled with the saved note template, so its text comes
            // back with the template.
            Assert.Equal("Rinse twice a day.", Assert.IsType<NoteTemplate>(listed.Items[0].RefObject).Value);

            Assert.True(ProcedureDAO.UpdateName(_orgId, template.Id, "Simple extraction", out err));
            // Items[1] is the image item, Index 2, so one item, the note, remains.
            Assert.True(ProcedureDAO.DeleteItem(template.Id, listed.Items[1].Id, out err));
            var byId = ProcedureDAO.GetById(template.Id, _orgId, out err);
            Assert.Equal(("Simple extraction", 1), (byId.Name, byId.Items.Count));

            Assert.True(ProcedureDAO.UpdateStatus(_orgId, template.Id, StatusType.Hidden, out err));
            // Once hidden, the template drops out of the active list but is still found when all
            // statuses are asked for.
            Assert.Empty(ProcedureDAO.GetByUser(_orgId, _userId, StatusType.Active, false, out err));
            Assert.Equal(new[] { template.Id }, ProcedureDAO.GetByUser(_orgId, _userId, StatusType.All, false, out err).Select(t => t.Id));
            Assert.Null(err);
        }

        [Fact]
        public void SavingATemplateAgainDropsTheItemsToBeDeletedAndAnItemIsDeletedOnlyThroughItsOwnTemplate()
        {
            var template = new ProcedureTemplate { CatId = 1, OrgId = _orgId, Name = "Cleaning" };
            template.Items.Add(new ProcedureTemplateItem { Index = 1, RefId = 5, RefType = ReferenceTypes.Image });
            template.Items.Add(new ProcedureTemplateItem { Index = 2, RefId = 6, RefType = ReferenceTypes.Image });
            ProcedureDAO.Save(template, true, out Exception err);
            // The first save gave each item an Id; the kept item's id is held for the checks
            // below.
            int keptId = template.Items[0].Id;

            // Moving the second item into ItemsToBeDeleted while removing it from Items is what
            // makes the next save delete its row.
            template.ItemsToBeDeleted.Add(template.Items[1]);
            template.Items.RemoveAt(1);
            ProcedureDAO.Save(template, true, out err);
            // The call names the wrong template; it still reports true, and the final read shows
            // the kept item is still there.
            Assert.True(ProcedureDAO.DeleteItem(template.Id + 1, keptId, out err));

            Assert.Null(err);
            Assert.Equal(new[] { keptId }, ProcedureDAO.GetItems(template.Id, _orgId, out err).Select(i => i.Id));
        }

        [Fact]
        public void ATreatmentWithTwoItemsComesBackAsTheTreeOfItsItems()
        {
            // InternalId and InternalParentId link the items before they have database ids; the
            // save turns them into parent ids.
            var root = new TreatmentItem { InternalId = 1, Status = StatusType.Active, VisualData = "crown 14" };
            root.TreatmentItems.Add(new TreatmentItem { InternalId = 2, InternalParentId = 1, Status = StatusType.Active, VisualData = "post 14" });
            var treatment = new Treatment { OrgId = _orgId, OffId = 3, UserId = _userId, ClientId = _clientId, TreatmentType = TreatmentTypes.Treatment, Name = "Crown", Status = StatusType.Active };
            treatment.TreatmentItems.Add(root);
            TreatmentDAO.TreatmentSave(treatment, true, false, out Exception err);
            Assert.Null(err);
            var perio = new Treatment { OrgId = _orgId, ClientId = _clientId, PreviousTreatmentId = treatment.Id, TreatmentType = TreatmentTypes.Perio, Status = StatusType.Active };
            TreatmentDAO.TreatmentSave(perio, false, false, out err);

            var read = TreatmentDAO.TreatmentGetById(treatment.Id, _orgId, out err);
            Assert.Null(err);
            var readRoot = Assert.Single(read.TreatmentItems);
            var child = Assert.Single(readRoot.TreatmentItems);
            // The root reads back with parent id -1, since it has no parent.
            Assert.Equal(("Crown", "crown 14", -1), (read.Name, readRoot.VisualData, readRoot.TreatmentItemParentId));
            // The child's parent id is now the root's database id, and its InternalId reads back
            // as -1, so the internal ids are used only while saving.
            Assert.Equal(("post 14", readRoot.Id, -1), (child.VisualData, child.TreatmentItemParentId, child.InternalId));
            Assert.Equal("post 14", TreatmentDAO.TreatmentItemGetById(child.Id, treatment.Id, out err).VisualData);

            // Across all types the most recent active treatment is the later-saved perio record;
            // restricted to the Treatment type and office 3, it is the first one.
            Assert.Equal(perio.Id, TreatmentDAO.TreatmentGetRecent(_orgId, _clientId, TreatmentTypes.All, StatusType.Active, -1, out err).Id);
            Assert.Equal(treatment.Id, TreatmentDAO.TreatmentGetRecent(_orgId, _clientId, TreatmentTypes.Treatment, StatusType.Active, 3, out err).Id);
            // The type list "2,5" selects the first treatment and not the perio record.
            Assert.Equal(new[] { treatment.Id }, TreatmentDAO.TreatmentGet(_orgId, -1, -1, _clientId, "2,5", StatusType.All, false, out err).Select(t => t.Id));
            Assert.Equal(new[] { perio.Id }, TreatmentDAO.TreatmentGetByParentId(treatment.Id, _orgId, out err).Select(t => t.Id));

            // Hiding an item succeeds only when the item belongs to the treatment id given; the
            // child passed with the perio id is refused.
            Assert.True(TreatmentDAO.TreatmentItemUpdateStatus(readRoot.Id, treatment.Id, StatusType.Hidden, out err));
            Assert.False(TreatmentDAO.TreatmentItemUpdateStatus(child.Id, perio.Id, StatusType.Hidden, out err));
            // With the root hidden, the list asked for with true is empty, although the refused
            // call left the child's status unchanged.
            Assert.Empty(TreatmentDAO.TreatmentItemGet(treatment.Id, true, out err));
            Assert.Null(err);
        }

        [Fact]
        public void TheCurrentStateCarriesTheActionItemsOfItsItemsAndAnActionIsMarkedDone()
        {
            var code = TestData.SaveServiceCode(_orgId, _userId, "D" + _orgId, 80.5);
            var item = new TreatmentItem { InternalId = 1, Status = StatusType.Active };
            item.TreatmentActionItems.Add(new TreatmentActionItem { Notes = "Scale", ServiceCode = code, ServiceCodeCost = 80.5, Status = StatusType.Active });
            var current = new Treatment { OrgId = _orgId, ClientId = _clientId, TreatmentType = TreatmentTypes.CurrentPhase, Status = StatusType.Active };
            current.TreatmentItems.Add(item);
            TreatmentDAO.TreatmentSave(current, true, true, out Exception err);
            Assert.Null(err);
            // An action item added on its own, attached to the saved item, with no service code.
            TreatmentDAO.TreatmentActionItemSave(new TreatmentActionItem { TreatmentId = current.Id, TreatmentItemIdAttacher = item.Id, Notes = "Polish" }, out err);

            var state = TreatmentDAO.TreatmentGetCurrentState(_orgId, _clientId, out err);
            // The current state carries its items together with their action items; the first
            // action is the one saved with the treatment.
            var action = Assert.Single(state.TreatmentItems).TreatmentActionItems[0];
            Assert.Equal((current.Id, "Scale", 80.5, item.Id), (state.Id, action.Notes, action.ServiceCodeCost, action.TreatmentItemIdAttacher));
            // The action added without a service code reads back with a service code whose name is
            // "", not with null.
            Assert.Equal(new[] { ("Scale", code.Name), ("Polish", "") }, TreatmentDAO.TreatmentActionItemGet(current.Id, out err).Select(a => (a.Notes, a.ServiceCode.Name)));
            Assert.Null(err);
            Assert.Equal(new[] { code.Name, "" }, TreatmentDAO.TreatmentActionItemGet2(item.Id, out err).Select(a => a.ServiceCode.Name));
            Assert.Null(err);

            Assert.True(TreatmentDAO.TreatmentActionUpdateActionStatus(action.Id, (ActionStatus)2, "done", out err));
            Assert.True(TreatmentDAO.TreatmentActionItemUpdateStatus(action.Id, current.Id, StatusType.Hidden, out err));
            var done = TreatmentDAO.TreatmentActionItemGetById(action.Id, current.Id, out err);
            Assert.Equal(((ActionStatus)2, "done", StatusType.Hidden, code.Name), (done.ActionStatus, done.ActionNote, done.Status, done.ServiceCode.Name));

            Assert.True(TreatmentDAO.TreatmentUpdateStatus(current.Id, StatusType.Hidden, out err));
            // With the current phase hidden, no current state is found, and the call returns an
            // object with Id -1 rather than null.
            Assert.Equal(-1, TreatmentDAO.TreatmentGetCurrentState(_orgId, _clientId, out err).Id);
        }

        [Fact]
        public void ATreatmentItemWhoseParentIsNotInTheTreeUndoesTheWholeSave()
        {
            var treatment = new Treatment { OrgId = _orgId, ClientId = _clientId, Status = StatusType.Active };
            treatment.TreatmentItems.Add(new TreatmentItem { InternalId = 1, Status = StatusType.Active });
            // InternalParentId 2 names no item in the tree, so the save cannot link this item.
            treatment.TreatmentItems.Add(new TreatmentItem { InternalId = 3, InternalParentId = 2, Status = StatusType.Active });

            TreatmentDAO.TreatmentSave(treatment, true, false, out Exception err);

            Assert.NotNull(err);
            // After the failed save the object keeps or gets back Id -1, and the list below shows
            // no row was left for this client.
            Assert.Equal(-1, treatment.Id);
            Assert.Empty(TreatmentDAO.TreatmentGet(_orgId, -1, -1, _clientId, "", StatusType.All, false, out err));
        }

#pragma warning disable CS0618 // TreatmentPlanDAO is marked obsolete, yet treatment plans are its job.
        [Fact]
        public void TheMostRecentActivePlanIsTheLastSavedAndOnlyItsAuthorHidesIt()
        {
            // Errors from these saves are not checked here; the reads below show what was stored.
            TreatmentPlan SavePlan(string iName) => TreatmentPlanDAO.TreatmentPlanningSave(new TreatmentPlan { OrgId = _orgId, ClientId = _clientId, CreatedByUserId = _userId,
                TreatmentPlanType = TreatmentPlanType.Client, Name = iName, Value = "<plan/>", Status = StatusType.Active }, out Exception saveErr);
            var first = SavePlan("Phase 1");
            var second = SavePlan("Phase 2");

            // The plan saved last is the most recent active one.
            Assert.Equal(second.Id, TreatmentPlanDAO.GetMostRecentTreatmentPlan(_orgId, -1, -1, _clientId, TreatmentPlanType.All, StatusType.Active, out Exception err).Id);
            // A user other than the author gets true back, yet the next read shows Phase 2 still
            // active.
            Assert.True(TreatmentPlanDAO.TreatmentPlanningUpdateStatus(second.Id, _orgId, _userId + 1, StatusType.Hidden, out err));
            Assert.Equal("Phase 2", TreatmentPlanDAO.GetMostRecentTreatmentPlan(_orgId, -1, -1, _clientId, TreatmentPlanType.Client, StatusType.Active, out err).Name);
            Assert.True(TreatmentPlanDAO.TreatmentPlanningUpdateStatus(second.Id, _orgId, _userId, StatusType.Hidden, out err));
            // Once the author hides Phase 2, the earlier plan becomes the most recent active one.
            Assert.Equal(first.Id, TreatmentPlanDAO.GetMostRecentTreatmentPlan(_orgId, -1, -1, _clientId, TreatmentPlanType.All, StatusType.Active, out err).Id);

            var hidden = TreatmentPlanDAO.TreatmentPlanningGetById(second.Id, _orgId, out err);
            Assert.Equal(("Phase 2", "<plan/>", StatusType.Hidden), (hidden.Name, hidden.Value, hidden.Status));
            // When no plan of the requested type exists the call returns null, not an object with
            // Id -1.
            Assert.Null(TreatmentPlanDAO.GetMostRecentTreatmentPlan(_orgId, -1, -1, _clientId, TreatmentPlanType.User, StatusType.All, out err));
            Assert.Null(err);
        }
#pragma warning restore CS0618

        [Fact]
        public void AMouthIsSavedWithItsSpotAndToothAndReadBackByPatient()
        {
            // The spot and its tooth are saved through the mouth; the two true flags on save and
            // on read carry the spots and teeth along.
            var spot = new Spot { Quadrant = MouthQuadrant.UpperLeft, SpotNum = 4 };
            spot.Teeth.Add(new Tooth { ToothNum = 24, Position = 3, ToothGroup = ToothCategory.Bicuspid, Type = ToothType.Permanent, Condition = ToothConditionType.Extracted, Status = StatusType.Active });
            var mouth = new Mouth { ClientId = _clientId, OrgId = _orgId, UpperJawSize = 16, LowerJawSize = 14 };
            mouth.Spots.Add(spot);
            MouthDAO.MouthSave(mouth, true, true, out Exception err);
            Assert.Null(err);

            var read = MouthDAO.MouthGetByClientId(_clientId, _orgId, true, true, out err);
            // The casts are needed to reach the Spot and Tooth members of the read items.
            var readSpot = (Spot)Assert.Single(read.Spots);
            var readTooth = (Tooth)Assert.Single(readSpot.Teeth);
            Assert.Equal((mouth.Id, 14), (read.Id, read.LowerJawSize));
            // The spot's ClientId was never set on it; it reads back as the mouth's client.
            Assert.Equal((MouthQuadrant.UpperLeft, 4, _clientId), (readSpot.Quadrant, readSpot.SpotNum, readSpot.ClientId));
            Assert.Equal((24, 3, ToothCategory.Bicuspid, ToothConditionType.Extracted), (readTooth.ToothNum, readTooth.Position, readTooth.ToothGroup, readTooth.Condition));

            readTooth.Condition = ToothConditionType.None;
            // A tooth can be saved on its own, and the change is read back through ToothGetById.
            MouthDAO.ToothSave(readTooth, out err);
            Assert.Equal(ToothConditionType.None, MouthDAO.ToothGetById(readTooth.Id, out err).Condition);
            Assert.Single(MouthDAO.TeethGetBySpotId(spot.Id, out err));
            Assert.Single(MouthDAO.SpotGetById(spot.Id, true, out err).Teeth);
            Assert.Equal(new[] { spot.Id }, MouthDAO.SpotsGetByMouthId(mouth.Id, false, out err).Select(s => s.Id));
            // With both flags false the mouth reads back without its spots.
            Assert.Empty(MouthDAO.MouthGetById(mouth.Id, _orgId, false, false, out err).Spots);
            // The same mouth asked for under another organisation is not found, and the call
            // returns Id -1.
            Assert.Equal(-1, MouthDAO.MouthGetById(mouth.Id, _orgId + 1, true, true, out err).Id);
            Assert.Null(err);
        }

        [Fact]
        public void AFillingIsSavedWithItsItemsOnAToothAndListedForThePatient()
        {
            int user = AddUser("Lee");
            // The filling takes its product as a RestorativeMedProduct built from a saved
            // catalogue product.
            var composite = new RestorativeMedProduct(SaveProduct("Composite", MedProductTypes.Restortive));
            var code = TestData.SaveServiceCode(_orgId, user, "F" + _orgId, 120);
            var filling = new Filling { ClientId = _clientId, UserId = user, OrgId = _orgId, ObjData = "<f/>", Status = StatusType.Active };
            filling.FillingItems.Add(new FillingItem { ToothId = 14, ToothSpotsDB = "M,O", Color = FillingColors.White, Product = composite, Service = code, Status = StatusType.Active });
            filling.FillingItems.Add(new FillingItem { ToothId = 14, ToothSpotsDB = "D", Color = FillingColors.White, Product = composite, Status = StatusType.Active });
            FillingDAO.FillingSave(filling, out Exception err);
            Assert.Null(err);

            var read = FillingDAO.FillingGetById(filling.Id, _orgId, out err);
            Assert.Null(err);
            Assert.Equal(new[] { "M,O", "D" }, read.FillingItems.Select(i => i.ToothSpotsDB));
            Assert.Equal(new[] { code.Name, null }, read.FillingItems.Select(i => i.Service?.Name));
            Assert.All(read.FillingItems, i => Assert.Equal((14, composite.Name, FillingColors.White), (i.ToothId, i.Product.Name, i.Color)));

            // Hiding one item and then the whole filling; the list below still returns the hidden
            // filling with each item's own status.
            Assert.True(FillingDAO.FillingItemUpdateStatus(filling.Id, read.FillingItems[1].Id, StatusType.Hidden, out err));
            Assert.True(FillingDAO.FillingUpdateStatus(filling.Id, StatusType.Hidden, out err));
            var listed = Assert.Single(FillingDAO.FillingGet(_clientId, _orgId, out err));
            Assert.Equal((StatusType.Hidden, StatusType.Active, StatusType.Hidden), (listed.Status, listed.FillingItems[0].Status, listed.FillingItems[1].Status));
        }

        [Fact]
        public void AnAnaestheticRecordIsSavedWithItsItemAndTheNameOfItsUser()
        {
            int user = AddUser("Okafor");
            var lidocaine = SaveProduct("Lidocaine", MedProductTypes.Anesthetics);
            var record = new Anesthetics { ClientId = _clientId, UserId = user, OrgId = _orgId, Status = StatusType.Active };
            record.AnestheticItems.Add(new AnestheticItem { Product1 = lidocaine, Carpules = 1.5, AppliedTo = 36, Status = StatusType.Active });
            AnestheticsDAO.AnestheticsSave(record, out Exception err);
            Assert.Null(err);

            Assert.True(AnestheticsDAO.AnestheticItemUpdateStatus(record.Id, record.AnestheticItems[0].Id, StatusType.Hidden, out err));
            // The record is archived after its only item was hidden; both states read back.
            Assert.True(AnestheticsDAO.AnestheticsUpdateStatus(record.Id, StatusType.Archeived, out err));
            var read = AnestheticsDAO.AnestheticsGetById(record.Id, _orgId, out err);
            Assert.Null(err);
            var item = Assert.Single(read.AnestheticItems);
            Assert.Equal((lidocaine.Name, -1, 1.5, 36, StatusType.Hidden), (item.Product1.Name, item.Product2.Id, item.Carpules, item.AppliedTo, item.Status));
            Assert.Equal(StatusType.Archeived, read.Status);
            // UserFullName is filled from the saved user, so it contains the last name given to
            // AddUser.
            Assert.Contains("Okafor", read.UserFullName);
        }

        [Fact]
        public void AFillingOrAnaestheticRecordWithAnItemThatFailsLeavesNothingBehind()
        {
            int user = AddUser("Novak");
            var filling = new Filling { ClientId = _clientId, UserId = user, OrgId = _orgId };
            // Neither filling item nor either anaesthetic item has a product, the second ones
            // explicitly.
            filling.FillingItems.Add(new FillingItem { ToothId = 3 });
            filling.FillingItems.Add(new FillingItem { ToothId = 4, Product = null });
            var record = new Anesthetics { ClientId = _clientId, UserId = user, OrgId = _orgId };
            record.AnestheticItems.Add(new AnestheticItem { AppliedTo = 3 });
            record.AnestheticItems.Add(new AnestheticItem { AppliedTo = 4, Product2 = null });

            FillingDAO.FillingSave(filling, out Exception fillingErr);
            AnestheticsDAO.AnestheticsSave(record, out Exception recordErr);

            // Both saves fail, and the reads below show that neither the headers nor the first
            // items were left stored.
            Assert.NotNull(fillingErr);
            Assert.NotNull(recordErr);
            Assert.Empty(FillingDAO.FillingGet(_clientId, _orgId, out Exception err));
            // A lookup that finds no record returns an object with Id -1.
            Assert.Equal(-1, AnestheticsDAO.AnestheticsGetById(record.Id, _orgId, out err).Id);
        }

        [Fact]
        public void APrescriptionOfACatalogueProductIsListedWithItsDispensingHistory()
        {
            var product = SaveProduct("Amoxicillin", MedProductTypes.NotSet, "500 mg");
            var meds = new ClientMeds { ClientId = _clientId, UserId = _userId, OrgId = _orgId };
            // The strength comes from the saved product, so it already carries its database id.
            meds.Items.Add(new ClientMedsItem { Medication = product, Strength = product.Strengths[0], Quantity = 21, Note = "with water" });
            ClientMedsDAO.Save(meds, true, out Exception err);
            Assert.Null(err);
            var line = meds.Items[0];
            // Locking a dispense record with Taken 7 returns the saved record, whose id the
            // dispense call then uses.
            var locked = ClientMedsDAO.ItemHistLock(new ClientMedsItemHist { ClientMedsItemId = line.Id, IsLock = true, Taken = 7 }, _clientId, out err);
            Assert.Null(err);
            Assert.True(ClientMedsDAO.ItemHistDispense(locked.Id, line.Id, _clientId, out err));
            Assert.Null(err);
            // Dispensing also writes a client history entry of the dispense-medication type, found
            // with an id above 0.
            Assert.True(ClientDAO.HistoryItemGetId(_clientId, ActionTypes.DisptenseMeds, _clientId, out err) > 0);

            var listed = Assert.Single(ClientMedsDAO.ClientMedsGetByClient(_clientId, StatusType.Active, true, out err));
            var readLine = Assert.Single(listed.Items);
            // The prescription line reads back with the product and strength names, its quantity,
            // and Taken 7 from its dispense history.
            Assert.Equal((product.Name, "500 mg", 21, 7), (readLine.Medication.Name, readLine.Strength.Name, readLine.Quantity, readLine.Taken));
            var history = Assert.Single(ClientMedsDAO.GetById(meds.Id, _clientId, true, out err).Items[0].DispenseHistory);
            // Lock and dispense times below DateTime.MaxValue count as recorded.
            Assert.True(history.IsLock && history.LockTime < DateTime.MaxValue && history.DispenseTime < DateTime.MaxValue);
            Assert.Equal(7, ClientMedsDAO.ItemHistGetById(locked.Id, out err).Taken);

            // A second line can be added to an existing prescription through ItemSave.
            var second = ClientMedsDAO.ItemSave(new ClientMedsItem { ClientMedsId = meds.Id, Medication = product, Note = "at night" }, _clientId, _userId, out err);
            Assert.Equal("at night", ClientMedsDAO.ItemGetById(second.Id, false, out err).Note);
            Assert.True(ClientMedsDAO.ItemDelete(meds.Id, line.Id, out err));
            // With the first line deleted, only the second remains; -1 is passed as the client
            // here.
            Assert.Equal(new[] { second.Id }, ClientMedsDAO.GetById(meds.Id, -1, false, out err).Items.Select(i => i.Id));
        }

        [Fact]
        public void FavouritesAreTheUsersOwnAndTheOrganisationsAndOnlyTheirOwnerChangesThem()
        {
            // Saved without a client; user -1 with IsFav gives a favourite of the whole
            // organisation.
            ClientMeds SaveMeds(int iUserId, bool iIsFav) => ClientMedsDAO.Save(new ClientMeds { UserId = iUserId, OrgId = _orgId, IsFav = iIsFav }, false, out Exception saveErr);
            var mine = SaveMeds(_userId, false);
            var organisations = SaveMeds(-1, true);
            SaveMeds(_userId + 1, true);

            // The owner marks their own set as a favourite; the other user's favourite is not
            // listed, and the user's own comes before the organisation's.
            Assert.True(ClientMedsDAO.SetAsFav(_userId, mine.Id, true, out Exception err));
            Assert.Equal(new[] { mine.Id, organisations.Id }, ClientMedsDAO.GetFavs(_orgId, _userId, false, out err).Select(m => m.Id));
            // Neither a different user's hide nor this user's change to the organisation's
            // favourite alters the list: both sets are still there.
            ClientMedsDAO.UpdateStatus(_userId + 1, mine.Id, StatusType.Hidden, out err);
            ClientMedsDAO.SetAsFav(_userId, organisations.Id, false, out err);
            Assert.Equal(2, ClientMedsDAO.GetFavs(_orgId, _userId, false, out err).Count);
            // Only the owner's hide removes their set, leaving the organisation's.
            ClientMedsDAO.UpdateStatus(_userId, mine.Id, StatusType.Hidden, out err);
            Assert.Equal(new[] { organisations.Id }, ClientMedsDAO.GetFavs(_orgId, _userId, false, out err).Select(m => m.Id));
            Assert.Null(err);
        }

        [Fact]
        public void ACatalogueProductIsFoundByNameAndThroughItsCategoryTree()
        {
            int parent = AddCategory(-1, "Drugs " + _orgId);
            // The product sits in a child category, so it is reachable from the parent only when
            // child categories are included.
            var product = new MedProduct { CatId = AddCategory(parent, "Antibiotics"), Type = MedProductTypes.Endodontics, Name = "Clindamycin " + _orgId, Status = StatusType.Active, Routes = new[] { RouteTypes.By_Mouth } };
            product.Strengths.Add(new MedProdStrength { Name = "300 mg", Company = "Acme", Status = StatusType.Active });
            MedProductDAO.MedProductSave(product, out Exception err);
            Assert.Null(err);
            // Nothing in the program writes the drug list: the test writes the drug itself.
            int drug = (int)TestData.Sql("INSERT INTO drugs (name, aka, note) VALUES (@p0, 'Cleocin', 'capsule') RETURNING id", "Clindamycin " + _orgId).Single()[0];

            // The search ignores case.
            var found = Assert.Single(MedProductDAO.MedProductSearch("CLINDAMYCIN " + _orgId, MedProductTypes.All, 5, out err));
            // The route is stored as the text "1" in RoutesDB.
            Assert.Equal(("Antibiotics", "1", "300 mg"), (found.CatName, found.RoutesDB, MedProductDAO.MedProductGetById(product.Id, out err).Strengths.Single().Name));
            // With true the parent's child categories are searched too; with false only the parent
            // itself, which holds no products.
            Assert.Equal(new[] { product.Id }, MedProductDAO.MedProductGet(parent, StatusType.Active, true, out err).Select(p => p.Id));
            Assert.Empty(MedProductDAO.MedProductGet(parent, StatusType.Active, false, out err));
            Assert.Equal(new[] { product.Id }, MedProductDAO.MedProductsGet(new List<int> { parent }, StatusType.All, true, out err).Select(p => p.Id));
            Assert.Equal(new[] { product.Name }, MedProductDAO.MedProductsGetById(new List<int> { product.Id }, out err).Select(p => p.Name));
            Assert.Contains(product.Id, MedProductDAO.MedProductGetByType(MedProductTypes.Endodontics, out err).Select(p => p.Id));
            Assert.Equal(product.Name, MedProductDAO.MedProductGetName(product.Id, out err));
            // The drug search matches on the organisation id in the name, and ProductData joins
            // the aka and note with a space.
            Assert.Equal(("Cleocin capsule", drug), MedProductDAO.DrugsSearchThru(_orgId.ToString(), out err).Select(d => (d.ProductData, d.Id)).Single());

            int strength = product.Strengths[0].Id;
            Assert.Equal("Acme", MedProductDAO.MedProdStrengthGetById(strength, out err).Company);
            // Deleting the strength and hiding the product: the product reads back hidden with no
            // strengths and drops out of the active list.
            Assert.True(MedProductDAO.MedProdStrengthDelete(product.Id, strength, out err));
            Assert.True(MedProductDAO.MedProductUpdateStatus(product.Id, StatusType.Hidden, out err));
            var hidden = MedProductDAO.MedProductGetById(product.Id, out err);
            Assert.Equal((StatusType.Hidden, 0), (hidden.Status, hidden.Strengths.Count));
            Assert.Empty(MedProductDAO.MedProductGet(parent, StatusType.Active, true, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ProductPropertiesAreFilteredByUserAndValueAndAttachedToATreatmentItem()
        {
            var product = SaveProduct("Crown", MedProductTypes.Restortive);
            // Properties of one product; VisibleToAll shares a property with other users of the
            // organisation.
            MedProductProperty SaveProperty(int iUserId, bool iVisibleToAll, string iValue) => MedProductDAO.MedProductPropertySave(new MedProductProperty { MedProductId = product.Id, OrgId = _orgId,
                UserId = iUserId, VisibleToAll = iVisibleToAll, MedProductPropertyType = MedProductPropertyTypes.Material, PropertyValue = iValue, Status = StatusType.Active }, out Exception saveErr);
            var mine = SaveProperty(_userId, false, "Zirconia");
            var shared = SaveProperty(_userId + 1, true, "Gold");
            // Another user's private property, which neither filter below returns.
            SaveProperty(_userId + 1, false, "Silver");

            // For this user the list holds their own property and the shared one, in the order
            // saved, but not the other user's private one.
            Assert.Equal(new[] { "Zirconia", "Gold" }, MedProductDAO.MedProductPropertiesGet(product.Id, _orgId, _userId, MedProductPropertyTypes.All, ViewTypes.All, StatusType.All, out Exception err).Select(p => p.PropertyValue));
            // The value filter ignores case, and with user -1 only the shared Gold property
            // matches.
            Assert.Equal(new[] { shared.Id }, MedProductDAO.MedProductPropertiesGet(product.Id, _orgId, -1, MedProductPropertyTypes.Material, ViewTypes.All, "gold", FillingDetailType.All, StatusType.Active, out err).Select(p => p.Id));
            Assert.True(MedProductDAO.MedProductPropertyUpdateStatus(mine.Id, _orgId, _userId, StatusType.Hidden, out err));
            Assert.Equal(StatusType.Hidden, MedProductDAO.MedProductPropertyGetById(mine.Id, out err).Status);

            // The item is saved on its own, under a random treatment id, with the product and one
            // property attached.
            var item = new TreatmentItem { TreatmentId = Ids.Next(1000, int.MaxValue), Status = StatusType.Active, TreatmentMedProduct = new TreatmentMedProduct(product) };
            item.MedProductProperties.Add(shared);
            TreatmentDAO.TreatmentItemSave(item, out err);
            var read = TreatmentDAO.TreatmentItemGetById(item.Id, item.TreatmentId, out err);
            Assert.Equal((product.Name, shared.Id), (read.TreatmentMedProduct.Name, read.MedProductProperties.Single().Id));
            // Attaching the hidden property and detaching the shared one leaves only the hidden
            // one attached.
            Assert.True(MedProductDAO.MedProductPropertiesAddToTreatmentItem(item.Id, mine.Id, out err));
            Assert.True(MedProductDAO.MedProductPropertiesRemoveFromTreatmentItem(item.Id, shared.Id, out err));
            Assert.Equal(new[] { mine.Id }, MedProductDAO.MedProductPropertiesGetByTreatmentItem(item.Id, out err).Select(p => p.Id));
            Assert.Null(err);
        }

        [Fact]
        public void APharmacyIsFoundByNameGetsAMapLocationAndIsDeleted()
        {
            // Saved without a country.
            var pharmacy = PharmacyDAO.PharmacySave(new Pharmacy { Name = "Main St Pharmacy " + _orgId, City = "Halifax", Status = StatusType.Active }, out Exception err);
            Assert.Null(err);

            var found = Assert.Single(PharmacyDAO.PharmacySearch("main st PHARMACY " + _orgId, out err));
            // The search ignores case, and Country reads back as Canada although it was never set.
            Assert.Equal((pharmacy.Id, "Halifax", "Canada"), (found.Id, found.City, found.Country));
            Assert.True(PharmacyDAO.PharmacyUpdateGLoc(pharmacy.Id, "44.65,-63.57", out err));
            Assert.Equal("44.65,-63.57", PharmacyDAO.PharmacyGetById(pharmacy.Id, out err).gLoc);
            Assert.True(PharmacyDAO.PharmacyDeleteById(pharmacy.Id, out err));
            // After deletion, GetById returns an object with Id -1 and the search finds nothing.
            Assert.Equal(-1, PharmacyDAO.PharmacyGetById(pharmacy.Id, out err).Id);
            Assert.Empty(PharmacyDAO.PharmacySearch(_orgId.ToString(), out err));
            Assert.Null(err);
        }

        [Fact]
        public void ADeviceIsAssignedToAUserForAPeriodAndFoundByItsDeviceId()
        {
            int user = AddUser("Keller");
            var device = DeviceDAO.DeviceSave(new Device { OrgId = _orgId, Name = "Kiosk " + _orgId, Value1 = "lobby" }, out Exception err);
            Assert.Null(err);
            // A provider assignment running from today for seven days.
            var assignment = DeviceDAO.DeviceAssignmentSave(new DeviceAssignment { TheDevice = device, AssigneeType = PeopleTypes.Provider, Assignee = new ClassBase { Id = user },
                DateFrom = DateTime.Today, DateTo = DateTime.Today.AddDays(7) }, out err);

            // The -1 cast to DeviceType is passed as the type, with a date window that covers the
            // assignment.
            var listed = Assert.Single(DeviceDAO.DeviceAssignmentGet(_orgId, -1, (DeviceType)(-1), PeopleTypes.Provider, user, DateTime.MinValue, DateTime.Today.AddYears(1), out err));
            Assert.Null(err);
            // The assignee reads back as a User with its last name, not only the id it was saved
            // with.
            Assert.Equal((assignment.Id, device.Name, "Keller"), (listed.Id, listed.TheDevice.Name, ((User)listed.Assignee).LastName));
            // A window starting on day eight lies after DateTo, and the call returns null rather
            // than an empty list.
            Assert.Null(DeviceDAO.DeviceAssignmentGet(_orgId, device.Id, (DeviceType)(-1), PeopleTypes.All, -1, DateTime.Today.AddDays(8), DateTime.Today.AddYears(1), out err));
            Assert.Equal(assignment.Id, DeviceDAO.DeviceAssignmentGetById(assignment.Id, out err).Id);
            Assert.Equal(DateTime.Today.AddDays(7), DeviceDAO.DeviceAssignmentGetByDeviceId(device.Id, out err).DateTo);

            Assert.True(DeviceDAO.DeviceSetTokenNumber(device.Id, "push-" + _orgId, out err));
            Assert.True(DeviceDAO.DeviceSetDeviceID(device.Id, "dev-" + _orgId, out err));
            Assert.True(DeviceDAO.DeviceUpdateStatus(device.Id, StatusType.Hidden, out err));
            // The device id is looked up in upper case and still found, hidden status and all.
            var byDeviceId = DeviceDAO.DeviceGetByDeviceID("DEV-" + _orgId, out err);
            Assert.Equal((device.Id, "push-" + _orgId, StatusType.Hidden), (byDeviceId.Id, byDeviceId.TokenNumber, byDeviceId.Status));
            // The device, saved without a type, is listed under PC for all statuses; the hidden
            // device gives null for the active list.
            Assert.Equal(new[] { device.Id }, DeviceDAO.DeviceGet(_orgId, DeviceType.PC, StatusType.All, out err).Select(d => d.Id));
            Assert.Null(DeviceDAO.DeviceGet(_orgId, DeviceType.PC, StatusType.Active, out err));

            Assert.True(DeviceDAO.DeviceAssignmentDelete(assignment.Id, out err));
            // After deletion, the assignment lookup returns null.
            Assert.Null(DeviceDAO.DeviceAssignmentGetById(assignment.Id, out err));
            Assert.Null(err);
        }

        [Fact]
        public void ADeviceOfNoOrganisationIsListedUnderNoneAndAClearedDeviceIdFindsNothing()
        {
            var device = DeviceDAO.DeviceSave(new Device { Name = "Tablet " + _orgId }, out Exception err);
            DeviceDAO.DeviceAssignmentSave(new DeviceAssignment { TheDevice = device, AssigneeType = PeopleTypes.Client, Assignee = new ClassBase { Id = _clientId } }, out err);
            DeviceDAO.DeviceAssignmentSave(new DeviceAssignment { TheDevice = device, AssigneeType = PeopleTypes.Client, Assignee = new ClassBase { Id = _clientId + 1 } }, out err);
            DeviceDAO.DeviceSetDeviceID(device.Id, "tab-" + _orgId, out err);

            Assert.Contains(device.Id, DeviceDAO.DeviceGet(0, DeviceType.PC, StatusType.Active, out err).Select(d => d.Id));
            // Organisation -1 and a window from DateTime.MinValue to today count both undated
            // assignments.
            Assert.Equal(2, DeviceDAO.DeviceAssignmentGet(-1, device.Id, DeviceType.PC, PeopleTypes.All, -1, DateTime.MinValue, DateTime.Today, out err).Count);
            Assert.True(DeviceDAO.DeviceSetDeviceID(device.Id, "", out err));
            // Removing every assignment of the device at once; the lookup below then returns null.
            Assert.True(DeviceDAO.DeviceAssignmentDeleteAllForDeviceId(device.Id, out err));

            Assert.Null(DeviceDAO.DeviceGetByDeviceID("tab-" + _orgId, out err));
            Assert.Null(DeviceDAO.DeviceAssignmentGetByDeviceId(device.Id, out err));
            Assert.Null(err);
        }
    }
}
