/*
 * Identifies a time series by its provider and data name, holding the provider through a weak
 * reference so the key does not keep it alive. Equality and hashing ignore unit and data type.
 */
using System;

namespace Alvetro.Utils.LiveData
{
    public class TimeSeriesKey
    {
        /// <summary>
        /// Starts with a null target, so a key built with the parameterless constructor has no
        /// provider.
        /// </summary>
        public WeakReference DataProviderReference = new WeakReference(null);
        public TimeSeriesKey() {}
        public TimeSeriesKey(ILiveDataProvider dataProvider, string dataName) : this(dataProvider, dataName, null, null) {}
        public TimeSeriesKey(ILiveDataProvider dataProvider, string dataName, string unit, Type dataType)
        {
            DataProviderReference.Target = dataProvider;
            _dataName = dataName;
            _unit = unit;
            _dataType = dataType;
        }
        /// <summary>
        /// Becomes null once the provider is collected, which changes this key's equality and hash
        /// code.
        /// </summary>
        public ILiveDataProvider DataProvider => DataProviderReference.Target as ILiveDataProvider;
        private readonly string _dataName;
        private readonly string _unit;
        private readonly Type _dataType;

        public string DataName => _dataName;
        public string Unit => _unit;
        public Type DataType => _dataType;
        protected bool Equals(TimeSeriesKey other)
        {
            return Equals(DataProvider, other.DataProvider) && string.Equals(DataName, other.DataName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so a subclass instance never equals a base key.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TimeSeriesKey) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR spreads the provider hash; unchecked lets the
                // product wrap.
                return ((DataProvider != null ? DataProvider.GetHashCode() : 0) * 397) ^ (DataName != null ? DataName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return $"{DataProvider?.GetLabel() ?? "N/A"}: {DataName}";
        }
    }
}
