using System;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>The tiles (x, y, level) with each tile once, in the order they first appear.</summary>
        public static List<int[]> removeDoubletMaps(List<int[]> maps)
        {
            var seen = new HashSet<Tuple<int, int, int>>();
            var result = new List<int[]>(maps.Count);
            foreach (int[] m in maps)
                if (seen.Add(Tuple.Create(m[0], m[1], m[2])))
                    result.Add(m);
            return result;
        }

        /// <summary>
        /// One surface of a survey database as a side of a difference model: heights as stored
        /// (int.MinValue where the surface has none) at positions in cm, read from the surface's tiles at
        /// the quad level of the cell size given.
        /// </summary>
        public class NaviModelBaseDBCalDifferenceSurface : iCalDifferenceSurface
        {
            private readonly NaviModelBaseDB db;
            private readonly TileCache tiles;

            public NaviModelBaseDBCalDifferenceSurface(NaviModelBaseDB db, string surfaceMap, int cellSize)
            {
                this.db = db;
                int level, mapid;
                db.calculateQuadLevel(cellSize, out level, out mapid);
                tiles = new TileCache(db, level, Alvetro.Common.DTM.Maps.TranslateSurfaceName.toFilename(surfaceMap));
            }

            public void GetDTMZ(List<EVector3D> vEN, int iBeg, int iEnd, int nCellSize, geometryProgress progressCallback)
            {
                for (int i = iBeg; i <= iEnd; i++)
                {
                    if (progressCallback != null && (i - iBeg) % 10000 == 0)
                        progressCallback((double)(i - iBeg) / (iEnd - iBeg + 1));
                    vEN[i].z = tiles.getCell((int)Math.Floor(vEN[i].x), (int)Math.Floor(vEN[i].y));
                }
            }

            /// <summary>The extent (cm) of every tile the surface has.</summary>
            public List<EBoundingBox> GetBoxesToProcess()
            {
                var boxes = new List<EBoundingBox>();
                foreach (int[] map in tiles.getMaps())
                {
                    var bb = new EBoundingBox();
                    bb.xmin = (double)map[0] * tiles.TileSize_cm;
                    bb.ymin = (double)map[1] * tiles.TileSize_cm;
                    bb.xmax = bb.xmin + tiles.TileSize_cm;
                    bb.ymax = bb.ymin + tiles.TileSize_cm;
                    boxes.Add(bb);
                }
                return boxes;
            }

            public string GetFileName() => db.FileName;
        }

        /// <summary>
        /// A TIN survey as a side of a difference model: heights (cm) on its triangles, int.MinValue
        /// off them; its one box is the TIN's extent.
        /// </summary>
        public class TinSurveyCalDifferenceSurface : iCalDifferenceSurface
        {
            private readonly TinSurvey tin;

            public TinSurveyCalDifferenceSurface(TinSurvey tin, int cellSize)
            {
                this.tin = tin;
            }

            public void GetDTMZ(List<EVector3D> vEN, int iBeg, int iEnd, int nCellSize, geometryProgress progressCallback)
            {
                tin.GetDTMZ(vEN, null, iBeg, iEnd, nCellSize, progressCallback);
            }

            public List<EBoundingBox> GetBoxesToProcess()
            {
                EBoundingBox bb = tin.GetBoundingBox();
                return bb == null ? new List<EBoundingBox>() : new List<EBoundingBox> { bb };
            }

            public string GetFileName() => tin.EModel.Name;
        }
    }
}
