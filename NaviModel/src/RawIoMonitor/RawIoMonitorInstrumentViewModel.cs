/*
 * A view model for one monitored instrument. It holds the latest model snapshot and tracks
 * liveness by comparing the last update time with the clock on each timer tick. It turns
 * frequency, liveness and the model's status text into the State and Status shown in the list. It
 * reaches the subscriber pool through a weak reference and names every subscription "{id}_{freq}",
 * so a change of Freq must disconnect under the old value before resubscribing under the new one.
 * Opening the raw data view subscribes to raw data, and closing that form releases it.
 */
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.WPF.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace NaviModel.RawIoMonitor
{
    public class RawIoMonitorInstrumentViewModel : ENMSelectable, IHeaderActions, IOwnerWithDifferentLabels, IBehaviorAction,
        INotifyPropertyChanged, IItemStatus
    {
        private int _id;
        private RawIoMonitorInstrumentModel _model;
        private RawDataViewModel _rawDataModel;
        /// <summary>
        /// Weak so this view model does not keep the pool alive; once the pool is collected,
        /// SubscriberPool yields null and every `?.` call on it does nothing.
        /// </summary>
        private readonly WeakReference<IRawIoMonitorSubscriberPool> subRef;
        private DateTime _lastSeen;
        private bool _isActive;

        public bool IsActive
        {
            get => _isActive;
            private set
            {
                if (value == _isActive) return;
                _isActive = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(Status));
            }
        }

        public DateTime LastSeen
        {
            get => _lastSeen;
            set
            {
                if (value.Equals(_lastSeen)) return;
                _lastSeen = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Marks the instrument inactive when more than 3 seconds pass without an update. For
        /// example, a last update 4 s ago sets IsActive false, and State becomes Error unless Freq
        /// is 0. IsActive raises notifications only when the value actually flips.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if ((DateTime.Now - _lastSeen).TotalSeconds > 3)
            {
                IsActive = false;
            }
            else
            {
                IsActive = true;
            }
            return base.OnTimer(ticks);
        }

        private int _freq = 1;

        public bool IsActionVisible { get; set; } = true;

        /// <summary>
        /// Subscribes at once under the default frequency, so a model with Id 5 starts with key
        /// "5_1".
        /// </summary>
        public RawIoMonitorInstrumentViewModel(RawIoMonitorInstrumentModel model, IRawIoMonitorSubscriberPool subscriberPool)
        {
            Model = model;
            _id = model.Id;
            subRef = new WeakReference<IRawIoMonitorSubscriberPool>(subscriberPool);
            Subscribe();
        }

        /// <summary>
        /// This constructor does not subscribe and leaves Model null until it is assigned.
        /// </summary>
        public RawIoMonitorInstrumentViewModel(
            int id,
            IRawIoMonitorSubscriberPool subscriberPool
            )
        {
            _id = id;
            subRef = new WeakReference<IRawIoMonitorSubscriberPool>(subscriberPool);
        }

        IRawIoMonitorSubscriberPool SubscriberPool
        {
            get
            {
                if (!subRef.TryGetTarget(out var target))
                    return null;
                return target;
            }
        }

        public RawIoMonitorInstrumentModel Model
        {
            get => _model;
            set
            {
                if (Equals(value, _model)) return;
                // On first assignment _model is null, so any non-null name triggers Refresh;
                // later, only a renamed instrument does.
                if (value.Name != _model?.Name) Refresh(this);
                // Writes the field rather than LastSeen, so no LastSeen notification fires here;
                // the next OnTimer picks up the fresh time.
                _lastSeen = DateTime.Now;
                _model = value;
                OnPropertyChanged();
            }
        }

        public RawDataViewModel RawDataModel
        {
            get => _rawDataModel;
            set
            {
                if (Equals(value, _rawDataModel)) return;
                _rawDataModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the other setters, this raises the notification even when the value is unchanged.
        /// </summary>
        public bool Visible
        {
            get => m_bVisible;
            set
            {
                m_bVisible = value;
                OnPropertyChanged(nameof(Visible));
            }
        }

        public int Id
        {
            get => _id;
            set
            {
                if (value == _id) return;
                _id = value;
                OnPropertyChanged();
            }
        }
        public int Freq
        {
            get => _freq;
            set
            {
                if (value == _freq) return;
                _freq = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// A new ActionItem is built on every read, so it reflects the current IsActionVisible.
        /// </summary>
        public ActionItem BehaviorAction => new ActionItem("RawData_32", DataModel.programFeatures.General,
            OnBehaviorActionClicked, "RawData_32")
            .SetVisible(IsActionVisible)
            .SetEnabled(canActivateBehavior());

        public ActionItem BehaviorSettingsAction => new ActionItem("Settings", DataModel.programFeatures.General, OnSettingsClicked, "Armada_settings_icon")
            .SetEnabled(true)
            .SetVisible(IsActionVisible);

        public bool ShowLabelWithImage()
        {
            return false;
        }

        public void GetHeaderActions(ActionCollection ac)
        {
        }

        public void GetFootActions(ActionCollection actionCollection)
        {
        }

        /// <summary>
        /// The checks run in order. Freq 0 means switched off and reports Ok before liveness is
        /// looked at. An inactive instrument is Error. Otherwise the status text is matched
        /// case-insensitively. A null Model makes the switch value null and falls to Disabled, as
        /// does any unknown text.
        /// </summary>
        public ItemStateType State
        {
            get
            {
                if (Freq == 0) return ItemStateType.Ok;
                if (!_isActive) return ItemStateType.Error;
                switch (Model?.Status.ToLower())
                {
                    case "disabled":
                        return ItemStateType.Disabled;
                    case "ok":
                        return ItemStateType.Ok;
                    case "warning":
                        return ItemStateType.Warning;
                    case "error":
                        return ItemStateType.Error;
                    case "on":
                        return ItemStateType.Ok;
                    case "off":
                        return ItemStateType.Disabled;
                    case "accented":
                        return ItemStateType.Ok;
                    default:
                        return ItemStateType.Disabled;
                };
            }
        }

        /// <summary>
        /// This follows the same order as State, but Freq 0 gives Off and "ok" maps to On rather
        /// than Ok.
        /// </summary>
        public ItemStatusType Status
        {
            get
            {
                if (Freq == 0) return ItemStatusType.Off;
                if (!_isActive) return ItemStatusType.Error;
                switch (Model?.Status.ToLower())
                {
                    case "ok":
                        return ItemStatusType.On;
                    case "on":
                        return ItemStatusType.On;
                    case "off":
                        return ItemStatusType.Off;
                    case "accented":
                        return ItemStatusType.Accented;
                    case "warning":
                        return ItemStatusType.Warning;
                    case "disabled":
                        return ItemStatusType.Disabled;
                    case "error":
                        return ItemStatusType.Error;
                    default:
                        return ItemStatusType.Disabled;
                };
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string GetLabel2()
        {
            return Model?.Type ?? "";
        }

        public List<string> GetLabelsList()
        {
            if (Model == null)
            {
                return new List<string>() { "" };
            }
            // Rate and latency are rounded to whole numbers and waiting keeps two decimals. For
            // example, 10.4, 2.6 and 0.125 become "10 Hz", "3 ms" and "0.13 ms".
            var list = new List<string>() { $"{Model.Rate:F0} Hz", $"{Model.Latency:F0} ms", $"{Model.Waiting:F2} ms" };
            return list;
        }

        public static new string s_GetTypeName()
        {
            return "RawIoMonitorInstrumentViewModel";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override string GetLabel()
        {
            return Model?.Name;
        }

        private bool canActivateBehavior()
        {
            return true;
        }
        private void OnBehaviorActionClicked()
        {
            OpenInstrumentView();
        }

        private void OpenInstrumentView()
        {
            // A list position of 0 is replaced by 1 before it reaches the raw data view.
            var rateIdx = RateOptions.FreqValues.IndexOf(Freq);
            if(rateIdx == 0) rateIdx = 1;
            RawDataModel = new RawDataViewModel(SubscriberPool)
            {
                Model = new RawIoMonitorInstrumentRawDataModel(),
                RateIndex = rateIdx
            };
            // The closing handler is attached and the raw subscription made before the form is
            // shown, so every shown form has its subscription released when it closes.
            var form = new RawDataViewForm(RawDataModel);
            form.Closing += RawDataOnClosing;
            SubscribeRawData();
            form.Show(GlobalSingleton.MF);
        }

        private void RawDataOnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnSubscribeRawData();
        }

        protected virtual void OnSettingsClicked()
        {
            // OpenSettingsForm returns true when the dialog was not confirmed, so a true result
            // means nothing is changed.
            if (OpenSettingsForm(out var settings)) return;

            ChangeSettings(settings);
        }
        private void ChangeSettings(RawIoInstrumentSettings s)
        {
            // This must run before Freq is assigned, because the disconnect key is built from the
            // current _freq. It drops both the instrument and the raw data subscription.
            Unsubscribe();
            Freq = RateOptions.FreqValues[s.freq];
            // A frequency of 0 leaves the instrument with no instrument subscription, which State
            // and Status report as Ok/Off.
            if (_freq != 0)
            {
                Subscribe();
            }
        }

        private bool OpenSettingsForm(out RawIoInstrumentSettings s)
        {
            // The dialog works on a position in RateOptions.FreqValues, so the current frequency
            // is converted to its index and back in ChangeSettings.
            s = new RawIoInstrumentSettings
            {
                freq = RateOptions.FreqValues.IndexOf(_freq),
            };

            var dlg = new SelroNor.AutoForm(s, Label + " Settings", 300, false, null, null, 600);

            if (!dlg.ShowDialog(GlobalSingleton.MF)) return true;

            return false;
        }

        /// <summary>
        /// freq holds a list position chosen by radio button, not a frequency value.
        /// </summary>
        public class RawIoInstrumentSettings : SelroNor.AutoForm.Host
        {
            public int freq;
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Radio("Rate", ref freq, RateOptions.Freqs);
            }
        }

        private void Unsubscribe()
        {
            SubscriberPool?.OnDisconnect(_id, _freq);
        }
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the value is equal under the type's default
            // comparer.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // Re-creates the instrument subscription under the current id and frequency after
                // a project load.
                Subscribe();
            }
        }

        private void Subscribe()
        {
            SubscriberPool?.OnSubscribeInstruments($"{_id}_{_freq}");
        }

        private void SubscribeRawData()
        {
            SubscriberPool?.OnSubScribeRawData($"{_id}_{_freq}");
        }

        private void UnSubscribeRawData()
        {
            SubscriberPool?.DisconnectRaw(_id, _freq);
        }

        /// <summary>
        /// Removing the item drops its instrument and raw data subscriptions for the current key.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            Unsubscribe();
        }
    }
}
