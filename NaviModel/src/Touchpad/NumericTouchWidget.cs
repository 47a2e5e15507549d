/*
 * Shows a numeric project property on a touch panel as a name label plus a value area drawn by one
 * of two interchangeable designs: minus and plus buttons around the value, or a single edit field.
 * The property is looked up by id on each call through getNumericModel, and paint, mouse and timer
 * events are forwarded to the selected design in d. Each design keeps a back-reference to the
 * widget so it can open a value dialog titled from the widget's parent and labelled with the
 * widget's name. Holding minus or plus keeps stepping the value from the timer until the left
 * button is released.
 */
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;

namespace NaviModel.Touchpad
{
    internal class NumericTouchWidget : TouchWidget
    {
        public string id;

        /// <summary>
        /// Selected design. The constructor sets it to the minus/plus instance, and it is chosen
        /// again from the designs array by Serialize and by the grid's Design list.
        /// </summary>
        numericdesign d;
        numericdesign[] designs = new numericdesign[]
        {
        new minusplus(),
        new editfield(),
        };

        /// <summary>
        /// When false, getRectangles gives the design the whole rectangle and an empty label
        /// rectangle, so no name is painted.
        /// </summary>
        protected bool drawname = true;

        public NumericTouchWidget()
        {
            d = designs[0];
            // The designs need owner to reach the widget's name and parent TouchpadViewNode when
            // they show the value dialog.
            foreach(var dd in designs)
            {
                dd.owner = this;
            }
        }

        /// <summary>
        /// The property is resolved on every call, so a new id takes effect at once. A NullNumeric
        /// stands in when the id names nothing or a property that is not numeric, so the callers
        /// need no null checks.
        /// </summary>
        private IProjectNumeric getNumericModel()
        {
            IProjectNumeric m = PropertyManager.getProperty(id) as IProjectNumeric;
            if(m != null)
            {
                return m;
            }
            return new NullNumeric();
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            ERectangle L, R;
            // L receives the label area and R the value area. With drawname off, L has zero width
            // and paintLabel draws nothing.
            pa.label.getRectangles(r, out L, out R, pa, drawname);
            pa.label.paintLabel(gw, EModel.Name, L, pa);
            d.paint(gw, R, pa, getNumericModel());
        }

        public override int getPaintHash(ERectangle r, PaintArgs pa)
        {
            // Multiplication binds tighter than XOR, so this is (baseHash * 397) ^ valueHash.
            // Because the current value is part of the hash, a cached rendering is redrawn when
            // only the value changes.
            return base.getPaintHash(r, pa) * 397 ^ getNumericModel().getValue().GetHashCode();
        }

        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            d.onMouseDown(e, getNumericModel());
        }

