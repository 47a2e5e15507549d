using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Builds the hover text shown beside the cursor: "Name: value" lines in groups. A name "$KP" stands for the
    /// project's KP unit name.
    /// </summary>
    public class HoverTextFormatter
    {
        List<string> lines = new List<string>();

        public void add(string name, string value)
        {
            if (name == "$KP")
                name = GlobalUnitScheme.GetKPUnitShortName();
            lines.Add(name + ": " + value);
        }

        /// <summary>Easting, northing and depth of a point given in cm.</summary>
        public void addPosition(EVector3D p_cm)
        {
            add("Easting", GlobalUnitScheme.GetXYValueText(p_cm.x * 0.01));
            add("Northing", GlobalUnitScheme.GetXYValueText(p_cm.y * 0.01));
            add("Depth", GlobalUnitScheme.GetZValueText(p_cm.z * 0.01));
        }

        /// <summary>Ends a group: an empty line, never two in a row nor at the start.</summary>
        public void addSeparator()
        {
            if (lines.Count > 0 && lines[lines.Count - 1] != "")
                lines.Add("");
        }

        public string tostring()
        {
            var l = lines.ToList();
            if (l.Count > 0 && l[l.Count - 1] == "")
                l.RemoveAt(l.Count - 1);
            return string.Join("\n", l);
        }
    }
}
