/*
 * Surface contract: sets DTM z values on a point list, gives a name, type and bounding box, builds
 * iteration data for a boundary, and reports characteristics and the optimal sampling size.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
    public interface ISomeSurface
    {
        /// <summary>
        /// Returns nothing, so results go into the passed list.
        /// </summary>
        void getDTMZ(List<EVector3D> v);
        string getName();
        EBoundingBox getBoundingBox();
        string GetModelCharacteristics(EPolygon2D boundary, IterateData itd, double dBoundaryArea_m, progressCallback cb);
        string getTypeName();
        IterateData GetIterateData(EPolygon2D boundary);
        int getOptimalSamplingSize();
    }
}
