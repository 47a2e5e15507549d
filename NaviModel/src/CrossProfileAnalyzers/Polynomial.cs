/*
 * Gives CrossBeamHandler a setup in Polynomial mode, plus the name and description shown for this
 * analyzer; nothing else is overridden.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.ProjectTree;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;

namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// Cross-beam analyzer set up in Polynomial mode. The fitting itself runs in CrossBeamHandler.
    /// </summary>
    public class Polynomial : CrossBeamHandler
    {
        public Polynomial()
        {
            // Only the mode is set on the new setup, so every other calculation parameter stays at
            // its CrossBeamCalculationSetup default.
            CalculationSetup = new CrossBeamCalculationSetup()
            {
               

                CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Polynomial
            };
        }
        public override string AnalyzerName()
        {
            // AddStatistic keys stored results by this name, so renaming it splits old and new
            // statistics.
            return "Polynomial";
        }

        public override string AnalyzerDescription()
        {
            return "Finding maksimum and minimum points from polynomial fitting";
        }
    }


   
}
