using System.Drawing.Design;
using System.Reflection;

namespace SelroNor
{
    /// <summary>A row bound to a field or property of an object (the rows Member adds).</summary>
    public class RefProperty : dynamicEntry
    {
        internal RefProperty(string name, string category, string description, object target, string member, double scale, int decimals)
            : base(name, category, description, target, member, scale, decimals)
        {
        }

        /// <summary>The field or property the row shows.</summary>
        public MemberInfo VariableInfo => BoundMember;
    }

    /// <summary>A member row holding a kilometre post (KP) value.</summary>
    public class KpProperty : RefProperty
    {
        internal KpProperty(string name, string category, string description, object target, string member)
            : base(name, category, description, target, member, 1, -1)
        {
        }

        public string membername => VariableInfo.Name;
    }

    /// <summary>A member row choosing one text of a list.</summary>
    public class refStringListProperty : RefProperty
    {
        internal refStringListProperty(string name, string category, string description, object target, string member)
            : base(name, category, description, target, member, 1, -1)
        {
        }
    }

    public partial class dynamicEntry
    {
        internal MemberInfo BoundMember => (MemberInfo)fieldInfo ?? propInfo;

        /// <summary>
        /// The editor of a list row: the list itself is offered by the row's converter (its choices), so this is
        /// only the editor the row's type has.
        /// </summary>
        protected object tryGeEditor_refStringListProperty() => base.GetEditor(typeof(UITypeEditor));
    }
}
