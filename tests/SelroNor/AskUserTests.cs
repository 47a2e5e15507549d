/*
 * Drives the modal prompts of AutoForm and checks a refusing pre-change hook on
 * dynamicGridContent. A modal dialog blocks the test thread, so OnNextForm hooks Application.Idle,
 * which keeps firing inside the dialog's message loop. It must be registered before the call that
 * opens the dialog, and it acts on the first visible AutoForm it finds. The second test goes
 * through TypeDescriptor, as a property grid would, and checks that the hook can refuse a value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class AskUserTests
    {
        /// <summary>Runs act on the next AutoForm that opens, from inside its modal loop.</summary>
        private static void OnNextForm(Action<AutoForm> act)
        {
            // The handler is declared as null first so that the lambda can refer to itself and
            // unhook itself.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var f = Application.OpenForms.OfType<AutoForm>().FirstOrDefault(x => x.Visible);
                // Idle can fire before the dialog is shown, so the handler does nothing and waits
                // for a later Idle until a visible AutoForm exists.
                if (f == null)
                    return;
                // Unhooking before act makes the action run exactly once, even if act itself lets
                // further Idle events fire.
                Application.Idle -= idle;
                act(f);
            };
            Application.Idle += idle;
        }

        private static void Click(Form f, string text) =>
            f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

        [Fact]
        public void AskedNumbersComeBackInOrderAndAreOfferedAgain()
        {
            OnNextForm(f =>
            {
                // The spec "X{XY;0}|Y{XY;20}|Z{Z}" gives one row per field separated by '|', after
                // the title row. The XY and Z fields get the " [m]" suffix, so Y is at index 2
                // with its default of 20.
                Assert.Equal(new[] { "Shift the block", "X [m]", "Y [m]", "Z [m]" }, AutoFormTests.Rows(f).Select(r => r.label));
                Assert.Equal("20", AutoFormTests.Rows(f)[2].editor.Text);
                AutoFormTests.Rows(f)[3].editor.Text = "-1.5";
                Click(f, "OK");
            });
            // The test expects the values in field order: 0 and 20 from the defaults, and -1.5
            // typed into Z.
            var v = AutoForm.GetDoublesFromUser("Shift the block", "Offset XYZ", "X{XY;0}|Y{XY;20}|Z{Z}", true);
            Assert.Equal(new[] { 0.0, 20.0, -1.5 }, v);

            OnNextForm(f =>
            {
                // The second prompt with the same arguments is expected to offer the -1.5 typed
                // last time, not the default.
                Assert.Equal("-1.5", AutoFormTests.Rows(f)[3].editor.Text);
                Click(f, "Cancel");
            });
            // When the prompt is cancelled, the result is null rather than an array.
            Assert.Null(AutoForm.GetDoublesFromUser("Shift the block", "Offset XYZ", "X{XY;0}|Y{XY;20}|Z{Z}", true));
        }

        private class Limiter : dynamicGridContent.IPropertyHost
        {
            public double rateLimit = 5;

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.currentClientObject = this;
                var e = dgc.addDouble("Current rate limit", "rateLimit", "", 1.0, "").setDescription("Battery current draw rate limit");
                // The hook returns false for negative values. The test expects a false result to
                // leave the field unchanged, so -2 is refused while 8 is written.
                e.onPreChanged += (target, value) => (double)value >= 0;
            }
        }

        [Fact]
        public void APreChangeCheckCanRefuseAnEdit()
        {
            var l = new Limiter();
            var dgc = new dynamicGridContent(l);
            // The host adds a single row, so the only property descriptor is index 0. Its
            // Description comes from setDescription.
            PropertyDescriptor p = TypeDescriptor.GetProperties(dgc)[0];
            Assert.Equal("Battery current draw rate limit", p.Description);
            p.SetValue(dgc, -2.0);
            Assert.Equal(5, l.rateLimit);
            p.SetValue(dgc, 8.0);
            Assert.Equal(8, l.rateLimit);
        }
    }
}
