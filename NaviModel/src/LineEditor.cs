/*
 * Runs one line edit at a time: onEdit creates and selects a digitized line, either empty for
 * fresh digitizing or preloaded with points, and a periodic onTimer call waits until the user
 * deselects it, then hands its points to the callback and deletes it.
 */
using System;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    internal class LineEditor
    {
        private EDigitizedLine line;

        internal void onEdit(List<EVector3D> controlPoints)
        {
            line = new EDigitizedLine();
            GlobalSingleton.DataModel.GetDigitizedLineManager(true).AddChild(line);
            line.EModel.Name = "RouteEdit";
            line.Select(line);
            if (controlPoints == null || controlPoints.Count == 0)
            {
                line.StartDigitizing();
                return;
            }
            line.m_vPointList_cm = controlPoints;
            line.UpdateSortedLists(null);
        }

        public List<EVector3D> getEditLine()
        {
            return line?.m_vPointList_cm;
        }

        public void onTimer(Action<List<EVector3D>> setpoints)
        {
            if (line is null)
            {
                return;
            }
            if (!line.IsSelected())
            {
                try
                {
                    setpoints(line.m_vPointList_cm);
                    // An exception from the callback or the removal is discarded before line is
                    // cleared, so the next tick tries again.
                    line?.m_Parent?.RemoveChild(line, ESelectable.RemoveEvents.static_delete);
                    line = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
