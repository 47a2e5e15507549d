/*
 * Drives three custom controls the way a user would and checks what they report back: a histogram
 * view whose range cursors are dragged, a slider wrapping a TrackBar, and a collapsible expander.
 * Each control is built in memory without being shown. Input is fed straight into the protected
 * handlers, or through reflection where no subclass is used. The outcome is read from listener
 * records, callbacks, sizes and flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class HistogramAndSliderTests
    {
        /// <summary>
        /// Subclassing the view gives the test access to its protected mouse handlers.
        /// </summary>
        private class Mouse : UserControlHistogramView
        {
            public void Drag(int x0, int x1)
            {
                // Press, one move and release at the same height, so a drag yields two move
                // reports and one commit, as asserted below.
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x0, 50, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x1, 50, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x1, 50, 0));
            }
        }

        /// <summary>
        /// Keeps every event the view's sender raises, in order, casting each payload to a double
        /// array.
        /// </summary>
        private class Cleaning : EventSender.Listener
        {
            public List<(string name, double[] args)> events = new List<(string, double[])>();
            public void OnEvent(string name, object args) => events.Add((name, (double[])args));
        }

        [Fact]
        public void DraggingACursorReportsTheNewRange()
        {
            var h = new Histogram();
            for (int v = 0; v < 100; v++)
                h.add(v);
            var view = new Mouse { Width = 140, Height = 100 };
            var listener = new Cleaning();
            view.sender.addListener(listener);
            view.SetHistogram(h, 10, 90);

            // 100 values over 100 px from x = 20: x = 70 is value 50, near neither cursor but nearer the low one.
            view.Drag(40, 70);

            // The first RangeChanged comes from the press and the second from the move, which is
            // why the move's values are read from index 1.
            Assert.Equal(new[] { "RangeChanged", "RangeChanged", "RangeChangedCommit" }, listener.events.Select(k => k.name));
            double[] last = listener.events[1].args;
            Assert.Equal(50, last[0]);
            // Only the dragged cursor gets a number in the move report; the other slot stays NaN.
            Assert.True(double.IsNaN(last[1]));
            // The commit gives both ends, 50 and 90, and then the same pair again.
            Assert.Equal(new double[] { 50, 90, 50, 90 }, listener.events[2].args);
        }

        [Fact]
        public void SliderRunsOnChangeForUserMovesOnly()
        {
            var values = new List<double>();
            var s = new SliderControl();
            s.init(0, 1000, 50, 2, values.Add);
            s.Value = 20;
            // Setting Value in code does not run the callback.
            Assert.Empty(values);

            // Moving the inner TrackBar counts as a user move: the callback gets 250, and Value
            // reads the same.
            s.Controls.OfType<TrackBar>().Single().Value = 250;
            Assert.Equal(new[] { 250.0 }, values);
            Assert.Equal(250, s.Value);
        }

        [Fact]
        public void ExpanderFoldsToItsHeaderAndBack()
        {
            var e = new Expander { Size = new System.Drawing.Size(300, 185) };
            Label header = ExpanderHelper.CreateLabelHeader(e, "PDF properties", System.Drawing.Color.White, null, null, 25);
            e.Content = new Panel { Height = 160 };
            int changes = 0;
            e.StateChanged += (s, a) => changes++;

            e.Expanded = false;
            // Folded, the expander is as tall as the header height passed in, 25 px, and its
            // content is hidden.
            Assert.Equal(25, e.Height);
            Assert.False(e.Content.Visible);
            // OnClick is protected, so reflection stands in for a click on the header.
            header.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(header, new object[] { System.EventArgs.Empty });
            Assert.True(e.Expanded);
            Assert.Equal(185, e.Height);
            // One change for folding and one for the click that opens it again.
            Assert.Equal(2, changes);
        }
    }
}
