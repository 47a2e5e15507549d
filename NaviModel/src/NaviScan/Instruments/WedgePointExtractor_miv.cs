/*
 * Turns one wedge-sonar packet into points by averaging blocks of rows per beam between 60% and
 * 70% of the line count. Each block's mean is placed at the block's middle row along the beam's
 * absolute bearing, with z set to the negated mean intensity. The mounting offset is rotated by
 * the gyro heading and added to the given position before the beams are walked.
 */
using Alvetro.Common.MGeometry;
using static NaviScanCommunication.NaviScanPackages;
using System;
using System.Collections.Generic;

namespace NaviModel.NaviScan.Instruments
{
    public class WedgePointExtractor_miv : WedgePointExtractor
    {

        public override List<EVector3D> getWedgePoints(
            EVector3D interpolatedPos_m,
            double interpolatedGyro,
            WedgeInstrumentDataV2Full packet)
        {
            List<EVector3D> res = new List<EVector3D>();

            CommonInstrumentData mountingInfo = packet.Packet.instrument;
            double gyro = interpolatedGyro;

            WedgeInstrumentData data = packet.Packet;

            // No beams, or a missing bearing or intensity array, yields an empty list.
            uint beams = data.number_of_beams;
            if (beams == 0 || packet.BeamBearings_deg == null || packet.BeamIntensities == null)
                return res;
            // lineMax marks 60% and lineMin 70% of the lines, and the loop runs upward from
            // lineMax to lineMin.
            int lineMax = (int)(data.number_of_lines * 0.6);
            int lineMin = (int)(data.number_of_lines * 0.7);
            // Block height grows with range and shrinks with beam count: 200 lines and 256 beams
            // give lineMax 120 and stepSize ceil(2π·120/256) = 3. A band starting at row 0 makes
            // stepSize 0, and the method returns nothing.
            int stepSize = (int)Math.Ceiling(2 * Math.PI * lineMax / beams);
            if (stepSize <= 0)
                return res;
            int n_points_in_line = (int)Math.Ceiling((float)(lineMin - lineMax) / stepSize);

            // Point spacing is 98% of the row spacing, which here is the last-line radius over
            // number_of_lines - 1.
            float linestep = data.radius_of_last_line_m / (data.number_of_lines - 1);
            double R = 0.98 * linestep;

            double sinbg, cosbg, x, y;

            int totalPoints = 0;
            int maxStep_n_beams = stepSize / 2;
            sinbg = Math.Sin(gyro * Alvetro.Common.MGeometry.Geometry.DEG2RAD);
            cosbg = Math.Cos(gyro * Alvetro.Common.MGeometry.Geometry.DEG2RAD);
            x = mountingInfo.mnt_x;
            y = mountingInfo.mnt_y;
            // Rotates the mount offset by the gyro heading and adds it to interpolatedPos_m in
            // place. EVector3D is a reference type, so the caller's vector moves too.
            double xTmp = cosbg * x + sinbg * y;
            y = -sinbg * x + cosbg * y;
            x = xTmp;
            interpolatedPos_m.x += x;
            interpolatedPos_m.y += y;

            for (int beam = 0; beam < beams && beam < packet.BeamBearings_deg.Length; beam++)
            {
                double b = gyro + mountingInfo.mnt_heading + packet.BeamBearings_deg[beam];
                sinbg = Math.Sin(b * Alvetro.Common.MGeometry.Geometry.DEG2RAD);
                cosbg = Math.Cos(b * Alvetro.Common.MGeometry.Geometry.DEG2RAD);
                x = 0;
                // Rotating (0, R) by the bearing gives the per-row step (R·sin b, R·cos b).
                y = R;
                xTmp = cosbg * x + sinbg * y;
                y = -sinbg * x + cosbg * y;
                x = xTmp;
                for (int i = lineMax; i < lineMin; i += stepSize)
                {
                    //iterate line
                    long lastIndex = (long)(i + stepSize - 1) * beams + beam;
                    if (lastIndex >= packet.BeamIntensities.Length)
                        break;
                    int sum = 0;
                    for (int n = 0; n < stepSize; n++)
                    {
                        sum += packet.BeamIntensities[(i + n) * beams + beam];
                    }
                    // Each point sits at the block's middle row, i + stepSize/2, and z is minus
                    // the mean intensity; 30, 60 and 90 give -60.
                    var ep = new EVector3D()
                    {
                        z = -1f * sum / stepSize,
                        x = (i + maxStep_n_beams) * x + interpolatedPos_m.x,
                        y = (i + maxStep_n_beams) * y + interpolatedPos_m.y
                    };
                    res.Add(ep);
                    totalPoints++;
                }
            }
            return res;
        }
    }
}
