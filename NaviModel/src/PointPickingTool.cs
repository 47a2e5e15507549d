/*
 * Base class for tools that pick one 3D point per click and pass it in centimetres to execute.
 * Mouse-up takes the model point under the cursor or, if there is none, intersects the mouse ray
 * with a horizontal plane through the camera target.
 */
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.Common.Utils;

namespace NaviModel
{
    public abstract class PointPickingTool : ENMSelectable
    {
        /// <summary>
        /// Every key is reported as handled, and Escape also detaches the tool from input.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                GetDataModel().SetInputListenerToNothing();
            }
            return true;
        }

        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            if (Glp.m_bClicked == false)
            {
                return false;
            }

            EVector3D touchPoint = MouseTouchInfo.Position_cm;

            if (touchPoint == null)
            {
                // no model at mouse position, get point on the water surface.
                EPlane plane = new EPlane(Glp.Camera.TargetENZ_cm, new EVector3D(0, 0, 1));
                touchPoint = plane.rayIntersection(Glp.Camera.MouseRaySource, Glp.Camera.MouseRayDirection, false);
            }

            // If the ray misses the plane as well, the click is left unhandled.
            if (touchPoint == null)
            {
                return false;
            }

            execute(touchPoint);

            return true;
        }

        public abstract void execute(EVector3D p);
    }
}
