/*
 * Holds one named, categorized live-data value that is either text or a number, with Type
 * recording which field carries it.
 */
using System;

namespace SLAMBridge
{
    public class SLAMLiveData
    {
        public enum SLAMLiveDataType
        {
            Text = 1,
            Number = 2,
            /// <summary>
            /// Marks instances built by the parameterless constructor, where neither Text nor
            /// Number is set.
            /// </summary>
            Unknown = 1337
        }
        public string Name {  get; set; }
        public string Category {  get; set; }
        public string Text { get; set; }
        public double Number { get; set; }
        public SLAMLiveDataType Type { get; set; }

        /// <summary>
        /// Overload resolution on the third argument picks text or number, and a private
        /// constructor fixes Type to match while the other value field keeps its default (null or
        /// 0).
        /// </summary>
        public SLAMLiveData(string name, string category, string text) : this(name, category, text, SLAMLiveDataType.Text)
        {
        }

        public SLAMLiveData(string name, string category, double number): this(name, category, number, SLAMLiveDataType.Number)
        {
        }

        private SLAMLiveData(string name, string category, string text, SLAMLiveDataType type)
        {
            Name = name;
            Category = category;
            Text = text;
            Type = type;
        }
        private SLAMLiveData(string name, string category, double number, SLAMLiveDataType type)
        {
            Name = name;
            Category = category;
            Number = number;
            Type = type;
        }
        public SLAMLiveData()
        {
            Type = SLAMLiveDataType.Unknown;
        }
    }
}
