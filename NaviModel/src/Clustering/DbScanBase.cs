/*
 * Shared base for density clustering over 3D points. It holds the radius, the minimum point count
 * and a distance function, which defaults to Euclidean. It also has helpers that turn vectors or
 * flat float lists into EDbScanPoint items and build a bounding box. Subclasses supply Fit, which
 * builds the clustered graph, and CommitCleaning.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Clustering
{
    public abstract class DbScanBase
    {
        protected double _eps;
        protected uint _minPts;
        protected Func<EDbScanPoint, EDbScanPoint, double> _distFunc;
        protected int _clusterId;
        protected IEnumerable<EDbScanPoint> _clusterPts;
        public int Clusters
        {
            // Returns _clusterId, which this class never assigns, so it stays 0 unless a subclass
            // sets it.
            get { return _clusterId; }
        }
        public int NumCluster;
        protected DbScanBase(double eps, uint minPts, Func<EDbScanPoint, EDbScanPoint, double> distFunc = null)
        {
            _eps = eps;
            _minPts = minPts;
            _distFunc = distFunc ?? EDbScanDistFunctions.Euclidean;
        }
        public EBoundingBox GetBoundingBox(IEnumerable<EVector3D> pts)
        {
            EBoundingBox box = new EBoundingBox();
            box.Add(pts);

            return box;
        }
        public IEnumerable<EDbScanPoint> ToDbScanPoints(IEnumerable<EVector3D> pts)
        {
            List<EDbScanPoint> scanPts = new List<EDbScanPoint>();
            foreach (EVector3D ePt in pts)
            {
                // Each coordinate is multiplied by 0.01, so an input of (250, 100, 30) becomes E
                // 2.5, N 1.0, depth 0.3.
                EDbScanPoint pt = new EDbScanPoint { E_m = ePt.X * 0.01, N_m = ePt.Y * 0.01, Depth_m = ePt.Z * 0.01 };
                scanPts.Add(pt);
            }

            return scanPts;
        }
        public IEnumerable<EDbScanPoint> ToDbScanPoints(List<float> pts)
        {
            List<EDbScanPoint> scanPts = new List<EDbScanPoint>();
            // Reads the list as x, y, z triples with no scaling; the count must be a multiple of
            // three, otherwise pts[i + 1] or pts[i + 2] is out of range.
            for (int i = 0; i < pts.Count; i = i + 3)
            {
                EDbScanPoint pt = new EDbScanPoint { E_m = pts[i], N_m = pts[i + 1], Depth_m = pts[i + 2] };
                scanPts.Add(pt);
            }

            return scanPts;
        }

        public abstract EDbGraph Fit();

        public abstract void CommitCleaning();
    }
}
