using System;
using System.Text;
using Alvetro.Common;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.PointCloud;

namespace NaviModel.Pointcloud.Database
{
    /// <summary>
    /// An octree node with its offsets in the point file and in the hierarchy file.
    /// </summary>
    public class OctreeNodeDisk : OctreeNodeBasic
    {
        public long offsetInDatabase;
        public long offsetInHierarchy;

        public OctreeNodeDisk(string name, long offsetInDatabase = 0, long offsetInHierarchy = 0) : base(name)
        {
            this.offsetInDatabase = offsetInDatabase;
            this.offsetInHierarchy = offsetInHierarchy;
        }

        /// <summary>
        /// Get the record size of a record in the Hierarchy database file
        /// </summary>
        /// <returns>Record Size in bytes</returns>
        public static int GetHierarchyRecordSizeInBytes()
        {
            const int nameSizeInBytes = 1000;
            const int nameSizeOverheadInBytes = 2;
            const int recordOffset = 56;
            return nameSizeInBytes + nameSizeOverheadInBytes + recordOffset + // size of the name section
                sizeof(int) + // Amount of points inside this octree node (space to store this)
                sizeof(long); // offsetInDB For the points associated  with this octree node(space to store this)
        }

        /// <summary>
        /// Gets the octreeNode as byte[]
        /// </summary>
        public byte[] HierachyData
        {
            get
            {
                // Only the first 1014 bytes are written. The rest of the record stays zero.
                byte[] data = new byte[GetHierarchyRecordSizeInBytes()];
                int pointer = 0;
                // 1- Added Name length
                System.Buffer.BlockCopy(BitConverter.GetBytes((short)name.Length), 0, data, pointer, 2); pointer += 2;

                // 2- Write the Name
                System.Buffer.BlockCopy(Encoding.UTF8.GetBytes(name), 0, data, pointer, name.Length); pointer += 1000;

                // 3- Write the number of points that belong to this node
                System.Buffer.BlockCopy(BitConverter.GetBytes(amountOfPoints), 0, data, pointer, 4); pointer += 4;

                // 4- Write the offset where the points for this octree node are located in the database point file
                System.Buffer.BlockCopy(BitConverter.GetBytes(offsetInDatabase), 0, data, pointer, 8); pointer += 8;
                return data;
            }

        }

        /// <summary>
        /// Updates the info of this node
        /// </summary>
        /// <param name="node">node with all the updated info</param>
        public void UpdateInfo(OctreeNodeDisk node)
        {
            // Only the point count and the database offset are copied. The name and
            // offsetInHierarchy stay unchanged.
            this.amountOfPoints = node.amountOfPoints;
            this.offsetInDatabase = node.offsetInDatabase;
        }

    }
}
