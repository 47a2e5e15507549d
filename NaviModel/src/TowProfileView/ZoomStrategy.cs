/*
 * Zoom strategies choose the KP/depth box a tow profile shows. Each one receives the panel's
 * width-to-height ratio, a host giving the runline KP range, object KP/depth pairs and seafloor
 * samples, and a list for intermediate boxes to draw. defaultinfo is that host, built from a
 * runline and a TowDisplay. Each strategy's gethash value feeds the view's change check.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.TowProfileView {
	public class Kpz {
		public double kp;
		public double z_m;

	}
	public class defaultinfo : IZoomHost {
		private Runline.NMRunline r;
		private TowDisplay td;

		public defaultinfo(Runline.NMRunline r, TowDisplay td) {
			this.r = r;
			this.td = td;
		}
		public double getKp0() {
			return this.r.StartKP;
		}

		public double getKp1() {
			return this.r.EndKP;
		}

		/// <summary>
		/// Projects each object's position to a KP on the runline and keeps its Z as depth.
		/// </summary>
		public List<Kpz> getObjects() {
			var objects = new List<Kpz>();
			foreach (var o in td.getObjects()) {
				var pos = o.Position;
				double kp = r.PositionToKp(pos);
				double z = pos.Z;
				objects.Add(new Kpz() { kp = kp, z_m = z });
			}
			return objects;
		}

		public EVector2D[] getSeafloor() {
			return td.getSeafloor();
		}
	}

	abstract class ZoomStrategy : DynamicGridOption {
		public abstract databox getViewBox(double w_per_h, IZoomHost zinfo, List<databox> zoomboxes);
		public abstract int gethash();
		public abstract string getName();

		public override string ToString() {
			return getName();
		}
	}

	class FixedStrategy : ZoomStrategy {
		private double y0, y1 = 15;

		public override string getName() {
			return "Fixed";
		}

		public override int gethash() {
			return 0;
		}

		/// <summary>
		/// The box starts at the smallest object KP and spans y0 to y1 in depth. Its width is depth
		/// span × aspect / 1000 KP, so it already matches the screen. Example: 0 to 15 m at aspect
		/// 3 gives 0.045 KP.
		/// </summary>
		public override databox getViewBox(double w_per_h, IZoomHost zinfo, List<databox> zoomboxes) {
			databox box = new databox();
			var objects = zinfo.getObjects();
			foreach (var o in objects) {
				box.addx(o.kp);
			}
			box.addy(y0);
			box.addy(y1);

			//calculate x0,x1
			double w = 0.001 * (y1 - y0) * w_per_h;
			box.xmax = box.xmin + w;
			return box;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc) {
			dgc.addDoubleWithZUnit("Y min", nameof(y0));
			dgc.addDoubleWithZUnit("Y max", nameof(y1));
		}

		public override void Serialize(ESerializer ser) {
			ser.SerializeDouble(ref y0, "Y0", 0);
			ser.SerializeDouble(ref y1, "Y1", 50);
		}
	}

	class RunlineStrategy : ZoomStrategy {
		public override string getName() {
			return "Runline";
		}

		public override void GetDynamicGrid(dynamicGridContent dgc) {
		}

		public override int gethash() {
			return 0;
		}

		/// <summary>
		/// Spans the whole runline plus any objects beyond it, in depth from the surface down to
		/// the deepest object. The seafloor is checked after the KP range is settled, so only
		/// samples inside that range deepen the box.
		/// </summary>
		public override databox getViewBox(double w_per_h, IZoomHost zinfo, List<databox> zoomboxes) {
			databox box = new databox();
			box.addx(zinfo.getKp0());
			box.addx(zinfo.getKp1());
			box.addy(0);
			foreach (var o in zinfo.getObjects()) {
				box.addx(o.kp);
				box.addy(o.z_m);
			}
			var seafloor = zinfo.getSeafloor();
			if (seafloor != null) {
				foreach (var p in seafloor) {
					if (box.containsx(p.x)) {
						box.addy(p.y * 0.01);
					}
				}
			}
			return box;
		}

		public override void Serialize(ESerializer ser) {
		}
	}


	class AutoStrategy : ZoomStrategy {
		public double behind_m;
		public double ahead_m;
		public bool watersurface = true;

		public override string getName() {
			return "Auto";
		}

		public override void GetDynamicGrid(dynamicGridContent dgc) {
			dgc.addBool("Water surface", nameof(watersurface));
		}

		public override void Serialize(ESerializer ser) {
			ser.SerializeBool(ref this.watersurface, "Watersurface", true);
		}

		/// <summary>
		/// Frames the objects, extended behind and ahead by metre distances converted to KP, and
		/// optionally includes the surface. It then stretches the box so that the seafloor under it
		/// fits.
		/// </summary>
		public override databox getViewBox(double w_per_h, IZoomHost zinfo, List<databox> zoomboxes) {
			databox box = new databox();
			var objects = zinfo.getObjects();
			foreach (var o in objects) {
				box.addx(o.kp);
				box.addy(o.z_m);
			}

			box.xmin -= behind_m * 0.001;
			box.xmax += ahead_m * 0.001;
			if (watersurface) {
				box.addy(0);
			}
			// A single object or matching depths would give a flat box, so it is padded by ±0.01
			// KP or ±10 m.
			if (box.width == 0) {
				double cx = box.centerx;
				box.xmin = cx - 0.01;
				box.xmax = cx + 0.01;
			}
			if (box.height == 0) {
				double cy = box.centery;
				box.ymin = cy - 10;
				box.ymax = cy + 10;
			}
			// Records the box before seafloor fitting, for the debug overlay.
			zoomboxes.Add(box.clone());
			var seafloor = zinfo.getSeafloor();
			if (seafloor != null) {
				box = zoomtoseafloor(w_per_h, box, seafloor);
			}

			return box;
		}

		/// <summary>
		/// Grows the height by 10% per step, up to 50 tries, until the seafloor fits. It then
		/// bisects 5 times between the last failing height h0 and the passing height h1, and ends
		/// on a passing height. If the first try already fits, h0 is 0 and the box is returned
		/// without bisecting.
		/// </summary>
		private static databox zoomtoseafloor(double w_per_h, databox box, EVector2D[] seafloor) {
			double h = box.height;
			double h0 = 0, h1 = 0;
			databox q = box.clone();
			for (int i = 0; i < 50; i++) {
				q = adjustBoxToHeight(q, h, w_per_h);
				bool inside = seafloorInBox(seafloor, q);
				if (inside == true) {
					//smaller!
					if (h0 != 0) {
						h1 = h;
						for (int step = 0; step < 5; step++) {
							h = (h1 + h0) * 0.5d;
							q = adjustBoxToHeight(q, h, w_per_h);
							if (seafloorInBox(seafloor, q)) {
								h1 = h;
							}
							else {
								h0 = h;
							}
						}
						q = adjustBoxToHeight(q, h1, w_per_h);
					}
					return q;
				}
				else {
					h0 = h;
					h *= 1.1d;
				}
			}
			return q;
		}

		/// <summary>
		/// Keeps the left edge and ymin, and sets the height to boxh_m and the width to boxh_m ×
		/// w_per_h / 1000 KP. Example: 100 m at aspect 2 gives 0.2 KP.
		/// </summary>
		private static databox adjustBoxToHeight(databox b, double boxh_m, double w_per_h) {
			double fixpoint = 0;
			double ymin = b.ymin;
			double ownerpoint_x = b.xmin + fixpoint * b.width;
			double wph_km = ((boxh_m * w_per_h) * 0.001) / b.width;
			return new databox() { xmin = (b.xmin - ownerpoint_x) * wph_km + ownerpoint_x, xmax = (b.xmax - ownerpoint_x) * wph_km + ownerpoint_x, ymin = ymin, ymax = ymin + boxh_m };
		}

		/// <summary>
		/// False when no sample's KP lies inside the box, or when any sample inside the KP range
		/// falls outside its depth range.
		/// </summary>
		private static bool seafloorInBox(EVector2D[] seafloor, databox q) {
			if (seafloor == null) {
				return false;
			}
			bool xinside = false;
			foreach (var p in seafloor) {
				if (q.containsx(p.x)) {
					xinside = true;
					if (!q.containsy(p.y * 0.01)) {
						return false;
					}
				}
			}
			return xinside;
		}

		public override int gethash() {
			Hash h = new Hash();
			// Only the water-surface setting is hashed.
			h.add(watersurface);
			return h.val;
		}
	}

}
