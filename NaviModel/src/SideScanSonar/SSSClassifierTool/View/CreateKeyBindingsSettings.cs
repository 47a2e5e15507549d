/*
 * Holds the side-scan sonar classifier's key-binding settings and lays them out as a form through
 * ExposeGui. The form has an enable choice, a source event type, and for the accepted (right
 * arrow) and rejected (left arrow) groups a target event type and a name. The static GetEventType
 * uses an explicitly chosen type if there is one; otherwise it finds or creates a collection by
 * name and builds the type path inside it.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.Event;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.SideScanSonar.SSSClassifierTool.View
{
    public class CreateKeyBindingsSettings : SelroNor.AutoForm.Host
    {
        public EventType RejectedEventType;
        public EventType AcceptedEventType;
        public EventType SourceEventType;
        /// <summary>
        /// Both name fields start as "&lt;Same&gt;" and are bound to editable text fields in
        /// ExposeGui.
        /// </summary>
        public string RejectedEventTypeName = "<Same>";
        public string AcceptedEventTypeName = "<Same>";

        /// <summary>
        /// Index into the radio options in ExposeGui, so 0 means "Enabled" and 1 means "Disabled".
        /// </summary>
        public int EnabledChoice;
        /// <summary>
        /// Is true until ExposeGui has built the form once, then stays false.
        /// </summary>
        public bool FirstLoad = true;

        class EventTypeForGui
        {
            public EventType EventType;
            bool _useParentInName;
            public EventTypeForGui(EventType eventType, bool useParentInName)
            {
                EventType = eventType;
                _useParentInName = useParentInName;
            }

            public override string ToString()
            {
                // With the parent label, a type labelled "Rock" under a parent labelled "Targets"
                // shows as "Targets/Rock".
                if (_useParentInName)
                {
                    return EventType.m_Parent.GetLabel() + "/" + EventType.GetLabel();
                }
                else
                {
                    return EventType.GetLabel();
                }
            }
        }


        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.Radio("Enable Key Bindings", ref EnabledChoice, (IList<string>)new List<string> { "Enabled", "Disabled" }, true);
            v.Section("Source Event Type", false);
            // Each selector row shows the chosen type's label, re-selects it through the "..."
            // button, and saves and restores it as a string key through the getSaveString and
            // setSaveString callbacks.
            v.StringButtonsReadOnly("Source", new string[] { "..." },
                getString: () => ObjectSelector.getLabel(SourceEventType), buttonClicked: (int i) => ObjectSelector.select(ref SourceEventType),
                getSaveString: () => ObjectSelector.getSaveKey(SourceEventType), setSaveString: (s) => ObjectSelector.set(s, ref SourceEventType));
            v.Section("Accepted Events", false);
            v.Label("_keybindingA", "Key Binding: \"Right arrow\"", false);
            v.StringButtonsReadOnly("Move to", new string[] { "..." },
                getString: () => ObjectSelector.getLabel(AcceptedEventType), buttonClicked: (int i) => ObjectSelector.select(ref AcceptedEventType),
                getSaveString: () => ObjectSelector.getSaveKey(AcceptedEventType), setSaveString: (s) => ObjectSelector.set(s, ref AcceptedEventType));
            v.String("Event Name", ref AcceptedEventTypeName, null, true, null, true);

            v.Section("Rejected Events", false);
            v.Label("_keybindingR", "Key Binding: \"Left arrow\"", false);
            v.StringButtonsReadOnly("Move to", new string[] { "..." },
                getString: () => ObjectSelector.getLabel(RejectedEventType), buttonClicked: (int i) => ObjectSelector.select(ref RejectedEventType),
                getSaveString: () => ObjectSelector.getSaveKey(RejectedEventType), setSaveString: (s) => ObjectSelector.set(s, ref RejectedEventType));
            v.String("Event Name", ref RejectedEventTypeName, null, true, null, true);
            FirstLoad = false;
        }

        /// <summary>If ET is null, will use EventCollName and EventTypeName.</summary>
        public static EventType GetEventType(EventType et, string eventTypeName, string eventCollectionName)
        {
            // An explicitly selected type wins, and the name arguments are then ignored.
            if (et != null)
            {
                return et;
            }

            EventManager em = GlobalSingleton.DataModel.GetEventManager(true);
            // Takes the first collection whose model name matches exactly; if none matches, one is
            // added under that name, so a missing collection never yields null here.
            EventCollection ec = em.getSelectables<EventCollection>().FirstOrDefault(o => o.EModel.Name == eventCollectionName) ?? em.AddEventCollection(eventCollectionName);
            // The type path is created under the collection that was found or added.
            return ec.CreateEventTypePath(eventTypeName, false);
        }
    }
}
