/*
 * Drives a popup view for reviewing a rejected refund approval and resubmitting it with comments.
 * InitView saves the approval key and grid zoom state, then opens the resubmission page. When that
 * page loads, InitialLoad reads the key back, loads the approval component registered in
 * SetDefaultValues, and CheckStatusForAccountRefund fills the page through queued commands and
 * decides whether resubmission is allowed. Next/Previous navigation stores a new key and passes it
 * to the base info viewer. The saved "RefundApprovalKey" state links these steps, so InitView or
 * navigation must run before InitialLoad or a resubmit can succeed.
 */
using Welririx.Core;
using Welririx.Core.Business;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
namespace Welririx.Billing
{
    /// <summary>
    /// Applet for reviewing and resubmitting refund approval requests.
    /// </summary>
    public class RefundApprovalResubmitRequestApplet : Welririx.UI.Web.InfoViewerApplet
    {
        /// <summary>
        /// ID under which the approval component is added to and read from CompList; it is also
        /// saved as InfoViewerComponentName during navigation.
        /// </summary>
        private const string m_RefundApproval = "RefundApproval";
        private const string m_RefundApprovalMoniker = "Welririx.Billing.RefundApproval";
        /// <summary>
        /// State key carrying the approval key from InitView or navigation to InitialLoad and the
        /// resubmit handler; CleanUpStateSettings clears it.
        /// </summary>
        private const string m_svREFUNDAPPROVALKEY = "RefundApprovalKey";
        private const string m_sRESUBMITINFOVIEWERPage = "RefundRequestResubmission.aspx";
        /// <summary>
        /// Appended straight to PagePath with no separator of its own, so the leading slash is
        /// required.
        /// </summary>
        private const string m_APPROVEREJECTCOMMENTSControl = "/RefundApprovalApproveRejectCommentsControl.ascx";
        private const string m_RejectCommentsTitle = "Rejection Comments";
        private const string m_ApproveCommentsTitle = "Approval Comments";
        /// <summary>
        /// Undecorated name; most uses pass it through GetDecoratedName to reach the rendered
        /// control.
        /// </summary>
        private const string m_HTMLRESUMBMISSIONCOMMENTSControl = "HTMLResubmissionComments";
        private const string m_ACCOUNTEditBox = "ebAccount";
        private const string m_REFUNDREASONCODEEditBox = "ebRefundReasonCode";
        private const string m_AMOUNTEditBox = "ebAmount";
        private const string m_REJECTEDBYEditBox = "ebRejectedBy";
        private const string m_REFUNDREASONDESCRIPTIONEditBox = "ebRefundReasonDescription";
        private const string m_RESUBMITButton = "btnResubmit";
        private const string m_CLEARButton = "btnClear";
        /// <summary>
        /// Placeholder that SwapView fills with the approve/reject comments control.
        /// </summary>
        private const string m_UCCApproveRejectComments = "UCCApproveRejectComments";
        private const string m_APPROVEREJECTCOMMENTSGroupArea = "gaApproveRejectComments";
        private const int m_PAGEWIDTH = 660;   //Width and height for the RefundRequestResubmission.aspx
        private const int m_PAGEHEIGHT = 740;  //popup window.
        public RefundApprovalResubmitRequestApplet()
        {
        }
        protected override string PageUrl
        {
            // Popup address that InitView passes to OpenWindow.
            get { return base.PagePath + "/" + m_sRESUBMITINFOVIEWERPage; }
        }
        /// <summary>
        /// Sets the default component values.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();

