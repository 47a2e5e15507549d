/*
 * Declares the boom as a VectorHierarchy node that adds no state or behaviour.
 */
using NaviModel.Dredging.ExcavatorSetup;

namespace NaviModel.Dredging.ExcavatorModules
{
    public class ExcavatorBoom : VectorHierarchy
    {
        
        public ExcavatorBoom()
        {

        }
    }
}
