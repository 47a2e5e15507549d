/*
 * Exposes an ERect as raster export geometry. Width, height and the upper-left corner are the
 * rectangle's values multiplied by DBSurveyExporterHelper.CM2M. Its own angle is passed through,
 * and Polygon is built by the rectangle on each call.
 */
using Alvetro.GDAL.Raster;
using Alvetro.Common.MGeometry;


namespace NaviModel.DTM.Exporters
{
    public class ExportRasterGeometryRect : IExportRasterGeometry
    {
        /// <summary>
        /// Protected, so derived classes can read the rectangle directly.
        /// </summary>
        protected ERect _rectangle;

        public ExportRasterGeometryRect(ERect rectangle)
        {
            _rectangle = rectangle;
        }

        public ERect Rectangle
        {
            get
            {
                return _rectangle;
            }
        }

        /// <summary>
        /// Rectangle width in meters.
        /// </summary>
        public double Width_m
        {
            get
            {
                return _rectangle.w_cm * DBSurveyExporterHelper.CM2M;
            }
        }

        /// <summary>
        /// Rectangle height in meters.
        /// </summary>
        public double Height_m
        {
            get
            {
                return _rectangle.h_cm * DBSurveyExporterHelper.CM2M;
            }
        }

        /// <summary>
        /// Rectangle rotation in degree.
        /// </summary>
        public double Angle_deg
        {
            get
            {
                // The rectangle's rotation is passed through unchanged, unlike the polygon
                // geometry, which always reports zero.
                return _rectangle.angle_deg;
            }
        }

        /// <summary>
        /// The rectangle upper left position in meters.
        /// </summary>
        public EVector2D PosUpperLeft_m
        {
            get
            {
                return new EVector2D(new EVector2D(_rectangle.UpperLeft) * DBSurveyExporterHelper.CM2M);
            }
        }

        public EPolygon2D Polygon
        {
            get
            {
                return _rectangle.GetPolygon();
            }
        }
    }
}
