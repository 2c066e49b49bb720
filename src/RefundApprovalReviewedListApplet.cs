/*
 * Shows refund approvals that have already been approved or rejected as a to-do list grid,
 * narrowed by an amount range read from the user's preferences, and offers Done and Resubmit
 * actions on the selected rows. InitializeToDoListGrid builds the columns and fills them through
 * LoadReviewedAccountRefunds, which first shapes a DataTable with CreateReviewedRefunds and then
 * fills it with LoadReviewedRefunds. Done marks each selected approval through DoneRefunds and
 * DoneAccountRefund, then reloads the grid. Resubmit opens a child applet for one row and saves
 * the grid ID in state. OnResubmitPopupClose reads that saved ID to reload the reviewed grid, and
 * it also refreshes any pending-refund grid it finds among the control values.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Prefs;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>
	/// Implements IToDoList. The command strings registered in PopulateToDoListActionCommands match
	/// the names OnClickDoneReviewedRefund and OnClickResubmitReviewedRefund, so keep them in step
	/// when renaming either method.
	/// </summary>
	public class RefundApprovalReviewedListApplet : VisualApplet, IToDoList
	{
		#region Constants

		/// <summary>
		/// Component moniker passed to NewComponent by both LoadPendingRefunds and
		/// LoadReviewedRefunds to get an IRefundApprovalCollection.
		/// </summary>
		private const string m_RefundApprovalsMoniker = "Welririx.Billing.RefundApprovalCollection";
		/// <summary>
		/// Creates the single IRefundApproval that DoneAccountRefund loads by key and marks done.
		/// </summary>
		private const string m_RefundApprovalMoniker = "Welririx.Billing.RefundApproval";
		private const string m_AccountTransactionMoniker = "Welririx.Billing.AccountTransaction";
		private const string m_ACCOUNTMoniker = "Welririx.Billing.Account";
		/// <summary>
		/// Child applet opened by the Resubmit action; OnResubmitPopupClose is registered as its
		/// close callback.
		/// </summary>
		private const string m_ApprovalChildApplet = "Welririx.Billing.RefundApprovalResubmitRequestApplet";
		//STATE VARIABLES
		private const string m_svREVIEWEDREFUNDLISTGridID = "grdReviewedRefundList";

		//LOCAL STRING KEYS
		private const string m_INVALIDSELECTIONDone = "INVALIDSelectionforDONE";
		/// <summary>
		/// Local string keys that DisplayMessage looks up when an action is clicked with no row
		/// selected.
		/// </summary>
		private const string m_INVALIDSELECTIONResubmit = "INVALIDSelectionforRESUBMIT";
		/// <summary>
		/// Codes passed to new Result(...): NULLComponent when NewComponent or a grid lookup yields
		/// null, FAILEDOperation when DataTable columns cannot be added. They are static fields,
		/// not constants.
		/// </summary>
		public struct ResultCodesApplet
		{
			public static long NULLComponent = 0;
			public static long FAILEDOperation = 1;
		}
		#endregion

		#region Constructor

		public RefundApprovalReviewedListApplet() : base()
		{
		}
		#endregion

		#region Override Methods

		/// <summary>
		/// Adds nothing of its own; the base result is accumulated into Success so that a base
		/// failure still reaches the caller.
		/// </summary>
		protected override Welririx.Core.Result SetDefaultValues()
		{
			Result l_rResult = Welririx.Core.Result.Success;

			l_rResult += base.SetDefaultValues();
			return l_rResult;
		}

		/// <summary>
		/// Removing the saved grid ID means a later OnResubmitPopupClose finds no ID and skips
		/// reloading the reviewed grid.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			this.ClearStateValue(m_svREVIEWEDREFUNDLISTGridID);
		}

		/// <summary>
		/// Does no view work; columns and data are set up in InitializeToDoListGrid instead.
		/// </summary>
		public override Welririx.Core.Result InitView()
		{
			Result l_rResult = Welririx.Core.Result.Success;
			return l_rResult;
		}

		protected override Welririx.Core.Result InitialLoad()
		{
			Result l_rResult = Welririx.Core.Result.Success;

			l_rResult += base.InitialLoad();
			return l_rResult;
		}


		#endregion

		#region Event Handlers
		#region ToDoList Action Commands
		/// <summary>
		/// Returns Success without doing anything if no grid state matches the ID. DisplayMessage
		/// returns success when no rows are selected, so the grid is still reloaded after the
		/// warning as well as after a successful Done.
		/// </summary>
		public Result OnClickDoneReviewedRefund(string p_sReviewedRefundsGridId)
		{
			Result l_rResult = Result.Success;
			object l_oReviewedRefundsGrid = base.GetControlValueContaining(p_sReviewedRefundsGridId);

			if (l_oReviewedRefundsGrid != null)
			{
				// A direct cast, so a non-GridState control value throws InvalidCastException
				// instead of being skipped.
				GridState l_gsReviewedRefunds = (GridState)l_oReviewedRefundsGrid;
				if (l_gsReviewedRefunds.SelectedRows.Count > 0)
				{
					// DoneRefunds processes every selected row, not only the focused one.
					l_rResult += this.DoneRefunds(l_gsReviewedRefunds);
				}
				else
				{
					l_rResult += this.DisplayMessage(m_INVALIDSELECTIONDone);
				}
				if (l_rResult.IsSuccess)
				{
					l_rResult += this.ReloadToDoListGrid(p_sReviewedRefundsGridId);
				}
			}
			return l_rResult;
		}


		/// <summary>
		/// Although the grid allows multi-select, only the first selected row's approval key is
		/// sent to the child applet, as a string together with the grid ID.
		/// </summary>
		public Result OnClickResubmitReviewedRefund(string p_sReviewedRefundsGridId)
		{
			Result l_rResult = Result.Success;
			object l_oSelectedKey = null;
			object l_oReviewedRefundsGrid = base.GetControlValueContaining(p_sReviewedRefundsGridId);

			if (l_oReviewedRefundsGrid != null)
			{
				GridState l_gsReviewedRefunds = (GridState)l_oReviewedRefundsGrid;
				if (l_gsReviewedRefunds.SelectedRows.Count > 0)
				{
					l_oSelectedKey = l_gsReviewedRefunds.SelectedRows[0].Cells["gcReviewedRefundApprovalKey"].Value;
				}
				else
				{
					l_rResult += this.DisplayMessage(m_INVALIDSELECTIONResubmit);
				}
			}
			// If the grid was not found the key stays null, so no child opens and no message is
			// shown.
			if (l_rResult.IsSuccess && l_oSelectedKey != null)
			{
				l_rResult += this.CallChildApplet(m_ApprovalChildApplet, new EventDelegate(this.OnResubmitPopupClose), new object[] { Converter.CastToString(l_oSelectedKey), p_sReviewedRefundsGridId });
				// Saved so that OnResubmitPopupClose, which receives no grid ID of its own, knows
				// which grid to reload.
				this.SaveStateValue(m_svREVIEWEDREFUNDLISTGridID, p_sReviewedRefundsGridId);
			}

			return l_rResult;
		}
		#endregion ToDoList Action Commands

		#region ToDoList Event Methods
		/// <summary>
		/// Ignores p_parameters. It reloads the reviewed grid from the saved state ID if one
		/// exists. It then walks every control value and refills each GridState whose PrimaryColumn
		/// is the pending-list key column with freshly loaded pending refunds.
		/// </summary>
		public Result OnResubmitPopupClose(params object[] p_parameters)
		{
			Result l_rResult = Result.Success;
			string l_sGridID;
			object l_oReviewedRefundsGridID = this.GetStateValue(m_svREVIEWEDREFUNDLISTGridID);
			if (l_oReviewedRefundsGridID != null)
			{
				l_sGridID = Converter.CastToString(l_oReviewedRefundsGridID);
				l_rResult += this.ReloadToDoListGrid(l_sGridID);
			}
			IDictionaryEnumerator enControlValues = base.VContext.ControlValues.GetEnumerator();
			if (enControlValues != null)
			{
				while (enControlValues.MoveNext())
				{
					if (enControlValues.Value is GridState)
					{
						GridState gsPendingRefundsGrid = enControlValues.Value as GridState;
						string sColumnName = gsPendingRefundsGrid.PrimaryColumn;
						if (sColumnName.Equals("gcPendingRefundApprovalKeySubPendList"))
						{
							DataTable l_dRefunds = null;
							// A new pending DataTable is built and loaded once for every matching
							// grid.
							l_rResult += this.LoadPendingAccountRefunds(out l_dRefunds);
							if (l_rResult.IsSuccess && l_dRefunds != null)
							{
								l_rResult += gsPendingRefundsGrid.AddData(l_dRefunds);
							}
						}
					}
				}
			}
			return l_rResult;
		}

		/// <summary>
		/// Overwrites the grid ID with a fixed value, clears any existing columns and adds 13
		/// columns. Their IDs match the 13 DataTable column names created in CreateReviewedRefunds,
		/// although the order differs.
		/// </summary>
		public Result InitializeToDoListGrid(Grid p_gReviewedRefundsGrid, IAccessUser p_user, System.Collections.Specialized.StringDictionary p_parameters)
		{
			Result l_rResult = Result.Success;

			p_gReviewedRefundsGrid.ID = "grdReviewedRefunds";
			p_gReviewedRefundsGrid.Columns.Clear();
			p_gReviewedRefundsGrid.MultiSelect = true;

			GridColumn l_gcColumn;

			string l_stringResult = base.LoadLocalString("gcApprovalKey");
			// Hidden key column. DoneRefunds, OnClickResubmitReviewedRefund and ZoomToDoListGrid
			// all read cells by this exact name.
			l_gcColumn = new GridColumn("gcReviewedRefundApprovalKey", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.HideAlways = true;
			l_gcColumn.ToolTip = l_stringResult;
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);
			p_gReviewedRefundsGrid.KeyColumn = "gcReviewedRefundApprovalKey";

			l_stringResult = base.LoadLocalString("gcAccountKey");
			// Hidden integer key that the account number column's zoom passes to the account
			// viewer.
			l_gcColumn = new GridColumn("gcAccountKey", l_stringResult);
			l_gcColumn.DataType = DataType.Integer;
			l_gcColumn.HideAlways = true;
			l_gcColumn.ToolTip = l_stringResult;
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcAccountNumber");
			// Zooming opens the account information viewer, using the gcAccountKey cell value of
			// the same row.
			l_gcColumn = new GridColumn("gcAccountNumberReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(120, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.ZoomAccessID = 36321;
			l_gcColumn.ZoomColumn = "gcAccountKey";
			l_gcColumn.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcRefundKey");
			// Hidden refund key consumed by the amount column's zoom and by ZoomToDoListGrid.
			l_gcColumn = new GridColumn("gcRefundKeyReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.Decimal;
			l_gcColumn.HideAlways = true;
			l_gcColumn.ToolTip = l_stringResult;
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcTransactionAmount");
			// Shown with two decimal places; zooming opens the refund infoviewer keyed by
			// gcRefundKeyReviewedList, subject to the named ZoomRule.
			l_gcColumn = new GridColumn("gcTransactionAmountReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.Currency;
			l_gcColumn.Format = EditBox.TextFormats.Currency;
			l_gcColumn.DecimalPlaces = 2;
			l_gcColumn.Width = new Unit(65, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.ZoomAccessID = 34403;
			l_gcColumn.ZoomColumn = "gcRefundKeyReviewedList";
			l_gcColumn.Zoom = "Welririx.Billing.RefundInfoviewerApplet";
			l_gcColumn.ZoomRule = "OnToDoListOpenInfoviewers";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcPriority");
			l_gcColumn = new GridColumn("gcPriorityReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(75, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.Bind = "RefundApproval.Refund.Priority";
			l_gcColumn.SortProviderAs = "gcPriorityReviewedList";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcRefundReason");
			l_gcColumn = new GridColumn("gcRefundReasonReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(80, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.SortProviderAs = "gcRefundReasonReviewedList";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcStatus");
			// Rendered as HTML because LoadReviewedRefunds wraps the status text in a colored font
			// tag.
			l_gcColumn = new GridColumn("gcStatus", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(62, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.ShowAsHTML = true;
			l_gcColumn.SortProviderAs = "gcStatus";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcEmpID");
			l_gcColumn = new GridColumn("gcEmpID", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(85, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.SortProviderAs = "gcEmpID";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcAppReject");
			// Approval or rejection time. It stays at NullDefault.DateTimeDefault for rows that
			// are neither approved nor rejected.
			l_gcColumn = new GridColumn("gcAppReject", l_stringResult);
			l_gcColumn.DataType = DataType.DateTime;
			l_gcColumn.Format = EditBox.TextFormats.DateTime;
			l_gcColumn.Width = new Unit(95, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.SortProviderAs = "gcAppReject";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcAppRejComments");
			l_gcColumn = new GridColumn("gcAppRejComments", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(85, UnitType.Pixel);
			l_gcColumn.UseHTMLEditor = true;
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.SortMethod = GridColumnSortMethod.None;
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			l_stringResult = base.LoadLocalString("gcSubmissionDate");
			// Sets the default ordering, newest submission first, by making this column the sort
			// column with SortAscending false.
			l_gcColumn = new GridColumn("gcSubmissionDateReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.DateTime;
			l_gcColumn.Format = EditBox.TextFormats.DateTime;
			l_gcColumn.Width = new Unit(100, UnitType.Pixel);
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.SortProviderAs = "gcSubmissionDate";
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);
			p_gReviewedRefundsGrid.SortColumn = "gcSubmissionDateReviewedList";
			p_gReviewedRefundsGrid.SortAscending = false;

			l_stringResult = base.LoadLocalString("gcSubmissionComments");
			l_gcColumn = new GridColumn("gcSubmissionCommentsReviewedList", l_stringResult);
			l_gcColumn.DataType = DataType.String;
			l_gcColumn.Width = new Unit(140, UnitType.Pixel);
			l_gcColumn.UseHTMLEditor = true;
			l_gcColumn.ToolTip = l_stringResult;
			l_gcColumn.SortMethod = GridColumnSortMethod.None;
			p_gReviewedRefundsGrid.Columns.Add(l_gcColumn);

			
			DataTable l_dRefundsDataTable = null;

			// The grid ID is saved for ReloadToDoListGrid only when data loaded successfully and a
			// table came back.
			l_rResult += this.LoadReviewedAccountRefunds(out l_dRefundsDataTable);
            if (l_rResult.IsSuccess && l_dRefundsDataTable != null)
            {
                //Save the gridID as the state as it will be used in the ReloadToDoListGrid later.
                this.SaveStateValue(m_svREVIEWEDREFUNDLISTGridID, p_gReviewedRefundsGrid.ID);
                l_rResult += p_gReviewedRefundsGrid.AddData(l_dRefundsDataTable);
            }
            

			return l_rResult;
		}

		/// <summary>
		/// Searches the selected rows for the one whose approval key equals SelectedKey and opens
		/// the refund infoviewer with its refund key as an int. For example, with selected keys
		/// "17" and "42" and SelectedKey 42, the second row's refund key is used. The loop stops at
		/// the first match, even if that row's refund key is null.
		/// </summary>
		public Result ZoomToDoListGrid(string p_sGridId)
		{
			Result l_rResult = Result.Success;

            {
                object l_oReviewedRefundListGrid = base.GetControlValueContaining(p_sGridId);
                if (l_oReviewedRefundListGrid != null)
                {
                    GridState l_gsReviewedRefundListGrid = l_oReviewedRefundListGrid as GridState;
                    if (l_gsReviewedRefundListGrid != null && l_gsReviewedRefundListGrid.SelectedRows.Count > 0)
                    {
                        object l_oSelectedKey = l_gsReviewedRefundListGrid.SelectedKey;
                        if (l_oSelectedKey != null)
                        {
							string l_sSelectedKey = Converter.CastToString(l_oSelectedKey);
                            foreach (GridState.GridRow l_grGridRow in l_gsReviewedRefundListGrid.SelectedRows)
                            {
                                if (Converter.CastToString(l_grGridRow.Cells["gcReviewedRefundApprovalKey"].Value).Equals(l_sSelectedKey))
                                {
                                    //refund key
                                    object l_oRefundKey = l_grGridRow.Cells["gcRefundKeyReviewedList"].Value;
                                    if (l_oRefundKey == null)
                                        break;

                                    int l_iRefundKey = Converter.CastToInt(l_oRefundKey);

                                    l_rResult += this.CallChildApplet(
                                    "Welririx.Billing.RefundInfoviewerApplet", null, new object[] { l_iRefundKey });
                                    break;
                                }

                            }

                        }
                    }

                }

            }
            return l_rResult;

		}

		/// <summary>
		/// Always reports success; no validation is done for this list.
		/// </summary>
		public Result OnValidate()
		{
			Result l_rResult = Result.Success;
			return l_rResult;
		}

		/// <summary>
		/// Captions come from local strings. The second argument of each MenuCommand is the handler
		/// method name on this class.
		/// </summary>
		public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
		{
			Result l_rResult = Result.Success;
            string sDoneCaption = NullDefault.StringDefault;
            string sResubmitCaption = NullDefault.StringDefault;

            l_rResult += Strings.LoadLocalString(ref sDoneCaption, this, "ActionCommandDONE");
            l_rResult += Strings.LoadLocalString(ref sResubmitCaption, this, "ActionCommandRESUBMIT");

            p_commands.Add(new MenuCommand(sDoneCaption, "OnClickDoneReviewedRefund"));
            p_commands.Add(new MenuCommand(sResubmitCaption, "OnClickResubmitReviewedRefund"));

			return l_rResult;
		}

		/// <summary>
		/// No-op; updates go through ReloadToDoListGrid instead.
		/// </summary>
		public Result UpdateToDoListGrid(string p_sReviewedRefundsgridId, GridState p_gsReviewedRefundsState, IAccessUser p_user, System.Collections.Specialized.StringDictionary p_parameters)
		{
			Result l_rResult = Result.Success;
			return l_rResult;
		}

		#endregion ToDoList Event Methods
		#endregion

		#region Private Methods
		/// <summary>
		/// Shows nothing, silently, when Strings is null or the lookup yields an empty or null
		/// text. A failed lookup is still returned in the result.
		/// </summary>
		private Result DisplayMessage(string sMsgID)
		{
			Result l_rResult = Result.Success;
			string sMsgText = null;

			if (Strings != null)
			{
				l_rResult += Strings.LoadLocalString(ref sMsgText, this, sMsgID);
			}

			if (l_rResult.IsSuccess && sMsgText != null && sMsgText.Length > 0)
			{
				l_rResult += base.OpenMessageBox(sMsgText);
			}

			return l_rResult;
		}

		/// <summary>
		/// The column order here must match the positional values passed to Rows.Add in
		/// LoadPendingRefunds.
		/// </summary>
		private Result CreatePendingRefunds(DataTable p_dPendingRefunds)
		{
			Result l_rResult = Result.Success;

			try
			{ 
				p_dPendingRefunds.Columns.Add(new DataColumn("gcPendingRefundApprovalKeySubPendList", typeof(string)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcAccountKeySubPendList", typeof(int)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcRefundKeySubPendList", typeof(int)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcAccountNumberSubPendList", typeof(string)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcPrioritySubPendList", typeof(string)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcTransactionAmountSubPendList", typeof(decimal)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcRefundReasonSubPendList", typeof(string)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcBillingCycleSubPendList", typeof(string)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcSubmissionDateSubPendList", typeof(DateTime)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcSubmissionCommentsSubPendList", typeof(string)));
				p_dPendingRefunds.Columns.Add(new DataColumn("gcRefundTypeSubPendList", typeof(string)));
			}
			catch
			{
				// Any exception while adding columns is turned into an error Result rather than
				// rethrown. One cause is a duplicate column name if the same table is shaped
				// twice.
				l_rResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Could not create DataTable for in CreatePendingRefunds().");
			}

			return l_rResult;
		}

		private Result LoadPendingRefunds(DataTable p_dPendingRefunds)
		{
			Result l_rResult = Result.Success;

			// The as-cast yields null when the component is missing or of another type, which
			// leads to the NULLComponent error below.
			IRefundApprovalCollection l_rfcPendingRefunds = this.NewComponent(m_RefundApprovalsMoniker, this.CurrentUser) as IRefundApprovalCollection;
			if (l_rfcPendingRefunds != null)
			{
				l_rResult += l_rfcPendingRefunds.LoadPendingRefunds();
			}
			else
			{
				l_rResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApprovalCollection component is null in LoadPendingRefunds");
			}

			// Rows are added only when the load succeeded. Each value is positional and follows
			// the column order from CreatePendingRefunds.
			if(l_rResult.IsSuccess)
            {
                foreach (IRefundApproval approvals in l_rfcPendingRefunds)
                {
					p_dPendingRefunds.Rows.Add(
						approvals.RefundDetailApprovalKey,
						approvals.Refund.Account.AccountKey,
						approvals.Refund.RefundKey,
						approvals.Refund.Account.Number,
						approvals.Refund.Priority.Code,
						approvals.Refund.RefundAmount,
						approvals.Refund.Reason.Code,
						approvals.Refund.Account.BillingCycle.Code,
						approvals.SubmissionDateTime,
						approvals.SubmissionComments.Text,
						approvals.Refund.RefundLineItemSetup.Code
						);
                }
            }


			return l_rResult;
		}

		/// <summary>
		/// The out table is always created, even when shaping or loading fails, so callers also
		/// check IsSuccess before using it.
		/// </summary>
		private Result LoadPendingAccountRefunds(out DataTable p_dPendingRefunds)
		{    
			Result l_rResult = Result.Success;    
			p_dPendingRefunds = new DataTable();

			l_rResult += this.CreatePendingRefunds(p_dPendingRefunds);

			if (l_rResult.IsSuccess)
			{
				l_rResult += this.LoadPendingRefunds(p_dPendingRefunds);
			}

			return l_rResult;
		}

		/// <summary>
		/// The column order here is the order LoadReviewedRefunds uses in Rows.Add. The grid's own
		/// column order is set separately in InitializeToDoListGrid.
		/// </summary>
		private Result CreateReviewedRefunds(DataTable p_dReviewedRefunds)
		{
			Result l_rResult = Result.Success;

			try
			{ 
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcReviewedRefundApprovalKey", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcAccountKey", typeof(int)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcAccountNumberReviewedList", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcTransactionAmountReviewedList", typeof(decimal)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcPriorityReviewedList", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcRefundReasonReviewedList", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcStatus", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcEmpID", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcAppReject", typeof(DateTime)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcAppRejComments", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcSubmissionDateReviewedList", typeof(DateTime)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcSubmissionCommentsReviewedList", typeof(string)));
				p_dReviewedRefunds.Columns.Add(new DataColumn("gcRefundKeyReviewedList", typeof(int)));
			}
			catch
			{
				l_rResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Could not create Reviewed Refunds DataTable in CreateReviewedRefunds().");
			}

			return l_rResult;
		}

		private Result LoadReviewedRefunds(DataTable p_dReviewedRefunds)
		{
			Result l_rResult = Result.Success;

			IRefundApprovalCollection l_rfcReviewedRefunds = this.NewComponent(m_RefundApprovalsMoniker, this.CurrentUser) as IRefundApprovalCollection;
			if (l_rfcReviewedRefunds != null)
			{
				// The defaults stand for "no bound" when a preference is blank. decimal.TryParse
				// sets its out value to 0 on failure, so "abc" gives a bound of 0, while "250.00"
				// gives 250.00.
				decimal l_dAmountFrom = NullDefault.DecimalDefault;
				decimal l_dAmountTo = NullDefault.DecimalDefault;
                // Only string preferences pass this check; a non-string value leaves the default
                // in place.
                if (!String.IsNullOrWhiteSpace(CurrentUser.Preferences.Get(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtFrom) as string))
                {
                    decimal.TryParse(CurrentUser.Preferences.Get(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtFrom).ToString(), out l_dAmountFrom);
                }
                if (!String.IsNullOrWhiteSpace(CurrentUser.Preferences.Get(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtTo) as string))
                {
                    decimal.TryParse(CurrentUser.Preferences.Get(SolmeLinRefundsReviewedFilterApplet.ApprovalAmtTo).ToString(), out l_dAmountTo);
                }
				l_rResult += l_rfcReviewedRefunds.LoadReviewedRefunds(l_dAmountFrom, l_dAmountTo);
			}
			else
			{
				l_rResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApprovalCollection component is null in LoadReviewedRefunds");
			}

			if(l_rResult.IsSuccess)
            {
                foreach (IRefundApproval approval in l_rfcReviewedRefunds)
                {
					string sStatus = NullDefault.StringDefault;
					string sEmpID = NullDefault.StringDefault;
					DateTime dtAppReject = NullDefault.DateTimeDefault;
					string sAppRejComm = NullDefault.StringDefault;

					// Only Approved and Rejected fill the status, reviewer name, review time and
					// comments. Any other status leaves all four at their defaults.
					if (approval.Status == ApprovalStatus.Approved)
					{
						// Wraps the status in a green font tag for approved rows and a red one for
						// rejected rows. The gcStatus grid column renders this as HTML.
						sStatus =   "<font color=green>" + ApprovalStatus.Approved + "</font>";
						sEmpID = approval.ApprovalBy.Name;
						dtAppReject = approval.ApprovalDateTime;
						sAppRejComm = approval.ApprovalComments.Text;
					}
					else if (approval.Status == ApprovalStatus.Rejected)
					{
						sStatus = "<font color=red>" + ApprovalStatus.Rejected + "</font>";
						sEmpID = approval.ApprovalBy.Name;
						dtAppReject = approval.ApprovalDateTime;
						sAppRejComm = approval.ApprovalComments.Text;
					}

					// Values are positional and must follow the CreateReviewedRefunds column
					// order, which puts the refund key last.
					p_dReviewedRefunds.Rows.Add(
						approval.RefundDetailApprovalKey,
						approval.Refund.Account.AccountKey,
						approval.Refund.Account.Number,
						approval.Refund.RefundAmount,
						approval.Refund.Priority.Code,
						approval.Refund.Reason.Code,
						sStatus,
						sEmpID,
						dtAppReject,
						sAppRejComm,
						approval.SubmissionDateTime,
						approval.SubmissionComments.Text,
						approval.Refund.RefundKey
						);
                }
            }


			return l_rResult;
		}

		/// <summary>
		/// Same shape-then-fill sequence as LoadPendingAccountRefunds. It is used both for the
		/// first grid load and for every reload.
		/// </summary>
		private Result LoadReviewedAccountRefunds(out DataTable p_dReviewedRefunds)
		{    
			Result l_rResult = Result.Success;    
			p_dReviewedRefunds = new DataTable();

			l_rResult += this.CreateReviewedRefunds(p_dReviewedRefunds);

			if (l_rResult.IsSuccess)
			{
				l_rResult += this.LoadReviewedRefunds(p_dReviewedRefunds);
			}

			return l_rResult;

		}

		/// <summary>
		/// Builds a fresh reviewed table on each call. It returns Success without changes when no
		/// control value matches the ID.
		/// </summary>
		private Result ReloadToDoListGrid(string p_sReviewedRefundsGridID)
		{
			Result l_rResult = Result.Success;
			object l_oReviewedRefundsGrid = this.GetControlValueContaining(p_sReviewedRefundsGridID);
			if (l_oReviewedRefundsGrid != null)
			{
				GridState l_gsReviewedRefunds = (GridState)l_oReviewedRefundsGrid;
				if (l_gsReviewedRefunds != null)
				{
					DataTable l_dRefundsDataTable = null;
					l_rResult += this.LoadReviewedAccountRefunds(out l_dRefundsDataTable);
					if (l_rResult.IsSuccess && l_dRefundsDataTable != null)
					{
						l_rResult += l_gsReviewedRefunds.AddData(l_dRefundsDataTable);
					}
				}
				else
				{
					l_rResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Reviewed Refunds State component is null in ReloadToDoListGrid().");
				}
			}
			return l_rResult;
		}

		/// <summary>
		/// Rows with a null key are skipped. Each key is converted from string to int. The loop
		/// does not stop on a failed row, so every selected row is attempted and all results are
		/// combined.
		/// </summary>
		private Result DoneRefunds(GridState p_gsReviewedList)
		{
			Result l_rResult = Result.Success;
			object l_oSelectedKey;
			string l_sSelectedKey;
			foreach (GridState.GridRow l_grGridRow in p_gsReviewedList.SelectedRows)
			{
				l_oSelectedKey = l_grGridRow.Cells["gcReviewedRefundApprovalKey"].Value;
				if (l_oSelectedKey != null)
				{
					l_sSelectedKey = Converter.CastToString(l_oSelectedKey);
					l_rResult += this.DoneAccountRefund(Converter.CastToInt(l_sSelectedKey));
				}
			}
			return l_rResult;
		}

		/// <summary>
		/// Loads the approval by key and calls DonePendingRefund only when the load succeeded and
		/// found data. A missing key therefore makes no change.
		/// </summary>
		private Result DoneAccountRefund(int p_iSelectedKey)
		{
			Result l_rResult = Result.Success;

			IRefundApproval l_raPendingRefund = this.NewComponent(m_RefundApprovalMoniker, this.CurrentUser) as IRefundApproval;

			if (l_raPendingRefund != null)
			{
				l_raPendingRefund.RefundDetailApprovalKey = p_iSelectedKey;
				l_rResult += l_raPendingRefund.LoadByKey();
				if (l_rResult.IsSuccess && ! l_rResult.IsNoDataFound)
				{
					l_rResult += l_raPendingRefund.DonePendingRefund();
				}
			}
			else
			{
				l_rResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "RefundApproval component is null in DoneAccountRefund().");
			}

			return l_rResult;
		}

		#endregion Private Methods
	} //RefundApprovalReviewedListApplet
} //Welririx.Billing
