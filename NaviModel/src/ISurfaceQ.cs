/*
 * Surface query that sets DTM z values on cm points and gives its cell size.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
    public interface ISurfaceQ
    {
        void getDTMZ(List<EVector3D> v_cm);
        int GetCellsize();
    }
}
