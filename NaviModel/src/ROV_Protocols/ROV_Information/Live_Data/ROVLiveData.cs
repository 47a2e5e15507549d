/*
 * Describes one live value of an ROVStatus for display, with a name, category, unit and axis
 * grouping, and reads it on demand as a double. The two subclasses each hold a reflected field or
 * property and call GetValue on the stored status in every GetData call, so each read returns the
 * current state and nothing is cached. DataType selects the unboxing: INT unboxes an int and
 * widens it to double, LINKED_DOUBLE reads the val of a LinkedDouble, and every other case unboxes
 * a double.
 */
using System.Net.Sockets;
using System.Reflection;
using Alvetro.Common.ESerializer;

namespace NaviModel.ROV_Protocols.ROV_Information.Live_Data
{
    public abstract class ROVLiveData
    {
        public string Name;
        public string Category;
        public string Unit;

        public enum DATA_TYPE { DOUBLE, INT, LINKED_DOUBLE };
        public enum XYZ_TYPE { NONE, XY, Z, KP };

        public XYZ_TYPE XYZType;
        public DATA_TYPE DataType;

        /// <summary>
        /// The object whose members the subclasses read through reflection.
        /// </summary>
        protected ROVStatus status;
        public abstract double GetData();

        public ROVLiveData(ROVStatus status, string name, string category, string unit, DATA_TYPE dataType, XYZ_TYPE xyzType)
        {
            this.status = status;
            this.Name = name;
            this.Category = category;
            this.Unit = unit;
            this.DataType = dataType;
            this.XYZType = xyzType;
        }

    }

    class ROVLiveFieldData : ROVLiveData
    {
        FieldInfo fieldInfo;

        public ROVLiveFieldData(FieldInfo fieldInfo, ROVStatus status, string name, string category, string unit, DATA_TYPE dataType, XYZ_TYPE xyzType) :
            base(status, name, category, unit, dataType, xyzType)
        {
            this.fieldInfo = fieldInfo;
        }

        public override double GetData()
        {
            switch (DataType)
            {
                case DATA_TYPE.DOUBLE:
                    // Unboxing needs the exact type. A double member marked INT, or an int member
                    // marked DOUBLE, throws InvalidCastException.
                    return (double)fieldInfo.GetValue(status);
                case DATA_TYPE.INT:
                    return (int)fieldInfo.GetValue(status);
                case DATA_TYPE.LINKED_DOUBLE:
                    return ((LinkedDouble)fieldInfo.GetValue(status)).val;
                default:
                    return (double)fieldInfo.GetValue(status);
            }
        }

    }
    class ROVLivePropertyData : ROVLiveData
    {
        PropertyInfo propertyInfo;

        public ROVLivePropertyData(PropertyInfo propertyInfo, ROVStatus status, string name, string category, string unit, DATA_TYPE dataType, XYZ_TYPE xyzType) :
            base(status, name, category, unit, dataType, xyzType)
        {
            this.propertyInfo = propertyInfo;
        }

        /// <summary>
        /// There is no LINKED_DOUBLE case here, so that type falls to the default branch and is
        /// unboxed as a double.
        /// </summary>
        public override double GetData()
        {
            switch (DataType)
            {
                case DATA_TYPE.DOUBLE:
                    return (double)propertyInfo.GetValue(status);
                case DATA_TYPE.INT:
                    return (int)propertyInfo.GetValue(status);
                default:
                    return (double)propertyInfo.GetValue(status);
            }
        }

    }

}
