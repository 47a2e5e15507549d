using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils.MarchingCubes
{
    /// <summary>A scalar field sampled on a regular grid (cell size 1).</summary>
    public interface IGrid
    {
        int resx { get; }
        int resy { get; }
        int resz { get; }
        double getIsoValueAt(int x, int y, int z);
    }

    /// <summary>
    /// Iso-surface extraction: each grid cube is split into six tetrahedra sharing the cube
    /// diagonal, and each tetrahedron the surface passes through gives one or two triangles, with
    /// vertices interpolated linearly along the crossed edges (no lookup tables needed).
    /// </summary>
    public static class MarchingCubes
    {
        private static readonly int[][] corner =
        {
            new[] { 0, 0, 0 }, new[] { 1, 0, 0 }, new[] { 1, 1, 0 }, new[] { 0, 1, 0 },
            new[] { 0, 0, 1 }, new[] { 1, 0, 1 }, new[] { 1, 1, 1 }, new[] { 0, 1, 1 },
        };

        private static readonly int[][] tetrahedra =
        {
            new[] { 0, 5, 1, 6 }, new[] { 0, 1, 2, 6 }, new[] { 0, 2, 3, 6 },
            new[] { 0, 3, 7, 6 }, new[] { 0, 7, 4, 6 }, new[] { 0, 4, 5, 6 },
        };

        /// <summary>The triangles of the surface value == isovalue, as a flat list of vertex triples in grid units.</summary>
        public static List<EVector3D> collectTriangles(IGrid grid, double isovalue)
        {
            var result = new List<EVector3D>();
            var p = new EVector3D[8];
            var v = new double[8];
            for (int z = 0; z + 1 < grid.resz; z++)
                for (int y = 0; y + 1 < grid.resy; y++)
                    for (int x = 0; x + 1 < grid.resx; x++)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            int cx = x + corner[i][0], cy = y + corner[i][1], cz = z + corner[i][2];
                            p[i] = new EVector3D(cx, cy, cz);
                            v[i] = grid.getIsoValueAt(cx, cy, cz);
                        }
                        foreach (int[] t in tetrahedra)
                            tetrahedron(p, v, t, isovalue, result);
                    }
            return result;
        }

        private static void tetrahedron(EVector3D[] p, double[] v, int[] t, double iso, List<EVector3D> result)
        {
            var inside = new List<int>(4);
            var outside = new List<int>(4);
            foreach (int i in t)
                (v[i] < iso ? inside : outside).Add(i);
            if (inside.Count == 0 || outside.Count == 0)
                return;
            if (inside.Count == 1 || outside.Count == 1)
            {
                // One corner alone on its side: one triangle across its three edges.
                var lone = inside.Count == 1 ? inside[0] : outside[0];
                var others = inside.Count == 1 ? outside : inside;
                foreach (int o in others)
                    result.Add(cross(p, v, lone, o, iso));
                return;
            }
            // Two and two: a quad across the four crossed edges, as two triangles.
            int a = inside[0], b = inside[1], c = outside[0], d = outside[1];
            EVector3D ac = cross(p, v, a, c, iso), ad = cross(p, v, a, d, iso);
            EVector3D bc = cross(p, v, b, c, iso), bd = cross(p, v, b, d, iso);
            result.Add(ac); result.Add(ad); result.Add(bd);
            result.Add(ac); result.Add(bd); result.Add(bc);
        }

        private static EVector3D cross(EVector3D[] p, double[] v, int i, int j, double iso)
        {
            double f = (iso - v[i]) / (v[j] - v[i]);
            return p[i] + (p[j] - p[i]) * f;
        }
    }
}
