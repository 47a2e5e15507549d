/*
 * Declares Position as a MountedInstrument that adds only a parameterless constructor.
 */
namespace NaviModel.NaviScan.Instruments
{
    public class Position : MountedInstrument
    {
        public Position()
        {
        }
    }
}
