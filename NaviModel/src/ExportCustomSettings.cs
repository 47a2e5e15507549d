/*
 * Holds the state of the custom export dialog: the selected sources as indices into allsources,
 * the output format picked from a fixed list of descriptors, the RGB and intensity attribute
 * choices and the file name template. ExposeGui redraws these controls on each pass through the
 * Handler, refreshing the attribute choices when the selected sources change. Each descriptor
 * supplies the extension, the target writer and its own settings. createBufferedWriter and
 * getFnForSource turn a source into a spool writer with a templated name.
 */
namespace NaviModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using static SelroNor.AutoControl;
	using static SelroNor.AutoForm;

	using Alvetro.Common.MGeometry;
	using Alvetro.Common.Utils;

	using Alvetro.Utils;
	using static Alvetro.Utils.Extensions;

	public class ExportCustomSettings : Host
	{
		List<SourceDescriptor> allsources;

		/// <summary>
		/// Yields allsources in the order of selectedsources and is re-evaluated on each
		/// enumeration, so it reflects the current selection.
		/// </summary>
		public IEnumerable<SourceDescriptor> sources { get {
			foreach( var i in selectedsources ) { yield return allsources[i];}
		} }

		/// <summary>
		/// Indices into allsources; the constructor starts with every source selected.
		/// </summary>
		List<int> selectedsources = new List<int>();
		TransformerUI transformer = new TransformerUI();
		ExportFileName exportfn = new ExportFileName();

		OutputDescriptor outputformat;
		List<OutputDescriptor> outputformats =new List<OutputDescriptor>();

		/// <summary>
		/// Index into the Output combo: 0 is "Individual files", 1 is "One file".
		/// </summary>
		public int outputlayout;
		public string rgb;
		List<string> rgbchoises;
		public string iii;
		List<string> iiichoises;

		/// <summary>
		/// Combined hash of the selected sources' type, name and category; updateChoisesForSources
		/// recomputes the attribute lists only when this value changes.
		/// </summary>
		int sourceshash = 0;

		/// <summary>
		/// With one output file there are no per-source names to clash. Otherwise each source's
		/// name is built without the uniqueness flag, and the first repeat is reported, as when two
		/// sources fill the template with the same tag values.
		/// </summary>
		string getFnError() {
			if( outputlayout == 1 ) return null;
			List<String> prev = new List<string>();
			foreach( var s in sources ) {
				string fn = getFnForSource( s, false );
				if( prev.Contains( fn ) ) return "Names are not unique, try to add other tags to the name template.";
				prev.Add( fn );
			}
			return null;
		}

		public SourceSettings sourcesettings;
		public ExportCustomSettings(List<SourceDescriptor> allsources, SourceSettings sourcesettings)
		{
			this.sourcesettings = sourcesettings;
			this.allsources = allsources;
			// getError is set to getFnError, so the file name control can check the template
			// against the current selection.
			this.exportfn.getError = getFnError;

			for( int i = 0;i < allsources.Count; i++ ) selectedsources.Add( i );
			var options1 = new List<string>() { "<PROJECT>", "<NAME>", "<CATEGORY>" };
			var options2 = new List<string>() { "<NAME>", "<NAME>_<CATEGORY>", "<PROJECT>_<NAME>" };
			exportfn.setOptions( options1, options2, options2[0] );

			outputformats.Add( new LasDescriptor() );
			outputformats.Add( new LazDescriptor() );
			outputformats.Add( new XyzDescriptor( false, false ) );
			outputformats.Add( new XyzDescriptor( false, true ) );
			outputformats.Add( new XyzDescriptor( true, false ) );
			outputformats.Add( new XyzDescriptor( true, true ) );
			outputformats.Add( new AscDescriptor() );
			outputformats.Add( new PngDescriptor() );
			outputformats.Add( new GeotiffDescriptor() );
			outputformats.Add( new BagDescriptor() );

			outputformat = outputformats[0];
		}

		/// <summary>
		/// Contract for one output format: extension and label, a new writer on each
		/// getTargetWriter call, whether the RGB and intensity combos are shown, and the format's
		/// own settings controls.
		/// </summary>
		abstract class OutputDescriptor
		{
			public abstract string getExt();
			public abstract ISomeWriter getTargetWriter();
			public abstract string getlabel();
			public abstract bool needrgb();
			public abstract bool needintensity();
			public abstract void ExposeGui( Handler v );
		}

		class AscDescriptor : OutputDescriptor
		{
			public ascthings asc = new ascthings();
			/// <summary>
			/// Passed to BelrolioAscWriter as its metric cell size and read when the writer is
			/// created, so later edits affect only writers made afterwards.
			/// </summary>
			double cellsize = 0.1;

			public override string getExt() => ".asc";
			public override string getlabel() => "ASC";
			public override ISomeWriter getTargetWriter() => new BelrolioAscWriter( cellsize, asc, GlobalSingleton.DataModel.GetGeodesy() );
			public override bool needintensity() => false;
			public override bool needrgb() => false;
			public override void ExposeGui( Handler v )
			{
				v.DoubleWithXYUnit( "Cell size", ref cellsize );
				asc.ExposeGui( v );
			}
		}

		/// <summary>
		/// LAS and LAZ both create a BelrolioLasWriter here; only their extension and label differ.
		/// </summary>
		class LasDescriptor : OutputDescriptor
		{
			public override string getExt() => ".las";
			public override string getlabel() => "LAS";
			public override ISomeWriter getTargetWriter() => new BelrolioLasWriter();
			public override bool needrgb() => true;
			public override bool needintensity() => true;
			public override void ExposeGui( Handler v ) { }
		}

		class LazDescriptor : OutputDescriptor
		{
			public override string getExt() => ".laz";
			public override string getlabel() => "LAZ";
			public override ISomeWriter getTargetWriter() => new BelrolioLasWriter();
			public override bool needrgb() => true;
			public override bool needintensity() => true;
			public override void ExposeGui( Handler v ) { }
		}

		class XyzDescriptor : OutputDescriptor
		{
			int numdecimals = 2;
			bool rgb;
			bool intensiy;
			string label;

			/// <summary>
			/// The label records the chosen columns: (false, false) gives "XYZ", (true, false)
			/// gives "XYZRGB" and (true, true) gives "XYZRGBI".
			/// </summary>
			public XyzDescriptor( bool rgb, bool intensity )
			{
				this.rgb = rgb;
				this.intensiy = intensity;
				label = "XYZ";
				if( rgb ) label += "RGB";
				if( intensity ) label += "I";
			}

			public override string getExt() => ".xyz";
			public override string getlabel() => label;
			public override ISomeWriter getTargetWriter() => new BelrolioXyzWriter( rgb, intensiy, numdecimals, sep() );
			public override bool needrgb() => rgb;
			public override bool needintensity() => intensiy;
			/// <summary>
			/// Index chosen in the Separator combo; sep maps 0 to 3 to comma, semicolon, space and
			/// tab, and any other value to comma.
			/// </summary>
			int isep;
			public override void ExposeGui( Handler v )
			{
				v.Combo( "Decimals", ref numdecimals, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 } );
				v.Combo( "Separator", ref isep, new[] { "Comma", "Semicolon", "Space", "Tab" } );
			}

			string sep()
			{
				if( isep == 0 ) return ",";
				if( isep == 1 ) return ";";
				if( isep == 2 ) return " ";
				if( isep == 3 ) return "\t";
				return ",";
			}
		}

		class PngDescriptor : OutputDescriptor
		{
			public override string getExt() => ".png";
			public override string getlabel() => "PNG";
			public override ISomeWriter getTargetWriter() => new BelrolioPngWriter( cellsize, GlobalSingleton.DataModel.GetGeodesy() );
			public override bool needintensity() => false;
			public override bool needrgb() => true;
			double cellsize = 0.1;

			public override void ExposeGui( Handler v )
			{
				v.DoubleWithXYUnit( "Cell size", ref cellsize );
			}
		}

		class GeotiffDescriptor : OutputDescriptor
		{
			private GeotiffDescriptorSettings _settings = new GeotiffDescriptorSettings();
			private bool _showAdvancedSettings = false;

			public override string getExt() => ".tif";
			public override string getlabel() => "GeoTIFF";
			public override ISomeWriter getTargetWriter() => new ExportCustomGeoTiffWriter( _settings );
			/// <summary>
			/// A single-band raster asks for the intensity attribute and an RGB raster for the
			/// colour attribute, so exactly one of the two combos is shown.
			/// </summary>
			public override bool needintensity() => _settings.isSingleBand;
			public override bool needrgb() => !_settings.isSingleBand;

			public override void ExposeGui( Handler v )
			{
				v.Radio( "Band type",
						 ref _settings.bandType,
						 new List<string>
						 {
							 "RGB",
							 "Single band"
						 } );

				// When the band type changes between passes, the data type and no-data value reset
				// to the new type's defaults: Float32 with int.MinValue for a single band, Byte
				// with 0 for RGB. Advanced choices made for the old type are replaced.
				if( DirtyCheck.begin( this, "CustomExportRasterBandTypeUpdated" )
							 .add( _settings.bandType )
							 .isDirty() )
				{
					if( _settings.isSingleBand )
					{
						_settings.rasterDataType = _settings.rasterDataTypeDefault;
						_settings.noDataValueForRaster = _settings.noDataValueForRasterDefault;
					}
					else
					{
						_settings.rasterDataType = _settings.rasterDataTypeRGBDefault;
						_settings.noDataValueForRaster = _settings.noDataValueForRasterRGBDefault;
					}
				}

				v.Check2( "Advanced settings...", ref _showAdvancedSettings );
				v.DoubleWithXYUnit( "Cell size", ref _settings.cellSize );

				if( _showAdvancedSettings )
				{
					// No-data value and data type can be edited only for a single band; RGB keeps
					// the defaults set above.
					if( _settings.isSingleBand )
					{
						v.Double( "No data value", ref _settings.noDataValueForRaster, "", 1, null, true );
						v.Combo( "Data type", ref _settings.rasterDataType );
					}

					v.Combo( "Compression", ref _settings.rasterCompression );
					v.Check( "Tiled (256x256)", ref _settings.tiled );
				}
			}
		}

		public class GeotiffDescriptorSettings
		{
			public enum RasterCompression
			{
				[FriendlyName( "None" )]
				None = 1,
				[FriendlyName( "LZW" )]
				Lzw = 2,
				[FriendlyName( "Deflate" )]
				Deflate = 3,
			}

			public enum RasterDataType
			{
				[FriendlyName( "Byte - unsigned integer 8 bit" )]
				Byte = 1,
				[FriendlyName( "UInt16 - unsigned integer 16 bit" )]
				UInt16 = 2,
				[FriendlyName( "Int16 - signed integer 16 bit" )]
				Int16 = 3,
				[FriendlyName( "UInt32 - unsigned integer 32 bit" )]
				UInt32 = 4,
				[FriendlyName( "Int32 - signed integer 32 bit" )]
				Int32 = 5,
				[FriendlyName( "Float32 - signed floating point 32 bit" )]
				Float32 = 6,
				[FriendlyName( "Float64 - signed floating point 64 bit" )]
				Float64 = 7
			}

			/// <summary>
			/// Index into the Band type radio list, 0 for RGB and 1 for single band; single band is
			/// the default.
			/// </summary>
			public int bandType = 1;
			public double cellSize = 0.1;
			/// <summary>
			/// int.MinValue as a double, -2147483648.
			/// </summary>
			public double noDataValueForRaster = int.MinValue;
			public RasterDataType rasterDataType = RasterDataType.Float32;
			public double noDataValueForRasterDefault = int.MinValue;
			public RasterDataType rasterDataTypeDefault = RasterDataType.Float32;
			public RasterCompression rasterCompression = RasterCompression.None;
			public bool tiled = true;

			public bool isSingleBand => (bandType == 1);
			public double noDataValueForRasterRGBDefault => 0.0;
			public RasterDataType rasterDataTypeRGBDefault => RasterDataType.Byte;

			public string[] GetExportSettings( out string[] compressorOptions )
			{
				return GenerateExportSettingsFrom( rasterCompression,
												   rasterDataType,
												   tiled,
												   out compressorOptions );
			}

			/// <summary>
			/// The predictor is 3 for Float32 and Float64 and 2 for the integer types. LZW and
			/// Deflate put the compression and predictor into compressorOptions, with Deflate
			/// adding ZLEVEL=9, and return BIGTIFF=YES. No compression gives COMPRESS=NONE and
			/// BIGTIFF=IF_NEEDED. For example, Deflate, Int16 and tiled give compressorOptions
			/// COMPRESS=DEFLATE, PREDICTOR=2, ZLEVEL=9 and a result of BIGTIFF=YES, TILED=YES.
			/// </summary>
			private static string[] GenerateExportSettingsFrom( RasterCompression rasterCompression,
																RasterDataType rasterDataType,
																bool isTiled,
																out string[] compressorOptions )
			{
				string photometricOption = "PREDICTOR=2";

				if( rasterDataType == RasterDataType.Float32 ||
					rasterDataType == RasterDataType.Float64 )
				{
					photometricOption = "PREDICTOR=3";
				}

				if( rasterCompression == RasterCompression.Lzw )
				{
					compressorOptions = new string[]
										{
											"COMPRESS=LZW",
											photometricOption
										};

					return new string[]
						   {
						   	   "BIGTIFF=YES",
							   GetTiledOption( isTiled )
						   };
				}
				else if( rasterCompression == RasterCompression.Deflate )
				{
					compressorOptions = new string[]
										{
											"COMPRESS=DEFLATE",
											photometricOption,
											"ZLEVEL=9"
										};

					return new string[]
						   {
						   	   "BIGTIFF=YES",
							   GetTiledOption( isTiled )
						   };
				}

				compressorOptions = new string[]
									{
										"COMPRESS=NONE"
									};

				return new string[]
					   {
					   	   "BIGTIFF=IF_NEEDED",
						   GetTiledOption( isTiled )
					   };
			}

			private static string GetTiledOption( bool tiled )
			{
				return tiled ? "TILED=YES" : "TILED=NO";
			}
		}


		class BagDescriptor : OutputDescriptor
		{
			private BagDescriptorSettings _settings = new BagDescriptorSettings();
			private bool _showAdvancedSettings = false;

			public override string getExt() => ".bag";
			public override string getlabel() => "BAG";
			public override ISomeWriter getTargetWriter() => new ExportCustomBagWriter( _settings );
			/// <summary>
			/// BAG asks only for the intensity attribute.
			/// </summary>
			public override bool needintensity() => true;
			public override bool needrgb() => false;


			public override void ExposeGui( Handler v )
			{
				v.Check2( "Advanced settings...", ref _showAdvancedSettings );
				v.DoubleWithXYUnit( "Cell size", ref _settings.cellSize );

				if( _showAdvancedSettings )
				{
					v.Double( "No data value", ref _settings.noDataValueForRaster, "", 1, null, false );
					v.Combo( "Data type", ref _settings.rasterDataType );
					v.Combo( "Compression", ref _settings.rasterCompression );
				}
			}
		}

		/// <summary>
		/// The compression values keep the GeoTIFF enum's numbers: 1 for None and 3 for Deflate.
		/// </summary>
		public class BagDescriptorSettings
		{
			public enum RasterCompression
			{
				[FriendlyName( "None" )]
				None = 1,
				[FriendlyName( "Deflate" )]
				Deflate = 3
			}

			public enum RasterDataType
			{
				[FriendlyName( "Byte - unsigned integer 8 bit" )]
				Byte = 1,
				[FriendlyName( "UInt16 - unsigned integer 16 bit" )]
				UInt16 = 2,
				[FriendlyName( "Int16 - signed integer 16 bit" )]
				Int16 = 3,
				[FriendlyName( "UInt32 - unsigned integer 32 bit" )]
				UInt32 = 4,
				[FriendlyName( "Int32 - signed integer 32 bit" )]
				Int32 = 5,
				[FriendlyName( "Float32 - signed floating point 32 bit" )]
				Float32 = 6,
				[FriendlyName( "Float64 - signed floating point 64 bit" )]
				Float64 = 7
			}

			public double cellSize = 0.1;
			public double noDataValueForRaster = 1e6;
			public RasterCompression rasterCompression = RasterCompression.None;
			public RasterDataType rasterDataType = RasterDataType.Float32;

			public string[] GetExportSettings( out string[] compressorOptions )
			{
				return GenerateExportSettingsFrom( rasterCompression,
												   rasterDataType,
												   noDataValueForRaster,
												   out compressorOptions );
			}

			/// <summary>
			/// Only compressorOptions carries settings here, chosen as in the GeoTIFF version with
			/// the predictor set by data type; the returned list is empty in both branches.
			/// </summary>
			private static string[] GenerateExportSettingsFrom( RasterCompression rasterCompression,
																RasterDataType rasterDataType,
																double noDataValue,
																out string[] compressorOptions )
			{
				string photometricOption = "PREDICTOR=2";

				if( rasterDataType == RasterDataType.Float32 ||
					rasterDataType == RasterDataType.Float64 )
				{
					photometricOption = "PREDICTOR=3";
				}

				if( rasterCompression == RasterCompression.Deflate )
				{
					compressorOptions = new string[]
										{
											"COMPRESS=DEFLATE",
											photometricOption,
											"ZLEVEL=9"
										};
					return Array.Empty<string>();
				}

				compressorOptions = new string[]
									{
										"COMPRESS=NONE"
									};

				return Array.Empty<string>();
			}
		}

		/// <summary>
		/// Steps run in display order on every pass. Attribute choices are refreshed first so the
		/// RGB and intensity combos below get lists matching the current selection.
		/// </summary>
		public void ExposeGui( Handler v )
		{
			updateChoisesForSources();
			v.StringButtonsReadOnly( "Source(s)",
								   new[] { "..." },
								   () => getSourceDescription(),
								   (key) => onSelectSources( key ),
								   () => getSaveKey(),
								   setSelected );
			sourcesettings?.ExposeGui( v );
			v.Separator( "1" );
			v.Combo<OutputDescriptor>( "Format", ref outputformat, outputformats, (k) => k.getlabel(), true );

			transformer.ExposeGui( v );
			// Only formats that use colour or intensity show the matching attribute combo.
			if( outputformat.needrgb() ) v.Combo( "RGB", ref rgb, rgbchoises );
			if( outputformat.needintensity() ) v.Combo( "Intensity", ref iii, iiichoises );

			v.Separator( "2" );

			outputformat.ExposeGui( v );
			v.Separator( "3" );

			exportfn.ExposeGui( v );

			// With exactly one source selected, any change on this pass sets the layout to "One
			// file".
			if( v.varsChanged() && sources.Count() == 1 ) outputlayout = 1;
			v.Combo( "Output", ref outputlayout, new[] { "Individual files", "One file" }, false, null, sources.Count() != 1 );
		}

		/// <summary>
		/// Restores a selection saved by getSaveKey. The string is split on '-', and every source
		/// whose key is among the parts is selected; if none match, all sources are selected.
		/// </summary>
		void setSelected( string recent )
		{
			selectedsources.Clear();
			string[] keys = recent.Split( new char[] { '-' } );
			for( int i = 0;i < allsources.Count;i++ )
			{
				string key = getKey( allsources[i] );
				if( keys.Contains( key ) ) selectedsources.Add( i );
			}

			if( selectedsources.Count == 0 ) selectall();
		}

		void selectall()
		{
			for( int i = 0;i < allsources.Count;i++ ) selectedsources.Add( i );
		}

		string getSaveKey()
		{
			List<string> keys = new List<string>();
			foreach( var source in sources )
			{
				string key = getKey( source );
				keys.Add( key );
			}
			return string.Join( "-", keys );
		}

		/// <summary>
		/// The key is a hash of type, name and category, so sources sharing all three get the same
		/// key and are restored together.
		/// </summary>
		string getKey( SourceDescriptor sd )
		{
			Hash h = new Hash();
			h.add( sd.type );
			h.add( sd.name );
			h.add( sd.category );
			return h.toNiceString();
		}

		void updateChoisesForSources()
		{
			Hash h = new Hash();
			foreach( var source in sources )
			{
				h.add( source.type );
				h.add( source.name );
				h.add( source.category );
			}
			if( h.val == sourceshash ) return;
			sourceshash = h.val;
			rgbchoises = calculateRgbOptions();
			iiichoises = calculateIiiOptions();
			// A chosen RGB attribute that none of the selected sources offers is cleared.
			if( !rgbchoises.Contains( rgb ) ) this.rgb = null;
		}

		/// <summary>
		/// Union of the options each selected source adds, with duplicates removed.
		/// </summary>
		List<string> calculateRgbOptions()
		{
			var rgbchoises = new List<string>();
			foreach( var source in sources ) source.getRgbOptions( rgbchoises );
			return rgbchoises.Distinct().ToList();
		}

		List<string> calculateIiiOptions()
		{
			var iiichoises = new List<string>();
			foreach( var source in sources ) source.getIntensityOptions( iiichoises );
			return iiichoises.Distinct().ToList();
		}

		void onSelectSources( int obj )
		{
			var newsel = ExportCustom.getDescriptorsFromUser( allsources, selectedsources );
			// Null from the picker leaves the selection as it was.
			if( newsel == null ) return;
			selectedsources = newsel;
		}

		/// <summary>
		/// One source named "Survey" in category "Raw" reads "Survey Raw"; three sources read "3
		/// sources".
		/// </summary>
		string getSourceDescription()
		{
			var lsources = sources.ToList();
			if( lsources.Count == 0 ) return "<Please select>";
			if( lsources.Count == 1 ) return lsources[0].name + " " + lsources[0].category;
			return lsources.Count + " sources";
		}





		internal string getFolder()
		{
			return exportfn.getFolder();
		}

		/// <summary>
		/// Each source gets its own spool writer, named from the template with uniqueness
		/// requested, using the transformer configured in the dialog.
		/// </summary>
		internal BufferedWriter createBufferedWriter( SourceDescriptor sd, string rgb )
		{
			return new BufferedWriter( getFnForSource( sd, true ), transformer.getTransformer(), sd );
		}

		/// <summary>
		/// Fills the three template tags from the project and the source and builds the name with
		/// the current format's extension. unique is false for the duplicate check in getFnError
		/// and true when creating a writer.
		/// </summary>
		string getFnForSource( SourceDescriptor sd, bool unique )
		{
			var values = new Dictionary<string, string>();
			values["<PROJECT>"] = GlobalSingleton.DataModel.GetProjectName();
			values["<NAME>"] = sd.name;
			values["<CATEGORY>"] = sd.category;
			return exportfn.getFn( values, getExt(), unique );
		}

		string getExt()
		{
			return outputformat.getExt();
		}

		public ISomeWriter getTargetWriter()
		{
			return outputformat.getTargetWriter();
		}

		/// <summary>
		/// Builds a name from a given string instead of a source's tags, without uniqueness.
		/// </summary>
		public string getFn( string name )
		{
			return exportfn.getFn( name, getExt(), false );
		}
	}
}
