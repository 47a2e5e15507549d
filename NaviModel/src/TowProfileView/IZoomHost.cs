/*
 * Contract that a zoom component queries for two bounding values, a list of objects and seafloor
 * vertices.
 */
using System.Collections.Generic;

using Alvetro.Common.MGeometry;

namespace NaviModel.TowProfileView
{
    internal interface IZoomHost
    {
        double getKp0();
        double getKp1();
        List<Kpz> getObjects();
        EVector2D[] getSeafloor();
    }
}
