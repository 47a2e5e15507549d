/*
 * Draws the same large polyline in two ways for comparison: PPold hands the points to EPolyline3D,
 * while PPnew uploads them once into GPU vertex and element buffers and draws a line strip from
 * them. Both are built from one shared point list and added to the project together. PPnew culls
 * by bounding box and by screen size before drawing, and it frees its buffers when it is removed.
 */
using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.Linq;
using CaltaTec;
using SelroNor;

namespace NaviModel
{
    public class PolygonPaintingTest
    {
        public static void s_onPolygonPainting()
        {
            var circle = createCircle();
            new PPold(circle).addToProject();
            new PPnew(circle).addToProject();
        }

        private static List<EVector3D> createCircle()
        {
            List<EVector3D> points = new List<EVector3D>();
            // Ten million points; i runs from 0 to point_count - 1, so the argument climbs from 0
            // toward 270 without reaching it, e.g. i = 5,000,000 gives 135.
            int point_count = 10000000;
            var val = 270.0;
            for (int i = 0; i < point_count; i++)
            {
                EVector3D p = new EVector3D((val*i/point_count))*20000;
                points.Add(p);
            }

            return points;
        }

    }
    public class PPold : ENMSelectable
    {
        EPolyline3D p;
        public PPold(List<EVector3D> v)
        {
            p = new EPolyline3D(v,1);
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            p.DrawGL(Glp);
        }
    }
    public class PPnew : ENMSelectable
    {
        int vbo = 0; //Location of vbo in the opengl environment
        int ebo = 0; //Location of ebo in the opengl environment
        EBoundingBox bbox_cm;
        int points;
        public PPnew(List<EVector3D> v)
        {
            bbox_cm = new EBoundingBox();
            points = v.Count;

            var vertexData = new List<float>();
            var indices_tri = new List<uint>();

            foreach (var p in v)
            {
                // Points are scaled by 100 into the cm units of bbox_cm.
                bbox_cm.Add(p*100);
            }
            var c = bbox_cm.Center;

            var vectors = v;
            var n = vectors.Count;
            uint[] i1 = new uint[n];
            // Identity indices make the strip join the points in list order.
            for (uint i = 0; i < n; i++) i1[i] = i;
            for (int i = 0; i < n; i++)
            {
                // Each vertex is stored relative to the box centre so the values stay small enough
                // for float precision; DrawGL translates back by that centre.
                var e = vectors[i].x * 100 - c.x;
                var n1 = vectors[i].y * 100 - c.y;
                var u = vectors[i].z * 100 - c.z;
                vertexData.Add(((float)e));
                vertexData.Add(((float)n1));
                vertexData.Add(((float)u));
            }
            indices_tri.AddRange(i1);

            eGl.StoreVertexDataInGPU(ref vbo, vertexData.ToArray(), BufferUsageHint.StaticDraw);
            eGl.StoreElementDataInGPU(ref ebo, indices_tri.ToArray(), BufferUsageHint.StaticDraw);

        }
        public override void DrawGL(GLParameters Glp)
        {
            if (!bbox_cm.IsValid) return; // nothing to render

            //  Clip test cmd on bounding box
            ECamera.ClipCode cc = Glp.Camera.CalculateClipCode(bbox_cm);
            if (cc == ECamera.ClipCode.Outside) return; // Outside, none visible:

            // Skips drawing when the box's projected size in pixels falls below a threshold that
            // grows with camera distance; a zero size is lifted to 1.1, and a threshold under 1
            // drops to 0.1.
            double e = Glp.Camera.ScreenSize_px(bbox_cm.LongestEdge(), bbox_cm.Center);
            if (e == 0) e += 1.1;
            double e1 = Glp.Camera.CameraDistance_cm * NMShapeFile.cameraDistanceScale;
            if (e1 < 1) e1 = 0.1;
            if (e < e1) return; // Don't render objects about to disappear

            var cp = Glp.Camera.TargetENZ_cm;
            var offset = bbox_cm.Center;

            eGl.PushMatrix();
            // Offset object rendering to origo, an then translate back to its position
            eGl.glTranslate(offset - cp);

            // Store states
            eGl.PushAttributes(new eGl.AttributeMask[]{eGl.AttributeMask.EnableBit,eGl.AttributeMask.CurrentBit});

            // The saved attributes include the current colour set here, so the caller's colour
            // comes back after PopAttributes.
            Glp.glColor(System.Drawing.Color.White, 255);

            eGl.BindVBO_Float(vbo);
            eGl.BindEBO(ebo);

            eGl.DrawLineStrip(points, 0, 2, false);

            ResetBindings();


            // Restore states
            eGl.PopAttributes();

            eGl.PopMatrix();
        }
        //Reapplies the value for "binding" for both vbo and ebo in opengl
        void ResetBindings()
        {
            eGl.ResetVBO_EBO_Bindings();
        }

        //Deletes resources (memory allocated in GPU)
        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
            DeleteBuffers();
        }
        internal void DeleteBuffers()
        {
            // Zeroing the handles after deletion makes repeated calls return early.
            if (vbo == 0 && ebo == 0) return; // already  deleted
            int[] buffers = new int[] { vbo, ebo };
            eGl.DeleteBuffers(2, buffers);

            // Clear references
            vbo = 0; ebo = 0;
        }


    }
}
