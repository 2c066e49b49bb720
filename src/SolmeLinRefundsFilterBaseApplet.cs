/*
 * Shared base for the refund filter applets, which fill filter controls from preferences and write
 * them back. InitView stores a dashboard config and a temporary preference dictionary, then swaps
 * in the page at PageUrl. InitialLoad then sets the title, refresh rate and view dropdown,
 * preferring a temporary value over the user's saved one. Both fields are saved, restored and
 * cleared as state values under matching keys. Subclasses add their own edit boxes through
 * InitialLoadEditBox and StorePreferenceForControl.
 */
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Prefs;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web.UI.WebControls;

namespace Welririx.Billing
{
    public abstract class SolmeLinRefundsFilterBaseApplet : ContainedVisualApplet, IMyWelririxPreferenceApplet
    {
        public struct ResultCodesApplet
        {
            public const long NULLComponent = 0;
            public const long NOTreeState = 1;
            public const long FAILEDLoad = 2;
            public const long NOTFOUNDData = 3;
            public const long FAILEDOperation = 4;
            public const long NOControlFound = 005;
        }
        private const string ViewDropDown = "ddbViewSetting";
        private const string LINE_ITEM_SEARCH_APPLET = "Welririx.Billing.LineItemSearchApplet";

        private MyWelririxItemUserConfig _config;
        /// <summary>
        /// Unsaved preference values keyed by preference identifier; a key here wins over the
        /// user's stored preference when controls are filled.
        /// </summary>
        protected Dictionary<string, object> _tempPreferences;

        public abstract string PreferenceView { get; }

        /// <summary>
        /// Expects _config and _tempPreferences to be set already, by InitView or by state restore.
        /// Subclasses fill their own edit boxes first and then call this.
        /// </summary>
        protected override Result InitialLoad()
        {

            ((EditBox)FindControl("eb_DashboardTitle")).Text = this._config.Title;
            ((EditBox)FindControl("eb_DashboardRefresh")).Text = this._config.RefreshRate.ToString();

            // Set Page to preferences
            DropDownBox dropdown = FindControl<DropDownBox>(ViewDropDown);
            if (dropdown != null)
            {
                if (_tempPreferences.ContainsKey(PreferenceView))
                {
                    dropdown.SelectedValue = _tempPreferences[PreferenceView].ToString();
                }
                else
                {
                    // Falls back to the saved user preference only when no temporary value exists;
                    // if neither exists, the dropdown keeps its default.
                    if (this.CurrentUser.Preferences.Get(PreferenceView) != null)
                    {
                        dropdown.SelectedValue = this.CurrentUser.Preferences.Get(PreferenceView).ToString();
                    }
                }
            }

            return base.InitialLoad();
        }

        /// <summary>
        /// Subclasses that do not override this, such as the submitted and to-review filters, load
        /// this shared page.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/SolmeLinRefundsFilterApplet.ascx";
            }
        }

        /// <summary>
        /// Adds or overwrites the control's value under the preference key. With prefs {X:"10"}, a
        /// reading of "25" gives {X:"25"}, but a null reading keeps "10".
        /// </summary>
        protected void StorePreferenceForControl(Dictionary<string, object> prefs, string controlId, string perferenceIdentifier)
        {
            string setting = Converter.CastToString(GetControlValContaining(controlId));
            if (setting != null)
            {
                if (prefs.ContainsKey(perferenceIdentifier))
                {
                    prefs[perferenceIdentifier] = setting;
                }
                else
                {
                    prefs.Add(perferenceIdentifier, setting);
                }
            }
        }

        /// <summary>
        /// Fills an edit box with the same precedence as the view dropdown: temporary value first,
        /// then saved user preference. A missing box is skipped.
        /// </summary>
        protected void InitialLoadEditBox(string editBoxId, string preferenceIdentifier)
        {
            EditBox editBox = FindControl<EditBox>(editBoxId);
            if (editBox != null)
            {
                if (_tempPreferences.ContainsKey(preferenceIdentifier))
                {
                    editBox.Text = _tempPreferences[preferenceIdentifier].ToString();
                }
                else
                {
                    if (this.CurrentUser.Preferences.Get(preferenceIdentifier) != null)
                    {
                        editBox.Text = this.CurrentUser.Preferences.Get(preferenceIdentifier).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before the view loads, since InitialLoad and the state methods depend on
        /// both fields it sets.
        /// </summary>
        public Result InitView(MyWelririxItemUserConfig config, Dictionary<string, object> tempPreferences)
        {
            this._config = config;
            this._tempPreferences = tempPreferences;
            return SwapView("UserControlContainer1", PageUrl);
        }

        /// <summary>
        /// These keys must match those in RetrieveStateSettings and CleanUpStateSettings.
        /// </summary>
        protected override void SaveStateSettings()
        {
            SaveStateValue("dashboardConfig", this._config);
            SaveStateValue("temppref", this._tempPreferences);

            base.SaveStateSettings();
        }

        protected override Result RetrieveStateSettings()
        {
            this._config = (MyWelririxItemUserConfig)GetStateValue("dashboardConfig");
            this._tempPreferences = GetStateValue<Dictionary<string, object>>("temppref");

            return base.RetrieveStateSettings();
        }

        protected override void CleanUpStateSettings()
        {
            ClearStateValue("dashboardConfig");
            ClearStateValue("temppref");
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Opens the line item search as a child applet for refunds, passing the current refund
        /// type text; OnRefundTypePopupClose receives the result. An exception becomes a
        /// FAILEDOperation error rather than being rethrown.
        /// </summary>
        public Result OnClickLineItemSetup()
        {
            Result result = Result.Success;

            try
            {
                String lineilemType = Converter.CastToString(GetControlValContaining("ebRefundType"));
                result += CallChildApplet(LINE_ITEM_SEARCH_APPLET,
                    new EventDelegate(this.OnRefundTypePopupClose), LineItemSetupTypeIndicator.Refund, lineilemType, true);
            }
            catch
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation,
                    ResultSeverity.Error, "Operation failed while calling the child applet.");
            }

            return result;

        }

        public Result OnRefundTypePopupClose(params object[] arrInfo)
        {
            Result result = Result.Success;

            // Expects the first argument to be a GridState. With no arguments or no selected rows,
            // nothing changes and success is returned.
            if (arrInfo != null && 0 < arrInfo.Length)
            {
                GridState gridState = (GridState)arrInfo[0];

                if (0 < gridState.SelectedRows.Count)
                {
                    // Only the first selected row's LineItemSetup.Code is used, written into the
                    // control named by VContext.SourceID.
                    String lineilemType = Converter.CastToString(gridState.SelectedRows[0].Cells["LineItemSetup.Code"].Value);

                    result += SetControlValue(VContext.SourceID, lineilemType);

                }
            }
            return result;
        }

        /// <summary>
        /// Stores the view dropdown selection; subclasses call this after storing their own fields.
        /// Always returns success, even when nothing was stored.
        /// </summary>
        public virtual Result StorePreferences(Dictionary<string, object> prefs)
        {
            String setting = GetControlValContaining<String>(ViewDropDown);
            if (setting != null)
            {
                if (prefs.ContainsKey(PreferenceView))
                {
                    prefs[PreferenceView] = setting;
                }
                else
                {
                    prefs.Add(PreferenceView, setting);
                }
            }

            return Result.Success;
        }
    }
}
