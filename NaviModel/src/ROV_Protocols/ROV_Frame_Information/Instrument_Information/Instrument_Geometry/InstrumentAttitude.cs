/*
 * Holds an instrument's mounting attitude as roll, pitch and yaw in degrees, zero by default.
 * InstrumentGeometry converts these angles to radians to build its rotation.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry
{
    public class InstrumentAttitude : ESerializable
    {
        //Attitude [ degrees ] in Transform Module coordinate frame (Eq M7 coordinate frame, positive starboard, up, forward).
        public double Roll_deg;
        public double Pitch_deg;
        public double Yaw_deg;

        /// <summary>
        /// Positive as indicated in TMEQM7
        /// </summary>
        public InstrumentAttitude(double roll_deg, double pitch_deg, double yaw_deg)
        {
            this.Roll_deg = roll_deg;
            this.Pitch_deg = pitch_deg;
            this.Yaw_deg = yaw_deg;
        }

        public InstrumentAttitude()
        {
            this.Roll_deg = 0;
            this.Pitch_deg = 0;
            this.Yaw_deg = 0;
        }

        public void Serialize(ESerializer ser)
        {
            // Missing keys load as -1 degrees, not the 0 the parameterless constructor uses, so a
            // partly stored attitude ends up slightly rotated. The keys use thruster names even
            // though this type describes any instrument.
            ser.SerializeDouble(ref this.Roll_deg, "ThrusterAttitudeRoll", -1);
            ser.SerializeDouble(ref this.Pitch_deg, "ThrusterAttitudePitch", -1);
            ser.SerializeDouble(ref this.Yaw_deg, "ThrusterAttitudeYaw", -1);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Returns a fixed label that differs from the class name.
        /// </summary>
        public string GetTypeName()
        {
            return "Thruster Attitude";
        }
    }
}
