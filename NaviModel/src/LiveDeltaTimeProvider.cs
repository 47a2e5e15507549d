using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Publishes the time between consecutive records of a single input feed, whatever the record's
    /// data type.
    /// </summary>
    public class LiveDeltaTimeProvider : LiveDataProviderNode
    {
        /// <summary>
        /// Gets the live data node.
        /// </summary>
        /// <returns>The live data node being constructed</returns>
        public static LiveDeltaTimeProvider GetLiveDataNode()
        {
            var ldp = new LiveDeltaTimeProvider();
            // One input: only the timestamps of that feed's records are used.
            ldp.Init(1, false);
            return ldp;
        }

        /// <summary>
        /// Gets the type name. Used to control visibility of types in C# Sandbox.
        /// </summary>
        /// <returns>The type name</returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Gets the type name. Used to control visibility of types in C# Sandbox.
        /// </summary>
        /// <returns>The type name</returns>
        public static string s_GetTypeName()
        {
            return "LiveDeltaTimeProvider";
        }

        public override string GetName(List<TimeSeriesKey> dataProviders)
        {
            return $"Time between {dataProviders.First().DataProvider} records";
        }
        /// <summary>The delta time between last two records (in seconds)</summary>
        public double DeltaSeconds
        {
            get { return _DeltaSeconds; }
            private set
            {
                _DeltaSeconds = value;
                // Every assignment publishes a new live value, even if it equals the previous one.
                GlobalSingleton.LiveDataHandler.AddData(this, _DeltaSeconds, "Time Between Records", "Delta Time", "Seconds");
            }
        }
        private double _DeltaSeconds;

        internal override void NewData(EVector3D data, DateTime time, TimeSeriesKey dataProvider)
        {
            NewData(time);
        }
        internal override void NewData(double data, DateTime time, TimeSeriesKey dataProvider)
        {
            NewData(time);
        }
        internal override void NewData(int data, DateTime time, TimeSeriesKey dataProvider)
        {
            NewData(time);
        }
        internal override void NewData(string data, DateTime time, TimeSeriesKey dataProvider)
        {
            NewData(time);
        }
        internal override void NewData(DateTime data, DateTime time, TimeSeriesKey dataProvider)
        {
            NewData(time);
        }
        /// <summary>
        /// The first record only sets the reference time, so no delta is published until a second
        /// record arrives.
        /// </summary>
        private void NewData(DateTime time)
        {
            // DateTime.MinValue marks "no record yet"; a real record stamped with MinValue would
            // be treated the same way.
            if (_LastTime != DateTime.MinValue)
                DeltaSeconds = (time - _LastTime).TotalSeconds;
            _LastTime = time;
        }
        private DateTime _LastTime = DateTime.MinValue;
    }
}
