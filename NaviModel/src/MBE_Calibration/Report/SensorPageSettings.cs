/*
 * Carries what SensorPage needs: sensors grouped by type, per-block sound-velocity and tide lines,
 * and the two policy words placed into the report sentences.
 */
using System.Collections.Generic;
using Ctrls = SelroNor;

namespace NaviModel.MBE_Calibration.Report
{
	public class SensorPageSettings
	{
		public Dictionary<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>> vSensors;
		public readonly List<KeyValuePair<string, List<string>>> m_vBlockSoundVelocity;
		public readonly List<KeyValuePair<string, List<string>>> m_vBlockTide;
		public string sSoundVelocityPolicy;
		public string sTidePolicy;

		/// <summary>
		/// Stores the caller's collections by reference, so later changes to them show up when the
		/// page is built.
		/// </summary>
		public SensorPageSettings(Dictionary<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>> vSensors,
			List<KeyValuePair<string, List<string>>> mVBlockSoundVelocity, List<KeyValuePair<string, List<string>>> mVBlockTide, string sSoundVelocityPolicy, string sTidePolicy)
		{
			this.vSensors = vSensors;
			m_vBlockSoundVelocity = mVBlockSoundVelocity;
			m_vBlockTide = mVBlockTide;
			this.sSoundVelocityPolicy = sSoundVelocityPolicy;
			this.sTidePolicy = sTidePolicy;
		}
	}
}
