/*
 * Colours a terrain mesh by the sounding density, in points per square metre, that a sonar would
 * give if run along the currently selected digitized lines. OnTimer watches the lines and
 * settings. When the line geometry changes it rebuilds one Volume per line segment, a region
 * bounded by two end planes and two swath-edge planes; updatedtm then recomputes the density
 * constant k and the palette colours. CreateTextureMap walks every mesh cell, sums a k-based
 * density term over each volume holding the cell, and turns the sum into a lit colour. The volumes
 * list, k and colors are state written by the timer path and read by the texture path.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model.ColorModes;
using SelroNor;
using System;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Alvetro.Common.DTM.Maps;

namespace NaviModel
{
    /// <summary>
    /// Also acts as the host of its own relay displayer, which is created in the constructor with
    /// this instance.
    /// </summary>
    class NMColorMode_Coverage : NMColorMode, ColMode_RelayDisplayer.IHost
    {
        /// <summary>
        /// Palette colours, filled only by updatedtm; getColor reads them for every cell.
        /// </summary>
        private int[] colors;
        private ColMode_RelayDisplayer displayer;
        /// <summary>
        /// Typed view of the base model; the setter replaces the base model object itself.
        /// </summary>
        public ColorModeCoverage EModel { get => (ColorModeCoverage)base.EModel; set => base.EModel = value; }

        #region NMCOLOR

        /// <summary>
        /// Keys and default values match the initial values set in the constructor, so a missing
        /// key yields the same settings as a new instance.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => EModel.beamsPerSwath, n => EModel.beamsPerSwath = n, "BeamsPerSwath", 100);
            ser.SerializeDouble(() => EModel.pingRate_hz, n => EModel.pingRate_hz = n, "PingRate_Hz", 10);
            ser.SerializeDouble(() => EModel.vesselspeed_mps, n => EModel.vesselspeed_mps = n, "VesselSpeed_mps", 1);
            ser.SerializeString(() => EModel.sonar_z_mode, n => EModel.sonar_z_mode = n, "sonar_z_mode", "3D");
            ser.SerializeDouble(() => EModel.sonarZ_m, n => EModel.sonarZ_m = n, "SonarFixedZ", 0);
            ser.SerializeInt(() => EModel.angle, n => EModel.angle = n, "SwathCoverage_deg", 90);
            ser.SerializeBool(() => EModel.fadeColors, n => EModel.fadeColors = n, "FadeColors", false);
            ser.SerializeDouble(() => EModel.from_ppm2, n => EModel.from_ppm2 = n, "PaletteFrom", 0);
            ser.SerializeDouble(() => EModel.to_ppm2, n => EModel.to_ppm2 = n, "PaletteTo", 100);
        }

        public static string s_GetTypeName() { return "COLORMODE_SWATH"; }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        #endregion

        /// <summary>
        /// Replaces the base model with a coverage model but carries over its Id and
        /// RevisionNumber, so the object keeps its identity.
        /// </summary>
        public NMColorMode_Coverage() : base()
        {
            displayer = new ColMode_RelayDisplayer(this);
            EModel = new ColorModeCoverage
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Coverage",
                beamsPerSwath = 100,
                pingRate_hz = 10,
                vesselspeed_mps = 1,
                sonar_z_mode = "3D",
                sonarZ_m = 0,
                angle = 90,
                fadeColors = false,
                from_ppm2 = 0,
                to_ppm2 = 100
            };
        }

        /// <summary>
        /// Density scale factor, recomputed by updatedtm; it stays 1 until the first update.
        /// </summary>
        private double k = 1;

        /// <summary>
        /// One volume per segment of each selected line; calculateVolumes replaces the whole list
        /// rather than editing it.
        /// </summary>
        List<Volume> volumes = new List<Volume>();

        /// <summary>
        /// Fills a square texture of mapsize by mapsize cells in row-major order, so index i serves
        /// geometryMap, angleMap, textureData and colorMapValues alike.
        /// </summary>
        public void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];

            mesh.allocateColorMapValues();

            int i = 0;
            int alpha = unchecked((int)0xff000000);
            long y, x;

            EVector3D acolor = new EVector3D(255, 255, 0);
            // Samples are taken at cell centres, half a cell in from the mesh origin.
            y = mesh.m_nN0_cm + mesh.cellSize_cm / 2;
            for (int v = 0; v < db.m_mapInfo.mapsize; v++)
            {
                x = mesh.m_nE0_cm + mesh.cellSize_cm / 2;
                for (int u = 0; u < db.m_mapInfo.mapsize; u++)
                {
                    int z = mesh.geometryMap[i];
                    // Cells marked int.MinValue have no terrain; their texel stays 0, which has
                    // zero alpha.
                    if (z != int.MinValue)
                    {
                        double density = getValue(x, y, z);
                        acolor = getColor(density);
                        acolor = applyLightFunc(acolor, angleMap[i]);
                        // OR-ing in 0xff000000 makes every covered cell fully opaque.
                        textureData[i] = acolor.GetColor() | alpha;

                        // For mouse over
                        mesh.colorMapValues[i] = density;
                    }

                    x += mesh.cellSize_cm;
                    i++;
                }

                y += mesh.cellSize_cm;
            }
        }

        /// <summary>
        /// Keeps the model's palette limits in step with the range passed to the base class, so
        /// getRange and serialization report the new values.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            base.setPaletteRange(v1, v2);
            EModel.from_ppm2 = v1;
            EModel.to_ppm2 = v2;
        }

        private EVector3D getColor(double pointsPerM2)
        {
            // Cells reached by no swath are drawn grey instead of taking the palette's lowest
            // colour.
            if(pointsPerM2 == 0)
            {
                return new EVector3D(128, 128, 128);
            }
            return ColorMapDisplayer.getPaletteColor(pointsPerM2, colors, EModel.from_ppm2, EModel.to_ppm2, EModel.fadeColors);
        }

        /// <summary>
        /// Sums the density contributed by every volume whose planes enclose the point, so
        /// overlapping swaths add up. f*100 equals the sonar z from getz, and the factor 100 turns
        /// the centimetre difference into metres: with k = 500 and the point 1000 cm from the sonar
        /// track, one volume adds 100*500/1000 = 50 pts/m2.
        /// </summary>
        private double getValue(long e, long n, int z)
        {
            EVector3D p = new EVector3D(e, n, z);
            // Reads the list reference once, so it works on one consistent list even if
            // calculateVolumes swaps in a new one.
            List<Volume> vols = volumes;
            double r = 0;

            foreach (Volume volume in vols)
            {
                if (volume.contains(p))
                {
                    double f = volume.getz(p) * 0.01;
                    r += 100 * k / (p.z - (f * 100));
                }
            }

            return r;
        }

        public override string getTouchInfoForColorValue(double colorValue)
        {
            // The value 1e+300 gets no touch text.
            if (colorValue == 1e+300)
            {
                return null;
            }
            // Converts the per-square-metre density into the area unit currently selected and
            // shows three significant digits.
            double u = GlobalUnitScheme.GetAreaUnitScale();
            string ps = Geometry.formatSignificantDigits(colorValue / u, 3);
            return "DENSITY=" + ps + " pts/" + GlobalUnitScheme.GetAreaUnitShortName();
        }

        public override string GetLabel()
        {
            return EModel.Name;
        }

        /// <summary>
        /// Two separate dirty checks: changes to line geometry, swath angle, depth mode or fixed Z
        /// rebuild the volumes, while range, sonar and palette changes only recompute k and the
        /// colours.
        /// </summary>
        public override bool OnTimer(NMColorMode.TimerArguments args)
        {
            // Read before the line check so this check is evaluated on every tick, even when the
            // line branch returns early.
            DirtyCheck dtmc = DirtyCheck.begin(this, "dtm");
            {
                dtmc.add(EModel.from_ppm2);
                dtmc.add(EModel.to_ppm2);
                dtmc.add(EModel.pingRate_hz);
                dtmc.add(EModel.vesselspeed_mps);
                dtmc.add(EModel.beamsPerSwath);
                dtmc.add(palette.getHash());
                dtmc.add(EModel.sonarZ_m);
            }
            bool isDirty = dtmc.isDirty();

            DirtyCheck linec = DirtyCheck.begin(this, "lines");
            // A missing line manager is treated as having no selected lines, which clears the
            // volumes.
            List<EDigitizedLine> selected = GetDataModel().GetDigitizedLineManager(false)?.getSelectables<EDigitizedLine>(true);

            if (selected == null)
            {
                selected = new List<EDigitizedLine>();
            }

            foreach (EDigitizedLine l in selected)
            {
                linec.add(l.m_vPointList_cm);
            }

            linec.add(EModel.angle);
            linec.add(EModel.sonar_z_mode);
            linec.add(EModel.sonarZ_m);

            if (linec.isDirty())
            {
                // Volumes must be rebuilt before updatedtm bumps the displayer's settings code, so
                // the next redraw sees the new geometry.
                calculateVolumes(selected);
                updatedtm();

                return true;
            }

            if (isDirty)
            {
                updatedtm();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each pair of consecutive points gives one volume; a line with fewer than two points adds
        /// none.
        /// </summary>
        void calculateVolumes(List<EDigitizedLine> v)
        {
            List<Volume> newvolumes = new List<Volume>();

            foreach (EDigitizedLine l in v)
            {
                List<EVector3D> points = l.m_vPointList_cm;
                for (int i = 1; i < points.Count; i++)
                {
                    Volume volume = new Volume();
                    volume.planes = EModel.sonar_z_mode == "3D" ? getPlanes3D(points, i) : getPlanes2D(points, i);
                    EVector3D p0 = new EVector3D(points[i - 1]);
                    EVector3D p1 = new EVector3D(points[i]);
                    // Any mode other than "3D" is treated as fixed depth: both segment ends take
                    // sonarZ_m, scaled by 100 to the line's centimetre units.
                    if (EModel.sonar_z_mode != "3D")
                    {
                        p0.z = EModel.sonarZ_m * 100;
                        p1.z = EModel.sonarZ_m * 100;
                    }
                    volume.setp(p0, p1);
                    newvolumes.Add(volume);
                }
            }

            this.volumes = newvolumes;
        }

        /// <summary>
        /// Builds the four bounding planes of a sloping segment. The vertical up vector is rotated
        /// by plus and minus half the swath angle about the segment's horizontal direction to give
        /// the two swath edges, and each edge crossed with the segment gives a side-plane normal;
        /// the second is negated so both face outwards, which contains relies on.
        /// </summary>
        private List<EPlane> getPlanes3D(List<EVector3D> points, int i)
        {
            EVector3D ssd = points[i] - points[i - 1];
            EVector3D dd = new EVector3D(0, 0, 1);
            EVector3D dd2 = new EVector3D(ssd);
            dd2.z = 0;
            EVector3D rot = dd.rotate(EModel.angle * 0.5, dd2);
            EVector3D rot2 = dd.rotate(-EModel.angle * 0.5, dd2);
            EVector3D pn0 = rot.cross(ssd);
            EVector3D pn1 = rot2.cross(ssd) * -1f;
            EPlane plane1 = new EPlane(points[i], pn0);
            EPlane plane2 = new EPlane(points[i], pn1);
            EPlane polyPlane0 = Geometry.getPolylinePlane(points, i - 1);
            // The start-vertex plane is flipped so that it faces out of the segment, like the
            // end-vertex plane.
            polyPlane0.m_N.Scale(-1f);
            EPlane polyPlane1 = Geometry.getPolylinePlane(points, i);

            List<EPlane> planes = new List<EPlane>();
            // Zeroing the normals' z makes the end caps vertical, so whether a point lies between
            // them depends only on its horizontal position.
            polyPlane0.m_N.z = 0;
            polyPlane1.m_N.z = 0;
            planes.Add(polyPlane0);
            planes.Add(polyPlane1);
            planes.Add(plane1);
            planes.Add(plane2);
            return planes;
        }

        /// <summary>
        /// Flat variant: the segment is projected to z = 0 and the end planes come from the
        /// polyline normals at both vertices, turned to opposite sides by hatcw and hat.
        /// </summary>
        private List<EPlane> getPlanes2D(List<EVector3D> points, int i)
        {
            EVector3D pa = points[i - 1];
            EVector3D pb = points[i];

            EVector3D pointA = new EVector3D(pa.x, pa.y, 0);
            EVector3D pointB = new EVector3D(pb.x, pb.y, 0);
            EVector3D NA = new EVector3D(Geometry.getNormal(points, i - 1).hatcw());
            EVector3D NB = new EVector3D(Geometry.getNormal(points, i).hat());
            EVector3D ssd = (pointB - pointA).normalize();
            EVector3D dd = new EVector3D(0, 0, -1);

            // The side planes are tilted from straight down by 90 minus half the swath angle,
            // using integer division: 90 degrees gives 45, 150 gives 15, and 91 also gives 45.
            int angleHalf = 90 - EModel.angle / 2;

            EVector3D rotOne = dd.rotate(-angleHalf, ssd);
            EVector3D rotTwo = dd.rotate(angleHalf, ssd);

            EPlane planeA = new EPlane(pointA, NA);
            EPlane planeB = new EPlane(pointB, NB);
            EPlane planeOne = new EPlane(pointA, rotOne);
            EPlane planeTwo = new EPlane(pointA, rotTwo);

            return new List<EPlane>
            {
                planeA,
                planeB,
                planeOne,
                planeTwo
            };
        }

        /// <summary>
        /// Feeds the legend with the model's palette limits in points per square metre.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            title = "pts/m2";
            from = EModel.from_ppm2;
            to = EModel.to_ppm2;
            fade = EModel.fadeColors;
            return true;
        }

        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        /// <summary>
        /// k = 0.5 * (pings per metre) * beams / tan(half angle), so k divided by the depth in
        /// metres is the density. With 10 Hz, 1 m/s, 100 beams and 90 degrees, tan 45 is 1 and k is
        /// 0.5*10*100 = 500.
        /// </summary>
        private void updatedtm()
        {
            double swathcover = Math.Tan(EModel.angle * 0.5 * Math.PI / 180);
            double tmp = EModel.pingRate_hz / EModel.vesselspeed_mps;
            k = 0.5 * tmp * EModel.beamsPerSwath / swathcover;

            colors = getPalette().getColors();
            ((ColorMapDisplayer)displayer).settingsCode++;
        }

        /// <summary>
        /// Each control binds to a model field by its name string, so renaming a field in
        /// ColorModeCoverage breaks the matching control.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addDouble("From", EModel, "from_ppm2", "pts/m2", 1, "Palette start value");
            dgc.addDouble("To", EModel, "to_ppm2", "pts/m2", 1, "Palette end value");

            dgc.addCategory("Vessel");
            dgc.addSlider("Speed", EModel, "vesselspeed_mps", "m/s", 1, 0, 3, "Speed of vessel", false);
            dgc.addList("Depth mode", EModel, "sonar_z_mode", new string[] { "Fixed Z", "3D" }, "Depth of sonar head along line. Fixed z uses a constant value of z, and uses only position from the line. In 3D the sonar head follows the line in both position and depth.");
            dgc.addSliderWithXYUnit("Fixed Z", EModel, "sonarZ_m", 0, 10, "Sonar vertical location", false);
            dgc.addCategory("Sonar");
            dgc.addSlider("Swath coverage", EModel, "angle", "deg", 1, 0, 150, "Sonar opening angle", false);
            dgc.addSlider("Ping rate", EModel, "pingRate_hz", "Hz", 1, 0, 100, "Frequency of pings", false);
            dgc.addSlider("Beams per swath", EModel, "beamsPerSwath", "", 1, 0, 8192, "", true);

            GetDynamicGrid_Colors(dgc);
        }

        /// <summary>
        /// Convex region covered by one segment's swath: a point is inside only if it lies on the
        /// inner side of every plane.
        /// </summary>
        private class Volume
        {

            public List<EPlane> planes = new List<EPlane>();

            double len;
            EVector3D dir;
            EVector3D p0;
            EVector3D p1;

            /// <summary>
            /// Keeps the segment ends for interpolation; dir is the unit segment direction with its
            /// vertical part dropped.
            /// </summary>
            public void setp(EVector3D p0, EVector3D p1)
            {
                this.p0 = p0;
                this.p1 = p1;
                len = p0.horizontalDistance(p1);
                dir = (p1 - p0).normalize();
                dir.z = 0;
            }

            internal bool contains(EVector3D p)
            {
                foreach (EPlane plane in planes)
                {
                    // A positive distance means the point is on a plane's outer side; with no
                    // planes at all, every point is inside.
                    if (plane.DistanceToPoint(p) > 0)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Projects the point onto the segment's horizontal direction, scales by the horizontal
            /// length to get the fraction x along it, and interpolates the sonar z there: x = 0.5
            /// gives the midpoint depth. In fixed-depth mode both ends are equal, so the result is
            /// constant.
            /// </summary>
            public double getz(EVector3D pp)
            {
                double x = dir.dot(pp - p0) / len;
                return ((p1.z - p0.z) * x) + p0.z;
            }
        }
    }
}
