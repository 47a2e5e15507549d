using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Node of an ETouchTree: holds the points m_nBeg .. m_nBeg+m_nNum-1 of the tree's list and
    /// their box in cm (locations times resolution*100). A node with more than LeafSize points is
    /// split into two halves that share their middle point, so every segment i..i+1 lies whole in
    /// some leaf.
    /// </summary>
    public class ETouchNode<T> where T : iLocation
    {
        const int LeafSize = 16;

        List<T> m_vPoints;
        double m_dScale;

        public int m_nBeg;
        public int m_nNum;
        public ETouchNode<T>[] m_aChildren;
        public EBoundingBox bb_cm = new EBoundingBox();

        public ETouchNode(List<T> points, double dResolution_m, int nBeg, int nNum)
        {
            m_vPoints = points;
            m_dScale = dResolution_m * 100.0;
            m_nBeg = nBeg;
            m_nNum = nNum;
            if (nNum > LeafSize)
            {
                int half = nNum / 2;
                m_aChildren = new ETouchNode<T>[]
                {
                    new ETouchNode<T>(points, dResolution_m, nBeg, half + 1),
                    new ETouchNode<T>(points, dResolution_m, nBeg + half, nNum - half),
                };
            }
        }

        EVector3D location_cm(int i)
        {
            return m_vPoints[i].GetLocation() * m_dScale;
        }

        /// <summary>
        /// Recomputes the boxes from the points, children first.
        /// </summary>
        public void UpdateBounds()
        {
            bb_cm.Reset();
            if (m_aChildren != null)
            {
                foreach (ETouchNode<T> c in m_aChildren)
                {
                    c.UpdateBounds();
                    bb_cm.Add(c.bb_cm);
                }
                return;
            }
            for (int i = m_nBeg; i < m_nBeg + m_nNum; i++)
                bb_cm.Add(location_cm(i));
        }

        /// <summary>
        /// Adds the indices of the points within dRadius (cm) of the line through pos along ray;
        /// without a ray, of the points within dRadius of pos.
        /// </summary>
        public void Touch(EVector3D pos, EVector3D ray, double dRadius, List<int> candidates)
        {
            if (!bb_cm.IsValid)
                return;
            double reach = bb_cm.Diagonal() * 0.5 + dRadius;
            double d = ray == null ? bb_cm.Center.Distance(pos) : bb_cm.Center.DistanceToLine(pos, ray);
            if (d > reach)
                return;
            if (m_aChildren != null)
            {
                foreach (ETouchNode<T> c in m_aChildren)
                    c.Touch(pos, ray, dRadius, candidates);
                return;
            }
            double r2 = dRadius * dRadius;
            for (int i = m_nBeg; i < m_nBeg + m_nNum; i++)
            {
                EVector3D p = location_cm(i);
                double sd = ray == null ? p.SquaredDistance(pos) : p.SquaredDistanceToLine(pos, ray);
                if (sd <= r2 && !candidates.Contains(i))
                    candidates.Add(i);
            }
        }

        /// <summary>
        /// Sorts the nodes against the volume: wholly inside goes to intersecting, partly inside
        /// (at a leaf) to potential, outside is dropped. Boxes are widened by the point radius.
        /// </summary>
        public void TouchVolume(double point_radius_cm, ITouchVolume volume, List<IndexRange> intersecting, List<IndexRange> potential)
        {
            if (!bb_cm.IsValid)
                return;
            EBoundingBox bb = new EBoundingBox(bb_cm);
            bb.Inflate(point_radius_cm);
            int code = volume.calculateClipCodeToBox(bb);
            if (code == 2)
                return;
            if (code == 1)
            {
                intersecting.Add(new IndexRange(m_nBeg, m_nNum));
                return;
            }
            if (m_aChildren == null)
            {
                potential.Add(new IndexRange(m_nBeg, m_nNum));
                return;
            }
            foreach (ETouchNode<T> c in m_aChildren)
                c.TouchVolume(point_radius_cm, volume, intersecting, potential);
        }

        /// <summary>
        /// Widens [nRangeBeg, nRangeEnd] (inclusive indices) over the leaves whose box touches bb
        /// in XY; false when none does.
        /// </summary>
        public bool ExpandRange2D(EBoundingBox bb, ref int nRangeBeg, ref int nRangeEnd)
        {
            if (!bb_cm.IsValidXY || !bb_cm.Touch2D(bb))
                return false;
            if (m_aChildren == null)
            {
                if (m_nBeg < nRangeBeg)
                    nRangeBeg = m_nBeg;
                if (m_nBeg + m_nNum - 1 > nRangeEnd)
                    nRangeEnd = m_nBeg + m_nNum - 1;
                return true;
            }
            bool found = false;
            foreach (ETouchNode<T> c in m_aChildren)
                found |= c.ExpandRange2D(bb, ref nRangeBeg, ref nRangeEnd);
            return found;
        }
    }
}
