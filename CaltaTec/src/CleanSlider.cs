using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CaltaTec {
	
	/// <summary>
	/// Cleaning by score: points scoring at or above the threshold are deleted unless protected;
	/// points with value -2 are always deleted.
	/// </summary>
	public class CleanSlider : CleanColor {
		private SliderWindow sliderWindow;
		private int[] palette;

        /// <summary>
        /// Score units are hundredths; the saver passes value * 0.01 as the threshold.
        /// </summary>
        public int value = -1;//from 0 to 255

		public CleanSlider(DBTree tree, GLParameters glp, ModelTmpData tempData, string patchfn, List<EVector3D> area) : base(tree, glp, tempData, patchfn, area) {
			this.whichGui = GUI.Slider;
			int minf = 0;
			int maxf = 256;
			string s = tempData.getExtra("minf");
			if (s != null)
				Int32.TryParse(s, out minf);
			s = tempData.getExtra("maxf");
			if (s != null)
				Int32.TryParse(s, out maxf);

			// Starts at the last committed score, clamped to the minf..maxf range.
			this.value = Recent.getInt("RecentScore", minf + 1);
			if (value < minf)
				value = minf;
			if (value > maxf)
				value = maxf;

			string text = getName() + " Threshold";
			this.sliderWindow = new SliderWindowWithXYValue(text, minf, maxf, value, true, 0.01);

			this.sliderWindow.onSliderValueChanged = this.OnSliderChanged;
			this.sliderWindow.onOkClicked = this.OnOkClicked_Slider;
			this.sliderWindow.onClose = this.OnClosed;
			int nBlackWhiteGray = 2;
			// One colour per slider step, plus blue for doublets (-2) and grey for no value.
			int colors = this.sliderWindow.m_vValues.Length + nBlackWhiteGray;
			palette = new int[colors];
			if (sliderWindow.getIndexAndValue(out int index, out int val)) {
				setThreshold(index, val);
            }
		}

		public override string getName() {
			return "Score";
		}

		private void OnSliderChanged(int index, int value) {
			setThreshold(index, value);
		}

		public override int[] getPalette() {
			return palette;
		}

		void setThreshold(int index, int value) {
			this.value = value;
		

			//mark all untill index as visible
			int i = 0;
			// Steps below the slider index are drawn green as kept; the rest are drawn red.
			while (i < index) {
				palette[i++] = unchecked((int)0xff00ff00);
			}
			//mark all other as hidden
			while (i < palette.Length - 2) {
				palette[i++] = unchecked((int)0xffff0000);
			}
			//set special colors
			palette[i++] = unchecked((int)0xff0000ff);
			palette[i++] = unchecked((int)0xff888888);

			if (paletteTexture != null) {
				int[] pal = paletteTexture.getPalette();
				// The palette texture is sized from getPalette, so the lengths match.
				Array.Copy(palette, pal, pal.Length);
			}
			this.glp.updateView();
		}

		private void OnOkClicked_Slider(int index, int value) {
			Recent.setInt("RecentScore", value);
			if (onCleanOk != null) {
				onCleanOk();
			}
		}

		protected override cleanSaver getSaver() {
            return new sliderSaver(this.patchfn, this.value * 0.01);
		}

		public override Form getGui() {
			return this.sliderWindow;
		}
		public override int getColorIndex(int value) {
			//-------
			//get the plot index
			//-------
			if (value == -2)
				return this.palette.Length - 2;
			if (value == int.MinValue)
				return this.palette.Length - 1;
			// A value between steps maps to the next higher step; values above the last step go to
			// the last step.
			int pos = Array.BinarySearch(this.sliderWindow.m_vValues, value);
			if (pos < 0) {
				pos = ~pos;
				if (pos == this.sliderWindow.m_vValues.Length)
					pos = this.sliderWindow.m_vValues.Length - 1;
			}
			return pos;
		}

		public class sliderSaver : cleanSaver {
			public double threshold_m;

			public sliderSaver(string patchdb, double threshold_m) : base(patchdb) {
				this.threshold_m = threshold_m;
			}
			public override bool deletePoint(DatabaseRecord pt, int pointScoreValue_cm, NaviModelBaseDB mdb) {
				// Doublets are always deleted, even inside the protected range.
				if (pointScoreValue_cm == -2) {
					return true;
				}
				//-----
				//See if this point is within threshold
				//-----
				if (pointScoreValue_cm < threshold_m * 100) {
					return false;//it is below the score threshold so we retain it
				}
				//-------
				//the point is not within the threshold so lets check
				//if we should keep it since it has passed the threshold for protection
				//if we should keep it, then we mark it as not deleted
				//-------
				if (protectedRange.protectPoint(pt, mdb))
					return false;
				//-------
				//if we are here, it is because we should delete the point
				//-------
				return true;
			}
			internal override string getMetaInfo() {
				return "Threshold=" + EUtil.FormatWithXYUnit(threshold_m,true) + "=S-CAN Score threshold applied by this cleaning operation";
			}
		}


	}
}
