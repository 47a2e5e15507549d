/*
 * Tests the remote-settings dialog that an AutoForm shows. Each edit is handed to the send
 * callback as "id|value", and only while the connection check returns true. A value waits as the
 * one to send until the remote answers or a timer pass finds it expired. The connection flag and
 * the sent list are instance fields, so every test gets a fresh pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class RemoteDialogTests
    {
        /// <summary>
        /// Gets every send callback call as "id|value".
        /// </summary>
        private readonly List<string> sent = new List<string>();
        private bool connected = true;

        private Dialog Instruments()
        {
            // The dialog calls the first lambda for each value it sends and the second to ask
            // whether it may send.
            var d = new Dialog((id, val) => sent.Add(id + "|" + val), () => connected, "NaviScan");
            d.addCategory("SECTION1", "Sonar");
            // Range starts at 50, takes values from 1 to 200, and its label gets the unit as
            // "Range [m]".
            d.addDouble("SECTION1|3", "Range", "50", "1", "200", "m");
            // The starting value is an index into the list, so 1 shows as "Ping".
            d.addEnum("SECTION1|4", "Mode", "1", "Off,Ping,Record");
            d.addCategory("SECTION255", "Logging");
            d.addBool("SECTION255|0", "Logging", "0");
            return d;
        }

        [Fact]
        public void AnEditInTheFormIsSentAndShownUntilTheRemoteAnswers()
        {
            var d = Instruments();
            using (var f = new AutoForm(d, d.name))
            {
                f.Show();
                // Each category adds a header row, so two categories and three settings make five
                // rows.
                Assert.Equal(new[] { "Sonar", "Range [m]", "Mode", "Logging", "Logging" }, AutoFormTests.Rows(f).Select(r => r.label));
                Assert.Equal("Ping", d.getProperty("SECTION1|4").getValueForUI());

                AutoFormTests.Rows(f)[1].editor.Text = "120";
                // Typing in the Range editor sends at once, with the value added after the
                // property id.
                Assert.Equal(new[] { "SECTION1|3|120" }, sent);
                Assert.Equal(120, ((Dialog.RemoteNumeric)d.getProperty("SECTION1|3")).getValue());

                // A report while the change is unanswered does not hide it; the answer does.
                d.getProperty("SECTION1|3").setReceivedValue("50", true, true);
                Assert.Equal("120", d.getProperty("SECTION1|3").getValueToSend());
                d.getProperty("SECTION1|3").setReceivedValue("100", success: true, force: true);
                Assert.Equal("100", d.getProperty("SECTION1|3").getValueToSend());

                ((CheckBox)AutoFormTests.Rows(f)[4].editor).Checked = true;
                // A checked bool goes out as "1".
                Assert.Equal("SECTION255|0|1", sent.Last());
                Assert.True(((Dialog.RemoteBool)d.getProperty("SECTION255|0")).val);
            }
        }

        [Fact]
        public void NothingIsSentOutOfRangeOrWhileDisconnectedAndUnansweredValuesTimeOut()
        {
            var d = Instruments();
            var range = (Dialog.RemoteNumeric)d.getProperty("SECTION1|3");
            range.setValue(500);
            // 500 is outside 1 to 200, so nothing goes out.
            Assert.Empty(sent);

            connected = false;
            d.onTimer();
            ((Dialog.RemoteEnum)d.getProperty("SECTION1|4")).setSelectedIndex(2);
            // While disconnected, a change to the enum is not sent either.
            Assert.Empty(sent);

            connected = true;
            d.onTimer();
            // With a timeout of zero, any value still waiting for an answer expires at the next
            // timer pass.
            d.timeout_sec = 0;
            range.setValue(20);
            Assert.Equal("20", range.getValueToSend());
            // The pause makes sure time has passed before the timer checks for expiry.
            System.Threading.Thread.Sleep(20);
            d.onTimer();
            // With no answer, the value to send goes back to 50, the value the remote reported
            // last.
            Assert.Equal("50", range.getValueToSend());
        }
    }
}
