/*
 * Decides whether two overlap items pass an angle test and, if they do, computes their overlap.
 * ValidFilterCriteria turns one value from each item's first outline ring into a heading
 * difference between 0 and 90 degrees. It then compares that difference with a target angle plus
 * or minus an uncertainty. HasValidOverlap hands the geometry work to an OGR-based calculator. The
 * two angle settings are the only state that is serialized and compared, and Clone rebuilds the
 * filter from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public class OverlapAngleFilter : IOverlapFilter, ESerializable, IComparable, ICloneable
    {
        private double _overlapAngle_deg;
        private double _acceptedUncertainty_deg;
        private IOverlapCalculator _overlapCalculator;

        public string FilterName {
            get { return "Overlap Angle Filter"; }
        }

        public double OverlapAngle_deg {
            get { return _overlapAngle_deg; }
            // The C# remainder keeps the sign of the value, so 200 becomes 20 and -200 becomes
            // -20.
            set { _overlapAngle_deg = value % 180; }
        }

        public double AcceptedUncertainty_deg {
            get { return _acceptedUncertainty_deg; }
            // The remainder keeps the sign here too: 100 becomes 10 and -100 becomes -10.
            set { _acceptedUncertainty_deg = value % 90; }
        }
        
        public OverlapAngleFilter() {
            _overlapCalculator = new OverlapCalculatorOgr();
            _overlapAngle_deg = 0;
            _acceptedUncertainty_deg = 0;
        }
        
        public OverlapAngleFilter(double overlapAngle_deg, double acceptedUncertainty_deg) {
            _overlapCalculator = new OverlapCalculatorOgr();
            _overlapAngle_deg = overlapAngle_deg % 180;
            // The absolute value is taken after the remainder, so -100 gives 10.
            _acceptedUncertainty_deg = Math.Abs(acceptedUncertainty_deg % 90);
        }

        public bool ValidFilterCriteria(IOverlapItem blockA, IOverlapItem blockB) {
            double widthA;
            double heightA;
            double depthA;
            EVector3D centroidA;
            
            // Only the first outline ring is measured, and of its outputs only the depth value is
            // used below, as the heading.
            Geometry.getWidthAndHeightOfPolygon(blockA.Outline.First(), out widthA, out heightA, out depthA, out centroidA);

            double widthB;
            double heightB;
            double depthB;
            EVector3D centroidB;
            
            Geometry.getWidthAndHeightOfPolygon(blockB.Outline.First(), out widthB, out heightB, out depthB, out centroidB);
            
            // Headings are reduced to 0 to under 180, so headings -10 and 170 give a difference
            // of 0.
            var angle = CalculateHeadingDifference_deg(depthA, depthB);

            //Accept if difference between found headings are within accepted difference of angle and angle + accepted difference
            if (angle <= _overlapAngle_deg + _acceptedUncertainty_deg &&
                angle >= _overlapAngle_deg - _acceptedUncertainty_deg) {
                // With a target of 90 and an uncertainty of 5 the window is 85 to 95, but the
                // difference never exceeds 90, so only 85 to 90 can pass.
                return true;
            }

            return false;
        }

        public bool HasValidOverlap(IOverlapItem blockA, IOverlapItem blockB, out List<List<EVector2D>> intersectionList, out EVector2D centroid) {
            return _overlapCalculator.ItemsAreOverlapping(blockA, blockB, out intersectionList, out centroid);
        }

        public object Clone() {
            // Going through the constructor applies the remainders again and creates a new
            // calculator, so a clone shares no calculator with its source.
            return new OverlapAngleFilter(_overlapAngle_deg, _acceptedUncertainty_deg);
        }

        /// <summary>
        /// Headings 10 and 190 both reduce to 10, giving a difference of 0. The result range is 0
        /// to 90, so 170 and 10 differences are folded together.
        /// </summary>
        private double CalculateHeadingDifference_deg(double headingA, double headingB) {

            //When two lines are perpendicular the bisecting angle is the same for both sides of the lines.
            //Therefor all angles are limitted to 180 degrees.
            //This is corrected by the module operation
            double angle1 = ((headingA % 180.0) + 180.0) % 180.0;
            double angle2 = ((headingB % 180.0) + 180.0) % 180.0;
            double difference = Math.Abs(angle1 - angle2);
            // Takes the shorter way round: angles 170 and 20 differ by 150, which is returned as
            // 30.
            return Math.Min(difference, 180.0 - difference);
        }

        public void Serialize(ESerializer ser) {
            // The fields are passed by ref so the serializer can fill them directly, which
            // bypasses the property setters and their remainders.
            ser.SerializeDouble(ref _overlapAngle_deg, "OverlapAngleDeg");
            ser.SerializeDouble(ref _acceptedUncertainty_deg, "AcceptedUncertaintyDeg");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            // Throws on every call; the filter holds no lists.
            throw new NotSupportedException(); 
        }

        public string GetTypeName() {
            return "OverlapAngleFilter";
        }

        public int CompareTo(object obj) {
            if (obj is OverlapAngleFilter && 
                (Math.Abs(_overlapAngle_deg - ((OverlapAngleFilter)obj)._overlapAngle_deg) < ComparerTolerance) &&
                (Math.Abs(_acceptedUncertainty_deg - ((OverlapAngleFilter)obj)._acceptedUncertainty_deg) < ComparerTolerance)) {
                // Both settings must match within 1e-12. Otherwise -1 is returned, never a
                // positive value, so this works as an equality test and not as an ordering.
                return 0;
            }
            return -1;
        }
        static private double ComparerTolerance = 1e-12;
    }
}
