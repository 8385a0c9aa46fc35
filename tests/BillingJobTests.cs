/*
 * Runs billing calls through ServiceCodeDAO and ServiceBillDAO against a live database. The
 * constructor stores an office, a provider and a patient under a random organisation id. The Item,
 * Invoice and Pay helpers build bill items, save invoices with BillSaveAll and post payments with
 * PaymentSave. Each test then reads records back or asks for balances and compares the amounts.
 * xUnit creates a new instance for each test, so each test draws its own organisation id and does
 * not see rows from other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.DB.Financial;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Billing through ServiceCodeDAO and ServiceBillDAO on a standalone terminal against the SQL Server
    /// stand-in: service codes and their fees, invoices, payments, refunds, rollbacks and the balances the
    /// database works out. Each test works under ids of its own, so runs can repeat.
    /// </summary>
    public class BillingJobTests
    {
        /// <summary>
        /// One generator shared by all instances. The field initialiser below runs once per test
        /// instance, so each test gets a fresh organisation id.
        /// </summary>
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _offId;
        private readonly int _userId;
        private readonly int _clientId;

        public BillingJobTests()
        {
            // This is set on the type rather than on an instance, so it also stays in force for
            // later tests. It is assigned before the records below are saved.
            AppSettings.NetworkType = NetworkType.Single;
            // The office (invoices start at its number 500), the provider and the patient that the bill reads join.
            _offId = TestData.SaveOffice(_orgId, "Main", iFirstInvoiceNo: 500).Id;
            _userId = TestData.SaveUser(_orgId, "Ben", "Ray", _offId).Id;
            _clientId = TestData.SavePatient(_orgId, "Ann", "Lee").Id;
        }

        /// <summary>
        /// Builds an unsaved item in which the patient's share equals the full amount. The service
        /// code id is random in 1 to 999, and any payments passed become the item's payment list.
        /// For example, Item(40, p) gives an item of 40 that carries p.
        /// </summary>
        private ServiceBillItem Item(double iAmount, params ServicePayment[] iPayments)
        {
            return new ServiceBillItem { Service = new ServiceCode { ServiceCodeId = Ids.Next(1, 1000) }, OrgId = _orgId, OffId = _offId, UserId = _userId,
                ClientId = _clientId, Amount = iAmount, ClientAmount = iAmount, Status = StatusType.Active, ServicePayments = iPayments.ToList() };
        }

        // An invoice for the patient with an item of 100 and one of 60, saved with BillSaveAll.
        private ServiceBill Invoice(int iGroupId = -1, Action<ServiceBill> iSet = null, params ServiceBillItem[] iItems)
        {
            // When no items are passed, the default pair of 100 and 60 is used, so the bill's
            // Amount is 160.
            var items = iItems.Length > 0 ? iItems.ToList() : new List<ServiceBillItem> { Item(100), Item(60) };
            var toSave = new ServiceBill { OrgId = _orgId, OffId = _offId, UserId = _userId, ByUserId = _userId, ClientId = _clientId,
                ClientGroupId = iGroupId, Amount = items.Sum(i => i.Amount), Status = StatusType.Active, BillItems = items };
            // iSet runs after the defaults and before the save. This lets a test add remarks,
            // diagnosis codes or a state code without extra parameters.
            iSet?.Invoke(toSave);
            var bill = ServiceBillDAO.BillSaveAll(toSave, out Exception err);
            // A save error fails the test at once, so callers can rely on getting back a stored
            // bill whose items carry ids.
            Assert.Null(err);
            return bill;
        }

        /// <summary>
        /// Posts a cash transaction on the bill for the test patient. A refund passes Refund as the
        /// type and the reversed payment's id as iRefId. The error is dropped, so tests that expect
        /// a refusal check the returned Id instead.
        /// </summary>
        private ServicePayment Pay(ServiceBill iBill, double iAmount, ServicePaymentTraxTypes iType = ServicePaymentTraxTypes.Deposit, int iRefId = -1)
        {
            return ServiceBillDAO.PaymentSave(new ServicePayment { ServiceBillId = iBill.Id, ForClientId = _clientId, ByClientId = _clientId, OrgId = _orgId,
                OffId = _offId, ProvUserId = _userId, Amount = iAmount, OrigAmount = iAmount, PaymentType = ServicePaymentGeneralTypes.Cash,
                TransactionType = iType, RefId = iRefId, Status = StatusType.Active, TimeOfPayment = DateTime.Now }, out Exception err);
        }

        [Fact]
        public void TwoServiceCodesComeBackWithTheirFeesInTheirFeeSchedule()
        {
            var main = ServiceCodeDAO.ServiceCodeGroupSave(new ServiceCodeGroup { ParentId = 0, Name = "Diagnostic", Status = StatusType.Active }, out Exception err);
            // The fee schedule's name carries the organisation id, which makes it distinct on each
            // run.
            var fees = ServiceCodeDAO.ServiceCodePricingGroupSave(new ServiceCodePricingGroup { Name = "Fees " + _orgId, ServiceCodeMainGroup = main, Status = StatusType.Active }, out err);
            string prefix = "X" + _orgId;
            var exam = TestData.SaveServiceCode(_orgId, _userId, prefix + "1", 100, fees.Id);
            TestData.SaveServiceCode(_orgId, _userId, prefix + "2", 60, fees.Id);

            // The search text is passed in lower case, while the codes were stored with an
            // upper-case X. The test still expects both codes back.
            var listed = ServiceCodeDAO.ServiceCodesGet(_orgId, _userId, prefix.ToLower(), fees.Id, -1, -1, -1, -1, out err);
            var byCode = ServiceCodeDAO.ServiceCodeGetByCode(_orgId, prefix + "1", fees.Id, -1, out err);
            var schedule = ServiceCodeDAO.ServiceCodePricingGroupGetById(fees.Id, out err);

            Assert.Null(err);
            // Ordering by code puts suffix 1 before suffix 2, so the fees come out as 100, then
            // 60.
            Assert.Equal(new[] { 100.0, 60.0 }, listed.OrderBy(c => c.Code).Select(c => c.PriceFrom));
            Assert.Equal(new[] { exam.Id, exam.ServiceCodeId, fees.Id }, new[] { byCode.Id, byCode.ServiceCodeId, byCode.ServiceCodePricingGroupId });
            Assert.Equal(main.Id, schedule.ServiceCodeMainGroup.Id);
            Assert.Equal("Service " + prefix + "1", ServiceCodeDAO.ServiceCodeGetById(exam.ServiceCodeId, fees.Id, -1, out err).Name);
        }

        [Fact]
        public void ACostOverrideForAnyGroupAppliesToEachUntilItIsDeleted()
        {
            // anyGroup has no service-code group, while oneGroup is limited to group 8. Both
            // belong to pricing group 3.
            var anyGroup = ServiceCodeDAO.CostOverrideSave(new ServiceCostOverride { OrgId = _orgId, ServiceCodePricingGroupId = 3, FeeCorrection = 10, Status = StatusType.Active }, out Exception err);
            var oneGroup = ServiceCodeDAO.CostOverrideSave(new ServiceCostOverride { OrgId = _orgId, ServiceCodePricingGroupId = 3, ServiceCodeGroupId = 8, FeeCorrection = 5, Status = StatusType.Active }, out err);

            // For group 8 both overrides apply, and the group-specific one is expected first.
            // Group 9 gets only the correction of 10 from anyGroup.
            var forGroup8 = ServiceCodeDAO.CostOverrideCalc(3, 8, 1, _orgId, _offId, _userId, 0, out err);
            var forGroup9 = ServiceCodeDAO.CostOverrideCalc(3, 9, 1, _orgId, _offId, _userId, 0, out err);
            bool deleted = ServiceCodeDAO.CostOverrideUpdateStatus(anyGroup.Id, StatusType.Deleted, out err);

            Assert.Null(err);
            Assert.Equal(new[] { oneGroup.Id, anyGroup.Id }, forGroup8.Select(o => o.Id));
            Assert.Equal(new[] { 10.0 }, forGroup9.Select(o => o.FeeCorrection));
            Assert.True(deleted);
            // With anyGroup deleted, group 9 is left with no override. An id of -5 matches
            // nothing, so that status update returns false.
            Assert.Empty(ServiceCodeDAO.CostOverrideCalc(3, 9, 1, _orgId, _offId, _userId, 0, out err));
            Assert.False(ServiceCodeDAO.CostOverrideUpdateStatus(-5, StatusType.Deleted, out err));
        }

        [Fact]
        public void AnInvoiceGetsTheOfficesNextNumberAndComesBackWithItsItemsAndPatient()
        {
            // The remarks contain a pipe character, and the diagnosis-code dictionary is expected
            // back as the JSON text {"1":"K02.1"} in DiagnosisCode.
            var first = Invoice(iSet: b => { b.Remarks = "Crown | bridge"; b.DiagnosisCodes["1"] = "K02.1"; b.StateCode = "NY"; });
            var second = Invoice();

            var loaded = ServiceBillDAO.GetBillById(first.Id, _orgId, true, out Exception err);
            var ofTheDay = ServiceBillDAO.ItemsGet("-1", -1, _clientId, _offId, _orgId, StatusType.Active, DateTime.Today, DateTime.Today.AddDays(1), false, -1, -1, -1, out err);

            Assert.Null(err);
            // The office was saved with first invoice number 500, so two invoices in a row get 500
            // and 501.
            Assert.Equal(new[] { 500, 501 }, new[] { first.InvoiceNo, second.InvoiceNo });
            Assert.Equal(new[] { "Ann", "Lee" }, new[] { loaded.ClientFirstName, loaded.ClientLastName });
            Assert.Equal(new[] { 100.0, 60.0 }, loaded.BillItems.Select(i => i.Amount));
            Assert.Equal(("Crown | bridge", "{\"1\":\"K02.1\"}", "NY"), (loaded.Remarks, loaded.DiagnosisCode, loaded.StateCode));
            // Each invoice has two items, so today's item list shows each invoice number twice, in
            // invoice order.
            Assert.Equal(new[] { 500, 500, 501, 501 }, ofTheDay.Select(i => i.InvoiceNo));
        }

        [Fact]
        public void APaymentAndItsRefundAreListedByBillAndByReference()
        {
            var bill = Invoice();
            var payment = Pay(bill, 50);
            var refund = Pay(bill, 20, ServicePaymentTraxTypes.Refund, payment.Id);
            // A starting balance of 25 stored for the patient alongside the bill. It is read back
            // by office and patient.
            var start = ServiceBillDAO.StartingBalanceSave(new StartingBalance { OrgId = _orgId, OffId = _offId, ClientId = _clientId, Amount = 25, Status = StatusType.Active }, out Exception err);

            var onBill = ServiceBillDAO.PaymentGetByBillId(bill.Id, _orgId, false, StatusType.Active, "-1", out err);
            // The type filter is the numeric value of Refund written as text, so only the refund
            // that points at the payment is expected.
            var refunds = ServiceBillDAO.PaymentGetByRefId(payment.Id, _orgId, StatusType.Active, ((short)ServicePaymentTraxTypes.Refund).ToString(), out err);
            var starts = ServiceBillDAO.StartingBalanceGet(_orgId, _offId, "-1", _clientId, out err);

            Assert.Null(err);
            Assert.Equal(new[] { 50.0, 20.0 }, onBill.Select(p => p.Amount));
            Assert.Equal(new[] { refund.Id }, refunds.Select(p => p.Id));
            Assert.Equal(new[] { start.Id }, starts.Select(s => s.Id));
            Assert.Equal(25.0, starts[0].Amount);
        }

        [Fact]
        public void TheDatabaseWorksOutTheBalanceFromTheInvoicePaymentAndRefund()
        {
            // A random client-group id gives this bill a family of its own, so
            // SnapshotGetByGroupId should find only this patient's snapshot.
            int family = Ids.Next(1000, int.MaxValue);
            var bill = Invoice(family);
            var payment = Pay(bill, 50);
            Pay(bill, 20, ServicePaymentTraxTypes.Refund, payment.Id);
            Assert.True(ServiceBillDAO.CalculateSnapshot(_orgId, _offId, family, _clientId, out Exception err));

            var balance = ServiceBillDAO.SnapshotGet(_clientId, _offId, _orgId, out err);
            var ofFamily = ServiceBillDAO.SnapshotGetByGroupId(family, _offId, _orgId, out err);
            // BillItems[1] is the 60 item from the default pair. This relies on BillSaveAll
            // returning the items in the order given, with their ids set.
            ServiceBillDAO.ItemUpdateStatus(_orgId, bill.BillItems[1].Id, StatusType.Deleted, true, out err);

            Assert.Null(err);
            // Worked through: billed is 100 + 60 = 160; credit is 50 paid minus 20 refunded = 30;
            // balance is 160 - 30 = 130.
            Assert.Equal(new[] { 160.0, 30.0, 130.0 }, new[] { balance.BilledPatient, balance.CreditPatient, balance.BalancePatient });
            Assert.Equal(new[] { balance.Id }, ofFamily.Select(s => s.Id));
            // Deleting the 60 item leaves 100 billed, so the balance becomes 100 - 30 = 70. The
            // next SnapshotGet is expected to show this without another CalculateSnapshot.
            Assert.Equal(70.0, ServiceBillDAO.SnapshotGet(_clientId, _offId, _orgId, out err).BalancePatient);
        }

        [Fact]
        public void APaymentOverWhatIsOwedIsRefusedAndAnInvoiceCarryingOneIsNotKept()
        {
            var bill = Invoice();
            // After 100 is paid, 60 of the 160 invoice is still owed.
            Pay(bill, 100);

            // 60.01 is one cent over what is owed, so the save is expected to be refused and to
            // return NEW_ID.
            var over = Pay(bill, 60.01);
            // An invoice of 40 whose item carries a payment of 45 is expected to be refused as a
            // whole. Its error is set, and its id and invoice number come back as -1.
            var overItem = ServiceBillDAO.BillSaveAll(new ServiceBill { OrgId = _orgId, OffId = _offId, UserId = _userId, ClientId = _clientId, Amount = 40,
                Status = StatusType.Active, BillItems = { Item(40, new ServicePayment { Amount = 45, ForClientId = _clientId, OrgId = _orgId, OffId = _offId }) } }, out Exception err);

            Assert.Equal(ClassBase.NEW_ID, over.Id);
            Assert.NotNull(err);
            Assert.Equal(new[] { -1, -1 }, new[] { overItem.Id, overItem.InvoiceNo });
            // Listing every status from DateTime.MinValue returns all of the patient's bills.
            // Finding only the first bill shows that the refused invoice was not stored.
            Assert.Equal(new[] { bill.Id }, ServiceBillDAO.GetBill("-1", -1, _clientId, _offId, _orgId, StatusType.All, DateTime.MinValue, DateTime.Today.AddDays(1),
                false, false, false, -1, -1, false, false, out err).Select(b => b.Id));
            // Exactly 60, the amount still owed, is accepted.
            Assert.Equal(60.0, Pay(bill, 60).Amount);
        }

        [Fact]
        public void ARolledBackOrDeletedPaymentIsLeftOutOfTheBillAndTheBalance()
        {
            var bill = Invoice();
            var payment = Pay(bill, 50);
            var other = Pay(bill, 40);

            // Rolling back 20.5 of the 50 payment leaves 29.5. Rolling back that 29.5 then takes
            // the payment to zero, and it no longer lists as active.
            Assert.True(ServiceBillDAO.PaymentRollBack(payment.Id, 20.5, _orgId, out Exception err));
            Assert.Equal(29.5, ServiceBillDAO.PaymentGetById(payment.Id, _orgId, StatusType.Active, "-1", out err).Amount);
            Assert.True(ServiceBillDAO.PaymentRollBack(payment.Id, 29.5, _orgId, out err));
            Assert.True(ServiceBillDAO.PaymentUpdateStatus(_orgId, other.Id, StatusType.Deleted, true, out err));

            var balance = ServiceBillDAO.SnapshotGet(_clientId, _offId, _orgId, out err);
            Assert.Empty(ServiceBillDAO.PaymentGetByBillId(bill.Id, _orgId, false, StatusType.Active, "-1", out err));
            // With one payment fully rolled back and the other deleted, credit is 0 and the whole
            // 160 is owed.
            Assert.Equal(new[] { 0.0, 160.0 }, new[] { balance.CreditPatient, balance.BalancePatient });
            // A rollback on a payment that is already at zero is expected to fail.
            Assert.False(ServiceBillDAO.PaymentRollBack(payment.Id, 1, _orgId, out err));
        }
    }
}
