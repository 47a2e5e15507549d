/*
 * A position x, y, z with an integer RGBA colour, plus extension methods that turn it into
 * Newtonsoft JSON and back; the public field names become the JSON keys.
 */
using Newtonsoft.Json;

namespace NaviModel.GeoFences
{
    public class ViolationProperties
    {
        public double x;
        public double y;
        public double z;
        public int r;
        public int g;
        public int b;
        public int a;
    }

    public static class ViolationPropertiesExtensions
    {
        public static string ToJson(this ViolationProperties vp)
        {
            return JsonConvert.SerializeObject(vp);
        }
        public static ViolationProperties FromJson(this string s)
        {
            return JsonConvert.DeserializeObject<ViolationProperties>(s);
        }
        
    }
}
