// Stand-in for the Welririx framework: the wider product's line item search, which the filter
// settings open to pick a refund type. Here the code typed when closing it is the one picked.
using System.Collections.Generic;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public enum LineItemSetupTypeIndicator
    {
        Refund
    }

    public class LineItemSearchApplet : ChildVisualApplet
    {
        public Result InitView(LineItemSetupTypeIndicator p_type, string p_sCode, bool p_bSingleSelect)
        {
            return Result.Success;
        }

        // The picked code goes back to the caller as the selected row of the search grid.
        public override Result CloseModalView(object[] p_values)
        {
            GridState picked = new GridState(new List<GridColumn>());
            if (p_values.Length > 0)
            {
                GridState.GridRow row = new GridState.GridRow();
                row.Cells["LineItemSetup.Code"] = new GridState.GridCell { Value = p_values[0] };
                picked.Rows.Add(row);
                picked.SelectedRows.Add(row);
            }
            return base.CloseModalView(new object[] { picked });
        }
    }
}
