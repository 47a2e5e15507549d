/*
 * Holds the view settings shared by the EBOSS items under one project tree node: the z gate
 * window, opacity, palette and colour scale maximum. It shows them in the property grid and saves
 * them. OnTimer polls these values and, when they change, refreshes views, rebuilds the colour
 * mapper and invalidates each EBOSS. setGate0 and setGate1 keep the window ordered with gate0
 * below gate1.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;
using static SelroNor.dynamicGridContent;

namespace NaviModel.eboss {
	public class NMEBossManager : NaviModel.ProjectTree.ProjectTreeManager {
		PaletteBridge palettebridge = new PaletteBridge();
		public double palettemax = 20; 
		ColorMapper colormapper = ColorMapper.createDefault();
		TrackBridge tb = new TrackBridge();
		public int gate0 = 100;
		public int gate1 = 150;
		public int opacity_pct = 100;
		public NMEBossManager() : base("eBOSS") {
			palettebridge.EModel.Name = "Inferno";
			palettebridge.EModel.invert = true;
		}
		public override void GetDynamicGrid(dynamicGridContent dgc) {
			base.GetDynamicGrid(dgc);
			getMax();
			dgc.addSlider("Opacity", "opacity_pct", "%", 1, 0, 100, "");
			dgc.addClass(tb);
			dgc.addCategory("Color palette");
			dgc.addSlider("Max intensity", "palettemax", "", 1, 2, 20, "", true);
			dgc.addClass(palettebridge);
		}

		/// <summary>
		/// Highest maxdepthindex over the selectable EBOSS items, or 10 when there are none.
		/// </summary>
		private int getMax() {
			List<eboss.EBOSS> le = this.getSelectables<eboss.EBOSS>();
			if (le.Count == 0) return 10;
			return le.Max((EBOSS k) => k.maxdepthindex);
		}

		public override void Serialize(ESerializer ser) {
			base.Serialize(ser);
			ser.SerializeSerializable(palettebridge, "Palette");
			ser.SerializeInt(ref this.opacity_pct, "OpacityPct", 100);
			ser.SerializeInt(ref this.gate0, "Gate0", 100);
			ser.SerializeInt(ref this.gate1, "Gate1", 101);
		}

		public ETrack getTrack() {
			return tb?.Target;
		}
		public ColorMapper getColorMapper() {
			// Built lazily when null; OnTimer replaces it whenever the palette or palettemax
			// changes.
			if (colormapper == null) {
				colormapper = ColorMapper.createColorMapper(palettebridge, palettemax);
			}
			return colormapper;
		}
		public override bool OnTimer(int ticks) {
			base.OnTimer(ticks);
			// The gates are checked under two keys: this one refreshes all views, and the later
			// one drives the EBOSS invalidation.
			if (DirtyCheck.begin(this, "bjt53").add(gate0).add(gate1).isDirty()) GlobalSingleton.updateAllViews();
			bool paletteChanged = DirtyCheck.begin(this, "gnhytr").add(palettemax).add(palettebridge.getHash()).isDirty();
			bool gatesChanged = DirtyCheck.begin(this, "mkitye").add(gate0).add(gate1).isDirty();
			if (paletteChanged) colormapper = ColorMapper.createColorMapper(palettebridge, palettemax);
			if (paletteChanged || gatesChanged) foreach (var e in getSelectablesLazyDepth<EBOSS>()) {
					e.invalidate();
				}
			return false;
		}
		/// <summary>
		/// int.MinValue leaves the gates alone and only invalidates. Otherwise gate0 is clamped at
		/// 0 and gate1 is pushed up to keep gate0 &lt; gate1; for example, gate0 -3 with gate1 0
		/// gives 0 and 1.
		/// </summary>
		internal void setGate0(int z_voxel) {
			if (z_voxel != int.MinValue) {
				if (z_voxel < 0) z_voxel = 0;
				this.gate0 = z_voxel;
				if (gate0 >= gate1) gate1 = gate0 + 1;
			}
			this.invalidate();
		}
		/// <summary>
		/// Mirror of setGate0: gate1 is clamped at 1 and gate0 is pulled down to gate1 - 1 when
		/// needed, so gate0 stays at least 0.
		/// </summary>
		internal void setGate1(int z_voxel) {
			if (z_voxel != int.MinValue) {
				if (z_voxel< 1) z_voxel = 1;
				gate1 = z_voxel;
				if (gate1 <= gate0) gate0 = gate1 - 1;
			}
			this.invalidate();
		}
		internal void invalidate() {
			foreach (var v in getSelectablesLazyDepth<EBOSS>()) {
				v.invalidate();
			}
		}
	}
}
