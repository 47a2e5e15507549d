/*
 * Shows a chosen vessel's live data values as a list of key/value widgets, one per selected data
 * name. Users pick the vessel and the data names from context-menu dialogs, and the names are
 * saved with the view. On each timer tick, OnTimer hashes the vessel's names, its data counts and
 * the selection. When that hash changes, it refreshes the label and rebuilds the child widgets.
 * Removing a widget also drops its name from the saved selection, so the rebuild does not add it
 * back.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils.LiveData;
using NaviModel.Dashboard;
using static NaviModel.NaviModelOptions;
using NaviModel.WPF.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace NaviModel
{
    class VehicleViewNode : NMDashboardView
    {
        private NMReference<Vessel> _vehicleRef = new NMReference<Vessel>();
        /// <summary>
        /// Holds the selected data names; Serialize saves and loads it as one string.
        /// </summary>
        NaviModelOptions.GeneralSettings.VehicleViewSettings _vViewSettings = new GeneralSettings.VehicleViewSettings();
        /// <summary>
        /// Stays false until live data first exists for the vessel. Until then, every tick does a
        /// full refresh.
        /// </summary>
        bool _initialized = false;

        private Vessel Vessel { 
            get => _vehicleRef?.Target;
            set
            {
                _vehicleRef.Target = value;
                int index = -1;
                // Assigning a vessel raises a property change with index -1; the grid's reference
                // editor does the same.
                OnPropertyChanged(ref index);
            } 
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "VehicleViewNode";
        }
        public override string GetLabel()
        {
            return EModel.Name;
        }

        public VehicleViewNode()
        {
            layout = new NaviModel.Dashboard.ListView();
        }

        public VehicleViewNode(Vessel npoConnectionObject)
        {
            Vessel = npoConnectionObject;
            layout = new NaviModel.Dashboard.ListView();
            // Builds the label as "Vehicle:" plus two spaces plus the vessel name. UpdateInfo only
            // rewrites labels with this prefix.
            EModel.Name = "Vehicle:  " + _vehicleRef?.Target?.Name;
            _vViewSettings = new GeneralSettings.VehicleViewSettings().Clone();
        }

        private void Init()
        {
            if (_initialized) return;
            UpdateChildrenWidgets();
            _initialized = true;
        }
        public override void ExtraWidgetContextMenuItems(ToolStripItemCollection items)
        {
            base.ExtraWidgetContextMenuItems(items);
            items.Add("Select object...", null, onSelectObjects);
            items.Add("Select Live Data...", null, (o, e) =>
            {
                _vViewSettings.DefaultVehicleViewSelection = GetLiveLiveDataFromUser(_vehicleRef.Target, _vViewSettings.DefaultVehicleViewSelection, "Vehicle View");
            });

            items.Add(new ToolStripSeparator());
        }
        public static List<string> GetLiveLiveDataFromUser(ENMSelectable v, List<string> liveDataSelection, string caption)
        {
            // With no object there are no keys to offer, so the current selection is returned
            // unchanged.
            if (v == null) return liveDataSelection;
            var doubleKeys = GlobalSingleton.LiveDataHandler.GetDataType<double>(v);
            var stringKeys = GlobalSingleton.LiveDataHandler.GetDataType<string>(v);

            doubleKeys.AddRange(stringKeys);
            var availableOptions = doubleKeys.Select(o => o.DataName).ToList();
            availableOptions.Sort();

            // Preselects only names the object still offers. With available ["Depth","Speed"] and
            // selection ["Speed","Old"], only "Speed" is preselected. If the dialog is confirmed,
            // "Old" is gone from the result.
            var preSelected = availableOptions.Where(o => liveDataSelection.Contains(o)).ToList();
            var options = getUserStrings(availableOptions, preSelected, "", "", caption);
            // A null result means the dialog was cancelled, and the earlier selection is kept.
            if (options != null)
            {
                liveDataSelection = new List<string>(options);
            }

            return liveDataSelection;
        }
        public static List<string> getUserStrings(List<string> available, List<string> selected, string leftCaption, string rightCaption, string title)
        {
            var form = new UserSelectionForm(available, selected, leftCaption, rightCaption, title);
            var result = form?.ShowDialog() == DialogResult.OK;
            // Returns null unless the dialog closed with OK. Callers treat null as "no change".
            if (!result) return null;

            return form.Result();

        }
        private void onSelectObjects(object sender, EventArgs e)
        {
            var vessel = GlobalSingleton.DataModel.getSelectableFromUser<Vessel>("Vehicle", GlobalSingleton.MF);
            // A null result from the picker leaves the current vessel in place.
            if (vessel == null) return;
            Vessel = vessel;
        }
        private ToolStripMenuItem ContextMenuItem(string name, bool isChecked, Action func)
        {
            var item = new ToolStripMenuItem(name) { Checked = isChecked};
            item.Click += (object sender, EventArgs args) => 
            { 
                func(); 
            };

            return item;
        }
        public override int ExtraWidgetOnContextMenuCommand(int index)
        {
            index = base.ExtraWidgetOnContextMenuCommand(index);
            // Subtracts one and then twelve from the index the base class returns. Children are
            // rebuilt whenever the result is zero or below.
            index--;
            index = index - 12;

            if (index <= 0)
            {
                UpdateChildrenWidgets();
            }
            
            return index;
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_vehicleRef, "Vehicle");
            // Saving writes the settings as one string. Loading reads into a local string and
            // applies it only when it is not null, so the defaults from the constructor stay
            // otherwise.
            if (ser.IsSaving())
            {
                var shownWidgets = _vViewSettings.Serialize();
                ser.SerializeString(ref shownWidgets, "shownWidgets");
            } 
            else
            {
                string shownWidgets = "";
                ser.SerializeString(ref shownWidgets, "shownWidgets");
                if (shownWidgets != null)
                _vViewSettings.FromString(shownWidgets);
            }
        }
        public override bool OnTimer(int ticks)
        {
            var vessel = Vessel;
            // With no vessel, only the label is refreshed; no widgets are touched.
            if (vessel == null)
            {
                UpdateInfo();
                return true;
            }
            var doubles = GlobalSingleton.LiveDataHandler.GetDataType<double>(vessel);
            var strings = GlobalSingleton.LiveDataHandler.GetDataType<string>(vessel);
            // Combines the vessel, runline and waypoint names, both key counts and every selected
            // name into one hash. A change in any of them, such as a renamed waypoint or a newly
            // published data key, marks the view dirty.
            Hash dirty = new Hash();
            dirty.add(Vessel?.Name ?? "");
            dirty.add(Vessel?.Runline?.Name ?? "");
            dirty.add(Vessel?.Waypoint?.Name ?? "");
            dirty.add(doubles.Count);
            dirty.add(strings.Count);
            foreach (var s in _vViewSettings.DefaultVehicleViewSelection)
            {
                dirty.add(s);
            }
            if (!_initialized || DirtyCheck.begin(this, "vehicleViewSettings").add(dirty.val).isDirty())
            {
                UpdateInfo();
                // Widgets are built only once the vessel has published data. This keeps the view
                // uninitialized, and rechecked every tick, until then.
                if (doubles.Any() || strings.Any())
                {
                    UpdateChildrenWidgets();
                    if (!_initialized)
                    {
                        Init();
                    }
                }
            }
            return base.OnTimer(ticks);
        }
        private void UpdateChildrenWidgets()
        {
            List<TimeSeriesKey> dataKeys = new List<TimeSeriesKey>();

            var defaultVehicleOptions = _vViewSettings.DefaultVehicleViewSelection;

            // Without a selection or a vessel there is nothing to build, so existing children stay
            // as they are.
            if (defaultVehicleOptions == null) return;
            if (Vessel == null) return;

            var doubleKeys = GlobalSingleton.LiveDataHandler.GetDataType<double>(Vessel);
            var stringKeys = GlobalSingleton.LiveDataHandler.GetDataType<string>(Vessel);
            
            if (stringKeys != null) dataKeys.AddRange(stringKeys);
            if (doubleKeys != null) dataKeys.AddRange(doubleKeys);

            // Lists only the existing key/value widgets. Widgets added below are not in this list,
            // so the removal pass cannot touch them.
            List<KeyValueWidget> children = getSelectables<ENMSelectable>().OfType<KeyValueWidget>().ToList();

            foreach (var child in children)
            {
                // Points every existing widget at the current vessel, so changing vessels keeps
                // the widgets and rebinds them.
                if (child.Provider != Vessel) child.Provider = Vessel;
            }

            // Adds a widget for each non-null selected name that no existing widget shows yet. A
            // selection of ["Speed","Depth"] with one "Speed" widget adds only "Depth".
            var childrenToAdd = defaultVehicleOptions?.Where(x => x != null && (!children?.Select(o => o.GetProviderName())?.Contains(x) ?? false) == true).ToList();
            if (childrenToAdd != null)
            {
                foreach (var name in childrenToAdd)
                {
                    AddChild(new KeyValueWidget(Vessel, name));
                }
            }

            // Removal runs only when the vessel has published keys. This stops widgets from being
            // dropped while no data is available.
            if (children.Any() && dataKeys.Any())
            {
                // Widgets whose names are no longer selected are removed. Widgets with empty names
                // are skipped.
                var childrenToRemove = children.Select(o => o.GetProviderName()).ToList()
                                        .Except(defaultVehicleOptions).ToList();

                foreach (var childName in childrenToRemove)
                {
                    if (string.IsNullOrEmpty(childName)) continue;
                    var oldChild = children.FirstOrDefault(o => o.GetProviderName() == childName);
                    RemoveChild(oldChild, ESelectable.RemoveEvents.removed_by_user);
                }
            }
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Object");
            var objRef = dgc.addReference("Object", _vehicleRef, "") as dynamicEntry;
            objRef.onChanged += () =>
            {
                int index = -1;
                OnPropertyChanged(ref index);
            };
        }
        public override bool IsValidData()
        {
            // Data is valid only with a vessel attached whose own data is valid.
            if (Vessel == null) return false;
            if (!Vessel.IsValidData()) return false;
            return true;
        }
        private void UpdateInfo()
        {
            // Rewrites the label only while it still has the generated prefix, so a label with
            // another name is left alone.
            if (EModel.Name.StartsWith("Vehicle:"))
            {
                EModel.Name = "Vehicle:  " + _vehicleRef?.Target?.Name;
            }
        }

        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            // Loading a new project refreshes the label from the vessel's current name.
            if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                UpdateInfo();
            }
        }
        public override void RemoveChild(ESelectable sel, ESelectable.RemoveEvents mode)
        {
            var kvw = sel as KeyValueWidget;
            // Drops the removed widget's data name from the selection. A widget removed through
            // the menu is then not added back on the next rebuild.
            if (kvw is KeyValueWidget)
            {
                var providerName = kvw.GetProviderName();
                _vViewSettings.DefaultVehicleViewSelection.Remove(providerName);
            }
            base.RemoveChild(sel, mode);
        }
    }
}
