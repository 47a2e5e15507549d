/*
 * Links one light instrument to on/off and 0–100 brightness settings and pushes each change to the
 * instrument through SetLight and Illuminate. The constructor reads the instrument's current value
 * to set up that state. Name and InUse read and write straight through to the instrument.
 */
using PrisaVex.WpfControlLibrary.Utilities;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;


namespace NaviModel.ROV_Protocols.Joystick_Information
{
    public class ROVLight : NotifyProperyChangedBase
    {
        #region Variables

        bool lightOn = true;
        BlueROVLightInstrument Instrument;

        public string Name { 
            get => Instrument.Name;
            set => Instrument.Name = value;
        }

        public bool LightOn {
            get => lightOn;
            set
            {
                // SetLight runs on every assignment, even when the value has not changed, so the
                // instrument is told again.
                SetProperty(ref lightOn, value);

                SetLight();
            }
        }

        public bool InUse
        {
            get => Instrument.InUse;
            set => Instrument.InUse = value;
        }

        double brightnessPercentage = 100;

        public double BrightnessPercentage
        {
            get => brightnessPercentage;
            set
            {
                // Out-of-range input is clamped rather than rejected, so 150 is stored as 100 and
                // -5 as 0.
                var validValue = Utility.Clamp(value, 0, 100);

                SetProperty(ref brightnessPercentage, validValue);

                SetLight();
            }
        } // 0 - 100

        #endregion

        internal ROVLight(BlueROVLightInstrument instrument)
        {
            Instrument = instrument;
            InUse = instrument.InUse;

            // A value at the instrument's minimum means the light is off. Brightness is reset to
            // 100 so turning it on later gives full output. Each assignment here calls SetLight,
            // so the instrument is illuminated twice while being built.
            if(instrument.Value == instrument.GetMinValue())
            {
                LightOn = false;
                BrightnessPercentage = 100;
            }
            else
            {
                LightOn = true;
                BrightnessPercentage = GetPercentage(instrument.Value, instrument.GetMinValue(), instrument.GetMaxValue());
            }
        }

        #region Methods

        public void SetLight()

        {
            // When the light is off, the zero value is sent, not the minimum value.
            double value = Instrument.GetZeroValue();

            if (LightOn)
                value = GetValueFromPercentage(BrightnessPercentage, 
                                              Instrument.GetMinValue(), 
                                              Instrument.GetMaxValue());

            Instrument.Illuminate(value);
        }

        private double GetValueFromPercentage(double input, 
                                              double minimum, 
                                              double maximum)
        {
            // This maps 0–100 linearly onto minimum–maximum: with 1100 and 1900, 50 gives
            // 800/100*50+1100 = 1500.
            return (maximum - minimum) / (101 - 1) * input + minimum;
        }

        private double GetPercentage(double input, double minimum, double maximum)
        {
            // This is the inverse of GetValueFromPercentage: with 1100 and 1900, 1500 gives
            // 400/800*100 = 50.
            return ((input - minimum) / (maximum - minimum)) * 100.0;
        }
        #endregion
    }
}
