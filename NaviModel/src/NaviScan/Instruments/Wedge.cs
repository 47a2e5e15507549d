using System;
using Alvetro.Common.ESerializer;
using CaltaTec;
using SelroNor;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Forward-looking sonar instrument (NaviScan's "F:" sidescan sensors, the FLS over DDS). It
    /// keeps the last wedge package, draws it as a fan at the CRP and mounting the package gives,
    /// and hands each package on as one range per beam: the range of the first line whose
    /// intensity reaches the detection threshold, or the last line's range when none does.
    /// </summary>
    public class Wedge : InstrumentNode
    {
        public event Action<WedgeData> OnWedgeDataReceived;
        public event Action OnWedgeRemoved;

        private readonly WedgeDrawing _drawing = new WedgeDrawing();
        private WedgeInstrumentDataV2Full _lastPackage;
        private int detectionThreshold = 128;
        /// <summary>Mounting of the sonar head on the vehicle, in degrees; RovBridge stamps it on the wedges it builds from single-beam pings.</summary>
        public double MountRoll_deg, MountPitch_deg, MountHeading_deg;

        public static string s_GetTypeName()
        {
            return "Wedge";
        }

        public void handleWedgeData(WedgeInstrumentDataV2Full data)
        {
            _lastPackage = data;
            OnWedgeDataReceived?.Invoke(GetWedgeData(data, detectionThreshold));
        }

        public static WedgeData GetWedgeData(WedgeInstrumentDataV2Full data, int threshold)
        {
            int beams = data.BeamBearings_deg.Length;
            int lines = (int)data.Packet.number_of_lines;
            double first_m = data.Packet.radius_of_first_line_m;
            double step_m = lines > 1 ? (data.Packet.radius_of_last_line_m - first_m) / (lines - 1) : 0;
            var distances = new double[beams];
            var angles = new double[beams];
            for (int beam = 0; beam < beams; beam++)
            {
                angles[beam] = data.BeamBearings_deg[beam];
                distances[beam] = data.Packet.radius_of_last_line_m;
                // Intensities are stored line by line, one byte per beam.
                for (int line = 0; line < lines; line++)
                {
                    long index = (long)line * beams + beam;
                    if (index >= data.BeamIntensities.Length)
                        break;
                    if (data.BeamIntensities[index] >= threshold)
                    {
                        distances[beam] = first_m + line * step_m;
                        break;
                    }
                }
            }
            return new WedgeData(distances, angles);
        }

        public override void DrawTransparentGL(GLParameters glp)
        {
            base.DrawTransparentGL(glp);
            if (_lastPackage != null)
                _drawing.DrawTransparentGL(glp, _lastPackage, false);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Wedge");
            dgc.addInt("Detection threshold", nameof(detectionThreshold), "", 1.0);
            dgc.addDouble("Mount roll", nameof(MountRoll_deg), "deg", 1);
            dgc.addDouble("Mount pitch", nameof(MountPitch_deg), "deg", 1);
            dgc.addDouble("Mount heading", nameof(MountHeading_deg), "deg", 1);
            dgc.addClass(_drawing);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref detectionThreshold, "DetectionThreshold", 128);
            ser.SerializeDouble(ref MountRoll_deg, "MountRoll_deg", 0);
            ser.SerializeDouble(ref MountPitch_deg, "MountPitch_deg", 0);
            ser.SerializeDouble(ref MountHeading_deg, "MountHeading_deg", 0);
            ser.SerializeSerializable(_drawing, "Drawing");
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            OnWedgeRemoved?.Invoke();
        }
    }
}
