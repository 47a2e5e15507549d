using System.Collections.Generic;

using static CaltaTec.eGl;

namespace CaltaTec
{
    public class PointPainter
    {
        double[] xyz = new double[] { };
        // The points shifted to the camera target for drawing, reused from frame to frame.
        double[] shifted = new double[] { };

        List<double> newxyz = new List<double>();
        int cnt, colorCnt;

        byte[] rgba = null;
        List<byte> newRgba = new List<byte>();

        public PointPainter()
        {

        }

        public void clear()
        {
            cnt = 0;
            colorCnt = 0;
        }

        public void DrawGL(GLParameters glp)
        {
            // Points added while the array was full are appended here, growing the array once per
            // draw, and counted with the points written since the last clear.
            if (newxyz.Count > 0)
            {
                var lxyz = new List<double>(xyz);
                lxyz.AddRange(newxyz);
                cnt += newxyz.Count;
                newxyz = new List<double>();
                xyz = lxyz.ToArray();
            }

            // Queued colours are appended the same way, so rgba grows along with xyz.
            if (newRgba.Count > 0)
            {
                var lrgba = new List<byte>(rgba ?? new byte[] { });
                lrgba.AddRange(newRgba);
                newRgba = new List<byte>();
                rgba = lrgba.ToArray();
            }

            var vCameraPosition_cm = glp.Camera.TargetENZ_cm;
            if (shifted.Length != xyz.Length)
                shifted = new double[xyz.Length];
            int i_xyz = 0;
            while (i_xyz < xyz.Length)
            {
                // Coordinates are shifted relative to the camera target into a copy, so the stored
                // points keep their positions from one draw to the next.
                shifted[i_xyz] = xyz[i_xyz++] - vCameraPosition_cm.x;
                shifted[i_xyz] = xyz[i_xyz++] - vCameraPosition_cm.y;
                shifted[i_xyz] = xyz[i_xyz++] - vCameraPosition_cm.z;
            }
            // cnt counts doubles, so cnt / 3 is the number of points written since the last clear.
            eGl.DrawVertexArray(shifted, rgba, cnt / 3);
        }

        /// <summary>
        /// After clear the existing array slots are overwritten in place; only once it is full do
        /// points queue for the next DrawGL.
        /// </summary>
        public void addPoint(double x, double y, double z, byte[] rgbaColor = null)
        {
            if (cnt < xyz.Length)
            {
                xyz[cnt++] = x; xyz[cnt++] = y; xyz[cnt++] = z;
                if (rgba != null && rgbaColor != null)
                {
                    if (colorCnt < rgba.Length)
                    {
                        rgba[colorCnt++] = rgbaColor[0];
                        rgba[colorCnt++] = rgbaColor[1];
                        rgba[colorCnt++] = rgbaColor[2];
                        rgba[colorCnt++] = rgbaColor[3];
                    }
                }
            }
            else
            {
                newxyz.Add(x); newxyz.Add(y); newxyz.Add(z);
                if (rgbaColor != null)
                {
                    newRgba.Add(rgbaColor[0]);
                    newRgba.Add(rgbaColor[1]);
                    newRgba.Add(rgbaColor[2]);
                    newRgba.Add(rgbaColor[3]);
                }
            }
        }

    }
}
