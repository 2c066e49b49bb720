// Stand-in for the Welririx framework: the applet base classes and the interfaces of the
// dashboard's to-do lists and filter settings. The AppletHost drives them as the host does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] p_parameters);
}

namespace Welririx.UI.Web
{
    // The values the browser posts: control id -> value, a list's grid -> its GridState.
    public class ViewContext
    {
        public Hashtable ControlValues { get; } = new Hashtable();
        public string SourceID { get; set; }
    }

    public interface IToDoList
    {
        Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters);
        Result PopulateToDoListActionCommands(MenuCommandCollection p_commands);
        Result ZoomToDoListGrid(string p_sGridId);
    }

    public interface IMyWelririxPreferenceApplet
    {
        Result OnValidate();
        Result StorePreferences(Dictionary<string, object> p_prefs);
    }

    public class MyWelririxItemUserConfig
    {
        public string Title { get; set; }
        public int RefreshRate { get; set; }
    }

    // What the host keeps for an applet between calls: each call gets a new applet object, as a web request does.
    internal class AppletFrame
    {
        public Type Class;
        public AppletHost Host;
        public AppletFrame Parent;
        public EventDelegate Callback;
        public bool ViewOpened;
        public Page Page;
        public readonly ComponentList CompList = new ComponentList();
        // The controls of the applet's views, each with the container its view was swapped into.
        public readonly List<KeyValuePair<string, WebControl>> Controls = new List<KeyValuePair<string, WebControl>>();

        public VisualApplet NewApplet()
        {
            VisualApplet applet = (VisualApplet)Activator.CreateInstance(Class);
            applet.m_Frame = this;
            return applet;
        }
    }

    public abstract class VisualApplet
    {
        internal AppletFrame m_Frame;

        internal AppletHost Host
        {
            get { return m_Frame.Host; }
        }

        protected virtual string PageUrl
        {
            get { return null; }
        }

        protected string PagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views"); }
        }

        public IAccessUser CurrentUser
        {
            get { return Host.User; }
        }

        public ComponentList CompList
        {
            get { return m_Frame.CompList; }
        }

        public ViewContext VContext
        {
            get { return Host.Context; }
        }

        public Page Page
        {
            get { return m_Frame.Page ?? (m_Frame.Page = new Page { m_Host = Host }); }
        }

        public LocalStrings Strings
        {
            get { return ServerApplication.Strings; }
        }

        protected internal virtual Result SetDefaultValues()
        {
            return Result.Success;
        }

        public virtual Result InitView()
        {
            return Result.Success;
        }

        protected internal virtual Result InitialLoad()
        {
            return Result.Success;
        }

        protected internal virtual Result RetrieveStateSettings()
        {
            return Result.Success;
        }

        protected internal virtual void SaveStateSettings()
        {
        }

        protected internal virtual void CleanUpStateSettings()
        {
        }

        public void SaveStateValue(string p_sKey, object p_value)
        {
            Host.StateOf(this)[p_sKey] = p_value;
        }

        public object GetStateValue(string p_sKey)
        {
            object value;
            return Host.StateOf(this).TryGetValue(p_sKey, out value) ? value : null;
        }

        public T GetStateValue<T>(string p_sKey)
        {
            object value = GetStateValue(p_sKey);
            return value is T ? (T)value : default(T);
        }

        public void ClearStateValue(string p_sKey)
        {
            Host.StateOf(this).Remove(p_sKey);
        }

        public object GetControlValue(string p_sControlID)
        {
            return VContext.ControlValues[p_sControlID];
        }

        // The first posted value whose key contains the id.
        public object GetControlValueContaining(string p_sControlID)
        {
            foreach (DictionaryEntry entry in VContext.ControlValues)
            {
                if (((string)entry.Key).Contains(p_sControlID))
                {
                    return entry.Value;
                }
            }
            return null;
        }

        public object GetControlValContaining(string p_sControlID)
        {
            return GetControlValueContaining(p_sControlID);
        }

        public T GetControlValContaining<T>(string p_sControlID)
        {
            object value = GetControlValueContaining(p_sControlID);
            return value is T ? (T)value : default(T);
        }

        public string GetDecoratedName(string p_sControlID)
        {
            return p_sControlID;
        }

        public object NewComponent(string p_sMoniker, IAccessUser p_user)
        {
            return ComponentFactory.Create(p_sMoniker, p_user);
        }

        public T NewComponent<T>(IAccessUser p_user)
        {
            return (T)ComponentFactory.Create(typeof(T), p_user);
        }

        public string LoadLocalString(string p_sID)
        {
            return Strings.LoadLocalString(p_sID, this);
        }

        public Result OpenMessageBox(string p_sMessage, CmdShowMessageBox.MessageBoxType p_type = CmdShowMessageBox.MessageBoxType.Information)
        {
            return Page.AddCommand(new CmdShowMessageBox(p_sMessage, p_type));
        }

        public Result SetControlValue(string p_sControlID, object p_value)
        {
            return Page.AddCommand(new CmdSetControlValue(p_sControlID, p_value));
        }

        // A "Bind" attribute binds the control: the host shows the value at that path.
        public Result SetControlAttribute(string p_sControlID, string p_sAttribute, object p_value)
        {
            Result result = Page.AddCommand(new CmdSetControlAttribute(p_sControlID, p_sAttribute, p_value));
            if (p_sAttribute == "Bind")
            {
                Host.ShowBound(this, p_sControlID, (string)p_value);
            }
            return result;
        }

        public Result OpenWindow(string p_sUrl, int p_iWidth, int p_iHeight)
        {
            return Host.OpenView(m_Frame, null, p_sUrl, "window " + p_iWidth + "x" + p_iHeight);
        }

        public Result OpenModalWindow(string p_sUrl, int p_iWidth, int p_iHeight, string p_sTitle)
        {
            return Host.OpenView(m_Frame, null, p_sUrl, "modal window " + p_iWidth + "x" + p_iHeight + " \"" + p_sTitle + "\"");
        }

        public Result SwapView(string p_sContainer, string p_sUrl)
        {
            return Host.OpenView(m_Frame, p_sContainer, p_sUrl, "view in " + p_sContainer);
        }

        public Result CallChildApplet(string p_sClassName, EventDelegate p_callback, params object[] p_args)
        {
            return Host.Start(m_Frame, p_sClassName, p_callback, p_args);
        }

        public virtual Result CloseModalView(object[] p_values)
        {
            return Host.CloseApplet(m_Frame, p_values);
        }

        public System.Web.UI.Control FindControl(string p_sControlID)
        {
            return m_Frame.Controls.Select(c => c.Value).FirstOrDefault(c => c.ID == p_sControlID);
        }

        public T FindControl<T>(string p_sControlID) where T : System.Web.UI.Control
        {
            return FindControl(p_sControlID) as T;
        }
    }

    public abstract class ChildVisualApplet : VisualApplet
    {
    }

    public abstract class ContainedVisualApplet : VisualApplet
    {
        public virtual Result OnValidate()
        {
            return Result.Success;
        }
    }

    // A window showing one record of a list, with next / previous through the list's rows.
    public abstract class InfoViewerApplet : VisualApplet
    {
        public bool PerformToWindow { get; set; }

        public virtual Result InfoNextButtonClicked(object p_key, bool p_bWindowClosed)
        {
            return Navigate(p_key, 1, p_bWindowClosed);
        }

        public virtual Result InfoPreviousButtonClicked(object p_key, bool p_bWindowClosed)
        {
            return Navigate(p_key, -1, p_bWindowClosed);
        }

        public virtual Result DefaultClearRule()
        {
            return Result.Success;
        }

        // Without a key: the key of the row after (before) the current one; with a key: show that record.
        private Result Navigate(object p_key, int p_iStep, bool p_bWindowClosed)
        {
            if (!string.IsNullOrEmpty(Converter.CastToString(p_key)))
            {
                SaveStateValue("InfoViewerInitVal", p_key);
                return Host.LoadView(this);
            }
            string sGridName = GetStateValue("InfoViewerGridName") as string;
            GridState grid = sGridName == null ? null : VContext.ControlValues[sGridName] as GridState;
            if (grid == null)
            {
                return Result.Success;
            }
            string sColumn = Converter.CastToString(GetStateValue("LastZoomColumn"));
            string sCurrent = Converter.CastToString(GetStateValue("InfoViewerInitVal"));
            int iRow = grid.Rows.FindIndex(r => Converter.CastToString(r.Cells[sColumn].Value) == sCurrent) + p_iStep;
            if (iRow < 0 || iRow >= grid.Rows.Count)
            {
                return Result.Success;
            }
            object key = grid.Rows[iRow].Cells[sColumn].Value;
            return p_iStep > 0 ? InfoNextButtonClicked(key, p_bWindowClosed) : InfoPreviousButtonClicked(key, p_bWindowClosed);
        }
    }
}
