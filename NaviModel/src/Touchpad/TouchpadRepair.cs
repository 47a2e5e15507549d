using System.Linq;
using System.Reflection;

namespace NaviModel.Touchpad
{
    /// <summary>
    /// Re-links the widgets of a panel whose property no longer resolves (a panel made in another
    /// project, or whose objects were made again): a widget is pointed at the property of its kind
    /// that has the widget's name in this project, when there is exactly one such property.
    /// </summary>
    static class TouchpadRepair
    {
        public static void onRepair(ENMSelectable root)
        {
            foreach (TouchWidget w in root.getSelectables<TouchWidget>())
            {
                // Property widgets keep the property they show as its id text.
                FieldInfo idField = w.GetType().GetField("id");
                if (idField == null || idField.FieldType != typeof(string))
                    continue;
                if (PropertyManager.getProperty((string)idField.GetValue(w)) != null)
                    continue;

                var matches = PropertyManager.getProjectPropertyList(new string[] { w.type() }).Where(p => p.name == w.EModel.Name).ToList();
                if (matches.Count == 1)
                    idField.SetValue(w, matches[0].id);
            }
        }
    }
}
