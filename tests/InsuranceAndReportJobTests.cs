/*
 * Checks the insurance data layer and the practice reports end to end. Each test saves its rows
 * through the private helpers, reads them back through the getters and report queries, and
 * compares the stored values and totals with the figures it put in. The constructor sets
 * single-terminal mode, then saves an office, a provider and a patient under a random organisation
 * id. The helpers stamp those ids onto every carrier, policy, bill, payment and claim they build,
 * so rows from other runs stay out of the lists. Every helper that saves asserts that its out
 * error is null, so a failed save stops the test at the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Reports;
using BLUE.Abstract.Schedule;
using BLUE.DB.ChairSide;
using BLUE.DB.Financial;
using BLUE.DB.Reports;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Insurance (carriers, policies, patients' insurance and claims: InsuranceDAO) and the practice
    /// reports (ReportDAO) worked out from the bills and payments that ServiceBillDAO saves, on a
    /// standalone terminal against the SQL Server stand-in. Each test works under an organisation,
    /// an office, a provider and a patient of its own, so runs can repeat.
    /// </summary>
    public class InsuranceAndReportJobTests : IDisposable
    {
        /// <summary>
        /// Shared by all test instances, and each instance draws its own organisation id from it.
        /// </summary>
        private static readonly Random Ids = new Random();
        /// <summary>
        /// Fixed service day used as the base for item times, payment times and report ranges.
        /// Claim and chairside queries use the current date instead, because those rows are stamped
        /// when saved.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2031, 5, 12);
        /// <summary>
        /// The lower bound of 1000 keeps the id clear of 0 and -2, which Carrier takes as a shared
        /// organisation and as the default marker. The upper bound is exclusive, so the _orgId + 1
        /// used for a neighbouring organisation cannot overflow.
        /// </summary>
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _offId;
        private readonly int _userId;
        private readonly int _clientId;

        /// <summary>
        /// The order matters. The network type is set before any DAO call, and the office is saved
        /// before the user because the user is attached to _offId.
        /// </summary>
        public InsuranceAndReportJobTests()
        {
            AppSettings.NetworkType = NetworkType.Single;
            _offId = TestData.SaveOffice(_orgId, "Main office").Id;
            _userId = TestData.SaveUser(_orgId, "Ben", "Ray", _offId).Id;
            _clientId = TestData.SavePatient(_orgId, "Ann", "Lee").Id;
        }

        /// <summary>
        /// Only the server flag is reset, because one test turns it on and later tests must run as
        /// a standalone terminal again. The network type is set anew by each constructor.
        /// </summary>
        public void Dispose()
        {
            AppSettings.IsServer = false;
        }

        /// <summary>
        /// -2 means "this test's organisation", and 0 is used for a carrier shared by all
        /// organisations. CarrierId is the organisation id modulo 100000, so with an id of 1234567
        /// every carrier gets 34567, and the lookups by CarrierId below rely on that.
        /// </summary>
        private InsuranceCarrier Carrier(string iName, int iOrgId = -2, InsuranceNetworkTypes iNetwork = InsuranceNetworkTypes.CDCS)
        {
            var carrier = InsuranceDAO.CarrierSave(new InsuranceCarrier { OrgId = iOrgId == -2 ? _orgId : iOrgId, CarrierId = _orgId % 100000,
                Name = iName, Network = iNetwork, Status = StatusType.Active }, out Exception err);
            Assert.Null(err);
            return carrier;
        }

        /// <summary>
        /// Builds the policy without saving it. Insure stores it together with the patient's
        /// insurance, and SubscriberId is what PolicyGetBySubscriberId is later queried with.
        /// </summary>
        private InsurancePolicy Policy(InsuranceCarrier iCarrier, string iPlan, params InsuranceCodeCoverageItem[] iItems)
        {
            return new InsurancePolicy { OrgId = _orgId, OffId = _offId, SubscriberClientId = _clientId, SubscriberId = "S" + _orgId,
                InsuranceCarrierId = iCarrier.Id, PolicyPlanN = iPlan, Status = StatusType.Active, CodeCoverageItems = iItems.ToList() };
        }

        /// <summary>
        /// One save stores the patient's insurance and its nested policy. The tests read the policy
        /// id and the coverage item ids back from the returned object.
        /// </summary>
        private ClientInsurance Insure(InsurancePolicy iPolicy, InsuranceTypes iType = InsuranceTypes.Primary)
        {
            var insurance = InsuranceDAO.ClientInsuranceSave(new ClientInsurance { OrgId = _orgId, OffId = _offId, ClientId = _clientId,
                InsuranceType = iType, RelationToSubscr = RelationshipType.Self, ClientInsurancePolicy = iPolicy }, out Exception err);
            Assert.Null(err);
            return insurance;
        }

        /// <summary>
        /// The bill amount is the sum of its item amounts. For example, items of 100 + 0 and 300 +
        /// 200 give 600.
        /// </summary>
        private ServiceBill Bill(bool iEstimate, params ServiceBillItem[] iItems)
        {
            var bill = ServiceBillDAO.BillSaveAll(new ServiceBill { OrgId = _orgId, OffId = _offId, UserId = _userId, ClientId = _clientId,
                Amount = iItems.Sum(i => i.Amount), IsEstimate = iEstimate, Status = StatusType.Active, BillItems = iItems.ToList() }, out Exception err);
            Assert.Null(err);
            return bill;
        }

        /// <summary>
        /// The item amount is the patient share plus the insurance share, so Item(crown, 300, 200)
        /// is a 500 item.
        /// </summary>
        private ServiceBillItem Item(ServiceCode iCode, double iClient, double iIns, DateTime iServed, bool iLab = false)
        {
            return new ServiceBillItem { Service = iCode, OrgId = _orgId, OffId = _offId, UserId = _userId, ClientId = _clientId,
                Amount = iClient + iIns, ClientAmount = iClient, InsuranceAmount = iIns, Time_Service = iServed, IsLabService = iLab, Status = StatusType.Active };
        }

        /// <summary>
        /// A null bill gives ServiceBillId -1, a payment not tied to any bill. The receivables test
        /// expects such a payment to turn up as unallocated.
        /// </summary>
        private ServicePayment Pay(ServiceBill iBill, double iAmount, DateTime iPaid, ServicePaymentTraxTypes iType = ServicePaymentTraxTypes.Deposit,
            bool iIns = false, ServicePaymentGeneralTypes iPayType = ServicePaymentGeneralTypes.Cash)
        {
            var payment = ServiceBillDAO.PaymentSave(new ServicePayment { ServiceBillId = iBill == null ? -1 : iBill.Id, ForClientId = _clientId,
                ByClientId = _clientId, OrgId = _orgId, OffId = _offId, ProvUserId = _userId, Amount = iAmount, PaymentType = iPayType,
                TransactionType = iType, IsInsurancePayment = iIns, Status = StatusType.Active, TimeOfPayment = iPaid }, out Exception err);
            Assert.Null(err);
            return payment;
        }

        /// <summary>
        /// Group and subgroup ids pass straight through. The report test expects group 0 to be
        /// named Diagnostic and group 2 Restorative.
        /// </summary>
        private ServiceCode Code(string iCode, int iGroup, int iSubGroup)
        {
            var code = ServiceCodeDAO.ServiceCodeSave(new ServiceCode { Code = iCode, Name = "Service " + iCode, OrgId = _orgId, UserId = _userId,
                ServiceCodeGroupId = iGroup, ServiceCodeSubGroupId = iSubGroup, Status = StatusType.Active }, out Exception err);
            Assert.Null(err);
            return code;
        }

        /// <summary>
        /// iSent becomes TransStatus: 0 is listed as unsent and 1 as sent by the claim getters.
        /// Carrier ids of -1 mean no carrier.
        /// </summary>
        private ClaimTransaction Claim(ServiceBill iBill, int iPrimary, int iSecondary, int iSent = 0, EDI_Transactions iCode = EDI_Transactions.Claim)
        {
            var claim = InsuranceDAO.ClaimTransactionSave(new ClaimTransaction { OrgId = _orgId, OffId = _offId, UserId = _userId, ClientId = _clientId,
                ServiceBillId = iBill.Id, PriCarrierId = iPrimary, SecCarrierId = iSecondary, TransStatus = iSent, FormatVersion = CDAnetFormatVersion.Version_4,
                Transaction_Code = iCode, Status = StatusType.Active }, out Exception err);
            Assert.Null(err);
            return claim;
        }

        // Insurance carriers, policies, coverage and patient insurance
        [Fact]
        public void CarriersOfTheOrganisationAndTheSharedOnesAreListedByNameUntilDeleted()
        {
            // The names end in " " + _orgId so CarrierGetAll can be narrowed to this test's rows.
            // The third carrier belongs to a neighbouring organisation.
            var own = Carrier("Zeta Dental " + _orgId);
            var shared = Carrier("Alpha Shared " + _orgId, 0);
            var other = Carrier("Other Org " + _orgId, _orgId + 1);

            // Expected to hold this organisation's carrier and the shared one but not the other
            // organisation's, ordered by name, so "Alpha" comes before "Zeta".
            var all = InsuranceDAO.CarrierGetAll(_orgId, out Exception err).Where(c => c.Name.EndsWith(" " + _orgId)).ToList();
            Assert.Null(err);
            var byNet = InsuranceDAO.CarrierGetByCarrierIdNet(own.CarrierId, _orgId, InsuranceNetworkTypes.CDCS, out err);
            // A lookup on a network the carrier is not on is expected to return an object with Id
            // -1 rather than null.
            var onOtherNet = InsuranceDAO.CarrierGetByCarrierIdNet(own.CarrierId, _orgId, InsuranceNetworkTypes.ABC, out err);
            var ofOrg = InsuranceDAO.CarriersGetByCarrierId(own.CarrierId, _orgId, out err);
            // The delete comes after the reads above, so those lists still contain the carrier.
            // The final query shows it gone.
            Assert.True(InsuranceDAO.CarrierUpdateStatus(own.Id, _orgId, StatusType.Deleted, out err));

            Assert.Null(err);
            Assert.Equal(new[] { shared.Id, own.Id }, all.Select(c => c.Id));
            Assert.Equal(new[] { own.Id, -1 }, new[] { byNet.Id, onOtherNet.Id });
            Assert.Equal(new[] { own.Id }, ofOrg.Select(c => c.Id));
            // A lookup by row id is expected to return the other organisation's carrier even when
            // asked with this organisation's id.
            Assert.Equal(other.Name, InsuranceDAO.CarrierGetById(other.Id, _orgId, out err).Name);
            Assert.Equal(own.CarrierId, InsuranceDAO.CarrierGetByCarrierId(own.CarrierId, _orgId, out err).CarrierId);
            Assert.Equal(new[] { shared.Id }, InsuranceDAO.CarrierGetAll(_orgId, out err).Where(c => c.Name.EndsWith(" " + _orgId)).Select(c => c.Id));
        }

        [Fact]
        public void APolicyWithACoverageItemAttachedToThePatientComesBackWithItsCarrier()
        {
            var carrier = Carrier("Blue Plan");
            var insurance = Insure(Policy(carrier, "P-100", new InsuranceCodeCoverageItem { StartCode = 1000, EndCode = 1999, Max = 80,
                Classification = InsCodeClassTypes.Major, Description = "Crowns", ShoudSave = true }));
            int policyId = insurance.ClientInsurancePolicy.Id;
            // The plan adjustment is keyed by policy id alone. TotalDedPaid is stored and compared
            // as a string.
            var adjustment = InsuranceDAO.PlanAjustmentsSave(new InsurancePlanAjustments { PolicyId = policyId, PlanAjustAsOf = Day, TotalDedPaid = "50",
                Status = StatusType.Active }, out Exception err);

            // Should list the single insurance with its policy, the policy's carrier and its
            // coverage items.
            var listed = InsuranceDAO.ClientInsuranceGetByClientId(_clientId, _orgId, CompactType.Full, true, "-1", out err);
            var bySubscriber = InsuranceDAO.PolicyGetBySubscriberClientId(_clientId, _orgId, CompactType.Full, out err);
            var back = InsuranceDAO.PlanAjustmentsGetByPolId(policyId, out err);

            Assert.Null(err);
            Assert.Equal(new[] { insurance.Id }, listed.Select(i => i.Id));
            var policy = listed[0].ClientInsurancePolicy;
            Assert.Equal(new object[] { policyId, "P-100", "Blue Plan", InsuranceTypes.Primary }, new object[] { policy.Id, policy.PolicyPlanN, policy.Carrier.Name, listed[0].InsuranceType });
            // Each coverage item is flattened to "description:start-end:max", so the single item
            // reads "Crowns:1000-1999:80".
            Assert.Equal(new[] { "Crowns:1000-1999:80" }, policy.CodeCoverageItems.Select(c => c.Description + ":" + c.StartCode + "-" + c.EndCode + ":" + c.Max));
            Assert.Equal(new[] { policy.Id }, bySubscriber.Select(p => p.Id));
            Assert.Equal(policy.Id, InsuranceDAO.PolicyGetBySubscriberId("S" + _orgId, _orgId, CompactType.Full, out err).Id);
            // Maps a patient insurance id to its policy id. An unknown id gives 0, as the next
            // test checks.
            Assert.Equal(policy.Id, InsuranceDAO.GetPolicyId(insurance.Id, out err));
            Assert.Equal(new object[] { adjustment.Id, policyId, Day, "50" }, new object[] { back.Id, back.PolicyId, back.PlanAjustAsOf, back.TotalDedPaid });
        }

        [Fact]
        public void DeletedPoliciesCoverageAndInsuranceLeaveTheirListsAndTheTypeFilterHolds()
        {
            var carrier = Carrier("Green Cross");
            var primary = Insure(Policy(carrier, "P-1", new InsuranceCodeCoverageItem { StartCode = 1, EndCode = 9, ShoudSave = true }));
            var secondary = Insure(Policy(carrier, "P-2"), InsuranceTypes.Secondary);
            // The coverage item id comes from the saved policy, so the save is expected to fill in
            // item ids.
            int policyId = primary.ClientInsurancePolicy.Id, item = primary.ClientInsurancePolicy.CodeCoverageItems[0].Id;
            var adjustment = InsuranceDAO.PlanAjustmentsSave(new InsurancePlanAjustments { PolicyId = policyId, Status = StatusType.Active }, out Exception err);

            // Each delete is a status change. The rows stay readable by id afterwards.
            Assert.True(InsuranceDAO.PolicyUpdateStatus(policyId, StatusType.Deleted, out err));
            Assert.True(InsuranceDAO.CodeCoverageUpdateStatus(item, StatusType.Deleted, out err));
            Assert.True(InsuranceDAO.PlanAjustmentsUpdateStatus(adjustment.Id, StatusType.Deleted, out err));
            Assert.True(InsuranceDAO.ClientInsuranceUpdateStatus(secondary.Id, StatusType.Deleted, out err));

            Assert.Null(err);
            // The deleted policy is still returned, with Deleted status, but its deleted coverage
            // item is left out of its list.
            var policy = InsuranceDAO.PolicyGetById(policyId, _orgId, CompactType.Full, out err);
            Assert.Equal(StatusType.Deleted, policy.Status);
            Assert.DoesNotContain(item, policy.CodeCoverageItems.Select(c => c.Id));
            Assert.Equal(StatusType.Deleted, InsuranceDAO.PlanAjustmentsGetByPolId(policyId, out err).Status);
            // Only the deleted secondary insurance drops out. The primary stays listed although
            // its policy was deleted. With "2" in place of "-1" the list is expected to be empty.
            Assert.Equal(new[] { primary.Id }, InsuranceDAO.ClientInsuranceGetByClientId(_clientId, _orgId, CompactType.Full, false, "-1", out err).Select(i => i.Id));
            Assert.Empty(InsuranceDAO.ClientInsuranceGetByClientId(_clientId, _orgId, CompactType.Full, false, "2", out err));
            Assert.Equal(0, InsuranceDAO.GetPolicyId(-5, out err));
        }

        [Fact]
        public void APolicySavedOverAnotherOfTheSamePlanComesBackAsStored()
        {
            var carrier = Carrier("Orange Mutual");
            Insure(Policy(carrier, "P-7"));
            var second = Insure(Policy(carrier, "P-8"));
            var changed = second.ClientInsurancePolicy;
            int policyId = changed.Id;
            // The second policy is given the plan number of the first.
            changed.PolicyPlanN = "P-7";
            changed.Notes = "now the same plan";

            // The save runs in its own transaction that is rolled back, so nothing it writes
            // survives. The policy it returns is expected to keep plan "P-8" and empty notes, not
            // the values sent.
            var conn = ConnectionManager.SqlConnect();
            var trx = conn.BeginTransaction();
            var saved = InsuranceDAO.PolicySave(changed, conn, trx, out Exception err);
            trx.Rollback();
            conn.Close();
            // Saving the insurance again with the changed policy is expected to keep the same
            // policy row, still on plan "P-8".
            var relinked = InsuranceDAO.ClientInsuranceSave(second, out err);
            Assert.Null(err);
            // A new policy of a plan that is stored already is not linked.
            var again = InsuranceDAO.ClientInsuranceSave(new ClientInsurance { OrgId = _orgId, OffId = _offId, ClientId = _clientId,
                ClientInsurancePolicy = Policy(carrier, "P-7") }, out Exception againErr);

            // A new policy for a plan that is already stored fails with an error and an Id of -1.
            Assert.NotNull(againErr);
            Assert.Equal(-1, again.Id);
            Assert.Equal(new object[] { policyId, "P-8", "" }, new object[] { saved.Id, saved.PolicyPlanN, saved.Notes });
            Assert.Equal(new object[] { second.Id, policyId, "P-8" }, new object[] { relinked.Id, relinked.ClientInsurancePolicy.Id, relinked.ClientInsurancePolicy.PolicyPlanN });
        }

        // Insurance claims
        [Fact]
        public void AClaimForABillIsListedAsUnsentThenAsSentAndItsStatusChanges()
        {
            // A blank service code is enough for a bill that only needs to exist for the claim.
            var bill = Bill(false, Item(new ServiceCode(), 60, 40, Day));
            var claim = Claim(bill, 7, -1);

            var unsent = InsuranceDAO.ClaimTransactionGetByBillId(_offId, _orgId, bill.Id, false, out Exception err);
            Assert.Null(err);
            Assert.Equal(new[] { claim.Id }, unsent.Select(c => c.Id));
            // The same claim object is saved again as sent, with a reference number, which updates
            // the stored row.
            claim.TransStatus = 1;
            claim.TransRefNo = "R" + _orgId;
            InsuranceDAO.ClaimTransactionSave(claim, out err);
            Assert.Null(err);
            var sent = InsuranceDAO.ClaimTransactionGetByBillId(_offId, _orgId, bill.Id, true, out err);
            Assert.Null(err);
            Assert.Equal(new[] { claim.Id }, sent.Select(c => c.Id));
            // The organisation and office are fresh, so the office sequence number and the primary
            // carrier's count both start at 1.
            Assert.Equal(new object[] { "R" + _orgId, 7, 1, 1 }, new object[] { sent[0].TransRefNo, sent[0].PriCarrierId, sent[0].OffSeqNo, sent[0].PriCarrierTransCount });
            var byCode = InsuranceDAO.ClaimTransactionGetByBillIdTransCode(_offId, _orgId, bill.Id, EDI_SendTransactions.Claim, out err);
            Assert.Null(err);
            Assert.Equal(new[] { claim.Id }, byCode.Select(c => c.Id));
            var ofClient = InsuranceDAO.ClaimTransactionGetByClientId(_offId, _orgId, _clientId, true, out err);
            Assert.Null(err);
            var ofOffice = InsuranceDAO.ClaimTransactionGet(_offId, _orgId, true, out err);
            Assert.Null(err);
            // The same claim appears in both the patient list and the office list, so Distinct
            // collapses it to one id.
            Assert.Equal(new[] { claim.Id }, ofClient.Concat(ofOffice).Select(c => c.Id).Distinct());
            Assert.True(InsuranceDAO.ClaimTransactionUpdateStatus(claim.Id, StatusType.Deleted, out err));
            Assert.Null(err);
            // After the status change the claim is still readable by id, with Deleted status.
            Assert.Equal(StatusType.Deleted, InsuranceDAO.ClaimTransactionGetById(claim.Id, out err).Status);
            Assert.Null(err);

            // A reversal saved as sent is listed only under its own transaction code.
            var reversal = Claim(bill, 7, -1, 1, EDI_Transactions.Claim_Reversal);
            var reversals = InsuranceDAO.ClaimTransactionGetByBillIdTransCode(_offId, _orgId, bill.Id, EDI_SendTransactions.Claim_Reversal, out err);
            Assert.Null(err);
            Assert.Equal(new[] { reversal.Id }, reversals.Select(c => c.Id));
        }

        [Fact]
        public void ClaimsAreNumberedByOfficeAndCarrierAndFilteredByStatusUserAndTime()
        {
            var bill = Bill(false, Item(new ServiceCode(), 10, 90, Day));
            // The office sequence runs 1, 2, 3 across all claims. Each carrier keeps one count
            // over its primary and secondary roles. Carrier 8 is secondary on the first claim (1)
            // and primary on the second (2). Carrier 7 is primary on the first (1) and on the
            // third (2). No secondary carrier counts 0.
            var first = Claim(bill, 7, 8);
            var second = Claim(bill, 8, -1, 1);
            var third = Claim(bill, 7, -1, 1);
            // The third claim is deleted only after it has been numbered, so its numbers stay as
            // assigned.
            InsuranceDAO.ClaimTransactionUpdateStatus(third.Id, StatusType.Deleted, out Exception err);

            // Only the second claim matches this user, sent status, Active and today's window. The
            // first is unsent and the third is deleted.
            var sentActive = InsuranceDAO.ClaimTransactionGet(_userId.ToString(), _offId, _orgId, "1", StatusType.Active, "-1", "-1", DateTime.Today, DateTime.Today.AddDays(1), out err);
            var otherUser = InsuranceDAO.ClaimTransactionGet((_userId + 1).ToString(), _offId, _orgId, "-1", StatusType.Active, "-1", "-1", DateTime.Today, DateTime.Today.AddDays(1), out err);
            var tomorrow = InsuranceDAO.ClaimTransactionGet("-1", _offId, _orgId, "-1", StatusType.Active, "-1", "-1", DateTime.Today.AddDays(1), DateTime.Today.AddDays(2), out err);

            Assert.Null(err);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { first.OffSeqNo, second.OffSeqNo, third.OffSeqNo });
            Assert.Equal(new[] { 1, 1, 2, 2, 0 }, new[] { first.PriCarrierTransCount, first.SecCarrierTransCount, second.PriCarrierTransCount, third.PriCarrierTransCount, third.SecCarrierTransCount });
            Assert.Equal(new[] { second.Id }, sentActive.Select(c => c.Id));
            Assert.Empty(otherUser.Concat(tomorrow));
            Assert.Equal(second.Id, InsuranceDAO.ClaimTransactionGetByOffSeqNo(_offId, _orgId, 2, out err).Id);
        }

        // Practice reports
        [Fact]
        public void TheReportsOfARangeAddUpToTheBillsPaymentsAndAppointmentsSavedInIt()
        {
            // Group 0 is the exam code and group 2 the crown code. The subgroup numbers are passed
            // as they stand.
            var exam = Code("E" + _orgId, 0, 100);
            var crown = Code("K" + _orgId, 2, 105);
            var bill = Bill(false, Item(exam, 100, 0, Day.AddHours(9)), Item(crown, 300, 200, Day.AddHours(10), true));
            // The estimate bill and the bill from the day before fall outside what the reports of
            // the range count.
            Bill(true, Item(exam, 1000, 0, Day.AddHours(11)));
            Bill(false, Item(exam, 70, 0, Day.AddDays(-1)));
            Pay(bill, 150, Day.AddHours(12));
            Pay(bill, 200, Day.AddHours(13), iIns: true, iPayType: ServicePaymentGeneralTypes.Cheque_Ins);
            Pay(bill, 30, Day.AddHours(14), ServicePaymentTraxTypes.Refund);
            // Paid the following day, outside the range queried, so it is not counted.
            Pay(bill, 40, Day.AddDays(1));
            ScheduleDAO.AppointmentSave(new Appointment { OfficeId = _offId, ClientId = _clientId, CalendarId = 1, ProviderId = _userId, AppFrom = Day.AddHours(9),
                AppTo = Day.AddHours(9.5), Options = "0,0,0,0", Status = AppStatusType.Open }, out Exception err);
            string off = _offId.ToString(), user = _userId.ToString();

            var fees = ReportDAO.ReportGet(_orgId, off, user, Day, Day.AddDays(1), GetReportTypes.FEE_AND_PAYMENT, out err);
            var booked = ReportDAO.ReportGet(_orgId, off, user, Day, Day.AddDays(1), GetReportTypes.APPOINTMENT, out err);
            var groups = ReportDAO.ReportGet(_orgId, off, "-1", Day, Day.AddDays(1), GetReportTypes.SERVICE_CODE_GROUP, out err);
            var codes = ReportDAO.ReportGet(_orgId, off, user, Day, Day.AddDays(1), GetReportTypes.SERVICE_CODES_DETAILED, out err);
            double collected = ReportDAO.ReportGetCollected(_orgId, off, _userId, Day, Day.AddDays(1), out err);
            var lines = ReportDAO.BillingReportGet(_orgId, _offId, user, Day, Day.AddDays(1), GetBillingReportTypes.FEE_AND_PAYMENT, out err);

            Assert.Null(err);
            // Traced: amount 100 + 500 = 600, patient share 100 + 300 = 400, insurance share 200.
            // Lab is 500 because only the crown item is a lab service. Payments are 150 + 200 − 30
            // = 320, with the refund subtracted.
            Assert.Equal(new[] { "600:400:200:500:320" }, fees.Select(f => f.Amount + ":" + f.ClientAmount + ":" + f.InsAmount + ":" + f.Lab + ":" + f.Payment));
            // The provider name is expected in the form Tools.GetFullName gives for "0|Ben|Ray".
            Assert.Equal(new object[] { Day, _userId, Tools.GetFullName("0|Ben|Ray") }, new object[] { fees[0].Date_Service, fees[0].UserId, fees[0].UserFullName });
            Assert.Equal(new[] { "Diagnostic:100:1", "Restorative:500:1" }, groups.Select(g => g.CodeGroupName + ":" + g.Amount + ":" + g.Count));
            Assert.Equal(new[] { "Service E" + _orgId, "Service K" + _orgId }, codes.Select(c => c.ServiceName));
            Assert.Equal(320, collected);
            // One open appointment from 9:00 to 9:30 gives a count of 1 and a duration of 30.
            Assert.Equal(new[] { "1:30:Open" }, booked.Select(b => b.Count + ":" + b.Duration + ":" + b.AppStatus));
            Assert.Equal(600, lines.Sum(l => l.Amount));
            // The first two lines are the two bill items. The payment lines then show the cash
            // payment as 150, the insurance payment as 0 patient payment, and the refund as −30.
            Assert.Equal(new[] { 150.0, 0, -30 }, lines.Skip(2).Select(l => l.ClientPayment));
            Assert.Equal(new[] { "Ann", bill.InvoiceNo.ToString() }, new[] { lines[0].ClientFirstName, lines[2].InvoiceNo.ToString() });
        }

        [Fact]
        public void ReceivablesReconciliationsAndAllocationsFollowTheMoneyRules()
        {
            var exam = Code("E" + _orgId, 0, 100);
            var crown = Code("K" + _orgId, 2, 105);
            var filling = Code("F" + _orgId, 2, 104);
            // Amount 100 + 500 + 50 = 650, patient share 450, insurance share 200.
            var bill = Bill(false, Item(exam, 100, 0, Day), Item(crown, 300, 200, Day), Item(filling, 50, 0, Day));
            // Insuring the patient lets the insurance receivable show the carrier's name.
            Insure(Policy(Carrier("Red Shield"), "P-3"));
            Pay(bill, 150, Day);
            Pay(bill, 120, Day, iIns: true, iPayType: ServicePaymentGeneralTypes.Cheque_Ins);
            Pay(bill, 20, Day, ServicePaymentTraxTypes.Refund);
            Pay(bill, 10, Day, iPayType: ServicePaymentGeneralTypes.Adjustment);
            // A deposit tied to no bill, which the unallocated report picks up.
            Pay(null, 90, Day);
            string user = _userId.ToString();

            var owedByPatient = ReportDAO.ReceivableReportGet(_orgId, _offId, user, Day, Day.AddDays(1), false, out Exception err);
            var owedByInsurance = ReportDAO.ReceivableReportGet(_orgId, _offId, user, Day, Day.AddDays(1), true, out err);
            var byWay = ReportDAO.BillingReportGet(_orgId, _offId, user, Day, Day.AddDays(1), GetBillingReportTypes.RECONCILIATION, out err);
            var byUser = ReportDAO.BillingReportGet(_orgId, -1, "-1", Day, Day.AddDays(1), GetBillingReportTypes.USERS_RECONCILIATION, out err);
            var range = ReportDAO.BillingReportGetByRange(_orgId, _offId, user, Day, Day.AddDays(1), "F" + _orgId, "K" + _orgId, out err);
            var unallocated = ReportDAO.PaymentReportGet(_orgId, _offId, user, Day, Day.AddDays(1), GetPaymentReportTypes.UNALLOCATED_PAYMENT, out err);
            var allocated = ReportDAO.PaymentReportGet(_orgId, _offId, user, Day, Day.AddDays(1), GetPaymentReportTypes.ALLOCATED_DEPOSIT, out err);

            Assert.Null(err);
            // Patient payments traced: 150 + 90 unallocated − 20 refund + 10 adjustment = 230.
            Assert.Equal(new[] { "450:230:Ann" }, owedByPatient.Select(r => r.ClientAmount + ":" + r.ClientPayment + ":" + r.ClientFirstName));
            Assert.Equal(new[] { "200:120:Red Shield" }, owedByInsurance.Select(r => r.InsAmount + ":" + r.InsPayment + ":" + r.CarrierName));
            // The refund keeps the default Cash type, so Cash shows 150 + 90 = 240 paid and 20
            // refunded. The adjustment is reported in its own column with 0 paid.
            Assert.Equal(new[] { "Cash:240:20:0", "Cheque_Ins:120:0:0", "Adjustment:0:0:10" }, byWay.Select(r => r.PaymentType + ":" + r.Payment + ":" + r.Refund + ":" + r.Adjustment));
            // Queried for all offices and users with -1. Payments are 240 cash + 120 insurance =
            // 360.
            Assert.Equal(new[] { "650:360:20:10" }, byUser.Select(r => r.Amount + ":" + r.Payment + ":" + r.Refund + ":" + r.Adjustment));
            // The range "F…" to "K…" takes the filling and crown codes but not "E…". The report
            // order is not asserted, so the codes are sorted first.
            Assert.Equal(new[] { "F" + _orgId, "K" + _orgId }, range.Select(r => r.ServiceCode).OrderBy(c => c));
            Assert.Equal(new[] { "90:90" }, unallocated.Select(r => r.Payment + ":" + r.Amount));
            // Allocated amounts are signed, so the refund appears as −20.
            Assert.Equal(new[] { 150.0, 120, -20, 10 }, allocated.Select(r => r.Amount));
        }

        [Fact]
        public void OnTheServerTheChairsideAndSubgroupReportsCountWhatWasShownAndBilled()
        {
            // Two codes in group 2 under different subgroups. The subgroup report below should
            // give one amount for each.
            Bill(false, Item(Code("K" + _orgId, 2, 105), 300, 0, Day), Item(Code("B" + _orgId, 2, 109), 80, 0, Day));
            var main = PCategoryDAO.Insert(new PCategory { ParentId = Ids.Next(100000, int.MaxValue), Title = "Surgery" }, 1, out Exception err);
            var sub = PCategoryDAO.Insert(new PCategory { ParentId = main.Id, Title = "Implants" }, 1, out err);
            var shown = PPresentationDAO.PresentationSave(new PPresentation { categoryId = sub.Id, title = "Implant basics", type = PresentationType.Slides }, _orgId, false, false, 1, out err);
            // Viewing the presentation for the patient leaves the history entry that the chairside
            // reports read.
            PPresentationDAO.GetByPresIdForView(_orgId, _offId, shown.Id, 1, _userId, _clientId, 0, PurposeOfView.View, out err);
            string off = _offId.ToString();

            // The same query returns nothing on a standalone terminal and finds the entry once
            // IsServer is set. Dispose turns the flag off again.
            var standalone = ReportDAO.ChairsideHistoryReport(_orgId, off, -1, DateTime.Today, DateTime.Today.AddDays(1), "1", out err);
            AppSettings.IsServer = true;
            var history = ReportDAO.ChairsideHistoryReport(_orgId, off, -1, DateTime.Today, DateTime.Today.AddDays(1), "1", out err);
            var popularity = ReportDAO.ChairsideReportPopularitybyCategory(_orgId, off, _userId, DateTime.Today, DateTime.Today.AddDays(1), "1,3", out err);
            var subgroups = ReportDAO.CloudentReportGetProductionSubSubCodeGroups(_orgId, off, _userId, Day, Day.AddDays(1), 2, out err);

            Assert.Null(err);
            Assert.Empty(standalone);
            Assert.Equal(new object[] { _clientId, ActionTypes.Shown_Presentation, shown.Id, "Implant basics", "Implants" },
                new object[] { history[0].ClientId, history[0].Action, history[0].RefId, history[0].RefDetail, history[0].RefCategoryName });
            Assert.Equal(new object[] { shown.Id, sub.Id, "Implants", main.Id, "Surgery" },
                new object[] { popularity[0].Id, popularity[0].SubCatergoryId, popularity[0].SubCategoryName, popularity[0].MainCategoryId, popularity[0].MainCategoryName });
            // The subgroup order is not asserted, so the amounts are sorted before being compared
            // with 300 and 80.
            Assert.Equal(new[] { 300.0, 80 }, subgroups.Select(s => s.Item1).OrderByDescending(a => a));
        }
    }
}
