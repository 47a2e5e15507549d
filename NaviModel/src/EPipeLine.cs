/*
 * Represents a pipe centreline as parallel per-point collections: points in cm, KP values, dirty
 * flags, point types and PipeInformation entries. An EPolyline3D built from those points is what
 * gets displayed. Settings come from ProjectSettings at construction and again from export
 * settings when a project loads. Undo, Redo and Load replace state in place, either per index or
 * wholesale through ClonePipe, so references to this object stay valid. Diameter is either one
 * general value or a per-point array held by the polyline. Status range lists and PipeInformation
 * feed the KP axis strips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using System.Drawing;
using System.Resources;
using System.Xml.Serialization;

// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable InconsistentNaming
// ReSharper disable SimplifyConditionalTernaryExpression
// ReSharper disable PossibleNullReferenceException
// ReSharper disable LoopCanBeConvertedToQuery
// ReSharper disable CanBeReplacedWithTryCastAndCheckForNull
namespace NaviModel
    {
        using System.IO.Abstractions;
        using ZenbeDex;

        using Alvetro.Common.Model;
        using Alvetro.Utils;
        using Alvetro.Common.MGeometry;
        using Alvetro.Common.MGeometry.Filters;
        using static Alvetro.Common.MGeometry.Filters.LineFilter;
        using Alvetro.Common.DTM;

        using CaltaTec;

        using static Alvetro.Common.MGeometry.Geometry;
        using ProjectTree;

        using Newtonsoft.Json;
        using System.Xml.Serialization;

        using NaviModel.CrossProfileAnalyzers;
        using System.Collections.Concurrent;
        using Alvetro.GeneralObject;

    using System.Data.SqlTypes;



    
    public partial class EPipeLine : ETopping
    {
        public ExportParameters exportParameters;

        /// <summary>
        /// The setter casts to int, which truncates rather than rounds, so 0.127 m is stored as 12
        /// cm.
        /// </summary>
        public double ProfileWidth_m { get { return m_nProfileWidth_cm / 100.0; } set { m_nProfileWidth_cm = (int)(value * 100); } }
        /// <summary>
        /// Unlike the profile width, thickness is kept as a double in cm, so no fraction is lost on
        /// set.
        /// </summary>
        public double RawProfileThickness_m { get { return m_dRawProfileThickness_cm / 100.0; } set { m_dRawProfileThickness_cm = value * 100; } }
        private bool m_bUseFilter = true;
        /// <summary>
        /// A value of 1 makes OnNewProjectLoaded pass true, true to CollectPipeInformation; any
        /// other value passes false, false.
        /// </summary>
        public int m_nLoadedFromEFFVersion = 0;
        private EPolyline3D poly = new EPolyline3D();
        public EPolyline3D m_polyline { get { return poly; } set { poly = value; } }

        /// <summary>
        /// These four lists, m_PipeInformation and the record count are indexed by point and must
        /// stay the same length; SanityCheck tests exactly that.
        /// </summary>
        public List<bool> m_vDirtyPointList = new List<bool>();
        public List<double> m_vKPList = new List<double>();
        public List<string> m_vPointList_Types = new List<string>();
        public List<EVector3D> m_vPoints_cm = new List<EVector3D>();
        /// <summary>
        /// Copied by ClonePipe through cloneNormals.
        /// </summary>
        private List<EVector3D> m_vNormals;
        /// <summary>
        /// One entry per point. The bending violation strip reads it only when its length equals
        /// m_vKPList.Count.
        /// </summary>
        public PipeInformation[] m_PipeInformation;

        /// <summary>
        /// KP intervals per burial status, one list per strip in collectKpAxisStrip; ClonePipe
        /// copies only kp0 and kp1 of each range.
        /// </summary>
        public List<StatusRange> m_vExposedRanges = new List<StatusRange>();
        public List<StatusRange> m_vFreeSpanRanges = new List<StatusRange>();
        public List<StatusRange> m_vBurriedRanges = new List<StatusRange>();
        public List<StatusRange> m_vNaRanges = new List<StatusRange>();
        public List<StatusRange> m_vOkRanges = new List<StatusRange>();
        public List<StatusRange> m_vPossibleErrorRanges = new List<StatusRange>();
        private Video lastVideoUsed = null;
        string lastVideoKpEnd = null;
        string lastVideoKpStart = null;

        List<kpRange> m_vToFewPointRanges = new List<kpRange>();
        kpRange m_ToFewPointRange = new kpRange();
        bool[] m_vRawPointFound = null;

        /// <summary>
        /// Cleared when the pipe is deselected.
        /// </summary>
        public MarkArea m_MarkedArea = null;


        /// <summary>
        /// Set by the minKP, maxKP and deltaKp setters and copied by ClonePipe; SanityCheck reports
        /// false while it is true.
        /// </summary>
        public bool m_bRangeOrStepChanged = false;

        private bool m_bTextureMapped = false;
        double m_dAlignBelowDTM_m;
        public bool useRejectedRecords;

        /// <summary>
        /// General diameter, used for every point while the polyline has no per-point diameter
        /// array.
        /// </summary>
        private double m_dDiameter_cm = 10.0;
        public double m_dAllowedPipetrackerDistance_m = 1.0; // A large PiP distance is an event that should be reported, so its is not hidden away in a ProjectSetting.
        double m_dMaxPipetrackerDistance_m = 5.0;
        public int[] m_aColor = new int[] { 0x00FF00, 0x00FF00, 0x00FF00, 0x00FF00, 0x00FF00 };
        int m_nMaxRawPoints = int.MinValue;
        int m_nMinRawPoints = int.MaxValue;
        /// <summary>
        /// Default point count across a profile, overwritten from export settings;
        /// SpaceBetweenPoints divides the profile width by it.
        /// </summary>
        public int m_nNumberOfPoints = 2000;
        double m_dFuzzFactor = 0.0;
        double m_dRawPointGatherWidth = 20.0;
        double m_dRawProfileThickness_cm = 5.0;
        /// <summary>
        /// 2500 cm is a 25 m wide profile.
        /// </summary>
        public int m_nProfileWidth_cm = 2500;
        public double m_deltaKp = 0.001;
        /// <summary>
        /// With m_maxKP this bounds the pipe; the public minKP and maxKP setters route through
        /// SetKpRange.
        /// </summary>
        public double m_minKP = 0.0;
        public double m_maxKP = 0.0;
        string m_RawPointsFile = null;
        private UserEdits userEdits;
        /// <summary>
        /// Resolved on OnNewProjectLoaded by matching m_sScanProfileSetGUID; an empty GUID skips
        /// the search and leaves this null.
        /// </summary>
        private CrossProfileAnalyzers.ProfileSet m_ScanProfileSet = null;
        private string m_sScanProfileSetGUID = String.Empty;
        public List<string> ScanPipeCreationInfo = new List<string>();
        public List<string> CreationInfoLO = new List<string>();
        public List<string> CreationInfoLI = new List<string>();
        public List<string> CreationInfoRI = new List<string>();
        public List<string> CreationInfoRO = new List<string>();


        [JsonIgnore] //ignore point identifier collection
        private List<LineFilterPoint> m_Pointids = new List<LineFilterPoint>();
        private int _windowWidth = 3;
        /// <summary>
        /// Constructor for Serialization.
        /// </summary>
        public EPipeLine()
        {
            // Only the model name is set here; every other field keeps its initializer value until
            // a load or clone fills it.
            EModel.Name = "Pipe";
        }


        public EPipeLine(ProjectSettings q)
        {
            EModel.Name = "Pipe";

            // Replaces the field defaults with project pipe and export settings; a null settings
            // object leaves the defaults.
            InitFromXML(q);

        }

        /// <summary>
        /// Determines if this pipe was created from a pipeSource created by ScanLXE application.
        /// Will also check if the pipeSource exits. If the pipeSource is not found this boolean will be false.
        /// </summary>
        /// <returns></returns>
        public bool IsScanprofilePipe()
        {

            // True only once a ProfileSet reference is held, for example after the GUID match
            // during project load.
            return m_ScanProfileSet != null;
        }

        public int pointCount
        {
            get
            {
                // A null point list reports zero points rather than throwing.
                if (m_vPoints_cm == null)
                    return 0;
                return m_vPoints_cm.Count;
            }
        }

        private bool TextureMapped
        {
            get => m_bTextureMapped;
            set => m_bTextureMapped = value;
        }

        private bool DrawPoints
        {
            // Visibility flags live on the polyline, so these properties forward to it instead of
            // keeping their own state.
            get => m_polyline.m_bDrawPoints;
            set
            {
                m_polyline.m_bDrawPoints = value;
            }
        }

        private bool DrawTube
        {
            get => m_polyline.m_bDrawLine;
            set
            {
                m_polyline.m_bDrawLine = value;
            }
        }
        /// <summary>
        /// Falls back to 0.0 when the pipe has no EPipesManager parent.
        /// </summary>
        private double m_dAcceptableDistanceToPiP_m => getParent<EPipesManager>()?.AcceptableDistanceToPiP_m ?? 0.0;

        private EPipesManager.ColorModes ColorMode
        {
            // Reads default to Quality without a manager parent, and writes are silently dropped
            // in that case.
            get => getParent<EPipesManager>()?.m_colorMode ?? EPipesManager.ColorModes.Quality;
            set
            {
                var p = getParent<EPipesManager>();
                if (p == null)
                    return;
                p.m_colorMode = value;
            }
        }
        private bool UsePipeFilter
        {
            get => m_bUseFilter;
            set
            {
                m_bUseFilter = value;
                // Changing the filter setting immediately rebuilds the pipe through NewPipe.
                NewPipe();
            }
        }

        string Diameter
        {
            // Shown in metres: the cm value is scaled by 0.01 before formatting.
            get => (getPipeDiameterGeneral_cm()*0.01).FormatWithXYUnit(true);
            set
            {
                double diam_cm = getPipeDiameterGeneral_cm();
                // If the text does not parse, the setter returns and nothing changes.
                if (!value.ParseWithXYUnit(ref diam_cm, 100))
                    return;

                // The dialog returns the index of the chosen "|"-separated button. A
                // uniform-diameter pipe shows no dialog, so buttonClicked stays 0 and the uniform
                // path runs.
                int buttonClicked = 0;
                if (m_polyline.m_aDiameter_m != null)
                    buttonClicked = EMessageBox.Show("Note that you are changing diameter for a pipe with varying diameter. You can choose to apply a uniform diameter for this pipe, or you can set a general pipe diameter for use in export headers etc, while still keeping the varying diameter.", "Varying pipe diameter", "Set uniform diameter|Set header diameter|Cancel", MessageIcon.Information, null);
                if (buttonClicked == 2)
                    return;
                // Index 0 moves every point and drops the per-point array; index 1 changes only
                // the general header diameter and leaves the points and varying diameters
                // untouched.
                if (buttonClicked == 0)
                    applyDiameter(diam_cm);
                if (buttonClicked == 1)
                    m_dDiameter_cm = diam_cm;

            }
        }

        string RawProfileThickness
        {
            get => (m_dRawProfileThickness_cm*0.01).FormatWithXYUnit(true);
            set => value.ParseWithXYUnit(ref m_dRawProfileThickness_cm, 100);
        }

        string ProfileWidth
        {
            get => (m_nProfileWidth_cm*0.01).FormatWithXYUnit(true);
            set => value.ParseWithXYUnit(ref m_nProfileWidth_cm, 100);
        }
        string SpaceBetweenPoints
        {
            // Spacing is width divided by count, e.g. 25 m / 2000 = 0.0125 m.
            get => (ProfileWidth_m/m_nNumberOfPoints).FormatWithXYUnit(true);
            set
            {
                double tmp = m_nNumberOfPoints;
                // Non-positive spacing is rejected so the division below cannot be by zero or give
                // a negative count.
                if (!value.ParseWithXYUnit(ref tmp, 1.0) || tmp <= 0)
                    return;
                // Inverse of the getter with truncation: 25 m at 0.02 m spacing gives 1250 points.
                m_nNumberOfPoints = (int)(ProfileWidth_m / tmp);
            }
        }
         int NumberOfPoints
        {
            get => m_nNumberOfPoints;
            set
            {
                m_nNumberOfPoints = value;
            }
        }
        /// <summary>
        /// Each setter keeps the other bound and routes through SetKpRange, then flags the change
        /// so SanityCheck fails until it is handled.
        /// </summary>
        public double minKP { get => m_minKP; set { SetKpRange(value, m_maxKP); m_bRangeOrStepChanged = true; } }
        public double maxKP { get => m_maxKP; set { SetKpRange(m_minKP, value); m_bRangeOrStepChanged = true; } }
        public double deltaKp { get => m_deltaKp; set { m_deltaKp = value; m_bRangeOrStepChanged = true; } }

        /// <summary>
        /// Get the pipe diameter as double array.
        /// If pipe diameter is constant a new double array will be returned with diameter_m for all indexes.
        /// </summary>
        /// <returns></returns>
        public List<double> getDiameters_m()
        {
            // Without a per-point array, a uniform list is built with one entry per point, e.g. 10
            // cm gives 0.1 for every index.
            if (m_polyline.m_aDiameter_m == null)
            {
                //get diameter in m as double array
                var aDiameter = new List<double>(m_vPoints_cm.Count);

                for (int i = 0; i < m_vPoints_cm.Count; ++i)
                    aDiameter.Add(m_dDiameter_cm * 0.01);
                return aDiameter;
            }
            else
                return m_polyline.m_aDiameter_m.ToList();
        }
        /// <summary>
        /// Apply diameter. This shift the pipe kp line up or down.
        /// If the pipe has a given diameter for each point please use the other applyDiameter.
        /// </summary>
        /// <param name="d_cm"> new diameter in cm. </param>
        public void applyDiameter(double d_cm)
        {
            for (int i = 0; i < m_vPoints_cm.Count; ++i)
            {
                // Raising the centre by half the diameter change keeps the pipe bottom (z minus
                // radius) fixed: going from 20 cm to 30 cm lifts the centre by 5 cm.
                var delta_cm = (d_cm - getPipeDiameterAt_cm(i)) * 0.5;  //  delta in cm
                m_vPoints_cm[i].z += delta_cm;
            }
            // Assigned only after the loop so getPipeDiameterAt_cm still returned the old diameter
            // while computing each shift.
            m_dDiameter_cm = d_cm;
            //remove line diameter info.
            m_polyline.m_aDiameter_m = null;
            // Rebuilds the polyline so the moved points and the dropped per-point array take
            // effect.
            m_polyline.Update();
        }
        /// <summary>
        /// Apply diameter. This shift the pipe kp line up or down.
        /// </summary>
        /// <param name="d_m"> new diameter in m. </param>
        public void applyDiameter(double[] d_m)
        {

            for (int i = 0; i < d_m.Length; ++i)
            {
                var delta_cm = (d_m[i] * 100 - getPipeDiameterAt_cm(i)) * 0.5;  //  delta in cm
                m_vPoints_cm[i].z += delta_cm;
            }
            m_polyline.m_aDiameter_m = d_m;
            m_polyline.Update();
        }

        /// <summary>
        /// Changes only the header diameter; no point is moved, unlike applyDiameter.
        /// </summary>
        public void setDiameterGeneral(double dDiameter_m) => m_dDiameter_cm = dDiameter_m * 100;

        public override void Undo(UserEvent ue)
        {
            // The base class handles its own undo state first; then this pipe restores whichever
            // event type it owns.
            base.Undo(ue);
            if (ue is PointsMovedEvent)
            {
                var pme = (PointsMovedEvent)ue;
                foreach (var kvp in pme.vIndexValue)
                {
                    // Each recorded index gets back its old point, dirty flag, type and pipe info,
                    // keeping the parallel collections in step.
                    m_vPoints_cm[kvp.Key] = kvp.Value.OldPoint;
                    m_vDirtyPointList[kvp.Key] = kvp.Value.OldDirty;
                    m_vPointList_Types[kvp.Key] = kvp.Value.OldType;
                    m_PipeInformation[kvp.Key]  = kvp.Value.OldPipeInfo;
                }
                // Only the span between the lowest and highest touched index is refreshed. Min and
                // Max throw on an empty sequence, so the event must carry at least one point.
                int minKey = pme.vIndexValue.Min(x => x.Key);
                int maxKey = pme.vIndexValue.Max(x => x.Key);
                m_polyline.UpdateRange(minKey, maxKey);
            }
            if (ue is NewPipeEvent)
            {
                var npe = (NewPipeEvent)ue;
                // A whole-pipe event is undone by copying the saved old pipe into this instance.
                ClonePipe(npe.oldPipe, this);
            }
        }

        public override void Redo(UserEvent ue)
        {
            // Mirrors Undo using the New values and the new pipe.
            base.Redo(ue);
            if (ue is PointsMovedEvent)
            {
                var pme = (PointsMovedEvent)ue;
                foreach (var kvp in pme.vIndexValue)
                {
                    m_vPoints_cm[kvp.Key] = kvp.Value.NewPoint;
                    m_vDirtyPointList[kvp.Key] = kvp.Value.NewDirty;
                    m_vPointList_Types[kvp.Key] = kvp.Value.NewType;
                    m_PipeInformation[kvp.Key] = kvp.Value.NewPipeInfo;
                }
                int minKey = pme.vIndexValue.Min(x => x.Key);
                int maxKey = pme.vIndexValue.Max(x => x.Key);
                m_polyline.UpdateRange(minKey, maxKey);
            }
            if (ue is NewPipeEvent)
            {
                var npe = (NewPipeEvent)ue;
                ClonePipe(npe.newPipe, this);
            }
        }

        public void SetBoundingBox()
        {
            // Recomputed from the points in cm, not from the polyline.
            m_BoundingBox_cm.Reset();
            m_BoundingBox_cm.Add(m_vPoints_cm);
        }



        public override string ToString()
        {
            return EModel.Name;
        }

        public override void SetSelected(bool bSelected)
        {
            if (!bSelected)
            {
                // Deselecting drops the marked area and closes the smoothing form before the base
                // class updates selection.
                m_MarkedArea = null;
                SmoothForm.CloseInstance();
            }
            base.SetSelected(bSelected);
        }


        public static bool CanReadFile(string sFile)
        {
            // Extension test is case-insensitive because of ToLower, so ".EFF" also matches.
            return sFile.ToLower().EndsWith(".eff");
        }

        public static string s_GetTypeName()
        {

            // Two type names joined by "|".
            return "Pipe|FlagLine";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }



        private void onDigitizedPipeChanged(EDigitizedLine.ChangeArgs ca)
        {
            // Realigns and recollects pipe information only over the KP span the digitized line
            // changed.
            AlignAndCollectPipeInformation(ca.kp0, ca.kp1, true, true, true);
        }

        public void CalculateIndexRange(double kp0, double kp1, out int i0, out int i1, bool plus = false)
        {
            // Maps a KP interval to point indices through m_vKPList; plus is passed through
            // unchanged.
            Geometry.CalculateIndexRange(kp0, kp1, m_vKPList, out i0, out i1, plus);
        }

        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            if (nEvent == NotificationType.OnDigitizedLineChanged)
            {
                var cArgs = (EDigitizedLine.ChangeArgs)o;
                // Only Pipe and Cover digitized lines affect this pipe, and only when the computed
                // index range is non-empty (i0 <= i1).
                if (cArgs.line.m_type == EDigitizedLine.Types.Pipe || cArgs.line.m_type == EDigitizedLine.Types.Cover)
                {
                    CalculateIndexRange(cArgs.kp0, cArgs.kp1, out int i0, out int i1, true);
                    if (i0 <= i1)
                        onDigitizedPipeChanged(cArgs);
                }
            }


            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                //Collect FlagLines from flags, if we know that the pipes are pre esp097-6 version.
                if (this.m_nLoadedFromEFFVersion == 1)
                    CollectPipeInformation(true, true);
                else
                    CollectPipeInformation(false, false);

                //If not noreferences, try to find ProfileSource and apply.
                if (String.Compare(m_sScanProfileSetGUID, String.Empty, StringComparison.Ordinal) != 0)
                    foreach (CrossProfileAnalyzers.ProfileSet sourceProfileSet in GlobalSingleton.DataModel.getSelectables<CrossProfileAnalyzers.ProfileSet>())
                    {
                        if (String.Compare(sourceProfileSet.GetGUID(), m_sScanProfileSetGUID, StringComparison.Ordinal) != 0)
                            continue;
                        m_ScanProfileSet = sourceProfileSet;
                        break;
                    }

                //Load settings from flagsettings.
                var project = GlobalSingleton.DataModel?.projectSettings;
                // Project export settings override the width, thickness and point count this pipe
                // was loaded with.
                if (project != null)
                {
                    var fs = project.exportSettings;
                    m_nProfileWidth_cm = fs.m_nProfileWidth_cm;
                    m_dRawProfileThickness_cm = fs.m_dRawProfileThickness_cm;
                    m_nNumberOfPoints = fs.m_nNumberOfPoints;
                }
            }
            if (nEvent == NotificationType.OnNewRovInfoProvider)
            {
                // A new ROV info provider triggers a recomputation of the track records.
                calculateTrackRecords();
            }
            // call parent method and let parent notify children
            base.Notify(nEvent, o);
        }


        private void InitFromXML(ProjectSettings q)
        {
            // Without settings every field keeps its initializer default.
            if (q == null)
                return;

            var pipeSettings = q.pipeSettings;
#pragma warning disable 168
            var flags = q.flagSettings;
#pragma warning restore 168
            var exports = q.exportSettings;

            // Step, diameter, DTM offset and filter flag come from pipe settings; width,
            // thickness, point count and gather width come from export settings.
            m_deltaKp = pipeSettings.m_deltaKp;
            m_dDiameter_cm = pipeSettings.m_dDiameter_cm;
            m_dAlignBelowDTM_m = pipeSettings.m_dAlignBelowDTM_m;

            m_bUseFilter = pipeSettings.m_bUsePipeFilter;
            m_nProfileWidth_cm = exports.m_nProfileWidth_cm;
            m_dRawProfileThickness_cm = exports.m_dRawProfileThickness_cm;
            m_nNumberOfPoints = exports.m_nNumberOfPoints;
            m_dRawPointGatherWidth = exports.m_dRawPointGatherWidth_cm;

        }


        public void SetRange(PipeRangeTool.RangeAction action)
        {
            // The range tool becomes the active input listener with a crosshair cursor, so the
            // action happens through later user interaction, not in this call.
            var prTool = new PipeRangeTool(this, action);
            GlobalSingleton.DataModel.SetInputListener(prTool, prTool, "SquareCross.cur");
        }

        protected override bool Load()
        {
            // Brackets the load in a crash-log scope that is closed before returning.
            int Scope = ECrashLog.sScopeBeg("EPipeLine.LoadFile()");

            // Loads into a temporary pipe and copies it into this instance so existing references
            // to this object stay valid; a null result leaves this pipe unchanged and returns
            // false.
            EPipeLine pipe = EPipeLineSaveLoad.LoadPipeLine(selFileInfo.filepath,GlobalSingleton.DataModel?.projectSettings?.flagSettings);
            if (pipe != null)
                ClonePipe(pipe, this);

            ECrashLog.sScopeEnd(Scope);
            return (pipe != null);
        }

        /// <summary>
        /// To check that nothing has got out of sync, and that no unexpected errors has occured.
        /// </summary>
        /// <returns></returns>
        public bool SanityCheck()
        {
            // Every check is combined with &=, so all are evaluated. The result is true only if
            // all per-point collections match numberOfRecords, no range or step change is pending,
            // and every child flag line passes its own check.
            int count = numberOfRecords;
            bool mainCheck = true;
            mainCheck &= (count == m_vPoints_cm.Count);
            mainCheck &= (count == m_vDirtyPointList.Count);
            mainCheck &= (count == m_vKPList.Count);
            mainCheck &= (count == m_vPointList_Types.Count);
            mainCheck &= (count == m_PipeInformation.Length);
            mainCheck &= (m_bRangeOrStepChanged == false);
            foreach (EFlagLine eFlagLine in getSelectables<EFlagLine>())
                mainCheck &= eFlagLine.sanityCheck();
            return mainCheck;
        }

        private void ClonePipe(EPipeLine fromPipe, EPipeLine toPipe)
        {
            // Lists are copied element by element so later edits to one pipe do not change the
            // other.
            toPipe.m_vKPList = (from x in fromPipe.m_vKPList select x).ToList();
            toPipe.m_vPointList_Types = (from x in fromPipe.m_vPointList_Types select x).ToList();
            // Points go into a trackedList named "Pipe", each wrapped in a new EVector3D so the
            // two pipes never share point objects.
            toPipe.m_vPoints_cm = new trackedList<EVector3D>("Pipe");
            toPipe.m_vPoints_cm.AddRange(from x in fromPipe.m_vPoints_cm select new EVector3D(x));

            toPipe.m_vDirtyPointList = (from x in fromPipe.m_vDirtyPointList select x).ToList();
            toPipe.m_dDiameter_cm = fromPipe.m_dDiameter_cm;
            toPipe.m_minKP = fromPipe.m_minKP;
            toPipe.m_maxKP = fromPipe.m_maxKP;
            toPipe.m_deltaKp = fromPipe.m_deltaKp;
            toPipe.EModel.Name = fromPipe.EModel.Name;
            toPipe.m_vNormals = cloneNormals(fromPipe);
            toPipe.m_nLoadedFromEFFVersion = fromPipe.m_nLoadedFromEFFVersion;
            toPipe.m_bRangeOrStepChanged = fromPipe.m_bRangeOrStepChanged;
            toPipe.m_vExposedRanges =  (from x in fromPipe.m_vExposedRanges select new StatusRange { kp0 = x.kp0, kp1 = x.kp1 }).ToList();
            toPipe.m_vFreeSpanRanges = (from x in fromPipe.m_vFreeSpanRanges select new StatusRange { kp0 = x.kp0, kp1 = x.kp1 }).ToList();
            toPipe.m_vBurriedRanges =  (from x in fromPipe.m_vBurriedRanges select new StatusRange { kp0 = x.kp0, kp1 = x.kp1 }).ToList();
            toPipe.m_vNaRanges =       (from x in fromPipe.m_vNaRanges select new StatusRange { kp0 = x.kp0, kp1 = x.kp1 }).ToList();
            toPipe.m_vOkRanges =       (from x in fromPipe.m_vOkRanges select new StatusRange { kp0 = x.kp0, kp1 = x.kp1 }).ToList();
            toPipe.m_vPossibleErrorRanges = (from x in fromPipe.m_vPossibleErrorRanges select new StatusRange { kp0 = x.kp0, kp1 = x.kp1 }).ToList();
            // userEdits is assigned by reference, so both pipes share the same edits object.
            toPipe.userEdits = fromPipe.userEdits;

            // Every existing child is removed; only EFlagLine children of the source are cloned
            // back, so other child types of toPipe are dropped.
            toPipe.m_Children.Clear();
            foreach (EFlagLine flag in fromPipe.m_Children.OfType<EFlagLine>())
            {
                EFlagLine toFlag = flag.Clone();
                toPipe.m_Children.Add(toFlag);
            }
            // The clones are re-parented in a second pass so each points at the target pipe as
            // both parent and pipe.
            foreach (EFlagLine toFlag in toPipe.m_Children.OfType<EFlagLine>())
            {
                toFlag.m_Parent = toPipe;
                toFlag.m_pipe = toPipe;
            }

            toPipe.SetBoundingBox();
            toPipe.m_polyline = new EPolyline3D();

            // A new polyline is built from the copied points with the 0.01 factor used here for
            // cm-to-m conversion. Point size is 1.1 times the diameter in metres, e.g. 10 cm gives
            // 0.11 m.
            toPipe.m_polyline.SetPoints(toPipe.m_vPoints_cm, 0.01);
            toPipe.m_polyline.m_dLineDiameter_cm = toPipe.m_dDiameter_cm;
            // The per-point diameter array is assigned by reference, so both pipes share it when
            // it is not null.
            toPipe.m_polyline.m_aDiameter_m = fromPipe.m_polyline.m_aDiameter_m; //May be null!
            toPipe.m_polyline.m_dPointSize_m = toPipe.m_dDiameter_cm * 1.1 * 0.01;
            toPipe.m_polyline.Update();

            // When the source has no pipe information, the target keeps whatever array it already
            // had.
            if (fromPipe.m_PipeInformation != null)
            {
                toPipe.m_PipeInformation = new PipeInformation[fromPipe.m_PipeInformation.Length];
                for (int i = 0; i < fromPipe.m_PipeInformation.Length; i++)
                    toPipe.m_PipeInformation[i] = fromPipe.m_PipeInformation[i];
            }
        }

        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            // draw align point if needed.
            var cProfile = profile.parent as ECrossProfile;
            // When a cross profile snaps to this pipe, only the snapped point is drawn, as a ring
            // with a DCC legend, and the method returns without drawing the polyline.
            if (cProfile != null && cProfile.snapToNodes && cProfile.m_alignToSelectable == this)
            {
                int ki = cProfile.snapIndex;
                if (0 <= ki && ki < m_vPoints_cm.Count)
                {
                    var pipecenterPoint_cm = m_vPoints_cm[ki];
                    if (pipecenterPoint_cm != null)
                    {
                        // OR-ing in 0xFF000000 makes the polyline colour fully opaque.
                        Color color = Color.FromArgb(m_polyline.getColorAtIndex(ki) | unchecked((int)0xFF000000));
                        // convert pipe center-point from cm to m.
                        EVector3D aligPoint_m = pipecenterPoint_cm * 0.01;

                        double x = 0, z = 0;
                        if (profile.getPixelPosition(aligPoint_m, ref x, ref z))
                        {
                            double diam_cm = getPipeDiameterAt_cm(ki);
                            // Width and height are scaled separately because the profile's
                            // horizontal and vertical scales differ: a 30 cm pipe at 2 cm/px
                            // across and 1 cm/px down becomes a 15 by 30 px ellipse.
                            double diam_px = diam_cm / profile.x_cm_pr_pixel;
                            double diam1_px = diam_cm / profile.z_cm_pr_pixel;

                            var g1 = g.CreatePen(color);
                            g1.Width = 2;

                            var ei = new EProfile.ElementInfo(){sel = this, x_px = x, y_px = z, pen = g1, ellipsew_px = diam_px, ellipseh_px = diam1_px, index = ki, symbol = EProfile.profileDefinition.PointSymbol.Circle };
                            profile.m_ElementCollection.Add(ei);

                            var dccVal = getDccAt(ki);
                            profile.addLegend(Color.White, "DCC " + dccVal.FormatWithXYUnit(true), EProfile.profileDefinition.PointSymbol.None);
                        }
                    }
                }
                return;
            }

            // Without a snap alignment the whole pipe polyline is drawn.
            profile.drawPolyline(this, g, m_polyline, EModel.Name, EProfile.profileDefinition.PointSymbol.Circle, false);
        }

        public override void collectKpAxisObjects(List<KpAxisDrawable> v)
        {
            base.collectKpAxisObjects(v);
            // The pipe adds itself after the base class adds its own objects.
            v.Add(this);
        }



        public override void getStripNames(List<string> v)
        {
            // Status strips appear only when their range list is non-empty; NA, OK and Bending
            // violation are always listed.
            if (m_vFreeSpanRanges.Count > 0)
                v.Add("Freespan");
            if (m_vExposedRanges.Count > 0)
                v.Add("Exposed");
            if (m_vBurriedRanges.Count > 0)
                v.Add("Covered");
            v.Add("NA");
            v.Add("OK");
            if (m_vPossibleErrorRanges.Count > 0)
                v.Add("Possible Burial Error");
            v.Add("Bending violation");
        }


        public override List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(String sNames, double kp0, double kp1)
        {
            List<StatusRange> v = null;
            int intColor = 0;
            List<KpAxisWindow.KPAxisRange> vR = new List<KpAxisWindow.KPAxisRange>();
            // Locking m_vFreeSpanRanges guards the reads of all the range lists, not just the free
            // span list.
            lock (m_vFreeSpanRanges)
            {
                if (sNames == "Freespan")
                {
                    v = m_vFreeSpanRanges;
                    intColor = unchecked((int)0xFFFF00FF);
                }
                if (sNames == "Exposed")
                {
                    v = m_vExposedRanges;
                    intColor = unchecked((int)0xFF00FF00);
                }
                if (sNames == "Covered")
                {
                    v = m_vBurriedRanges;
                    intColor = unchecked((int)0xFFFFFF00);
                }
                if (sNames == "NA")
                {
                    v = m_vNaRanges;
                    intColor = unchecked((int)0xFFFF0000);
                }
                if (sNames == "OK")
                {
                    v = m_vOkRanges;
                    intColor = unchecked((int)0xFF00FF00);
                }
                if (sNames == "Possible Burial Error")
                {
                    v = m_vPossibleErrorRanges;
                    intColor = System.Drawing.Color.Red.ToArgb();
                }


                // Names with no range list end up here; only "Bending violation" yields ranges,
                // and any other unknown name gets an empty list.
                if (v == null) //We can only create Is Bending violation group from the pipelines m_PipelineInformation
                {
                    // Bending data is used only when there is one PipeInformation entry per KP.
                    if (sNames == "Bending violation" && m_PipeInformation != null && m_PipeInformation.Length == m_vKPList.Count)
                    {
                        Pen penForBendingViolation = new Pen(Color.FromArgb(255, 0, 0), 3);
                        var bendingThreshold = this.GetDataModel().projectSettings.pipeSettings.m_dAcceptableFlexion_deg;
                        for (int i = 0; i < m_PipeInformation.Length; i++)
                        {
                            // Each point whose angle exceeds the project's flexion threshold in
                            // degrees becomes a zero-length range at that point's KP.
                            if (m_PipeInformation[i].m_dAngle > bendingThreshold)
                            {
                                var dCurKP = m_vKPList[i];
                                vR.Add(new KpAxisWindow.KPAxisRange(dCurKP, dCurKP, penForBendingViolation, sNames));
                            }
                        }
                    }
                    return vR;
                }
                // Forces full alpha so the strip colours chosen above are drawn opaque.
                intColor |= unchecked((int)0xFF000000);
                Pen P = new Pen(Color.FromArgb(intColor), 1);

                // Every range in the chosen list becomes one axis range, all sharing a single pen.
                foreach (var sr in v)
                    vR.Add(new KpAxisWindow.KPAxisRange(sr.kp0, sr.kp1, P, sNames));
            }
            return vR;
        }


    }
}
