/*
 * Holds two slider values as doubles with field-by-field equality.
 */
namespace EJoystick.Gamepad.State_Information
{
    public class SliderState
    {
        public double Slider0;
        public double Slider1;

        public override bool Equals(object obj)
        {
            // Null or any other runtime type, subclasses included, yields false before the cast.
            if (obj == null || (!this.GetType().Equals(obj.GetType())))
            {
                return false;
            }

            var vals = (SliderState)obj;
            // Compared with ==, so a NaN slider value makes the instance unequal even to itself.
            return vals.Slider0 == this.Slider0 && vals.Slider1 == this.Slider1;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
