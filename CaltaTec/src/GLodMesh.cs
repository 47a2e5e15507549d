using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    /// <summary>A vertex of a GLodMesh, with the triangles and vertices around it in the mesh's present state.</summary>
    public class GVertex : EVector3D
    {
        public int m_nOriginalIndex;
        public List<GTriangle> m_vTriangles = new List<GTriangle>();
        public List<GVertex> m_vVertices = new List<GVertex>();
        /// <summary>The cost of collapsing this vertex when its collapse was planned.</summary>
        public double m_dCost;

        public GVertex(double x, double y, double z, int index) : base(x, y, z)
        {
            m_nOriginalIndex = index;
        }
    }

    /// <summary>A triangle of a GLodMesh; its corners change as vertices are collapsed.</summary>
    public class GTriangle
    {
        public int m_nOriginalIndex;
        public GVertex[] m_aVertices = new GVertex[3];

        internal EVector3D Normal()
        {
            var n = (m_aVertices[1] - m_aVertices[0]).cross(m_aVertices[2] - m_aVertices[0]);
            double l = n.Length;
            return l > 0 ? new EVector3D(n.x / l, n.y / l, n.z / l) : n;
        }

        internal bool Has(GVertex v) => m_aVertices.Contains(v);
    }

    /// <summary>One step of a GLodMesh: vertex U moves onto vertex V, removing the triangles on the edge UV.</summary>
    public class GCollapse
    {
        public GVertex m_VertexU;
        public GVertex m_VertexV;
        public List<GTriangle> m_EdgeTriangles = new List<GTriangle>();
        /// <summary>The corners (triangle, corner index) that held U and hold V after the step.</summary>
        internal List<Tuple<GTriangle, int>> m_Moved = new List<Tuple<GTriangle, int>>();
    }

    /// <summary>
    /// A progressive mesh: the edge collapses that simplify it are planned once (cheapest first, the cost being
    /// the edge's length times how much the surface bends there), then Collapse and UnCollapse step through
    /// them. m_vTriangles is ordered so that its first m_nNumTriangles entries are the triangles still there.
    /// </summary>
    public class GLodMesh
    {
        public List<GVertex> m_vVertices = new List<GVertex>();
        public List<GTriangle> m_vTriangles = new List<GTriangle>();
        public List<GCollapse> m_vCollapseList = new List<GCollapse>();
        public int m_nNextCollapse;
        public int m_nNumTriangles;
        public int m_nNumVertices;
        public float[] m_aNormals;

        /// <summary>Vertices as x, y, z; triangles as three vertex indices each; normals (optional) are kept as given.</summary>
        public GLodMesh(float[] vertices, ushort[] indices, float[] normals)
        {
            m_aNormals = normals;
            for (int i = 0; i + 2 < vertices.Length; i += 3)
                m_vVertices.Add(new GVertex(vertices[i], vertices[i + 1], vertices[i + 2], i / 3));
            var triangles = new List<GTriangle>();
            for (int i = 0; i + 2 < indices.Length; i += 3)
                triangles.Add(new GTriangle { m_nOriginalIndex = i / 3, m_aVertices = new[] { m_vVertices[indices[i]], m_vVertices[indices[i + 1]], m_vVertices[indices[i + 2]] } });
            Plan(triangles);
            // Triangles removed by later collapses come first, those never removed before them.
            var removedAt = new Dictionary<GTriangle, int>();
            for (int k = 0; k < m_vCollapseList.Count; k++)
                foreach (var t in m_vCollapseList[k].m_EdgeTriangles)
                    removedAt[t] = k;
            m_vTriangles = triangles.OrderByDescending(t => removedAt.TryGetValue(t, out int k) ? k : int.MaxValue).ToList();
            m_nNumTriangles = m_vTriangles.Count;
            m_nNumVertices = m_vVertices.Count;
            UpdateNeighbours();
        }

        /// <summary>Plans every collapse on the triangles, then puts their corners back as they were.</summary>
        private void Plan(List<GTriangle> triangles)
        {
            var active = new HashSet<GTriangle>(triangles);
            var alive = new HashSet<GVertex>(m_vVertices);
            while (true)
            {
                GCollapse best = null;
                double bestCost = double.MaxValue;
                foreach (var u in alive)
                {
                    var around = active.Where(t => t.Has(u)).ToList();
                    foreach (var v in around.SelectMany(t => t.m_aVertices).Where(w => w != u).Distinct())
                    {
                        double cost = Cost(u, v, around);
                        if (cost < bestCost)
                        {
                            bestCost = cost;
                            best = new GCollapse { m_VertexU = u, m_VertexV = v };
                        }
                    }
                }
                if (best == null)
                    break;
                best.m_VertexU.m_dCost = bestCost;
                foreach (var t in active.Where(t => t.Has(best.m_VertexU)).ToList())
                {
                    if (t.Has(best.m_VertexV))
                    {
                        best.m_EdgeTriangles.Add(t);
                        active.Remove(t);
                        continue;
                    }
                    int c = Array.IndexOf(t.m_aVertices, best.m_VertexU);
                    best.m_Moved.Add(Tuple.Create(t, c));
                    t.m_aVertices[c] = best.m_VertexV;
                }
                alive.Remove(best.m_VertexU);
                m_vCollapseList.Add(best);
            }
            for (int k = m_vCollapseList.Count - 1; k >= 0; k--)
                foreach (var m in m_vCollapseList[k].m_Moved)
                    m.Item1.m_aVertices[m.Item2] = m_vCollapseList[k].m_VertexU;
        }

        /// <summary>Edge length times curvature: how far the triangles at u turn from those on the edge uv.</summary>
        private static double Cost(GVertex u, GVertex v, List<GTriangle> around)
        {
            var edge = around.Where(t => t.Has(v)).ToList();
            double curvature = 0;
            foreach (var t in around)
            {
                double least = 1;
                foreach (var n in edge)
                    least = Math.Min(least, (1 - t.Normal().dot(n.Normal())) / 2);
                curvature = Math.Max(curvature, least);
            }
            return u.Distance(v) * curvature;
        }

        /// <summary>Takes the next planned step; false when only the last step is left (it stays to be shown as the next one).</summary>
        public bool Collapse()
        {
            if (m_nNextCollapse + 1 >= m_vCollapseList.Count)
                return false;
            var c = m_vCollapseList[m_nNextCollapse++];
            foreach (var m in c.m_Moved)
                m.Item1.m_aVertices[m.Item2] = c.m_VertexV;
            m_nNumTriangles -= c.m_EdgeTriangles.Count;
            m_nNumVertices--;
            UpdateNeighbours();
            return true;
        }

        /// <summary>Undoes the last step taken; false when none was.</summary>
        public bool UnCollapse()
        {
            if (m_nNextCollapse == 0)
                return false;
            var c = m_vCollapseList[--m_nNextCollapse];
            foreach (var m in c.m_Moved)
                m.Item1.m_aVertices[m.Item2] = c.m_VertexU;
            m_nNumTriangles += c.m_EdgeTriangles.Count;
            m_nNumVertices++;
            UpdateNeighbours();
            return true;
        }

        /// <summary>Sets each vertex's triangles and neighbouring vertices from the triangles still there.</summary>
        private void UpdateNeighbours()
        {
            foreach (var v in m_vVertices)
            {
                v.m_vTriangles.Clear();
                v.m_vVertices.Clear();
            }
            for (int i = 0; i < m_nNumTriangles; i++)
                foreach (var v in m_vTriangles[i].m_aVertices)
                {
                    v.m_vTriangles.Add(m_vTriangles[i]);
                    foreach (var w in m_vTriangles[i].m_aVertices)
                        if (w != v && !v.m_vVertices.Contains(w))
                            v.m_vVertices.Add(w);
                }
        }
    }
}
