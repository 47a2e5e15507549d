/*
 * Tool that sends clicks on one target object to a callback as a position in metres, and marks the
 * cursor green when over the target and red elsewhere. `Enable` installs it as input listener and
 * manipulator and turns off left-mouse rotation so left clicks reach it. `Disable`, which Escape
 * also triggers, turns both mouse rotations back on and removes the tool.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Pointcloud;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    public class PointClickTool : ENMSelectable, ITool
    {
        ENMSelectable target;
        Action<EVector3D> actOnClick;

        public bool IsEnabled { get; set; }

        public PointClickTool(ENMSelectable target, Action<EVector3D> actOnClick)
        {
            this.target = target;
            this.actOnClick = actOnClick;
        }

        public void Disable()
        {
            if (GlobalSingleton.glp != null && GlobalSingleton.glp.Camera != null)
            {
                GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;
                GlobalSingleton.glp.Camera.m_bRightMouseRotation = true;
            }
            GetDataModel().SetManipulator(null);
            GetDataModel().SetInputListenerToNothing();
            IsEnabled = false;
        }
        public void Enable()
        {
            GlobalSingleton.DataModel.SetInputListener(this, this, null);
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = false;
            GetDataModel().SetManipulator(this);
            IsEnabled = true;
        }

        /// <summary>
        /// A left click counts only when the hit object is the target; the hit position in cm is
        /// scaled by 0.01 to metres. Every mouse press reports true.
        /// </summary>
        public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                EVector3D pos = MouseTouchInfo.Position_cm;
                ENMSelectable sel = MouseTouchInfo.Selectable;
                if (pos != null && target == sel)
                {
                    actOnClick(pos * 0.01);
                }
            }
            return true;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                Disable();
            }
            return true;
        }

        public override void DrawGL(GLParameters Glp)
        {
            EVector3D pos = MouseTouchInfo.Position_cm;
            ENMSelectable sel = MouseTouchInfo.Selectable;
            if (pos != null)
            {
                if (target == sel)
                    Glp.DrawSphereManip(pos, 1, Color.Green);
                else
                    Glp.DrawSphereManip(pos, 1, Color.Red);
            }

        }


    }
}
