/*
 * Draws one dashboard tile whose look comes from one of six Design objects: multi-line, key-value,
 * status dot, bulp, gauge or instrument state. On each paint a ContentWrap is built from the
 * widget. It takes the raw value and attributes from getStringAndAttributes, swaps in a state
 * string when the value falls in a configured number range, and then maps the value through the
 * translate table. The active Design draws from that wrapper and answers the font-fit question
 * against the widget itself. The design choice, its settings, the translate string and the three
 * ranges go to the property grid and to serialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Dashboard
{
    class ThreeLinesWidget : Widget
    {
        /// <summary>
        /// Read-only view handed to a Design's onPaint, so the style draws the translated value and
        /// the range-derived attributes.
        /// </summary>
        public interface IContent
        {
            string getName();
            string getValue();
            string getLine3(DrawParameters dp);
            string getAttributes();

            double getValueAsDouble();
        }

        /// <summary>
        /// Field initializers run before this body, so designs is already filled and the first
        /// entry, the multi-line style, becomes the default.
        /// </summary>
        public ThreeLinesWidget()
        {
            design = designs[0];
        }

        /// <summary>
        /// Looks up the status instance within designs and keeps the current design if none is
        /// found; the two setters below follow the same pattern for their styles.
        /// </summary>
        public void setStatusStyle()
        {
            Design d = designs.FirstOrDefault(k => k is StatusStyle);
            if (d == null) {return;}
            design = d;
        }

        public void setBulpStyle()
        {
            Design d = designs.FirstOrDefault(k => k is BulpStyle);
            if (d == null) { return; }
            design = d;
        }

        public void setInstrumentStateStyle()
        {
            Design d = designs.FirstOrDefault(k => k is InstrumentState);
            if (d == null) { return; }
            design = d;
        }

        public class ContentWrap : IContent
        {
            private string attributes;
            private ThreeLinesWidget ww;
            private string val;

            public ContentWrap(ThreeLinesWidget ww)
            {
                this.ww = ww;
                // The order matters: ranges are matched against the untranslated value, and only
                // then is the text translated for display. Example: with translate "5=OK", a raw
                // "5" is range-checked as 5 and then shown as OK.
                ww.getStringAndAttributes(out val, out attributes);
                string att2 = ww.getAttributesFromValue(val);
                // A range match replaces whatever attributes the widget supplied; with no match,
                // the widget's own attributes are kept.
                if (att2 != null) attributes = att2;
                val = ww.translateValue(val);
            }

            public string getAttributes()
            {
                return attributes;
            }

            public string getLine3(DrawParameters dp)
            {
                return ww.getLine3(dp);
            }

            public string getName()
            {
                return ww.EModel.Name;
            }

            public string getValue()
            {
                return val;
            }

            public double getValueAsDouble()
            {
                return ww.getValueAsDouble();
            }
        }

        /// <summary>
        /// Base paint, then the overridable background, then the design on top. A fresh ContentWrap
        /// per paint means the value is re-read and re-translated every time.
        /// </summary>
        public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp)
        {
            base.onPaint(gw, r, dp);
            drawBackground(gw, r, dp);
            design.onPaint(gw, r, dp, new ContentWrap(this));
        }

        public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw)
        {
            return design.isGoodFontSize(dp, r, gw, this);
        }

        /// <summary>
        /// Empty hook that subclasses can use to paint behind the design.
        /// </summary>
        protected virtual void drawBackground(GraphicsWrapper gw, ERectangle r, DrawParameters dp)
        {
        }

        public override string asString()
        {
            return "";
        }

        /// <summary>
        /// Default is NaN; of the designs here, only GaugeStyle reads this value, through
        /// ContentWrap.
        /// </summary>
        public virtual double getValueAsDouble()
        {
            return double.NaN;
        }

        /// <summary>
        /// Default value is asString() with empty attributes. The designs search attributes as
        /// lowercase substrings such as state=good.
        /// </summary>
        public virtual void getStringAndAttributes(out string val, out string att)
        {
            val = asString();
            att = "";
        }

        public virtual string getLine3(DrawParameters dp)
        {
            return "";
        }

        #region Styles
        /// <summary>
        /// Always one of the instances in designs: the constructor and setters pick from it, and
        /// the array is given to the grid list and to SerializeOptions as the choices. Each widget
        /// owns its own six instances, so style settings are per widget.
        /// </summary>
        private Design design;
        private Design[] designs = {new ThreeLineStyle(), new KeyValueStyle(), new StatusStyle(), new BulpStyle(), new GaugeStyle(), new InstrumentState()};

        /// <summary>
        /// Each style both paints and decides whether the current fonts fit rectangle r; as a
        /// DynamicGridOption it also carries its own grid fields and serialization.
        /// </summary>
        private abstract class Design : DynamicGridOption
        {
            public abstract void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww);

            public abstract bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww);
        }

        /// <summary>
        /// Reads the value as three space-separated parts and shows the first two as a rate in Hz
        /// and a latency in ms. The text turns red when the rate is under ratealarm_hz or the
        /// latency is over latencyalarm_ms.
        /// </summary>
        private class InstrumentState : Design
        {
            private double ratealarm_hz = 0.1;
            private double latencyalarm_ms = 100;

            /// <summary>
            /// Uses the value-font cap height h. The height must hold 6 h and the width must hold
            /// 10 × 0.7 h. Example: h 12 needs a height of at least 72 and a width of at least 84.
            /// </summary>
            public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww)
            {
                var stringFirstLine = gw.getFontMetrics(dp.valuefont).caph;
                var stringSecondLine = stringFirstLine * 0.7;
                int linesInFirst = 6;
                int linesInSecond = 10;
                if (linesInFirst * stringFirstLine > r.Height)
                {
                    return false;
                }
                if (linesInSecond * stringSecondLine > r.Width)
                {
                    return false;
                }
                return true;
            }

            public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww)
            {
                string info = ww.getValue();
                string name = ww.getName();
                // Any value that does not split into exactly three parts, empty included, is shown
                // as a single "-"; with three parts, the third is dropped.
                string[] vals = info.Split(' ');
                string[] keys;
                string[] unit;
                if (vals.Length == 3)
                {
                    vals = vals.Take(2).ToArray();
                    keys = "R;L".Split(';');
                    unit = "Hz;ms".Split(';');

                }
                else
                {
                    vals = new [] {"-"};
                    keys = new[] { "" };
                    unit = new[] { "" };
                    
                }

                var namefontHeigth = gw.getFontMetrics(dp.namefont).caph;
                var valuefontHgight = gw.getFontMetrics(dp.valuefont).caph;
                List<double> lines = new List<double>();
                // One row for the name plus one per shown value: 3 rows normally, 2 for the "-"
                // case.
                for(int i = 0; i < vals.Length+1; i++)
                {
                    var lineHeight = i == 0 ? namefontHeigth : valuefontHgight;
                    lines.Add(lineHeight);
                }
                var rects = r.SplitVertical(lines, namefontHeigth);


                gw.DrawStringCenteredClipped(name, dp.namefont, dp.nameColor, rects[0], 0);
                GraphicsWrapper.GraphicsBrush color = dp.valueColor;
                // All values share the one colour from GetTextColor, so a single breached limit
                // turns both red.
                color = GetTextColor(dp, vals, keys, unit);
                for (int i=0;i<vals.Length;i++)
                {
                    rects[i + 1].deflate(valuefontHgight).SplitInTwoHorizontal(-1, -1, 0, out var half, out var otha);
                    var key = keys[i];
                    var val = vals[i];
                    var u = unit[i];
                    gw.DrawStringCentered(val+u, dp.valuefont, color, rects[i + 1]);
                }
            }

            /// <summary>
            /// Starts green and turns red if index 0 parses below ratealarm_hz or index 1 parses
            /// above latencyalarm_ms. Unparseable parts, such as "-", leave it green. Example:
            /// values 0.05 and 20 give red, since 0.05 &lt; 0.1.
            /// </summary>
            private GraphicsWrapper.GraphicsBrush GetTextColor(DrawParameters dp, string[] vals, string[] keys, string[] unit)
            {
                var ret = dp.bggreen;
                for (var i = 0; i < vals.Length; i++)
                {
                    var key = keys[i];
                    var val = vals[i];
                    var u = unit[i];
                    if (i == 0 && double.TryParse(val,NumberStyles.Any,CultureInfo.InvariantCulture,out var d) && d < ratealarm_hz)
                    {
                        ret = dp.bgred;
                    }
                    if (i == 1 && double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out var l) && l > latencyalarm_ms)
                    {
                        ret = dp.bgred;
                    }
                }
                return ret;

            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDouble("Rate alarm","ratealarm_hz","Hz", 1, "Red when value comes below this limit");
                dgc.addDouble("Latency alarm", "latencyalarm_ms", "ms", 1, "Red when value comes below this limit");
            }

            /// <summary>
            /// The defaults passed here equal the field initializers, 0.1 and 100.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                ser.SerializeDouble(ref ratealarm_hz, "RateAlarm", 0.1);
                ser.SerializeDouble(ref latencyalarm_ms, "Latencylarm", 100);
            }

            
        }

        private class ThreeLineStyle : Design
        {
            protected bool drawName = true;

            public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww)
            {
                string val = ww.getValue();
                string att = ww.getAttributes();
                string name = ww.getName();
                string line3 = ww.getLine3(dp);

                FontMetrics mn = gw.getFontMetrics(dp.namefont);
                FontMetrics mv = gw.getFontMetrics(dp.valuefont);
                var hn = mn.lineh;
                var hv = mv.lineh;
                bool hasLine3 = !string.IsNullOrEmpty(line3);

                List<double> lineHeights = new List<double>();
                if (drawName) lineHeights.Add(hn);
                lineHeights.Add(hv);
                if (hasLine3) lineHeights.Add(hn);
                // Each row's height is the line height of its font, so the list order fixes which
                // sub-rectangle each row gets.
                ERectangle[] sub = r.SplitVertical(lineHeights.ToArray());


                GraphicsWrapper.GraphicsBrush vbrush = dp.valueColor;
                // Matching is a case-insensitive substring search, and later checks win, so text
                // holding both state=good and state=bad paints red. Of the designs here, only this
                // one maps state=unknown to grey.
                if (!string.IsNullOrEmpty(att))
                {
                    att = att.ToLower();
                    if (att.Contains("state=good")) vbrush = gw.CreateBrush(CoreColors.Green);
                    if (att.Contains("state=warning")) vbrush = gw.CreateBrush(CoreColors.Yellow);
                    if (att.Contains("state=bad")) vbrush = gw.CreateBrush(CoreColors.Red);
                    if (att.Contains("state=unknown")) vbrush = gw.CreateBrush(CoreColors.Grey);
                }

                int index = 0;
                if (index < sub.Length && drawName)
                {
                    NMDashboardView.drawString(gw, dp.namefont, dp.nameColor, sub[index].CenterX, sub[index].CenterY, 1, 1, name);
                    index++;
                }

                if (index < sub.Length)
                {
                    NMDashboardView.drawString(gw, dp.valuefont, vbrush, sub[index].CenterX, sub[index].CenterY, 1, 1, val);
                    index++;
                }
                
                if (index < sub.Length && hasLine3)
                {
                    NMDashboardView.drawString(gw, dp.namefont, dp.nameColor, sub[index].CenterX, sub[index].CenterY, 1, 1, line3);
                    index++;
                }
            }

            public override string getOptionName()
            {
                return "Multiple lines";
            }


            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addBool("Draw name","drawName","");
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeBool(ref drawName, "drawname", true);
            }

            public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww)
            {
                FontMetrics mn = gw.getFontMetrics(dp.namefont);
                FontMetrics mv = gw.getFontMetrics(dp.valuefont);
                var hn = mn.lineh;
                var hv = mv.lineh;
                bool hasLine2 = true;
                bool hasLine3 = !string.IsNullOrEmpty(ww.getLine3(dp));

                double hsum = 0;
                if (drawName) hsum += hn;
                if (hasLine2) hsum += hv;
                if (hasLine3) hsum += hn;

                double wlim = r.Width * 0.85;
                double hlim = r.Height * 0.9;

                var name = ww.EModel.Name;
                var val = ww.asString();

                if (string.IsNullOrEmpty(val))
                {
                    val = "-";
                }

                double wTitle = gw.MeasureString(name, dp.namefont).x;
                double wValue = gw.MeasureString(val, dp.valuefont).x;

                bool good_horz_name = wTitle < wlim;
                bool good_horz_value = wValue < wlim;
                bool good_vert = hsum < hlim;

                return good_horz_name && good_horz_value && good_vert;
            }
        }

        /// <summary>
        /// Draws the name at the left, vertically centered, and a dot with cap-height diameter at
        /// the right edge, inset by 0.2 h and coloured by state.
        /// </summary>
        private class StatusStyle : Design
        {
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww)
            {
                ww.getValue();
                string att = ww.getAttributes();
                string name = ww.getName();
                ww.getLine3(dp);

                GraphicsWrapper.GraphicsFont font = dp.valuefont;
                var m = gw.getFontMetrics(font);
                double h = m.caph;

                NMDashboardView.drawString(gw, font, dp.nameColor, r.Left, r.CenterY, 0, 1, name);

                GraphicsWrapper.GraphicsBrush vbrush = dp.valueColor;
                if (!string.IsNullOrEmpty(att))
                {
                    att = att.ToLower();
                    if (att.Contains("state=good")) vbrush = gw.CreateBrush(CoreColors.Green);
                    if (att.Contains("state=warning")) vbrush = gw.CreateBrush(CoreColors.Yellow);
                    if (att.Contains("state=bad")) vbrush = gw.CreateBrush(CoreColors.Red);
                }

                double space = h * 0.2;
                gw.FillEllipse(vbrush, r.Right - h - space, r.CenterY - h * 0.5, h, h);
            }


            public override void Serialize(ESerializer ser)
            {
            }

            /// <summary>
            /// Needs the name width plus a 0.5 h margin, the dot h and the 0.2 h inset to stay
            /// under r's width, and the name height under r's height. Example: h 10 and name width
            /// 80 give 97, which must be below the width.
            /// </summary>
            public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww)
            {
                GraphicsWrapper.GraphicsFont font = dp.valuefont;
                var m = gw.getFontMetrics(font);
                double h = m.caph;

                var mn = gw.MeasureString(ww.EModel.Name, font);
                double wn = mn.x;

                const double marg = 0.5;
                double wd = h * marg;
                double space = h * 0.2;

                bool horz = (wn + wd + h + space) < r.Width;
                bool vert = mn.y < r.Height;
                return horz && vert;
            }

            public override string getOptionName()
            {
                return "Status";
            }
        }

        /// <summary>
        /// Puts the name and the state-coloured value on one row in the value font, anchored at
        /// r.Left and r.Right.
        /// </summary>
        private class KeyValueStyle : Design
        {
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override string getOptionName()
            {
                return "Key value";
            }

            /// <summary>
            /// Fails when one value line is taller than r, or when the name, a 0.5 cap-height gap
            /// and the value together exceed the width. The width uses the raw
            /// getStringAndAttributes value, before translation.
            /// </summary>
            public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww)
            {
                FontMetrics mv = gw.getFontMetrics(dp.valuefont);
                var hv = mv.lineh;

                if (hv > r.Height) return false;

                ww.getStringAndAttributes(out string val, out string att);
                double wval = gw.MeasureString(val, dp.valuefont).x;
                double wn = gw.MeasureString(ww.EModel.Name, dp.valuefont).x;
                const double marg = 0.5;
                double wd = mv.caph * marg;
                if ((wn + wd + wval) > r.Width) return false;

                return true;
            }

            public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww)
            {
                string val = ww.getValue();
                string att = ww.getAttributes();
                string name = ww.getName();
                ww.getLine3(dp);

                GraphicsWrapper.GraphicsBrush vbrush = dp.valueColor;
                if (!string.IsNullOrEmpty(att))
                {
                    att = att.ToLower();
                    if (att.Contains("state=good")) vbrush = gw.CreateBrush(CoreColors.Green);
                    if (att.Contains("state=warning")) vbrush = gw.CreateBrush(CoreColors.Yellow);
                    if (att.Contains("state=bad")) vbrush = gw.CreateBrush(CoreColors.Red);
                }

                FontMetrics mv = gw.getFontMetrics(dp.valuefont);

                NMDashboardView.drawString(gw, dp.valuefont, dp.nameColor, r.Left, r.CenterY, 0, 1, name);
                NMDashboardView.drawString(gw, dp.valuefont, vbrush, r.Right, r.CenterY, 2, 1, val);
            }


            public override void Serialize(ESerializer ser)
            {
            }
        }

        /// <summary>
        /// Draws a gauge scaled to 80% of r, spanning min to max and fed by the widget's numeric
        /// value.
        /// </summary>
        private class GaugeStyle : Design
        {
            private double min = -10;
            private double max = 10;

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDouble("Min", "min", "", 1, "");
                dgc.addDouble("Max", "max", "", 1, "");
            }

            /// <summary>
            /// With name-font height fh, the name width and 5 fh must fit within 80% of the width,
            /// and 6 fh within 80% of the height. Example: fh 10 needs a width of at least 62.5 and
            /// a height of at least 75.
            /// </summary>
            public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww)
            {
                double useWidth = r.Width * 0.8;
                double useHeight = r.Height * 0.8;

                string name = ww.EModel.Name;
                EVector2D sn = gw.MeasureString(name, dp.namefont);
                double fh = sn.y;
                if (sn.x > useWidth) return false;
                if (fh * 5 > useWidth) return false;
                if (fh * 2 * 3 > useHeight) return false;

                return true;
            }

            public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww)
            {
                string name = ww.getName();
                string val = ww.getValue();
                double dval = ww.getValueAsDouble();
                GaugeDrawing.drawGauge(gw, r.scale(0.8), dp.namefont, dp.nameColor, dp.valuefont, dp.valueColor, min, max,
                    dval, name, dp.gaugeColorLeft, dp.gaugeColorRight);
            }


            public override void Serialize(ESerializer ser)
            {
                ser.SerializeDouble(ref min, "Min");
                ser.SerializeDouble(ref max, "Max",10);
            }

            public override string getOptionName()
            {
                return "Gauge";
            }
        }

        /// <summary>
        /// A lamp of two concentric circles above the name; its colour comes from the state
        /// attributes and falls back to the value colour.
        /// </summary>
        private class BulpStyle : Design
        {
            private class layout
            {
                public ERectangle bulprect;
                public ERectangle textrect;
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            /// <summary>
            /// The height check takes the span from the lamp top to the text bottom plus 20%; the
            /// width check looks only at the name width plus 20%.
            /// </summary>
            public override bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw, ThreeLinesWidget ww)
            {

                var l = getLayout(gw, r, dp);
                if ((l.textrect.Bottom - l.bulprect.Top) * 1.2 > r.Height) return false;


                ww.getStringAndAttributes(out string val, out string att);
                double wn = gw.MeasureString(ww.EModel.Name, dp.namefont).x;
                if (wn * 1.2 > r.Width) return false;

                return true;
            }

            public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp, IContent ww)
            {
                ww.getValue();
                string att = ww.getAttributes();
                string name = ww.getName();
                ww.getLine3(dp);


                System.Drawing.Color c = dp.valueColor.Color;
                if (!string.IsNullOrEmpty(att))
                {
                    att = att.ToLower();
                    if (att.Contains("state=good")) c = CoreColors.Green;
                    if (att.Contains("state=warning")) c = CoreColors.Yellow;
                    if (att.Contains("state=bad")) c = CoreColors.Red;
                }

                // The outer circle uses the colour at alpha 100 and the inner, 90%-size circle is
                // opaque, which leaves a translucent rim.
                GraphicsWrapper.GraphicsBrush lightcolor = gw.CreateBrush(c.WithAlpha(100));
                GraphicsWrapper.GraphicsBrush darkcolor = gw.CreateBrush(c);

                layout l = getLayout(gw, r, dp);
                gw.FillCircle(lightcolor, l.bulprect);
                gw.FillCircle(darkcolor, l.bulprect.scale(0.9));

                gw.DrawStringCentered(name, dp.namefont, dp.nameColor, l.textrect);
            }

            /// <summary>
            /// Asks SplitVertical for a lamp band 2 h tall, a 0.5 h gap and a 1 h text band, where
            /// h is the name line height. Both painting and the fit test use this method, so their
            /// layouts agree.
            /// </summary>
            private layout getLayout(GraphicsWrapper gw, ERectangle r, DrawParameters dp)
            {
                double h = gw.getFontMetrics(dp.namefont).lineh;
                var bulpHeight = h * 2;

                ERectangle[] rects = r.SplitVertical(bulpHeight, h * 0.5, h * 1);

                return new layout()
                {
                    bulprect = rects[0],
                    textrect = rects[2]
                };
            }

            public override void Serialize(ESerializer ser)
            {
            }

            public override string getOptionName()
            {
                return "Bulp";
            }
        }
        #endregion

        #region Serialiazion and similar
        /// <summary>
        /// translate holds ';'-separated raw=shown pairs. The three range strings are handed to
        /// RangeFinder as text.
        /// </summary>
        private string translate = "";
        private string greenrange = "";
        private string yellowrange = "";
        private string redrange = "";
      
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addList("Design", "design", designs);
            dgc.addClass(design);            
            dgc.addString("Translate","translate", "");
            dgc.addString("Good",
                "greenrange",
                "Pairs of numbers defining each range, where .. means infinity. Use space as separator. Examples in paranthesis (.. -1 1 ..) (0,10)");
            dgc.addString("Warning",
                "yellowrange",
                "Pairs of numbers defining each range, where .. means infinity. Use space as separator. Examples in paranthesis (.. -1 1 ..) (0,10)");
            dgc.addString("Error",
                "redrange",
                "Pairs of numbers defining each range, where .. means infinity. Use space as separator. Examples in paranthesis (.. -1 1 ..) (0,10)");
        }


        /// <summary>
        /// Base fields go first, then the design choice from designs, then the translate and range
        /// strings under their own keys.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeOptions("Design", ref design, designs);
            ser.SerializeString(ref translate, "Translate");
            ser.SerializeString(ref greenrange, "GoodRange");
            ser.SerializeString(ref yellowrange, "WarningRange");
            ser.SerializeString(ref redrange, "ErrorRange");
        }

        /// <summary>
        /// Adds the raw value and attributes to the base hash, so a change in either changes the
        /// result. The range and translate settings do not enter the hash.
        /// </summary>
        public override int getAppearanceHash()
        {
            getStringAndAttributes(out var val, out var att);
            Hash hh = new Hash();
            hh.add(base.getAppearanceHash());
            hh.add(val);
            hh.add(att);
            return hh.val;
        }

        /// <summary>
        /// Returns the right side of the first pair whose trimmed left side equals the trimmed
        /// value. Pieces that don't split into exactly two parts at '=' are skipped. An empty table
        /// or no match returns val unchanged. Example: "0=Off; 1=On" turns " 1" into "On".
        /// </summary>
        private string translateValue(string val)
        {
            if (string.IsNullOrWhiteSpace(translate)) return val;

            var trans = translate.Split(';');
            foreach (var t in trans)
            {
                var tt = t.Trim().Split('=');
                if (tt.Length == 2 && tt[0].Trim() == val.Trim())
                {
                    val = tt[1];
                    break;
                }
            }
            return val;
        }

        /// <summary>
        /// Keeps only digits, '-' and '.', turning ',' into '.', then parses the result with the
        /// invariant culture. Example: "12,5 m/s" becomes "12.5", while "1,234.5" becomes "1.234.5"
        /// and fails to parse. Returns null when nothing parses or no range matches.
        /// </summary>
        private string getAttributesFromValue(string val)
        {
            StringBuilder sb = new StringBuilder();
            foreach(var c in val)
            {
                if(c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
                else if (c == ',')
                {
                    sb.Append('.');
                }else if (c == '.')
                {
                    sb.Append('.');
                }else if (c == '-')
                {
                    sb.Append('-');
                }
            }
            // Ranges are tried in the order good, warning, bad, so a value inside both the green
            // and red ranges reports state=good.
            if (double.TryParse(sb.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedVal))
            {
                var isMatch = RangeFinder.matchesRange(parsedVal, greenrange);
                if (isMatch)
                    return "state=good";
                isMatch = RangeFinder.matchesRange(parsedVal, yellowrange);
                if (isMatch)
                    return "state=warning";
                isMatch = RangeFinder.matchesRange(parsedVal, redrange);
                if (isMatch)
                    return "state=bad";
            }

            return null;
        }
        #endregion
    }
}
