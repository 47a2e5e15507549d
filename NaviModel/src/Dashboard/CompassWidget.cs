/*
 * Shows a linked live double, in degrees, as a compass drawing under the widget name, in a square
 * block of _size by _size cells. onPaint records the value it drew in drawnval, and OnTimer
 * compares it with the live value, so a repaint is asked for only when they differ.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Alvetro.Common.MGeometry;

namespace NaviModel.Dashboard
{
    class CompassWidget : Widget
    {
        private LinkedDouble val = new LinkedDouble();
        private double drawnval;
        private int _size = 1;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleLiveDataLinked("Value", val, "deg");
            var size = dgc.addInt("Size", "_size", "", 1d, "Size of widget in dashboard");
            // Columns and Rows follow _size, so a size change forces the parent dashboard to lay
            // out again when it is an NMDashboardView.
            size.onChanged += () => (m_Parent as NMDashboardView)?.ForceLayout();
        }

        public CompassWidget()
        {
            EModel.Name = "Compass";
        }
        public override int Columns => _size;
        public override int Rows => _size;

        public override void onPaint(GraphicsWrapper gw, ERectangle rect, DrawParameters dp)
        {
            string p0 = "[";
            var nameRect = gw.MeasureString(p0, dp.namefont);

            double hbase = nameRect.y;
            drawnval = val.val;
            // A top strip one text line high holds the name; the rest goes to the compass.
            var rects = rect.SplitVertical(hbase, -1);
            NMDashboardView.drawString(gw, dp.namefont, dp.nameColor, rects[0].Left, rects[0].Top, 0, 0, EModel.Name);


            CompassDrawing.DrawCompass(gw, rects[1], dp.valueColor, drawnval);
        }

        public override bool OnTimer(int ticks)
        {
            return drawnval != val.val;
        }

        public override string asString()
        {
            return Geometry.formatSignificantDigits(val.val, 0);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.LinkedDouble(val, "LiveSeries",0);
            ser.SerializeInt(ref _size, "size", 1);
        }
    }
}
