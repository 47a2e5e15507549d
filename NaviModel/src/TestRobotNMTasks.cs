using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Wizards;
using Task = Alvetro.Utils.TestRobotTasks.Task;

namespace NaviModel
{
    /// <summary>
    /// This program's robot steps. New: a new empty (temporary) project. InitLocalTemp: a fresh temporary
    /// folder as {LOCALTEMP}. PrepareDirectory dir: dir emptied (made when missing). Drop file: the file
    /// dropped on the program. RightClick (tree\path) (menu|item): the context action of the project tree
    /// node run. WaitJobs: waits until the program runs no jobs.
    /// </summary>
    public static class TestRobotNMTasks
    {
        /// <summary>
        /// Plays the scripts a test queue lists in a robot window. A queue is one script path a line, as a
        /// .robotsuite (RobotSuiteCreator); no file shows a .testqueue, so this layout is the program's own.
        /// </summary>
        public static void LoadQueueAction(List<EFileInfo> queues)
        {
            var scripts = new List<string>();
            foreach (var q in queues)
                scripts.AddRange(File.ReadAllLines(q.fn).Select(l => l.Trim()).Where(l => l.Length > 0));
            var form = new TestRobotForm(new TestRobotNMProjects());
            form.ondrop(scripts.ToArray());
            form.Show(GlobalSingleton.MF);
            TestRobotForm.playingQueue = true;
            form.play();
        }

        public class New : Task
        {
            public override bool Execute(Context context)
            {
                GlobalSingleton.DataModel.OpenProject(StartupWizard.CreateTempProject());
                return true;
            }
        }

        public class InitLocalTemp : Task
        {
            public override bool Execute(Context context)
            {
                string folder = Path.Combine(EUtil.getTempFolder("Robot"), DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
                Directory.CreateDirectory(folder);
                context.variables["LOCALTEMP"] = folder;
                return true;
            }
        }

        public class PrepareDirectory : Task
        {
            private readonly string dir;
            public PrepareDirectory(string dir) { this.dir = dir; }

            public override bool Execute(Context context)
            {
                string d = context.expand(dir);
                if (Directory.Exists(d))
                    Directory.Delete(d, true);
                Directory.CreateDirectory(d);
                return true;
            }
        }

        public class Drop : Task
        {
            private readonly string file;
            public Drop(string file) { this.file = file; }

            public override bool Execute(Context context)
            {
                string f = context.expand(file);
                if (!File.Exists(f) && !Directory.Exists(f))
                    throw new FileNotFoundException("Drop: no file " + f);
                GlobalSingleton.DataModel.OnDragDrop(f);
                return true;
            }
        }

        public class RightClick : Task
        {
            private readonly string node, action;
            public RightClick(string node, string action) { this.node = node; this.action = action; }

            private static string inner(string s) => s.Trim().TrimStart('(').TrimEnd(')');

            public override bool Execute(Context context)
            {
                // Paths name the tree nodes from the project down, as the tree shows them.
                string path = inner(context.expand(node)).Replace('\\', '/');
                ENMSelectable sel = GlobalSingleton.DataModel.getNodeObject(path)
                    ?? throw new InvalidOperationException("RightClick: no node " + path);
                var ac = new ActionCollection("");
                sel.GetActions(ac);
                IActionItem item = ac;
                foreach (string name in inner(context.expand(action)).Split('|'))
                {
                    item = (item as ActionCollection)?.Items.FirstOrDefault(i => i.Name == name)
                        ?? throw new InvalidOperationException("RightClick: no action " + name + " on " + path);
                }
                var actionItem = item as ActionItem ?? throw new InvalidOperationException("RightClick: " + action + " is a menu");
                actionItem.OnClick();
                return true;
            }
        }

        public class WaitJobs : Task
        {
            public override bool Execute(Context context)
            {
                return getjobsmessage(false) == null;
            }

            /// <summary>
            /// The jobs the program runs or has waiting, as one line (each job when detailed, else their
            /// count); null when there are none.
            /// </summary>
            public static string getjobsmessage(bool detailed)
            {
                var jobs = new List<Alvetro.Utils.ECmdManager.tickInfo>();
                GlobalSingleton.CmdManager.OnJobTick(jobs);
                if (jobs.Count == 0)
                    return null;
                return detailed ? string.Join(", ", jobs.Select(j => j.ToString())) : jobs.Count + " job(s)";
            }
        }
    }
}
