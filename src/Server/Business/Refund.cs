/*
 * Wraps one row of the Refund table, found by RefundKey, and fills the account, amount and coded
 * fields from the shared RefundData tables when Load runs. Load must succeed before Status, Update
 * or the loaded properties are used, because they read m_Row or are set only there. Status and
 * Update write into that same row, and RefundData.Save writes the whole data set. RefundApprovals
 * builds a fresh collection that scans every approval row each time it is read.
 */
using System;
using System.Data;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace NSXRefundApproval.Server.Business.RefundApproval
{
    public class Refund : IRefund
    {
        private readonly IAccessUser m_User;
        private DataRow m_Row;

        public Refund(IAccessUser p_user)
        {
            m_User = p_user;
        }

        internal Refund(IAccessUser p_user, int p_iRefundKey) : this(p_user)
        {
            RefundKey = p_iRefundKey;
        }

        public int RefundKey { get; private set; }
        public RefundAccount Account { get; private set; }
        public decimal RefundAmount { get; private set; }
        public CodeDescription Reason { get; private set; }
        public CodeDescription Priority { get; private set; }
        public CodeDescription RefundLineItemSetup { get; private set; }

        public ApprovalStatus Status
        {
            // The Status column must hold an ApprovalStatus name; for a refund the code writes
            // Submitted, Approve or Reject.
            get { return (ApprovalStatus)Enum.Parse(typeof(ApprovalStatus), (string)m_Row["Status"]); }
            internal set { m_Row["Status"] = value.ToString(); }
        }

        // All the approvals of the refund.
        public IComponentCollection RefundApprovals
        {
            get
            {
                RefundApprovalCollection refundApprovals = new RefundApprovalCollection(m_User);
                // Each read loads every approval row, and each of those loads its own Refund; only
                // approvals whose RefundKey equals this one are kept.
                refundApprovals.Load(refundApproval => refundApproval.Refund.RefundKey == RefundKey);
                return refundApprovals;
            }
        }

        public bool IsAdvancedApprovalRequired
        {
            get
            {
                DataRow setting = RefundData.Find("Setting", "Name", "AdvancedApprovalRequired");
                // False when the setting row is missing or its value is not text; otherwise true
                // only for "true" in any letter case.
                return setting != null && "true".Equals(setting["Value"] as string, StringComparison.OrdinalIgnoreCase);
            }
        }

        public Result Load()
        {
            m_Row = RefundData.Find("Refund", "RefundKey", RefundKey);
            if (m_Row == null)
            {
                return Result.NoDataFound;
            }
            DataRow account = RefundData.Find("Account", "AccountKey", m_Row["AccountKey"]);
            Account = new RefundAccount
            {
                AccountKey = (int)account["AccountKey"],
                Number = account["Number"] as string,
                BillingCycle = new CodeDescription { Code = account["BillingCycle"] as string }
            };
            RefundAmount = (decimal)m_Row["RefundAmount"];
            // Reason and Priority get descriptions from the Lookup table, null when no Lookup row
            // matches; the billing cycle and the refund type carry only a code.
            Reason = LookupCode("Reason", m_Row["Reason"] as string);
            Priority = LookupCode("Priority", m_Row["Priority"] as string);
            RefundLineItemSetup = new CodeDescription { Code = m_Row["RefundType"] as string };
            return Result.Success;
        }

        // Saves the priority.
        public Result Update()
        {
            m_Row["Priority"] = Priority.Code;
            RefundData.Save();
            // Callers change Priority.Code on the loaded object before calling; reloading then
            // rebuilds every property and looks up the new code's description.
            return Load();
        }

        private static CodeDescription LookupCode(string p_sType, string p_sCode)
        {
            return new CodeDescription { Code = p_sCode, Description = RefundData.Lookup(p_sType, p_sCode) };
        }
    }
}
