/*
 * Behaviour that yields its geometry as a list of points in metres.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.Behaviors
{
    public interface IMobulaBehavior
    {
        List<EVector3D> GetPoints_m();
    }
}
