/*
 * Colors the surface by depth between from_cm and to_cm, stored in centimetres and shown in the
 * current Z unit. From, To, Step and Center in the grid are four views of the same two stored
 * values. Step is the range divided by the step count, which is the color count less one when
 * colors fade. setPaletteRange and fitPaletteToData both widen a requested range to a nice step,
 * and the fade choice is remembered through Recent.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model.ColorModes;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
	class NMColorMode_depth : NMColorMode
	{
		ColMode_DepthDisplayer displayer;
		public ColorModeDepth EModel { get { return (ColorModeDepth)base.EModel; } set => base.EModel = value; }
		public static new string s_GetTypeName()
		{
			return "COLORMODE_DEPTH";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		public NMColorMode_depth()
		{
			EModel = new ColorModeDepth
			{
				Id = base.EModel.Id,
				RevisionNumber = base.EModel.RevisionNumber,
				Name = "Depth",
				from_cm = 0,
				to_cm = 10000,
				bFadeColors = true,
				m_nNumColors = -1
			};
			displayer = new ColMode_DepthDisplayer(EModel);

			// Overrides the initializer's true with the remembered choice. The displayer shares
			// this EModel object, so it sees the change.
			EModel.bFadeColors = Recent.getBool("FadePalette", true);
		}
		public override ColorMapDisplayer getDisplayer()
		{
			return displayer;
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeDouble(() => EModel.from_cm, n => EModel.from_cm = n, "From", 0);
			ser.SerializeDouble(() => EModel.to_cm, n => EModel.to_cm = n, "To", 10000);
			// The serialized default for Fade is false, while a new instance takes its value from
			// Recent.
			ser.SerializeBool(() => EModel.bFadeColors, n => EModel.bFadeColors = n, "Fade", false);
		}
		public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
		{
			// Stored centimetres are turned into metres and then into the display Z unit.
			from = GlobalUnitScheme.GetZValue(EModel.from_cm * 0.01);
			to = GlobalUnitScheme.GetZValue(EModel.to_cm * 0.01);
			title = "Depth (" + GlobalUnitScheme.GetZUnitShortName() + ")";
			fade = EModel.bFadeColors;
			return true;
		}
		protected override void setPaletteRange(double v1, double v2)
		{
			snapToNiceStep(ref v1, ref v2);
			EModel.from_cm = v1;
			EModel.to_cm = v2;
		}
		/// <summary>
		/// Uses the min and max of tile (0,0) at level 0 of depth.map. Nothing changes if the file
		/// is missing (id 0 or less) or getZMinMax returns false.
		/// </summary>
		public override void fitPaletteToData(NaviModelBaseDB db)
		{
			int mapID = db.getFileID("depth.map", false);
			if (mapID <= 0)
				return;

			bool skipNoValues = true;
			DTMTileInfo ti = new DTMTileInfo()
			{
				tX = 0,
				tY = 0,
				level = 0,
				mapID = mapID,
			};

			double fromZ, toZ;
			if (skipNoValues && db.getZMinMax(ti, out fromZ, out toZ))
				setPaletteRange(fromZ, toZ);
		}
		/// <summary>
		/// Counts steps from the palette's colors, less one when fading, and never fewer than 1; an
		/// empty or reversed range is left alone. v1 is floored to a multiple of the nice step. If
		/// that leaves v2 uncovered, the step is searched again from the lowered start. For
		/// example, if FindNiceStep gives 10 for 10 steps, v1 = 3 becomes 0 and v2 becomes 100.
		/// </summary>
		void snapToNiceStep(ref double v1, ref double v2)
		{
			int steps = palette.getColors().Length;
			if (EModel.bFadeColors)
				steps--;
			if (steps <= 0)
				steps = 1;
			if (v1 < v2)
			{
				var nice = Alvetro.Common.MGeometry.Geometry.FindNiceStep((v2 - v1) / steps, GlobalUnitScheme.GetXYUnitScale());
				v1 = System.Math.Floor(v1 / nice) * nice;
				// If the lowered start leaves the end short of the maximum, a larger step is chosen.
				if (v1 + nice * steps < v2)
					nice = Alvetro.Common.MGeometry.Geometry.FindNiceStep((v2 - v1) / steps, GlobalUnitScheme.GetXYUnitScale());
				v2 = v1 + nice * steps;
			}
		}
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addDoubleWithZUnit("From", this.EModel, "from_cm", 0.01, EUtil.numDecimals(), "");
			dgc.addDoubleWithZUnit("To", this.EModel, "to_cm", 0.01, EUtil.numDecimals(), "");
			dgc.addDoubleWithZUnit("Step", this, "Step", 1, EUtil.numDecimals(), "");
			dgc.addDoubleWithZUnit("Center", this, "Center", 1, EUtil.numDecimals(), "");
			var fade = dgc.addBool("Fade", EModel, "bFadeColors", "");
			fade.onChanged += () =>
			{
				Recent.setBool("FadePalette", EModel.bFadeColors);
			};

			GetDynamicGrid_Colors(dgc);
		}
		/// <summary>
		/// Keeps From fixed and moves To. For example, with from 0, 7 steps and a 2 m entry, to_cm
		/// becomes 1400.
		/// </summary>
		string Step
		{
			get
			{
				double step = getStep_cm();
				if (double.IsNaN(step))
					return "N/A";
				return EUtil.FormatWithZUnit(step * 0.01);
			}
			set
			{
				int num = getNumSteps();
				if (num > 0)
				{
					double newstep = 0;
					if (EUtil.ParseWithZUnit(value, ref newstep, 100))
					{
						EModel.to_cm = EModel.from_cm + newstep * num;
					}
				}
			}
		}
		string Center
		{
			get { return EUtil.FormatWithZUnit((EModel.to_cm + EModel.from_cm) / 2 * 0.01); }
			// Keeps the step width and shifts the range around the new centre. With 4 steps of 250
			// cm and a centre of 1000, the range becomes 500 to 1500.
			set
			{
				int num = getNumSteps();
				if (num <= 0)
					return;
				double step = getStep_cm();
				if (double.IsNaN(step))
					return;
				double newcenter = 0;
				if (EUtil.ParseWithZUnit(value, ref newcenter, 100))
				{
					EModel.from_cm = newcenter - ((num / 2.0) * step);
					EModel.to_cm = newcenter + ((num / 2.0) * step);
				}
			}
		}
		/// <summary>
		/// Based on m_nNumColors, which starts at -1, so it can be 0 or negative; callers treat
		/// that as no step.
		/// </summary>
		int getNumSteps()
		{
			int num = EModel.m_nNumColors;
			if (EModel.bFadeColors)
				num--;
			return num;
		}
		double getStep_cm()
		{
			int num = getNumSteps();
			if (num <= 0)
				return double.NaN;
			double range_cm = EModel.to_cm - EModel.from_cm;
			if (range_cm <= 0)
				return double.NaN;
			return range_cm / num;
		}

		protected override string getDefaultPaletteName()
		{
			return NaviModelOptions.getDefaultDtmPalette();
		}
	}
}
