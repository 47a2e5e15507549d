/*
 * Both directions return the input vector as given, z included, so this step changes no coordinate
 * at all.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    public class _3Dto2D : CoordinateOperationMethod
    {
        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            return lonLat_deg;
        }

        public override EVector3D projectBackward(EVector3D v)
        {
            return v;
        }
    }
}
