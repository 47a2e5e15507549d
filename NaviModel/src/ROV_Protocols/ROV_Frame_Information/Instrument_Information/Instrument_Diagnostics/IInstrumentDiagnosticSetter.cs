/*
 * Diagnostics setters take either a whole InstrumentDiagnostics or its four readings: rpm, bus
 * voltage, bus current and temperature.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Diagnostics
{
    interface IInstrumentDiagnosticSetter
    {
        void SetDiagnostics(InstrumentDiagnostics diagnostics);
        void SetDiagnostics(double rpm, double busVoltage, double busCurrent, double temperature);
    }
}
