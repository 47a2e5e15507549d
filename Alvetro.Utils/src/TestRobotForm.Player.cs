using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils.TestRobotTasks;

namespace Alvetro.Utils
{
    /// <summary>
    /// The robot's player. A script (.nms) is blocks "{Title" ... "}" of steps, one a line, a step being a
    /// command and its arguments separated by tabs; the program's TestRobotProjects makes each line a
    /// task. Play runs the steps of the scripts dropped on the window in order, one per timer tick (a
    /// waiting step is tried again), stops at the first failing step, and at the end asks the program
    /// for its end-of-script error (externalEndOfScriptError).
    /// </summary>
    public partial class TestRobotForm
    {
        private readonly TestRobotProjects projects;
        private readonly ListView steps = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 22 };
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly List<Task> tasks = new List<Task>();
        private readonly List<string> scriptOfTask = new List<string>();
        private Task.Context context;
        private int current;

        public TestRobotForm(TestRobotProjects projects)
        {
            this.projects = projects;
            Text = "Test Robot";
            Width = 700;
            Height = 500;
            steps.Columns.Add("Script", 120);
            steps.Columns.Add("Step", 380);
            steps.Columns.Add("Result", 160);
            var play = new Button { Text = "Play", Dock = DockStyle.Top };
            play.Click += (s, e) => this.play();
            Controls.Add(steps);
            Controls.Add(play);
            Controls.Add(status);
            AllowDrop = true;
            DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            DragDrop += (s, e) => ondrop((string[])e.Data.GetData(DataFormats.FileDrop));
            timer.Tick += (s, e) => step();
            FormClosed += (s, e) => { timer.Stop(); playing = false; };
        }

        /// <summary>Reads the scripts (.nms files) into the list of steps; a line no task is made from fails the load.</summary>
        public void ondrop(string[] files)
        {
            foreach (string file in files.Where(f => f.ToLower().EndsWith(".nms")))
            {
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("{") || line == "}")
                        continue;
                    Task task = projects.GetTaskFromScriptLine(line);
                    if (task == null)
                    {
                        status.Text = Path.GetFileName(file) + ": unknown step '" + line + "'";
                        return;
                    }
                    task.line = line;
                    tasks.Add(task);
                    scriptOfTask.Add(file);
                    steps.Items.Add(new ListViewItem(new[] { Path.GetFileNameWithoutExtension(file), line, "" }));
                }
            }
            status.Text = tasks.Count + " steps";
        }

        /// <summary>Plays the steps from the first (the Play button).</summary>
        public void play()
        {
            if (tasks.Count == 0 || timer.Enabled)
                return;
            foreach (ListViewItem item in steps.Items)
                item.SubItems[2].Text = "";
            current = 0;
            context = null;
            playing = true;
            sourceTimeAtPlayClick = DateTime.Now;
            externalBackupSettings?.Invoke();
            timer.Start();
        }

        private void step()
        {
            if (current >= tasks.Count)
            {
                finish(externalEndOfScriptError?.Invoke());
                return;
            }
            string script = scriptOfTask[current];
            if (context == null || context.variables["SCRIPTFOLDER"] != Path.GetDirectoryName(script))
            {
                context = new Task.Context();
                context.variables["SCRIPTFOLDER"] = Path.GetDirectoryName(script);
            }
            ListViewItem item = steps.Items[current];
            timer.Stop();
            try
            {
                if (!tasks[current].Execute(context))
                {
                    item.SubItems[2].Text = "waiting";
                    timer.Start();
                    return;
                }
            }
            catch (Exception ex)
            {
                item.SubItems[2].Text = "FAILED";
                finish(ex.Message);
                return;
            }
            item.SubItems[2].Text = "OK";
            item.EnsureVisible();
            current++;
            timer.Start();
        }

        private void finish(string error)
        {
            timer.Stop();
            playing = false;
            playingQueue = false;
            externalRestoreSettings?.Invoke();
            status.Text = error == null ? "Done: " + tasks.Count + " steps OK" : "Error: " + error;
        }
    }
}
