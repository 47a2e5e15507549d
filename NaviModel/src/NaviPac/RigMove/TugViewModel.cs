/*
 * Shows live readings for one tug (a NaviPacConnectionObject) and for the anchor whose ObjectNo
 * matches it, as a dashboard view. On each timer tick, OnTimer computes values such as name,
 * state, speed, ranges, bearings, DOL/DAL and waypoint, and publishes them to
 * GlobalSingleton.LiveDataHandler under this view. addItems then picks the data keys enabled in
 * _tugViewSettings, and UpdateChildrenWidgets adds or removes KeyValueWidget children to match.
 * The tug reference and the settings string are saved and restored through Serialize. The value
 * text colour follows the tug's WPColor and turns red when position quality leaves NP_ALLOK.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils.LiveData;
using WeifenLuo.WinFormsUI.Docking;
using CaltaTec;
using static NaviModel.NaviModelOptions;
using System.Drawing;
using Alvetro.Utils;
using static Alvetro.Common.Utils.DirtyCheck;
using Alvetro;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using static NaviModel.NaviPac.NaviPacConnectionObject;
using NaviSuiteCommunication;
using NaviPacConnectionObject = NaviModel.NaviPac.NaviPacConnectionObject;
using NaviModel.Dashboard;
using static NaviModel.NaviModelOptions.GeneralSettings;

namespace NaviModel.NaviPac.RigMove
{
    /// <summary>
    /// Most values below are recomputed on each read from the current Tug and Anchor, so they
    /// follow the live model without any caching.
    /// </summary>
    public class TugViewModel : NMDashboardView
    {
        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "TugView"; }

        /// <summary>
        /// Holds the displayed tug. The Tug property reads and writes its Target, Serialize stores
        /// it as "Tug", and the property grid binds to it directly.
        /// </summary>
        NMReference<NaviPacConnectionObject> _tug_ref = new NMReference<NaviPacConnectionObject>();

        /// <summary>
        /// EModel.Name is set to "Tug View : &lt;tug name&gt;" by the Tug setter and by TugChanged,
        /// so the label follows the attached tug.
        /// </summary>
        public override string GetLabel() { return EModel.Name; }

        /// <summary>
        /// Flags that choose which readings become widgets. The constructors load them from the
        /// global general settings, and loading a saved view replaces them from the "shownWidgets"
        /// string.
        /// </summary>
        NaviModelOptions.GeneralSettings.TugDefaultView _tugViewSettings = new NaviModelOptions.GeneralSettings.TugDefaultView();

        /// <summary>
        /// Leaves Tug null and creates no widgets. OnTimer handles a null tug by renaming the view
        /// and clearing its live data.
        /// </summary>
        public TugViewModel()
        {
            GetSavedViewSettings();
        }

        private void GetSavedViewSettings()
        {
            _tugViewSettings = GlobalSingleton.NaviModelOptions.GetGeneralSettings().TugViewSettings.Clone();
        }

        /// <summary>
        /// Order matters here. InitiateViewItems runs addItems before Tug is assigned, so
        /// UpdateChildrenWidgets returns at its null-tug check and no widgets exist yet. They first
        /// appear on the next OnTimer, once the tug's values have been published.
        /// </summary>
        public TugViewModel(NaviPacConnectionObject tug)
        {
            GetSavedViewSettings();
            InitiateViewItems();
            Tug = tug;
            layout = new NaviModel.Dashboard.ListView();
            TugChanged();
        }


        /// <summary>
        /// Looked up on every access, matched by ObjectNo. It is null when there is no connection
        /// node or no anchor shares the tug's number. Properties that read it several times repeat
        /// the search each time.
        /// </summary>
        public Anchor Anchor => GlobalSingleton.DataModel?.MyNaviSuitConnectionNode?.getSelectables<Anchor>()?.FirstOrDefault(o => o.ObjectNo == Tug?.ObjectNo);
        public string AnchorName => Anchor?.Name ?? "";
        /// <summary>
        /// A tug on a runline always reports "Runline". Otherwise the anchor's friendly state name
        /// is used, which is null when no anchor matches.
        /// </summary>
        public string State => Tug?.Runline != null ? "Runline" : Anchor?.State_FriendlyName;

        /// <summary>
        /// A missing tug gives the placeholder text, while a tug with a null Name gives an empty
        /// string.
        /// </summary>
        public string TugName => Tug?.Name ?? (Tug == null ? "No Tug Attached To This View" : "");
        /// <summary>
        /// Numeric readings fall back to NaN rather than zero when there is no tug, so the display
        /// can tell a missing value from a real one.
        /// </summary>
        public double Easting => Tug?.Easting ?? double.NaN;
        public double Northing => Tug?.Northing ?? double.NaN;
        public double Depth => Tug?.Depth ?? double.NaN;
        public double Smg => Tug?.Smg ?? double.NaN;
        public double Cmg => Tug?.Cmg ?? double.NaN;
        public double WaypointRange => Tug?.Waypoint != null ? Range_m(Tug, Tug.Waypoint) : double.NaN;
        public double WaypointGridBearing => Tug?.Waypoint != null ? GridBearing(Tug, Tug.Waypoint) : double.NaN;
        /// <summary>
        /// The fairlead and anchor readings exist only while an anchor matches and the tug is not
        /// on a runline. In every other case they are NaN.
        /// </summary>
        public double FairleadRange => Anchor != null && Tug?.Runline == null ? Range_m(Tug, Anchor.GetFairleadObject()) : double.NaN;
        public double FairleadGridBearing => Anchor != null && Tug?.Runline == null ? GridBearing(Tug, Anchor.GetFairleadObject()) : double.NaN;
        public double AnchorProposedRange => Anchor != null && Tug?.Runline == null ? AnchorOrProposedRange() : double.NaN;
        public double AnchorProposedGridBearing => Anchor != null && Tug?.Runline == null ? AnchorOrProposedGridBearing() : double.NaN;
        public double GridBearingFairleadToTug => Anchor != null && Tug?.Runline == null ? GridBearingFairleadToTugValue() : double.NaN;
        /// <summary>
        /// On a runline, DOL and DAL come from the tug's own latest live data. Otherwise they come
        /// from the anchor, and they are NaN if neither applies.
        /// </summary>
        public double DOL => Tug?.Runline != null ? TugDOL() : Anchor?.DOL ?? double.NaN;
        public double DAL => Tug?.Runline != null ? TugDAL() : Anchor?.DAL ?? double.NaN;

        /// <summary>
        /// Reads the newest "DAL" sample stored for the tug. When no sample exists yet, the result
        /// is NaN.
        /// </summary>
        private double TugDAL()
        {
            if (Tug?.Runline == null)
                return double.NaN;
            double? valueNullable = GlobalSingleton.LiveDataHandler.Last<double>(Tug, "DAL")?.Data;
            if (!valueNullable.HasValue) return double.NaN; return valueNullable.GetValueOrDefault();
        }

        /// <summary>
        /// Unit strings passed to AddData for speed and angle readings.
        /// </summary>
        public string MeterPerSecond => "m/s";
        public string Degrees => "°";

        /// <summary>
        /// Same pattern as TugDAL but for the "DOL" sample: NaN without a runline or without a
        /// sample.
        /// </summary>
        public double TugDOL()
        {
            if (Tug?.Runline == null)
                return double.NaN;
            double? valueNullable = GlobalSingleton.LiveDataHandler.Last<double>(Tug , "DOL")?.Data;
            if(!valueNullable.HasValue) return double.NaN; return valueNullable.GetValueOrDefault();
        }

        /// <summary>
        /// When the anchor state is HK_WAYPOINT_PRESENT_NEW, the proposed anchor position is
        /// measured instead of the anchor itself. The range runs from the tug, while the bearing on
        /// the next line runs from the anchor or proposed position towards the tug.
        /// </summary>
        double AnchorOrProposedRange() => Anchor.AnchorState == HK_WAYPOINT_STATE.HK_WAYPOINT_PRESENT_NEW ? Range_m(Tug, Anchor?.ProposedAnchorPosition) : Range_m(Tug, Anchor);
        double AnchorOrProposedGridBearing() => Anchor.AnchorState == HK_WAYPOINT_STATE.HK_WAYPOINT_PRESENT_NEW ? GridBearing(Anchor?.ProposedAnchorPosition, Tug) : GridBearing(Anchor, Tug);

        /// <summary>
        /// Positions are in centimetres and results in metres. In 2D camera mode only horizontal
        /// distance counts; otherwise full 3D distance is used. Example: points 150000 cm apart
        /// give 1500 m. A null first point gives NaN.
        /// </summary>
        double Range_m(E3DLink e3d1, E3DLink e3d2) => Range_m(e3d1?.GetCenterPositionENZ_cm(), e3d2?.GetCenterPositionENZ_cm());
        double Range_m(EVector3D p1_cm, EVector3D p2_cm) => GlobalSingleton.glp.Camera.Display2D ? p1_cm?.horizontalDistance(p2_cm) * .01 ?? double.NaN : p1_cm?.Distance(p2_cm) * .01 ?? double.NaN;
        /// <summary>
        /// Always uses 3D distance, whatever the camera mode.
        /// </summary>
        double RangeFairleadToTug_m() => Tug?.GetCenterPositionENZ_cm()?.Distance(Anchor?.GetFairleadPosition_cm()) * 0.01 ?? double.NaN;

        double GridBearing(E3DLink e3d1, E3DLink e3d2) => GridBearing(e3d1?.GetCenterPositionENZ_cm(), e3d2?.GetCenterPositionENZ_cm());
        /// <summary>
        /// Either point being null gives NaN. Otherwise the bearing from p1 to p2 is reduced with
        /// Mod(360).
        /// </summary>
        double GridBearing(EVector3D p1_cm, EVector3D p2_cm) => p1_cm == null || p2_cm == null ? double.NaN : p1_cm?.bearingTo(p2_cm).Mod(360) ?? double.NaN;
        /// <summary>
        /// Gives the grid bearing from the fairlead to the tug. An exact bearing of 0 is returned
        /// as NaN, so a tug due north of the fairlead shows no value.
        /// </summary>
        double GridBearingFairleadToTugValue()
        {
            if (Tug == null || Anchor == null)
                return double.NaN;
            EVector3D tugP1_cm = Tug?.GetCenterPositionENZ_cm();
            EVector3D tugP2_cm = Anchor?.GetFairleadPosition_cm();
            // Bearing is taken from the fairlead towards the tug, in that argument order.
            double fairleadToTugBearing = GridBearing(tugP2_cm, tugP1_cm);
            if (fairleadToTugBearing != 0) return fairleadToTugBearing;
            return double.NaN;
        }


        /// <summary>
        /// Copies the alpha, red, green and blue channels of a WinForms colour into a WPF colour.
        /// </summary>
        static System.Windows.Media.Color FromArgb(Color c) => System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        public void onFormClick() => Select(this);

        /// <summary>
        /// Runs each dashboard tick. It publishes this view's readings, keeps the value colour in
        /// step with the tug, then rebuilds the widget set.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            // Without a tug, the view renames itself to "Tug View : " and drops its own published
            // values, so stale readings are not shown.
            if (Tug == null)
            {
                TugChanged();
                GlobalSingleton.LiveDataHandler.Clear(this);
                return base.OnTimer(ticks);
            }


            // The data names passed to AddData are the keys that addItems and
            // UpdateChildrenWidgets look up, so renaming one here needs the same change there.
            GlobalSingleton.LiveDataHandler.AddData(this, TugName, "Name", category: "Tugs");
            GlobalSingleton.LiveDataHandler.AddData(this, AnchorName, "Anchor Name", category: "Tugs");
            GlobalSingleton.LiveDataHandler.AddData(this, State, "State", category: "Tugs");

            if (Tug == null)
                return base.OnTimer(ticks);
            // Dirty checks keep a hash per key and report a change only when it differs from the
            // previous tick. This way the colour is recomputed only on an actual change.
            DirtyList s = getList(this);
            if (s.begin("tugColor").add(Tug.WPColor.GetHashCode()).isDirty())
            {
                OverrideAndUpdateValueColor();
            }
            // Trace: ALLOK to WATCHOUT skips the first branch (not red) and then turns red. A bad
            // state to WATCHOUT while red restores the tug colour. Any change that ends outside
            // ALLOK and WATCHOUT turns red. Because this check runs after the colour check, a bad
            // quality on the same tick wins.
            var state = Tug.PositionQualityStatus;
            if (s.begin("tugValidity").add(Tug.PositionQualityStatus.GetHashCode()).isDirty())
            {
                if ((state == NP_Status.NP_ALLOK || state == NP_Status.NP_WATCHOUT) && valueColorOverride == Color.Red)
                    OverrideAndUpdateValueColor();
                else if (state != NP_Status.NP_ALLOK)
                    valueColorOverride = Color.Red;
            }


            GlobalSingleton.LiveDataHandler.AddData(this, Tug.Smg, "Smg", "Tugs", MeterPerSecond);
            GlobalSingleton.LiveDataHandler.AddData(this, Tug.Cmg, "Cmg", "Tugs", Degrees);

            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, FairleadRange, "Fairlead To Tug", "Tugs");
            GlobalSingleton.LiveDataHandler.AddData(this, GridBearingFairleadToTug, "Fairlead To Tug Grid Bearing", "Tugs", Degrees);
            GlobalSingleton.LiveDataHandler.AddData(this, FairleadGridBearing, "Fairlead Grid Bearing", "Tugs", Degrees);


            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, AnchorProposedRange, "Anchor Proposed Range", "Tugs");
            GlobalSingleton.LiveDataHandler.AddData(this, AnchorProposedGridBearing, "Anchor Proposed Grid Bearing", "Tugs", Degrees);

            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, DOL, "DOL", "Tugs");
            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, DAL, "DAL", "Tugs");

            // Waypoint values are published only while a waypoint is set. addItems has no flag for
            // them, so they are not among the keys it selects.
            if (Tug.Waypoint != null)
            {
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, Range_m(Tug, Tug.Waypoint), "Waypoint Range", "Tugs");
                GlobalSingleton.LiveDataHandler.AddData(this, GridBearing(Tug, Tug.Waypoint), "Waypoint Grid Bearing", "Tugs", Degrees);
            }
            // Called every tick, so a flag toggled from the context menu takes effect on the next
            // tick.
            addItems();
            return base.OnTimer(ticks);
        }
        /// <summary>
        /// Returning null for both gives no preferred docking location.
        /// </summary>
        protected override DockPane getPreferedDockPane() => null;
        protected override DockPanel getPreferedDockPanel() => null;

        /// <summary>
        /// Builds the selection in a fixed order: this view's text keys, this view's numbers, then
        /// tug keys. Position, gyro, depth and heading are read from the tug's own live data, while
        /// Smg and Cmg come from this view. If every flag is off, the list is empty and
        /// UpdateChildrenWidgets is skipped, so existing widgets stay.
        /// </summary>
        private void addItems()
        {
            List<TimeSeriesKey> LiveDataSelection = new List<TimeSeriesKey>();
            if (_tugViewSettings.Anchor_Name)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(this, "Anchor Name"));

            if (_tugViewSettings.Name)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(this, "Name"));

            if (_tugViewSettings.State)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(this, "State"));

            if (_tugViewSettings.FairleadToTug)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Fairlead To Tug"));

            if (_tugViewSettings.FairleadToTugGridBearing)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Fairlead To Tug Grid Bearing"));

            if (_tugViewSettings.AnchorProposedRange)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Anchor Proposed Range"));

            if (_tugViewSettings.AnchorProposedGridBearing)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Anchor Proposed Grid Bearing"));

            if (_tugViewSettings.DOL)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "DOL"));

            if (_tugViewSettings.DAL)
                LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "DAL"));

            if (Tug != null)
            {
                if (_tugViewSettings.Easting)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(Tug, "Position.Easting"));

                if (_tugViewSettings.Northing)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(Tug, "Position.Northing"));

                if (_tugViewSettings.Gyro)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(Tug, "Gyro"));

                if (_tugViewSettings.Depth)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(Tug, "Position.Depth"));

                if (_tugViewSettings.Heading)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(Tug, "Heading"));

                if (_tugViewSettings.SMG)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Smg"));

                if (_tugViewSettings.CMG)
                    LiveDataSelection.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(this, "Cmg"));
            }
            if (LiveDataSelection.Any())
                UpdateChildrenWidgets(LiveDataSelection);

        }


        /// <summary>
        /// Moves the first key whose DataName contains s to newPosition, matching by substring.
        /// Example: in a list of three, moving to position 5 removes the item, leaves two, and
        /// since 2 &lt; 5 appends it at the end. No match leaves the list unchanged.
        /// </summary>
        private static void ReShuffelData(List<TimeSeriesKey> data, string s, int newPosition)
        {
            TimeSeriesKey item = data.Where(o => o != null).FirstOrDefault(o => o.DataName.Contains(s));
            if (item == null) return;

            data.Remove(item);
            if (data.Count < newPosition)
            {
                data.Add(item);
            }
            else
                data.Insert(newPosition, item);
        }
        /// <summary>
        /// Gives up without a selection or a tug. The gathered children list serves only as a
        /// non-empty check before any removal.
        /// </summary>
        private void UpdateChildrenWidgets(List<TimeSeriesKey> LiveDataSelection)
        {
            List<TimeSeriesKey> children = new List<TimeSeriesKey>();
            if (LiveDataSelection == null)
                return;
            if (_tug_ref?.Target == null)
                return;

            List<TimeSeriesKey> doubleChildrenOfThis = GlobalSingleton.LiveDataHandler.GetDataType<double>(this);
            List<TimeSeriesKey> textChildrenOfThis = GlobalSingleton.LiveDataHandler.GetDataType<string>(this);

            List<TimeSeriesKey> doubleChildrenOfTug = GlobalSingleton.LiveDataHandler.GetDataType<double>(_tug_ref?.Target);
            List<TimeSeriesKey> textChildrenOfTug = GlobalSingleton.LiveDataHandler.GetDataType<string>(_tug_ref?.Target);

            if (textChildrenOfThis != null)
                children.AddRange(textChildrenOfThis);

            if (doubleChildrenOfThis != null)
                children.AddRange(doubleChildrenOfThis);



            if (textChildrenOfTug != null)
                children.AddRange(textChildrenOfTug);

            if (doubleChildrenOfTug != null)
                children.AddRange(doubleChildrenOfTug);


            // Snapshot taken before any additions, so widgets added in this call are never removal
            // candidates in the same call.
            List<KeyValueWidget> currentChildrenItems = getSelectables<ENMSelectable>().OfType<KeyValueWidget>().ToList();

            // Rebinds existing widgets. Those owned by another TugViewModel now point at this
            // view, and those owned by a different Vessel now point at the current tug, so widgets
            // follow a newly chosen tug.
            foreach (var widget in currentChildrenItems)
                if (widget.Provider is TugViewModel && widget.Provider != this)
                    widget.Provider = this;
                else if (widget.Provider is Vessel && widget.Provider != _tug_ref?.Target)
                    widget.Provider = _tug_ref?.Target;


            // A selected key becomes a new widget only if no existing widget's provider name
            // equals its DataName. Null keys are skipped.
            var selectionsNotAlreadySelected = LiveDataSelection?.Where(x => x != null ? !currentChildrenItems?.Select(o => o?.GetProviderName())?.Contains(x.DataName) ?? true : false).ToList();
            if (selectionsNotAlreadySelected != null)
                foreach (TimeSeriesKey tkey in selectionsNotAlreadySelected)
                {
                    AddChild(new KeyValueWidget(tkey.DataProvider as ENMSelectable, tkey.DataName));
                }

            if (currentChildrenItems.Any() && children.Any())
            {
                // Widgets whose provider name is not in the selection are removed. Except yields
                // each name once and FirstOrDefault finds one widget per name, so duplicate
                // widgets with one name lose only one per call.
                foreach (string s in currentChildrenItems.Select(o => o.GetProviderName()).ToList().Except(LiveDataSelection?.Select(o => o?.DataName)).ToList())
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        KeyValueWidget item = currentChildrenItems.FirstOrDefault(o => o.GetProviderName() == s);
                        RemoveChild(item, ESelectable.RemoveEvents.DOCREMOVECHILDEVENT);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the initial widget set from the current settings.
        /// </summary>
        void InitiateViewItems()
        {
            addItems();
        }
        /// <summary>
        /// The base state is handled first, then the tug reference under "Tug", then the display
        /// flags as one string under "shownWidgets".
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_tug_ref, "Tug");

            if (ser.IsSaving())
            {
                string s = _tugViewSettings.Serialize();
                ser.SerializeString(ref s, "shownWidgets", null);
            }
            else
            {
                // A null string read back leaves the settings loaded by the constructor in place.
                string s = "";
                ser.SerializeString(ref s, "shownWidgets", null);
                if (s != null)
                {
                    _tugViewSettings.FromString(s);
                }
            }


        }
        /// <summary>
        /// The "Object" entry edits _tug_ref directly and calls TugChanged on change. The Tug
        /// setter is not called here, so the value colour is refreshed only when OnTimer's colour
        /// check sees a new hash.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("View Properties");
            dynamicEntry d = dgc.addReference("Object", _tug_ref, "");
            d.onChanged += TugChanged;

            base.GetDynamicGrid(dgc);
        }

        private void TugChanged() { EModel.Name = "Tug View : " + Tug?.Name; }

        public NaviPacConnectionObject Tug
        {
            get { return _tug_ref.Target; }
            // Renames the view even when set to null. The colour is recomputed only for a non-null
            // tug.
            set { _tug_ref.Target = value; var tugName = Tug?.Name ?? ""; EModel.Name = "Tug View : " + tugName; if (Tug == null) return; OverrideAndUpdateValueColor(); }
        }

        /// <summary>
        /// Needs a non-null Tug. A white waypoint colour is replaced by the theme's widget value
        /// colour, falling back to RGB 206,208,207.
        /// </summary>
        private void OverrideAndUpdateValueColor()
        {
            valueColorOverride = Tug.WPColor;
            if (Tug.WPColor == Color.White)
                valueColorOverride = ThemeManager.current.getColor("Dashboard.Widget.Text.Value", Color.FromArgb(206, 208, 207));
        }

        /// <summary>
        /// Adds the two action items and a separator ahead of the base entries. After them come
        /// object selection and one checkable toggle per reading.
        /// </summary>
        public override void ExtraWidgetContextMenuItems(ToolStripItemCollection items)
        {
            items.Add("Show Anchor Control", null, (o, s) => OnClickOnShowAnchorControl());
            items.Add("Broadcast Message", null, (o, s) => GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.BroadCastTugMessage());
            items.Add(new ToolStripSeparator());
            base.ExtraWidgetContextMenuItems(items);

            items.Add("Select object...", null, onSelectObjects);
            items.Add(new ToolStripSeparator());
            // Each toggle only flips this view's flag. The widget set changes on the next OnTimer
            // through addItems, and the shared global settings are not assigned here.
            items.Add(ContextMenuItem("Anchor Name", _tugViewSettings.Anchor_Name, () => _tugViewSettings.Anchor_Name  = !_tugViewSettings.Anchor_Name));
            items.Add(ContextMenuItem("Name", _tugViewSettings.Name, () => _tugViewSettings.Name = !_tugViewSettings.Name));
            items.Add(ContextMenuItem("State", _tugViewSettings.State, () => _tugViewSettings.State = !_tugViewSettings.State ));
            items.Add(new ToolStripSeparator());
            items.Add(ContextMenuItem("Fairlead To Tug", _tugViewSettings.FairleadToTug, () => _tugViewSettings.FairleadToTug = !_tugViewSettings.FairleadToTug));
            items.Add(ContextMenuItem("Fairlead To Tug Grid Bearing", _tugViewSettings.FairleadToTugGridBearing, () => _tugViewSettings.FairleadToTugGridBearing = !_tugViewSettings.FairleadToTugGridBearing));
            items.Add(ContextMenuItem("Anchor Proposed Range", _tugViewSettings.AnchorProposedRange, () => _tugViewSettings.AnchorProposedRange = !_tugViewSettings.AnchorProposedRange));
            items.Add(ContextMenuItem("Anchor Proposed Grid Bearing", _tugViewSettings.AnchorProposedGridBearing, () => _tugViewSettings.AnchorProposedGridBearing = !_tugViewSettings.AnchorProposedGridBearing));
            items.Add(ContextMenuItem("DOL", _tugViewSettings.DOL, () => _tugViewSettings.DOL =  !_tugViewSettings.DOL));
            items.Add(ContextMenuItem("DAL", _tugViewSettings.DAL, () => _tugViewSettings.DAL  =  !_tugViewSettings.DAL));
            items.Add(new ToolStripSeparator());
            items.Add(ContextMenuItem("Easting", _tugViewSettings.Easting, () => _tugViewSettings.Easting = !_tugViewSettings.Easting));
            items.Add(ContextMenuItem("Northing", _tugViewSettings.Northing, () => _tugViewSettings.Northing = !_tugViewSettings.Northing));
            items.Add(ContextMenuItem("Heading", _tugViewSettings.Heading, () => _tugViewSettings.Heading = !_tugViewSettings.Heading));
            items.Add(ContextMenuItem("Gyro", _tugViewSettings.Gyro, () => _tugViewSettings.Gyro = !_tugViewSettings.Gyro));
            items.Add(ContextMenuItem("Depth", _tugViewSettings.Depth, () => _tugViewSettings.Depth = !_tugViewSettings.Depth));
            items.Add(ContextMenuItem("Smg", _tugViewSettings.SMG, () => _tugViewSettings.SMG = !_tugViewSettings.SMG));
            items.Add(ContextMenuItem("Cmg", _tugViewSettings.CMG, () => _tugViewSettings.CMG = !_tugViewSettings.CMG));
          
        }

        /// <summary>
        /// Cancelling the picker returns null, which leaves the current tug attached.
        /// </summary>
        private void onSelectObjects(object sender, EventArgs e)
        {
            NaviPacConnectionObject selected = GlobalSingleton.DataModel.getSelectableFromUser<NaviPacConnectionObject>("Tug", GlobalSingleton.MF);
            if (selected != null)
                Tug = selected;
        }

        /// <summary>
        /// The check mark reflects the flag at the moment the menu is built.
        /// </summary>
        ToolStripMenuItem ContextMenuItem(string name, bool isChecked, Action func)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(name);
            item.Checked = isChecked;
            item.Click += (sender, args) => func.Invoke();
            return item;
        }

        public override int ExtraWidgetOnContextMenuCommand(int index) { return index - 2; }

        /// <summary>
        /// Looks up the anchor through DataModel, matched on the tug's ObjectNo. It sends the
        /// assignment message for the tug before showing the anchor's control form, and does
        /// nothing if either the tug or the anchor is missing.
        /// </summary>
        void OnClickOnShowAnchorControl()
        {
            if (Tug == null)
                return;
            Anchor anchor = GlobalSingleton.DataModel.getSelectables<Anchor>().FirstOrDefault(o => o.ObjectNo == Tug.ObjectNo);
            if (anchor == null) return;
            anchor.SendAnchorAssignmentMessage(Tug.ObjectNo);
            anchor.ShowControlForm();
        }
    }
}
