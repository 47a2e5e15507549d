/*
 * Mutable holder for four instrument readings: RPM, bus voltage, bus current and temperature. All
 * four are zero until assigned.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Diagnostics
{
    class InstrumentDiagnostics
    {
        public double RPM;
        public double BusVoltage;
        public double BusCurrent;
        public double Temperature;

        public InstrumentDiagnostics()
        {
            
        }
    }
}
