/*
 * Declares the setup root as an ExcavatorVectorHierarchy that adds nothing of its own.
 */
using NaviModel.Dredging.ExcavatorSetup;

namespace NaviModel.Dredging.ExcavatorModules
{
    public class ExcavatorSetupRoot : ExcavatorVectorHierarchy
    {
        public ExcavatorSetupRoot()
        {

        }
    }
}
