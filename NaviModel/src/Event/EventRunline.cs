/*
 * Lets the user assign a runline to one event, or to all events of an event type or collection,
 * and reports which runline those events use. SetRunline lists every runline in the data model in
 * a selection dialog. For a single event it preselects the runline that GetNearestRunline finds
 * closest on the horizontal plane. On OK it applies the chosen runline to each affected event.
 * getRunlineDisplayValue reduces the events' runlines to one label: a name, "Default" for events
 * without a runline, "Many Runlines" when they differ, or "none" when there are no events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.Runline;

namespace NaviModel.Event
{
    class EventRunline
    {
        /// <summary>
        /// Allow user to select a runline for setting the runline variable for the selectables event(s).
        /// </summary>
        /// <param name="sel"></param> Event or EventCollection or EventType.
        public static void SetRunline(ENMSelectable sel)
        {
            NMRunline nearestRunline = null;
            // Only a single Event gets a nearest-runline preselection; for other selectables ev
            // stays null and the dialog opens on row 0.
            var ev = sel as Event;
            if (ev != null)
            {
                nearestRunline = GetNearestRunline(ev);
            }
            else
                ev = null;

            List<NMRunline> vRunlines = GlobalSingleton.DataModel.getSelectables<NMRunline>();

            if (!vRunlines.Any())
            {
                EMessageBox.ShowWarning("No runlines found", "Pick a runline");
                return;
            }
            List<int> selected = new List<int> { 0 };
            if (nearestRunline != null)
            {
                // If the nearest runline is not in vRunlines, IndexOf returns -1 and that value is
                // passed as the selection.
                int selectedIndex = vRunlines.IndexOf(nearestRunline);
                selected = new List<int> { selectedIndex };
            }
            // Rows keep the order of vRunlines, so the dialog's selectedIndex indexes straight
            // back into vRunlines when the choice is applied.
            List<List<string>> rows = vRunlines.Select(o => new List<string> { o.EModel.Name }).ToList();
            var ofrm = new ListSelectWindow(new List<string> { "Name" }, rows, false, "Select Runline", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, selected);
            if (ofrm.ShowDialog() != DialogResult.OK)
                return;

            List<Event> evs = new List<Event>();
            // EventCollection is tested before EventType, so a selectable matching both takes the
            // collection branch and its own GetEvents.
            var eventCollection = sel as EventCollection;
            if (eventCollection != null)
            {
                evs = eventCollection.GetEvents();
            }
            else
            {
                var eventType = sel as EventType;
                if (eventType != null)
                {
                    evs = eventType.GetEvents();
                }
                else if (ev != null)
                {
                    evs.Add(ev);
                }
            }
            // Every gathered event gets the same runline; if sel is none of the three types, evs
            // is empty and nothing changes.
            foreach (var e in evs)
            {
                e.SetRunline(vRunlines[ofrm.selectedIndex]);
            }


        }
        /// <summary>
        /// Get runline that is closest to an event.
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        public static NMRunline GetNearestRunline(Event ev)
        {
            NMRunline nearestRunline = null;
            double nearestSqDist = double.MaxValue;
            
            // The null-conditional chain yields null when the data model or runline manager is
            // missing, and the method then returns null.
            var runlines = GlobalSingleton.DataModel
                ?.GetRunlineManager(false)
                ?.getSelectables<NMRunline>();
            if (runlines == null)
                return null;

            // With exactly one runline it is returned even when its polyline has no touch tree or
            // the projection fails, because the loop only replaces it on a valid hit.
            if (runlines.Count == 1)
                nearestRunline = runlines.First();

            // Runlines without a polyline or touch tree are skipped, and a null event skips all of
            // them.
            foreach (NMRunline runline in runlines.Where(r => r.m_Polyline3D?.m_TouchTree != null && ev != null))
            {
                // b is a segment index and dist_u a fraction along that segment, as the
                // interpolation below uses them; with points (0,0) and (10,0) and dist_u 0.3 the
                // projected point is (3,0).
                runline.m_Polyline3D.m_TouchTree
                    .FindNearestAlong(ev.Location_m, null, out int b, out double dist_u);
                // The guard keeps b+1 inside the point list and drops NaN fractions, so invalid
                // hits never replace the current best.
                if (0 <= b && b < runline.m_Polyline3D.m_vPoints.Count - 1 && !double.IsNaN(dist_u))
                {
                    var line_point = (runline.m_Polyline3D.m_vPoints[b + 1] - runline.m_Polyline3D.m_vPoints[b]) * dist_u + runline.m_Polyline3D.m_vPoints[b];
                    // Squared horizontal distance ignores height and needs no square root, since
                    // only the ordering matters.
                    var dist = (line_point).squaredHorizontalDistance(ev.Location_m);
                    if (dist < nearestSqDist)
                    {
                        nearestSqDist = dist;
                        nearestRunline = runline;
                    }
                }
            }
            // Null when there are several runlines and none gave a valid hit.
            return nearestRunline;
        }
        /// <summary>
        /// Get display value for Runline button.
        /// </summary>
        /// <param name="sel"></param>
        /// <returns></returns>
        public static string getRunlineDisplayValue(ENMSelectable sel)
        {
            List<Event> evs = new List<Event>();
            // A single event reports its own runline name, or "Default" when it has none.
            if (sel is Event ev)
            {
                if (ev.runline == null)
                    return "Default";
                else
                    return ev.runline.EModel.Name;
            }
            if (sel is EventType eventType)
            {
                evs = eventType.GetEvents();
            }
            if (sel is EventCollection eventCollection)
            {
                evs = eventCollection.GetEvents();
            }
            // Events without a runline count as "Default", so a mix of default and one named
            // runline gives "Many Runlines".
            List<string> lstTracklineNames = evs.Select(o => o.runline?.EModel.Name ?? "Default").Distinct().ToList();
            // "none" only when no events were gathered, e.g. an empty type or collection, or a
            // selectable of another type.
            if (lstTracklineNames.Count == 0)
                return "none";
            if (lstTracklineNames.Count() > 1)
                return "Many Runlines";
            return lstTracklineNames.First();
        }
    }
}
