/*
 * Holds one contiguous run of accepted pipetracker records and the smoothed line derived from
 * them. It exposes both to the 3D view, the KP axis strips, profiles and polyline export.
 * RangeCalculator.newRanges fills a range through addRecord, sorts acceptedRecords, and then calls
 * MakeTouchTree and CreateFilteredLine in that order, so the touch tree and the filtered line both
 * work from the sorted records. minKP and maxKP are read from acceptedRecords on every access, so
 * records added later widen them at once. PipetrackerRangesFolder is only a named tree node that
 * groups ranges.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static NaviModel.EProfile;
using CaltaTec;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NaviModel.ProjectTree;
using System;
using System.Diagnostics;
using static Alvetro.GeneralObject.GPipe;

namespace NaviModel
{
    /// <summary>
    /// A line segment which knows its minKP and maxKP
    /// </summary>
    [DebuggerDisplay("Range ( {minKP.ToString(\"F3\")} - {maxKP.ToString(\"F3\")} )")]
    public class PipeTrackerRange : ENMSelectable
    {
        /// <summary>
        /// Spatial index over acceptedRecords.m_vPoints. It stays null until MakeTouchTree runs, so
        /// GetBoundingBox returns null before then and FindNearestPoint cannot be used.
        /// </summary>
        private ETouchTree m_TouchTree;

        /// <summary>
        /// Raw records of this range, kept as parallel lists (point, quality, KP, time, source,
        /// meta) that share one index. minKP, maxKP and the touch tree are all derived from it.
        /// </summary>
        public PipContainer acceptedRecords = new PipContainer();

        public double minKP
        {
            get
            {
                return acceptedRecords.GetKpMin();
            }
        }

        public double maxKP
        {
            get
            {
                return acceptedRecords.GetKpMax();
            }
        }

        /// <summary>
        /// Smoothed line built by CreateFilteredLine. newRanges replaces this empty default, and
        /// drawing, touch, profile and export all read it rather than the raw records.
        /// </summary>
        public FilteredLine filteredLine = new FilteredLine();

        public static string s_GetTypeName()
        {
            return "PipeTrackerRange";
        }

        public PipeTrackerRange()
        {
            EModel.Name = "Range";
        }

        public void addRecord(EVector3D p, double quality, double kp, DateTime time, PtSource source, MetaRecord meta)
        {
            acceptedRecords.AddRecord(p, quality, kp, time, source, meta);
        }

        public override void collectKpAxisObjects(List<KpAxisDrawable> v)
        {
            base.collectKpAxisObjects(v);
            v.Add(this);
        }

        /// <summary>
        /// Returns at most one bar per call: the raw records' KP extent for the "Pipetracker"
        /// strip, or the filtered line's KP extent for "Kalman", matching the names getStripNames
        /// offers. Any other name yields an empty list.
        /// </summary>
        public override List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
        {
            var collect = new List<KpAxisWindow.KPAxisRange>();
            if (sNames == "Pipetracker")
            {
                int w = 1;
                // Unselected ranges draw as a 1-pixel grey bar, selected ones as a 3-pixel white
                // bar.
                int c = 0xa0a0a0;
                if (IsSelected(this))
                {
                    c = 0xffffff;
                    w = 3;
                }
                // OR-ing in the top byte makes the colour fully opaque, because
                // Color.FromArgb(int) takes alpha from those bits. The unchecked cast lets the
                // 0xff000000 literal become a negative int.
                c |= unchecked((int)0xff000000);
                Pen pen = new Pen(Color.FromArgb(c), w);
                collect.Add(new KpAxisWindow.KPAxisRange(minKP, maxKP, pen, sNames));
            }
            if (sNames == "Kalman")
            {
                // These locals shadow the minKP/maxKP properties, so the Kalman bar shows the
                // filtered line's extent, and it is added only when getKpRange reports one.
                double minKP, maxKP;
                if (filteredLine.getKpRange(out minKP, out maxKP))
                {
                    Pen pen = new Pen(Color.Blue);
                    collect.Add(new KpAxisWindow.KPAxisRange(minKP, maxKP, pen, sNames));
                }
            }
            return collect;
        }

        /// <summary>
        /// Draws only the filtered line, and only when the range sits under a PipetrackerManager
        /// whose m_bDrawFiltered flag is set. Selection switches its colour from the manager's
        /// FilterColor to yellow.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            var ptm = this.getParent<PipetrackerManager>();

            if (ptm == null) return;
            if (!ptm.m_bDrawFiltered) return;
            if (this.filteredLine == null) return;

            // Line width is pushed and popped around the draw so the one-pixel-wider width does
            // not carry into later GL drawing.
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            eGl.LineWidth(getCurrentLineWidth(this) + 1);

            var filterColor = IsSelected() ?
                Color.FromArgb(255, 255, 0) : ptm.FilterColor;

            this.filteredLine.DrawGL(Glp, filterColor);

            eGl.PopAttributes();
        }

        /// <summary>
        /// Hit-tests against the filtered polyline, not the raw records. A null result means no
        /// filtered line or no hit.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            if (this.filteredLine == null) return null;
            var m_PolyLine = this.filteredLine.m_PolyLine;
            if (m_PolyLine == null) return null;
            var position = m_PolyLine.TouchAlong(glp);
            if (position == null) return null;
            return new TouchedObject(position, this);
        }

        /// <summary>
        /// Adds the pipetracker range to a gui profile
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            base.drawProfile(g, profile);
            profile.drawPolyline(this, g, filteredLine.m_PolyLine,
                "Pipetracker Filtered", profileDefinition.PointSymbol.Circle, false);
        }

        /// <summary>
        /// Returns a new container in which each accepted record is moved onto the filtered line,
        /// keeping its quality, KP, time, source and meta. acceptedRecords itself is not modified.
        /// </summary>
        public PipContainer snapRecordsToFilteredLine()
        {
            return snapRecordsToFilteredLine(this.acceptedRecords, this.filteredLine);
        }

        /// <summary>
        /// For each record it finds the nearest filtered vertex by brute force, costing records
        /// times vertices distance checks, then picks an adjacent segment and projects the record
        /// onto it.
        /// </summary>
        private static PipContainer snapRecordsToFilteredLine(PipContainer acceptedRecords, FilteredLine filteredLine)
        {
            var m_Polyline_points = new List<EVector3D>();
            var m_AllPipePoints_RejusedExcluded = new List<EVector3D>();
            var newPipePoints = new List<EVector3D>();

            for (int i = 0; i < filteredLine.m_vPoints.Count; i++)
            {
                m_Polyline_points.Add(filteredLine.m_vPoints[i]);
            }

            for (int i = 0; i < acceptedRecords.m_vPoints.Count; i++)
            {
                m_AllPipePoints_RejusedExcluded.Add(acceptedRecords.m_vPoints[i]);
            }

            // With a non-empty polyline this is overwritten on the first vertex compared for each
            // record. With an empty polyline it stays 0 and the record keeps its position.
            int iClosest = 0;

            for (int i = 0; i < m_AllPipePoints_RejusedExcluded.Count; ++i)
            {
                double minLen = double.MaxValue;

                for (int j = 0; j < m_Polyline_points.Count; ++j)
                {
                    double currLen = (m_Polyline_points[j] - m_AllPipePoints_RejusedExcluded[i]).len();

                    if (currLen < minLen)
                    {
                        iClosest = j;
                        minLen = currLen;
                    }
                }

                int iA;
                int iB;

                // Interior vertex: use the segment toward whichever neighbour is nearer. Example:
                // vertices (0,0), (10,0), (20,0) and record (12,3) give iClosest 1, a≈12.4 and
                // b≈8.5, so segment 1–2 is used.
                if (iClosest > 0 && iClosest + 1 < m_Polyline_points.Count)
                {
                    double a = (m_Polyline_points[iClosest - 1] - m_AllPipePoints_RejusedExcluded[i]).len();
                    double b = (m_Polyline_points[iClosest + 1] - m_AllPipePoints_RejusedExcluded[i]).len();

                    if (a < b)
                    {
                        iA = iClosest - 1;
                        iB = iClosest + 0;
                    }
                    else
                    {
                        iA = iClosest + 0;
                        iB = iClosest + 1;
                    }
                }
                else if (iClosest <= 0)
                {
                    // First vertex, or an empty polyline: take the segment toward index 1.
                    iA = iClosest + 0;
                    iB = iClosest + 1;
                }
                else
                {
                    // Last vertex: take the final segment.
                    iA = iClosest - 1;
                    iB = iClosest + 0;
                }

                EVector3D newPoint;

                // With fewer than two vertices there is no segment, so the record keeps its
                // original position.
                if (iB < m_Polyline_points.Count)
                {
                    EVector3D aptoP = m_AllPipePoints_RejusedExcluded[i] - m_Polyline_points[iA];
                    EVector3D ptoB = m_Polyline_points[iB] - m_Polyline_points[iA];
                    // The projection is onto the infinite line through the two vertices and is not
                    // clamped, so a point beyond a segment end lands past that end. Continuing the
                    // example, (2,3) projected onto (10,0) gives (2,0), so the record moves to
                    // (12,0).
                    EVector3D aptoP_onto_ptoB = aptoP.projectedOnto(ptoB);
                    newPoint = m_Polyline_points[iA] + aptoP_onto_ptoB;
                }
                else
                {
                    newPoint = m_AllPipePoints_RejusedExcluded[i];
                }

                newPipePoints.Add(newPoint);
            }

            var newPipetrackerMessages = new PipContainer();

            // newPipePoints was filled in the same record order, so index i pairs each snapped
            // point with its original attributes.
            for (int i = 0; i < acceptedRecords.m_vPoints.Count; i++)
            {
                var newPosition = newPipePoints[i];
                var quality = acceptedRecords.m_vQuality[i];
                var kp = acceptedRecords.m_vKp[i];
                var time = acceptedRecords.m_vTime[i];
                var source = acceptedRecords.m_vSource[i];
                var meta = acceptedRecords.m_vMeta[i];
                newPipetrackerMessages.AddRecord(newPosition, quality, kp, time, source, meta);
            }

            return newPipetrackerMessages;
        }

        /// <summary>
        /// The index comes from the touch tree built by MakeTouchTree and refers to
        /// acceptedRecords.m_vPoints. A negative index falls back to the first record.
        /// </summary>
        public EVector3D FindNearestPoint(EVector3D point, out int index)
        {
            index = this.m_TouchTree.FindNearestPoint(point);

            if (0 <= index && index <= acceptedRecords.m_vPoints.Count)
            {
                return acceptedRecords.m_vPoints[index];
            }

            return acceptedRecords.m_vPoints[0];
        }

        public override EBoundingBox GetBoundingBox()
        {
            if (this.m_TouchTree == null) return null;
            return this.m_TouchTree.GetBoundingBox();
        }

        /// <summary>
        /// Returns a polyline with the filtered line
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Two-phase polyline protocol. The capability pass reports a read-only single line
            // named by its KP span, and succeeds only if the filtered line has points. The collect
            // pass adds those points scaled by 1e-2 under GetLabel.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isSingleLine = true;
                // Invariant culture keeps the decimal separator fixed whatever the user's locale.
                pcp.LineName = string.Format("Kalman Line {0} - {1}",
                    this.minKP.ToString("F3", System.Globalization.CultureInfo.InvariantCulture),
                    this.maxKP.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                return this.filteredLine.m_vPoints.Count > 0;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                pcp.addLine(this, Geometry.scale(this.filteredLine.m_vPoints, 1e-2), GetLabel());
                return true;
            }
            return false;
        }

        public override void getStripNames(List<string> v)
        {
            v.Add("Pipetracker");
            // The Kalman strip is offered only when the filtered line has KP values, so
            // collectKpAxisStrip is not asked for an empty one.
            if (this.filteredLine.m_vKp.Count > 0)
            {
                v.Add("Kalman");
            }
        }

        /// <summary>
        /// Call after all records are added and sorted, as newRanges does, so indices returned by
        /// the tree match positions in acceptedRecords.
        /// </summary>
        public void MakeTouchTree()
        {
            this.m_TouchTree = new ETouchTree(this.acceptedRecords.m_vPoints, 0.01);
        }

        /// <summary>
        /// Any filter setting other than RunningAverage selects the LineFilter path. Both paths
        /// receive this range's own KP extent.
        /// </summary>
        public FilteredLine CreateFilteredLine(ProjectSettings.PipeTrackerSettings pts)
        {
            if (pts._FilterFunction == ProjectSettings.PipeTrackerSettings.FilterFunction.RunningAverage)
            {
                return GetRunningAverage(minKP, maxKP, pts);
            }
            else
            {
                return GetKalmanFilter(minKP, maxKP, pts);
            }
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            // Lines can not be:
            // 1. Named
            // 2. Renamed

            base.getPropertyFlags(pf);
            pf.hasName = false;
        }

        public override string GetLabel()
        {
            var minS = minKP.FormatWithKPUnit(3, false);
            var maxS = maxKP.FormatWithKPUnit(3, false);
            return minS + " - " + maxS;
        }

        public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            // Tree label shows the range length: the KP span times 1000, scaled to the XY unit and
            // given to two significant digits. For example, a span of 0.0123 gives 12.3, shown as
            // "12" with a unit scale of 1.
            double val = (maxKP - minKP) * 1000;
            val *= GlobalUnitScheme.GetXYUnitScale();
            tni.sequenceMessage = Geometry.formatSignificantDigits(val, 2) + " " + GlobalUnitScheme.GetXYUnitShortName();
        }

        /// <summary>
        /// Called with minKP and maxKP, so the KP filter keeps every record. First and Last below
        /// need at least one record.
        /// </summary>
        private FilteredLine GetRunningAverage(double kp0, double kp1, ProjectSettings.PipeTrackerSettings pts)
        {
            var recsPoints = new List<EVector3D>();
            var recsKp = new List<double>();

            for (int i = 0; i < this.acceptedRecords.m_vKp.Count; ++i)
            {
                var kp = this.acceptedRecords.m_vKp[i];
                if (kp0 <= kp && kp <= kp1)
                {
                    recsPoints.Add(this.acceptedRecords.m_vPoints[i]);
                    recsKp.Add(this.acceptedRecords.m_vKp[i]);
                }
            }

            var start = recsPoints.First();
            var stop = recsPoints.Last();
            // XY and Z are smoothed separately, each with its own level.
            var smoothed = Geometry.smooth(recsPoints, pts._nXYSmoothLevel);
            var smoothedZ = Geometry.smooth(recsPoints.Select(x => x.z).ToList(), pts._nZSmoothLevel);
            // The ends are pinned back to the raw first and last records so smoothing does not
            // pull the line away from the range's true ends.
            smoothed[0] = start; smoothed[smoothed.Count - 1] = stop; smoothedZ[0] = start.z; smoothedZ[smoothedZ.Count - 1] = stop.z;
            recsPoints.Clear();
            // Each point is rebuilt from the XY-smoothed x,y and the Z-smoothed height at the same
            // index. KP values stay the raw record KPs.
            recsPoints.AddRange(smoothed.Select((t, i) => new EVector3D(t.x, t.y, smoothedZ[i])));

            return new FilteredLine(recsPoints, recsKp);
        }

        private FilteredLine GetKalmanFilter(double minkp, double maxkp, ProjectSettings.PipeTrackerSettings pts)
        {
            // Any exception inside is swallowed and an empty FilteredLine is returned, which
            // getStripNames and getPolylineCollection treat as having no filtered line.
            try
            {
                // Make array of KP display points
                List<double> kps = new List<double>();
                List<Alvetro.Common.MGeometry.EVector3D> pipePointsFiltered = new List<EVector3D>();
                {
                    // Two display points per 0.001 of KP span, rounded. A span of 0.5 gives 1000
                    // points spaced 0.5/999 apart from minkp to maxkp, and a span under 0.0005
                    // gives none.
                    int nPoints = (int)Math.Round((maxkp - minkp) * 1000d) * 2;
                    for (int i0 = 0; i0 < nPoints; i0++)
                    {
                        double dKP = ((i0) * (maxkp - minkp) / (nPoints - 1) + minkp);
                        kps.Add(dKP);
                        pipePointsFiltered.Add(new EVector3D());
                    }
                }

                // Make array with distances
                List<Alvetro.Common.MGeometry.Filters.LineFilter.LineFilterPoint> lineFilterPointDistances = new List<Alvetro.Common.MGeometry.Filters.LineFilter.LineFilterPoint>();

                var pipetrackerQualityArray = new EVector3D(pts.m_nPipeTrackerQualityH_cm, pts.m_nPipeTrackerQualityH_cm, pts.m_nPipeTrackerQualityV_cm);
                var pipeFixQualityArray = new EVector3D(pts.m_nPipeFixQualityH_cm, pts.m_nPipeFixQualityH_cm, pts.m_nPipeFixQualityV_cm);

                // Records with no source path get the fix quality and the rest get the pipetracker
                // quality. In both vectors the horizontal value fills x and y and the vertical
                // value fills z.
                var filterArray = new List<EVector3D>(this.acceptedRecords.m_vSource.Count);
                for (int i = 0; i < this.acceptedRecords.m_vSource.Count; ++i)
                {
                    if (this.acceptedRecords.m_vSource[i].path == null)
                    {
                        filterArray.Add(pipeFixQualityArray);
                    }
                    else
                    {
                        filterArray.Add(pipetrackerQualityArray);
                    }
                }

                // Filter
                Alvetro.Common.MGeometry.Filters.LineFilter lineFilter = new Alvetro.Common.MGeometry.Filters.LineFilter();
                lineFilter.setFlexibility(pts.m_dPipeFilterFlexibilityHoritontal, pts.m_dPipeFilterFlexibilityVertical);

                var options = new List<Alvetro.Common.MGeometry.Filters.LineFilter.OptionsTypes>();
                // One option per point, all None, keeps the option list parallel to the points
                // passed to addPoints.
                for (int i = 0; i < this.acceptedRecords.m_vPoints.Count; ++i)
                {
                    options.Add(Alvetro.Common.MGeometry.Filters.LineFilter.OptionsTypes.None);
                }

                lineFilter.addPoints(this.acceptedRecords.m_vPoints, filterArray, lineFilterPointDistances, options, this.acceptedRecords.m_vKp);

                // setDisplayPoints comes before Recalc, and getDisplayPoints fills the pre-sized
                // pipePointsFiltered list, which is why that list got one placeholder per KP.
                lineFilter.setDisplayPoints(kps);
                lineFilter.Recalc();
                lineFilter.getDisplayPoints(pipePointsFiltered);

                // Replace KP:s if possible.
                var provider = GlobalSingleton.DataModel.GetKpProvider();
                // When a KP provider exists, the evenly spaced KPs are replaced by KPs looked up
                // at each filtered point, scaled by 0.01 as in getPolylineCollection.
                if (provider != null)
                {
                    kps.Clear();
                    for (int i = 0; i < pipePointsFiltered.Count; i++)
                    {
                        kps.Add(GetDataModel().GetKp(pipePointsFiltered[i] * 0.01));
                    }
                }

                return new FilteredLine(pipePointsFiltered, kps);
            }
            catch (Exception)
            { }
            return new FilteredLine();
        }

        /// <summary>
        /// Interpolates along the raw records at the given KP. Outside the records' KP extent it
        /// returns null instead of extrapolating.
        /// </summary>
        internal EVector3D getObservationAtKp(double kp)
        {
            if (acceptedRecords.GetKpMin() <= kp && kp <= acceptedRecords.GetKpMax())
                return Geometry.PointAlongLine(acceptedRecords.m_vPoints, acceptedRecords.m_vKp, kp);
            return null;
        }
    }

    /// <summary>
    /// A node to contain ranges (just to be pretty)
    /// </summary>
    public class PipetrackerRangesFolder : ENMSelectable
    {
        public PipetrackerRangesFolder()
        {
            EModel.Name = "Ranges";
        }
    }
}
