/*
 * Builds and drives a to-do list grid of refund approvals waiting for review, and lets the
 * reviewer load their own or all pending items, approve, reject, open, or reprioritise selected
 * rows. The grid is set up through one of two paths, picked by IRefund.IsAdvancedApprovalRequired:
 * a legacy path that binds an approval collection through column Bind paths, and an advanced path
 * that fills the grid from a paged data table and derives a display status per row. Every action
 * handler reads the grid state by its ID, calls the refund approval components, and then reloads
 * the grid through ReloadToDoListGrid so selections are cleared. Applet state holds the load mode,
 * the grid ID used by popup callbacks, and the keys chosen for a priority change, and InitView
 * must store the load mode before any load runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.AccessControl;
using Welririx.Core.Prefs;
using NSXRefundApproval.Server.Business.RefundApproval;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
    /// <summary>
    /// Works as both a visual applet and an IToDoList provider; the host calls the IToDoList
    /// methods to build the grid and invokes the menu handlers by the method names given in
    /// PopulateToDoListActionCommands.
    /// </summary>
    public class RefundApprovalPendingReviewListApplet : VisualApplet, IToDoList
    {
        /// <summary>
        /// Set by the approve handler to the number of selected rows and lowered once for each row
        /// the approval component reports as an invalid selection; a value below the selected count
        /// after the batch triggers the INVALIDRefundFound message.
        /// </summary>
        private int _successCount = NullDefault.IntDefault;
        /// <summary>
        /// Message ID shown when some selected rows could not be approved;
        /// ApproveRejectAccountRefund can replace it with the advanced variant, and the new value
        /// stays for the rest of this instance's life.
        /// </summary>
        private string INVALIDRefundFound = "INVALIDRefundFound";

        #region Constants for local references...

        /// <summary>
        /// Popup applet that opens a single approval for review; OnClickOpenPendingToReviewRefund
        /// calls it and OnApproveRejectPopupClose runs when it closes.
        /// </summary>
        private const string APPROVE_REJECT_CHILD_APPLET = "Welririx.Billing.RefundApprovalApproveRejectPendingApplet";

        /// <summary>
        /// Popup that collects a new priority code and returns it as the first callback parameter
        /// to OnSetPriorityPopupClose.
        /// </summary>
        private const string m_RefundPriorityApplet = "Welririx.Billing.RefundPriorityApplet";


        /// <summary>
        /// State keys that carry the selected approval keys and the grid ID from OnClickSetPriority
        /// across the popup round trip to OnSetPriorityPopupClose.
        /// </summary>
        const string m_RefundKeysinSession = "RefundKeys";
        const string m_RefundGridNameinSession = "RefundGridName";
        /// <summary>
        /// State key holding a PendingRefundsReviewType value; both load methods fail with an error
        /// result when it is missing.
        /// </summary>
        private const string LOADTYPE = "LoadType";
        /// <summary>
        /// Used both as a state key and as the name under which the current grid ID is stored, so
        /// popup callbacks can reload the right grid.
        /// </summary>
        private const string PENDINGREFUNDTOREVIEWLISTGRIDID = "grdPendingRefundToReviewList";

        /// <summary>
        /// Local string IDs for the messages shown when an action runs with no rows selected.
        /// </summary>
        private const string INVALIDSELECTIONSETPRIORITY = "INVALIDSelectionforSETPRIORITY";
        private const string INVALIDSELECTIONAPPROVE = "INVALIDSelectionforAPPROVE";
        private const string INVALIDSELECTIONREJECT = "INVALIDSelectionforREJECT";
        private const string INVALIDSELECTIONOPEN = "INVALIDSelectionforOPEN";
        /// <summary>
        /// License name checked before the hidden billing cycle column is added to either grid
        /// layout.
        /// </summary>
        private const string UTILITY_BILLING_LICENSE = "Utility Billing";

        #endregion

        #region Enums ...

        /// <summary>
        /// Chooses which loader is called on the approval collection; the numeric values let
        /// Enum.Parse accept the stored value whether it converts to a name or to a number.
        /// </summary>
        private enum PendingRefundsReviewType
        {
            LoadOwn = 1,
            LoadAll = 2,
        }

        #endregion

        #region Defaults ...

        /// <summary>
        /// Adds nothing of its own; the base defaults are merged into the returned result.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            result += base.SetDefaultValues();

            return result;
        }

        #endregion

        #region Structures ...

        /// <summary>
        /// Result codes this applet attaches to its own error results, so callers can tell a
        /// missing component, a failed state read and an empty load apart.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static Int64 NULLComponent = 0;
            public static Int64 FAILEDOperation = 1;
            public static Int64 NODATAFound = 2;
        }

        #endregion

        #region Common Applet Implementation Methods ...

        /// <summary>
        /// Drops the four keys this applet stores so no load mode, grid ID or pending priority keys
        /// survive cleanup; a load after this fails until InitView runs again.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            this.ClearStateValue(m_RefundKeysinSession);
            this.ClearStateValue(m_RefundGridNameinSession);
            this.ClearStateValue(LOADTYPE);
            this.ClearStateValue(PENDINGREFUNDTOREVIEWLISTGRIDID);
        }

        /// <summary>
        /// Starts every view in "own items" mode; without this the first load finds no LOADTYPE and
        /// returns a FAILEDOperation error.
        /// </summary>
        public override Result InitView()
        {
            Result result = Result.Success;

            this.SaveStateValue(LOADTYPE, PendingRefundsReviewType.LoadOwn);

            return result;
        }

        #endregion

        #region PendingRefundToReviewAction ...

        /// <summary>
        /// Switches the stored mode to the reviewer's own items and reloads the grid; the mode
        /// persists in state, so later reloads from other actions keep using it.
        /// </summary>
        public Result OnClickLoadOwnPendingToReviewRefund(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            this.SaveStateValue(LOADTYPE, PendingRefundsReviewType.LoadOwn);

            // Reload the Pending To Review Refund List...
            if (result.IsSuccess)
            {
                result += ReloadToDoListGrid(pendingRefundToReviewListGridId);
            }

            return result;
        }

        /// <summary>
        /// Same as the own-items handler but stores LoadAll, so this and every later reload fetch
        /// all pending refunds.
        /// </summary>
        public Result OnClickLoadAllPendingToReviewRefund(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            this.SaveStateValue(LOADTYPE, PendingRefundsReviewType.LoadAll);

            // Reload the Pending To Review Refund List...
            if (result.IsSuccess)
            {
                result += ReloadToDoListGrid(pendingRefundToReviewListGridId);
            }

            return result;
        }

        /// <summary>
        /// Approves every selected row, then reloads. Example: 3 rows selected, one reported as an
        /// invalid selection, so _successCount ends at 2, differs from 3, and the
        /// INVALIDRefundFound message is shown before the reload.
        /// </summary>
        public Result OnClickApprovePendingToReviewRefund(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            object value = GetControlValueContaining(pendingRefundToReviewListGridId);
            if (value != null)
            {
                GridState toReviewList = (GridState)value;
                // With no selection only the warning message is shown, and the reload below still
                // runs if displaying it succeeded.
                if (toReviewList.SelectedRows.Count > 0)
                {
                    // Must be set before ApproveRejectRefunds, which decrements it for each
                    // rejected selection.
                    _successCount = toReviewList.SelectedRows.Count;
                    result += ApproveRejectRefunds(toReviewList, ApprovalStatus.Approve);
                }
                else
                {
                    result += this.DisplayMessage(INVALIDSELECTIONAPPROVE);
                }

                // The count check and reload run only when the batch and any message display
                // succeeded; a failed approval leaves the grid as it was.
                if (result.IsSuccess)
                {                    
                    if (toReviewList.SelectedRows.Count != _successCount)
                    {
                        result += this.DisplayMessage(INVALIDRefundFound);
                    }
                    result += ReloadToDoListGrid(pendingRefundToReviewListGridId);
                }
            }

            return result;
        }


        /// <summary>
        /// Not wired to the menu here; the priority command is bound to OnClickSetPriority. With a
        /// selection it records the selected count and reloads the grid.
        /// </summary>
        public Result OnClickSetPriorityPendingToReviewRefund(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            object value = GetControlValueContaining(pendingRefundToReviewListGridId);

            if (value != null)
            {
                GridState toReviewList = (GridState)value;
                if (toReviewList.SelectedRows.Count > 0)
                {
                    // The count is stored and then compared with the same value below, so no
                    // update happens in between.
                    _successCount = toReviewList.SelectedRows.Count;                    
                }
                else
                {
                    result += this.DisplayMessage(INVALIDSELECTIONSETPRIORITY);
                }

                if (result.IsSuccess)
                {
                    if (toReviewList.SelectedRows.Count != _successCount)
                    {
                        result += this.DisplayMessage(INVALIDRefundFound);
                    }
                    result += ReloadToDoListGrid(pendingRefundToReviewListGridId);
                }
            }

            return result;
        }

        /// <summary>
        /// Rejects every selected row and reloads on success; _successCount is not reset here and
        /// no count comparison follows.
        /// </summary>
        public Result OnClickRejectPendingToReviewRefund(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            object value = GetControlValueContaining(pendingRefundToReviewListGridId);
            if (value != null)
            {
                GridState toReviewList = (GridState)value;
                if (toReviewList.SelectedRows.Count > 0)
                {
                    // ApproveRejectRefunds still decrements _successCount on invalid rows, but the
                    // value is not read on this path.
                    result += ApproveRejectRefunds(toReviewList, ApprovalStatus.Reject);
                }
                else
                {
                    result += this.DisplayMessage(INVALIDSELECTIONREJECT);
                }

                // Reload clears the grid selection as part of ReloadPendingReviewGrid.
                if (result.IsSuccess)
                {
                    result += ReloadToDoListGrid(pendingRefundToReviewListGridId);
                }
            }

            return result;
        }

        /// <summary>
        /// Opens only the first selected row, even when several are selected, by passing its
        /// approval key to the approve/reject popup.
        /// </summary>
        public Result OnClickOpenPendingToReviewRefund(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            object selectedKey = null;

            object value = GetControlValueContaining(pendingRefundToReviewListGridId);
            if (value != null)
            {
                GridState toReviewList = (GridState)value;
                if (toReviewList.SelectedRows.Count > 0)
                {
                    // The hidden approval-key column is the grid's key column in both layouts, so
                    // this lookup works for either path.
                    selectedKey = toReviewList.SelectedRows[0].Cells["gcToReviewRefundApprovalKey"].Value;
                }
                else
                {
                    result += this.DisplayMessage(INVALIDSELECTIONOPEN);
                }
            }

            // selectedKey stays null when the grid state is missing or nothing is selected, so no
            // popup opens in those cases.
            if (result.IsSuccess && selectedKey != null)
            {
                SaveStateValue(PENDINGREFUNDTOREVIEWLISTGRIDID, pendingRefundToReviewListGridId);
                // The grid ID is saved before the call because the close callback reads it back
                // from state rather than from its parameters.
                result += CallChildApplet(APPROVE_REJECT_CHILD_APPLET, OnApproveRejectPopupClose, Converter.CastToString(selectedKey), pendingRefundToReviewListGridId);
            }

            return result;
        }

        /// <summary>
        /// Ignores whatever the popup returns and just reloads the grid whose ID was stored when
        /// the popup was opened; with no stored ID nothing happens.
        /// </summary>
        public Result OnApproveRejectPopupClose(params object[] parameters)
       {
            Result result = Result.Success;

            // Read from state because this runs on a later request than the one that opened the
            // popup.
            object gridID = GetStateValue(PENDINGREFUNDTOREVIEWLISTGRIDID);
            if (gridID != null)
            {
                string gridIDString = Converter.CastToString(gridID);
                result += ReloadToDoListGrid(gridIDString);
            }

            return result;
        }

        #endregion

        #region IToDoList implementation methods ...

        /// <summary>
        /// Rebuilds the grid's columns from scratch and binds the first page of data. When advanced
        /// approval is not required it hands everything to the legacy builder; otherwise the
        /// columns carry no Bind paths and must match the column names returned by the paged data
        /// table. The user and parameters arguments are used only on the legacy path.
        /// </summary>
        public Result InitializeToDoListGrid(Grid pendingToReviewList, IAccessUser user, StringDictionary parameters)
        {
            Result result = Result.Success;

            IRefund refund = ServerApplication.NewComponent<IRefund>();
            // A fresh IRefund is created just to read this setting; the same check is repeated in
            // the bind and reload methods so all three follow the same path.
            if (!refund.IsAdvancedApprovalRequired)
            {
                //Fallback to legacy behaviour
                return InitializeToDoListGridLegacy(pendingToReviewList, user, parameters);
            }

            // The incoming grid ID is replaced, and this new ID is what gets stored in state for
            // later reloads.
            pendingToReviewList.ID = "grdReviewedRefunds";

            //Remove all columns...
            pendingToReviewList.Columns.Clear();

            pendingToReviewList.MultiSelect = true;

            // Overwritten further down by the submission date, which is the sort actually left on
            // the grid.
            pendingToReviewList.SortColumn = "gcToReviewRefundApprovalKey"; 
            GridColumn gridColumn;

            //Refund Detail Approval Key...
            string toReviewRefundDetailApprovalKeyTooltip = LoadLocalString("gcToReviewRefundApprovalKey");
            // Hidden key column; every action handler reads the approval key from this cell of the
            // selected rows.
            gridColumn = new GridColumn("gcToReviewRefundApprovalKey", toReviewRefundDetailApprovalKeyTooltip);
            gridColumn.DataType = DataType.Int32;
            gridColumn.HideAlways = true;
            gridColumn.ToolTip = toReviewRefundDetailApprovalKeyTooltip;
            pendingToReviewList.Columns.Add(gridColumn);
            //Key Column...
            pendingToReviewList.KeyColumn = "gcToReviewRefundApprovalKey";

            // Account Key...
            string accountKeyTooltip = LoadLocalString("gcAccountKey");
            // Named differently from the legacy layout's account key column, and the account
            // number zoom below refers to this name.
            gridColumn = new GridColumn("gcPRAccountKey", accountKeyTooltip);
            gridColumn.DataType = DataType.Int64;
            gridColumn.HideAlways = true;
            gridColumn.ToolTip = accountKeyTooltip;
            pendingToReviewList.Columns.Add(gridColumn);

            // Account Number...
            string accountNumberTooltip = LoadLocalString("gcAccountNumber");           
            gridColumn = new GridColumn("gcAccountNumber", accountNumberTooltip);
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(120);
            gridColumn.ToolTip = accountNumberTooltip;
            // Clicking the account number opens the account viewer using the hidden account key of
            // that row.
            gridColumn.ZoomAccessID = 36321;
            gridColumn.ZoomColumn = "gcPRAccountKey";
            gridColumn.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
            pendingToReviewList.Columns.Add(gridColumn);

            // Refund Key 
            string refundKeyTooltip = LoadLocalString("gcRefundKey");
            // Hidden refund key used by the amount column's zoom and by ZoomToDoListGrid to open
            // the refund viewer.
            gridColumn = new GridColumn("gcRefundKey", refundKeyTooltip);
            gridColumn.DataType = DataType.LocalKey;
            gridColumn.HideAlways = true;
            gridColumn.ToolTip = refundKeyTooltip;
            pendingToReviewList.Columns.Add(gridColumn);

            // Transaction Amount...
            string transactionAmountTooltip = LoadLocalString("gcTransactionAmount");
            gridColumn = new GridColumn("gcTransactionAmount", transactionAmountTooltip);
            gridColumn.DataType = DataType.Money;
            gridColumn.Format = EditBox.TextFormats.Currency;
            gridColumn.DecimalPlaces = 2;
            gridColumn.Width = Unit.Pixel(75);
            gridColumn.ToolTip = transactionAmountTooltip;
            gridColumn.ZoomAccessID = 34403;
            gridColumn.ZoomColumn = "gcRefundKey";
            gridColumn.Zoom = "Welririx.Billing.RefundInfoviewerApplet";
            // The zoom goes through the named rule rather than opening directly.
            gridColumn.ZoomRule = "OnToDoListOpenInfoviewers";
            // SortProviderAs gives the data path the provider sorts by when this column header is
            // clicked.
            gridColumn.SortProviderAs = "RefundApproval.Refund.RefundAmount";
            pendingToReviewList.Columns.Add(gridColumn);

            // Priority...
            string priorityTooltip = LoadLocalString("gcPriority");
            gridColumn = new GridColumn("gcPriority", priorityTooltip);
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(75);
            gridColumn.ToolTip = priorityTooltip;
            gridColumn.SortProviderAs = "RefundApproval.Refund.Priority";
            pendingToReviewList.Columns.Add(gridColumn);

            // Refund Reason...
            string refundReasonTooltip = LoadLocalString("gcRefundReason");
            gridColumn = new GridColumn("gcRefundReason", refundReasonTooltip);
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(95);
            gridColumn.ToolTip = refundReasonTooltip;
            gridColumn.SortProviderAs = "RefundApproval.Refund.Reason";
            pendingToReviewList.Columns.Add(gridColumn);

            // Added only for sites holding this license, and even then it is never shown; it can
            // still serve as a sort path.
            if (CurrentUser.HasPurchasedServerLicense(UTILITY_BILLING_LICENSE))
            {
                // Billing Cycle...
                string billingCycle = "Billing Cycle";
                gridColumn = new GridColumn("gcBillingCycle", billingCycle);
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(95);
                gridColumn.ToolTip = billingCycle;
                gridColumn.SortProviderAs = "RefundApproval.Refund.Account.BillingCycle";
                // Hidden in both layouts regardless of the license.
                gridColumn.HideAlways = true;
                pendingToReviewList.Columns.Add(gridColumn);
            }



            // Refund Type...
            gridColumn = new GridColumn("gcRefundType", LoadLocalString("RefundType"));
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(100);
            gridColumn.ToolTip = LoadLocalString("RefundTypeTooltip");
            gridColumn.SortProviderAs = "RefundApproval.Refund.RefundLineItemSetup.Code";
            pendingToReviewList.Columns.Add(gridColumn);

            // Submitted by...
            string submittedByTooltip = LoadLocalString("gcSubmittedBy");
            gridColumn = new GridColumn("gcSubmittedBy", submittedByTooltip);
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(100);
            gridColumn.ToolTip = submittedByTooltip;
            // No sort is offered for the submitter column.
            gridColumn.SortMethod = GridColumnSortMethod.None;
            pendingToReviewList.Columns.Add(gridColumn);

            // Submission Date...
            string submissionDateTooltip = LoadLocalString("gcSubmissionDate");
            gridColumn = new GridColumn("gcSubmissionDate", submissionDateTooltip);
            gridColumn.DataType = DataType.DateTime;
            gridColumn.Format = EditBox.TextFormats.Date;
            gridColumn.Width = Unit.Pixel(130);
            gridColumn.ToolTip = submissionDateTooltip;
            gridColumn.SortProviderAs = "RefundApproval.SubmissionDateTime";
            pendingToReviewList.Columns.Add(gridColumn);

            // Sort column and direction...
            pendingToReviewList.SortColumn = "gcSubmissionDate";
            // Newest submissions appear first by default.
            pendingToReviewList.SortAscending = false;

            // Submission comments...
            string submissionCommentsTooltip = LoadLocalString("gcSubmissionComments");
            gridColumn = new GridColumn("gcSubmissionComments", submissionCommentsTooltip);
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(140);
            // Comments can hold markup, so the HTML editor is used to present them.
            gridColumn.UseHTMLEditor = true;
            gridColumn.ToolTip = submissionCommentsTooltip;
            pendingToReviewList.Columns.Add(gridColumn);

            // Status of the approval: Refund Detail status...
            string lastActionTooltip = LoadLocalString("LastActionTitle");
            // Derived column, present only in the advanced layout; its text comes from
            // PreparePagedDataForGrid, not from the provider.
            gridColumn = new GridColumn("gcRefundDisplayStatus", lastActionTooltip);
            gridColumn.DataType = DataType.Text;
            gridColumn.Width = Unit.Pixel(75);
            gridColumn.ToolTip = lastActionTooltip;
            // Shown as HTML so the coloured markup written for rejected rows renders.
            gridColumn.ShowAsHTML = true;
            gridColumn.SortProviderAs = "Status";
            pendingToReviewList.Columns.Add(gridColumn);

            // Stored so popup callbacks, which receive no grid ID, can reload this grid.
            SaveStateValue(PENDINGREFUNDTOREVIEWLISTGRIDID, pendingToReviewList.ID);
            result += BindPendingReviewGrid(pendingToReviewList);
            return result;
        }
        /// <summary>
        /// Legacy layout: each column gets a Bind path into the approval collection, and the grid
        /// is filled from the collection itself rather than a paged table. If the collection
        /// component cannot be created, nothing is configured and an error result is returned.
        /// </summary>
        private Result InitializeToDoListGridLegacy(Grid pendingToReviewList, IAccessUser user, StringDictionary parameters)
        {
            Result result = Result.Success;

            // Created for the given user rather than the applet's current user; only used here as
            // a null check before configuring.
            IRefundApprovalCollection pendingRefundApprovals = this.NewComponent<IRefundApprovalCollection>(user);
            if (pendingRefundApprovals != null)
            {
                // Same fixed ID as the advanced path, so state and reloads behave the same for
                // both layouts.
                pendingToReviewList.ID = "grdReviewedRefunds";

                //Remove all columns...
                pendingToReviewList.Columns.Clear();

                pendingToReviewList.MultiSelect = true;

                pendingToReviewList.SortColumn = "gcToReviewRefundApprovalKey"; 
                string localStringValue;
                GridColumn gridColumn;

                //Refund Detail Approval Key...
                localStringValue = NullDefault.StringDefault;
                // Failures to load localized strings are folded into the result but do not stop
                // the column from being added.
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcToReviewRefundApprovalKey");
                gridColumn = new GridColumn("gcToReviewRefundApprovalKey", localStringValue);
                gridColumn.DataType = DataType.Int32;
                gridColumn.HideAlways = true;
                gridColumn.ToolTip = localStringValue;
                // Bind paths map each grid column to a property path on the approval objects in
                // the collection.
                gridColumn.Bind = "RefundApproval.RefundDetailApprovalKey";
                pendingToReviewList.Columns.Add(gridColumn);
                //Key Column...
                pendingToReviewList.KeyColumn = "gcToReviewRefundApprovalKey";


                // Account Key...
                localStringValue = NullDefault.StringDefault;
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcAccountKey");
                // The header is a fixed text while the tooltip uses the localized string; the
                // column is hidden in any case.
                gridColumn = new GridColumn("gcAccountKey", "Account Key");
                gridColumn.DataType = DataType.Int64;
                gridColumn.HideAlways = true;
                gridColumn.ToolTip = localStringValue;
                gridColumn.Bind = "RefundApproval.Refund.Account.AccountKey";
                pendingToReviewList.Columns.Add(gridColumn);

                // Account Number...
                localStringValue = NullDefault.StringDefault;
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcAccountNumber");
                gridColumn = new GridColumn("gcAccountNumber", localStringValue);
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(120);
                gridColumn.ToolTip = localStringValue;
                gridColumn.ZoomAccessID = 36321;
                // Matches the legacy account key column name, which differs from the advanced
                // layout.
                gridColumn.ZoomColumn = "gcAccountKey";
                gridColumn.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
                gridColumn.Bind = "RefundApproval.Refund.Account.Number";                       
                pendingToReviewList.Columns.Add(gridColumn);

                // Refund Key 
                localStringValue = LoadLocalString("gcRefundKey");
                // The localized text is reused as both header and tooltip.
                gridColumn = new GridColumn("gcRefundKey", localStringValue);
                gridColumn.DataType = DataType.LocalKey;
                gridColumn.HideAlways = true;
                gridColumn.ToolTip = localStringValue;
                gridColumn.Bind = "RefundApproval.Refund.RefundKey";
                pendingToReviewList.Columns.Add(gridColumn);

                // Transaction Amount...
                localStringValue = NullDefault.StringDefault;
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcTransactionAmount");
                gridColumn = new GridColumn("gcTransactionAmount", localStringValue);
                gridColumn.DataType = DataType.Money;
                gridColumn.Format = EditBox.TextFormats.Currency;
                gridColumn.DecimalPlaces = 2;
                gridColumn.Width = Unit.Pixel(75);
                gridColumn.ToolTip = localStringValue;
                gridColumn.Bind = "RefundApproval.Refund.RefundAmount";
                gridColumn.ZoomAccessID = 34403;
                gridColumn.ZoomColumn = "gcRefundKey";
                gridColumn.Zoom = "Welririx.Billing.RefundInfoviewerApplet";
                gridColumn.ZoomRule = "OnToDoListOpenInfoviewers";
                gridColumn.SortProviderAs = "RefundApproval.Refund.RefundAmount";
                pendingToReviewList.Columns.Add(gridColumn);

                // Priority...
                localStringValue = LoadLocalString("gcPriority");
                gridColumn = new GridColumn("gcPriority", localStringValue);
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(75);
                gridColumn.ToolTip = localStringValue;
                // Shows the priority code while sorting uses the priority path itself.
                gridColumn.Bind = "RefundApproval.Refund.Priority.Code";
                gridColumn.SortProviderAs = "RefundApproval.Refund.Priority";
                pendingToReviewList.Columns.Add(gridColumn);

                // Refund Reason...
                localStringValue = NullDefault.StringDefault;
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcRefundReason");
                gridColumn = new GridColumn("gcRefundReason", localStringValue);
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(95);
                gridColumn.ToolTip = localStringValue;
                gridColumn.Bind = "RefundApproval.Refund.Reason.Code";
                gridColumn.SortProviderAs = "RefundApproval.Refund.Reason";
                pendingToReviewList.Columns.Add(gridColumn);
                
                // Same license gate as the advanced layout; here the column also sorts by lookup
                // through its own column name.
                if (CurrentUser.HasPurchasedServerLicense(UTILITY_BILLING_LICENSE))
                {


                    // Billing Cycle...
                    string billingCycle = "Billing Cycle";
                gridColumn = new GridColumn("gcBillingCycle", billingCycle);
                    gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(95);
                    gridColumn.ToolTip = billingCycle;
                    gridColumn.HideAlways = true;
                    gridColumn.Bind = "RefundApproval.Refund.Account.BillingCycle.Code";
                    // Sorting here points at the column name, paired with the lookup sort method
                    // below.
                    gridColumn.SortProviderAs = "gcBillingCycle";
                    gridColumn.SortMethod = GridColumnSortMethod.Lookup;
                pendingToReviewList.Columns.Add(gridColumn);
                }



                // Refund Type...
                gridColumn = new GridColumn("gcRefundType", LoadLocalString("RefundType"));
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(100);
                gridColumn.ToolTip = LoadLocalString("RefundTypeTooltip");
                gridColumn.SortProviderAs = "RefundApproval.Refund.RefundLineItemSetup.Code";
                gridColumn.Bind = "RefundApproval.Refund.RefundLineItemSetup.Code";
                pendingToReviewList.Columns.Add(gridColumn);

                // Submitted by...
                localStringValue = NullDefault.StringDefault;
                // Shows the submitter's name with sorting disabled.
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcSubmittedBy");
                gridColumn = new GridColumn("gcSubmittedBy", localStringValue);
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(100);
                gridColumn.ToolTip = localStringValue;
                gridColumn.Bind = "RefundApproval.SubmittedBy.Name";
                gridColumn.SortMethod = GridColumnSortMethod.None;
                pendingToReviewList.Columns.Add(gridColumn);

                // Submission Date...
                localStringValue = NullDefault.StringDefault;
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcSubmissionDate");
                gridColumn = new GridColumn("gcSubmissionDate", localStringValue);
                gridColumn.DataType = DataType.DateTime;
                gridColumn.Format = EditBox.TextFormats.Date;
                gridColumn.Width = Unit.Pixel(130);
                gridColumn.ToolTip = localStringValue;                
                gridColumn.Bind = "RefundApproval.SubmissionDateTime";
                pendingToReviewList.Columns.Add(gridColumn);

                // Sort column and direction...
                pendingToReviewList.SortColumn = "gcSubmissionDate";
                pendingToReviewList.SortAscending = false;

                // Submission comments...
                localStringValue = NullDefault.StringDefault;
                result += ServerApplication.Strings.LoadLocalString(ref localStringValue, this, "gcSubmissionComments");
                gridColumn = new GridColumn("gcSubmissionComments", localStringValue);
                gridColumn.DataType = DataType.Text;
                gridColumn.Width = Unit.Pixel(140);
                gridColumn.UseHTMLEditor = true;
                gridColumn.ToolTip = localStringValue;
                gridColumn.Bind = "RefundApproval.SubmissionComments.Text";
                pendingToReviewList.Columns.Add(gridColumn);
                
                
                // Stores the grid ID before binding so later callbacks can find the grid even if
                // binding fails.
                SaveStateValue(PENDINGREFUNDTOREVIEWLISTGRIDID, pendingToReviewList.ID);
                
                result += BindPendingReviewGrid(pendingToReviewList);
            }
            else
            {
                // Returned when the collection component could not be created; the grid is left
                // untouched.
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApprovalCollection component is null in LoadForReviewAccountRefunds().");
            }

            return result;
        }

        /// <summary>
        /// Opens the refund viewer for the selected row whose approval key matches the grid's
        /// SelectedKey. Non-grid values, an empty selection or a missing key all return success
        /// without opening anything.
        /// </summary>
        public Result ZoomToDoListGrid(string p_sGridId)
        {
            Result result = Result.Success;

            object value = GetControlValueContaining(p_sGridId);
            if (value != null)
            {
                // A soft cast, unlike the other handlers, so an unexpected control value is
                // ignored rather than throwing.
                GridState toReviewList = value as GridState;
                if (toReviewList != null && toReviewList.SelectedRows.Count > 0)
                {
                    // SelectedKey picks one row even when several are selected; the loop below
                    // finds that row among the selection.
                    object selectedKey = toReviewList.SelectedKey;
                    if (selectedKey != null)
                    {
                        string valueKey = Converter.CastToString(selectedKey);

                        foreach (GridState.GridRow gridRow in toReviewList.SelectedRows)
                        {
                            // Keys are compared as strings, so an Int32 cell value and an object
                            // key with the same digits match.
                            if (Converter.CastToString(gridRow.Cells["gcToReviewRefundApprovalKey"].Value).Equals(valueKey))
                            {
                                // The viewer takes the refund key, not the approval key used for
                                // selection.
                                object gridKey = gridRow.Cells["gcRefundKey"].Value;
                                if (null != gridKey)
                                {

                                int refundKey = Converter.CastToInt(gridKey);
                                    // Opened with no close callback, so nothing is reloaded when
                                    // the viewer closes.
                                    result += CallChildApplet("Welririx.Billing.RefundInfoviewerApplet", null, refundKey);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Has no rules; always reports success.
        /// </summary>
        public Result OnValidate()
        {
            Result result = Result.Success;

            return result;
        }

        /// <summary>
        /// Supplies the to-do list menu: each command pairs a localized caption with the handler
        /// method name the host invokes. A caption whose string fails to load is still added, and
        /// the failure is carried in the result.
        /// </summary>
        public Result PopulateToDoListActionCommands(MenuCommandCollection commands)
        {
            Result result = Result.Success;

            string actionCommandLOAD = NullDefault.StringDefault;
            string actionCommandLOADALL= NullDefault.StringDefault;
            string actionCommandAPPROVE = NullDefault.StringDefault;
            string actionCommandREJECT = NullDefault.StringDefault;
            string actionCommandOPEN = NullDefault.StringDefault;
            string actionCommandSETPRIORITY = NullDefault.StringDefault;

            // Each call updates its own caption variable by ref; a failure leaves the default
            // value in place.
            result += ServerApplication.Strings.LoadLocalString(ref actionCommandLOAD, this, "ActionCommandLOAD");
            result += ServerApplication.Strings.LoadLocalString(ref actionCommandLOADALL, this, "ActionCommandLOADALL");
            result += ServerApplication.Strings.LoadLocalString(ref actionCommandAPPROVE, this, "ActionCommandAPPROVE");
            result += ServerApplication.Strings.LoadLocalString(ref actionCommandREJECT, this, "ActionCommandREJECT");
            result += ServerApplication.Strings.LoadLocalString(ref actionCommandOPEN, this, "ActionCommandOPEN");
            result += ServerApplication.Strings.LoadLocalString(ref actionCommandSETPRIORITY, this, "ActionCommandSETPRIORITY");

            commands.Add(new MenuCommand(actionCommandLOAD, "OnClickLoadOwnPendingToReviewRefund"));
            commands.Add(new MenuCommand(actionCommandLOADALL, "OnClickLoadAllPendingToReviewRefund"));
            commands.Add(new MenuCommand(actionCommandAPPROVE, "OnClickApprovePendingToReviewRefund"));
            commands.Add(new MenuCommand(actionCommandREJECT, "OnClickRejectPendingToReviewRefund"));
            commands.Add(new MenuCommand(actionCommandOPEN, "OnClickOpenPendingToReviewRefund"));
            // The priority command is bound to OnClickSetPriority, which opens the priority popup.
            commands.Add(new MenuCommand(actionCommandSETPRIORITY, "OnClickSetPriority"));
             
            return result;
        }


        /// <summary>
        /// Collects the approval keys of all selected rows, stores them with the grid ID, and opens
        /// the priority popup; the actual update happens in OnSetPriorityPopupClose. With no
        /// selection a message is shown instead.
        /// </summary>
        public Result OnClickSetPriority(string p_sGridId)
        {
            Result result = Result.Success;

            object value = GetControlValueContaining(p_sGridId);
            if (value != null)
            {
                GridState refundApprovalState = (GridState)value;
                {                    
                    // Keys are gathered before the check so an empty selection is detected by
                    // count.
                    IList<int> refundKeys = new List<int>();
                                    
                    // Save refund Keys in response Session

                    foreach (GridState.GridRow row in refundApprovalState.SelectedRows)
                    {
                        // Values are the approval keys from the hidden key column, which
                        // OnSetPriorityPopupClose loads by RefundDetailApprovalKey.
                        refundKeys.Add(Converter.ConvertToInt32(row.Cells["gcToReviewRefundApprovalKey"].Value));
                    }
                    if (refundKeys.Count > 0)
                    {
                        // Both values must be in state before the popup opens; the close callback
                        // has no other source for them.
                        SaveStateValue(m_RefundKeysinSession, refundKeys);
                        SaveStateValue(m_RefundGridNameinSession, p_sGridId);
                        result += CallChildApplet(m_RefundPriorityApplet, OnSetPriorityPopupClose);
                    }
                    else
                    {
                        result += this.DisplayMessage("INVALIDSelectionforPriority");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the chosen priority code to the refund behind each stored approval key and
        /// reloads the grid. When the popup returns no parameters nothing changes and success is
        /// returned.
        /// </summary>
        public Result OnSetPriorityPopupClose(params object[] p_parameters)
        {
            Result result = Result.Success;
            // An empty parameter list is treated as no choice made.
            if (p_parameters.Length > 0)
            {
                string priorityCode = Converter.CastToString(p_parameters[0]);
                IRefundApproval refundApproval;
                // Read back as the list stored by OnClickSetPriority; the cast yields null if the
                // stored object is not a List<int>.
                IList<int> refundKeys = GetStateValue(m_RefundKeysinSession) as List<int>;
                foreach (int key in refundKeys)
        {
                    refundApproval = ServerApplication.NewComponent<IRefundApproval>();
                    refundApproval.RefundDetailApprovalKey = key;
                    // Each load result is merged into the overall result, so one failed key marks
                    // the whole call as failed while the others are still updated.
                    Result loadResult = refundApproval.LoadByKey();
                    result += loadResult;
                    // Keys with no matching record are skipped without an update.
                    if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
                    {                        
                            refundApproval.Refund.Priority.Code = priorityCode;                            
                            result += refundApproval.Refund.Update();                        
                    }
                }

                // Reloading is skipped when no grid ID was stored.
                string priorityGridId = GetStateValue(m_RefundGridNameinSession) as string;
                    
                if (!string.IsNullOrWhiteSpace(priorityGridId))
                    {
                    result += ReloadToDoListGrid(priorityGridId);
                }
               
            }


            return result;
        }


        /// <summary>
        /// Performs no update; always reports success.
        /// </summary>
        public Result UpdateToDoListGrid(string pendingRefundToReviewListGridId, GridState pendingRefundToReviewListState, IAccessUser user, StringDictionary parameters)
        {
            Result result = Result.Success;

            return result;
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Loads data for the current mode and adds it to a freshly built grid. The legacy path
        /// adds the approval collection; the advanced path adds the paged data table, and only when
        /// the load succeeded and returned one.
        /// </summary>
        private Result BindPendingReviewGrid(Grid pendingRefundToReviewList)
        {
            Result result = Result.Success;
            DataTablePager refundApprovals;

            IRefundApprovalCollection pendingRefundApprovals = ServerApplication.NewComponent<IRefundApprovalCollection>();
            IRefund refund = ServerApplication.NewComponent<IRefund>();
            // Re-checks the same setting as InitializeToDoListGrid, so the data shape matches the
            // columns built there.
            if (!refund.IsAdvancedApprovalRequired)
            {
                // The collection created above is replaced by the one this call creates.
                result += LoadForReviewRefunds(out pendingRefundApprovals);
                if (result.IsSuccess)
                {
                    result += pendingRefundToReviewList.AddData(pendingRefundApprovals);
                }
            }
            else
            {
                result += LoadForReviewRefundsAdvanced(out refundApprovals);
                if ((result.IsSuccess) && (refundApprovals != null))
                {
                    result += pendingRefundToReviewList.AddData(refundApprovals);
                }
            }


            return result;
        }

        /// <summary>
        /// Same as BindPendingReviewGrid but works on the posted-back grid state and clears the
        /// selection after adding data, so rows acted on are no longer selected.
        /// </summary>
        private Result ReloadPendingReviewGrid(GridState pendingRefundToReviewListState)
        {

            Result result = Result.Success;
            DataTablePager refundApprovals;

            IRefundApprovalCollection pendingRefundApprovals = ServerApplication.NewComponent<IRefundApprovalCollection>();
            IRefund refund = ServerApplication.NewComponent<IRefund>();
            if (!refund.IsAdvancedApprovalRequired)
            {
            result += LoadForReviewRefunds(out pendingRefundApprovals);
            if (result.IsSuccess)
            {
                
                    result += pendingRefundToReviewListState.AddData(pendingRefundApprovals);
                    // Runs only after data was added successfully; on failure the old selection
                    // remains.
                    result += pendingRefundToReviewListState.ClearSelections();
                
            }
            }
            else
            {               
               result += LoadForReviewRefundsAdvanced(out refundApprovals);
                if ((result.IsSuccess) && (refundApprovals != null))
                {
                    result += pendingRefundToReviewListState.AddData(refundApprovals);
                    result += pendingRefundToReviewListState.ClearSelections();
                }
            }


            return result;
        }

        /// <summary>
        /// Loads all or only the reviewer's own pending approvals into a paged data table, filtered
        /// by the saved preferences, and prepares it for the advanced grid. Example: state holds
        /// LoadAll, it converts to "LoadAll" or "2", Enum.Parse returns LoadAll, and
        /// LoadAllPendingRefundsToReview runs. A missing load mode yields a FAILEDOperation error
        /// and a null pager.
        /// </summary>
        private Result LoadForReviewRefundsAdvanced(out DataTablePager refundApprovals)
        {
            Result result = Result.Success;
            refundApprovals = null;

            object refundApprovalReviewtype = GetStateValue(LOADTYPE);
            IRefundApprovalCollection pendingRefundApprovals = ServerApplication.NewComponent<IRefundApprovalCollection>();
            if (refundApprovalReviewtype != null)
            {
                // Any parsed value other than LoadAll falls back to the reviewer's own items.
                if (PendingRefundsReviewType.LoadAll == (PendingRefundsReviewType)Enum.Parse(typeof(PendingRefundsReviewType), Converter.CastToString(refundApprovalReviewtype)))
                {
                    result += pendingRefundApprovals.LoadAllPendingRefundsToReview(ref refundApprovals, getPreferenceFilter());
                }
                else
                {
                    result += pendingRefundApprovals.LoadOwnPendingRefundsToReview(ref refundApprovals, getPreferenceFilter());
                }
                if (result.IsSuccess)
                {
                    // Hooked so rows fetched when the user pages also receive the derived status
                    // column and text.
                    refundApprovals.AfterPage += new EventHandler<PagerEventArgs>(GridAfterPageEvent);
                    // The first page is translated here; later pages go through
                    // GridAfterPageEvent.
                    translateDataTablePagerColumns(refundApprovals);
   }
   
            }
            else
            {
                // Happens when InitView never ran or state was cleared; the caller then skips
                // adding data.
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Could not retrieve the session values in LoadForReviewRefunds().");
            }

            return result;
        }

    
        /// <summary>
        /// Legacy loader: fills a new approval collection with all or own pending approvals using
        /// the same mode parsing and preference filter as the advanced loader. The collection is
        /// always created, even when the mode is missing and an error is returned.
        /// </summary>
        private Result LoadForReviewRefunds(out IRefundApprovalCollection refundApprovals)
        {
            Result result = Result.Success;

            object refundApprovalReviewtype = GetStateValue(LOADTYPE);
            refundApprovals = ServerApplication.NewComponent<IRefundApprovalCollection>();
            if (refundApprovalReviewtype != null)
            {
                // Any value other than LoadAll loads only the reviewer's own approvals.
                if (PendingRefundsReviewType.LoadAll == (PendingRefundsReviewType)Enum.Parse(typeof(PendingRefundsReviewType), Converter.CastToString(refundApprovalReviewtype)))
                {
                    result += refundApprovals.LoadAllPendingRefundsToReview(getPreferenceFilter());
                }
                else
                {
                    result += refundApprovals.LoadOwnPendingRefundsToReview(getPreferenceFilter());
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Could not retrieve the session values in LoadForReviewRefunds().");
            }

            return result;
        }

        /// <summary>
        /// Approves or rejects each selected row in turn. A row the component reports with the
        /// INVALIDSelection code lowers _successCount and resets the accumulated result to success,
        /// so the rest of the batch continues; any other failure stays in the result.
        /// </summary>
        private Result ApproveRejectRefunds(GridState toReviewList, ApprovalStatus status)
        {
            Result result = Result.Success;

            //gridState rows
            foreach (GridState.GridRow row in toReviewList.SelectedRows)
            {
                // Get the RefundDetailApprovalKey for the row...                
                object approvalKey = row.Cells["gcToReviewRefundApprovalKey"].Value;

                // Rows without a key value are skipped without changing the count.
                if (approvalKey != null)
                {
                    // Accumulated result; the code check below looks at the combined result after
                    // this row.
                    result += ApproveRejectAccountRefund(Converter.CastToInt(approvalKey), status);
                    // Resetting here also drops any earlier non-fatal results merged into the
                    // batch.
                    if (result.Code == RefundApproval.INVALIDSelection) //INVALID SELECTION TO APPROVE/REJECT                    
                    {
                        _successCount--;
                        result = Result.Success;
                    }
                }
                              
            }

            return result;
        }

        /// <summary>
        /// Loads one approval by key and approves or rejects it. A refund already in Approve or
        /// Reject status gets an informational result instead, and the check that follows decides
        /// whether the action still proceeds. Missing data and a missing component produce the
        /// applet's own error codes.
        /// </summary>
        private Result ApproveRejectAccountRefund(int selectedKey, ApprovalStatus status)
        {
            Result result = Result.Success;

            // Created for the applet's current user, so the approval action runs under that user.
            IRefundApproval refundApproval = this.NewComponent<IRefundApproval>(this.CurrentUser);
            if (refundApproval != null)
            {
                refundApproval.RefundDetailApprovalKey = selectedKey;
                result += refundApproval.LoadByKey();
                if (result.IsSuccess && !result.IsNoDataFound)
                {

                    // The refund's own status decides whether it was already handled, regardless
                    // of which action was requested.
                    if (refundApproval.Refund.Status == ApprovalStatus.Approve || refundApproval.Refund.Status == ApprovalStatus.Reject)
                    {
                        // Replaces rather than merges the result, discarding the earlier load
                        // result.
                        result = new Result(0, ResultSeverity.Information, ServerApplication.Strings.LoadLocalString("AlreadyApproved", this));
                    }
                    if (result.IsSuccess)
                    {
                        // Any status other than Approve takes the reject branch.
                        if (status == ApprovalStatus.Approve)
                    {
                        result += refundApproval.ApprovePendingRefund();
                            if (!result.IsSuccess)
                            {
                                if (refundApproval.Refund.IsAdvancedApprovalRequired)
                                {
                                    // Changes the field that the approve handler displays, so
                                    // later messages in this instance use the advanced variant.
                                    INVALIDRefundFound = "INVALIDRefundFoundAdv";
                                }
                    }
                }
                else
                {
                    // Rejection failures are returned as they are, with no message-ID change.
                    result += refundApproval.RejectPendingRefund();
                }
                    }
                }
                else
                {
                    // Reached when the load failed or found nothing; this error stops the batch in
                    // ApproveRejectRefunds unless its code matches INVALIDSelection.
                    result += new Result(this, ResultCodesApplet.NODATAFound, ResultSeverity.Error, "No data Found in refund approval object in ApproveRejectAccountRefund().");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApproval component is null in ApproveRejectAccountRefund().");
            }
            return result;
        }

        /// <summary>
        /// Shows a localized message box for the given string ID. When the string table is
        /// unavailable or the string comes back empty, no box opens and success is returned.
        /// </summary>
        private Result DisplayMessage(string messageId)
        {
            Result result = Result.Success;
            string strMessage = null;

            // Without a string table the message stays null and the display step below is skipped.
            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref strMessage, this, messageId);
            }

            // A failed or empty string lookup shows nothing, and only the lookup's result is
            // returned.
            if (result.IsSuccess && !string.IsNullOrEmpty(strMessage))
            {
                result += this.OpenMessageBox(strMessage);
            }

            return result;
        }

        /// <summary>
        /// Turns the user's saved refund-to-review filter preferences into equality conditions for
        /// the load calls. Example: only priority set gives a collection with one condition on
        /// RefundApproval.Refund.Priority; no preferences set gives an empty collection.
        /// </summary>
        private DBOperativeCollection getPreferenceFilter()
        {
            UserPreferences preferences = CurrentUser.Preferences;

            string billingCycle = preferences.Get(SolmeLinRefundsToReviewFilterApplet.BillingCycle) as string;
            string refundLineItemSetupCode = preferences.Get(SolmeLinRefundsToReviewFilterApplet.RefundType) as string;
            string priority = preferences.Get(SolmeLinRefundsToReviewFilterApplet.Priority) as string;

            const string SERVER = "Billing";

            DBOperativeCollection returnValue = new DBOperativeCollection();

            // Blank or whitespace-only preferences add no condition.
            if (! string.IsNullOrWhiteSpace(priority))
            {
                returnValue.Add(new IDOperativeByCommonID(SERVER, "RefundApproval.Refund.Priority", ComparisonOperator.Equal, priority));
            }

            if (!string.IsNullOrWhiteSpace(refundLineItemSetupCode))
            {
                returnValue.Add(new IDOperativeByCommonID(SERVER, "RefundApproval.Refund.RefundLineItemSetup.Code", ComparisonOperator.Equal, refundLineItemSetupCode));
            }

            if (! string.IsNullOrWhiteSpace(billingCycle))
            {
                returnValue.Add(new IDOperativeByCommonID(SERVER, "RefundApproval.Refund.Account.BillingCycle", ComparisonOperator.Equal, billingCycle));
            }


            // Passed to both the legacy and advanced loaders, so the filter applies to both
            // layouts.
            return returnValue;
        }

        /// <summary>
        /// Reloads the grid named by the given ID from its posted-back state; used after every
        /// action. If no state is found for that ID, an error result is returned and nothing
        /// reloads.
        /// </summary>
        private Result ReloadToDoListGrid(string pendingRefundToReviewListGridId)
        {
            Result result = Result.Success;

            // The value is cast directly to GridState, so the ID must name a grid control.
            object controlValue = GetControlValueContaining(pendingRefundToReviewListGridId);
            if (controlValue != null)
            {
                GridState refundApprovalState = (GridState)controlValue;

                result += ReloadPendingReviewGrid(refundApprovalState);
            }
            else
            {
                // Typically means the ID does not match a control on the current request.
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Grid State is null in ReloadToDoListGrid().");
            }

            return result;
        }

        /// <summary>
        /// Runs when the pager moves to another page and derives the status text for the newly
        /// loaded rows.
        /// </summary>
        void GridAfterPageEvent(object sender, PagerEventArgs e)
        {
            DataTablePager dataTablePager = e.Pager as DataTablePager;
            translateDataTablePagerColumns(dataTablePager);
        }

        /// <summary>
        /// Ensures the derived status column exists, fills it for every current row, then accepts
        /// the changes made to the rows.
        /// </summary>
        void translateDataTablePagerColumns(DataTablePager dataTablePager)
        {
            // Must come first: PreparePagedDataForGrid writes into this column.
            AddDerivedColumns(dataTablePager);

            for (int i = 0; i < dataTablePager.Rows.Count; i++)
            {
                DataRow dr = dataTablePager.Rows[i];

                PreparePagedDataForGrid(dr);
            }

            // Called once after all rows are filled, not per row.
            dataTablePager.AcceptChanges();
        }

        /// <summary>
        /// Adds the status column only once, so repeated translation on each page change does not
        /// fail on a duplicate column.
        /// </summary>
        static void AddDerivedColumns(DataTablePager dataTablePager)
        {
            // IndexOf returns -1 when the column is absent.
            if (dataTablePager.Columns.IndexOf("gcRefundDisplayStatus") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("gcRefundDisplayStatus", typeof(string)));
            }
        }

        /// <summary>
        /// Maps the one-letter approval status to display text: R becomes red "Rejected", S
        /// "Submitted", E "Pre-Approved". Any other code leaves the derived cell unset.
        /// </summary>
        static void PreparePagedDataForGrid(DataRow dr)
        {
            // Convert.ToString turns a DBNull value into an empty string, which matches no case.
            switch (Convert.ToString(dr["gcRefundApprovalStatus"]))
            {
                case "R":
                    dr["gcRefundDisplayStatus"] = "<font color=red>Rejected</font>";
                    break;

                case "S":
                    dr["gcRefundDisplayStatus"] = "Submitted";
                    break;

                // Approvals in this status appear as pre-approved in the Last Action column.
                case "E":
                    dr["gcRefundDisplayStatus"] = "Pre-Approved";
                    break;
            }
        }







        #endregion
    }
}
