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

        public static bool SerializeVector(this ESerializer ser, ref EVector3D vec, string name) => ser.SerializeVector(ref vec, name, vec);
    }
}
