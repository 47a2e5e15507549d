/*
 * Treats a stepped instrument's value as light intensity. On and off jump to the subclass's max
 * and min, Illuminate sets any value directly, and Brighten and Dim move by one step.
 */
using System;
using Alvetro.MGeodesy;


using NaviModel.ROV_Protocols.ROV_Frame_Information;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    abstract class BaseLightInstrument: BaseStepInstrument
    {

        public BaseLightInstrument(string name, int id) : base(name, id)
        {
        }

        public BaseLightInstrument() : base()
        {
        }

        
        public void Turn(bool on)
        {
            if (on)
                this.TurnOn();
            else
                this.TurnOff();
        }

        public void TurnOn()
        {
            this.Value = this.GetMaxValue(); 
        }

        public void TurnOff()
        {
            this.Value = this.GetMinValue();
        }

        /// <summary>
        /// Writes the value as given, with no min or max applied in this method.
        /// </summary>
        public void Illuminate(Double value)
        {
            this.Value = value; 
        }

        public void Brighten()
        {
            this.Value += GetStepValue();
        }
        public void Dim()
        {
            this.Value -= GetStepValue();
        }
    }
}
