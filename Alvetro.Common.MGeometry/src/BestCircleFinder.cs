/*
 * Fits a circle to points in the XY plane, ignoring z and null entries. Points are shifted so that
 * their centroid is the origin, ECircle.GetCircleValuesFromPoints returns three constants, and the
 * centroid is added back to the resulting centre.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    public class BestCircleFinder
    {
        public static Circle bestFitCircleQ(List<EVector3D> v)
        {
            double xx;
            double yy;
            var _2dpoints = get2Dpoints(v, out xx, out yy); 
            List<double> consts = ECircle.GetCircleValuesFromPoints(_2dpoints);
            if (consts == null) return null;
            // The formulas read the constants as D, E, F of x²+y²+2Dx+2Ey+F=0, giving centre (−D,
            // −E) and radius √(D²+E²−F). Abs keeps a slightly negative value from giving NaN.
            return new Circle {x = -consts[0] + xx, y = -consts[1] + yy, r = Math.Sqrt(Math.Abs(consts[0] * consts[0] + consts[1] * consts[1] - consts[2]))};
        }
        private static List<EVector2D> get2Dpoints(List<EVector3D> v, out double xx, out double yy)
        {
            getCenter(v, out xx, out yy);
            return getTranslatedPoints(v, xx, yy);
        }
        private static List<EVector2D> getTranslatedPoints(List<EVector3D> points, double xx, double yy)
        {
            List<EVector2D> _2Dpoints = new List<EVector2D>();
            foreach (EVector3D p in points)
            {
                if (p != null) _2Dpoints.Add(new EVector2D(p.x - xx, p.y - yy));
            }
            return _2Dpoints;
        }
        private static void getCenter(List<EVector3D> m_vPointList_cm, out double xx, out double yy)
        {
            xx = 0;
            yy = 0;
            int q = 0;
            foreach (EVector3D p in m_vPointList_cm)
            {
                if (p != null)
                {
                    xx += p.x;
                    yy += p.y;
                    q++;
                }
            }
            // With an empty or all-null list, q is 0 and both averages become NaN.
            xx = xx / q;
            yy = yy / q;
        }

    }
}
