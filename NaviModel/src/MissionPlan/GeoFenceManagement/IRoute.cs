/*
 * Route identified by a Guid, exposing its points and SetOG_DEBUG.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    public interface IRoute
    {
        Guid GetGuid();

        IList<EVector3D> GetRoutePoints();

        void SetOG_DEBUG();
    }
}
