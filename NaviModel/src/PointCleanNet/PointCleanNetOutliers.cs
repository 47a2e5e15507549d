/*
 * Splits a point cloud into outliers and kept points using per-point confidences from the cleaning
 * model. The two lists are paired by index, so both must hold the points in the same order. Only
 * as many entries as the shorter list holds are used.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;

namespace NaviModel.PointCleanNet
{
    public class PointCleanNetOutliers
    {
        private readonly List<PointCloudData> _cloud;
        private readonly List<PointCleanNetData> _cleanNet;

        public PointCleanNetOutliers(List<PointCloudData> cloud, List<PointCleanNetData> cleanNet)
        {
            _cloud = cloud;
            _cleanNet = cleanNet;
        }

        /// <summary>
        /// A point is an outlier when its confidence is at or above threshold. With 0.5, a
        /// confidence of 0.5 counts as an outlier and 0.49 does not. Only the coordinates are
        /// copied; colour and intensity are not set.
        /// </summary>
        public eList<rgbiPoint> GetOutliersPointCloud(float threshold = 0.5f)
        {
            eList<rgbiPoint> returnList = new eList<rgbiPoint>();
            for (int i = 0; i < GetSmallestCount(); i++)
            {
                var startCon = _cleanNet[i].OutlierConfidence;
                var endCon = threshold;
                if (startCon >= endCon)

                {
                    rgbiPoint point = new rgbiPoint
                    {
                        x = _cloud[i].X,
                        y = _cloud[i].Y,
                        z = _cloud[i].Z
                    };
                    returnList.Add(point);
                }
                
            }

            return returnList;
        }
        
        /// <summary>
        /// Uses the exact opposite test to GetOutliersPointCloud, so for the same threshold each
        /// paired point lands in exactly one of the two results.
        /// </summary>
        public eList<rgbiPoint> GetCleanedPointCloud(float threshold = 0.5f)
        {
            eList<rgbiPoint> returnList = new eList<rgbiPoint>();
            for (int i = 0; i < GetSmallestCount(); i++)
            {
                var startCon = _cleanNet[i].OutlierConfidence;
                var endCon = threshold;
                if (startCon < endCon)

                {
                    rgbiPoint point = new rgbiPoint
                    {
                        x = _cloud[i].X,
                        y = _cloud[i].Y,
                        z = _cloud[i].Z
                    };
                    returnList.Add(point);
                }
                
            }

            return returnList;
        }

        private int GetSmallestCount()
        {
            return _cloud.Count <= _cleanNet.Count ? _cloud.Count : _cleanNet.Count;
        }
    }
}
