/*
 * Builds a surface mesh around every point of the project's leaf in-memory point clouds. It places
 * one small sphere at each point and keeps only the triangles that are not buried inside
 * neighbouring spheres. calcRadius picks the sphere radius, and buildSphere makes one sphere mesh
 * at the origin. run copies that sphere to each point and feeds it to a SphereCluster, which uses
 * the point list as its centres and collects the surviving triangles. When the progress run ends,
 * finished turns those triangles into an NMMesh in the project.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Watercolumn
{
    class MeshMaker
    {
        static public void s_onMakeMesh(ENMSelectable.logWindowParams parameters)
        {
            // The same list later becomes the SphereCluster centres and the run input, so it must
            // stay unchanged while the mesh is built.
            List<EVector3D> v = new List<EVector3D>();
            foreach (var k in GlobalSingleton.DataModel.getSelectables<Pointcloud.Memory.MemoryPointCloud>(true))
            {
                // Only clouds without children contribute points.
                if (k.m_Children.Count > 0)
                    continue;
                // Points are kept at 0.01 scale; NMMesh multiplies by 100 again when it draws.
                v.AddRange( Geometry.scale(k.GetAllxyzPoints(), 0.01));
            }

            // With no points there is no mesh and no progress window.
            if (v.Count == 0)
                return;

            double radius = calcRadius(v);
            Mesh sphere = buildSphere(radius);
            SphereCluster sp = new SphereCluster(v, radius);

            // run adds one sphere per point while reporting progress; finished is passed
            // separately and adds the collected triangles to the project.
            ProgressForm.Start("Make mesh", "Adding triangles", (ti) => run(ti, sphere, v, sp), false, () => finished(sp), GlobalSingleton.MF);
        }

        /// <summary>
        /// Picks a sphere radius by shrinking a grid until the points fill more than a tenth as
        /// many cells as there are points, or until every distinct point has a cell of its own.
        /// For example, 1000 points need more than 100 occupied cells.
        /// </summary>
        private static double calcRadius(List<EVector3D> v)
        {
            // Start size in the scaled units.
            double cellsize = 1000;
            var avg = Geometry.calcAverage(v);
            // A grid cannot have more occupied cells than there are distinct points, so this count
            // is a second way to stop. With one distinct point, cells.Count >= distinct holds on
            // the first pass and 1000 is returned.
            int distinct = v.Select(p => Tuple.Create(p.x, p.y, p.z)).Distinct().Count();
            while (true)
            {
                var cells = new SortedDictionary<long, cell>();
                for (int i = 0; i < v.Count; i++)
                {
                    // Centring on the average keeps the cell indices small before the 10-bit wrap
                    // below.
                    var x = v[i] - avg;
                    // Example: an offset of 2600 with cellsize 1000 rounds to index 3.
                    long ix = (int)Math.Round(x.x / cellsize);
                    long iy = (int)Math.Round(x.y / cellsize);
                    long iz = (int)Math.Round(x.z / cellsize);
                    // Keeps the low 10 bits, so indices wrap every 1024 cells; index -1 becomes
                    // 1023.
                    ix &= 0x3ff;
                    iy &= 0x3ff;
                    iz &= 0x3ff;
                    // Packs the three 10-bit indices into one key, with z in bits 0-9, y in bits
                    // 20-29 and x in bits 30-39.
                    var k = (ix << 30) | (iy << 20) | iz;
                    cell c;
                    if (!cells.TryGetValue(k, out c))
                    {
                        c = new cell();
                        cells[k] = c;
                    }
                    c.cnt += 1;
                }
                // If everything falls into one cell although the points differ, halve the size to
                // shrink quickly.
                if (cells.Count == 1 && distinct > 1)
                {
                    cellsize *= 0.5f;
                }
                else if (cells.Count > v.Count / 10 || cells.Count >= distinct)
                {
                    return cellsize;
                }
                else
                {
                    // Otherwise shrink by 10% and count again.
                    cellsize *= 0.9;
                }
            }
        }

        class cell
        {
            public int cnt;
        }

        private static void run(ProgressForm.ThreadInfo ti, Mesh sphere, List<EVector3D> v, SphereCluster sp)
        {
            for (int i = 0; i < v.Count; i++)
            {
                EVector3D x = v[i];

                // offset makes a moved copy, so the one sphere built at the origin is reused for
                // every point.
                sp.AddMesh(sphere.offset(x));

                // Example: i = 250 of 1000 points reports 0.25 and "250/1000".
                ti.onProgress(1.0 * i / v.Count, i.ToString() + "/" + v.Count.ToString());
            }
        }

        private static void finished(SphereCluster sp)
        {
            new NMMesh(sp.triangles).addToProject();
        }

        /// <summary>
        /// Starts from a cube whose six faces are fanned into four triangles each. Every triangle
        /// is split twice with Triangle.split and then normalized to radius.
        /// </summary>
        private static Mesh buildSphere(double radius)
        {
            List<EVector3D> sq = new List<EVector3D>();
            sq.Add(new EVector3D(-1.0, -1, -1));
            sq.Add(new EVector3D(1.0, -1, -1));
            sq.Add(new EVector3D(1.0, 1, -1));
            sq.Add(new EVector3D(-1.0, 1, -1));
            // The centre of the face; addSide requires it as the fifth entry, with the four
            // corners before it in winding order.
            sq.Add(new EVector3D(0.0, 0, -1));

            foreach (var v in sq)
                v.normalize(1.0);

            ECoordSystem3D cs = new ECoordSystem3D();

            List<Triangle> tri = new List<Triangle>();

            // Each of the six frames maps the z = -1 face onto a different cube face.
            cs.X = new EVector3D(1.0, 0.0, 0.0);
            cs.Y = new EVector3D(0.0, 1.0, 0.0);
            cs.Z = new EVector3D(0.0, 0.0, 1.0);
            addSide(sq, cs, tri);

            cs.X = new EVector3D(0.0, 0.0, -1.0);
            cs.Y = new EVector3D(0.0, 1.0, 0.0);
            cs.Z = new EVector3D(1.0, 0.0, 00.0);
            addSide(sq, cs, tri);

            cs.X = new EVector3D(-1.0, 0.0, 00.0);
            cs.Y = new EVector3D(0.0, 1.0, 0.0);
            cs.Z = new EVector3D(0.0, 0.0, -1.0);
            addSide(sq, cs, tri);

            cs.X = new EVector3D(0.0, 0.0, 1.0);
            cs.Y = new EVector3D(0.0, 1.0, 0.0);
            cs.Z = new EVector3D(-1.0, 00.0, 0.0);
            addSide(sq, cs, tri);

            cs.X = new EVector3D(1.0, 0.0, 00.0);
            cs.Y = new EVector3D(0.0, 0.0, -1.0);
            cs.Z = new EVector3D(0.0, 1.0, 0.0);
            addSide(sq, cs, tri);

            cs.X = new EVector3D(1.0, 0.0, 00.0);
            cs.Y = new EVector3D(0.0, 00.0, 1.0);
            cs.Z = new EVector3D(0.0, -1.0, 0.0);
            addSide(sq, cs, tri);

            {
                // Two rounds of Triangle.split refine the 24 face triangles.
                int levels = 2;
                for (int i = 0; i < levels; i++)
                {
                    List<Triangle> n2 = new List<Triangle>();
                    foreach (var t in tri)
                        n2.AddRange(t.split());
                    tri = n2;
                }
            }
            foreach (var t in tri)
                t.normalize(radius);

            return new Mesh(tri);
        }

        /// <summary>
        /// Transforms the five face points with cs and adds four triangles, each joining two
        /// neighbouring corners to the centre v[4].
        /// </summary>
        private static void addSide(List<EVector3D> side, ECoordSystem3D cs, List<Triangle> t)
        {
            List<EVector3D> v = new List<EVector3D>();
            for (int i = 0; i < side.Count; i++)
                v.Add(cs.TransformC2P(side[i]));

            t.Add(new Triangle(v[0], v[1], v[4]));
            t.Add(new Triangle(v[1], v[2], v[4]));
            t.Add(new Triangle(v[2], v[3], v[4]));
            t.Add(new Triangle(v[3], v[0], v[4]));
        }

        class Mesh
        {
            public List<Triangle> triangles;

            public Mesh(List<Triangle> triangles)
            {
                this.triangles = triangles;
            }

            public Mesh offset(EVector3D r)
            {
                List<Triangle> nt = new List<Triangle>();
                foreach (var t in triangles)
                    nt.Add(t.offset(r));
                return new Mesh(nt);
            }
        }
        /// <summary>
        /// Holds every sphere centre and radius, and gathers the triangles that survive AddMesh.
        /// </summary>
        class SphereCluster
        {
            public List<EVector3D> centers;
            public List<Triangle> triangles = new List<Triangle>();
            private double radius;

            public SphereCluster(List<EVector3D> centers, double radius)
            {
                this.centers = centers;
                this.radius = radius;
            }

            /// <summary>
            /// A triangle is dropped only when all three corners lie inside spheres, not
            /// necessarily the same one.
            /// </summary>
            public void AddMesh(Mesh m)
            {
                foreach (var t in m.triangles)
                    if (!inside(t))
                        triangles.Add(t);
            }

            private bool inside(Triangle t)
            {
                return inside(t.A) && inside(t.B) && inside(t.C);
            }

            /// <summary>
            /// The 0.99 factor stops a point lying on a sphere's own surface from counting as
            /// inside that sphere. Each test walks every centre, so the work grows with the number
            /// of triangles times the number of points.
            /// </summary>
            private bool inside(EVector3D a)
            {
                foreach (var k in centers)
                    if (k.Distance(a) < radius * 0.99)
                        return true;
                return false;
            }
        }
    }
}
