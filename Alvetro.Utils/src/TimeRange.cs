/*
 * Models a span between two DateTime fields and finds where two spans intersect, returning a
 * default-constructed range when they are disjoint.
 */
using System;

namespace Alvetro.Utils
{
    public class TimeRange
    {
        public DateTime t0;
        public DateTime t1;

        public TimeRange(DateTime t0, DateTime t1)
        {
            this.t0 = t0;
            this.t1 = t1;
        }

        public TimeRange()
        {
        }

        public bool isValid => this.t0.isValid() && this.t1.isValid() && this.t1 > this.t0;

        /// <summary>
        /// Takes the later start and the earlier end, so [1,5] and [3,8] give [3,5]; ranges that
        /// only touch give a zero-length range, which isValid rejects because it needs t1 strictly
        /// after t0.
        /// </summary>
        public TimeRange overlap(TimeRange other)
        {
            if (other.isBefore(this) || other.isAfter(this))
                return this.invalid();

            var t_1 = this.t0 > other.t0
                ? this.t0
                : other.t0;
            var t_2 = this.t1 < other.t1
                ? this.t1
                : other.t1;
            return new TimeRange(t_1, t_2);
        }

        public bool isBefore(TimeRange other)
        {
            return other.t1 < this.t0;
        }

        public bool isAfter(TimeRange other)
        {
            return other.t0 > this.t1;
        }

        private TimeRange invalid()
        {
            return new TimeRange();
        }

        public TimeSpan ToTimeSpan()
        {
            return t1 - t0;
        }
    }
}
