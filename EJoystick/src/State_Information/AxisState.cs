/*
 * Holds X, Y and Z axis values as doubles, with a copy constructor and field-by-field equality.
 */
namespace EJoystick.Gamepad.State_Information
{
    public class AxisState
    {
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// A null argument throws NullReferenceException on the first field read.
        /// </summary>
        public AxisState(AxisState axisState)
        {
            X = axisState.X;
            Y = axisState.Y;
            Z = axisState.Z;
        }

        public AxisState() { }

        public override bool Equals(object obj)
        {
            // Only instances of exactly the same runtime type can compare equal, so a subclass
            // instance never equals a base one.
            if (obj == null || (!this.GetType().Equals(obj.GetType())))
            {
                return false;
            }

            var vals = (AxisState)obj;
            // Uses == on doubles, so a NaN field makes an instance unequal even to itself, while
            // 0.0 and -0.0 match.
            return vals.X == this.X && vals.Y == this.Y && vals.Z == this.Z;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
