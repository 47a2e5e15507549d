/*
 * Builds a set of cross-sections ("slices") that cross a chosen alignment polyline at regular KP
 * steps, collects survey points in a thin corridor around each one, and shows them one at a time
 * in a docked scan selector form. Building from a line opens a settings dialog. GetRoundedLine
 * then samples positions at multiples of the KP interval, and Geometry.CreatePerpendicularLines
 * turns each position into a cross-section line; a slice is kept only if it lies inside the
 * survey's bounding box. On project load, Notify rebuilds the slices from the saved settings and
 * reapplies per-slice selection flags that Serialize wrote to a side file. Navigation moves
 * m_iSelectedCacheIndexListItem through m_vIndexCacheList, which has one entry per slice in
 * _Profiles order, and the timer keeps that selection following the camera target.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using SelroNor;
using Alvetro.Utils;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.Profiles;
using static NaviModel.Profiles.ScanSetSelectorForm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using EGraphics = Alvetro.Utils.GraphicsWrapper;
using static WeifenLuo.WinFormsUI.Docking.DockState;
using NaviModel.Runline;
using NaviModel.ProjectTree;

namespace NaviModel.PointSlice
{
    public class SliceProfile : EProfile, ProfileSet, IScanSelectProfile
    {
        /// <summary>
        /// Stores the KP and selection state of one slice so they can be saved to the side file
        /// with BinaryFormatter, which needs the Serializable attribute. Notify matches restored
        /// flags to slices by list position, not by Kp.
        /// </summary>
        [System.Serializable]
        public class ScanSetSelectionFlag
        {
            private bool m_bIsSelected;
            private double m_dKp = Double.MinValue;

            public ScanSetSelectionFlag(double dKp, bool bSelected)
            {
                m_dKp = dKp;
                m_bIsSelected = bSelected;
            }
            public double Kp
            {
                get { return m_dKp; }
                set { m_dKp = value; }
            }

            public bool IsSelected
            {
                get { return m_bIsSelected; }
                set { m_bIsSelected = value; }
            }

        }

        #region Instance Variables

        /// <summary>
        /// Restored from the project in Serialize, so the side-file name built from it stays the
        /// same across save and load.
        /// </summary>
        private string m_sGUID = NewDateTimeID();

        public static string s_GetTypeName() { return "PointSliceSet"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        


        /// <summary>
        /// Used with _RestrictionLine to wrap slices in RestrictionProfile. It is zero while no
        /// restriction is set.
        /// </summary>
        private double _RestrictionDistance = 0;
        /// <summary>
        /// Width in metres of each cross-section line. getProfilePath also uses it for the plotted
        /// x range (±width) and for the path endpoints (half the width on each side).
        /// </summary>
        private double _PointSliceWidth_m = 20;
        /// <summary>
        /// Thickness in metres. It is passed to createCorridor in centimetres (×100) to bound the
        /// points gathered for each slice.
        /// </summary>
        private double _PointSliceThickness_m = 0.05;
        /// <summary>
        /// KP step between slice positions. The first and last positions are rounded to multiples
        /// of this step, so it must be positive for GetRoundedLine to end.
        /// </summary>
        private double _DistanceBetweenPointSlices_Kp = 0.001;
        /// <summary>
        /// Index into the list of alignment lines chosen in the dialog. It is saved with the
        /// project, and Notify uses it to pick the line again from a freshly gathered list, so the
        /// result depends on that list having the same order.
        /// </summary>
        private int _index = 0;
        
        private List<ENMSelectable> m_vAlignmentLines = new List<ENMSelectable>();
        private CurvedAxis _RestrictionLine;
        /// <summary>
        /// The current slice. It indexes both _Profiles and m_vIndexCacheList, which line up
        /// because GetCacheIndexList builds exactly one entry per slice in order.
        /// </summary>
        private int m_iSelectedCacheIndexListItem;
        /// <summary>
        /// Survey whose bounding box limits which slices are kept and whose points fill them.
        /// </summary>
        private DBSurvey m_oSelectedSurvey;
        /// <summary>
        /// Slices in the order their positions were sampled, from the rounded start KP upwards.
        /// </summary>
        private readonly List<PointSlice> _Profiles = new List<PointSlice>();

        /// <summary>
        /// Created on demand by LaunchScanSelector and reused. OnRemoved closes it and sets it back
        /// to null.
        /// </summary>
        private ScanSetSelectorForm _ScanSelectorForm;

        /// <summary>
        /// Full path of the selection side file. Serialize sets it on both save and load.
        /// </summary>
        private string m_sScanSetSelectionFile = string.Empty;
        /// <summary>
        /// Null until Notify or GetCacheIndexList builds it. The navigation methods and
        /// getProfilePath index it directly.
        /// </summary>
        private List<ScanProfileCache.CacheIndexType> m_vIndexCacheList = null;
        /// <summary>
        /// Rebuilt from m_vIndexCacheList on every save, and replaced by the file contents on
        /// project load.
        /// </summary>
        private List<ScanSetSelectionFlag> m_bScanSetSelectionFlagsList = new List<ScanSetSelectionFlag>(); 
        /// <summary>
        /// Last camera target that counted as a move. CurrentTargetPositionHasMoved compares
        /// against it.
        /// </summary>
        private EVector3D m_vCurrentPosInCmLast = new EVector3D();
        private EVector3D m_vSelectedScanPosition = new EVector3D();
        /// <summary>
        /// When set, the next OnTimer call moves the camera target to m_vSelectedScanPosition and
        /// clears the flag.
        /// </summary>
        private bool m_bSelectedScanPositionIsDirty = false;

        /// <summary>
        /// The line the slices were built along. When it is an NMRunline, getProfilePath uses it to
        /// orient each slice's plane.
        /// </summary>
        private ENMSelectable m_AlignmentLine;

        #endregion


        #region Constructor

        public SliceProfile()
        {
            EModel.Name = "Slice Profile";
            m_sGUID = NewDateTimeID();
        }

        /// <summary>
        /// Picks the active survey only when its index is within range. It then opens the settings
        /// dialog, which may leave _Profiles empty if the user cancels or the input is rejected.
        /// </summary>
        public SliceProfile(List<ENMSelectable> lines) : this()
        {
            m_vAlignmentLines = lines;
            int iActiveIndex;
            List<DBSurvey> surveys = ScanProfile.GetSurveyList(out iActiveIndex);
            if (surveys.Count > 0 && surveys.Count > iActiveIndex && iActiveIndex >= 0)
            {
                m_oSelectedSurvey = surveys[iActiveIndex];
            }
            OnNewSliceFromLine(m_vAlignmentLines);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Produces a 14-digit string: year (4 digits), then month, day, hour, minute and second (2
        /// digits each, zero-padded). It has second resolution.
        /// </summary>
        private static string NewDateTimeID()
        {
            DateTime now = DateTime.Now;
            return now.Year.ToString("0000") +
                   now.Month.ToString("00") +
                   now.Day.ToString("00") +
                   now.Hour.ToString("00") +
                   now.Minute.ToString("00") +
                   now.Second.ToString("00");
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// True only when at least one slice was built and a survey is attached.
        /// </summary>
        public bool Validate()
        {
            return _Profiles.Any() && m_oSelectedSurvey != null;
        }

        /// <summary>
        /// Each SerializeX call reads or writes its field by reference under the given key,
        /// depending on direction, and takes a default for missing keys. The key names must stay as
        /// they are to read projects already saved.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref m_sGUID, "GUID", NewDateTimeID());
            ser.SerializeInt(ref _index, "index", 0);
            ser.SerializeDouble(ref _PointSliceWidth_m, "_PointSliceWidth_m", 20);
            ser.SerializeDouble(ref _PointSliceThickness_m, "_PointSliceThickness_m", 0.05);
            ser.SerializeDouble(ref _DistanceBetweenPointSlices_Kp, "numberOfPointsToFitCircle", 1.0);
            

            // On save, the flags are rebuilt from the current cache list, only the side file name
            // is written into the project, and the flags go to that file in the profiles folder.
            if (ser.IsSaving())
            {
                if (m_bScanSetSelectionFlagsList == null)
                    ECrashLog.sLogMessage("Tried to clear a null list");

                m_bScanSetSelectionFlagsList.Clear();
                // The file name is built from the survey name plus the GUID. Without
                // m_oSelectedSurvey the survey name part is left empty.
                string sSliceSelectionFileName = this.m_oSelectedSurvey?.EModel.Name + ".SliceProfileScanSelector." + m_sGUID;
                // The stored name has no folder or extension. Both the save and load paths add
                // ProfilesManager's folder and fileExtension at run time.
                ser.SerializeString(ref sSliceSelectionFileName, "SliceSetSelectionFile", string.Empty);
                m_sScanSetSelectionFile = Path.Combine(ProfilesManager.GetFolderPath(true), sSliceSelectionFileName + ProfilesManager.fileExtension);

                // If no cache list has been built yet, an empty flag list is written.
                if (m_vIndexCacheList != null)
                foreach (ScanProfileCache.CacheIndexType cacheIndexItem in m_vIndexCacheList)
                {
                    m_bScanSetSelectionFlagsList.Add(new ScanSetSelectionFlag(cacheIndexItem.dKPAlongTrack, cacheIndexItem.Selected));
                }
                SaveScanSetSelectionList(m_sScanSetSelectionFile, m_bScanSetSelectionFlagsList);
            }
            // On load only the path is restored. The file itself is read in Notify on
            // OnNewProjectLoaded, once surveys and lines are available.
            if (ser.IsLoading())
            {
                string sSliceSelectionFileName = string.Empty;
                ser.SerializeString(ref sSliceSelectionFileName, "SliceSetSelectionFile", string.Empty);
                m_sScanSetSelectionFile = Path.Combine(ProfilesManager.GetFolderPath(true), sSliceSelectionFileName + ProfilesManager.fileExtension);
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file. Only IOException is caught: it is logged
        /// and false is returned. Serialize does not check the result.
        /// </summary>
        private bool SaveScanSetSelectionList(string sScanSetSelectionFile, List<ScanSetSelectionFlag> scanSetSelectionFlagsList)
        {
            
            try
            {
                using (Stream stream = File.Open(sScanSetSelectionFile, FileMode.Create))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(stream, scanSetSelectionFlagsList);
                }
            }
            catch (IOException e)
            {
                ECrashLog.sLogMessage("Failure saving scan slice selections to file: " + sScanSetSelectionFile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the caller's list through ref only when deserialization succeeds. On
        /// IOException or SerializationException, which includes types the binder rejects, it logs
        /// the failure and returns false before the assignment, so the caller's list is left
        /// untouched.
        /// </summary>
        private bool LoadScanSetSelectionList(string sScanSetSelectionFile, ref List<ScanSetSelectionFlag> scanSetSelectionFlagsList)
        {
            try
            {
                using (Stream stream = File.Open(sScanSetSelectionFile, FileMode.Open))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // Set before Deserialize so that every type name met in the stream goes
                    // through ScanSetSelectionBinder.
                    binaryFormatter.Binder = new ScanSetSelectionBinder();
                    scanSetSelectionFlagsList = (List<ScanSetSelectionFlag>)binaryFormatter.Deserialize(stream);
                }
            }
            catch (IOException e)
            {
                ECrashLog.sLogMessage("Failure loading persisted set of scan slice selections from file: " + sScanSetSelectionFile);
                return false;
            }
            catch (SerializationException)
            {
                ECrashLog.sLogMessage("Failure loading persisted set of scan slice selections from file: " + sScanSetSelectionFile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only lets the scan selection list and its flags be read back.
        /// </summary>
        private sealed class ScanSetSelectionBinder : SerializationBinder
        {
            /// <summary>
            /// Matches the full name of the flag type and its array form exactly, and matches the
            /// generic List by prefix because its name carries the assembly-qualified argument. The
            /// array case is needed because List&lt;T&gt; serializes its items as a T[]. Any other
            /// name throws, and LoadScanSetSelectionList catches that.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string flagTypeName = typeof(ScanSetSelectionFlag).FullName;
                if (typeName == flagTypeName)
                    return typeof(ScanSetSelectionFlag);
                if (typeName == flagTypeName + "[]")
                    return typeof(ScanSetSelectionFlag[]);
                if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[" + flagTypeName + ",", StringComparison.Ordinal))
                    return typeof(List<ScanSetSelectionFlag>);
                throw new SerializationException("Unexpected type in scan slice selection file: " + typeName);
            }
        }



        /// <summary>
        /// Only OnNewProjectLoaded is handled here. It reloads the saved flags, collects the
        /// alignment lines and active survey again, rebuilds the slices from the saved width,
        /// thickness, interval and line index, reapplies the flags, and opens the selector if any
        /// slice exists.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // If the file is missing, the flag list keeps its current contents, which is empty
                // for a new instance. The later count check then logs a mismatch whenever slices
                // exist.
                if (File.Exists(m_sScanSetSelectionFile))
                {
                    LoadScanSetSelectionList(m_sScanSetSelectionFile, ref m_bScanSetSelectionFlagsList);
                }

                // Every single-line polyline in the data model is a candidate. The saved _index
                // picks one of them.
                m_vAlignmentLines = GlobalSingleton.DataModel.GetPolyLineObjects<ENMSelectable>(x => x.isSingleLine).ToList();
                int iActiveIndex;
                List<DBSurvey> surveys = ScanProfile.GetSurveyList(out iActiveIndex);
                if (surveys.Count > 0 && iActiveIndex >= 0)
                {
                    m_oSelectedSurvey = surveys[iActiveIndex];
                }

                // Stops with a logged error when the saved index is outside the line list. No
                // slices are built in that case.
                if ((m_vAlignmentLines.Count <= _index) || (m_vAlignmentLines.Count == 0))
                {
                    GlobalSingleton.LogError("Slice profile has no valid line to alignment with");
                    return;
                }

                m_AlignmentLine = m_vAlignmentLines[_index];

                var polyline = m_AlignmentLine.getPolylines(null).getPoints();
                if (polyline == null)
                {
                    ECrashLog.sLogMessage("Tried to use LING (First()) on a null object");
                    return;
                }

                // Same sampling as OnNewSliceFromLine. For example, with an interval of 0.001, a
                // line starting at KP 1.2346 gives a first slice at KP 1.235.
                var line = GetRoundedLine(
                    polyline,
                    GetRoundedKP(polyline.First(), _DistanceBetweenPointSlices_Kp),
                    GetRoundedKP(polyline.Last(), _DistanceBetweenPointSlices_Kp),
                    _DistanceBetweenPointSlices_Kp);

                // Gives one cross-section line per sampled point. Unlike OnNewSliceFromLine, this
                // path places each slice at the average of its own points instead of pairing it
                // with line[i].
                var result = Geometry.CreatePerpendicularLines(
                    polyline,
                    _PointSliceWidth_m,
                    line);

                if (m_oSelectedSurvey != null)
                {
                    foreach (var points in result.Where(IsValidLine))
                    {
                        // The average is in metres, and ×100 gives centimetres, the unit the
                        // bounding box check and plane.m_P use here.
                        var average = new EVector3D(points.Average(x => x.x), points.Average(x => x.y), points.Average(x => x.z)) * 100.0;
                        if (m_oSelectedSurvey.GetBoundingBox().Contains2D(average))
                        {
                            // Fits a vertical plane through the cross-section points, then moves
                            // its reference point to the centimetre average so the slice centre is
                            // on this line.
                            var plane = new EPlane(points, EPlane.FitMethod.leastSquareFitSVD2DVertical);
                            plane.m_P = average;
                            
                            _Profiles.Add(new PointSlice(GetFullData(points, _PointSliceThickness_m, m_oSelectedSurvey),
                                GetSimpleData_cm(points, _PointSliceThickness_m, m_oSelectedSurvey),
                                plane));
                            m_thickness = _PointSliceThickness_m;
                        }
                    }

                    /// synchronize list of selected scans from selected alignment with 
                    /// the scan selection from persisited files if they exist
                    m_vIndexCacheList = GetCacheIndexList();

                    // Flags are applied by position, and only when the counts match. If the slice
                    // count differs, each entry keeps the selection its constructor gave it and an
                    // error is logged.
                    if (m_vIndexCacheList.Count == m_bScanSetSelectionFlagsList.Count)
                    {
                        int i = 0;
                        foreach (var cacheIndexItem in m_vIndexCacheList)
                        {
                            cacheIndexItem.Selected = m_bScanSetSelectionFlagsList[i].IsSelected;
                            i++;
                        }
                    }
                    else
                    {
                        GlobalSingleton.LogError("Index mismatch during load of persisted scan slice selections for survey " + this.m_oSelectedSurvey.GetName());
                    }
                }

                if (_Profiles.Any())
                {
                    LaunchScanSelector();
                }
            }
        }

        /// <summary>
        /// Returns every slice, whether or not its flag is selected. When a restriction line is
        /// set, each slice is wrapped lazily in a new RestrictionProfile on every enumeration.
        /// </summary>
        public IEnumerable<Profile> GetSelectedProfiles()
        {
            if (_RestrictionLine != null)
            {
                return _Profiles.Select(x => new RestrictionProfile(_RestrictionLine, _RestrictionDistance, x));
            }
            return _Profiles.Select(x => x);
        }

        /// <summary>
        /// Returns a page of slices. Skip and Take return fewer or no items when nStart + count
        /// goes past the end.
        /// </summary>
        public IEnumerable<Profile> GetPreviewProfiles(int nStart, int count)
        {
            if (_RestrictionLine != null)
            {
                return _Profiles.Skip(nStart).Take(count).Select(x => new RestrictionProfile(_RestrictionLine, _RestrictionDistance, x));
            }
            return _Profiles.Skip(nStart).Take(count).Select(x => x);
        }

        /// <summary>
        /// Returns the index of the slice whose centre is nearest to the camera target. OrderBy is
        /// stable, so ties go to the lowest index. Returns -1 when there are no slices.
        /// </summary>
        public int GetIndexForProfileAroundCameraTarget()
        {
            if (_Profiles.Count > 0)
            {
                return _Profiles.Select((x, i) => new Tuple<PointSlice, int>(x, i)).OrderBy(
                    x => Math.Abs(x.Item1.GetProfileCenterPoint_cm().Distance(GlobalSingleton.glp.Camera.TargetENZ_cm))).First().Item2;
            }
            return -1;
        }

        public string GetGUID()
        {
            return m_sGUID;
        }

        public EProfile GetProfile()
        {
            return this;
        }

        /// <summary>
        /// The line is given in centimetres, and dist is stored with it for RestrictionProfile.
        /// </summary>
        public void SetRestriction(List<EVector3D> line_cm, double dist)
        {
            _RestrictionLine = new CurvedAxis(line_cm, null);
            _RestrictionDistance = dist;
        }

        public void ResetRestriction()
        {
            _RestrictionLine = null;
            _RestrictionDistance = 0.0;
        }

        public int Count()
        {
            return _Profiles.Count;
        }

        /// <summary>
        /// Adds a separator and a "Scan Selector..." entry that reopens or refreshes the docked
        /// form.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add(new ToolStripSeparator());
            items.Add("Scan Selector...", null, OnScanSelector);
        }

        private void OnScanSelector(object sender, EventArgs e)
        {
            LaunchScanSelector();
        }

        /// <summary>
        ///  Checks if position has moved since last time
        /// the method was called and updates the stored position.
        /// </summary>
        /// <param name="newPosInCm"></param>
        /// <returns></returns>
        private bool CurrentTargetPositionHasMoved(EVector3D newPosInCm)
        {
            // The stored position is updated only when the distance exceeds 0.1. Small moves
            // therefore add up against the last stored point: two moves of 0.06 do not fire on the
            // first and fire on the second.
            if (m_vCurrentPosInCmLast.Distance(newPosInCm) > 0.1)
            {
                m_vCurrentPosInCmLast.set(newPosInCm);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Converts the target from cm to m, takes its KP, and scans the list for the smallest
        /// absolute KP difference. Strict &lt; keeps the first of equal candidates. For target KP
        /// 1.2034 and entries 1.202, 1.203, 1.204, the differences are 0.0014, 0.0004 and 0.0006,
        /// so index 1 is returned. An empty list gives 0.
        /// </summary>
        private int GetClosestScanIndex(EVector3D Position_cm, List<ScanProfileCache.CacheIndexType> scanList)
        {
            int scanIndexClosest = 0;
            int iIndexCounter = 0;
            double KPTargetPosition = GlobalSingleton.DataModel.GetKp(Position_cm*0.01);

            double minKpDistance = Double.MaxValue;

            foreach (var scanAtPositionInSetList in scanList)
            {
                double currentKPDistance = Math.Abs(KPTargetPosition - scanAtPositionInSetList.dKPAlongTrack);
                if (currentKPDistance < minKpDistance)
                {
                    minKpDistance = currentKPDistance;
                    scanIndexClosest = iIndexCounter;
                }
                iIndexCounter++;
            }
            return scanIndexClosest;
        }


        /// <summary>
        /// Compares target position with current scan selected.
        /// Updates the scan selector to the closest scan as the target moves
        /// also updates @see IProfileDraw draw components associated with
        /// the 2D profile.
        /// </summary>
        private void UpdateScanSelectorand2DProfile(ScanSetSelectorForm scanSelectorForm)
        {
            EVector3D currentTargetPosInCm = new EVector3D(GlobalSingleton.glp.Camera.TargetENZ_cm);
            // The move check runs first, so the stored position is updated even when no form is
            // open.
            if (!CurrentTargetPositionHasMoved(currentTargetPosInCm))
                return;

            if (scanSelectorForm == null)
                return;

            int scanIndexClosest = GetClosestScanIndex(currentTargetPosInCm, m_vIndexCacheList);

            // Also stops when the list is empty: the closest index is then 0, which equals Count.
            if (scanIndexClosest < 0 || scanIndexClosest >= m_vIndexCacheList.Count)
                return;
            m_iSelectedCacheIndexListItem = scanIndexClosest;
            scanSelectorForm.SoftSelectScanClosestTo(m_iSelectedCacheIndexListItem);
        }

        /// <summary>
        /// Each tick updates the selector's visibility. A pending camera move takes priority,
        /// returns true to request a redraw, and skips target following for that tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool draw = base.OnTimer(ticks);

            MainForm.handleSecondaryViewVisibility(this, _ScanSelectorForm, "Slice Selector");

            if (m_bSelectedScanPositionIsDirty)
            {
                EVector3D worldPosition = new EVector3D(m_vSelectedScanPosition);
                GlobalSingleton.glp.Camera.SetTarget(worldPosition);
                m_bSelectedScanPositionIsDirty = false;
                return true;
            }
            UpdateScanSelectorand2DProfile(_ScanSelectorForm);
            return draw;
        }

        /// <summary>
        /// Forms are closed only when the profile leaves the data tree. The fields are then
        /// cleared, so a later LaunchScanSelector call creates a new form.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            if (mode == RemoveEvents.RemovedFromDataTree)
            {
                if (_ScanSelectorForm != null)
                 _ScanSelectorForm.Close();
                if (frm != null)
                 frm.Close();

                _ScanSelectorForm = null;
                frm = null;
            }
        }

        /// <summary>
        /// Up moves to the next selected slice (higher index) and Down to the previous one. The
        /// form is updated and this profile reselected. Any exception inside the block is caught
        /// and discarded, and the handled value reached so far is returned.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            bool handled = base.OnKeyDown(e);

            try
            {
                if (e.KeyData == Keys.Up || e.KeyData == Keys.Down)
                {
                    int direction = 0;

                    if (e.KeyData == Keys.Up)
                        direction++;
                    if (e.KeyData == Keys.Down)
                        direction--;

                    if (direction == 0)
                        return false;

                    int selectedIndex = m_iSelectedCacheIndexListItem;

                    if (direction < 0)
                        selectedIndex = SelectPreviousScan();
                    if (direction > 0)
                        selectedIndex = SelectNextScan();

                    if (_ScanSelectorForm is object)
                        _ScanSelectorForm.UpdateSelection(selectedIndex, false, false);
                    Select((ENMSelectable)this);
                    
                    handled = true;
                }
            }
            catch (Exception)
            {
            }

            return handled;

        }

        /// <summary>
        /// Refreshes the selector form so it shows the new name. Renaming with F2 goes through the
        /// same path.
        /// </summary>
        protected override void ProfileNameUpdated()
        {
            _ScanSelectorForm?.ForceUpdate();
        }

        public override void OnF2Renamed(string newName)
        {
            ProfileNameUpdated();
        }

        /// <summary>
        /// Single instance dock.
        /// </summary>
        private void LaunchScanSelector()
        {
            if (_ScanSelectorForm == null)
            {
                _ScanSelectorForm = new ScanSetSelectorForm();
                _ScanSelectorForm.ShowHint = DockRight;
            }

            _ScanSelectorForm.SetProfile(this);


            var panel = GlobalSingleton.MF.DockPanel;
            if (panel != null)
                _ScanSelectorForm.Show(panel);
        }

        /// <summary>
        /// Opens the settings dialog. If the user cancels, nothing is built. If the user confirms,
        /// the settings are saved to app data before any validation, so the next dialog starts from
        /// them even if building then stops with an error.
        /// </summary>
        private void OnNewSliceFromLine(List<ENMSelectable> lines)
        {
            PointSliceAlongLineSettings pssetting = new PointSliceAlongLineSettings(lines);

            AutoForm f = new AutoForm(pssetting, "Slice Profile Settings", 300);
            if (f.ShowDialog(GlobalSingleton.MF))
            {
                pssetting.Save();

                _PointSliceWidth_m = pssetting.PointSliceWidth;
                _PointSliceThickness_m = pssetting.PointSliceThickness;
                _DistanceBetweenPointSlices_Kp = pssetting.DistanceBetweenPointSlices;
                _index = pssetting.getindex;

                // GetRoundedKP needs the KP provider, so building stops here when no runline is
                // active.
                if (GlobalSingleton.DataModel.GetKpProvider() == null)
                {
                    EMessageBox.ShowError("No active runline specified. Unable to construct slice profiles.", "Missing Runline");
                    return;
                }

                var polyline= pssetting.SelectedLine.getPolylines(null).getPoints();
                // At least two points are needed to define a line to slice along.
                if (polyline == null || polyline.Count < 2)
                {
                    EMessageBox.ShowError("Selected line is not valid.", "Slice profile");
                    return;
                }

                var line = GetRoundedLine(
                    polyline,
                    GetRoundedKP(polyline.First(), _DistanceBetweenPointSlices_Kp),
                    GetRoundedKP(polyline.Last(), _DistanceBetweenPointSlices_Kp),
                    _DistanceBetweenPointSlices_Kp);

                var result = Geometry.CreatePerpendicularLines(
                    polyline,
                    _PointSliceWidth_m,
                    line);

                if (m_oSelectedSurvey == null)
                {
                    EMessageBox.ShowError("No survey avaible. Unable to construct slice profiles.", "Missing Survey");
                    return;
                }
                var bounding = m_oSelectedSurvey.GetBoundingBox();

                m_AlignmentLine = pssetting.SelectedLine;
                if (m_oSelectedSurvey == null)
                    m_oSelectedSurvey = GetDataModel().GetSurvey() as DBSurvey;

                if (m_oSelectedSurvey != null)
                {
                    for (int i = 0; i < line.Count; i++)
                    {
                        var selected = result[i];
                        // The slice centre is the sampled point itself, converted from metres to
                        // cm, rather than the average of the cross-section used in Notify.
                        var average = line[i] * 100.0;

                        // A slice is kept only if its cross-section has no point with both
                        // coordinates NaN and its centre lies inside the survey's 2D bounding box.
                        if (IsValidLine(selected) && bounding.Contains2D(average))
                        {
                            var plane = new EPlane(selected, EPlane.FitMethod.leastSquareFitSVD2DVertical);
                            plane.m_P = average;
                            _Profiles.Add(new PointSlice(GetFullData(selected, _PointSliceThickness_m, m_oSelectedSurvey),
                                GetSimpleData_cm(selected, _PointSliceThickness_m, m_oSelectedSurvey),
                                plane));
                        }
                    }
                }
            }

            if (_Profiles.Any())
            {
                LaunchScanSelector();
            }
        }

        /// <summary>
        /// Steps from startKp by the interval while the KP is at most endKp, placing a point at
        /// each KP. With start 1.000, end 1.003 and interval 0.001, it places up to four points. If
        /// startKp is greater than endKp, for example when the line runs against increasing KP, the
        /// result is empty.
        /// </summary>
        private List<EVector3D> GetRoundedLine(List<EVector3D> polyLine, double startKp, double endKp, double kpDistanceBetweenPoints)
        {
            var kps = GlobalSingleton.DataModel.GetKp(polyLine);
            var currentKp = startKp;
            var res = new List<EVector3D>();
            while (currentKp <= endKp)                
            {
                var point = Geometry.PointAlongLine(polyLine, kps, currentKp);
                res.Add(point);
                currentKp += kpDistanceBetweenPoints;
            }
            return res;
        }

        /// <summary>
        /// Rounds the point's KP to the nearest multiple of the step. For example, KP 2.3456 with
        /// step 0.01 gives round(234.56) = 235, and 235 × 0.01 = 2.35.
        /// </summary>
        private static double GetRoundedKP(EVector3D point, double kpDistanceBetweenPoints)
        {
            var kp = GlobalSingleton.DataModel.GetKpProvider().PositionToKp(point);
            return Math.Round(kp / kpDistanceBetweenPoints) * kpDistanceBetweenPoints;
        }

        /// <summary>
        /// Gets the distance and depth data within selected line and thickness.
        /// </summary>
        private IEnumerable<EVector3D> GetSimpleData_cm(List<EVector3D> line, double dPointSliceThickness, DBSurvey sur)
        {
            // The corridor polygon is built in centimetres from the line and the thickness, both
            // scaled by 100.
            var poly = new EPolygon2D(
                Geometry.createCorridor(dPointSliceThickness * 100, line.Select(x => x * 100).ToList(), 10));

            var result = new List<DatabaseRecord>();
            // The iterator is lazy: this query runs only when the caller enumerates the result,
            // and runs again on each enumeration. Rejected records are skipped, and the rest are
            // converted from metres to cm.
            sur.tree.collectRawPoints(result, poly, false, GlobalSingleton.glp, false);
            foreach (var res in result)
            {
                if (!res.IsRejected)
                    yield return res.ToEVector3D_m() * 100;
            }
        }

        /// <summary>
        /// Gets the full data (altidue and attitudes) within selected line and thickness.
        /// </summary>
        private IEnumerable<DatabaseRecord> GetFullData(List<EVector3D> line, double dPointSliceThickness, DBSurvey sur)
        {
            var poly = new EPolygon2D(
                Geometry.createCorridor(dPointSliceThickness * 100, line.Select(x => x * 100).ToList(), 10));

            // Also lazy. Each group returned by the database is filtered to records inside the
            // corridor, then sorted by squared 2D distance from the line's first point. The
            // ordering applies within each group only, not across groups.
            foreach (var points in sur.tree.db.pointDB.iteratePointsInPolygon(poly, null))
            {
                if (points.Count > 0)
                {
                    foreach (var record in points.Where(x => poly.Contains(x.E_cm, x.N_cm)).OrderBy(x => new EVector2D(x.E_cm_asInteger, x.N_cm_asInteger).SquaredDistance(new EVector2D(line.First()))))
                    {
                        yield return record;
                    }
                }
            }
        }

        private bool IsValidLine(IEnumerable<EVector3D> line)
        {
            // A point is invalid only if both x and y are NaN. A point with just one NaN
            // coordinate passes.
            return !line.Any(x => (double.IsNaN(x.x) && double.IsNaN(x.y)));
        }



        /// <summary>
        /// Called with a slice index that must be valid for _Profiles. It formats the KP and time
        /// for the status label, then moves the camera target to the slice centre, replacing z with
        /// the survey's interpolated height unless the Int32.MinValue sentinel is returned.
        /// </summary>
        public void SelectScan(ScanProfileCache.CacheIndexType cacheIndexItemSelected, int selectedIndex, bool bPerformSoftUpdate, out string statusLabel)
        {
            m_iSelectedCacheIndexListItem = selectedIndex;
            statusLabel = string.Format("KP: {0} Time: {1}", cacheIndexItemSelected.dKPAlongTrack, cacheIndexItemSelected.AbsTime.ToString(ScanProfileCache.TimeFormatString));

            var posInCm = _Profiles[selectedIndex].GetProfileCenterPoint_cm();
            var newZ = GlobalSingleton.DataModel.GetSurvey().GetFastZInterpolated(posInCm.x, posInCm.y);
            if (newZ != Int32.MinValue)
            {
                posInCm.z = newZ;
            }
            GlobalSingleton.glp.Camera.SetTarget(posInCm);
        }

        public override void drawProfile(EGraphics g, profileDefinition profile)
        {
            // Draws only the profile whose parent is this instance. Each drawable is drawn at the
            // selected slice index before the base drawing.
            if (! (profile.parent is SliceProfile))
                return;

            if (profile.parent != this)
                return;

            foreach (var draw in m_ProfileDrawablesList)
            {
                draw.Draw(g, profile, m_iSelectedCacheIndexListItem); // force to draw from cache at current selected cached index
            }

            base.drawProfile(g, profile);
        }

        /// <summary>
        /// Returns two points spanning the selected slice through its centre, in cm, and sets
        /// xmin/xmax to ±width. For a 20 m width, xw is 1000 cm, so p1 and p2 are 2000 cm apart. If
        /// there are no slices, it returns an empty list.
        /// </summary>
        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            if (_Profiles.Count > 0)
            {
                double dKP = m_vIndexCacheList[m_iSelectedCacheIndexListItem].dKPAlongTrack;
                legendTitle = Alvetro.Utils.EUtil.FormatWithKPUnit(dKP);

                var plane = _Profiles[m_iSelectedCacheIndexListItem].GetProfileCenterPlane_cm();

                var runline = m_AlignmentLine as NMRunline;
                if (runline is object)
                {
                    // A value of 1e300 means the runline could not give a KP here. In that case,
                    // and when either nearby position is missing, the method returns null.
                    double dKpForCurrentCenterPoint = runline.PositionToKp(new EVector2D(plane.m_P*0.01));
                    if (dKpForCurrentCenterPoint == 1e300)
                    {
                        return null;
                    }
                    var ppraw1 = runline.KpToPosition(dKpForCurrentCenterPoint - 0.003);
                    var ppraw2 = runline.KpToPosition(dKpForCurrentCenterPoint + 0.003);

                    if (ppraw1 == null)
                        return null;
                    if (ppraw2 == null)
                        return null;

                    // Positions 0.003 KP before and after the centre give the along-line
                    // direction. The normal is flipped when it does not point towards increasing
                    // KP, so all slices are seen from the same side.
                    if ((ppraw2 - ppraw1).dot(plane.m_N) <= 0)
                    {
                        plane.Flip();
                    }
                }

                EVector3D m_hatcw = new EVector3D(plane.m_N.hatcw());
                m_hatcw.normalize(1.0);

                xmin = _PointSliceWidth_m * -1.0; xmax = _PointSliceWidth_m * 1.0;


                var xw = m_hatcw * _PointSliceWidth_m * 100.0 * 0.5;
                var p1 = plane.m_P - xw;
                var p2 = plane.m_P + xw;

                if ((m_oSelectedSurvey != null))
                {
                    // Both ends get the survey height at the slice centre, so the path is level.
                    var z = m_oSelectedSurvey.GetFastZInterpolated(plane.m_P.x, plane.m_P.y);
                    p2.z = z;
                    p1.z = z;
                }

                return new List<EVector3D>() { p1, p2 };

            }
            return new List<EVector3D>();
        }

        public int SelectSurveyBegin()
        {
            return 0;
        }

        public int SelectSurveyEnd()
        {
            return _Profiles.Count - 1;
        }

        /// <summary>
        /// Steps back to the nearest selected entry. The loop stops at index 0 whatever its flag.
        /// From index 0 it reaches -1, which fails the range check, so the selection stays put.
        /// </summary>
        public int SelectPreviousBlock()
        {
            int iScanIndexRes = m_iSelectedCacheIndexListItem;
            do
            {
                iScanIndexRes--;
            } while (iScanIndexRes > 0 && !m_vIndexCacheList[iScanIndexRes].bSelected);
            if (iScanIndexRes >= 0 && iScanIndexRes < m_vIndexCacheList.Count)
            {
                m_iSelectedCacheIndexListItem = iScanIndexRes;
            }
            return m_iSelectedCacheIndexListItem;
        }

        /// <summary>
        /// Skips past all entries sharing the current block id, then takes the next entry if it is
        /// selected, otherwise falls back to SelectNextScan. Entries from PointSliceProfileCache
        /// all use block 0, so the loop runs to the end and the call ends in SelectNextScan.
        /// </summary>
        public int SelectNextBlock()
        {
            int iScanIndexRes = m_iSelectedCacheIndexListItem;

            int dCurrentBlockID = m_vIndexCacheList[iScanIndexRes].iBlockId;
            while (iScanIndexRes < m_vIndexCacheList.Count && m_vIndexCacheList[iScanIndexRes].iBlockId == dCurrentBlockID)
            {
                iScanIndexRes++;
            }
            if (iScanIndexRes < m_vIndexCacheList.Count)
            {
                m_iSelectedCacheIndexListItem = iScanIndexRes;
                if (m_vIndexCacheList[iScanIndexRes].bSelected)
                {
                    return m_iSelectedCacheIndexListItem;
                }
            }
            return SelectNextScan();
        }

        /// <summary>
        /// Moves forward to the next selected entry. For example, from index 2 with flags
        /// [T,T,T,F,T], index 3 is skipped and 4 is chosen. If no later entry is selected, the
        /// index reaches Count and the selection stays unchanged.
        /// </summary>
        public int SelectNextScan()
        {
            int iScanIndexRes = m_iSelectedCacheIndexListItem;
            do
            {
                iScanIndexRes++;
            } while (iScanIndexRes < m_vIndexCacheList.Count && !m_vIndexCacheList[iScanIndexRes].bSelected);
            if (iScanIndexRes >= 0 && iScanIndexRes < m_vIndexCacheList.Count)
            {
                m_iSelectedCacheIndexListItem = iScanIndexRes;
            }
            return m_iSelectedCacheIndexListItem;
        }

        /// <summary>
        /// Same walk backwards. Index 0 is accepted even when it is not selected.
        /// </summary>
        public int SelectPreviousScan()
        {
            int iScanIndexRes = m_iSelectedCacheIndexListItem;
            do
            {
                iScanIndexRes--;
            } while (iScanIndexRes > 0 && !m_vIndexCacheList[iScanIndexRes].bSelected);
            if (iScanIndexRes >= 0 && iScanIndexRes < m_vIndexCacheList.Count)
            {
                m_iSelectedCacheIndexListItem = iScanIndexRes;
            }
            return m_iSelectedCacheIndexListItem;
        }

        public string GetProfileName()
        {
            return EModel.Name;
        }

        public string GetProfileAlignment()
        {
            return "Point Slice";
        }

        /// <summary>
        /// Hides the base class thickness property, since thickness is shown read-only in the
        /// wrapper grid.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            m_bShowThicknessProperty = false;
            base.GetDynamicGrid(dgc);
        }

        /// <summary>
        /// Builds a read-only property grid for this profile and binds it to the given PropertyGrid
        /// in categorized order. Nothing happens for a null grid.
        /// </summary>
        public void SetDynamicGridContentWrapper(PropertyGrid propertyGrid)
        {
            
            if (propertyGrid is null)
                return;
            dynamicGridContent dgc = new dynamicGridContent(this);
            dgc.currentClientObject = this;
            GetDynamicGridWrapper(dgc);
            dgc.currentClientObject = this;
            propertyGrid.SelectedObject = dgc;
            propertyGrid.PropertySort = PropertySort.Categorized;
        }

        private void GetDynamicGridWrapper(dynamicGridContent dgc)
        {
            dgc.addCategory("Settings");
            // The second argument names a property of this class, so it must match the property
            // names declared below.
            dgc.addString("Database", "ActiveSurvey", "Active survey database at time of Scan Profile Construction.").setReadOnly(true);
            dgc.addList("Align to", "AlignmentLine", m_vAlignmentLines.Select(x => x.GetLabel()).ToList(), "Available alignment lines.").setReadOnly(true);
            dgc.addDoubleWithXYUnit("Width", "SliceProfileWidthInMeters", 1.0, "Width in meters for the Slice Profile (Default=20m).").setReadOnly(true);
            dgc.addDoubleWithXYUnit("Thickness", "SliceProfileThicknessInMeters", 1.0, "Thickness of the Slice Profile (Default=0.1m).").setReadOnly(true);
            dgc.addDouble("KP interval", "SliceProfileKPIntervalForSlicesInMeters", "KP", 1.0, 5, "Distance between Slice Profiles (Default=1.0m).").setReadOnly(true);
        }

        public string ActiveSurvey
        {
            get { return m_oSelectedSurvey.GetName(); }
        }

        public string AlignmentLine
        {
            get { return m_AlignmentLine.GetName(); }
        }

        /// <summary>
        /// Each setter ignores zero and negative values, the same rule the settings dialog
        /// enforces.
        /// </summary>
        public double SliceProfileWidthInMeters
        {
            get { return _PointSliceWidth_m; }
            set { if (value > 0) _PointSliceWidth_m = value; }
        }

        public double SliceProfileThicknessInMeters
        {
            get { return _PointSliceThickness_m; }
            set { if (value > 0) _PointSliceThickness_m = value; }
        }

        public double SliceProfileKPIntervalForSlicesInMeters
        {
            get { return _DistanceBetweenPointSlices_Kp; }
            set { if (value > 0) _DistanceBetweenPointSlices_Kp = value; }
        }

        /// <summary>
        /// Rebuilds the cache list from the current slices. When bKeepOldSelection is true and the
        /// counts match, the old flags are copied back by position; otherwise each entry keeps its
        /// constructor's flag. iActiveIndex returns the current index, which is not changed here.
        /// </summary>
        public List<ScanProfileCache.CacheIndexType> GetCacheIndexList(out int iActiveIndex, bool bKeepOldSelection = false)
        {
            iActiveIndex = m_iSelectedCacheIndexListItem;

            List<bool> aBoolArray = new List<bool>();
            if (bKeepOldSelection)
            {
                if (m_vIndexCacheList != null)
                {
                    aBoolArray = m_vIndexCacheList.Select(t => t.Selected).ToList();
                }
            }
            m_vIndexCacheList = GetCacheIndexList();
            if (m_vIndexCacheList != null)
            {
                if (bKeepOldSelection && aBoolArray.Count == m_vIndexCacheList.Count)
                {
                    for (int i = 0; i < m_vIndexCacheList.Count; i++)
                    {
                        m_vIndexCacheList[i].Selected = aBoolArray[i];
                    }
                }
            }
            return m_vIndexCacheList;
        }

        /// <summary>
        /// Creates one entry per slice in _Profiles order, so cache index i always refers to slice
        /// i.
        /// </summary>
        private List<ScanProfileCache.CacheIndexType> GetCacheIndexList()
        {
            List<ScanProfileCache.CacheIndexType> cacheIndexList = new List<ScanProfileCache.CacheIndexType>();
            for (int i = 0; i < _Profiles.Count; i++)
            {
                cacheIndexList.Add(new PointSliceProfileCache(_Profiles[i], i));
            }
            return cacheIndexList;
        }

        #endregion

        /// <summary>
        /// Dialog model for building slices. Its values are loaded from and saved to an ini file in
        /// app data, and the line choice is an index into the list passed to the constructor.
        /// </summary>
        class PointSliceAlongLineSettings : AutoForm.Host, ISettingsObject
        {
            private const string
                m_SettingFileName = "PointSliceAlongLineSettings.ini";

            private readonly List<ENMSelectable> _lines;
            private int _index;

            public ENMSelectable SelectedLine
            {
                get
                {
                    // Returns null for a negative index, for example when no line was chosen in
                    // the combo.
                    if (_index < 0)
                    {
                        return null;
                    }
                    return _lines[_index];
                }
            }

            public double PointSliceWidth
            {
                get { return _pointSliceWidthM; }
            }

            public double PointSliceThickness
            {
                get { return _pointSliceThicknessM; }
            }

            public double DistanceBetweenPointSlices
            {
                get { return _distanceBetweenPointSlicesInKp; }
            }

            public int getindex
            {
                get { return _index; }
            }

            private double _pointSliceWidthM = 20.0;
            private double _pointSliceThicknessM = 0.05;
            private double _distanceBetweenPointSlicesInKp = 0.001;
           



            public PointSliceAlongLineSettings(List<ENMSelectable> lines, bool bLoadFromSettingFile = true)
            {
                _lines = lines;
                if (bLoadFromSettingFile)
                    Load();
            }

            public void Save()
            {
                ESettingsFile.SaveAppData(m_SettingFileName, this);
            }

            public void Load()
            {
                ESettingsFile.LoadAppData(m_SettingFileName, this);
            }

            /// <summary>
            /// Each numeric field shows its error message while its value is not greater than zero.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Combo("Align to", ref _index, _lines.Select(x=>x.GetLabel()).ToList());
                v.Double("Width", ref _pointSliceWidthM, "m", 1.0, _pointSliceWidthM > 0.0 ? null : "Value must be > 0 m");
                v.Double("Thickness", ref _pointSliceThicknessM, "m", 1.0, _pointSliceThicknessM > 0.0 ? null : "Value must be > 0 m");
                v.Double("KP interval", ref _distanceBetweenPointSlicesInKp, "KP", 1.0, _distanceBetweenPointSlicesInKp > 0.0 ? null : "Value must be > 0.0 KP");
            }

            /// <summary>
            /// Reads or writes the three numeric settings under their ini keys, with the given
            /// defaults for missing keys. The line index is not saved in the ini file.
            /// </summary>
            public void ListSettings(ESettingsFile sf)
            {
                sf.Double(ref _pointSliceWidthM, "PointSliceWidthM", 20.0);
                sf.Double(ref _pointSliceThicknessM, "PointSliceThicknessM", 0.05);
                sf.Double(ref _distanceBetweenPointSlicesInKp, "DistanceBetweenPointSlicesInKp", 1.0);
            }
        }


        /// <summary>
        /// Cache entry for one slice. Each starts selected, in block 0, with scan index i, and
        /// takes its KP and time from the slice centre converted from cm to m.
        /// </summary>
        public class PointSliceProfileCache : ScanProfileCache.CacheIndexType
        {
            private readonly PointSlice _pointSlice;

            public PointSliceProfileCache(PointSlice pointSlice, int i)
            {
                _pointSlice = pointSlice;
                var pos = pointSlice.GetProfileCenterPoint_cm();
                bSelected = true;
                iBlockId = 0;
                iScanIndexForMasterInBlock = i;
                dKPAlongTrack = GlobalSingleton.DataModel.GetKp(pos * 0.01);
                AbsTime = GlobalSingleton.DataModel.getTimeForPosition(pos * 0.01);
            }
        }
    }
}
