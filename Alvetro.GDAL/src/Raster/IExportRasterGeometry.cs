/*
 * Exposes a raster's size, rotation angle, upper-left position and outline polygon for export.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.GDAL.Raster
{
    public interface IExportRasterGeometry
    {
        double Width_m { get; }
        double Height_m { get; }
        double Angle_deg { get; }
        EVector2D PosUpperLeft_m { get; }
        EPolygon2D Polygon { get; }
    }
}
