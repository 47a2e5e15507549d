/*
 * Builds a series of rectangular charts covering every fixed lon/lat block that contains surveyed
 * data. s_onBuildBlocks asks for a survey and a block size, then walks every level-32 tile of the
 * count grid. It converts the centre of each non-empty cell from centimetre east/north to lon/lat
 * and records the block that cell falls in. Each distinct block becomes a Chart through
 * createChart, which projects the block's corners and fits a rotated rectangle around them. The
 * finished series is then added to the project. Cancelling either prompt returns with nothing
 * changed.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.MGeodesy;
using System.Collections.Generic;

namespace NaviModel {
    public class BlockCharts {
        public static void s_onBuildBlocks() {

            DBSurvey dbSurvey = GlobalSingleton.DataModel.getDbSurvey("Build blocks");
            if (dbSurvey == null) {
                return;
            }

            Settings sett = AutoForm.getFromUser<Settings>("Build blocks");
            if (sett == null) {
                return;
            }
            var w = sett.blockw_deg;
            var h = sett.blockh_deg;

            SimpleGeodesy geod = GlobalSingleton.DataModel.GetGeodesy();

            NaviModelBaseDB db = dbSurvey.tree.db;
            int bathyid = db.getFileID("count.map");
            // Each entry is read as {tileX, tileY, level}, and msize is the side length of a tile
            // in centimetres.
            List<int[]> lst = db.getMapsByLookup(bathyid, 32);
            double msize = db.mapSize_cm(32);
            List<long> charts = new List<long>();
            DTMTileInfo ti = new DTMTileInfo() { mapID = bathyid };
            double cs = db.cellSize;
            // The tile origin is the tile index times the tile size.
            foreach (int[] v in lst) {//map bounds in en-centimeters
                double x0 = (v[0]) * msize;
                double y0 = (v[1]) * msize;
                ti.tX = v[0];
                ti.tY = v[1];
                ti.level = v[2];
                int[] map = db.loadMap(ti);
                int q = 0;
                for (int ry = 0; ry < db.m_mapInfo.mapsize; ++ry) {
                    for (int rx = 0; rx < db.m_mapInfo.mapsize; ++rx) {
                        int v1 = map[q++];
                        // int.MinValue marks a cell with no data.
                        if (v1 != int.MinValue) {
                            // This takes the cell centre, not its corner. For example, rx = 0 with
                            // cs = 50 gives x0 + 25.
                            double sposx = (rx + 0.5) * cs + x0;
                            double sposy = (ry + 0.5) * cs + y0;
                            // Positions are in centimetres, and the geodesy expects metres, hence
                            // the factor of 0.01.
                            EVector2D lonlat = geod.EN2LonLat_deg(new EVector2D(sposx * 0.01, sposy * 0.01));
                            // Floor rather than a cast keeps negative longitudes in the right
                            // block: lon -0.3 with w = 1 gives block -1, while truncation would
                            // give 0.
                            int cx = (int)System.Math.Floor(lonlat.x / w);
                            int cy = (int)System.Math.Floor(lonlat.y / h);
                            long cr = Geometry.pack(cx, cy);
                            // The list stays sorted after every insert, which BinarySearch needs,
                            // so each block key is stored only once.
                            if (charts.BinarySearch(cr) < 0) {
                                charts.Add(cr);
                                charts.Sort();
                            }
                        }
                    }
                }
            }

            ChartSeries ser = new ChartSeries();

            foreach (long chart in charts) {
                Geometry.unpack(chart, out int chartX, out int chartY);
                // This is the block centre in degrees. For example, chartX = -1 with w = 1 gives
                // -0.5.
                double lx = (chartX + 0.5) * w;
                double ly = (chartY + 0.5) * h;
                Chart c = createChart(lx, ly, w, h, getname(chartX, chartY), geod);
                ser.AddChildNoLog(c);
            }
            ser.addToProject();
        }

        /// <summary>
        /// Produces a name such as "W005 - N060" for x = -5, y = 60, using the absolute value
        /// padded to three digits.
        /// </summary>
        private static string getname(int x, int y) {
            string prex = x < 0 ? "W" : "E";
            string prey = y < 0 ? "S" : "N";
            return prex + System.Math.Abs(x).ToString("000") + " - " + prey + System.Math.Abs(y).ToString("000");
        }

        private static Chart createChart(double lx, double ly, double blockw_deg, double blockh_deg, string name, SimpleGeodesy geo) {
            double w2 = blockw_deg * 0.5;
            double h2 = blockh_deg * 0.5;
            EVector2D cnt = geo.LonLat2EN_m(new EVector2D(lx, ly));
            EVector2D nw = geo.LonLat2EN_m(new EVector2D(lx - w2, ly + h2));
            EVector2D ne = geo.LonLat2EN_m(new EVector2D(lx + w2, ly + h2));
            EVector2D sw = geo.LonLat2EN_m(new EVector2D(lx - w2, ly - h2));
            EVector2D se = geo.LonLat2EN_m(new EVector2D(lx + w2, ly - h2));

            // c is the midpoint of the west edge, so xb points from the west edge midpoint towards
            // the east edge midpoint, and yb is the perpendicular direction.
            EVector2D c = (nw + sw) * 0.5;
            EVector2D xb = ((ne + se) * 0.5 - c).normalize();
            EVector2D yb = xb.hat();

            List<EVector2D> vs = new List<EVector2D>();
            vs.Add(nw);
            vs.Add(ne);
            vs.Add(sw);
            vs.Add(se);
            minmaxd xd = new minmaxd();
            minmaxd yd = new minmaxd();
            // Projects the four corners, taken relative to the centre, onto the two axes to get
            // the min/max extent along each.
            foreach (EVector2D v in vs) {
                EVector2D q = v - cnt;
                xd.add(xb.dot(q));
                yd.add(yb.dot(q));
            }

            // Moves the centre to the middle of those extents, so the rectangle encloses all four
            // projected corners even when the block is not symmetric.
            EVector2D cntr = cnt + xb * xd.center + yb * yd.center;

            // The centre and size are converted from metres to centimetres, and the rotation comes
            // from the heading of yb, negated.
            return new Chart(
                cntr.x * 100.0,
                cntr.y * 100.0,
                xd.width * 100.0,
                yd.width * 100.0,
                -yb.heading_deg(),
                name);
        }

        private class Settings : AutoForm.Host {
            public double blockw_deg = 1.0;
            public double blockh_deg = 1.0;

            public void ExposeGui(AutoControl.Handler v) {
                // A non-positive value sets the error text, and the values are shown with one
                // decimal.
                v.Double("Width", ref this.blockw_deg, "deg", precision: 1, error: blockw_deg > 0 ? null : "Must be a positive number");
                v.Double("Height", ref this.blockh_deg, "deg", precision: 1, error: blockh_deg > 0 ? null : "Must be a positive number");
            }
        }
    }
}
