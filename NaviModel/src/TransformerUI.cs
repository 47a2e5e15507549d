/*
 * Converts positions given in metres for output as either easting/northing or longitude/latitude,
 * with depths or heights. TransformerUI stores two combo indices, and getTransformer maps them to
 * ENTransform or LLTransform. The z scale is +1 for depths (index 0) and -1 for heights. In each
 * transform, transform converts the numbers and format renders them as text.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NaviModel
{
    public class TransformerUI : Host
    {
        public int format;
        public int zconvention;

        public void ExposeGui(AutoControl.Handler v)
        {
            v.Combo("XY", ref format, new List<string>() { "Easting / Northing", "Latitude / Longitude" });
            v.Combo("Z", ref zconvention, new List<string>() { "Depths", "Heights" });
        }

        public IPosTransform getTransformer()
        {
            // Example: format 1 with zconvention 1 gives an LLTransform with z scale -1; any other
            // format gives ENTransform.
            var z = zconvention == 0 ? 1 : -1;

            if (format == 1)
                return new LLTransform(GlobalSingleton.DataModel.GetGeodesy(), z);
            return new ENTransform(z);
        }
    }

    public class ENTransform : IPosTransform
    {
        private UnitScheme us;
        private double zscale;
        private StringBuilder sb = new StringBuilder();

        public ENTransform(double zscale, UnitScheme us = null)
        {
            this.zscale = zscale;
            // Falls back to the global unit scheme when none is passed.
            this.us = us ?? GlobalUnitScheme.instance;
        }

        public void format(double x, double y, double z, out string x1, out string y1, out string z1)
        {
            // Values are written as given with two decimals in invariant culture, e.g. 1234.5
            // becomes "1234.50"; no unit conversion is applied here.
            x1 = x.ToString("F2", CultureInfo.InvariantCulture);
            y1 = y.ToString("F2", CultureInfo.InvariantCulture);
            z1 = z.ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// z is converted with the Z unit and then scaled by the sign convention.
        /// </summary>
        public void transform(double x_m, double y_m, double z_m, out double ox, out double oy, out double oz)
        {
            ox = us.GetXYValue(x_m);
            oy = us.GetXYValue(y_m);
            oz = us.GetZValue(z_m) * zscale;
        }
    }

    public class LLTransform : IPosTransform
    {
        private SimpleGeodesy geo;
        /// <summary>
        /// Reused on every call and overwritten before each conversion.
        /// </summary>
        private EVector3D p = new EVector3D();
        private double zscale;
        private StringBuilder sb = new StringBuilder();
        public LLTransform(SimpleGeodesy geo, double zscale)
        {
            this.geo = geo;
            this.zscale = zscale;
        }

        public void format(double lon, double lat, double z, out string x1, out string y1, out string z1)
        {
            // Longitude and latitude get eight decimals and z gets two. They are right-aligned to
            // widths 14, 14 and 8.
            x1 = GlobalUnitScheme.GetXYValue(lon).ToString("F8", CultureInfo.InvariantCulture);
            y1 = GlobalUnitScheme.GetXYValue(lat).ToString("F8", CultureInfo.InvariantCulture);
            z1 = GlobalUnitScheme.GetXYValue(z).ToString("F2", CultureInfo.InvariantCulture);

            x1 = EUtil.rightAlign(x1, 14, sb);
            y1 = EUtil.rightAlign(y1, 14, sb);
            z1 = EUtil.rightAlign(z1, 8, sb);
        }

        public void transform(double x_m, double y_m, double z_m, out double ox, out double oy, out double oz)
        {
            p.x = x_m;
            p.y = y_m;
            p.z = z_m;

            // ox receives longitude and oy latitude in degrees. z is converted with the Z unit and
            // then the depth/height sign.
            var p1 = geo.EN2WGS84LonLat_deg(p);
            ox = p1.x;
            oy = p1.y;
            oz = GlobalUnitScheme.GetZValue(p1.z) * zscale;
        }
    }
}
