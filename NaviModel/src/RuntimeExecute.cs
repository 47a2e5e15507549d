using System.Collections.Generic;
using System.Reflection;

namespace NaviModel
{
    /// <summary>
    /// Runtime inspection helpers for logs and the debug console.
    /// </summary>
    public static partial class RuntimeExecute
    {
        /// <summary>
        /// One line per public field and readable public property of o, "Name = value", preceded
        /// by a line with its type; a single "null" line for null. A property whose getter throws
        /// shows the exception's message as its value.
        /// </summary>
        public static List<string> printObject(object o)
        {
            var lines = new List<string>();
            if (o == null)
            {
                lines.Add("null");
                return lines;
            }
            lines.Add(o.GetType().FullName);
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                lines.Add(f.Name + " = " + f.GetValue(o));
            foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0) continue;
                string value;
                try { value = p.GetValue(o, null)?.ToString(); }
                catch (TargetInvocationException e) { value = e.InnerException?.Message; }
                lines.Add(p.Name + " = " + value);
            }
            return lines;
        }
    }
}
