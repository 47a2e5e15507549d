/*
 * Returns the USBL mounting point transformed by the inverse of the true vehicle pose,
 * dehomogenised to three coordinates.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    class USBLGT : GtSensor
    {
        public EMatrix pos_auv { get; private set; }
        public USBLGT(EMatrix pos_auv)
        {
            this.pos_auv = pos_auv;
        }

        public EMatrix Measure(EMatrix gtH_auv_world)
        {
            return (SE3.invH(gtH_auv_world)* pos_auv.homogeneous()).hnormalized();
        }
    }
}
