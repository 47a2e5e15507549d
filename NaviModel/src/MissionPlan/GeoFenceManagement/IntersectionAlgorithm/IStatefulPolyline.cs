/*
 * Route piece that reports whether it is the first piece, the last piece or irresolvable.
 */
namespace NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm
{
    public interface IStatefulPolyline : IRoute
    {
        bool IsBeginingPolyline();

        bool IsEndPolyline();

        bool IsIrresolvable();
    }
}
