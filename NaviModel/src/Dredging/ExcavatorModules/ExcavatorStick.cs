/*
 * Declares the stick as a plain class with no base type, no state and an empty constructor.
 */
using NaviModel.Dredging.ExcavatorSetup;

namespace NaviModel.Dredging.ExcavatorModules
{
    public class ExcavatorStick
    {
        public ExcavatorStick()
        {

        }
    }
}
