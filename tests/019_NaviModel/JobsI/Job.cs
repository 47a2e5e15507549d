using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsI
{
    /// <summary>
    /// Shared steps of the I/K/L/M job tests in the main window (behind the licence check): a log-window command as
    /// the user types it, the project's nodes by type name (most ROV classes are internal), their members by name,
    /// the log window's text, and polling for what the program's own threads bring.
    /// </summary>
    static class Job
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static MainWindow W
        {
            get { var w = MainWindow.Instance; Assert.Null(w.Failure); return w; }
        }

        public static DataModel DM => GlobalSingleton.DataModel;

        /// <summary>Types a command into the log window's command line.</summary>
        public static void Command(string line) => W.Do(() => DM.OnLogWindowUserCommand(line));

        /// <summary>The project's nodes whose class is named type.</summary>
        public static ENMSelectable[] Nodes(string type) =>
            W.Do(() => DM.getSelectables<ENMSelectable>().Where(s => s.GetType().Name == type).ToArray());

        /// <summary>A field or property by name, of o or of its base classes.</summary>
        public static object Get(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o);
                var p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null) return p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        public static double D(object o, string name) => Convert.ToDouble(Get(o, name));

        /// <summary>Calls the method name of o (by name and argument count).</summary>
        public static object Call(object o, string name, params object[] args)
        {
            var m = o.GetType().GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length && !x.IsGenericMethod);
            return m.Invoke(o, args);
        }

        public static string Log() =>
            W.Do(() => W.Form._LogWindow.Controls.OfType<RichTextBox>().First().Text);

        public static T Until<T>(Func<T> f, Func<T, bool> ok, int seconds = 30)
        {
            T r = default(T);
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (ok(r = W.Do(f)))
                    return r;
            return r;
        }
    }
}
