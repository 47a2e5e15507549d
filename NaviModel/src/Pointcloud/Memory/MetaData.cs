using System.Collections.Generic;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>What the tiles of a saved octree hold, and where the cloud sits.</summary>
    public class MetaData
    {
        public readonly bool hasRGB, hasIntensity, hasNormals, compressed;
        /// <summary>Offset of the tile coordinates, in centimetres.</summary>
        public readonly int offsetX, offsetY, offsetZ;

        public MetaData(bool hasRGB, bool hasIntensity, bool hasNormals, int offsetX, int offsetY, int offsetZ, bool compressed)
        {
            this.hasRGB = hasRGB;
            this.hasIntensity = hasIntensity;
            this.hasNormals = hasNormals;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.offsetZ = offsetZ;
            this.compressed = compressed;
        }

        /// <summary>The metadata file content for the tiles written.</summary>
        public OctMetadata ConvertToOctMetadata(List<OcTile> tiles) => new OctMetadata(this, tiles);
    }
}
