/*
 * Checks applet error paths through the host: a dialog started with a key that is not a number, a
 * refund decided by another component while its dialog is open, and a reviewed-amount filter saved
 * with only its lower bound.
 */
using System.Linq;
using NSXRefundApproval.Server.Business.RefundApproval;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
    // The error paths and branches of the applets that the jobs rest on.
    public class AppletRulesTests
    {
        [Fact]
        public void ApproveRejectDialogRefusesABadKeyAndARefundDecidedMeanwhile()
        {
            TestData.Open(false, TestData.Refund(1, 1, 50m, "HIGH", "CR", "Submitted"), TestData.Approval(1, 1, "Submitted", "sam", "rita"));
            AppletHost host = TestData.SignIn("rita");

            // A key of "abc" must fail before any page is opened, so no log line may start with
            // "open ".
            Result result = host.Start("Welririx.Billing.RefundApprovalApproveRejectPendingApplet", "abc", "none");
            Assert.Equal("Invalid RefundApproval key in GetRefundApprovalDetails().", result.Messages.Single().Text);
            Assert.DoesNotContain(host.Log, l => l.StartsWith("open "));

            host.Start("Welririx.Billing.RefundApprovalApproveRejectPendingApplet", "1", "none");
            // A second component rejects approval 1 behind the open dialog, so the dialog's
            // approve click must report it as already decided and leave the approve button
            // enabled.
            RefundApproval elsewhere = new RefundApproval(host.User) { RefundDetailApprovalKey = 1 };
            elsewhere.LoadByKey();
            elsewhere.RejectPendingRefund();
            result = host.Call("OnClickApproveToReviewPendingRefund");
            Assert.Equal("This refund has already been approved or rejected.", result.Messages.First().Text);
            Assert.Equal(RefundApproval.INVALIDSelection, result.Code);
            Assert.Equal("button btnApprove enabled", host.Log.Last(l => l.StartsWith("button btnApprove")));
        }

        [Fact]
        public void ReviewedFilterAcceptsAnOpenEndedRange()
        {
            TestData.Open(false);
            AppletHost host = TestData.SignIn("sam");
            host.OpenPreferences("Welririx.Billing.SolmeLinRefundsReviewedFilterApplet", "Reviewed", 5);
            // Only the From amount is posted; saving must still succeed and store the text as
            // posted.
            host.Post("ebApprovalAmtFrom", "100");

            Assert.True(host.SavePreferences().IsSuccess);
            Assert.Equal("100", host.User.Preferences.Get(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtFrom));
        }
    }
}
