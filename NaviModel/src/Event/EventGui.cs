/*
 * Holds the display state of an event type: a symbol, a color and an annotation string. The
 * constructor takes the symbol and annotation from the type's model name and copies the parent
 * event type's color, drawing a new profile color only when there is no such parent.
 */
using Alvetro.Utils;

namespace NaviModel.Event
{
    public class EventGui
    {
        readonly EventType m_EventType;

        EventSymbol m_Symbol;
        public EventSymbol Symbol { get => m_Symbol; set => m_Symbol = value; }

        public void SetVariables(string annotation, System.Drawing.Color symbolColor, EventSymbol symbol)
        {
            m_Annotation = annotation;
            m_Symbol = symbol;
            m_SymbolColor = symbolColor;
        }

        public void SetAnnotation(Event ev)
        {
            Annotation = GetName(ev, ev.IncludePathInAnnotation);
        }
        public void SetAnnotation(string anno)
        {
            Annotation = anno;
        }



        /// <summary>
        /// With the flag set, recurses up through EventType parents to build a dotted label, e.g.
        /// labels A, B, C from root down give "A.B.C". Without it, returns only the model name.
        /// </summary>
        private string GetName(ENMSelectable ev, bool includePathInAnnotation)
        {
            string name = string.Empty;

            if (includePathInAnnotation)
            {

                if (ev is EventType)
                {
                    name += (ev as EventType).GetLabel();
                }

                if ((ev.m_Parent is EventType))
                {
                    name = GetName(ev.m_Parent as EventType, true) + (string.IsNullOrEmpty(name) ? string.Empty : "." + name);
                }
            }
            else
            {
                name = ev.EModel.Name;
            }
            return name;
        }

        string m_Annotation;
        public string Annotation { get => m_Annotation; private set => m_Annotation = value; }


        System.Drawing.Color m_SymbolColor = new System.Drawing.Color();
        public System.Drawing.Color SymbolColor { get { return m_SymbolColor; } set { m_SymbolColor = value; }}

        public EventGui(EventType et)
        {
            m_EventType = et;
            var eventTypeName = et.EModel?.Name;

            Symbol = EventSymbol.getSymbol(eventTypeName);
            Annotation = eventTypeName;
            var parent = et.getParent<EventType>();
            // Children copy their parent's color, so this needs the parent's m_EventGui built
            // first.
            if (parent == null)
                SymbolColor = AlvetroWebColors.getNextProfileColor();
            else
                SymbolColor = parent.m_EventGui.SymbolColor;
        }

    }
}
