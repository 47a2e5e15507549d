/*
 * Keeps one Transponder per waypoint returned by NMColorMode_GSUP.collectViewRelevantWaypoints and
 * counts how many of them can see a given point. Each timer call reconciles the list with the
 * current waypoints, then lets every Transponder rebuild its maps when its position, depth or
 * range changed. A rebuild samples survey terrain on a square grid centered on the waypoint and
 * turns it into a shadow map by walking rays out from the center. getNumInSight compares a query z
 * against each map, so transponders that have not yet built a map in onTimer are not counted.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace NaviModel
{
    class TransponderList
    {
        public List<Transponder> transponders = new List<Transponder>();

        public int Count => transponders.Count;

        /// <summary>
        /// Counts transponders whose shadow value at (e, n) is valid and not less than z -
        /// receiverHeight_cm; e.g. z 1000 with receiver height 200 tests 800 &lt;= shadow.
        /// Positions outside a transponder's box or with no map give int.MinValue and are not
        /// counted.
        /// </summary>
        public int getNumInSight(long e, long n, int z, int receiverHeight_cm)
        {
            var visible = 0;

            foreach (var t in transponders)
            {
                var shadow = t.getShadeZ(e, n);
                if (shadow != -2147483648)
                {
                    if (z - receiverHeight_cm <= shadow)
                    {
                        visible++;
                    }
                }
            }

            return visible;
        }

        internal bool onTimer(DBSurvey sur, int viewIndex, double transponderRange_m)
        {
            var dirty = false;

            // The list is reconciled first so new transponders get their first recalc in this same
            // call; the non-short-circuit |= lets every onTimer run.
            dirty |= updateTranspondersList(viewIndex);

            foreach (var t in transponders)
            {
                dirty |= t.onTimer(sur, transponderRange_m);
            }

            return dirty;
        }

        /// <summary>
        /// Builds a fresh list with transponders for unseen waypoints first, then existing ones
        /// whose waypoint is still present; waypoints are matched with ==, and any addition or
        /// removal sets dirty.
        /// </summary>
        private bool updateTranspondersList(int viewIndex)
        {
            var dirty = false;

            var wpList = NMColorMode_GSUP.collectViewRelevantWaypoints(viewIndex);

            var newTransponders = new List<Transponder>();

            //Add new
            foreach (var wp in wpList)
            {
                if (getTransponder(wp) == null)
                {
                    newTransponders.Add(new Transponder(wp));
                    dirty = true;
                }
            }

            //Delete
            foreach (var t in transponders)
            {
                if (ContainsWp(t.wp, wpList))
                {
                    newTransponders.Add(t);
                }
                else
                {
                    dirty = true;
                }
            }

            transponders = newTransponders;

            return dirty;
        }

        private static bool ContainsWp(Waypoint wp, List<Waypoint> waypoints)
        {
            foreach (var a in waypoints)
            {
                if (a == wp)
                {
                    return true;
                }
            }

            return false;
        }

        private Transponder getTransponder(Waypoint wp)
        {
            foreach (var t in transponders)
            {
                if (t.wp == wp)
                {
                    return t;
                }
            }

            return null;
        }
    }

    class Transponder
    {
        public Waypoint wp;
        private DirtyCheck waypointDirty = new DirtyCheck();
        private Transform transform;
        private IntMap heightMap;
        private IntMap shadowMap;
        private EBoundingBox bb;

        public Transponder(Waypoint wp)
        {
            this.wp = wp;
        }

        public bool onTimer(DBSurvey sur, double range_m)
        {
            // Easting, northing, depth and range are gathered between begin and isDirty; any
            // change triggers a full recalc.
            waypointDirty.begin();
            waypointDirty.add(wp.Easting);
            waypointDirty.add(wp.Northing);
            waypointDirty.add(wp.Depth);
            waypointDirty.add(range_m);
            if (waypointDirty.isDirty())
            {
                recalc(sur, range_m);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the shadow z at a world position, or int.MinValue as a double when no map exists
        /// yet or the position lies outside bb.
        /// </summary>
        public double getShadeZ(long e, long n)
        {
            if (shadowMap == null)
            {
                return -2147483648.0;
            }

            if (!bb.Contains(e, n))
            {
                return -2147483648.0;
            }

            // recalc has inverted transform, so this maps world coordinates to pixel coordinates;
            // the half-pixel shift comes before the interpolated lookup.
            var p = transform.transform(e, n);

            p.x += 0.5;
            p.y += 0.5;

            var shadeZ_cm = shadowMap.getInterpolatedPixel(p.x, p.y);
            return shadeZ_cm;
        }

        /// <summary>
        /// getImageDimensions may double cellsize to cap the grid size. The transform maps pixel
        /// indices to world positions with pixel 0 at the center of the box's first corner cell; it
        /// is used that way for terrain sampling and only then inverted for getShadeZ.
        /// </summary>
        private void recalc(DBSurvey sur, double transponderRange_m)
        {
            var cellsize = sur.GetCellsize();
            int res;
            getImageDimensions(wp.GetCenterPositionENZ_cm(), transponderRange_m, ref cellsize, out res, out bb);
            heightMap = new IntMap(res, res);

            var p0 = bb.GetCorners()[0];
            p0.x += cellsize * 0.5;
            p0.y += cellsize * 0.5;
            transform = new Transform(new EVector2D(p0), cellsize, 0);
            sur.GetDTMZ(heightMap, transform, bb.getPolygon(), null);
            heightMap = heightMap.fillSecondary(false);

            // Depth times 100 is the ray origin z used throughout the shadow calculation.
            shadowMap = calculateShadowMap(heightMap, wp.Depth * 100);
            transform = transform.invers();
        }

        /// <summary>
        /// Doubles the cell size until the half-width in cells, squared, is at most 1,000,000, then
        /// makes the grid 2*res+1 cells wide so the waypoint's cell is the center. E.g. range 500 m
        /// at 25 cm gives res 2000, which fails; at 50 cm res 1000 passes, giving 2001 cells and a
        /// half-width of 50025 cm around the cell center.
        /// </summary>
        private static void getImageDimensions(EVector3D waypointPosition_cm, double transponderRange_m, ref int cellSize_cm, out int res, out EBoundingBox bb)
        {
            var range_cm = transponderRange_m * 100;
            while (true)
            {
                res = (int)System.Math.Round(range_cm / cellSize_cm);
                if (res * res <= 1000 * 1000)
                {
                    break;
                }

                cellSize_cm *= 2;
            }

            res *= 2;
            res += 1;

            int waypointCell_x, waypointCell_y;
            Geometry.calculateMapCell(waypointPosition_cm.x, waypointPosition_cm.y, cellSize_cm,
                out waypointCell_x, out waypointCell_y);

            var cx = (waypointCell_x + 0.5) * cellSize_cm;
            var cy = (waypointCell_y + 0.5) * cellSize_cm;

            var tot = cellSize_cm * res * 0.5;

            bb = new EBoundingBox();
            bb.xmin = cx - tot;
            bb.xmax = cx + tot;
            bb.ymin = cy - tot;
            bb.ymax = cy + tot;
        }

        /// <summary>
        /// When the center terrain value is at most z0, every pixel becomes int.MinValue and the
        /// transponder is never counted. Otherwise rays go from the center to every border pixel:
        /// for each i the four calls cover (i,0), (top,i), (0,i) and (i,top), and pixels crossed by
        /// several rays keep the last value written.
        /// </summary>
        private static IntMap calculateShadowMap(IntMap heightMap, double z0)
        {
            var shadowMap = new IntMap(heightMap.w, heightMap.h);

            if (wayPointIsUnderSeabed(z0, heightMap))
            {
                makeAllShade(shadowMap);
                return shadowMap;
            }

            var top = shadowMap.h - 1;

            for (var i = 0; i <= top; i++)
            {
                drawShadeLineY(heightMap, shadowMap, i, 0, z0);
                drawShadeLineY(heightMap, shadowMap, top, i, z0);

                drawShadeLineY(heightMap, shadowMap, 0, i, z0);
                drawShadeLineY(heightMap, shadowMap, i, top, z0);
            }

            return shadowMap;
        }

        /// <summary>
        /// Walks from the center pixel toward border pixel (X1, Y1), stepping 1 along the longer
        /// axis and delta/l along the other, until the travelled length reaches l. maxZ2Slope is
        /// the z of the limiting ray from z0: when valid terrain is less than it, the ray is
        /// re-aimed through that point with slope (z2 - z0)/tot, and every pixel gets the ray's z.
        /// E.g. z0 1000 and terrain 900 at tot 1 give slope -100, so the next limit is 800.
        /// </summary>
        private static void drawShadeLineY(IntMap heightMap, IntMap shadowMap, int X1, int Y1, double z0)
        {
            var x0 = X1 + 0.5;
            var y0 = Y1 + 0.5;
            // For a grid of 2001, l is 1000.5 and the int casts start at pixel 1000, the
            // waypoint's cell.
            var l = heightMap.h / 2.0;

            double dx = l, dy = l, lastZ, maxZ2Slope;

            maxZ2Slope = lastZ = heightMap.getPixel((int)dx, (int)dy);

            var ds = new EVector2D(x0, y0) - new EVector2D(dx, dy);

            double stepX, stepY;

            // The large start value makes the limit after the center pixel far larger than any
            // terrain value, so the first valid sample re-aims the ray.
            var slopeCZ = 1000000.0;

            if (System.Math.Abs(ds.x) > System.Math.Abs(ds.y))
            {
                stepX = (x0 > dx) ? 1 : -1;
                stepY = (y0 - dy) / l;
            }
            else
            {
                stepX = (x0 - dx) / l;
                stepY = (y0 > dy) ? 1 : -1;
            }

            var len = System.Math.Sqrt(stepX * stepX + stepY * stepY);

            for (var tot = 0.0; tot < l; tot += len)
            {
                var z2 = heightMap.getPixel((int)dx, (int)dy);

                if (z2 != int.MinValue)
                {
                    if (z2 < maxZ2Slope || maxZ2Slope == -2147483648.0)
                    {
                        maxZ2Slope = z2;
                        slopeCZ = (maxZ2Slope - z0) / tot;
                    }
                }

                shadowMap.setPixel((int)dx, (int)dy, System.Convert.ToInt32(maxZ2Slope));

                dx += stepX;
                dy += stepY;

                if (maxZ2Slope != -2147483648.0)
                {
                    maxZ2Slope += slopeCZ;
                }
            }
        }

        private static bool wayPointIsUnderSeabed(double z0, IntMap heightMap)
        {
            var mid = heightMap.getPixel(heightMap.w / 2, heightMap.h / 2);
            if (mid <= z0)
            {
                return true;
            }

            return false;
        }

        private static void makeAllShade(IntMap shadowMap)
        {
            for (var y = 0; y < shadowMap.h; y++)
            {
                for (var x = 0; x < shadowMap.w; x++)
                {
                    shadowMap.setPixel(x, y, int.MinValue);
                }
            }
        }
    }
}
