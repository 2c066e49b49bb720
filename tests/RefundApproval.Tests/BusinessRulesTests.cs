/*
 * Drives the refund business components directly against a data file that TestData.Open writes for
 * each test; its first argument sets whether advanced approval is required. Single approvals are
 * checked through the Load helper, and sets of approvals through the RefundApprovalCollection
 * loaders, comparing keys in load order. Writes are proven by reopening the same file with
 * RefundData.Open and loading again. Each decision method is expected to return INVALIDSelection
 * when the approval is not in a state that method accepts.
 */
using System.Data;
using System.Linq;
using NSXRefundApproval.Server.Business.RefundApproval;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Xunit;

namespace Welririx.Billing.Tests
{
    // The rules of the refund business components, on each test's own data file.
    public class BusinessRulesTests
    {
        /// <summary>
        /// Shared by every test in the class; the tests match them against the submitter and
        /// reviewer names given to TestData.Approval.
        /// </summary>
        private static readonly IAccessUser m_Sam = new AccessUser("sam");
        private static readonly IAccessUser m_Rita = new AccessUser("rita");

        private static RefundApproval Load(int p_iKey, IAccessUser p_user)
        {
            RefundApproval refundApproval = new RefundApproval(p_user) { RefundDetailApprovalKey = p_iKey };
            Assert.True(refundApproval.LoadByKey().IsSuccess);
            return refundApproval;
        }

        /// <summary>
        /// Keys come back in the order the collection enumerates them, so the assertions also check
        /// ordering.
        /// </summary>
        private static int[] Keys(RefundApprovalCollection p_refundApprovals)
        {
            return p_refundApprovals.Select(a => a.RefundDetailApprovalKey).ToArray();
        }

        [Fact]
        public void LoadByKeyReadsTheApprovalItsRefundAndAccountOrFindsNoData()
        {
            // Refund 1 gets 2 as its second argument, and the test expects it to resolve to
            // account 1002 on billing cycle C2, with the descriptions of the HIGH priority and of
            // the reason.
            TestData.Open(false, TestData.Refund(1, 2, 50m, "HIGH", "CR", "Submitted"), TestData.Approval(1, 1, "Submitted", "sam", "rita"));

            RefundApproval refundApproval = Load(1, m_Sam);
            Assert.Equal("1002", refundApproval.Refund.Account.Number);
            Assert.Equal("C2", refundApproval.Refund.Account.BillingCycle.Code);
            Assert.Equal("High", refundApproval.Refund.Priority.Description);
            Assert.Equal("Overpayment", refundApproval.Refund.Reason.Description);
            Assert.Equal("rita", refundApproval.ApprovalBy.Name);

            // Key 9 has no row, yet the result is still a success, carrying the no-data flag
            // rather than an error.
            Result missing = new RefundApproval(m_Sam) { RefundDetailApprovalKey = 9 }.LoadByKey();
            Assert.True(missing.IsSuccess && missing.IsNoDataFound);
        }

        [Fact]
        public void ApproveAndRejectDecideAPendingRefundOnlyAndWriteTheFile()
        {
            // Approval 1 names max as reviewer, yet rita approves it below, and after the reload
            // the test expects rita as ApprovalBy.
            string sPath = TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Refund(2, 1, 60m, "LOW", "CR", "Submitted"),
                TestData.Approval(1, 1, "Submitted", "sam", "max"), TestData.Approval(2, 2, "Resubmitted", "sam", "rita"));

            RefundApproval approved = Load(1, m_Rita);
            approved.ApprovalComments.Text = "fine";
            Assert.True(approved.ApprovePendingRefund().IsSuccess);
            RefundApproval rejected = Load(2, m_Rita);
            Assert.True(rejected.RejectPendingRefund().IsSuccess);

