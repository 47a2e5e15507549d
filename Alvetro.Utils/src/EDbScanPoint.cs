/*
 * Plain data holders: a point with Depth_m, E_m and N_m values plus cluster, visited, type and
 * neighbour-count fields, and a graph over a node list kept as three int arrays, colour bytes and
 * a sorted per-key count.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
    public class EDbScanPoint
    {
        public double Depth_m;
        
        public double E_m;
        public double N_m;

        public int Cluster;
        public bool Visited;

        public NodeType Type;

        public int NumNeighbors;
        
        
        // Information for the graph
        public int EdgePointer;
    }

    public class EDbGraph
    {
        public List<EDbScanPoint> Nodes;
        public byte[] GlColorBytes;
            
        public int[] Va1;
        public int[] Va2;
        public int[] Ea;

        public int NumVertices => Nodes.Count;
        /// <summary>
        /// Reads the last entry of Va2, so Va2 must hold at least one element or Last throws.
        /// </summary>
        public int NumEdges => Va2.Last();

        public EDbGraph(List<EDbScanPoint> nodes, int[] va1, int[] va2, int[] ea)
        {
            Nodes = nodes;
            Va1 = va1;
            Va2 = va2;
            Ea = ea;
        }

        /// <summary>
        /// Keys are enumerated in ascending order.
        /// </summary>
        public SortedDictionary<int, int> ClusterCount = new SortedDictionary<int, int>();
    }
}
