/*
 * Formats a point as three fixed-decimal numbers in invariant culture, scaling x and y by one
 * factor and z by another and joining them with the separator. A single StringBuilder is reused
 * for every call.
 */
using System.Globalization;
using System.Text;

namespace NaviModel
{
    class xyzformater
    {
        readonly double scalexy, scalez;
        readonly string formatxy, formatz, separator;
        readonly StringBuilder sb = new StringBuilder();

        public xyzformater(double scalexy, double scalez, int numdecimalsxy,int numdecimalsz,string separator) 
        {
            this.scalexy = scalexy;
            this.scalez = scalez;
            // For example, 2 decimals gives "F2", so 1.5 prints as "1.50" regardless of the
            // machine's culture.
            this.formatxy = "F" + numdecimalsxy;
            this.formatz = "F" + numdecimalsz;
            this.separator = separator;
        }

        public string tostring(double x, double y, double z)
        {
            sb.Clear();
            sb.Append((x * scalexy).ToString(formatxy, CultureInfo.InvariantCulture));
            sb.Append(separator);
            sb.Append((y * scalexy).ToString(formatxy, CultureInfo.InvariantCulture));
            sb.Append(separator);
            sb.Append((z * scalez).ToString(formatz, CultureInfo.InvariantCulture));

            return sb.ToString();
        }
    }
}
