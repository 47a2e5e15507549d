using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tests.NaviModelProgram;

namespace Tests.JobsG2
{
    /// <summary>Steps the G2 job tests share besides the window's own and the C/E folders' (DTM, GPX line, AutoForm fill).</summary>
    static class Steps
    {
        public static MainWindow W => MainWindow.Instance;

        /// <summary>The rows of a ";"-separated table the program wrote (header first), cells trimmed.</summary>
        public static string[][] Table(string fn) =>
            File.ReadAllLines(fn).Where(l => l.Trim().Length > 0).Select(l => l.Split(';').Select(c => c.Trim()).ToArray()).ToArray();

        /// <summary>
        /// The settings form with this caption, once it shows: rows set by label (a row with a "..." button keeps its text
        /// in the box beside it), then its OK pressed.
        /// </summary>
        public static void Fill(string caption, params (string label, string text)[] rows)
        {
            var f = W.Until(() => Application.OpenForms.OfType<SelroNor.AutoForm>().FirstOrDefault(x => x.Visible && x.Text == caption));
            W.Do(() =>
            {
                foreach (var (label, text) in rows)
                {
                    var editor = SelroNorUi.AutoFormTests.Rows(f).First(r => r.label != null && r.label.StartsWith(label)).editor;
                    if (editor is CheckBox c) c.Checked = text == "true";
                    else (editor.Controls.OfType<TextBox>().FirstOrDefault() ?? editor).Text = text;
                }
                MainWindow.All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
        }

        /// <summary>A cell as a number (NaN where the program wrote none, e.g. "NA").</summary>
        /// <summary>Runs a node's action as its view does (its own, header and foot actions, and their sub-menus), not waiting.</summary>
        public static void Act(NaviModel.ENMSelectable node, string label) => W.Form.BeginInvoke(new System.Action(() =>
        {
            var ac = new NaviModel.ActionItems.ActionCollection("");
            node.GetActions(ac);
            if (node is NaviModel.MissionPlan.IHeaderActions h) { h.GetHeaderActions(ac); h.GetFootActions(ac); }
            System.Collections.Generic.IEnumerable<NaviModel.ActionItems.IActionItem> All(NaviModel.ActionItems.ActionCollection c) =>
                c.Items.SelectMany(i => i is NaviModel.ActionItems.ActionCollection s ? All(s) : new[] { i });
            All(ac).OfType<NaviModel.ActionItems.ActionItem>().First(i => i.Name == label).OnClick();
        }));

        public static double D(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN;
    }
}
