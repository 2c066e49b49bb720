/*
 * Declares typed fields for the page's edit boxes, group areas, a navigation bar and a comments
 * container. During OnInit it also subscribes an empty Page_Load to the Load event. None of the
 * code here reads or sets those fields.
 */
using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;


namespace Welririx.Billing
{
    public class RefundApprovalApproveRejectPendingPage : Welririx.UI.Web.Controls.InfoViewerPage
    {
        /// <summary>
        /// None of these protected fields is read or assigned in this class.
        /// </summary>
        protected Welririx.UI.Web.Controls.UserControlContainer uccCommentsAll;
        protected Welririx.UI.Web.Controls.GroupArea gaOuter;
        protected Welririx.UI.Web.Controls.EditBox ebRefundReasonDescription;
        protected Welririx.UI.Web.Controls.EditBox ebRefundTypeDescription;
        protected Welririx.UI.Web.Controls.EditBox ebRefundTypeDesignation;
        protected Welririx.UI.Web.Controls.EditBox ebSubmissionDate;
        protected Welririx.UI.Web.Controls.EditBox ebSubmittedBy;
        protected Welririx.UI.Web.Controls.EditBox ebAmount;
        protected Welririx.UI.Web.Controls.EditBox ebRefundReasonCode;
        protected Welririx.UI.Web.Controls.EditBox ebRefundTypeCode;
        protected Welririx.UI.Web.Controls.EditBox ebAccount;
        protected Welririx.UI.Web.Controls.NavigationBar nbApproval;
        protected Welririx.UI.Web.Controls.GroupArea gaAccountRefundInformation;


        /// <summary>
        /// This does nothing. It runs only because InitializeComponent subscribes it to the page's
        /// Load event.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {

        }
        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load subscription already exists
        /// when the base class does its own initialization.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

    }
}
