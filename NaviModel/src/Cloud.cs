/*
 * Keeps a point cloud as a flat array of x, y, z triples with matching rgb bytes, draws it unlit
 * as one-pixel points, and writes it to an .xyz text file. The constructor names the model after
 * the file name without its folder.
 */
using Alvetro;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    internal class Cloud : ENMSelectable
    {
        private  double[]  xyz;
        private byte[] rgb;
        public   Cloud(string fn, double[] xyz, byte[] rgb)
        {
            base.EModel.Name = Path.GetFileName(fn);
            this.xyz = xyz;
            this.rgb = rgb;
        }
        public   override void   DrawGL(GLParameters glp)
        {
            // A cloud built without coordinates draws nothing.
            if (xyz == null)
                return;

            eGl.DisableLighting();
            EVector3D shift = glp.Camera.TargetENZ_cm;
            EVector3D shift2 = new EVector3D(0, 0, 0);
            eGl.PointSize(1);
            eGl.PushMatrix();
            // Because shift2 is zero, this moves the points by minus the camera target, so they
            // are drawn relative to it.
            eGl.glTranslate(shift2.x - shift.x, shift2.y - shift.y, shift2.z - shift.z);
            eGl.DrawVertexArray(xyz, rgb, -1);
            eGl.PopMatrix();
        }
        internal void save()
        {
            var buf = new List<EVector3D>(xyz.Length / 3);
            int i = 0;
            // Each pass reads one triple scaled by 0.01, so 250 becomes 2.5; the xyz length must
            // be a multiple of three.
            while (i < xyz.Length)
            {
                double x = xyz[i++] * 0.01;
                double y = xyz[i++] * 0.01;
                double z = xyz[i++] * 0.01;
                EVector3D v = new EVector3D(x, y, z);
                buf.Add(v);
            }
            Alvetro.Utils.EUtil.saveAsXyz(buf, @"c:\temp\xmas_" + this.EModel.Name + ".xyz", 1d, 1d);
        }
    }
}
