/*
 * Runs the GPU side of density clustering through an OpenCL engine wrapper. SetupOpenClPlatform
 * picks a device index. MakeGraphStep1 counts each point's neighbours within eps and prefix-sums
 * those counts with BlellochScan into edge offsets. MakeGraphStep2 fills the edge array and builds
 * an EDbGraph, and the BreadthFirstSearch overloads then work on that graph. Each kernel call is
 * preceded by SetupCalculation with that kernel's name, and each step consumes the arrays of the
 * one before.
 */
using System.Linq;
using System.Collections.Generic;
using EOpenCL.OpenCL;
using Alvetro.Utils;

namespace NaviModel.Clustering
{
    public class EDbScanOpenCLEngine
    {
        private EOpenCLEC3DEngine _clEngine;
        public EDbScanOpenCLEngine()
        {
            _clEngine = new EOpenCLEC3DEngine();
        }

        public bool SetupCalculation(int activeDevice, string funcName)
        {
            return _clEngine.SetupCalculation(activeDevice, funcName);
        }
        public void Release()
        {
            _clEngine.Release();
        }
        /// <summary>
        /// Prefix sum of inputArray on the device. A first pass scans blocks and also returns the
        /// per-block totals; when there are two or more totals, they are scanned too and added back
        /// onto the blocks.
        /// </summary>
        public int[] BlellochScan(int[] inputArray, bool inclusiveScan = true)
        {
            int wgSize = 128;
            int[] outputResultArray = null;
            int[] listIncludingOffsetList = null;
            int[] outputOffsetList = null;
            if (_clEngine == null)
                return null;
            // SetupOpenClPlatform returns true when no device can be chosen, and that case yields
            // null.
            if (SetupOpenClPlatform(out int activeDeviceNumber))
                return null;
            if (_clEngine.SetupCalculation(activeDeviceNumber, "BlellochScan"))
            {
                (listIncludingOffsetList, outputOffsetList) = _clEngine.BlellochScan(inputArray, wgSize);
            }
            // we still need to scan the partialsums
            // if there were more than 1 WG
            int[] outputScan2 = null;
            bool needsScan = true;

            //launch another kernel to scan the partial sums

            if (outputOffsetList != null && outputOffsetList.Length < 2)
                outputResultArray = listIncludingOffsetList;
            else if (outputOffsetList != null && needsScan)
            {
                int[] originalArray = new int[outputOffsetList.Length];
                int[] originalOffsetList = null;
                System.Array.Copy(outputOffsetList, originalArray, outputOffsetList.Length);

                bool loop = true;
                while (loop)
                {
                    if (_clEngine.SetupCalculation(activeDeviceNumber, "BlellochScan"))
                        (outputScan2, originalOffsetList) = _clEngine.BlellochScan(outputOffsetList, wgSize);

                    // Leaves the loop without the extra add when every entry after the first is at
                    // least 1; otherwise the totals of that second scan are scanned and added on
                    // once.
                    if (outputScan2 != null)
                    {
                        if (outputScan2.Skip(1).Count(x => x < 1) == 0)
                        {
                            loop = false;
                            continue;
                        }
                    }

                    if (_clEngine.SetupCalculation(activeDeviceNumber, "BlellochScan"))
                        originalOffsetList = _clEngine.BlellochScan(originalOffsetList, wgSize).Item1;

                    if (_clEngine.SetupCalculation(activeDeviceNumber, "AddKernel"))
                        outputScan2 = _clEngine.AddKernel(outputScan2, originalOffsetList, wgSize * 2);

                    // A further pass recomputes the same values, so the loop ends after one add.
                    loop = false;
                }
            }

            // Adds the scanned block offsets onto the first-pass result. With a single block,
            // outputScan2 stays null and the first-pass result from the branch above is returned.
            if (outputScan2 != null && _clEngine.SetupCalculation(activeDeviceNumber, "AddKernel"))
                outputResultArray = _clEngine.AddKernel(listIncludingOffsetList, outputScan2, wgSize * 2);

            // Turns the exclusive result into an inclusive one: input [1,2,3] with result [0,1,3]
            // is shifted to [1,3], and 3 + 3 = 6 is appended, giving [1,3,6]. This needs at least
            // two elements.
            if (inclusiveScan && outputResultArray != null)
            {
                int[] temp = new int[outputResultArray.Length];
                System.Array.Copy(outputResultArray, 1, temp, 0, outputResultArray.Length - 1);
                temp[temp.Length - 1] = temp[temp.Length - 2] + inputArray[inputArray.Length - 1];
                return temp;
            }
            return outputResultArray;
        }
        /// <summary>
        /// Neighbour counts within eps, then an exclusive scan that gives where each point's
        /// adjacency list begins: degrees [2,0,3] give offsets [0,2,2]. The tuple returns degrees
        /// first and offsets second, whatever its element names say, which is the order
        /// MakeGraphStep2 takes.
        /// </summary>
        public (int[] Va1, int[] Va2) MakeGraphStep1(int[] inputNodeInformation, float[] inputPoints, int nodeLength, int destinationIndex, int nodeInformationCount, double eps, uint minPts, int activeDeviceNumber)
        {
            int[] degrees = null;
            if (_clEngine.SetupCalculation(activeDeviceNumber, "DBScanVerticesDegreeCalc"))
            {
                degrees = _clEngine.VerticesDegreeCalculation(inputNodeInformation, inputPoints, nodeLength, nodeInformationCount,  eps);
            }

            if (degrees == null || degrees.Length < 1)
                return (null, null);

            int[] Va1 = BlellochScan(degrees, false);

            return (degrees, Va1);
        }
        /// <summary>
        /// Expects Va1 to hold the degrees and Va2 the offsets. It fills the edge array on the
        /// device from the offsets and the last degree. Returns null when an input is missing or
        /// the edge array comes back empty.
        /// </summary>
        public EDbGraph MakeGraphStep2(int[] inputNodeInformation, float[] inputPoints, int nodeLength, int nodeInformationCount, double eps, uint minPts, int[] Va1, int[] Va2, int activeDeviceNumber)
        {
            int[] ea = null;
            if (Va1 == null || Va2 == null || Va1.Length < 1 || Va2.Length < 1)
                return null;

            if (_clEngine.SetupCalculation(activeDeviceNumber, "DBScanAssembleAdjacencyLists"))
            {
                ea = _clEngine.AssembleAdjacencyLists(Va2, Va1.Last(), inputNodeInformation, inputPoints, nodeLength, nodeInformationCount, eps);
            }

            //Fill up nodes
            List<EDbScanPoint> nodes = new List<EDbScanPoint>();

            for (int i = 0; i < Va2.Length; i ++)
            {
                // A node is Core when its degree reaches minPts: with minPts 4, a degree of 4 is
                // Core and 3 is Noise.
                EDbScanPoint newNode = new EDbScanPoint
                {
                    E_m = inputPoints[i * 3],
                    N_m = inputPoints[i * 3 + 1],
                    Depth_m = inputPoints[i * 3 + 2],
                    EdgePointer = Va2[i],
                    Type = Va1[i] >= (int) minPts ? NodeType.Core : NodeType.Noise
                };
                nodes.Add(newNode);
            }


            if (ea == null || ea.Length < 1)
                return null;
            return new EDbGraph(nodes, Va1, Va2, ea);
        }

