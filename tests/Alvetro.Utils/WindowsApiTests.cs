/*
 * Exercises the Windows API wrappers. EMessageBox.ShowError must block until its OK button is
 * pressed. IniFile must read, write, list and delete keys in an INI file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using Xunit;

namespace Tests.AlvetroUtils
{
    // The Windows API calls of Alvetro.Utils, answered under Mono by the stand-in stubs/WindowsApi.
    public class WindowsApiTests
    {
        [Fact]
        public void ShowError_ShowsItsWindowAndReturnsWhenItsButtonIsPressed()
        {
            Button pressed = null;
            var timer = new Timer { Interval = 100 };
            // ShowError blocks this thread. A timer on the same message loop finds the visible box
            // and clicks OK so that the call can return.
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.OfType<EMessageBox>().FirstOrDefault(f => f.Visible);
                if (box == null) return;
                timer.Stop();
                pressed = box.Controls.OfType<Button>().Single(b => b.Text == "OK");
                pressed.PerformClick();
            };
            timer.Start();
            EMessageBox.ShowError("The survey file could not be read.", "Import");
            timer.Dispose();
            Assert.NotNull(pressed);
        }

        [Fact]
        public void IniFile_ReadsBackWhatItWrote_AndAMissingKeyGivesTheDefault()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                var ini = new IniFile(path);
                ini.WriteValue("Vessel", "Draft", "4.2");
                ini.WriteValue("Vessel", "Name", "Surveyor");
                // Section and key lookups ignore case: "vessel"/"draft" finds "Vessel"/"Draft".
                Assert.True(ini.ReadValue("vessel", "draft", out string draft));
                Assert.Equal("4.2", draft);
                Assert.False(ini.ReadValue("Vessel", "Beam", out string beam));
                // A missing key returns false along with an empty string.
                Assert.Equal("", beam);
                Assert.Equal(new[] { "Draft", "Name" }, ini.GetKeys("Vessel"));
                // Writing null removes the key, so reading it afterwards fails.
                ini.WriteValue("Vessel", "Draft", null);
                Assert.False(ini.ReadValue("Vessel", "Draft", out draft));
            }
            finally { File.Delete(path); }
        }
    }
}
