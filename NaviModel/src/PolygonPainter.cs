/*
 * Triangulates one or more polygon loops into a filled, semi-transparent shape for OpenGL drawing
 * and mouse picking. Triangulation is cached: each setPolygon overload hashes its input and
 * rebuilds only when the hash differs from the last one. Loops are simplified first. When there is
 * more than one loop, triangles whose centres fall outside the 2D polygon are marked deleted so
 * that holes stay empty. Drawing and picking both work from that same cached triangulation.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;

using System.Drawing;
using System.Linq;

namespace NaviModel
{
    public partial class PolygonPainter
    {
        Triangulator fill = null;
        /// <summary>
        /// Starts at a fixed placeholder rather than a real hash, so the first setPolygon almost
        /// always triangulates.
        /// </summary>
        private int polygonhash = 10001;
        private int playlisthash = 10002;
        /// <summary>
        /// Alpha 50 out of 255 keeps the fill mostly see-through by default.
        /// </summary>
        private Color color = Color.Aqua.WithAlpha(50);

        public int hash { get { return polygonhash; } }

        GLPlayList gp = new GLPlayList();
        public PolygonPainter()
        {
        }

        public PolygonPainter(Color c)
        {
            this.color = c;
        }

        public void setPolygon(List<EVector3D> loop)
        {
            // An identical loop gives the same hash, so repeated calls skip the triangulation
            // cost.
            int h = Geometry.calculateHash(loop);
            if (h != this.polygonhash)
            {
                polygonhash = h;
                fill = makeTriangles(Geometry.getLoops(loop));
            }
        }

        public void setPolygon(List<List<EVector3D>> loops)
        {
            int h = Geometry.calculateHash(loops);
            if (h != this.polygonhash)
            {
                polygonhash = h;
                fill = makeTriangles(loops);
            }
        }

        static Triangulator makeTriangles(List<List<EVector3D>> loops)
        {
            loops = simplify_loops_so_triangulator_does_not_go_into_infinite_optimizing(loops);
            Triangulator tria_cm = new Triangulator(loops, new List<EVector3D>());
            var p2d = new EPolygon2D(loops);
            // A single loop has no holes, so its triangles are kept without the containment test.
            if (loops.Count > 1)
            {
                EVector3D px_cm = new EVector3D();
                for (int i = 0; i < tria_cm.triangles.count; i++)
                {
                    Triangulator.tinTriangle tri_cm = tria_cm.triangles.values[i];
                    tri_cm.getCenter(px_cm);
                    // Testing only the centre is enough because a triangle lies either wholly
                    // inside a hole or wholly outside it.
                    if (!p2d.Contains(px_cm))
                    {
                        tri_cm.isDeleted = true;
                    }


                }
            }

            return tria_cm;
        }

        private static List<List<EVector3D>> simplify_loops_so_triangulator_does_not_go_into_infinite_optimizing(List<List<EVector3D>> loops_cm)
        {
            // Points closer than 1 unit to the simplified line are dropped, which removes
            // near-collinear vertices.
            double minCarchRemoveDistance = 1;
            List<List<EVector3D>> retvalue = new List<List<EVector3D>>(loops_cm.Count);
            foreach (var i in loops_cm)
            {
                // Empty loops are skipped, so the result may hold fewer loops than the input.
                if (i.Count != 0)
                {
                    retvalue.Add(Geometry.SimplifyPolylineDouglasPeucker(i, minCarchRemoveDistance));
                }
            }

            return retvalue;
        }

        public void DrawTransparentGL(GLParameters Glp)
        {
            draw(Glp, color);
        }

        public void DrawTransparentGL(GLParameters Glp, Color c)
        {
            draw(Glp, c);
        }

        public void SetColor(Color c)
        {
            // Replaces the alpha of the given colour with 50, while SetColorWithoutAlpha keeps the
            // caller's alpha as given.
            color = c.WithAlpha(50);
        }

        public void SetColorWithoutAlpha(Color c)
        {
            color = c;
        }

        static EVector3D FillPolygon(List<Triangulator.tinTriangle> triangles, EVector3D center)
        {
            eGl.DisableTexture2D();
            eGl.BeginTriangles();
            foreach (Triangulator.tinTriangle ti in triangles)
            {
                if (ti != null && !ti.isDeleted)
                {

                    for (int i = 0; i < 3; i++)
                    {
                        // Vertices are sent relative to center, and the same center is returned so
                        // the caller can undo the offset.
                        eGl.glVertex(ti.points[i].sourcePoint - center);
                    }
                }
            }
            eGl.End();

            return center;
        }

        /// <summary>
        /// Returns the bounding-box centre of the triangles still drawn; deleted and null triangles
        /// are ignored.
        /// </summary>
        static EVector3D getCenter(List<Triangulator.tinTriangle> triangles)
        {
            EBoundingBox bb = new EBoundingBox();
            foreach (Triangulator.tinTriangle ti in triangles)
            {
                if (ti != null && !ti.isDeleted)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        bb.Add(ti.points[i].sourcePoint);
                    }
                }
            }

            return bb.Center;
        }
        public EVector3D getMouseTouch(GLParameters glp)
        {
            // Returns null until a polygon has been set.
            if (fill is null)
                return null;

            EVector3D result = null;
            if (glp.Camera.Display2D)
            {
                // In 2D the ray source is copied and given the surface height, and it counts only
                // if UpdateZ reports a hit.
                EVector3D r = new EVector3D(glp.Camera.MouseRaySource);
                result = fill.UpdateZ(r) ? r : null;
            }
            else
            {

                EVector3D rayOrigin = glp.Camera.MouseRaySource;
                EVector3D rayDirection = glp.Camera.MouseRayDirection;
                // In 3D the mouse ray is intersected with the triangles, and the result is null
                // when nothing is hit.
                result = fill.GetIntersection(rayOrigin, rayDirection)?.target;

            }
            return result;
        }

        public void setPolygon(EPolygon2D loops)
        {
            var v2d = loops?.getPoints();
            // The 2D points are lifted to z = 0; a null polygon or a failed conversion leaves the
            // current fill unchanged.
            var v3d = v2d is null ? null : Geometry.ConvertTo3D(v2d, 0)?.ToList();
            if (v3d is null)
                return;

            var loops3 = Geometry.getLoops(v3d);

            if (loops3 is null)
                return;

            // When no separate loops are found, the flat point list goes to the single-loop
            // overload.
            if (loops3.Count == 0)
            {
                setPolygon(v3d);
            }
            else
            {
                setPolygon(loops3);
            }
        }
    }
}
