/*
 * Holds one scan profile's points, grouped into sub-lists of record/raw-data/point-info tuples,
 * with the scan plane and centre position, and serves them back in different orders.
 * GetFullProfilePoints streams records as stored. The coordinate getters rebuild each accepted
 * record as an E/N/depth vector in centimetres, measure its straight-line distance from the
 * plane's point and sort by that distance. The whole-profile getter splits points by the side of
 * the plane they lie on, while the port and starboard getters read only the first or last
 * sub-list.
 */
using NaviModel.CrossProfileAnalyzers;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;

namespace NaviModel.Profiles
{
    public class ScanProfileCacheResult : Profile
    {
        /// <summary>
        /// Outer order matters: GetPortPoints_cm reads only the first sub-list and
        /// GetstarboardPoints_cm only the last, so with a single sub-list both read the same
        /// points.
        /// </summary>
        public List<List<Tuple<DatabaseRecord, RawPointEater.fullData, Alvetro.Common.DTM.Points.Helpers.rawPointInfo>>> m_vScanList = new List<List<Tuple<DatabaseRecord, RawPointEater.fullData, Alvetro.Common.DTM.Points.Helpers.rawPointInfo>>>();
        public List<int> m_vScanCacheIndexList = new List<int>();
        public List<bool> m_vScanCacheDoFlipList = new List<bool>();
        public int m_iScanNumber = -1;
        public DateTime m_ScanTime = DateTime.MinValue;
        public EVector3D m_ScanProfileCenterPosition = new EVector3D();
        public EPlane m_ScanPlane = new EPlane();

        public int iFileBlockId = -1;

        // Never reports two keys as equal, so a SortedList built with it keeps points at equal distance.
        private static readonly Comparer<double> s_EqualDistanceComparer = Comparer<double>.Create((a, b) => a < b ? -1 : 1);

        /// <summary>
        /// When the flag is true every record is yielded, rejected ones included; when false (the
        /// default) only records whose IsRejected is false come out. Records are produced lazily in
        /// stored order, one sub-list after another.
        /// </summary>
        public IEnumerable<DatabaseRecord> GetFullProfilePoints(bool bIgnoreRejectedDeletedAndFiltered = false)
        {
            foreach (var subList in m_vScanList)
            {
                foreach (var item in subList)
                {
                    if (bIgnoreRejectedDeletedAndFiltered || !item.Item1.IsRejected)
                        yield return item.Item1;
                }
            }
        }

        public IEnumerable<EVector3D> GetSimpleProfilePoints_cm()
        {
            EVector3D scanCenterPoint = new EVector3D(m_ScanPlane.m_P);
            EVector3D scanSurfaceNormal = new EVector3D(m_ScanPlane.m_N).hat();

            SortedList<double, EVector3D> portSortedList = new SortedList<double, EVector3D>(s_EqualDistanceComparer);
            SortedList<double, EVector3D> starboardSortedList = new SortedList<double, EVector3D>(s_EqualDistanceComparer);

            foreach (var subList in m_vScanList)
            {
                foreach (var item in subList)
                {
                    if (item.Item1.IsRejected == false)
                    {
                        EVector3D xyzRaw = new EVector3D(item.Item1.E_cm, item.Item1.N_cm, item.Item1.depth_cm);
                        // The sort key is the Euclidean distance from the plane's point, not the
                        // distance to the plane, so points are ordered by how far they lie from
                        // the scan centre.
                        double dotNorm = (double)scanCenterPoint.Distance(xyzRaw);
                        var scanRay = new EVector3D(xyzRaw);
                        scanRay.Sub(scanCenterPoint);
                        // The sign of the normal's dot product with the ray picks the side, and a
                        // point lying exactly on the plane (d == 0) goes to the port list.
                        double d = scanSurfaceNormal.dot(scanRay);
                        if (d >= 0)
                        {
                            // The comparer never reports equal keys, so two accepted points at the
                            // same distance on one side are both kept.
                            portSortedList.Add(dotNorm, xyzRaw);
                        }
                        else
                        {
                            starboardSortedList.Add(dotNorm, xyzRaw);
                        }
                    }
                }
            }

            // Port points come out far to near and starboard points near to far, giving one sweep
            // across the profile: port distances 5 and 2 with starboard distances 1 and 4 yield 5,
            // 2, 1, 4.
            foreach (var item in portSortedList.Reverse())
                yield return item.Value;
            foreach (var item in starboardSortedList)
                yield return item.Value;
        }

        public IEnumerable<EVector3D> GetPortPoints_cm()
        {
            EVector3D scanCenterPoint = new EVector3D(m_ScanPlane.m_P);
            EVector3D scanSurfaceNormal = new EVector3D(m_ScanPlane.m_N).hat();

            SortedList<double, EVector3D> portSortedList = new SortedList<double, EVector3D>(s_EqualDistanceComparer);

            // Requires at least one sub-list. No side test is made here, so every accepted point
            // of the first sub-list counts as port.
            foreach (var item in m_vScanList.FirstOrDefault())
            {
                if (item.Item1.IsRejected == false)
                {
                    EVector3D xyzRaw = new EVector3D(item.Item1.E_cm, item.Item1.N_cm, item.Item1.depth_cm);
                    double dotNorm = (double)scanCenterPoint.Distance(xyzRaw);
                    var scanRay = new EVector3D(xyzRaw);
                    scanRay.Sub(scanCenterPoint);
                    portSortedList.Add(dotNorm, xyzRaw);
                }
            }

            // Descending distance puts the farthest port point first, matching the port half of
            // GetSimpleProfilePoints_cm.
            foreach (var item in portSortedList.Reverse())
                yield return item.Value;
        }

        public IEnumerable<EVector3D> GetstarboardPoints_cm()
        {
            EVector3D scanCenterPoint = new EVector3D(m_ScanPlane.m_P);
            EVector3D scanSurfaceNormal = new EVector3D(m_ScanPlane.m_N).hat();

            SortedList<double, EVector3D> starboardSortedList = new SortedList<double, EVector3D>(s_EqualDistanceComparer);

            // Mirrors GetPortPoints_cm on the last sub-list, and its results are yielded in
            // ascending distance so the nearest point comes first.
            foreach (var item in m_vScanList.LastOrDefault())
            {
                if (item.Item1.IsRejected == false)
                {
                    EVector3D xyzRaw = new EVector3D(item.Item1.E_cm, item.Item1.N_cm, item.Item1.depth_cm);
                    double dotNorm = (double)scanCenterPoint.Distance(xyzRaw);
                    var scanRay = new EVector3D(xyzRaw);
                    scanRay.Sub(scanCenterPoint);
                    starboardSortedList.Add(dotNorm, xyzRaw);
                }
            }

            foreach (var item in starboardSortedList)
                yield return item.Value;
        }

        public EVector3D GetProfileCenterPoint_cm()
        {
            // Hands out a new vector built from the stored centre rather than the field itself.
            return new EVector3D(m_ScanProfileCenterPosition);
        }

        public EPlane GetProfileCenterPlane_cm()
        {
            return new EPlane(m_ScanPlane.m_P, m_ScanPlane.m_N);
        }
    }
}
