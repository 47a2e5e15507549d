/*
 * Shows a title line and, below it, the current date, time or both in the chosen format. OnTimer
 * sets date to DateTime.Now on each tick and asks for a repaint when it changed. prepare formats
 * that date into s2 and widens the widget to fit the wider of the two strings, and paint draws
 * them stacked. GetValue returns s2 as formatted by the latest prepare.
 */
using System;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using System.Drawing;

namespace NaviModel
{
    class DateWidget : BaseWidget
    {
        enum ValueFormat
        {
            DateAndTime = 0,
            Date = 1,
            Time = 2
        }

        ValueFormat _format;

        ValueFormat Format
        {
            get
            {
                return this._format;
            }
            set
            {
                // Clearing w_px lets the Math.Max calls in prepare start from zero, so switching
                // to a shorter format can shrink the widget.
                this.w_px = 0.0;
                this._format = value;
            }
        }

        DateTime date;

        protected string s1;
        protected string s2;

        public DateWidget()
            : this(null, null)
        {
        }

        public DateWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV)
            : base(alignH, alignV, new GlobalSingletonWrapper())
        {
            this.WidgetName = "Date and Time";
        }

        public DateWidget(DateWidget dw)
            : base(dw, new GlobalSingletonWrapper())
        {
          
            // Goes through the property rather than the field, so w_px is zeroed here as well.
            this.Format = dw.Format;
            this.date = dw.date;
            this.s1 = dw.s1;
            this.s2 = dw.s2;
        }

        public override void prepare(GraphicsWrapper g, DrawInfo di)
        {
            base.prepare(g, di);


            s1 = this.WidgetName;
            s2 = DateFormat(this.date, this.Format);
            
            var dim1 = g.MeasureString(s1, di.f1);
            var dim2 = g.MeasureString(s2, di.f2);

            this.w_px = Math.Max(this.w_px, dim1.x);
            this.w_px = Math.Max(this.w_px, dim2.x);
        }

        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            base.paint(g, x, y, di);

            var textbrush = g.CreateBrush(Color.FromArgb(255, 255, 255));
            g.DrawString(s1, di.f1, textbrush, x, y);
            g.DrawString(s2, di.f2, textbrush, x, y + di.f1h);
        }

        string DateFormat(DateTime date, ValueFormat format)
        {
            string formatted = "";

            // Any value outside the three members yields an empty string.
            if(format.Equals(ValueFormat.DateAndTime))
            {
                formatted = date.ToStringEE();
            }
            else if(format.Equals(ValueFormat.Date))
            {
                formatted = date.ToStringVV();
            }
            else if(format.Equals(ValueFormat.Time))
            {
                formatted = date.ToStringHH();
            }
            return formatted;
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addEnum("Date format", "Format", "Choose to display time, date, or both.");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Writes the backing field directly, so loading a format does not clear w_px the way
            // the setter does.
            ser.SerializeEnum(ref _format, "_format", ValueFormat.DateAndTime);
        }

        public override string GetValue()
        {
            // null until the first prepare assigns it.
            return s2;
        }

        public override bool ForOutsideSourcesMediePlayer()
        {
            return true;
        }

        DateTime oldDate;
        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);

            this.date = DateTime.Now;
            // DateTime.Now has sub-second precision, so this comparison is true on nearly every
            // tick.
            b |= (this.oldDate != this.date);
            this.oldDate = this.date;
            return b;
        }
    }
}
