/*
 * Holds the event types used for side-scan sonar targets and shows them as read-only selector
 * fields on an AutoForm handler. ExposeGui always adds the Target field and adds the Unknown and
 * Natural fields only when the constructor flag was set. Each field's four callbacks go through
 * ObjectSelector against one public field, giving its label, opening a picker, producing a save
 * key and restoring the field from that key. The static getEventType returns a chosen type
 * unchanged, or else finds or creates one in the global event manager.
 */
using System;
using System.Linq;
using System.Data;

using static SelroNor.AutoForm;
using static SelroNor.AutoControl;

using NaviModel.Event;

namespace NaviModel
{
    /// <summary>
    /// Holds the event types used for sonar targets; the Unknown and Natural choices are shown only
    /// when automatic eventing fields are requested.
    /// </summary>
    public class CreateSideScanSonarSettings: SelroNor.AutoForm.Host
    {
        /// <summary>
        /// Each stays null until the user picks a type or a caller stores the result of
        /// getEventType in it.
        /// </summary>
        public EventType etUnknown = null;
        public EventType etMine = null;
        public EventType etNatural = null;

        /// <summary>
        /// Set once in the constructor; ExposeGui reads it on every call, so it fixes how many
        /// fields each form shows.
        /// </summary>
        private bool _addAutomaticEventingFields = false;

        public CreateSideScanSonarSettings(bool addAutomaticEventingFields = false) 
        {
            _addAutomaticEventingFields = addAutomaticEventingFields;
        }

        public void ExposeGui(Handler v)
        {
            // The index of the single "..." button is ignored; the lambdas pass the field by ref,
            // so a selection or restore writes straight into etMine.
            v.StringButtonsReadOnly("Target Event:"
                , new string[] { "..." }
                , () => { return ObjectSelector.getLabel(etMine); }
                , (int i) => { ObjectSelector.select(ref etMine); }
                , () => { return ObjectSelector.getSaveKey(etMine); }
                , (string s) => { ObjectSelector.set(s, ref etMine); }
                );

            if (_addAutomaticEventingFields)
            {
                v.StringButtonsReadOnly("Unknown Event:"
                    , new string[] { "..." }
                    , () => { return ObjectSelector.getLabel(etUnknown); }
                    , (int i) => { ObjectSelector.select(ref etUnknown); }
                    , () => { return ObjectSelector.getSaveKey(etUnknown); }
                    , (string s) => { ObjectSelector.set(s, ref etUnknown); }
                    );

                v.StringButtonsReadOnly("Natural Event:"
                , new string[] { "..." }
                , () => { return ObjectSelector.getLabel(etNatural); }
                , (int i) => { ObjectSelector.select(ref etNatural); }
                , () => { return ObjectSelector.getSaveKey(etNatural); }
                , (string s) => { ObjectSelector.set(s, ref etNatural); }
                );
            }
        }

        /// <summary>
        /// Returns et when already set; otherwise finds the first collection whose name contains
        /// eventCollectionName, creating it when none matches, and creates the event type path in
        /// it.
        /// </summary>
        public static EventType getEventType(EventType et, string eventtypename, string eventCollectionName)
        {
            if (et != null) return et;

            // Contains is a substring test, so a name such as "Sonar" also matches a collection
            // named "Sonar Targets".
            EventCollection ec = GlobalSingleton.DataModel.GetEventManager(true).getSelectables<EventCollection>().Where(o => o.EModel.Name.Contains(eventCollectionName)).FirstOrDefault();
            if (ec == null)
            {
                ec = GlobalSingleton.DataModel.GetEventManager(true).AddEventCollection(eventCollectionName);
            }

           // The new type is assigned only to the parameter, so callers must keep the returned
           // value, for example in etMine.
           et = ec.CreateEventTypePath(eventtypename);

            return et;
        }

        /// <summary>
        /// List entry whose text optionally prefixes the parent label, as "Parent/Child".
        /// </summary>
        private class EventTypeForGui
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
                return _useParentInName ? EventType.m_Parent.GetLabel() + "/" + EventType.GetLabel() : EventType.GetLabel();
            }
        }
    }
}
