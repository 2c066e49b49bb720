/*
 * Filter applet for submitted refunds that adds refund type, priority and billing cycle boxes.
 * Each is loaded from and stored under its own preference key before the base handles the view
 * dropdown, and the base PageUrl is kept.
 */
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web.UI.WebControls;

namespace Welririx.Billing
{
    public class SolmeLinRefundsSubmittedFilterApplet : SolmeLinRefundsFilterBaseApplet
    {
        /// <summary>
        /// These keys differ from the to-review filter's, so the two filters keep separate saved
        /// values though their edit box IDs match.
        /// </summary>
        public static string RefundsSubmittedPreferenceView = "RefundsSubmittedPreferenceView";
        public static string RefundType = "MyWelririxRefundSubRefundType";
        public static string Priority = "MyWelririxRefundSubPriority";
        public static string BillingCycle = "MyWelririxRefundSubBillingCycle";
        public override string PreferenceView
        {
            get { return RefundsSubmittedPreferenceView; }
        }

        protected override Result InitialLoad()
        {
            // ebRefundType is also the box the base line item lookup reads.
            InitialLoadEditBox("ebRefundType", RefundType);
            InitialLoadEditBox("ebPriority", Priority);
            InitialLoadEditBox("ebBillingCycle", BillingCycle);
            return base.InitialLoad();
        }

        public override Result StorePreferences(Dictionary<string, object> prefs)
        {
            StorePreferenceForControl(prefs, "ebRefundType", RefundType);
            StorePreferenceForControl(prefs, "ebPriority", Priority);
            StorePreferenceForControl(prefs, "ebBillingCycle", BillingCycle);

            return base.StorePreferences(prefs);
        }
    }
}
