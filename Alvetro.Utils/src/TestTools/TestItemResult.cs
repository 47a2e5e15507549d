using System;
using System.Xml.Serialization;

namespace Alvetro.Utils.TestTools
{
    /// <summary>
    /// One named value of an object under test (a property marked with TestItemAttributte), with
    /// its type and the precision it is compared with; kept in reference files (XML or binary).
    /// </summary>
    [Serializable]
    public class TestItemResult
    {
        public string ItemName { get; set; }

        /// <summary>The value's type; in XML files it is kept by name (ItemTypeName).</summary>
        [XmlIgnore]
        public Type ItemType { get; set; }

        public string ItemTypeName
        {
            get { return ItemType?.AssemblyQualifiedName; }
            set { ItemType = value == null ? null : Type.GetType(value); }
        }

        public object ItemValue { get; set; }

        public double Precision { get; set; }

        public TestItemResult() { }

        public TestItemResult(string itemName, Type itemType, object itemValue, double precision)
        {
            ItemName = itemName;
            ItemType = itemType;
            ItemValue = itemValue;
            Precision = precision;
        }

        public object GetItemValue()
        {
            return ItemValue;
        }
    }
}
