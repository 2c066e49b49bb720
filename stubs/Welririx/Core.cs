// Stand-in for the Welririx framework: the core types (results, converters, defaults, users,
// preferences, local strings, query criteria, paged tables) that the applets call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Prefs;

namespace Welririx.Core
{
    /// <summary>
    /// Stub types that the applets and tests call. Result collects severity-ranked messages and
    /// counts as a success while none is Validation or worse. LocalStrings reads "Class.Id" keys
    /// from a text file on first use. ComponentFactory creates the first concrete class found that
    /// implements an interface, passing the user to its constructor. UserPreferences is an
    /// in-memory dictionary.
    /// </summary>
    public enum ResultSeverity
    {
        Information,
        Validation,
        Error,
        Severe
    }

    public class ResultMessage
    {
        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Text { get; private set; }

        public ResultMessage(long p_lCode, ResultSeverity p_severity, string p_sText)
        {
            Code = p_lCode;
            Severity = p_severity;
            Text = p_sText;
        }

        public override string ToString()
        {
            return Severity + " " + Code + ": " + Text;
        }
    }

    public class Result
    {
        private readonly List<ResultMessage> m_Messages = new List<ResultMessage>();
        private bool m_bNoDataFound;

        public static Result Success
        {
            get { return new Result(); }
        }

        public static Result NoDataFound
        {
            get { return new Result(0, ResultSeverity.Information, "No data found.") { m_bNoDataFound = true }; }
        }

        private Result()
        {
        }

        public Result(object p_source, long p_lCode, ResultSeverity p_severity, string p_sText)
        {
            m_Messages.Add(new ResultMessage(p_lCode, p_severity, p_sText));
        }

        public Result(long p_lCode, ResultSeverity p_severity, string p_sText) : this(null, p_lCode, p_severity, p_sText)
        {
        }

        public static Result operator +(Result p_left, Result p_right)
        {
            Result result = new Result();
            result.m_Messages.AddRange(p_left.m_Messages);
            result.m_Messages.AddRange(p_right.m_Messages);
            result.m_bNoDataFound = p_left.m_bNoDataFound || p_right.m_bNoDataFound;
            return result;
        }

        public bool IsSuccess
        {
            get { return m_Messages.All(m => m.Severity < ResultSeverity.Validation); }
        }

        public bool IsNoDataFound
        {
            get { return m_bNoDataFound; }
        }

        // The code of the most severe message.
        public long Code
        {
            get { return m_Messages.Count == 0 ? 0 : m_Messages.OrderByDescending(m => m.Severity).First().Code; }
        }

        public IList<ResultMessage> Messages
        {
            get { return m_Messages; }
        }
    }

    public static class ServerApplication
    {
        public static IAccessUser CurrentUser { get; internal set; }

        public static LocalStrings Strings { get; } = new LocalStrings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalStrings.txt"));

        public static T NewComponent<T>()
        {
            return (T)ComponentFactory.Create(typeof(T), CurrentUser);
        }
    }

    // Reads the plain strings file: "[ClassName]" sections of "Id=Text" lines.
    public class LocalStrings
    {
        private readonly string m_sPath;
        private Dictionary<string, string> m_Strings;

        public LocalStrings(string p_sPath)
        {
            m_sPath = p_sPath;
        }

        // p_owner is an applet or the Type that names the class.
        public Result LoadLocalString(ref string p_sText, object p_owner, string p_sID, params string[] p_args)
        {
            p_sText = LoadLocalString(p_sID, p_owner);
            if (p_sText == null)
            {
                return new Result(this, 0, ResultSeverity.Error, "Local string " + p_sID + " not found.");
            }
            return Result.Success;
        }

        public string LoadLocalString(string p_sID, object p_owner)
        {
            if (m_Strings == null)
            {
                m_Strings = new Dictionary<string, string>();
                string sSection = NullDefault.StringDefault;
                foreach (string sLine in File.ReadAllLines(m_sPath).Select(l => l.Trim()))
                {
                    int iEquals = sLine.IndexOf('=');
                    if (sLine.StartsWith("["))
                    {
                        sSection = sLine.Trim('[', ']');
                    }
                    else if (iEquals > 0)
                    {
                        m_Strings[sSection + "." + sLine.Substring(0, iEquals)] = sLine.Substring(iEquals + 1);
                    }
                }
            }
            Type type = p_owner as Type ?? p_owner.GetType();
            string sText;
            return m_Strings.TryGetValue(type.Name + "." + p_sID, out sText) ? sText : null;
        }
    }
}

