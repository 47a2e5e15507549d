/*
 * Accepts lists of 3D points and hands back a point list.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel.NaviScan.Instruments
{
    interface IGridder
    {
        void addPoints(List<EVector3D> pts);

        List<EVector3D> getPoints();
    }
}
