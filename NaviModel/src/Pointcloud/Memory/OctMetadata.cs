using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// The metadata of a saved octree, written as "metadata.json" beside its tiles. No file shows this
    /// layout; it is the program's own (the JSON of these public fields).
    /// </summary>
    public class OctMetadata
    {
        public bool hasRGB, hasIntensity, hasNormals, compressed;
        public int offsetX, offsetY, offsetZ;
        public List<OcTile> tiles;
        public long pointCount;
        public double boundingSpherecenterX, boundingSpherecenterY, boundingSpherecenterZ, boundingSphereradius;
        /// <summary>The 4x4 transform of the positions, column by column (Cesium's order): entries 12, 13, 14 are the translation.</summary>
        public double[] PositionTransform;

        public OctMetadata(MetaData md, List<OcTile> tiles)
        {
            hasRGB = md.hasRGB;
            hasIntensity = md.hasIntensity;
            hasNormals = md.hasNormals;
            compressed = md.compressed;
            offsetX = md.offsetX;
            offsetY = md.offsetY;
            offsetZ = md.offsetZ;
            this.tiles = tiles;
            pointCount = tiles.Sum(t => (long)t.pointCount);
        }

        /// <summary>Sets the position transform to the identity.</summary>
        public void MakeCesiumPointCloudTransform()
        {
            PositionTransform = new double[16];
            PositionTransform[0] = PositionTransform[5] = PositionTransform[10] = PositionTransform[15] = 1;
        }

        public void Write(string folder)
        {
            File.WriteAllText(Path.Combine(folder, "metadata.json"), EUtil.object2json(this));
        }
    }
}
