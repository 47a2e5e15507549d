// Stands for OSGeo.OGR of the GDAL C# bindings: vector driver registration, handed on to libgdal.
namespace OSGeo.OGR
{
    public static partial class Ogr
    {
        public static void RegisterAll()
        {
            Native.OGRRegisterAll();
        }
    }
}
