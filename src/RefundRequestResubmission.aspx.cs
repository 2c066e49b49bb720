/*
 * Declares typed fields for the page's buttons, edit boxes, group areas, navigation bar and
 * comments container. During OnInit it also subscribes an empty Page_Load to the Load event. This
 * class neither reads nor sets any of these fields and attaches no click handlers, so it adds no
 * behaviour of its own.
 */
using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;


namespace Welririx.Billing
{
    public class RefundRequestResubmission : Welririx.UI.Web.Controls.InfoViewerPage
    {
        #region Web Form Designer generated code

        /// <summary>
        /// This handler is empty. It is invoked only because InitializeComponent adds it to Load.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Seven buttons, Button1 through Button7, are declared here, and none is wired to a
        /// handler in this class.
        /// </summary>
        protected Welririx.UI.Web.Controls.Button Button1;
        protected Welririx.UI.Web.Controls.Button Button2;
        protected Welririx.UI.Web.Controls.Button Button3;
        protected Welririx.UI.Web.Controls.EditBox ebAccount;
        protected Welririx.UI.Web.Controls.EditBox ebRefundTypeCode;
        protected Welririx.UI.Web.Controls.EditBox ebRefundReasonCode;
        protected Welririx.UI.Web.Controls.EditBox ebAmount;
        protected Welririx.UI.Web.Controls.EditBox ebRejectedBy;
        protected Welririx.UI.Web.Controls.EditBox ebRejectionDate;
        protected Welririx.UI.Web.Controls.EditBox ebRefundTypeDesignation;
        protected Welririx.UI.Web.Controls.EditBox ebRefundTypeDescription;
        protected Welririx.UI.Web.Controls.EditBox ebRefundReasonDescription;
        protected Welririx.UI.Web.Controls.GroupArea gaAccountRefundInformation;
        protected Welririx.UI.Web.Controls.NavigationBar nbResubmission;
        protected Welririx.UI.Web.Controls.Button Button5;
        protected Welririx.UI.Web.Controls.Button Button6;
        protected Welririx.UI.Web.Controls.Button Button7;
        protected Welririx.UI.Web.Controls.UserControlContainer uccCommentsAll;
        protected Welririx.UI.Web.Controls.GroupArea gaOuter;
        protected Welririx.UI.Web.Controls.Button Button4;
        /// <summary>
        /// InitializeComponent is called before base.OnInit, so Page_Load is already subscribed
        /// when the base class runs its own initialization.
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
