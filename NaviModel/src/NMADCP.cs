/*
 * Shows an ADCP current profile. onContinuous_ADCP parses depth and velocity pairs and redraws all
 * views. DrawGL draws one arrow per entry at the ADCP position shifted by its depth, coloured
 * against the average length, plus a grey vertical line to the last depth when there are several
 * entries.
 */
using System.Collections.Generic;
using System.Globalization;

using Alvetro.Common.MGeometry;

using CaltaTec;
using NaviModel.OnlineConnection;

namespace NaviModel
{
	/// <summary>
	/// ADCP current profile shown as arrows below the ADCP position
	/// </summary>
	internal class NMADCP : ENMSelectable
	{

		private List<AdcpEntry> entries = null;

		class AdcpEntry
		{
			public double d;
			public EVector3D v;
		}

		internal void init()
		{
		}

		private EVector3D getAdcpPosition()
		{
			var conn = getParent<NMOnlineConnection>();
			if(conn != null) {
				foreach (var item in conn.getSelectables<NaviPacObject>()) {
					// The position comes from the parent connection's NaviPacObject whose m_sObj
					// is "0"; without one, the origin is used.
					if (item.m_sObj == "0") {
						return item.GetCenterPositionENZ_cm();
					}
				}
			}
			return new EVector3D(0, 0, 0);
		}

		private double getAverageLength()
		{
			if (entries == null) {
				return 0;
			}
			if (entries.Count == 0) {
				return 0;
			}

			double sum = 0;
			for (int i = 0; i < entries.Count; i++) {
				sum += entries[i].v.len();
			}
			return sum / entries.Count;
		}


		public override void DrawGL(GLParameters Glp)
		{
			if (entries == null) {
				return;
			}
			if (entries.Count == 0) {
				return;
			}
			eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.EnableBit);
			eGl.DisableLighting();
			var ave = getAverageLength();
			var pos = getAdcpPosition();
			var small = ave * 0.9;
			var big = ave * 1.1;
			for (int i = 0; i < entries.Count; i++) {
				var ps = new EVector3D(pos);
				// Depth is scaled by 100 into the centimetre position, and velocity is scaled by
				// 1000 to give the arrow length.
				ps.z += entries[i].d * 100;
				var len = entries[i].v.len();
				// Lengths over 110% of average are red, those at or under 90% are green, and the
				// rest are yellow. For example, with an average of 2, a length of 2.5 is red, 2.0
				// is yellow and 1.5 is green.
				if (len > small) {
					if (len > big) {
						eGl.glColor(255, 100, 100);
					}
					else {
						eGl.glColor(255, 255, 100);
					}
				}
				else {
					eGl.glColor(100, 255, 100);
				}
				Glp.DrawArrow(ps, ps + entries[i].v * 1000);
			}
			if (entries.Count > 1) {
				eGl.PushMatrix();
				eGl.glTranslate(pos - Glp.Camera.TargetENZ_cm);
				eGl.BeginLines();
				eGl.glColor(200, 200, 200);
				eGl.glVertex(0, 0, 0);
				eGl.glVertex(0, 0, entries[entries.Count - 1].d * 100);
				eGl.End();
				eGl.PopMatrix();
			}
			eGl.PopAttributes();
		}

		internal bool onContinuous_ADCP(Dictionary<string, string> vals)
		{
			// Keys are expected as D0,V0,D1,V1,…; pairs with a missing key, an unparsable depth or
			// a velocity without three values are skipped.
			var len = vals.Count / 2;
			var entries = new List<AdcpEntry>(len);
			for (int i = 0; i < len; i++) {
				if (vals.TryGetValue("D" + i, out var d) &&
					vals.TryGetValue("V" + i, out var v) &&
					double.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out var dd)) {
					var ss = Geometry.parseLine(v, 1);
					if (ss.Count == 3) {
						var n = new AdcpEntry();
						n.d = dd;
						n.v = new EVector3D(ss);
						entries.Add(n);
					}
				}
			}

			this.entries = entries;
			GlobalSingleton.updateAllViews();
			return true;
		}
	}
}
