/*
 * Exposes the pointer position and the horizontal-plane hit on the target through
 * IMouseTouchInfoWrapper by forwarding each call to the static MouseTouchInfo.
 */
using CaltaTec;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;

namespace NaviModel
{
    public class MouseTouchInfoWrapper : IMouseTouchInfoWrapper
    {
        public EVector3D PositionAlways_cm
        {
            get
            {
                return MouseTouchInfo.PositionAlways_cm;
            }
        }

        public EVector3D GetHorizontalPlaneHitOnTarget()
        {
            return MouseTouchInfo.GetHorizontalPlaneHitOnTarget();
        }
    }
}