            // Reopening the same file makes the following loads read what the two decisions wrote.
            RefundData.Open(sPath);
            approved = Load(1, m_Rita);
            Assert.Equal(ApprovalStatus.Approved, approved.Status);
            Assert.Equal("rita", approved.ApprovalBy.Name);
            Assert.Equal("fine", approved.ApprovalComments.Text);
            Assert.NotEqual(NullDefault.DateTimeDefault, approved.ApprovalDateTime);
            // The approval's own status becomes Approved, while its refund takes the separate
            // Approve value; a rejection likewise sets the refund to Reject.
            Assert.Equal(ApprovalStatus.Approve, approved.Refund.Status);
            Assert.Equal(ApprovalStatus.Reject, Load(2, m_Rita).Refund.Status);

            // Deciding a second time fails in both directions: an approved approval cannot be
            // rejected, and a rejected one cannot be approved.
            Assert.Equal(RefundApproval.INVALIDSelection, approved.RejectPendingRefund().Code);
            Assert.Equal(RefundApproval.INVALIDSelection, Load(2, m_Rita).ApprovePendingRefund().Code);
        }

        [Fact]
        public void CancelWithdrawsAPendingRequestOnly()
        {
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"),
                TestData.Approval(1, 1, "Submitted", "sam", "rita"), TestData.Approval(2, 1, "Approved", "sam", "rita"));

