using System;

namespace Alvetro.Common.MGeometry
{
    public class nowchecker
    {
        int tnext = 0;
        bool started = false;

        public int w = 0;

        /// <summary>
        /// Returns true at most once every wait_ms milliseconds. When a call comes late by more
        /// than one period, the schedule restarts from now instead of firing repeatedly to catch
        /// up.
        /// </summary>
        public bool isnow(int wait_ms)
        {
            var t = Environment.TickCount;

            if (w != wait_ms)
            {
                // Changing the period moves the pending deadline by the difference, instead of
                // restarting it.
                tnext -= w;
                tnext += wait_ms;
                w = wait_ms;
            }

            if (!started)
            {
                // The first call fires and starts the schedule from now, also when the tick
                // counter has already wrapped to a negative value.
                started = true;
                tnext = t;
            }

            if (unchecked(t - tnext) < 0)
                return false;

            if (t - tnext > w)
                tnext = t;

            tnext += w;
            return true;
        }
    }
}
