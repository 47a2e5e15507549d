/*
 * Builds an in-memory octree point cloud from batches of beam data and registers it once input
 * ends. addPoints may be called any number of times. The first batch with at least one beam
 * creates the cloud and its root node, and later batches add to that same node. onDone finishes
 * the cloud with the intensity range seen across all batches and registers it; if no beam ever
 * arrived, nothing is registered.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.PointCloud;
using NaviModel.Pointcloud.Memory;
using static System.Math;

namespace NaviModel.Pointcloud
{
    public class PointCloudBuilder: ReaderHub.PointEater
    {
        MemoryPointCloud pc;
        MemoryPointCloud.OcNode rootNode;
        string name;

        int pCount;
        double? minIntensity = null, maxIntensity = null;


        public PointCloudBuilder(string name)
        {
            this.name = name;
        }
        public void addPoints(int beams,
                uint time, uint headid,
                double[] x_cm, double[] y_cm, double[] z_cm,
                bool[] deleted, bool[] filtered,
                float[] backscatter, float[] quality,
                float[] range_sec, float[] angle_deg,
                int srcID, ref ulong pointsCounter)
        {
            // An empty batch returns before the cloud exists, so a run made only of empty batches
            // leaves rootNode null and onDone does nothing.
            if (beams == 0)
                return;

            // The cloud type is fixed by the first non-empty batch: Intensity if that batch
            // carries backscatter, Standard otherwise.
            if (rootNode == null)
                pc = new MemoryPointCloud(
                        name,
                        backscatter != null ? MemoryPointCloud.PointCloudType.Intensity : MemoryPointCloud.PointCloudType.Standard,
                        out rootNode);

            // A single point object is refilled for every beam of this call; i is only written
            // when backscatter is present.
            rgbiPoint point = new rgbiPoint();
            for (int i = 0; i < beams; i++)
            {
                // A null deleted or filtered array means no beam is skipped for that reason.
                if (deleted != null && deleted[i])
                    continue;


                if (filtered != null && filtered[i])
                    continue;

                point.x = x_cm[i];
                point.y = y_cm[i];
                point.z = z_cm[i];



                if (backscatter != null)
                {
                    point.i = backscatter[i];

                    // Min and max span all batches, for example backscatter 3.5, 1.2 and 7.0 give
                    // 1.2 and 7.0.
                    if (!minIntensity.HasValue || point.i < minIntensity)
                        minIntensity = point.i;
                    if (!maxIntensity.HasValue || point.i > maxIntensity)
                        maxIntensity = point.i;
                }
                rootNode.AddPointParallel(point);
                pCount++; 
            }
        }
        public void onDone(object sourceObj = null)
        {
            if (rootNode == null)
                return;
            pc.Init(rootNode, minIntensity, maxIntensity, true);
            MemoryPointCloud.addPointCloud(pc);
        }
    }
}
