/*
 * Groups intended, actual and recovered X, Y and Z coordinates with a line number; the intended
 * values always hold a number, while the actual and recovered ones may be null.
 */
namespace IxbeLia.Dto
{
    public class PositionsDto
    {

        public double IntendedX { get; set; }
        public double IntendedY { get; set; }
        public double IntendedZ { get; set; }

        public double? ActualX { get; set; }
        public double? ActualY { get; set; }
        public double? ActualZ { get; set; }

        public double? RecoveredX { get; set; }
        public double? RecoveredY { get; set; }
        public double? RecoveredZ { get; set; }
        public double LineNumber { get; set; }
    }
}
