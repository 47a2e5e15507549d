/*
 * A light driven by values from 800 to 2200 that rests at the minimum of 800. With a step of 200,
 * it has eight levels from 800 to 2200. It adds a light number and an in-use flag, which are
 * serialized after the base fields.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    /// <summary>
    /// This instrument is used for BlueRov lights, this instrument is
    /// using PWM control signals in the range: 800 - 2200
    /// </summary>
    class BlueROVLightInstrument : BaseLightInstrument
    {
        /// <summary>
        /// The parameterless constructor leaves this false, while the other constructor defaults it
        /// to true.
        /// </summary>
        public bool InUse = false;
        public int LightNumber;

        public BlueROVLightInstrument(string name, int id, int lightNumber, bool inUse = true) : base(name, id) 
        {
            LightNumber = lightNumber;
            InUse = inUse;
        }

        public BlueROVLightInstrument() : base() { }

        public override double GetStepValue()
        {
            return 200;
        }

        public override double GetZeroValue()
        {
            return 800;
        }

        public override double GetMinValue()
        {
            return 800;
        }

        public override double GetMaxValue()
        {
            return 2200;
        }

        public override string GetTypeName()
        {
            return "BlueROVLightInstrument";
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref LightNumber, "LightNumber", 1);
            // When the keys are absent on loading, the light number becomes 1 and InUse becomes
            // true.
            ser.SerializeBool(ref InUse, "InUse", true);
        }
    }

}
