using System;
using System.Linq;
using SelroNor;
using CaltaTec;
using Alvetro.Utils.LiveData;
using Alvetro.Common.MGeometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Node with GUI/timer example.
    /// It shows a dot that moves around in a circle, updated at a frequency set in the GUI.
    /// Values from the recent history are read and interpolated to smooth the motion.
    /// </summary>
    class SmoothLiveData : ENMSelectable
    {
        /// <summary>
        /// Add a new instance of the live data generator to the project
        /// </summary>
        static public void s_onSmoothLiveData(ENMSelectable.logWindowParams parameters)
        {
            // Instantiate and configure the ENMSelectable, then add it to the project tree
            var lci = new SmoothLiveData();
            var wpc = new Waypoint();
            // The waypoint's easting and northing follow the "X" and "Y" series that OnTimer
            // publishes, so these names must stay the same in both places.
            wpc.SetEastingLink(lci, "X");
            wpc.SetNorthingLink(lci, "Y");
            var wayPoints = GlobalSingleton.DataModel.GetCurrentWaypointContainer(true);
            wayPoints.AddWayPoint(wpc);
            GlobalSingleton.DataModel.AddChild(lci);
        }

        /// <summary>
        /// OpenGL draw event handler
        /// The dot is an estimate of position at the current time. It will be only a little bit back in time.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            DateTime now = DateTime.Now;
            // The slider shifts the lookup time between -20000 and +10000 ms. Negative values
            // replay older history, and 0 draws the dot at the current time.
            double seekingDeltaTimeMs = GetDataModel().getSliderValue("dt", -20000, 10000, 0, false);
            now = now.AddMilliseconds(seekingDeltaTimeMs);
            var x = getSmoothedValue("X", now);
            var y = getSmoothedValue("Y", now);
            // NaN means there were fewer than two samples, so nothing is drawn.
            if (double.IsNaN(x)) return;
            if (double.IsNaN(y)) return;

            Glp.CameraLightBeg();
            eGl.glColor(0xff0000);
            // Coordinates are scaled by 100, so a published value of 1 is drawn at 100 scene
            // units.
            Glp.DrawSphereManip(new EVector3D(x * 100, y * 100, 0), 1);
            Glp.CameraLightEnd();

        }

        /// <summary>
        /// Interpolate to get a value at a given time from saved values
        /// </summary>
        private double getSmoothedValue(string series, DateTime now)
        {
            // Ticks are held as a double so they compare on the same axis as all_time below.
            double searchClock = now.Ticks;

            // Get the values of the last 30 seconds
            var all_buffer = GlobalSingleton.LiveDataHandler.GetHistory<double>(this, series, now.AddSeconds(-30));
            // Interpolation needs at least two samples to bracket the search time.
            if (all_buffer.Count < 2) return double.NaN;

            // lists of times and values
            var all_time = all_buffer.Select(k => (double)k.TimeStamp.Ticks).ToList();
            var all_value = all_buffer.Select(k => (double)k.Data).ToList();

            int i;
            double alpha;
            Geometry.PointAlongLine(all_time, searchClock, out i, out alpha);
            // This is linear interpolation between samples i and i+1. With values 10 and 20 and
            // alpha 0.25, the result is 12.5.
            return (all_value[i + 1] - all_value[i]) * alpha + all_value[i];
        }

        /// <summary>
        /// An example of live data publishing timer
        /// Sends circle coordinates at the frequency set in the GUI
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            // The delay is turned into a number of timer ticks. For example, 1000 / 21 gives 47,
            // so data is published on every 47th tick. The smallest value is 100 / 21 = 4, so the
            // modulo divisor is never zero.
            int badFrequency = (int)(GetDataModel().getSliderValue("update delay [ms]", 100, 2000, 1000, false) / 21);
            if (ticks % badFrequency != 0) return true;

            // Update circle coordinates
            var time = Environment.TickCount * 0.0001;
            // The angle grows by 0.0001 rad per ms of TickCount, so one full circle of radius 100
            // takes about 2π / 0.0001 ≈ 62832 ms, or roughly 63 s.
            var x = Math.Cos(time) * 100;
            var y = Math.Sin(time) * 100;

            // Publish the dot coordinate
            GlobalSingleton.LiveDataHandler.AddData(this, time, "tickcount", "time", "ms");
            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, x, "X", "time");
            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, y, "Y", "time");

            return true;
        }
    }

}
