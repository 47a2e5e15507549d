/*
 * Holds rotation about the X, Y and Z axes as doubles, with a copy constructor and field-by-field
 * equality.
 */
namespace EJoystick.Gamepad.State_Information
{
    public class RotationState
    {
        public double XRotation;
        public double YRotation;
        public double ZRotation;

        /// <summary>
        /// Copies the three values, so the new instance is independent; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public RotationState(RotationState rotationState)
        {
            XRotation = rotationState.XRotation;
            YRotation = rotationState.YRotation;
            ZRotation = rotationState.ZRotation;
        }

        public RotationState() { }
        public override bool Equals(object obj)
        {
            // Null or any other runtime type, subclasses included, yields false before the cast,
            // so the cast cannot fail.
            if (obj == null || (!this.GetType().Equals(obj.GetType())))
            {
                return false;
            }

            var vals = (RotationState)obj;
            // Compared with ==, so a NaN in any field makes the comparison false, and 0.0 equals
            // -0.0.
            return vals.XRotation == this.XRotation && vals.YRotation == this.YRotation && vals.ZRotation == this.ZRotation;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
