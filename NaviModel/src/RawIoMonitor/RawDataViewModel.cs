/*
 * Keeps one instrument's raw I/O feed for binding, exposing the current model's fields and raising
 * PropertyChanged whenever the model is replaced. Changing RateIndex unsubscribes the old rate
 * from the subscriber pool and subscribes the new one. Each incoming record passes through
 * ProcessRawData, which adds the earlier text to the new record and makes it the current model.
 * The pool is held weakly, so every pool call is skipped once it has been collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NaviModel.RawIoMonitor
{
    public class RawDataViewModel:INotifyPropertyChanged
    {
        private RawIoMonitorInstrumentRawDataModel _model;
        private string _stringFilter = "";
        private int _rateIndex = 1;
        private bool _useStringFilter = false;

        /// <summary>
        /// Weak, so this view model does not keep the pool alive; SubscriberPool yields null after
        /// collection.
        /// </summary>
        private WeakReference<IRawIoMonitorSubscriberPool> subRef;
        private IRawIoMonitorSubscriberPool SubscriberPool
        {
            get
            {
                if(!subRef.TryGetTarget(out var tar))
                {
                    return null;
                }
                return tar;
            }
        }

        public RawDataViewModel(IRawIoMonitorSubscriberPool subscriberPool)
        {
            subRef = new WeakReference<IRawIoMonitorSubscriberPool>(subscriberPool);
            
            RateIndex = 1;
        }
        public int Id { get => Model.Id; }
        public string Name { get => Model.Name; }
        public string Type { get => Model.Type; }
        public double BytesPerSecond { get => Model.BytesPerSecond; }
        public string RawData { get => Model.RawData; }
        public string ExpectedFormat { get => Model.ExpectedFormat; }

        public List<string> Rate { get => RateOptions.Freqs; }
        /// <summary>
        /// Index into RateOptions.FreqValues; zero means no subscription.
        /// </summary>
        public int RateIndex
        {
            get
            {
                return _rateIndex;
            }
            set
            {
                if(value == _rateIndex)
                {
                    return;
                }
                // Unsubscribes using the old index before it is overwritten; without a model
                // nothing was subscribed.
                if(Model != null) SubscriberPool?.DisconnectRaw(Id, _rateIndex);
                _rateIndex = value;
                OnPropertyChanged();
                if(_rateIndex == 0)
                {
                    return;
                }
                // Id is read through Model, so the null check must come first.
                if(Model == null || Id == 0)
                {
                    return;
                }
                // The subscription key is the Id and the chosen rate value joined by an
                // underscore, e.g. Id 7 at index 2 gives "7_" plus FreqValues[2].
                SubscriberPool?.OnSubScribeRawData($"{Id}_{RateOptions.FreqValues[_rateIndex]}");
            }
        }
        public string StringFilter
        {
            get
            {
                return _stringFilter;
            }
            set
            {
                if(value == _stringFilter)
                {
                    return;
                }
                _stringFilter = value;
                OnPropertyChanged();
            }
        }
        public bool UseStringFilter {
            get
            {
                return _useStringFilter;
            }
            set
            {
                _useStringFilter=value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Setting the model re-raises change events for every property that reads through it, so
        /// bindings refresh.
        /// </summary>
        public RawIoMonitorInstrumentRawDataModel Model {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(BytesPerSecond));
                OnPropertyChanged(nameof(RawData));
                OnPropertyChanged(nameof(ExpectedFormat));
                OnPropertyChanged(nameof(UseStringFilter));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is equal under the default comparer.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }


        /// <summary>
        /// Newest text goes first: with existing "A" and incoming "B" the result is "B\nA"; with no
        /// model yet, the null joins as empty, giving "B\n".
        /// </summary>
        public void ProcessRawData(RawIoMonitorInstrumentRawDataModel r)
        {
            if (UseStringFilter)
            {
                var filter = StringFilter;
                // The match ignores case; an empty filter lets everything through.
                if (string.IsNullOrEmpty(filter) || r.RawData.ToLower().Contains(filter.ToLower()))
                {
                    r.RawData = r.RawData + "\n" + Model?.RawData;
                }
                else
                {
                    // A rejected record still becomes the model but carries only the earlier text,
                    // so the display is unchanged.
                    r.RawData = Model?.RawData;
                }
            }
            else
            {
                r.RawData = r.RawData + "\n" + Model?.RawData;
            }
            Model = r;
        }
    }
}
