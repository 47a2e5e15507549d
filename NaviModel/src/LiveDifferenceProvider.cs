/*
 * Computes the difference between two numeric live data streams and publishes it both as a raw
 * value and as a time-aligned value. The result is always the first-registered stream minus the
 * second-registered one. Each sample goes through Data, which records the sender's arrival order
 * in vDataProviders. Once two senders are known, CalculateDifference interpolates the sender's own
 * history at the other stream's newest timestamp. Both result setters push every new value to the
 * global live data handler.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    public class LiveDifferenceProvider : LiveDataProviderNode
    {
        #region vars
        /// <summary>
        /// Maps each input key to the order in which it was first seen: 0 for the first, 1 for the
        /// next. CalculateDifference uses this index to keep the sign fixed whichever stream
        /// delivered the sample.
        /// </summary>
        private readonly Dictionary<TimeSeriesKey, int> vDataProviders = new Dictionary<TimeSeriesKey, int>();
        #endregion

        public double DirectDifference
        {
            get { return _DirectDifference; }
            private set
            {
                _DirectDifference = value;
                GlobalSingleton.LiveDataHandler.AddData(this, _DirectDifference, "Direct Difference", "Difference", "Meter");
            }
        }
        public double InterpolatedDifference
        {
            get { return _InterpolatedDifference; }
            private set
            {
                _InterpolatedDifference = value;
                GlobalSingleton.LiveDataHandler.AddData(this, _InterpolatedDifference, "Interpolated Difference", "Difference", "Meter");
            }
        }
        private double _InterpolatedDifference;
        private double _DirectDifference;

        /// <summary>
        /// Gets the live data node.
        /// </summary>
        /// <returns>The live data node being constructed</returns>
        public static LiveDifferenceProvider GetLiveDataNode()
        {
            var ldp = new LiveDifferenceProvider();
            ldp.Init(2, false);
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
            return "LiveDifferenceProvider";
        }

        /// <summary>
        /// Returns the name of the data node
        /// </summary>
        /// <param name="dataProviders"></param>
        /// <returns></returns>
        public override string GetName(List<TimeSeriesKey> dataProviders)
        {
            return $"Difference between {dataProviders[0].DataProvider}({dataProviders[0].DataName}) and {dataProviders[1].DataProvider}({dataProviders[1].DataName})";
        }
        /// <summary>
        /// Restricts inputs to numeric series; int samples are widened to double by the overload
        /// below and handled the same way.
        /// </summary>
        public override List<Type> IncludeTypes()
        {
            return LiveDataHandler.NumericTypes;
        }

        internal override void NewData(double data, DateTime time, TimeSeriesKey dataProvider)
        {
            Data(data, time, dataProvider);
        }
        internal override void NewData(int data, DateTime time, TimeSeriesKey dataProvider)
        {
            Data(data, time, dataProvider);
        }
        private void Data(double data, DateTime time, TimeSeriesKey dataProvider)
        {
            // A repeated key keeps its first index; only keys not yet present are appended.
            if (!vDataProviders.ContainsKey(dataProvider))
            {
                vDataProviders.Add(dataProvider, vDataProviders.Count);
            }
            var pos = new Record<double>(time, data);
            // Until a second input has delivered a sample there is nothing to subtract, so early
            // samples are only registered.
            if (vDataProviders.Count > 1)
            {
                CalculateDifference(pos, dataProvider);
            }
        }

        private void CalculateDifference(Record<double> pos, TimeSeriesKey dataProvider)
        {
            var nr = vDataProviders[dataProvider];
            // Takes the first registered key that is not the sender as the counterpart.
            var otherKey = vDataProviders.Keys.FirstOrDefault(x => x != null && x != dataProvider);
            if (otherKey == null)
            {
                return;
            }
            // The history read here is the sender's own series, despite the variable name; it is
            // interpolated at the time of the other stream's newest sample.
            var others = GlobalSingleton.LiveDataHandler.GetHistory<double>(dataProvider.DataProvider, dataProvider.DataName);
            var l = GlobalSingleton.LiveDataHandler.Last<double>(otherKey.DataProvider, otherKey.DataName);
            var t0 = DateTime.Now;
            var t = l.TimeStamp;
            var vEasting = others.Select(x => x.Data).ToList();
            // Times become seconds relative to now, so past samples are negative. Example: a
            // sender sample 0.5 s old maps to -0.5, and the other stream's last time 0.2 s ago
            // maps to -0.2, which is where PointAlongLine samples the sender's values.
            var vNorthing = others.Select(x=>(x.TimeStamp-t0).TotalSeconds).ToList();
            var pointAlongLine = Geometry.PointAlongLine(vEasting, vNorthing, (t-t0).TotalSeconds);
            // With the sender at index 0 the result is sender minus other, otherwise other minus
            // sender. Both cases give first-registered minus second-registered: first stream 10
            // and second stream 7 give 3 either way.
            if (nr == 0)
            {
                DirectDifference = pos.Data - l.Data;
                InterpolatedDifference = pointAlongLine - l.Data;
            }
            else
            {
                DirectDifference = l.Data - pos.Data;
                InterpolatedDifference = l.Data-pointAlongLine;
            }
        }
    }
}
