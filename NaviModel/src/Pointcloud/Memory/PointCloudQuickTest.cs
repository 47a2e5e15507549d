/*
 * Builds small in-memory point clouds with known coordinates and intensities, then checks their
 * intensity range, channel flags and bounding boxes, returning true only if every comparison
 * holds. One check covers a single cloud. The other attaches two clouds as children of an empty
 * parent, names the parent's model, then merges and inspects the result.
 */
using System;
using System.Collections.Generic;
using Alvetro.MGeodesy;

namespace NaviModel.Pointcloud.Memory
{
    public class PointCloudQuickTest
    {

        public static bool aa()
        {
            // The two points differ only in x, so the box should span x 0 to 1 and collapse to 0
            // in y and z.
            MemoryPointCloud pc = new MemoryPointCloud(new List<rgbiPoint>() { new rgbiPoint() { x=0,y=0,z=0,i=10},new rgbiPoint() { x = 1, y = 0, z = 0, i = 11 } }, MemoryPointCloud.PointCloudType.Intensity, true, SimpleGeodesy.DefaultGeodesy());

            return pc.IMin == 10 && pc.IMax == 11 && pc.HasIntensity && !pc.HasRgb &&
              pc.GetBoundingBox().xmin == 0 && pc.GetBoundingBox().xmax == 1 &&
              pc.GetBoundingBox().ymin == 0 && pc.GetBoundingBox().ymax == 0 &&
              pc.GetBoundingBox().zmin == 0 && pc.GetBoundingBox().zmax == 0;
        }

        public static bool bb()
        {
            bool success = true;

            var l0 = new List<rgbiPoint>();
            l0.Add(new rgbiPoint() { x = 0, y = 0, z = 0, i = 10 });
            l0.Add(new rgbiPoint() { x = 1, y = 0, z = 0, i = 11 });
            var l1 = new List<rgbiPoint>();
            l1.Add(new rgbiPoint() { x = 0, y = 1, z = 0, i = 20 });
            l1.Add(new rgbiPoint() { x = 1, y = 1, z = 0, i = 21 });

            MemoryPointCloud pc0 = new MemoryPointCloud(l0, MemoryPointCloud.PointCloudType.Intensity, true, SimpleGeodesy.DefaultGeodesy());
            MemoryPointCloud pc1 = new MemoryPointCloud(l1, MemoryPointCloud.PointCloudType.Intensity, true, SimpleGeodesy.DefaultGeodesy());

            MemoryPointCloud parent = new MemoryPointCloud();
            parent.AddChild(pc0);
            parent.AddChild(pc1);

            // The name is set before merging so the final comparison shows whether the merged
            // cloud carries it.
            parent.EModel.Name = "ABC";

            MemoryPointCloud ch = parent.createMergedCloud(SimpleGeodesy.DefaultGeodesy());

            // The expected intensity range of 10 to 21 spans both children. The bounding box is
            // read from the parent, not the merged cloud.
            return success &
              ch.EModel.Name == "ABC" &
              ch.IMin == 10 & ch.IMax == 21 & ch.HasIntensity & !ch.HasRgb &
              parent.GetBoundingBox().xmin == 0 & parent.GetBoundingBox().xmax == 1 &
              parent.GetBoundingBox().ymin == 0 & parent.GetBoundingBox().ymax == 1 &
              parent.GetBoundingBox().zmin == 0 & parent.GetBoundingBox().zmax == 0;

        }

    }
}
