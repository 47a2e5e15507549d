using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public abstract partial class StenciledDTMDevider
    {
        /// <summary>
        /// Draws the stencil tube's cross-section at a line point (m): a circle of radius r_cm in the plane of the
        /// line's horizontal normal and the vertical, in the action colour.
        /// </summary>
        private void createcircle(EVector3D center_m, EVector3D normal, double r_cm)
        {
            EVector3D c = center_m * 100;
            double len = Math.Sqrt(normal.x * normal.x + normal.y * normal.y);
            if (len == 0)
                return;
            double nx = normal.x / len, ny = normal.y / len;
            var circle = new List<EVector3D>(37);
            for (int i = 0; i <= 36; i++)
            {
                double a = i * Math.PI / 18;
                circle.Add(new EVector3D(c.x + nx * Math.Cos(a) * r_cm, c.y + ny * Math.Cos(a) * r_cm, c.z + Math.Sin(a) * r_cm));
            }
            GlobalSingleton.glp.DrawLineStripList(circle, actionColor, 1);
        }
    }
}
