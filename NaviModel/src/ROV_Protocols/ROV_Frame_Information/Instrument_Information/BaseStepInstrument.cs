/*
 * Adds an abstract step size that subclasses must report. Both constructors pass straight through
 * to BaseInstrument.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    abstract class BaseStepInstrument : BaseInstrument
    {
        public abstract double GetStepValue();

        public BaseStepInstrument(string name, int id) : base(name, id) 
        {
            
        }

        public BaseStepInstrument() : base()
        {
            
        }
    }
}
