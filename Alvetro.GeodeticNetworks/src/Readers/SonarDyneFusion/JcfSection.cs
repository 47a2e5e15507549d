using System;
using System.Collections.Generic;
using System.Globalization;

namespace Alvetro.GeodeticNetworks.Readers.SonarDyneFusion
{
    /// <summary>
    /// The parsed sections of one name (e.g. "Spheroid", "Projection"), read as one set of
    /// attributes: an attribute is taken from the first of them that holds it.
    /// </summary>
    public class JcfSection
    {
        private readonly List<GenericSectionExtract> _sections;

        /// <param name="sectionValue">Value of the first section of that name, or null if there is none.</param>
        public JcfSection(List<GenericSectionExtract> sectionList, string sectionName, out string sectionValue)
        {
            _sections = sectionList.FindAll(x => x.SectionName == sectionName);
            sectionValue = _sections.Count > 0 ? _sections[0].SectionValue : null;
        }

        public bool GetAttribute(string name, out string value)
        {
            foreach (var section in _sections)
            {
                value = section.GetValueString(name);
                if (value != null)
                {
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary>Parsed with the invariant culture, like the station positions; 0 when absent or not a number.</summary>
        public bool GetAttribute(string name, out double value)
        {
            value = 0.0;
            return GetAttribute(name, out string text)
                && Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
