/*
 * Connects the area tool to EC3D cleaning. Once the Ec3D feature check passes and a survey exists,
 * a drawn area goes to the survey's EC3DClean, and closing the tool calls EC3DCanceled on the
 * survey.
 */
using NaviModel.Tools;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;

namespace NaviModel.EC3D
{
    public class EC3DAreaTool : AreaTool
    {

        protected override void execute(List<EVector3D> area_cm)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Ec3D, null))
                return;
            var bs = GetDataModel().GetSurvey();
            if (bs == null)
                return;
            if (area_cm == null)
                return;
            bs.EC3DClean(area_cm);
        }

        public override void CloseTool()
        {
            base.CloseTool();
            var bs = GetDataModel().GetSurvey();
            if (bs == null)
                return;
            bs.EC3DCanceled();
        }

        public override string ToString()
        {
            return "EC3D";
        }
    }
}
