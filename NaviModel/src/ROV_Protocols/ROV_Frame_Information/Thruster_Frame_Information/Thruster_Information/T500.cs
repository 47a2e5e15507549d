using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// T500, the larger Blue Robotics type the frame files name. Its ratings are the program's own figures (no measurement of it is in the
    /// program).
    /// </summary>
    class T500 : RatedThruster
    {
        public T500(int channel, SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude,
            bool incorrectWiring = false) : base(channel, spinDirection, position, attitude, incorrectWiring)
        {
        }

        public T500()
        {
        }

        protected override double ForwardMax_N => 158;

        protected override double ReverseMax_N => 121;

        protected override double PropellerDiameter_m => 0.130;

        public override string GetTypeName()
        {
            return "T500";
        }
    }
}
