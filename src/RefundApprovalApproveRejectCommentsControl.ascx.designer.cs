namespace Welririx.Billing
{
    public partial class RefundApprovalApproveRejectCommentsControl
    {
        protected global::Welririx.UI.Web.Controls.GroupArea gaApproveRejectComments;

        protected global::Welririx.UI.Web.Controls.HTMLComments HTMLApproveRejectComments;
    }
}
