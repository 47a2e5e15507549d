/*
 * Holds four quaternion components parsed from text with the invariant culture; values are stored
 * as given, with no normalisation or check that they form a unit quaternion.
 */
using System.Globalization;

namespace NaviModel.ROV_Protocols.Containers
{
    class Quaternion
    {
        public double Q0 { get; set; }
        public double Q1 { get; set; }
        public double Q2 { get; set; }
        public double Q3 { get; set; }

        public Quaternion(string q0, string q1, string q2, string q3)
        {
            // Any null or non-numeric component throws here, so no object is returned.
            this.Q0 = double.Parse(q0, CultureInfo.InvariantCulture);
            this.Q1 = double.Parse(q1, CultureInfo.InvariantCulture);
            this.Q2 = double.Parse(q2, CultureInfo.InvariantCulture);
            this.Q3 = double.Parse(q3, CultureInfo.InvariantCulture);
        }
    }
}
