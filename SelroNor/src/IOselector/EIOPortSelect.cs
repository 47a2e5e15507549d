/*
 * Dialog that edits an EUri as a kind plus an address string. The constructor keeps only the kinds
 * whose flag is in the schemes argument. The combo box index maps to the same position in offered,
 * and that position looks up the URI scheme in kinds. A given URI preselects the first offered
 * kind with its scheme and fills the address. GetEUri reverses this, turning the text back into a
 * scheme URL.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils.AlvetroIO;

namespace SelroNor.IOselector
{
    /// <summary>
    /// Asks for an input/output address: the kind (among the schemes allowed) and the address, typed as
    /// host:port, COM port or file path (a file can be picked). GetEUri gives the address chosen.
    /// </summary>
    public class EIOPortSelect : Form
    {
        /// <summary>
        /// Each kind is one bit, and All, 255, sets all eight bits.
        /// </summary>
        [Flags]
        public enum Schemes
        {
            File = 1, TCP = 2, UDP = 4, Com = 8, GpsOut = 16, OPENFILE = 32, IPADRESS = 64, SAMBA1 = 128,
            All = 255
        }

        // The scheme each kind gives its address, and the kind's name in the list.
        private static readonly Dictionary<Schemes, Tuple<string, string>> kinds = new Dictionary<Schemes, Tuple<string, string>>
        {
            { Schemes.File, Tuple.Create("file", "File") },
            { Schemes.OPENFILE, Tuple.Create("file", "Open file") },
            { Schemes.SAMBA1, Tuple.Create("file", "Network share") },
            { Schemes.TCP, Tuple.Create("tcp", "TCP") },
            { Schemes.IPADRESS, Tuple.Create("tcp", "IP address") },
            { Schemes.UDP, Tuple.Create("udp", "UDP") },
            { Schemes.Com, Tuple.Create("com", "Serial port") },
            { Schemes.GpsOut, Tuple.Create("gpsout", "GPS out") },
        };

        /// <summary>
        /// offered[i] is the kind shown as combo item i, so the two must stay in step.
        /// </summary>
        private readonly List<Schemes> offered;
        private readonly ComboBox kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox address = new TextBox { Dock = DockStyle.Fill };
        private readonly Button browse = new Button { Text = "...", AutoSize = true };

        public EIOPortSelect(EUri uri, Schemes schemes)
        {
            Text = "Select port";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            offered = kinds.Keys.Where(k => (schemes & k) != 0).ToList();
            kind.Items.AddRange(offered.Select(k => (object)kinds[k].Item2).ToArray());
            // Browsing is enabled only for kinds whose scheme is file. Setting SelectedIndex at
            // the end of the constructor fires this handler and sets the initial state.
            kind.SelectedIndexChanged += (s, e) => browse.Enabled = kinds[offered[kind.SelectedIndex]].Item1 == "file";
            browse.Click += (s, e) =>
            {
                // OverwritePrompt is off so an existing file can be picked without a warning, and
                // a new name is accepted too.
                using (var d = new SaveFileDialog { FileName = address.Text, OverwritePrompt = false })
                    if (d.ShowDialog(this) == DialogResult.OK)
                        address.Text = d.FileName;
            };
            var table = new TableLayoutPanel { ColumnCount = 3, Dock = DockStyle.Fill, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.Controls.Add(new Label { Text = "Kind", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(kind, 1, 0);
            table.Controls.Add(new Label { Text = "Address", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(address, 1, 1);
            table.Controls.Add(browse, 2, 1);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
            Controls.Add(buttons);
            ClientSize = new Size(420, 110);

            // at is -1 when there is no URI or scheme, or no offered kind has that scheme. Kinds
            // sharing a scheme, such as TCP and IP address, resolve to the first one offered.
            int at = uri == null || uri.Scheme == null ? -1 : offered.FindIndex(k => kinds[k].Item1 == uri.Scheme.ToLowerInvariant());
            // Without a match the first kind is selected and the address stays empty; with no
            // kinds offered nothing is selected.
            kind.SelectedIndex = offered.Count == 0 ? -1 : Math.Max(0, at);
            // A port below zero is left out, so only the host is shown.
            if (at >= 0)
                address.Text = uri.Scheme.ToLowerInvariant() == "file" ? EUri.UriToPath(uri) : uri.Host + (uri.Port >= 0 ? ":" + uri.Port : "");
        }

        /// <summary>The address chosen (a file path as a file address).</summary>
        public EUri GetEUri()
        {
            string scheme = kinds[offered[kind.SelectedIndex]].Item1;
            // Backslashes become forward slashes, so Windows paths and UNC names are read in URL
            // form.
            string a = address.Text.Trim().Replace('\\', '/');
            return new EUri(scheme + "://" + (scheme == "file" && !a.StartsWith("//") ? "/" + a : a.TrimStart('/')));
        }
    }
}
