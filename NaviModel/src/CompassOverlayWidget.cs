/*
 * Draws a compass dial for a linked heading value inside a widget box whose width follows the
 * font. prepare sets the width, and paint draws the dial in the box inset by the margin. GetValue
 * reports the heading with one decimal in invariant culture.
 */
using System;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Utils;
using System.Xml.Serialization;

namespace NaviModel
{
    class CompassOverlayWidget : BaseWidget
    {
        protected LinkedDouble heading = new LinkedDouble();

        public CompassOverlayWidget()
            : this(null, null)
        {
        }

        public CompassOverlayWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV)
            : base(alignH, alignV, new GlobalSingletonWrapper())
        {
            this.WidgetName = "Compass";
        }

        public CompassOverlayWidget(CompassOverlayWidget cow)
            : base(cow, new GlobalSingletonWrapper())
        {
            // Shares the same LinkedDouble object with the source widget.
            this.heading = cow.heading;
        }

        public override void prepare(GraphicsWrapper g, DrawInfo di)
        {
            base.prepare(g, di);

            // Width is that of nine W characters in the title font, rounded to whole pixels, so it
            // depends on the font size and not on the heading.
            this.w_px = Math.Round(g.MeasureString("WWWWWWWWW", di.f1).x);
        }

        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            base.paint(g, x, y, di);

            var drawRect = new ERectangle(x, y, this.w_px, this.h_px);
            CompassDrawing.DrawCompass(g, drawRect.inflate(-di.margin_px), g.CreateBrush(Color.White), this.heading.val);

        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleLiveDataLinked("Heading", this.heading, "deg");

        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Stores the heading's link under the key Heading, with 0.0 given as the default.
            ser.LinkedDouble(this.heading, "Heading", 0.0);

        }

        public override string GetValue()
        { 
            return this.heading.val.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
