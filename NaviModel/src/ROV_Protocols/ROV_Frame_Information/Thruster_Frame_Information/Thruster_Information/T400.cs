using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// T400, the smaller thruster of the Flappy frame. Its ratings are the program's own figures (no measurement of it is in the
    /// program).
    /// </summary>
    class T400 : RatedThruster
    {
        public T400(int channel, SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude,
            bool incorrectWiring = false) : base(channel, spinDirection, position, attitude, incorrectWiring)
        {
        }

        public T400()
        {
        }

        protected override double ForwardMax_N => 100;

        protected override double ReverseMax_N => 80;

        protected override double PropellerDiameter_m => 0.090;

        public override string GetTypeName()
        {
            return "T400";
        }
    }
}
