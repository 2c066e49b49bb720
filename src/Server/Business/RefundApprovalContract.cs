/*
 * Declares the workflow status enum, small value holders for codes, accounts, names and comments,
 * and the interfaces through which refunds, approvals and approval lists are loaded and acted on.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Billing
{
    // Submitted, Resubmitted, Approved, Rejected: the states of an approval;
    // Submitted, Approve, Reject: the states of a refund.
    public enum ApprovalStatus
    {
        Submitted,
        Resubmitted,
        Approve,
        Reject,
        Approved,
        Rejected
    }

    /// <summary>
    /// In Refund.Load only Reason and Priority get a Description from the Lookup table; the other
    /// codes leave it null.
    /// </summary>
    public class CodeDescription
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class RefundAccount
    {
        public int AccountKey { get; set; }
        public string Number { get; set; }
        public CodeDescription BillingCycle { get; set; }
    }

    public class EmployeeName
    {
        public string Name { get; set; }
    }

    public class CommentsText
    {
        public string Text { get; set; }
    }

    public interface IRefund
    {
        int RefundKey { get; }
        RefundAccount Account { get; }
        decimal RefundAmount { get; }
        CodeDescription Reason { get; }
        CodeDescription Priority { get; }
        CodeDescription RefundLineItemSetup { get; }
        /// <summary>
        /// Read from the refund row; the approval actions set it to Submitted, Approve or Reject.
        /// </summary>
        ApprovalStatus Status { get; }
        IComponentCollection RefundApprovals { get; }
        bool IsAdvancedApprovalRequired { get; }
        /// <summary>
        /// Must run before the loaded properties are read; returns NoDataFound when no row has the
        /// RefundKey.
        /// </summary>
        Result Load();
        Result Update();
    }

    public interface IRefundApproval
    {
        /// <summary>
        /// Settable so a caller can fill it before LoadByKey finds the row.
        /// </summary>
        int RefundDetailApprovalKey { get; set; }
        IRefund Refund { get; }
        ApprovalStatus Status { get; }
        EmployeeName SubmittedBy { get; }
        DateTime SubmissionDateTime { get; }
        CommentsText SubmissionComments { get; }
        EmployeeName ApprovalBy { get; }
        DateTime ApprovalDateTime { get; }
        CommentsText ApprovalComments { get; }
        bool IsDisplayed { get; }
        Result LoadByKey();
        Result ApprovePendingRefund();
        Result RejectPendingRefund();
        Result CancelPendingRefund();
        Result DonePendingRefund();
        /// <summary>
        /// Allowed only on a rejected approval that is still displayed; adds a new approval row
        /// addressed to the same reviewer.
        /// </summary>
        Result ResubmitRejectedRefund(string p_sResubmissionComments);
    }

    public interface IRefundApprovalCollection : IComponentCollection
    {
        Result LoadOwnPendingRefundsToReview(DBOperativeCollection p_criteria);
        Result LoadAllPendingRefundsToReview(DBOperativeCollection p_criteria);
        /// <summary>
        /// Fill the list as the criteria-only overloads do, then replace the pager with a grid
        /// built from that list.
        /// </summary>
        Result LoadOwnPendingRefundsToReview(ref DataTablePager p_pager, DBOperativeCollection p_criteria);
        Result LoadAllPendingRefundsToReview(ref DataTablePager p_pager, DBOperativeCollection p_criteria);
        Result LoadPendingRefunds(string p_sPriority, string p_sRefundType, string p_sBillingCycle);
        Result LoadPendingRefunds();
        Result LoadReviewedRefunds(decimal p_dAmountFrom, decimal p_dAmountTo);
    }
}
