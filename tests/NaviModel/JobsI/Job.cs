using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NaviModel;
using SelroNor;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI
{
    /// <summary>
    /// Steps of the I/K/L/M job tests beside the main window's own and JobsK's (the project's nodes by type name, as most
    /// ROV classes are internal, and their members by name): a member as a number, and polling for a value until it is as wanted.
    /// </summary>
    static class Job
    {
        public static double D(object o, string name) => Convert.ToDouble(Get(o, name));

        public static T Until<T>(Func<T> f, Func<T, bool> ok, int seconds = 30)
        {
            T r = default(T);
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (ok(r = W.Do(f)))
                    return r;
            return r;
        }

        /// <summary>The node's reference row set as the grid sets it: its button pressed, the object (its row holding these texts) picked from the list.</summary>
        public static void Choose(ENMSelectable node, string row, params string[] texts)
        {
            W.RowButton(node, row);
            W.Pick(texts);
        }
    }
}
