using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;

namespace SelroNor.WPF.GeodesyGUI
{
    /// <summary>
    /// What the reference system dialogs offer and what a choice gives: the catalogue's systems as
    /// "EPSG - name" lines (projected and/or geographic), filtered by a typed text, and the
    /// datum shifts that start from a geodesy's system.
    /// </summary>
    public static class ReferenceSystemChoices
    {
        /// <summary>The systems of the kinds asked for, each "code - name", whose line contains every word of filter.</summary>
        public static List<string> Systems(bool includeProjected, bool includeGeographic, string filter)
        {
            Geodesy.init();
            int mask = (includeProjected ? (int)ReferenceSystem.refSystemTypes.Projected : 0)
                     | (includeGeographic ? (int)ReferenceSystem.refSystemTypes.Geographic2D : 0);
            string[] words = (filter ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return SimpleGeodesy.GetCRSList(mask)
                .Where(line => words.All(w => line.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
        }

        /// <summary>The line of the geodesy's own system, to show it chosen; null when it has no EPSG code listed.</summary>
        public static string LineOf(SimpleGeodesy current, List<string> lines)
        {
            if (current == null)
                return null;
            string prefix = current.EPSGCode.ToString(CultureInfo.InvariantCulture) + " - ";
            return lines.FirstOrDefault(l => l.StartsWith(prefix, StringComparison.Ordinal));
        }

        /// <summary>The geodesy of a chosen "code - name" line.</summary>
        public static SimpleGeodesy FromLine(string line)
        {
            int dash = line.IndexOf(" - ", StringComparison.Ordinal);
            int code;
            if (dash <= 0 || !int.TryParse(line.Substring(0, dash), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                throw new ArgumentException("Not a reference system line: " + line);
            return SimpleGeodesy.FromEPSG(code);
        }

        /// <summary>The supported datum shifts to or from the geographic system the geodesy's system is based on.</summary>
        public static List<CoordinateOperation> DatumShifts(SimpleGeodesy current)
        {
            Geodesy.init();
            ReferenceSystem system = current.GetEPSGSystem();
            if (system == null)
                return new List<CoordinateOperation>();
            return CoordinateOperation.find(system.baseSystem ?? system).Distinct().ToList();
        }

        /// <summary>The geodesy's system with the chosen datum shift.</summary>
        public static SimpleGeodesy WithDatumShift(SimpleGeodesy current, CoordinateOperation shift) => SimpleGeodesy.FromEPSG(current.EPSGCode, shift.ID);
    }
}
