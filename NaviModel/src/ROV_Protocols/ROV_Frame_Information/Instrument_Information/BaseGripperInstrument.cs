/*
 * Gripper commands map onto the subclass's value limits: Open sets Value to the maximum, Close to
 * the minimum and Stop to the zero value, each through BaseInstrument's clamping setter.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    abstract class BaseGripperInstrument : BaseInstrument
    {

        public BaseGripperInstrument(String name, int id) : base(name, id)
        {
                 
        }

        public BaseGripperInstrument() : base()
        {
            
        }

        public void Open()
        {
            this.Value = GetMaxValue();
        }

        public void Close()
        {
            this.Value = GetMinValue();
        }

        public void Stop()
        {
            this.Value = GetZeroValue();
        }
    }
}
