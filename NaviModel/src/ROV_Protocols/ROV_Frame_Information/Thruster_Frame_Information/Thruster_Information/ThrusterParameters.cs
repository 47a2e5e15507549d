/*
 * Thruster parameters: A, B and C coefficients plus a dead zone for forward and again for reverse,
 * and a force dead zone. As in any struct, all fields start at zero and assignment copies them.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    struct ThrusterParameters
    {
        public double ForwardA;
        public double ForwardB;
        public double ForwardC;
        public double ForwardDeadZone;
        public double ReverseA;
        public double ReverseB;
        public double ReverseC;
        public double ReverseDeadZone;
        public double ForceDeadzone;

    }
}
