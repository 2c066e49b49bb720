/*
 * Shows a to-do list grid of pending refund approvals and lets the user cancel them or change
 * their priority. InitializeToDoListGrid defines the grid columns, then LoadPendingAccountRefunds
 * builds a DataTable and fills it from a refund approval collection filtered by the user's saved
 * preferences. Cancelling loads each selected approval by key, cancels it, and reloads the grid.
 * Setting priority is split across two calls: OnClickSetPriority saves the selected approval keys
 * and the grid id in applet state and opens a child applet, and OnSetPriorityPopupClose later
 * reads that state, updates each refund's priority and reloads. CleanUpStateSettings clears both
 * state entries.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{

	#region RefundApprovalSubmittedPendingListApplet
	public class RefundApprovalSubmittedPendingListApplet : VisualApplet, IToDoList
	{

		#region Internal Constants
		/// <summary>
		/// Monikers passed to NewComponent to create the approval collection (used by
		/// LoadPendingRefunds) and a single approval (used by CancelRefund).
		/// </summary>
		private const string m_RefundApprovalsMoniker = "Welririx.Billing.RefundApprovalCollection";
		private const string m_RefundApprovalMoniker = "Welririx.Billing.RefundApproval";
		/// <summary>
		/// State keys shared by OnClickSetPriority, which writes them, OnSetPriorityPopupClose,
		/// which reads them, and CleanUpStateSettings, which clears them.
		/// </summary>
		private const string m_RefundKeysinSession = "RefundKeys";
		private const string m_RefundGridNameinSession = "PendingRefundGrid";
		private const string m_RefundPriorityApplet = "Welririx.Billing.RefundPriorityApplet";
		/// <summary>
		/// Local string ids that DisplayMessage resolves to the warning text shown when no row is
		/// selected.
		/// </summary>
		private const string m_INVALIDSELECTIONCANCEL = "INVALIDSelectionforCANCEL";
		private const string m_INVALIDSELECTIONSETPRIORITY = "INVALIDSelectionforSETPRIORITY";
		/// <summary>
		/// Server license name that InitializeToDoListGrid checks before it adds the billing cycle
		/// grid column.
		/// </summary>
		private const string UTILITY_BILLING_LICENSE = "Utility Billing";
		#endregion

		#region Constructors
		public RefundApprovalSubmittedPendingListApplet()
		{
		}
		#endregion Constructors
		#region Applet Overrides

		/// <summary>
		/// Sets some needed defaults for the applet.
		/// </summary>
		/// 
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			return result;
		}

		/// <summary>
		/// clears any session saved variables or other state for the applet.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			// Removes the saved approval keys and grid id, so a later priority popup callback
			// cannot act on a stale selection.
			this.ClearStateValue(m_RefundKeysinSession);
			this.ClearStateValue(m_RefundGridNameinSession);
			base.CleanUpStateSettings();
		}

		/// <summary>
		/// Initial load to ensure the applet is ready for execution.
		/// </summary>
		/// <returns>Result</returns>
		/// 
		public override Result InitView()
		{
			Result result = Result.Success;
			return result;
		}

		/// <summary>
		/// Initial load to ensure the applet is ready for execution.
		/// </summary>
		/// <returns>Result</returns>
		/// 
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();
			return result;
		}
		#endregion Applet Overrides

		#region Public Webmethods

		/// <summary>
		/// OnClickCancelPendingRefund
		/// </summary>
		/// 
		public Result OnClickCancelPendingRefund(string p_sPendingRefundsGridId)
		{
			Result result = Result.Success;
			// Returns the posted state of the grid whose id contains the given text. The direct
			// cast below throws if the value is not a GridState.
			object oRefundGrid = base.GetControlValueContaining(p_sPendingRefundsGridId);
			if (oRefundGrid != null)
			{
				GridState gsRefundGrid = (GridState)oRefundGrid;
				if (gsRefundGrid.SelectedRows.Count > 0)
				{
					result += CancelRefunds(gsRefundGrid);
				}
				else
				{
					//Message: Select at least one row!!!
					result += DisplayMessage(m_INVALIDSELECTIONCANCEL);
				}
				// The reload depends only on the accumulated result, so it also runs after the
				// no-selection message when that message succeeds.
				if (result.IsSuccess)
				{
					result += ReloadToDoListGrid(p_sPendingRefundsGridId);
				}
			}
			else
			{
				// Reports a missing grid control as a severe result; nothing is cancelled and
				// nothing is reloaded.
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Severe, "Grid control is null in OnClickCancelPendingRefund().");
			}
			return result;
		}

		/// <summary>
		/// IToDoList implementation: sets up the columns and data of the ToDo list grid.
		/// </summary>
		/// <param name="p_grdPendingRefundList"></param>
		#region InitializeToDoListGrid()
		public Result InitializeToDoListGrid(Grid p_grdPendingRefundList, IAccessUser p_user, StringDictionary p_parameters)
		{
			Result result = Result.Success;

			// The fixed id and the cleared column list make the grid layout the same on every
			// initialization, no matter what columns the caller's grid already had.
			p_grdPendingRefundList.ID = "grdPendingRefunds";
			p_grdPendingRefundList.Columns.Clear();
			p_grdPendingRefundList.MultiSelect = true;

			GridColumn gc;

			//Ref Appr Key [Hidden Column]
			string sPendingRefundApprovalKey = this.LoadLocalString("gcPendingRefundApprovalKey");
			// Hidden approval key column. It becomes the grid's KeyColumn, and CancelRefunds,
			// OnClickSetPriority and ZoomToDoListGrid all read their keys from it.
			gc = new GridColumn("gcPendingRefundApprovalKeySubPendList", sPendingRefundApprovalKey);
			gc.DataType = DataType.StringNoCase;
			gc.HideAlways = true;
			gc.ToolTip = sPendingRefundApprovalKey;
			p_grdPendingRefundList.Columns.Add(gc);
			// set up the key column
			p_grdPendingRefundList.KeyColumn = "gcPendingRefundApprovalKeySubPendList";

			//Account Key [Hidden Column]
			string sAccountKey = this.LoadLocalString("gcAccountKey");
			gc = new GridColumn("gcAccountKeySubPendList", sAccountKey);
			gc.DataType = DataType.Key;
			gc.HideAlways = true;
			gc.ToolTip = sAccountKey;
			p_grdPendingRefundList.Columns.Add(gc);

			//Account Number
			string sAccountNumber = this.LoadLocalString("gcAccountNumber");
			gc = new GridColumn("gcAccountNumberSubPendList", sAccountNumber);
			gc.DataType = DataType.StringNoCase;
			gc.Width = new System.Web.UI.WebControls.Unit(120, System.Web.UI.WebControls.UnitType.Pixel);
			gc.ToolTip = sAccountNumber;
			// Zooming on the account number opens the account viewer, using the value in the
			// hidden account key column.
			gc.ZoomAccessID = 36321;
			gc.ZoomColumn = "gcAccountKeySubPendList";
			gc.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
			p_grdPendingRefundList.Columns.Add(gc);

			//Refund Key [Hidden Column]
			string sRefundKey = this.LoadLocalString("gcRefundKey");
			// Hidden refund key column. The amount column's zoom and ZoomToDoListGrid both use it,
			// because the refund viewer needs the refund key rather than the approval key.
			gc = new GridColumn("gcRefundKeySubPendList", sRefundKey);
			gc.DataType = DataType.Int;
			gc.HideAlways = true;
			gc.ToolTip = sRefundKey;
			p_grdPendingRefundList.Columns.Add(gc);

			//Refund Amount
			string sTransactionAmount = this.LoadLocalString("gcTransactionAmount");
			gc = new GridColumn("gcTransactionAmountSubPendList", sTransactionAmount);
			gc.DataType = DataType.Double;
			gc.Format = EditBox.TextFormats.Currency;
			gc.DecimalPlaces = 2;
			gc.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
			gc.ToolTip = sTransactionAmount;
			gc.ZoomAccessID = 34403;
			gc.ZoomColumn = "gcRefundKeySubPendList";
			gc.Zoom = "Welririx.Billing.RefundInfoviewerApplet";
			// The zoom rule routes this column's zoom through the named rule.
			gc.ZoomRule = "OnToDoListOpenInfoviewers";
			p_grdPendingRefundList.Columns.Add(gc);

			//Priority
			string sPriority = this.LoadLocalString("gcPriority");
			gc = new GridColumn("gcPrioritySubPendList", sPriority);
			gc.DataType = DataType.StringNoCase;
			gc.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
			gc.ToolTip = sPriority;
			// Bind and SortProviderAs make priority sort by this column's own provider.
			gc.Bind="RefundApproval.Refund.Priority";
			gc.SortProviderAs = "gcPrioritySubPendList";
			p_grdPendingRefundList.Columns.Add(gc);

			//Refund Reason
			string sRefundReason = this.LoadLocalString("gcRefundReason");
			gc = new GridColumn("gcRefundReasonSubPendList", sRefundReason);
			gc.DataType = DataType.StringNoCase;
			gc.Width = new System.Web.UI.WebControls.Unit(95, System.Web.UI.WebControls.UnitType.Pixel);
			gc.ToolTip = sRefundReason;
			p_grdPendingRefundList.Columns.Add(gc);
			// The billing cycle column is added only when the license has been purchased, and even
			// then it is always hidden. The DataTable always carries a billing cycle value either
			// way.
			if (CurrentUser.HasPurchasedServerLicense(UTILITY_BILLING_LICENSE))
			{
				//Billing Cycle
				gc = new GridColumn("gcBillingCycleSubPendList", "Billing Cycle");
				gc.DataType = DataType.StringNoCase;
				gc.Width = new System.Web.UI.WebControls.Unit(95, System.Web.UI.WebControls.UnitType.Pixel);
				gc.ToolTip = "Billing Cycle";
				gc.SortProviderAs = "gcBillingCycleSubPendList";
				gc.HideAlways = true;
				p_grdPendingRefundList.Columns.Add(gc);
			}
			//Refund Type
			gc = new GridColumn("gcRefundTypeSubPendList", this.LoadLocalString("RefundType"));
			gc.DataType = DataType.StringNoCase;
			gc.Width = new System.Web.UI.WebControls.Unit(100, System.Web.UI.WebControls.UnitType.Pixel);
			gc.ToolTip = this.LoadLocalString("RefundTypeTooltip");
			gc.SortProviderAs = "gcRefundTypeSubPendList";
			p_grdPendingRefundList.Columns.Add(gc);

			//Submission Date
			string sSubmissionDate = this.LoadLocalString("gcSubmissionDate");
			gc = new GridColumn("gcSubmissionDateSubPendList", sSubmissionDate);
			gc.DataType = DataType.DateTime;
			gc.Format = EditBox.TextFormats.DateTimeShortPattern;
			gc.Width = new System.Web.UI.WebControls.Unit(130, System.Web.UI.WebControls.UnitType.Pixel);
			gc.ToolTip = sSubmissionDate;
			p_grdPendingRefundList.Columns.Add(gc);
			// By default the grid sorts newest submissions first.
			p_grdPendingRefundList.SortColumn = "gcSubmissionDateSubPendList";
			p_grdPendingRefundList.SortAscending = false;

			//Submission Comments
			string sSubmissionComments = this.LoadLocalString("gcSubmissionComments");
			gc = new GridColumn("gcSubmissionCommentsSubPendList", sSubmissionComments);
			gc.DataType = DataType.StringNoCase;
			gc.Width = new System.Web.UI.WebControls.Unit(140, System.Web.UI.WebControls.UnitType.Pixel);
			gc.UseHTMLEditor = true;
			gc.ToolTip = sSubmissionComments;
			p_grdPendingRefundList.Columns.Add(gc);

			//Add data to grid
			DataTable dPendingRefundData = null;

			result += LoadPendingAccountRefunds(out dPendingRefundData);
			// Data is added only when the table was both built and filled successfully.
			if (result.IsSuccess && dPendingRefundData != null)
			{
				result += p_grdPendingRefundList.AddData(dPendingRefundData);
			}

			return result;
		}
		#endregion

		/// <summary>
		/// IToDoList implementation: opens the refund of the selected row.
		/// </summary>
		/// <returns></returns>
		#region ZoomToDoListGrid()
		public Result ZoomToDoListGrid(string p_sGridId)
		{
			Result result = Result.Success;
			object oPendingRefundList = GetControlValueContaining(p_sGridId);

			if (oPendingRefundList != null)
			{
				GridState gsPendingRefundList = oPendingRefundList as GridState;

				// Does nothing and returns Success when no row is selected.
				if (gsPendingRefundList != null && gsPendingRefundList.SelectedRows.Count > 0)
				{
					object oSelectedKey = gsPendingRefundList.SelectedKey;
					if (oSelectedKey != null)
					{
						string sRefundApprovalKey = Converter.CastToString(oSelectedKey);
						foreach (GridState.GridRow _grdRow in gsPendingRefundList.SelectedRows)
						{
							// Compares as strings because the table stores the approval key as a
							// string. Only the selected row whose key matches SelectedKey is used.
							if (Converter.CastToString(_grdRow.Cells["gcPendingRefundApprovalKeySubPendList"].Value).Equals(sRefundApprovalKey))
							{
								object oRefundKey = _grdRow.Cells["gcRefundKeySubPendList"].Value;
								// A row with no refund key stops the search without opening a
								// viewer, and the result stays Success.
								if (oRefundKey == null)
								{
									break;
								}
								int iRefundKey = Converter.CastToInt(oRefundKey);
								// Opens the refund viewer for this refund key. The break makes
								// sure at most one viewer is opened.
								result += this.CallChildApplet("Welririx.Billing.RefundInfoviewerApplet", null, iRefundKey);
								break;
							}
						}
					}

				}
			}
			return result;
		}
		#endregion

		#region OnValidate()
		/// <summary>
		/// OnValidate
		/// </summary>
		/// <returns></returns>
		public Result OnValidate()
		{
			Result result = Result.Success;

			return result;
		}
		#endregion

		/// <summary>
		/// IToDoList implementation: adds the action commands of the ToDo list.
		/// </summary>
		/// <param name="p_commands"></param>
		#region PopulateToDoListActionCommands()
		public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
		{
			Result result = Result.Success;
			string sSetPriority = NullDefault.StringDefault;
			string sCancel = NullDefault.StringDefault;

			// Each LoadLocalString result is added to the returned result, so a missing caption
			// string shows up there while the command is still added.
			result += ServerApplication.Strings.LoadLocalString(ref sSetPriority, this, "ActionCommandSETPRIORITY");
			result += ServerApplication.Strings.LoadLocalString(ref sCancel, this, "ActionCommandCANCEL");

			// The second argument names the public method this command invokes, so renaming
			// OnClickCancelPendingRefund or OnClickSetPriority requires changing these strings
			// too.
			p_commands.Add(new MenuCommand(sCancel, "OnClickCancelPendingRefund"));
			p_commands.Add(new MenuCommand(sSetPriority, "OnClickSetPriority"));
			return result;
		}
		#endregion

		#region OnClickSetPriority()
		/// <summary>
		/// OnClickSetPriority
		/// </summary>
		/// <param name="p_sGridId"></param>
		/// <returns></returns>
		public Result OnClickSetPriority(string p_sGridId)
		{
			Result result = Result.Success;
			object objGrid = base.GetControlValueContaining(p_sGridId);
			if (objGrid != null)
			{
				GridState gridstate = (GridState)objGrid;
				IList<int> selectedRefunds = new List<int>();
				foreach (GridState.GridRow _grdRow in gridstate.SelectedRows)
				{
					// Collects approval keys, not refund keys. OnSetPriorityPopupClose later loads
					// each approval by this key.
					selectedRefunds.Add(Converter.ConvertToInt32(_grdRow.Cells["gcPendingRefundApprovalKeySubPendList"].Value));
				}
				if (selectedRefunds.Count > 0)
				{
					// Saved in state because the popup's close callback runs in a later request,
					// where only state carries the selection and the grid id.
					this.SaveStateValue(m_RefundKeysinSession, selectedRefunds);
					this.SaveStateValue(m_RefundGridNameinSession, p_sGridId);
					// OnSetPriorityPopupClose is registered as the delegate to run when the
					// priority applet closes.
					result += base.CallChildApplet(m_RefundPriorityApplet, new EventDelegate(OnSetPriorityPopupClose));
				}
				else
				{
					//Message: Select at least one row!!!
					result += this.DisplayMessage("INVALIDSelectionforPriority");
				}
				if (result.IsSuccess)
				{
					// Reloads straight after opening the popup; the close callback reloads again
					// once priorities have changed.
					result += this.ReloadToDoListGrid(p_sGridId);
				}
			}

			return result;
		}
		#endregion

		/// <summary>
		/// Close callback of the priority child applet. The first parameter is the chosen priority
		/// code, and an empty parameter array makes the call do nothing.
		/// </summary>
		public Result OnSetPriorityPopupClose(params Object[] p_parameters)
		{
			Result result = Result.Success;

			if (p_parameters.Length > 0)
			{
				string priority = Converter.CastToString(p_parameters[0]);
				IRefundApproval refundApproval;
				IList<int> refundKeys = this.GetStateValue(m_RefundKeysinSession) as List<int>;
				foreach (int key in refundKeys)
				{
					refundApproval = ServerApplication.NewComponent<IRefundApproval>();
					refundApproval.RefundDetailApprovalKey = key;
					// A separate per-key result is kept so that a missing approval skips only its
					// own update, while every load result is still added to the overall result.
					Result loadResult = refundApproval.LoadByKey();
					result += loadResult;
					if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
					{
						refundApproval.Refund.Priority.Code = priority;
						result += refundApproval.Refund.Update();
					}
				}
				string sRefundApprovalsGridID = this.GetStateValue(m_RefundGridNameinSession) as string;
				// Reloads only when a grid id was saved. A blank id skips the reload but keeps the
				// updates.
				if (!string.IsNullOrWhiteSpace(sRefundApprovalsGridID))
				{
					result += ReloadToDoListGrid(sRefundApprovalsGridID);
				}
			}
			return result;
		}

		/// <summary>
		/// IToDoList implementation: updates the ToDo list grid.
		/// </summary>
		/// <param name="p_sPendingRefundsGridId"></param>
		/// <param name="p_gsPendingRefundsState"></param>
		/// <param name="p_user"></param>
		/// <param name="p_parameters"></param>
		/// <returns></returns>
		#region UpdateToDoListGrid()
		public Result UpdateToDoListGrid(string p_sPendingRefundsGridId, GridState p_gsPendingRefundsState, IAccessUser p_user, StringDictionary p_parameters)
		{
			// Returns Success without changing the grid; refreshing is done by ReloadToDoListGrid.
			Result result = Result.Success;
			return result;
		}
		#endregion


		#endregion Public Webmethods

		#region Private Methods
		/// <summary>
		/// Cancel the refund grid selected refunds
		/// </summary>
		/// <param name="p_gsPendingList"></param>
		/// <returns>Result</returns>
		private Result CancelRefunds(GridState p_gsPendingList)
		{
			Result result = Result.Success;
			foreach (GridState.GridRow _grdRow in p_gsPendingList.SelectedRows)
			{
				// Rows whose approval key cell is null are skipped without any message.
				object cellValue = _grdRow.Cells["gcPendingRefundApprovalKeySubPendList"].Value;
				if (cellValue != null)
				{
					string sRefundApprovalKey = Converter.CastToString(cellValue);
					// The key is turned into a string and then into an int, because the table
					// column holds strings.
					result += CancelRefund(Converter.CastToInt(sRefundApprovalKey));
				}
			}
			return result;
		}

		/// <summary>
		/// Cancel the Refund that was passed into the method
		/// </summary>
		/// <param name="p_iSelectedKey"></param>
		/// <returns>Result</returns>
		private Result CancelRefund(int p_iSelectedKey)
		{
			Result result = Result.Success;
			IRefundApproval refundApproval = this.NewComponent(m_RefundApprovalMoniker, CurrentUser) as IRefundApproval;
			if (refundApproval != null)
			{
				refundApproval.RefundDetailApprovalKey = p_iSelectedKey;
				result += refundApproval.LoadByKey();
				// Checks the accumulated result, so an approval that cannot be loaded or is not
				// found is not cancelled and no error is added.
				if(result.IsSuccess && !result.IsNoDataFound)
				{
					// Each cancellation result is added to the caller's total, so one failure
					// turns the whole action into a failure and stops the reload in
					// OnClickCancelPendingRefund.
					result += refundApproval.CancelPendingRefund();
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Severe, "Refund Approval component is null in CancelAccountRefund().");
			}
			return result;
		}

		/// <summary>
		/// Creates the DataTable for the data on the WorkList Grid
		/// </summary>
		/// <param name="p_dPendingRefunds"></param>
		/// <returns></returns>
		private Result CreatePendingRefunds(DataTable p_dPendingRefunds)
		{
			Result result = Result.Success;
			// The column order here must match the order of the row array in LoadPendingRefunds.
			// For example, the ninth value, RefundKey, goes into gcRefundKeySubPendList.
			try
			{
				//Ref Appr Key
				p_dPendingRefunds.Columns.Add(new DataColumn("gcPendingRefundApprovalKeySubPendList", System.Type.GetType("System.String")));

				//Account Key
				p_dPendingRefunds.Columns.Add(new DataColumn("gcAccountKeySubPendList", System.Type.GetType("System.Int32")));

				//Account Number
				p_dPendingRefunds.Columns.Add(new DataColumn("gcAccountNumberSubPendList", System.Type.GetType("System.String")));

				//Refund Amount
				p_dPendingRefunds.Columns.Add(new DataColumn("gcTransactionAmountSubPendList", System.Type.GetType("System.Decimal")));

				//Priority
				p_dPendingRefunds.Columns.Add(new DataColumn("gcPrioritySubPendList", System.Type.GetType("System.String")));

				//Refund Reason
				p_dPendingRefunds.Columns.Add(new DataColumn("gcRefundReasonSubPendList", System.Type.GetType("System.String")));

				//Submission Date
				p_dPendingRefunds.Columns.Add(new DataColumn("gcSubmissionDateSubPendList", System.Type.GetType("System.DateTime")));

				//Submission Comments
				p_dPendingRefunds.Columns.Add(new DataColumn("gcSubmissionCommentsSubPendList", System.Type.GetType("System.String")));

				//RefundKey
				p_dPendingRefunds.Columns.Add(new DataColumn("gcRefundKeySubPendList", System.Type.GetType("System.Int32")));
				//Billing Cycle
				p_dPendingRefunds.Columns.Add(new DataColumn("gcBillingCycleSubPendList", System.Type.GetType("System.String")));

				//RefundType
				p_dPendingRefunds.Columns.Add(new DataColumn("gcRefundTypeSubPendList", System.Type.GetType("System.String")));
			}
			catch
			{
				// Any exception while adding columns, such as a duplicate column name, is reported
				// as FAILEDOperation instead of being thrown.
				result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Severe, "Could not create DataTable for in CreatePendingRefunds().");
			}
			return result;
		}
		
		/// <summary>
		/// Loads the Pending Refund Data
		/// </summary>
		/// <param name="p_dPendingRefunds"></param>
		/// <returns></returns>
		private Result LoadPendingRefunds(DataTable p_dPendingRefunds)
		{
			Result result = Result.Success;
			IRefundApprovalCollection refundApprovalCollectionComponent = this.NewComponent(m_RefundApprovalsMoniker, CurrentUser) as IRefundApprovalCollection;
			if (refundApprovalCollectionComponent != null)
			{
				// Filter values come from the current user's preferences stored under the filter
				// applet's keys. The as string cast gives null when a preference is absent or is
				// not a string.
				string sBillingCycle = CurrentUser.Preferences.Get(SolmeLinRefundsSubmittedFilterApplet.BillingCycle) as string;
				string refundTypeCode = CurrentUser.Preferences.Get(SolmeLinRefundsSubmittedFilterApplet.RefundType) as string;
				string prioritycode = CurrentUser.Preferences.Get(SolmeLinRefundsSubmittedFilterApplet.Priority) as string;
				// The arguments are passed as priority, refund type and billing cycle, which is a
				// different order from the one they were read in above.
				result += refundApprovalCollectionComponent.LoadPendingRefunds(prioritycode, refundTypeCode, sBillingCycle);
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Severe, "Refund Approval Collection component is null in LoadPendingRefunds().");
			}
			// Rows are added only when the load succeeded.
			if (result.IsSuccess)
			{
				foreach (IRefundApproval refundApproval in refundApprovalCollectionComponent)
				{
					// Null codes become a single space, so the string columns never receive null
					// for priority, reason, billing cycle or refund type.
					p_dPendingRefunds.Rows.Add(new object[]{   refundApproval.RefundDetailApprovalKey,
																refundApproval.Refund.Account.AccountKey,
																refundApproval.Refund.Account.Number,
																refundApproval.Refund.RefundAmount,
																refundApproval.Refund.Priority.Code ?? " ",
																refundApproval.Refund.Reason.Code ?? " ",                                        
																refundApproval.SubmissionDateTime,
																refundApproval.SubmissionComments.Text,
																refundApproval.Refund.RefundKey,
																 refundApproval.Refund.Account.BillingCycle.Code ?? " ",
																 refundApproval.Refund.RefundLineItemSetup.Code ?? " "});
				}
			}
			return result;
		}

		/// <summary>
		/// Loads the pending refunds for the applets grid
		/// </summary>
		/// <param name="p_dPendingRefunds"></param>
		/// <returns></returns>
		private Result LoadPendingAccountRefunds(out DataTable p_dPendingRefunds)
		{
			Result result = Result.Success;
			// A new table is made on each call, so CreatePendingRefunds always adds its columns to
			// an empty table.
			p_dPendingRefunds = new DataTable();
			// The rows are loaded only when the columns were created.
			result += CreatePendingRefunds(p_dPendingRefunds);

			if (result.IsSuccess)
			{
				result += LoadPendingRefunds(p_dPendingRefunds);
			}

			return result;
		}
		#endregion
		#region DisplayMessage Method

		/// <summary>
		/// DisplayMessage
		/// </summary>
		/// <param name="sMsgID"></param>
		/// <returns></returns>
		/// 
		private Result DisplayMessage(string sMsgID)
		{
			Result result = Result.Success;
			string sWarningMessage = null;
			if (ServerApplication.Strings != null)
			{
				result += ServerApplication.Strings.LoadLocalString(ref sWarningMessage, this, sMsgID);
			}
			// No message box opens when the string load failed or returned an empty or null text.
			if (result.IsSuccess && sWarningMessage != null && sWarningMessage.Length > 0)
			{
				result += this.OpenMessageBox(sWarningMessage);
			}
			return result;
		}

		#endregion
		/// <summary>
		/// Reloads the ToDo List Grid
		/// </summary>
		/// <param name="p_sPendingRefundsGridId"></param>
		/// <returns></returns>
		#region ReloadToDoListGrid()
		private Result ReloadToDoListGrid(string p_sPendingRefundsGridId)
		{
			Result result = Result.Success;
			// Uses the same contains-based lookup as the click handlers. When no matching grid is
			// found, nothing is reloaded and Success is returned.
			object oGrid = GetControlValueContaining(p_sPendingRefundsGridId);

			if (oGrid != null)
			{
				GridState gsgrid = (GridState)oGrid;
				if (gsgrid != null)
				{
					// Get Data
					DataTable dPendingRefundList = null;
					// Rebuilds the whole table with the current preference filters. AddData is
					// called only if that succeeds.
					result += LoadPendingAccountRefunds(out dPendingRefundList);
					if (result.IsSuccess && dPendingRefundList != null)
					{
						result += gsgrid.AddData(dPendingRefundList);
					}
				}
			}
			return result;
		}
		#endregion

		#region ResultCodesApplet

		/// <summary>
		/// Result codes passed to the Result constructor for missing components and for failures
		/// while building the table.
		/// </summary>
		public struct ResultCodesApplet
		{
			public static long NULLComponent = 0;
			public static long FAILEDOperation = 1;
		}

		#endregion
	}

	#endregion
}
