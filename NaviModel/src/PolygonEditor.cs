/*
 * Uses the same poll-until-deselected edit cycle as the line editor, but the edited line is a
 * private EDigitizedLine subclass that always reports itself as a loop and colours only the
 * current point.
 */
using System;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    internal class PolygonEditor
    {
        private EPolyDigLine line;

        internal void onEdit(List<EVector3D> controlPoints)
        {
            line = new EPolyDigLine();
            GlobalSingleton.DataModel.GetDigitizedLineManager(true).AddChild(line);
            line.EModel.Name = "Edit";
            line.Select(line);
            if (controlPoints == null || controlPoints.Count == 0)
            {
                line.StartDigitizing();
                return;
            }
            // When the given list passes isLoop, its last entry is removed before use, so five
            // such points reach the line as four; the caller's own list is changed in place.
            if (controlPoints.isLoop())
            {
                controlPoints.RemoveAt(controlPoints.Count - 1);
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
                // A throw from the callback or the removal is swallowed before line is cleared, so
                // the next tick retries.
                try
                {
                    setpoints(line.m_vPointList_cm);
                    line.m_Parent?.RemoveChild(line, ESelectable.RemoveEvents.static_delete);
                    line = null;
                }
                catch (Exception)
                {
                }
            }
        }

        private class EPolyDigLine : EDigitizedLine
        {
            protected override bool setPointColor(int iCur)
            {
                // Only the point at m_nCurrentPoint gets the colour 235,180,0 and a true result;
                // other indices return false without setting a colour.
                if (m_nCurrentPoint == iCur)
                {
                    eGl.glColor((byte)235, (byte)180, (byte)0);
                    return true;
                }
                return false;
            }

            protected override bool isLoop()
            {
                return true;
            }
        }
    }
}
