/*
 * Passes the picked line points, in centimetres, and the distance in metres to the survey's
 * level-out. The points are then cleared so the next pick starts empty.
 */
using System.Drawing.Design;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    internal class LevelOutAlongLineTool : LinePickingTool
    {
        private DBSurvey sur;
        private double d_m;

        public LevelOutAlongLineTool(DBSurvey sur, double d_m)
        {
            this.sur = sur;
            this.d_m = d_m;
        }

        public override void execute()
        {
            sur.levelOutAlongLine(m_vPoints_cm, d_m);
            m_vPoints_cm.Clear();
        }
    }
}
