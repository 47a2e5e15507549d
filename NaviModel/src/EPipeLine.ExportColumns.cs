/*
 * Builds and exports per-KP pipeline data: it samples burial status against the inner seabed flag
 * lines, writes runs of equal burial status to a CSV file, lists the export columns the pipe can
 * offer, and fills a requested column over a KP or index range. It also applies burial and status
 * edits, replays stored user edits after a recalculation, finds the pipe's cross-track position in
 * raw survey points, and records undo data for moved points. Most methods read the same parallel
 * per-point collections, m_vPoints_cm, m_vKPList and m_PipeInformation, so index i means the same
 * point in each. Undo recording needs two calls: CreateOldUndoData before points change and
 * CreateNewUndoDataAndPost afterwards, with the same index bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Event;
using NaviModel.ProjectTree;
using NaviModel.Tools;
using MetadataExtractor;
using NaviModel.Logging;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry.Filters;
using System.IO;
using NaviModel.CrossProfileAnalyzers;
using static NaviModel.CrossProfileAnalyzers.CrossProfileStatistic;

namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        /// <summary>
        /// Returns a new list with the same elements in the same order, or null when the pipe has
        /// no normals. Adding to or removing from the result does not change the source list.
        /// </summary>
        static List<EVector3D> cloneNormals(EPipeLine fromPipe)
        {
            if (fromPipe.m_vNormals == null)
            {
                return null;
            }

            return fromPipe.m_vNormals.Select(x => { return x; }).ToList();
        }

        /// <summary>
        /// Samples one burial record every dResolution_m metres from dKp0 toward dKp1 (KP is in
        /// km). Passing 0 for both KPs samples the whole pipe from minKP to maxKP. dResolution_m
        /// must be non-zero for the loop to advance.
        /// </summary>
        public List<BurialStatusRecord> GetEventData(double dResolution_m, IEnumerable<EFlagLine> flaglines, double dKp0 = 0, double dKp1 = 0)
        {
            // The bounds check runs only when both KPs are given. The start is rounded to 3
            // decimals before it is compared, and the end is not rounded. If only one KP is zero,
            // neither this check nor the defaults below apply.
            if (dKp0 != 0 && dKp1 != 0)
            {
                if (Math.Round(dKp0, 3) < this.minKP || dKp1 > this.maxKP)
                {
                    return new List<BurialStatusRecord>();
                }
            }
            if (dKp0 == 0 && dKp1 == 0)
            {
                dKp0 = minKP;
                dKp1 = maxKP;
            }

            // Only the first flag line of each inner seabed type is used. If either one is
            // missing, the method logs an error and returns an empty list.
            EFlagLine leftFlagline = flaglines.FirstOrDefault(x => x.m_type == EDigitizedLine.Types.LeftSeabedInner);
            EFlagLine rightFlagline = flaglines.FirstOrDefault(x => x.m_type == EDigitizedLine.Types.RightSeabedInner);
            if (leftFlagline == null || rightFlagline == null)
            {
                GlobalSingleton.LogError("Cannot get span information, inner flags does not exist.");
                return new List<BurialStatusRecord>();
            }

            // For a descending range the step is negated so that current_kp walks down toward
            // dKp1.
            if (dKp0 > dKp1)
            {
                dResolution_m = -dResolution_m;
            }

            double current_kp = dKp0;
            List<BurialStatusRecord> retData = new List<BurialStatusRecord>();
            // The direction of the range decides which comparison ends the loop. Example: dKp0 =
            // 1.000, dKp1 = 1.002 and a 1 m resolution give samples near 1.000, 1.001 and 1.002.
            while ((dKp0 <= dKp1 && current_kp <= dKp1) || (dKp0 > dKp1 && current_kp >= dKp1))
            {  
                // The pipe's KP list serves as the station values for the flag line's points, so
                // the flag line is expected to have one point per pipe point.
                EVector3D leftFlagPos = Geometry.PointAlongLine(leftFlagline.m_vPointList_cm, this.m_vKPList, current_kp);
                EVector3D rightFlagPos = Geometry.PointAlongLine(rightFlagline.m_vPointList_cm, this.m_vKPList, current_kp);

                retData.Add(GetBurialData(current_kp, leftFlagPos, rightFlagPos));

                // Converts the step from metres to km, for example 1 m becomes a KP step of 0.001.
                current_kp += dResolution_m * 0.001;
            }

            return retData;
        }

        /// <summary>
        /// Compares the pipe bottom with the mean height of the two flags. Example: flag z 100 and
        /// 120 give a mean of 110. A pipe centre at z 150 with a 40 cm diameter puts the bottom at
        /// 130. Since 110 &lt; 130, the result is Covered by 20.
        /// </summary>
        private BurialStatusRecord GetBurialData(double kp, EVector3D dLeftflagPos, EVector3D dRightFlagPos)
        {
            double dAverageFlagHeight = (dLeftflagPos.z + dRightFlagPos.z) / 2.0;
            // When no pipe position exists at this KP, the record is Exposed with a value of 0.
            EVector3D dPipePos = Geometry.PointAlongLine(this.m_vPoints_cm, this.m_vKPList, kp);

            if (dPipePos == null)
            {
                return new BurialStatusRecord(kp, 0d, BurialStatus.Exposed);
            }

            double dPipeDiameter_cm = getPipeDiameterAtKp_cm(kp);
            // Moves z from the pipe centre to the pipe bottom by subtracting half the diameter.
            dPipePos.z -= dPipeDiameter_cm * 0.5;

            if (dAverageFlagHeight < dPipePos.z)
            {
                return new BurialStatusRecord(kp, dPipePos.z - dAverageFlagHeight, BurialStatus.Covered);
            }

            // Example with a 40 cm diameter: a bottom at z 30 and a flag mean of 110 give a gap of
            // 80, which exceeds 40, so the result is Freespan 40. A gap of 30 does not exceed 40
            // and falls through to Exposed 0.
            double dGap_cm = dAverageFlagHeight - dPipePos.z;
            if (dGap_cm > dPipeDiameter_cm)
            {
                // Freespan
                return new BurialStatusRecord(kp, dGap_cm - dPipeDiameter_cm, BurialStatus.Freespan);
            }

            return new BurialStatusRecord(kp, 0d, BurialStatus.Exposed);
        }

        /// <summary>
        /// Returns null if the dialog is cancelled. Otherwise it creates one UserDefined flag line
        /// per option the user entered; the lines are only returned, not added to the pipe here.
        /// </summary>
        List<EFlagLine> GetUserFlags()
        {
            List<EFlagLine> retVal = null;
            UserFlagsWindow userFlagsWindow = new UserFlagsWindow();
            if (userFlagsWindow.ShowDialog() == DialogResult.OK)
            {
                retVal = new List<EFlagLine>();
                foreach (UserFlagsWindow.Options o in userFlagsWindow.m_vOptions)
                {
                    EFlagLine line = new EFlagLine(this);
                    line.m_type = EDigitizedLine.Types.UserDefined;
                    line.EModel.Name = o.sName;

                    // Generate a random color
                    Random rnd = new Random((o.sName + o.dDistance).GetHashCode());
                    int r = rnd.Next(255);
                    int g = rnd.Next(255);
                    int b = rnd.Next(255);
                    line.m_nColor = System.Drawing.Color.FromArgb(r, g, b).ToArgb();

                    // Anything other than M is taken as pipe radii.
                    line.SetDistanceType(o.enhed == UserFlagsWindow.distanceEnum.M ? EFlagLine.DistanceType.Meter : EFlagLine.DistanceType.Radier);
                    line.SetDistance(o.dDistance);
                    retVal.Add(line);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Takes a snapshot of the inclusive index range iBeg..iEnd from the four per-point
        /// collections. This must run before the points change so the snapshot holds the old state.
        /// </summary>
        List<PointsMovedEvent.PipeData> CreateOldUndoData(int m_iBeg, int m_iEnd)
        {
            var vOldData = new List<PointsMovedEvent.PipeData>();
            for (int i = m_iBeg; i <= m_iEnd; ++i)
            {
                vOldData.Add( new PointsMovedEvent.PipeData( m_vPoints_cm[i], m_vDirtyPointList[i], m_vPointList_Types[i], m_PipeInformation[i])  );
            }
            return vOldData;
        }

        /// <summary>
        /// Takes the post-edit snapshot of the same range and pairs it with vOldData by position: j
        /// counts from 0 while i walks iBeg..iEnd. vOldData must therefore come from
        /// CreateOldUndoData with the same bounds. The pairs are posted as one PointsMovedEvent to
        /// the data model history.
        /// </summary>
        void CreateNewUndoDataAndPost(int m_iBeg, int m_iEnd, List<PointsMovedEvent.PipeData> vOldData)
        {
            var vNewData = new List<PointsMovedEvent.PipeData>();
            for (int i = m_iBeg; i <= m_iEnd; ++i)
            {
                vNewData.Add(new PointsMovedEvent.PipeData(m_vPoints_cm[i], m_vDirtyPointList[i], m_vPointList_Types[i], m_PipeInformation[i]));
            }

            PointsMovedEvent pme = new PointsMovedEvent(this);
            int j = 0;
            for (int i = m_iBeg; i <= m_iEnd; ++i, j++)
            {
                pme.vIndexValue.Add(new KeyValuePair<int, PointsMovedEvent.UndoData>(i, new PointsMovedEvent.UndoData(vOldData[j], vNewData[j])));
            }
            GetDataModel().GetHistory().AddEvent(pme, false);
        }

        void pnPipeListingWindow()
        {
            DockContent wPipeListing = new PipeListingWindow(this);
            wPipeListing.Show(GlobalSingleton.MF.DockPanel);
        }

        /// <summary>
        /// Does nothing without the pipe dongle. If the user confirms the dialog, it optionally
        /// realigns the range to observations, then recollects pipe information using the quality
        /// and burial choices from the form. The polyline is refreshed even when the dialog is
        /// cancelled.
        /// </summary>
        public void RecalcRange(double dKp_start, double dKp_end)
        {
            if (!CheckForPipeDongle())
                return;

            if (AutoForm.getFromUser<RecalcPipeRangeForm>("Recalculate") != null)
            {
                if (RecalcPipeRangeForm.m_bRecalcPosition)
                {
                    AlignToObservations(dKp_start, dKp_end, true);
                }
                if (RecalcPipeRangeForm.m_bRecalcPosition || m_Children.Count == 0 || m_Children.OfType<EFlagLine>().All(x => true))
                {
                    CollectPipeInformation_kp(dKp_start, dKp_end, RecalcPipeRangeForm.m_bRecalcQuality, RecalcPipeRangeForm.m_bRecalcBurial);
                }

                // Re-executes every stored user edit in list order, so manual burial and status
                // edits are laid back over the freshly recalculated data.
                if (userEdits != null)
                {
                    foreach (ESelectable s in userEdits.m_Children)
                    {
                        ((UserEdit)s).execute(this);
                    }

                    UpdateKpAxisWindow();
                }
            }

            m_polyline.Update();
        }

        /// <summary>
        /// Applies the burial edit at once and then stores it in userEdits so RecalcRange can
        /// replay it later. If userEdits is null, the edit takes effect but is not kept. The logged
        /// length converts km to metres, for example 1.2 to 1.5 logs about 300 meters.
        /// </summary>
        public void onApplyBurial(string sBurial, double startKP, double endKp)
        {
            if (!CheckForPipeDongle())
                return;

            GlobalSingleton.LogMessage("Apply " + sBurial + " from " + startKP.ToString() + " to " + endKp.ToString() + " => " + (1000.0 * (endKp - startKP)).ToString() + " meters");
            ApplyBurialEdit ba = new ApplyBurialEdit(startKP, endKp, sBurial);
            ba.execute(this);

            if (userEdits != null)
            {
                userEdits.AddChild(ba);
                // Sorts the edits so that replay in RecalcRange runs them in the order their sort
                // defines.
                userEdits.m_Children.Sort();
                userEdits.Refresh(userEdits);
            }
            UpdateKpAxisWindow();
        }

        /// <summary>
        /// Works like onApplyBurial but for the quality status. It executes, stores and sorts an
        /// ApplyStatusEdit, then refreshes the KP axis window.
        /// </summary>
        public void onApplyStatus(string sQuality, double startKP, double endKp)
        {
            if (!CheckForPipeDongle())
                return;

            GlobalSingleton.LogMessage("Apply " + sQuality + " from " + startKP.ToString() + " to " + endKp.ToString() + " => " + (1000.0 * (endKp - startKP)).ToString() + " meters");

            ApplyStatusEdit ba = new ApplyStatusEdit(startKP, endKp, sQuality);
            ba.execute(this);

            if (userEdits != null)
            {
                userEdits.AddChild(ba);
                userEdits.m_Children.Sort();
                userEdits.Refresh(userEdits);
            }
            UpdateKpAxisWindow();
        }

        /// <summary>
        /// Returns one 2D point per index in iBeg..iEnd. x is the detected pipe's offset along the
        /// horizontal normal and y is its height relative to the stored pipe point, both in cm.
        /// </summary>
        public List<EVector2D> Pipelock(int iBeg, int iEnd)
        {
            List<EVector2D> vPipeLocation = new List<EVector2D>();

            EVector3D toRight = new EVector3D();
            EVector2D nextCenter = new EVector2D();
            List<EVector3D> vci = new List<EVector3D>();
            for (int i = iBeg; i <= iEnd; i++)
            {
                EVector3D n = getNormalAt(i);

                toRight.set(-n.y, n.x, 0);

                EVector3D toRightI = new EVector3D(n.x, n.y, 0);

                // The list is reused for every index, so it is cleared before raw points are
                // gathered for the next search area.
                vci.Clear();
                nextCenter.x = -n.y;
                nextCenter.y = n.x;
                // The search rectangle is centred on the pipe point and turned to the heading of
                // the across-pipe direction (-n.y, n.x).
                ERect area = new ERect(new EVector2D(m_vPoints_cm[i].x, m_vPoints_cm[i].y), 200, 40, -nextCenter.heading_deg());

                GetDataModel().GetSurvey().GetRawPoints(area, vci);

                PipeDetector pdOut = new PipeDetector(getPipeDiameterAt_cm(i), 2, false);

                int ii = i;
                for (int ci = 0; ci < vci.Count; ci++)
                {
                    // Projects each raw point's offset from the pipe point onto the horizontal
                    // normal. Both values are then converted from cm to m, and z is negated before
                    // it is passed to the detector.
                    double p = ((vci[ci] - m_vPoints_cm[ii]).dot(toRightI));
                    double z = (vci[ci].z - m_vPoints_cm[ii].z);

                    p = p * 0.01;
                    z = z * 0.01;
                    pdOut.addPoint_m(p, -z);
                }

                EVector2D pos = pdOut.getPipePoint();

                // Converts the detector result back to cm and negates y again, which restores the
                // original sign of z.
                EVector2D clp = new EVector2D(pos.x * 100, -pos.y * 100);

                vPipeLocation.Add(clp);
            }

            return vPipeLocation;
        }

        /// <summary>
        /// The range is stored sorted, so the argument order does not matter.
        /// </summary>
        public void SetKpRange(double a, double b)
        {
            m_minKP = Math.Min(a, b);
            m_maxKP = Math.Max(a, b);
        }

        public override void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
        {
            // Hands out the pipe's own point list object, not a copy.
            vRoute = m_vPoints_cm;
            sName = EModel.Name;
        }

        /// <summary>
        /// Writes one CSV line "startKP;endKP;status;max" per run of equal burial status in
        /// m_PipeInformation. KPs are written with 3 decimals and the max value in metres with 2
        /// decimals, all in invariant culture. Failures to create the folder or file return without
        /// writing anything.
        /// </summary>
        protected void onExportFreespansBurials()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportPipeRanges, null))
                return;

            string lastStatus = "";
            double maxKpInterval = 0;
            double startKpInterval = 0;
            double endKpInterval = 0;
            string startKp_label = m_minKP.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            string endKp_label = m_maxKP.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            DataModel dm = GetDataModel();
            if (dm == null)
            {
                return;
            }

            if (m_PipeInformation == null)
                return;

            string filename = dm.ExportPath + "Freespans_Burials_" + startKp_label + "_" + endKp_label + ".csv";
            if (EFile.CreateDirectory(Path.GetDirectoryName(filename)) == null)
            {
                return;
            }

            StreamWriter sw = EFile.writeFile(filename);

            if (sw == null)
            {
                return;
            }

            // Runs one step past the end. The extra entry is a fresh PipeInformation whose status
            // is meant to differ from the last run, which forces that run's line to be written.
            for (int i = 0; i <= m_PipeInformation.Length; i++)
            {
                PipeInformation p = null;
                if (i == m_PipeInformation.Length)
                {
                    // last line, to write last freespan, if any
                    p = new PipeInformation();
                }
                else
                {
                    p = m_PipeInformation[i];
                }
                // Null entries are skipped, so they neither end a run nor add to its maximum.
                if (p != null)
                {
                    if (p.m_sBurialStatus != lastStatus)
                    {
                        // status has changed, new freespan/buried interval
                        if (i > 0)
                        {
                            endKpInterval = m_vKPList[i - 1];
                            string kpBeg = startKpInterval.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                            string kpEnd = endKpInterval.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                            string maxkp_str = ((maxKpInterval * 0.01).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                            sw.WriteLine(kpBeg + ";" + kpEnd + ";" + lastStatus + ";" + maxkp_str);
                        }

                        // Skipped on the extra last step, so no new run is opened past the final
                        // point.
                        if (i < m_vKPList.Count)
                        {
                            startKpInterval = m_vKPList[i];
                            lastStatus = p.m_sBurialStatus;
                            // The first point of each run only resets the maximum. Its own gap is
                            // not counted, because the change branch handles it.
                            maxKpInterval = 0;
                        }
                    }
                    else
                    {
                        // status has not changed, calculate the max freespan
                        double kp = p.m_dTopOfPipe_cm;
                        double kp_plus_diameter = p.m_dTopOfPipe_cm + getPipeDiameterAt_cm(i);
                        double dInnerAverage_cm = p.m_dInnerAverage_cm;
                        double diff = kp - dInnerAverage_cm;
                        // If the top of the pipe is at or above the inner average, diff is top
                        // minus average. If the bottom (top + diameter) is still below the
                        // average, diff is the gap under the pipe; otherwise it is average minus
                        // top. Example with diameter 40: top 100 and average 150 give 150 - 140 =
                        // 10, written as 0.10.
                        if (kp < dInnerAverage_cm)
                        {
                            if (kp_plus_diameter < dInnerAverage_cm)
                            {
                                diff = dInnerAverage_cm - kp_plus_diameter;
                            }
                            else
                            {
                                diff = dInnerAverage_cm - kp;
                            }
                        }
                        if (diff > maxKpInterval)
                        {
                            maxKpInterval = diff;
                        }
                    }
                }
            }
            sw.Close();

            EUtil.showFileReadyMessage(filename, "Range export done", true, false);
        }

        /// <summary>
        /// Fills the export form with column types taken by fixed index from DataModel.m_vTypes and
        /// m_vDescription, under category names. The same type can appear under several categories,
        /// for example 68 under both Pipe and Rov.
        /// </summary>
        public override void GetDataTypes(AsciiExportForm.ExportTypes et)
        {
            string[] types = DataModel.m_vTypes;
            string[] descr = DataModel.m_vDescription;
            et.Add(types[0], descr[0], "Pipe");
            et.Add(types[1], descr[1], "Pipe");
            et.Add(types[2], descr[2], "Pipe");
            et.Add(types[67], descr[67], "Pipe");
            et.Add(types[5], descr[5], "Pipe");
            et.Add(types[65], descr[65], "Pipe");

            // Adds indices 9 through 25 except 14 and 22.
            for (int i = 9; i < 26; ++i)
            {
                if (i != 22 && i != 14)
                    et.Add(types[i], descr[i], "Pipe");
            }
            et.Add(types[29], descr[29], "Pipe");
            et.Add(types[30], descr[30], "Pipe");
            et.Add(types[31], descr[31], "Pipe");
            et.Add(types[32], descr[32], "Pipe");
            et.Add(types[33], descr[33], "Pipe");
            et.Add(types[41], descr[41], "Pipe");
            et.Add(types[42], descr[42], "Pipe");
            et.Add(types[43], descr[43], "Pipe");
            et.Add(types[44], descr[44], "Pipe");
            et.Add(types[46], descr[46], "Pipe");
            et.Add(types[47], descr[47], "Pipe");
            et.Add(types[59], descr[59], "Pipe");
            et.Add(types[63], descr[63], "Pipe");
            et.Add(types[64], descr[64], "Pipe");
            et.Add(types[66], descr[66], "Pipe");
            et.Add(types[68], descr[68], "Pipe");
            et.Add(types[69], descr[69], "Pipe");
            et.Add(types[70], descr[70], "Pipe");
            et.Add(types[71], descr[71], "Pipe");
            et.Add(types[73], descr[73], "Pipe");
            et.Add(types[74], descr[74], "Pipe");
            et.Add(types[75], descr[75], "Pipe");
            et.Add(types[76], descr[76], "Pipe");
            et.Add(types[77], descr[77], "Pipe");
            et.Add(types[95], descr[95], "Pipe");
            et.Add(types[96], descr[96], "Pipe");
            et.Add(types[97], descr[97], "Pipe");
            et.Add(types[98], descr[98], "Pipe");
            et.Add(types[102], descr[102], "Pipe");
            et.Add(types[103], descr[103], "Pipe");
            et.Add(types[104], descr[104], "Pipe");
            et.Add(types[106], descr[106], "Pipe");
            et.Add(types[107], descr[107], "Pipe");
            et.Add(types[133], descr[133], "Pipe");
            et.Add(types[134], descr[134], "Pipe");
            et.Add(types[135], descr[135], "Pipe");
            et.Add(types[136], descr[136], "Pipe");

            // Rov columns are offered only when the data model has an ROV info provider. Types 119
            // and 120 are added here only when a scan profile set exists.
            if (GetDataModel().GetRovInfoProvider() != null)
            {
                et.Add(types[15], descr[15], "Rov");
                et.Add(types[68], descr[68], "Rov");
                et.Add(types[26], descr[26], "Rov");
                et.Add(types[27], descr[27], "Rov");
                et.Add(types[28], descr[28], "Rov");
                et.Add(types[0], descr[0], "Rov");
                et.Add(types[1], descr[1], "Rov");
                et.Add(types[2], descr[2], "Rov");
                et.Add(types[67], descr[67], "Rov");
                et.Add(types[4], descr[4], "Rov");
                et.Add(types[29], descr[29], "Rov");
                et.Add(types[30], descr[30], "Rov");
                et.Add(types[9], descr[9], "Rov");
                et.Add(types[16], descr[16], "Rov");
                et.Add(types[34], descr[34], "Rov");
                et.Add(types[35], descr[35], "Rov");
                et.Add(types[36], descr[36], "Rov");
                et.Add(types[37], descr[37], "Rov");
                et.Add(types[38], descr[38], "Rov");
                et.Add(types[39], descr[39], "Rov");
                et.Add(types[40], descr[40], "Rov");
                et.Add(types[41], descr[41], "Rov");
                et.Add(types[42], descr[42], "Rov");
                et.Add(types[48], descr[48], "Rov");
                et.Add(types[44], descr[44], "Rov");
                et.Add(types[18], descr[18], "Rov");
                et.Add(types[51], descr[51], "Rov");
                et.Add(types[56], descr[56], "Rov");
                et.Add(types[58], descr[58], "Rov");
                et.Add(types[63], descr[63], "Rov");
                et.Add(types[64], descr[64], "Rov");
                et.Add(types[77], descr[77], "Rov");
                et.Add(types[78], descr[78], "Rov");
                et.Add(types[79], descr[79], "Rov");
                et.Add(types[82], descr[82], "Rov");
                et.Add(types[83], descr[83], "Rov");
                et.Add(types[84], descr[84], "Rov");
                et.Add(types[85], descr[85], "Rov");
                et.Add(types[86], descr[86], "Rov");
                et.Add(types[87], descr[87], "Rov");

                if (m_ScanProfileSet != null)
                {
                    et.Add(types[119], descr[119], "Rov");
                    et.Add(types[120], descr[120], "Rov");
                }
            }

            // Video columns are offered only when at least one video is loaded.
            if (VideoManager.VideoCount() != 0)
            {
                et.Add(types[53], descr[53], "Video");
                et.Add(types[54], descr[54], "Video");
                et.Add(types[57], descr[57], "Video");
                et.Add(types[88], descr[88], "Video");
                et.Add(types[89], descr[89], "Video");
                et.Add(types[90], descr[90], "Video");
                et.Add(types[91], descr[91], "Video");
                et.Add(types[92], descr[92], "Video");
                et.Add(types[93], descr[93], "Video");
                et.Add(types[94], descr[94], "Video");
                et.Add(types[99], descr[99], "Video");
                et.Add(types[100], descr[100], "Video");
                et.Add(types[101], descr[101], "Video");
                et.Add(types[113], descr[113], "Video");
                et.Add(types[114], descr[114], "Video");
            }

            if (GetDataModel().getSelectables<EventCollection>().Any())
            {
                et.Add(types[111], descr[111], "Event");
                et.Add(types[112], descr[112], "Event");
            }

            et.Add(types[55], descr[55], "Pipe");
            et.Add(types[60], descr[60], "Pipe");
            et.Add(types[61], descr[61], "Pipe");
            et.Add(types[62], descr[62], "Pipe");

            var profileAnalyzerDataTypes = GlobalSingleton.DataModel.CrossProfileAnalyzerData.GetDataTypes();
            if (profileAnalyzerDataTypes.Any())
            {
                foreach (CrossProfileDataTypes dataType in profileAnalyzerDataTypes)
                {
                    // Profile analyser columns are named "analyser: type", not by m_vTypes
                    // entries.
                    et.Add($"{dataType.CrossProfileAnalyzer}: {dataType.DataType.FriendlyName()}", "Profile Analyser: " + dataType.DataType.FriendlyName(), "Profile Analyser");
                }
            }

            var headerNames = GlobalSingleton.DataModel.GetPipeTrackerManager(false)?.getMetaColumnNames();
            if (headerNames != null && headerNames.Any()) // Only show annotation types if PuTo is loaded and has annotations
            {
                // Each metadata column name is offered twice, once for the nearest record and once
                // for the best record.
                foreach (string h in headerNames)
                {
                    et.Add(h, "Nearest Pipetracker Meta Data", "Nearest Pipetracker Record");
                    et.Add(h, "Best Pipetracker Meta Data", "Best Pipetracker Record");
                }

                et.Add(types[0], descr[0], "Nearest Pipetracker Record");
                et.Add(types[1], descr[1], "Nearest Pipetracker Record");
                et.Add(types[2], descr[2], "Nearest Pipetracker Record");
                et.Add(types[5], descr[5], "Nearest Pipetracker Record");
                et.Add(types[19], descr[19], "Nearest Pipetracker Record");
                et.Add(types[15], descr[15], "Nearest Pipetracker Record");
                et.Add(types[4], descr[4], "Nearest Pipetracker Record");

                et.Add(types[0], descr[0], "Best Pipetracker Record");
                et.Add(types[1], descr[1], "Best Pipetracker Record");
                et.Add(types[2], descr[2], "Best Pipetracker Record");
                et.Add(types[5], descr[5], "Best Pipetracker Record");
                et.Add(types[19], descr[19], "Best Pipetracker Record");
                et.Add(types[15], descr[15], "Best Pipetracker Record");
                et.Add(types[4], descr[4], "Best Pipetracker Record");
            }

            if (m_ScanProfileSet != null)
            {
                et.Add(types[117], descr[117], "Scan profile");
                et.Add(types[118], descr[118], "Scan profile");
                
                et.Add(types[0], descr[0], "Scan profile");
                et.Add(types[1], descr[1], "Scan profile");
                et.Add(types[2], descr[2], "Scan profile");
                et.Add(types[19], descr[19], "Scan profile");
                et.Add(types[20], descr[20], "Scan profile");
                et.Add(types[12], descr[12], "Scan profile");
                

                et.Add(types[119], descr[119], "Scan profile");
                et.Add(types[120], descr[120], "Scan profile");
            }

            // Without a survey, types that need one are removed. The index steps back after each
            // removal so the entry that moved into slot i is checked too.
            if (GetDataModel().GetSurvey() == null)
            {
                for (int i = 0; i < et.Count; i++)
                {
                    if (DataModel.NeedSurvey(et.GetType(i)))
                    {
                        et.Remove(i);
                        i--;
                    }
                }
            }

            // Applies the same removal to types that need child objects when the pipe has none.
            if (m_Children.Count == 0)
            {
                for (int i = 0; i < et.Count; i++)
                {
                    if (DataModel.NeedChildren(et.GetType(i)))
                    {
                        et.Remove(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a KP range to an inclusive index range, which is the result of the binary searches
        /// below. m_vKPList must be sorted ascending for BinarySearch to be valid.
        /// </summary>
        public void calculateIndexRange(double kpbeg, double kpend, out int iBeg, out int iEnd)
        {
            iBeg = int.MaxValue;
            iEnd = int.MinValue;
            long Kpbeg = (long)Math.Round(kpbeg * 1000000.0);
            long Kpend = (long)Math.Round(kpend * 1000000.0);
            for (int i = 0; i < m_vPoints_cm.Count; i++)
            {
                long iKpcm = (long)Math.Round(m_vKPList[i] * 1000000.0);

                if (Kpbeg <= iKpcm && iKpcm <= Kpend)
                {
                    if (i <= iBeg)
                    {
                        iBeg = i;
                    }
                    if (i >= iEnd)
                    {
                        iEnd = i;
                    }
                }
            }
            var resultBeg = m_vKPList.BinarySearch(kpbeg);
            // A miss gives the complement of the insertion point, which is the first index whose
            // KP is above kpbeg.
            if (resultBeg < 0) resultBeg = ~resultBeg;           
            
            var resultEnd = m_vKPList.BinarySearch(kpend);
            // On a miss, kpend maps to the last index whose KP is below it. Example: KPs [0.0,
            // 0.5, 1.0] with kpbeg 0.2 and kpend 0.9 give iBeg 1 and iEnd 1.
            if (resultEnd < 0)
            {
                resultEnd = ~resultEnd;
                resultEnd--;
            }

            // A start past every KP, or an end before every KP, yields iBeg = int.MaxValue and
            // iEnd = int.MinValue. Loops from iBeg to iEnd then run zero times.
            if(resultBeg == m_vKPList.Count)
            {
                resultBeg = int.MaxValue;
                resultEnd = int.MinValue;
            }

            if (resultEnd == -1)
            {
                resultBeg = int.MaxValue;
                resultEnd = int.MinValue;
            }
            iBeg = resultBeg;
            iEnd = resultEnd;

        }

        /// <summary>
        /// Returns null without an ROV info provider. Otherwise it asks the provider for the ROV
        /// record matching the cross-pipe plane at point i.
        /// </summary>
        TrackRecord CalculateTrackRecord(int i)
        {
            IRovInfo rovInfo = GetDataModel()?.GetRovInfoProvider();
            if (rovInfo == null)
                return null;

            EPlane plane = getPlaneAt(i);
            return rovInfo.GetRovInfoFromPlane(plane);
        }

        /// <summary>
        /// Builds the plane through point i from the normal turned 90 degrees in the horizontal
        /// plane, with z dropped. Example: n = (1, 0, 0.3) gives (0, 1, 0).
        /// </summary>
        EPlane getPlaneAt(int i)
        {
            EVector3D n = getNormalAt(i);

            // Set right direction
            EVector3D toRight = new EVector3D(-n.y, n.x, 0);

            return new EPlane(m_vPoints_cm[i], toRight);
        }

        /// <summary>
        /// Reads the cached track record. It returns null when no pipe information exists or the
        /// index is outside it.
        /// </summary>
        public TrackRecord GetTrackRecord(int i)
        {
            if (m_PipeInformation == null)
            {
                return null;
            }
            if (i >= 0 && i < m_PipeInformation.Length)
            {
                return m_PipeInformation[i].trackRecord;
            }
            return null;
        }

        /// <summary>
        /// DateTime.MinValue stands for "no track record" at that index.
        /// </summary>
        DateTime GetTrackTime(int i)
        {
            TrackRecord tr = GetTrackRecord(i);
            if (tr == null)
                return DateTime.MinValue;
            return tr.time;
        }

        /// <summary>
        /// Fills column cd with data of type cd.DataType, one value every nStepSize points. Nothing
        /// is written when there are no points or the step is 0.
        /// </summary>
        public override void GetDataOfType(ENMSelectable.ColumnData cd, int Antal)
        {
            int nStepSize = cd.nStepSize;
            string sDataType = cd.DataType;
            CultureInfo ci = CultureInfo.InvariantCulture;
            bool bRovAscending = IsRovAscending();

            if (m_vPoints_cm.Count == 0)
            {
                return;
            }
            if (nStepSize == 0)
            {
                return;
            }
            int iBeg = 0;
            int iEnd = m_vPoints_cm.Count - 1;
            // A positive Antal below the last index caps the range at index Antal, for example
            // Antal 10 covers indices 0 to 10.
            if (Antal > 0 && Antal < iEnd)
            {
                iEnd = Antal;
            }
            // When Antal is not 1 and the column has a non-empty KP range, that KP range replaces
            // both bounds, including any Antal cap.
            if (Antal != 1 && cd.dStartKP != cd.dEndKP)
            {
                CalculateIndexRange(cd.dStartKP, cd.dEndKP, out iBeg, out iEnd, false);
            }
            // Progress is counted in steps, using integer division. For example 101 points at step
            // 10 give 10.
            cd.InitProgress((iEnd - iBeg + 1) / nStepSize);
            string[] s = DataModel.m_vTypes;
            // The raw-points temp file is kept only for the two ROV column types 37 and 38. For
            // any other type the file is deleted, ignoring failures, and the cached lookup is
            // cleared.
            if (m_RawPointsFile != null && sDataType != "Rov" + cd.sSep + s[37] && sDataType != "Rov" + cd.sSep + s[38])
            {
                try
                {
                    File.Delete(m_RawPointsFile);
                }
                catch
                {
                    // Silently fail
                }
                m_RawPointsFile = null;
                m_vRawPointFound = null;
            }

            // Each exporter is called in turn with the same type string and index range.
            CrossProfileAnalyzerStatistic(cd, nStepSize, iEnd, iBeg, sDataType);

            //Pipetracker data
            BestPipetrackerData(cd, nStepSize, iEnd, iBeg, sDataType, s);

            NearestPipetrackerData(cd, nStepSize, iEnd, iBeg, sDataType, s);

            //Pipe export stuff
            PipeLineExportStuff(cd, nStepSize, iEnd, iBeg, sDataType, s, bRovAscending, ci);

            ScanProfileExportStuff(cd, nStepSize, iEnd, iBeg, sDataType);

            // Rov export stuff
            RovExportStuff(cd, nStepSize, iEnd, iBeg, sDataType, s, bRovAscending, ci);

            //Video specific data
            VideoExportStuff(cd, nStepSize, iEnd, iBeg, sDataType, s, ci);

            //Event specific data
            EventExportStuff(cd, nStepSize, iEnd, iBeg, sDataType, s, ci);
        }
    }
}
