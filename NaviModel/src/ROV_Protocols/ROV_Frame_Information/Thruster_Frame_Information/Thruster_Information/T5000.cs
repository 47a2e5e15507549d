using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// T5000, the main propulsion thruster of the Flappy frame, linked to a flap. Its ratings are the program's own figures (no measurement of it is in the
    /// program).
    /// </summary>
    class T5000 : RatedThruster
    {
        public T5000(int channel, SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude,
            bool incorrectWiring = false) : base(channel, spinDirection, position, attitude, incorrectWiring)
        {
        }

        public T5000()
        {
        }

        protected override double ForwardMax_N => 500;

        protected override double ReverseMax_N => 400;

        protected override double PropellerDiameter_m => 0.200;

        public override string GetTypeName()
        {
            return "T5000";
        }
    }
}
