/*
 * Lets the user assign a trackline to one event, or to all events of an event type or collection,
 * and reports which trackline those events use. It follows the same dialog-then-apply flow as the
 * runline setter. For a single event, the preselected row is the trackline that getTimeForPosition
 * reports for the event location. getTrackDisplayValue collapses the events' tracklines to a name,
 * "Default", "Many Tracks" or "none".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils; 

namespace NaviModel.Event
{
    class EventTrack
    {
        /// <summary>
        /// Allow user to select a trackline for setting the trackline variable for the selectables event(s).
        /// </summary>
        /// <param name="sel"></param> Event or EventCollection or EventType.
        public static void SetTrack(ENMSelectable sel)
        {
            TrackLine nearestTrackline = null;
            var ev = sel as Event;
            if (ev != null)
            {
                // The location is scaled by 100 before the lookup; only the trackline out value is
                // used, and the returned time is discarded.
                GlobalSingleton.DataModel.getTimeForPosition(ev.Location_m * 100, out nearestTrackline);
            }
            else
                ev = null;
            List<TrackLine> vTrackLines = GlobalSingleton.DataModel.getSelectables<TrackLine>();
            if (!vTrackLines.Any())
            {
                EMessageBox.ShowWarning("No tracks found", "Pick a track");
                return;
            }
            List<int> selected = new List<int> { 0 };
            if (nearestTrackline != null)
            {
                // A nearest trackline missing from vTrackLines gives IndexOf -1, which is passed
                // on as the selection.
                int selectedIndex = vTrackLines.IndexOf(nearestTrackline);
                selected = new List<int> { selectedIndex };
            }
            // Row order matches vTrackLines, so ofrm.selectedIndex maps directly back to the
            // chosen trackline.
            List<List<string>> rows = vTrackLines.Select(o => new List<string> { o.EModel.Name }).ToList();
            var ofrm = new ListSelectWindow(new List<string> { "Name" }, rows, false, "Select Track", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, selected);
            if (ofrm.ShowDialog() != DialogResult.OK)
                return;

            List<Event> evs = new List<Event>();
            // The collection branch is tried before the event type branch, so a selectable that is
            // both uses the collection's events.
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
            // Each gathered event gets the same trackline; an unmatched selectable leaves evs
            // empty and changes nothing.
            foreach (var e in evs)
            {
                e.SetTrackLine(vTrackLines[ofrm.selectedIndex]);
            }
        }


        /// <summary>
        /// Get display name for property time
        /// </summary>
        /// <param name="sel"></param>
        /// <returns></returns>
        public static string getTrackDisplayValue(ENMSelectable sel)
        {
            List<Event> evs = new List<Event>();
            if (sel is Event ev)
            {
                if (ev.trackline == null)
                    return "Default";
                else
                    return ev.trackline.EModel.Name;
            }
            if (sel is EventType eventType)
            {
                evs = eventType.GetEvents();
            }
            if (sel is EventCollection eventCollection)
            {
                evs = eventCollection.GetEvents();
            }
            // Events without a trackline are named "Default" before Distinct, so one default and
            // one named trackline count as two.
            List<string> lstTracklineNames = evs.Select(o => o.trackline?.EModel.Name ?? "Default").Distinct().ToList();
            if (lstTracklineNames.Count == 0)
                return "none"; // Only used when selectable object is an empty event collection. TrackLine button is disabled in this case.
            if (lstTracklineNames.Count() > 1)
                return "Many Tracks";
            return lstTracklineNames.First();
        }

    }
}
