/*
 * Keeps a map position and an along value in step through a CurvedAxis, remembering the last
 * values it returned. Whichever side changed since the previous call is recomputed from the other,
 * and act returns true when either one was updated.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.eboss {
	class ViewSynchronizer {
		EVector3D old_pos;
		int old_along;

		public bool act(CurvedAxis ca, EVector3D now_pos, int now_along, out EVector3D new_pos, out int new_along, out bool pos_changed, out bool along_changed) {
			new_pos = now_pos;
			new_along = now_along;
			pos_changed = false;
			along_changed = false;
			if (ca == null) return false;
			// Only x and y are compared, so a change in z alone updates nothing; the first call
			// with a non-null position always counts as changed.
			if (!same(now_pos, old_pos)) {
				EVector3D t = ca.xyz2stz(now_pos);
				if (t != null) {
					new_along = (int)t.x;
					along_changed = true;
				}
			}
			if (!same(now_along, old_along)) {
				EVector3D t = ca.stz2xyz(now_along, 0, 0);
				if (t != null) {
					// Keeps the caller's z, since only along is mapped.
					t.z = now_pos.z;
					new_pos = t;
					pos_changed = true;
				}
			}
			old_pos = new_pos;
			old_along = new_along;
			return pos_changed || along_changed;
		}

		bool same(int a, int b) {
			return a == b;
		}

		private static bool same(EVector3D a, EVector3D b) {
			if (a == null) return b == null;
			if (b == null) return a == null;
			return a.equalxy(b);
		}
	}

}
