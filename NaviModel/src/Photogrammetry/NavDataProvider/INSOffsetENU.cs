/*
 * Parses a six-value offset, position X, Y and Z plus yaw, pitch and roll angles, from a text line
 * that has already been split into fields.
 */
using System.Globalization;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    public class INSOffsetENU
    {
        public double X;
        public double Y;
        public double Z;
        public double Yaw;
        public double Pitch;
        public double Roll;

        /// <summary>
        /// Reads fields 1 to 6 in order, leaving field 0 to the caller, and stops at the first
        /// field that fails, reporting which one through failReason; on failure insOffset stays
        /// null. The array must hold at least seven entries or indexing throws. Parsing uses the
        /// invariant culture with NumberStyles.Number, so a decimal point is accepted but exponent
        /// forms such as "1e3" are rejected.
        /// </summary>
        public static bool TryParse(string[] lineParts, out FailedParseReason failReason, out INSOffsetENU insOffset)
        {
            insOffset = null;
            failReason = FailedParseReason.None;

            if (!double.TryParse(lineParts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out double x))
            {
                failReason = FailedParseReason.InvalidX;
                return false;
            }

            if (!double.TryParse(lineParts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out double y))
            {
                failReason = FailedParseReason.InvalidY;
                return false;
            }

            if (!double.TryParse(lineParts[3], NumberStyles.Number, CultureInfo.InvariantCulture, out double z))
            {
                failReason = FailedParseReason.InvalidZ;
                return false;
            }

            if (!double.TryParse(lineParts[4], NumberStyles.Number, CultureInfo.InvariantCulture, out double yaw))
            {
                failReason = FailedParseReason.InvalidYaw;
                return false;
            }

            if (!double.TryParse(lineParts[5], NumberStyles.Number, CultureInfo.InvariantCulture, out double pitch))
            {
                failReason = FailedParseReason.InvalidPitch;
                return false;
            }

            if (!double.TryParse(lineParts[6], NumberStyles.Number, CultureInfo.InvariantCulture, out double roll))
            {
                failReason = FailedParseReason.InvalidRoll;
                return false;
            }

            insOffset = new INSOffsetENU
            {
                X = x, Y = y, Z = z, Yaw = yaw, Pitch = pitch, Roll = roll
            };
            return true;
        }
    }
}
