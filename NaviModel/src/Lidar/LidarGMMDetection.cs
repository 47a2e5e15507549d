/*
 * Picks a cable-like group from a 3D point cloud. It clusters the points with a Gaussian mixture,
 * splits them by label, runs PCA on each group and chooses one cluster. The choice is either a
 * caller-named cluster id or the cluster whose first two eigenvalues differ most in relative
 * terms. The detector is created once with a fixed cluster count and refitted on every call.
 */
using System.Collections.Generic;
using NaviModel.Clustering;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.Lidar
{
    public class LidarGMMDetection
    {
        public int NClusters;
        GaussianMixtureModel _detector;

        public LidarGMMDetection(int nClusters)
        {
            NClusters = nClusters;
            this._detector = new GaussianMixtureModel(NClusters);
        }

        /// <summary>
        /// Returns null if the model gives no labels or no cluster qualifies. Pass a non-negative
        /// followThisCluster to take that id if present, or −1 to pick the most elongated cluster.
        /// </summary>
        public CableDetectionDto DetectCable(List<EVector3D> pts, int followThisCluster)
        {
            EMatrix X = new EMatrix(pts.Count, 3);
            for (int i = 0; i < pts.Count; i++)
            {
                X[i, 0] = pts[i].x;
                X[i, 1] = pts[i].y;
                X[i, 2] = pts[i].z;
            }
            _detector.Fit(X);
            // Labels are read by position, so labels[i] must belong to pts[i].
            var labels = _detector.Predict().Select(d => (int)d).ToList();

            if (labels.Count < 1)
            {
                return null;
            }

            var clustersPCA = DetectCableClusters(pts, labels);

            var maxDifferenceRatio = 0.0;
            EVector3D centroid = null;
            EVector3D dir = null;
            EVector3D e1 = null;
            EVector3D e2 = null;
            EVector3D e3 = null;
            EVector3D bestCableStart = null;
            EVector3D bestCableEnd = null;
            var ev1 = 0.0;
            var ev2 = 0.0;
            var ev3 = 0.0;
            var bestCluster = -1;

            foreach (var cluster in clustersPCA)
            {
                var clusterEv1 = cluster.Item2[0];
                var clusterEv2 = cluster.Item2[1];
                var clusterEv3 = cluster.Item2[2];
                // Relative gap between the first two eigenvalues: 4, 1 and 0.5 give (4 − 1) / 4 =
                // 0.75.
                var differenceRatio = (clusterEv1 - clusterEv2) / clusterEv1;

                // In follow mode the ratio is ignored. If the id is absent, bestCluster stays −1
                // and null is returned.
                if (followThisCluster > -1)
                {
                    var clusterId = cluster.clusterId;
                    if (clusterId == followThisCluster)
                    {
                        centroid = cluster.Item3;
                        dir = cluster.Item1[0];
                        e1 = cluster.Item1[0];
                        e2 = cluster.Item1[1];
                        e3 = cluster.Item1[2];
                        ev1 = clusterEv1;
                        ev2 = clusterEv2;
                        ev3 = clusterEv3;
                        bestCluster = clusterId;
                        (bestCableStart, bestCableEnd) = GetCableStartEnd(cluster.clusterPoints);
                    }
                    continue;
                }

                // Starting from zero, a cluster must have a strictly positive ratio to be chosen,
                // and ties keep the earlier one.
                if (differenceRatio > maxDifferenceRatio)
                {
                    maxDifferenceRatio = differenceRatio;
                    centroid = cluster.Item3;
                    dir = cluster.Item1[0];
                    e1 = cluster.Item1[0];
                    e2 = cluster.Item1[1];
                    e3 = cluster.Item1[2];
                    ev1 = clusterEv1;
                    ev2 = clusterEv2;
                    ev3 = clusterEv3;
                    bestCluster = cluster.clusterId;
                    (bestCableStart, bestCableEnd) = GetCableStartEnd(cluster.clusterPoints);
                }
            }

            if (bestCluster == -1)
            {
                return null;
            }

            return new CableDetectionDto
            {
                CableCentroid = centroid,
                CableCluster = bestCluster,
                CableDirection = dir,
                Labels = labels,
                EigenVector1 = e1,
                EigenVector2 = e2,
                EigenVector3 = e3,
                EigenValue1 = ev1,
                EigenValue2 = ev2,
                EigenValue3 = ev3,
                CableStart = bestCableStart,
                CableEnd = bestCableEnd
            };
        }

        /// <summary>
        /// Start and end are the opposite corners of the axis-aligned bounding box, which need not
        /// be cloud points.
        /// </summary>
        private (EVector3D maxVector, EVector3D minVector) GetCableStartEnd(List<EVector3D> pts)
        {
            var bb = new EBoundingBox();
            bb.Add(pts);

            return (bb.MaxVector, bb.MinVector);
        }

        /// <summary>
        /// Groups points by label and returns, per cluster, the PCA vectors, values and third PCA
        /// result (used as the centroid), the label and the member points.
        /// </summary>
        public List<(List<EVector3D>, List<double>, EVector3D, int clusterId, List<EVector3D> clusterPoints)> DetectCableClusters(List<EVector3D> points, List<int> labels)
        {
            var tempDict = new Dictionary<int, List<EVector3D>>();
            for (int i = 0; i < labels.Count; i++)
            {
                var l = labels[i];
                // Negative labels are skipped and never form a cluster.
                if (l < 0)
                {
                    continue;
                }

                if (!tempDict.ContainsKey(l))
                {
                    tempDict.Add(l, new List<EVector3D> { points[i] });
                    continue;
                }
                tempDict[l].Add(points[i]);
            }
            var results = new List<(List<EVector3D>, List<double>, EVector3D, int clusterId, List<EVector3D> clusterPoints)>();
            foreach(var tempDict_i in tempDict)
            {
                var pcaC = Geometry.PCA(tempDict_i.Value);
                results.Add((pcaC.Item1, pcaC.Item2, pcaC.Item3, tempDict_i.Key,tempDict_i.Value));
            }
            return results;
        }
    }
}
