/*
 * Models one survey observation between two survey points in a MOVE3 project tree. It keeps one or
 * more measurements in a SurveyObservationContainer and resolves its from and to points by Guid
 * and name through the parent NmMove3Project. It exposes the observation to the property grid,
 * context menu, serializer, OpenGL drawing and hit testing. Measurements are either added by hand
 * through "New Measurement" or imported into a GeodeticNetworkObservationContainer. When they are
 * imported, a selection dialog and a filter rebuild the local measurements from the imported ones.
 * The tree label and status bulb are cached and rebuilt only after treeNodeInfoIsDirty is set, so
 * code that changes measurements sets that flag before calling Refresh.
 */
using SelroNor;
using Alvetro.Utils;
using MOVE3COMLib;
using NaviModel.MOVE3.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AutoForm = SelroNor.AutoForm;

namespace NaviModel.MOVE3 {
    /// <summary>
    /// Derived classes supply the depth properties, name templates, status bulb, deactivation
    /// check, default uncertainty and insertion into the project. This base class holds the logic
    /// that is shared by every observation type.
    /// </summary>
    public abstract class NmSurveyObservation : ENMSelectable {
        /// <summary>
        /// Holds the measurements of this observation. Its selected index decides which
        /// SurveyObservation ObservationName and RefreshStatistics refer to.
        /// </summary>
        protected SurveyObservationContainer surveyObservationContainer = new SurveyObservationContainer();

        /// <summary>
        /// Set once in the constructor. AddObservationMeasurement compares against it and rejects
        /// measurements of any other type.
        /// </summary>
        protected SurveyObservation.ObservationType _m3ObservationType;

        /// <summary>
        /// Pairs a point Guid with its display name. GetDynamicGrid and
        /// PerformDefaultAssignmentOfFromAndToPoints compare Item1 with Guid.Empty to decide
        /// whether this end still has to be assigned.
        /// </summary>
        protected Tuple<Guid, string> _fromPoint = new Tuple<Guid, string>(Guid.Empty, string.Empty);
        /// <summary>
        /// Cached resolved point. It is filled by the FromPointName setter or lazily by
        /// GetPositionFromSurveyPoint, and stays null until a lookup succeeds.
        /// </summary>
        protected NmSurveyPoint _nmSurveyPointFrom;
        protected Tuple<Guid, string> _toPoint = new Tuple<Guid, string>(Guid.Empty, string.Empty);
        protected NmSurveyPoint _nmSurveyPointTo;

        /// <summary>
        /// The default shows every measurement on its own. Any other value makes the local
        /// container hold a single filtered measurement instead.
        /// </summary>
        protected MeasurementsFilterTypes measurementsFilter = MeasurementsFilterTypes.IndividualMeasurements;

        /// <summary>
        /// The Description texts are read back through Move3Helper.GetDescriptionFromEnumValue for
        /// error messages. The grid also presents this enum as the "Measurement Filter" entry.
        /// </summary>
        public enum MeasurementsFilterTypes {
            [Description("Individual Measurements")]
            IndividualMeasurements = 1,
            [Description("Average Measurement")]
            Average = 20,
            [Description("Median Measurement")]
            Median = 30,
            [Description("Minimum Measurement")]
            Minimum = 40,
            [Description("Maximum Measurement")]
            Maximum = 50
        };

        protected StatusBulb treeNodeStatusBulb;
        protected NaviModel.MOVE3.Helper.ErrorEllipseStatistics _errorEllipseRelativeObs = new NaviModel.MOVE3.Helper.ErrorEllipseStatistics();
        protected NaviModel.MOVE3.Helper.DataSnoopingSummary _dataSnoopingSummary = new NaviModel.MOVE3.Helper.DataSnoopingSummary();
        protected NaviModel.MOVE3.Helper.TestSummary _testSummary = new NaviModel.MOVE3.Helper.TestSummary();

        /// <summary>
        /// Starts true so that the first GetTreeNodeInfo call builds the label and bulb. It is set
        /// again whenever the measurement set, selection or deselection changes.
        /// </summary>
        protected bool treeNodeInfoIsDirty = true;
        protected string treeNodeInfoString = string.Empty;

        protected bool _bDrawStatisticSymbolsForObservations = true;
        protected bool _bDrawErrorEllipseAxis = false;
        protected int _iErrorEllipseScaleFactor = 1;
        protected bool _bDrawBeamIn2DProfile = false;

        /// <summary>
        /// Names offered in the "Measurement" grid list. They come from the local container in
        /// manual mode, or from the network container filtered by MeasurementsFilter when imports
        /// exist.
        /// </summary>
        protected List<string> selectedMeasurementNamesList = new List<string>();
        /// <summary>
        /// Bound by the string "selectedMeasurementName" in GetDynamicGrid, so the grid writes this
        /// field directly. OnUpdateSelectedObservationMeasurement then maps the new name to a
        /// container index.
        /// </summary>
        protected string selectedMeasurementName = string.Empty;

        /// <summary>
        /// Holds observations only after AddGeodeticNetworkMeasurements or after loading. Its
        /// HasObservations value switches the menu, grid and label between imported and manual
        /// mode.
        /// </summary>
        protected GeodeticNetworkObservationContainer geodeticNetworkContainer = new GeodeticNetworkObservationContainer();

