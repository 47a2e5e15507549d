/*
 * Fixes the camera tilt range at 1100 to 1900 around a centre of 1500, moving by 5 for each step.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    class BlueROVCameraInstrument: BaseCameraInstrument
    {

        public bool StabilizationOn = false;
        public BlueROVCameraInstrument(string name, int id) : base(name, id)
        {
        }

      

        public BlueROVCameraInstrument() : base()
        {
        }

        /// <summary>
        /// The step is negative, so TiltUp lowers the value: from 1500 it goes to 1495, and
        /// TiltDown goes to 1505.
        /// </summary>
        public override double GetStepValue()
        {
            return -5;
        }

        public override Double GetZeroValue()
        {
            return 1500;
        }

        public override Double GetMinValue()
        {
            return 1100;
        }

        public override Double GetMaxValue()
        {
            return 1900;
        }



        public override string GetTypeName()
        {
            return "BlueROVCameraInstrument";
        }

    }
}
