/*
 * When a point is picked, adds a new survey point at that position to the active MOVE3 project,
 * which it finds through the global data model.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.MOVE3.Tools
{
    /// <summary>
    /// Adds a survey(station) point to active project
    /// </summary>
    public class SurveyPointTool: PointPickingTool
    {
        public override void execute(EVector3D p)
        {
            NmMove3Project Project = GlobalSingleton.DataModel.getSelectable<NmMove3ProjectManager>()?.GetActiveProject();
            // Nothing happens if there is no project manager or no active project.
            if (Project == null)
                return;

            Project.getSelectable<NmSurveyPointManager>().AddNewSurveyPoint(p);
        }

        public override string ToString()
        {
            return "Add Survey/Station Point to active project";
        }
    }
}
