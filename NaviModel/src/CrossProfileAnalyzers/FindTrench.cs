/*
 * A cross-beam analyzer that only sets the inherited CalculationSetup to Trench mode and supplies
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
    class FindTrench : CrossBeamHandler
    {
        public FindTrench()
        {
            // The setup is created anew per instance, with only the calculation mode set; every
            // other field keeps its default.
            CalculationSetup = new CrossBeamCalculationSetup()
            {

                CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Trench
            };
        }
        public override string AnalyzerDescription()
        {
            return "";
        }

        public override string AnalyzerName()
        {
            return "Trench markers";
        }
    }
}
