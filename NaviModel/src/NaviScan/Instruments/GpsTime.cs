/*
 * An instrument node whose empty GetBulbs override suppresses the base node's data-receiving
 * status bulb.
 */
using SelroNor;

namespace NaviModel.NaviScan.Instruments
{
    public class GpsTime : InstrumentNode
    {
        protected override void GetBulbs (TreeNodeInfo tni)
        {}
    }
}
