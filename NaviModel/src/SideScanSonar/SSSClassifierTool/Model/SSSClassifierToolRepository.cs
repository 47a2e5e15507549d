/*
 * Gives the side-scan sonar classifier tool its event data: the active event collection, every
 * event collection in the global data model, and current-event and enumerator slots.
 */
using System.Collections.Generic;
using NaviModel.Event;
using NaviModel.SideScanSonar.SSSClassifierTool.Model;
using NaviModel.ProjectTree;

namespace NaviModel.SideScanSonar.SSSClassifierTool.Model
{
    /// <summary>
    /// MVP Model for the SSSClassifierTool.
    /// </summary>
    public class SssClassifierToolRepository : ISssClassiferToolRepository
    {
        public EventCollection ActiveEventCollection
        {
            get
            {
                // Read again on every get instead of stored, so it follows EventManager's current
                // child.
                return EventManager.ActiveChild;
            }
        }
        public Event.Event CurrentEvent { get; set; }
        public IEnumerator<Event.Event> EventsEnumerator { get; set; }

        public List<EventCollection> GetEventCollections()
        {
            return GlobalSingleton.DataModel.getSelectables<EventCollection>();
        }
    }
}
