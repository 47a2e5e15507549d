using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    /// <summary>
    /// Adds a constant lon/lat offset forward and subtracts it backward; z is untouched.
    /// </summary>
    public class Geographic2Doffsets : CoordinateOperationMethod
    {
        EVector3D offset;
        public Geographic2Doffsets(List<opParam> pars)
        {
            // Codes 8601 and 8602 give the latitude and longitude offsets, each 0 when absent,
            // placed as x from 8602 and y from 8601.
            offset = new EVector3D(getOPValue(pars, 8602, 0),
                getOPValue(pars, 8601, 0),
                0);
        }

        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            return lonLat_deg + offset;
        }

        public override EVector3D projectBackward(EVector3D v)
        {
            return v - offset;
        }
    }
}
