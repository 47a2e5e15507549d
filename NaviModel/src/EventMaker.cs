/*
 * Creates or reuses an event collection and event types on demand for callers that record events.
 * The collection named at construction is created on first need, or taken from the parent of an
 * existing event type.
 */
using NaviModel.Event;
using Alvetro.Utils;

namespace NaviModel
{
    public class EventMaker
    {
        string collectionName;
        /// <summary>
        /// Returns q when given, only filling ec from its parent; otherwise it adds the annotation,
        /// with the KP unit when a KP provider exists, and creates a black pin event type.
        /// </summary>
        public EventType getEventType(EventType q, string eventTypeName, string annotation)
        {
            
            if (q != null)
            {
                if (ec == null)
                {
                    ec = q.getParent<NaviModel.Event.EventCollection>();
                }
                return q;
            }

            if (ec == null)
            {
                ec = GlobalSingleton.DataModel.GetEventManager(true).AddEventCollection(collectionName);
            }


            var metadata = annotation;

            if (GlobalSingleton.DataModel.GetKpProvider(null) != null)
            {
                metadata += ";" + GlobalUnitScheme.GetKPUnit().ToString() + " [KP]";
            }

            ec.AddDynamicValue("Annotation", metadata);
            var et=ec.CreateEventTypePath(eventTypeName);
            
            et.m_EventGui.SymbolColor = System.Drawing.Color.Black;
            
            et.m_EventGui.Symbol=EventSymbol.getSymbol("pin");
            
            return et ;
        }

        public EventCollection ec;

        

       

        public EventMaker(string collectionName)
        {
            this.collectionName = collectionName;
        }
    }
}