        /// <summary>
        /// Always returns false. The timer here only drives the minus/plus hold repeat.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            d.onTimer();
            return false;
        }

        public override void onMouseUp()
        {
            d.onMouseUp();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref id, "id", "");
            ser.SerializeOptions("Design", ref d, designs);
            ser.SerializeBool(ref drawname, "DrawName", true);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            IProjectNumeric nummod = getNumericModel();
            var mmin = nummod.getMin();
            var mmax = nummod.getMax();

            // Minimum and maximum come from the bound property and are shown read-only here.
            dgc.addStringReadOnly("Minimum", mmin.ToString());
            dgc.addStringReadOnly("Maximum", mmax.ToString());

            dgc.addTextButton("Numeric ID", () => id, onSelectNumericProperty);
            dgc.addBool("Draw name", "drawname");
            dgc.addList("Design", "d", designs);
            // Exposes the selected design's own grid entries. Both designs add none.
            dgc.addClass(d);
        }

        void onSelectNumericProperty()
        {
            // Offers only Numeric properties. On cancel the result is null, and id and name stay
            // unchanged. On a pick, the label takes the property's name.
            var prop = PropertyManager.getProjectPropertyFromUser(new string[] { "Numeric" });
            if(prop == null)
            {
                return;
            }
            id = prop.id;
            EModel.Name = prop.name;
        }

        public override double getheight(PaintArgs pa)
        {
            // Adds the label's space to the design's height. For example, with the label on top,
            // font2.caph 10 and font1.caph 12, the result is 10 + 10 + 4*12 = 68.
            var h1 = d.getheight(pa, getNumericModel());
            return pa.label.getHeight(h1, pa, drawname);
        }

        public override double getwidth(PaintArgs pa)
        {
            return -1;
        }

        public override string type()
        {
            return "Numeric";
        }

        public override IProjectProperty getModel()
        {
            return getNumericModel();
        }

        /// <summary>
        /// Base for the value-area designs. By default the height is four font1 cap heights, and
        /// mouse-up and timer do nothing.
        /// </summary>
        abstract class numericdesign : DynamicGridOption
        {
            public NumericTouchWidget owner;
            public abstract void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectNumeric m);


            public abstract void onMouseDown(TouchMouseArgs e, IProjectNumeric m);
            public virtual void onMouseUp() { }

            public virtual double getheight(PaintArgs pa, IProjectNumeric m)
            {
                return 4 * pa.font1.caph;
            }

            public virtual void onTimer()
            {
                
            }

            protected bool getValueFromUser(out double d, IProjectNumeric m)
            {
                return getValueFromUserUsingAutoForm(out d, m);
            }

            class DoubleHost : AutoForm.Host
            {
                public string name;
                public double d;
                public DoubleHost(string name, double d)
                {
                    this.name = name;
                    this.d = d;
                }

                public void ExposeGui(AutoControl.Handler v)
                {
                    v.Double(name, ref d);
                }
            }
                
            /// <summary>
            /// The value starts as the current one, so on failure the caller receives it unchanged.
            /// The method returns true only when a TouchpadViewNode ancestor exists and the user
            /// picks the first dialog button (OK, index 0).
            /// </summary>
            bool getValueFromUserUsingAutoForm(out double d, IProjectNumeric m)
            {
                d = m.getValue();
                var host = new DoubleHost(owner.EModel.Name, d);
                var tvn = owner.getParent<TouchpadViewNode>();
                if(tvn != null)
                {
                    var af = new AutoForm(host, owner.m_Parent.GetLabel(), 300, false, tvn.getAutoformSkin(), null, 600);
                    if (af.ShowDialog("OK|Cancel", tvn.getForm()) == 0)
                    {
                        d = host.d;
                        return true;
                    }
                }
                return false;
            }
            
            /// <summary>
            /// Returns "OFFLINE" for an invalid property. Otherwise it returns the value in the
            /// current culture, followed by the unit when there is one; for example, 12.5 with unit
            /// bar gives "12.5 bar".
            /// </summary>
            protected string getTextValue(IProjectNumeric m)
            {
                if (!m.isValid())
                {
                    return "OFFLINE";
                }
                string val = m.getValue().ToString();
                string u = m.getUnit();
                if (!String.IsNullOrEmpty(u))
                {
                    val = val + " " + u;
                }
                return val;
            }
        }

        class minusplus : numericdesign
        {

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override void Serialize(ESerializer ser)
            {
            }

            /// <summary>
            /// Minus and plus are squares R.Height wide at either end, and the value sits between
            /// them. For example, a 200x40 R gives a 40-wide minus, a 120-wide middle and a 40-wide
            /// plus. The touch ids 1, 2 and 3 registered below are the e.id cases handled in
            /// onMouseDown.
            /// </summary>
            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectNumeric m)
            {
                Skin skin = pa.skin;
                ERectangle L = R.takeLeft(R.Height);
                ERectangle Rr = R.takeRight(R.Height);

                ERectangle mid = R.deflateLeft(R.Height).deflateRight(R.Height);
                var bbrush = skin.buttonBorderColor;
                pa.drawPanel(gw, R, pa.skin.bg2, bbrush);
                // Inset by one pixel so the panel border drawn just before stays visible.
                gw.FillRectangle(gw.CreateBrush(skin.bg1), mid.inflate(-1));
                var pen = gw.CreatePen(bbrush);
                gw.DrawLine(pen, mid.Left, mid.Top + 1, mid.Left, mid.Bottom - 2);
                gw.DrawLine(pen, mid.Right, mid.Top + 1, mid.Right, mid.Bottom - 2);
                gw.DrawStringCentered("-", pa.font, pa.textbrush, L);
                gw.DrawStringCenteredClipped(getTextValue(m), pa.font, pa.textbrush, mid, pa.caph);

                gw.DrawStringCentered("+", pa.font, pa.textbrush, Rr);

                pa.addRect(owner, L, 1);
                pa.addRect(owner, mid, 2);
                pa.addRect(owner, Rr, 3);
            }

            /// <summary>
            /// Active hold repeat. It is non-null only from a minus or plus press until release.
            /// </summary>
            holdhandler hh;
            public override void onMouseDown(TouchMouseArgs e, IProjectNumeric m)
            {
                // The hold handler is created before the single immediate step, so it starts from
                // the value before that step. After this click the timer takes over, with its
                // first repeat coming after 250 ms.
                if (e.id == 1)
                {
                    hh = new holdhandler(false, m);

                    double val = m.getValue();
                    val = Geometry.naturalStep(val, -1);
                    m.setValue(val);
                }
                if (e.id == 3)
                {
                    hh = new holdhandler(true, m);
                    double val = m.getValue();
                    val = Geometry.naturalStep(val, 1);
                    m.setValue(val);
                }
                // A click on the middle value opens the dialog instead of stepping.
                if (e.id == 2)
                {
                    double d;
                    if (getValueFromUser(out d, m))
                    {
                        m.setValue(d);
                    }
                    
                }
            }

            public override void onTimer()
            {
                // Drops the hold as soon as the left button is up, even when no onMouseUp call
                // arrives.
                if (!Mouse.leftIsCurrentlyDown())
                {
                    hh = null;
                }
                hh?.onTimer();
            }

            public override void onMouseUp()
            {
                hh = null;
            }

            /// <summary>
            /// Repeats steps every 250 ms with growing step sizes. Steps are 10 until at least five
            /// steps are done and the value lands on a multiple of 100, then 50 until the same rule
            /// holds for multiples of 1000, then 100. cnt is the stage and num counts the steps in
            /// it.
            /// </summary>
            class holdhandler
            {
                int tick;
                IProjectNumeric m;
                bool increment;
                int cnt;
                double val;
                int num;
                public holdhandler(bool increment, IProjectNumeric m)
                {
                    tick = Environment.TickCount;
                    this.m = m;
                    this.increment = increment;
                    val = m.getValue();
                }

                public void onTimer()
                {
                    int ctick = Environment.TickCount;
                    // In C#'s default unchecked arithmetic, the difference stays correct when
                    // TickCount wraps to negative.
                    if (ctick - tick > 250)
                    {
                        tick = ctick;
                        // The stages are tested from highest to lowest, so a stage change made
                        // inside step is not acted on again in the same tick. That keeps each tick
                        // to at most one step.
                        if (cnt == 2)
                        {
                            step(100, 10000000);
                        }
                        if (cnt == 1)
                        {
                            step(50, 1000);
                        }
                        if (cnt == 0)
                        {
                            step(10, 100);
                        }
                        // The stored value is val rounded to a whole number, while val itself is
                        // kept unrounded.
                        m.setValue(Math.Round(val));
                    }
                }
                
                /// <summary>
                /// Example, incrementing from 37: 37 % 10 is not 0, so the first call snaps val to
                /// 40 without counting a step. Later calls give 50 (num 1) up to 90 (num 5, but 90
                /// is not a multiple of 100), then 100 (num 6), which moves cnt to 1. Decrementing
                /// from 37 snaps down to 30 instead.
                /// </summary>
                public void step(int step, int nextstep)
                {
                    if (val % step == 0) //is already iterating, increment
                    {
                        if (increment)
                        {
                            val += step;
                        }
                        else
                        {
                            val -= step;
                        }
                        num++;
                        if (num > 4 && val % nextstep == 0)
                        {
                            cnt++;
                            num = 0;
                        }
                        return;
                    }
                    if (increment) //start iterating, snap to stepsize
                    {
                        val = Math.Ceiling(val / step) * step;
                        return;
                    }
                    val = Math.Floor(val / step) * step;
                }
            }
        }
        
        /// <summary>
        /// The whole rectangle is one panel with the value centred, and a mouse-down anywhere on
        /// the widget opens the value dialog.
        /// </summary>
        class editfield : numericdesign
        {
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {

            }

            public override void Serialize(ESerializer ser)
            {
            }

            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectNumeric m)
            {
                var bbrush = pa.skin.buttonBorderColor;
                var bgbrush = pa.skin.bg1;
                pa.drawPanel(gw, R, bgbrush, bbrush);

                var texbrush = pa.skin.textColor;
                gw.DrawStringCenteredClipped(getTextValue(m), pa.font, gw.CreateBrush(texbrush), R, pa.caph);
            }

            public override void onMouseDown(TouchMouseArgs e, IProjectNumeric m)
            {
                double val;
                if(getValueFromUser(out val,m))
                {
                    m.setValue(val);
                }
            }

            
        }
    }
}
