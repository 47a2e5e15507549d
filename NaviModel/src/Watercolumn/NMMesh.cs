/*
 * Draws a fixed triangle list as a lit solid, recording it once into a GL play list and replaying
 * it every frame.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;

namespace NaviModel.Watercolumn
{
    class NMMesh : ENMSelectable
    {
        private List<Triangle> triangles;

        public NMMesh(List<Triangle> triangles)
        {
            this.triangles = triangles;
        }

        GLPlayList gllist = new GLPlayList();

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            eGl.PushAttributes(eGl.AttributeMask.CurrentBit | eGl.AttributeMask.LightingBit);
            eGl.EnableCullFace();
            eGl.CullFaceFront();

            if (!gllist.isRecorded())
            {
                // The first vertex serves as the local origin, so the list must hold at least one
                // triangle. Vertices are scaled back by 100 from the 0.01 scale used in MeshMaker.
                var avg = triangles[0].A * 100;

                gllist.beginRecord(avg);

                eGl.BeginTriangles();
                foreach (var t in triangles)
                {
                    // One flat normal per triangle; its direction follows the A-B-C winding.
                    EVector3D nml = (t.B - t.A).cross(t.C - t.A).normalize();
                    eGl.Normal(nml.x, nml.y, nml.z);
                    eGl.glVertex(t.A * 100 - avg);
                    eGl.glVertex(t.B * 100 - avg);
                    eGl.glVertex(t.C * 100 - avg);
                }

                eGl.End();

                gllist.endRecord();
            }
            gllist.playTranslated(Glp.Camera.TargetENZ_cm);

            eGl.PopAttributes();
        }
    }
}
