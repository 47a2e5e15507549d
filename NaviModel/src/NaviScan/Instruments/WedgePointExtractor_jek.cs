/*
 * Turns one wedge-sonar packet into points taken from a thin band of rows around center_pct of the
 * range. For each beam, each row in the band gives a point along the beam's absolute bearing from
 * the sensor head, with z replaced by that cell's intensity. getRowRange picks the band, and
 * getAbsoluteWedgeHeadPosition places the head from the reference point, heading and mounting
 * offsets.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static NaviScanCommunication.NaviScanPackages;
using System.Collections.Generic;

namespace NaviModel.NaviScan.Instruments
{
    public class WedgePointExtractor_jek : WedgePointExtractor
    {

        /// <summary>
        /// Band centre and width as percentages of the packet's line count; only the centre is
        /// exposed as a slider.
        /// </summary>
        private double center_pct = 60.0;
        private double width_pct = 1.0;

        public override List<EVector3D> getWedgePoints(
            EVector3D crp,
            double heading, 
            WedgeInstrumentDataV2Full packet)
        {
            getRowRange(packet, out int line0, out int line1);
            int beamCount = packet.BeamBearings_deg.Length;

            int rowCount = line1 - line0 + 1;

            // Row spacing in metres is the last-line radius divided by the line count: 50 m over
            // 200 lines is 0.25 m, so row 120 lies 30 m out.
            double rowStep = packet.Packet.radius_of_last_line_m / packet.Packet.number_of_lines;

            double sensorHeading = heading + packet.Packet.instrument.mnt_heading;
            

            EVector3D sensorHead = getAbsoluteWedgeHeadPosition(crp, heading, packet);
            List<EVector3D> res = new List<EVector3D>(beamCount * rowCount);

            for (int beamIndex = 0; beamIndex < beamCount; beamIndex++)
            {
                EVector3D beamDirection = new EVector3D(
                    sensorHeading + packet.BeamBearings_deg[beamIndex]
                   );

                for (int rowIndex = line0; rowIndex <= line1; rowIndex++)
                {
                    // Intensities are stored row by row, beamCount per row. An index past the end
                    // stops the remaining rows of this beam.
                    long intensityIndex = (long)rowIndex * beamCount + beamIndex;
                    if (intensityIndex < 0)
                        continue;
                    if (intensityIndex >= packet.BeamIntensities.Length)
                        break;
                    int intensity = packet.BeamIntensities[intensityIndex];
                    var ep = beamDirection * rowIndex * rowStep + sensorHead; // sailing up the wedge
                    // z holds the intensity scaled by 0.01, not a height; 150 becomes 1.5.
                    ep.z = intensity * 0.01;
                    res.Add(ep);
                }
            }

            return res;
        }

        
        /// <summary>
        /// The default 60% centre and 1% width give 59.5% and 60.5%, which with 200 lines is rows
        /// 119 to 121. Both ends are clamped to valid rows.
        /// </summary>
        private void getRowRange(WedgeInstrumentDataV2Full packet, out int line0, out int line1)
        {
            double halfwidth = width_pct * 0.5;
            double center = (center_pct - halfwidth) * 0.01;
            double center2 = (center_pct + halfwidth) * 0.01;
            line0 = (int)(packet.Packet.number_of_lines * center);
            line1 = (int)(packet.Packet.number_of_lines * center2);

            line0 = Geometry.limit(line0, 0, (int)packet.Packet.number_of_lines - 1);
            line1 = Geometry.limit(line1, 0, (int)packet.Packet.number_of_lines - 1);
        }

        /// <summary>
        /// Places the head from three mounting offsets added to the reference point: mnt_x along
        /// the heading turned clockwise by 90°, mnt_y along the heading, and mnt_z straight up.
        /// </summary>
        private static EVector3D getAbsoluteWedgeHeadPosition(EVector3D crp, double interpolatedGyro, WedgeInstrumentDataV2Full packet)
        {
            var vbg = new EVector3D(interpolatedGyro);
            var vbg90 = vbg.hatcw();
            var up = new EVector3D(0, 0, 1);
            vbg90.Scale(packet.Packet.instrument.mnt_x);
            vbg.Scale(packet.Packet.instrument.mnt_y);
            up.Scale(packet.Packet.instrument.mnt_z);
            return crp + vbg90 + vbg + up;
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addSlider("Center", nameof(center_pct), "%", 1, 0, 100, "", false);
        }
    }
}
