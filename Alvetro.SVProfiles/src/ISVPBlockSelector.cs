/*
 * Selects blocks for a profile line, given its 3D points and a width in metres.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    public interface ISVPBlockSelector
    {
        List<ISVPBlock> SelectBlocksFromProfileLine(List<EVector3D> linePoints, double lineWidth_m);
    }
}
