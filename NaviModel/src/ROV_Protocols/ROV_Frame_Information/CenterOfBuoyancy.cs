/*
 * Holds a center of buoyancy as three coordinates, Fore, Starboard and Down, each stored in a
 * private field. A setter raises OnChanged only when the new value differs from the stored one, so
 * writing the same value again is silent. NaN never equals itself, so writing NaN raises the event
 * every time. The value constructor goes through the setters, but no handler can be attached yet,
 * so construction notifies nobody. Serialize reads and writes the fields under the keys CoBX, CoBY
 * and CoBZ.
 */
using System;
using Alvetro.Common.ESerializer;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    public class CenterOfBuoyancy : ESerializable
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
        /// Passing zero leaves a coordinate at its field default without raising anything.
        /// </summary>
        public CenterOfBuoyancy(double x, double y, double z)
        {
            Fore = x;
            Starboard = y;
            Down = z;
        }

        public CenterOfBuoyancy()
        {
        }

        public string GetTypeName()
        {
           return "CenterOfBuoyancy";
        }

        /// <summary>
        /// Writes the backing fields directly, so values loaded here do not raise OnChanged. The
        /// default for each coordinate is -1.
        /// </summary>
        /// <summary>
        /// No list members to serialize.
        /// </summary>
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref x, "CoBX", -1);
            ser.SerializeDouble(ref y, "CoBY", -1);
            ser.SerializeDouble(ref z, "CoBZ", -1);
        }
    }
}
