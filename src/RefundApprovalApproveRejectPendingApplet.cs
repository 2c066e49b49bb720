/*
 * Backs a pop-up window for approving or rejecting one pending refund chosen from a grid. InitView
 * checks the refund approval key, records the grid and zoom column in state, opens the window and
 * saves the key. InitialLoad then reads that key back, loads the refund approval component and
 * fills the read-only fields. The Approve and Reject handlers and the Next and Previous navigation
 * all read or replace the same key in state, and they share one component that SetDefaultValues
 * registers under the REFUND_APPROVAL id. The saved comments let a later click fall back on the
 * last loaded text when the comments control sends no value.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class RefundApprovalApproveRejectPendingApplet : Welririx.UI.Web.InfoViewerApplet
    {
        private const string REFUND_APPROVAL = "RefundApproval";
        private const string REFUND_APPROVAL_MONIKER = "Welririx.Billing.RefundApproval";
        private const string STATE_REFUND_APPROVAL_KEY = "RefundDetailApprovalKey";
        private const string STATE_COMMENTS = "Comments";
        private const string APPROVE_REFUND_INFOVIEWER = "RefundApprovalApproveRejectPendingPage.aspx";
        private const string APPROVAL_REJECTION_COMMENTS = "HTMLApproveRejectComments";
        private const string ACCOUNT_EDITBOX = "ebAccount";
        private const string AMOUNT_EDITBOX = "ebAmount";
        private const string REFUND_REASON_CODE_EDITBOX = "ebRefundReasonCode";
        private const string REFUND_PRIORITY_CODE_EDITBOX = "ebRefundPriorityCode";
        private const string SUBMITTED_BY_EDITBOX = "ebSubmittedBy";
        private const string SUBMISSION_DATE_EDITBOX = "ebSubmissionDate";

        private const string REFUND_REASON_DESCRIPTION_EDITBOX = "ebRefundReasonDescription";
        private const string REFUND_PRIORITY_DESCRIPTION_EDITBOX = "ebRefundPriorityDescription";

        private const string APPROVE_BUTTON = "btnApprove";
        private const string REJECT_BUTTON = "btnReject";
        private const string CLEAR_BUTTON = "btnClear";
        private const string APPROVAL_NAVIGATION_BAR = "nbApproval";

        //The dimensions for the window opened with PageUrl
        private const int WIDTH = 645;
        private const int HEIGHT = 705;


        /// <summary>
        /// Builds the window address from the base page path plus the page name, so the pop-up
        /// opens next to the page that hosts this applet.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return base.PagePath + "/" + APPROVE_REFUND_INFOVIEWER;
            }
        }


        public RefundApprovalApproveRejectPendingApplet()
        {
        }


        /// <summary>
        /// Registers the refund approval component that every private helper later fetches by the
        /// REFUND_APPROVAL id. If NewComponent returns null or an object that isn't an
        /// IRefundApproval, nothing is added, and later lookups report a NULLComponent error
        /// instead of throwing.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            result += base.SetDefaultValues();

            if (result.IsSuccess)
            {
                IRefundApproval refundApproval = NewComponent(REFUND_APPROVAL_MONIKER, CurrentUser) as IRefundApproval;
                if (refundApproval != null)
                {
                    CompList.Add(refundApproval, REFUND_APPROVAL);
                }
            }
            return result;
        }


        /// <summary>
        /// This method cleans up all of the stat variables after the page is closed
        /// - IN THIS CASE it clears any state stored varibales 
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // The base cleanup runs first, then the two keys this applet owns are cleared, so a
            // later window does not pick up the previous refund or its comments.
            base.CleanUpStateSettings();

            //STATE_REFUND_APPROVAL_KEY ="RefundDetailApprovalKey";
            this.ClearStateValue(STATE_REFUND_APPROVAL_KEY);
            //STATE_COMMENTS = "Comments";
            this.ClearStateValue(STATE_COMMENTS);
        }


        /// <summary>
        /// Entry point called from the pending refund grid with the key as a string and the grid
        /// control id. A key that fails GetRefundApprovalDetails stops the flow before any state is
        /// written or a window is opened. The key is saved once OpenWindow has been called,
        /// whatever OpenWindow returns, because InitialLoad in the new window reads it from state.
        /// </summary>
        public Result InitView(string p_sRefundApprovalKey, string p_sPendingRefundGridID)
        {
            Result result = Result.Success;

            int p_iRefundApprovalKey = NullDefault.IntDefault;

            result += GetRefundApprovalDetails(p_sRefundApprovalKey, out p_iRefundApprovalKey);

            if (result.IsSuccess)
            {
                InitInfoViewer(p_sRefundApprovalKey, p_sPendingRefundGridID);
            }

            if (result.IsSuccess)
            {
                result += OpenWindow(PageUrl, WIDTH, HEIGHT);

                this.SaveStateValue(STATE_REFUND_APPROVAL_KEY, p_sRefundApprovalKey);
            }


            return result;
        }

        /// <summary>
        /// Runs when the pop-up loads. It turns the saved key back into an int, for example the
        /// state value "42" gives 42, then loads the refund by that key and pushes its values to
        /// the page. With no saved key it returns an error, because there is nothing to load.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();

            if (result.IsSuccess)
            {
                object state = GetStateValue(STATE_REFUND_APPROVAL_KEY);
                if (state != null)
                {
                    int p_iRefundApprovalKey = Converter.CastToInt(state);
                    // The out value from GetRefundApprovalDetails replaces the value from
                    // CastToInt above, so the key passed to LoadAccountRefund always comes from
                    // the checked string.
                    result += GetRefundApprovalDetails(Converter.CastToString(state), out p_iRefundApprovalKey);
                    if (result.IsSuccess)
                    {
                        result += LoadAccountRefund(p_iRefundApprovalKey);
                        if (result.IsSuccess)
                        {

                            result += CheckStatusForAccountRefund();

                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                        "State values could not be retrieved in InitialLoad().");
                }
            }

            return result;
        }


        /// <summary>
        /// Takes the comments from the comments control when the request carries one. Otherwise it
        /// uses the text last saved by CheckStatusForAccountRefund or DefaultClearRule, and the
        /// string default when neither exists. The refund is approved only if the saved key still
        /// parses.
        /// </summary>
        public Result OnClickApproveToReviewPendingRefund()
        {
            Result result = Result.Success;

            string p_sApprovalRejectionComments = NullDefault.StringDefault;

            if (GetControlValueContaining(APPROVAL_REJECTION_COMMENTS) != null)
            {
                p_sApprovalRejectionComments = Converter.CastToString(GetControlValueContaining(APPROVAL_REJECTION_COMMENTS));
            }
            else
            {
                object comload = GetStateValue(STATE_COMMENTS);
                if (comload != null)
                {
                    p_sApprovalRejectionComments = Converter.CastToString(comload);
                }
            }

            object load = GetStateValue(STATE_REFUND_APPROVAL_KEY);
            if (load != null)
            {
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                result += GetRefundApprovalDetails(Converter.CastToString(load), out p_iRefundApprovalKey);
                if (result.IsSuccess)
                {
                    result += ApproveRejectAccountRefund(ApprovalStatus.Approve, p_sApprovalRejectionComments);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Could not retrieve the state values in  OnClickApproveToReviewPendingRefund().");
            }

            // After a successful approval the buttons and the comments box are locked, so the same
            // refund can't be submitted twice from this window, and the page state command is
            // queued.
            if (result.IsSuccess)
            {
                result += DisableApproveRejectButtons(true);
                if (result.IsSuccess)
                {
                    result += base.Page.AddCommand(new CmdSetPageState(true));
                }
            }

            return result;
        }


        /// <summary>
        /// Mirrors the Approve handler step for step. The only difference is that it passes
        /// ApprovalStatus.Reject, so the component's RejectPendingRefund runs.
        /// </summary>
        public Result OnClickRejectToReviewPendingRefund()
        {
            Result result = Result.Success;

            string p_sApprovalRejectionComments = NullDefault.StringDefault;

            if (GetControlValueContaining(APPROVAL_REJECTION_COMMENTS) != null)
            {
                p_sApprovalRejectionComments = Converter.CastToString(GetControlValueContaining(APPROVAL_REJECTION_COMMENTS));
            }
            else
            {
                object comload = GetStateValue(STATE_COMMENTS);
                if (comload != null)
                {
                    p_sApprovalRejectionComments = Converter.CastToString(comload);
                }
            }

            object load = GetStateValue(STATE_REFUND_APPROVAL_KEY);
            if (load != null)
            {
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                result += GetRefundApprovalDetails(Converter.CastToString(load), out p_iRefundApprovalKey);
                if (result.IsSuccess)
                {
                    result += ApproveRejectAccountRefund(ApprovalStatus.Reject, p_sApprovalRejectionComments);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Could not retrieve the state values in OnClickRejectToReviewPendingRefund().");
            }

            if (result.IsSuccess)
            {
                result += DisableApproveRejectButtons(true);
                if (result.IsSuccess)
                {
                    result += base.Page.AddCommand(new CmdSetPageState(true));
                }
            }


            return result;
        }


        /// <summary>
        /// Handles moving to the next record in the grid. A usable key is checked, then saved as
        /// the current key, then handed to the base navigation as the parsed int in string form,
        /// and then the fields are refreshed for the new refund. A null key, or one equal to the
        /// string default, skips all of this and goes straight to the base handler.
        /// </summary>
        public override Result InfoNextButtonClicked(object p_objRefundApprovalkey, bool p_bwindowClosed)
        {
            Result result = Result.Success;

            if (p_objRefundApprovalkey != null && !p_objRefundApprovalkey.Equals(NullDefault.StringDefault))
            {
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                result += GetRefundApprovalDetails(Converter.CastToString(p_objRefundApprovalkey), out p_iRefundApprovalKey);
                if (result.IsSuccess)
                {
                    InitInfoViewerComponentName();
                    this.SaveStateValue(STATE_REFUND_APPROVAL_KEY, p_objRefundApprovalkey);
                    result += base.InfoNextButtonClicked(Converter.CastToString(p_iRefundApprovalKey), p_bwindowClosed);
                }

                if (result.IsSuccess)
                {
                    result += CheckStatusForAccountRefund();
                }

                // Set whenever a key was supplied, even when parsing or navigation failed.
                base.PerformToWindow = true;
            }
            else
            {
                result += base.InfoNextButtonClicked(p_objRefundApprovalkey, p_bwindowClosed);
            }

            return result;
        }


        /// <summary>
        /// Same sequence as InfoNextButtonClicked, but calls the base previous-record handler.
        /// </summary>
        public override Result InfoPreviousButtonClicked(object p_objRefundApprovalkey, bool p_bwindowClosed)
        {
            Result result = Result.Success;

            if (p_objRefundApprovalkey != null && !p_objRefundApprovalkey.Equals(NullDefault.StringDefault))
            {
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                result += GetRefundApprovalDetails(Converter.CastToString(p_objRefundApprovalkey), out p_iRefundApprovalKey);
                if (result.IsSuccess)
                {
                    InitInfoViewerComponentName();
                    this.SaveStateValue(STATE_REFUND_APPROVAL_KEY, p_objRefundApprovalkey);
                    result += base.InfoPreviousButtonClicked(Converter.CastToString(p_iRefundApprovalKey), p_bwindowClosed);
                }

                if (result.IsSuccess)
                {
                    result += CheckStatusForAccountRefund();
                }

                base.PerformToWindow = true;
            }
            else
            {
                result += base.InfoPreviousButtonClicked(p_objRefundApprovalkey, p_bwindowClosed);
            }
            return result;
        }


        /// <summary>
        /// Clearing resets both the saved comments and the comments control to the string default.
        /// After this, an Approve or Reject click that gets no control value also gets no old text
        /// from state.
        /// </summary>
        public override Result DefaultClearRule()
        {
            Result result = Result.Success;

            this.SaveStateValue(STATE_COMMENTS, Welririx.Core.Business.NullDefault.StringDefault);
            result += UpdatesCommentsField(NullDefault.StringDefault);

            return result;
        }



        #region Private Methods

        /// <summary>
        /// Reloads the refund before it acts, so a status changed elsewhere after the window opened
        /// is seen. If the refund is already Approve or Reject, the result is replaced by an
        /// Information result with the localized "AlreadyApproved" text. Whether the call below
        /// still runs then depends on how IsSuccess treats an Information result. The comments are
        /// written to ApprovalComments before either call, so the component can read them.
        /// </summary>
        private Result ApproveRejectAccountRefund(ApprovalStatus p_eStatus,
            string p_sApprovalRejectionComments)
        {
            Result result = Result.Success;

            IRefundApproval refundApproval =
                (IRefundApproval)CompList.GetByID(REFUND_APPROVAL);
            if (refundApproval != null)
            {
                // Plain assignment here, not +=, so this result starts from the Load outcome
                // alone.
                result = refundApproval.Refund.Load();
                if (result.IsSuccess)
                {
                    if (refundApproval.Refund.Status == ApprovalStatus.Approve ||
                        refundApproval.Refund.Status == ApprovalStatus.Reject)
                    {
                        result = new Result(0, ResultSeverity.Information,
                            ServerApplication.Strings.LoadLocalString
                            ("AlreadyApproved", this));
                    }
                }

                if (result.IsSuccess)
                {
                    if (p_eStatus == ApprovalStatus.Approve)
                    {
                        refundApproval.ApprovalComments.Text = p_sApprovalRejectionComments;
                        result += refundApproval.ApprovePendingRefund();
                    }
                    else
                    {
                        refundApproval.ApprovalComments.Text = p_sApprovalRejectionComments;
                        result += refundApproval.RejectPendingRefund();
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "RefundApproval component is null in ApproveRejectAccountRefund().");
            }

            return result;
        }

        /// <summary>
        /// Copies the loaded refund's account number, reason, priority, amount and submitter into
        /// the edit boxes. The amount is formatted with "C", the currency format of the current
        /// culture, so 12.5 shows as "$12.50" under en-US. The submission date is bound to a
        /// component property instead of being set directly.
        /// </summary>
        private Result CheckStatusForAccountRefund()
        {
            Result result = Result.Success;

            IRefundApproval refundApproval = CompList.GetByID(REFUND_APPROVAL) as IRefundApproval;
            if (refundApproval != null)
            {
                result += Page.AddCommand(new CmdSetControlValue(ACCOUNT_EDITBOX, refundApproval.Refund.Account.Number));
                result += Page.AddCommand(new CmdSetControlValue(REFUND_REASON_CODE_EDITBOX, refundApproval.Refund.Reason.Code));
                result += Page.AddCommand(new CmdSetControlValue(REFUND_PRIORITY_CODE_EDITBOX, refundApproval.Refund.Priority.Code));
                result += Page.AddCommand(new CmdSetControlValue(AMOUNT_EDITBOX, refundApproval.Refund.RefundAmount.ToString("C")));
                result += Page.AddCommand(new CmdSetControlValue(SUBMITTED_BY_EDITBOX, refundApproval.SubmittedBy.Name));

                result += SetControlAttribute(SUBMISSION_DATE_EDITBOX, "Bind", "RefundApproval.SubmissionDateTime");

                result += Page.AddCommand(new CmdSetControlValue(REFUND_REASON_DESCRIPTION_EDITBOX, refundApproval.Refund.Reason.Description));
                result += Page.AddCommand(new CmdSetControlValue(REFUND_PRIORITY_DESCRIPTION_EDITBOX, refundApproval.Refund.Priority.Description));

                // A refund that is already approved or rejected shows its approval comments with
                // the controls locked. Any other status shows the string default with the controls
                // enabled.
                bool p_bDisableButton = false;
                string p_sComment = NullDefault.StringDefault;
                if (refundApproval.Refund.Status == ApprovalStatus.Approve)
                {
                    p_bDisableButton = true;
                    p_sComment = refundApproval.ApprovalComments.Text;
                }
                else if (refundApproval.Refund.Status == ApprovalStatus.Reject)
                {
                    p_bDisableButton = true;
                    p_sComment = refundApproval.ApprovalComments.Text;
                }
                result += DisableApproveRejectButtons(p_bDisableButton);
                if (result.IsSuccess)
                {
                    // Saving the shown comments lets the Approve and Reject handlers fall back on
                    // this text when the comments control posts no value.
                    this.SaveStateValue(STATE_COMMENTS, p_sComment);
                    result += UpdatesCommentsField(p_sComment);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "RefundApproval component is null in CheckStatusForRefund().");
            }
            return result;
        }

        // Get the Refund and associate with RefundApproval.
        private Result LoadAccountRefund(int p_iRefundApprovalKey)
        {
            Result result = Result.Success;

            IRefundApproval refundApproval = CompList.GetByID(REFUND_APPROVAL) as IRefundApproval;
            if (refundApproval != null)
            {
                refundApproval.RefundDetailApprovalKey = p_iRefundApprovalKey;

                result += refundApproval.LoadByKey();

            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "RefundApproval component is null in LoadAccountRefund().");
            }
            return result;
        }

        /// <summary>
        /// Stores what the base viewer needs for record navigation: the starting key, the component
        /// name and, when the given id names a GridState control, the grid name and the column to
        /// zoom on. An empty or null LastZoomColumn falls back to the grid's PrimaryColumn. With no
        /// grid state, the start key and zoom column are reset to null.
        /// </summary>
        private void InitInfoViewer(string p_sRefundApprovalkey,
            object p_sPendingRefundGridId)
        {
            this.SaveStateValue("InfoViewerInitVal", p_sRefundApprovalkey);
            InitInfoViewerComponentName();

            if (VContext.ControlValues[p_sPendingRefundGridId] != null
                && VContext.ControlValues[p_sPendingRefundGridId] is GridState)
            {
                //Saves the grid name in the state
                this.SaveStateValue("InfoViewerGridName", p_sPendingRefundGridId);

                GridState myGridState = VContext.ControlValues[p_sPendingRefundGridId] as GridState;

                if (myGridState.LastZoomColumn == null || myGridState.LastZoomColumn == "")
                {
                    this.SaveStateValue("LastZoomColumn", myGridState.PrimaryColumn);
                }
                else
                {
                    this.SaveStateValue("LastZoomColumn", myGridState.LastZoomColumn);
                }
            }
            else
            {
                this.SaveStateValue("InfoViewerInitVal", null);
                this.SaveStateValue("LastZoomColumn", null);
            }
        }

        /// <summary>
        /// The base viewer looks up the component under this saved name, so it has to match the id
        /// used in SetDefaultValues.
        /// </summary>
        private void InitInfoViewerComponentName()
        {
            this.SaveStateValue("InfoViewerComponentName", REFUND_APPROVAL);
        }

        /// <summary>
        /// This method will clear or restore the enabled/disabled status of the 
        /// buttuons seen on this page.
        /// </summary>
        private Result DisableApproveRejectButtons(bool p_bDisable)
        {
            Result result = Result.Success;
            result += Page.AddCommand(new CmdSetInternalButtonDisabled(APPROVE_BUTTON, p_bDisable));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled(REJECT_BUTTON, p_bDisable));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled(CLEAR_BUTTON, p_bDisable));
            result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(APPROVAL_REJECTION_COMMENTS),
                "enabled", !p_bDisable));
            return result;
        }


        /// <summary>
        /// Checks and converts the key string to an int. A null string, or a conversion that
        /// throws, gives a FAILEDOperation error while the out value stays at the int default. For
        /// example, "42" gives 42 and success.
        /// </summary>
        private Result GetRefundApprovalDetails(string p_sRefundApprovalKey,
            out int p_iRefundApprovalKey)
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
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Invalid RefundApproval key in GetRefundApprovalDetails().");
                }
            }
            catch
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Invalid RefundApproval key in GetRefundApprovalDetails().");
            }
            return result;
        }


        /// <summary>
        /// Reads the refund's submission comments from the registered component, but only after the
        /// saved key passes the same parse check the handlers use. A missing key or a missing
        /// component each produce an error, and the out value stays at the string default.
        /// </summary>
        private Result GetSubmissionComments(out string p_sSubmissionComments)
        {
            Result result = Result.Success;
            p_sSubmissionComments = NullDefault.StringDefault;
            object load = GetStateValue(STATE_REFUND_APPROVAL_KEY);
            if (load != null)
            {
                int p_iRefundApprovalKey = NullDefault.IntDefault;
                result += GetRefundApprovalDetails(Converter.CastToString(load), out p_iRefundApprovalKey);
                if (result.IsSuccess)
                {
                    IRefundApproval refundApproval = CompList.GetByID(REFUND_APPROVAL) as IRefundApproval;
                    if (refundApproval != null)
                    {
                        p_sSubmissionComments = refundApproval.SubmissionComments.Text;
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                            "RefundApproval component is null in GetSubmissionComments().");
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "State values could not be retrieved in GetSubmissionComments().");
            }
            return result;
        }

        /// <summary>
        /// Sends the text to the comments control through its decorated name, the same name
        /// DisableApproveRejectButtons targets.
        /// </summary>
        private Result UpdatesCommentsField(string p_sComments)
        {

            Result result = Result.Success;

            result += Page.AddCommand(new CmdSetControlValue(this.GetDecoratedName(APPROVAL_REJECTION_COMMENTS), p_sComments));

            return result;
        }

        #endregion


        /// <summary>
        /// Result codes used by this applet's error results: NULLComponent when state or the
        /// component is missing, and FAILEDOperation for a bad key or missing state in
        /// GetSubmissionComments.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long NULLComponent = 0x0000;
            public static long FAILEDOperation = 0x0001;
            public static long NOTFOUNDControl = 0x0002;
        }
    }
}
