/*
 * Runs density clustering of a point cloud on the GPU and prepares the result for display. Fit
 * picks a device and builds the neighbour graph in two steps through EDbScanOpenCLEngine. It lets
 * the engine's search assign cluster ids, turns clusters smaller than minPts into noise and
 * renumbers the rest from 0. It then tallies points per id and fills one RGBA colour per vertex.
 * Points arrive as flat x, y, z floats, which Fit also uses to rewrite node coordinates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using EOpenCL.OpenCL;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.CodeGraveyard;
using NaviModel.EC3D;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.Clustering
{
    public class EDbScanParallel : DbScanBase
    {
        private EDbScanOpenCLEngine _clEngine;
        private int[] _inputNodeInformation;
        private float[] _inputPts;
        private float[] _inputPtsGlobal;
        private int _nodeLength;
        private int _destinationIndex;
        private int _nodeInformationCount;

        public EDbScanParallel(int[] inputNodeInformation, float[] inputPts, float[] inputPtsGlobal, int nodeLength, int destinationIndex, int nodeInformationCount, double eps, uint minPts, Func<EDbScanPoint, EDbScanPoint, double> distFunc = null)
            : base(eps, minPts, distFunc)
        {
            _clEngine = new EDbScanOpenCLEngine();

            _eps = eps;
            _inputNodeInformation = inputNodeInformation;
            _inputPts = inputPts;
            _inputPtsGlobal = inputPtsGlobal;
            _nodeLength = nodeLength;
            _destinationIndex = destinationIndex;
            _nodeInformationCount = nodeInformationCount;
        }

        /// <summary>
        /// Returns null when no device is available or when graph building fails at either step.
        /// </summary>
        public override EDbGraph Fit()
        {
            if (_clEngine == null)
                return null;
            int activeDeviceNumber;
            if (_clEngine.SetupOpenClPlatform(out activeDeviceNumber))
                return null;
            (int[] Va1, int[] Va2) = _clEngine.MakeGraphStep1(_inputNodeInformation, _inputPts, _nodeLength, _destinationIndex, _nodeInformationCount, _eps, _minPts, activeDeviceNumber);
            // The first tuple element holds the neighbour counts and the second the offsets, which
            // is the parameter order MakeGraphStep2 takes.
            EDbGraph result = _clEngine.MakeGraphStep2(_inputNodeInformation, _inputPts, _nodeLength, _nodeInformationCount,  _eps, _minPts, Va1, Va2, activeDeviceNumber);
            if (result == null)
                return null;

            _clEngine.BreadthFirstSearch(ref result, activeDeviceNumber);

            if (result.Nodes != null)
            {
                // Takes ids from the search as running from 0 upward, so the highest id plus one
                // is the number of slots to count.
                int numClusters = result.Nodes.Max(x => x.Cluster) + 1;

                //count the points of each cluster
                List<int> numNeighbours_per_clusterId = new List<int>();
                for (int i = 0; i < numClusters; i++)
                {
                    // Each id costs a full pass over the nodes.
                    int numNeighbours = result.Nodes.Count(x => x.Cluster == i);
                    numNeighbours_per_clusterId.Add(numNeighbours);
                }

                //Modify cluster id: clusters with fewer points than minPts get cluster id -1, the others are numbered consecutively
                int realClusterId = 0;
                // Ids with fewer than minPts points map to -1, and the others get consecutive new
                // ids: with minPts 3 and sizes [5, 2, 4], the map is [0, -1, 1].
                List<int> cluster_id_ordering = new List<int>();
                foreach (int num_neighbours in numNeighbours_per_clusterId)
                {
                    if (num_neighbours < (int)_minPts)
                        cluster_id_ordering.Add(-1);
                    else
                        cluster_id_ordering.Add(realClusterId++);
                }

                //Mark points of too small clusters as noise.
                for (int i = 0; i < result.NumVertices; i++)
                {
                    // Looked up with the id from the search before it is replaced, so the sizes
                    // and the map stay aligned.
                    int numNeighbours = numNeighbours_per_clusterId[result.Nodes[i].Cluster];
                    if (numNeighbours < (int)_minPts)
                        result.Nodes[i].Cluster = -1;
                    else
                        result.Nodes[i].Cluster = cluster_id_ordering[result.Nodes[i].Cluster];

                    // NumNeighbors receives the size of the point's cluster from the search, not
                    // the point's own neighbour count.
                    result.Nodes[i].NumNeighbors = numNeighbours;

                    result.Nodes[i].E_m = _inputPts[i * 3];
                    result.Nodes[i].N_m = _inputPts[i * 3 + 1];
                    result.Nodes[i].Depth_m = _inputPts[i * 3 + 2];

                    int clusterId = result.Nodes[i].Cluster;
                    // Keyed by the final id, so noise points are tallied under -1.
                    if (result.ClusterCount.TryGetValue(clusterId, out int pointsOnSameCluster))
                        result.ClusterCount[clusterId] = pointsOnSameCluster + 1; // update the count
                    else
                        result.ClusterCount.Add(clusterId, 1); // add the initial count			
                }
            }

            PreparePointsForGl(result);

            return result;
        }
        private void PreparePointsForGl(EDbGraph graph)
        {
            var rand = new Random();
            // One random colour per ClusterCount entry, each channel from 50 to 254 with full
            // alpha. The list is indexed by cluster id, not by dictionary key.
            List<Color> clusterCountRandomList = graph.ClusterCount.Select(_ => Color.FromArgb(255, rand.Next(50, 255), rand.Next(50, 255), rand.Next(50, 255))).ToList();

            Color colorForNoiseData = Color.DarkRed;

            var nodeInEdgeArrangedOriginalList = graph.Nodes.ToList();

            int numGraphVertices = nodeInEdgeArrangedOriginalList.Count;

            // Four bytes per vertex in R, G, B, A order, following the order of graph.Nodes.
            graph.GlColorBytes = new byte[numGraphVertices * 4];

            for (int i = 0; i < numGraphVertices; i++)
            {
                int clusterId = nodeInEdgeArrangedOriginalList[i].Cluster;

                if (clusterId == -1) //noise data
                {
                    graph.GlColorBytes[4 * i] = colorForNoiseData.R;
                    graph.GlColorBytes[4 * i + 1] = colorForNoiseData.G;
                    graph.GlColorBytes[4 * i + 2] = colorForNoiseData.B;
                    graph.GlColorBytes[4 * i + 3] = colorForNoiseData.A;
                }
                else
                {
                    try
                    {
                        int clusterIdUsed = clusterId;
                        // An id beyond the colour list reuses the colour at index 1.
                        if (clusterIdUsed > clusterCountRandomList.Count - 1)
                            clusterIdUsed = 1;

                        graph.GlColorBytes[4 * i] = clusterCountRandomList[clusterIdUsed].R;
                        graph.GlColorBytes[4 * i + 1] = clusterCountRandomList[clusterIdUsed].G;
                        graph.GlColorBytes[4 * i + 2] = clusterCountRandomList[clusterIdUsed].B;
                        graph.GlColorBytes[4 * i + 3] = clusterCountRandomList[clusterIdUsed].A;
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception);
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Truncates every coordinate to an integer, fills one histogram per axis and combines each
        /// histogram's getMedian(0.5) into the returned vector.
        /// </summary>
        private static EVector3D FindProperDrawCenter(List<EVector3D> result)
        {
            var hX = new Histogram();
            var hY = new Histogram();
            var hZ = new Histogram();
            foreach (EVector3D eVector3D in result)
            {
                hX.add((int)eVector3D.x);
                hY.add((int)eVector3D.y);
                hZ.add((int)eVector3D.z);
            }
            int xMedianVal = hX.getMedian(0.5);
            int yMedianVal = hY.getMedian(0.5);
            int zMedianVal = hZ.getMedian(0.5);
            return new EVector3D(xMedianVal, yMedianVal, zMedianVal);
        }

        /// <summary>
        /// Empty: this subclass has no cleaning step of its own.
        /// </summary>
        public override void CommitCleaning()
        {
        }
    }
}
