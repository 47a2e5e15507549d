using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Tool that applies an operation on a circle around the mouse position.
    /// </summary>
    abstract class CircleTool : ENMSelectable
    {
        public CircleTool()
        {
            // Starting radius is 5% of the camera distance, so the circle scales with zoom.
            radius_cm = GlobalSingleton.glp.Camera.CameraDistance_cm * 0.05;
        }

        /// <summary>
        /// Escape key immediately cancels the procedure and resets only the input listener.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                GetDataModel().SetInputListenerToNothing();
                return true;
            }
            // Other keys are not consumed by this base tool.
            return false;
        }

        /// <summary>
        /// Draws transparent circle around marked position.
        /// </summary>
        /// <param name="Glp"></param>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            BaseSurvey sur = GetDataModel().GetSurvey();
            if (sur == null)
            {
                return;
            }

            // With no terrain under the mouse there is no circle to draw.
            EVector3D ENZ_cm = MouseTouchInfo.Position_cm;
            if (ENZ_cm == null)
            {
                return;
            }

            sur.drawFastSurfaceCircle(ENZ_cm.x, ENZ_cm.y, radius_cm, 30, Glp, null, double.NaN);
        }

        /// <summary>
        /// SHIFT + mouse wheel changes the radius_cm.
        /// </summary>
        /// <param name="Glp"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
        {
            // Without Shift the wheel is left to the camera.
            if ((Control.ModifierKeys & Keys.Shift) == 0)
            {
                return false;
            }

            this.radius_cm *= Alvetro.Utils.EUtil.getMouseWheelScale(e, 1);
            // Keeps the radius between 10 cm and 10000 cm (100 m).
            if (radius_cm < 10)
            {
                radius_cm = 10;
            }
            if (radius_cm > 10000)
            {
                radius_cm = 10000;
            }
            return true;
        }

        /// <summary>
        /// A click applies the tool to the circle around the clicked position.
        /// </summary>
        /// <returns></returns>
        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            // Only a click counts, so releasing the mouse after a drag does nothing.
            if (!Glp.m_bClicked)
            {
                return false;
            }

            BaseSurvey sur = GetDataModel().GetSurvey();
            if (sur == null)
            {
                // With no survey the event is still consumed so no other handler acts on it.
                return true;
            }

            EVector3D ENZ_cm = MouseTouchInfo.Position_cm;
            if (ENZ_cm == null)
            {
                return false;
            }

            // The circle is built from 30 segments.
            List<EVector3D> circle = sur.getSurfaceCircle(ENZ_cm.x, ENZ_cm.y, radius_cm, 30, Glp, true, 100000);
            execute(circle);
            return true;
        }

        protected abstract void execute(List<EVector3D> circle);
        protected double radius_cm;
    }
}
