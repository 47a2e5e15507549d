/*
 * Hands out RasterWriter instances through the IRasterWriter<T> interface.
 */
namespace Alvetro.GDAL.Raster
{
    public class RasterWriterFactory
    {
        public static IRasterWriter<T> CreateWriter<T>()
        {
            return new RasterWriter<T>();
        }
    }
}
