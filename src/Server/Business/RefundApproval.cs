/*
 * Wraps one row of the RefundApproval table and the Refund it points to, and moves both through
 * the review workflow. Load attaches the row and loads a new Refund for its RefundKey. Each action
 * then checks the approval's status, edits the approval row and sometimes the refund row, and
 * calls RefundData.Save so the whole data set is written. When the status check refuses an action,
 * nothing changes and an error Result with INVALIDSelection comes back.
 */
using System;
using System.Data;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace NSXRefundApproval.Server.Business.RefundApproval
{
    public class RefundApproval : IRefundApproval
    {
        // The code the applets look for when the approval's state does not allow an action.
        public const long INVALIDSelection = 8985998;

        private readonly IAccessUser m_User;
        private DataRow m_Row;
        private Refund m_Refund;

        public RefundApproval(IAccessUser p_user)
        {
            m_User = p_user;
        }

        /// <summary>
        /// Set this before LoadByKey, which searches for it; Load overwrites it from the row.
        /// </summary>
        public int RefundDetailApprovalKey { get; set; }
        public CommentsText ApprovalComments { get; private set; }

        public IRefund Refund
        {
            get { return m_Refund; }
        }

        public ApprovalStatus Status
        {
            get { return (ApprovalStatus)Enum.Parse(typeof(ApprovalStatus), (string)m_Row["Status"]); }
        }

        public EmployeeName SubmittedBy
        {
            get { return new EmployeeName { Name = m_Row["SubmittedBy"] as string }; }
        }

        public DateTime SubmissionDateTime
        {
            get { return (DateTime)m_Row["SubmissionDateTime"]; }
        }

        public CommentsText SubmissionComments
        {
            get { return new CommentsText { Text = m_Row["SubmissionComments"] as string }; }
        }

        public EmployeeName ApprovalBy
        {
            get { return new EmployeeName { Name = m_Row["ApprovalBy"] as string }; }
        }

        public DateTime ApprovalDateTime
        {
            // A null cell comes back as NullDefault.DateTimeDefault, as on a row not yet reviewed
            // or just added by a resubmission.
            get { return m_Row.IsNull("ApprovalDateTime") ? NullDefault.DateTimeDefault : (DateTime)m_Row["ApprovalDateTime"]; }
        }

        public bool IsDisplayed
        {
            get { return (bool)m_Row["IsDisplayed"]; }
        }

        internal bool IsPending
        {
            get { return Status == ApprovalStatus.Submitted || Status == ApprovalStatus.Resubmitted; }
        }

        internal bool IsReviewed
        {
            get { return Status == ApprovalStatus.Approved || Status == ApprovalStatus.Rejected; }
        }

        public Result LoadByKey()
        {
            DataRow row = RefundData.Find("RefundApproval", "RefundDetailApprovalKey", RefundDetailApprovalKey);
            return row == null ? Result.NoDataFound : Load(row);
        }

        internal Result Load(DataRow p_row)
        {
            m_Row = p_row;
            RefundDetailApprovalKey = (int)p_row["RefundDetailApprovalKey"];
            ApprovalComments = new CommentsText { Text = p_row["ApprovalComments"] as string };
            m_Refund = new Refund(m_User, (int)p_row["RefundKey"]);
            // m_Row is attached before the refund loads, so the approval's own properties still
            // work when this returns NoDataFound for a missing refund row.
            return m_Refund.Load();
        }

        public Result ApprovePendingRefund()
        {
            // The approval row becomes Approved while the refund row gets Approve; the two sets of
            // states are kept apart.
            return Review(ApprovalStatus.Approved, ApprovalStatus.Approve);
        }

        public Result RejectPendingRefund()
        {
            return Review(ApprovalStatus.Rejected, ApprovalStatus.Reject);
        }

        // Withdraws the approval request.
        public Result CancelPendingRefund()
        {
            if (!IsPending)
            {
                return NotAllowed("Only a pending refund can be cancelled.");
            }
            // Delete only marks the row; the AcceptChanges inside Save removes it before the file
            // is written.
            m_Row.Delete();
            RefundData.Save();
            return Result.Success;
        }

        // Takes a reviewed refund off the reviewed list.
        public Result DonePendingRefund()
        {
            if (!IsReviewed || !IsDisplayed)
            {
                return NotAllowed("Only a reviewed refund can be done.");
            }
            // Clearing IsDisplayed hides the row from LoadReviewedRefunds and makes a second call
            // fail the check above.
            m_Row["IsDisplayed"] = false;
            RefundData.Save();
            return Result.Success;
        }

        // Asks the same reviewer again with a new approval of the refund.
        public Result ResubmitRejectedRefund(string p_sResubmissionComments)
        {
            if (Status != ApprovalStatus.Rejected || !IsDisplayed)
            {
                return NotAllowed("Only a rejected refund can be resubmitted.");
            }
            DataTable approvals = m_Row.Table;
            int iNewKey = 0;
            // The new key is one above the largest in the table, for example keys 3, 7 and 5 give
            // 8; the table holds at least m_Row, so the scan always sees a row.
            foreach (DataRow row in approvals.Rows)
            {
                iNewKey = Math.Max(iNewKey, (int)row["RefundDetailApprovalKey"]);
            }
            m_Row["IsDisplayed"] = false;
            // Values follow the RefundApproval column order: the current user becomes the
            // submitter, the previous reviewer is asked again, the review time is null, and the
            // old row is hidden so only the new one shows.
            approvals.Rows.Add(iNewKey + 1, m_Row["RefundKey"], ApprovalStatus.Resubmitted.ToString(), m_User.Name, DateTime.Now,
                p_sResubmissionComments, m_Row["ApprovalBy"], DBNull.Value, NullDefault.StringDefault, true);
            // The refund goes back to Submitted so it reads as awaiting review again.
            m_Refund.Status = ApprovalStatus.Submitted;
            RefundData.Save();
            return Result.Success;
        }

        private Result Review(ApprovalStatus p_approvalStatus, ApprovalStatus p_refundStatus)
        {
            if (!IsPending)
            {
                return NotAllowed("Only a pending refund can be approved or rejected.");
            }
            m_Row["Status"] = p_approvalStatus.ToString();
            m_Row["ApprovalBy"] = m_User.Name;
            m_Row["ApprovalDateTime"] = DateTime.Now;
            // ApprovalComments has no public setter, so callers put the reviewer's text into
            // ApprovalComments.Text before approving or rejecting; that text is written here.
            m_Row["ApprovalComments"] = ApprovalComments.Text;
            m_Refund.Status = p_refundStatus;
            RefundData.Save();
            return Result.Success;
        }

        private Result NotAllowed(string p_sText)
        {
            return new Result(this, INVALIDSelection, ResultSeverity.Error, p_sText);
        }
    }
}
