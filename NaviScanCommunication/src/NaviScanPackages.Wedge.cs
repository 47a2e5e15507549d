using System.Runtime.InteropServices;

namespace NaviScanCommunication
{
    public static partial class NaviScanPackages
    {
        /// <summary>
        /// Header of a wedge (forward-looking sonar) package: the common header, then the fan's beam
        /// and line counts and the ranges of its first and last line. On the TCP link it is followed by
        /// one float bearing per beam and lines x beams water-column bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WedgeInstrumentData
        {
            public CommonInstrumentData instrument;
            public uint number_of_beams;
            public uint number_of_lines;
            public float radius_of_first_line_m;
            public float radius_of_last_line_m;
        }

        /// <summary>A wedge package with its beam bearings (degrees) and water-column intensities.</summary>
        public class WedgeInstrumentDataV2Full
        {
            public WedgeInstrumentData Packet;
            public float[] BeamBearings_deg;
            public byte[] BeamIntensities;

            public WedgeInstrumentDataV2Full(WedgeInstrumentData packet, float[] beamBearings_deg, byte[] beamIntensities)
            {
                Packet = packet;
                BeamBearings_deg = beamBearings_deg;
                BeamIntensities = beamIntensities;
            }
        }
    }
}
