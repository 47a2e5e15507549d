/*
 * Integer constants that number navigation objects, arranged as base values, maxima and interval
 * widths; for example the AIS block runs from 20000 to 20000 + 4999 = 24999, which matches
 * MAX_AIS_OBJECT_NUMBER.
 */
namespace NaviModel
{
	using Alvetro.MGeodesy;
	using System.Windows.Media.Media3D;

	public class NaviObject
	{
		/// <summary>
		/// NAV_OBJECT_VESSEL_FILTERED and NAV_OBJECT_Filtered both equal 10, which is also
		/// NAV_OBJECT_VESSEL_INTERVAL.
		/// </summary>
		public const int NAV_OBJECT_VESSEL = 0;
		public const int NAV_OBJECT_VESSEL_FILTERED = 10;
		public const int MAX_NAV_OBJECT_NUMBER = 19999;
		public const int NAV_OBJECT_AIS = 20000;
		public const int MAX_AIS_OBJECT_NUMBER = 24999;
		public const int NAV_OBJECT_AIS_INTERVAL = 4999;
		public const int NAV_ANCHORS_MAX = 16;
		public const int NAV_ANCHORS_PROPOSED_MAX = 16;
		public const int NAV_WINCHES_MAX = 16;
		public const int NAV_OBJECT_VESSEL_INTERVAL = 10;

		/// <summary>
		/// 800 + 49 = 849, so the offset block ends just before NAV_OBJECT_WINCH at 850, and 840
		/// and 841 fall inside it.
		/// </summary>
		public const int NAV_OBJECT_OFFSET = 800;
		public const int NAV_OBJECT_OFFSET_INTERVAL = 49;
		public const int NAV_OBJECT_OFFSET_840 = 840;
		public const int NAV_OBJECT_OFFSET_841 = 841;
		public const int NAV_OBJECT_WINCH = 850;
		public const int NAV_OBJECT_MLB = 900;
		public const int NAV_OBJECT_MLBS_PER_ANCHOR = 20;
		/// <summary>
		/// 320 = 16 anchors (NAV_ANCHORS_MAX) × 20 MLBs per anchor, so the MLB block runs from 900
		/// to 1220.
		/// </summary>
		public const int NAV_OBJECT_MLB_INTERVAL = 320;
		public const int NAV_OBJECT_RAW_TP = 2000;
		public const int NAV_OBJECT_FREE_USBL = 4000;
		public const int NAV_OBJECT_FREE_LBL = 4100;
		public const int NAV_OBJECT_FREE_REMOTE_NAV = 4200;
		public const int NAV_OBJECT_FREE_TARGET = 5100;

		public const int NAV_OBJECT_DAQ = 7000;

		public const int NAV_OBJECT_LOCKED_POSITION = -9999;

		public const int NAV_OBJECT_UW = 10000;
		public const int NAV_OBJECT_UW_INTERVAL = 200;
		public const int NAV_OBJECT_DIFFERENTIAL_USBL = 500;
		public const int NAV_OBJECT_KALMAN_INTERVAL = 600;

		/// <summary>
		/// 50000 + 15535 = 65535 is the top of the meta block.
		/// </summary>
		public const int NAV_OBJECT_META = 50000;
		public const int NAV_OBJECT_META_INTERVAL = 15535;

		public const int NAV_OBJECT_NaviScan = 9;

		public const int NAV_OBJECT_Filtered = 10;
		public const int NAV_OBJECT_USBL1REF = 11;
		public const int NAV_OBJECT_RadarREF = 12;
		public const int NAV_OBJECT_LBLREF = 13;
		public const int NAV_OBJECT_CableREF = 14;
		public const int NAV_OBJECT_USBL2REF = 15;
		public const int NAV_OBJECT_USBL3REF = 16;
		public const int NAV_OBJECT_Cable2REF = 17;
	}
}
