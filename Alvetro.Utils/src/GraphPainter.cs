using System;
using System.Globalization;

namespace Alvetro.Utils
{
    /// <summary>
    /// Plot painter: the axis label formatters and their tick incrementers. A formatter chooses
    /// the tick step for a value range drawn over a width in pixels (calcSpacingX) and writes the
    /// label of a tick value (format_label).
    /// </summary>
    public partial class GraphPainter
    {
        /// <summary>Width in pixels allowed per label character when choosing a tick step.</summary>
        private const double pixelsPerLabelChar = 12;

        /// <summary>Walks the tick values of an axis: current is the tick, next() moves to the following one.</summary>
        public class incrementer
        {
            public double current;
            private readonly double step;

            public incrementer(double first, double step)
            {
                current = first;
                this.step = step;
            }

            public virtual void next()
            {
                current += step;
            }
        }

        public abstract class numberFormatter
        {
            /// <summary>
            /// The ticks for values min..max drawn over width_px pixels: the densest step whose
            /// labels keep at least minSpacing_px (and room for their text) apart; the first tick
            /// is the first step multiple at or above min.
            /// </summary>
            public abstract incrementer calcSpacingX(double min, double max, double width_px, double minSpacing_px);
            public abstract string format_label(double v);
        }

        /// <summary>Values are decimal exponents: the label of v is 10^v; ticks at whole exponents or coarser.</summary>
        public class log10NumberFormat : numberFormatter
        {
            public override incrementer calcSpacingX(double min, double max, double width_px, double minSpacing_px)
            {
                double pxPerUnit = width_px / Math.Max(max - min, 1e-300);
                double step = 1;
                while (true)
                {
                    double label = Math.Max(format_label(min).Length, format_label(max).Length) * pixelsPerLabelChar;
                    if (step * pxPerUnit >= Math.Max(minSpacing_px, label) || step > 1e6) break;
                    step = nextNice(step);
                }
                return new incrementer(Math.Ceiling(min / step) * step, step);
            }

            public override string format_label(double v)
            {
                return Math.Pow(10, v).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>1, 2, 5, 10, 20, 50, ...</summary>
        private static double nextNice(double step)
        {
            double mag = Math.Pow(10, Math.Floor(Math.Log10(step) + 1e-9));
            double m = Math.Round(step / mag);
            return (m < 2 ? 2 : m < 5 ? 5 : 10) * mag;
        }

        /// <summary>
        /// Values are seconds after a reference time; ticks fall on calendar boundaries (whole
        /// milliseconds, seconds, minutes, hours, days, months, years) and the label shows the part
        /// of the date that changes at that step.
        /// </summary>
        public partial class dateTimeNumberFormatter : numberFormatter
        {
            private readonly DateTime reference;
            private string format = "yyyy-MM-dd HH:mm:ss";

            private enum Unit { Ticks, Month, Year }

            private struct Step
            {
                public Unit unit;
                public long n;
                public string format;
                public double seconds;
                public Step(Unit unit, long n, double seconds, string format)
                {
                    this.unit = unit; this.n = n; this.seconds = seconds; this.format = format;
                }
            }

            private static readonly Step[] steps = build();

            private static Step[] build()
            {
                var l = new System.Collections.Generic.List<Step>();
                foreach (int ms in new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 })
                    l.Add(new Step(Unit.Ticks, ms * TimeSpan.TicksPerMillisecond, ms / 1000.0, "HH:mm:ss.fff"));
                foreach (int s in new[] { 1, 2, 5, 10, 15, 30 })
                    l.Add(new Step(Unit.Ticks, s * TimeSpan.TicksPerSecond, s, "HH:mm:ss"));
                foreach (int m in new[] { 1, 2, 5, 10, 15, 30 })
                    l.Add(new Step(Unit.Ticks, m * TimeSpan.TicksPerMinute, m * 60, "HH:mm"));
                foreach (int h in new[] { 1, 2, 3, 6, 12 })
                    l.Add(new Step(Unit.Ticks, h * TimeSpan.TicksPerHour, h * 3600, "MM-dd HH:mm"));
                foreach (int d in new[] { 1, 2, 5, 10 })
                    l.Add(new Step(Unit.Ticks, d * TimeSpan.TicksPerDay, d * 86400, "yyyy-MM-dd"));
                foreach (int mo in new[] { 1, 3, 6 })
                    l.Add(new Step(Unit.Month, mo, mo * 30.44 * 86400, "yyyy-MM"));
                foreach (int y in new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 })
                    l.Add(new Step(Unit.Year, y, y * 365.25 * 86400, "yyyy"));
                return l.ToArray();
            }

            public dateTimeNumberFormatter(DateTime reference)
            {
                this.reference = reference;
            }

            private class dateIncrementer : incrementer
            {
                private readonly DateTime reference;
                private readonly Step step;
                private DateTime tick;

                public dateIncrementer(DateTime reference, Step step, DateTime first) : base(0, 0)
                {
                    this.reference = reference;
                    this.step = step;
                    tick = first;
                    current = (tick - reference).TotalSeconds;
                }

                public override void next()
                {
                    if (step.unit == Unit.Year) tick = tick.AddYears((int)step.n);
                    else if (step.unit == Unit.Month) tick = tick.AddMonths((int)step.n);
                    else tick = tick.AddTicks(step.n);
                    current = (tick - reference).TotalSeconds;
                }
            }

            public override incrementer calcSpacingX(double min, double max, double width_px, double minSpacing_px)
            {
                double pxPerSecond = width_px / Math.Max(max - min, 1e-9);
                Step st = steps[steps.Length - 1];
                foreach (Step s in steps)
                {
                    if (s.seconds * pxPerSecond >= Math.Max(minSpacing_px, s.format.Length * pixelsPerLabelChar))
                    {
                        st = s;
                        break;
                    }
                }
                format = st.format;
                DateTime start = new DateTime(reference.Ticks + (long)Math.Round(min * TimeSpan.TicksPerSecond));
                DateTime first;
                if (st.unit == Unit.Year)
                {
                    int y = (int)(Math.Ceiling((start.Year - 1) / (double)st.n) * st.n) + 1;
                    first = new DateTime(Math.Max(1, y), 1, 1);
                    if (first < start) first = first.AddYears((int)st.n);
                }
                else if (st.unit == Unit.Month)
                {
                    int m = (start.Month - 1) / (int)st.n * (int)st.n + 1;
                    first = new DateTime(start.Year, m, 1);
                    if (first < start) first = first.AddMonths((int)st.n);
                }
                else
                {
                    long t = (start.Ticks + st.n - 1) / st.n * st.n;
                    first = new DateTime(t);
                }
                return new dateIncrementer(reference, st, first);
            }

            /// <summary>The time of v, rounded to whole milliseconds.</summary>
            private DateTime toDate(double v)
            {
                long ticks = reference.Ticks + (long)Math.Round(v * TimeSpan.TicksPerSecond);
                return new DateTime((long)Math.Round(ticks / (double)TimeSpan.TicksPerMillisecond) * TimeSpan.TicksPerMillisecond);
            }

            public override string format_label(double v)
            {
                return toDate(v).ToString(fixedFormat ?? format, CultureInfo.InvariantCulture);
            }
        }
    }
}
