using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NaviModel;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI
{
    /// <summary>
    /// Steps of the I/K/L/M job tests beside the main window's own: the project's nodes by type name (most ROV classes
    /// are internal), their members by name, and polling for a value until it is as wanted.
    /// </summary>
    static class Job
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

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
