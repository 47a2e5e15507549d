/*
 * Repository for the side-scan classifier tool: the active event collection, a settable current
 * event and event enumerator, and all event collections.
 */
using NaviModel.Event;
using System.Collections.Generic;

namespace NaviModel.SideScanSonar.SSSClassifierTool.Model
{
    public interface ISssClassiferToolRepository
    {
        EventCollection ActiveEventCollection { get; }
        NaviModel.Event.Event CurrentEvent { get; set; }
        IEnumerator<NaviModel.Event.Event> EventsEnumerator { get; set; }
        List<EventCollection> GetEventCollections();
    }
}
