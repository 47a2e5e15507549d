using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Alvetro.Utils
{
    // ECrashLog members the program calls: the crash handler hooks, the main-thread check and the stack of
    // call parameters written with a crash report.
    public static partial class ECrashLog
    {
        public delegate void CrashDel(Exception e);

        /// <summary>When set, a caught crash is handed here instead of the crash report (tests and batch runs set an empty one).</summary>
        public static CrashDel crashEater;

        private static Thread mainThread;
        private static Action<StreamWriter> crashInfoWriter;
        [ThreadStatic] private static Stack<Parameters> parameterStack;

        /// <summary>Formats objects named in crash reports (the program's data model registers itself).</summary>
        public static class Method
        {
            public interface ObjectFormater
            {
                string formatCrashLogFunctionParameter(object o);
            }

            /// <summary>Weak reference to the ObjectFormater in use.</summary>
            public static WeakReference formater;

            public static string format(object o)
            {
                var f = formater?.Target as ObjectFormater;
                return f != null ? f.formatCrashLogFunctionParameter(o) : (o?.ToString() ?? "null");
            }
        }

        /// <summary>The values a method pushed, for the crash report of a crash inside it.</summary>
        public class Parameters
        {
            public readonly List<string> values = new List<string>();
            public Parameters add(params object[] vs) { values.AddRange(vs.Select(Method.format)); return this; }
        }

        public static Parameters sPushParameters()
        {
            if (parameterStack == null) parameterStack = new Stack<Parameters>();
            var p = new Parameters();
            parameterStack.Push(p);
            return p;
        }

        public static void sPopParameters()
        {
            if (parameterStack != null && parameterStack.Count > 0) parameterStack.Pop();
        }

        /// <summary>This thread's pushed parameters, innermost first.</summary>
        public static List<string> GetParameters() => parameterStack == null ? new List<string>() : parameterStack.Select(p => string.Join(", ", p.values)).ToList();

        /// <summary>Marks the calling thread as the main thread.</summary>
        public static void Init() { mainThread = Thread.CurrentThread; }

        public static bool IS_MAIN() => mainThread == null || mainThread == Thread.CurrentThread;

        /// <summary>Attach() for the named main thread: also writes the program's crash information into the log.</summary>
        public static void Attach(string threadName, Action<StreamWriter> appendCrashInfo)
        {
            Init();
            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = threadName;
            crashInfoWriter = appendCrashInfo;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => writeCrashInfo();
            Attach();
        }

        private static void writeCrashInfo()
        {
            try
            {
                using (var sw = new StreamWriter(GetLogFile(), true))
                {
                    foreach (var p in GetParameters()) sw.WriteLine("  parameters: " + p);
                    crashInfoWriter?.Invoke(sw);
                }
            }
            catch (IOException) { }
        }

        /// <summary>Logs an assert when called off the main thread (code that must run on the UI thread calls it).</summary>
        public static void sCheckAssert() => sLogAssert(IS_MAIN(), 0);

        /// <summary>Closing line of the log at a normal exit.</summary>
        public static void sOnExit() => sLogMessage("Program exit");

        /// <summary>A scope named after the object it works on.</summary>
        public static int sScopeBeg(object o) => sScopeBeg(Method.format(o));

        public static int sScopeBeg() => sScopeBeg(new System.Diagnostics.StackFrame(1).GetMethod()?.Name ?? "");
    }
}
