/*
 * Builds synthetic multibeam ping geometry for a fan of beams spread symmetrically about nadir
 * under a given depth, tide, roll, pitch and tilt. The constructor fixes the vessel state, and
 * getCalculatedPingTimes walks the beams. For each beam it returns a polar vector of slant range,
 * bearing and tilt, and it fills parallel lists of bearing and footprint sizes that share the
 * returned list's indexing.
 */
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using NaviModel.TPUTPE;
using System;
using System.Collections.Generic;

namespace NaviModel.TPUTPE
{
	class SyntheticPingTimes
	{
		private EVector3D m_HeadPosition = new EVector3D();

		private double m_Depth_m = 10;
		private double m_RollAngleDeg;
		private double m_tiltAngle_deg;
		private double m_pitchAngle_deg;
		private double m_SoundSpeed_mpers;
		private double m_tide_measurement_m;

		public SyntheticPingTimes(EVector3D HeadPosition, double Depth_m, double SoundSpeed_mpers, double RollAngle_deg, double PitchAngle_deg, double tiltAngle_deg, double tide_measurement_m)
		{
			m_HeadPosition = HeadPosition;
			m_Depth_m = Depth_m;
			m_pitchAngle_deg = PitchAngle_deg;
			m_tiltAngle_deg = tiltAngle_deg;
			m_RollAngleDeg = RollAngle_deg;
			m_SoundSpeed_mpers = SoundSpeed_mpers;
			m_tide_measurement_m = tide_measurement_m;
		}

		public List<EVector3D> getCalculatedPingTimes(double bearingInterval_deg, int numberOfPings, double RBW, out List<double> bearingAngles, out List<double> footPrintSizeAlong, out List<double> footPrintSizeAcross, out List<double> footPrintSizeArea)
		{
			footPrintSizeArea = new List<double>();
			footPrintSizeAcross = new List<double>();
			footPrintSizeAlong = new List<double>();
			List<EVector3D> calculatedTimes = new List<EVector3D>();
			bearingAngles = new List<double>();
			for (int i = 0; i < numberOfPings; i++)
			{
				EVector3D polar = new EVector3D();

				// Spreads numberOfPings beams evenly from -bearingInterval_deg to
				// +bearingInterval_deg; for 60 and 5 pings the angles are -60, -30, 0, 30, 60.
				double angle = -1 * bearingInterval_deg + 2 * i * bearingInterval_deg / (numberOfPings - 1);
				bearingAngles.Add(angle);
				double ShipDepth_cm = 200 * ((m_Depth_m + m_tide_measurement_m));
				double yZAngle = ShipDepth_cm * Math.Tan((m_pitchAngle_deg+ m_tiltAngle_deg) * Math.PI / 180);
				double xYAngle = ShipDepth_cm / Math.Cos(m_pitchAngle_deg * Math.PI / 180) * Math.Tan((m_RollAngleDeg + angle) * Math.PI / 180);
				double xYZAngle = Math.Sqrt(xYAngle * xYAngle + yZAngle * yZAngle);
				// Combines the vertical term with the along-track offset from pitch plus tilt and
				// the across-track offset from roll plus beam angle; with no pitch, tilt or roll
				// and a 30 degree beam the result is ShipDepth_cm / cos(30°).
				double calculatedPingTime = Math.Sqrt(ShipDepth_cm * ShipDepth_cm + xYZAngle * xYZAngle);
				// Beams pointing past horizontal get a zero range, which also zeroes their
				// along-track footprint and area, though the across-track size is still computed.
				if (Math.Abs(m_RollAngleDeg + angle) > 90 || Math.Abs(m_pitchAngle_deg) > 90)
				{
					xYZAngle = 0;
					calculatedPingTime = 0;
				}
				// Half the beam width in radians; the along-track footprint is the range scaled by
				// 0.01 times its tangent.
				double RBW_W = RBW * Math.PI / 180 * 0.5;
				double footPrintSizeTmp = calculatedPingTime * 0.01 * Math.Tan(RBW_W);

				double footprintSizeAcross = 0.5 * ShipDepth_cm * 0.01 * (Math.Tan(angle * Math.PI / 180 + RBW_W) - Math.Tan(angle * Math.PI / 180 - RBW_W));
				footPrintSizeAcross.Add(footprintSizeAcross);
				footPrintSizeAlong.Add(footPrintSizeTmp);
				footPrintSizeArea.Add(footPrintSizeTmp * footprintSizeAcross);

				double calculatedTimeShallow = calculatedPingTime;
				polar.x = calculatedTimeShallow;
				// Bearing and tilt are stored negated and in radians.
				polar.y = -1 * angle * Math.PI / 180;
				polar.z = -1 * (m_tiltAngle_deg) * Math.PI / 180;
				calculatedTimes.Add(polar);
			}
			return calculatedTimes;
		}
	}
}
