/*
 * Shows the command manager's jobs in a list box. A one-second timer asks it to fill a list of
 * tickInfo and shows each entry's text. Refreshing is skipped while the form is hidden, and the
 * timer is disposed with the form.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel
{
    /// <summary>The job manager window: the jobs the program's command manager runs and has waiting, once a second.</summary>
    public class JobListForm : EDockForm
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        /// <summary>
        /// This is the Windows Forms timer: Tick runs on the UI thread, so refreshJobs can touch
        /// the list directly.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 1000 };

        public static string s_GetPersistString() { return "JobListForm"; }
        protected override string GetPersistString() { return s_GetPersistString(); }

        public JobListForm()
        {
            Text = "Jobs";
            Controls.Add(list);
            timer.Tick += (s, e) => refreshJobs();
            timer.Start();
        }

        private void refreshJobs()
        {
            if (!Visible)
                return;
            var jobs = new List<ECmdManager.tickInfo>();
            // OnJobTick fills the list passed in; the list starts empty on every tick.
            GlobalSingleton.CmdManager.OnJobTick(jobs);
            list.BeginUpdate();
            list.Items.Clear();
            foreach (var job in jobs)
                list.Items.Add(job.ToString());
            list.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
