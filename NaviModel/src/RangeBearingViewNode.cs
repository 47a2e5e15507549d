/*
 * Shows range, bearing and waypoint figures between two linked objects as a dashboard node whose
 * child widgets are picked by per-view display flags. The node holds two references plus a copy of
 * the global default flags. On every timer tick it recomputes the distance into
 * `_liveDistanceSettings` and has `WaypointLiveDataProducer` publish waypoint values under
 * `_liveDataProvider`. When the distance, the flags or the count of live values change, it renames
 * itself, optionally checks exclusion zones and syncs its `KeyValueWidget` children to the enabled
 * flags. `DrawGL` reuses the last computed distance result, and `Serialize` persists the
 * references and flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static SelroNor.AutoControl;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel.Dashboard;
using NaviModel.Geofences;
using NaviModel.Live_Data;
using static NaviModel.NaviModelOptions;

namespace NaviModel
{
    class RangeBearingViewNode : NMDashboardView, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the result of each `ProduceLiveData` call, which `DrawGL` then reads. It is
        /// also shown in the property grid and serialized with the node.
        /// </summary>
        private readonly LiveDistanceSettings _liveDistanceSettings;
        private readonly WaypointLiveDataProducer _liveDataProducer;
        
        /// <summary>
        /// Object under which live values are published and under which ETT, ETA and DOT are looked
        /// up. It is this node unless the three-argument constructor supplies another.
        /// </summary>
        private readonly ENMSelectable _liveDataProvider;
        /// <summary>
        /// Cloned from the global general settings at construction, then toggled from this view's
        /// context menu and persisted through `Serialize`.
        /// </summary>
        private readonly GeneralSettings.RBDefaultView _rbViewSettings;

        /// <summary>
        /// Kept as references rather than plain links so the property grid, the selection dialog
        /// and the serializer can all bind to the same holders.
        /// </summary>
        private readonly NMReference<E3DLink> _fromRef;
        private readonly NMReference<E3DLink> _toRef;

        /// <summary>
        /// Set by the first `Init`, which runs only once live values exist. Afterwards `Init` only
        /// republishes data and skips the one-off widget sync.
        /// </summary>
        private bool _initialized = false;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setters raise PropertyChanged with the property name, supplied by CallerMemberName.
        /// </summary>
        public E3DLink From { get => _fromRef?.Target; set { _fromRef.Target = value; OnPropertyChanged(); } }
        public E3DLink To { get => _toRef?.Target; set { _toRef.Target = value; OnPropertyChanged(); } }

        public RangeBearingViewNode()
        {
            _liveDistanceSettings = new LiveDistanceSettings();
            _rbViewSettings = GlobalSingleton.NaviModelOptions.GetGeneralSettings().RangeBearingViewSettings.Clone();
            layout = new Dashboard.ListView();
            _fromRef = new NMReference<E3DLink>();
            _toRef = new NMReference<E3DLink>();
            _liveDataProducer = new WaypointLiveDataProducer(GlobalSingleton.LiveDataHandler);
            _liveDataProvider = this;
        }

        /// <summary>
        /// Chains through the two-link constructor to the default one, so `_liveDataProvider` is
        /// first set to this node and then overwritten.
        /// </summary>
        public RangeBearingViewNode(E3DLink from, E3DLink to, ENMSelectable liveDataProvider) : this(from, to)
        {
            _liveDataProvider = liveDataProvider;
        }

        public RangeBearingViewNode(E3DLink from, E3DLink to) : this()
        {
            _fromRef.Target = from;
            _toRef.Target = to;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        override public string GetLabel()
        {
            return EModel.Name;
        }

        public static string s_GetTypeName()
        {
            return "RangeBearingView";
        }

        /// <summary>
        /// Command entry point; it ignores its parameters and asks the data model to create a new
        /// range/bearing view.
        /// </summary>
        public static void s_onRangeBearingView(logWindowParams parameters)
        {
            GlobalSingleton.DataModel.onNewRangeBearingView();
        }

        private void Init()
        {
            ProduceLiveData();

            if (_initialized)
                return;

            UpdateChildrenWidgets();

            _initialized = true;
        }

        /// <summary>
        /// The factory is handed this node's own references, and the dialog writes picks straight
        /// into them. The two assignments below therefore mainly raise PropertyChanged after a
        /// confirmed dialog.
        /// </summary>
        private void onSelectObjects(object sender, EventArgs eventArgs)
        {
            RangeBearingViewNodeFactory factory = new RangeBearingViewNodeFactory();
            RangeBearingViewNodeFactory.RBParameters p = factory.GetWaypointsFromUser(_fromRef, _toRef);
            if (p == null) 
                return;

            From = p.from.Target;
            To = p.to.Target;
        }

        /// <summary>
        /// Inside the lambdas below, CallerMemberName resolves to the enclosing method, so a
        /// reference change raises PropertyChanged named GetDynamicGrid rather than From or To.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Range/Bearing");
            var fromEntry = dgc.addReference("From", _fromRef, "");
            fromEntry.onChanged += () => OnPropertyChanged();

            var toEntry = dgc.addReference("To", _toRef, "");
            toEntry.onChanged += () => OnPropertyChanged();

            dgc.addClass(_liveDistanceSettings);
        }

        /// <summary>
        /// Each checkbox item shows the flag's state at the moment the menu is built. A click only
        /// flips the flag, and the children are resynced later by `ExtraWidgetOnContextMenuCommand`
        /// or by the next tick's dirty check.
        /// </summary>
        public override void ExtraWidgetContextMenuItems(ToolStripItemCollection items)
        {
            items.Add("Select objects...", null, onSelectObjects);
            items.Add(new ToolStripSeparator()); 
            items.Add(ContextMenuItem("Header", _rbViewSettings.Header, () => _rbViewSettings.Header = !_rbViewSettings.Header));
            items.Add(ContextMenuItem("To", _rbViewSettings.To, () => _rbViewSettings.To = !_rbViewSettings.To));

            items.Add(new ToolStripSeparator());
            items.Add(ContextMenuItem("Range 2D", _rbViewSettings.Range2D, () => _rbViewSettings.Range2D = !_rbViewSettings.Range2D));
            items.Add(ContextMenuItem("Range 3D", _rbViewSettings.Range3D, () => _rbViewSettings.Range3D = !_rbViewSettings.Range3D));
            items.Add(ContextMenuItem("Grid Bearing", _rbViewSettings.GridBearing, () => _rbViewSettings.GridBearing = !_rbViewSettings.GridBearing));
            items.Add(ContextMenuItem("True Bearing", _rbViewSettings.TrueBearing, () => _rbViewSettings.TrueBearing = !_rbViewSettings.TrueBearing));

            items.Add(new ToolStripSeparator());
            items.Add(ContextMenuItem("ETT", _rbViewSettings.ETT, () => _rbViewSettings.ETT = !_rbViewSettings.ETT));
            items.Add(ContextMenuItem("ETA", _rbViewSettings.ETA, () => _rbViewSettings.ETA = !_rbViewSettings.ETA));
            items.Add(ContextMenuItem("DOT", _rbViewSettings.DOT, () => _rbViewSettings.DOT = !_rbViewSettings.DOT));

            items.Add(new ToolStripSeparator());
            items.Add(ContextMenuItem("dX", _rbViewSettings.dX, () => _rbViewSettings.dX = !_rbViewSettings.dX));
            items.Add(ContextMenuItem("dY", _rbViewSettings.dY, () => _rbViewSettings.dY = !_rbViewSettings.dY));
            items.Add(ContextMenuItem("dZ", _rbViewSettings.dZ, () => _rbViewSettings.dZ = !_rbViewSettings.dZ));
        }

        private ToolStripMenuItem ContextMenuItem(string name, bool isChecked, Action func)
        {
            var item = new ToolStripMenuItem(name){ Checked = isChecked };
            item.Click += (object sender, EventArgs args) => func();
            return item;
        }

        /// <summary>
        /// Subtracts 13, the number of non-separator items added in `ExtraWidgetContextMenuItems`,
        /// and returns the remainder. For example, index 5 gives -8, which rebuilds the children;
        /// index 20 gives 7, which is returned without a rebuild.
        /// </summary>
        public override int ExtraWidgetOnContextMenuCommand(int index)
        {
            index--;
            index -= 12;
            
            if (index <= 0)
                UpdateChildrenWidgets();

            return index;
        }

        /// <summary>
        /// Saving and loading run the same sequence of calls. The display flags travel as one
        /// string produced by the settings' `Serialize` and parsed back by `FromString` on load.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            _liveDistanceSettings.Serialize(ser);
            ser.SerializeReference(_fromRef, "From");
            ser.SerializeReference(_toRef, "To");

            if (ser.IsSaving())
            {
                var shownWidgetsStr = _rbViewSettings.Serialize();
                ser.SerializeString(ref shownWidgetsStr, "shownWidgets");
            }
            else
            {
                var shownWidgetsStr = "";
                ser.SerializeString(ref shownWidgetsStr, "shownWidgets");

                if (shownWidgetsStr != null)
                    _rbViewSettings.FromString(shownWidgetsStr);
            }
        }

        /// <summary>
        /// With either end unset, the node only refreshes its name and clears its live data before
        /// deferring to the base tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (From == null || To == null)
            {
                UpdateInfo();
                GlobalSingleton.LiveDataHandler.Clear(this);
                return base.OnTimer(ticks);
            }

            // Hashes the From object's name. When that name changes, every `KeyValueWidget` child
            // that has no provider gets From as its provider.
            Hash h = new Hash();
            h.add(From?.Name);
            if (DirtyCheck.begin(this, "aaa").add(h.val).isDirty())
                foreach (var b in getSelectables<KeyValueWidget>())
                    if (b.Provider == null)
                        b.Provider = From;

            ProduceLiveData();
            var g = _rbViewSettings;
            // Fetched before the check below so that a change in how many double values this node
            // has also triggers a rebuild.
            var liveData = GlobalSingleton.LiveDataHandler.GetDataType<double>(this);
            // Rebuilds only when the distance changed, when not yet initialised, or when the
            // display flags or the count of this widget's live values changed; this keeps per-tick work
            // down.
            if (LiveDistanceProviderGen2.LiveDistanceHasChanged(this, From, To)
                || !_initialized
                || DirtyCheck.begin(this, "rbViewSettings").add(g.GetHashCode()).add(liveData.Count).isDirty())
            {
                UpdateInfo();

                // The exclusion-zone alert runs only inside this change branch, not on every tick.
                if(GlobalSingleton.NaviModelOptions.GetGeneralSettings().AlertIfRangeBearingPassesThroughExclusionZone)
                    ExclusionZone.AlertIfRangeThroughNoGoZone(From, To);

                // Children are synced only once double-typed live values exist, and `Init` is
                // entered the first time that happens.
                if (liveData.Any())
                {
                    UpdateChildrenWidgets();

                    if (!_initialized)
                        Init();
                }
            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Builds the wanted entries in a fixed order from the enabled flags, adds a child for each
        /// entry whose DataName no child carries as its model name, and removes children whose name
        /// matches no entry. For example, with only Range 2D and dX enabled and an existing "dY"
        /// child, "Range 2D" and "dX" are added if absent and "dY" is removed.
        /// </summary>
        private void UpdateChildrenWidgets()
        {
            var g = _rbViewSettings;
            var liveData = GlobalSingleton.LiveDataHandler.GetDataType<double>(this);
            var liveDataList = new List<TimeSeriesKey>();
            if (g.Header)
                liveDataList.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(this, "Header"));
            if (g.To)
                liveDataList.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(this, "Waypoint Name"));
            // `FirstOrDefault` yields null when a value has not been published yet; the null
            // filter below drops such entries from the additions.
            if (g.Range2D)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "Range 2D"));
            if (g.Range3D)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "Range 3D"));
            if (g.GridBearing)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "Grid Bearing"));
            if (g.TrueBearing)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "True Bearing"));
            if (g.dX)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "dX"));
            if (g.dY)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "dY"));
            if (g.dZ)
                liveDataList.Add(liveData.FirstOrDefault(x => x.DataName == "dZ"));

            // ETT, ETA and DOT are read from `_liveDataProvider`, while the other entries are read
            // from this node.
            if (g.ETT)
            {
                var value = GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_liveDataProvider, "ETT");
                if (value != null)
                    liveDataList.Add(value);
            }
            if (g.ETA)
            {
                var value = GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_liveDataProvider, "ETA");
                if (value != null)
                    liveDataList.Add(value);
            }
            if (g.DOT)
            {
                var value = GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_liveDataProvider, "Degrees Off Target");
                if (value != null)
                    liveDataList.Add(value);
            }

            var children = getSelectables<ENMSelectable>();
            // Matching is by name only, so any existing child carrying an entry's DataName blocks
            // a new widget for it.
            var childrenToAdd = liveDataList.Where(x => x != null && !(children.Select(o => o.EModel.Name)?.Contains(x.DataName) ?? false)).ToList();

            foreach (var widgetToAdd in childrenToAdd)
            {
                // An entry is skipped unless its DataProvider is an `ENMSelectable`, since
                // `KeyValueWidget` is built from one.
                if (!(widgetToAdd?.DataProvider is ENMSelectable selectable))
                    continue;

                var dataName = widgetToAdd.DataName;
                AddChild(new KeyValueWidget(selectable, dataName));
            }

            // When no flag yields an entry, the method returns before the removal step and leaves
            // existing children in place.
            if (children == null || !children.Any() || !liveDataList.Any())
                return;

            var childrenToRemove = children?.Where(x => liveDataList.All(y => x != null && y != null && y?.DataName != x?.EModel.Name))?.ToList();
            if (childrenToRemove == null)
                return;

            foreach (var widgetToRemove in childrenToRemove)
            {
                if(widgetToRemove!=null)
                    RemoveChild(widgetToRemove);
            }
        }

        /// <summary>
        /// Stores the distance result for `DrawGL` and the dirty checks, passing the validity of
        /// both ends, then republishes the waypoint values.
        /// </summary>
        private void ProduceLiveData()
        {
            _liveDistanceSettings.liveDistanceResult = LiveDistanceProviderGen2.CalculateDistance(_liveDataProvider, From, To, IsValidData());
            _liveDataProducer.ProduceWaypointLiveData(_liveDataProvider, From, To);
        }

        /// <summary>
        /// Either end may be unset, so both points can be null here. A 2D camera is given the 2D
        /// range and any other camera the 3D range.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            var fromPoint = From?.GetCenterPositionENZ_cm();
            var toPoint = To?.GetCenterPositionENZ_cm();
            
            var range = Glp.Camera.Display2D ? _liveDistanceSettings.liveDistanceResult.Range2D_m : _liveDistanceSettings.liveDistanceResult.Range3D_m;
            LiveDistanceProviderGen2.DrawDistanceProvider(Glp, toPoint, fromPoint, range, _liveDistanceSettings.liveDistanceResult.GridBearing_deg, _liveDistanceSettings);
        }

        public override bool IsValidData()
        {
            if (From == null || !From.IsValidData() || To == null || !To.IsValidData())
                return false;

            return true;
        }

        /// <summary>
        /// Renames only while the name still begins with the automatic prefix, so a name the user
        /// has changed is kept. For example, "Range/Bearing: A → B" becomes "Range/Bearing: A → C"
        /// once To is C.
        /// </summary>
        private void UpdateInfo()
        {
            if (EModel.Name.StartsWith("Range/Bearing:"))
                EModel.Name = $"Range/Bearing: {From} {UnicodeStrings.RightArrow()} {To}";
        }
    }
}
