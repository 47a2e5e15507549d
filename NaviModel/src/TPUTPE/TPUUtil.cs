using System.IO;
using SelroNor;

namespace NaviModel.TPUTPE
{
    /// <summary>The folders of the TPU calculation: the blocks' TPU files and the surface tiles made from them.</summary>
    public static class TPUUtil
    {
        public static string getTpuFileFolder() => TPUReader.FileFolder;

        public static string getTpuTilesFolder() => Path.Combine(Path.GetTempPath(), "TempTPUQuadMap");
    }
}
