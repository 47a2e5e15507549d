/*
 * Holds a time-windowed series of samples for dashboard graphs, plus a test source that publishes
 * a sine and a counter string as live data. GraphData receives samples through kkk, possibly on
 * another thread, into a locked buffer. ontimer moves them into v, sorts by time and drops those
 * older than the window, so painters read v between ticks.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.Dashboard
{
    class RedTester : ENMSelectable
    {
        public static void s_onRedTester()
        {
            new RedTester().addToProject();
        }
        bool send = true;
        int wait_ms = 200;

        nowchecker nc = new nowchecker();
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addBool("Send", "send", "");
            dgc.addInt("Wait", "wait_ms", "ms", 1);
        }

        public override bool OnTimer(int ticks)
        {
            if (send == false)
                return false;

            // Once per wait_ms, as decided by nc, publishes a sine of the tick count and a
            // "=ticks=" string under "Diagnostics".
            if(nc.isnow(wait_ms))
            {
                double d = Math.Sin(ticks * 0.01);
                string s = "=" + ticks + "=";
                GlobalSingleton.LiveDataHandler.AddData(this, d, "valdouble", "Diagnostics");
                GlobalSingleton.LiveDataHandler.AddData(this, s, "valstring", "Diagnostics");
            }
            return false;
        }
    }
    public class GraphData
    {
        public List<EVector2D> v = new List<EVector2D>();
        List<EVector2D> newdata = new List<EVector2D>();
        /// <summary>
        /// Sample x values are seconds since t0, the creation time of this object.
        /// </summary>
        public DateTime t0 = DateTime.Now;
        FrequencyCalculator freq = new FrequencyCalculator();
        public int Count => v.Count;

        public double calculateFrequency(DateTime now)
        {
            return freq.compute(v, (now - t0).TotalSeconds);
        }

        public void kkk(double y, DateTime t)
        {
            // The timestamp argument is replaced by the current time, so x is the arrival time.
            t = DateTime.Now;
            double x = (t - this.t0).TotalSeconds;
            lock (newdata)
            {
                newdata.Add(new EVector2D(x, y));
            }
        }

        

        internal void ontimer(int graph_length_s)
        {
            // Only newdata is shared with the callback; v is changed here, outside the lock.
            lock (newdata)
            {
                if (newdata.Count > 0)
                {
                    v.AddRange(newdata);
                    newdata.Clear();
                }
            }
            v.Sort(new EVector2D.xSorter());
            removeOldRecords(graph_length_s);
        }

        private void removeOldRecords(int graph_length_s)
        {
            DateTime now = DateTime.Now;
            // The cutoff is now minus the window, in seconds since t0; with a 30 s window at 100 s
            // after t0, samples with x up to 70 are removed. v is sorted, so the scan stops at the
            // first newer sample.
            DateTime a = now - new TimeSpan(0, 0, 0, graph_length_s);
            double ap = (a - t0).TotalSeconds;
            int i = 0;
            for (; i < v.Count; i++)
            {
                var k = v[i];
                if (k.x > ap)
                    break;
            }
            if (i > 0)
                v.RemoveRange(0, i);
        }

        public double xat(int i)
        {
            return v[i].x;
        }

        public double yat(int i)
        {
            return v[i].y;
        }
    }
  }
