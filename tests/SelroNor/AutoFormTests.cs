/*
 * Checks that AutoForm builds its rows from a host's ExposeGui and writes edits back to the host's
 * fields. Rows and All are shared helpers that read the grid back as (label, editor) pairs from
 * the first TableLayoutPanel, so the other test classes use them too. The tests cover rows that
 * appear when a check box is ticked, preset buttons, values that are refused, an onClosing hook
 * that can keep the form open, and a folded section. Modal cases drive the form from its Shown
 * event, and BeginInvoke defers the second step until the first click has been handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class AutoFormTests
    {
        /// <summary>Settings in the form the importers use: a switch that shows more rows.</summary>
        private class Options : AutoForm.Host
        {
            public bool calcScore;
            public double threshold_m = 0.08;
            public string name = "block";
            public double shadow = 200;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Section("Cleaning");
                v.Check("Calculate score", ref calcScore);
                // Threshold is only exposed while calcScore is true. Ticking the check box makes
                // the form run ExposeGui again and rebuild the rows, so the row list changes at
                // run time.
                if (calcScore)
                    v.DoubleWithXYUnit("Threshold", ref threshold_m);
                // The last argument is a validator that returns an error text, or null when the
                // value is valid. An empty name is refused this way.
                v.String("Name", ref name, null, true, s => s.Length == 0 ? "Name required" : null);
                v.Double("Shadow", ref shadow, "", 1, null, true, 0);
                // The callback receives the index of the button pressed. Index 0, "Default", sets
                // 200, and any other index, here "High", sets 600.
                v.Buttons("Presets", new[] { "Default", "High" }, id => shadow = id == 0 ? 200 : 600);
            }
        }

        /// <summary>
        /// Each table row gives (column-0 text, column-1 control). A row with no control in column
        /// 0 gets a null label, and a row with no column-1 control gets a null editor.
        /// </summary>
        internal static List<(string label, Control editor)> Rows(Control root)
        {
            var table = All(root).OfType<TableLayoutPanel>().First();
            var rows = new List<(string, Control)>();
            for (int r = 0; r < table.RowCount; r++)
                rows.Add((table.GetControlFromPosition(0, r)?.Text, table.GetControlFromPosition(1, r)));
            return rows;
        }

        /// <summary>
        /// Walks depth-first, listing each control before its children. This is why First finds the
        /// outermost table and the first OK button.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static Control Editor(Control root, string label) => Rows(root).First(r => r.label == label).editor;

        [Fact]
        public void RowsFollowTheHostAndEditsReachIt()
        {
            var o = new Options();
            using (var f = new AutoForm(o, "Import"))
            {
                f.Show();
                // Threshold is missing because calcScore starts false.
                Assert.Equal(new[] { "Cleaning", "Calculate score", "Name", "Shadow", "Presets" }, Rows(f).Select(r => r.label));

                ((CheckBox)Editor(f, "Calculate score")).Checked = true;
                Assert.True(o.calcScore);
                Assert.Equal(new[] { "Cleaning", "Calculate score", "Threshold [m]", "Name", "Shadow", "Presets" }, Rows(f).Select(r => r.label));
                Assert.Equal("0.08", Editor(f, "Threshold [m]").Text);

                Editor(f, "Threshold [m]").Text = "0.25";
                Assert.Equal(0.25, o.threshold_m);

                // A preset button changes the host; the row shows the new value.
                ((Button)Rows(f).Last().editor.Controls[1]).PerformClick();
                Assert.Equal(600, o.shadow);
                Assert.Equal("600", Editor(f, "Shadow").Text);
            }
        }

        [Fact]
        public void RefusedValueStaysOutAndOkIsRefused()
        {
            var o = new Options();
            bool stillOpenAfterRefusal = false;
            using (var f = new AutoForm(o, "Import"))
            {
                Button ok = All(f).OfType<Button>().First(b => b.Text == "OK");
                // Shown fires inside ShowDialog's modal loop, so the test can edit rows and click
                // from there.
                f.Shown += (s, e) =>
                {
                    // "12x" doesn't parse, so the host keeps 200. The empty name fails the
                    // validator, so the host keeps "block". The OK click that follows is then
                    // expected to be refused.
                    Editor(f, "Shadow").Text = "12x";
                    Editor(f, "Name").Text = "";
                    Assert.Equal(200, o.shadow);
                    Assert.Equal("block", o.name);
                    ok.PerformClick();
                    // BeginInvoke queues the second attempt until after the refused click has been
                    // handled. It reads Visible and then enters values that are valid.
                    f.BeginInvoke((Action)(() =>
                    {
                        stillOpenAfterRefusal = f.Visible;
                        Editor(f, "Shadow").Text = "12";
                        Editor(f, "Name").Text = "b2";
                        ok.PerformClick();
                    }));
                };
                // The test expects ShowDialog to return true once OK is finally accepted.
                Assert.True(f.ShowDialog());
            }
            Assert.True(stillOpenAfterRefusal);
            Assert.Equal(12, o.shadow);
            Assert.Equal("b2", o.name);
        }

        [Fact]
        public void OnClosingCanKeepTheFormOpen()
        {
            var o = new Options();
            int asked = 0;
            // The hook increments asked and cancels only on the first call (asked becomes 1). The
            // second OK goes through, so asked ends at 2.
            using (var f = new AutoForm(o, "Import") { onClosing = (h, e) => e.Cancel = ++asked == 1 })
            {
                Button ok = All(f).OfType<Button>().First(b => b.Text == "OK");
                f.Shown += (s, e) => { ok.PerformClick(); f.BeginInvoke((Action)(() => ok.PerformClick())); };
                Assert.True(f.ShowDialog());
            }
            Assert.Equal(2, asked);
        }

        [Fact]
        public void ModelessFormClosesOnOkOnlyWithoutErrors()
        {
            var o = new Options();
            using (var f = new AutoForm(o, "EDL Settings", 300))
            {
                f.Show();
                Button ok = All(f).OfType<Button>().First(b => b.Text == "OK");
                // "-" isn't a number, so the Shadow row holds an error and OK is expected to leave
                // the modeless form open.
                Editor(f, "Shadow").Text = "-";
                ok.PerformClick();
                Assert.True(f.Visible);
                Editor(f, "Shadow").Text = "60";
                ok.PerformClick();
                Assert.False(f.Visible);
                Assert.Equal(60, o.shadow);
            }
        }

        private class Folded : AutoForm.Host
        {
            public string project = "P1";
            public double sd = 0.01;

            public void ExposeGui(AutoControl.Handler v)
            {
                // The false argument starts the section folded. The test expects its rows to stay
                // hidden until the title is clicked.
                v.Section("Project", false);
                v.String("Project Name", ref project, null, true);
                v.Section("Default SD");
                v.DoubleWithXYUnit("SD Easting", ref sd);
            }
        }

        [Fact]
        public void FoldedSectionHidesItsRowsUntilClicked()
        {
            using (var f = new AutoForm(new Folded(), "Fusion 2"))
            {
                Assert.Equal(new[] { "Project", "Default SD", "SD Easting [m]" }, Rows(f).Select(r => r.label));
                Control title = All(f).OfType<Label>().First(l => l.Text == "Project");
                // OnClick is protected, so reflection calls it to raise the label's Click event
                // the same way a mouse click would.
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(title, new object[] { EventArgs.Empty });
                Assert.Equal(new[] { "Project", "Project Name", "Default SD", "SD Easting [m]" }, Rows(f).Select(r => r.label));
            }
        }
    }
}
