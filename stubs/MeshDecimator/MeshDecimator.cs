// Stands for the MeshDecimator library (Mesh, MeshDecimation, DecimationAlgorithm, Math.Vector3d/MathHelper),
// with the GMesh* flat-array accessors its callers use. The reduction is a plain vertex clustering
// (vertices snapped to a grid that coarsens until the triangle count reaches the target), not a quadric one.
using System;
using System.Collections.Generic;
using System.Linq;
using MeshDecimator.Algorithms;
using MeshDecimator.Math;

namespace MeshDecimator.Math
{
    public struct Vector3d
    {
        public double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
    }

    public static class MathHelper
    {
        public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
        public static double Clamp01(double v) { return v < 0 ? 0 : (v > 1 ? 1 : v); }
        public static double Clamp(double v, double min, double max) { return v < min ? min : (v > max ? max : v); }
    }
}

namespace MeshDecimator.Algorithms
{
    public abstract class DecimationAlgorithm
    {
        public bool Verbose { get; set; }
        public abstract Mesh DecimateMesh(Mesh mesh, int targetTrisCount);
    }

    /// <summary>Snaps vertices to a grid, coarser each round, until at most the target triangle count is left.</summary>
    public class ClusteringAlgorithm : DecimationAlgorithm
    {
        /// <summary>
        /// Unlike the library's quadric edge collapse, this stub clusters vertices on a grid. It
        /// returns the very same Mesh when the target is already met or there are no vertices.
        /// Otherwise it starts at 2·ceil(√target) cells per side (a target of 50 gives 16) and
        /// shrinks by four fifths each round (16, 12, 9, 7…). Each round drops triangles that
        /// collapse or repeat, and it stops at one cell even if more triangles than the target
        /// remain. Each cell keeps the position, normal and uv of its first vertex, not an average.
        /// </summary>
        public override Mesh DecimateMesh(Mesh mesh, int targetTrisCount)
        {
            int tris = mesh.indices.Sum(s => s.Length / 3);
            if (targetTrisCount >= tris || mesh.Vertices.Length == 0)
                return mesh;
            var v = mesh.Vertices;
            double minX = v.Min(p => p.x), minY = v.Min(p => p.y), minZ = v.Min(p => p.z);
            double size = System.Math.Max(v.Max(p => p.x) - minX, System.Math.Max(v.Max(p => p.y) - minY, v.Max(p => p.z) - minZ));
            if (size <= 0) size = 1;
            int cells = System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Sqrt(targetTrisCount)) * 2);
            while (true)
            {
                double step = size / cells;
                var cellOf = new Dictionary<(long, long, long), int>();
                var map = new int[v.Length];
                var keep = new List<int>();
                for (int i = 0; i < v.Length; i++)
                {
                    var key = ((long)((v[i].x - minX) / step), (long)((v[i].y - minY) / step), (long)((v[i].z - minZ) / step));
                    if (!cellOf.TryGetValue(key, out int c)) { c = keep.Count; cellOf.Add(key, c); keep.Add(i); }
                    map[i] = c;
                }
                var sub = new int[mesh.indices.Length][];
                int count = 0;
                for (int s = 0; s < sub.Length; s++)
                {
                    var seen = new HashSet<(int, int, int)>();
                    var l = new List<int>();
                    var src = mesh.indices[s];
                    for (int t = 0; t + 2 < src.Length; t += 3)
                    {
                        int a = map[src[t]], b = map[src[t + 1]], c = map[src[t + 2]];
                        if (a == b || b == c || a == c) continue;
                        var k = new[] { a, b, c }; Array.Sort(k);
                        if (!seen.Add((k[0], k[1], k[2]))) continue;
                        l.Add(a); l.Add(b); l.Add(c);
                    }
                    sub[s] = l.ToArray();
                    count += l.Count / 3;
                }
                if (count <= targetTrisCount || cells == 1)
                {
                    if (Verbose) Console.WriteLine("Clustering: {0} cells per side, {1} vertices, {2} triangles", cells, keep.Count, count);
                    return new Mesh(keep.Select(i => v[i]).ToArray(), sub, keep.Select(i => mesh.normals?[i]).ToArray(), keep.Select(i => mesh.uvs?[i]).ToArray());
                }
                cells = System.Math.Max(1, cells * 4 / 5);
            }
        }
    }
}

namespace MeshDecimator
{
    public enum Algorithm { Default, FastQuadricMesh }

    public static class MeshDecimation
    {
        public static DecimationAlgorithm CreateAlgorithm(Algorithm algorithm)
        {
            // The argument is ignored and clustering is always returned, unlike the library, which
            // gives its fast quadric simplification for both enum values.
            return new ClusteringAlgorithm();
        }

        public static Mesh DecimateMesh(DecimationAlgorithm algorithm, Mesh mesh, int targetTriangleCount)
        {
            if (algorithm == null) throw new ArgumentNullException(nameof(algorithm));
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            return algorithm.DecimateMesh(mesh, System.Math.Max(0, targetTriangleCount));
        }
    }

    /// <summary>A triangle mesh with sub-meshes; normals and uvs per vertex (may be absent).</summary>
    public class Mesh
    {
        public readonly int[][] indices;
        internal readonly float[][] normals;
        internal readonly float[][] uvs;
        public Vector3d[] Vertices { get; }

        public Mesh(float[] vertices, int[][] subMeshIndices, float[] normals, float[] uvs)
        {
            Vertices = new Vector3d[vertices.Length / 3];
            for (int i = 0; i < Vertices.Length; i++)
                Vertices[i] = new Vector3d(vertices[3 * i], vertices[3 * i + 1], vertices[3 * i + 2]);
            indices = subMeshIndices;
            this.normals = Split(normals, 3, Vertices.Length);
            this.uvs = Split(uvs, 2, Vertices.Length);
        }

        public Mesh(float[] vertices, uint[] indices, float[] normals, float[] uvs)
            : this(vertices, new[] { indices.Select(i => (int)i).ToArray() }, normals, uvs)
        {
        }

        internal Mesh(Vector3d[] vertices, int[][] subMeshIndices, float[][] normals, float[][] uvs)
        {
            Vertices = vertices;
            indices = subMeshIndices;
            this.normals = normals.All(n => n != null) ? normals : null;
            this.uvs = uvs.All(n => n != null) ? uvs : null;
        }

        private static float[][] Split(float[] a, int n, int count)
        {
            if (a == null || a.Length < n * count) return null;
            var r = new float[count][];
            for (int i = 0; i < count; i++) { r[i] = new float[n]; Array.Copy(a, i * n, r[i], 0, n); }
            return r;
        }

        public int[][] GetSubMeshIndices() { return indices.Select(s => (int[])s.Clone()).ToArray(); }

        /// <summary>All sub-meshes' triangle indices in one array.</summary>
        public int[] Indices { get { return indices.SelectMany(s => s).ToArray(); } }

        public float[] GMeshVertices { get { return Vertices.SelectMany(p => new[] { (float)p.x, (float)p.y, (float)p.z }).ToArray(); } }
        public float[] GMeshNormals { get { return normals?.SelectMany(n => n).ToArray(); } }
        public float[] GMeshUVs { get { return uvs?.SelectMany(n => n).ToArray(); } }
    }
}
