/*
 * Reports a polygon's axis-aligned bounding box as the raster export geometry. Width, height and
 * the upper-left corner are the box values multiplied by DBSurveyExporterHelper.CM2M. The rotation
 * is always zero, and the polygon itself is returned for Polygon.
 */
using Alvetro.GDAL.Raster;
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM.Exporters
{
    public class ExportRasterGeometryEPolygon2D : IExportRasterGeometry
    {
        private EPolygon2D _polygon;

        public ExportRasterGeometryEPolygon2D(EPolygon2D polygon)
        {
            _polygon = polygon;
        }

        /// <summary>
        /// Width in meters.
        /// </summary>
        public double Width_m
        {
            get
            {
                // The bounding box is computed again on every get; none of it is cached.
                return _polygon.getBoundingBox().dx * DBSurveyExporterHelper.CM2M;
            }
        }

        /// <summary>
        /// Height in meters.
        /// </summary>
        public double Height_m
        {
            get
            {
                return _polygon.getBoundingBox().dy * DBSurveyExporterHelper.CM2M;
            }
        }

        /// <summary>
        /// Rotation in degree.
        /// </summary>
        public double Angle_deg
        {
            get
            {
                // Zero because the reported box is axis-aligned, whatever the polygon's shape.
                return 0;
            }
        }

        /// <summary>
        /// The upper left position in meters.
        /// </summary>
        public EVector2D PosUpperLeft_m
        {
            get
            {
                // Upper-left pairs xmin with ymax, so the top edge is taken as the larger y.
                return new EVector2D(_polygon.getBoundingBox().xmin * DBSurveyExporterHelper.CM2M, _polygon.getBoundingBox().ymax * DBSurveyExporterHelper.CM2M);
            }
        }

        public EPolygon2D Polygon
        {
            get
            {
                return _polygon;
            }
        }
    }
}
