// A short example that does the Welririx host's part and no more. It reads one command
// a line from standard input, does what the host does for it and prints what the host would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using NSXRefundApproval.Server.Business.RefundApproval;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace RefundApprovalHost
{
    /// <summary>
    /// Runs a host session from a script on standard input. Each line becomes one host call, then
    /// this prints the host's new log lines, the result messages and, for some commands, the
    /// current list.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Goes to standard error when the argument count is wrong. It is also the message of the
        /// exception for an unknown command, which Main prints after "failed: ".
        /// </summary>
        private const string m_USAGE = @"usage: mono RefundApprovalHost.exe DATAFILE, then one command a line:
  user NAME                 sign in as NAME
  todo APPLET               show a to-do list (its menu and grid)
  prefs APPLET [TITLE [N]]  open a dashboard filter applet
  open APPLET [ARGS...]     start any applet as the host does
  select KEY[,KEY...]       select rows of the current list by key
  set CONTROL VALUE         post a control value (also the source of the next call)
  do METHOD [ARGS...]       call a handler of the front applet
  next | prev               info viewer navigation
  save                      save the open filter applet's settings
  close [VALUES...]         close the front window or child screen, handing back VALUES";

        /// <summary>
        /// Kept across sign-ins, so signing in again under a name already used reuses the same
        /// AccessUser object.
        /// </summary>
        private static readonly Dictionary<string, AccessUser> m_Users = new Dictionary<string, AccessUser>();
        /// <summary>
        /// Null until the first user command, and every other command throws until then.
        /// </summary>
        private static AppletHost m_Host;

        /// <summary>
        /// Returns 2 unless given exactly one argument, otherwise 0 when input ends. A failing
        /// command neither stops the loop nor changes the exit code.
        /// </summary>
        public static int Main(string[] p_args)
        {
            if (p_args.Length != 1)
            {
                Console.Error.WriteLine(m_USAGE);
                return 2;
            }
            // Fixes the culture so that int.Parse and the "d" date format used in Show behave
            // alike on every machine, giving dates as M/d/yyyy.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            RefundData.Open(p_args[0]);

            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                // Text after the first # is dropped, and the rest splits on spaces with empty
                // entries removed. So "open  X # note" gives ["open", "X"], and a blank or
                // comment-only line is skipped without an echo.
                string[] words = sLine.Split('#')[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                // The echo keeps any # comment.
                Console.WriteLine("> " + sLine.Trim());
                // Any exception is printed as one failed line, such as a missing argument's index
                // error or a bad number, and reading goes on.
                try
                {
                    Run(words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  failed: " + e.Message);
                }
            }
            return 0;
        }

        private static void Run(string[] p_words)
        {
            string sCommand = p_words[0];
            string[] args = p_words.Skip(1).ToArray();
            // Builds a new AppletHost even for a name already used, so whatever the previous host
            // held is left behind.
            if (sCommand == "user")
            {
                if (!m_Users.ContainsKey(args[0]))
                {
                    m_Users[args[0]] = new AccessUser(args[0]);
                }
                m_Host = new AppletHost(m_Users[args[0]]);
                return;
            }
            if (m_Host == null)
            {
                throw new InvalidOperationException("sign in first: user NAME");
            }

            // The log is only appended to, so its count before the call marks where this command's
            // lines begin, and only those are printed below.
            int iLogged = m_Host.Log.Count;
            Result result = Result.Success;
            switch (sCommand)
            {
                case "todo":
                    result = m_Host.ShowToDoList(ClassName(args[0]));
                    break;
                case "prefs":
                    // The title defaults to "Refunds" and the refresh rate to 5. "prefs X Mine 10"
                    // passes "Mine" and 10.
                    result = m_Host.OpenPreferences(ClassName(args[0]), args.Length > 1 ? args[1] : "Refunds", args.Length > 2 ? int.Parse(args[2]) : 5);
                    break;
                case "open":
                    result = m_Host.Start(ClassName(args[0]), args.Skip(1).ToArray<object>());
                    break;
                case "select":
                    // "select 3,7" passes "3" and "7", and a bare "select" passes an empty array.
                    m_Host.Select(args.Length == 0 ? new string[0] : args[0].Split(','));
                    break;
                case "set":
                    // The rest of the line is rejoined with single spaces, so "set Note a   b"
                    // posts "a b" and "set Note" posts the empty string.
                    m_Host.Post(args[0], string.Join(" ", args.Skip(1)));
                    break;
                case "do":
                    result = m_Host.Call(args[0], args.Skip(1).ToArray<object>());
                    break;
                case "next":
                    result = m_Host.Next();
                    break;
                case "prev":
                    result = m_Host.Previous();
                    break;
                case "save":
                    result = m_Host.SavePreferences();
                    break;
                case "close":
                    result = m_Host.Close(args.ToArray<object>());
                    break;
                default:
                    throw new InvalidOperationException(m_USAGE);
            }

            foreach (string sLogged in m_Host.Log.Skip(iLogged))
            {
                Console.WriteLine("  " + sLogged);
            }
            foreach (ResultMessage message in result.Messages)
            {
                Console.WriteLine("  result: " + message);
            }
            // Only these commands reprint the current list.
            if (sCommand == "todo" || sCommand == "do" || sCommand == "close" || sCommand == "select")
            {
                PrintList();
            }
        }

        // An applet named without its namespace is one of Welririx.Billing.
        private static string ClassName(string p_sName)
        {
            // A name containing any dot is used as given, so "Foo" becomes "Welririx.Billing.Foo".
            return p_sName.Contains(".") ? p_sName : "Welririx.Billing." + p_sName;
        }

        /// <summary>
        /// Prints nothing before a list has been shown. Otherwise it prints a header of the grid
        /// name and the captions of unhidden columns, then one line per row with the key first.
        /// </summary>
        private static void PrintList()
        {
            GridState grid = m_Host.CurrentGrid;
            if (grid == null)
            {
                return;
            }
            GridColumn[] shown = grid.Columns.Where(c => !c.HideAlways).ToArray();
            Console.WriteLine("  list " + m_Host.CurrentGridName + ": key | " + string.Join(" | ", shown.Select(c => c.Caption)));
            foreach (GridState.GridRow row in grid.Rows)
            {
                // A row is starred when that row object is in SelectedRows.
                Console.WriteLine("  " + (grid.SelectedRows.Contains(row) ? "* " : "  ") + Show(row, grid.PrimaryColumn) + " | "
                    + string.Join(" | ", shown.Select(c => Show(row, c.Name))));
            }
        }

        /// <summary>
        /// A missing cell or a null value prints as empty. DateTime values use the short date
        /// pattern, and other values go through Convert.ToString.
        /// </summary>
        private static string Show(GridState.GridRow p_row, string p_sColumn)
        {
            GridState.GridCell cell;
            if (!p_row.Cells.TryGetValue(p_sColumn, out cell) || cell.Value == null)
            {
                return "";
            }
            return cell.Value is DateTime ? ((DateTime)cell.Value).ToString("d") : Convert.ToString(cell.Value);
        }
    }
}
