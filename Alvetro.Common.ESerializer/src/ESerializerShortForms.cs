using Alvetro.Common.MGeometry;

namespace Alvetro.Common.ESerializer
{
    /// <summary>
    /// The two-argument forms callers use (ser.SerializeInt(ref i, "NAME") ...): loading a file
    /// without the element keeps the value the object already holds.
    /// </summary>
    public static class ESerializerShortForms
    {
        public static bool SerializeString(this ESerializer ser, ref string s, string name) => ser.SerializeString(ref s, name, s);

        public static void SerializeInt(this ESerializer ser, ref int i, string name) => ser.SerializeInt(ref i, name, i);

        public static bool SerializeDouble(this ESerializer ser, ref double d, string name) => ser.SerializeDouble(ref d, name, d);

        public static void SerializeFloat(this ESerializer ser, ref float f, string name) => ser.SerializeFloat(ref f, name, f);

        public static void SerializeDateTime(this ESerializer ser, ref System.DateTime date, string name) => ser.SerializeDateTime(ref date, name, date);

        public static bool SerializeVector(this ESerializer ser, ref EVector3D vec, string name) => ser.SerializeVector(ref vec, name, vec);

        public static bool SerializeBool(this ESerializer ser, ref bool b, string name) => ser.SerializeBool(ref b, name, b);

        public static bool SerializeBool(this ESerializer ser, ESerializer.GetBoolValueDelegate getValue, ESerializer.SetBoolValueDelegate setValue, string name) => ser.SerializeBool(getValue, setValue, name, getValue());

        public static void SerializeFile(this ESerializer ser, ref string absFile, string name) => ser.SerializeFile(ref absFile, name, absFile);

        public static bool SerializeString(this ESerializer ser, ESerializer.GetStringValueDelegate getValue, ESerializer.SetStringValueDelegate setValue, string name) => ser.SerializeString(getValue, setValue, name, getValue());

        public static void SerializeFile(this ESerializer ser, ESerializer.GetStringValueDelegate getValue, ESerializer.SetStringValueDelegate setValue, string name) => ser.SerializeFile(getValue, setValue, name, getValue());

        public static void SerializeInt(this ESerializer ser, ESerializer.GetIntValueDelegate getValue, ESerializer.SetIntValueDelegate setValue, string name) => ser.SerializeInt(getValue, setValue, name, getValue());

        public static void SerializeVector(this ESerializer ser, string name, ESerializer.GetEVector3dDelegate getValue, ESerializer.SetEVector3dDelegate setValue) => ser.SerializeVector(name, getValue, setValue, getValue());

        public static bool SerializeEnum<T>(this ESerializer ser, ref T var, string name) where T : struct => ser.SerializeEnum(ref var, name, var);
    }
}
