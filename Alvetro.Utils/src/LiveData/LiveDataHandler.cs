/*
 * Stores live values per provider and name as typed time series, and serves them back as history,
 * last values, interpolated values and picker dialogs. Writers call the AddData family, and all of
 * it leads into AddDataQ. AddDataQ creates the provider's SeriesList and the named TimeSeries<T>
 * on first use through getTimeSeriesAlways, and stamps each value with the given time or the
 * INowProvider clock. Readers look a series up with getTimeSeries and cast it to the expected
 * TimeSeries<T>, so a series of another type reads as missing. Listeners attach to the same
 * series, either directly or through a throttling wrapper remembered in _throttledListeners so
 * that StopListening can detach it. The selection methods gather LiveDataOverViewItem rows from
 * every provider, sort them, show them in an EUtil list dialog and map the chosen row indexes back
 * to TimeSeriesKey values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using Alvetro.Common.MGeometry;
using System.Globalization;
using System.Linq;
using Alvetro.Common.SystemExtensions;
using System.Windows.Forms;
using Alvetro.Utils;


namespace Alvetro.Utils.LiveData
{
    public class LiveDataHandler : ILiveDataHandler
    {
        /// <summary>
        /// Whitelist used by SelectNumericDataType and SelectNumericDataTypes. Only series whose
        /// GetDataType() is in this list are offered, so int series do not count as numeric here.
        /// </summary>
        public static readonly List<Type> NumericTypes = new List<Type>() { typeof(double) };
        

        /// <summary>
        /// One row of the selection dialogs, built by SeriesList.ggg from a series. numRecords is
        /// the record count at construction and does not follow later additions.
        /// </summary>
        public class LiveDataOverViewItem : IComparable<LiveDataOverViewItem>
        {
            public readonly Type type;
            public readonly int numRecords;
            public readonly ILiveDataProvider provider;
            public readonly string name;
            public readonly string catagory;
            public readonly string Unit;
            /// <summary>
            /// Set only by the filter in getTypesFromUser and otherwise false; it marks rows that
            /// are preselected in the dialog.
            /// </summary>
            public bool selected;
            /// <summary>
            /// Read from the provider once in the constructor; it is the first sort key in
            /// CompareTo.
            /// </summary>
            private readonly string label;

            public LiveDataOverViewItem(ILiveDataProvider producer, string catagory, string name, string unit, Type type,  int numRecords)
            {
                this.provider = producer;
                this.catagory = catagory;
                this.name = name;
                this.type = type;
                this.numRecords = numRecords;
                this.Unit = unit;
                this.label = this.provider.GetLabel();
            }

            /// <summary>
            /// Orders rows by provider label, then category, then name, each with string.CompareTo.
            /// Category is compared only when both rows have one; if either is null, the rows fall
            /// through to the name. Example: equal labels, categories "Nav" and null, and names
            /// "Depth" and "Alt" put the "Alt" row first.
            /// </summary>
            public int CompareTo(LiveDataOverViewItem other)
            {
                int rc = 0;
                rc = this.label.CompareTo(other.label);
                if (rc != 0)
                    return rc;
                if (this.catagory!=null && other.catagory!=null)
                    rc = this.catagory.CompareTo(other.catagory);
                if (rc != 0)
                    return rc;
                rc = this.name.CompareTo(other.name);
                return rc;
            }

        }

        /// <summary>
        /// Per-provider map from series name to its TimeSeries. Names are unique within one
        /// provider, but each entry may hold a different value type.
        /// </summary>
        private class SeriesList
        {
            ConcurrentDictionary<string, TimeSeries> v = new ConcurrentDictionary<string, TimeSeries>();

            /// <summary>
            /// Returns null for an unknown name. Callers cast the result to the TimeSeries&lt;T&gt;
            /// they expect.
            /// </summary>
            public TimeSeries getTimeSeries(string name)
            {
                TimeSeries t;
                if (v.TryGetValue(name, out t))
                    return t;
                return null;
            }
            /// <summary>
            /// Creates a TimeSeries&lt;T&gt; with null category and unit on the first use of a
            /// name. If the name already exists with another value type, the as cast yields null
            /// and the entry is not replaced, so callers see null for a type clash.
            /// </summary>
            public TimeSeries<T> getTimeSeriesAlways<T>(string name)
            {
                TimeSeries t;
                if (!v.TryGetValue(name, out t))
                {
                    t = new TimeSeries<T>(name, null, null);
                    v[name] = t;
                }

                return t as TimeSeries<T>;
            }

            public ICollection<TimeSeries> TimeSeriesList => v.Values;
            public int numTimeSeries => v.Count;

            /// <summary>
            /// CleanHistory and cleanup each come in two forms: a single-name form that ignores
            /// unknown names, and an all-series form. Both only forward to the TimeSeries methods
            /// and keep the entries in the map.
            /// </summary>
            internal void CleanHistory(string name)
            {
                TimeSeries t;
                if (v.TryGetValue(name, out t))
                {
                    t.CleanHistory();
                }
            }

            internal void CleanHistory()
            {
                foreach (var q in v.Values)
                {
                    q.CleanHistory();
                }
            }

            internal void cleanup(string name)
            {
                TimeSeries t;
                if (v.TryGetValue(name, out t))
                {
                    t.Cleanup();
                }
            }

            internal void cleanup()
            {
                foreach (var q in v.Values)
                {
                    q.Cleanup();
                }
            }

            /// <summary>
            /// Leaves an existing entry with the same name untouched.
            /// </summary>
            internal void TryAdd<T>(string name, TimeSeries<T> timeSeries)
            {
                v.TryAdd(name, timeSeries);
            }

          

            /// <summary>
            /// Produces a TimeSeriesKey for each of this provider's series. A null whitelist means
            /// every type; otherwise a series is kept only when its GetDataType() is in the list.
            /// </summary>
            internal IEnumerable<TimeSeriesKey> getTimeSeriesKeys(ILiveDataProvider key, List<Type> vWhitelistFilter)
            {
                if (vWhitelistFilter == null)
                    return v.Select(x => new TimeSeriesKey(key, x.Value.Name, x.Value.Unit, x.Value.GetDataType()));
                return v.Where(x=>vWhitelistFilter.Contains(x.Value.GetDataType())).Select(x => new TimeSeriesKey(key, x.Value.Name, x.Value.Unit, x.Value.GetDataType()));
            }

            /// <summary>
            /// Filters the same way as getTimeSeriesKeys but yields dialog rows with category and
            /// record count. The query is deferred, so the values are read when the caller
            /// enumerates it.
            /// </summary>
            internal IEnumerable<LiveDataOverViewItem> ggg(ILiveDataProvider key, List<Type> vWhitelistFilter)
            {
                if (vWhitelistFilter == null)
                    return v.Select(x => new LiveDataOverViewItem(key, x.Value.Category, x.Value.Name, x.Value.Unit, x.Value.GetDataType(), x.Value.NumRecords()));
                return v.Where(x=> x.Value != null && vWhitelistFilter.Contains(x.Value.GetDataType())).Select(x => new LiveDataOverViewItem(key, x.Value.Category, x.Value.Name, x.Value.Unit, x.Value.GetDataType(), x.Value.NumRecords()));
            }
        }

        /// <summary>
        /// Clock for timestamps when callers pass none, and for the look-back in the seconds-based
        /// GetInterpolatedValue.
        /// </summary>
        private INowProvider nowProvider;

        /// <summary>
        /// Maps each provider to its series. A provider appears here once it adds data, is
        /// initialised or gets a listener, and it leaves only through the remove and Clear methods.
        /// </summary>
        private readonly ConcurrentDictionary<ILiveDataProvider, SeriesList> _DataObjects = new ConcurrentDictionary<ILiveDataProvider, SeriesList>();

        /// <summary>
        /// Maps provider, name and the caller's original delegate to the throttling wrapper that
        /// StartListening actually registered. StopListening uses it to find the wrapper when it is
        /// given the original delegate.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<ILiveDataProvider, string, Delegate>, Delegate> _throttledListeners = new ConcurrentDictionary<Tuple<ILiveDataProvider, string, Delegate>, Delegate>();

        public LiveDataHandler(INowProvider nowProvider)
        {
            this.nowProvider = nowProvider;
        }

        /// <summary>
        /// Walks a snapshot of the provider keys and drops each provider whose IsAlive() is false.
        /// The removed series lists are only detached, not cleaned.
        /// </summary>
        public void removeDeadProviders()
        {
            foreach (var p in this.GetDataProducers())
            {
                if (p != null && !p.IsAlive())
                {
                    SeriesList v1;
                    _DataObjects.TryRemove(p, out v1);
                }
            }
        }

        /// <summary>
        /// Detaches the provider's series list without calling cleanup or CleanHistory on it.
        /// Unknown providers are ignored.
        /// </summary>
        public void removeProvider(ILiveDataProvider provider)
        {
            SeriesList sl;
            _DataObjects.TryRemove(provider, out sl);
        }

        /// <summary>
        /// This helper and the unit helpers below only choose the unit string passed to AddDataQ;
        /// the value is stored unchanged. The XY and Z variants both use "m", and the latitude and
        /// longitude variants both use "deg".
        /// </summary>
        public void AddDoubleWithXYUnit(ILiveDataProvider dataProducer, double value_m, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value_m, name, category, "m", timestamp);
        }

        public void AddDoubleWithZUnit(ILiveDataProvider dataProducer, double value_m, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value_m, name, category, "m", timestamp);
           
        }

        public void AddDoubleWithKPUnit(ILiveDataProvider dataProducer, double value_kp, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value_kp, name, category, "KP", timestamp);
        }

        public void AddDataWithSpeedUnit(ILiveDataProvider dataProducer, double value_mps, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value_mps, name, category, "m/s", timestamp);
        }

        public void AddDataWithLatFormat(ILiveDataProvider dataProducer, double latlon_deg, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, latlon_deg, name, category, "deg", timestamp);
            
        }

        public void AddDataWithLonFormat(ILiveDataProvider dataProducer, double latlon_deg, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, latlon_deg, name, category, "deg", timestamp);
        }

        public void AddDataWithDegreeUnit(ILiveDataProvider dataProducer, double value_deg, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value_deg, name, category, "°", timestamp);
            
        }

        /// <summary>
        /// Stores the three components as separate double series with .Easting, .Northing and
        /// .Depth suffixes, plus the whole EVector3D under the plain name. Example: name "ROV"
        /// yields "ROV.Easting", "ROV.Northing", "ROV.Depth" and "ROV".
        /// </summary>
        public void AddPosition(ILiveDataProvider dataProducer, EVector3D p_m, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, p_m.X, name + ".Easting", category, "m", timestamp);
            AddDataQ(dataProducer, p_m.Y, name + ".Northing", category, "m", timestamp);
            AddDataQ(dataProducer, p_m.Z, name + ".Depth", category, "m", timestamp);
            AddDataQ(dataProducer, p_m, name, category, "m", timestamp);
        }

        public void AddData(ILiveDataProvider dataProducer, int value, string name, string category, string unit = null, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value, name, category, unit, timestamp);
        }

        /// <summary>
        /// String values are stored with no unit.
        /// </summary>
        public void AddData(ILiveDataProvider dataProducer, string value, string name, string category, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value, name, category, null, timestamp);

        }

        public void AddData(ILiveDataProvider dataProducer, double value, string name, string category,
            string unit = null, DateTime? timestamp = null)
        {
            AddDataQ(dataProducer, value, name, category, unit, timestamp);
        }

        /// <summary>
        /// Splits the matrix into one series per cell, named name[j,i] and read as value[j, i],
        /// where i runs below value.X and j runs below value.Y. Example: name "R" with X = Y = 2
        /// writes R[0,0], R[1,0], R[0,1], R[1,1] in that order.
        /// </summary>
        public void AddData(ILiveDataProvider dataProducer, EMatrix value, string name, string category,
            string unit = null, DateTime? timestamp = null)
        {
            for (int i = 0; i < value.X; i++)
            {
                for (int j = 0; j < value.Y; j++)
                {
                    AddDataQ(dataProducer, value[j, i], $"{name}[{j},{i}]", category, unit, timestamp);
                }
            }
        }

        /// <summary>
        /// Removes the provider's whole series list from the handler, then runs cleanup and
        /// CleanHistory on the named series only. Nothing happens if the provider is not
        /// registered.
        /// </summary>
        public void Clear(ILiveDataProvider dataProducer, string name)
        {
            SeriesList sl;
            if (this._DataObjects.TryRemove(dataProducer, out sl))
            {
                sl.cleanup(name);
                sl.CleanHistory(name);
                GC.Collect();
                GC.Collect();
            }
        }

        /// <summary>
        /// Keeps the provider and its series registered and calls CleanHistory only on series whose
        /// Category equals the given one. The matching series are copied with ToList before the
        /// loop. A null category matches series that have no category.
        /// </summary>
        public void ClearCategory(ILiveDataProvider dataProducer, string catagory)
        {
            if (this._DataObjects == null || !this._DataObjects.Any()) return;
            SeriesList sl;
            if (!this._DataObjects.TryGetValue(dataProducer, out sl)) return;
            var tl = sl?.TimeSeriesList?.Where(o => o?.Category == catagory).ToList();
            if (tl == null) return;
            foreach (var ts in tl)
            {
                ts?.CleanHistory();
            }
            GC.Collect();
            GC.Collect();
        }

        /// <summary>
        /// Unregisters the provider first, then runs cleanup and CleanHistory on every one of its
        /// series. An unknown provider does nothing.
        /// </summary>
        public void Clear(ILiveDataProvider dataProducer)
        {
            SeriesList sl;
            if (this._DataObjects.TryRemove(dataProducer, out sl))
            {
                sl.cleanup();
                sl.CleanHistory();
                GC.Collect();
                GC.Collect();
            }
        }

        /// <summary>
        /// Runs CleanHistory on every series before emptying the dictionary. Unlike
        /// Clear(dataProducer), it does not call cleanup.
        /// </summary>
        public void Clear()
        {
            foreach (var kv in _DataObjects.Values)
            {
                kv.CleanHistory();
            }

            _DataObjects.Clear();
            GC.Collect();
            GC.Collect();
        }


        /// <summary>
        /// Reads a series whose value type is not known at compile time. The dynamic call binds
        /// GetHistory(null) on the runtime TimeSeries&lt;T&gt;, and each record is copied into a
        /// Record&lt;dynamic&gt; with its timestamp. Returns null for an unknown series, whereas
        /// GetHistory&lt;T&gt; returns an empty list.
        /// </summary>
        public List<Record<dynamic>> GetHistoryData(ILiveDataProvider dataProducer, string name)
        {
            var series = this.getTimeSeries(dataProducer, name);
            if (series == null) return null;
            dynamic dts = series;
            if (dts == null)
                return null;
            var l = dts.GetHistory(null);

            var rc = new List<Record<dynamic>>();
            foreach (var r in l)
            {
                rc.Add(new Record<dynamic>(r.TimeStamp, r.Data));
            }

            return rc;
        }

        /// <summary>
        /// Returns an empty list when the series is missing or holds a type other than T. startTime
        /// is passed through unchanged.
        /// </summary>
        public List<Record<T>> GetHistory<T>(ILiveDataProvider dataProducer, string name, DateTime? startTime = null)
        {
            var series = this.getTimeSeries(dataProducer, name) as TimeSeries<T>;
            if (series != null)
                return series.GetHistory(startTime);
            return new List<Record<T>>();
        }

        /// <summary>
        /// Estimates the value secondsback seconds before now. Only records no older than ten times
        /// secondsback are used. Their times become seconds since the oldest kept record and are
        /// passed with the values to Geometry.PointAlongLine. Example: now at 100 s, secondsback 2,
        /// records at 85, 90, 95 and 99 s. All lie within 20 s, minTime is 85, the target age is 98
        /// - 85 = 13, and timeAges are 0, 5, 10 and 14. With no usable record the result is
        /// default(T).
        /// </summary>
        public T GetInterpolatedValue<T>(ILiveDataProvider dataProducer, string name, double secondsback)
        {
            DateTime timeNow = nowProvider.Now;
            var history = this.GetHistory<T>(dataProducer, name).Where(x=>(timeNow-x.TimeStamp).TotalSeconds <= secondsback * 10).ToList();
            if (history.Any())
            {
                var minTime = history.Min(x => x.TimeStamp);
                var dataPoints_time = timeNow.AddSeconds(-secondsback);
                var dataPoints_time_age = (dataPoints_time-minTime).TotalSeconds;
                var dataPoints_data = history.Select(x => x.Data).ToList();
                var timeAges = history.Select(x => (x.TimeStamp - minTime).TotalSeconds).ToList();
                var rc = Geometry.PointAlongLine(dataPoints_data, timeAges, dataPoints_time_age);
                return rc;
            }
            return default(T);
        }

        /// <summary>
        /// Status report holding only the provider count.
        /// </summary>
        public List<string> getReport()
        {
            return new List<string>() { "Num producers=" + this.numProducers() };
        }

        /// <summary>
        /// Unpacks a TSKey into provider and name and delegates to the timestamp overload.
        /// </summary>
        public T GetInterpolatedValue<T>(TSKey timeSeriesKey, DateTime timestamp, int timeWindow)
        {
            return this.GetInterpolatedValue<T>(timeSeriesKey.Provider, timeSeriesKey.Name, timestamp, timeWindow);
        }

        /// <summary>
        /// Interpolates at an absolute timestamp. It asks GetHistory for records from timestamp
        /// minus timeWindow_sec as startTime, keeps those strictly before timestamp plus
        /// timeWindow_sec, and measures ages from the oldest kept record. Example: timestamp
        /// 12:00:10, window 5 s, returned records at 12:00:06 and 12:00:14 give ages 0 and 8 and a
        /// target age of 4. DateTime.MinValue means no time and returns default(T).
        /// </summary>
        public T GetInterpolatedValue<T>(ILiveDataProvider dataProducer, string name, DateTime timestamp, int timeWindow_sec)
        {
            
            if (timestamp.Equals(DateTime.MinValue)) return default(T);
            var min = timestamp.AddSeconds(-timeWindow_sec);
            var max = timestamp.AddSeconds(timeWindow_sec);
            var history = this.GetHistory<T>(dataProducer, name, min).Where(x => x.TimeStamp < max).ToList();
            if (history.Any())
            {
                var minTime = history.Min(x => x.TimeStamp);
                var dataPoints_time_age = (timestamp - minTime).TotalSeconds;
                var dataPoints_data = history.Select(x => x.Data).ToList();
                var timeAges = history.Select(x => (x.TimeStamp - minTime).TotalSeconds).ToList();
                var rc = Geometry.PointAlongLine(dataPoints_data, timeAges, dataPoints_time_age);
                return rc;
            }
            return default(T);
        }

        /// <summary>
        /// Sums the series counts over a snapshot of the providers, reading each list through the
        /// dictionary indexer.
        /// </summary>
        public int numTimeSeries()
        {
            return this.GetDataProducers().Sum(x => this._DataObjects[x].numTimeSeries);
        }

        public int numProducers() => this.GetDataProducers().Count;

        /// <summary>
        /// Returns 0 when the provider or name is unknown.
        /// </summary>
        public int numRecordsInTimeSeries(ILiveDataProvider dataProducer, string name)
        {
            var series = this.getTimeSeries(dataProducer, name);
            if (series == null) return 0;
            return series.NumRecords();
        }

        public Type GetTypeOfData(ILiveDataProvider dataProducer, string name)
        {
            return this.getTimeSeries(dataProducer, name)?.GetDataType();
        }

        /// <summary>
        /// Returns null when the series is missing or of another type; otherwise returns whatever
        /// the series' Last holds.
        /// </summary>
        public Record<T> Last<T>(ILiveDataProvider dataProducer, string name)
        {
            var ts = this.getTimeSeries(dataProducer, name) as TimeSeries<T>;
            if (ts == null) return null;
            return ts.Last;
        }

        /// <summary>
        /// A series counts as online when its age property is below 25.0. A missing series is
        /// offline.
        /// </summary>
        public bool isOnline(ILiveDataProvider dataProducer, string name)
        {
            var series = this.getTimeSeries(dataProducer, name);
            if (series == null)
                return false;
            return series.age < 25.0;
        }

        /// <summary>
        /// Returns false both for a missing series and for an existing series with no records.
        /// </summary>
        public bool HasData(ILiveDataProvider dataProducer, string name)
        {
            var series = this.getTimeSeries(dataProducer, name);
            if (series == null)
                return false;
            return series.NumRecords() > 0;
        }

        public string getUnit(ILiveDataProvider p, string name)
        {
            return this.getTimeSeries(p, name)?.Unit;
        }

        /// <summary>
        /// Sets SecondsToLive only when the series exists with value type T; otherwise does
        /// nothing.
        /// </summary>
        public void SetHistoryTime<T>(ILiveDataProvider dataProducer, string name, int secondsToLive)
        {
            var series = this.getTimeSeries(dataProducer, name) as TimeSeries<T>;
            if (series == null) return;
            series.SecondsToLive = secondsToLive;
            
        }

        /// <summary>
        /// Returns a snapshot copy of the keys, so callers can iterate it while providers are added
        /// or removed.
        /// </summary>
        public List<ILiveDataProvider> GetDataProducers()
        {
            return this._DataObjects.Keys.ToList();
        }

        /// <summary>
        /// Returns an empty list for an unknown provider; otherwise the series names in dictionary
        /// order.
        /// </summary>
        public List<string> GetDataNames(ILiveDataProvider dataProducer)
        {
            List<string> rc = new List<string>();
            if (this._DataObjects.ContainsKey(dataProducer))
            {
                rc.AddRange(this._DataObjects[dataProducer].TimeSeriesList.Select(x => x.Name));
            }

            return rc;
        }

        /// <summary>
        /// A non-zero maxDataRate wraps the callback. Each value is passed on only when at least
        /// maxDataRate has passed since the last forwarded one, measured with DateTime.Now rather
        /// than the INowProvider clock. The wrapper also passes that local time instead of the
        /// record's timestamp. lastData starts at MinValue, so the first value always goes through.
        /// Example: rate 1 s and values at 0.0, 0.4 and 1.1 s forward the first and third.
        /// TimeSpan.Zero registers methodToCall directly.
        /// </summary>
        public void StartListening<T>(TimeSpan maxDataRate, ILiveDataProvider dataProducer, string name , Action<T, DateTime> methodToCall)
        {
            DateTime lastData = DateTime.MinValue;
            var jj = methodToCall;
            if (maxDataRate != TimeSpan.Zero)
            {
                jj = ((T obj, DateTime t) =>
                {
                    DateTime now = DateTime.Now;
                    if (now - lastData >= maxDataRate)
                    {
                        methodToCall(obj, now);
                        lastData = now;
                    }
                });
                // Stored so that StopListening, which receives the original delegate, can find and
                // detach this wrapper.
                _throttledListeners[Tuple.Create(dataProducer, name, (Delegate)methodToCall)] = jj;
            }

            this.StartListening(dataProducer, name, jj);
        }


        /// <summary>
        /// Lists this provider's series whose value type is exactly T, as keys carrying name and
        /// unit. A null or unknown provider gives an empty list.
        /// </summary>
        public List<TimeSeriesKey> GetDataType<T>(ILiveDataProvider dataProvider)
        {
            List<TimeSeriesKey> rc = new List<TimeSeriesKey>();
            if (dataProvider != null && this._DataObjects.ContainsKey(dataProvider))
            {
                var q = this._DataObjects[dataProvider].TimeSeriesList.Where(x => x.GetDataType() == typeof(T)).Select(x => x);
                rc.AddRange(q.Select(x => new TimeSeriesKey(dataProvider, x.Name, x.Unit, typeof(T))));
            }

            return rc;
        }

        /// <summary>
        /// Single-select dialog limited to NumericTypes. Returns null when the dialog returns
        /// nothing.
        /// </summary>
        public TimeSeriesKey SelectNumericDataType(string defaultFilter = null)
        {
            var rc = this.SelectLiveDataTypes(false, LiveDataHandler.NumericTypes, null, null, defaultFilter);
            if (rc == null)
                return null;
            return rc.FirstOrDefault();

        }

        public List<TimeSeriesKey> SelectNumericDataTypes(List<TimeSeriesKey> selectedItems = null, string defaultFilter = null)
        {
            return this.SelectLiveDataTypes(true, LiveDataHandler.NumericTypes, selectedItems, null, defaultFilter);
        }

        /// <summary>
        /// The public Select overloads all route to the private SelectLiveDataTypes. true means
        /// multi-select, and a null whitelist shows every type. The single-select forms reduce the
        /// result to its first key, or null.
        /// </summary>
        public List<TimeSeriesKey> SelectLiveDataTypes()
        {
            return this.SelectLiveDataTypes(true, null, null, null, "");
        }

        public List<TimeSeriesKey> SelectLiveDataTypes<T>()
        {
            return this.SelectLiveDataTypes(true, new List<Type>() { typeof(T) }, null, null, "");
        }

        public List<TimeSeriesKey> SelectLiveDataTypes(List<Type> vWhitelistTypes, List<TimeSeriesKey> selectedItems = null, string caption = null)
        {
            return this.SelectLiveDataTypes(true, vWhitelistTypes, selectedItems, caption, "");
        }

        public TimeSeriesKey SelectLiveDataType()
        {
            var rc = this.SelectLiveDataTypes(false, null, null, null, "");
            if (rc == null)
                return null;
            return rc.FirstOrDefault();
        }

        public TimeSeriesKey SelectLiveDataType(List<Type> vWhitelistTypes, string caption = null)
        {
            var rc = this.SelectLiveDataTypes(false, vWhitelistTypes, null, caption, "");
            if (rc == null)
                return null;
            return rc.FirstOrDefault();
        }

        public TimeSeriesKey SelectLiveDataType<T>()
        {
            var rc = this.SelectLiveDataTypes(false, new List<Type>() { typeof(T) }, null, null, "");
            if (rc == null)
                return null;
            return rc.FirstOrDefault();
        }

        /// <summary>
        /// Returns a key only when the provider is registered and holds a series of that name with
        /// value type T; otherwise returns null.
        /// </summary>
        public TimeSeriesKey GetLiveDataType<T>(ILiveDataProvider provider, string dataName)
        {
            foreach (var producer in this.GetDataProducers().Where(x => x == provider))
            {
                var series = this.getTimeSeries(producer, dataName) as TimeSeries<T>;
                if (series != null)
                {
                    return new TimeSeriesKey(producer, series.Name, series.Unit, series.GetDataType());
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a key from the stored unit and type and keeps the name as passed. Returns null
        /// when the series is unknown.
        /// </summary>
        public TimeSeriesKey getTimeSeriesKey(ILiveDataProvider Provider, string Dataname)
        {
            var ts = getTimeSeries(Provider, Dataname);
            if (ts == null)
                return null;
            return new TimeSeriesKey(Provider, Dataname, ts.Unit, ts.GetDataType());

        }

        /// <summary>
        /// Creates the provider's SeriesList on first use, then the named series. Returns null when
        /// the name already exists with another value type.
        /// </summary>
        private TimeSeries<T> getTimeSeriesAlways<T>(ILiveDataProvider p, string name)
        {
            SeriesList sl;
            if (!this._DataObjects.TryGetValue(p, out sl))
            {
                sl = new SeriesList();
                this._DataObjects[p] = sl;
            }

            return sl.getTimeSeriesAlways<T>(name);
        }

        /// <summary>
        /// Returns an empty string for an unknown series, but null for a series that has no
        /// category.
        /// </summary>
        public string getCategory(ILiveDataProvider Provider, string Dataname)
        {
            var ts = getTimeSeries(Provider, Dataname);
            if (ts == null)
                return "";
            return ts.Category;
        }
        

        /// <summary>
        /// Central write path. A null provider is ignored, and an explicit DateTime.MinValue
        /// timestamp drops the value; a null timestamp is stamped with nowProvider.Now. Category
        /// and unit are overwritten on every call, so the last writer's values win. If the name
        /// already holds another value type, the value is dropped silently.
        /// </summary>
        private void AddDataQ<T>(ILiveDataProvider dataProducer, T value, string name, string category, string unit = null, DateTime? timestamp = null)
        {

            if (dataProducer == null)
                return;

            if (timestamp == DateTime.MinValue)
                return;
            DateTime now = timestamp ?? this.nowProvider.Now;

            var series = this.getTimeSeriesAlways<T>(dataProducer, name);
            if (series == null)
                return;

            series.Category = category;
            series.Unit = unit;
            series.AddData(value, now);
        }


        /// <summary>
        /// Creates or reuses the double series without adding a record and sets its category and
        /// unit, so the name is listed before its first value arrives.
        /// </summary>
        public void InitDouble(ILiveDataProvider p, string name, string category, string unit)
        {
            if (p == null)
                return;
            var series = this.getTimeSeriesAlways<double>(p, name);
            series.Category = category;
            series.Unit = unit;
        }

        /// <summary>
        /// Because the series is created here, a listener can attach before any data arrives.
        /// Nothing is attached when the name already holds another type.
        /// </summary>
        public void StartListening<T>(ILiveDataProvider dataProducer, string name, Action<T, DateTime> methodToCall)
        {

            if (dataProducer == null)
                return;
            var series = this.getTimeSeriesAlways<T>(dataProducer, name);
            series?.AddListener(methodToCall);
        }

        /// <summary>
        /// If the delegate was registered with throttling, the stored wrapper is taken out of
        /// _throttledListeners and detached instead of the original; otherwise the original
        /// delegate is removed. This method does not create the series.
        /// </summary>
        public void StopListening<T>(ILiveDataProvider dataProducer, string name, Action<T, DateTime> methodToCall)
        {
            Delegate wrapper;
            if (_throttledListeners.TryRemove(Tuple.Create(dataProducer, name, (Delegate)methodToCall), out wrapper))
                methodToCall = (Action<T, DateTime>)wrapper;
            var series = this.getTimeSeries(dataProducer, name) as TimeSeries<T>;
            series?.RemoveListener(methodToCall);
        }

        /// <summary>
        /// Finds providers by their type name and label strings and returns a key for the first
        /// one, in snapshot order, whose series of that name has value type T. Returns null if
        /// there is none.
        /// </summary>
        public TimeSeriesKey GetLiveDataType<T>(string liveDataTypeStr, string liveDataLabel, string dataName)
        {
            var q = this.GetDataProducers().Where(x => x.GetTypeName().Equals(liveDataTypeStr) && x.GetLabel().Equals(liveDataLabel));
            foreach (var producer in q)
            {
                var series = this.getTimeSeries(producer, dataName) as TimeSeries<T>;
                if (series != null)
                {
                    return new TimeSeriesKey(producer, series.Name, series.Unit, series.GetDataType());
                }
            }
            return null;
        }

        /// <summary>
        /// Returns keys for every series of every provider, with no type filter.
        /// </summary>
        public List<TimeSeriesKey> GetLiveDataTypes()
        {
            var rc = new List<TimeSeriesKey>();
            foreach (var key in this.GetDataProducers())
            {
                var t = this._DataObjects[key].getTimeSeriesKeys(key, null);
                rc.AddRange(t);
            }

            return rc;
        }

        /// <summary>
        /// filter is called for each series with provider, name and category. -1 hides the row, 0
        /// shows it unselected, 1 shows it preselected, and any other value shows it with selected
        /// left false. Rows are sorted before the selection indexes are taken, so the indexes the
        /// dialog returns refer to the sorted list and are mapped back through items.
        /// </summary>
        public List<TimeSeriesKey> getTypesFromUser(Func<ILiveDataProvider, string, string, int> filter, bool multiselect, string caption, string defaultFilter = "")
        {
            var items = new List<LiveDataOverViewItem>();
            foreach (var key in this.GetDataProducers())
            {
                foreach (var tk in this._DataObjects[key].ggg(key, null))
                {
                    var x = filter(tk.provider, tk.name, tk.catagory);
                    if (x != -1)
                    {
                        if (x == 0)
                            tk.selected = false;
                        if (x == 1)
                            tk.selected = true;
                        items.Add(tk);
                    }
                }
            }

            items.Sort();
            var selectedItems = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].selected)
                {
                    selectedItems.Add(i);
                }
            }

            var columns = new List<string>() { "Provider", "Name", "Category", "Unit", "Package Count" };
            var values = items.Select(x => new List<string>() { x.provider.GetLabel(), x.name, x.catagory, x.Unit, x.numRecords.ToString(CultureInfo.InvariantCulture) }).ToList();

            // The dialog's filter options here are only the distinct categories.
            var filterItems = items.Select(x => x.catagory).ToList().Distinct()?.ToList();


            if (multiselect)
            {
                var result = EUtil.listSelectMultiple(columns, values, caption, 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, selectedItems, filterItems, defaultFilter);
                if (result == null)
                    return null;
                return result.Select(x => new TimeSeriesKey(items[x].provider, items[x].name, items[x].Unit, items[x].type)).ToList();
            }
            else
            {
                int result = EUtil.listSelect(columns, values, caption, 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, selectedItems, filterItems, defaultFilter);
                // A negative result means nothing was chosen.
                if (result >= 0)
                    return new List<TimeSeriesKey>() { new TimeSeriesKey(items[result].provider, items[result].name, items[result].Unit, items[result].type)};
                return null;
            }
        }


        /// <summary>
        /// Non-interactive version of the selection: keeps the rows the filter accepts and returns
        /// their keys in the same sorted order as the dialogs.
        /// </summary>
        public List<TimeSeriesKey> getTypes(Func<ILiveDataProvider, string, string, bool> filter)
        {
            var items = new List<LiveDataOverViewItem>();
            foreach (var key in this.GetDataProducers())
            {
                foreach (var tk in this._DataObjects[key].ggg(key, null))
                {
                    if (filter(tk.provider, tk.name, tk.catagory))
                    {
                        items.Add(tk);
                    }
                }
            }

            items.Sort();
            return items.Select(k => new TimeSeriesKey(k.provider, k.name, k.Unit, k.type)).ToList();
        }

        /// <summary>
        /// Collects rows from all providers through ggg with the type whitelist and sorts them. It
        /// then gives the dialog five text columns, the preselected row indexes and quick-filter
        /// entries.
        /// </summary>
        private List<TimeSeriesKey> SelectLiveDataTypes(bool multiSelect, List<Type> vWhitelistFilter = null, List<TimeSeriesKey> selectedItems = null, string caption = null, string defaultFilter = "")
        {
            var items = new List<LiveDataOverViewItem>();
            foreach (var key in this.GetDataProducers())
            {
                var t = this._DataObjects[key].ggg(key, vWhitelistFilter);
                items.AddRange(t);
            }

            items.Sort();
            if (caption == null)
                caption = "Live Data Overview";

            var selectedIndexes = new List<int>();
            if (selectedItems != null)
            {
                // Removes null entries from the caller's list in place. It then marks the row of
                // each remaining key by provider reference and name, and removes duplicates from
                // the index list.
                selectedItems.RemoveAll(o => o == null);
                foreach (var item in selectedItems)
                {
                    var key = items.FirstOrDefault(x => x.provider == item.DataProvider && x.name == item.DataName);
                    if (key != null)
                        selectedIndexes.Add(items.IndexOf(key));
                    selectedIndexes = selectedIndexes.Distinct().ToList();
                }
            }

            var columns = new List<string>() { "Provider", "Name", "Category", "Unit", "Package Count" };
            var values = items.Select(x => new List<string>() { x.provider.GetLabel(), x.name, x.catagory, x.Unit, x.numRecords.ToString(CultureInfo.InvariantCulture) }).ToList();

            var filterItems = items.Select(x => x.catagory).ToList().Distinct()?.ToList();
            // Adds quick filters on top of the distinct categories: every provider label that
            // occurs in more than three rows, and every name that occurs in more than three rows
            // or equals "DCC" or "DOL". Example: four rows labelled "A" add "A", but three do not.
            filterItems.AddRange(items.Select(x => x.provider.GetLabel()).GroupBy(x => x).Where(g => g != null && g.Count() > 3).Select(g => g.Key).Distinct());
            filterItems.AddRange(items.Select(x => x.name).GroupBy(x => x).Where(g => g != null && (g.Count() > 3 || g.Key == "DCC" || g.Key == "DOL")).Select(g => g.Key).Distinct());
            
            if (multiSelect)
            {
                var result = EUtil.listSelectMultiple(columns, values, caption, 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, selectedIndexes, filterItems, defaultFilter);
                if (result == null)
                    return null;
                // Dialog indexes refer to the sorted items list.
                return result.Select(x => new TimeSeriesKey(items[x].provider, items[x].name, items[x].Unit, items[x].type)).ToList();
            }
            else
            {
                int result = EUtil.listSelect(columns, values, caption, 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, selectedIndexes, filterItems, defaultFilter);
                if (result >= 0)
                    return new List<TimeSeriesKey>() { new TimeSeriesKey(items[result].provider, items[result].name, items[result].Unit, items[result].type) };
                return null;
            }
        }


        /// <summary>
        /// Calls cleanup on every series of every provider but keeps them all registered.
        /// </summary>
        public void cleanup()
        {
            foreach (var kv in _DataObjects)
            {
                kv.Value?.cleanup();
            }
        }


        /// <summary>
        /// Shared lookup for all readers. A null provider, an unknown provider or an unknown name
        /// all give null.
        /// </summary>
        private TimeSeries getTimeSeries(ILiveDataProvider p, string name)
        {
            if (p == null)
                return null;

            SeriesList sl;
            if (this._DataObjects.TryGetValue(p, out sl))
                return sl.getTimeSeries(name);
            else
                return null;
        }

        /// <summary>
        /// Takes the last timestamp of each key's series whose provider reports IsValidData(),
        /// skips those that yield DateTime.MinValue, and returns the earliest remaining one, which
        /// is the newest time that every such series has reached. Example: last records at 10:00:05
        /// and 10:00:03 give 10:00:03. With nothing left it returns DateTime.MinValue.
        /// </summary>
        public DateTime getCommonTimeOfLatestValidRecord(List<TSKey> v)
        {
            var rc = v.Where(o => o.Provider.IsValidData())
                .Select(o => this.getTimeSeries(o.Provider,o.Name))
                .Select(this.GetTime)
                .Where(o => o != DateTime.MinValue)
                .ToList();
            if (!rc.Any()) return DateTime.MinValue;
            return rc.MinBy(o => o);
        }

        /// <summary>
        /// Only double, EVector3D, string and int series are recognised. Any other type, or a null
        /// series, yields DateTime.MinValue and is skipped by the caller.
        /// </summary>
        private DateTime GetTime(TimeSeries ts)
        {
            if (ts is TimeSeries<double>)
                return ((TimeSeries<double>)ts).Last.TimeStamp;
            if (ts is TimeSeries<EVector3D>)
                return ((TimeSeries<EVector3D>)ts).Last.TimeStamp;
            if (ts is TimeSeries<string>)
                return ((TimeSeries<string>)ts).Last.TimeStamp;
            if (ts is TimeSeries<int>)
                return ((TimeSeries<int>)ts).Last.TimeStamp;
            return DateTime.MinValue;
        }
    }
}
