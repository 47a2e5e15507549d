/*
 * Holds pitch, roll and heading parsed from text with the invariant culture, so a dot is always
 * read as the decimal separator.
 */
using System.Globalization;

namespace NaviModel.ROV_Protocols.Containers
{
    class Attitude
    {
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public double Heading { get; set; }

        public Attitude(string pitch, string roll, string heading)
        {
            // Any null or non-numeric component throws here, so no object is returned.
            this.Pitch = double.Parse(pitch, CultureInfo.InvariantCulture);
            this.Roll = double.Parse(roll, CultureInfo.InvariantCulture);
            this.Heading = double.Parse(heading, CultureInfo.InvariantCulture);
        }
    }
}
