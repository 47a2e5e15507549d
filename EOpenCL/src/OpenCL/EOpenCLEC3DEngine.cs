using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Alvetro.Utils;
using OpenCL.Net;

namespace EOpenCL.OpenCL
{
    /// <summary>
    /// Runs the EC-3D noise cleaning kernels, the density clustering kernels and the SEG-Y
    /// parabula filter (Resources/EC3D.cl, Resources/SegyFilter.cl). Each calculation needs the
    /// kernel set up first by SetupCalculation with the kernel's name, except the breadth-first
    /// search, which sets up its own. Calls on one instance must not overlap.
    /// </summary>
    public class EOpenCLEC3DEngine : EOpenCLEngineBase
    {
        private Mem Upload<T>(T[] data) where T : struct
        {
            ErrorCode err;
            int size = Marshal.SizeOf(typeof(T));
            Mem m = Cl.CreateBuffer(_context, MemFlags.ReadWrite, Math.Max(1, data.Length) * size, out err);
            CheckErr(err, "Create buffer of " + data.Length * size + " bytes");
            if (data.Length == 0)
                return m;
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Event e;
                err = Cl.EnqueueWriteBuffer(_cmdQueue, m, Bool.True, IntPtr.Zero, (IntPtr)(data.Length * size), handle.AddrOfPinnedObject(), 0, null, out e);
                CheckErr(err, "Write buffer");
                Cl.ReleaseEvent(e);
            }
            finally
            {
                handle.Free();
            }
            return m;
        }

        private T[] Download<T>(Mem m, int count) where T : struct
        {
            var data = new T[count];
            if (count == 0)
                return data;
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Event e;
                ErrorCode err = Cl.EnqueueReadBuffer(_cmdQueue, m, Bool.True, IntPtr.Zero, (IntPtr)(count * Marshal.SizeOf(typeof(T))), handle.AddrOfPinnedObject(), 0, null, out e);
                CheckErr(err, "Read buffer");
                Cl.ReleaseEvent(e);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        private void Arg(uint index, Mem m) => CheckErr(Cl.SetKernelArg(kernel, index, m), "Set kernel argument " + index);

        private void Arg(uint index, int value) => CheckErr(Cl.SetKernelArg(kernel, index, (IntPtr)sizeof(int), value), "Set kernel argument " + index);

        private void Arg(uint index, float value) => CheckErr(Cl.SetKernelArg(kernel, index, (IntPtr)sizeof(float), value), "Set kernel argument " + index);

        /// <summary>Runs the kernel over the global sizes given and waits for it.</summary>
        private void Run(params int[] globalSize)
        {
            if (globalSize.Any(s => s == 0))
                return;
            Event e;
            ErrorCode err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, (uint)globalSize.Length, null, globalSize.Select(s => (IntPtr)s).ToArray(), null, 0, null, out e);
            CheckErr(err, "Run kernel");
            Cl.ReleaseEvent(e);
            CheckErr(Cl.Finish(_cmdQueue), "Finish");
        }

        private static void Release(params Mem[] buffers)
        {
            foreach (var m in buffers)
                Cl.ReleaseMemObject(m);
        }

        /// <summary>
        /// One score per point of the batch's own nodes (destinationIndex floats, three per point)
        /// from the noise kernel set up. param is the method's radius in metres or its neighbour
        /// count; with isSurface 1 neighbours are searched by horizontal distance.
        /// </summary>
        public float[] EC3DNoiseCalc(int[] inputNodeInformation, float[] inputPoints, int nodelength, int destinationIndex, int nodeInformationCount,
            float param, int isSurface, bool useRejected, bool[] rejectedArray)
        {
            int count = destinationIndex / 3;
            byte[] rejected = (rejectedArray ?? new bool[0]).Select(b => b ? (byte)1 : (byte)0).ToArray();
            Mem info = Upload(inputNodeInformation), pts = Upload(inputPoints), rej = Upload(rejected), result = Upload(new float[count]);
            Arg(0, info);
            Arg(1, pts);
            Arg(2, nodelength);
            Arg(3, param);
            Arg(4, isSurface);
            Arg(5, useRejected ? 1 : 0);
            Arg(6, rej);
            Arg(7, rejected.Length);
            Arg(8, result);
            Run(count);
            float[] ret = Download<float>(result, count);
            Release(info, pts, rej, result);
            return ret;
        }

        /// <summary>The parabula filter of a SEG-Y image (height samples per trace, trace after trace).</summary>
        public float[] Segy2(float[] nodepoints, int width, int height, int searchwindowhalf, int searchHeight, float tracedeltaDist_m, float Traceseparation_m, float objectSize_m)
        {
            Mem img = Upload(nodepoints), result = Upload(new float[width * height]);
            Arg(0, img);
            Arg(1, width);
            Arg(2, height);
            Arg(3, searchwindowhalf);
            Arg(4, searchHeight);
            Arg(5, tracedeltaDist_m);
            Arg(6, Traceseparation_m);
            Arg(7, objectSize_m);
            Arg(8, result);
            Run(width, height);
            float[] ret = Download<float>(result, width * height);
            Release(img, result);
            return ret;
        }

