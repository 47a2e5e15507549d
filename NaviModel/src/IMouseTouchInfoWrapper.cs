/*
 * Pointer position wrapper. The _cm suffix marks the position's unit, and it also offers a
 * horizontal-plane hit on the target.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public interface IMouseTouchInfoWrapper
    {
        EVector3D PositionAlways_cm { get; }
        EVector3D GetHorizontalPlaneHitOnTarget();
    }
}
