/*
 * Chains two-point segments into polylines by joining a polyline's end to another's start when
 * their x and y match, averaging z at each join. A polyline whose first and last points match in x
 * and y is moved to the closed list. Joins only go end-to-start, so segments must be added with
 * consistent direction to link up. getEdges returns closed polylines then open ones, ordered by
 * point count, largest first.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
namespace Alvetro.Common.Utils
{
    /// <summary>
    /// Used to identify edges in a bunch of triangles
    /// Example of use:
    /// EdgeWelder wel = new EdgeWelder();
    /// wel.add(a,b);
    /// wel.add(b,c);
    /// wel.add(c,a);
    /// wel.add(d,b);
    /// wel.add(b,e);
    /// wel.add(e,d);
    /// List[List[EVector3D]] edges = wel.getEdges();
    /// // edges = [ [a,b,c,a],[b,d,e,b] ]
    /// </summary>
    public class EdgeWelder
    {
        private class Polyline
        {
            private LinkedList<EVector3D> points = new LinkedList<EVector3D>();
            public Polyline(int e0, int n0, int e1, int n1, int z)
            {
                points.AddLast(new EVector3D(e0, n0, z));
                points.AddLast(new EVector3D(e1, n1, z));
            }
            public List<EVector3D> getPoints()
            {
                return points.ToList();
            }
            public int pointCount { get {return points.Count;} }
            /// <summary>
            /// On a match the shared point keeps polyline's first point object, with z set to the
            /// average of both, and drops this one's last point; e.g. a-b joined with b-c gives
            /// a,b,c.
            /// </summary>
            internal bool add(Polyline polyline) // try to connect the two polylines
            {
                if (polyline == this) return false;
                EVector3D p0 = polyline.points.First.Value;
                EVector3D p1 = points.Last.Value;
                if (p0.equalxy(p1))
                {
                    p0.z = (p1.z + p0.z) * 0.5;
                    points.RemoveLast();
                    foreach (EVector3D v in polyline.points)
                        points.AddLast(v);
                    return true;
                }
                return false;
            }

            public bool close() // if ends are connected close it at the average z-value, connected must be checked first (by add)
            {
                EVector3D p0 = points.First.Value;
                EVector3D p1 = points.Last.Value;
                if (p0.equalxy(p1))
                {
                    double z = (p0.z + p1.z) * 0.5;
                    p0.z = z;
                    p1.z = z;
                    return true;
                }
                return false;
            }
        }

        private List<Polyline> polylines = new List<Polyline>();
        private List<Polyline> closed = new List<Polyline>();

        public void add(int e0, int n0, int e1, int n1, int z)
        {
            Polyline k = new Polyline(e0, n0, e1, n1, z);
            add(k);
        }

        /// <summary>
        /// k is first appended to some polyline whose end meets k's start, or kept as a new
        /// polyline; then one other polyline whose start meets the resulting end is appended and
        /// removed from the list. Only then is closure checked.
        /// </summary>
        private void add(Polyline polyline)
        {
            Polyline p = addToPolyline(polyline);
            addPolylineFromListTo(p);
            if (p.close())
            {
                polylines.Remove(p);
                closed.Add(p);
            }
        }
        private Polyline addToPolyline(Polyline k)
        {
            foreach (Polyline p in polylines)
                if (p.add(k))
                    return p;
            polylines.Add(k);
            return k;
        }

        private void addPolylineFromListTo(Polyline p)
        {
            for (int i = 0; i < polylines.Count; i++)
                if (p.add(polylines[i]))
                {
                    polylines.RemoveAt(i);
                    break;
                }
        }


        public List<List<EVector3D>> getEdges()
        {
            List<Polyline> k = new List<Polyline>();
            k.AddRange(closed);
            k.AddRange(polylines);
            // OrderByDescending is stable, so with equal point counts closed polylines come before
            // open ones.
            return k.
                OrderByDescending(x => { return x.pointCount; }).
                Select(x => { return x.getPoints(); }).
                ToList();
        }
    }
}
