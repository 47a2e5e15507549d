using IDL.ALVETRO.NaviScanOutput;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviScanCommunication
{
    /// <summary>
    /// Turns the NaviScan packages received over DDS into the packages the program handles.
    /// </summary>
    public interface INaviScanDDSMapper
    {
        void MapData(CommonInstrumentData_t source, out CommonInstrumentData target);

        void MapData(ScanV4_t source, out Instruments.InstrumentDataScanV4 target);

        void MapData(Scan_t source, out Instruments.InstrumentDataScanV3 target);

        void MapData(Pipe_t source, out PipeInstrumentData target);
    }
}