            // Cancelling removes the approval, so loading key 1 again finds no data; approval 2 is
            // already Approved, so cancelling it is refused.
            Assert.True(Load(1, m_Sam).CancelPendingRefund().IsSuccess);
            Assert.True(new RefundApproval(m_Sam) { RefundDetailApprovalKey = 1 }.LoadByKey().IsNoDataFound);
            Assert.Equal(RefundApproval.INVALIDSelection, Load(2, m_Sam).CancelPendingRefund().Code);
        }

        [Fact]
        public void DoneHidesADisplayedReviewedRefundOnly()
        {
            // Approval 1 is Approved and displayed, 2 is still Submitted, and 3 is Rejected but
            // created with false, which the expectations treat as not displayed.
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Approve"),
                TestData.Approval(1, 1, "Approved", "sam", "rita"), TestData.Approval(2, 1, "Submitted", "sam", "rita"),
                TestData.Approval(3, 1, "Rejected", "sam", "rita", false));

            RefundApproval done = Load(1, m_Sam);
            Assert.True(done.DonePendingRefund().IsSuccess);
            Assert.False(done.IsDisplayed);
            // A second Done on the now hidden approval is refused, as is Done on a pending
            // approval or on a hidden rejection.
            Assert.Equal(RefundApproval.INVALIDSelection, done.DonePendingRefund().Code);
            Assert.Equal(RefundApproval.INVALIDSelection, Load(2, m_Sam).DonePendingRefund().Code);
            Assert.Equal(RefundApproval.INVALIDSelection, Load(3, m_Sam).DonePendingRefund().Code);
        }

        [Fact]
        public void ResubmitAsksTheSameReviewerAgainForADisplayedRejectedRefundOnly()
        {
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Reject"), TestData.Refund(2, 1, 60m, "LOW", "CR", "Approve"),
                TestData.Approval(1, 1, "Rejected", "sam", "rita"), TestData.Approval(2, 2, "Approved", "sam", "rita"));

            RefundApproval rejected = Load(1, m_Sam);
            Assert.True(rejected.ResubmitRejectedRefund("invoice attached").IsSuccess);
            Assert.False(rejected.IsDisplayed);
            // The resubmission is a new approval with the next free key, 3, on the same refund and
            // with the same submitter and reviewer.
            RefundApproval resubmitted = Load(3, m_Sam);
            Assert.Equal(ApprovalStatus.Resubmitted, resubmitted.Status);
            Assert.Equal(1, resubmitted.Refund.RefundKey);
            Assert.Equal("sam", resubmitted.SubmittedBy.Name);
            Assert.Equal("rita", resubmitted.ApprovalBy.Name);
            Assert.Equal("invoice attached", resubmitted.SubmissionComments.Text);
            Assert.True(resubmitted.IsDisplayed);
            // Resubmitting moves the refund back from Reject to Submitted, and the refund then
            // lists both of its approvals, 1 and 3.
            Assert.Equal(ApprovalStatus.Submitted, resubmitted.Refund.Status);
            Assert.Equal(new[] { 1, 3 }, rejected.Refund.RefundApprovals.Cast<IRefundApproval>().Select(a => a.RefundDetailApprovalKey));

            // The original rejection is now hidden, so it cannot be resubmitted twice; an approved
            // refund cannot be resubmitted at all.
            Assert.Equal(RefundApproval.INVALIDSelection, rejected.ResubmitRejectedRefund("again").Code);
            Assert.Equal(RefundApproval.INVALIDSelection, Load(2, m_Sam).ResubmitRejectedRefund("again").Code);
        }

        [Fact]
        public void ToReviewLoadsOwnOrAllPendingNarrowedByTheCriteria()
        {
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Refund(2, 2, 60m, "LOW", "DEP", "Submitted"),
                TestData.Refund(3, 1, 70m, "HIGH", "CR", "Approve"),
                TestData.Approval(1, 1, "Submitted", "sam", "rita"), TestData.Approval(2, 2, "Resubmitted", "sam", "max"),
                TestData.Approval(3, 3, "Approved", "sam", "rita"));
            // rita reviews approvals 1 and 3, of which 3 is already Approved; approval 2 is
            // pending for max.
            RefundApprovalCollection refundApprovals = new RefundApprovalCollection(m_Rita);

            // Own pending keeps only rita's pending approval, 1; all pending adds max's approval 2
            // but never the approved 3.
            refundApprovals.LoadOwnPendingRefundsToReview(new DBOperativeCollection());
            Assert.Equal(new[] { 1 }, Keys(refundApprovals));
            refundApprovals.LoadAllPendingRefundsToReview(new DBOperativeCollection());
            Assert.Equal(new[] { 1, 2 }, Keys(refundApprovals));
            // Each criterion, whether priority, line item code or billing cycle, matches only
            // refund 2, so every pass must leave exactly approval 2.
            foreach (string[] criterion in new[] { new[] { "RefundApproval.Refund.Priority", "LOW" },
                new[] { "RefundApproval.Refund.RefundLineItemSetup.Code", "DEP" }, new[] { "RefundApproval.Refund.Account.BillingCycle", "C2" } })
            {
                refundApprovals.LoadAllPendingRefundsToReview(new DBOperativeCollection { new IDOperativeByCommonID("Billing", criterion[0], ComparisonOperator.Equal, criterion[1]) });
                Assert.Equal(new[] { 2 }, Keys(refundApprovals));
            }
        }

        [Fact]
        public void ToReviewPagerFillsTheAdvancedGridColumnsAndTheLastAction()
        {
            TestData.Open(true, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Refund(2, 2, 60m, "LOW", "DEP", "Submitted"),
                TestData.Approval(1, 1, "Submitted", "sam", "rita"), TestData.Approval(2, 2, "Resubmitted", "sam", "rita"));
            // Passed by ref as null; the loader is expected to create and fill the pager.
            DataTablePager pager = null;

            new RefundApprovalCollection(m_Rita).LoadOwnPendingRefundsToReview(ref pager, new DBOperativeCollection());

            // The second row is approval 2. In column order it holds the approval key, refund key
            // 2, account 1002, a value of 2, amount 60, priority LOW, reason OVR, cycle C2, line
            // item DEP and submitter sam.
            Assert.Equal(new object[] { 2, 2, "1002", 2, 60m, "LOW", "OVR", "C2", "DEP", "sam" }, pager.Rows[1].ItemArray.Take(10));
            // The last action is a one-letter code: S for the Submitted approval and R for the
            // Resubmitted one.
            Assert.Equal(new[] { "S", "R" }, pager.Rows.Cast<DataRow>().Select(r => r["gcRefundApprovalStatus"]));
        }

        [Fact]
        public void PendingLoadsTheUsersSubmissionsAndIgnoresEmptyFilters()
        {
            // sam submitted approvals 1 and 2, ann submitted 3, and 4 is a rejection, so only 1
            // and 2 count as sam's pending.
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Refund(2, 2, 60m, "LOW", "DEP", "Submitted"),
                TestData.Approval(1, 1, "Submitted", "sam", "rita"), TestData.Approval(2, 2, "Resubmitted", "sam", "rita"),
                TestData.Approval(3, 1, "Submitted", "ann", "rita"), TestData.Approval(4, 1, "Rejected", "sam", "rita"));
            RefundApprovalCollection refundApprovals = new RefundApprovalCollection(m_Sam);

            refundApprovals.LoadPendingRefunds();
            Assert.Equal(new[] { 1, 2 }, Keys(refundApprovals));
            // As the values show, the arguments filter by priority, line item code and billing
            // cycle; an empty string or null leaves that filter out, so only the DEP filter
            // applies.
            refundApprovals.LoadPendingRefunds("", "DEP", null);
            Assert.Equal(new[] { 2 }, Keys(refundApprovals));
            // Combined filters must all hold: refund 2, the one on C2, is LOW, and the test
            // expects refund 1, the HIGH one, to fail the C2 filter, so nothing is left.
            refundApprovals.LoadPendingRefunds("HIGH", null, "C2");
            Assert.Empty(refundApprovals);
        }

        [Fact]
        public void ReviewedLoadsTheUsersDisplayedDecisionsWithinTheAmounts()
        {
            // Of sam's approvals, only 1 and 2 are displayed decisions: 3 is hidden, 4 was
            // submitted by ann, and 5 is still pending.
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Approve"), TestData.Refund(2, 2, 100m, "LOW", "DEP", "Reject"),
                TestData.Approval(1, 1, "Approved", "sam", "rita"), TestData.Approval(2, 2, "Rejected", "sam", "rita"),
                TestData.Approval(3, 2, "Rejected", "sam", "rita", false), TestData.Approval(4, 1, "Approved", "ann", "rita"),
                TestData.Approval(5, 1, "Submitted", "sam", "rita"));
            RefundApprovalCollection refundApprovals = new RefundApprovalCollection(m_Sam);

            // DecimalDefault at both ends means no bound, which gives the refunds of 50 and 100.
            refundApprovals.LoadReviewedRefunds(NullDefault.DecimalDefault, NullDefault.DecimalDefault);
            Assert.Equal(new[] { 1, 2 }, Keys(refundApprovals));
            // Both ends are inclusive: 50 to 99 keeps the 50 refund and drops the 100 one, while
            // an open lower end up to 100 keeps both.
            refundApprovals.LoadReviewedRefunds(50m, 99m);
            Assert.Equal(new[] { 1 }, Keys(refundApprovals));
            refundApprovals.LoadReviewedRefunds(NullDefault.DecimalDefault, 100m);
            Assert.Equal(new[] { 1, 2 }, Keys(refundApprovals));
        }

        [Fact]
        public void RefundUpdatesItsPriorityAndReadsTheAdvancedApprovalSetting()
        {
            string sPath = TestData.Open(true, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Approval(1, 1, "Submitted", "sam", "rita"));
            Refund refund = new Refund(m_Sam);
            Assert.True(refund.IsAdvancedApprovalRequired);

            Refund loaded = (Refund)Load(1, m_Sam).Refund;
            // The priority code is changed and written by Update; after the reload the test
            // expects the matching description, Low.
            loaded.Priority.Code = "LOW";
            Assert.True(loaded.Update().IsSuccess);

            RefundData.Open(sPath);
            Assert.Equal("Low", Load(1, m_Sam).Refund.Priority.Description);
            // Opening a file without advanced approval turns the setting off for the refund built
            // earlier, so the setting is read on each access rather than fixed at construction.
            TestData.Open(false);
            Assert.False(refund.IsAdvancedApprovalRequired);
        }
    }
}
