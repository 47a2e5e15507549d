/*
 * Maps record timestamps to TickCount milliseconds along a line through (x0, y0) with slope speed,
 * in timestamp units per millisecond, and sleeps until each timestamp is due.
 */
using System;
using System.Threading;
using Alvetro.Common.AlertCenter;

namespace NaviModel.OnlineConnection
{
    class Waiter
    {
        double x0, y0;
        double y_per_x;

        public Waiter(double speed)
        {
            x0 = Environment.TickCount;
            y0 = int.MaxValue;
            y_per_x = speed;
        }

        public double speed { get { return y_per_x; } }

        private double x(double y) { return (y - y0) / y_per_x + x0; }

        public void waitfor(int y)
        {
            // The unchecked int difference stays correct across a TickCount wrap.
            double now = x0 + unchecked(Environment.TickCount - (int)x0);
            double dt = Math.Round(x(y)) - now;
            // The starting y0 of int.MaxValue puts the first target far in the past for timestamps
            // well below it, so the first call resets the line to the current timestamp and tick.
            // Any call more than a second late does the same.
            if (dt < -1000) { AlertAbout.Info("Waiter_t0", "new t0, sleep = "+dt.ToString()); y0 = y; x0 = Environment.TickCount; return; }
            // too small to bother
            if (dt <= 1) return;
            Thread.Sleep((int)dt);
        }
    }
}
