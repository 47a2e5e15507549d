/*
 * Sets the gripper range to 1450 to 1550 with a zero of 1500; the base class supplies the step
 * size and the gripper actions.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    class BlueROVManipulatorInstrument : BaseGripperInstrument
    {
        public BlueROVManipulatorInstrument(string name, int id) : base(name, id)
        {

        }

        public BlueROVManipulatorInstrument() : base()
        {
        }

        public override Double GetZeroValue()
        {
            return 1500;
        }

        public override Double GetMinValue()
        {
            return 1450;
        }

        public override Double GetMaxValue()
        {
            return 1550;
        }

        /// <summary>
        /// Returns the class name as the type name string.
        /// </summary>
        public override string GetTypeName()
        {
            return "BlueROVManipulatorInstrument";
        }
    }
}