        /// <summary>
        /// Exclusive prefix sums of the blocks of 2 * wgSize values, and each block's total.
        /// </summary>
        public (int[], int[]) BlellochScan(int[] inputArray, int wgSize)
        {
            int block = 2 * wgSize;
            int groups = (inputArray.Length + block - 1) / block;
            Mem input = Upload(inputArray), output = Upload(new int[inputArray.Length]), sums = Upload(new int[groups]);
            Arg(0, input);
            Arg(1, output);
            Arg(2, sums);
            Arg(3, inputArray.Length);
            Arg(4, block);
            Run(groups);
            var ret = (Download<int>(output, inputArray.Length), Download<int>(sums, groups));
            Release(input, output, sums);
            return ret;
        }

        /// <summary>values[i] + offsets[i / blockSize] for every value.</summary>
        public int[] AddKernel(int[] values, int[] offsets, int blockSize)
        {
            Mem v = Upload(values), o = Upload(offsets), output = Upload(new int[values.Length]);
            Arg(0, v);
            Arg(1, o);
            Arg(2, output);
            Arg(3, blockSize);
            Run(values.Length);
            int[] ret = Download<int>(output, values.Length);
            Release(v, o, output);
            return ret;
        }

        /// <summary>For every point of the batch, the number of other points within eps (centimetres).</summary>
        public int[] VerticesDegreeCalculation(int[] inputNodeInformation, float[] inputPoints, int nodeLength, int nodeInformationCount, double eps)
        {
            int count = inputPoints.Length / 3;
            Mem info = Upload(inputNodeInformation), pts = Upload(inputPoints), degree = Upload(new int[count]);
            Arg(0, info);
            Arg(1, pts);
            Arg(2, nodeLength);
            Arg(3, (float)eps);
            Arg(4, degree);
            Run(count);
            int[] ret = Download<int>(degree, count);
            Release(info, pts, degree);
            return ret;
        }

        /// <summary>
        /// The neighbours (point indices) of every point within eps, each point's list starting at
        /// its offset. The edge count is the last offset plus lastDegree, the last point's degree.
        /// </summary>
        public int[] AssembleAdjacencyLists(int[] offsets, int lastDegree, int[] inputNodeInformation, float[] inputPoints, int nodeLength, int nodeInformationCount, double eps)
        {
            int count = inputPoints.Length / 3;
            int edgeCount = (offsets.Length > 0 ? offsets.Last() : 0) + lastDegree;
            Mem info = Upload(inputNodeInformation), pts = Upload(inputPoints), off = Upload(offsets), edges = Upload(new int[edgeCount]);
            Arg(0, info);
            Arg(1, pts);
            Arg(2, nodeLength);
            Arg(3, (float)eps);
            Arg(4, off);
            Arg(5, edges);
            Arg(6, edgeCount);
            Run(Math.Min(count, offsets.Length));
            int[] ret = Download<int>(edges, edgeCount);
            Release(info, pts, off, edges);
            return ret;
        }

        /// <summary>
        /// Marks in levelSet every vertex reachable from the frontier's vertices over the edges
        /// (degree and offsets give each vertex's slice of edges), level by level. keepSetup: the
        /// search kernel is already set up; otherwise it is set up on the last device used.
        /// </summary>
        public void BreadthFirstSearch(byte[] frontier, ref byte[] levelSet, int[] edges, int[] degree, int[] offsets, bool keepSetup)
        {
            if (!keepSetup && !SetupCalculation(Math.Max(0, _deviceNumber), "BreadthFirstSearch"))
                return;
            int n = frontier.Length;
            Mem visited = Upload(levelSet), e = Upload(edges), d = Upload(degree), o = Upload(offsets);
            byte[] current = (byte[])frontier.Clone();
            while (current.Any(b => b != 0))
            {
                Mem f = Upload(current), next = Upload(new byte[n]);
                Arg(0, f);
                Arg(1, visited);
                Arg(2, e);
                Arg(3, d);
                Arg(4, o);
                Arg(5, next);
                Run(n);
                current = Download<byte>(next, n);
                Release(f, next);
            }
            levelSet = Download<byte>(visited, n);
            Release(visited, e, d, o);
        }

        /// <summary>
        /// Labels the clusters of the graph: each connected set of vertices reached from a core
        /// vertex gets the next cluster id (from 0), and every vertex reached by none gets an id of
        /// its own. All vertices end visited.
        /// </summary>
        public void BreadthFirstSearch(ref EDbGraph graph, int activeDeviceNumber)
        {
            if (!SetupCalculation(activeDeviceNumber, "BreadthFirstSearch"))
                return;
            int n = graph.NumVertices;
            int clusterId = 0;
            foreach (var node in graph.Nodes)
                node.Visited = false;
            for (int v = 0; v < n; v++)
            {
                var start = graph.Nodes[v];
                if (start.Visited || start.Type != NodeType.Core)
                    continue;
                var frontier = new byte[n];
                frontier[v] = 1;
                var levelSet = new byte[n];
                BreadthFirstSearch(frontier, ref levelSet, graph.Ea, graph.Va1, graph.Va2, true);
                for (int j = 0; j < n; j++)
                {
                    if (levelSet[j] > 0 && !graph.Nodes[j].Visited)
                    {
                        graph.Nodes[j].Cluster = clusterId;
                        graph.Nodes[j].Visited = true;
                    }
                }
                clusterId++;
            }
            foreach (var node in graph.Nodes.Where(x => !x.Visited))
            {
                node.Cluster = clusterId++;
                node.Visited = true;
            }
        }
    }
}
