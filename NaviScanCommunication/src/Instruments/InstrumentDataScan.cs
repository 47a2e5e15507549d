using IDL.ALVETRO.NaviScanOutput;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviScanCommunication.Instruments
{
    /// <summary>
    /// A multibeam scan (NaviScan ScanV4 package): its common header, whichever link it came over.
    /// </summary>
    public abstract partial class InstrumentDataScanV4
    {
        public CommonInstrumentData instrument;
    }

    /// <summary>
    /// A scan (NaviScan ScanV3 package, laser and lidar): its common header, whichever link it came over.
    /// </summary>
    public abstract partial class InstrumentDataScanV3
    {
        public CommonInstrumentData instrument;
    }

    /// <summary>
    /// A ScanV4 package received over DDS. It keeps its own copy of the sample, so the received
    /// sample may be returned to the reader once mapped.
    /// </summary>
    public partial class DdsInstrumentDataScanV4 : InstrumentDataScanV4
    {
        public readonly ScanV4_t scan;

        public DdsInstrumentDataScanV4(ScanV4_t source, CommonInstrumentData commonInstrumentData)
        {
            scan = new ScanV4_t(source);
            instrument = commonInstrumentData;
        }
    }

    /// <summary>
    /// A ScanV3 package received over DDS, kept as its own copy of the sample.
    /// </summary>
    public partial class DdsInstrumentDataScanV3 : InstrumentDataScanV3
    {
        public readonly Scan_t scan;

        public DdsInstrumentDataScanV3(Scan_t source, CommonInstrumentData commonInstrumentData)
        {
            scan = new Scan_t(source);
            instrument = commonInstrumentData;
        }
    }
}
