/*
 * Both directions throw NotSupportedException carrying the name that nameFromOpCode gives for
 * 9613, so any conversion using this method fails at its first projection call.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    class Nadcon : CoordinateOperationMethod
    {
        // 9613 is listed as unsupported (nameFromOpCode): no grid shift is applied.
        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            throw new System.NotSupportedException(nameFromOpCode(9613));
        }

        public override EVector3D projectBackward(EVector3D v)
        {
            throw new System.NotSupportedException(nameFromOpCode(9613));
        }
    }
}
