/*
 * Computes cut and fill volumes between two selected surfaces inside a boundary and passes them to
 * VolumeReportGenerator. Both entry classes check the VolumeCalculation feature, ask for surfaces,
 * show VolumeReportWindow and remember the chosen folder. They then queue a background command
 * whose Report method unpacks an object array holding options and settings. GenerateVolumeReport
 * converts survey models and a selectable boundary itself and gets volumes from
 * DBSurvey.wCalculateDifferenceVolume. GenerateVolumeReport2 gets ISomeSurface wrappers directly
 * and samples both surfaces on a tile grid through newMethodQ, and the SomeSurface subclasses
 * adapt DTM, TIN and a flat plane to that one interface.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Entry point working from SurfaceSettings that hold survey models (DBGeo) and an
    /// ENMSelectable boundary, both converted before volumes are computed.
    /// </summary>
    class GenerateVolumeReport
    {
        /// <summary>
        /// Returns silently when the feature check fails or the surface dialog is cancelled or
        /// invalid. The report folder is stored under the "VolumeReport" key and read back next
        /// time, falling back to exportPath when nothing was stored.
        /// </summary>
        public void onGenerateVolumeReport(string exportPath)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.VolumeCalculation))
                return;

            var opt = SelectSurfacesWindow.getSurfaceSettings();
            if (opt == null) return;
            if (!opt.valid()) return;

            string defaultDir = Alvetro.Utils.Recent.getString("VolumeReport", exportPath) ?? exportPath;

            string surface0Name = opt.model1.getSurfaceName();
            string surface1Name = opt.model0.getSurfaceName();

            VolumeReportWindow vrw = new VolumeReportWindow(surface1Name, surface0Name, opt.boundary.EModel.Name, defaultDir);
            if (vrw.ShowDialog() == DialogResult.OK)
            {
                string directory = null;
                // Path.GetDirectoryName throws on malformed paths; the exception is swallowed and
                // directory stays null, so a bad filename only skips updating the remembered
                // folder.
                try
                {
                    directory = Path.GetDirectoryName(vrw.m_VolumereportInformation.sFilename);
                }
                catch (Exception) { }

                if (directory != null)
                    Alvetro.Utils.Recent.setString("VolumeReport", directory);

                // The array order, options first and settings second, must match the casts in
                // Report. The completion handler goes through GlobalSingleton.invoke to show the
                // file-ready message for the chosen filename.
                GlobalSingleton.CmdManager.Add("Collecting Volume Information", Report, new object[] {vrw.m_VolumereportInformation, opt}).CommandCompleted +=
                    (c, o) => GlobalSingleton.invoke(() => EUtil.showFileReadyMessage(vrw.m_VolumereportInformation.sFilename,"Volume Report Ready", false, true));
            }
        }

        /// <summary>
        /// Volumes come from DBSurvey.wCalculateDifferenceVolume only when model1 wraps a DBSurvey;
        /// otherwise the volDifInfo passed in is returned unchanged, which from Report is an empty
        /// result. model2 supplies the second survey and its geometry name, with "Average" used
        /// when it has no geometry; geodesy is passed only when volume correction is enabled and is
        /// null otherwise.
        /// </summary>
        static VolumeReportResult GetVolDifInfo(VolumeReportOptions info, DBSurvey.DBGeo model1, DBSurvey.DBGeo model2, EPolygon2D boundaryPolygon, progressCallback cb, VolumeReportResult volDifInfo)
        {
            if (model1.sur is DBSurvey)
            {
                string s0 = "Average";
                if (model2.geo != null)
                    s0 = model2.geo.ToString();
                SimpleGeodesy geodesy = null;
                if (info.m_Enhanced.bVolumeCorrection)
                    geodesy = GlobalSingleton.DataModel.GetGeodesy();

                volDifInfo = DBSurvey.wCalculateDifferenceVolume(model1, model2.sur, s0, boundaryPolygon, 0, geodesy, cb);
            }

            return volDifInfo;
        }
        
        /// <summary>
        /// Runs as a queued command. The settings are checked again here, and if they are invalid
        /// or no boundary polygon can be derived, no report is generated.
        /// </summary>
        private static void Report(object obj, progressCallback cb)
        {
            object[] objs = obj as object[];
            var volumereportinformation = (VolumeReportOptions)objs[0];
            var opt     = (SurfaceSettings) objs[1];
            if (!opt.valid())
                return;


            EPolygon2D boundaryPolygon = getBoundary(opt.boundary);

            if (boundaryPolygon != null)
            {
                VolumeReportResult volDifInfo = new VolumeReportResult();
                volDifInfo = GetVolDifInfo(volumereportinformation, opt.model1, opt.model0, boundaryPolygon, cb, volDifInfo);

                VolumeReportGenerator.GenerateReport(new VolumeReportInfo()
                {
                    ss1 = toSomeSurface(opt.model1),
                    ss0 = toSomeSurface(opt.model0),
                    Boundary = boundaryPolygon,
                    difVolInfo = volDifInfo,
                    options = volumereportinformation
                }, cb);
            }

        }
        /// <summary>
        /// Checks FixedDepthSurvey, then TinSurvey, then DBSurvey, so the first matching type
        /// decides the wrapper; a FixedDepthSurvey becomes a plane at Z=0 and any other survey type
        /// yields null.
        /// </summary>
        public static ISomeSurface toSomeSurface(DBSurvey.DBGeo k)
        {
            if (k.sur is FixedDepthSurvey)
            {
                return new PlaneSurface();
            }
            if (k.sur is TinSurvey)
            {
                return new TINSurface(k.sur as TinSurvey);
            }
            if (k.sur is DBSurvey)
            {
                return new DTMSurface(k.sur as DBSurvey, k.geo as GeometryMapDisplayer);
            }

            return null;
        }

        /// <summary>
        /// Each helper assigns the polygon only when the boundary is of its type, and they run in
        /// this order, so a later match replaces an earlier one. When none assigns, the
        /// selectable's polyline collection boundary with argument 0.01 is used.
        /// </summary>
        public static EPolygon2D getBoundary(ENMSelectable boundary)
        {
            EPolygon2D boundaryPolygon = null;

            GetPolygonFromDigi(boundary, ref boundaryPolygon);
            GetPolygonFromDisplayline(boundary, ref boundaryPolygon);
            GetPolygonFromBaseSurvey(boundary, ref boundaryPolygon);
            GetPolygonFromTin(boundary, ref boundaryPolygon);

            if (boundaryPolygon == null)
                boundaryPolygon = boundary.getPolylineCollectionBoundary(0.01);
            return boundaryPolygon;
        }

        /// <summary>
        /// Copies the line's x and y coordinates, dropping z, into a polygon named after the line's
        /// model.
        /// </summary>
        private static void GetPolygonFromDigi(ENMSelectable boundary, ref EPolygon2D boundaryPolygon)
        {
            if (boundary is EDigitizedLine)
            {
                EDigitizedLine dl = ((EDigitizedLine)boundary);
                List<EVector2D> ld = dl.m_vPointList_cm.Select(vec => new EVector2D(vec.x, vec.y)).ToList();
                boundaryPolygon = new EPolygon2D(ld) { m_sName = dl.EModel.Name };
            }
        }

        private static void GetPolygonFromDisplayline(ENMSelectable boundary, ref EPolygon2D boundaryPolygon)
        {
            if (boundary is EDisplayline)
            {
                EDisplayline dl = ((EDisplayline)boundary);
                boundaryPolygon = dl.GetPolyLine();
                boundaryPolygon.m_sName = dl.EModel.Name;
            }
        }

        /// <summary>
        /// Uses the rectangle of the survey's bounding box, not its actual outline.
        /// </summary>
        private static void GetPolygonFromBaseSurvey(ENMSelectable boundary, ref EPolygon2D boundaryPolygon)
        {
            if (boundary is BaseSurvey)
            {
                EPolygon2D polygon = boundary.GetBoundingBox().getPolygon();
                boundaryPolygon = polygon;
                boundaryPolygon.m_sName = boundary.EModel.Name;
            }
        }

        /// <summary>
        /// Traces the TIN outline as a digitized line; if that returns null, whatever an earlier
        /// helper set is kept.
        /// </summary>
        private static void GetPolygonFromTin(ENMSelectable boundary, ref EPolygon2D boundaryPolygon)
        {
            if (boundary is TinSurvey)
            {

                TinSurvey ts = (TinSurvey)boundary;
                EDigitizedLine dl = ts.createDigitizedlineFromTin(false);
                if (dl != null)
                {
                    List<EVector2D> ld = dl.m_vPointList_cm.Select(vec => new EVector2D(vec.x, vec.y)).ToList();
                    boundaryPolygon = new EPolygon2D(ld) { m_sName = boundary.EModel.Name };
                }
            }
        }

    }

    public class GenerateVolumeReport2
    {
        /// <summary>
        /// Same flow as the first entry point, but the dialog returns ready ISomeSurface wrappers
        /// and a boundary polygon, and the names come from the wrappers and the settings.
        /// </summary>
        public void onGenerateVolumeReport(string exportPath)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.VolumeCalculation))
                return;

            var settings = SurfaceSelectBetter.getSurfaceSettings();
            if (settings == null) return;
            if (!settings.valid()) return;

            string defaultDir = Alvetro.Utils.Recent.getString("VolumeReport", exportPath) ?? exportPath;

            string surface0Name = settings.s0.getName();
            string surface1Name = settings.s1.getName();

            VolumeReportWindow vrw = new VolumeReportWindow(surface0Name, surface1Name, settings.boundaryname, defaultDir);
            if (vrw.ShowDialog() == DialogResult.OK)
            {
                string directory = null;
                try
                {
                    directory = Path.GetDirectoryName(vrw.m_VolumereportInformation.sFilename);
                }
                catch (Exception) { }

                if (directory != null)
                    Alvetro.Utils.Recent.setString("VolumeReport", directory);

                GlobalSingleton.CmdManager.Add("Collecting Volume Information", Report, new object[] { vrw.m_VolumereportInformation, settings })
                    .CommandCompleted +=
                    (c, o) => GlobalSingleton.invoke(() => EUtil.showFileReadyMessage(vrw.m_VolumereportInformation.sFilename, "Volume Report Ready", false, true));
            }
        }


        /// <summary>
        /// Geodesy is always fetched, but execute only uses it when volume correction is enabled.
        /// The same s0 and s1 wrappers go to the report generator for the surface descriptions.
        /// </summary>
        private static void Report(object obj, progressCallback cb)
        {
            object[] objs = obj as object[];
            var volumereportinformation = (VolumeReportOptions)objs[0];
            var settings = (SurfaceSettings2)objs[1];

            var q = new newMethodQ(settings.s0, settings.s1, settings.boundary);
            var r = q.execute(volumereportinformation.m_Enhanced.bVolumeCorrection, GlobalSingleton.DataModel.GetGeodesy());

            VolumeReportGenerator.GenerateReport(new VolumeReportInfo()
            {
                ss1 = settings.s1,
                ss0 = settings.s0,
                Boundary = settings.boundary,
                difVolInfo = r,
                options = volumereportinformation
            }, cb);
        }
        
    }

    /// <summary>
    /// Estimates the volume between two surfaces by sampling both at the centres of a regular grid
    /// inside the boundary and summing height differences times the cell area. All coordinates are
    /// in centimetres.
    /// </summary>
    class newMethodQ
    {
        ISomeSurface model0;
        ISomeSurface model1;
        EPolygon2D polygon_cm;

        /// <summary>
        /// The first argument becomes model0 and the second model1; height differences are taken as
        /// model1 minus model0.
        /// </summary>
        public newMethodQ(ISomeSurface model1, ISomeSurface model2, EPolygon2D boundaryPolygon)
        {
            this.model0 = model1;
            this.model1 = model2;
            polygon_cm = getValidBoundary(boundaryPolygon, model1, model2);
        }

        /// <summary>
        /// A null or invalid polygon is replaced by the intersection of the two surfaces' bounding
        /// boxes, so a result can still be computed without a drawn boundary.
        /// </summary>
        private static EPolygon2D getValidBoundary(EPolygon2D boundaryPolygon, ISomeSurface model1, ISomeSurface model2)
        {
            if (boundaryPolygon != null &&
                LocalGeometry.PolygonIsValid(boundaryPolygon))
            {
                return boundaryPolygon;
            }
            else
            {
                EBoundingBox bb1 = model1.getBoundingBox();
                EBoundingBox bb2 = model2.getBoundingBox();
                return LocalGeometry.calculateIntersection(bb1, bb2).getPolygon();
            }
        }

        public VolumeReportResult execute(bool scaleVolume, SimpleGeodesy geodesy)
        {
            var v = getTiles();
            double volDiff = 0;
            double volAbove = 0;
            double volBelow = 0;
            int nAbove = 0;
            int nBelow = 0;
            int nEqual = 0;
            // Each tile is split into 64 by 64 sample points, 4096 per tile; only the points
            // inside the boundary are kept, since tiles on its edge reach beyond it.
            int subs = 64;

            // Each tile entry holds grid indices; multiplying them by the tile size gives the
            // tile's lower-left corner.
            foreach (var i in v.v)
            {
                int xi = i[0];
                int yi = i[1];

                double x0 = xi * v.tilesize_cm;
                double y0 = yi * v.tilesize_cm;

                List<EVector3D> l = new List<EVector3D>();
                for (int yj = 0; yj < subs; yj++)
                {
                    for (int xj = 0; xj < subs; xj++)
                    {
                        // Samples sit at cell centres: with a 6400 cm tile the cell size is 100
                        // cm, so the first sample is at x0+50 and the last at x0+6350.
                        double x = x0 + v.tilesize_cm * (xj+0.5) / subs;
                        double y = y0 + v.tilesize_cm * (yj+0.5) / subs;
                        if (polygon_cm.pointInside(x, y))
                            l.Add(new EVector3D(x, y, 0));
                    }
                }

                // getDTMZ writes heights into the list's points in place, so the z values are
                // copied out after each call before the second surface overwrites them.
                model0.getDTMZ(l);
                List<double> z0 = l.Select(k => k.z).ToList();

                model1.getDTMZ(l);
                List<double> z1 = l.Select(k => k.z).ToList();

                for (int k = 0; k < z0.Count; k++)
                {
                    double z_0 = z0[k];
                    double z_1 = z1[k];
                    // Samples where either height equals int.MinValue (-2147483648) are left out
                    // of every count and sum.
                    if ((z_0 != -2147483648.0) && (z_1 != -2147483648.0))
                    {
                        var dz_cm = z_1 - z_0;

                        // volDiff sums positive differences and volBelow sums the magnitudes of
                        // negative ones, both in centimetres; a zero difference only counts toward
                        // the equal area.
                        if (dz_cm > 0)
                        {
                            volDiff += dz_cm;
                            nAbove++;
                        }
                        else if (dz_cm < 0)
                        {
                            volBelow -= dz_cm;
                            nBelow++;
                        }
                        else
                            nEqual++;
                    }
                }
            }

            // Each sample stands for a square of side tilesize/64. Example: a 6400 cm tile gives
            // 100 cm, so areafactor is 100*100*0.0001 = 1 m² per sample; a summed 30 cm of
            // difference becomes 0.3 m, and times 1 m² gives 0.3 m³.
            double subsize = (double)v.tilesize_cm / subs;
            var areafactor = subsize * subsize * 0.0001; //cm2 => m2: x 0.0001
            volAbove = volDiff * 0.01;               //cm3 => m3: x 0.000001
            volBelow = volBelow * 0.01;               //cm3 => m3: x 0.000001

            double areaScale = 1;
            // The area per sample is divided by the square of the point scale factor at the centre
            // of the boundary's bounding box, which is converted from centimetres to metres first.
            if (scaleVolume) {
                EVector3D c = polygon_cm.getBoundingBox().Center * 0.01;
                areaScale = geodesy.PointScaleFactorEN(c);
                areafactor = areafactor / (areaScale * areaScale);
            }

            // The result's above fields come from samples where model0 is higher than model1, a
            // negative difference, and the below fields from samples where it is lower.
            var r = new VolumeReportResult()
            {
                aAbove = nBelow * areafactor,
                aBelow = nAbove * areafactor,
                aEqual = nEqual * areafactor,
                vAbove = volBelow * areafactor,
                vBelow = volAbove * areafactor,
                areaScale = areaScale
            };
            return r;
        }

       
        /// <summary>
        /// Picks a tile size equal to the coarser sampling size times 64 times a power of two. It
        /// first doubles up to at least 805306368, then halves until the boundary covers more than
        /// 500 tiles or the base size is reached. Example: DTM cellsize 100 and TIN 1 give n=6400,
        /// and m climbs to 838860800 before halving; since m is n times a power of two, halving
        /// hits m == n exactly.
        /// </summary>
        private TileList getTiles()
        {
            int a = model0.getOptimalSamplingSize();
            int b = model1.getOptimalSamplingSize();
            int n = Math.Max(a, b) * 64;

            int m = n;
            while (m < 805306368)
                m <<= 1;

            while (true)
            {
                var l = Geometry.getTilesInBoundary(polygon_cm, m);
                if (l.Count > 500 || m == n)
                {
                    return new TileList(l, m);
                }
                m >>= 1;
            }
        }

        /// <summary>
        /// Pairs the tile index list with the tile edge length in centimetres that execute uses to
        /// place samples.
        /// </summary>
        private class TileList
        {
            public List<int[]> v;
            public int tilesize_cm;
            public TileList(List<int[]> v, int tilesize_cm)
            {
                this.v = v;
                this.tilesize_cm = tilesize_cm;
            }

            public TileList()
            {
                this.v = new List<int[]>();
                tilesize_cm = 0;
            }
        }
    }

    /// <summary>
    /// Valid when both surfaces are set; boundary may be null, in which case newMethodQ falls back
    /// to the bounding-box intersection.
    /// </summary>
    internal class SurfaceSettings2
    {
        //null == no surface selected
        public ISomeSurface s0;
        public ISomeSurface s1;
        public EPolygon2D boundary;
        public String boundaryname;

        internal bool valid()
        {
            if (s0 == null)
                return false;
            if (s1 == null)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Default ISomeSurface: getDTMZ leaves heights untouched, there is no bounding box or iterate
    /// data, and the sampling size is 1000.
    /// </summary>
    class SomeSurface : ISomeSurface
    {
        internal virtual string getSelectDescriptor()
        {
            return "<Select surface>";
        }

        public virtual string getName()
        {
            return "Nothing";
        }

        public virtual void getDTMZ(List<EVector3D> v)
        {
        }

        public virtual EBoundingBox getBoundingBox()
        {
            return null;
        }

        public virtual string GetModelCharacteristics(EPolygon2D boundary, IterateData itd, double dBoundaryArea_m, progressCallback cb)
        {
            return "";
        }

        public virtual string getTypeName()
        {
            return "";
        }

        public virtual IterateData GetIterateData(EPolygon2D boundary) {
            return null;
        }

        public virtual int getOptimalSamplingSize()
        {
            return 1000;
        }
    }
    /// <summary>
    /// Adds nothing to the base behaviour and acts as an empty surface.
    /// </summary>
    class NoSurface : SomeSurface
    {
        internal override string getSelectDescriptor()
        {
            return "<Select surface>";
        }
    }
    /// <summary>
    /// Wraps a DBSurvey together with the geometry whose name is passed to every height and
    /// description query.
    /// </summary>
    class DTMSurface : SomeSurface
    {
        DBSurvey sur;
        GeometryMapDisplayer geo;
        public DTMSurface(DBSurvey sur, GeometryMapDisplayer geo)
        {
            this.sur = sur;
            this.geo = geo;
        }
        /// <summary>
        /// Heights are queried at the survey's own cellsize.
        /// </summary>
        public override void getDTMZ(List<EVector3D> v)
        {
            sur.GetDTMZ(v, sur.GetCellsize(), null, geo.name());
        }
        public override string getName()
        {
            return sur.EModel.Name + " - "+ geo.name();
        }

        internal override string getSelectDescriptor()
        {
            return "DTM|" + sur.EModel.Name + "|" + geo.name();
        }
        public override EBoundingBox getBoundingBox()
        {
            return sur.GetBoundingBox();
        }

        /// <summary>
        /// Density is points per square metre rounded to two decimals, then divided by the unit
        /// scale; for example, 5000 points in 2500 m² gives 2.00 pts/m². A positive count over zero
        /// area gives infinity and prints "N/A". Cell shares are printed as percentages of primary
        /// plus interpolated cells, using the invariant culture.
        /// </summary>
        public override string GetModelCharacteristics(EPolygon2D boundary, IterateData itd, double dBoundaryArea_m, progressCallback cb)
        {
            string ss = "";
            ulong nTotalCount;
            ulong nPri;
            ulong nSec;

            nTotalCount = itd.nCount;

            string sName = geo.name();
            double value = System.Math.Round(nTotalCount / dBoundaryArea_m, 2);
            string valueUnit = "pts/" + GlobalUnitScheme.GetAreaUnitShortName();
            double valueScale = GlobalUnitScheme.GetAreaUnitScale();

            string areaUnit = EUtil.FormatWithAreaUnit(dBoundaryArea_m);
            string valueString = double.IsInfinity(value) ? "N/A" : (value / valueScale).ToString("F2") + " " + valueUnit;

            GetPrimarySecondaryCellCount(new DBSurvey.DBGeo(sur, geo), boundary, cb, out nPri, out nSec);
            ulong total = nPri + nSec;

            ss += "DTM surface:" + sName + "\n";
            ss += "DTM cellsize:" + EUtil.FormatWithXYUnit(sur.GetCellsize() * 0.01, true) + "\n";
            ss += "\n";
            ss += "Area:" + areaUnit + "\n";
            ss += "Total number of points:" + EUtil.Format((float)nTotalCount, "pts", 1.0, 0) + "\n";
            ss += "Average density:" + valueString + "\n";
            ss += "\n";
            ss += "DTM cells:" + nPri.ToString() + " (" + ((double)nPri / (double)total * 100.0).ToString("F2", CultureInfo.InvariantCulture) + "%)\n";
            ss += "Interpolated cells:" + nSec.ToString() + " (" + ((double)nSec / (double)total * 100.0).ToString("F2", CultureInfo.InvariantCulture) + "%)\n";

            return ss;
        }

        /// <summary>
        /// Cells with z above 0 count as primary, and other cells count as interpolated when the
        /// surface returns a height other than int.MinValue at that spot. Local counters are used
        /// because a C# lambda cannot capture out parameters, and they are copied out after
        /// iterateCells returns.
        /// </summary>
        private static void GetPrimarySecondaryCellCount(DBSurvey.DBGeo Model, EPolygon2D area_cm, progressCallback cb, out ulong nPrimary, out ulong nSecondary)
        {
            nPrimary = 0;
            ulong nPri = 0;
            nSecondary = 0;
            ulong nSec = 0;
            NaviModelBaseDB db = ((DBSurvey)Model.sur).tree.db;
            DBSurvey.dbsurface ssss = new DBSurvey.dbsurface(db, Model.geo.name(), 0);
            GeoMode_CountDisplayer c = new GeoMode_CountDisplayer(db.m_mapInfo);
            db.iterateCells(area_cm, c.getMapFileID(db),
            (x, y, z, partial) =>
            {
                if (z > 0)
                    nPri++;
                else
                {
                    double z1 = ssss.getz(x, y);
                    if (z1 != -2147483648.0)
                        nSec++;
                }
                return true;
            }, cb);
            nPrimary = nPri;
            nSecondary = nSec;
            return;
        }

        public override string getTypeName()
        {
            return "DTM";
        }

        public override IterateData GetIterateData(EPolygon2D boundary)
        {
            return sur.GetIterateData(boundary);
        }

        public override int getOptimalSamplingSize()
        {
            return sur.GetCellsize();
        }
    }

    /// <summary>
    /// A sampling size of 1 means a paired DTM's cellsize decides the tile size in
    /// newMethodQ.getTiles.
    /// </summary>
    class TINSurface : SomeSurface
    {
        TinSurvey tin;
        public TINSurface(TinSurvey tin)
        {
            this.tin = tin;
        }
        internal override string getSelectDescriptor()
        {
            return "TIN|" + tin.EModel.Name;
        }
        public override void getDTMZ(List<EVector3D> v)
        {
            tin.GetDTMZ(v, 0, null);
        }
        public override string getName()
        {
            return tin.EModel.Name;
        }
        public override EBoundingBox getBoundingBox()
        {
            return tin.GetBoundingBox();
        }
        public override string getTypeName()
        {
            return "TIN";
        }
        /// <summary>
        /// The boundary is ignored and the whole TIN's data is returned.
        /// </summary>
        public override IterateData GetIterateData(EPolygon2D boundary)
        {
            return tin.GetIterateData();
        }

        public override int getOptimalSamplingSize()
        {
            return 1;
        }
    }

    /// <summary>
    /// Sets every point's z to 0; all other members use the base defaults.
    /// </summary>
    class PlaneSurface : SomeSurface
    {
        internal override string getSelectDescriptor()
        {
            return "Plane|Z=0";
        }
        public override string getName()
        {
            return "Plane Z=0";
        }
        public override void getDTMZ(List<EVector3D> v)
        {
            foreach (EVector3D vv in v)
            {
                vv.z = 0;
            }
        }
    }
}
