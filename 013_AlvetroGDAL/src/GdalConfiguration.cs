// Stands for GdalConfiguration, the helper the GDAL C# package adds to a project: it readies GDAL
// (raster drivers) and OGR (vector drivers) once per process. The Debian libgdal finds its own data
// (GDAL_DATA, PROJ database) in /usr/share, so nothing else is set here.
using OSGeo.GDAL;
using OSGeo.OGR;

namespace Alvetro.GDAL
{
    public static class GdalConfiguration
    {
        private static bool gdalConfigured;
        private static bool ogrConfigured;

        public static void ConfigureGdal()
        {
            if (gdalConfigured) return;
            Gdal.AllRegister();
            gdalConfigured = true;
        }

        public static void ConfigureOgr()
        {
            if (ogrConfigured) return;
            Ogr.RegisterAll();
            ogrConfigured = true;
        }
    }
}
