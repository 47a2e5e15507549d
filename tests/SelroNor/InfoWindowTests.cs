/*
 * Builds an info window from a host that lists categorised lines and checks the ListView it fills.
 * The host pushes categories, numbers, counts, flags and coloured statuses into the builder. The
 * test reads the result back as group headers, label and value sub-items, the tab title and one
 * status colour.
 */
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class InfoWindowTests
    {
        private class Profile : InfoWindow.Host
        {
            /// <summary>
            /// With one decimal requested, 1480.25 shows as "1480.3 m/s" in the assertion below.
            /// </summary>
            public double minSpeed = 1480.25;
            public bool connected;

            public string GetLabel() => "SVP 1";

            public void getInfo(InfoWindow.InfoWindowItems iw)
            {
                iw.addCategory("Sound velocity");
                iw.addDouble("Minimum sound speed", minSpeed, 1, "m/s", 1);
                iw.addInt("Samples", 12);
                iw.addCategory("Link");
                iw.addBool("Connected", connected);
                // The status colour follows the link state, so an unconnected profile shows red.
                iw.addStatus("Reader", connected ? "online" : "offline", connected ? System.Drawing.Color.Green : System.Drawing.Color.Red);
            }
        }

        [Fact]
        public void TheWindowShowsTheHostsLinesByCategory()
        {
            var p = new Profile();
            using (var w = new InfoWindow(p))
            {
                var list = w.Controls.OfType<ListView>().Single();
                // The tab title is "Info - " followed by the host's label.
                Assert.Equal("Info - SVP 1", w.TabText);
                Assert.Equal(new[] { "Minimum sound speed\t1480.3 m/s", "Samples\t12", "Connected\tNo", "Reader\toffline" },
                    list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "\t" + i.SubItems[1].Text));
                Assert.Equal(new[] { "Sound velocity", "Link" }, list.Groups.Cast<ListViewGroup>().Select(g => g.Header));
                // Item 3 is the Reader status line, and its value sub-item carries the colour
                // passed in.
                Assert.Equal(System.Drawing.Color.Red, list.Items[3].SubItems[1].ForeColor);
            }
        }
    }
}
