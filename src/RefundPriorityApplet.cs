/*
 * InitView opens RefundPriority.aspx in a modal window, and OnClickSavePriority closes that view,
 * handing back the ebPriority value as its only argument. A private helper loads a localized
 * message by ID and shows it in a message box.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class RefundPriorityApplet : Welririx.UI.Web.ChildVisualApplet
    {
        private const int m_WIDTH = 300;
        private const int m_HEIGHT = 70;

        protected override string PageUrl
        {
            get
            {
                // The URL is built from base.PagePath, so a path of /Billing gives
                // /Billing/RefundPriority.aspx.
                return base.PagePath + "/RefundPriority.aspx";
            }
        }


        public RefundPriorityApplet()
        {
        }


        public Result InitView()
        {
            Result result = Result.Success;

            string sTitle = "Approval Priority";

            // The result starts as Success, so the returned value reflects only the outcome of
            // opening the window.
            result += base.OpenModalWindow(PageUrl, 550, 350, sTitle);
            return result;

        }


        public Result OnClickSavePriority()
        {
            // A one-element array carries the raw ebPriority value to the caller of the modal
            // view.
            object[] args = new object[1]; 
            args[0] = GetControlValue("ebPriority");

            return this.CloseModalView(args);



        }



        private Result DisplayMessage(string p_sMsgID, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType p_msgType)
        {

            Result result = Result.Success;

            string sMessage = NullDefault.StringDefault;
            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref sMessage, this, p_sMsgID, new string[] { });
            }
            // The message box opens only if loading succeeded and produced a non-empty string.
            if (result.IsSuccess && sMessage != null && sMessage.Length > 0)
            {
                result += OpenMessageBox(sMessage, p_msgType);
            }

            return result;
        }



    }
}