        /// <summary>
        /// The type is stored before the first add so that the type check in
        /// AddObservationMeasurement passes for the constructor's measurement.
        /// </summary>
        protected NmSurveyObservation(SurveyObservation observation, SurveyObservation.ObservationType observationType) {
            _m3ObservationType = observationType;
            AddObservationMeasurement(observation, observationType);
        }

        /// <summary>
        /// When the type differs, it returns false and changes nothing. On success it refreshes the
        /// name list and selected name from the container. OnNewMeasurement stores the return value
        /// directly into the dirty flag.
        /// </summary>
        protected bool AddObservationMeasurement(SurveyObservation observation, SurveyObservation.ObservationType observationType) {
            if (_m3ObservationType == observationType) {
                surveyObservationContainer.Add(observation, observationType);
                selectedMeasurementNamesList = surveyObservationContainer.GetMeasurementNamesList();
                selectedMeasurementName = surveyObservationContainer.GetSelectedMeasurementName();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike GetProject, this method has no null-conditional. It therefore requires an
        /// NmMove3Project ancestor.
        /// </summary>
        protected Move3Config GetConfig() {
            return getParent<NmMove3Project>().GetProject().GetConfig();
        }

        protected Move3Project GetProject() {
            // Returns null when the observation is not under an NmMove3Project.
            return getParent<NmMove3Project>()?.GetProject();
        }

        protected SoundVelocity.ISoundVelocityConverter GetSoundVelocityConverter() {
            return getParent<NmMove3Project>()?.GetSoundVelocityConverter();
        }

        public SurveyObservation.ObservationType GetSurveyObservationType() {
            return _m3ObservationType;
        }

        protected SurveyObservation GetSelectedObservation() {
            return surveyObservationContainer.GetSelectedObservation();
        }

        /// <summary>
        /// The getter reads the currently selected measurement. The setter renames through the
        /// container and then copies the container's resulting name into EModel.Name, so the tree
        /// entry shows the same name.
        /// </summary>
        public virtual string ObservationName {
            get { return GetSelectedObservation().ObservationName; }
            set {
                surveyObservationContainer.SetObservationName(value);
                EModel.Name = surveyObservationContainer.GetObservationName();
            }
        }


        protected abstract void SetFromNameTemplate(string fromName);

        protected abstract void SetToNameTemplate(string toName);

        public abstract double InstrumentDepth { get; set; }

        public abstract double TargetDepth { get; set; }

        /// <summary>
        /// The getter first checks the stored Guid and name pair against the project's current
        /// point list. If Move3Helper reports it dirty, the getter adopts the returned pair,
        /// updates the name template and refreshes, so a point renamed elsewhere shows its new name
        /// on the next read.
        /// </summary>
        public virtual string FromPointName {
            get {
                Tuple<Guid, string> newGuidAndName;
                if (Move3Helper.PointNameGuidIsDirty(_fromPoint, GetSurveyPointGuidNameList(), out newGuidAndName)) {
                    _fromPoint = newGuidAndName;
                    SetFromNameTemplate(_fromPoint.Item2);
                    Refresh(this);
                }
                return _fromPoint.Item2;
            }
            set {
                var guidNameList = GetSurveyPointGuidNameList();
                int surveyPointIndex;
                // The name is looked up in the project's point list. Only a positive index from
                // the lookup is accepted; any other result leaves the stored point unchanged.
                var fromPointGuid = Move3Helper.GetGuidFromName(value, guidNameList, out surveyPointIndex);
                if (surveyPointIndex > 0) {
                    var guidAndName = Tuple.Create(fromPointGuid, value);
                    _fromPoint = guidAndName;
                    SetFromNameTemplate(_fromPoint.Item2);
                    // When the Guid resolves to a point, the cached NmSurveyPoint is replaced and
                    // InstrumentDepth is reset to 0. If the Guid does not resolve, the name and
                    // Guid are still stored but the cached point keeps its old value.
                    if (GetSurveyPoint(_fromPoint.Item1, out NmSurveyPoint newNmPoint)) {
                        _nmSurveyPointFrom = newNmPoint;
                        InstrumentDepth = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FromPointName for the target end. It resets TargetDepth instead of
        /// InstrumentDepth.
        /// </summary>
        public virtual string ToPointName {
            get {
                Tuple<Guid, string> newGuidAndName;
                if (Move3Helper.PointNameGuidIsDirty(_toPoint, GetSurveyPointGuidNameList(), out newGuidAndName)) {
                    _toPoint = newGuidAndName;
                    SetToNameTemplate(_toPoint.Item2);
                    Refresh(this);
                }
                return _toPoint.Item2;
            }
            set {
                var guidNameList = GetSurveyPointGuidNameList();
                int surveyPointIndex;
                var toPointGuid = Move3Helper.GetGuidFromName(value, guidNameList, out surveyPointIndex);
                if (surveyPointIndex > 0) {
                    var guidAndName = Tuple.Create(toPointGuid, value);
                    _toPoint = guidAndName;
                    SetToNameTemplate(_toPoint.Item2);
                    if (GetSurveyPoint(_toPoint.Item1, out NmSurveyPoint newNmPoint)) {
                        _nmSurveyPointTo = newNmPoint;
                        TargetDepth = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Bound by the string "MeasurementsFilter" in the grid's enum entry. The setter only
        /// stores the value; re-filtering happens in the entry's onChanged handler,
        /// UpdateObservationMeasurementsSelectionsComboList.
        /// </summary>
        protected MeasurementsFilterTypes MeasurementsFilter {
            get { return measurementsFilter; }
            set { measurementsFilter = value; }
        }

        /// <summary>
        /// The base info is filled first. The label and bulb are then recomputed only when dirty
        /// and otherwise reused from the cached fields.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni) {
            base.GetTreeNodeInfo(tni);
            if (treeNodeInfoIsDirty) {
                treeNodeInfoString = UpdateTreeNodeInfoString();
                treeNodeStatusBulb = UpdateStatusBulb();
                treeNodeInfoIsDirty = false;
            }
            tni.sequenceMessage = treeNodeInfoString;
            tni.status_bulps.Add(treeNodeStatusBulb);
        }

        /// <summary>
        /// Without imports, both counts are the local container's Count, giving for example
        /// "[2/2]". With imports, where 3 of 5 measurements are selected and the filter is Median,
        /// the result is "Median [3/5]". Individual mode yields the bracket alone.
        /// </summary>
        private string UpdateTreeNodeInfoString() {
            var numTotal = surveyObservationContainer.Count;
            var numSelected = numTotal;
            if (HasImportedMeasurements) {
                numSelected = geodeticNetworkContainer.CountSelected;
                numTotal = geodeticNetworkContainer.CountTotal;
            }
            var selectedMeasCount = "[" + numSelected.ToString() + "/" + numTotal.ToString() + "]";
            switch (MeasurementsFilter) {
                case MeasurementsFilterTypes.Minimum:
                    return "Min " + selectedMeasCount;
                case MeasurementsFilterTypes.Maximum:
                    return "Max " + selectedMeasCount;
                case MeasurementsFilterTypes.Median:
                    return "Median " + selectedMeasCount;
                case MeasurementsFilterTypes.Average:
                    return "Avg " + selectedMeasCount;
                default:
                    return selectedMeasCount;
            }
        }

        protected abstract StatusBulb UpdateStatusBulb();

        /// <summary>
        /// Items are added in the same order that OnContextMenuCommand consumes them. In imported
        /// mode the menu shows only "Select Measurements...". In manual mode it shows "New
        /// Measurement", plus "Delete Measurement" followed by the selected name when there is more
        /// than one measurement.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items) {
            base.GetContextMenuItems(items);
            items.Add(new ToolStripSeparator());

            if (HasImportedMeasurements) {
                items.Add("Select Measurements...");
                items.Add(new ToolStripSeparator());
            }

            if (!HasImportedMeasurements) {
                items.Add("New Measurement");
                if (surveyObservationContainer.Count > 1) {
                    items.Add("Delete Measurement " + selectedMeasurementName);
                }
            }
        }

        /// <summary>
        /// The base call returns the index left after its own items. Each branch here
        /// post-decrements in the order the items were added. Example in manual mode with three
        /// measurements and 1 left after the base: the first test compares 1 and fails, leaving 0,
        /// and the second test matches and deletes.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex) {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (HasImportedMeasurements) {
                if (nIndex-- == 0) {
                    OnSelectMeasurements();
                }
            }

            if (!HasImportedMeasurements) {
                if (nIndex-- == 0) {
                    OnNewMeasurement();
                }
                if (surveyObservationContainer.Count > 1) {
                    if (nIndex-- == 0) {
                        OnDeleteMeasurements();
                    }
                }
            }

            // The leftover index is returned. It becomes negative once one of these items has
            // matched.
            return nIndex;
        }

        /// <summary>
        /// Deleting the last measurement is refused, and so is deleting while a filter other than
        /// IndividualMeasurements is active. Each refusal shows an error box instead of changing
        /// anything.
        /// </summary>
        protected virtual void OnDeleteMeasurements() {
            if (surveyObservationContainer.Count <= 1) {
                EMessageBox.ShowError("Observation " + ObservationName + " contains only one measurement. To delete measurement, please delete entire observation.", "Unable to delete measurement");
                return;
            }
            if (MeasurementsFilter != MeasurementsFilterTypes.IndividualMeasurements) {
                EMessageBox.ShowError("Unable to delete Filtered Observation. To delete observation measurements the observation filter must be set to " +
                                        Move3Helper.GetDescriptionFromEnumValue(MeasurementsFilterTypes.IndividualMeasurements) +
                                        ".", "Unable to delete measurement");
                return;
            }

            var observationMeasurementName = selectedMeasurementName;
            DeleteSelectedMeasurement(observationMeasurementName);
        }

        /// <summary>
        /// The container deletes by name, and the name list is rebuilt. If the selected name is
        /// gone, the first remaining name is taken; the earlier guard of more than one measurement
        /// keeps the list non-empty. The container index is then re-derived from that name.
        /// </summary>
        private void DeleteSelectedMeasurement(string selectedObsMeasurementName) {
            surveyObservationContainer.DeleteSelectedMeasurementFromIndex(selectedObsMeasurementName);
            selectedMeasurementNamesList = surveyObservationContainer.GetMeasurementNamesList();
            if (!selectedMeasurementNamesList.Contains(selectedMeasurementName)) {
                selectedMeasurementName = selectedMeasurementNamesList.First();
            }
            surveyObservationContainer.SelectedObservationIndex = FindSelectedMeasurementIndex();
            treeNodeInfoIsDirty = true;
            Refresh(this);
        }

        /// <summary>
        /// The factory call goes through GetProject, so it requires a project parent. The add
        /// result becomes the dirty flag, which redraws the label only when the type matched.
        /// </summary>
        protected virtual void OnNewMeasurement() {
            var observation = GetProject().GetMove3Factory().CreateMove3Observation(_m3ObservationType);
            treeNodeInfoIsDirty = AddObservationMeasurement(observation, _m3ObservationType);
        }

        /// <summary>
        /// The dialog works on the imported container and switches to range mode for LBLDistance
        /// observations. The onClosing handler cancels closing while nothing is selected. On OK,
        /// the selection is stored and the local measurements are rebuilt with the current filter.
        /// The list is then re-filtered and a measurement is reselected.
        /// </summary>
        protected virtual void OnSelectMeasurements() {
            var dlg = new NmSurveyObservationMeasurementDlg(geodeticNetworkContainer);
            dlg.UseRange = _m3ObservationType == SurveyObservation.ObservationType.LBLDistance;
            var autoFormHeader = "Measurements for " + FromPointName + "->" + ToPointName;
            var af = new AutoForm(dlg, autoFormHeader, 400, false, null, null, 600);
            af.HideResetButton();
            af.onClosing += (AutoForm.Host host, System.ComponentModel.CancelEventArgs args) => {
                if (((NmSurveyObservationMeasurementDlg)host).GetSelectedList().Count <= 0) {
                    EMessageBox.ShowError("No measurements selected. One or more measurements must be selected.", "Measurement Error");
                    args.Cancel = true;
                }
            };
            if (af.ShowDialog(GlobalSingleton.MF)) {
                geodeticNetworkContainer.SetSelectionList(dlg.GetSelectedList());
                AdjustObservationMeasurementsFromSelected(MeasurementsFilter, geodeticNetworkContainer, GetProject());
                UpdateObservationMeasurementsSelectionsComboList();
            }
        }

        /// <summary>
        /// Shows an error and adds nothing when fewer than two survey points exist. Unassigned ends
        /// default to the first and second point in the project's list. Grid entries bind to
        /// members by name strings, so renaming those members breaks the grid.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            var guidNameList = GetSurveyPointGuidNameList();
            if (guidNameList.Count < 2) {
                EMessageBox.ShowError("Less than two Survey Points have been defined. Unable to add new Survey Observation.", "Unable to create Survey Observation");
                return;
            }

            var pointNameList = GetSurveyPointGuidNameList().Select(x => x.Item2).ToList();

            dgc.addCategory("Survey Observation");
            dgc.addString("Name", "ObservationName", "Name of survey observation.");
            // Assigning through FromPointName rather than only the tuple runs the setter. That
            // resolves the cached NmSurveyPoint and resets the depth.
            if (_fromPoint.Item1 == Guid.Empty) {
                _fromPoint = guidNameList.First();
                FromPointName = _fromPoint.Item2;
            }
            if (_toPoint.Item1 == Guid.Empty) {
                _toPoint = guidNameList[1];
                ToPointName = _toPoint.Item2;
            }
            dgc.addList("From Point Name", "FromPointName", pointNameList, "Select survey point from where the observation begin.");
            dgc.addList("To Point Name", "ToPointName", pointNameList, "Select survey point to where the observation end.");

            // The filter entry appears only with imported measurements. The per-measurement list
            // appears only in individual mode, because a filtered result has a single entry.
            if (geodeticNetworkContainer.HasObservations) {
                var observationMeasureMentsEnumEntry = (dynamicEntry)dgc.addEnum("Measurement Filter", "MeasurementsFilter", "Select filter for usage of selected observation measurements.");
                observationMeasureMentsEnumEntry.onChanged += UpdateObservationMeasurementsSelectionsComboList;
            }
            if (MeasurementsFilter == MeasurementsFilterTypes.IndividualMeasurements) {
                var observationMeasurementsEntry = dgc.addList("Measurement", "selectedMeasurementName", selectedMeasurementNamesList, "Select observation measurement for property inspection.");
                observationMeasurementsEntry.onChanged += OnUpdateSelectedObservationMeasurement;
            }
        }

        /// <summary>
        /// Runs after the grid has written selectedMeasurementName. It keeps the container's
        /// selected index in step with the chosen name.
        /// </summary>
        private void OnUpdateSelectedObservationMeasurement() {
            var index = FindSelectedMeasurementIndex();
            surveyObservationContainer.SelectedObservationIndex = index;
        }

        /// <summary>
        /// List.FindIndex returns -1 when the current name is not in the list.
        /// </summary>
        protected int FindSelectedMeasurementIndex() {
            return selectedMeasurementNamesList.FindIndex(x => x == selectedMeasurementName);
        }

        /// <summary>
        /// Filtering must come first so the container matches the filter before the name list and
        /// selection are rebuilt from it.
        /// </summary>
        protected void UpdateObservationMeasurementsSelectionsComboList() {
            PerformMeasurementFiltering();
            UpdateSelectedMeasurementAndNameFromFilter();
        }

        /// <summary>
        /// Without imports nothing happens. Individual mode rebuilds one measurement per selected
        /// import, and any other filter replaces them with the single filtered measurement from the
        /// network container.
        /// </summary>
        private void PerformMeasurementFiltering() {
            if (geodeticNetworkContainer.CountTotal <= 0) {
                return;
            }
            if (MeasurementsFilter == MeasurementsFilterTypes.IndividualMeasurements) {
                AdjustObservationMeasurementsFromSelected(MeasurementsFilter, geodeticNetworkContainer, GetProject());
                return;
            }

            FilterObservationMeasurementsBy(MeasurementsFilter, geodeticNetworkContainer, GetProject());
        }

        protected void FilterObservationMeasurementsBy(MeasurementsFilterTypes filter, GeodeticNetworkObservationContainer observationContainer, Move3Project project) {
            var filteredMeasurement = observationContainer.GetFilteredMeasurement(filter);
            surveyObservationContainer.UpdateFilteredObservationFrom(filteredMeasurement, filter, project);
        }

        /// <summary>
        /// The filtered name list must be non-empty here, because First is taken when the old name
        /// is missing. The dirty flag and Refresh update the tree label afterwards.
        /// </summary>
        protected void UpdateSelectedMeasurementAndNameFromFilter() {
            selectedMeasurementNamesList = geodeticNetworkContainer.GetSelectedMeasurementNamesList(MeasurementsFilter);
            if (!selectedMeasurementNamesList.Contains(selectedMeasurementName)) {
                selectedMeasurementName = selectedMeasurementNamesList.First();
            }
            surveyObservationContainer.SelectedObservationIndex = FindSelectedMeasurementIndex();
            treeNodeInfoIsDirty = true;
            Refresh(this);
        }

        /// <summary>
        /// Returns true immediately when both points are already resolved, and false when fewer
        /// than two points exist. Otherwise it fills unassigned ends with the first and second
        /// point through the name setters, and returns true even if those setters did not resolve a
        /// point.
        /// </summary>
        protected bool PerformDefaultAssignmentOfFromAndToPoints() {
            if (_nmSurveyPointFrom != null && _nmSurveyPointTo != null) {
                return true;
            }

            var pointGuidsNames = GetSurveyPointGuidNameList();
            if (pointGuidsNames.Count < 2) {
                return false;
            }

            var pointNameList = GetSurveyPointGuidNameList().Select(x => x.Item2).ToList();

            if (_fromPoint.Item1 == Guid.Empty) {
                _fromPoint = pointGuidsNames.First();
                FromPointName = _fromPoint.Item2;
            }
            if (_toPoint.Item1 == Guid.Empty) {
                _toPoint = pointGuidsNames[1];
                ToPointName = _toPoint.Item2;
            }

            return true;
        }

        public override void OnDelete(object sender, EventArgs e) {
            base.OnDelete(sender, e);
        }

        /// <summary>
        /// Returns both end Guids in from-then-to order, including unassigned ones.
        /// </summary>
        public List<Guid> GetSurveyPointGuidList() {
            var pointGuidNames = new List<Guid>() {
                _fromPoint.Item1, _toPoint.Item1
            };
            return pointGuidNames;
        }

        /// <summary>
        /// Yields an empty list instead of null when there is no project parent. Callers can then
        /// test Count, as GetDynamicGrid does with its check for fewer than two.
        /// </summary>
        protected List<Tuple<Guid, string>> GetSurveyPointGuidNameList() {
            var selectableSelector = getParent<NmMove3Project>();
            return selectableSelector?.GetSurveyPointGuidNameList() ?? new List<Tuple<Guid, string>>();
        }

        /// <summary>
        /// Imported mode re-runs filtering and selection. Manual mode only re-reads the names and
        /// selection from the local container.
        /// </summary>
        protected void RefreshObservationMeasurements() {
            if (geodeticNetworkContainer.HasObservations) {
                UpdateObservationMeasurementsSelectionsComboList();
            }
            else {
                selectedMeasurementNamesList = surveyObservationContainer.GetMeasurementNamesList();
                selectedMeasurementName = surveyObservationContainer.GetSelectedMeasurementName();
            }
        }

        /// <summary>
        /// The sequence of calls must be identical when saving and loading: base, network
        /// container, observation container, two Guids, then two names. When saving, reading
        /// FromPointName and ToPointName may first resync a stale name.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser) {
            base.Serialize(ser);
            geodeticNetworkContainer.Serialize(ser);
            surveyObservationContainer.Serialize(ser);

            string tmpFromPointName = string.Empty;
            Guid tmpFromPointGuid = Guid.Empty;
            string tmpToPointName = string.Empty;
            Guid tmpToPointGuid = Guid.Empty;
            if (ser.IsSaving()) {
                tmpFromPointName = FromPointName;
                tmpToPointName = ToPointName;
                tmpFromPointGuid = _fromPoint.Item1;
                tmpToPointGuid = _toPoint.Item1;
            }
            ser.SerializeGuid(ref tmpFromPointGuid, "FromPointGuid", Guid.Empty);
            ser.SerializeGuid(ref tmpToPointGuid, "ToPointGuid", Guid.Empty);
            ser.SerializeString(ref tmpFromPointName, "FromPointName", string.Empty);
            ser.SerializeString(ref tmpToPointName, "ToPointName", string.Empty);
            // These assignments run in both directions; when saving they store back the values
            // just written.
            _fromPoint = new Tuple<Guid, string>(tmpFromPointGuid, tmpFromPointName);
            _toPoint = new Tuple<Guid, string>(tmpToPointGuid, tmpToPointName);
            // On load, the name setters re-resolve the cached points and reset the depths.
            // ObservationName is then set from Label, which renames the measurements through the
            // container.
            if (ser.IsLoading()) {
                FromPointName = _fromPoint.Item2;
                ToPointName = _toPoint.Item2;
                ObservationName = Label;
            }
        }

        /// <summary>
        /// Resolves a type name in three stages: first Type.GetType, then each assembly already
        /// loaded in the AppDomain, then assemblies referenced by those, loaded on demand. Load
        /// failures are swallowed, and the method returns null when no stage finds the type.
        /// </summary>
        private static Type GetTypeFrom(string valueType) {
            var t = Type.GetType(valueType);
            if (t != null) {
                return t;
            }

            try {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var item in assemblies) {
                    t = item.GetType(valueType);
                    if (t != null) {
                        break;
                    }
                }
                if (t != null) {
                    return t;
                }
                var loadedAssemblyList = assemblies.ToList();
                foreach (var assembly in assemblies) {
                    var assemblyList = assembly.GetReferencedAssemblies();
                    foreach (var referencedAssemblyName in assemblyList) {
                        var found = loadedAssemblyList.All(x => x.GetName() != referencedAssemblyName);
                        if (!found) {
                            try {
                                var loadedAssembly = Assembly.Load(referencedAssemblyName);
                                t = loadedAssembly.GetType(valueType);
                                if (t != null) {
                                    break;
                                }
                                loadedAssemblyList.Add(loadedAssembly);
                            }
                            catch {
                                // ignored
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                // ignored
            }
            return t;
        }

        /// <summary>
        /// Both lists are written as semicolon-separated text using the invariant culture. Times
        /// use the fixed format string in both directions. A value that fails to parse on load
        /// becomes double.NaN instead of throwing.
        /// </summary>
        private static void SerializeDateTimeAndValueLists(Alvetro.Common.ESerializer.ESerializer ser, List<DateTime> dateTimeList, List<double> valueList) {
            var dateTimeFormatStr = "yyyy/MM/dd hh:mm:ss.fff";

            ser.SerializeList(ref dateTimeList, "ObservationDateTimeList",
                (time) => time.ToString(dateTimeFormatStr, CultureInfo.InvariantCulture),
                (s1) => DateTime.ParseExact(s1, dateTimeFormatStr, CultureInfo.InvariantCulture, DateTimeStyles.None), ';');
            ser.SerializeList(ref valueList, "ObservationDataList", (d) => d.ToString(CultureInfo.InvariantCulture),
                (s1) => double.TryParse(s1, NumberStyles.Float, CultureInfo.InvariantCulture, out double val) ? val : double.NaN
                , ';');
        }

        /// <summary>
        /// The box covers both end positions. It is built from the cached points only and does not
        /// try to resolve them.
        /// </summary>
        public override Alvetro.Common.MGeometry.EBoundingBox GetBoundingBox() {
            var fromPos = _nmSurveyPointFrom?.GetPositionEND_cm();
            var toPos = _nmSurveyPointTo?.GetPositionEND_cm();
            var bb = new Alvetro.Common.MGeometry.EBoundingBox();
            bb.Add(fromPos);
            bb.Add(toPos);
            return bb;
        }

        /// <summary>
        /// Stores the symbol and error-ellipse options. The first argument is stored as the
        /// observations flag.
        /// </summary>
        public void SetDrawDrawStatisticSymbols(bool bDrawStatisticSymbolsForStations, int iErrorEllipseScaleFactor, bool bDrawErrorEllipseAxis) {
            _bDrawStatisticSymbolsForObservations = bDrawStatisticSymbolsForStations;
            _bDrawErrorEllipseAxis = bDrawErrorEllipseAxis;
            _iErrorEllipseScaleFactor = iErrorEllipseScaleFactor;
        }

        protected bool DrawBeamIn2DProfile {
            get { return _bDrawBeamIn2DProfile; }
            set { _bDrawBeamIn2DProfile = value; }
        }

        public override void DrawGL(CaltaTec.GLParameters glp) {
            base.DrawGL(glp);
            DrawSelectedSurveyObservation(glp);
        }

        /// <summary>
        /// Both ends are resolved lazily through the ref parameters, so the first draw can fill the
        /// cached points. The label is drawn at the centre of the box around both ends, translated
        /// relative to the camera target. Push and Pop keep that translation from affecting later
        /// drawing.
        /// </summary>
        protected void DrawSelectedSurveyObservation(CaltaTec.GLParameters glp) {
            var obsName = ObservationName;
            var observationLineWidth = getCurrentLineWidth(this, 1);
            var staPosENZ_cm = GetPositionFromSurveyPoint(_fromPoint.Item1, ref _nmSurveyPointFrom);
            var conPosENZ_cm = GetPositionFromSurveyPoint(_toPoint.Item1, ref _nmSurveyPointTo);
            // The parent NmSurveyObservationManager supplies the label and arrow switches, and no
            // null check is made on it.
            var project = getParent<NmSurveyObservationManager>();
            bool drawNameLabel = project.ShowNetworkGridLabels;
            bool drawObsDirectionArrow = project.ShowNetworkGridDirectionArrow;
            CaltaTec.eGl.PushMatrix();
            if (conPosENZ_cm != null) {
                var color = getColor();
                Helper.GlpHelper.DrawLineWithDirection(glp, color, staPosENZ_cm, conPosENZ_cm, observationLineWidth, drawObsDirectionArrow);
            }
            if (drawNameLabel && !string.IsNullOrEmpty(obsName)) {
                var cameraCenter_cm = glp.Camera.TargetENZ_cm;
                var bb = new Alvetro.Common.MGeometry.EBoundingBox();
                bb.Add(staPosENZ_cm);
                bb.Add(conPosENZ_cm);
                Alvetro.Common.MGeometry.EVector3D stationCenter_cm = bb.Center;
                CaltaTec.eGl.glTranslate(stationCenter_cm.x - cameraCenter_cm.x, stationCenter_cm.y - cameraCenter_cm.y, stationCenter_cm.z - cameraCenter_cm.z);
                glp.DrawString(obsName, 2, 0);
            }
            CaltaTec.eGl.PopMatrix();
        }

        /// <summary>
        /// Checks are made in priority order: selected, then deactivated, then related to a
        /// selected end point when the point manager's ShowRelatedObservations is on, else the
        /// network colour. Example: a selected but deactivated observation gets the selection
        /// colour.
        /// </summary>
        private System.Drawing.Color getColor() {
            var move3ProjectConfig = GetProject().GetConfigDisplay();
            if (IsSelected()) {
                return move3ProjectConfig.SurveyObservationSelectionColor;
            }
            if (IsDeactivated()) {
                return move3ProjectConfig.SurveyObservationDeactivatedColor;
            }
            if ((GetDataModel().isSelected(_nmSurveyPointFrom) || GetDataModel().isSelected(_nmSurveyPointTo)) && getParent<NmMove3Project>().getSelectable<NmSurveyPointManager>().ShowRelatedObservations) {
                return move3ProjectConfig.SurveyPointSelectionColor;
            }
            return move3ProjectConfig.SurveyNetworkColor;
        }

        protected abstract bool IsDeactivated();

        public override void DrawTransparentGL(CaltaTec.GLParameters glp) {
            base.DrawTransparentGL(glp);
        }

        /// <summary>
        /// The point is looked up only while the cached reference is null, and success is written
        /// back to the caller's field. An unresolved point yields a vector of NaN components rather
        /// than null.
        /// </summary>
        private Alvetro.Common.MGeometry.EVector3D GetPositionFromSurveyPoint(Guid pointGuid, ref NmSurveyPoint surveyPoint) {
            if (surveyPoint == null) {
                if (GetSurveyPoint(pointGuid, out NmSurveyPoint nmSurveyPoint)) {
                    surveyPoint = nmSurveyPoint;
                }
            }
            if (surveyPoint != null) {
                return new Alvetro.Common.MGeometry.EVector3D(surveyPoint.GetCenterPositionENZ_cm());
            }
            return new Alvetro.Common.MGeometry.EVector3D(double.NaN, double.NaN, double.NaN);
        }

        /// <summary>
        /// Returns false with a null point when there is no project parent or when the Guid does
        /// not match a known point.
        /// </summary>
        private bool GetSurveyPoint(Guid surveyPointGuid, out NmSurveyPoint nmSurveyPoint) {
            var project = getParent<NmMove3Project>();
            if (project != null) {
                nmSurveyPoint = project.GetSurveyPointFromGuid(surveyPointGuid);
                return nmSurveyPoint != null;
            }
            nmSurveyPoint = null;
            return false;
        }

        /// <summary>
        /// Polls both cached points up to maxIterations times, sleeping 200 ms between checks. With
        /// the default of 5 this blocks the calling thread for about one second before returning
        /// false.
        /// </summary>
        protected bool AreSurveyPointsFromToAllocated(int maxIterations = 5) {
            var iterations = 0;
            var foundAllocations = false;
            while (iterations < maxIterations) {
                foundAllocations = _nmSurveyPointFrom != null && _nmSurveyPointTo != null;
                if (foundAllocations) {
                    return true;
                }
                System.Threading.Thread.Sleep(200);
                ++iterations;
            }
            return foundAllocations;
        }

        /// <summary>
        /// Hit testing uses only the cached points and returns null when either is unresolved. A
        /// two-vertex polyline is tested along its length.
        /// </summary>
        public override CaltaTec.TouchedObject GetMouseTouchPoint(CaltaTec.GLParameters glp) {
            var fromPoint = _nmSurveyPointFrom;
            var toPoint = _nmSurveyPointTo;
            if (fromPoint == null || toPoint == null) {
                return null;
            }
            var fromPos = fromPoint.GetCenterPositionENZ_cm();
            var toPoint_cm = toPoint.GetCenterPositionENZ_cm();
            if (fromPos == null || toPoint_cm == null) {
                return null;
            }
            var poly = new CaltaTec.EPolyline3D(new List<Alvetro.Common.MGeometry.EVector3D>() {
                fromPos,
                toPoint_cm
            }, 0.01);
            var touchPoint = poly.TouchAlong(glp);
            return touchPoint != null ? new CaltaTec.TouchedObject(touchPoint, this, null) : null;
        }

        /// <summary>
        /// Station indices of both ends are read first. The whole adjustment collection is then
        /// scanned: relative ellipses are matched on the index pair, while test and data-snooping
        /// summaries are matched on the selected measurement's ObservationIndex against
        /// _iIdxNoBase1. A later match overwrites an earlier one, and entries that never match
        /// leave the previous values in place.
        /// </summary>
        public virtual void RefreshStatistics() {
            var surveyPointManager = getParent<NmMove3Project>().GetNmSurveyPointManager();
            if (surveyPointManager == null) {
                return;
            }
            var point1 = surveyPointManager.GetSurveyPointFromGuid(_fromPoint.Item1);
            var point2 = surveyPointManager.GetSurveyPointFromGuid(_toPoint.Item1);
            var point1Idx = point1.GetSurveyPoint().StationPointIndex;
            var point2Idx = point2.GetSurveyPoint().StationPointIndex;
            var adjAnalyseData = GetProject().GetAdjustmentContainer().SurveyDataObjectCollection;
            int count = adjAnalyseData.Count;
            for (int i = 0; i < count; i++) {
                var ielem = adjAnalyseData[i];
                if (ielem is ISurveyRelativeEllipse) {
                    var tmp = new NaviModel.MOVE3.Helper.ErrorEllipseStatistics();
                    int obsIdx1 = -1;
                    int obsIdx2 = -1;
                    (ielem as ISurveyRelativeEllipse)?.GetRelativeEllipse(ref obsIdx1, ref obsIdx2, ref tmp._dMajorAxis, ref tmp._dMinorAxis, ref tmp._dPhi, ref tmp._dRadiusCriterionCircle, ref tmp._dRelativeHeightSD);
                    // Only the from-to order matches. An ellipse reported with the indices swapped
                    // is not taken.
                    if (point1Idx == obsIdx1 && point2Idx == obsIdx2) {
                        _errorEllipseRelativeObs = tmp;
                    }
                }
                else if (ielem is ISurveyTestSummary) {
                    var tmp = new NaviModel.MOVE3.Helper.TestSummary();
                    (ielem as ISurveyTestSummary)?.GetTestSummary(ref tmp._iIdxNoBase1, ref tmp._iObsTypeMove3, ref tmp._iObsNumberMove3, ref tmp._iDimension, ref tmp._dTestValue, ref tmp._dTestFactor, ref tmp._dRedundancyNumberObs, ref tmp._dEstimationError);
                    if (GetSelectedObservation().ObservationIndex == tmp._iIdxNoBase1) {
                        _testSummary = tmp;
                    }
                }
                else if (ielem is ISurveyDataSnoopingSummary) {
                    var obs = ielem as ISurveyDataSnoopingSummary;
                    var tmp = new NaviModel.MOVE3.Helper.DataSnoopingSummary();
                    obs?.GetDataSnoopingSummary(ref tmp._iIdxNoBase1, ref tmp._iObsTypeMove3, ref tmp._iObsNumberMove3, ref tmp._iDimension, ref tmp._dTestValue, ref tmp._dTestFactor, ref tmp._dRedundancyNumberObs, ref tmp._dEstimationError, ref tmp._dFTest);

                    if (GetSelectedObservation().ObservationIndex == tmp._iIdxNoBase1) {
                        _dataSnoopingSummary = tmp;
                    }
                }
            }
        }

        /// <summary>
        /// Both names must be non-empty. If either is missing, neither end is changed.
        /// </summary>
        public virtual void AssignFromToStationNames(string fromStationName = null, string toStationName = null) {
            var hasFromPoint = !string.IsNullOrEmpty(fromStationName);
            var hasToPoint = !string.IsNullOrEmpty(toStationName);
            if (!hasFromPoint || !hasToPoint) {
                return;
            }
            FromPointName = fromStationName;
            ToPointName = toStationName;
        }

        /// <summary>
        /// Replaces the whole imported container with one built from the new data and selection.
        /// The local measurements are then rebuilt under the current filter.
        /// </summary>
        public virtual void AddGeodeticNetworkMeasurements(List<Alvetro.GeodeticNetworks.Readers.IGeodeticNetworkObservationMeasurement> observationDataList, List<int> observationDataSelectedList, Move3Project project) {
            geodeticNetworkContainer = new GeodeticNetworkObservationContainer(observationDataList, observationDataSelectedList);
            AdjustObservationMeasurementsFromSelected(MeasurementsFilter, geodeticNetworkContainer, project);
        }

        private void AdjustObservationMeasurementsFromSelected(MeasurementsFilterTypes filterSelected, GeodeticNetworkObservationContainer observationContainer, Move3Project project) {
            surveyObservationContainer.AdjustObservationMeasurementsFromSelected(filterSelected, observationContainer, project);
        }

        protected bool HasImportedMeasurements {
            get { return geodeticNetworkContainer.HasObservations; }
        }

        /// <summary>
        /// Assigns the station names first, then applies the default uncertainty from the project's
        /// configuration.
        /// </summary>
        public void Initialize(Move3Project move3Project, string fromStationName = null, string toStationName = null) {
            AssignFromToStationNames(fromStationName, toStationName);
            AssignDefaultUncertainty(move3Project.GetConfig());
        }

        public abstract int AddToProject(Move3Project m3Project);

        public abstract void AssignDefaultUncertainty(Move3Config config);

        /// <summary>
        /// Only dimensions 1 to 3 are passed on; any other value is ignored silently.
        /// </summary>
        protected void SetDimensionAll(int dimension) {
            if (dimension >= 1 && dimension <= 3) {
                surveyObservationContainer.SetDimensionAll(dimension);
            }
        }

        /// <summary>
        /// Sets the dirty flag so the label and bulb are rebuilt on the next GetTreeNodeInfo call.
        /// </summary>
        protected void SetDeselectionDistanceAll(move3DeselectionType deselectionType) {
            surveyObservationContainer.SetDeselectionDistanceAll(deselectionType);
            treeNodeInfoIsDirty = true;
        }
    }
}
