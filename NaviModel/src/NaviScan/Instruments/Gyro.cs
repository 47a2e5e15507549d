/*
 * Declares Gyro as an InstrumentNode that adds only a parameterless constructor.
 */
namespace NaviModel.NaviScan.Instruments
{
    public class Gyro : InstrumentNode
    {
        public Gyro ()
        {}
    }
}
