using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A dialog whose content is an AutoControl built from a Host. Edits reach the host as they
    /// are made; OK is refused while a row holds a value its validation refused or the host reports
    /// an error, and onClosing may still cancel it.
    /// </summary>
    public class AutoForm : Form
    {
        /// <summary>An object that lists its editable values, one Handler call per row.</summary>
        public interface Host
        {
            void ExposeGui(AutoControl.Handler v);
        }

        /// <summary>Called when OK closes the form with no row in error; setting Cancel keeps it open.</summary>
        public Action<Host, CancelEventArgs> onClosing;

        private readonly Host host;
        private readonly AutoControl content;
        private readonly Label status;

        public AutoForm(Host host, string caption, int width = 400)
        {
            this.host = host;
            Text = caption;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            content = new AutoControl(host) { Dock = DockStyle.Fill };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Top };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Top };
            // A form opened with Show (not ShowDialog) is closed by its buttons here.
            ok.Click += (s, e) => { if (!Modal) Close(); };
            cancel.Click += (s, e) => { if (!Modal) Close(); };
            status = new Label { ForeColor = Color.Red, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top };
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            bottom.Controls.Add(cancel);
            bottom.Controls.Add(ok);
            bottom.Controls.Add(status);
            Controls.Add(content);
            Controls.Add(bottom);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(width, Math.Min(content.ContentHeight + bottom.PreferredSize.Height + 8, 700));
        }

        public new bool ShowDialog() => base.ShowDialog() == DialogResult.OK;

        public new bool ShowDialog(IWin32Window owner) => base.ShowDialog(owner) == DialogResult.OK;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                status.Text = content.FirstError ?? "";
                if (status.Text != "")
                    e.Cancel = true;
                else
                    onClosing?.Invoke(host, e);
                if (e.Cancel)
                    DialogResult = DialogResult.None;
            }
            base.OnFormClosing(e);
        }
    }
}
