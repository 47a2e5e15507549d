/*
 * Base for tree nodes that consume live data series. Each consumed series is held as a
 * LiveDataPicker in _LiveData, and subscriptions are made through the global live data handler.
 * Every subscribed delegate is kept in _functionDic so the same instances can be unsubscribed
 * later. A new node is set up through Init, which picks series and starts listening. A loaded node
 * keeps its saved series descriptions in _RecreateObjects, and OnTimer resolves them once matching
 * producers appear and then sets Initialized. Incoming values reach subclasses through the NewData
 * overloads, first as replayed history if requested and then live.
 */
namespace NaviModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using Alvetro.Common.Utils;
    using SelroNor;
    using Alvetro.Utils;
    using Alvetro.Utils.LiveData;

    public abstract class LiveDataProviderNode : ENMSelectable
    {
        /// <summary>
        /// One picker per consumed series, in selection or recreation order.
        /// </summary>
        protected readonly List<LiveDataPicker> _LiveData = new List<LiveDataPicker>();

        public abstract string GetTypeName();

        public abstract string GetName(List<TimeSeriesKey> dataProviders);

        public virtual bool Validate()
        {
            return this._LiveData.Count > 0;
        }

        /// <summary>
        /// Saved series descriptions that have not yet been matched to a live provider. They are
        /// written back on save, so unresolved series are not lost.
        /// </summary>
        protected List<LiveDataSerializeObject> _RecreateObjects = new List<LiveDataSerializeObject>();

        /// <summary>
        /// Zero means no rate limit; any other value is passed to the rate-limited StartListening
        /// overload.
        /// </summary>
        private TimeSpan _MaxRefreshRate = TimeSpan.Zero;

        protected LiveDataProviderNode()
        {
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Counts both resolved pickers and still-pending objects, so on load the same number
            // of entries is read back.
            int liveDataCount = this._LiveData.Count + this._RecreateObjects.Count;
            ser.SerializeInt(ref liveDataCount, "liveDataCount", 0);
            if (ser.IsSaving())
            {
                int num = 0;
                foreach (var liveDataPicker in this._LiveData)
                {
                    LiveDataSerializeObject source = new LiveDataSerializeObject(liveDataPicker.LiveDataType);
                    // Each entry's key suffix is the runtime type name plus a running index.
                    // Pending objects continue the numbering after the pickers, so on load entry i
                    // is read with suffix i whatever list it came from.
                    source.Serialize(ser, $"{this.GetType()}{num++}");
                }

                foreach (var recreateObject in this._RecreateObjects)
                {
                    recreateObject.Serialize(ser, $"{this.GetType()}{num++}");
                }

                // Stored in milliseconds; for example 250 ms is saved as 250.0 and loaded back
                // with FromMilliseconds(250).
                double timeSpan = this._MaxRefreshRate.TotalMilliseconds;
                if (this._MaxRefreshRate == TimeSpan.Zero)
                {
                    timeSpan = 0;
                }

                ser.SerializeDouble(ref timeSpan, "MaxTimeSpan", TimeSpan.Zero.TotalMilliseconds);
            }

            if (ser.IsLoading())
            {
                // Every loaded entry goes to the pending list, none straight to a picker; OnTimer
                // resolves them once providers exist.
                for (int i = 0; i < liveDataCount; i++)
                {
                    LiveDataSerializeObject liveDataSource = new LiveDataSerializeObject((TimeSeriesKey)null);
                    liveDataSource.Serialize(ser, $"{this.GetType()}{i}");
                    this._RecreateObjects.Add(liveDataSource);
                }

                double maxTimeSpan = 0;
                ser.SerializeDouble(ref maxTimeSpan, "MaxTimeSpan", TimeSpan.Zero.TotalMilliseconds);
                if (maxTimeSpan.Equals(0))
                {
                    this._MaxRefreshRate = TimeSpan.Zero;
                }
                else
                {
                    this._MaxRefreshRate = TimeSpan.FromMilliseconds(maxTimeSpan);
                }
            }
        }

        /// <summary>
        /// Tries to resolve pending saved series into pickers and subscriptions. The work only runs
        /// while entries are pending and a dirty check, keyed on this node and the global
        /// time-series count, reports a change.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (this._RecreateObjects.Any())
            {
                if (DirtyCheck.begin(this, "LiveDataChecker").add(GlobalSingleton.LiveDataHandler.numTimeSeries()).isDirty())
                {
                    List<ILiveDataProvider> dataProviders = GlobalSingleton.LiveDataHandler.GetDataProducers();
                    // Walks forwards in saved order; the index steps back after each RemoveAt.
                    for (int i = 0; i < this._RecreateObjects.Count; i++)
                    {
                        LiveDataSerializeObject recreateChild = this._RecreateObjects[i];
                        // A provider matches on both its type name and its label. If no such
                        // provider is registered yet, the entry stays pending for a later tick.
                        if (dataProviders.Any(x => x.GetTypeName().Equals(recreateChild.typename) &&
                                                   x.GetLabel().Equals(recreateChild.label)))
                        {
                            TimeSeriesKey liveData = null;
                            // Only double and EVector3D entries are resolved here; entries of any
                            // other data type stay pending.
                            if (recreateChild.DataType == typeof(double))
                            {
                                liveData = GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(recreateChild.typename, recreateChild.label, recreateChild.DataName);
                            }

                            if (recreateChild.DataType == typeof(EVector3D))
                            {
                                liveData = GlobalSingleton.LiveDataHandler.GetLiveDataType<EVector3D>(recreateChild.typename, recreateChild.label, recreateChild.DataName);
                            }

                            if (liveData != null)
                            {
                                this._RecreateObjects.RemoveAt(i);
                                i--;
                                // Unlike the list overload of StartListening, these single-key
                                // calls leave existing pickers in place, so resolved series are
                                // appended one by one.
                                this.StartListening(liveData, true, this._MaxRefreshRate);
                                this.AddPicker(liveData, true, this._MaxRefreshRate);
                            }
                        }
                    }
                }

                // Marks the node initialized only once nothing is pending; otherwise this is
                // checked again on later ticks.
                if (!this._RecreateObjects.Any())
                {
                    this.Initialized = true;
                }
            }

            return base.OnTimer(ticks);
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }

        public bool Initialized { get; private set; }

        public void Init(int neededDataProviders, bool useHistoryData)
        {
            this.Init(neededDataProviders, useHistoryData, TimeSpan.Zero);
        }

        /// <summary>
        /// Takes already-chosen keys, always replays history, and sets no rate limit.
        /// </summary>
        public void Init(List<TimeSeriesKey> dataProviders)
        {
            StartListening(dataProviders, true);
            this.Initialized = true;
        }

        public List<TimeSeriesKey> getInitTypes()
        {
            List<TimeSeriesKey> liveDataType = new List<TimeSeriesKey>();
            liveDataType = (from k in this._LiveData
                select k.LiveDataType).ToList();
            return liveDataType;
        }

        /// <summary>
        /// Stores the rate so a later save keeps it, then asks the user for series. The node name
        /// is set only if enough pickers exist, but Initialized is set even when selection was
        /// cancelled.
        /// </summary>
        public void Init(int neededDataProviders, bool useHistoryData, TimeSpan maxDataRate)
        {
            this._MaxRefreshRate = maxDataRate;
            this.StartListening(this.GetDataProviders(neededDataProviders), useHistoryData, maxDataRate);
            if (this._LiveData.Count >= neededDataProviders)
            {
                EModel.Name = this.GetName(this._LiveData.Select(x => x.LiveDataType).ToList());
            }

            this.Initialized = true;
        }

        /// <summary>
        /// Returns the user's choice, or null when the choice is cancelled or too small. Example:
        /// with neededDataProviders 2, picking one series shows an error and returns null. Zero or
        /// a negative count returns null without asking.
        /// </summary>
        public virtual List<TimeSeriesKey> GetDataProviders(int neededDataProviders)
        {
            if (neededDataProviders == 1)
            {
                var liveData = GlobalSingleton.LiveDataHandler.SelectLiveDataType(this.IncludeTypes());
                if (liveData != null)
                {
                    return new List<TimeSeriesKey>() { liveData };
                }
            }

            if (neededDataProviders > 1)
            {
                List<TimeSeriesKey> selected =
                    GlobalSingleton.LiveDataHandler.SelectLiveDataTypes(this.IncludeTypes(), null);
                if (selected == null)
                {
                    return null;
                }

                if (selected.Count >= neededDataProviders)
                {
                    return selected;
                }
                else
                {
                    EMessageBox.ShowError(
                        $"Not enough live data providers selected for {this.GetLabel()}\n{neededDataProviders} should be selected",
                        "Error, missing live data source");
                }
            }

            return null;
        }

        /// <summary>
        /// The null result is passed as the type filter to the selection calls in GetDataProviders.
        /// </summary>
        public virtual List<Type> IncludeTypes()
        {
            return null;
        }

        public virtual List<Type> ExcludeTypes()
        {
            return new List<Type>();
        }

        internal virtual string GetDataProviderPropertyName()
        {
            return "Live data";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            for (int index = 0; index < this._LiveData.Count; index++)
            {
                // Property names are numbered from 1, for example "Live data1", "Live data2".
                dgc.addForm($"{this.GetDataProviderPropertyName()}{index + 1}", this._LiveData[index], string.Empty);
            }
        }

        private void StartListening(List<TimeSeriesKey> liveDataProvider, bool useHistoryData)
        {
            this.StartListening(liveDataProvider, useHistoryData, TimeSpan.Zero);
        }

        /// <summary>
        /// If the user later picks another series in this picker, handlers for the old key are
        /// removed and the new key is subscribed with the same history flag and rate.
        /// </summary>
        private void AddPicker(TimeSeriesKey item, bool useHistoryData, TimeSpan maxDataRate)
        {
            var picker = new LiveDataPicker(item);
            picker.OnDataItemChanged += (oldDataProvider, newDataProvider) =>
            {
                StopListeningAll(oldDataProvider);
                StartListening(newDataProvider, useHistoryData, maxDataRate);
            };
            this._LiveData.Add(picker);
        }

        /// <summary>
        /// A null or empty list returns early and keeps the current pickers. Otherwise all pickers
        /// are replaced, and each series is then subscribed in the same order.
        /// </summary>
        private void StartListening(List<TimeSeriesKey> liveDataProvider, bool useHistoryData, TimeSpan maxDataRate)
        {
            if (liveDataProvider == null || !liveDataProvider.Any())
            {
                return;
            }

            this._LiveData.Clear();
            foreach (var item in liveDataProvider)
            {
                this.AddPicker(item, useHistoryData, maxDataRate);
            }

            foreach (var item in liveDataProvider)
            {
                this.StartListening(item, useHistoryData, maxDataRate);
            }
        }

        /// <summary>
        /// Maps a series key to its element type and the exact delegates subscribed for it. A fresh
        /// lambda would not be equal to the subscribed one, so these stored instances are what
        /// StopListening has to receive.
        /// </summary>
        private Dictionary<TimeSeriesKey, Dictionary<Type, List<object>>> _functionDic =
            new Dictionary<TimeSeriesKey, Dictionary<Type, List<object>>>();

        /// <summary>
        /// Creates both dictionary levels on first use for a key and type, then appends the
        /// delegate.
        /// </summary>
        private void AddFunc<T>(TimeSeriesKey timeSeriesKey, Action<T, DateTime> func)
        {
            Dictionary<Type, List<object>> dic;
            if (!this._functionDic.TryGetValue(timeSeriesKey, out dic))
            {
                dic = new Dictionary<Type, List<object>>();
                this._functionDic[timeSeriesKey] = dic;
            }

            List<object> funcs;
            if (!dic.TryGetValue(typeof(T), out funcs))
            {
                funcs = new List<object>();
                dic[typeof(T)] = funcs;
            }

            funcs.Add(func);
        }

        /// <summary>
        /// Handles EVector3D, double and string series; a key of any other data type subscribes
        /// nothing. For each type, stored history is fed to NewData before the live subscription
        /// starts, so subclasses see old records first.
        /// </summary>
        private void StartListening(TimeSeriesKey timeSeriesKey, bool useHistoryData, TimeSpan maxDataRate)
        {
            if (timeSeriesKey.DataType == typeof(EVector3D))
            {
                if (useHistoryData)
                {
                    foreach (var item in
                             GlobalSingleton.LiveDataHandler.GetHistory<EVector3D>(timeSeriesKey.DataProvider,
                                 timeSeriesKey.DataName))
                    {
                        NewData(item.Data, item.TimeStamp, timeSeriesKey);
                    }
                }

                var action = new Action<EVector3D, DateTime>((data, time) => { NewData(data, time, timeSeriesKey); });
                AddFunc(timeSeriesKey, action);
                // Zero selects the overload with no rate limit; any other span is passed as the
                // maximum rate.
                if (maxDataRate == TimeSpan.Zero)
                {
                    GlobalSingleton.LiveDataHandler.StartListening<EVector3D>(timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, action);
                }
                else
                {
                    GlobalSingleton.LiveDataHandler.StartListening<EVector3D>(maxDataRate, timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, action);
                }
            }

            if (timeSeriesKey.DataType == typeof(double))
            {
                if (useHistoryData)
                {
                    foreach (var item in
                             GlobalSingleton.LiveDataHandler.GetHistory<double>(timeSeriesKey.DataProvider,
                                 timeSeriesKey.DataName))
                    {
                        NewData(item.Data, item.TimeStamp, timeSeriesKey);
                    }
                }

                var action = new Action<double, DateTime>((data, time) => { NewData(data, time, timeSeriesKey); });
                AddFunc(timeSeriesKey, action);
                if (maxDataRate == TimeSpan.Zero)
                {
                    GlobalSingleton.LiveDataHandler.StartListening<double>(timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, action);
                }
                else
                {
                    GlobalSingleton.LiveDataHandler.StartListening<double>(maxDataRate, timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, action);
                }
            }

            if (timeSeriesKey.DataType == typeof(string))
            {
                if (useHistoryData)
                {
                    foreach (var item in
                             GlobalSingleton.LiveDataHandler.GetHistory<string>(timeSeriesKey.DataProvider,
                                 timeSeriesKey.DataName))
                    {
                        NewData(item.Data, item.TimeStamp, timeSeriesKey);
                    }
                }

                var action = new Action<string, DateTime>((data, time) => { NewData(data, time, timeSeriesKey); });
                AddFunc(timeSeriesKey, action);
                if (maxDataRate == TimeSpan.Zero)
                {
                    GlobalSingleton.LiveDataHandler.StartListening<string>(timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, action);
                }
                else
                {
                    GlobalSingleton.LiveDataHandler.StartListening<string>(maxDataRate, timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, action);
                }
            }
        }

        /// <summary>
        /// Removing the node unsubscribes every picker's series so the handler no longer calls into
        /// it.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            StopListeningAll();
        }

        private void StopListeningAll()
        {
            foreach (var item in this._LiveData)
            {
                StopListeningAll(item.LiveDataType);
            }
        }

        /// <summary>
        /// Unsubscribes every delegate stored for the key under its element type, then drops the
        /// key, so a second call for the same key does nothing.
        /// </summary>
        private void StopListeningAll(TimeSeriesKey timeSeriesKey)
        {
            Dictionary<Type, List<object>> dic;
            if (this._functionDic.TryGetValue(timeSeriesKey, out dic))
            {
                foreach (var item in dic)
                {
                    if (item.Key == typeof(EVector3D))
                    {
                        this.StopListening<EVector3D>(item.Value, timeSeriesKey);
                    }

                    if (item.Key == typeof(double))
                    {
                        this.StopListening<double>(item.Value, timeSeriesKey);
                    }

                    if (item.Key == typeof(string))
                    {
                        this.StopListening<string>(item.Value, timeSeriesKey);
                    }
                }

                this._functionDic.Remove(timeSeriesKey);
            }
        }

        private void StopListening<T>(List<object> funcs, TimeSeriesKey timeSeriesKey)
        {
            foreach (var item in funcs)
            {
                var func = item as Action<T, DateTime>;
                GlobalSingleton.LiveDataHandler.StopListening<T>(timeSeriesKey.DataProvider, timeSeriesKey.DataName, func);
            }
        }

        /// <summary>
        /// Empty hooks that subclasses override to handle incoming values. The overload is picked
        /// by the value's static type.
        /// </summary>
        internal virtual void NewData(double data, DateTime time, TimeSeriesKey dataProvider)
        {
        }

        internal virtual void NewData(int data, DateTime time, TimeSeriesKey dataProvider)
        {
        }

        internal virtual void NewData(EVector3D data, DateTime time, TimeSeriesKey dataProvider)
        {
        }

        internal virtual void NewData(string data, DateTime time, TimeSeriesKey dataProvider)
        {
        }

        internal virtual void NewData(DateTime data, DateTime time, TimeSeriesKey dataProvider)
        {
        }
    }

    /// <summary>
    /// Variant whose selection is limited to series of type T rather than the IncludeTypes filter.
    /// The count rules are the same as the base GetDataProviders.
    /// </summary>
    public abstract class LiveDataProviderNode<T> : LiveDataProviderNode
    {
        public override List<TimeSeriesKey> GetDataProviders(int neededDataProviders)
        {
            if (neededDataProviders == 1)
            {
                var liveData = GlobalSingleton.LiveDataHandler.SelectLiveDataType<T>();
                if (liveData != null)
                {
                    return new List<TimeSeriesKey>() { liveData };
                }
            }

            if (neededDataProviders > 1)
            {
                List<TimeSeriesKey> selected = GlobalSingleton.LiveDataHandler.SelectLiveDataTypes<T>();
                if (selected == null)
                {
                    return null;
                }

                if (selected.Count >= neededDataProviders)
                {
                    return selected;
                }
                else
                {
                    EMessageBox.ShowError(
                        $"Not enough live data providers selected for {this.GetLabel()}\n{neededDataProviders} should be selected",
                        "Error, missing live data source");
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Identifies a series by provider type name, provider label, data type and data name, so it
    /// can be saved and found again after load.
    /// </summary>
    public class LiveDataSerializeObject
    {
        public string typename;
        public string label;
        public Type DataType;
        public string DataName;

        public LiveDataSerializeObject(string liveDataTypeStr, string liveDataLabel, Type dataType, string dataName)
        {
            this.typename = liveDataTypeStr;
            this.DataType = dataType;
            this.label = liveDataLabel;
            this.DataName = dataName;
        }

        public LiveDataSerializeObject(TimeSeriesKey key)
        {
            // A null key or a key with no provider leaves every field unset.
            if (key == null)
            {
                return;
            }

            if (key.DataProvider == null)
            {
                return;
            }

            this.typename = key?.DataProvider?.GetTypeName();
            this.label = key?.DataProvider?.GetLabel();
            this.DataType = key?.DataType;
            this.DataName = key?.DataName;
        }

        /// <summary>
        /// Saving and loading use the same keys, each made from a fixed prefix plus the identifier.
        /// Any exception ends the method quietly, leaving the remaining fields as they were.
        /// </summary>
        public void Serialize(ESerializer ser, string identifyer)
        {
            try
            {
                if (ser.IsSaving())
                {
                    ser.SerializeString(ref this.typename, $"liveDataTypeStr{identifyer}", string.Empty);
                    ser.SerializeString(ref this.label, $"liveDataLabel{identifyer}", string.Empty);
                    ser.SerializeTypeForLiveData(ref this.DataType, $"dataType{identifyer}", typeof(int));
                    ser.SerializeString(ref this.DataName, $"dataName{identifyer}", string.Empty);
                }
                else
                {
                    ser.SerializeString(ref this.typename, $"liveDataTypeStr{identifyer}", string.Empty);
                    ser.SerializeString(ref this.label, $"liveDataLabel{identifyer}", string.Empty);
                    ser.SerializeTypeForLiveData(ref this.DataType, $"dataType{identifyer}", typeof(int));
                    ser.SerializeString(ref this.DataName, $"dataName{identifyer}", string.Empty);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
