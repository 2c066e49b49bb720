/*
 * Fills itself by scanning every RefundApproval row, loading each with its refund and keeping
 * those a predicate accepts. The public loads differ only in that predicate. They pick pending or
 * reviewed approvals and match the current user as reviewer or submitter. They can also apply
 * optional criteria, which are checked against the refund's priority, refund type and billing
 * cycle codes. The pager overloads load the list first and then copy it into a fresh grid table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace NSXRefundApproval.Server.Business.RefundApproval
{
    public class RefundApprovalCollection : List<IRefundApproval>, IRefundApprovalCollection
    {
        /// <summary>
        /// Meets recognizes only these three IDs, and AddCriterion builds criteria with them; a
        /// criterion with any other ID is compared as if the refund's code were null.
        /// </summary>
        private const string m_PRIORITY = "RefundApproval.Refund.Priority";
        private const string m_REFUNDTYPE = "RefundApproval.Refund.RefundLineItemSetup.Code";
        private const string m_BILLINGCYCLE = "RefundApproval.Refund.Account.BillingCycle";

        private readonly IAccessUser m_User;

        public RefundApprovalCollection(IAccessUser p_user)
        {
            m_User = p_user;
        }

        // The pending refunds the user is asked to review.
        public Result LoadOwnPendingRefundsToReview(DBOperativeCollection p_criteria)
        {
            // The current user is matched by name against the reviewer stored on the approval.
            return Load(refundApproval => refundApproval.IsPending && refundApproval.ApprovalBy.Name == m_User.Name && Meets(refundApproval, p_criteria));
        }

        public Result LoadAllPendingRefundsToReview(DBOperativeCollection p_criteria)
        {
            return Load(refundApproval => refundApproval.IsPending && Meets(refundApproval, p_criteria));
        }

        public Result LoadOwnPendingRefundsToReview(ref DataTablePager p_pager, DBOperativeCollection p_criteria)
        {
            Result result = LoadOwnPendingRefundsToReview(p_criteria);
            // The pager is rebuilt from the loaded list even when the load's Result reports an
            // error.
            p_pager = ToReviewPager();
            return result;
        }

        public Result LoadAllPendingRefundsToReview(ref DataTablePager p_pager, DBOperativeCollection p_criteria)
        {
            Result result = LoadAllPendingRefundsToReview(p_criteria);
            p_pager = ToReviewPager();
            return result;
        }

        // The pending refunds the user submitted; an empty filter is ignored.
        public Result LoadPendingRefunds(string p_sPriority, string p_sRefundType, string p_sBillingCycle)
        {
            DBOperativeCollection criteria = new DBOperativeCollection();
            // With all three filters null or empty the criteria stay empty, and Meets accepts
            // every pending approval the user submitted.
            AddCriterion(criteria, m_PRIORITY, p_sPriority);
            AddCriterion(criteria, m_REFUNDTYPE, p_sRefundType);
            AddCriterion(criteria, m_BILLINGCYCLE, p_sBillingCycle);
            return Load(refundApproval => refundApproval.IsPending && refundApproval.SubmittedBy.Name == m_User.Name && Meets(refundApproval, criteria));
        }

        public Result LoadPendingRefunds()
        {
            return LoadPendingRefunds(null, null, null);
        }

        // The reviewed refunds the user submitted and has not done yet, within the amounts;
        // a NullDefault.DecimalDefault bound is no bound.
        public Result LoadReviewedRefunds(decimal p_dAmountFrom, decimal p_dAmountTo)
        {
            // For example, a from of 100 and a to equal to NullDefault.DecimalDefault keep amounts
            // of 100 or more with no upper limit; both bounds include their ends.
            return Load(refundApproval => refundApproval.IsReviewed && refundApproval.IsDisplayed && refundApproval.SubmittedBy.Name == m_User.Name
                && (p_dAmountFrom == NullDefault.DecimalDefault || refundApproval.Refund.RefundAmount >= p_dAmountFrom)
                && (p_dAmountTo == NullDefault.DecimalDefault || refundApproval.Refund.RefundAmount <= p_dAmountTo));
        }

        internal Result Load(Func<RefundApproval, bool> p_where)
        {
            Result result = Result.Success;
            // Clearing first makes each load replace the list rather than add to it.
            Clear();
            foreach (DataRow row in RefundData.Data.Tables["RefundApproval"].Rows)
            {
                RefundApproval refundApproval = new RefundApproval(m_User);
                // The Results of all rows are combined with +=, including rows the predicate then
                // drops, so a missing refund on any row shows in the returned Result.
                result += refundApproval.Load(row);
                if (p_where(refundApproval))
                {
                    Add(refundApproval);
                }
            }
            return result;
        }

        private static void AddCriterion(DBOperativeCollection p_criteria, string p_sCommonID, string p_sValue)
        {
            if (!string.IsNullOrEmpty(p_sValue))
            {
                p_criteria.Add(new IDOperativeByCommonID("Billing", p_sCommonID, ComparisonOperator.Equal, p_sValue));
            }
        }

        private static bool Meets(IRefundApproval p_refundApproval, DBOperativeCollection p_criteria)
        {
            // Every entry must be an IDOperativeByCommonID, since foreach casts each one; criteria
            // combine with AND, so the first mismatch ends the check.
            foreach (IDOperativeByCommonID criterion in p_criteria)
            {
                string sValue = null;
                switch (criterion.CommonID)
                {
                    case m_PRIORITY:
                        sValue = p_refundApproval.Refund.Priority.Code;
                        break;
                    case m_REFUNDTYPE:
                        sValue = p_refundApproval.Refund.RefundLineItemSetup.Code;
                        break;
                    case m_BILLINGCYCLE:
                        sValue = p_refundApproval.Refund.Account.BillingCycle.Code;
                        break;
                }
                // The static Equals compares the code with criterion.Value through string
                // equality, so a value of another type never matches; code "H" against "H" passes,
                // against "L" fails.
                if (!Equals(sValue, criterion.Value))
                {
                    return false;
                }
            }
            return true;
        }

        // The rows of the advanced to-review grid; gcRefundApprovalStatus is "S" when submitted,
        // "R" when resubmitted after a rejection.
        private DataTablePager ToReviewPager()
        {
            DataTablePager pager = new DataTablePager();
            RefundData.AddColumns(pager, "gcToReviewRefundApprovalKey", typeof(int), "gcPRAccountKey", typeof(int), "gcAccountNumber", typeof(string),
                "gcRefundKey", typeof(int), "gcTransactionAmount", typeof(decimal), "gcPriority", typeof(string), "gcRefundReason", typeof(string),
                "gcBillingCycle", typeof(string), "gcRefundType", typeof(string), "gcSubmittedBy", typeof(string),
                "gcSubmissionDate", typeof(DateTime), "gcSubmissionComments", typeof(string), "gcRefundApprovalStatus", typeof(string));
            foreach (IRefundApproval refundApproval in this)
            {
                IRefund refund = refundApproval.Refund;
                // Values follow the column order above; RefundDetailApprovalKey fills
                // gcToReviewRefundApprovalKey and the refund amount fills gcTransactionAmount.
                pager.Rows.Add(refundApproval.RefundDetailApprovalKey, refund.Account.AccountKey, refund.Account.Number, refund.RefundKey,
                    refund.RefundAmount, refund.Priority.Code, refund.Reason.Code, refund.Account.BillingCycle.Code, refund.RefundLineItemSetup.Code,
                    refundApproval.SubmittedBy.Name, refundApproval.SubmissionDateTime, refundApproval.SubmissionComments.Text,
                    refundApproval.Status == ApprovalStatus.Resubmitted ? "R" : "S");
            }
            return pager;
        }
    }
}
