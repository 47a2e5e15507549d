/*
 * Edits a single waypoint: onEdit places and selects a new waypoint, and onTimer, once the user
 * deselects it, reports its position through the callback and deletes it.
 */
using System;
using SelroNor;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    internal class PointEditor
    {
        private Waypoint wp;

        internal void onEdit(EVector3D p)
        {
            if (p is null)
            {
                p = GlobalSingleton.getTargetENZ_cm(new EVector3D());
            }
            wp = new Waypoint();
            GlobalSingleton.DataModel.GetToppingManager(true).AddChild(wp);
            wp.EModel.Name = "Start point";
            // The position is scaled by 0.01 here, e.g. 250 becomes 2.5, while getEditPoint reads
            // it back through GetCenterPositionENZ_cm.
            wp.SetPosition(p * 0.01);
            wp.Select(wp);
            wp.onEdit();
        }

        public EVector3D getEditPoint()
        {
            return wp?.GetCenterPositionENZ_cm();
        }

        public void onTimer(Action<EVector3D> setpoint)
        {
            if (wp is null)
            {
                return;
            }
            if (!wp.IsSelected())
            {
                setpoint(wp.GetCenterPositionENZ_cm());
                wp.m_Parent.RemoveChild(wp, ESelectable.RemoveEvents.static_delete);
                wp = null;
            }
        }
    }
}
