/*
 * Maps an AHRS mounting-orientation setting to a rotation matrix. Each named enum value is tied to
 * a fixed triple of yaw, pitch and roll angles in degrees, and the caller's custom angles are used
 * only for Custom. CreateSO3Geometry turns a triple into a matrix by multiplying three single-axis
 * SO3 exponentials and wrapping the product in a TF. None and any value without its own case skip
 * that step and return a freshly constructed TF.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SO3;
using static NaviModel.ROV_Protocols.Utility;

namespace NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters
{
    /// <summary>
    /// Conversion of AHRS orientation to a rotation matrix
    /// </summary>
    public static class APBoardOrientationConverter
    {
        /// <summary>
        /// Get AHRS Orientation matrix from an orientation setting.
        /// </summary>
        public static EMatrix GetAHRSOrientationMatrix(AhrsOrientation apOrientationParameterValue, double customRoll, double customPitch, double customYaw)
        {
            // Every case passes its angles to CreateSO3Geometry in yaw, pitch, roll order, so
            // combined names are read back to front: for example Roll180Yaw45 becomes (45, 0,
            // 180), and Roll90Pitch180Yaw90 becomes (90, 180, 90).
            switch (apOrientationParameterValue)
            {
                // No rotation is composed here; the result is whatever a default-constructed TF
                // holds.
                case AhrsOrientation.None:
                    return new TF();
                case AhrsOrientation.Yaw45:
                    return CreateSO3Geometry(45, 0, 0);
                case AhrsOrientation.Yaw90:
                    return CreateSO3Geometry(90, 0, 0);
                case AhrsOrientation.Yaw135:
                    return CreateSO3Geometry(135, 0, 0);
                case AhrsOrientation.Yaw180:
                    return CreateSO3Geometry(180, 0, 0);
                case AhrsOrientation.Yaw225:
                    return CreateSO3Geometry(225, 0, 0);
                case AhrsOrientation.Yaw270:
                    return CreateSO3Geometry(270, 0, 0);
                case AhrsOrientation.Yaw315:
                    return CreateSO3Geometry(315, 0, 0);
                case AhrsOrientation.Roll180:
                    return CreateSO3Geometry(0, 0, 180);
                case AhrsOrientation.Roll180Yaw45:
                    return CreateSO3Geometry(45, 0, 180);
                case AhrsOrientation.Roll180Yaw90:
                    return CreateSO3Geometry(90, 0, 180);
                case AhrsOrientation.Roll180Yaw135:
                    return CreateSO3Geometry(135, 0, 180);
                case AhrsOrientation.Pitch180:
                    return CreateSO3Geometry(0, 180, 0);
                case AhrsOrientation.Roll180Yaw225:
                    return CreateSO3Geometry(225, 0, 180);
                case AhrsOrientation.Roll180Yaw270:
                    return CreateSO3Geometry(270, 0, 180);
                case AhrsOrientation.Roll180Yaw315:
                    return CreateSO3Geometry(315, 0, 180);
                case AhrsOrientation.Roll90:
                    return CreateSO3Geometry(0, 0, 90);
                case AhrsOrientation.Roll90Yaw45:
                    return CreateSO3Geometry(45, 0, 90);
                case AhrsOrientation.Roll90Yaw90:
                    return CreateSO3Geometry(90, 0, 90);
                case AhrsOrientation.Roll90Yaw135:
                    return CreateSO3Geometry(135, 0, 90);
                case AhrsOrientation.Roll270:
                    return CreateSO3Geometry(0, 0, 270);
                case AhrsOrientation.Roll270Yaw45:
                    return CreateSO3Geometry(45, 0, 270);
                case AhrsOrientation.Roll270Yaw90:
                    return CreateSO3Geometry(90, 0, 270);
                case AhrsOrientation.Roll270Yaw135:
                    return CreateSO3Geometry(135, 0, 270);
                case AhrsOrientation.Pitch90:
                    return CreateSO3Geometry(0, 90, 0);
                case AhrsOrientation.Pitch270:
                    return CreateSO3Geometry(0, 270, 0);
                case AhrsOrientation.Pitch180Yaw90:
                    return CreateSO3Geometry(90, 180, 0);
                case AhrsOrientation.Pitch180Yaw270:
                    return CreateSO3Geometry(270, 180, 0);
                case AhrsOrientation.Roll90Pitch90:
                    return CreateSO3Geometry(0, 90, 90);
                case AhrsOrientation.Roll180Pitch90:
                    return CreateSO3Geometry(0, 90, 180);
                case AhrsOrientation.Roll270Pitch90:
                    return CreateSO3Geometry(0, 90, 270);
                case AhrsOrientation.Roll90Pitch180:
                    return CreateSO3Geometry(0, 180, 90);
                case AhrsOrientation.Roll270Pitch180:
                    return CreateSO3Geometry(0, 180, 270);
                case AhrsOrientation.Roll90Pitch270:
                    return CreateSO3Geometry(0, 270, 90);
                case AhrsOrientation.Roll180Pitch270:
                    return CreateSO3Geometry(0, 270, 180);
                case AhrsOrientation.Roll270Pitch270:
                    return CreateSO3Geometry(0, 270, 270);
                case AhrsOrientation.Roll90Pitch180Yaw90:
                    return CreateSO3Geometry(90, 180, 90);
                case AhrsOrientation.Roll90Yaw270:
                    return CreateSO3Geometry(270, 0, 90);
                // The three angles are taken straight from the member name; the name lists them in
                // the same yaw, pitch, roll order that the call uses.
                case AhrsOrientation.Yaw293Pitch68Roll180:
                    return CreateSO3Geometry(293, 68, 180);
                case AhrsOrientation.Pitch315:
                    return CreateSO3Geometry(0, 315, 0);
                case AhrsOrientation.Roll90Pitch315:
                    return CreateSO3Geometry(0, 315, 90);
                // The method's parameters arrive as roll, pitch, yaw but are reordered to yaw,
                // pitch, roll here. They are treated as degrees, because CreateSO3Geometry
                // converts them to radians.
                case AhrsOrientation.Custom:
                    return CreateSO3Geometry(customYaw, customPitch, customRoll);
                // Any enum value without a case, including an integer cast to an undefined member,
                // gets the same result as None rather than an exception.
                default:
                    return new TF();
            }
        }

        /// <summary>
        /// Builds R = Rz(yaw) · Ry(pitch) · Rx(roll), where each factor is the exponential of a
        /// twist with a single nonzero component (third, second and first respectively), each angle
        /// converted from degrees to radians.
        /// </summary>
        private static EMatrix CreateSO3Geometry(double Yaw_deg, double Pitch_deg, double Roll_deg)
        {
            // Yaw is the leftmost factor, so when the matrix multiplies a column vector, roll acts
            // first and yaw last. Changing the order of the products would change the result for
            // combined settings such as Roll90Yaw90, though not for single-axis ones.
            var R1 = SO3.exp(new Twist { 0, 0, Convert.DegToRad(Yaw_deg) });
            var R1_R2 = R1 * SO3.exp(new Twist { 0, Convert.DegToRad(Pitch_deg), 0 });
            // The product is wrapped in a TF so that this path returns the same kind of object as
            // the None and default branches.
            return new TF(R1_R2 * SO3.exp(new Twist { Convert.DegToRad(Roll_deg), 0, 0 }));
        }
    }
}
