using System;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Draws a live scan from its sensor head: the scan holds x, y, z triplets in metres and the
    /// head is given in metres; drawing is in cm relative to the camera target. A null or
    /// too-short scan draws nothing.
    /// </summary>
    static class scanpainter
    {
        private static readonly Random random = new Random();

        /// <summary>Number of beams drawn by drawRandomLines in one frame.</summary>
        private const int RandomLineCount = 20;

        /// <summary>The two outer beams: head to the first and to the last point.</summary>
        public static void drawEdgeLines(GLParameters glp, double[] xyz_m, EVector3D head_m)
        {
            if (!valid(xyz_m, head_m))
                return;
            int n = xyz_m.Length / 3;
            EVector3D c = glp.Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.glColor(1, 1, 0, 0.8);
            eGl.BeginLines();
            eGl.glVertex(head_m * 100 - c);
            eGl.glVertex(point(xyz_m, 0) - c);
            eGl.glVertex(head_m * 100 - c);
            eGl.glVertex(point(xyz_m, n - 1) - c);
            eGl.End();
            eGl.PopAttributes();
        }

        /// <summary>Beams from the head to points picked at random, a new pick every frame.</summary>
        public static void drawRandomLines(GLParameters glp, double[] xyz_m, EVector3D head_m)
        {
            if (!valid(xyz_m, head_m))
                return;
            int n = xyz_m.Length / 3;
            EVector3D c = glp.Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.glColor(.2, .9, 1, 0.3);
            eGl.BeginLines();
            for (int i = 0; i < Math.Min(n, RandomLineCount); i++)
            {
                eGl.glVertex(head_m * 100 - c);
                eGl.glVertex(point(xyz_m, random.Next(n)) - c);
            }
            eGl.End();
            eGl.PopAttributes();
        }

        /// <summary>The swath as a translucent fan from the head through the points in order.</summary>
        public static void drawTriangleFan(GLParameters glp, double[] xyz_m, EVector3D head_m)
        {
            if (!valid(xyz_m, head_m))
                return;
            int n = xyz_m.Length / 3;
            EVector3D c = glp.Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.glColor(.2, .9, 1, 0.2);
            eGl.BeginTriangleFan();
            eGl.glVertex(head_m * 100 - c);
            for (int i = 0; i < n; i++)
                eGl.glVertex(point(xyz_m, i) - c);
            eGl.End();
            eGl.PopAttributes();
        }

        /// <summary>A translucent horizontal disc of 20 pixels radius at p (cm).</summary>
        public static void drawTransparentCircle(GLParameters glp, EVector3D p_cm)
        {
            if ((object)p_cm == null)
                return;
            EVector3D c = glp.Camera.TargetENZ_cm;
            double r = glp.Camera.LogicSize_cm(20, p_cm);
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.glColor(1, 1, 1, 0.3);
            eGl.BeginTriangleFan();
            eGl.glVertex(p_cm - c);
            for (int i = 0; i <= 36; i++)
            {
                double a = i * Math.PI * 2 / 36;
                eGl.glVertex(new EVector3D(p_cm.x + r * Math.Cos(a), p_cm.y + r * Math.Sin(a), p_cm.z) - c);
            }
            eGl.End();
            eGl.PopAttributes();
        }

        private static bool valid(double[] xyz_m, EVector3D head_m)
        {
            return xyz_m != null && xyz_m.Length >= 6 && (object)head_m != null;
        }

        private static EVector3D point(double[] xyz_m, int i)
        {
            return new EVector3D(xyz_m[i * 3] * 100, xyz_m[i * 3 + 1] * 100, xyz_m[i * 3 + 2] * 100);
        }
    }
}
