using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>Asks for the corridor half width and lets the user pick the line to level the survey along.</summary>
        private void onLevelOutAlongLine()
        {
            double d_m = 5;
            if (!EUtil.GetUserValueUseXYUnit("Distance from the line to level out within", "Level out along line", ref d_m, "LevelOutAlongLineDistance"))
                return;
            var tool = new LevelOutAlongLineTool(this, d_m);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        /// <summary>Levels the files out against each other within d_m of the line (cm) as a command.</summary>
        public void levelOutAlongLine(List<EVector3D> points_cm, double d_m)
        {
            GlobalSingleton.CmdManager.AddCommand(new LevelOutAlongLineCommand { points = new List<EVector3D>(points_cm), r_m = d_m, sur = this });
        }
    }
}
