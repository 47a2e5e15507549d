/*
 * Declares Motion as an InstrumentNode that adds only a parameterless constructor.
 */
namespace NaviModel.NaviScan.Instruments
{
    public class Motion : InstrumentNode
    {
        public Motion ()
        {}
    }
}
