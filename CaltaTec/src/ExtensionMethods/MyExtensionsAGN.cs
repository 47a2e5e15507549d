/*
 * Geometry helpers for meshes: conversions between OpenTK vectors and EVector3D, box corners,
 * smooth vertex normals, a reduced box-shaped mesh for a node, padding of point arrays and merging
 * of vertices at identical positions. The normal code groups triangle corners by rounded position
 * using VertexKey or VertexKey2. It then sums face normals per corner, counting a face of another
 * vertex index only when it lies within an angle of the corner's own face. GenerateLOD1CubeMesh
 * and RecalculateNormals2AGNAlvetro pass flat float arrays through RecalculateNormals2AGN and
 * expand the result to one normal per face index.
 */
using Alvetro.Common.MGeometry;
using CaltaTec.Model3DStructure.OldDeprecated3DStructure;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CaltaTec.ExtensionMethods
{
    public static class MyExtensionsAGN
    {
        private static Stopwatch stopwatchForManualProfiling;

        static MyExtensionsAGN()
        {
            // Starts the stopwatch once, when the class is first used;
            // DebugWriteLineAndStopwatchAndRestart only restarts it.
            stopwatchForManualProfiling = Stopwatch.StartNew();
        }

        public static EVector3D ToEVector3D(this Vector3d vec3d)
        {
            return new EVector3D(vec3d.X, vec3d.Y, vec3d.Z);
        }
        public static Vector3d ToVector3d(this EVector3D vec3d)
        {
            return new Vector3d(vec3d.X, vec3d.Y, vec3d.Z);
        }

        /// <summary>
        /// Corners 0–3 lie on the zmin face and 4–7 on the zmax face, each set in the order
        /// xmin/ymin, xmin/ymax, xmax/ymax, xmax/ymin, so corner i+4 sits directly above corner i.
        /// </summary>
        public static Vector3d[] GetCornersV3d(this EBoundingBox bounds)
        {
            return new Vector3d[]
            {
                    new Vector3d(bounds.xmin, bounds.ymin, bounds.zmin),
                    new Vector3d(bounds.xmin, bounds.ymax, bounds.zmin),
                    new Vector3d(bounds.xmax, bounds.ymax, bounds.zmin),
                    new Vector3d(bounds.xmax, bounds.ymin, bounds.zmin),
                    new Vector3d(bounds.xmin, bounds.ymin, bounds.zmax),
                    new Vector3d(bounds.xmin, bounds.ymax, bounds.zmax),
                    new Vector3d(bounds.xmax, bounds.ymax, bounds.zmax),
                    new Vector3d(bounds.xmax, bounds.ymin, bounds.zmax)
            };
        }

        public static void DebugWriteLineAndStopwatchAndRestart(string s)
        {
           
            stopwatchForManualProfiling.Restart();
        }

        /// <summary>
        /// Returns one normal per vertex index, and indices that no triangle references keep the
        /// zero vector. Every three entries of trisIn form one triangle and must index verts.
        /// </summary>
        public static Vector3[] RecalculateNormals2AGN(Vector3[] vertsIn, int[] trisIn, float angle = 44.0f)
        {
            // Multiplies by π/180 to turn degrees into radians. With the default 44° the threshold
            // is about 0.719, so two faces are blended only if their normals are at most 44°
            // apart.
            var cosineThreshold = (float)Math.Cos(angle * 0.017453292519943295);
            var verts = vertsIn;

            var newVertices = new Vector3[verts.Length];
            var triNormals = new Vector3[1][];
            var dictionary = new Dictionary<VertexKey, List<VertexEntry>>(verts.Length);

            // Runs once, with k = 0: triNormals and each VertexEntry carry a mesh index, but only
            // one mesh is handled.
            for (var k = 0; k < 1; ++k)
            {
                var tris = trisIn;
                triNormals[k] = new Vector3[tris.Length / 3];
                for (var j = 0; j < tris.Length; j += 3)
                {
                    var t0 = tris[j];
                    var t1 = tris[j + 1];
                    var t2 = tris[j + 2];
                    var side1 = verts[t1] - verts[t0];
                    var side2 = verts[t2] - verts[t0];
                    // The cross product of two edges from t0 makes the normal's direction follow
                    // the winding order t0, t1, t2.
                    var normal = Vector3.Cross(side1, side2).Normalized();
                    var triIndex = j / 3;
                    triNormals[k][triIndex] = normal;
                    List<VertexEntry> entry;
                    // Corners are grouped by rounded position rather than by index, so separate
                    // vertex indices at the same spot end up in one list.
                    var key = new VertexKey(verts[t0]);
                    if (!dictionary.TryGetValue(key, out entry))
                    {
                        entry = new List<VertexEntry>(4);
                        dictionary.Add(key, entry);
                    }
                    entry.Add(new VertexEntry(k, triIndex, t0));

                    key = new VertexKey(verts[t1]);
                    if (!dictionary.TryGetValue(key, out entry))
                    {
                        entry = new List<VertexEntry>();
                        dictionary.Add(key, entry);
                    }
                    entry.Add(new VertexEntry(k, triIndex, t1));

                    key = new VertexKey(verts[t2]);
                    if (!dictionary.TryGetValue(key, out entry))
                    {
                        entry = new List<VertexEntry>();
                        dictionary.Add(key, entry);
                    }
                    entry.Add(new VertexEntry(k, triIndex, t2));
                }
            }

            foreach (var vertList in dictionary.Values)
            {
                var count = vertList.Count;
                for (var i = 0; i < count; ++i)
                {
                    var sum = new Vector3();
                    var lhsEntry = vertList[i];
                    for (var j = 0; j < count; ++j)
                    {
                        var rhsEntry = vertList[j];
                        // Entries with the same vertex index always count, whatever their angle.
                        // For a mesh where each position has a single index, the threshold
                        // therefore has no effect and the normal is the normalised sum of all
                        // incident face normals. The threshold only decides which faces mix across
                        // distinct indices that share a position.
                        if (lhsEntry.VertexIndex == rhsEntry.VertexIndex)
                        {
                            sum += triNormals[rhsEntry.MeshIndex][rhsEntry.TriangleIndex];
                        }
                        else
                        {
                            var dot = Vector3.Dot(
                                triNormals[lhsEntry.MeshIndex][lhsEntry.TriangleIndex],
                                triNormals[rhsEntry.MeshIndex][rhsEntry.TriangleIndex]);
                            if (dot >= cosineThreshold)
                            {
                                sum += triNormals[rhsEntry.MeshIndex][rhsEntry.TriangleIndex];
                            }
                        }
                    }
                    // When one index occurs in several entries, each entry writes this slot and
                    // the last one in the list stands. Those sums differ only through faces of
                    // other indices at the same position.
                    newVertices[lhsEntry.VertexIndex] = sum.Normalized();
                }
            }


            return newVertices;

        }
        /// <summary>
        /// Returns null when the node has no mesh or its mesh has no bounding box.
        /// </summary>
        public static GMesh GenerateLOD1CubeMesh(GNode node)
        {
            if (node.m_Mesh == null || node.m_Mesh.m_BoundingBox == null)
            {
                return null;
            }
            var m_aPoints = new float[24];
            var point = new double[24];
            // Fills 24 doubles, three per corner of the box.
            node.m_Mesh.m_BoundingBox.GetCorners(point);
            var center = node.m_Mesh.m_BoundingBox.Center;
            // Pulls each corner toward the box centre to 75% of its distance. For x running from 0
            // to 4 the centre is 2, so a corner at 0 moves to 2 + (−2 × 0.75) = 0.5.
            for(int i = 0; i < point.Length; i+=3)
            {
                double dx = point[i] - center.x;
                double dy = point[i+1] - center.y;
                double dz = point[i+2] - center.z;
                point[i] = center.x + (dx * 0.75);
                point[i + 1] = center.y + (dy * 0.75);
                point[i + 2] = center.z + (dz * 0.75);

            }

            for (int i = 0; i < point.Length; i++)
            {
                m_aPoints[i] = (float)point[i];
            }
            // Twelve triangles, two per side of the box, given as indices into the eight corners.
            var m_aFaces = new int[] { 0, 3, 7, 0, 7, 4, 3, 2, 6, 3, 6, 7, 2, 1, 5, 2, 5, 6, 1, 0, 4, 1, 4, 5, 0, 1, 2, 0, 2, 3, 4, 7, 6, 4, 6, 5 };

            // convert into Vector3
            var points = new Vector3[m_aPoints.Length / 3];

            for (int i = 0; i < m_aPoints.Length; i += 3)
            {

                points[i / 3] = new Vector3(m_aPoints[i], m_aPoints[i + 1], m_aPoints[i + 2]);
            }

            // The eight corners each have a single index, so every corner gets the normalised sum
            // of the normals of all triangles touching it rather than a flat face normal.
            var normalsV = RecalculateNormals2AGN(points, m_aFaces);
            // Normals are expanded to one per face index, 36 × 3 = 108 floats, in the same order
            // as m_aFaces.
            var m_aNormals = new float[m_aFaces.Length * 3];
            for (int i = 0; i < m_aFaces.Length; i++)
            {
                var index = m_aFaces[i];
                Vector3 v = normalsV[index];
                m_aNormals[i * 3] = v.X;
                m_aNormals[i * 3 + 1] = v.Y;
                m_aNormals[i * 3 + 2] = v.Z;
            }

            GMesh result = new GMesh("LOD1 " + node.m_sNodeName, m_aPoints, m_aFaces, null, m_aNormals);

            // add material group
            var mg = new GMesh.MaterialGroup();
            // Carries over only the first material group of the source mesh, and only when the
            // mesh has one.
            if (node.m_Mesh.m_vMaterialGroups != null && node.m_Mesh.m_vMaterialGroups.Count > 0)
            {
                mg.m_sMaterialName = node.m_Mesh.m_vMaterialGroups[0].m_sMaterialName;
                mg.m_Material = node.m_Mesh.m_vMaterialGroups[0].m_Material;
                result.m_vMaterialGroups = new List<GMesh.MaterialGroup>();
                result.m_vMaterialGroups.Add(mg);
            }

            // Init runs with the new group even when the source had no groups and the group was
            // not added to the result.
            mg.Init(node.parentObject, result);

            return result;
        }

        private struct VertexEntry
        {
            public int MeshIndex;
            public int TriangleIndex;
            public int VertexIndex;

            public VertexEntry(int meshIndex, int triIndex, int vertIndex)
            {
                MeshIndex = meshIndex;
                TriangleIndex = triIndex;
                VertexIndex = vertIndex;
            }
        }
        /// <summary>
        /// Key for grouping positions. Each coordinate is scaled by Tolerance and rounded, so
        /// 1.234567 becomes 123457, and positions that round to the same three integers count as
        /// equal. Values near a rounding boundary can still split: 0.000004 and 0.000006 give 0 and
        /// 1.
        /// </summary>
        private struct VertexKey
        {
            private readonly long _x;
            private readonly long _y;
            private readonly long _z;

            // Change this if you require a different precision.
            private const int Tolerance = 100000;

            // Magic FNV values. Do not change these.
            private const long FNV32Init = 0x811c9dc5;
            private const long FNV32Prime = 0x01000193;

            public VertexKey(Vector3 position)
            {
                _x = (long)Math.Round(position.X * Tolerance);
                _y = (long)Math.Round(position.Y * Tolerance);
                _z = (long)Math.Round(position.Z * Tolerance);
            }

            public override bool Equals(object obj)
            {
                var key = (VertexKey)obj;
                return _x == key._x && _y == key._y && _z == key._z;
            }

            /// <summary>
            /// Mixes the three rounded coordinates FNV-style in a long, which wraps on overflow
            /// under default unchecked arithmetic. long.GetHashCode then folds the result to an
            /// int.
            /// </summary>
            public override int GetHashCode()
            {
                var rv = FNV32Init;
                rv ^= _x;
                rv *= FNV32Prime;
                rv ^= _y;
                rv *= FNV32Prime;
                rv ^= _z;
                rv *= FNV32Prime;

                return rv.GetHashCode();
            }
        }


        /// <summary>
        /// A double-precision copy of RecalculateNormals2AGN with the same grouping, threshold and
        /// overwrite behaviour, using VertexKey2 and VertexEntry2.
        /// </summary>
        public static Vector3d[] RecalculateNormals2AGNd(Vector3d[] vertsIn, int[] trisIn, double angle = 44.0f)
        {
            var cosineThreshold = Math.Cos(angle * 0.017453292519943295);
            var verts = vertsIn;

            var newVertices = new Vector3d[verts.Length];
            var triNormals = new Vector3d[1][];
            var dictionary = new Dictionary<VertexKey2, List<VertexEntry2>>(verts.Length);

            for (var k = 0; k < 1; ++k)
            {
                var tris = trisIn;
                triNormals[k] = new Vector3d[tris.Length / 3];
                for (var j = 0; j < tris.Length; j += 3)
                {
                    var t0 = tris[j];
                    var t1 = tris[j + 1];
                    var t2 = tris[j + 2];
                    var side1 = verts[t1] - verts[t0];
                    var side2 = verts[t2] - verts[t0];
                    var normal = Vector3d.Cross(side1, side2);
                    normal.Normalize();
                    var triIndex = j / 3;
                    triNormals[k][triIndex] = normal;
                    List<VertexEntry2> entry;
                    var key = new VertexKey2(verts[t0]);
                    if (!dictionary.TryGetValue(key, out entry))
                    {
                        entry = new List<VertexEntry2>(4);
                        dictionary.Add(key, entry);
                    }
                    entry.Add(new VertexEntry2(k, triIndex, t0));

                    key = new VertexKey2(verts[t1]);
                    if (!dictionary.TryGetValue(key, out entry))
                    {
                        entry = new List<VertexEntry2>();
                        dictionary.Add(key, entry);
                    }
                    entry.Add(new VertexEntry2(k, triIndex, t1));

                    key = new VertexKey2(verts[t2]);
                    if (!dictionary.TryGetValue(key, out entry))
                    {
                        entry = new List<VertexEntry2>();
                        dictionary.Add(key, entry);
                    }
                    entry.Add(new VertexEntry2(k, triIndex, t2));
                }
            }

            foreach (var vertList in dictionary.Values)
            {
                var count = vertList.Count;
                for (var i = 0; i < count; ++i)
                {
                    var sum = new Vector3d();
                    var lhsEntry = vertList[i];
                    for (var j = 0; j < count; ++j)
                    {
                        var rhsEntry = vertList[j];
                        if (lhsEntry.VertexIndex == rhsEntry.VertexIndex)
                        {
                            sum += triNormals[rhsEntry.MeshIndex][rhsEntry.TriangleIndex];
                        }
                        else
                        {
                            var dot = Vector3d.Dot(
                                triNormals[lhsEntry.MeshIndex][lhsEntry.TriangleIndex],
                                triNormals[rhsEntry.MeshIndex][rhsEntry.TriangleIndex]);
                            if (dot >= cosineThreshold)
                            {
                                sum += triNormals[rhsEntry.MeshIndex][rhsEntry.TriangleIndex];
                            }
                        }
                    }
                    sum.Normalize();
                    newVertices[lhsEntry.VertexIndex] = sum;
                }
            }


            return newVertices;

        }

        private struct VertexEntry2
        {
            public int MeshIndex;
            public int TriangleIndex;
            public int VertexIndex;

            public VertexEntry2(int meshIndex, int triIndex, int vertIndex)
            {
                MeshIndex = meshIndex;
                TriangleIndex = triIndex;
                VertexIndex = vertIndex;
            }
        }
        private struct VertexKey2
        {
            private readonly long _x;
            private readonly long _y;
            private readonly long _z;

            // Change this if you require a different precision.
            private const int Tolerance = 100000;

            // Magic FNV values. Do not change these.
            private const long FNV32Init = 0x811c9dc5;
            private const long FNV32Prime = 0x01000193;

            public VertexKey2(Vector3d position)
            {
                _x = (long)Math.Round(position.X * Tolerance);
                _y = (long)Math.Round(position.Y * Tolerance);
                _z = (long)Math.Round(position.Z * Tolerance);
            }

            public override bool Equals(object obj)
            {
                var key = (VertexKey2)obj;
                return _x == key._x && _y == key._y && _z == key._z;
            }

            public override int GetHashCode()
            {
                var rv = FNV32Init;
                rv ^= _x;
                rv *= FNV32Prime;
                rv ^= _y;
                rv *= FNV32Prime;
                rv ^= _z;
                rv *= FNV32Prime;

                return rv.GetHashCode();
            }
        }

        /// <summary>
        /// Grows m_aPoints so every index in m_aFaces has three floats behind it, since the highest
        /// index n needs float 3n+2. A highest index of 10 needs 33 floats, so a 30-float array is
        /// copied into a 33-float one whose last three values are zero. Negative indices never
        /// raise the bound because it starts at 0, and an array that is already long enough is left
        /// as it is.
        /// </summary>
        public static void FixIfBrokenMesh(ref float[] m_aPoints, int[] m_aFaces)
        {
            int iLen = 0;
            for (var i = 0; i < m_aFaces.Length; i++)
            {
                var i2 = m_aFaces[i];
                if (i2 > iLen)
                    iLen = i2;
            }
            iLen *= 3;
            iLen += 2;

            if (iLen >= m_aPoints.Length)
            {
                // The new length works out to iLen + 1.
                var nPoints = new float[iLen + 1 - m_aPoints.Length + m_aPoints.Length];
                Array.Copy(m_aPoints, nPoints, m_aPoints.Length);
                m_aPoints = nPoints;
            }
        }

        /// <summary>
        /// Turns a flat xyz array into Vector3 points and computes per-vertex normals with
        /// RecalculateNormals2AGN. It then expands them to one xyz triple per entry of m_aFaces, so
        /// the result has m_aFaces.Length × 3 floats.
        /// </summary>
        public static float[] RecalculateNormals2AGNAlvetro(float[] m_aPoints, int[] m_aFaces, double angle = 44.0f)
        {
            var points = new Vector3[m_aPoints.Length / 3];

            for (int i = 0; i < m_aPoints.Length; i += 3)
            {
                float x = m_aPoints[i];
                float y = m_aPoints[i + 1];
                float z = m_aPoints[i + 2];

                points[i / 3] = new Vector3(x, y, z);
            }


            var tris = m_aFaces;

            var normalsV = RecalculateNormals2AGN(points, tris);
            var m_aNormals = new float[tris.Length * 3];
            for (int i = 0; i < tris.Length; i++)
            {
                var index = tris[i];
                Vector3 v = normalsV[index];
                m_aNormals[i * 3] = v.X;
                m_aNormals[i * 3 + 1] = v.Y;
                m_aNormals[i * 3 + 2] = v.Z;
            }

            return m_aNormals;
        }

        /// <summary>
        /// Merges vertices whose positions are exactly equal, without tolerance. Every index in
        /// tris is remapped to the merged vertex array, so each must be a valid index into verts.
        /// </summary>
        public static Vector3[] CombineVerticesIfTheyUseSamePosition(Vector3[] verts, ref int[] tris)
        {
            // Maps a position to its index in the merged array.
            var dictionary = new Dictionary<Vector3, int>();
            bool[] removed = new bool[0];
            int shiftCount = 0;

            if (removed.Length < verts.Length)
                removed = new bool[verts.Length];

            int[] remap = new int[verts.Length];
            // For example, verts A, B, A, C give remap 0, 1, 0, 2 and shiftCount 1. Kept vertices
            // keep their order, so a first occurrence at i lands at i − shiftCount.
            for (var i = 0; i < verts.Length; ++i)
            {
                var vert = verts[i];

                int index;
                if (dictionary.TryGetValue(vert, out index))
                {
                    removed[i] = true;
                    remap[i] = index;
                    ++shiftCount;
                    continue;
                }

                remap[i] = i - shiftCount;

                dictionary.Add(vert, i - shiftCount);
            }

            // Rewrites tris in place, so the caller's array contents change.
            for (var j = 0; j < tris.Length; ++j)
                tris[j] = remap[tris[j]];

            int dstIdx = 0;
            // Copies the vertices not marked as removed, in order, which gives verts.Length −
            // shiftCount entries.
            Vector3[] newVertices = new Vector3[verts.Length - shiftCount];
            for (int i = 0; i < verts.Length; ++i)
            {
                if (removed[i])
                    continue;

                newVertices[dstIdx] = verts[i];
                ++dstIdx;
            }

            return newVertices;
        }
    }
}
