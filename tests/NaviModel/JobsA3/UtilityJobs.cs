using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA3
{
    // Q. Utilities (Tools and Help), in the main window behind the licence check.
    public class UtilityJobs
    {
        [Fact] // Q71: the VisualWorks XP checker reads a file of "dx;dz;..." profiles, lists each one and draws the chosen one.
        public void CrossProfileCheckerListsAndDrawsTheProfiles()
        {
            W.Answer();
            string fn = Path.Combine(Dir(), "profiles.txt");
            File.WriteAllText(fn, "-10;-2.5;0;-4;10;-2.5\n-5;-1;0,5;-3,25\n");
            W.Menu("VisualWorksXPChecker");
            var f = W.Dialog<XPForm>();
            W.Form.BeginInvoke(new Action(() => Click(f, "Open...")));
            W.FileDialog(fn);
            var items = W.Until(() => f.Controls.OfType<ListBox>().First().Items.Count == 2 ? f.Controls.OfType<ListBox>().First().Items.Cast<string>().ToArray() : null);
            Assert.Equal(new[] { "1: 3 points", "2: 2 points" }, items);
            Assert.Equal("-10 -2.5|0 -4|10 -2.5", W.Do(() => Drawn(f)));
            W.Do(() => f.Controls.OfType<ListBox>().First().SelectedIndex = 1);
            Assert.Equal("-5 -1|0.5 -3.25", W.Do(() => Drawn(f)));
            W.Do(() => f.Close());
        }

        static string Drawn(XPForm f) =>
            string.Join("|", f.painter.lines.Single().pts.Select(p => FormattableString.Invariant($"{p.x} {p.y}")));
    }
}
