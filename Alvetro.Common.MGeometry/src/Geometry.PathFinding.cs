/*
 * Provides a clipping-operation enum and an abstract base holding the settings of a lawn mower
 * line pattern. Its hash combines only the fields that shape the pattern.
 */
namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {

        public enum ClippingType { Difference, Intersection, Union, Xor };

        public abstract class LawnMowerLineSettings
        {

            public double direction_deg;
            public bool split;
            public double avoideZoneOffset;
            public bool useArchedCorners;
            public ConnectionTypes ConnectionType;

            public enum ConnectionTypes { Arc, SinglePoint }

            public string name = "Lawn Mower Pattern";

            public double lineDistance = 10;
            public double turnRadius = 20;
            public double TotalDistance_m;
            public int TotalTurns;
            public bool turnInsideBoundary = true;
            public double TravelTime;

            public double startKP;
            public double endKP;

            /// <summary>
            /// Hashes eight shape settings. The name, the computed totals (distance, turns, travel
            /// time) and the KP range are left out, so two settings objects that differ only in
            /// those fields hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                // Unchecked lets the repeated multiplication by 397 wrap on overflow instead of
                // throwing.
                unchecked
                {
                    var hashCode = lineDistance.GetHashCode();
                    hashCode = (hashCode * 397) ^ direction_deg.GetHashCode();
                    hashCode = (hashCode * 397) ^ turnRadius.GetHashCode();
                    hashCode = (hashCode * 397) ^ split.GetHashCode();
                    hashCode = (hashCode * 397) ^ avoideZoneOffset.GetHashCode();
                    hashCode = (hashCode * 397) ^ useArchedCorners.GetHashCode();
                    hashCode = (hashCode * 397) ^ turnInsideBoundary.GetHashCode();
                    hashCode = (hashCode * 397) ^ ConnectionType.GetHashCode();
                    return hashCode;
                }
            }
        }
    }

}
