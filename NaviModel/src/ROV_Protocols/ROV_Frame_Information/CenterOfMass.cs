/*
 * Holds a center of mass as Fore, Starboard and Down, each stored in a private field. A setter
 * raises OnChanged only on a real change, so repeated equal writes are silent, while NaN raises it
 * on every write because NaN never compares equal. The value constructor sets the coordinates
 * through the same setters before any handler can exist. Serialize maps the fields to the keys
 * CoMX, CoMY and CoMZ. BaseROVFrame builds its transforms from these three values.
 */
using Alvetro.Common.ESerializer;
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    public class CenterOfMass : ESerializable
    {
        public event EventHandler OnChanged;
        private double x;
        private double y;
        private double z;
        public double Fore
        {
            get { return x; }
            set
            {
                if (x != value)
                {
                    x = value;
                    OnChanged?.Invoke(this, null);
                }
            }
        }
        public double Starboard
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    OnChanged?.Invoke(this, null);
                }
            }
        }
        public double Down
        {
            get { return z; }
            set
            {
                if (z != value)
                {
                    z = value;
                    OnChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Zero arguments leave the fields at their defaults and raise nothing.
        /// </summary>
        public CenterOfMass(double x, double y, double z)
        {
            Fore = x;
            Starboard = y;
            Down = z;
        }

        public CenterOfMass()
        {
        }

        public string GetTypeName()
        {
            return "CenterOfMass";
        }

        /// <summary>
        /// Fields are serialized directly, so loading does not raise OnChanged; missing entries
        /// default to -1.
        /// </summary>
        /// <summary>
        /// No list members to serialize.
        /// </summary>
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref x, "CoMX", -1);
            ser.SerializeDouble(ref y, "CoMY", -1);
            ser.SerializeDouble(ref z, "CoMZ", -1);
        }
    }
}
