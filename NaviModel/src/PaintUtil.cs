/*
 * Helpers that draw in GL relative to the camera target by subtracting TargetENZ_cm from every
 * vertex: a line strip through a path, and an arrow from p0 to p1 with a V-shaped head.
 */
using System.Collections.Generic;

using Alvetro.Common.MGeometry;


using CaltaTec;
using eGL = CaltaTec.eGl;


namespace NaviModel
{
    public class PaintUtil
    {
        public static void drawArrowHead(GLParameters glp, EVector2D p0, EVector2D p1, double size)
        {
            // The head length is 4% of the arrow length, e.g. 20 for a 500-unit arrow. n runs
            // along the arrow and d across it, so the two tips sit at p1 - n ± d.
            size = p0.Distance(p1) * 0.04;
            EVector2D n = (p1 - p0).normalize() * size;
            EVector2D d = n.hatcw();

            EVector3D TargetENZ_cm = glp.Camera.TargetENZ_cm;

            // Color and enable state are saved here and restored by PopAttributes at the end.
            eGL.PushAttributes(new eGL.AttributeMask[] { eGL.AttributeMask.ColorBufferBit |
                eGL.AttributeMask.EnableBit});

            eGL.LineWidth(12);
            eGL.glColor(0, 100, 200, 120);

            eGL.BeginLineStrip();
            eGL.glVertex(new EVector3D(p1 - d - n) - TargetENZ_cm);
            eGL.glVertex(new EVector3D(p1) - TargetENZ_cm);
            eGL.glVertex(new EVector3D(p1 + d - n) - TargetENZ_cm);
            eGL.End();

            eGL.BeginLines();
            eGL.glVertex(new EVector3D(p1) - TargetENZ_cm);
            eGL.glVertex(new EVector3D(p0) - TargetENZ_cm);
            eGL.End();

            eGL.PopAttributes();
        }

        public static void drawPath(GLParameters Glp, List<EVector2D> path)
        {
            eGL.BeginLineStrip();
            for (int i = 0; i < path.Count; i++)
                eGL.glVertex(new EVector3D(path[i]) - Glp.Camera.TargetENZ_cm);
            eGL.End();
        }
    }
}
