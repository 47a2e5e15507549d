/*
 * A light whose level runs from 0 to 1 in steps of 0.1 and rests at 0. It also carries a group
 * byte fixed at construction and a diagnostics record filled through IInstrumentDiagnosticSetter.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Diagnostics;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    class DefenderLightInstrument : BaseLightInstrument, IInstrumentDiagnosticSetter
    {
        /// <summary>
        /// Only the constructors assign this object, and both create it, so SetDiagnostics never
        /// writes to a null record.
        /// </summary>
        public InstrumentDiagnostics Diagnostics { get; private set; }
        public byte GroupId { get; }

        public DefenderLightInstrument(string name, int id, byte groupId) : base(name, id)
        {
            GroupId = groupId;
            // Both constructors create Diagnostics so that SetDiagnostics can record values.
            this.Diagnostics = new InstrumentDiagnostics();
        }

        public DefenderLightInstrument() : base()
        {
            this.Diagnostics = new InstrumentDiagnostics();
        }

        public override double GetStepValue()
        {
            return 0.1;
        }

        public override double GetMaxValue()
        {
            return 1;
        }

        public override double GetMinValue()
        {
            return 0;
        }

        public override string GetTypeName()
        {
            return "DefenderLightInstrument";
        }

        public override double GetZeroValue()
        {
            return 0;
        }

        public void SetDiagnostics(InstrumentDiagnostics diagnostics)
        {
            // The four readings are copied into this instrument's own record, and the argument's
            // reference is not kept. A null argument throws when its fields are read.
            SetDiagnostics(diagnostics.RPM, diagnostics.BusVoltage, diagnostics.BusCurrent, diagnostics.Temperature);
        }

        public void SetDiagnostics(double rpm, double busVoltage, double busCurrent, double temperature)
        {
            // Each call overwrites all four readings at once, so no older reading survives beside
            // newer ones.
            this.Diagnostics.RPM = rpm;
            this.Diagnostics.BusVoltage = busVoltage;
            this.Diagnostics.BusCurrent = busCurrent;
            this.Diagnostics.Temperature = temperature;
        } 
    }
}
