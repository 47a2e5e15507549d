/*
 * Builds a field of slope arrows from a survey's depth grid and draws them as 3D line arrows.
 * s_onSlopeArrows picks a tile level with enough data and walks every 64 by 64 cell tile. For each
 * valid cell it derives a surface normal from the four neighbours, and it stores the cell's
 * position, slope angle and heading in a new object added to the project. DrawGL turns each stored
 * record into a shaft and two barbs around the cell centre, drawn relative to the camera target.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;

namespace NaviModel
{
    public class NMSlopeArrows : ENMSelectable
    {
        /// <summary>
        /// Cell size of the chosen tile level, kept so DrawGL can size every arrow to one cell.
        /// </summary>
        private double cellsize_cm;
        private List<arrow> arrows;

        public static void s_onSlopeArrows()
        {
            // A missing survey or tree makes the null-conditional chain yield null, and the
            // command then does nothing.
            NaviModelBaseDB db = GlobalSingleton.DataModel.getDbSurvey("Slope Arrows")?.tree?.db;
            if (db == null)
            {
                return;
            }

            TileCache tc = getTileCacleAtReasonableLevel(db);

            var maps = tc.getMaps();

            // Reused for every cell; only the angle and heading derived from it are stored, so
            // overwriting it each time is harmless.
            EVector3D count = new EVector3D();
            EVector3D up = new EVector3D(0, 0, -1);
            List<arrow> arrows = new List<arrow>();
            foreach (var map in maps)
            {
                for (int row = 0; row < 64; row++) //By pixel of each POINT in tile
                {
                    for (int col = 0; col < 64; col++) //By pixel of each POINT in tile
                    {
                        int mapx = map[0] * 64 + col;
                        int mapy = map[1] * 64 + row;
                        var z0 = tc.getPixel(mapx, mapy);
                        // int.MinValue marks a cell without data, and such cells get no arrow.
                        if (z0 == int.MinValue)
                        {

                            continue;
                        }
                        var z1 = tc.getPixel(mapx - 1, mapy);
                        var z2 = tc.getPixel(mapx + 1, mapy);
                        var z3 = tc.getPixel(mapx, mapy - 1);
                        var z4 = tc.getPixel(mapx, mapy + 1);
                        // A missing neighbour takes the centre height, so that side adds no
                        // gradient; e.g. z1 missing, z0 = 10, z2 = 14 gives x = 4 rather than a
                        // difference across both neighbours.
                        if (z1 == int.MinValue) z1 = z0;
                        if (z2 == int.MinValue) z2 = z0;
                        if (z3 == int.MinValue) z3 = z0;
                        if (z4 == int.MinValue) z4 = z0;

                        // normal vector (a,b,c) from the surrounding cells
                        count.x = z2 - z1;
                        count.y = z4 - z3;
                        // With z fixed at minus two cells, a flat cell gives (0, 0, -2c), parallel
                        // to up, so slope is 0; if z2 - z1 equals 2c, the normal tilts halfway
                        // between vertical and horizontal.
                        count.z = -2 * tc.CellSize_cm;

                        // draw arrow at x,y,z0 (x,y is the pixel and z0 is the z-value) with direction count
                        double e = map[0] * tc.TileSize_cm + (col + 0.5) * tc.CellSize_cm;
                        double n = map[1] * tc.TileSize_cm + (row + 0.5) * tc.CellSize_cm;

                        var slope = count.Angle(up);

                        var dir = count.heading();

                        arrows.Add(new arrow(e, n, z0, slope, dir));
                    }
                }
            }
            new NMSlopeArrows() { arrows = arrows, cellsize_cm = tc.CellSize_cm }.addToProject();

        }
        private class arrow
        {
            public double e;
            public double n;
            public double z;
            public double slope;
            public double dir;

            public arrow(double e, double n, double z, double slope, double dir)
            {
                this.e = e;
                this.n = n;
                this.z = z;
                this.slope = slope;
                this.dir = dir;
            }
        }

        private static TileCache getTileCacleAtReasonableLevel(NaviModelBaseDB db)
        {
            int file_id = db.getFileID("depth.map");

            TileCache tc = null;
            // Tries levels 20 to 32 and stops at the first whose tiles together hold more than
            // 2000 valid cells; if none does, the level 32 cache is returned.
            for (int webmerc_level = 20; webmerc_level <= 32; webmerc_level++)
            {
                tc = new TileCache(db, webmerc_level, file_id);
                var maps = tc.getMaps();
                int count = 0;
                for (int i = 0; i < maps.Count; i++)
                {
                    int[] t = maps[i];
                    count += countcells(tc.getTile(t[0], t[1]));

                }
                if (count > 2000) break;
            }
            return tc;
        }
        /// <summary>
        /// Counts the cells with data, that is every pixel that is not int.MinValue.
        /// </summary>
        private static int countcells(int[] pixels)
        {
            int count = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i] != int.MinValue)
                {
                    count++;
                }
            }
            return count;
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            var cp = Glp.Camera.TargetENZ_cm;
            eGl.BeginLines();
            double csize = cellsize_cm * 1.1;
            for (int i = 0; i < arrows.Count; i++)
            {
                // Arrows on nearly flat cells, with slope under 0.1, are not drawn.
                if (arrows[i].slope < 0.1)
                    continue;
                var p = new EVector3D(arrows[i].e, arrows[i].n, arrows[i].z - cellsize_cm * 0.1);
                var r = new EVector3D(arrows[i].dir);

                var cw90 = r.hatcw();

                var arm = csize * 0.2;

                // The shaft is 1.1 cells long and centred on the cell; t = 1 puts the head at pte,
                // and each barb reaches back and sideways by 0.2 of that length.
                var pts = p - r * (csize * 0.5);

                var pte = p + r * (csize * 0.5);
                var t = 1;
                var pt = (pte - pts) * t + pts;
                var r1 = pt - r * (arm) - cw90 * arm;
                var r2 = pt - r * (arm) + cw90 * arm;

                // BeginLines takes vertices in pairs: the shaft first, then the two barbs;
                // subtracting the camera target keeps the coordinates small near the view.
                eGl.glVertex(pts - cp);
                eGl.glVertex(pte - cp);

                eGl.glVertex(r1 - cp);
                eGl.glVertex(pt - cp);
                eGl.glVertex(pt - cp);
                eGl.glVertex(r2 - cp);
            }
            eGl.End();
        }
    }
}
