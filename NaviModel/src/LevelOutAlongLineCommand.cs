/*
 * Flattens level differences between survey files along a picked polyline. The polyline is first
 * densified, with any nulls removed. For each of its points, wCalcFileStatsForPoints measures how
 * far each file's mean sits from the mean of all files in a square corridor around that point.
 * Next, every map tile reached by the corridor is collected once. Each point in those tiles is
 * then shifted by the offset of its file at the nearest polyline point, with the shift fading
 * linearly to zero at radius r. The maps are rebuilt from the changed points, and the tree is
 * reset.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    internal class LevelOutAlongLineCommand : Command
    {
        public List<EVector3D> points;
        public double r_m;
        public DBSurvey sur;
        public LevelOutAlongLineCommand() : base("Levelout along line")
        {
        }
        public override void Execute()
        {
            wLevelOutAlongLine();
        }
        class pointStats
        {
            /// <summary>
            /// Keyed by source file ID. The value is the combined mean minus this file's mean, so
            /// adding it moves that file onto the combined mean.
            /// </summary>
            public Dictionary<int, double> filedDelta = new Dictionary<int, double>();
        }
        /// <summary>
        /// Returns one entry per input point, in the same order as the input. wLevelOutAlongLine
        /// relies on that order when it looks up an entry by the nearest-point index. A file with
        /// no points near a point gets no key in that point's entry.
        /// </summary>
        List<pointStats> wCalcFileStatsForPoints(List<EVector3D> vtouch, double corridorWidth_cm)
        {
            List<pointStats> vRet = new List<pointStats>();
            double done = 0;
            foreach (EVector3D p in vtouch)
            {
                done++;
                OnProgressChanged(done / vtouch.Count, "Collect stats");
                ERect r_cm = new ERect(new EVector2D(p.x, p.y), corridorWidth_cm, corridorWidth_cm);
                var filestats = rawPointStats.getStats(sur.GetRawPoints(r_cm));
                rawPointStats.fileStatistics av = new rawPointStats.fileStatistics();
                foreach (var v in filestats)
                {
                    av.AddRange(v);
                    v.calc();
                }
                av.calc();
                pointStats ps = new pointStats();
                foreach (var fp in filestats)
                    ps.filedDelta.Add(fp.fileID, av.mean - fp.mean);
                vRet.Add(ps);
            }
            return vRet;
        }
        /// <summary>
        /// r is the corridor radius, r_m multiplied by 100. The stats box is therefore given a side
        /// of 2r.
        /// </summary>
        void wLevelOutAlongLine()
        {
            DBTree ntp = sur.tree;
            if (ntp == null) return;
            var vinterp = Geometry.interpolatePolyline(points, 1.0);
            // If interpolation returns fewer points than it was given, the original points are
            // used instead.
            if (vinterp.Count < points.Count)
                vinterp = points;
            while (vinterp.Remove(null)) ;
            double r = r_m * 100;
            var filestats = wCalcFileStatsForPoints(vinterp, r * 2);
            List<EVector3D> vflat = vinterp.Select(v => new EVector3D(v.x, v.y, 0)).ToList();
            ETouchTree touch = new ETouchTree(vflat, 0.01);
            List<int[]> vtiles = new List<int[]>();

            // Used only as a visited set of tiles, where int.MinValue is treated as not yet
            // marked. This makes each tile reached by several polyline points appear only once in
            // vtiles.
            Alvetro.Common.MGeometry.IntMap pm = new Alvetro.Utils.trackedIntMap(1 << 30, 1 << 30, "LevelOutNodeMap");
            foreach (EVector3D p in vinterp)
            {
                int xmin = (int)(p.x - r);
                int ymin = (int)(p.y - r);
                int xmax = (int)(p.x + r);
                int ymax = (int)(p.y + r);
                int[] tiles = new int[4];
                // Converts the corners of each point's bounding box, p plus or minus r, to the
                // tile range at level 32, and the loops below cover that range inclusively.
                ntp.db.en2tile(xmin, ymin, 32, out tiles[0], out tiles[1]);
                ntp.db.en2tile(xmax, ymax, 32, out tiles[2], out tiles[3]);
                for (int ytile = tiles[1]; ytile <= tiles[3]; ytile++)
                {
                    for (int xtile = tiles[0]; xtile <= tiles[2]; xtile++)
                    {
                        if (pm.getPixel(xtile, ytile) != int.MinValue)
                            continue;
                        vtiles.Add(new int[] { xtile, ytile, 32 });
                        pm.setPixel(xtile, ytile, 1);
                    }
                }
            }
            pm.clear();
            pm = null;
            var cm = new commitMapData(ntp.db);

            double rsq = r * r;
            double done = 0;
            foreach (int[] tilexyz in vtiles)
            {
                done++;
                OnProgressChanged(done / vtiles.Count, "Apply changes");
                List<Alvetro.Common.BasicStructure.DatabaseRecord> l = ntp.db.iteratePointsInTile(tilexyz[0], tilexyz[1]).ToList();
                foreach (Alvetro.Common.BasicStructure.DatabaseRecord p in l)
                {
                    EVector3D dpt = new EVector3D(p.E_cm, p.N_cm, 0);
                    // Distance is measured in the plane, since vflat and dpt have zero Z.
                    int closestIndex = touch.FindNearestPoint(dpt);
                    if (closestIndex < 0 || closestIndex >= vinterp.Count)
                        continue;
                    EVector3D closest = vflat[closestIndex];
                    double dsq = dpt.SquaredDistance(closest);
                    if (dsq >= rsq) //too far away, ignore this point
                        continue;
                    if (false == filestats[closestIndex].filedDelta.TryGetValue(p.sourceID, out double levelOffset))
                        continue;
                    double d = Math.Sqrt(dsq);
                    double rel = levelOffset / r;
                    // Equivalent to levelOffset*(1 - d/r), so the full offset applies on the line
                    // and nothing applies at distance r. For example, levelOffset 20, r 500 and d
                    // 250 gives 10. The result is scaled by 0.01 before it is added to Z.
                    double modoffset = levelOffset - d * rel;
                    p.ModifyPosition(p.X, p.Y, p.Z + modoffset * 0.01);
                }
                // Changes are written tile by tile through the shared commitMapData. That same
                // object is then passed to createMapsFromPoints.
                ntp.db.modifyPoints(l, cm);
            }
            ntp.db.createMapsFromPoints(recreateProgress, cm);
            ntp.Reset(GlobalSingleton.glp, true);
        }

        void recreateProgress(double d, string s)
        {
            OnProgressChanged(d, s);
        }
    }
}
