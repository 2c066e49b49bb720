// Stand-in for the Welririx framework: the web controls, the page commands, the grids and their
// posted states, and the menu commands of a to-do list.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls
{
    public class Page : System.Web.UI.Page
    {
        internal Welririx.UI.Web.AppletHost m_Host;

        // What the host would send to the browser lands in the session's log.
        public Result AddCommand(Command p_command)
        {
            return m_Host.Show(p_command);
        }

        internal void RaiseInitAndLoad()
        {
            OnInit(EventArgs.Empty);
            OnLoad(EventArgs.Empty);
        }
    }

    public class InfoViewerPage : Page
    {
    }

    public class EditBox : WebControl
    {
        public enum TextFormats
        {
            Currency,
            Date,
            DateTime,
            DateTimeShortPattern
        }

        public string Text { get; set; }
    }

    public class DropDownBox : WebControl
    {
        public string SelectedValue { get; set; }
    }

    public class Button : WebControl
    {
    }

    public class GroupArea : WebControl
    {
        public string Title { get; set; }
    }

    public class HTMLComments : WebControl
    {
    }

    public class UserControlContainer : WebControl
    {
    }

    public class NavigationBar : WebControl
    {
    }

    public abstract class Command
    {
    }

    public class CmdSetControlValue : Command
    {
        public CmdSetControlValue(string p_sControlID, object p_value)
        {
            ControlID = p_sControlID;
            Value = p_value;
        }

        public string ControlID { get; private set; }
        public object Value { get; private set; }

        public override string ToString()
        {
            return "value " + ControlID + " = " + Value;
        }
    }

    public class CmdSetControlAttribute : Command
    {
        private readonly string m_sControlID;
        private readonly string m_sAttribute;
        private readonly object m_value;

        public CmdSetControlAttribute(string p_sControlID, string p_sAttribute, object p_value)
        {
            m_sControlID = p_sControlID;
            m_sAttribute = p_sAttribute;
            m_value = p_value;
        }

        public override string ToString()
        {
            return "attribute " + m_sControlID + "." + m_sAttribute + " = " + m_value;
        }
    }

    public class CmdSetInternalButtonDisabled : Command
    {
        private readonly string m_sButtonID;
        private readonly bool m_bDisabled;

        public CmdSetInternalButtonDisabled(string p_sButtonID, bool p_bDisabled)
        {
            m_sButtonID = p_sButtonID;
            m_bDisabled = p_bDisabled;
        }

        public override string ToString()
        {
            return "button " + m_sButtonID + (m_bDisabled ? " disabled" : " enabled");
        }
    }

    public class CmdSetPageState : Command
    {
        private readonly bool m_bChanged;

        public CmdSetPageState(bool p_bChanged)
        {
            m_bChanged = p_bChanged;
        }

        public override string ToString()
        {
            return "page state changed = " + m_bChanged;
        }
    }

    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxType
        {
            Information
        }

        private readonly string m_sMessage;

        public CmdShowMessageBox(string p_sMessage, MessageBoxType p_type)
        {
            m_sMessage = p_sMessage;
        }

        public override string ToString()
        {
            return "message box: " + m_sMessage;
        }
    }

    public class MenuCommand
    {
        public MenuCommand(string p_sCaption, string p_sMethod)
        {
            Caption = p_sCaption;
            Method = p_sMethod;
        }

        public string Caption { get; private set; }
        public string Method { get; private set; }
    }

    public class MenuCommandCollection : List<MenuCommand>
    {
    }

    public enum DataType
    {
        Currency,
        DateTime,
        Decimal,
        Double,
        Int,
        Int32,
        Int64,
        Integer,
        Key,
        LocalKey,
        Money,
        String,
        StringNoCase,
        Text
    }

    public enum GridColumnSortMethod
    {
        None,
        Lookup
    }

    public class GridColumn
    {
        public GridColumn(string p_sName, string p_sCaption)
        {
            Name = p_sName;
            Caption = p_sCaption;
        }

        public string Name { get; private set; }
        public string Caption { get; private set; }
        public string Bind { get; set; }
        public DataType DataType { get; set; }
        public int DecimalPlaces { get; set; }
        public EditBox.TextFormats Format { get; set; }
        public bool HideAlways { get; set; }
        public bool ShowAsHTML { get; set; }
        public GridColumnSortMethod SortMethod { get; set; }
        public string SortProviderAs { get; set; }
        public string ToolTip { get; set; }
        public bool UseHTMLEditor { get; set; }
        public Unit Width { get; set; }
        public string Zoom { get; set; }
        public int ZoomAccessID { get; set; }
        public string ZoomColumn { get; set; }
        public string ZoomRule { get; set; }
    }

    public class Grid
    {
        public Grid()
        {
            State = new GridState(Columns);
        }

        public string ID { get; set; }
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public string KeyColumn { get; set; }
        public bool MultiSelect { get; set; }
        public string SortColumn { get; set; }
        public bool SortAscending { get; set; }

        // The rows, as the host posts them back once the grid is shown.
        internal GridState State { get; private set; }

        public Result AddData(DataTable p_data)
        {
            return State.AddData(p_data);
        }

        public Result AddData(IComponentCollection p_components)
        {
            return State.AddData(p_components);
        }
    }

    // What the browser posts back for a grid: its rows and the ones the user selected.
    public class GridState
    {
        public class GridCell
        {
            public object Value { get; set; }
        }

        public class GridRow
        {
            public Dictionary<string, GridCell> Cells { get; } = new Dictionary<string, GridCell>();
        }

        public GridState(List<GridColumn> p_columns)
        {
            Columns = p_columns;
        }

        public List<GridColumn> Columns { get; private set; }
        public List<GridRow> Rows { get; } = new List<GridRow>();
        public List<GridRow> SelectedRows { get; } = new List<GridRow>();
        public string PrimaryColumn { get; set; }
        public string LastZoomColumn { get; set; }

        public object SelectedKey
        {
            get { return SelectedRows.Count == 0 ? null : SelectedRows[0].Cells[PrimaryColumn].Value; }
        }

        public Result AddData(DataTable p_data)
        {
            Rows.Clear();
            foreach (DataRow dataRow in p_data.Rows)
            {
                GridRow row = new GridRow();
                foreach (DataColumn column in p_data.Columns)
                {
                    row.Cells[column.ColumnName] = new GridCell { Value = dataRow.IsNull(column) ? null : dataRow[column] };
                }
                Rows.Add(row);
            }
            return Result.Success;
        }

        // A row per component, each column's value read from its Bind path.
        public Result AddData(IComponentCollection p_components)
        {
            Rows.Clear();
            foreach (object component in p_components)
            {
                GridRow row = new GridRow();
                foreach (GridColumn column in Columns)
                {
                    row.Cells[column.Name] = new GridCell { Value = column.Bind == null ? null : ReadBindPath(component, column.Bind) };
                }
                Rows.Add(row);
            }
            return Result.Success;
        }

        public Result ClearSelections()
        {
            SelectedRows.Clear();
            return Result.Success;
        }

        // A Bind path names the component first, then its properties: "RefundApproval.Refund.RefundKey".
        public static object ReadBindPath(object p_component, string p_sBind)
        {
            object value = p_component;
            foreach (string sProperty in p_sBind.Split('.').Skip(1))
            {
                value = value == null ? null : value.GetType().GetProperty(sProperty).GetValue(value);
            }
            return value;
        }
    }
}
