/*
 * Gives CrossBeamHandler a setup in Seabed mode, plus the name shown for this analyzer; nothing
 * else is overridden.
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
    /// <summary>
    /// Cross-beam analyzer set up in Seabed mode. The analysis itself is in CrossBeamHandler.
    /// </summary>
    public class FindSeabed : CrossBeamHandler
    {
        public FindSeabed()
        {
            // Only CalculationType is set, so every other setup field keeps its
            // CrossBeamCalculationSetup default.
            CalculationSetup = new CrossBeamCalculationSetup()
            {

                CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Seabed
            };
        }
        public override string AnalyzerDescription()
        {
            return "";
        }

        public override string AnalyzerName()
        {
            // AddStatistic keys stored results by this name, so renaming it separates new
            // statistics from old ones.
            return "Seabed markers";
        }
    }
}
