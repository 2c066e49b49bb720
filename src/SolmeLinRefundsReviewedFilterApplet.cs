/*
 * Filter applet for reviewed refunds that adds an approval amount range. The from and to boxes are
 * filled from and saved to their own preference keys, and the inherited view setting is stored
 * after them. OnValidate rejects a range whose lower bound is not below its upper bound.
 */
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web.UI.WebControls;

namespace Welririx.Billing
{
    public class SolmeLinRefundsReviewedFilterApplet : SolmeLinRefundsFilterBaseApplet
    {
        /// <summary>
        /// Preference keys naming this filter's entries in the shared preference dictionaries.
        /// </summary>
        public static string RefundsReviewedPreferenceView = "RefundsReviewedPreferenceView";
        public static string ApprovalAmtFrom = "MyWelririxRefundReviewedApprovalAmtFrom";
        public static string ApprovalAmtTo = "MyWelririxRefundReviewedApprovalAmtTo";

        public override string PreferenceView
        {
            get { return RefundsReviewedPreferenceView; }
        }

        protected override Result InitialLoad()
        {
            InitialLoadEditBox("ebApprovalAmtFrom", ApprovalAmtFrom);
            InitialLoadEditBox("ebApprovalAmtTo", ApprovalAmtTo);
            return base.InitialLoad();
        }

        protected override string PageUrl
        {
            get
            {
                return PagePath + "/SolmeLinRefundsReviewedFilterApplet.ascx";
            }
        }

        /// <summary>
        /// When temporary preferences hold any entries, the amounts come from that dictionary, with
        /// a missing key passed as null; otherwise they come from the edit boxes.
        /// </summary>
        public override Result OnValidate()
        {
            Result result = Result.Success;
            decimal dFromAmount;
            decimal dToAmount;


            if (_tempPreferences != null && _tempPreferences.Count > 0)
            {
                dFromAmount = Converter.ConvertToDecimal(_tempPreferences.ContainsKey(ApprovalAmtFrom) ? _tempPreferences[ApprovalAmtFrom] : null);
                dToAmount = Converter.ConvertToDecimal(_tempPreferences.ContainsKey(ApprovalAmtTo) ? _tempPreferences[ApprovalAmtTo] : null);
            }
            else
            {
                //Adds in the validation for the 'From Amount' is smaller than the 'To Amount'
                dFromAmount = Converter.ConvertToDecimal(GetControlValContaining("ebApprovalAmtFrom"));
                dToAmount = Converter.ConvertToDecimal(GetControlValContaining("ebApprovalAmtTo"));
            }

            // The check runs only when neither amount equals NullDefault.DecimalDefault. Equal
            // bounds fail, so 100 to 100 is rejected while 50 to 100 passes.
            if (dFromAmount != NullDefault.DecimalDefault && dToAmount != NullDefault.DecimalDefault && dFromAmount >= dToAmount)
            {
                //Display error
                return new Result(0, ResultSeverity.Validation, ServerApplication.Strings.LoadLocalString("InvalidRange", typeof(RefundApprovalReviewedListApplet)));
            }
            return result;
        }

        /// <summary>
        /// Stores both amount boxes before the base stores the view selection.
        /// </summary>
        public override Result StorePreferences(Dictionary<string, object> prefs)
        {
            StorePreferenceForControl(prefs, "ebApprovalAmtFrom", ApprovalAmtFrom);
            StorePreferenceForControl(prefs, "ebApprovalAmtTo", ApprovalAmtTo);
            return base.StorePreferences(prefs);
        }
    }
}
