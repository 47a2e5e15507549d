/*
 * Describes an empty instrument slot: zero, min and max are the same value, and the step is 0.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    class BlueROVNoInstrument: BaseStepInstrument
    {
        public BlueROVNoInstrument(string name, int id) : base(name, id)
        {
        }

        

        public BlueROVNoInstrument() : base()
        {
        }

        /// <summary>
        /// With a step of 0, adding or subtracting the step leaves the value where it was.
        /// </summary>
        public override Double GetStepValue()
        {
            return 0;
        }

        public override Double GetZeroValue()
        {
            return 65535;
        }

        public override Double GetMinValue()
        {
            return 65535;
        }

        public override Double GetMaxValue()
        {
            return 65535;
        }

        public override string GetTypeName()
        {
            return "BlueROVNoInstrument";
        }

    }
}
