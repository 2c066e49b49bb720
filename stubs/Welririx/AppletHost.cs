// Stand-in for the Welririx framework: the host of one signed-in user's session. It starts
// applets, reads their views, wraps every call in the applet's state settings, keeps the posted
// values and the dashboard's lists, and writes what the browser would show into the session's log.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    public class AppletHost
    {
        private readonly Dictionary<string, Dictionary<string, object>> m_State = new Dictionary<string, Dictionary<string, object>>();
        // The open windows and child screens; the last one is in front.
        private readonly List<AppletFrame> m_Windows = new List<AppletFrame>();
        // The dashboard's lists by class name, and the names their grids are posted under.
        private readonly Dictionary<string, AppletFrame> m_Lists = new Dictionary<string, AppletFrame>();
        private readonly Dictionary<string, string> m_GridNames = new Dictionary<string, string>();
        private string m_sCurrentList;

        public AppletHost(IAccessUser p_user)
        {
            User = p_user;
            ServerApplication.CurrentUser = p_user;
        }

        public IAccessUser User { get; private set; }

        public ViewContext Context { get; } = new ViewContext();

        public List<string> Log { get; } = new List<string>();

        // The name the grid of the list shown last is posted under.
        public string CurrentGridName
        {
            get { return m_sCurrentList == null ? null : m_GridNames[m_sCurrentList]; }
        }

        public GridState CurrentGrid
        {
            get { return m_sCurrentList == null ? null : (GridState)Context.ControlValues[CurrentGridName]; }
        }

        private AppletFrame Front
        {
            get { return m_Windows.Count > 0 ? m_Windows.Last() : m_Lists[m_sCurrentList]; }
        }

        public Result Start(string p_sClassName, params object[] p_args)
        {
            return Start(null, p_sClassName, null, p_args);
        }

        public Result ShowToDoList(string p_sClassName)
        {
            AppletFrame frame = new AppletFrame { Class = ComponentFactory.FindType(p_sClassName), Host = this };
            Result result = StartApplet(frame, new object[0]);
            Grid grid = new Grid();
            result += Run(frame, a => ((IToDoList)a).InitializeToDoListGrid(grid, User, new StringDictionary()));
            MenuCommandCollection commands = new MenuCommandCollection();
            result += Run(frame, a => ((IToDoList)a).PopulateToDoListActionCommands(commands));

            int iItem = m_Lists.Keys.ToList().IndexOf(p_sClassName);
            string sGridName = "ToDo" + (iItem < 0 ? m_Lists.Count + 1 : iItem + 1) + "_" + grid.ID;
            grid.State.PrimaryColumn = grid.KeyColumn;
            Context.ControlValues[sGridName] = grid.State;
            m_Lists[p_sClassName] = frame;
            m_GridNames[p_sClassName] = sGridName;
            m_sCurrentList = p_sClassName;
            Log.Add("list " + sGridName + ": " + string.Join(" | ", commands.Select(c => c.Caption + " (" + c.Method + ")")));
            return result;
        }

        public Result OpenPreferences(string p_sClassName, string p_sTitle, int p_iRefreshRate)
        {
            MyWelririxItemUserConfig config = new MyWelririxItemUserConfig { Title = p_sTitle, RefreshRate = p_iRefreshRate };
            return Start(p_sClassName, config, new Dictionary<string, object>());
        }

        // Saving the front filter applet: its settings go into the user's preferences when they are valid.
        public Result SavePreferences()
        {
            AppletFrame frame = Front;
            Dictionary<string, object> prefs = new Dictionary<string, object>();
            Result result = Run(frame, a =>
            {
                Result validation = ((IMyWelririxPreferenceApplet)a).OnValidate();
                return validation.IsSuccess ? validation + ((IMyWelririxPreferenceApplet)a).StorePreferences(prefs) : validation;
            });
            if (result.IsSuccess)
            {
                foreach (KeyValuePair<string, object> pref in prefs)
                {
                    User.Preferences.Set(pref.Key, pref.Value);
                }
                result += CloseApplet(frame, new object[0]);
            }
            return result;
        }

        public void Post(string p_sControlID, object p_value)
        {
            Context.ControlValues[p_sControlID] = p_value;
            Context.SourceID = p_sControlID;
        }

        public void Select(params string[] p_keys)
        {
            GridState grid = CurrentGrid;
            grid.ClearSelections();
            grid.SelectedRows.AddRange(p_keys.SelectMany(k => grid.Rows.Where(r => Converter.CastToString(r.Cells[grid.PrimaryColumn].Value) == k)));
        }

        // A handler of the front applet; a list's handlers get its grid name first.
        public Result Call(string p_sMethod, params object[] p_args)
        {
            object[] args = m_Windows.Count == 0 ? new object[] { CurrentGridName }.Concat(p_args).ToArray() : p_args;
            return Run(Front, a => Invoke(a, p_sMethod, args));
        }

        public Result Next()
        {
            return Run(Front, a => ((InfoViewerApplet)a).InfoNextButtonClicked(NullDefault.StringDefault, false));
        }

        public Result Previous()
        {
            return Run(Front, a => ((InfoViewerApplet)a).InfoPreviousButtonClicked(NullDefault.StringDefault, false));
        }

        public Result Close(params object[] p_values)
        {
            return Front.NewApplet().CloseModalView(p_values);
        }

        internal Dictionary<string, object> StateOf(VisualApplet p_applet)
        {
            string sClass = p_applet.GetType().FullName;
            if (!m_State.ContainsKey(sClass))
            {
                m_State[sClass] = new Dictionary<string, object>();
            }
            return m_State[sClass];
        }

        internal Result Show(Command p_command)
        {
            CmdSetControlValue setValue = p_command as CmdSetControlValue;
            if (setValue != null)
            {
                // The browser posts the new value from now on.
                Context.ControlValues[setValue.ControlID] = setValue.Value;
            }
            Log.Add(p_command.ToString());
            return Result.Success;
        }

        internal void ShowBound(VisualApplet p_applet, string p_sControlID, string p_sBind)
        {
            object value = GridState.ReadBindPath(p_applet.CompList.GetByID(p_sBind.Split('.')[0]), p_sBind);
            Log.Add("show " + p_sControlID + " = " + value);
        }

        // Starts an applet by its full class name; a screen of the wider product that is not here is only recorded.
        internal Result Start(AppletFrame p_parent, string p_sClassName, EventDelegate p_callback, object[] p_args)
        {
            Log.Add("start " + p_sClassName + "(" + string.Join(", ", p_args) + ")");
            Type type = ComponentFactory.FindType(p_sClassName);
            if (type == null)
            {
                return Result.Success;
            }
            AppletFrame frame = new AppletFrame { Class = type, Host = this, Parent = p_parent, Callback = p_callback };
            Result result = StartApplet(frame, p_args);
            if (result.IsSuccess)
            {
                m_Windows.Add(frame);
            }
            return result;
        }

        internal Result CloseApplet(AppletFrame p_frame, object[] p_values)
        {
            Result result = Result.Success;
            m_Windows.Remove(p_frame);
            p_frame.NewApplet().CleanUpStateSettings();
            foreach (WebControl control in p_frame.Controls.Select(c => c.Value))
            {
                Context.ControlValues.Remove(control.ID);
            }
            Log.Add("close " + p_frame.Class.Name + "(" + string.Join(", ", p_values) + ")");
            if (p_frame.Callback != null)
            {
                MethodInfo callback = p_frame.Callback.Method;
                result += Run(p_frame.Parent, a => ((EventDelegate)Delegate.CreateDelegate(typeof(EventDelegate), a, callback))(p_values));
            }
            return result;
        }

        // Reads the markup at the url: the class its directive inherits and a control for each server tag.
        internal Result OpenView(AppletFrame p_frame, string p_sContainer, string p_sUrl, string p_sHow)
        {
            Log.Add("open " + Path.GetFileName(p_sUrl) + " (" + p_sHow + ")");
            if (!File.Exists(p_sUrl))
            {
                return new Result(this, 0, ResultSeverity.Error, "View not found: " + p_sUrl);
            }
            string sMarkup = File.ReadAllText(p_sUrl);
            Match directive = Regex.Match(sMarkup, "<%@\\s*(Page|Control)[^>]*Inherits=\"([^\"]+)\"");
            if (directive.Success)
            {
                Page page = Activator.CreateInstance(ComponentFactory.FindType(directive.Groups[2].Value)) as Page;
                if (page != null)
                {
                    page.m_Host = this;
                    p_frame.Page = page;
                    page.RaiseInitAndLoad();
                }
            }
            p_frame.Controls.RemoveAll(c => c.Key == p_sContainer);
            foreach (Match tag in Regex.Matches(sMarkup, "<\\w+:(\\w+)([^>]*)>"))
            {
                Dictionary<string, string> attributes = Regex.Matches(tag.Groups[2].Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(a => a.Groups[1].Value, a => a.Groups[2].Value);
                if (attributes.ContainsKey("runat"))
                {
                    WebControl control = (WebControl)Activator.CreateInstance(typeof(Page).Assembly.GetType("Welririx.UI.Web.Controls." + tag.Groups[1].Value));
                    control.ID = attributes["ID"];
                    foreach (KeyValuePair<string, string> attribute in attributes.Where(a => a.Key != "ID" && a.Key != "runat"))
                    {
                        control.Attributes[attribute.Key] = attribute.Value;
                    }
                    p_frame.Controls.Add(new KeyValuePair<string, WebControl>(p_sContainer, control));
                }
            }
            p_frame.ViewOpened = true;
            return Result.Success;
        }

        // Loads the applet's window: InitialLoad, then what its controls show.
        internal Result LoadView(VisualApplet p_applet)
        {
            Result result = p_applet.InitialLoad();
            foreach (WebControl control in p_applet.m_Frame.Controls.Select(c => c.Value).ToList())
            {
                string sBind = control.Attributes["Bind"];
                object value = control is EditBox ? ((EditBox)control).Text : control is DropDownBox ? ((DropDownBox)control).SelectedValue : null;
                if (sBind != null)
                {
                    ShowBound(p_applet, control.ID, sBind);
                }
                else if (!string.IsNullOrEmpty((string)value))
                {
                    Log.Add("show " + control.ID + " = " + value);
                }
            }
            return result;
        }

        // Start: SetDefaultValues, the InitView that takes the arguments, then InitialLoad when a view was opened.
        private Result StartApplet(AppletFrame p_frame, object[] p_args)
        {
            VisualApplet applet = p_frame.NewApplet();
            Result result = applet.SetDefaultValues();
            result += Invoke(applet, "InitView", p_args);
            if (result.IsSuccess && p_frame.ViewOpened)
            {
                result += LoadView(applet);
            }
            applet.SaveStateSettings();
            return result;
        }

        // A later call: a new applet object, wrapped in its state settings.
        private Result Run(AppletFrame p_frame, Func<VisualApplet, Result> p_call)
        {
            VisualApplet applet = p_frame.NewApplet();
            Result result = applet.RetrieveStateSettings();
            result += p_call(applet);
            applet.SaveStateSettings();
            return result;
        }

        // Calls the public method of that name whose parameters take the arguments.
        private static Result Invoke(object p_target, string p_sMethod, object[] p_args)
        {
            MethodInfo method = p_target.GetType().GetMethods().FirstOrDefault(m => m.Name == p_sMethod
                && m.GetParameters().Length == p_args.Length
                && m.GetParameters().Zip(p_args, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(b => b));
            if (method == null)
            {
                return new Result(p_target, 0, ResultSeverity.Error, "No method " + p_sMethod + " takes (" + string.Join(", ", p_args) + ").");
            }
            try
            {
                return (Result)method.Invoke(p_target, p_args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
