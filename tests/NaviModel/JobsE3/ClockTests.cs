using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsE3
{
    // A clock view (DataModel.onNewClockWindow, whose menu item is not in the sources) shows the time, set anew on the
    // window's timer (its form hears OnTimer, the data model's tick).
    public class ClockTests
    {
        [Fact]
        public void TheClockWindowShowsTheTimeAsItTicks()
        {
            var w = MainWindow.Checked;
            w.Do(() => MainWindow.DM.onNewClockWindow());
            var clock = w.Until(() => MainWindow.DM.GetViews().getSelectables<ClockWindowNode>().LastOrDefault());
            var time = w.Do(() => clock.getForm().Controls.Find("label1", true).Single());
            DateTime Shown() => DateTime.ParseExact(w.Do(() => time.Text), CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, CultureInfo.CurrentCulture);
            Assert.True(w.Wait(() => time.Text != "label1"), w.Do(() => time.Text));
            var first = Shown();
            Assert.InRange((DateTime.Now - first).TotalSeconds, -1, 2);
            Assert.True(w.Wait(() => Shown() > first, 5));
        }
    }
}
