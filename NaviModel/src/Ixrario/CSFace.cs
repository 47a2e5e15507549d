/*
 * Represents a triangle over three records, storing its unit normal and a 1x4 plane row so that a
 * point's signed distance is a single matrix product. Every constructor calls updateNorm, which
 * also assigns index from a static counter. A point is visible from the face when that distance
 * exceeds 1e-10. GetEdges and fliped supply the edges and the reversed triangle used by
 * CSBoundary.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;


namespace NaviModel.Ixrario
{
    public partial class CSFace<DataRecord> where DataRecord: IVector3DConvertable
    {
        public DataRecord a;
        public DataRecord b;
        public DataRecord c;
        public EVector3D norm;
        public EMatrix plane;
        /// <summary>
        /// Being static in a generic class, one counter exists per DataRecord type; it increases by
        /// one on each face construction.
        /// </summary>
        public static int counter = 0;
        public int index;
        IEqualityComparer<DataRecord> comparer;
        public List<Tuple<double, DataRecord>> visibleRecords = new List<Tuple<double, DataRecord>>();

        /// <summary>
        /// Calls MoveNext three times and takes Current each time, so the caller's enumerator is
        /// left positioned on the third record.
        /// </summary>
        public CSFace(IEnumerator<DataRecord> tobeProcessed, IEqualityComparer<DataRecord> comparer)
        {
            tobeProcessed.MoveNext();
            a = tobeProcessed.Current;
            tobeProcessed.MoveNext();
            b = tobeProcessed.Current;
            tobeProcessed.MoveNext();
            c = tobeProcessed.Current;
            this.comparer = comparer;
            updateNorm();
        }

        public CSFace(DataRecord a, DataRecord b, DataRecord c, IEqualityComparer<DataRecord> comparer)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.comparer = comparer;
            updateNorm();
        }

        public CSFace(CSEdge<DataRecord> edge, DataRecord c, IEqualityComparer<DataRecord> comparer)
        {
            this.a = edge.a;
            this.b = edge.b;
            this.c = c;
            this.comparer = comparer;
            updateNorm();
        }

        /// <summary>
        /// norm = normalize((a-b)×(a-c)), and the plane row [n, -n·a] gives plane·[p;1] = n·(p-a).
        /// For a=(0,0,0), b=(1,0,0), c=(0,1,0), norm is (0,0,1), and the point (0,0,2) has distance
        /// 2.
        /// </summary>
        private void updateNorm()
        {
            EVector3D aux1 = a.ToEVector3D_m() - b.ToEVector3D_m();
            EVector3D aux2 = a.ToEVector3D_m() - c.ToEVector3D_m();
            norm = aux1.cross(aux2).normalize();
            plane = new EMatrix(norm, false).homogeneous();
            plane[3, 0] = -norm.dot(a.ToEVector3D_m());
            plane = plane.t();

            index = counter++;
        }

        /// <summary>
        /// Swapping a and b reverses the winding, so the new face's normal points the other way; it
        /// also gets a fresh index.
        /// </summary>
        public CSFace<DataRecord> fliped()
        {
            return new CSFace<DataRecord>(b, a, c, comparer);
        }

        
        public EMatrix hpoint(DataRecord p)
        {
           return hpoint(p.ToEVector3D_m());
        }

        public EMatrix hpoint(EVector3D p)
        {
                return new EMatrix(p, false).homogeneous();
        }

        public bool isVisible(DataRecord p)
        {
           // The small positive threshold counts points on the plane, and points numerically
           // almost on it, as not visible.
           return distanceTo(p) > 1e-10;
        }
        public bool isVisible(EVector3D p)
        {
            return distanceTo(p) > 1e-10;
        }

        public double distanceTo(DataRecord p)
        {
            return distanceTo(p.ToEVector3D_m());
        }

        public double distanceTo(EVector3D p)
        {
            return (plane * hpoint(p))[0, 0];
        }

        public EVector3D getMean()
        {
            return (a.ToEVector3D_m() + b.ToEVector3D_m() + c.ToEVector3D_m()) / 3;
        }

        public List<CSEdge<DataRecord>> GetEdges()
        {
            List<CSEdge<DataRecord>> edges = new List<CSEdge<DataRecord>>();
            edges.Add(new CSEdge<DataRecord>(a, b, comparer));
            edges.Add(new CSEdge<DataRecord>(b, c, comparer));
            edges.Add(new CSEdge<DataRecord>(c, a, comparer));
            return edges;
        }

        public double dot(CSFace<DataRecord> other)
        {
            return norm.dot(other.norm);
        }

        /// <summary>
        /// Vertices are passed in the order a, c, b, the reverse of the a, b, c winding used for
        /// norm.
        /// </summary>
        internal EPlane GetEPlane()
        {
            return new EPlane(a.ToEVector3D_m(), c.ToEVector3D_m(), b.ToEVector3D_m());
        }
    }
}
