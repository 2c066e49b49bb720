/*
 * Runs each user job end to end through AppletHost. A list applet is shown for a signed-in user,
 * rows are selected by approval key, click handlers are called by name, and the host log and grid
 * are then checked. All tests use the data set from OpenData. A second RefundApproval changes an
 * approval behind an open list or dialog. StatusOf and Keys read the outcome back through a fresh
 * component and through the current grid.
 */
using System.Collections.Generic;
using System.Linq;
using NSXRefundApproval.Server.Business.RefundApproval;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
    // One test for each job the applets do, driving them through the stand-in host as the example does.
    public class JobTests
    {
        /// <summary>
        /// Monikers of the three to-do lists: refunds waiting for the user's review, the user's
        /// submitted pending refunds, and the user's reviewed refunds.
        /// </summary>
        private const string TO_REVIEW = "Welririx.Billing.RefundApprovalPendingReviewListApplet";
        private const string SUBMITTED = "Welririx.Billing.RefundApprovalSubmittedPendingListApplet";
        private const string REVIEWED = "Welririx.Billing.RefundApprovalReviewedListApplet";

        // Refunds 1 to 3 pending (3 for another reviewer), 4 approved, 5 rejected; all submitted by sam.
        private static string OpenData(bool p_bAdvanced)
        {
            // Each approval key equals its refund key, so a grid key names both; approvals 4 and 5
            // carry the comments that the reviewed list shows.
            return TestData.Open(p_bAdvanced,
                TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Refund(2, 2, 120m, "LOW", "DEP", "Submitted"),
                TestData.Refund(3, 1, 60m, "HIGH", "CR", "Submitted"), TestData.Refund(4, 2, 75m, "LOW", "CR", "Approve"),
                TestData.Refund(5, 1, 200m, "HIGH", "DEP", "Reject"),
                TestData.Approval(1, 1, "Submitted", "sam", "rita"), TestData.Approval(2, 2, "Resubmitted", "sam", "rita"),
                TestData.Approval(3, 3, "Submitted", "sam", "max"), TestData.Approval(4, 4, "Approved", "sam", "rita", true, "checked"),
                TestData.Approval(5, 5, "Rejected", "sam", "rita", true, "no invoice"));
        }

        private static string[] Keys(AppletHost p_host)
        {
            // The grid's primary column holds the approval key; values are turned into strings so
            // they compare with the keys passed to Select.
            return p_host.CurrentGrid.Rows.Select(r => Converter.CastToString(r.Cells[p_host.CurrentGrid.PrimaryColumn].Value)).ToArray();
        }

        private static object Cell(AppletHost p_host, string p_sKey, string p_sColumn)
        {
            // Single fails the test if the key is missing from the current grid or appears in it
            // twice.
            return p_host.CurrentGrid.Rows.Single(r => Converter.CastToString(r.Cells[p_host.CurrentGrid.PrimaryColumn].Value) == p_sKey).Cells[p_sColumn].Value;
        }

        private static ApprovalStatus StatusOf(int p_iKey)
        {
            // A fresh component with a null user reads the status as stored, independent of the
            // host's state.
            RefundApproval refundApproval = new RefundApproval(null) { RefundDetailApprovalKey = p_iKey };
            refundApproval.LoadByKey();
            return refundApproval.Status;
        }

        [Fact]
        public void ToReviewListShowsOwnAllAndFilteredRefundsBoundToTheComponents()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("rita");

            // rita's own list holds 1 and 2; approval 3 belongs to max and appears only after
            // loading all pending.
            Assert.True(host.ShowToDoList(TO_REVIEW).IsSuccess);
            Assert.Contains("Approve (OnClickApprovePendingToReviewRefund)", host.Log.Last());
            Assert.Equal(new[] { "1", "2" }, Keys(host));
            Assert.Equal("LOW", Cell(host, "2", "gcPriority"));
            Assert.Equal(2, Cell(host, "2", "gcRefundKey"));
            host.Call("OnClickLoadAllPendingToReviewRefund");
            Assert.Equal(new[] { "1", "2", "3" }, Keys(host));

            // A preference set after the list is shown takes effect on the next load: with
            // priority HIGH, the LOW refund 2 drops out.
            host.User.Preferences.Set(SolmeLinRefundsToReviewFilterApplet.Priority, "HIGH");
            host.Call("OnClickLoadOwnPendingToReviewRefund");
            Assert.Equal(new[] { "1" }, Keys(host));
        }

        [Fact]
        public void AdvancedToReviewListShowsTheLastActionAndItsOwnMessage()
        {
            OpenData(true);
            AppletHost host = TestData.SignIn("rita");

            host.ShowToDoList(TO_REVIEW);
            Assert.Equal(new[] { "1", "2" }, Keys(host));
            // With advanced approval, the display status shows the last action, so a Resubmitted
            // approval appears as a red Rejected.
            Assert.Equal("Submitted", Cell(host, "1", "gcRefundDisplayStatus"));
            Assert.Equal("<font color=red>Rejected</font>", Cell(host, "2", "gcRefundDisplayStatus"));

            RefundApproval elsewhere = new RefundApproval(host.User) { RefundDetailApprovalKey = 2 };
            elsewhere.LoadByKey();
            // Approval 2 is rejected behind the list, so approving it must give the advanced
            // wording of the not-approved message.
            elsewhere.RejectPendingRefund();
            host.Select("2");
            host.Call("OnClickApprovePendingToReviewRefund");
            Assert.Contains("message box: Some of the selected refunds are no longer pending or need an advanced approval and were not approved.", host.Log);
        }

        [Fact]
        public void ApproveDecidesTheSelectedRefundsAndTellsAboutTheOthers()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("rita");
            host.ShowToDoList(TO_REVIEW);

            host.Call("OnClickApprovePendingToReviewRefund");
            Assert.Equal("message box: Select at least one refund to approve.", host.Log.Last());

            RefundApproval elsewhere = new RefundApproval(host.User) { RefundDetailApprovalKey = 2 };
            elsewhere.LoadByKey();
            // Approval 2 is decided elsewhere first; the batch still succeeds, approves 1 and
            // reports the skipped one, and the reload leaves the list empty.
            elsewhere.ApprovePendingRefund();
            host.Select("1", "2");
            Assert.True(host.Call("OnClickApprovePendingToReviewRefund").IsSuccess);
            Assert.Equal(ApprovalStatus.Approved, StatusOf(1));
            Assert.Equal("message box: Some of the selected refunds are no longer pending and were not approved.", host.Log.Last());
            Assert.Empty(Keys(host));
        }

        [Fact]
        public void RejectDecidesTheSelectedRefunds()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("rita");
            host.ShowToDoList(TO_REVIEW);

            host.Select("2");
            Assert.True(host.Call("OnClickRejectPendingToReviewRefund").IsSuccess);
            Assert.Equal(ApprovalStatus.Rejected, StatusOf(2));
            // The list reloads after the rejection and keeps only approval 1.
            Assert.Equal(new[] { "1" }, Keys(host));
        }

        [Fact]
        public void OpenedRefundIsDecidedWithCommentsBrowsedAndReadOnlyOnceDecided()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("rita");
            host.ShowToDoList(TO_REVIEW);
            host.Call("OnClickOpenPendingToReviewRefund");
            Assert.Equal("message box: Select a refund to open.", host.Log.Last());

            host.Select("1");
            Assert.True(host.Call("OnClickOpenPendingToReviewRefund").IsSuccess);
            // The dialog shows approval 1 with the amount formatted as currency and the priority's
            // description rather than its code.
            Assert.Contains("value ebAccount = 1001", host.Log);
            Assert.Contains("value ebAmount = $50.00", host.Log);
            Assert.Contains("value ebRefundPriorityDescription = High", host.Log);
            Assert.Contains("show ebSubmissionDate = 11/1/2026 9:00:00 AM", host.Log);
            host.Post("HTMLApproveRejectComments", "refund it");
            Assert.True(host.Call("OnClickApproveToReviewPendingRefund").IsSuccess);
            Assert.Contains("button btnApprove disabled", host.Log);

            // Next moves to refund 2, whose approve button is enabled again; after rejecting it,
            // Previous returns to approval 1, which is still decided and keeps its comments.
            host.Next();
            Assert.Equal("value ebAccount = 1002", host.Log.Last(l => l.StartsWith("value ebAccount")));
            Assert.Equal("button btnApprove enabled", host.Log.Last(l => l.StartsWith("button btnApprove")));
            host.Post("HTMLApproveRejectComments", "not ours");
            host.Call("OnClickRejectToReviewPendingRefund");
            host.Previous();
            Assert.Equal("button btnApprove disabled", host.Log.Last(l => l.StartsWith("button btnApprove")));
            Assert.Equal("value HTMLApproveRejectComments = refund it", host.Log.Last(l => l.StartsWith("value HTMLApproveRejectComments")));

            // Closing the dialog reloads the list, which is empty because both approvals were
            // decided.
            host.Close();
            Assert.Equal(ApprovalStatus.Rejected, StatusOf(2));
            Assert.Empty(Keys(host));
        }

        [Fact]
        public void PriorityOfTheSelectedRefundsIsSetThroughThePriorityDialog()
        {
            OpenData(false);
            // Both lists share one data file, so the second pass sees approval 2 cancelled and
            // refund 1 set to LOW by the first pass.
            foreach (string sList in new[] { TO_REVIEW, SUBMITTED })
            {
                AppletHost host = TestData.SignIn(sList == TO_REVIEW ? "rita" : "sam");
                host.ShowToDoList(sList);
                host.Call("OnClickSetPriority");
                Assert.Equal("message box: Select at least one refund to set its priority.", host.Log.Last());

                // The first selected approval is cancelled meanwhile: the refund after it still gets the priority.
                string sGone = sList == TO_REVIEW ? "2" : "3";
                host.Select(sGone, "1");
                host.Call("OnClickSetPriority");
                Assert.Contains("open RefundPriority.aspx (modal window 550x350 \"Approval Priority\")", host.Log);
                RefundApproval elsewhere = new RefundApproval(host.User) { RefundDetailApprovalKey = int.Parse(sGone) };
                elsewhere.LoadByKey();
                elsewhere.CancelPendingRefund();
                string sPriority = sList == TO_REVIEW ? "LOW" : "HIGH";
                host.Post("ebPriority", sPriority);
                Assert.True(host.Call("OnClickSavePriority").IsSuccess);
                // Each list names its priority column differently.
                Assert.Equal(sPriority, Cell(host, "1", sList == TO_REVIEW ? "gcPriority" : "gcPrioritySubPendList"));
            }
        }

        [Fact]
        public void ZoomFromEachListAsksForTheRefundInfoViewer()
        {
            // For each list, the user who sees it selects key 2, or the decided key 5 on the
            // reviewed list.
            OpenData(true);
            foreach (string sList in new[] { TO_REVIEW, SUBMITTED, REVIEWED })
            {
                AppletHost host = TestData.SignIn(sList == TO_REVIEW ? "rita" : "sam");
                host.ShowToDoList(sList);
                host.Select(sList == REVIEWED ? "5" : "2");
                host.Call("ZoomToDoListGrid");
                // Zoom starts the info viewer applet with the selected approval key as its
                // argument.
                Assert.Equal("start Welririx.Billing.RefundInfoviewerApplet(" + (sList == REVIEWED ? "5" : "2") + ")", host.Log.Last());
            }
        }

        [Fact]
        public void SubmittedListShowsTheUsersFilteredPendingRefundsAndCancelsTheSelectedOnes()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("sam");
            // The priority filter is set before the list is first shown, so the first load already
            // drops the LOW refund 2.
            host.User.Preferences.Set(SolmeLinRefundsSubmittedFilterApplet.Priority, "HIGH");
            host.ShowToDoList(SUBMITTED);
            Assert.Equal(new[] { "1", "3" }, Keys(host));

            host.Call("OnClickCancelPendingRefund");
            Assert.Equal("message box: Select at least one refund to cancel.", host.Log.Last());
            host.Select("3");
            Assert.True(host.Call("OnClickCancelPendingRefund").IsSuccess);
            Assert.Equal(new[] { "1" }, Keys(host));
        }

        [Fact]
        public void ReviewedListShowsTheAmountRangeAndDoneTakesRefundsOff()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("sam");
            host.ShowToDoList(REVIEWED);
            // sam's reviewed list holds approvals 4 (approved) and 5 (rejected); the rejection is
            // shown in red with its comments.
            Assert.Equal(new[] { "4", "5" }, Keys(host));
            Assert.Equal("<font color=red>Rejected</font>", Cell(host, "5", "gcStatus"));
            Assert.Equal("no invoice", Cell(host, "5", "gcAppRejComments"));

            // A From amount of 100 keeps the refund of 200 and drops the one of 75 once the list
            // is shown again.
            host.User.Preferences.Set(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtFrom, "100");
            host.ShowToDoList(REVIEWED);
            Assert.Equal(new[] { "5" }, Keys(host));
            host.Call("OnClickDoneReviewedRefund");
            Assert.Equal("message box: Select at least one refund to mark as done.", host.Log.Last());
            host.Select("5");
            Assert.True(host.Call("OnClickDoneReviewedRefund").IsSuccess);
            Assert.Empty(Keys(host));
        }

        [Fact]
        public void RejectedRefundIsResubmittedAndBothListsReload()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("sam");
            // Showing both lists first keeps the submitted grid's state in the context, so it can
            // be checked after the resubmission reloads it.
            host.ShowToDoList(SUBMITTED);
            host.ShowToDoList(REVIEWED);
            host.Select("4");
            // Approval 4 was approved, so the resubmit dialog opens with its resubmit button
            // disabled.
            host.Call("OnClickResubmitReviewedRefund");
            Assert.Contains("button btnResubmit disabled", host.Log);
            host.Close();

            host.Select("5");
            Assert.True(host.Call("OnClickResubmitReviewedRefund").IsSuccess);
            // For the rejected approval 5, the dialog shows the rejection comments and date and
            // enables resubmitting.
            Assert.Contains("show HTMLApproveRejectComments = no invoice", host.Log);
            Assert.Contains("show ebRejectionDate = 11/20/2026 10:00:00 AM", host.Log);
            Assert.Equal("button btnResubmit enabled", host.Log.Last(l => l.StartsWith("button btnResubmit")));
            host.Post("HTMLResubmissionComments", "invoice attached");
            Assert.True(host.Call("OnResubmitReviewedRefundClick").IsSuccess);
            host.Close();
            // Once resubmitted, the rejection is hidden from the reviewed list, and the submitted
            // grid gains the new approval, key 6, as its last row.
            Assert.Equal(new[] { "4" }, Keys(host));
            GridState submitted = (GridState)host.Context.ControlValues["ToDo1_grdPendingRefunds"];
            Assert.Equal("6", submitted.Rows.Last().Cells["gcPendingRefundApprovalKeySubPendList"].Value);

            // Reopening the dialog on approval 5 shows the comments just sent.
            host.Start("Welririx.Billing.RefundApprovalResubmitRequestApplet", "5", host.CurrentGridName);
            Assert.Equal("value HTMLResubmissionComments = invoice attached", host.Log.Last(l => l.StartsWith("value HTMLResubmissionComments")));
        }

        [Fact]
        public void FilterSettingsAreShownStoredCheckedAndPickTheRefundType()
        {
            OpenData(false);
            AppletHost host = TestData.SignIn("sam");
            host.OpenPreferences("Welririx.Billing.SolmeLinRefundsSubmittedFilterApplet", "Mine", 10);
            Assert.Contains("show eb_DashboardRefresh = 10", host.Log);
            // The refund type comes from the line item search: the typed text is passed to the
            // search, and the value the search closes with fills the field.
            host.Post("ebRefundType", "X");
            host.Call("OnClickLineItemSetup");
            Assert.Equal("start Welririx.Billing.LineItemSearchApplet(Refund, X, True)", host.Log.Last());
            host.Close("DEP");
            Assert.Equal("value ebRefundType = DEP", host.Log.Last());
            host.Post("ddbViewSetting", "compact");
            Assert.True(host.SavePreferences().IsSuccess);
            Assert.Equal("DEP", host.User.Preferences.Get(SolmeLinRefundsSubmittedFilterApplet.RefundType));
            host.ShowToDoList(SUBMITTED);
            // Once saved, the type DEP narrows sam's submitted list to refund 2, his only pending
            // DEP refund.
            Assert.Equal(new[] { "2" }, Keys(host));

            host.OpenPreferences("Welririx.Billing.SolmeLinRefundsSubmittedFilterApplet", "Mine", 10);
            Assert.Contains("show ebRefundType = DEP", host.Log);
            Assert.Contains("show ddbViewSetting = compact", host.Log);
            host.Close();
            int iLogged = host.Log.Count;
            host.OpenPreferences("Welririx.Billing.SolmeLinRefundsToReviewFilterApplet", "Review", 5);
            // The view setting is kept per filter applet, so the review filter must not show the
            // compact view saved for the submitted filter.
            Assert.DoesNotContain("show ddbViewSetting = compact", host.Log.Skip(iLogged));
            host.Close();

            host.OpenPreferences("Welririx.Billing.SolmeLinRefundsReviewedFilterApplet", "Reviewed", 5);
            host.Post("ebApprovalAmtFrom", "300");
            host.Post("ebApprovalAmtTo", "100");
            // A From amount above the To amount fails with a single message, and nothing is
            // stored.
            Result result = host.SavePreferences();
            Assert.Equal("The 'From' amount must be smaller than the 'To' amount.", result.Messages.Single().Text);
            Assert.Null(host.User.Preferences.Get(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtFrom));
            host.Close();

            // Settings not saved yet on the dashboard hold the view but no amounts.
            host.Start("Welririx.Billing.SolmeLinRefundsReviewedFilterApplet", new MyWelririxItemUserConfig { Title = "Reviewed", RefreshRate = 5 },
                new Dictionary<string, object> { { SolmeLinRefundsReviewedFilterApplet.RefundsReviewedPreferenceView, "compact" } });
            // Saving succeeds even though neither amount is set.
            Assert.True(host.SavePreferences().IsSuccess);
        }
    }
}
