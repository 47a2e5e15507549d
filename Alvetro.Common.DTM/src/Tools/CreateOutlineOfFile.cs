/*
 * Builds outline loops around the area covered by one file's points. Points that are not deleted
 * are rasterised into a 0/1 grid at the settings' cell size. The sides of occupied cells that face
 * empty cells are welded into loops and scaled out of cell units. The loops are then smoothed and
 * simplified, filtered by area and length, and optionally cleared of holes. The one cell size is
 * used both for rasterising and for scaling back.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Tools
{
    public class CreateOutlineOfFile
    {
        public static List<List<EVector3D>> createOutlineOfFile(NaviModelBaseDB db, int fileID, OutlineSettings settings, progressCallback cb)
        {
            // Computed once; the same value must reach both rasterising and scaling, or the
            // outline would be drawn at the wrong size.
            int cs = settings.getCellSize(db);
            int smooth = settings.smooth;
            double simplify_m = settings.simplify_m;
            double remove_m = settings.remove_m;
            double remove_m2 = settings.remove_m2;

            List<List<EVector3D>> vv = loopsFromPoints(db, fileID, cb, cs);

            // Order matters: the area and length filters judge loops after they have been smoothed
            // and simplified.
            vv = OutlineUtil.smooth(vv, smooth);
            vv = OutlineUtil.simplify(vv, simplify_m);
            vv = OutlineUtil.removeSmallAreaLoops(vv, remove_m2);
            vv = OutlineUtil.removeShortLines(vv, remove_m);

            if (settings.removeholes)
            {
                vv = OutlineUtil.removeHoles(vv);
            }

            return vv;
        }

        private static List<List<EVector3D>> loopsFromPoints(NaviModelBaseDB db, int fileID, progressCallback cb, int cs)
        {
            var m = createDTMfromPoints(db, fileID, cs, cb);
            return createEdges(cs, m);
        }

        // creates a QuadMap with <any>data exist = 1, no data exist = 0</any>
        private static QuadMap<byte> createDTMfromPoints(NaviModelBaseDB db, int fileID, int cs, progressCallback rrr)
        {
            // 0 is the map's default value; add treats 0 as an empty neighbour.
            var m = new QuadMap<byte>((byte)0);

            foreach (var blockPoints in db.pointDB.iteratePoints(new int[] { fileID }, rrr))
            {
                foreach (var p in blockPoints)
                {
                    // Deleted points do not count as coverage.
                    if (p.deleted) continue;
                    int x, y;
                    Geometry.calculateMapCell(p.E_cm, p.N_cm, cs, out x, out y);
                    m.setPixel(x, y, 1);
                }
            }
            return m;
        }

        private static List<List<EVector3D>> createEdges(int cs, QuadMap<byte> m)
        {
            var ew = new EdgeWelder();
            m.iterateValues((x, y, _) =>
            {
                add(x, y, m, ew);
            });
            var vv = ew.getEdges();
            foreach (var v in vv)
            {
                foreach (var p in v)
                {
                    // Vertices come out in cell units; e.g. cs=200 turns (3,4) into (6,8).
                    p.Scale(cs * 0.01);
                }
            }
            return vv;
        }

        /// <summary>
        /// Emits each side of cell (x,y) that faces a 0 neighbour, so sides shared by two occupied
        /// cells never appear. Each side is walked in the same turning order around the cell (up
        /// the left, right along the top, down the right, left along the bottom), which lets the
        /// welder join them into closed loops.
        /// </summary>
        private static void add(int x, int y, QuadMap<byte> m, EdgeWelder ew)
        {
            bool add_left = m.getPixel(x - 1, y) == 0;
            bool add_top = m.getPixel(x, y + 1) == 0;
            bool add_right = m.getPixel(x + 1, y) == 0;
            bool add_bottom = m.getPixel(x, y - 1) == 0;
            if (add_left) ew.add(x, y, x, y + 1, 0);
            if (add_top) ew.add(x, y + 1, x + 1, y + 1, 0);
            if (add_right) ew.add(x + 1, y + 1, x + 1, y, 0);
            if (add_bottom) ew.add(x + 1, y, x, y, 0);
        }
    }
}
