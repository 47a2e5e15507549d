/*
 * Colors the map by the per-cell integer values of the map named by
 * FileCountIndexer.s_MapFileName(), putting a fixed number of consecutive counts into each palette
 * color. The bucket width is not stored. It is derived from the palette range as (palette_to -
 * palette_from) / number of colors, and it is edited through the "Step" grid entry bound to QQQ.
 * setPaletteRange rebuilds that range from an upper value, and getColorLabels turns the same width
 * into one text label per color.
 */
using System;

using Alvetro.Common.DTM;

using Alvetro.Common.DTM.Maps;

using Alvetro.Common.DTM.Maps.ColorModes;

using Alvetro.Common.DTM.Maps.Indexers;

using Alvetro.Common.ESerializer;

using Alvetro.Common.Model.ColorModes;

using SelroNor;

using System.Collections.Generic;

namespace NaviModel
{
	class NMColorMode_FileCount : NMColorMode
	{
		ColMode_FileCount displayer;
		public ColorModeFileCount EModel { get { return (ColorModeFileCount)base.EModel; } set => base.EModel = value; }
		public static new string s_GetTypeName()
		{
			return "COLORMODE_FILE_COUNT";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		public NMColorMode_FileCount()
		{
			EModel = new ColorModeFileCount
			{
				Id = base.EModel.Id,
				RevisionNumber = base.EModel.RevisionNumber,
				Name = "File count",
				mapName = FileCountIndexer.s_MapFileName(),
				palette_from = 0,
				palette_to = 6,
				fade = false,
				mapScale = 1
			};
			displayer = new ColMode_FileCount(EModel);
		}

		protected override string getDefaultPaletteName()
		{
			return "Spectra";
		}
		public override ColorMapDisplayer getDisplayer()
		{
			return displayer;
		}
		/// <summary>
		/// Bucket width. The getter rounds the range and then divides as integers: from 0, to 18, 6
		/// colors gives 3. The setter changes only palette_to, so setPaletteRange resets
		/// palette_from to 0 first.
		/// </summary>
		private int QQQ
		{
			get { return (int)Math.Round(EModel.palette_to - EModel.palette_from) / getPalette().getNumColors(); }
			set { EModel.palette_to = getPalette().getNumColors() * value; }
		}
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			// The string "QQQ" names the private property above, so renaming the property requires
			// changing this string too.
			dgc.addInt("Step", "QQQ", "pts", 1, "");
			GetDynamicGrid_Colors(dgc);
		}
		public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
		{
			return false;
		}
		/// <summary>
		/// One label per entry of a, not per palette color; an empty a gives an empty list. With
		/// step 3 and four entries the labels are "0-2", "3-5", "6-8", "9 (or more)". The last
		/// label is always open-ended.
		/// </summary>
		public override List<string> getColorLabels(int[] a, ref string name)
		{
			List<string> list = new List<string>(a.Length);
			int first = 0;
			int step = QQQ;
			for (int i = 0; i < a.Length; i++)
			{
				string t = null;
				if (i == (a.Length - 1))
				{
					t = first.ToString() + " (or more)";
				}
				else if (step == 1)
				{
					t = first.ToString();
				}
				else
				{
					t = first.ToString() + "-" + (first + step - 1);
				}
				list.Add(t);
				first += step;
			}
			name = EModel.Name;
			return list;
		}
		/// <summary>
		/// v1 is ignored. For example, v2 = 50 with 6 colors truncates to step 8, and palette_to
		/// becomes 48; a step below 1 is raised to 1.
		/// </summary>
		protected override void setPaletteRange(double v1, double v2)
		{
			EModel.palette_from = 0;
			int step = (int)(v2 / getPalette().getNumColors());
			if (step < 1)
				step = 1;
			QQQ = step;
		}
	}
}
