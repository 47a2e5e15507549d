/*
 * Pairs a ping's fan image with the coordinate system that places its pixels in the world.
 */
using static NaviModel.Watercolumn.FanRenderer;

namespace NaviModel.Watercolumn
{
    internal class FanInfo
    {
        public FanImage fanImage;
        public FanCS fancs;

        public FanInfo(FanImage fanImage, FanCS fancs)
        {
            this.fanImage = fanImage;
            this.fancs = fancs;
        }
    }
}
