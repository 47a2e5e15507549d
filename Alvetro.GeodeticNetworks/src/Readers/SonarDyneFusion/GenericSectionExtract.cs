using System;
using System.Collections.Generic;

namespace Alvetro.GeodeticNetworks.Readers.SonarDyneFusion
{
    /// <summary>
    /// One section of a Fusion 1 JCF text ("Name [= Value]" followed by "[" ... "]"), as FusionReader
    /// builds it: its name=value attribute rows and the sections nested in it.
    /// </summary>
    public class GenericSectionExtract
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();
        private readonly List<GenericSectionExtract> _subsections = new List<GenericSectionExtract>();

        public GenericSectionExtract(string name)
            : this(name, String.Empty)
        {
        }

        public GenericSectionExtract(string name, string value)
        {
            SectionName = name;
            SectionValue = value;
        }

        public string SectionName { get; }

        public string SectionValue { get; }

        /// <summary>The nested section at the given position, in file order.</summary>
        public GenericSectionExtract this[int index] => _subsections[index];

        public void Add(string name, string value)
        {
            _attributes.Add(new KeyValuePair<string, string>(name, value));
        }

        public void Add(GenericSectionExtract subsection)
        {
            _subsections.Add(subsection);
        }

        /// <summary>Number of attribute rows and nested sections: 0 for an empty section.</summary>
        public int Count()
        {
            return _attributes.Count + _subsections.Count;
        }

        public int CountSubsections()
        {
            return _subsections.Count;
        }

        /// <summary>Value of the first attribute with this name, or null when the section has none.</summary>
        public string GetValueString(string name)
        {
            foreach (var attribute in _attributes)
            {
                if (String.Compare(attribute.Key, name, StringComparison.Ordinal) == 0)
                {
                    return attribute.Value;
                }
            }
            return null;
        }
    }
}
