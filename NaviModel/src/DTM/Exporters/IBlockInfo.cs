/*
 * Describes one raster block: its position in metres, its size in cells and in metres, its typed
 * data, its no-data value and its bounding box.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM.Exporters
{
    internal interface IBlockInfo
    {
        EVector2D GetPosition_m();

        int nDataXSize { get; }
        int nDataYSize { get; }

        double BlockSizeX_m { get; }
        double BlockSizeY_m { get; }

        T[] GetBlockData<T>();

        double NoData { get; }

        EBoundingBox boundingBox { get; }
    }
}
