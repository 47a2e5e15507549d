/*
 * Holds a three-axis magnetic field reading, parsing each text component with the invariant
 * culture so a dot is always the decimal separator.
 */
using System.Globalization;

namespace NaviModel.ROV_Protocols.Containers
{
    class MagneticField
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public MagneticField(string x, string y, string z)
        {
            // Any null or non-numeric component throws here, so no object is returned.
            this.X = double.Parse(x, CultureInfo.InvariantCulture);
            this.Y = double.Parse(y, CultureInfo.InvariantCulture);
            this.Z = double.Parse(z, CultureInfo.InvariantCulture);
        }
    }
}
