/*
 * Holds named, categorised series of timestamped values. The generic TimeSeries<T> stores records
 * in a SortedRecordCollection and trims them to a window after each add. It also notifies
 * registered listeners of every new value. TimeOfLastUtc records when data was last added, which
 * the age property turns into seconds. TSKey pairs a live data provider with a series name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Alvetro.Utils.LiveData
{
    [DebuggerDisplay("Name: {Name}, Catagory: {Category}")]
    public abstract class TimeSeries
    {
        public DateTime TimeOfLastUtc { get; protected set; } = DateTime.MinValue;
        /// <summary>
        /// Seconds since data was last added, measured in UTC wall-clock time. It is NaN before the
        /// first add or after CleanHistory.
        /// </summary>
        public double age
        {
            get
            {
                var lastUtc = TimeOfLastUtc;
                if (lastUtc == DateTime.MinValue)
                    return Double.NaN;
                return (DateTime.UtcNow - lastUtc).TotalSeconds;
            }
        }

        public string Name { get; set; }
        public string Category { get; set; }
        public string Unit { get; set; }

        protected TimeSeries(string name, string category, string unit)
        {
            Name = name;
            Category = category;
            Unit = unit;
        }

        public abstract Type GetDataType();

        public abstract int NumRecords();

        public abstract void CleanHistory();

        public abstract void Cleanup();
    }

    [DebuggerDisplay("Type: {typeof(T)} Count: {_liveData.Count}")]
    public class TimeSeries<T> : TimeSeries
    {
        public int SecondsToLive { get; set; } = 30;
        public Record<T> Last { get; private set; }

        private readonly SortedRecordCollection<T> records = new SortedRecordCollection<T>();

        private readonly List<Action<T, DateTime>> listeners = new List<Action<T, DateTime>>();

        public TimeSeries(string name, string category, string unit) : base(name, category, unit)
        {
        }
        
        /// <summary>
        /// Resets the series to its never-written state, so age becomes NaN again.
        /// </summary>
        override public void CleanHistory()
        {
            records.Clear();
            Last = null;
            TimeOfLastUtc = DateTime.MinValue;
        }

        override public void Cleanup()
        {
            // The window is measured back from the timestamp of the most recently added record.
            // With Last at 12:00:30 and SecondsToLive 30, records stamped before 12:00:00 are
            // removed.
            var lastTimeStamp = Last?.TimeStamp.AddSeconds(-SecondsToLive);
            if (lastTimeStamp.HasValue)
                records.RemoveOlderThan(lastTimeStamp.Value);
        }

        public bool AddData(T value, DateTime time)
        {
            Record<T> newRecord = new Record<T>(time, value);
            records.Add(newRecord);
            Last = newRecord;
            // Stores the time of adding, not the record's own timestamp, which may differ.
            TimeOfLastUtc = DateTime.UtcNow;

            Cleanup();
            // Listeners are called on the adding thread after trimming, from a copy of the list,
            // so a callback may add or remove listeners.
            foreach (var listener in listeners.ToArray())
            {
                listener.Invoke(value, time);
            }
            return true;
        }

        public List<Record<T>> GetHistory(DateTime? startTime)
        {
            // Null slots are filtered out. With a start time, the filter keeps records at or after
            // it.
            IEnumerable<Record<T>> query = records.Where(x => x != null);
            if (startTime.HasValue)
                query = query.Where(x => x.TimeStamp >= startTime);
            return query.ToList();
        }

        public override Type GetDataType() => typeof(T);

        public override int NumRecords() => records.Count;

        internal void AddListener(Action<T, DateTime> methodToCall)
        {
            listeners.Add(methodToCall);
        }

        /// <summary>
        /// Removes only the first delegate equal to method, so a listener added twice must be
        /// removed twice.
        /// </summary>
        internal void RemoveListener(Action<T, DateTime> method)
        {
            for (int i = 0; i < listeners.Count; i++)
            {
                if (listeners[i] == method)
                {
                    listeners.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Identifies a series by the provider that supplies it together with its name.
    /// </summary>
    public class TSKey
    {
        public ILiveDataProvider Provider;
        public string Name;

        public TSKey(ILiveDataProvider p, string name)
        {
            Provider = p;
            Name = name;
        }
    }
}
