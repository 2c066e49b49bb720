/*
 * Builds a per-test XML data file in a temporary path and loads it with the static
 * RefundData.Open. Refund and Approval return row fragments that a test passes to Open, and SignIn
 * starts a session on the current thread. Tests run one at a time because of the assembly
 * attribute, since both Open and SignIn change state that outlives a single call.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using NSXRefundApproval.Server.Business.RefundApproval;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
    // Each test's own small data file: accounts 1001 (cycle C1) and 1002 (C2), reasons OVR and DUP,
    // priorities HIGH and LOW, and the refunds and approvals the test gives.
    internal static class TestData
    {
        public static string Open(bool p_bAdvanced, params string[] p_rows)
        {
            // GetTempFileName creates an empty, uniquely named file. Open leaves it on disk and
            // returns its path.
            string sPath = Path.GetTempFileName();
            // The bool is concatenated as "True" or "False". The caller's rows follow the fixed
            // lookups and setting, in the order given.
            File.WriteAllText(sPath, "<RefundData>"
                + "<Account><AccountKey>1</AccountKey><Number>1001</Number><BillingCycle>C1</BillingCycle></Account>"
                + "<Account><AccountKey>2</AccountKey><Number>1002</Number><BillingCycle>C2</BillingCycle></Account>"
                + Lookup("Reason", "OVR", "Overpayment") + Lookup("Reason", "DUP", "Duplicate payment")
                + Lookup("Priority", "HIGH", "High") + Lookup("Priority", "LOW", "Low")
                + "<Setting><Name>AdvancedApprovalRequired</Name><Value>" + p_bAdvanced + "</Value></Setting>"
                + string.Concat(p_rows) + "</RefundData>");
            RefundData.Open(sPath);
            return sPath;
        }

        public static string Refund(int p_iKey, int p_iAccount, decimal p_dAmount, string p_sPriority, string p_sType, string p_sStatus)
        {
            // Invariant culture keeps a decimal such as 12.5 written as "12.5" under any thread
            // culture. Every refund gets reason OVR.
            return string.Format(CultureInfo.InvariantCulture, "<Refund><RefundKey>{0}</RefundKey><AccountKey>{1}</AccountKey><RefundAmount>{2}</RefundAmount>"
                + "<Reason>OVR</Reason><Priority>{3}</Priority><RefundType>{4}</RefundType><Status>{5}</Status></Refund>",
                p_iKey, p_iAccount, p_dAmount, p_sPriority, p_sType, p_sStatus);
        }

        public static string Approval(int p_iKey, int p_iRefund, string p_sStatus, string p_sSubmittedBy, string p_sApprovalBy, bool p_bDisplayed = true, string p_sComments = "")
        {
            // The key is reused as the day after a fixed "0", so only keys 1 to 9 give a two-digit
            // day. An ApprovalDateTime element is added only for Approved or Rejected, and
            // IsDisplayed is written in lowercase.
            return string.Format("<RefundApproval><RefundDetailApprovalKey>{0}</RefundDetailApprovalKey><RefundKey>{1}</RefundKey><Status>{2}</Status>"
                + "<SubmittedBy>{3}</SubmittedBy><SubmissionDateTime>2026-11-0{0}T09:00:00</SubmissionDateTime><SubmissionComments>submitted {0}</SubmissionComments>"
                + "<ApprovalBy>{4}</ApprovalBy>{5}<ApprovalComments>{6}</ApprovalComments><IsDisplayed>{7}</IsDisplayed></RefundApproval>",
                p_iKey, p_iRefund, p_sStatus, p_sSubmittedBy, p_sApprovalBy,
                p_sStatus == "Approved" || p_sStatus == "Rejected" ? "<ApprovalDateTime>2026-11-20T10:00:00</ApprovalDateTime>" : "",
                p_sComments, p_bDisplayed ? "true" : "false");
        }

        // A session of the stand-in host for the user, in the host's en-US locale.
        public static AppletHost SignIn(string p_sUser)
        {
            // The culture is set on this thread before the host is created, so later formatting on
            // the thread uses it.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            return new AppletHost(new AccessUser(p_sUser));
        }

        private static string Lookup(string p_sType, string p_sCode, string p_sDescription)
        {
            // Values are inserted without escaping, so they must not contain XML markup
            // characters.
            return "<Lookup><Type>" + p_sType + "</Type><Code>" + p_sCode + "</Code><Description>" + p_sDescription + "</Description></Lookup>";
        }
    }
}
