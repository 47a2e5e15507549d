/*
 * Turns VehicleEvent samples into point events inside an event collection named with a "DDS"
 * prefix, under an event type named "Vehicle Event". Both objects are looked up by name prefix and
 * created if missing. This happens in the constructor and again on the first timer tick, because
 * samples are dropped until m_Initialized is set. Each accepted sample becomes a PointEvent at its
 * x, y, z position, added through MF_BeginInvoke, followed by a view refresh.
 */
using System.Linq;
using IDL.ALVETRO.Status;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.DDS.Subscribers;

public class DDSEventSub : RenriNixDDSSubscriberNode<VehicleEvent>
{
    /// <summary>
    /// Collection that receives the events, found by a "DDS" name prefix or created.
    /// </summary>
    private Event.EventCollection m_EventCollection;
    private Event.EventType m_EventType;

    /// <summary>
    /// Set only in OnTimer; until then OnDataAvailable drops every sample.
    /// </summary>
    private bool m_Initialized = false;

    public DDSEventSub()
    {
    }

    /// <summary>
    /// Finds or creates the collection and event type and makes the collection the active child of
    /// the event manager. m_Initialized stays false, so the lookup repeats on the first timer tick.
    /// </summary>
    public DDSEventSub(EMWCore.Interfaces.IDDSNode node, string topicName) : base(node, topicName, "Vehicle Event")
    {
        var emgr = GlobalSingleton.DataModel.GetEventManager(true);
        m_EventCollection = emgr.getChildren<Event.EventCollection>().FirstOrDefault(o => o.EModel.Name.StartsWith("DDS")) ?? emgr.AddNewEventCollection("DDS", true);
        m_EventType = m_EventCollection.getChildren<Event.EventType>().FirstOrDefault(o => o.EModel.Name.StartsWith("Vehicle Event")) ?? m_EventCollection.AddEventType("Vehicle Event");
        NaviModel.ProjectTree.EventManager.ActiveChild = m_EventCollection;
        Start();
    }

    public override bool OnTimer(int ticks)
    {
        // Repeats the find-or-create once, so objects restored from a saved project also get their
        // collection and type; later ticks skip this block.
        if (!m_Initialized)
        {
            var emgr = GlobalSingleton.DataModel.GetEventManager(true);
            m_EventCollection = emgr.getChildren<Event.EventCollection>().FirstOrDefault(o => o.EModel.Name.StartsWith("DDS")) ?? emgr.AddNewEventCollection("DDS", true);
            m_EventType = m_EventCollection.getChildren<Event.EventType>().FirstOrDefault(o => o.EModel.Name.StartsWith("Vehicle Event")) ?? m_EventCollection.AddEventType("Vehicle Event");
            NaviModel.ProjectTree.EventManager.ActiveChild = m_EventCollection;
            m_Initialized = true;
        }
        return base.OnTimer(ticks);
    }

    protected override void OnDataAvailable(VehicleEvent data)
    {
        // Samples that arrive before the first timer tick are returned without being counted or
        // disposed.
        if (!m_Initialized)
            return;

        m_FreqCalc.RegisterPackageArrived();

        var position = data.position();

        // The description and position are copied into a new PointEvent here, before the sample is
        // disposed below.
        var pev = new Event.PointEvent(data.description().to_string(), new EVector3D(position.x(), position.y(), position.z()));

        // Only the insertion into the event type is queued through MF_BeginInvoke; building the
        // event happens on the calling thread.
        GlobalSingleton.MF_BeginInvoke(() =>
        {
            m_EventType.AddEventNoLog(pev);
        });

        GlobalSingleton.updateAllViews();

        data.Dispose();
    }

    public override void Serialize(ESerializer ser)
    {
        base.Serialize(ser);
        // Loading restarts listening; the event objects are resolved later on the first timer
        // tick.
        if (ser.IsSaving())
        {
            return;
        }
        Start();
    }
}
