/*
 * Shows selected live data series in a docked window, with a title, value and optional graph or
 * histogram for each series. The window node owns a lazily created form and a set of LiveDataSerie
 * children, each tied to one form item and fed by a listener registered with the global live data
 * handler. Series are added through a selection dialog or from a list of keys, and 3D vectors are
 * split into three per-axis series. On load, children only carry a description of their data
 * source and are rebuilt on the timer once a matching provider shows up. Each tick also syncs item
 * validity, the window title and clearing tied to a referenced vessel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Newtonsoft.Json;

namespace NaviModel
{
    public class DataViewWindowNode : ENMSelectable
    {
        /// <summary>
        /// Makes this node the current selection when the user clicks on its form.
        /// </summary>
        public void onFormClick()
        {
            Select(this);
        }

        public override string GetLabel()
        {
            return $"DataView ({EModel.Name})";
        }

        /// <summary>
        /// When this points to a vessel, OnTimer clears all series data on every tick in which that
        /// vessel has neither a runline nor a waypoint.
        /// </summary>
        public NMReference<Vessel> ClearIfNoRunlineReference = new NMReference<Vessel>();

        public DataViewWindowNode()
        {
            Init(null);
        }

        public DataViewWindowNode(string windowName)
        {
            Init(windowName);
        }

        /// <summary>
        /// A null name falls back to "DataView". The name must be set before the form is first
        /// touched, because the form property builds the form with EModel.Name as its title.
        /// </summary>
        private void Init(string windowName)
        {
            if(windowName == null)
            {
                EModel.Name = "DataView";
            }
            else
            {
                EModel.Name = windowName;
            }

            form.SetDividers(33.0, 66.0);
        }

        /// <summary>
        /// Uses much smaller divider values than Init. With hideGraphs the painter also skips
        /// drawing graphs, leaving a compact title and value list.
        /// </summary>
        public DataViewWindowNode(bool hideGraphs)
        {
            EModel.Name = "DataView";

            form.SetDividers(10.0, 10.0);
            if (hideGraphs)
            {
                form.GetDataViewCtrl().painter.DrawGraph = false;
            }
        }

        public void ShowGraph(bool show = true)
        {
            form.GetDataViewCtrl().painter.DrawGraph = show;
        }

        /// <summary>
        /// Opens the live data selection dialog on a fresh window. The window is returned only if
        /// at least one item ended up on the form, so a cancelled or empty selection gives null.
        /// </summary>
        public static DataViewWindowNode GetLiveGraphWindowNode()
        {
            var dvWin = new DataViewWindowNode();
            dvWin.onAddLiveData();
            if (dvWin.form.painter.items.Any())
            {
                return dvWin;
            }

            return null;
        }

        /// <summary>
        /// Divider positions are read from the painter first, so saving writes the current values.
        /// On load they hold the stored values, or the defaults when missing, and are applied to
        /// the form only after reading.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            var titleSplit = form.painter.TitleDividerPositionPct;
            var graphSplit = form.painter.GraphDividerPositionPct;
            ser.SerializeDouble(ref titleSplit, "TitleDividerPositionPct", 0.33);
            ser.SerializeDouble(ref graphSplit, "GraphDividerPositionPct", 0.66);

            ReferenceExtensions.SerializeReference(ser, ClearIfNoRunlineReference, "ClearIfNoRunlineCrap");

            if (ser.IsLoading())
            {
                form.SetDividers(titleSplit, graphSplit);
            }

            // The draw flags are serialized by reference straight into the painter, so loading
            // changes what the form draws without any further call.
            var p = form.GetDataViewCtrl().painter;
            ser.SerializeBool(ref p.DrawTitle, "DrawTitle", true);
            ser.SerializeBool(ref p.DrawValue, "DrawValue", true);
            ser.SerializeBool(ref p.DrawGraph, "DrawGraph", true);
        }

        public static DataViewWindowNode GetLiveGraphWindowNode(List<TimeSeriesKey> data)
        {
            var dvWin = new DataViewWindowNode();
            dvWin.AddLiveData(data);
            if (dvWin.form.painter.items.Any())
            {
                return dvWin;
            }

            return null;
        }

        /// <summary>
        /// With useLabels, the window takes the label of the first key's provider as its name. The
        /// count check stops an empty list from indexing element 0.
        /// </summary>
        public static DataViewWindowNode GetLiveGraphWindowNode(List<TimeSeriesKey> data, bool hideGraphs = false, bool useLabels = false)
        {
            var dvWin = new DataViewWindowNode(hideGraphs);
            if (useLabels && data.Count > 0)
            {
                dvWin.EModel.Name = data[0].DataProvider.GetLabel();
            }

            dvWin.AddLiveData(data, useLabels);
            if (dvWin.form.painter.items.Any())
            {
                return dvWin;
            }

            return null;
        }

        private DataViewForm _form;

        /// <summary>
        /// Creates the form on first use and again whenever the previous one has been disposed, so
        /// callers always get a live form titled with the current window name.
        /// </summary>
        private DataViewForm form 
        {
            get
            {
                if (_form == null || _form.IsDisposed)
                {
                    _form = new DataViewForm(this, EModel.Name);
                }

                return _form;
            }
        }

        /// <summary>
        /// Runs once per tick in this order: sync the form title when the name changed, rebuild any
        /// loaded placeholder series, apply the vessel-based clear, then update item validity.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (DirtyCheck.begin(this, "NameCheck").add(EModel.Name).isDirty())
            {
                form.Text = EModel.Name;
            }

            CheckForChildrenToRecreate();

            var vl = ClearIfNoRunlineReference.Target;
            if(vl != null)
            {
                if(vl.Runline == null && vl.Waypoint == null)
                {
                    Clear();
                }
            }

            // Walks the series and marks each item valid or invalid from its provider's
            // IsValidData. The dirty flag is raised only when a flag actually flips, so the window
            // repaints on a change and not on every tick.
            var children = m_Children.OfType<LiveDataSerie>().ToList();
            if (children.Any())
            {
                bool dirty = false;
                for (int i = children.Count - 1; i >= 0; --i)
                {
                    var child = children[i];

                    if (child != null && child.Item != null && child.LiveData?.DataProvider != null)
                    {
                        if (!child.LiveData.DataProvider.IsValidData())
                        {
                            if (child.Item.isValid)
                            {
                                dirty = true;
                            }
                            child.Item.isValid = false;
                        }
                        else
                        {
                            if (!child.Item.isValid)
                            {
                                dirty = true;
                            }
                            child.Item.isValid = true;
                        }
                    }
                }

                if (dirty)
                {
                    Refresh();
                }

            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Children with a RecreateObject came from deserialization and are not yet connected to
        /// data. The expensive search runs only when the handler's time series count has changed
        /// since the last check, as tracked by DirtyCheck.
        /// </summary>
        private void CheckForChildrenToRecreate(bool useLabels = false)
        {
            List<LiveDataSerie> children = m_Children.OfType<LiveDataSerie>().Where(x => x.RecreateObject != null).ToList();
            if (children.Any() && DirtyCheck.begin(this, "LiveDataChecker").add(GlobalSingleton.LiveDataHandler.numTimeSeries()).isDirty())
            {
                var dataProducers = GlobalSingleton.LiveDataHandler.GetDataProducers();
                for (int i = children.Count - 1; i >= 0; --i)
                {
                    var recreateChild = children[i];
                    // A provider matches only when both its type name and its label equal the
                    // stored ones. Without a match the child stays a placeholder and is tried
                    // again on the next change in the count.
                    var provider = dataProducers.FirstOrDefault(x => x.GetTypeName() == recreateChild.RecreateObject.typename && x.GetLabel() == recreateChild.RecreateObject.label);
                    if (provider != null)
                    {
                        TimeSeriesKey liveDataType = null;

                        // Only double, string and EVector3D series are resolved here. For any
                        // other stored type liveDataType stays null and the child is left as it
                        // is.
                        if (recreateChild.RecreateObject.DataType == typeof(double))
                        {
                            liveDataType = GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(
                                recreateChild.RecreateObject.typename, 
                                recreateChild.RecreateObject.label, 
                                recreateChild.RecreateObject.DataName);
                        }

                        if (recreateChild.RecreateObject.DataType == typeof(string))
                        {
                            liveDataType = GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(
                                recreateChild.RecreateObject.typename, 
                                recreateChild.RecreateObject.label, 
                                recreateChild.RecreateObject.DataName);
                        }

                        if (recreateChild.RecreateObject.DataType == typeof(EVector3D))
                        {
                            liveDataType = GlobalSingleton.LiveDataHandler.GetLiveDataType<EVector3D>(
                                recreateChild.RecreateObject.typename, 
                                recreateChild.RecreateObject.label, 
                                recreateChild.RecreateObject.DataName);
                        }

                        if (liveDataType != null)
                        {
                            var idx = m_Children.IndexOf(recreateChild);

                            // The placeholder is taken out before the new series is built from it.
                            // The new series has no RecreateObject, so it drops out of later
                            // rebuild passes.
                            m_Children.Remove(recreateChild);
                            AddLiveDataSerie(liveDataType, recreateChild.SeriesColor, useLabels, recreateChild, idx);
                        }
                    }
                }

                form.GetDataViewCtrl().UpdateSize();
            }
        }

        public override EDockForm getForm()
        {
            return form;
        }

        public void Invalidate()
        {
            Refresh();
        }

        public override void Refresh()
        {
            form.Refresh();

            base.Refresh();
        }

        public int TimeWindowInterval
        {
            get => form.TimeWindowInterval;
            set => form.TimeWindowInterval = value;
        }

        /// <summary>
        /// Reading gives the integer part of the average bin count over series that have an item.
        /// For example, bins of 10 and 15 average to 12.5 and give 12. With no items it gives 0.
        /// Setting writes the same value to every item.
        /// </summary>
        public int HistogramBinCount
        {
            get
            {
                var children = m_Children.OfType<LiveDataSerie>().ToList();
                if (children.Any(x => x != null && x.Item != null))
                {
                    return (int)children.Where(x => x != null && x.Item != null).Select(x => x.Item.NumOfBins).Average();
                }

                return 0;
            }

            set
            {
                foreach (var child in m_Children.OfType<LiveDataSerie>())
                {
                    if (child.Item != null) child.Item.NumOfBins = value;
                }
            }
        }

        /// <summary>
        /// Empties the data held by each series item. The series themselves, their listeners and
        /// their form items stay in place.
        /// </summary>
        public void Clear()
        {
            foreach (var child in m_Children.OfType<LiveDataSerie>())
            {
                if (child.Item != null)
                {
                    child.Item.Clear();
                }
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("General");
            // The second argument is the name of the property that the grid binds to
            // (TimeWindowInterval, HistogramBinCount), so renaming those properties requires
            // changing these strings as well.
            dgc.addInt("Graphs Timespan", "TimeWindowInterval", "Sec.", 1, "Timespan of the graphs/histograms");

            dgc.addCategory("Histogram");
            dgc.addInt("Histogram Bin Count", "HistogramBinCount", string.Empty, 1, "Number of bins in the histogram");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Add/Remove Live Data");
        }

        /// <summary>
        /// The base handler uses up the indices of its own menu entries and returns what is left.
        /// An index of 0 at that point selects the entry added in GetContextMenuItems. The
        /// decremented value is returned so further handlers can keep counting.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                onAddLiveData();
            }

            return nIndex;
        }

        /// <summary>
        /// Takes the series' item off the form so it no longer draws once the child node is gone.
        /// </summary>
        public override void OnChildRemoved(ESelectable sel)
        {
            var itemToRemove = sel as LiveDataSerie;
            if (itemToRemove != null)
            {
                form.RemoveItem(itemToRemove.Item);
            }
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "DataViewForm";
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            base.getPropertyFlags(pf);
        }

        /// <summary>
        /// Passes the dialog the types it may offer and the series already shown. A null result
        /// means the dialog was cancelled and nothing changes. Otherwise the difference between the
        /// two lists decides what to add and what to remove, using TimeSeriesKey equality.
        /// </summary>
        public void onAddLiveData(bool useLabels = false)
        {
            //Series currently shown in this window
            List<TimeSeriesKey> series = getSelectables<LiveDataSerie>().
                Select(x => x.LiveData).ToList();

            //Series selected by the user
            var types = new List<Type>{typeof(byte), typeof(sbyte),
                typeof(ushort), typeof(uint), typeof(ulong),
                typeof(short), typeof(int), typeof(long),
                typeof(decimal),
                typeof(double), typeof(float),
                typeof(EVector3D), typeof(EVector2D),
                typeof(DateTime),
                typeof(string)};
            var selectedSeries = GlobalSingleton.LiveDataHandler.SelectLiveDataTypes(types, series);

            if (selectedSeries == null)
            {
                return;
            }

            //Series that are shown but no longer selected
            var missing = series.Except(selectedSeries).ToList();

            //Series that are new, and needed to be added
            var added = selectedSeries.Except(series).ToList();

            AddLiveData(added, useLabels);
            //Remove missing live data serie
            if (missing.Any())
            {
                var liveDataSeriesInSelof = getSelectables<LiveDataSerie>();
                // Each matching series is removed through its own parent's RemoveChild, and
                // OnChildRemoved then takes its item off the form.
                foreach (var series1 in liveDataSeriesInSelof.Where(x => missing.Contains(x.LiveData)))
                {
                    series1.m_Parent.RemoveChild(series1);
                }
            }
        }

        /// <summary>
        /// An empty list adds nothing and skips the refresh.
        /// </summary>
        public void AddLiveData(List<TimeSeriesKey> data, bool useLabels = false)
        {
            if (data.Any())
            {
                foreach (var d in data)
                {
                    AddLiveDataSerie(d, null, useLabels);
                }

                Refresh();
            }
        }

        /// <summary>
        /// Adds a form item with no graph that only shows the given text as its title and is not
        /// backed by any live data.
        /// </summary>
        public void AddStaticStringData(string str)
        {
            BaseItem item = form.AddAnyItem(DataViewItem.GraphType.none);
            item.itemTitle = str;
        }

        /// <summary>
        /// Builds one or more LiveDataSerie children for a key and wires each one to a new form
        /// item. A null key is logged on the main thread through MF_BeginInvoke, and nothing is
        /// added. When recreateFrom is given, the new series copies its display settings after it
        /// has been added.
        /// </summary>
        private void AddLiveDataSerie(TimeSeriesKey timeSeriesKey, Color? color = null, bool useLables = false,
            LiveDataSerie recreateFrom = null, int? index = null)
        {
            if (timeSeriesKey == null)
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    GlobalSingleton.LogError("Tried to AddLiveDataSerie with timeSeriesKey being null");
                });
                return;
            }

            var dataType = timeSeriesKey.DataType;

            // The default colour is picked by the number of items already on the form, before the
            // new item is added. For example, with two items present, getColor(2) is used.
            if (color == null) color = AlvetroWebColors.getColor(form.painter.ItemCount);

            // A 3D vector becomes separate Easting, Northing and Depth series, one per axis, all
            // sharing the same colour. When rebuilding, only the axis that the old series showed
            // is created, so one placeholder yields one series.
            if (dataType == typeof(EVector3D))
            {
                if (recreateFrom == null || recreateFrom.VectorAxis == LiveDataSerie.axis.x)
                {
                    var x = new LiveDataSerie(
                        (Color)color,
                        timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName, dataType,
                        $"{timeSeriesKey.DataProvider.GetLabel()}: Easting");
                    x.AddVectorItem(form.AddAnyItem(x.EModel.Name), timeSeriesKey, x.SeriesColor, LiveDataSerie.axis.x);

                    AddChild(x);
                    if (recreateFrom != null) x.CopyFrom(recreateFrom);
                }
                
                if (recreateFrom == null || recreateFrom.VectorAxis == LiveDataSerie.axis.y)
                {
                    var y = new LiveDataSerie(
                        (Color)color,
                        timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName,
                        dataType,
                        $"{timeSeriesKey.DataProvider.GetLabel()}: Northing");
                    y.AddVectorItem(form.AddAnyItem(y.EModel.Name), timeSeriesKey, y.SeriesColor, LiveDataSerie.axis.y);

                    AddChild(y);
                    if (recreateFrom != null) y.CopyFrom(recreateFrom);
                }

                if (recreateFrom == null || recreateFrom.VectorAxis == LiveDataSerie.axis.z)
                {
                    var z = new LiveDataSerie(
                        (Color)color,
                        timeSeriesKey.DataProvider,
                        timeSeriesKey.DataName,
                        dataType,
                        $"{timeSeriesKey.DataProvider.GetLabel()}: Depth");
                    z.AddVectorItem(form.AddAnyItem(z.EModel.Name), timeSeriesKey, z.SeriesColor, LiveDataSerie.axis.z);
                    
                    AddChild(z);
                    if (recreateFrom != null) z.CopyFrom(recreateFrom);
                }
            }
            else
            {
                // The series parameters are pushed to the crash log around the creation step. They
                // are popped after AddChild, once the series is set up.
                ECrashLog.sPushParameters()
                    .add((Color)color)
                    .add(timeSeriesKey.DataProvider)
                    .add(timeSeriesKey.DataName)
                    .add(dataType);
                var data = new LiveDataSerie((Color) color, timeSeriesKey.DataProvider, timeSeriesKey.DataName, dataType,null, useLables);

                // AddItem is generic, but the data type is only known as a runtime Type.
                // Reflection builds AddItem<dataType> so the listener is registered with the
                // correct value type.
                data.GetType().GetMethod("AddItem").MakeGenericMethod(dataType).Invoke(data, new object[]
                {
                    form.AddAnyItem(data.EModel.Name),
                    timeSeriesKey,
                    data.SeriesColor
                });

                AddChild(data);
                ECrashLog.sPopParameters();
                if (recreateFrom != null) data.CopyFrom(recreateFrom);
            }

            form.GetDataViewCtrl().UpdateSize();
        }

        /// <summary>
        /// Couples a selectable EVector3D time series with a callback. When started, it replays the
        /// handler's stored history into the callback and then keeps it subscribed to new samples.
        /// </summary>
        public class LiveVector3D : FormContainer
        {
            private ILiveDataProvider _DataProvider;
            private string _DataName;
            private TimeSeriesKey _timeSeriesKey;

            private readonly Action<EVector3D, DateTime> _addData;

            public LiveVector3D(TimeSeriesKey timeSeriesKey, Action<EVector3D, DateTime> addData)
            {
                _timeSeriesKey = timeSeriesKey;
                _addData = addData;
                InitData();
            }
            public EVector3D Vector { get; private set; }

            public override void OKClicked()
            {
                InitData();
                base.OKClicked();
            }

            /// <summary>
            /// Unsubscribes the callback from the current source before asking for a new one. It
            /// returns OK only when a series was chosen. Listening starts again only when OKClicked
            /// runs InitData.
            /// </summary>
            public override DialogResult ShowDialog()
            {
                if (_DataProvider != null)
                {
                    GlobalSingleton.LiveDataHandler.StopListening(_DataProvider, _DataName, _addData);
                }
                
                _timeSeriesKey = GlobalSingleton.LiveDataHandler.SelectLiveDataType<EVector3D>();
                return _timeSeriesKey != null ? DialogResult.OK : DialogResult.None;
            }

            /// <summary>
            /// With no key set, nothing is replayed or subscribed. History is fed to the callback
            /// before listening starts.
            /// </summary>
            private void InitData()
            {
                if (_timeSeriesKey != null)
                {
                    _DataProvider = _timeSeriesKey.DataProvider;
                    _DataName = _timeSeriesKey.DataName;

                    foreach (var history in GlobalSingleton.LiveDataHandler.GetHistory<EVector3D>(_DataProvider, _DataName))
                    {
                        _addData.Invoke(history.Data, history.TimeStamp);
                    }
                    GlobalSingleton.LiveDataHandler.StartListening(_DataProvider, _DataName, _addData);
                }
            }

            public override string ToString()
            {
                if (_DataProvider != null)
                {
                    return $"{_DataProvider.GetLabel()}: {_DataName}";
                }
                else
                {
                    return "None";
                }
            }
        }

        /// <summary>
        /// One displayed data series. LiveData names its source, Item is the form item it draws
        /// into, and RecreateObject holds the stored source description after a load until the
        /// parent rebuilds the series.
        /// </summary>
        public class LiveDataSerie : GraphSeries
        {
            public TimeSeriesKey LiveData;
            public LiveDataSerializeObject RecreateObject { get; private set; }
            public BaseItem Item;

            /// <summary>
            /// The colour lives on the line. Setting it also copies it to the item's title, value
            /// and graph colours, when an item exists, and refreshes both this node and its parent.
            /// </summary>
            public Color SeriesColor
            {
                get { return line.color; }
                set
                {
                    line.color = value;
                    if (Item != null)
                    {
                        Item.titlecolor = value;
                        Item.valuecolor = value;
                        Item.graphColor = value;
                    }

                    m_Parent?.Refresh();
                    Refresh();
                }
            }
            public int NumberOfDecimals = GlobalSingleton.numDecimals;
            public bool FixedZoom;
            public double FixedZoomMax;
            public double FixedZoomMin;
            public axis VectorAxis;

            public LiveDataSerie()
            { }

            #region Model

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "LiveDataSerie";
            }
            #endregion

            public LiveDataSerie(Color lineColor, ILiveDataProvider dataProvider, string dataName, Type dataType, string name = null, bool useLable = false) :
                this(dataProvider, dataName, dataType, name, useLable)
            {
                SeriesColor = lineColor;
            }
            /// <summary>
            /// With useLable the series is named after the data name alone. Otherwise an empty name
            /// becomes provider label plus data name. For example, provider "GPS" and data
            /// "Heading" give "GPS: Heading".
            /// </summary>
            public LiveDataSerie(ILiveDataProvider dataProvider, string dataName, Type dataType, string name = null, bool useLable = false)
            {
                if (useLable)
                {
                    name = dataName;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = dataProvider.GetLabel() + ": " + dataName;
                }
                LiveData = new TimeSeriesKey(dataProvider, dataName, name, dataType);

                line.Name = name;
                EModel.Name = name;
            }

            /// <summary>
            /// Carries over the user-editable settings, including the name, from a series being
            /// replaced. The data source and item stay those of the new series.
            /// </summary>
            public void CopyFrom(LiveDataSerie old)
            {
                EModel.Name = old.EModel.Name;
                SeriesColor = old.SeriesColor;
                NumberOfDecimals = old.NumberOfDecimals;

                FixedZoom = old.FixedZoom;
                FixedZoomMax = old.FixedZoomMax;
                FixedZoomMin = old.FixedZoomMin;

                VectorAxis = old.VectorAxis;
            }

            /// <summary>
            /// The default colour is taken from the profile palette when none is stored. Fixed zoom
            /// defaults to the full double range. The source description is written on save. On
            /// load it is kept as RecreateObject so the parent can connect the series to data
            /// later.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeColor(ref line.color, "Color", AlvetroWebColors.getNextProfileColor());
                ser.SerializeInt(ref NumberOfDecimals, "NumberOfDecimals", 3);
                
                ser.SerializeBool(ref FixedZoom, "FixedZoom", false);
                ser.SerializeDouble(ref FixedZoomMax, "FixedZoomMax", double.MaxValue);
                ser.SerializeDouble(ref FixedZoomMin, "FixedZoomMin", double.MinValue);

                ser.SerializeEnum(ref VectorAxis, "VectorAcis", axis.x);

                var tmp = new LiveDataSerializeObject(LiveData);
                tmp.Serialize(ser, s_GetTypeName());
                if (ser.IsLoading())
                {
                    RecreateObject = tmp;
                }
            }

            /// <summary>
            /// Copies the node's name, decimals and zoom settings to the form item on every tick,
            /// so grid edits show up without extra wiring. Without an item it does nothing.
            /// </summary>
            public override bool OnTimer(int ticks)
            {
                if (this.Item == null)
                {
                    return false;
                }

                this.Item.itemTitle = this.EModel.Name;
                this.Item.NumberOfDecimals = this.NumberOfDecimals;

                this.Item.FixedZoom = FixedZoom;
                this.Item.FixedMax = FixedZoomMax;
                this.Item.FixedMin = FixedZoomMin;

                return false;
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                base.GetDynamicGrid(dgc);
                dgc.addColor("Color", "SeriesColor", "Color of this series");

                dgc.addInt("Decimals", "NumberOfDecimals", "", 1, "Number of Decimal places");

                dgc.addBool("Fixed zoom", "FixedZoom", "When false, the view will try to zoom to fit the graph.");

                // The min and max fields appear in the grid only while fixed zoom is on.
                if (FixedZoom)
                {
                    dgc.addDouble("Graph Max", "FixedZoomMax", "", 1);
                    dgc.addDouble("Graph Min", "FixedZoomMin", "", 1);
                }
            }

            protected override void getPropertyFlags(PropertyFlags pf)
            {
                pf.hasVisible = false;
            }

            /// <summary>
            /// Binds this series to a form item for values of type T. It sets the initial value
            /// from the handler's last sample and then registers a listener that writes each new
            /// sample into the item.
            /// </summary>
            public void AddItem<T>(GenericItem item, TimeSeriesKey liveDataType, Color col)
            {
                // With no sample yet, the item gets no initial value and is filled by the
                // listener once the first sample arrives.
                var last = GlobalSingleton.LiveDataHandler.Last<T>(liveDataType.DataProvider, liveDataType.DataName);

                Item = item;

                // Data named KP or $KP always shows six decimal places on its item.
                if (liveDataType.DataName == "KP" || liveDataType.DataName == "$KP")
                {
                    Item.NumberOfDecimals = 6;
                }

                if (last != null)
                {
                    var d = last.Data;
                    // Numbers go to DoubleValue, while strings and DateTime values go to
                    // StringValue as text. Other non-numeric values, such as EVector2D, leave the
                    // item without a starting value.
                    if (!IsNumericType(d))
                    {
                        if (Type.GetTypeCode(d.GetType()) == TypeCode.String)
                        {
                            item.StringValue = Convert.ToString(d);
                        }

                        if (Type.GetTypeCode(d.GetType()) == TypeCode.DateTime)
                        {
                            item.StringValue = Convert.ToDateTime(d).ToString();
                        }
                    }
                    else
                    {
                        item.DoubleValue = Convert.ToDouble(d);
                    }
                }

                item.unit = liveDataType.Unit;

                // Item is assigned before this line, so the colour setter also reaches the item's
                // title, value and graph colours.
                SeriesColor = col;

                // The listener captures the item directly, so it keeps writing into that item even
                // if Item is reassigned later. Values of other types are ignored by these checks.
                GlobalSingleton.LiveDataHandler.StartListening(liveDataType.DataProvider, liveDataType.DataName, (T value, DateTime time) =>
                {
                    if (IsNumericType(value))
                    {
                        item.DoubleValue = Convert.ToDouble(value);
                    }

                    if (Type.GetTypeCode(value.GetType()) == TypeCode.String)
                    {
                        item.StringValue = Convert.ToString(value);
                    }

                    if (Type.GetTypeCode(value.GetType()) == TypeCode.DateTime)
                    {
                        item.StringValue = Convert.ToDateTime(value).ToString();
                    }
                });
            }

            /// <summary>
            /// Matches on the runtime type code, so only the eleven built-in numeric types count.
            /// obj must not be null, since GetType is called on it.
            /// </summary>
            public static bool IsNumericType(object obj)
            {
                switch (Type.GetTypeCode(obj.GetType()))
                {
                    case TypeCode.Byte:
                    case TypeCode.SByte:
                    case TypeCode.UInt16:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.Decimal:
                    case TypeCode.Double:
                    case TypeCode.Single:
                        return true;
                    default:
                        return false;
                }
            }

            public enum axis
            {
                x, y, z
            }

            /// <summary>
            /// Binds this series to one component of a 3D vector. The initial value comes from the
            /// last sample when one exists, and a listener then writes only that axis into the
            /// item. VectorAxis records the axis so a rebuild after load picks the same component.
            /// </summary>
            public void AddVectorItem(GenericItem item, TimeSeriesKey timeSeriesKey, Color col, axis axis)
            {
                Item = item;
                item.unit = timeSeriesKey.Unit;

                VectorAxis = axis;
                var last = GlobalSingleton.LiveDataHandler.Last<EVector3D>(timeSeriesKey.DataProvider, timeSeriesKey.DataName);

                if (axis == axis.x)
                {
                    // The last sample, when one exists, gives the initial value.
                    if (last != null) item.DoubleValue = last.Data.x;

                    GlobalSingleton.LiveDataHandler.StartListening(timeSeriesKey.DataProvider, timeSeriesKey.DataName, (EVector3D value, DateTime time) =>
                    {
                        item.DoubleValue = value.x;
                    });
                }

                if (axis == axis.y)
                {
                    if (last != null) item.DoubleValue = last.Data.y;

                    GlobalSingleton.LiveDataHandler.StartListening(timeSeriesKey.DataProvider, timeSeriesKey.DataName, (EVector3D value, DateTime time) =>
                    {
                        item.DoubleValue = value.y;
                    });
                }

                if (axis == axis.z)
                {
                    if (last != null) item.DoubleValue = last.Data.z;

                    GlobalSingleton.LiveDataHandler.StartListening(timeSeriesKey.DataProvider, timeSeriesKey.DataName, (EVector3D value, DateTime time) =>
                    {
                        item.DoubleValue = value.z;
                    });
                }
                SeriesColor = col;
            }
        }
    }
}