        /// <summary>
        /// Only vertex v starts in the frontier. Every vertex the kernel gives a nonzero level
        /// receives clusterId and is flagged visited; the others keep their earlier values.
        /// </summary>
        public void BreadthFirstSearch(ref EDbGraph graph, int v, int clusterId, int activeDeviceNumber)
        {
            byte[] levelSet = Enumerable.Repeat((byte)0, graph.NumVertices).ToArray();
            byte[] frontier = Enumerable.Repeat((byte)0, graph.NumVertices).ToArray();
            frontier[v] = 1;
            _clEngine.BreadthFirstSearch(frontier, ref levelSet, graph.Ea, graph.Va1, graph.Va2, false);

            for (int j = 0; j < graph.NumVertices; j++)
            {
                if (levelSet[j] > 0)
                {
                    var node = graph.Nodes[j];
                    node.Cluster = clusterId;
                    node.Visited = true;
                }
            }
        }

        /// <summary>
        /// Passes the whole graph by reference to the wrapper; EDbScanParallel.Fit reads the nodes'
        /// Cluster values afterwards.
        /// </summary>
        public void BreadthFirstSearch(ref EDbGraph graph, int activeDeviceNumber)
        {
            _clEngine.BreadthFirstSearch( ref graph, activeDeviceNumber);
        }

        /// <summary>
        /// Returns true only when no label is saved in settings and no platform is listed.
        /// Otherwise it returns false, with activeDeviceNumber set to the position of the matching
        /// platform, or left at 0 when none matches.
        /// </summary>
        public bool SetupOpenClPlatform(out int activeDeviceNumber)
        {
            activeDeviceNumber = 0;
            var currentActivePlatform = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_selectedPlatform;
            if (currentActivePlatform == null)
            {
                var listWithDevices = _clEngine.PlatformAndDeviceList;
                List<string> openClCombinationStrings = new List<string>();
                // A label is the platform name and its first device name, each without its last
                // character, joined by ": ".
                foreach (PlatformInformationOpenCL platformInformationOpenCl in listWithDevices)
                {
                    openClCombinationStrings.Add(platformInformationOpenCl.PlatformName.Substring(0, platformInformationOpenCl.PlatformName.Length - 1) + ": " +
                                                 platformInformationOpenCl.DeviceInformationList[0].DeviceName.Substring(0, platformInformationOpenCl.DeviceInformationList[0].DeviceName.Length - 1));
                }

                if (openClCombinationStrings.Count == 0)
                    return true;

                // With several platforms, the first label not containing "intel" in any case wins;
                // otherwise the first label is used.
                if (openClCombinationStrings.Count > 1)
                    currentActivePlatform = openClCombinationStrings.FirstOrDefault(x => !x.ToLower().Contains("intel"));

                if (currentActivePlatform == null)
                    currentActivePlatform = openClCombinationStrings[0];
            }

            int platformCount = 0;

            foreach (PlatformInformationOpenCL platformInformationOpenCl in _clEngine.PlatformAndDeviceList)
            {
                if ((platformInformationOpenCl.PlatformName.Substring(0, platformInformationOpenCl.PlatformName.Length - 1) + ": " +
                     platformInformationOpenCl.DeviceInformationList[0].DeviceName.Substring(0, platformInformationOpenCl.DeviceInformationList[0].DeviceName.Length - 1)).Equals(currentActivePlatform))
                {
                    activeDeviceNumber = platformCount;
                    break;
                }

                platformCount++;
            }

            return false;
        }
    }
}
