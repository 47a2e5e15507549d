using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// Picks a subset of a pool: every item of the pool is listed with a check box (shown by its
    /// label), the given selection is checked at the start.
    /// </summary>
    public class SubsetSelectForm : Form
    {
        private readonly CheckedListBox list = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<object> pool;

        public SubsetSelectForm(List<object> pool, List<object> selected, string caption, Func<object, string> getLabel)
        {
            this.pool = pool;
            Text = caption;
            ClientSize = new Size(360, 400);
            StartPosition = FormStartPosition.CenterParent;
            foreach (object o in pool) list.Items.Add(getLabel(o), selected.Contains(o));
            Controls.Add(list);
            Controls.Add(DialogButtons.Create(this));
        }

        /// <summary>The checked items, in pool order.</summary>
        public List<object> getSelected()
        {
            var res = new List<object>();
            for (int i = 0; i < pool.Count; i++) if (list.GetItemChecked(i)) res.Add(pool[i]);
            return res;
        }
    }

    /// <summary>Check boxes for a list of items; OK writes the states back into the checks list.</summary>
    public partial class CheckBoxWindow : Form
    {
        private readonly CheckedListBox list = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true };

        public CheckBoxWindow(List<string> items, List<bool> checks, string caption)
        {
            Text = caption;
            ClientSize = new Size(360, 400);
            StartPosition = FormStartPosition.CenterParent;
            for (int i = 0; i < items.Count; i++) list.Items.Add(items[i], i < checks.Count && checks[i]);
            Controls.Add(list);
            Controls.Add(DialogButtons.Create(this));
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                for (int i = 0; i < items.Count && i < checks.Count; i++) checks[i] = list.GetItemChecked(i);
            };
        }
    }

    /// <summary>
    /// Asks for a folder: a text box (starting with the folder last chosen under recentkey, else
    /// defaultValue) and a browse button. OK remembers the folder under recentkey.
    /// </summary>
    public class SelectFolderDialog : Form
    {
        private readonly TextBox box = new TextBox() { Dock = DockStyle.Top };
        private readonly string recentkey;

        public string folder { get { return box.Text; } }

        public SelectFolderDialog(string message, string caption, string recentkey, string defaultValue)
        {
            this.recentkey = recentkey;
            Text = caption;
            ClientSize = new Size(420, 110);
            StartPosition = FormStartPosition.CenterParent;
            box.Text = recentkey != null ? Recent.getString(recentkey, defaultValue ?? "") : defaultValue ?? "";
            var browse = new Button() { Text = "...", Dock = DockStyle.Right, Width = 30 };
            browse.Click += (s, e) =>
            {
                using (var d = new FolderBrowserDialog() { SelectedPath = Directory.Exists(box.Text) ? box.Text : "" })
                    if (d.ShowDialog(this) == DialogResult.OK) box.Text = d.SelectedPath;
            };
            var row = new Panel() { Dock = DockStyle.Top, Height = box.PreferredHeight };
            row.Controls.Add(box);
            row.Controls.Add(browse);
            Controls.Add(row);
            Controls.Add(new Label() { Text = message, Dock = DockStyle.Top, Height = 30 });
            Controls.Add(DialogButtons.Create(this));
            FormClosing += (s, e) =>
            {
                if (DialogResult == DialogResult.OK && recentkey != null) Recent.setString(recentkey, box.Text);
            };
        }
    }

    internal static class DialogButtons
    {
        /// <summary>An OK / Cancel row at the bottom of the form.</summary>
        public static Control Create(Form f)
        {
            var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var p = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            p.Controls.Add(cancel);
            p.Controls.Add(ok);
            f.AcceptButton = ok;
            f.CancelButton = cancel;
            return p;
        }
    }
}
