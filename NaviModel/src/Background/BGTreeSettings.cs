/*
 * Holds the configuration shared by a tree's BGNodes: geodesy, active map server, grid divisions
 * per tile side, debug grid overlay and tile cache folder.
 */
using Alvetro.MGeodesy;
using NaviModel.BackgroundMap;

namespace NaviModel.Background
{
    public class BGTreeSettings
    {
        public SimpleGeodesy geo = null;
        public BGMapServer currentServer = null;
        public int griddiv = 16;
        public bool burnGridToTiles = false;
        public string cacheFolder = null;
    }

}
