/*
 * Receives scans from a scan provider and turns each one into database records tagged with scan
 * and beam indices. It then passes them to an in-memory online point cloud, an optional chain of
 * scan filters, an optional online point cloud loader, an optional live DTM survey and an online
 * cleaning consumer. It draws the latest scan in OpenGL and in 2D profiles, where the sensor's
 * sector wedge and gate lines are found by numeric search. Settings are bound to a dynamic grid by
 * field name and persisted by Serialize, which rebuilds the cleaner on load. The filter setup
 * dialog replaces the filter lists and keeps the cleaner in step with them.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.DBIO.Filtering;
using static NaviModel.EProfile;
using CaltaTec;
using NaviModel.Commands;
using NaviModel.OnlineCleaning;
using NaviModel.OnlineConnection;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database.Loaders;
using NaviModel.ProjectTree;
using NaviScanCommunication.Instruments;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GlobalSingleton = NaviModel.GlobalSingleton;
using Pen = System.Drawing.Pen;

namespace NaviModel.NaviScan.Instruments
{
    public class PointCloudInstrument : MountedInstrument
    {
        /// <summary>
        /// Read once in the constructor. It sizes the attribute buffer of every converted scan and
        /// is stored with the online DTM file.
        /// </summary>
        public AttributesInfo AttributesInfo { get; private set; }
        /// <summary>
        /// When true, scans reach the DTM only while the provider reports logging. The grid binds
        /// to this field by the name string "_onlineDTMOnlyLogging", so a rename must update
        /// GetDynamicGrid too.
        /// </summary>
        public bool _onlineDTMOnlyLogging = true;
        /// <summary>
        /// Same rule for the online point cloud loader. On load, a missing key falls back to the
        /// DTM setting, which Serialize reads just before it.
        /// </summary>
        public bool onlinePCOnlyWhenLogging = true;

        /// <summary>
        /// Holds the latest scan and the point cache used for the bounding box, OpenGL drawing and
        /// profiles.
        /// </summary>
        protected OnlinePointCloud _onlinePointCloud = new OnlinePointCloud();
        /// <summary>
        /// A null Target means no online DTM is being built; IsBuildingOnlineDTM, AddPointsToDTM
        /// and getOnlineDTM all test this.
        /// </summary>
        private readonly NMReference<DBSurvey> _onlineDTMReference = new NMReference<DBSurvey>();
        /// <summary>
        /// Set by BuildOnlinePointcloud and dropped inside AddScan once its cancel token is
        /// signalled.
        /// </summary>
        private OnlinePointcloudLoader onlinePC;
        private readonly PointPainter _pointPainter = new PointPainter();
        private float _pointCachePointSize_px = 2f;
        private PaletteBridge _palette = new PaletteBridge();
        /// <summary>
        /// Passed with every batch sent to onlinePC.
        /// </summary>
        private int sourceID;
        /// <summary>
        /// Label shown on the filter setup button: "&lt;NONE&gt;" or "Custom (n)".
        /// </summary>
        private string _filters = "<NONE>";
        private bool _useOnlineCleaning = false;
        /// <summary>
        /// Created on load when any filter list exists, or on the first filter setup; it can stay
        /// null, so every call on it uses ?.
        /// </summary>
        private PointCloudInstrumentPointConsumer _cleaner;
        private List<ScanFilterBase> _scanFilters;
        private List<FilterAreaPointsBase> _areaFilters;
        private List<FilterOutputBase> _filterOutputs;
        /// <summary>
        /// Counts every converted scan; the value before the increment goes into each record's
        /// scanIndex.
        /// </summary>
        private uint _scanCount;
        /// <summary>
        /// Counts only scans that pass through the scan filter chain; it is pre-incremented, so the
        /// first such scan is numbered 1.
        /// </summary>
        private uint _scanCountForFiltering;

        public PointCloudInstrument() : base()
        {
            AttributesInfo = NMOnlineConnection.GetAttributesInfo();
        }


        public override EBoundingBox GetBoundingBox()
        {
            return _onlinePointCloud.BoundingBox;
        }

        public double[] GetLatestScan()
        {
            return _onlinePointCloud.LatestScan;
        }

        /// <summary>
        /// The grid binds to this property by the name "PointCacheSize", and Serialize applies the
        /// loaded value through its setter.
        /// </summary>
        public int PointCacheSize
        {
            get { return _onlinePointCloud.PointCacheSize; }
            set { _onlinePointCloud.PointCacheSize = value; }
        }

        /// <summary>
        /// A single instance is reused for every scan. ConvertScanToOnlineScanPoints replaces its
        /// lists on each call, and the same object then goes to the DTM and the cleaner.
        /// </summary>
        ScanToFilter scanToFilter = new ScanToFilter(); //NOTE: remember to copy whatever needed before add scanPoints since we save ref for some filterRules
        /// <summary>
        /// Filled at the start of each AddScan and read later by drawProfile, so the sensor wedge
        /// always reflects the most recent scan.
        /// </summary>
        public ScanInfo si = new ScanInfo();

        /// <summary>
        /// Steps run in this order: convert, add to the cached cloud, flush the cleaner, run scan
        /// filters, feed the loader, then the DTM and the cleaner. Only the loader receives the
        /// filter output; the DTM and cleaner get the unfiltered scanToFilter.
        /// </summary>
        public void AddScan(IScanProvider scan)
        {
            scan.getScanInfo(si);
            ConvertScanToOnlineScanPoints(scan, scanToFilter);

            // ToList creates a new list for the point cloud. pts may be replaced by the filter
            // output below.
            List<DatabaseRecord> pts = scanToFilter.DbRawPoints.ToList();

            _onlinePointCloud.AddToPointCloud(pts);

            // Runs on every scan, whether or not online cleaning is on, and before this scan is
            // consumed.
            _cleaner?.Flush();

            if (this._scanFilters != null && this._scanFilters.Any())
            {
                List<DatabaseRecord> records = pts;
                ScanToFilter inputToFilter = new ScanToFilter(records, ++this._scanCountForFiltering);
                foreach (var scanFilter in this._scanFilters)
                {
                    inputToFilter = scanFilter.DoFilter(inputToFilter);
                    // A filter returning null ends AddScan for this scan. The cached cloud already
                    // has it, but the loader, DTM and cleaner never see it.
                    if (inputToFilter == null) return;
                }
                pts = inputToFilter.DbRawPoints;
            }

            if (this.onlinePC != null)
            {
                if (!onlinePCOnlyWhenLogging || scan.IsLogging())
                {
                    // Cancellation is only noticed here. The loader is dropped and this scan is
                    // not sent, so feeding resumes only after another BuildOnlinePointcloud call.
                    if (this.onlinePC.cancelToken?.IsCancellationRequested == true)
                        this.onlinePC = null;
                    else
                        this.onlinePC.AddToPointcloud(pts, this.sourceID );
                }
            }

            if (!_onlineDTMOnlyLogging || scan.IsLogging() )
            {
                // The DTM receives the raw converted records, not the filtered ones.
                AddPointsToDTM(scanToFilter);
            }

            if (_useOnlineCleaning)
            {
                _cleaner?.Consume(scanToFilter);
            }
            else
            {
                // With cleaning disabled this stop call is repeated on every scan.
                _cleaner?.StopLogging4NaviEdit();
            }
        }

        // Transform scan to online point as well as save the point beam and scan info for online cleaning.
        private void ConvertScanToOnlineScanPoints(IScanProvider scan, ScanToFilter scanToFilter)
        {
            int numberOfPoints = scan.getNumberOfPoints();
            List<DatabaseRecord> dbPoints = new List<DatabaseRecord>(numberOfPoints);
            var beamIdxs = new List<UInt16>();
            EVector3D tmpPt = new EVector3D();
            PointInfo pi = new PointInfo();
            ScanInfo si = new ScanInfo();
            // One buffer sized to the point count is shared by all records, and each record gets
            // its own index i into it.
            AttributesBuffer attributes = new AttributesBuffer(numberOfPoints, AttributesInfo);

            for (int i = 0; i < numberOfPoints; i++)
            {
                scan.getPoint(i, pi);

                // Kept parallel to dbPoints, one beam index per point.
                beamIdxs.Add(pi.beamIdx);

                tmpPt.x = pi.x;
                tmpPt.y = pi.y;
                tmpPt.z = pi.z;

                DatabaseRecord dr = new DatabaseRecord(pi.x, pi.y, pi.z, attributes, i);
                dr.backscatter = pi.intensity;
                // The count before the increment at the end of this method is used, so the first
                // scan gets 0 and the third gets 2 << 14 = 32768. All points of a scan share this
                // value, and the beam index is stored separately. The uint shift drops high bits,
                // so values repeat after 262144 scans, and the int cast turns them negative from
                // 131072 scans on.
                uint scanIndex = (this._scanCount << 14);
                uint beamIndex = pi.beamIdx;
                dr.scanIndex = (int)scanIndex;
                dr.beamIndex = (int)beamIndex;
                dbPoints.Add(dr);
            }
            scanToFilter.DbRawPoints = dbPoints;
            // Post-increment value, so the first scan has ScanCount 1 while its records carry
            // scanIndex 0.
            scanToFilter.ScanCount = ++this._scanCount;
            scanToFilter.BeamIdxs = beamIdxs;
            // Uses a local ScanInfo rather than the field. If the provider returns false, ping
            // number, times and beam count keep the previous scan's values on the reused
            // scanToFilter.
            if (scan.getScanInfo(si))
            {
                scanToFilter.PingNbr = si.PingNbr;
                scanToFilter.SensorSeqNbr = si.SensorSeqNbr;
                scanToFilter.AbsTime_tv_sec = si.AbsTime_tv_sec;
                scanToFilter.AbsTime_tv_usec = si.AbsTime_tv_usec;
                scanToFilter.NbrOfBeams = si.NbrOfBeams; 
            }
        }

        private void AddPointsToDTM(ScanToFilter pts)
        {
            DBSurvey onlineDTM = this._onlineDTMReference.Target;
            if (onlineDTM == null)
            {
                return;
            }

            LiveDTMBuilder dtmBuilder = onlineDTM.GetLiveDTMBuilder();
            // Records are queued to the survey's live builder with the default edit method.
            dtmBuilder.EnqueueNewPoints(pts.DbRawPoints, DatabaseRecordUtilities.EditPointMethod.Default);
        }

        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);

            if (this.drawLatestScan)
                this.DrawLatestScan(glp, this._onlinePointCloud.LatestScan);

            this.DrawPointCache(glp);
        }

        bool drawLatestScan = true;

        private void DrawPointCache(GLParameters glp)
        {
            _onlinePointCloud.DrawPointCache(glp, _pointCachePointSize_px, _palette);
        }


        /// <summary>
        /// The first branch applies when the profile is a NaviScanProfile referencing this
        /// instrument's parent. It draws the scan and the sensor geometry at the CRP of the parent
        /// online connection, and returns silently if either is missing. Otherwise the latest scan
        /// is projected onto every profile segment.
        /// </summary>
        public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            Profiles.NaviScanProfile nsp = profile.parent as Profiles.NaviScanProfile;
            if (nsp != null && (object)nsp.Reference.Target == (object)this.m_Parent)
            {
                OnlineConnection.NMOnlineConnection onlconn = base.getParent<OnlineConnection.NMOnlineConnection>();
                if (onlconn == null) return;
                CRP crp = onlconn.getCRP(false);
                if (crp == null) return;
                DrawNaviScanProfile(
                    g, profile, nsp,
                    _onlinePointCloud.LatestScan,
                    MountRoll_deg, GetMountedPosition_m(), si, crp.Position, crp.Roll, dx_m, dz_m);
            }
            else
            {

                // ToArray works on a copy of the latest scan.
                var scan = _onlinePointCloud.LatestScan?.ToArray();
                if (scan == null) return;
                // Points are kept when within maxDistCm on either side of planegb, so the kept
                // band is twice this wide.
                double maxDistCm = profile.parent.m_thickness * 100;
                var segments = profile.segments;
                foreach (var s in segments)
                {
                    EVector3D linep = new EVector3D(s.globalBegin.x, s.globalBegin.y, profile.z_center_cm);
                    EVector2D le = s.globalEnd - s.globalBegin;
                    EPlane planegb = new EPlane(linep, new EVector3D(le.hat(), 0));


                    var bb = this.GetBoundingBox();
                    // A null box ends drawing for all remaining segments, not just this one.
                    if (bb == null) return;

                    // Coarse cull: a segment is skipped when its plane lies at least half the box
                    // diagonal from the box centre.
                    if (Math.Abs(planegb.DistanceToPoint(bb.Center)) < bb.Diagonal() / 2)
                    {
                        var brush = g.CreateBrush(System.Drawing.Color.Teal);
                        EPlane planeg = new EPlane(linep, new EVector3D(le, 0));
                        double dx = s.len();
                        double gpsize = 2;
                        if (scan != null)
                        {
                            for (int i = 0; i < scan.Length; i += 3)
                            {
                                EVector3D globalpnt = new EVector3D(scan[i] * 100, scan[i + 1] * 100, scan[i + 2] * 100);
                                double dist0 = planegb.DistanceToPoint(globalpnt);
                                if (dist0 > maxDistCm || dist0 < -maxDistCm)
                                    continue;

                                double dist = planeg.DistanceToPoint(globalpnt);
                                // dist must lie between 0 and the segment length.
                                if (dist < 0 || dist > dx) continue;

                                double dy = profile.globalZtoLocalY(globalpnt.z);
                                // Linear mapping of dist along the segment into local x. For
                                // example, dist 50 on a segment of length 200 with local x from 0
                                // to 400 gives px 100.
                                double px = dist / dx * (s.localXend - s.localXbegin) + s.localXbegin;
                                g.FillRectangle(brush, px - gpsize, dy - gpsize, gpsize * 2, gpsize * 2);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Points are mapped through the first segment only. The sensor outline is then drawn in a
        /// coordinate system centred on the CRP position projected into the profile, with drawing
        /// units in metres.
        /// </summary>
        private static void DrawNaviScanProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile, Profiles.NaviScanProfile naviScanProfile, double[] latestScan, double latestRollMounting, EVector3D headPos_m, NaviScanCommunication.Instruments.ScanInfo si, EVector3D position, double roll, double dx_m, double dz_m)
        {
            if (headPos_m == null) return;
            if (latestScan == null) return;

            var headpx_cm = headPos_m * 100;

            var scanColor = naviScanProfile.ProfileColor;
            // A fully transparent profile colour falls back to the skin's graph colour.
            if (scanColor.A == 0)
            {
                scanColor = GlobalSingleton.getSkinColors().graph;
            }

            var brush = g.CreateBrush(scanColor);
            var pen = g.CreatePen(scanColor);

            var segment = profile.segments.FirstOrDefault();
            if (segment == null)
            {
                return;
            }
            for (int i = 0; i < latestScan.Length; i += 3)
            {
                double x, y;

                profile.globalToLocalCoordinate(latestScan[i] * 100.0, latestScan[i + 1] * 100.0, latestScan[i + 2] * 100.0, segment, out x, out y);
                g.FillRectangle(brush, x - 1.5, y - 1.5, 2, 2);
            }

            {
                double cx, cy;
                profile.globalToLocalCoordinate(position.x * 100.0, position.y * 100.0, position.z * 100.0, segment, out cx, out cy);

                var g2 = g as Alvetro.Utils.FormGraphicsWrapper;

                ECoordSystem3D cs = new ECoordSystem3D();
                var painter = new painter(cs, profile, g2.g, cx, cy);
                double xx2 = latestRollMounting;
                // Rotations are applied in two steps, xx2 and yy2, which together sum to the head
                // angle. For example, mount 10° and head angle 30° give yy2 20°, with the
                // dx_m/dz_m offset applied between the two.
                double yy2 = si.headangle_deg - latestRollMounting;

                cs.Z.z *= -1;
                cs.RotateZ(yy2);
                cs.Translate(dx_m, dz_m, 0);

                cs.RotateZ(xx2);

                double ew = 0.4;
                double eh = 0.1;
                // The 0.4 by 0.1 rectangle is centred by drawrect, so the shift of -0.05 places it
                // at y from -0.1 to 0. The next translate restores the origin.
                cs.Translate(0, -eh * 0.5f, 0);
                painter.drawrect(ew, eh);
                cs.Translate(0, eh * 0.5f, 0);

                cs.RotateZ(si.sector_rotate);
                // Half the opening angle; the rays span from -opening to +opening.
                float opening = (float)((double)si.openingangle_deg * 0.5);
                EVector2D previousMaxRange = null, firstMinRange = null, firstMaxRangeEnd = null,
                    firstMaxRange = null, lastMaxRange = null;

                var nbrs = 24;
                // Inner and outer range arcs are drawn only when that range lies strictly inside
                // 0..range_m and rangebeg_m < rangeend_m.
                bool drawMinRange = 0f < si.rangebeg_m && si.rangebeg_m < si.range_m && si.rangebeg_m < si.rangeend_m;
                bool drawMaxRange = 0f < si.rangeend_m && si.rangeend_m < si.range_m && si.rangebeg_m < si.rangeend_m;
                // 24 steps give 25 angles. With a 60° opening, i=0 gives -30°, i=12 gives 0° and
                // i=24 gives +30°.
                for (int i = 0; i <= nbrs; i++)
                {
                    var sine = new EVector2D((double)(i * (2 * opening) / nbrs - opening));
                    var p = sine * si.range_m;
                    if (i == 0)
                        firstMaxRange = p;
                    if (i == nbrs)
                        lastMaxRange = p;
                    if (previousMaxRange != null)
                        painter.drawline(previousMaxRange.x, previousMaxRange.y, p.x, p.y);
                    previousMaxRange = p;

                    if (drawMinRange)
                    {
                        // firstMinRange, like firstMaxRangeEnd below, holds the previous point on
                        // its arc, so each pass draws one chord.
                        p = sine * si.rangebeg_m;
                        if (firstMinRange != null)
                            painter.drawline(firstMinRange.x, firstMinRange.y, p.x, p.y);
                        firstMinRange = p;

                    }
                    if (drawMaxRange)
                    {
                        p = sine * si.rangeend_m;
                        if (firstMaxRangeEnd != null)
                            painter.drawline(firstMaxRangeEnd.x, firstMaxRangeEnd.y, p.x, p.y);
                        firstMaxRangeEnd = p;
                    }
                }
                // The two side edges run from the origin to the end points of the outer arc.
                painter.drawline(0, 0, firstMaxRange.x, firstMaxRange.y);
                painter.drawline(0, 0, lastMaxRange.x, lastMaxRange.y);

                // Draw the gate
                var yyy = new EVector2D(xx2 + si.sector_rotate + yy2 - si.gate_slope);
                var xxx = yyy.hatcw();
                var wa = new wedgearea(si.openingangle_deg, si.range_m);
                drawgate(painter, wa, si.gate_near_m, yyy, xxx, si.range_m);
                drawgate(painter, wa, si.gate_far_m, yyy, xxx, si.range_m);

                g2.g.ResetTransform();
            }
        }

        // Wedge area: 
        private class wedgearea
        {
            private double slope;
            private double r2;
            public wedgearea(double openingangle, double range)
            {
                this.slope = Math.Tan((Math.PI * openingangle * 0.5 / 180));
                this.r2 = range * range;
            }
            public bool inside(EVector2D p)
            {
                // slope is tan of half the opening; 90° gives 1, so (0.5, 1) passes the angle
                // test. The absolute ratio also lets points with negative y pass. With y = 0 the
                // ratio is infinite or NaN and the test fails.
                return Math.Abs(p.x / p.y) < this.slope && p.squaredlen() < this.r2;
            }
        }

        /// <summary>
        /// Maps points from the rotated coordinate system to pixels around (cx, cy).
        /// </summary>
        private class painter
        {
            private double px_per_cm_x;
            private double px_per_cm_y;
            private System.Drawing.Graphics g;
            private ECoordSystem3D cs;
            private double cx;
            private double cy;

            public painter(ECoordSystem3D cs, profileDefinition profile, Graphics g, double cx, double cy)
            {
                // 100 divided by centimetres per pixel gives pixels per metre; 5 cm per pixel
                // gives 20. Drawing coordinates are therefore in metres.
                this.px_per_cm_x = 100 / profile.x_cm_pr_pixel;
                this.px_per_cm_y = 100 / profile.z_cm_pr_pixel;
                this.cs = cs;
                this.g = g;
                this.cx = cx;
                this.cy = cy;
            }

            public void drawline(EVector2D p0, EVector2D p1)
            {
                if (p0 == null || p1 == null) return;
                drawline(p0.x, p0.y, p1.x, p1.y);
            }

            public void drawline(double x0, double y0, double x1, double y1)
            {
                var lp0 = cs.TransformC2P(new EVector3D(x0, y0, 0));
                var lp1 = cs.TransformC2P(new EVector3D(x1, y1, 0));
                float line_x0 = (float)(lp0.x * px_per_cm_x + cx);
                float line_y0 = (float)(lp0.y * px_per_cm_y + cy);
                float line_x1 = (float)(lp1.x * px_per_cm_x + cx);
                float line_y1 = (float)(lp1.y * px_per_cm_y + cy);
                // Every line is drawn with the red pen, whatever the profile colour.
                this.g.DrawLine(Pens.Red, line_x0, line_y0, line_x1, line_y1);
            }
            public void drawCs(double size)
            {
                this.drawline(0, 0, size, 0);
                this.drawline(0, 0, 0, size);
            }

            public void drawCrosshair(double size)
            {
                this.drawline(-size, 0, size, 0);
                this.drawline(0, -size, 0, size);
            }

            public void arrowY()
            {
                this.drawline(0, 0, 0, 1);
                this.drawline(-0.1, 0.9, 0, 1);
                this.drawline(0, 1, 0.1, 0.9);
            }

            public void drawCrossHair(EVector2D p, double size)
            {
                if (p == null) return;
                this.drawline(p.x - size, p.y, p.x + size, p.y);
                this.drawline(p.x, p.y - size, p.x, p.y + size);
            }

            internal void drawrect(double sonarw, double sonarh)
            {
                var sw = sonarw * 0.5;
                var sh = sonarh * 0.5;
                this.drawline(-sw, -sh, sw, -sh);
                this.drawline(sw, -sh, sw, sh);
                this.drawline(sw, sh, -sw, sh);
                this.drawline(-sw, sh, -sw, -sh);
            }
        }

        /// <summary>
        /// Nothing is drawn unless the gate range lies strictly between 0 and maxrange_m.
        /// </summary>
        private static void drawgate(painter p, wedgearea wa, double range_m, EVector2D yyy, EVector2D xxx, float maxrange_m)
        {
            if (range_m <= 0) return;
            if (range_m >= maxrange_m) return;

            var ddd = yyy * range_m;
            {
                // determine an initial value for r:
                var r = Math.Sqrt(maxrange_m * maxrange_m - (range_m * range_m));
                var mp = findcenter(ddd, r, xxx, wa);

                var p1 = fintEdgeOfWedgeArea(p, wa, mp, -1, xxx);
                var p2 = fintEdgeOfWedgeArea(p, wa, mp, +1, xxx);
                // The EVector2D overload skips drawing when either edge is null.
                p?.drawline(p1, p2);
            }
        }

        /// <summary>
        /// Searches from coarse to fine for a point on the gate line inside the wedge. Passes use
        /// dividers 512 down to 8, and each tries offsets on both sides of q. With divider 8 the
        /// offsets are 0.08, 0.24, 0.40 and so on, all below r. Returns null if no point is found.
        /// </summary>
        private static EVector2D findcenter(EVector2D q, double r, EVector2D xxx, wedgearea wa)
        {
            for (int divider = 512; divider >= 8; divider /= 2)
            {
                double delta = divider * 0.01;
                double x = divider * 2 * 0.01;
                for (; delta < r; delta += x)
                {
                    var p = (q - xxx * delta);
                    if (wa.inside(p))
                    {
                        return p;
                    }
                    p = q + xxx * delta;
                    if (wa.inside(p))
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// so is -1 or +1. The step doubles up to 20 times while still inside, with inside holding
        /// the last inside offset. Bisection then halves the gap until it is below 0.005. For an
        /// edge at 3.3, steps 1 and 2 are inside and 4 is outside; the gap of 2 then falls below
        /// 0.005 after 9 halvings.
        /// </summary>
        private static EVector2D fintEdgeOfWedgeArea(painter p, wedgearea wa, EVector2D ddd, double so, EVector2D xxx)
        {
            if (ddd == null) return null;
            EVector2D p1 = null;

            double inside = 0;
            for (int j = 0; j < 20; j++)
            {
                p1 = ddd + xxx * so;
                if (wa == null || !wa.inside(p1))
                {
                    break;
                }
                inside = so;
                so *= 2;
            }

            // find edge within this block
            for (int i = 0; i < 12; i++)
            {
                double mid = (inside + so) * 0.5;
                p1 = ddd + xxx * mid;
                if (Math.Abs(inside - so) < 0.005)
                {
                    return p1;
                }
                if (wa != null && wa.inside(p1))
                {
                    inside = mid;
                }
                else
                {
                    so = mid;
                }
            }
            return p1;
        }

        private static void paintWedgeGuides(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile, NaviScanCommunication.Instruments.ScanInfo si, double xx2, double yy2)
        {
            if (si != null)
            {
                var g2 = g as Alvetro.Utils.FormGraphicsWrapper;
                g2.g.ResetTransform();
            }
        }

        private void DrawLatestScan(GLParameters glp, double[] s)
        {
            // Fewer than three values means no complete point; values are read as x,y,z triplets
            // and scaled from metres to centimetres.
            if (s == null || s.Length < 3) return;

            GL.PushMatrix();
            {
                GL.PointSize(5.0f);

                _pointPainter.clear();
                int i = 0;
                while (i < s.Length)
                {
                    double x = s[i++] * 100;
                    double y = s[i++] * 100;
                    double z = s[i++] * 100;

                    this._pointPainter.addPoint(x, y, z);
                }

                this._pointPainter.DrawGL(glp);
            }
            GL.PopMatrix();
        }

        /// <summary>
        /// Second arguments are field or property names looked up by string, so renaming those
        /// members breaks the grid.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            {
                dgc.addCategory("Beam display");

                dgc.addInt("Beam cache", "PointCacheSize", "",  1,
                  "Number of beams shown in view");
                dgc.addFloat("Point size", "_pointCachePointSize_px", "px", 1,
                  "Size of points in beam on screen");
                dgc.addClass(this._palette);
            }

            {
                dgc.addCategory("Online DTM");

                dgc.addReference("OnlineDTM", this._onlineDTMReference, "The DTM the scans received should be added to");
                dgc.addBool("Only if logging", "_onlineDTMOnlyLogging", "Only add to DTM when logging");
            }

            {
                dgc.addCategory("Online Pointcloud");
                dgc.addBool("Only if logging", "onlinePCOnlyWhenLogging", "Only add to Pointlcloud when logging");
            }

            {
                dgc.addCategory("Online cleaning");
                dgc.addBool("Enable filters", "_useOnlineCleaning", "Automatic noise detection and data flagging enabled");
                dgc.addTextButton("Online filter setup", this.GetFilterSetup, this.onSetupFilters,
                    "Setup filters for online cleaning");
            }

            {
                dgc.addCategory("Drawing");
                dgc.addBool("Draw scan", "drawLatestScan","");
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The property cannot be passed by ref, so it goes through a local and is applied
            // after loading; the default is 100000.
            int pointCacheSize = this.PointCacheSize;
            ser.SerializeInt(ref pointCacheSize, "pointCacheSize", 100_000);

            ser.SerializeFloat(ref this._pointCachePointSize_px, "PointSize_px", 2);

            ser.SerializeSerializable(this._palette, "Palette");

            ser.SerializeBool(ref this._onlineDTMOnlyLogging, "OnlyWhenLogging", true);
            ser.SerializeBool(ref this.onlinePCOnlyWhenLogging, "PCOnlyWhenLogging", this._onlineDTMOnlyLogging);

            ser.SerializeBool(ref _useOnlineCleaning, "UseOnlineCleaning", false);
            ser.SerializeString(ref _filters, "FiltersString", "<NONE>");
            ser.SerializeList(ref this._scanFilters, "ScanFilters");
            ser.SerializeList(ref this._areaFilters, "AreaFilters");
            ser.SerializeList(ref this._filterOutputs, "Outputs");

            ser.SerializeBool(ref this.drawLatestScan, "DrawScan", true);

            // After loading, the cleaner is rebuilt only when at least one filter list was read.
            // The 100 and IsEchoSounder values match those used in ActOnSetupFilters.
            if (ser.IsLoading())
            {
                PointCacheSize = pointCacheSize;
                if (this._scanFilters == null &&
                    this._areaFilters == null &&
                    this._filterOutputs == null)
                    return;

                this._cleaner = new PointCloudInstrumentPointConsumer(
                    this._scanFilters, this._areaFilters, this._filterOutputs, 100, IsEchoSounder);
            }
        }

        /// <summary>
        /// Modal dialog owned by the main form; Cancel leaves every setting unchanged.
        /// </summary>
        public void onSetupFilters()
        {
            var filterSetup = new OnlineFilterSetup(this._scanFilters, this._areaFilters, this._filterOutputs, EModel.Name, this);
            var result = filterSetup.ShowDialog(GlobalSingleton.MF);
            if(result == DialogResult.Cancel) return;
            this.ActOnSetupFilters(filterSetup);
        }

        /// <summary>
        /// Applies an existing setup object without showing a dialog.
        /// </summary>
        public void onSetupFilters(OnlineFilterSetup filterSetup)
        {
            this.ActOnSetupFilters(filterSetup);
        }

        private void ActOnSetupFilters(OnlineFilterSetup filterSetup)
        {
            GlobalSingleton.DataModel.ProjectDirty = true;
            this._scanFilters = filterSetup.ScanFilters;
            this._areaFilters = filterSetup.AreaFilters;
            this._filterOutputs = filterSetup.OutPuts;
            this._useOnlineCleaning = filterSetup.EnableFilters;

            // Outputs are not counted; 2 scan filters and 1 area filter give "Custom (3)".
            int totalFilterCount = this._scanFilters.Count + this._areaFilters.Count;
            // With no filters, cleaning is forced off and the cleaner's lists are emptied before
            // the replacement below.
            if (totalFilterCount == 0)
            {
                this._filters = "<NONE>";
                this._useOnlineCleaning = false;
                this._cleaner?.ScanFilters.Clear();
                this._cleaner?.AreaFilters.Clear();
            }

            // The cleaner is created on first use, otherwise its filters are swapped in place. A
            // non-empty _scanFilters also enables the filter chain in AddScan.
            if (this._cleaner == null)
            {
                this._cleaner = new PointCloudInstrumentPointConsumer(
                this._scanFilters, this._areaFilters, this._filterOutputs, 100, IsEchoSounder);
            }
            else
            {
                this._cleaner.ReplaceFilters(_scanFilters, _areaFilters, _filterOutputs);
            }

            if (totalFilterCount > 0)
                this._filters = $"Custom ({totalFilterCount})";
        }

        private string GetFilterSetup()
        {
            return _filters;
        }

        public void BuildOnlinePointcloud(OnlinePointcloudLoader onlineLoader, int sourceID)
        {
            // A null loader is ignored, so the previous loader and source id remain.
            if (onlineLoader == null) return;

            this.sourceID = sourceID;
            this.onlinePC = onlineLoader;
        }

        private void SaveAttributesInfoForOnlineDTM(DBSurvey sur, out LiveDTMBuilder dtmBuilder)
        {
            dtmBuilder = sur.GetLiveDTMBuilder();

            var pointDB = sur.tree.db.pointDB;
            // Stores this instrument's attributes layout under the live builder's file id, so
            // records queued later can be read back.
            pointDB.SetAttributesInfo(dtmBuilder.FileId, AttributesInfo);
        }

        public void BuildOnlineDTM(DBSurvey sur, FilterOption fo)
        {
            if (sur == null) return;

            _onlineDTMReference.Target = sur;

            LiveDTMBuilder dtmBuilder;
            SaveAttributesInfoForOnlineDTM(sur, out dtmBuilder);
            // Only this overload sets the builder's filters.
            dtmBuilder.Filters = fo.filters;
        }

        public void BuildOnlineDTM(string filename, int cellSize_cm)
        {
            String pathOfOnlineDTM = Path.Combine(SurveysManager.GetFolderPath(true), filename);
            var surveyManager = GlobalSingleton.DataModel.GetSurveyManager(true);
            // Reuses an existing survey with the same name, otherwise creates one in the surveys
            // folder with the given cell size and adds it to the manager.
            var surv = surveyManager.getSelectables<DBSurvey>().FirstOrDefault(o => o.EModel.Name == filename);
            if (surv == null)
            {
                surv = DBSurveyFactory.InitNew(pathOfOnlineDTM, cellSize_cm, -1);
                surveyManager.AddChild(surv);
            }

            _onlineDTMReference.Target = surv;

            LiveDTMBuilder dtmBuilder;
            SaveAttributesInfoForOnlineDTM(surv, out dtmBuilder);
        }

        public bool IsBuildingOnlineDTM()
        {
            return _onlineDTMReference.Target != null;
        }

        public void StopBuildingDTM()
        {
            _onlineDTMReference.Target = null;
        }

        public DBSurvey getOnlineDTM()
        {
            return _onlineDTMReference.Target;
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            // Ends cleaner logging and signals the loader's database before the base removal runs.
            this._cleaner?.StopLogging4NaviEdit();
            if (this.onlinePC != null)
            {
                this.onlinePC.pcDatabase?.onDone(null);
            }
            base.OnRemoved(mode);
        }

        public bool IsEchoSounder
        {
            get
            {
                // True for Echosounder instances; passed to every cleaner this class creates.
                return this is Instruments.Echosounder;
            }
        }
    }
}
