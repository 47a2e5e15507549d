/*
 * Mirrors an XmlNode as a tree of selectable objects. The constructor copies the node name, its
 * attributes and its text children. Every other child node becomes a nested NMXMLSelectable, built
 * recursively, so the tree follows the XML's depth. GetDynamicGrid shows the base entries first,
 * then an "Attributes" category and an "XML" category.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SelroNor;
using ZenbeDex;

using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class NMXMLSelectable : ENMSelectable
    {
        private XmlNode node;
        /// <summary>
        /// Name and value pair captured once by the constructor; later changes to the XML are not
        /// reflected.
        /// </summary>
        class Property
        {
            public string name;
            public string val;

            public Property(string name, string val)
            {
                this.name = name;
                this.val = val;
            }
        }

        List<Property> attributes = new List<Property>();
        List<Property> properties = new List<Property>();

        public NMXMLSelectable(XmlNode node)
        {
            this.node = node;
            EModel.Name = node.Name;

            // Attributes is null for non-element nodes such as text or comments, so those nodes
            // get no attribute entries.
            if (node.Attributes != null)
            {
                IEnumerator attributeEnum = node.Attributes.GetEnumerator();
                while(attributeEnum.MoveNext())
                {
                    var att = attributeEnum.Current as XmlAttribute;
                    attributes.Add(new Property(att.Name,att.Value));
                }
            }

            IEnumerator e = node.GetEnumerator();
            while(e.MoveNext())
            {
                var xne = e.Current as XmlNode;
                if(xne != null)
                {
                    // Only XmlText children become "Value" entries, one per text child. Comments,
                    // CDATA sections and whitespace nodes are not XmlText, so they become child
                    // selectables instead.
                    var xml = xne as XmlText;
                    if (xml != null)
                    {
                        properties.Add(new Property("Value", xml.Value));
                    }
                    else
                    {
                        // Recursion depth follows the XML nesting.
                        AddChildNoLog(new NMXMLSelectable(xne));
                    }
                }
            }

        }

        /// <summary>
        /// Entries are shown in document order, and duplicate names are kept as separate rows.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Attributes");
            foreach(var p in attributes)
            {
                dgc.add(p.name, p.val);
            }

            dgc.addCategory("XML");
            foreach (var p in properties)
            {
                dgc.add(p.name, p.val);
            }
        }
    }
}
