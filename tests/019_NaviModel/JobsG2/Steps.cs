using System.Globalization;
using System.IO;
using System.Linq;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsG2
{
    /// <summary>Steps the G2 job tests share besides the window's own and the C/E folders' (DTM, GPX line).</summary>
    static class Steps
    {
        /// <summary>The rows of a ";"-separated table the program wrote (header first), cells trimmed.</summary>
        public static string[][] Table(string fn) =>
            File.ReadAllLines(fn).Where(l => l.Trim().Length > 0).Select(l => l.Split(';').Select(c => c.Trim()).ToArray()).ToArray();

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

        /// <summary>A cell as a number (NaN where the program wrote none, e.g. "NA").</summary>
        public static double D(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN;
    }
}
