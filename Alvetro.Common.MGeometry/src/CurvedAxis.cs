using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// A polyline used as a curved coordinate axis: a point is given as s (station along the axis,
    /// from the given kp values or else the horizontal length from the first point), t (horizontal
    /// offset across the axis, positive to the right) and z (height above the axis).
    /// </summary>
    public class CurvedAxis
    {
        readonly List<EVector3D> m_vAxis;
        readonly List<double> m_vStation;

        /// <summary>
        /// A place on the axis: its station, the segment index i, the horizontal axis direction there (the
        /// normal of the cross-section plane) and the fraction along its segment, below 0 or above
        /// 1 when the place lies before the first or past the last point.
        /// </summary>
        public class AlongPoint
        {
            public double s;
            public int i;
            public double frac;
            public EVector3D alongPoint;
            public EVector3D planeNormal;
        }

        public CurvedAxis(List<EVector3D> axis, List<double> kp = null)
        {
            m_vAxis = axis;
            m_vStation = kp == null ? null : new List<double>(kp);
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

        public int Count { get { return m_vAxis.Count; } }

        public double getsEnd()
        {
            return m_vStation[m_vStation.Count - 1];
        }

        /// <summary>
        /// Rescales the stations to run from 0 at the first point to 1 at the last.
        /// </summary>
        public void normalizeAxis()
        {
            double s0 = m_vStation[0];
            double len = getsEnd() - s0;
            for (int i = 0; i < m_vStation.Count; i++)
                m_vStation[i] = (m_vStation[i] - s0) / len;
        }

        EVector3D segmentNormal(int i)
        {
            EVector3D d = m_vAxis[i + 1] - m_vAxis[i];
            return new EVector3D(d.x, d.y, 0).normalize();
        }

        AlongPoint alongSegment(int i, double f)
        {
            EVector3D a = m_vAxis[i];
            return new AlongPoint
            {
                s = m_vStation[i] + (m_vStation[i + 1] - m_vStation[i]) * f,
                i = i,
                frac = f,
                alongPoint = a + (m_vAxis[i + 1] - a) * f,
                planeNormal = segmentNormal(i),
            };
        }

        /// <summary>
        /// The axis at point i, its normal the mean of the directions of the segments meeting there.
        /// </summary>
        public AlongPoint getAt(int i)
        {
            EVector3D n = new EVector3D();
            if (i > 0)
                n.Add(segmentNormal(i - 1));
            if (i + 1 < m_vAxis.Count)
                n.Add(segmentNormal(i));
            return new AlongPoint { s = m_vStation[i], i = i, frac = 0, alongPoint = new EVector3D(m_vAxis[i]), planeNormal = n.normalize() };
        }

        /// <summary>
        /// The place nearest p (only x and y counted when horizontal); null for an axis of fewer
        /// than two points.
        /// </summary>
        public AlongPoint findNearestAlong(EVector3D p, bool horizontal = false)
        {
            if (m_vAxis.Count < 2)
                return null;
            double best = double.MaxValue;
            int bestI = -1;
            double bestF = 0;
            for (int i = 0; i + 1 < m_vAxis.Count; i++)
            {
                EVector3D a = m_vAxis[i];
                EVector3D d = m_vAxis[i + 1] - a;
                if (d.x == 0 && d.y == 0)
                    continue;
                EVector3D q = p - a;
                double f = horizontal ? new EVector3D(d.x, d.y, 0).project(new EVector3D(q.x, q.y, 0)) : d.project(q);
                // Only the first and last segments reach beyond their ends.
                double fc = f;
                if (fc < 0 && i > 0) fc = 0;
                if (fc > 1 && i + 2 < m_vAxis.Count) fc = 1;
                EVector3D foot = a + d * fc;
                double dist = horizontal ? foot.squaredHorizontalDistance(p) : foot.SquaredDistance(p);
                if (dist < best)
                {
                    best = dist;
                    bestI = i;
                    bestF = fc;
                }
            }
            return bestI < 0 ? null : alongSegment(bestI, bestF);
        }

        /// <summary>
        /// The place at station s, extrapolated along the end segments beyond the axis.
        /// </summary>
        AlongPoint atStation(double s)
        {
            int i = 0;
            while (i + 2 < m_vAxis.Count && s > m_vStation[i + 1])
                i++;
            double ds = m_vStation[i + 1] - m_vStation[i];
            return alongSegment(i, ds == 0 ? 0 : (s - m_vStation[i]) / ds);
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

        public EVector3D stz2xyz(double s, double t, double z)
        {
            AlongPoint ap = atStation(s);
            return ap.alongPoint + ap.planeNormal.hatcw() * t + new EVector3D(0, 0, z);
        }

        public EVector3D stz2xyz(EVector3D stz)
        {
            return stz2xyz(stz.x, stz.y, stz.z);
        }

        /// <summary>
        /// The vertical cross-section plane at station s.
        /// </summary>
        public EPlane getPlane(double s)
        {
            AlongPoint ap = atStation(s);
            return new EPlane(ap.alongPoint, ap.planeNormal);
        }

        /// <summary>
        /// True when p lies beside the axis (not before its start or past its end) and at most half
        /// the width from it horizontally.
        /// </summary>
        public bool PointInsideXYCorridor(EVector3D p, double width)
        {
            AlongPoint ap = findNearestAlong(p, true);
            if (ap == null || ap.frac < 0 || ap.frac > 1)
                return false;
            return ap.alongPoint.horizontalDistance(p) <= width * 0.5;
        }
    }
}
