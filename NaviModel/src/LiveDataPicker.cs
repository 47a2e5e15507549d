/*
 * Lets a node property hold a chosen live data series. The choice goes through two stages: a
 * pending key is set by construction or by ShowDialog, and OKClicked commits it to LiveDataType
 * and raises OnDataItemChanged with the old and new keys. The generic form limits the initial
 * selection to series of type T.
 */
namespace NaviModel
{
    using System.Windows.Forms;
    using Alvetro.Common.MGeometry;
    using SelroNor;
    using Alvetro.Utils;
    using Alvetro.Utils.LiveData;

    public class LiveDataPicker : FormContainer
    {
        public LiveDataItemChanged OnDataItemChanged;

        /// <summary>
        /// Pending selection, kept apart from the committed LiveDataType until OKClicked.
        /// </summary>
        internal TimeSeriesKey _LiveDataType;

        public TimeSeriesKey LiveDataType { get; set; }
        /// <summary>
        /// Both shortcuts read through LiveDataType and so need a committed, non-null key.
        /// </summary>
        public ILiveDataProvider DataProvider => this.LiveDataType.DataProvider;
        public string DataName => this.LiveDataType.DataName;

        public LiveDataPicker()
        {
            // Asks the global handler for a series at construction. Only the pending key is set,
            // so LiveDataType stays null until OKClicked.
            this._LiveDataType = GlobalSingleton.LiveDataHandler.SelectLiveDataType();
        }

        public LiveDataPicker(TimeSeriesKey liveDataType)
        {
            this.LiveDataType = liveDataType;
            this._LiveDataType = liveDataType;
        }

        /// <summary>
        /// Keeps the previous value before committing so listeners get both keys. A subscriber such
        /// as LiveDataProviderNode.AddPicker uses them to unsubscribe the old series and subscribe
        /// the new one.
        /// </summary>
        public override void OKClicked()
        {
            var oldValue = this.LiveDataType;
            this.LiveDataType = this._LiveDataType;

            if (this.OnDataItemChanged != null)
            {
                this.OnDataItemChanged(oldValue, this._LiveDataType);
            }

            base.OKClicked();
        }

        /// <summary>
        /// No form is shown. The selector is limited to EVector3D series, and a cancelled selection
        /// returns None and keeps the earlier pending key.
        /// </summary>
        public override DialogResult ShowDialog()
        {
            var selected = GlobalSingleton.LiveDataHandler.SelectLiveDataType<EVector3D>();
            if (selected != null)
            {
                this._LiveDataType = selected;
                return DialogResult.OK;
            }

            return DialogResult.None;
        }

        public override string ToString()
        {
            if (this.LiveDataType != null)
            {
                return $"{this.LiveDataType.DataProvider?.GetLabel()}: {this.LiveDataType.DataName}";
            }

            return "None";
        }

        public delegate void LiveDataItemChanged(TimeSeriesKey oldLiveData, TimeSeriesKey newLiveData);

    }

    public class LiveDataPicker<T> : LiveDataPicker
    {
        /// <summary>
        /// Passes null to the base so nothing is committed, then sets the pending key from a
        /// selection limited to series of type T.
        /// </summary>
        public LiveDataPicker() : base(null)
        {
            this._LiveDataType = GlobalSingleton.LiveDataHandler.SelectLiveDataType<T>();
        }

        public LiveDataPicker(TimeSeriesKey liveDataType) : base(liveDataType)
        {
        }
    }
}
