/*
 * Draws a horizontal deviation bar comparing a linked live value with an ideal value plus or minus
 * a range. prepare copies the live value into val and keeps the medium threshold no higher than
 * the high one. paint derives two fractions from val. One places a cursor triangle along the bar.
 * The other sizes a coloured segment grown from the bar's centre, which is coloured by how far val
 * strays. OnTimer asks for a repaint whenever the live value changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using MeshDecimator.Math;

namespace NaviModel
{
    class SliderWidget : BaseWidget
    {
        /// <summary>
        /// Creates the widget already linked to the named series of a provider and titled with that
        /// name. The provider reaches setLink through an as cast to ENMSelectable.
        /// </summary>
        public SliderWidget(ILiveDataProvider provider, string seriesName,double range, DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV)
            : this(alignH, alignV)
        {
            this.WidgetName = seriesName;
            liveItem.setLink(provider as ENMSelectable, seriesName);
            this.range = range;
           
        }
        LinkedDouble liveItem = new LinkedDouble();

        double range = 10.0;
        double ideal = 0.0;
        protected double val = 0.0;
        protected double mediumWarningThres = 0.7;
        protected double highWarningThres = 0.9;
        Color baseBarColour = Color.FromArgb(unchecked((int)0xFF20CFFF));
        Color medWarningColour = Color.Yellow;
        Color highWarningColour = Color.Red;

        /// <summary>
        /// Layout fractions. The first two give the bar's top and its height relative to the widget
        /// height. The third gives the side margin relative to the widget width.
        /// </summary>
        double barpos_frac = 0.4;
        double barh_frac = 0.15;
        double barmargin_frac = 0.1;

        public SliderWidget()
            : this(null, null)
        {
            
        }

        public SliderWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV)
            : base(alignH, alignV, new GlobalSingletonWrapper())
        {
          
        }

        public SliderWidget(SliderWidget sw)
            : base(sw, new GlobalSingletonWrapper())
        {
            this.liveItem = sw.liveItem;

            this.ideal = sw.ideal;
            this.range = sw.range;
            this.val = sw.val;
            this.mediumWarningThres = sw.mediumWarningThres;
            this.highWarningThres = sw.highWarningThres;
            this.baseBarColour = sw.baseBarColour;
            this.medWarningColour = sw.medWarningColour;
            this.highWarningColour = sw.highWarningColour;

            this.barpos_frac = sw.barpos_frac;
            this.barh_frac = sw.barh_frac;
            this.barmargin_frac = sw.barmargin_frac;


        }

     
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

           
            dgc.addDoubleLiveDataLinked("Value", liveItem, "");
            dgc.addDouble("Ideal", "ideal", "", 1.0, "");
            dgc.addDouble("Range", "range", "", 1.0, "Set the range from the ideal value");
            dgc.addCategory("Thresholds");
            dgc.addSlider("Medium warning threshold", "mediumWarningThres", "%", 100.0, 0.0, 1.0, "Set the percentage at which the bar changes to the medium color threshold.", false);
            dgc.addSlider("High warning threshold", "highWarningThres", "%", 100.0, 0.0, 1.0, "Set the percentage at which the bar changes to the high color threshold.", false);
            dgc.addCategory("Colours");
            dgc.addColor("Base bar colour", "baseBarColour", "Set the base colour of the bar");
            dgc.addColor("Medium warning threshold colour", "medWarningColour", "Set the medium warning colour of the bar");
            dgc.addColor("High warning threshold colour", "highWarningColour", "Set the high warning colour of the bar");

            dgc.addCategory("Layout");
            dgc.addSlider("Bar pos", "barpos_frac", "%", 100.0, 0.0, 1.0, "", false);
            dgc.addSlider("Bar height", "barh_frac", "%", 100.0, 0.0, 1.0, "", false);
            dgc.addSlider("Bar margin", "barmargin_frac", "%", 100.0, 0.0, 0.5, "", false);
            
          
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.LinkedDouble(liveItem, "LiveItem", 0.0);
            // The default argument for ideal is 10.0, while the field starts at 0.0.
            ser.SerializeDouble(ref ideal, "ideal", 10.0);
            ser.SerializeDouble(ref range, "range", 10.0);
            ser.SerializeDouble(ref mediumWarningThres, "mediumWarningThres", 0.7);
            ser.SerializeDouble(ref highWarningThres, "highWarningThres", 0.9);
            ser.SerializeColor(ref baseBarColour, "baseBarColour", Color.FromArgb(unchecked((int)0xFF20CFFF)));
            ser.SerializeColor(ref medWarningColour, "medWarningColour", Color.Yellow);
            ser.SerializeColor(ref highWarningColour, "highWarningColour", Color.Red);
            ser.SerializeDouble(ref barpos_frac, "barpos_frac", 0.4);
            ser.SerializeDouble(ref barh_frac, "barh_frac", 0.15);
            ser.SerializeDouble(ref barmargin_frac, "barmargin_frac", 0.1);

        }

        public override void prepare(GraphicsWrapper g, DrawInfo di)
        {
            this.w_px = 250.0;

            this.val = liveItem.val;

            // Keeps the order paint relies on, so the medium band always lies inside the high
            // band.
            if (this.mediumWarningThres > this.highWarningThres)
            {//simply set the mediumWarninThres to the same level as the highWarnThres
                this.mediumWarningThres = this.highWarningThres;
            }
        }

        double oldval = double.NaN;
        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            base.paint(g, x, y, di);

            var barShadowBrush = g.CreateBrush(Color.FromArgb(70, 0, 0, 0));
            var barCursorBrush = g.CreateBrush(Color.White);
            var barPen = g.CreatePen(this.baseBarColour);
            var barTickPen = g.CreatePen(Color.White);


            // Example: ideal 10 and range 10 give min 0 and max 20. val 15 then gives valFrac
            // 0.75, placing the cursor three quarters along the bar, and valFracIdeal 0.25.
            var minVal = (ideal - range);
            var maxVal = (ideal + range);
            double valFrac = (val - minVal) / (maxVal - minVal);
            valFrac = MathHelper.Clamp(valFrac, 0, 1);

            // The deviation is divided by the full span of 2 × range, so ±0.5 reaches a bar end.
            // Beyond the range it grows up to ±1, and the drawn segment is clamped at the ends.
            double valFracIdeal = (val - ideal) / (maxVal - minVal);
            valFracIdeal = MathHelper.Clamp(valFracIdeal, -1.0, 1);


            var margin = this.w_px * barmargin_frac;
            var barLeft = x + margin;
            var barRight = x + this.w_px - margin;
            var widgetH = di.widgeth_px;
            var barh = widgetH * this.barh_frac;

            var barY = y + widgetH * this.barpos_frac;
            var barW = barRight - barLeft;

            var barXCenter = barLeft + barW / 2;



            g.FillRectangle(barShadowBrush, barLeft, barY, barW, barh);

            // Both thresholds are halved to the same ±0.5 scale. With medium 0.7 and high 0.9, val
            // 15 (0.25) keeps the base colour and val 18 (0.4 > 0.35) turns medium. val 20 (0.5 >
            // 0.45) turns high. The high check comes second, so it overrides the medium one. Its
            // lower side uses >=, so exactly -0.45 counts as high while +0.45 does not.
            double tick_threshold = this.mediumWarningThres / 2;
            double metBarWarning = this.highWarningThres / 2;
            if (tick_threshold * (-1) > valFracIdeal || valFracIdeal > tick_threshold)
            {
                barPen.Color = medWarningColour;
            }
            if (metBarWarning * (-1) >= valFracIdeal || valFracIdeal > metBarWarning)
            {
                barPen.Color = highWarningColour;
            }

            // The line is as thick as the bar and drawn through its mid-height, from the centre to
            // the value.
            barPen.Width = barh;
            var barYHalfH = barY + barPen.Width / 2.0;
            var barval = barXCenter + barW * valFracIdeal;
            barval = MathHelper.Clamp(barval, barLeft, barRight);
            g.DrawLine(barPen, barXCenter, barYHalfH, barval, barYHalfH);

            // The cursor is a triangle 10 px wide and 8 px tall. Its tip touches the top of the
            // bar at the clamped value position and points down.
            var barTickPos = barLeft + barW * valFrac;
            List<EVector2D> pos = new List<EVector2D>();
            pos.Add(new EVector2D(0, 0));
            pos.Add(new EVector2D(-5, -8));
            pos.Add(new EVector2D(5, -8));

            foreach(var p in pos)
            {
                p.x += barTickPos;
                p.y += barY;
            }
            g.FillPolygon(barCursorBrush, pos);
            

            // Three 4 px white ticks mark the bar's left end, centre and right end, extending 1 px
            // above and below it.
            double tolerance = 1;
            barTickPen.Width = 4.0;

            var barBottom = barLeft;
            var barTop = barLeft + barW;
            var barCenter = barLeft + (barW / 2);
            g.DrawLine(barTickPen, barBottom, barY - tolerance, barBottom, barY + barh + tolerance);
            g.DrawLine(barTickPen, barCenter, barY - tolerance, barCenter, barY + barh + tolerance);
            g.DrawLine(barTickPen, barTop, barY - tolerance, barTop, barY + barh + tolerance);

            var minMaxFont = g.CreateFont(di.f1.Name, di.f1.Height);
            // The underscore sits just left of the bar near the top of the widget, and the plus
            // sign sits at the right end, 12 px below the widget top.
            g.DrawString("_", minMaxFont, barCursorBrush, barBottom - g.MeasureString("_", minMaxFont).x - 2, y + 2);
            g.DrawString("+", minMaxFont, barCursorBrush, barTop, y + 12);
        }

        public override string GetValue()
        {
            return this.val.ToString();
        }

        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);
          
            double v = this.liveItem.val;
            // oldval starts as NaN, which is unequal to everything, so the first tick always
            // reports a change. A NaN live value also reports a change on every tick.
            b |= (oldval != v);
            oldval = v;
            return b;
        }

    }
}
