using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>The grid sampling the re-tiling test draws: the sampling cell size and the samples per map side.</summary>
        private class settings : AutoForm.Host
        {
            public int cellsize_cm = 100;
            public int res = 16;
            /// <summary>The tile level the sampling uses, set by the drawing.</summary>
            public int level;

            public void ExposeGui(Handler v)
            {
                v.Int("Cell size", ref cellsize_cm, "cm");
                v.Int("Samples per map side", ref res);
                v.Label("Level", level.ToString());
            }
        }
    }
}
