using Alvetro.Common.DTM;

namespace NaviModel
{
    /// <summary>
    /// Connects a live DTM builder to the survey it builds into: the builder runs while the survey is
    /// in the project with its tree, and each tile it saves replaces the tile shown.
    /// </summary>
    public class DtmBridge : IDTMBridge
    {
        private readonly DBSurvey sur;

        public DtmBridge(DBSurvey sur)
        {
            this.sur = sur;
        }

        public bool alive()
        {
            return sur.m_Parent != null && sur.tree != null;
        }

        public void replaceMap(DTMTileInfo dtmTile, int[] data)
        {
            sur.tree?.replaceMap(GlobalSingleton.glp, dtmTile, data);
            GlobalSingleton.updateAllViews();
        }
    }
}
