/*
 * Models events attached to a mission behavior, each naming an exit action. BehaviourEvents holds
 * the event list and a mission reference. SaberToothEvents builds one form section per event type,
 * offering a create button when that type is absent and the event's settings plus a Remove button
 * when it is present. SaberToothEvent holds the action and its target (a route reference or a
 * mission name), serializes them and builds an <Event> element. Subclasses supply the event label
 * and append their own parameter elements. SaberToothEventSettings wraps a single event for its
 * form through a weak reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using static Alvetro.Utils.Extensions;

namespace NaviModel
{
    public class SaberToothEventSettings : Host
    {
        /// <summary>
        /// A weak reference does not keep the event alive; once the event is collected, Ev returns
        /// null and ExposeGui draws nothing.
        /// </summary>
        private WeakReference<SaberToothEvent> eRef;
        private SaberToothEvent Ev { get { SaberToothEvent result; if (!eRef.TryGetTarget(out result)) return null; return result; } }
        public SaberToothEventSettings(SaberToothEvent ev)
        {
            eRef = new WeakReference<SaberToothEvent>(ev);
        }
        public void ExposeGui(Handler v)
        {
            Ev?.OnSettings(v);
        }
    }

    // Container for all the events
    public class BehaviourEvents : Host
    {
        /// <summary>
        /// The list is public and is handed directly to AddOrRemoveEvent, which adds and removes
        /// entries in place.
        /// </summary>
        public List<BehaviourEvent> StEvents = new List<BehaviourEvent>();
        protected NMReference<Mission> _missionReference = new NMReference<Mission>();
        public BehaviourEvents(Mission m)
        {
            _missionReference.Target = m;
        }
        /// <summary>
        /// Returns null when no mission target is set.
        /// </summary>
        protected Mission Mission { get { return _missionReference?.Target; } }
        public virtual void ExposeGui(Handler v)
        {
        }
    }

    // Derivation of the eventClasses to have a particular handling for the mission
    public class SaberToothEvents : BehaviourEvents
    {
        public SaberToothEvents(Mission m) : base(m)
        {
        }

       public override void ExposeGui(Handler v)
        {
            // Ten sections are drawn in this fixed order. Each section lets the user add or remove
            // one event type.
            v.Section("Failure Event", false);
            AddOrRemoveEvent<FailureEvent>("Create Failure Event", StEvents, v);
            v.Section("Finished Event", false);
            AddOrRemoveEvent<FinishedEvent>("Create Finished Event", StEvents, v);
            v.Section("Low Battery Event", false);
            AddOrRemoveEvent<LowBatteryEvent>("Create Low Battery Event", StEvents, v);
            v.Section("Good Position Event", false);
            AddOrRemoveEvent<GoodPositionEvent>("Create Good Position Event", StEvents, v);
            v.Section("Bad Position Event", false);
            AddOrRemoveEvent<BadPositionEvent>("Create Bad Position Event", StEvents, v);
            v.Section("Object Found Event", false);
            AddOrRemoveEvent<ObjectFoundEvent>("Create Object Found Event", StEvents, v);
            v.Section("Time Out Event", false);
            AddOrRemoveEvent<TimeOutEvent>("Create Time Out Event", StEvents, v);
            v.Section("Deploy Completed Event", false);
            AddOrRemoveEvent<DeployCompleteEvent>("Create Deploy Completed Event", StEvents, v);
            v.Section("Recovery Succeeded Event", false);
            AddOrRemoveEvent<RecoverySucceededEvent>("Create Recovery Succeeded Event", StEvents, v);
            v.Section("Recovery Failed Event", false);
            AddOrRemoveEvent<RecoveryFailedEvent>("Create Recovery Failed Event", StEvents, v);
        }
        void AddOrRemoveEvent<T>(string eventName, ICollection<BehaviourEvent> events, Handler v) where T : SaberToothEvent, new()
        {
            // OfType also matches subclasses of T, and only the first match is edited or removed.
            var existingEvent = events.OfType<T>().FirstOrDefault();

            if (existingEvent == null)
            {
                // The closure reads Mission when the button is clicked. The new event's Name is
                // the button label, for example "Create Failure Event".
                v.Button(eventName, () =>
                {
                    events.Add(new T { Name = eventName, Mission = Mission});
                });
            }
            else
            {
                // Draws the existing event's own settings first, then a Remove button that drops
                // that instance from the list.
                existingEvent.OnSettings(v);
                v.StringButtonsReadOnlyNoTextBox("", "Remove", eventName, (o)=> { RemoveEvent(events, existingEvent, v); });
            }
        }

        static void RemoveEvent<T>(ICollection<BehaviourEvent> events, T existingEvent, Handler v) where T : SaberToothEvent, new()
        {
            events.Remove(existingEvent);
            // Sets the handler's dirty flag after the list changes.
            v.dirty = true;
        }

    }
    /// <summary>
    /// Base event: it serializes only Name, and its GetExport returns null, which SaberToothEvent
    /// overrides.
    /// </summary>
    public class BehaviourEvent : ESerializable
    {
        public string Name = "";

        public virtual void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref Name, "Name", "");
        }
        public virtual void OnSettings(Handler v)
        {
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        public virtual string GetTypeName() { return "BehaviourEvent"; }

        // Default implementation that generates nothing
        public virtual XElement GetExport()
        {
            return null;
        }
    }

    // Base class for all SaberTooth events
    public class SaberToothEvent : BehaviourEvent
    {
        /// <summary>
        /// None comes first, so a new event's EventAction defaults to None. The FriendlyName labels
        /// are display text only; the export writes the member name, such as "ChangeRoute".
        /// </summary>
        public enum SaberToothEventAction
        {
            None,
            [FriendlyName("Change Mission")]
            ChangeMission,
            [FriendlyName("Resume Mission")]
            ResumeMission,
            [FriendlyName("Change Route")]
            ChangeRoute,
            [FriendlyName("Resume Route")]
            ResumeRoute
        }

        /// <summary>
        /// The setter writes into MissionReference, which Serialize stores under "Mission".
        /// </summary>
        public Mission Mission { get { return MissionReference?.Target; } set { MissionReference.Target = value; } }
        public string MissionName = "";
        public SaberToothEventAction EventAction;
        /// <summary>
        /// This reference is read only when EventAction is ChangeRoute.
        /// </summary>
        public NMReference<RovMission.MissionBehavior> MissionRouteRef = new NMReference<RovMission.MissionBehavior>();
        NMReference<Mission> MissionReference = new NMReference<Mission>();


        public override void OnSettings(Handler v)
        {
            base.OnSettings(v);
            v.Combo("Action", ref EventAction);
            // ChangeRoute shows a picker over the mission's behaviors, ChangeMission shows a text
            // field for the name, and every other action shows a read-only "N/A".
            if (EventAction == SaberToothEventAction.ChangeRoute)
            {
                AutoFormObjectSelecter.SelectChild<RovMission.MissionBehavior>(v, "Route/Mission", MissionRouteRef, Mission, "Route/Mission");
            } 
            else if (EventAction == SaberToothEventAction.ChangeMission)
            {
                v.String("Mission", ref MissionName);
            }
            else
            {
                v.String("Route/Mission", "N/A");
            }
        }
  
        /// <summary>
        /// For a ChangeRoute event with label "Time" and target Id 7, the result is &lt;Event
        /// type="Time" name=""&gt;&lt;Exit type="ChangeRoute"
        /// name=""&gt;&lt;RouteId&gt;7&lt;/RouteId&gt;&lt;/Exit&gt;&lt;/Event&gt;. When no target
        /// is set, RouteId has no content. None and the Resume actions produce no child element.
        /// </summary>
        public virtual XElement GetSaberToothExportXml()
        {
            XElement child = null;
            if (EventAction == SaberToothEventAction.ChangeRoute)
            {
                child = new XElement("RouteId", MissionRouteRef?.Target?.Id.ToString(CultureInfo.InvariantCulture));
            }
            else if (EventAction == SaberToothEventAction.ChangeMission)
            {
                child = new XElement("MissionName", MissionName.ToString(CultureInfo.InvariantCulture));
            }
            var exit = new XElement("Exit",
                new XAttribute("type", EventAction.ToString()),
                new XAttribute("name", "")
                );
            if (child != null)
            {
                exit.Add(child);
            }

            // The type attribute comes from GetEventLabel, which is an empty string on this base
            // class.
            var behav = new XElement("Event",
                    new XAttribute("type", GetEventLabel().ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("name", ""),
                    exit
            );
            return behav;
        }
        public override XElement GetExport()
        {
            return GetSaberToothExportXml();
        }

        protected virtual string GetEventLabel()
        {
            return "";
        }

        /// <summary>
        /// Keys and order are MissionName, EventAction, MissionRoute, then Mission. Subclasses call
        /// this first and then append their own fields.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref MissionName, "MissionName");
            ser.SerializeEnum(ref EventAction, "EventAction");
            ser.SerializeReference(MissionRouteRef, "MissionRoute");
            ser.SerializeReference(MissionReference, "Mission");
        }
    }

    // Low Battery Event
    public class LowBatteryEvent : SaberToothEvent
    {
        /// <summary>
        /// Defaults to 20. Values below 0 or above 100 show "Invalid". The parameter is drawn above
        /// the action controls and exported as &lt;Percentage&gt; after the Exit element.
        /// </summary>
        public double Percentage = 20;
        public override void OnSettings(Handler v)
        {
            v.Double("Percentage", ref Percentage, "%", 1, Percentage < 0 || Percentage > 100 ? "Invalid" : null);
            base.OnSettings(v);
        }

        public override XElement GetSaberToothExportXml()
        {
            var element = base.GetSaberToothExportXml();
            element.Add(new XElement("Percentage", Percentage.ToString(CultureInfo.InvariantCulture)));
            return element;
        }

        protected override string GetEventLabel()
        {
            return "BatteryCapacity";
        }
        public override string GetTypeName()
        {
            return nameof(LowBatteryEvent);
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref Percentage, "Percentage");
        }
    }

    public class BadPositionEvent : SaberToothEvent
    {
        /// <summary>
        /// Defaults to 20. Values outside 0 to 999 show "Invalid", and the value is exported as
        /// &lt;Threshold&gt;.
        /// </summary>
        public double Threshold = 20;
        public override void OnSettings(Handler v)
        {
            v.Double("Threshold", ref Threshold, "", 1, Threshold < 0 || Threshold > 999 ? "Invalid" : null);
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            var element = base.GetSaberToothExportXml();
            element.Add(new XElement("Threshold", Threshold.ToString(CultureInfo.InvariantCulture)));
            return element;
        }

        protected override string GetEventLabel()
        {
            return "BadPosition";
        }
        public override string GetTypeName()
        {
            return nameof(BadPositionEvent);
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref Threshold, "Threshold");
        }
    }

    public class TimeOutEvent : SaberToothEvent
    {
        /// <summary>
        /// Defaults to 7200 seconds, with a valid range of 0 to 99999. It is exported as
        /// &lt;Time&gt; and stored under the key "TimeOut".
        /// </summary>
        public int TimeOut = 7200;
        public override void OnSettings(Handler v)
        {
            v.Int("Timeout", ref TimeOut, "s", 1, TimeOut < 0 || TimeOut > 99999 ? "Invalid" : null);
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            var element = base.GetSaberToothExportXml();
            element.Add(new XElement("Time", TimeOut.ToString(CultureInfo.InvariantCulture)));
            return element;
        }

        protected override string GetEventLabel()
        {
            return "Time";
        }
        public override string GetTypeName()
        {
            return nameof(TimeOutEvent);
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref TimeOut, "TimeOut");
        }
    }
    public class FailureEvent : SaberToothEvent
    {
        /// <summary>
        /// A failure event has no parameters of its own, only the base action and its target.
        /// </summary>
        protected override string GetEventLabel()
        {
            return "Failure";
        }
        public override string GetTypeName()
        {
            return nameof(FailureEvent);
        }
    }

    public class FinishedEvent : SaberToothEvent
    {
        /// <summary>
        /// A finished event carries no parameters; it exports with the label "Finished".
        /// </summary>
        protected override string GetEventLabel()
        {
            return "Finished";
        }
        public override string GetTypeName()
        {
            return nameof(FinishedEvent);
        }
    }

    public class GoodPositionEvent : SaberToothEvent
    {
        /// <summary>
        /// Defaults to 10, lower than the bad position default of 20, and uses the same 0 to 999
        /// check.
        /// </summary>
        public double Threshold = 10;
        public override void OnSettings(Handler v)
        {
            v.Double("Threshold", ref Threshold, "", 1, Threshold < 0 || Threshold > 999 ? "Invalid" : null);
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            var element = base.GetSaberToothExportXml();
            element.Add(new XElement("Threshold", Threshold.ToString(CultureInfo.InvariantCulture)));
            return element;
        }

        protected override string GetEventLabel()
        {
            return "GoodPosition";
        }
        public override string GetTypeName()
        {
            return nameof(GoodPositionEvent);
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref Threshold, "Threshold");
        }
    }

    public class ObjectFoundEvent : SaberToothEvent
    {
        /// <summary>
        /// Null until set. The ?. in the export then leaves &lt;ObjectName&gt; empty.
        /// </summary>
        public string ObjectName;
        public override void OnSettings(Handler v)
        {
            v.String("Object Name", ref ObjectName);
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            var element = base.GetSaberToothExportXml();
            element.Add(new XElement("ObjectName", ObjectName?.ToString(CultureInfo.InvariantCulture)));
            return element;
        }

        protected override string GetEventLabel()
        {
            return "ObjectFound";
        }
        /// <summary>
        /// Returns "ObjectFound" rather than the class name, matching the event label.
        /// </summary>
        public override string GetTypeName()
        {
            return "ObjectFound";
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref ObjectName, "ObjectName");
        }
    }

    public class DeployCompleteEvent : SaberToothEvent
    {
        /// <summary>
        /// These overrides only call the base, so this event exports just the Exit element under
        /// the label "DeployCompleted".
        /// </summary>
        public override void OnSettings(Handler v)
        {
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            return base.GetSaberToothExportXml();
        }

        protected override string GetEventLabel()
        {
            return "DeployCompleted";
        }
        public override string GetTypeName()
        {
            return "DeployCompleted";
        }
    }

    public class RecoverySucceededEvent : SaberToothEvent
    {
        public override void OnSettings(Handler v)
        {
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            return base.GetSaberToothExportXml();
        }

        protected override string GetEventLabel()
        {
            return "RecoverySucceeded";
        }
        /// <summary>
        /// The type name is "RecoverySucceeded", without the "Event" suffix of the class name.
        /// </summary>
        public override string GetTypeName()
        {
            return "RecoverySucceeded";
        }
    }

    public class RecoveryFailedEvent : SaberToothEvent
    {
        public override void OnSettings(Handler v)
        {
            base.OnSettings(v);
        }
        public override XElement GetSaberToothExportXml()
        {
            return base.GetSaberToothExportXml();
        }

        /// <summary>
        /// Like the other recovery event, it has no parameters; its label and type name are both
        /// "RecoveryFailed".
        /// </summary>
        protected override string GetEventLabel()
        {
            return "RecoveryFailed";
        }
        public override string GetTypeName()
        {
            return "RecoveryFailed";
        }
    }

}
