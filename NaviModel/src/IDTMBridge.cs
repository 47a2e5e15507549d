/*
 * Bridge that reports whether it is alive and replaces a DTM tile's data.
 */
using Alvetro.Common.DTM;

namespace NaviModel
{
    public interface IDTMBridge
    {
        bool alive();
        void replaceMap(DTMTileInfo dtmTile, int[] data);
    }
}
