using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// Small window that shows the progress (0..1) and message of a running job and lets the user
    /// stop it: Cancel or closing the window sets running to false, and the job's next
    /// ThreadInfo.onProgress throws CancelThreadException.
    /// </summary>
    public partial class ProgressForm : Form
    {
        /// <summary>Thrown into a job that reports progress after the user cancelled it.</summary>
        public class CancelThreadException : Exception
        {
            public CancelThreadException() : base("Cancelled by the user") { }
        }

        /// <summary>Handed to a job: reports its progress to the form (if any) and ends it on cancel.</summary>
        public partial class ThreadInfo
        {
            private readonly ProgressForm form;

            public ThreadInfo(ProgressForm form)
            {
                this.form = form;
            }

            public bool cancelled { get { return form != null && !form.running; } }

            public void onProgress(double pcnt, string message)
            {
                if (cancelled && !(form != null && form.bDontThrowExceptions)) throw new CancelThreadException();
                form?.onProgress(pcnt, message);
            }
        }

        public volatile bool running = true;

        private readonly Label label = new Label() { Dock = DockStyle.Top, Height = 40 };
        private readonly ProgressBar bar = new ProgressBar() { Dock = DockStyle.Top, Maximum = 1000 };
        private readonly Button cancel = new Button() { Text = "Cancel", Dock = DockStyle.Bottom };

        public ProgressForm(string caption, string text)
        {
            Text = caption;
            label.Text = text;
            ClientSize = new Size(400, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(bar);
            Controls.Add(label);
            Controls.Add(cancel);
            cancel.Click += (s, e) => running = false;
            FormClosing += (s, e) => running = false;
        }

        /// <summary>Shows pcnt (0..1) and the message; may be called from any thread.</summary>
        public void onProgress(double pcnt, string message)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => onProgress(pcnt, message)));
                return;
            }
            bar.Value = (int)(Math.Max(0, Math.Min(1, pcnt)) * bar.Maximum);
            if (message != null) label.Text = message;
        }
    }
}
