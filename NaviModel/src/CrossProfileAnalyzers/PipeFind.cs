/*
 * A cross-beam analyzer that only sets the inherited CalculationSetup to Pipe mode and supplies
 * its name and an empty description. Analysis and result presentation are left to
 * CrossBeamHandler.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.ProjectTree;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;

namespace NaviModel.CrossProfileAnalyzers
{
    public class PipeFind : CrossBeamHandler
    {
        public PipeFind()
        {
            // Each instance gets its own setup object, with only CalculationType set.
            CalculationSetup = new CrossBeamCalculationSetup()
            {
               

                CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Pipe
            };
        }
        public override string AnalyzerName()
        {
            return "Pipe marker";
        }

        public override string AnalyzerDescription()
        {
            return "";
        }
    }
}
