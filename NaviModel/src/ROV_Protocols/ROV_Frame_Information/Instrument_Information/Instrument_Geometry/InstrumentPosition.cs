/*
 * Holds an instrument's mounting offset in metres as fore, starboard and heave components, zero by
 * default. Values are read and written through ESerializer, and InstrumentGeometry turns them into
 * the translation part of its transform.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry
{
    public class InstrumentPosition : ESerializable
    {
        public double Fore;
        public double Starboard;
        /// <summary>
        /// InstrumentGeometry uses this as the third translation component, after Fore and
        /// Starboard.
        /// </summary>
        public double Heave_NED;

        /// <summary>
        /// Position [ meters ] in Transform Module coordinate frame (Eq M7 coordinate frame, positive starboard, up, forward).
        /// </summary>
        public InstrumentPosition(double fore, double starboard, double heave_NED)
        {
            this.Fore = fore;
            this.Starboard = starboard;
            this.Heave_NED = heave_NED;
        }

        public InstrumentPosition()
        {
            this.Fore = 0;
            this.Starboard = 0;
            this.Heave_NED = 0;
        }

        public void Serialize(ESerializer ser)
        {
            // Missing keys load as -1 metres, not the 0 the parameterless constructor uses. The
            // thruster-named keys are shared with InstrumentAttitude's naming.
            ser.SerializeDouble(ref this.Fore, "ThrusterPositionFore", -1);
            ser.SerializeDouble(ref this.Starboard, "ThrusterPositionStarboard", -1);
            ser.SerializeDouble(ref this.Heave_NED, "ThrusterPositionHeave", -1);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Returns a fixed label that differs from the class name.
        /// </summary>
        public string GetTypeName()
        {
            return "Thruster Position";
        }
    }
}
