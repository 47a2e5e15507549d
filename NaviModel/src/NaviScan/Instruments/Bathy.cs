/*
 * Declares Bathy as an InstrumentNode that adds only a parameterless constructor.
 */
namespace NaviModel.NaviScan.Instruments
{
    public class Bathy : InstrumentNode
    {
        public Bathy ()
        {}
    }
}
