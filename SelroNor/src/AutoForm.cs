using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A dialog whose content is an AutoControl built from a Host. Edits reach the host as they
    /// are made; OK (any button whose result is OK) is refused while a row holds a value its
    /// validation refused or the host reports an error, and onClosing may still cancel it.
    /// </summary>
    public partial class AutoForm : Form
    {
        /// <summary>An object that lists its editable values, one Handler call per row.</summary>
        public interface Host
        {
            void ExposeGui(AutoControl.Handler v);
        }

        public delegate void OnClick_del(Host h);

        /// <summary>Called when OK closes the form with no row in error; setting Cancel keeps it open.</summary>
        public Action<Host, CancelEventArgs> onClosing;

        /// <summary>Called after OK closed the form (when no row is in error).</summary>
        public OnClick_del onOkClick;

        /// <summary>Called when the form is cancelled or closed without OK.</summary>
        public OnClick_del onCancelClick;

        private readonly Host host;
        private readonly AutoControl content;
        private readonly Label status;
        private readonly FlowLayoutPanel bottom;
        private readonly int maxHeight;
        private Action<int> onButton;
        private int pressed = -1;

        /// <summary>
        /// okDialog: callers pass true for dialogs whose result they wait for and false for the others
        /// (which may wait for OK too); both show the button row, so it changes nothing. skin sets the
        /// rows' look; hostName names the form; tabHeight is the most the form grows to fit its rows.
        /// </summary>
        /// <remarks>
        /// result_width (when given) is the form's width; height (when given) its height; resizeable lets the
        /// user size it, pixelMaxHeight (when given) replaces tabHeight; bOkCancel false leaves OK alone in the
        /// button row; dialog false leaves out the button row (as ShowDialogNoOkCancel does); optionWidth is the least width of the captions. Edits always reach the host as
        /// they are made, so asIChangeNotify and storeWhenOk have nothing more to do.
        /// </remarks>
        public AutoForm(Host host, string caption, int width = 400, bool okDialog = false, AutoControl.ACSkin skin = null, string hostName = null, int tabHeight = 700,
            int result_width = 0, bool asIChangeNotify = false, bool resizeable = true, int pixelMaxHeight = 0, bool bOkCancel = true, int optionWidth = 0, bool storeWhenOk = true, int height = 0, bool dialog = true)
            : this(host, caption, result_width > 0 ? result_width : width, !dialog, skin, hostName, pixelMaxHeight > 0 ? pixelMaxHeight : tabHeight)
        {
            if (!bOkCancel)
                SetButtons(new[] { "OK" }, new[] { DialogResult.OK });
            content.captionWidth = optionWidth;
            if (height > 0)
                ClientSize = new Size(ClientSize.Width, height);
            if (!resizeable)
                FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        private AutoForm(Host host, string caption, int width, bool noBottom, AutoControl.ACSkin skin, string hostName, int tabHeight)
        {
            this.host = host;
            maxHeight = tabHeight;
            Text = caption;
            Name = hostName ?? "";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            content = new AutoControl(host, skin) { Dock = DockStyle.Fill };
            status = new Label { ForeColor = Color.Red, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top };
            bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Visible = !noBottom };
            Controls.Add(content);
            Controls.Add(bottom);
            SetButtons(new[] { "OK", "Cancel" }, new[] { DialogResult.OK, DialogResult.Cancel });
            ClientSize = new Size(width, Math.Min(content.ContentHeight + (noBottom ? 0 : bottom.PreferredSize.Height) + 8, maxHeight));
        }

        private void SetButtons(string[] labels, IList<DialogResult> results)
        {
            bottom.Controls.Clear();
            AcceptButton = CancelButton = null;
            // Right to left: the last label ends up leftmost, so add them in reverse.
            for (int i = labels.Length - 1; i >= 0; i--)
            {
                int index = i;
                DialogResult result = i < results.Count ? results[i] : DialogResult.None;
                var b = new Button { Text = labels[i], DialogResult = result, AutoSize = true };
                b.Click += (s, e) => { pressed = index; if (!Modal) Close(); };
                bottom.Controls.Add(b);
                if (result == DialogResult.OK && AcceptButton == null)
                    AcceptButton = b;
                if (result == DialogResult.Cancel)
                    CancelButton = b;
            }
            bottom.Controls.Add(status);
        }

        /// <summary>F1 and the title bar's help button open topic (a page, "page.htm#anchor") of the help file.</summary>
        public void SetHelpUrl(string helpFile, string topic)
        {
            HelpButton = true;
            MaximizeBox = MinimizeBox = false;
            HelpRequested += (s, e) =>
            {
                Help.ShowHelp(this, helpFile, HelpNavigator.Topic, topic);
                e.Handled = true;
            };
        }

        /// <summary>Builds the form's rows anew (see AutoControl.renewGui).</summary>
        public void renewGui() => content.renewGui();

        /// <summary>Hides the bottom row's Reset button, where the form's buttons have one.</summary>
        public void HideResetButton()
        {
            foreach (Control b in bottom.Controls)
                if (b is Button && b.Text == "Reset")
                    b.Visible = false;
        }

        /// <summary>Shows a form for a new T; the T as the user left it on OK, null on cancel.</summary>
        public static T getFromUser<T>(string caption) where T : class, Host, new()
        {
            var h = new T();
            using (var f = new AutoForm(h, caption))
                return f.ShowDialog() ? h : null;
        }

        // The values last entered per caption and names, for asks that want them remembered.
        private static readonly Dictionary<string, List<double>> recentDoubles = new Dictionary<string, List<double>>();

        /// <summary>
        /// Asks for numbers named in names, "Name{unit;default}|..." (unit XY or Z: metres, shown in the project's unit; default 0),
        /// under an optional message. Returns them in order, or null on cancel. With remember, the
        /// values entered last time for the same caption and names are offered.
        /// </summary>
        public static List<double> GetDoublesFromUser(string message, string caption, string names, bool remember)
        {
            var h = new DoublesHost(message, names);
            string key = caption + "\n" + names;
            List<double> last;
            if (remember && recentDoubles.TryGetValue(key, out last) && last.Count == h.values.Count)
                h.values = new List<double>(last);
            using (var f = new AutoForm(h, caption))
            {
                if (!f.ShowDialog())
                    return null;
            }
            if (remember)
                recentDoubles[key] = new List<double>(h.values);
            return h.values;
        }

        private class DoublesHost : Host
        {
            private readonly string message;
            private readonly List<string> names = new List<string>();
            private readonly List<string> units = new List<string>();
            private readonly List<double> scales = new List<double>();
            public List<double> values = new List<double>();

            public DoublesHost(string message, string spec)
            {
                this.message = message;
                foreach (string item in spec.Split('|'))
                {
                    int b = item.IndexOf('{');
                    string[] inner = b < 0 ? new string[0] : item.Substring(b + 1).TrimEnd('}').Split(';');
                    names.Add(b < 0 ? item : item.Substring(0, b));
                    string unit = inner.Length > 0 ? inner[0] : "";
                    units.Add(unit == "XY" ? AutoControl.XYUnit : unit == "Z" ? AutoControl.ZUnit : unit);
                    scales.Add(unit == "XY" ? AutoControl.XYScale : unit == "Z" ? AutoControl.ZScale : 1);
                    double d = 0;
                    if (inner.Length > 1)
                        double.TryParse(inner[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
                    values.Add(d);
                }
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                if (message != null)
                    v.Label(message);
                for (int i = 0; i < names.Count; i++)
                {
                    double d = values[i];
                    v.Double(names[i], ref d, units[i], scales[i]);
                    values[i] = d;
                }
            }
        }

        /// <summary>Shows the form modal without its OK/Cancel row (the host closes it); true when it ended with OK.</summary>
        public bool ShowDialogNoOkCancel(IWin32Window owner)
        {
            bottom.Visible = false;
            return ShowDialog(owner);
        }

        public new bool ShowDialog() => base.ShowDialog() == DialogResult.OK;

        public new bool ShowDialog(IWin32Window owner) => base.ShowDialog(owner) == DialogResult.OK;

        /// <summary>Shows the form modeless, kept above its owner when topMost; onCancel runs when it is cancelled.</summary>
        public void Show(IWin32Window owner, bool topMost, OnClick_del onCancel = null)
        {
            if (onCancel != null)
                onCancelClick = onCancel;
            TopMost = topMost;
            Show(owner);
        }

        /// <summary>Shows the form modeless; onOK runs when OK closes it, onCancel when it is cancelled.</summary>
        public void Show(IWin32Window owner, OnClick_del onOK, OnClick_del onCancel = null)
        {
            onOkClick = onOK;
            if (onCancel != null)
                onCancelClick = onCancel;
            Show(owner);
        }

        /// <summary>
        /// Shows the form modeless with the buttons "A|B|C" (results: what each button means, OK
        /// ones being refused while rows are in error); onButton gets the index of the one that
        /// closed the form.
        /// </summary>
        public void Show(IWin32Window owner, string buttons, List<DialogResult> results, Action<int> onButton)
        {
            string[] labels = buttons.Split('|');
            SetButtons(labels, results ?? labels.Select(l => DialogResult.OK).ToList());
            bottom.Visible = true;
            this.onButton = onButton;
            Show(owner);
        }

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
                {
                    DialogResult = DialogResult.None;
                    pressed = -1;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (DialogResult == DialogResult.OK)
                onOkClick?.Invoke(host);
            else
                onCancelClick?.Invoke(host);
            if (pressed >= 0)
                onButton?.Invoke(pressed);
        }
    }
}
