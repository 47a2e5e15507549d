namespace Alvetro.GDAL
{
    /// <summary>
    /// Readies the native GDAL library before the program uses it: raster and vector drivers are
    /// registered.
    /// </summary>
    public static class Initialize
    {
        public static void All()
        {
            GdalConfiguration.ConfigureGdal();
            GdalConfiguration.ConfigureOgr();
        }

        public static void Ogr()
        {
            GdalConfiguration.ConfigureOgr();
        }
    }
}