namespace Welririx.Core.Business
{
    public static class NullDefault
    {
        public const string StringDefault = "";
        public const int IntDefault = 0;
        public const decimal DecimalDefault = decimal.MinValue;
        public static readonly DateTime DateTimeDefault = DateTime.MinValue;
    }

    public static class Converter
    {
        public static string CastToString(object p_value)
        {
            return p_value == null ? null : Convert.ToString(p_value);
        }

        public static int CastToInt(object p_value)
        {
            return p_value == null ? NullDefault.IntDefault : Convert.ToInt32(p_value);
        }

        public static int ConvertToInt32(object p_value)
        {
            return CastToInt(p_value);
        }

        public static decimal ConvertToDecimal(object p_value)
        {
            decimal dValue;
            return decimal.TryParse(Convert.ToString(p_value), out dValue) ? dValue : NullDefault.DecimalDefault;
        }
    }

    public interface IComponentCollection : IEnumerable
    {
    }

    // The components an applet keeps by id.
    public class ComponentList
    {
        private readonly Dictionary<string, object> m_Components = new Dictionary<string, object>();

        public void Add(object p_component, string p_sID)
        {
            m_Components[p_sID] = p_component;
        }

        public object GetByID(string p_sID)
        {
            object component;
            return m_Components.TryGetValue(p_sID, out component) ? component : null;
        }
    }

    // Makes the component of a moniker ("Welririx.Billing.RefundApproval" names the interface
    // Welririx.Billing.IRefundApproval) or an interface: the one concrete class of the loaded
    // assemblies that implements it, created for the user.
    public static class ComponentFactory
    {
        public static object Create(string p_sMoniker, IAccessUser p_user)
        {
            int iDot = p_sMoniker.LastIndexOf('.') + 1;
            string sInterface = p_sMoniker.Substring(0, iDot) + "I" + p_sMoniker.Substring(iDot);
            Type type = FindType(sInterface);
            return type == null ? null : Create(type, p_user);
        }

        public static Type FindType(string p_sFullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(p_sFullName)).FirstOrDefault(t => t != null);
        }

        public static object Create(Type p_interface, IAccessUser p_user)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && p_interface.IsAssignableFrom(t));
            return type == null ? null : Activator.CreateInstance(type, p_user);
        }
    }
}

namespace Welririx.Core.AccessControl
{
    public interface IAccessUser
    {
        string Name { get; }
        UserPreferences Preferences { get; }
        bool HasPurchasedServerLicense(string p_sLicense);
    }

    public class AccessUser : IAccessUser
    {
        public AccessUser(string p_sName)
        {
            Name = p_sName;
            Preferences = new UserPreferences();
        }

        public string Name { get; private set; }

        public UserPreferences Preferences { get; private set; }

        // No licence server here: no licence is ever purchased.
        public bool HasPurchasedServerLicense(string p_sLicense)
        {
            return false;
        }
    }
}

namespace Welririx.Core.Prefs
{
    public class UserPreferences
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public object Get(string p_sKey)
        {
            object value;
            return m_Values.TryGetValue(p_sKey, out value) ? value : null;
        }

        public void Set(string p_sKey, object p_value)
        {
            m_Values[p_sKey] = p_value;
        }
    }
}

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        Equal
    }

    public class IDOperativeByCommonID
    {
        public IDOperativeByCommonID(string p_sServer, string p_sCommonID, ComparisonOperator p_operator, object p_value)
        {
            CommonID = p_sCommonID;
            Operator = p_operator;
            Value = p_value;
        }

        public string CommonID { get; private set; }
        public ComparisonOperator Operator { get; private set; }
        public object Value { get; private set; }
    }

    public class DBOperativeCollection : List<IDOperativeByCommonID>
    {
    }
}

namespace Welririx.Core.Data.Paging
{
    // A page of rows; no paging is rebuilt, so AfterPage is never raised.
    public class DataTablePager : DataTable
    {
        public event EventHandler<PagerEventArgs> AfterPage;
    }

    public class PagerEventArgs : EventArgs
    {
        public DataTable Pager { get; }
    }
}
