/*
 * Drives a stepped instrument's value as a camera tilt. Absolute moves, single-step moves and
 * repeat moves all write the inherited Value, and each move records its direction in tiltUp so
 * that the parameterless Tilt can repeat the last direction. Step size and centre come from
 * subclass overrides.
 */
using System;
using Alvetro.MGeodesy;


using NaviModel.ROV_Protocols.ROV_Frame_Information;




namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    abstract class BaseCameraInstrument :BaseStepInstrument
    {
        public bool UseSmoothTilt = false;
        /// <summary>
        /// Holds the direction of the last move; only the parameterless Tilt reads it to repeat
        /// that move.
        /// </summary>
        private bool tiltUp = false; 
        public BaseCameraInstrument(string name, int id) : base(name, id)
        {
        }

        public BaseCameraInstrument() : base()
        {
        }
        

        public void Tilt(Double amount)
        {
            // Up means moving the same way as the step: with a step of -5, going from 1500 to 1400
            // gives -100 * -5 = 500, so this counts as up.
            if ((amount - this.Value) * GetStepValue() > 0)
            {
                tiltUp = true;
            }
            else
            {
                tiltUp = false;
            }
            this.Value = amount;
        }

        public void Tilt()
        {
            if (tiltUp)
                this.TiltUp();
            else
                this.TiltDown();
        }

        public void Tilt(bool up)
        {
            if(up)
                this.TiltUp();
            else
                this.TiltDown();
        }

        public void TiltUp()
        {
            this.Value += GetStepValue();
            tiltUp = true;
        }

        public void TiltDown()
        {
            this.Value -= GetStepValue();
            tiltUp = false; 
        }

        public void Centre()
        {
            this.Value = GetZeroValue(); 
        }
    }
}
