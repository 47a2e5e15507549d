/*
 * Restricts a profile analysis to profiles whose centre lies inside, or outside, the KP ranges of
 * events of one chosen event type. The settings object offers only event types whose link type is
 * Start. It shows a mode combo and, for the selected mode, an event-type combo.
 * FilterPointsBasedOnEvents wraps the incoming set in GetFilteredProfileSet. That wrapper reads
 * each event's KP and its linked event's KP into (start, end) pairs once, when it is built.
 * Enumeration then filters lazily by converting each profile centre to a KP, while the other
 * members delegate to the wrapped set.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using NaviModel.Event;
using static NaviModel.Event.DynamicEventData;
using NaviModel.ProjectTree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.CrossProfileAnalyzers
{
    public class EventRestrictionSettings : Host
    {
        /// <summary>
        /// Mode selector bound to the first combo: 0 means the in-range label, 1 the outside label,
        /// following the order of the list passed to that combo.
        /// </summary>
        int index = 0;
        List<EventType> _eventTypes = null;

        private EventType _inRangeEvent = null, _outSideRangeEvent=null;
        private string _inEventRange;
        private string _outsideEventRange;
        private string _searchFor;

        public EventRestrictionSettings(string searchFor, string inEventArea, string outsideEventArea)
        {
            _searchFor = searchFor;
            _inEventRange = inEventArea;
            _outsideEventRange = outsideEventArea;
            // The type list is computed once here, so event types created later are not offered
            // until a new settings object is made.
            _eventTypes = GlobalSingleton.DataModel.getSelectables<EventType>().Where(x => x.GetLinkType() == Event.Event.LinkType.Start).ToList();
        }

        public virtual void ExposeGui(Handler v)
        {
            v.Section("Event Restriction", false);
            // An empty list only adds a hint label; the combos are still shown, with nothing to
            // choose from.
            if(!_eventTypes.Any())
            {
                v.Label("No linked events types found, event types should be linked for using this functionality");
            }
            v.Combo($"Only search for {_searchFor} in: ", ref index, new List<string> { _inEventRange, _outsideEventRange }, true);
            // Only the event combo for the active mode is shown, although both fields are kept; only
            // the active one is passed to the filter.
            if (index == 0)
            {
                v.Combo(_inEventRange, ref _inRangeEvent, _eventTypes, null, false, null, true, true);
            }
            if (index == 1)
            {
                v.Combo(_outsideEventRange, ref _outSideRangeEvent, _eventTypes, null, false, null, true, true);
            }
           
        }

        public ProfileSet FilterPointsBasedOnEvents(ProfileSet set)
        {
            // Only the selection for the active mode is passed, and the filter applies it if it is not null.
            return new GetFilteredProfileSet(set, index == 0 ? _inRangeEvent : null, index == 1 ? _outSideRangeEvent : null);
        }

        /// <summary>
        /// Profile set view whose enumerations skip profiles failing the KP test, reading through
        /// to the wrapped set for everything else.
        /// </summary>
        public class GetFilteredProfileSet : ProfileSet
        {
            private List<Tuple<double, double>> inEventRange;
            private List<Tuple<double, double>> outsideEventRange;

            ProfileSet _orginalSet;
            /// <summary>
            /// With a null type the matching list stays null, and the filter treats a null list as
            /// not requested.
            /// </summary>
            public GetFilteredProfileSet(ProfileSet input, EventType inEventArea, EventType outsideEventArea)
            {
                _orginalSet = input;

                // One list is shared by both branches, and it is cleared before the outside type's
                // events are read.
                List<Event.Event> events = new List<Event.Event>();
                if(inEventArea != null)
                {
                    // The event type's children are collected through GlobalSingleton.MF_Invoke
                    // before the KP pairs are built from the shared list.
                    GlobalSingleton.MF_Invoke(delegate ()
                    {
                        events.AddRange(inEventArea.m_Children.OfType<Event.Event>());
                    });
                    inEventRange = new List<Tuple<double, double>>();
                    foreach (var i in events)
                    {
                        // Item1 is the event's own KP and Item2 the KP of its linked event, so
                        // each pair spans from a Start event to its partner.
                        inEventRange.Add(new Tuple<double, double>((double)i.GetDynamicData(Event.DynamicEventData.DynamicEventTypes.KP), (double)i.LinkedEvent.GetDynamicData(Event.DynamicEventData.DynamicEventTypes.KP)));
                    }
                }
                if (outsideEventArea != null)
                {
                    events.Clear();
                    GlobalSingleton.MF_Invoke(delegate ()
                    {
                        events.AddRange(outsideEventArea.m_Children.OfType<Event.Event>());
                    });
                    outsideEventRange = new List<Tuple<double, double>>();
                    foreach (var i in events)
                    {
                        outsideEventRange.Add(new Tuple<double, double>((double)i.GetDynamicData(Event.DynamicEventData.DynamicEventTypes.KP), (double)i.LinkedEvent.GetDynamicData(Event.DynamicEventData.DynamicEventTypes.KP)));
                    }
                }
               
            }
            /// <summary>
            /// Counts by enumerating the filtered sequence, so every call does one KP lookup per
            /// profile of the wrapped set.
            /// </summary>
            public int Count()
            {
                return GetSelectedProfiles().Count();
            }

            public int GetIndexForProfileAroundCameraTarget()
            {
                return _orginalSet.GetIndexForProfileAroundCameraTarget();
            }

            /// <summary>
            /// An empty string is returned instead of the wrapped set's id.
            /// </summary>
            public string GetGUID()
            {
                return string.Empty;
            }

            public EProfile GetProfile()
            {
                return _orginalSet.GetProfile();
            }

            public string GetLabel()
            {
                return _orginalSet.GetLabel();
            }

            /// <summary>
            /// Each profile centre is mapped to a KP with GetKp(x, y) and tested against inclusive
            /// bounds. For example, with a pair (100, 250), a centre at KP 180 is kept in the
            /// in-range mode and dropped in the outside mode, and KP 300 goes the other way. A pair
            /// whose Item1 is greater than Item2 never matches. With no type chosen, both lists are
            /// null, include stays false and nothing is yielded.
            /// </summary>
            public IEnumerable<Profile> GetSelectedProfiles()
            {
                foreach (var p in _orginalSet.GetSelectedProfiles())
                {
                    EVector3D cPoint = p.GetProfileCenterPoint_cm();
                    double cpoint = GlobalSingleton.DataModel.GetKp(cPoint.x, cPoint.y);

                    bool include = false;
                    if (inEventRange != null) //if we are looking for data in a event include those that are in an event event
                    {
                        include = inEventRange.Any(x => x.Item1 <= cpoint && x.Item2 >= cpoint); 
                    }
                    // This test runs after the in-range test and overwrites its result, so it
                    // decides whenever both lists exist.
                    if (outsideEventRange != null) //if we are looking for data outside an event include those that are not in an event
                    {
                        include = !outsideEventRange.Any(x => x.Item1 <= cpoint && x.Item2 >= cpoint);
                    }
                    if (include)
                    {
                        yield return p;
                    }
                }
            }

            /// <summary>
            /// The same KP test is applied to the wrapped set's preview window, so fewer than count
            /// profiles can come back.
            /// </summary>
            public IEnumerable<Profile> GetPreviewProfiles(int nStart, int count)
            {
                foreach (var p in _orginalSet.GetPreviewProfiles(nStart, count))
                {
                    EVector3D cPoint = p.GetProfileCenterPoint_cm();
                    double cpoint = GlobalSingleton.DataModel.GetKp(cPoint.x, cPoint.y);

                    bool include = false;
                    if (inEventRange != null) //if we are looking for data in a event include those that are in an event event
                    {
                        include = inEventRange.Any(x => x.Item1 <= cpoint && x.Item2 >= cpoint);
                    }
                    if (outsideEventRange != null) //if we are looking for data outside an event include those that are not in an event
                    {
                        include = !outsideEventRange.Any(x => x.Item1 <= cpoint && x.Item2 >= cpoint);
                    }
                    if (include)
                    {
                        yield return p;
                    }
                }
            }

            /// <summary>
            /// Restrictions are set on the wrapped set, which both enumerations read from.
            /// </summary>
            public void SetRestriction(List<EVector3D> list, double dist)
            {
                _orginalSet.SetRestriction(list, dist);
            }

            public void ResetRestriction()
            {
                _orginalSet.ResetRestriction();
            }
        }
    }
}
