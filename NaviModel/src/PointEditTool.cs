/*
 * Area tool that, if the point-edit feature check passes, opens the point editor on the selected
 * polygon in cm.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    class PointEditTool : AreaTool
    {
        public PointEditTool() : base()
        {
        }

        protected override void execute(System.Collections.Generic.List<Alvetro.Common.MGeometry.EVector3D> area_cm)
        {
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningPointEdit) == false)
                return;

            PointEdit.open(area_cm);
        }

        public override string ToString()
        {
            return "Point Editor";
        }
    }
}
