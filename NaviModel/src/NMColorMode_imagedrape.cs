/*
 * Drapes georeferenced images over the surface; the displayer gets pixel colors by calling
 * GetGeoTiffColors on this object. OnTimer runs only while this is the color mode of the view's
 * survey. It rebuilds the GeoTiffSeries when the directory path changes. When the path is shorter
 * than 2 characters, it periodically rebuilds the series from the NMGeoTif items whenever their
 * count changes. When loading finishes it bumps settingsCode, and it copies the series' selected
 * indices into in-use flags.
 */
using Alvetro.Common.DTM.Maps;

using Alvetro.Common.DTM.Maps.ColorModes;

using Alvetro.Common.ESerializer;

using Alvetro.Common.MGeometry;

using Alvetro.Common.Model.ColorModes;

using Alvetro.Common.Utils;

using SelroNor;

using Alvetro.Utils;

using System.Collections.Generic;

using System.Linq;

namespace NaviModel
{
	class NMColorMode_imagedrape : NMColorMode, ColMode_ImageDrapeDisplayer.GeoTiffProvider
	{
		private ColMode_ImageDrapeDisplayer displayer;
		/// <summary>
		/// Number of NMGeoTif files last loaded. -1 forces the next periodic check to rebuild.
		/// </summary>
		int ImageDrapingImageCount;
		public ColorModeImageDrape EModel { get { return (ColorModeImageDrape)base.EModel; } set => base.EModel = value; }
		public static new string s_GetTypeName()
		{
			return "COLORMODE_IMAGEDRAPE";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		GeoTiffSeries m_GeoTiffSerie = new GeoTiffSeries();
		protected DirtyCheck dc2 = new DirtyCheck();
		public List<bool> m_ImageInUseList = new List<bool>();
		public NMColorMode_imagedrape()
		{
			EModel = new ColorModeImageDrape
			{
				Id = base.EModel.Id,
				RevisionNumber = base.EModel.RevisionNumber,
				Name = "Geotiff draping",

				From_m = 0,
				To_m = 20,
				MResolution=8,
				MDirectoryPath=""

			};
			displayer = new ColMode_ImageDrapeDisplayer(EModel);
			// Registers this object as the source the displayer asks for image colors.
			displayer.m_GeoProvider = this;
		}

		public override ColorMapDisplayer getDisplayer()
		{
			return displayer;
		}

		public override void GetContextMenu(ActionEater m)
		{
			m.add("Show Picture Information", m_GeoTiffSerie.onShowPictureInformation);
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeFile(() => EModel.MDirectoryPath, n => EModel.MDirectoryPath = n, "DirectoryPath");
			ser.SerializeDouble(() => EModel.From_m, n => EModel.From_m = n, "from_M", 0);
			ser.SerializeDouble(() => EModel.To_m, n => EModel.To_m = n, "to_M", 20);
			ser.SerializeInt(() => EModel.MResolution, n => EModel.MResolution = n, "MResolution", 8);
		}

		public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
		{
			
			from = EModel.From_m * 1;
			to = EModel.To_m  *1;
			title = "Depth (" + GlobalUnitScheme.GetXYUnitShortName() + ")";
			return true;
		}
		protected override string getDefaultPaletteName()
		{
			return "Picture";
		}


		public override bool OnTimer(TimerArguments args)
		{


			if (args.view_survey.getColorMode() != this)
				return false;
			// DirtyCheck reports a change when the values added under this key differ from the
			// previous call's.
			if (DirtyCheck.begin(this, "DrapingDirectory").add(EModel.MDirectoryPath).isDirty())
			{
				
				m_GeoTiffSerie = new GeoTiffSeries(EModel.MDirectoryPath, new List<string>());
				ImageDrapingImageCount = -1;
			}
			// The key holds whether ticks is a multiple of 100, so it turns dirty when ticks
			// reaches or leaves such a multiple rather than on every tick.
			if (DirtyCheck.begin(this, "GeoTiffImages").add(args.ticks % 100 == 0).isDirty() && this.EModel.MDirectoryPath.Length<2)
			{
				List<NMGeoTif> geoStuff = GlobalSingleton.DataModel.getSelectables<NMGeoTif>();
				
				// Only the number of items is compared with the last load.
				if (ImageDrapingImageCount != geoStuff.Count)
				{
					List<string> filenames = new List<string>();
					foreach (NMGeoTif aFile in geoStuff)
					{
						
						filenames.Add(aFile.FilePath);
					}
					this.ImageDrapingImageCount = filenames.Count;
					m_GeoTiffSerie = new GeoTiffSeries(EModel.MDirectoryPath, filenames);
				}
				
			}
			
			// A rise of the flag bumps settingsCode. The flag is then cleared, which makes the
			// next tick see a change to false without bumping again.
			if (DirtyCheck.begin(this, "DrapingFinishedLoading").add(m_GeoTiffSerie.fisishedLoading).isDirty())
			{
				if (m_GeoTiffSerie.fisishedLoading)
				{
					++displayer.settingsCode;
				}
				m_GeoTiffSerie.fisishedLoading = false;
			}
			if (m_GeoTiffSerie.lsw != null)
			{
				List<int> indicies = m_GeoTiffSerie.lsw.selectedIndices;
				// Fingerprint of the selection: the count followed by each index.
				dc2.begin();
				dc2.add(indicies.Count);
				foreach (int i in indicies)
				{
					dc2.add(i);
				}
				List<bool> aa = new List<bool>();
				
				// Builds one flag per loaded image, true where that image's index is selected, and
				// only when the selection changed.
				if (dc2.isDirty())
				{
					for(int p=0; p < this.m_GeoTiffSerie.m_ListofGeoTiffInformation.Count; p++)
					{
						if (indicies.Contains(p))
						{
							aa.Add(true);
						}
						else
						{
							aa.Add(false);
						}
					}
				}
				// An empty list means nothing changed, so the in-use state is kept.
				if (aa.Count > 0)
				{
					m_GeoTiffSerie.SetInUse(aa);
				}
			}
			return true;
		}

		public int[,] GetGeoTiffColors(EVector2D position, EVector2D bottomVector, EVector2D topVector, int numberOfPixel_H, int numberOfPixel_W)
		{

			// Position and the two vectors are passed straight to the series, which returns an H
			// by W array of colors.
			return m_GeoTiffSerie.getListPicColor(position, bottomVector, topVector, numberOfPixel_H, numberOfPixel_W);
		}
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addString("Path", EModel, "MDirectoryPath", "Path to the folder where the georeferenced images is located. ");
			dgc.addDoubleWithZUnit("From", this.EModel, "From_m", 1, 2, "");
			dgc.addDoubleWithZUnit("To", this.EModel, "To_m", 1, 2, "");
			dgc.addInt("Resolution of subdivision",EModel, "MResolution","",1,"The resolution is a subdivision of the cell size. If the resolution is 4 the coloring of the cell is subdivided into 16 subcells.");
			
			GetDynamicGrid_Colors(dgc);
		}
	}
}
