using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Classes;
using Welririx.Core.Interfaces;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.Navigators;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Utilities;
using Welririx.UI.Web.Utilities.Menu;
using Welririx.UI.Web.Forms;
using Welririx.UI.Web.Business;
using Welririx.Web.Services.ClientProxies.Hsgws;
using Welririx.UI.Web.Services.ApplicationServer;
using Welririx.UI.Web.Services.ApplicationServer.Request;
using Welririx.UI.Web.Services.ApplicationServer.Response;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Navigation;
using Welririx.UI.Web.Services.Data;
using Welririx.UI.Web.Styles.Themes;

namespace Welririx.Billing
{
    public class SolmeLinRefundsSubmittedFilterApplet : SolmeLinRefundsFilterBaseApplet
    {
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
