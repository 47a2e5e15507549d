/*
 * Writes each point as one text line of x, y and z with a fixed number of decimals, optionally
 * followed by r, g, b and intensity, all joined by the chosen separator. The line is built in a
 * reused StringBuilder and written to a StreamWriter that open creates and close closes.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using System;
using System.Globalization;
using System.IO;
using System.Text;



namespace NaviModel
{
    public class BelrolioXyzWriter : ISomeWriter
    {
        private StreamWriter sw;
        private bool export_rgb;
        private bool export_i;
        private String F;
        private String separator;
        private StringBuilder sb=new StringBuilder();
        public BelrolioXyzWriter(  bool export_rgb, bool export_i, int numdecimals, String separator)
        {
            this.export_rgb = export_rgb;
            this.export_i = export_i;
            // Standard fixed-point format; numdecimals 3 gives "F3", which prints 12.34567 as
            // 12.346.
            F="F"+numdecimals;
            this.separator = separator;
        }

        public void open(string fn, BlobStats stats, SimpleGeodesy geo)
        {
            sw = new StreamWriter(fn);
        }

        public void close(progressCallback cb)
        {
            sw.Close();
        }

        public void writepoint(EVector3D xyz, EVector3D rgb, float intensity)
        {
            double x = xyz.x;
            double y = xyz.y;
            double z = xyz.z;

            sb.Clear();
            // Invariant culture keeps '.' as the decimal mark whatever the system locale.
            sb.Append(x.ToString(F, CultureInfo.InvariantCulture));
            sb.Append(separator);
            sb.Append(y.ToString(F, CultureInfo.InvariantCulture));
            sb.Append(separator);
            sb.Append(z.ToString(F, CultureInfo.InvariantCulture));
            if (export_rgb)
            {
                sb.Append(separator);
                // Colour and intensity use default formatting, not the F format, so they carry as
                // many digits as needed.
                sb.Append(rgb.x.ToString(CultureInfo.InvariantCulture));
                sb.Append(separator);
                sb.Append(rgb.y.ToString(CultureInfo.InvariantCulture));
                sb.Append(separator);
                sb.Append(rgb.z.ToString(CultureInfo.InvariantCulture));
            }
            if (export_i)
            {
                sb.Append(separator);
                sb.Append(intensity.ToString(CultureInfo.InvariantCulture));
            }
            sw.WriteLine(sb.ToString());
            sb.Clear();

        }
    }
}
