/*
 * Lets the user keep or discard whole connected components of points, each identified by an
 * integer label stored per point in the model's temporary data. The constructor loads
 * per-component point counts and bounding boxes from the temporary data extras. It builds one
 * surfaceData entry per label plus two special labels and shows them in a checkbox window.
 * Checkbox toggles, clicks on raw points and row double-clicks all go through surfaceMap to flip a
 * surface's check flag, recolor the palette and keep the window in step. On commit, checkSaver
 * deletes points whose surface is unchecked unless they lie in the protected range around the
 * depth surface.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CaltaTec {
	public class CleanChunks : CleanColor {
		/// <summary>
		/// Called with a component's bounding box when its row is double-clicked; while null,
		/// double-clicks do nothing.
		/// </summary>
		public ChunkDoubleClick chunkDoubleClick;
		public delegate void ChunkDoubleClick(EBoundingBox bb);
		//---------------
		CheckBoxWindow cbw;
		/// <summary>
		/// Maps a component label to its point count and bounding box. Labels with no entry show
		/// "(NONE)" in the window and cannot be jumped to.
		/// </summary>
		public SortedDictionary<int, BoxCount> compmap = new SortedDictionary<int, BoxCount>();
		/// <summary>
		/// Holds the same surfaceData objects as surfaceList, keyed by label value. List order sets
		/// each entry's index, which is both its palette slot and its checkbox row.
		/// </summary>
		SortedDictionary<int, surfaceData> surfaceMap;
		List<surfaceData> surfaceList;
		//---------------
		public class surfaceData {
			public string name;
			public bool check;
			public int value;
			public int color;
			public int index;

			/// <summary>
			/// Checked (kept) surfaces draw in their own color; unchecked ones draw in the
			/// configured deleted-points color.
			/// </summary>
			internal int getDrawColor(GLParameters glp) {
				if (check)
					return color;
				return eGl.color_to_ARGB(glp.StaticPar.DeletedPointsColor);
			}

			/// <summary>
			/// Rebuilds a Color from the packed ARGB int by extracting and recombining its four
			/// bytes.
			/// </summary>
			internal Color getSystemColor() {
				int a = (color >> 24) & 0xff;
				int r = (color >> 16) & 0xff;
				int g = (color >> 8) & 0xff;
				int b = (color) & 0xff;
				return Color.FromArgb((a << 24) | (r << 16) | (g << 8) | b);
			}
		}
		//---
		public CleanChunks(DBTree tree, GLParameters glp, ModelTmpData tempData, string patchfn, List<EVector3D> area) : base(tree, glp, tempData, patchfn, area) {
			this.compmap = new SortedDictionary<int, BoxCount>();
			//------
			//we've previously run a file that is supposed to fill out this data
			//------
			Int32.TryParse(tempData.getExtra("numcomponents"), out int numComponents);
			// Entry i is read from the extras KEY_i, CNT_i and BOX_i. A value that fails to parse
			// becomes 0, and two entries with the same key make Add throw.
			for (int i = 0; i < numComponents; i++) {
				BoxCount bc = new BoxCount();
				Int32.TryParse(tempData.getExtra("KEY_" + i), out int nKey);
				Int32.TryParse(tempData.getExtra("CNT_" + i), out bc.count);
				bc.bb = EBoundingBox.fromString(tempData.getExtra("BOX_" + i));
				compmap.Add(nKey, bc);
			}
			this.whichGui = GUI.Chunks;
			//--------------
			int minf = 0;
			// maxf defaults to 256 when the extra is absent, but an extra that exists and fails to
			// parse leaves it at 0 through TryParse.
			int maxf = 256;
			string s = tempData.getExtra("minf");
			if (s != null)
				Int32.TryParse(s, out minf);
			s = tempData.getExtra("maxf");
			if (s != null)
				Int32.TryParse(s, out maxf);
			var rnd = new Random();
			this.surfaceList = new List<surfaceData>();
			this.surfaceMap = new SortedDictionary<int, surfaceData>();
			// Creates maxf + 1 surfaces for labels 0..maxf, 257 with the default. Only label 0
			// starts checked, so every other component is marked for deletion until the user
			// checks it.
			for (int i = 0; i <= maxf; i++) {
				// The mask keeps only the green byte of a random number, then ORs 0x88 into it and
				// sets full alpha. This gives opaque greens with red and blue at 0.
				addSurface("Surface " + (i + 1).ToString(), i, (i == 0), rnd.Next() & 0xff00 | unchecked((int)0xff000000) | 0x8800);
			}
			//----------
			//remaining
			//There are points with a depth, and we've run connected components, but the connected component didn't make it big enough to deserve to be its own component, we can call them, 'remaining'
			//----------
			addSurface("Remaining", -1, false, rnd.Next() & 0xff00 | unchecked((int)0xff000000) | 0x8800);
			//----------
			//Doublets
			//occasionally, there will be no 'native' point at a given location, gtsam will aparently treat several input points as one point.
			//In this case, it seems like the 'best', depth is used and marked as doublets
			//----------
			addSurface("Doublets", -2, false, unchecked((int)0xff0000ff));
			//-------------
			List<CheckObject> list = new List<CheckObject>();
			// Rows are built in surfaceList order so that row positions match surfaceData.index,
			// which updateForm relies on.
			List<Color> clist = new List<Color>();
			foreach (surfaceData d in this.surfaceList) {
				CheckObject co = new CheckObject(d.name, d.value, d.check);
				list.Add(co);
				clist.Add(d.getSystemColor());
			}
			// values for Chunks display.
			cbw = new CheckBoxWindow(list, "Surfaces", clist);
			this.cbw.CheckChange += new CheckBoxWindow.checkChanged(this.OnLayerCheckChanged);
			this.cbw.OnOkClicked += new CheckBoxWindow.OkClick(this.OnOkClicked_Chunk);
			this.cbw.onClose += new CheckBoxWindow.OnClose(OnClosed);
			this.cbw.doubleClicked += onDoubleClicked;
		}

		public override string getName() {
			return "Components";
		}

		/// <summary>
		/// Row objects carry the label value, which is looked up in compmap; labels without a
		/// recorded bounding box are ignored.
		/// </summary>
		void onDoubleClicked(CheckObject co) {
			//goto the selected chunk
			if (chunkDoubleClick == null)
				return;
			int val = (int)(co.obj);
			if (compmap.TryGetValue(val, out BoxCount bc)) {
				chunkDoubleClick(bc.bb);
			}
		}

		/// <summary>
		/// The entry is registered first and its point count, or "(NONE)", is appended to the
		/// display name afterwards.
		/// </summary>
		private void addSurface(string name, int value, bool check, int color) {
			surfaceData sd = new surfaceData();
			sd.name = name;
			sd.value = value;
			sd.check = check;
			sd.color = color;
			sd.index = this.surfaceList.Count;
			this.surfaceList.Add(sd);
			this.surfaceMap.Add(sd.value, sd);
			if (this.compmap.TryGetValue(value, out BoxCount bc)) {
				sd.name += " (" + bc.count + ")";
			} else {
				sd.name += " (NONE)";
			}
		}
		/// <summary>
		/// An unknown label triggers a crash-log break and is reported as checked, which means
		/// kept.
		/// </summary>
		public bool getCheck(int val) {
			this.surfaceMap.TryGetValue(val, out surfaceData cs);
			if (cs == null) {
				ECrashLog.Break();
				return true;
			}
			return cs.check;
		}
		/// <summary>
		/// Unknown labels are ignored. Otherwise it updates the flag, the live palette and the
		/// matching checkbox row.
		/// </summary>
		void setCheck(int val, bool bChecked) {
			this.surfaceMap.TryGetValue(val, out surfaceData cs);
			if (cs == null) {
				return;
			}
			cs.check = bChecked;
			updatePalette();
			updateForm(cs.index, bChecked);
		}
		//=============== Callbacks =================================
		//Component Dialog Callbacks
		//=========================

		private void OnOkClicked_Chunk(List<object> SelectedObjects) {
			// Only forwards OK to onCleanOk, because the check states the commit needs are already
			// held in surfaceMap.
			if (onCleanOk != null) {
				onCleanOk();
			}
		}
		/// <summary>
		/// The saver receives the live surfaceMap, so any check changes made before commit are the
		/// ones applied.
		/// </summary>
		protected override cleanSaver getSaver() {
			return new checkSaver(surfaceMap, this.patchfn);
		}

		private void OnLayerCheckChanged(object obj, bool checkState) {
			CheckObject co = (CheckObject)obj;
			setCheck((int)co.obj, checkState);
		}

		/// <summary>
		/// Clicking a point inside the area toggles the check of the whole surface it belongs to.
		/// Only the low 32 bits of the stored value form the label. int.MinValue marks a point
		/// without one, which is also what GetData yields when there is no temporary data.
		/// </summary>
		public override void onRawPointClicked(DatabaseRecord p) {
			if (area != null && !area.pointInside(p.E_cm, p.N_cm))
				return;
			int val = (int)(GetData((uint)p.blobID, (uint)p.blobIndex) & 0xffffffff);
			if (val == int.MinValue)
				return;
			bool bChecked = getCheck(val);
			setCheck(val, !bChecked);
		}
		void updateForm(int index, bool check) {
			if (cbw != null)
				cbw.setCheck(index, check);
		}

		/// <summary>
		/// Holds one slot per surface in list order, plus a final gray slot for labels not in
		/// surfaceMap. For example, with maxf 256 there are 257 surfaces plus Remaining and
		/// Doublets, 259 in all, so gray sits at index 259.
		/// </summary>
		public override int[] getPalette() {
			int[] pal = new int[surfaceList.Count + 1];
			int j = 0;
			foreach (surfaceData d in this.surfaceList) {
				pal[j++] = d.getDrawColor(glp);
			}
			pal[j++] = unchecked((int)0xff888888);
			return pal;
		}

		/// <summary>
		/// Rewrites the texture's palette in place once it exists, because startDrawing builds the
		/// texture only once; the gray slot keeps its value from getPalette. A redraw is requested
		/// either way.
		/// </summary>
		void updatePalette() {
			if (paletteTexture != null) {
				var pal = paletteTexture.getPalette();
				for (int i = 0; i < surfaceList.Count; i++) {
					surfaceData d = surfaceList[i];
					pal[i] = d.getDrawColor(glp);
				}
			}
			glp.updateView();
		}
		/// <summary>
		/// Unknown values map to surfaceList.Count, the gray slot at the end of the palette.
		/// </summary>
		public override int getColorIndex(int nValue) {
			surfaceMap.TryGetValue(nValue, out surfaceData sd);
			if (sd != null)
				return sd.index;
			return surfaceList.Count;
		}

		/// <summary>
		/// Returns 0xffffff for labels with no surface, otherwise the surface's packed ARGB color.
		/// </summary>
		public int GetColor(int nValue) {
			surfaceMap.TryGetValue(nValue, out surfaceData sd);
			if (sd == null)
				return 0xffffff;
			return sd.color;
		}


		public override Form getGui() {
			return this.cbw;
		}
		//=========
		public class checkSaver : cleanSaver {
			SortedDictionary<int, surfaceData> map;

			public checkSaver(SortedDictionary<int, surfaceData> map, string patchdb) : base(patchdb) {
				this.map = map;
			}

			/// <summary>
			/// A point is deleted only when its label belongs to an unchecked surface and it lies
			/// outside the protected range. Unknown labels and checked surfaces are kept.
			/// </summary>
			public override bool deletePoint(DatabaseRecord pt, int val, NaviModelBaseDB mdb) {
				if (map.TryGetValue(val, out surfaceData sd)) {
					if (sd.check) {
						return false;
					} else {
						//------
						//Do not delete if they are in protected range!
						//------
						if (protectedRange.protectPoint(pt, mdb))
							return false;

						return true;
					}
				} else {
					return false;
				}
			}
			/// <summary>
			/// Every surface, including Remaining and Doublets, counts as good if checked and bad
			/// otherwise. The text uses the Key=value=description form that commit joins with
			/// semicolons.
			/// </summary>
			internal override string getMetaInfo() {
				var e = map.GetEnumerator();
				int numGoodSurfaces = 0;
				int numBadSurfaces = 0;
				while (e.MoveNext()) {
					if (e.Current.Value.check) {
						numGoodSurfaces++;
					} else {
						numBadSurfaces++;
					}
				}
				return "Good Surfaces=" + numGoodSurfaces + "=Number of surfaces checked (accepted) by this operation;" +
					   "Bad Surfaces="  + numBadSurfaces + "=Number of surfaces not checked (deleted) by this operation";
			}
		}
		//======
	}
}