            if (result.IsSuccess)
            {
                // The component is added only if the moniker yields an IRefundApproval; otherwise
                // every later CompList lookup fails with a NULLComponent result.
                IRefundApproval refundApproval = NewComponent(m_RefundApprovalMoniker, CurrentUser) as IRefundApproval;
                if (refundApproval != null)
                {
                    this.CompList.Add(refundApproval, m_RefundApproval);
                }
            }
            return result;
        }
        /// <summary>
        /// Overriding CleanUpstateSettings
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // Once cleared, InitialLoad reports an error until InitView or navigation saves a key
            // again.
            this.ClearStateValue(m_svREFUNDAPPROVALKEY);
        }
        public Result InitView(string p_sRefundApprovalKey, string p_sRefundApprovalGridId)
        {
            Result result = Result.Success;
            if (result.IsSuccess)
            {
                // InitInfoViewer returns no Result, so failures inside it cannot stop the steps
                // that follow.
                InitInfoViewer(p_sRefundApprovalKey, p_sRefundApprovalGridId);		// Sets Info viewer with Refund request key
            }
            if (result.IsSuccess)
            {
                // The key must be saved before the window opens, because the popup's InitialLoad
                // reads it from state.
                this.SaveStateValue(m_svREFUNDAPPROVALKEY, p_sRefundApprovalKey);
                result += OpenWindow(this.PageUrl, m_PAGEWIDTH, m_PAGEHEIGHT);
            }
            return result;

        }
        /// <summary>
        /// Records the initial key, grid name and zoom column for the base info viewer. If the
        /// control value under the grid ID is missing or is not a GridState, the key and zoom
        /// column are reset to null.
        /// </summary>
        public void InitInfoViewer(string p_sRefundApprovalkey, object p_sRefundApprovalGridId)
        {
            this.SaveStateValue("InfoViewerInitVal", p_sRefundApprovalkey);

            if (VContext.ControlValues[p_sRefundApprovalGridId] != null && VContext.ControlValues[p_sRefundApprovalGridId] is GridState)
            {
                this.SaveStateValue("InfoViewerGridName", p_sRefundApprovalGridId);
                GridState state = VContext.ControlValues[p_sRefundApprovalGridId] as GridState;
                // Uses the grid's primary column when no zoom column is recorded, whether it is
                // null or the empty default.
                if (state.LastZoomColumn == null || state.LastZoomColumn == NullDefault.StringDefault)
                {
                    this.SaveStateValue("LastZoomColumn", state.PrimaryColumn);
                }
                else
                {
                    this.SaveStateValue("LastZoomColumn", state.LastZoomColumn);
                }
            }
            else
            {
                // Overwrites the key saved at the top of this method, but leaves any earlier
                // InfoViewerGridName in place.
                this.SaveStateValue("InfoViewerInitVal", null);
                this.SaveStateValue("LastZoomColumn", null);
            }
        }
        /// <summary>
        /// Initial Load Rules    
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            result += base.InitialLoad();
            if (result.IsSuccess)
            {
                // The key is saved by InitView or by the navigation handlers.
                object sValue = GetStateValue(m_svREFUNDAPPROVALKEY);

                if (sValue != null)
                {
                    int iRefundApprovalKey = Converter.CastToInt(sValue);
                    // The status and field checks run only after the load succeeds, so the
                    // component already holds Refund data when they read it.
                    result += this.LoadAccountRefund(iRefundApprovalKey);
                    if (result.IsSuccess)
                    {
                        result += this.CheckStatusForAccountRefund();
                    }
                }
                else
                {
                    // Reuses the NULLComponent code even though the missing value is state, not a
                    // component.
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "State values could not be retrieved in InitialLoad().");
                }
            }
            return result;
        }
        /// <summary>
        /// Overriding the InfoNextButtonClicked rule to display the next resubmission's details
        /// </summary>
        public override Result InfoNextButtonClicked(object p_objRefundApprovalval, bool p_bwindowClosed)
        {
            Result result = Result.Success;
            // A null or empty-default value skips the key handling below and uses the base
            // behaviour unchanged.
            if ((p_objRefundApprovalval != null) && (!p_objRefundApprovalval.Equals(NullDefault.StringDefault)))
            {
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                // Only converts the key to an int; a failure leaves the key at IntDefault and
                // skips the base call and the field refresh.
                result += GetRefundApprovalDetails(Converter.CastToString(p_objRefundApprovalval), out p_iRefundApprovalKey);
                // Setting up components' name to infoviewer so that it is used to get key
                if (result.IsSuccess)
                {
                    // The component name and key are saved before the base call so the base viewer
                    // uses this component and key instead of its own initial values.
                    this.InitInfoViewerComponentName();	// Overriding intial state values set by InfoViewer base class
                    // Stores the value as received, while the base call below gets its integer
                    // form as a string, for example "42" becoming 42 and then "42".
                    this.SaveStateValue(m_svREFUNDAPPROVALKEY, p_objRefundApprovalval);
                    result += base.InfoNextButtonClicked(Converter.CastToString(p_iRefundApprovalKey), p_bwindowClosed);
                }
                if (result.IsSuccess)
                {
                    result += this.CheckStatusForAccountRefund();
                }
                // Set whether or not the conversion or the base call succeeded.
                this.PerformToWindow = true;
            }
            else
            {
                result += base.InfoNextButtonClicked(p_objRefundApprovalval, p_bwindowClosed);
            }
            return result;
        }
        /// <summary>
        /// Overriding the InfoPreviousButtonClicked rule to display the Previous resubmission's details
        /// </summary>
        public override Result InfoPreviousButtonClicked(object p_objRefundApprovalval, bool p_bwindowClosed)
        {
            Result result = Result.Success;
            if ((p_objRefundApprovalval != null) && (!p_objRefundApprovalval.Equals(NullDefault.StringDefault)))
            {
                // Same flow as the Next handler, but it moves to the previous record through the
                // base Previous rule.
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                result += GetRefundApprovalDetails(Converter.CastToString(p_objRefundApprovalval), out p_iRefundApprovalKey);
                //Setting up components' name to infoviewer so that it is used to get key
                if (result.IsSuccess)
                {
                    this.InitInfoViewerComponentName();	// Overriding intial state values set by InfoViewer base class
                    this.SaveStateValue(m_svREFUNDAPPROVALKEY, p_objRefundApprovalval);
                    result += base.InfoPreviousButtonClicked(Converter.CastToString(p_iRefundApprovalKey), p_bwindowClosed);
                }
                if (result.IsSuccess)
                {
                    result += this.CheckStatusForAccountRefund();
                }
                this.PerformToWindow = true;
            }
            else
            {
                result += base.InfoPreviousButtonClicked(p_objRefundApprovalval, p_bwindowClosed);
            }

            return result;
        }
        /// <summary>
        /// Converts the key text to an int, for example "17" to 17. A null string or any exception
        /// from the conversion adds a FAILEDOperation error and leaves the output at IntDefault.
        /// </summary>
        private Result GetRefundApprovalDetails(string p_sRefundApprovalKey, out int p_iRefundApprovalKey)
        {
            Result result = Result.Success;
            p_iRefundApprovalKey = NullDefault.IntDefault;
            try
            {
                if (p_sRefundApprovalKey != null)
                {
                    p_iRefundApprovalKey = Converter.CastToInt(p_sRefundApprovalKey);
                }
                else
                {
                    result += new Result(this, RefundApprovalResubmitRequestApplet.ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Invalid RefundApproval key in GetRefundApprovalDetails().");
                }
            }
            catch
            {
                result += new Result(this, RefundApprovalResubmitRequestApplet.ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Invalid RefundApproval key in GetRefundApprovalDetails().");
            }
            return result;
        }
        private void InitInfoViewerComponentName()
        {
            this.SaveStateValue("InfoViewerComponentName", m_RefundApproval);
        }
        /// <summary>
        /// Clearing only empties the comments field; the buttons and the loaded component are
        /// unchanged.
        /// </summary>
        public override Result DefaultClearRule()
        {
            Result result = Result.Success;
            result += UpdatesCommentsField(NullDefault.StringDefault);
            return result;
        }
        /// <summary>
        /// Resubmits the reviewed refund with the entered comments.
        /// </summary>
        public Result OnResubmitReviewedRefundClick()
        {
            Result result = Result.Success;
            string sResubmissionComments = NullDefault.StringDefault;
            // Without a value on the comments control, resubmission goes ahead with the empty
            // default as its comment.
            if (this.GetControlValueContaining(this.GetDecoratedName(m_HTMLRESUMBMISSIONCOMMENTSControl)) != null)
            {
                sResubmissionComments = Converter.CastToString(this.GetControlValueContaining(m_HTMLRESUMBMISSIONCOMMENTSControl));
            }
            else
            {
                sResubmissionComments = NullDefault.StringDefault;
            }
            // The key itself is not passed on; it only proves a record was loaded, because the
            // resubmit acts on whatever the component currently holds.
            object sValue = GetStateValue(m_svREFUNDAPPROVALKEY);
            if (sValue != null)
            {
                result += this.ResubmitAccountRefund(sResubmissionComments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Could not retrieve the state values in OnResubmitReviewedRefundClick().");
            }
            if (result.IsSuccess)
            {
                // Runs only after a successful resubmit; a failure leaves the buttons enabled so
                // the user can retry.
                result += DisableResubmitButton(true);	// Disabling resubmit button to avoid updating the resubmission more than once
                if (result.IsSuccess)
                {
                    // Queued only when disabling the controls also succeeded.
                    result += this.Page.AddCommand(new CmdSetPageState(true));
                }
            }
            return result;
        }
        /// <summary>
        /// Resubmits the record most recently loaded into the CompList component, through either
        /// InitialLoad or navigation.
        /// </summary>
        private Result ResubmitAccountRefund(string p_sResubmissionComments)
        {
            Result result = Result.Success;
            IRefundApproval objRefundApproval = this.CompList.GetByID(m_RefundApproval) as IRefundApproval;
            if (objRefundApproval != null)
            {
                result += objRefundApproval.ResubmitRejectedRefund(p_sResubmissionComments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApproval component is null in ResubmitAccountRefund().");
            }
            return result;
        }
        /// <summary>
        /// Pushes the refund fields into the edit boxes and sets the comments area by status.
        /// Rejected and displayed enables resubmit, titles the area Rejection Comments and empties
        /// the comments field. Rejected and not displayed keeps resubmit disabled and shows the
        /// stored resubmission comment. Approved keeps resubmit disabled with the Approval Comments
        /// title. Any other status only disables resubmit.
        /// </summary>
        private Result CheckStatusForAccountRefund()
        {
            Result result = Result.Success;
            IRefundApproval objRefundApproval = this.CompList.GetByID(m_RefundApproval) as IRefundApproval;
            if (objRefundApproval != null)
            {
                result += this.Page.AddCommand(new CmdSetControlValue(m_ACCOUNTEditBox, objRefundApproval.Refund.Account.Number));
                result += this.Page.AddCommand(new CmdSetControlValue(m_REFUNDREASONCODEEditBox, objRefundApproval.Refund.Reason.Code));
                // The "C" format uses the current culture's currency symbol and decimals.
                result += this.Page.AddCommand(new CmdSetControlValue(m_AMOUNTEditBox, objRefundApproval.Refund.RefundAmount.ToString("C")));
                // Fills the "rejected by" box from ApprovalBy, whatever the status.
                result += this.Page.AddCommand(new CmdSetControlValue(m_REJECTEDBYEditBox, objRefundApproval.ApprovalBy.Name));
                result += this.Page.AddCommand(new CmdSetControlValue(m_REFUNDREASONDESCRIPTIONEditBox, objRefundApproval.Refund.Reason.Description));
                bool bIsResubmitButtonDisabled = true;
                string sResubmitComments = NullDefault.StringDefault;
                // The comments control is swapped in before the group area lookup that follows.
                result += this.SwapView(m_UCCApproveRejectComments, this.PagePath + m_APPROVEREJECTCOMMENTSControl);
                GroupArea grpApproveRejectComments = this.FindControl(m_APPROVEREJECTCOMMENTSGroupArea) as GroupArea;
                if (grpApproveRejectComments != null)
                {
                    if (objRefundApproval.Status == ApprovalStatus.Rejected)
                    {
                        if (objRefundApproval.IsDisplayed)
                        {
                            bIsResubmitButtonDisabled = false;
                            grpApproveRejectComments.Title = m_RejectCommentsTitle;
                        }
                        else
                        {
                            result += this.GetHTMLResubmissionComments(objRefundApproval.Refund.RefundApprovals, out sResubmitComments);
                        }
                    }
                    else if (objRefundApproval.Status == ApprovalStatus.Approved)
                    {
                        grpApproveRejectComments.Title = m_ApproveCommentsTitle;
                    }
                }
                else
                {
                    // A missing group area makes the result fail, so the button and comments
                    // updates below are skipped.
                    result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Control Not found ApproveRejectComments GroupArea in CheckStatusForAccountRefund().");
                }
                // Each later step runs only while the result is still successful.
                if (result.IsSuccess)
                {
                    result += this.DisableResubmitButton(bIsResubmitButtonDisabled);
                }
                if (result.IsSuccess)
                {
                    result += UpdatesCommentsField(sResubmitComments);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApproval component is null in CheckStatusForAccountRefund().");
            }
            return result;
        }
        /// <summary>
        /// Sets the key on the component before LoadByKey, which loads by that key.
        /// </summary>
        public Result LoadAccountRefund(int p_iRefundApprovalKey)
        {
            Result result = Result.Success;
            IRefundApproval objRefundApprovalComponent = this.CompList.GetByID(m_RefundApproval) as IRefundApproval;
            if (objRefundApprovalComponent != null)
            {
                objRefundApprovalComponent.RefundDetailApprovalKey = p_iRefundApprovalKey;
                result += objRefundApprovalComponent.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApproval component is null in LoadAccountRefund().");
            }
            return result;
        }
        /// <summary>
        /// Returns the comment of the first approval that is both Resubmitted and displayed,
        /// stopping at the first match. It returns the empty default when none matches and always
        /// reports success.
        /// </summary>
        private Result GetHTMLResubmissionComments(IComponentCollection p_objComponents, out string p_sResubmissionComments)
        {
            Result result = Result.Success;
            p_sResubmissionComments = NullDefault.StringDefault;
            foreach (IRefundApproval refundApproval in p_objComponents as IRefundApprovalCollection)
            {
                if ((refundApproval.Status == ApprovalStatus.Resubmitted) && (refundApproval.IsDisplayed))
                {
                    p_sResubmissionComments = refundApproval.SubmissionComments.Text;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// One flag drives all three controls. For example, true disables both buttons and sets the
        /// comments field's "enabled" attribute to false; false does the reverse.
        /// </summary>
        private Result DisableResubmitButton(bool p_bDisable)
        {
            Result result = Result.Success;
            result += Page.AddCommand(new CmdSetInternalButtonDisabled(m_RESUBMITButton, p_bDisable));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled(m_CLEARButton, p_bDisable));
            result += Page.AddCommand(new CmdSetControlAttribute(this.GetDecoratedName(m_HTMLRESUMBMISSIONCOMMENTSControl), "enabled", !p_bDisable));
            return result;
        }
        private Result UpdatesCommentsField(string p_strComments)
        {
            Result result = Result.Success;
            // Only queues a page command; the component's stored comments are not changed.
            result += Page.AddCommand(new CmdSetControlValue(this.GetDecoratedName(m_HTMLRESUMBMISSIONCOMMENTSControl), p_strComments));
            return result;
        }
        /// <summary>
        /// Applet structure for result codes.
        /// </summary>
        public struct ResultCodesApplet
        {
            /// <summary>
            /// NULL Component.
            /// </summary>
            public static long NULLComponent = 0;
            /// <summary>
            /// Could not load component
            /// </summary>
            public static long FAILEDComponentLoad = 1;
            /// <summary>
            /// Failed Operation.
            /// </summary>
            public static long FAILEDOperation = 2;
            /// <summary>
            /// Could not find the control 
            /// </summary>
            public static long NOTFOUNDControl = 3;
        }
    }
}
