/*
 * Holds error-ellipse results and derives degree, heading and ratio values from them: the major
 * and minor axis, an orientation Phi in radians, a criterion-circle radius and a relative height
 * standard deviation. Every field starts as NaN, which marks it as not computed, and IsValid looks
 * at the two axes alone.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.BasicStructure;

namespace NaviModel.MOVE3.Helper
{
    public class ErrorEllipseStatistics
    {
        const double Rad_to_deg = 180.0 / Math.PI;

        public double                  _dMajorAxis = double.NaN;
        public double                  _dMinorAxis = double.NaN;
        public double                  _dPhi       = double.NaN;
        public double                  _dRadiusCriterionCircle = double.NaN;
        public double                  _dRelativeHeightSD = double.NaN;
        
        public ErrorEllipseStatistics()
        {
            _dMajorAxis             = double.NaN;
            _dMinorAxis             = double.NaN;
            _dPhi                   = double.NaN;
            _dRadiusCriterionCircle = double.NaN;
            _dRelativeHeightSD      = double.NaN;
        }

        public double MajorAxis
        {
            get { return _dMajorAxis; }
            set { _dMajorAxis = value; }
        }
        public double MinorAxis
        {
            get { return _dMinorAxis; }
            set { _dMinorAxis = value; }
        }
        public double Phi
        {
            get { return _dPhi; }
            set { _dPhi = value; }
        }
        /// <summary>
        /// in degree
        /// </summary>
        public double PhiInDeg
        {
            get { return Rad_to_deg * _dPhi; }
        }
        /// <summary>
        /// in degree
        /// </summary>
        public double PhiHeadingInDeg
        {
            get 
            {
                // Folds the angle into 0..360 inclusive. The C# remainder keeps the sign, so -450
                // becomes -90 and then 270, -270 becomes 90, and 450 becomes 90.
                double deg = Rad_to_deg * _dPhi;
                if (deg < -360.0) deg %= 360.0;
                if (deg < 0)      deg += 360.0;
                if (deg > 360.0)  deg %= 360.0;
                return deg;
            }
        }
        /// <summary>
        /// in degree
        /// </summary>
        public double PhiHeadingOrientation
        {
            // Shifts the heading back by a quarter turn, so a heading of 90 gives 0 and a heading
            // of 30 gives -60; results range from -90 to 270.
            get { return PhiHeadingInDeg - 90.0; }
        }

        public double RadiusCriterionCircle
        {
            get { return _dRadiusCriterionCircle; }
            set { _dRadiusCriterionCircle = value; }
        }
        
        public double RelativeHeightSD
        {
            get { return _dRelativeHeightSD; }
            set { _dRelativeHeightSD = value; }
        }

        public double MajorOverMinor
        {
            get
            {
                // Returns NaN instead of dividing when either axis is unset; a zero minor axis
                // still yields infinity.
                if (IsValid == false)
                    return double.NaN;
                else
                    return _dMajorAxis / _dMinorAxis;
            }
        }
        public double MajorOverRadiusCriterionCircle
        {
            // There is no validity check here: an unset field gives NaN, and a zero radius with a
            // non-zero major axis gives infinity.
            get { return _dMajorAxis / _dRadiusCriterionCircle; }
        }


        public bool IsValid
        {
            get { return !double.IsNaN(_dMajorAxis) && !double.IsNaN(_dMinorAxis); }
        }
    }
}
