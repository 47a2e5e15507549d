using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// A polyline used as a curved coordinate axis: a point is given as s (station along the axis,
    /// from the given kp values or else the length from the first point), t (horizontal offset
    /// across the axis, positive to the right) and z (height above the axis).
    /// </summary>
    public class CurvedAxis
    {
        readonly List<EVector3D> m_vAxis;
        readonly List<double> m_vStation;

        /// <summary>
        /// The nearest place on the axis: its station, the point, and the horizontal axis
        /// direction there (the normal of the cross-section plane).
        /// </summary>
        public class AlongPoint
        {
            public double s;
            public EVector3D alongPoint;
            public EVector3D planeNormal;
        }

        public CurvedAxis(List<EVector3D> axis, List<double> kp = null)
        {
            m_vAxis = axis;
            m_vStation = kp;
            if (m_vStation == null)
            {
                m_vStation = new List<double>(axis.Count);
                double s = 0;
                for (int i = 0; i < axis.Count; i++)
                {
                    if (i > 0)
                        s += axis[i].horizontalDistance(axis[i - 1]);
                    m_vStation.Add(s);
                }
            }
        }

        /// <summary>
        /// Finds the segment whose nearest point is closest to p (only x and y counted when
        /// horizontal); null for an axis of fewer than two points.
        /// </summary>
        public AlongPoint findNearestAlong(EVector3D p, bool horizontal = false)
        {
            if (m_vAxis.Count < 2)
                return null;
            double best = double.MaxValue;
            AlongPoint res = null;
            for (int i = 0; i + 1 < m_vAxis.Count; i++)
            {
                EVector3D a = m_vAxis[i];
                EVector3D d = m_vAxis[i + 1] - a;
                EVector3D dh = new EVector3D(d.x, d.y, 0);
                if (dh.isZero())
                    continue;
                EVector3D q = p - a;
                double f = horizontal ? dh.project(new EVector3D(q.x, q.y, 0)) : d.project(q);
                f = Math.Max(0.0, Math.Min(1.0, f));
                EVector3D foot = a + d * f;
                double dist = horizontal ? foot.squaredHorizontalDistance(p) : foot.SquaredDistance(p);
                if (dist < best)
                {
                    best = dist;
                    res = new AlongPoint
                    {
                        s = m_vStation[i] + (m_vStation[i + 1] - m_vStation[i]) * f,
                        alongPoint = foot,
                        planeNormal = dh.normalize(),
                    };
                }
            }
            return res;
        }

        public void xyz2stz(EVector3D p, out double s, out double t, out double z)
        {
            AlongPoint ap = findNearestAlong(p, true);
            s = ap.s;
            EVector3D q = p - ap.alongPoint;
            t = q.dot(ap.planeNormal.hatcw());
            z = q.z;
        }

        public EVector3D xyz2stz(EVector3D p)
        {
            double s, t, z;
            xyz2stz(p, out s, out t, out z);
            return new EVector3D(s, t, z);
        }
    }
}
