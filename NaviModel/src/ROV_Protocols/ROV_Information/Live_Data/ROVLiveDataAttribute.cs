using System;

namespace NaviModel.ROV_Protocols.ROV_Information.Live_Data
{
    /// <summary>
    /// Marks a public ROVStatus field or property as a live data value. ROVStatus publishes every
    /// marked member under this name, category and unit; DataType says how its value is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ROVLiveDataAttribute : Attribute
    {
        public string Name { get; }
        public string Category { get; }
        public string Unit { get; }
        public ROVLiveData.DATA_TYPE DataType { get; }
        public ROVLiveData.XYZ_TYPE XYZType { get; }

        public ROVLiveDataAttribute(string name, string category, string unit, ROVLiveData.DATA_TYPE dataType, ROVLiveData.XYZ_TYPE xyzType)
        {
            Name = name;
            Category = category;
            Unit = unit;
            DataType = dataType;
            XYZType = xyzType;
        }
    }
}
