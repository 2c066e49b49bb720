/*
 * Page class whose Load handler is empty and adds no behaviour.
 */
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class RefundPriority : Welririx.UI.Web.Controls.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {

        }
    }

}
