/*
 * Declares writing a width-by-height block of T values into a GDAL band.
 */
using OSGeo.GDAL;

namespace Alvetro.GDAL.Raster
{
    public interface IRasterWriter<T> 
    {
        void WriteBlock(Band band, T[] xyz, T xyzNoDataValue, int posX, int posY, int width, int height, double zScaleFactor);
    }
}
