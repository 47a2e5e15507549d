/*
 * Shows the accumulated turning angle as a spiral plus a label with the number of full turns.
 * paint splits the box into a square spiral area and a label area. It builds the spiral from
 * points at 5-degree steps whose radius shrinks from outer to inner, then rescales them to fit.
 * Finally it marks the start with a yellow dot and prints the turn count under the title.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;


namespace NaviModel
{
    class TurnsWidget : BaseWidget
    {

        public LinkedDouble angleTravelled = new LinkedDouble();

        public TurnsWidget()
            : this(null, null)
        {
        }

        public TurnsWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV)
            : base(alignH, alignV, new GlobalSingletonWrapper())
        {
            this.WidgetName = "Turns";
        }

        public TurnsWidget(TurnsWidget tw)
            : base(tw, new GlobalSingletonWrapper())
        {
            this.angleTravelled = tw.angleTravelled;
        }

        public override void prepare(GraphicsWrapper g, DrawInfo di)
        {
            base.prepare(g, di);
            this.w_px = g.MeasureString("WWWWWWWWW", di.f1).x;
        }

        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            base.paint(g, x, y, di);

            var drawRect = new ERectangle(x, y, this.w_px, this.h_px);
            drawRect = drawRect.inflate(-di.margin_px);

            var angleTotal = angleTravelled.val;
            // Converts degrees to turns, so 900 becomes 2.5.
            var tot_turns = angleTotal / 360.0;

            //split rect in two
            var spiralAndLabels = drawRect.SplitHorizontal(new double[] { drawRect.Height, -1 });
            var spiralRect = spiralAndLabels[0];
            var labelRect = spiralAndLabels[1];

            //draw spiral
            var spiraltop = new EVector2D(spiralRect.CenterX, spiralRect.CenterY);
            double h = 5.0;//deg
            double start_r = spiralRect.Height * 0.5;
            double end_r = spiralRect.Height * 0.1;
            double start_a = 0;
            double end_a = angleTotal;

            // One point per 5 degrees, clamped to the range 5 to 500. 900 degrees gives 180
            // points, while 3000 degrees would need 600 and gets 500. The minimum keeps num - 1 at
            // least 4 in the divisions below.
            int num = (int)Math.Round(Math.Abs(angleTotal) / h);
            
            if (num < 5) num = 5;
            if (num > 500) num = 500;

            List<EVector2D> pos = new List<EVector2D>();


            for (int i = 0; i < num; ++i)
            {
                // Angle runs linearly from 0 to the total, and radius from half to a tenth of the
                // area height. So the first point lies on the outer ring and the last on the inner
                // one.
                double angle = i * (end_a - start_a) / (num - 1) + start_a;
                double dist = i * (end_r - start_r) / (num - 1) + start_r;
                var p = new EVector2D(0, -dist);
                p.rotateDEG(-angle);
                pos.Add(p);
            }

            //compute spiral bb and rescale it to fit in the rect
            var bb = new EBoundingBox();
            // The spiral is centred on its bounding box and scaled so its larger extent equals the
            // area height. Short arcs and long windings alike therefore fill the square.
            bb.Add(pos);
            var center = new EVector2D(bb.Center);
            double maxd = Math.Max(bb.dx, bb.dy);

            for (int i = 0; i < pos.Count; ++i)
            {
                pos[i].sub(center);
                pos[i].scale(spiralRect.Height / maxd);
                pos[i].add(spiraltop);
            }

            var pencol = Color.White;
            var pen = g.CreatePen(pencol);
            pen.Width = 1;
            g.DrawPolyline(pen, pos);


            // pos[0] is the start of the path, at angle 0 and the outer radius.
            var star = pos[0];

            //fill start of spiral
            var starbb = new ERectangle(star.x, star.y, 0, 0).inflate(3);
            g.FillCircle(g.CreateBrush(Color.Yellow), starbb);

            var rectsText = labelRect.SplitVertical(new double[] { di.f1h, di.f2h }, 2);
            var label1rect = rectsText[0];
            var label2rect = rectsText[1];

            g.DrawStringCentered(WidgetName, di.f1, g.CreateBrush(Color.White), label1rect);
            g.DrawStringCentered(tot_turns.ToString("F1"), di.f2, g.CreateBrush(Color.White), label2rect);
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);


            dgc.addDoubleLiveDataLinked("Value", this.angleTravelled, "");

        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.LinkedDouble(this.angleTravelled, "Value", 0.0);

        }

        public override string GetValue()
        {
            // Reports the raw angle in degrees with one decimal in invariant culture, not the turn
            // count shown on screen.
            return this.angleTravelled.val.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
        }

    }
}
