using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class AutoFormShowTests
    {
        private class Camera : AutoForm.Host
        {
            public string url = "";

            public void ExposeGui(AutoControl.Handler v)
            {
                // The third argument is the row's error text, or null when the row is valid. It is
                // computed again every time ExposeGui runs, so it follows the current URL.
                v.String("Stream URL", ref url, url.StartsWith("rtsp://") ? null : "Needs an rtsp:// address");
            }
        }

        private static Button ButtonOf(Form f, string text) => f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == text);

        [Fact]
        public void OwnButtonsReportTheirIndexAndOkOnesWaitForValidRows()
        {
            var cam = new Camera();
            var clicked = new List<int>();
            using (var owner = new Form())
            using (var f = new AutoForm(cam, "New Camera", 450, false, null, null, 600))
            {
                owner.Show();
                // The captions are split on '|' and paired by position with the DialogResults. The
                // callback receives the index of the button pressed, so Create reports 0.
                f.Show(owner, "Create|Cancel", new List<DialogResult> { DialogResult.OK, DialogResult.Cancel }, i => clicked.Add(i));
                // The URL is still empty, so the error stands. The test expects Create (an OK
                // result) to leave the form open and not run the callback.
                ButtonOf(f, "Create").PerformClick();
                Assert.True(f.Visible);
                Assert.Empty(clicked);

                AutoFormTests.Rows(f)[0].editor.Text = "rtsp://127.0.0.1/cam";
                ButtonOf(f, "Create").PerformClick();
                Assert.False(f.Visible);
                Assert.Equal(new[] { 0 }, clicked);
            }
        }

        [Fact]
        public void ModelessFormsTellOkAndCancelApart()
        {
            var seen = new List<string>();
            using (var owner = new Form())
            {
                owner.Show();
                var a = new AutoForm(new Camera { url = "rtsp://127.0.0.1/a" }, "Rectify", 300);
                // The OK callback receives the host, so it can read the URL edited in the form.
                // Only one of the two callbacks is expected to run.
                a.Show(owner, h => seen.Add("ok " + ((Camera)h).url), h => seen.Add("cancel"));
                ButtonOf(a, "OK").PerformClick();
                var b = new AutoForm(new Camera(), "Clipper", 300, false, null, null, 600);
                // Only a cancel callback is passed here, so pressing Cancel is expected to record
                // just "cancel".
                b.Show(owner, false, h => seen.Add("cancel"));
                ButtonOf(b, "Cancel").PerformClick();
                Assert.Equal(new[] { "ok rtsp://127.0.0.1/a", "cancel" }, seen);
            }
        }
    }
}
