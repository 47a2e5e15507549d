/*
 * Checks that the AutoForm constructor with a fourth argument of true, the '|'-separated button
 * list and the XY unit rows behave as the calling code expects. The unit test switches the global
 * unit scheme to US survey feet and restores metric in finally. Tests in one xUnit collection
 * don't run in parallel, so no other test sees feet while they are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    /// <summary>SelroNor called as 019's callers call it.</summary>
    [Collection("WinForms")]
    public class CallerExpectationTests
    {
        private class GotoHost : AutoForm.Host
        {
            public string s;
            /// <summary>
            /// The host's field starts out null, and the test reads back only what was typed.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v) => v.String("Where to go?", ref s, null, true, null);
        }

        private class CameraHost : AutoForm.Host
        {
            public string name = "cam1";
            public void ExposeGui(AutoControl.Handler v) => v.String("Name", ref name);
        }

        private class Distance : AutoForm.Host
        {
            public double d_m = 100;
            public void ExposeGui(AutoControl.Handler v) => v.DoubleWithXYUnit("Distance", ref d_m);
        }

        private static Button ButtonOf(Form f, string text) => f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == text);

        [Fact]
        public void GoToDialogWithTrueAsFourthArgumentReturnsTrueOnOkWithTheTypedValue()
        {
            var host = new GotoHost();
            bool okVisible = false;
            using (var owner = new Form())
            using (var af = new AutoForm(host, "Go to", 300, true))
            {
                owner.Show();
                af.Shown += (s, e) =>
                {
                    // The text is set inside Shown, while the modal loop is running, so it reaches
                    // the host before OK is clicked.
                    AutoFormTests.Rows(af)[0].editor.Text = "1000 2000";
                    okVisible = ButtonOf(af, "OK").Visible;
                    ButtonOf(af, "OK").PerformClick();
                };
                Assert.True(af.ShowDialog(owner));
            }
            Assert.True(okVisible);
            Assert.Equal("1000 2000", host.s);
        }

        [Fact]
        public void CameraDialogsCreateButtonRunsItsAction()
        {
            var host = new CameraHost();
            var clicked = new List<int>();
            using (var owner = new Form())
            using (var af = new AutoForm(host, "New Camera", 450, true, null, null, 600))
            {
                owner.Show();
                // Create is first in the list, so its click is expected to report index 0 and
                // close the form.
                af.Show(owner, "Create|Cancel", new List<DialogResult> { DialogResult.OK, DialogResult.Cancel }, i => clicked.Add(i));
                Button create = ButtonOf(af, "Create");
                Assert.True(create.Visible);
                create.PerformClick();
                Assert.False(af.Visible);
            }
            Assert.Equal(new[] { 0 }, clicked);
        }

        [Fact]
        public void DistanceRowInUsFeetShowsAndReadsBackFeet()
        {
            var host = new Distance();
            // The unit scheme is global state, which is why the finally block always puts metric
            // back.
            GlobalUnitScheme.SetUSFT();
            try
            {
                using (var f = new AutoForm(host, "Pipe"))
                {
                    f.Show();
                    // The label's unit suffix follows the scheme, so it reads "[usft]" instead of
                    // "[m]".
                    var row = AutoFormTests.Rows(f)[0];
                    // The same value as 024's FormatWithXYUnit shows (EPipeLine.cs:217): 328.083 usft.
                    var inv = System.Globalization.CultureInfo.InvariantCulture;
                    Assert.Equal("Distance [usft]", row.label);
                    // The shown text is compared with EUtil.FormatWithXYUnit for 100 m, both
                    // parsed with the invariant culture, to 3 decimals.
                    Assert.Equal(double.Parse(EUtil.FormatWithXYUnit(100.0, false), inv), double.Parse(row.editor.Text, inv), 3);
                    // Typed feet are converted back to metres before they are stored, so the host
                    // holds 100 m to 4 decimals.
                    row.editor.Text = "328.0833333";
                    Assert.Equal(100, host.d_m, 4);
                }
            }
            finally
            {
                GlobalUnitScheme.SetMetric();
            }
        }
    }
}
