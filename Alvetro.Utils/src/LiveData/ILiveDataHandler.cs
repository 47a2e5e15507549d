/*
 * Contract for a store of live values keyed by producer and name, where each series also carries a
 * category and some carry a unit. Producers push values through the Add methods. Readers fetch the
 * last record, a history list or an interpolated value, and they can attach callbacks with
 * StartListening and remove them with StopListening. Series can also be addressed by
 * TimeSeriesKey, which the Select, Get and getTypes methods return, or by TSKey in some
 * interpolation and timing calls.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;


namespace Alvetro.Utils.LiveData
{
    public interface ILiveDataHandler
    {
        void removeDeadProviders();
        void removeProvider(ILiveDataProvider provider);

        /// <summary>
        /// Parameter names mark the unit each overload expects: _m for metres, _mps for metres per
        /// second, _deg for degrees and _kp for KP values. The timestamp defaults to null.
        /// </summary>
        void AddDoubleWithXYUnit(ILiveDataProvider dataProducer, double value_m, string name, string category, DateTime? timestamp = null);
        void AddDoubleWithZUnit(ILiveDataProvider dataProducer, double value_m, string name, string category, DateTime? timestamp = null);
        void AddDoubleWithKPUnit(ILiveDataProvider dataProducer, double value_kp, string name, string category, DateTime? timestamp = null);
        void AddDataWithSpeedUnit(ILiveDataProvider dataProducer, double value_mps, string name, string category, DateTime? timestamp = null);
        void AddDataWithLatFormat(ILiveDataProvider dataProducer, double latlon_deg, string name, string category, DateTime? timestamp = null);
        void AddDataWithLonFormat(ILiveDataProvider dataProducer, double latlon_deg, string name, string category, DateTime? timestamp = null);
        void AddDataWithDegreeUnit(ILiveDataProvider dataProducer, double value_deg, string name, string category, DateTime? timestamp = null);
        void AddPosition(ILiveDataProvider dataProducer, EVector3D p_m, string name, string category, DateTime? timestamp = null);
        /// <summary>
        /// In the int, double and EMatrix overloads the unit comes before the timestamp. A caller
        /// who passes a timestamp without a unit must name it, as in timestamp: t. The string
        /// overload has no unit parameter.
        /// </summary>
        void AddData(ILiveDataProvider dataProducer, int value, string name, string category, string unit = null, DateTime? timestamp = null);
        void AddData(ILiveDataProvider dataProducer, string value, string name, string category, DateTime? timestamp = null);
        void AddData(ILiveDataProvider dataProducer, double value, string name, string category, string unit = null, DateTime? timestamp = null);
        void AddData(ILiveDataProvider dataProducer, EMatrix value, string name, string category, string unit = null, DateTime? timestamp = null);

        /// <summary>
        /// The Clear overloads narrow by their parameters: one named series, one category of a
        /// producer, a whole producer, or the overload with no parameters at all.
        /// </summary>
        void Clear(ILiveDataProvider dataProducer, string name);
        void ClearCategory(ILiveDataProvider dataProducer, string category);
        void Clear(ILiveDataProvider dataProducer);
        void Clear();

        /// <summary>
        /// Returns records typed as object. GetHistory&lt;T&gt; returns typed records instead and
        /// takes an optional startTime that defaults to null.
        /// </summary>
        List<Record<object>> GetHistoryData(ILiveDataProvider dataProducer, string name);
        List<Record<T>> GetHistory<T>(ILiveDataProvider dataProducer, string name, DateTime? startTime = null);
        /// <summary>
        /// This overload takes a relative secondsback as a double. The two overloads below take an
        /// absolute timestamp plus an int window, which is named timeWindow_sec in one and
        /// timeWindow in the other.
        /// </summary>
        T GetInterpolatedValue<T>(ILiveDataProvider dataProducer, string name, double secondsback);

        List<string> getReport();

        // Supporting methods

        T GetInterpolatedValue<T>(TSKey timeSeriesKey, DateTime timestamp, int timeWindow);
        T GetInterpolatedValue<T>(ILiveDataProvider dataProducer, string name, DateTime timestamp, int timeWindow_sec);

        int numTimeSeries();
        int numProducers();

        int numRecordsInTimeSeries(ILiveDataProvider dataProducer, string name);

        Type GetTypeOfData(ILiveDataProvider dataProducer, string name);

        Record<T> Last<T>(ILiveDataProvider dataProducer, string name);

        bool isOnline(ILiveDataProvider dataProducer, string name);
        bool HasData(ILiveDataProvider dataProducer, string name);
        string getUnit(ILiveDataProvider p, string name);

        void SetHistoryTime<T>(ILiveDataProvider dataProducer, string name, int secondsToLive);

        List<ILiveDataProvider> GetDataProducers();

        List<string> GetDataNames(ILiveDataProvider dataProducer);

        /// <summary>
        /// This overload adds maxDataRate as a TimeSpan, and the shorter overload further down
        /// omits it. StopListening takes the same T, producer, name and callback, so a caller keeps
        /// the delegate it subscribed in order to pass it again.
        /// </summary>
        void StartListening<T>(TimeSpan maxDataRate, ILiveDataProvider dataProducer, string name, Action<T, DateTime> methodToCall);

        List<TimeSeriesKey> GetDataType<T>(ILiveDataProvider dataProvider);
        TimeSeriesKey SelectNumericDataType(string defaultFilter = null);
        List<TimeSeriesKey> SelectNumericDataTypes(List<TimeSeriesKey> selectedItems = null, string defaultFilter = null);
        List<TimeSeriesKey> SelectLiveDataTypes();

        List<TimeSeriesKey> SelectLiveDataTypes<T>();

        List<TimeSeriesKey> SelectLiveDataTypes(List<Type> vWhitelistTypes, List<TimeSeriesKey> selectedItems = null, string caption = null);

        TimeSeriesKey SelectLiveDataType();
        TimeSeriesKey SelectLiveDataType(List<Type> vWhitelistTypes, string caption = null);
        TimeSeriesKey SelectLiveDataType<T>();

        TimeSeriesKey GetLiveDataType<T>(ILiveDataProvider provider, string dataName);
        TimeSeriesKey getTimeSeriesKey(ILiveDataProvider Provider, string Dataname);
        string getCategory(ILiveDataProvider Provider, string Dataname);

        void InitDouble(ILiveDataProvider p, string name, string category, string unit);
        void StartListening<T>(ILiveDataProvider dataProducer, string name, Action<T, DateTime> methodToCall);

        void StopListening<T>(ILiveDataProvider dataProducer, string name, Action<T, DateTime> methodToCall);


        TimeSeriesKey GetLiveDataType<T>(string liveDataTypeStr, string liveDataLabel, string dataName);

        List<TimeSeriesKey> GetLiveDataTypes();

        /// <summary>
        /// The filter here returns an int, while the filter of getTypes returns a bool. Both
        /// filters receive a provider and two strings.
        /// </summary>
        List<TimeSeriesKey> getTypesFromUser(Func<ILiveDataProvider, string, string, int> filter, bool multiselect, string caption, string defaultFilter = "");

        List<TimeSeriesKey> getTypes(Func<ILiveDataProvider, string, string, bool> filter);

        /// <summary>
        /// Takes TSKey values rather than the TimeSeriesKey values returned by the selection
        /// methods.
        /// </summary>
        DateTime getCommonTimeOfLatestValidRecord(List<TSKey> v);

        void cleanup();
    }
}
