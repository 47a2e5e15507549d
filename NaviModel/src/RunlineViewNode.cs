/*
 * Shows live runline values for one vessel as a list of key/value widgets, one widget per enabled
 * field. Context menu items toggle the fields in this view's own settings object, and Serialize
 * saves and restores those settings. UpdateChildrenWidgets adds widgets for enabled fields that
 * have none and removes widgets for fields that are no longer enabled. OnTimer polls the vessel
 * and rebuilds the title and widgets when DirtyCheck reports a change. The first rebuild that
 * finds live data marks the view initialized. Choosing another vessel through "Select object..."
 * drops every child widget and rebuilds the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using NaviModel.Dashboard;
using static NaviModel.NaviModelOptions;
using static NaviModel.NaviModelOptions.GeneralSettings;

namespace NaviModel
{
    class RunlineViewNode : NMDashboardView
    {
        /// <summary>
        /// Set from Clone of the global runline view settings at construction and overwritten from
        /// the saved string on load. The menu toggles, OnTimer and UpdateChildrenWidgets all read
        /// this field rather than the global settings.
        /// </summary>
        private RunlineDefaultView viewSettings;

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "RunlineViewNode"; }

        /// <summary>
        /// The label follows the model name, which UpdateInfo keeps rewriting while it still starts
        /// with "Runline:".
        /// </summary>
        public override string GetLabel() { return EModel.Name; }

        // A POINTER TO A VESSEL NODE
        NMReference<Vessel> _vehicleRef = new NMReference<Vessel>();

        /// <summary>
        /// Leaves the vessel reference empty and the name unset. A vessel comes later from
        /// Serialize or onSelectObjects.
        /// </summary>
        public RunlineViewNode()
        {
            viewSettings = GlobalSingleton.NaviModelOptions.GetGeneralSettings().RunlineViewSettings.Clone();

            layout = new Dashboard.ListView();
        }

        /// <summary>
        /// The null-conditional chain turns a missing vessel or runline into an empty part of the
        /// name, so the title never fails to build.
        /// </summary>
        public RunlineViewNode(Vessel npoConnectionObject)
        {
            // Populate reference:
            _vehicleRef.Target = npoConnectionObject;
            viewSettings = GlobalSingleton.NaviModelOptions.GetGeneralSettings().RunlineViewSettings.Clone();

            // Start with a list view:
            layout = new Dashboard.ListView();

            // Set name:
            EModel.Name = "Runline: " + _vehicleRef?.Target?.Name + " " + UnicodeStrings.RightArrow() + " " + _vehicleRef?.Target?.Runline?.Name;
        }

        /// <summary>
        /// Set only by Init. Until it is true, OnTimer skips the dirty check and tries a rebuild on
        /// every tick.
        /// </summary>
        private bool _initialized = false;

        private void Init()
        {
            // Repeated calls after the first successful one do nothing.
            if (_initialized) return;

            UpdateChildrenWidgets();
            _initialized = true;
        }

        public override void ExtraWidgetContextMenuItems(ToolStripItemCollection items)
        {
            base.ExtraWidgetContextMenuItems(items);

            items.Add("Select object...", null, onSelectObjects);

            items.Add(new ToolStripSeparator());

            // Each toggle only flips one flag in viewSettings. The widgets change the next time
            // UpdateChildrenWidgets runs.
            items.Add(ContextMenuItem("Header", viewSettings.Header, () => { viewSettings.Header = !viewSettings.Header; }));
            items.Add(ContextMenuItem("Runline Name", viewSettings.RunlineName, () => { viewSettings.RunlineName = !viewSettings.RunlineName; }));
            items.Add(ContextMenuItem("Runline Navigation", viewSettings.RunlineNavigation, () => { viewSettings.RunlineNavigation = !viewSettings.RunlineNavigation; }));

            items.Add(new ToolStripSeparator());

            items.Add(ContextMenuItem("KP", viewSettings.KP, () => { viewSettings.KP = !viewSettings.KP; }));
            items.Add(ContextMenuItem("DAL", viewSettings.DAL, () => { viewSettings.DAL = !viewSettings.DAL; }));
            items.Add(ContextMenuItem("DOL", viewSettings.DOL, () => { viewSettings.DOL = !viewSettings.DOL; }));
            items.Add(ContextMenuItem("DCC", viewSettings.DCC, () => { viewSettings.DCC = !viewSettings.DCC; }));

            items.Add(new ToolStripSeparator());

            items.Add(ContextMenuItem("DEOS", viewSettings.DEOS, () => { viewSettings.DEOS = !viewSettings.DEOS; }));
            items.Add(ContextMenuItem("ETA EOS", viewSettings.ETA_EOS, () => { viewSettings.ETA_EOS = !viewSettings.ETA_EOS; }));
            items.Add(ContextMenuItem("ETT EOS", viewSettings.ETT_EOS, () => { viewSettings.ETT_EOS = !viewSettings.ETT_EOS; }));

            items.Add(new ToolStripSeparator());

            items.Add(ContextMenuItem("DEOL", viewSettings.DEOL, () => { viewSettings.DEOL = !viewSettings.DEOL; }));
            items.Add(ContextMenuItem("ETA EOL", viewSettings.ETA_EOL, () => { viewSettings.ETA_EOL = !viewSettings.ETA_EOL; }));
            items.Add(ContextMenuItem("ETT EOL", viewSettings.ETT_EOL, () => { viewSettings.ETT_EOL = !viewSettings.ETT_EOL; }));

            items.Add(new ToolStripSeparator());

            // The trailing spaces in these labels are part of the menu text.
            items.Add(ContextMenuItem("Segment Heading        ", viewSettings.SegmentHeading, () => { viewSettings.SegmentHeading = !viewSettings.SegmentHeading; }));
            items.Add(ContextMenuItem("Segment Heading(True)    ", viewSettings.SegmentHeadingTrue, () => { viewSettings.SegmentHeadingTrue = !viewSettings.SegmentHeadingTrue; }));

            items.Add(new ToolStripSeparator());

            items.Add(ContextMenuItem("Next Segment Heading    ", viewSettings.NextSegmentHeading, () => { viewSettings.NextSegmentHeading = !viewSettings.NextSegmentHeading; }));
            items.Add(ContextMenuItem("Next Segment Heading(True)", viewSettings.NextSegmentHeadingTrue, () => { viewSettings.NextSegmentHeadingTrue = !viewSettings.NextSegmentHeadingTrue; }));
            items.Add(ContextMenuItem("Next Segment Length     ", viewSettings.NextSegmentLength, () => { viewSettings.NextSegmentLength = !viewSettings.NextSegmentLength; }));
        }


        private void onSelectObjects(object sender, EventArgs e)
        {
            // Kept so a new vessel can be told apart from a reselection of the same one by
            // reference identity.
            Vessel previous = _vehicleRef.Target;
            _vehicleRef.Target = GlobalSingleton.DataModel.getSelectableFromUser<Vessel>("Vehicle", GlobalSingleton.MF);

            // Widgets are bound to the vessel they were built for, so a new vessel needs new widgets.
            if (!ReferenceEquals(previous, _vehicleRef.Target))
            {
                // All ENMSelectable children are removed before rebuilding, because the existing
                // widgets were created for the previous vessel.
                foreach (ENMSelectable child in getChildren<ENMSelectable>())
                    RemoveChild(child);
                UpdateChildrenWidgets();
            }
        }

        /// <summary>
        /// The check mark shows the flag's value when the menu is built. Clicking runs the supplied
        /// toggle action.
        /// </summary>
        private ToolStripMenuItem ContextMenuItem(string name, bool isChecked, Action func)
        {
            var menuItem = new ToolStripMenuItem(name) { Checked = isChecked };
            menuItem.Click += (sender, args) => { func(); };
            return menuItem;
        }

        public override int ExtraWidgetOnContextMenuCommand(int index)
        {
            // The base class handles its own commands and returns what is left of the index. This
            // class then takes one more entry and then 12 more.
            index = base.ExtraWidgetOnContextMenuCommand(index);
            index--;


            // Example: if the base returns 5, index becomes 5 - 1 - 12 = -8. That is not above
            // zero, so the widgets are rebuilt and -8 is returned to the caller.
            index -= 12;

            // Possibly triggered from the context menu? Update
            if (index <= 0)
            {
                UpdateChildrenWidgets();
            }

            return index;
        }

        /// <summary>
        /// Writes the base data first, then the vessel reference under "Vehicle", then the settings
        /// as a string under "shownWidgets". Loading reads them back in the same order.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Reference:
            ser.SerializeReference(_vehicleRef, "Vehicle");

            // This properties object:
            if (ser.IsSaving())
            {
                string sValF = viewSettings.Serialize();
                ser.SerializeString(ref sValF, "shownWidgets");
            }
            else
            {
                string sValF = "";
                ser.SerializeString(ref sValF, "shownWidgets");
                // A null string leaves the settings cloned in the constructor in place.
                if (sValF != null) viewSettings.FromString(sValF);
            }
        }

        /// <summary>
        /// When a vessel is set but has no runline, the nested check returns before UpdateInfo
        /// runs, so the title is not refreshed in that case.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            // There must exist a runline:
            if (_vehicleRef?.Target != null)
                if (_vehicleRef.Target?.Runline == null)
                    return base.OnTimer(ticks);

            // Time to update?
            NaviModelOptions.GeneralSettings.RunlineDefaultView rVs = viewSettings;
            Vessel refT = _vehicleRef.Target;

            // With no vessel, only the title is refreshed: missing names become empty strings.
            if (refT == null) { UpdateInfo(); return base.OnTimer(ticks); }
            if (refT.Runline == null) { UpdateInfo(); return base.OnTimer(ticks); }

            // Lists of live data keys of type double and string for the vessel. Their counts feed
            // the dirty check, so a new data source causes a rebuild.
            List<TimeSeriesKey> d_Valid = GlobalSingleton.LiveDataHandler.GetDataType<double>(refT);
            List<TimeSeriesKey> s_Valid = GlobalSingleton.LiveDataHandler.GetDataType<string>(refT);

            // Once initialized, work continues only when DirtyCheck reports a change. It watches
            // the vessel name, runline name, settings hash code and both key counts under the
            // "runlineViewSettings" key.
            if (_initialized)
                if (!DirtyCheck.begin(this, "runlineViewSettings")
                    .add(_vehicleRef?.Target?.Name)
                    .add(_vehicleRef?.Target?.Runline?.Name)
                    .add(rVs?.GetHashCode())
                    .add(d_Valid.Count)
                    .add(s_Valid.Count)
                    .isDirty())
                    return base.OnTimer(ticks);

            UpdateInfo();
            // Widgets are rebuilt only when some live data exists. With none, existing widgets
            // stay and the view remains uninitialized.
            if (d_Valid.Any() || s_Valid.Any())
            {
                UpdateChildrenWidgets();

                if (!_initialized) Init();
            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Builds one key per enabled flag. Text fields ask for string data and numeric fields ask
        /// for double data, each looked up by the field's display name on the vessel.
        /// </summary>
        private void UpdateChildrenWidgets()
        {
            NaviModelOptions.GeneralSettings.RunlineDefaultView rVs = viewSettings;

            List<TimeSeriesKey> all = new List<TimeSeriesKey>();

            if (rVs.Header) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "Header"));
            if (rVs.RunlineName) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "Runline Name"));
            if (rVs.RunlineNavigation) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "Runline Navigation"));

            if (rVs.KP) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "KP"));
            if (rVs.DAL) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "DAL"));
            if (rVs.DOL) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "DOL"));
            if (rVs.DCC) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "DCC"));

            if (rVs.DEOS) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "DEOS"));
            if (rVs.ETA_EOS) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "ETA EOS"));
            if (rVs.ETT_EOS) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "ETT EOS"));

            if (rVs.DEOL) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "DEOL"));
            if (rVs.ETA_EOL) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "ETA EOL"));
            if (rVs.ETT_EOL) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<string>(_vehicleRef?.Target, "ETT EOL"));

            if (rVs.SegmentHeading) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "Segment Heading"));
            if (rVs.SegmentHeadingTrue) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "Segment Heading(T)"));

            if (rVs.NextSegmentHeading) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "Next Segment Heading"));
            if (rVs.NextSegmentHeadingTrue) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "Next Segment Heading(T)"));
            if (rVs.NextSegmentLength) all.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(_vehicleRef?.Target, "Next Segment Length"));

            // This snapshot is taken before any widget is added, so the cleanup below never checks
            // widgets created in this call.
            List<ENMSelectable> children = getSelectables<ENMSelectable>();
            // Keys the handler returned as null are skipped. A key is also skipped when a child's
            // model name already equals its DataName, so repeated calls add no duplicates.
            foreach (TimeSeriesKey tk in all.Where(x => (x != null && !children.Select(o => o.EModel.Name).Contains(x.DataName))).ToList())
            {
                // A key whose provider is not an ENMSelectable gets no widget.
                ENMSelectable provider = tk?.DataProvider as ENMSelectable;
                if (provider != null)
                {
                    string key = tk?.DataName;
                    AddChild(new Dashboard.KeyValueWidget(provider, key));
                }
            }
            // Clean up:
            if (children != null && children.Any() && all.Any())
            {
                // Cleanup runs only when there were children and at least one enabled key, so
                // turning every flag off leaves the old widgets in place. Example: switching DAL
                // off drops "DAL" from valid, and that widget is removed.
                List<string> valid = all.Select(o => o?.DataName).ToList();
                foreach (var s in children.Select(o => o.EModel.Name).ToList().Except(valid).ToList())
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Only the first child with that name is removed.
                        ENMSelectable first = children.FirstOrDefault(o => o.EModel.Name == s);
                        RemoveChild(first);
                    }
                }
            }
        }

        public override bool IsValidData()
        {
            // Valid only with a vessel that itself reports valid data.
            if (_vehicleRef?.Target == null) return false;
            if (!_vehicleRef.Target.IsValidData()) return false;

            return true;
        }

        /// <summary>
        /// Rewrites the title only while it still starts with "Runline:", so a title changed to
        /// anything else is kept.
        /// </summary>
        private void UpdateInfo()
        {
            // Title
            if (EModel.Name.StartsWith("Runline:"))
            {
                // Set name:
                string rl = _vehicleRef?.Target?.Runline?.Name ?? "";
                string vh = _vehicleRef?.Target?.Name ?? "";
                EModel.Name = "Runline: " + vh + " " + UnicodeStrings.RightArrow() + " " + rl;
            }
        }
    }

}
