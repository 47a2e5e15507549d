/*
 * Colors terrain by a GSUP percentage that GSUPCalculator computes per cell from the current
 * transponder positions and range_m, using six fixed colors and labels. On each timer tick,
 * OnTimer collects the waypoints of the current survey (or of the selected waypoint container)
 * that are visible in the view. When their positions differ from the cached list, it replaces the
 * list and bumps the relay displayer's settingsCode. CreateTextureMap then colors every mesh cell
 * that has geometry. DrawGL draws sight lines for the same list. range_m and the line-of-sight
 * settings are editable in the grid and serialized.
 */
using Alvetro.Common.DTM;

using Alvetro.Common.DTM.Maps;

using Alvetro.Common.DTM.Maps.ColorModes;

using Alvetro.Common.DTM.Maps.Tiles;

using Alvetro.Common.ESerializer;

using Alvetro.Common.MGeometry;

using Alvetro.Common.Model.ColorModes;

using SelroNor;

using Alvetro.Utils;

using CaltaTec;

using System;

using System.Collections.Generic;

using System.Linq;

namespace NaviModel
{
	/// <summary>
	/// Passes itself as the host when it builds its ColMode_RelayDisplayer.
	/// </summary>
	class NMColorMode_GSUP : NMColorMode, ColMode_RelayDisplayer.IHost
	{
		private ColMode_RelayDisplayer displayer;
		public ColorModeGsup EModel { get { return (ColorModeGsup)base.EModel; } set => base.EModel = value; }
		public static new string s_GetTypeName()
		{
			return "COLORMODE_GSUP";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		class FixedPalette : IPalette
		{
			/// <summary>
			/// Entries 0 to 4 are picked by getColor's thresholds, in the same order as the band
			/// names in labels.
			/// </summary>
			public static readonly int[] colors = new int[]{13158600,
			16711680,
			6684877,
			6737151,
			16776960,
			26112};
			public static readonly List<string> labels = new List<string>
				{
					"0% No Coverage",
					"<40% Poor",
					"<50% Moderate",
					"<60% Good",
					"<70% Excellent",
					">70% Ideal"
				};

			public int[] getColors()
			{
				return colors;
			}

			public int getNumColors()
			{
				return colors.Length;
			}
			/// <summary>
			/// Ignores a and returns the same shared six-entry list on every call.
			/// </summary>
			internal List<string> getColorLabels(int[] a)
			{
				return labels;
			}
		}
		private FixedPalette fixedpalette = new FixedPalette();
		public NMColorMode_GSUP()
		{
			EModel = new ColorModeGsup
			{
				Id = base.EModel.Id,
				RevisionNumber = base.EModel.RevisionNumber,
				Name = "GSUP",
			};
			displayer = new ColMode_RelayDisplayer(this);
		}
		/// <summary>
		/// Range handed to GSUPCalculator. 100 is also the serialization default.
		/// </summary>
		private double range_m = 100.0;
		SightLines.LosSettings losSettings = new SightLines.LosSettings();
		SightLines sightlines = new SightLines();
		public override void DrawGL(GLParameters glp)
		{
			// A new adapter is built on every draw, wrapping whichever transponder list is current
			// at that moment.
			sightlines.DrawGL(glp, new SightLinesAdapter(transponders, losSettings));
		}
		/// <summary>
		/// Position in centimetres, converted from waypoint easting, northing and depth by
		/// multiplying by 100.
		/// </summary>
		class Transponder
		{
			public double e_cm, n_cm, z_cm;

			public Transponder(double e_cm, double n_cm, double z_cm)
			{
				this.e_cm = e_cm;
				this.n_cm = n_cm;
				this.z_cm = z_cm;
			}
		}
		/// <summary>
		/// Replaced as a whole by updateTranspondersList, never edited in place, so adapters built
		/// earlier keep the list they were given.
		/// </summary>
		List<Transponder> transponders = new List<Transponder>();
		/// <summary>
		/// Texture is mapsize by mapsize, with markerIndex walking row by row along northing and,
		/// within a row, along easting. Each sample is taken at a cell centre. With m_nE0_cm = 1000
		/// and cellSize_cm = 200, the columns are sampled at 1100, 1300, and so on. Cells whose
		/// geometryMap entry is int.MinValue are skipped, so their texel stays 0 and their
		/// colorMapValues entry is not written here.
		/// </summary>
		public void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh,
			out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
		{
			textureSize = db.m_mapInfo.mapsize;
			textureData = new int[textureSize * textureSize];
			mesh.allocateColorMapValues();

			int markerIndex = 0;
			// OR-ed into each written pixel so that its top byte is 0xff.
			int backgroundColor = unchecked((int)0xff000000);
			long nn_cm, ee_cm;
			EVector3D Background = new EVector3D(255, 255, 0);
			// Built once per texture from the transponder list as it is at this point.
			var gsup = new GSUPCalculator(new AdaptedTransponderList(transponders), range_m);
			nn_cm = mesh.m_nN0_cm + (((long)mesh.cellSize_cm) / 2);
			for (int rasterRowCounter = 0; rasterRowCounter < db.m_mapInfo.mapsize; rasterRowCounter++)
			{
				ee_cm = mesh.m_nE0_cm + (((long)mesh.cellSize_cm) / 2);
				for (int rasterColumnCounter = 0; rasterColumnCounter < db.m_mapInfo.mapsize; rasterColumnCounter++)
				{
					if (mesh.geometryMap[markerIndex] != int.MinValue)
					{
						double gsupValue = gsup.getValue(ee_cm, nn_cm);
						Background = NMColorMode_GSUP.getColor(gsupValue);
						// Lighting is applied per cell using that cell's angleMap entry before the
						// color is packed.
						Background = applyLightFunc(Background, angleMap[markerIndex]);
						textureData[markerIndex] = Background.GetColor() | backgroundColor;
						mesh.colorMapValues[markerIndex] = gsupValue;
					}
					ee_cm = ee_cm + mesh.cellSize_cm;
					markerIndex++;
				}
				nn_cm = nn_cm + mesh.cellSize_cm;
			}
		}
		/// <summary>
		/// Only exactly 0 maps to colors[0]. Every other value below 40, negatives included, maps
		/// to colors[1]. For example, 45 maps to colors[2], and 70 or more maps to the last band.
		/// </summary>
		private static EVector3D getColor(double percent)
		{
			if (percent == 0)
				return new EVector3D(FixedPalette.colors[0]);
			else if (percent < 40)
				return new EVector3D(FixedPalette.colors[1]);
			else if (percent < 50)
				return new EVector3D(FixedPalette.colors[2]);
			else if (percent < 60)
				return new EVector3D(FixedPalette.colors[3]);
			else if (percent < 70)
				return new EVector3D(FixedPalette.colors[4]);
			else
				return new EVector3D(0, 102, 0);
		}
		public override string getTouchInfoForColorValue(double colorValue)
		{
			// 1e+300 is treated as no value, so no text is shown. Math.Round rounds halves to
			// even, so 42.5 shows as 42%.
			if (colorValue == 1e+300)
				return null;
			return "GSUP=" + Math.Round(colorValue) + "%";
		}
		public override IPalette getPalette()
		{
			return fixedpalette;
		}
		public override List<string> getColorLabels(int[] a, ref string name)
		{
			name = "GSUP";
			return fixedpalette.getColorLabels(a);
		}
		protected override string getDefaultPaletteName()
		{
			return "Transponder";
		}
		public override ColorMapDisplayer getDisplayer()
		{
			return displayer;
		}
		public override bool OnTimer(TimerArguments args)
		{
			updateTranspondersList(args.viewIndex);
			return false;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addDoubleWithXYUnit("Transponders Range", "range_m", 1, "Range of transponders");
			dgc.addClass(losSettings);
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeDouble(ref range_m, "TransponderRange", 100);
			ser.SerializeSerializable(losSettings, "LOS");
		}
		/// <summary>
		/// Skips the rebuild when positions are unchanged. Otherwise it swaps in a new list and
		/// then changes settingsCode, so the displayer can tell its colors are out of date.
		/// </summary>
		void updateTranspondersList(int viewIndex)
		{
			List<Waypoint> r = collectViewRelevantWaypoints(viewIndex);
			if (transpondersUpToDate(r))
				return;
			List<Transponder> newTransponders = new List<Transponder>();
			foreach (Waypoint wp in r)
			{
				double e_cm = wp.Easting * 100;
				double n_cm = wp.Northing * 100;
				// Depth becomes the z coordinate, with the same ×100 that transpondersUpToDate
				// uses for its comparison.
				double z_cm = wp.Depth * 100;
				newTransponders.Add(new Transponder(e_cm, n_cm, z_cm));
			}
			transponders = newTransponders;
			++displayer.settingsCode;
		}
		public static List<Waypoint> collectViewRelevantWaypoints(int viewIndex)
		{

			List<Waypoint> r = new List<Waypoint>();

			// Choose points of the currently selected survey...
			List<Waypoint> surveyRelevant = GlobalSingleton.DataModel.GetCurrentSurveyPointsList();
			r.AddRange(surveyRelevant);

			// ...if no survey is selected (this happens e.g. because a UI event would need to deselect
			// the currently selected survey we are pondering), use the currently selected waypoint
			// container
			if (r.Count == 0)
			{
				// GetCurrentWaypointContainer may return null. The ?. operator then yields null,
				// and no points are added.
				var selectedContainer = GlobalSingleton.DataModel.GetCurrentWaypointContainer(false)?.getSelectables<Waypoint>();
				if (selectedContainer != null)
					r.AddRange(selectedContainer);
			}

			// Choose only waypoints that are visible in the active view
			r = r.Where(k => NMUtilities.IsTreeItemVisible(k, viewIndex)).ToList();

			return r;
		}
		/// <summary>
		/// Compares in order, with exact double equality against the same ×100 conversion used when
		/// building, so unchanged waypoints compare equal. A different count or a reordering forces
		/// a rebuild.
		/// </summary>
		bool transpondersUpToDate(List<Waypoint> waypoints)
		{
			int num = waypoints.Count;
			if (num != transponders.Count)
				return false;
			for (int i = 0; i < num; i++)
			{
				Waypoint wp = waypoints[i];
				Transponder transponder = transponders[i];
				if (transponder.e_cm != wp.Easting * 100)
					return false;
				if (transponder.n_cm != wp.Northing * 100)
					return false;
				if (transponder.z_cm != wp.Depth * 100)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Exposes the transponders to SightLines as centimetre vectors, together with the stand
		/// style and the line-of-sight switch from the shared settings.
		/// </summary>
		class SightLinesAdapter : SightLines.Host
		{
			List<Transponder> transponders;
			SightLines.LosSettings s;
			public SightLinesAdapter(List<Transponder> transponders, SightLines.LosSettings s)
			{
				this.transponders = transponders;
				this.s = s;
			}
			public int getTransponderCount()
			{
				return transponders.Count;
			}

			public EVector3D getTransponderPosition(int index)
			{
				Transponder t = transponders[index];
				return new EVector3D(t.e_cm, t.n_cm, t.z_cm);
			}

			public SightLines.StandStyle getStandStyle()
			{
				return s.standstyle;
			}

			public bool shouldDrawLOS()
			{
				return s.drawLos;
			}
		}
		/// <summary>
		/// Hands GSUPCalculator only easting and northing; depth is not passed on.
		/// </summary>
		class AdaptedTransponderList : GSUPCalculator.ITransponderList
		{
			List<Transponder> transponders;

			public AdaptedTransponderList(List<Transponder> transponders)
			{
				this.transponders = transponders;
			}

			public int getCount()
			{
				return transponders.Count;
			}

			public void getTransponderPosition(int i, out double e_cm, out double n_cm)
			{
				var t = transponders[i];
				e_cm = t.e_cm;
				n_cm = t.n_cm;
			}
		}
	}
}
