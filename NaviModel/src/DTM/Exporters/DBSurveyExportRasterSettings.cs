/*
 * Holds the choices for a raster export and builds the typed objects that carry it out. At
 * construction it reads the surveys' surfaces, keeps one selection flag per surface and takes the
 * finest survey cell size as the default. The choices can come from the settings form, from the
 * command-line constructor or from the setter methods. From them, CreateValueProviderList makes
 * one block provider per selected surface, and CreateExportWriter makes a RasterWriter of the same
 * element type. GetExportSettings and GetWriterScaling give the writer its GDAL options and its
 * extra scaling.
 */
namespace NaviModel.DTM.Exporters
{
    using Alvetro.Common.DTM;
    using Alvetro.Common.MGeometry;
    using Alvetro.GDAL.Raster;
    using Alvetro.MGeodesy;
    using Alvetro.Utils;
    using SelroNor;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using static Alvetro.GDAL.Raster.RasterDataTypes;
    using static SelroNor.AutoControl;
    using static SelroNor.AutoForm;

    /// <summary>
    /// Settings of a raster export of survey surfaces: the surfaces (one band each), the file type,
    /// data type, no-data value, compression, cell size, tiling and gap filling, and the scaling of
    /// the values (the surface's own, a factor, decibel).
    /// </summary>
    public class DBSurveyExportRasterSettings : DBSurveyExporterSettingsAbstractBase
    {
        public enum ExportFileTypes { GeoTiff, Bag, AsciiGrid }

        public enum RasterCompressions { None, LZW, Deflate }

        /// <summary>The file types and their file extensions, in the order the file type combo lists them.</summary>
        protected static readonly Dictionary<ExportFileTypes, string> _exporterFileTypeDictionary = new Dictionary<ExportFileTypes, string>
        {
            { ExportFileTypes.GeoTiff, ".tif" },
            { ExportFileTypes.Bag, ".bag" },
            { ExportFileTypes.AsciiGrid, ".asc" },
        };

        /// <summary>
        /// Map names of the surfaces; the position of a name in Values order is its index in
        /// _selectedSurfaces, and both are built once in the constructor.
        /// </summary>
        protected Dictionary<int, string> _surfaceMapDictionary = new Dictionary<int, string>();
        protected EBoundingBox _dataBoundingbox = new EBoundingBox();
        /// <summary>
        /// Scaling of the first selected surface; GetWriterScaling reads its IsDepthMap.
        /// </summary>
        protected ISurfaceScaling _surfaceScaling = new SurfaceScaling();
        protected bool _exportInDb;
        protected double _dbReferenceValue = 1.0;
        protected ExportFileTypes _exportFileType = ExportFileTypes.GeoTiff;
        /// <summary>
        /// Index into the keys of _exporterFileTypeDictionary in their enumeration order; ExposeGui
        /// maps it back to _exportFileType.
        /// </summary>
        protected int _selectedExportFileTypeIndex;
        protected RasterDataType _rasterDataType = RasterDataType.Float32;
        protected double _noDataValueForRaster = -9999;
        protected RasterCompressions _rasterCompression = RasterCompressions.None;
        protected double _rasterCellSize = 1.0;
        protected bool _tiled = true;
        protected bool _applyGapFilling;
        /// <summary>
        /// One flag per map surface, parallel to _surfaceMapDictionary.Values; the band order of
        /// the export follows this order.
        /// </summary>
        private bool[] _selectedSurfaces = new bool[0];
        private double _surfaceScaleFactor = 1.0;
        private bool _ignorePositiveUpDown;

        public DBSurveyExportRasterSettings(List<DBSurvey> surveyList, SimpleGeodesy geodesy) : base(surveyList, geodesy)
        {
            _surfaceMapDictionary = InitializeMapSurfaceDictionary(false, out _dataBoundingbox);
            // Every surface starts unselected. The default cell size below takes the smallest
            // cellsize_cm: for example, 50 and 200 cm give 0.5 m. It stays 1.0 when there are no
            // surveys.
            _selectedSurfaces = new bool[_surfaceMapDictionary.Count];
            // The finest cell size of the surveys (cm) is the default.
            if (_dtmInfoList.Count > 0)
                _rasterCellSize = _dtmInfoList.Min(d => d.cellsize_cm) / 100.0;
        }

        /// <summary>
        /// Settings given at once (the command line): the data type by name (float32, int16, ...), the
        /// compression by name (none, lzw, deflate) and the surface whose map name ends with
        /// <paramref name="surfaceNameID"/>, its values multiplied by <paramref name="surfaceScaleFactor"/>.
        /// </summary>
        public DBSurveyExportRasterSettings(List<DBSurvey> surveyList, SimpleGeodesy geodesy, bool gapfilling, double nodatavalue, string format, string compression, bool tiled, string surfaceNameID, double surfaceScaleFactor, string exportFileName) : this(surveyList, geodesy)
        {
            _applyGapFilling = gapfilling;
            _noDataValueForRaster = nodatavalue;
            // Enum.TryParse is called with ignoreCase true, so "FLOAT32" and "float32" both match;
            // an unknown name throws before any later setting is applied.
            if (!Enum.TryParse(format, true, out _rasterDataType))
                throw new DBSurveyExportRasterException("Unknown raster data type '" + format + "'");
            if (!Enum.TryParse(compression, true, out _rasterCompression))
                throw new DBSurveyExportRasterException("Unknown raster compression '" + compression + "'");
            _tiled = tiled;
            _surfaceScaleFactor = surfaceScaleFactor;
            // The file type comes from the extension of the name given; an unknown or missing
            // extension leaves GeoTiff.
            SetExporterFileName(exportFileName);
            _exportFileType = ExportFileTypeOf(exportFileName);
            // The boolean result is not checked here; when no surface matches, IsValid later
            // reports that none is selected.
            SelectSurface(surfaceNameID);
        }

        /// <summary>Selects the surfaces whose map name ends with surfaceNameID (and only those); false when none does.</summary>
        public bool SelectSurface(string surfaceNameID)
        {
            // Names are taken in Values order, so flag i belongs to the i-th name.
            var keys = _surfaceMapDictionary.Values.ToList();
            for (int i = 0; i < keys.Count; i++)
                _selectedSurfaces[i] = keys[i].EndsWith(surfaceNameID, StringComparison.InvariantCultureIgnoreCase);
            if (_selectedSurfaces.Contains(true))
                _surfaceScaling = new SurfaceScaling(SelectedSurfaces().First());
            return _selectedSurfaces.Contains(true);
        }

        private static ExportFileTypes ExportFileTypeOf(string fileName)
        {
            // The extension is lowercased, so ".TIF" maps to GeoTiff as well; a null name counts
            // as having no extension.
            string ext = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            foreach (var t in _exporterFileTypeDictionary)
                if (t.Value == ext)
                    return t.Key;
            return ExportFileTypes.GeoTiff;
        }

        /// <summary>
        /// The index check keeps this from reading past the flag array if the map holds more names
        /// than there are flags.
        /// </summary>
        private List<string> SelectedSurfaces() => _surfaceMapDictionary.Values.Where((s, i) => i < _selectedSurfaces.Length && _selectedSurfaces[i]).ToList();

        public override DBSurveExporterFactory.ExporterTypes GetExporterType() => DBSurveExporterFactory.ExporterTypes.Raster;

        /// <summary>
        /// The extension of the current file type is forced on the name, so changing the type in
        /// the form also changes the file name's extension.
        /// </summary>
        public override string ExporterFileName => Path.ChangeExtension(_exportFileName.getFn("raster", _exporterFileTypeDictionary[_exportFileType], false), _exporterFileTypeDictionary[_exportFileType]);

        public override bool IsValid(out string errorMessage)
        {
            // The checks run in order: file name error, cell size, then surfaces. The first
            // failure returns its message, and success returns an empty string.
            errorMessage = _exportFileName.getError();
            if (errorMessage != null)
                return false;
            if (_rasterCellSize <= 0)
            {
                errorMessage = "The cell size must be positive.";
                return false;
            }
            // Comparing with GetExporterType lets a subclass that overrides it skip the surface
            // requirement.
            if (GetExporterType() == DBSurveExporterFactory.ExporterTypes.Raster && SelectedSurfaces().Count == 0)
            {
                errorMessage = "No surfaces selected for export.";
                return false;
            }
            errorMessage = string.Empty;
            return true;
        }

        public override bool HasAutoformUI() => true;

        public override Host GetAutoFormUI() => this;

        public override void ExposeGui(Handler v)
        {
            // The base fields come first, then the surface checkboxes, each labelled with the
            // file-name part of its map name and bound by ref to its flag.
            BaseExposeGui(v);
            v.Section("Surfaces");
            var names = _surfaceMapDictionary.Values.ToList();
            for (int i = 0; i < names.Count; i++)
                v.Check(Path.GetFileName(names[i]), ref _selectedSurfaces[i]);
            v.Combo("File type", ref _selectedExportFileTypeIndex, _exporterFileTypeDictionary.Keys.Select(k => k.ToString()));
            // The combo index is mapped back to the file type on every pass, so the type follows
            // the last choice in the form.
            _exportFileType = _exporterFileTypeDictionary.Keys.ToList()[_selectedExportFileTypeIndex];
            v.Combo("Raster Data Type", ref _rasterDataType);
            v.Double("No Data Value", ref _noDataValueForRaster, "", 1.0);
            v.Combo("Compression", ref _rasterCompression);
            // A cell size of zero or less typed into the form reverts to the previous value, so
            // only ExportRasterUsingCellSize can store a value that IsValid then rejects.
            double originalCellSize = _rasterCellSize;
            v.DoubleWithXYUnit("Cell Size", ref _rasterCellSize, 1, null, enabled: true);
            if (_rasterCellSize <= 0)
                _rasterCellSize = originalCellSize;
            v.Check("Tiled (256x256)", ref _tiled);
            v.Check("Apply gap filling", ref _applyGapFilling);
        }

        public bool ApplyGapFilling => _applyGapFilling;

        public double CellSize => _rasterCellSize;

        public double GetNoDataValue() => _noDataValueForRaster;

        public RasterDataType toRasterDataType() => _rasterDataType;

        /// <summary>
        /// BAG files are written as the DEPTHS raster type; GeoTIFF and ASCII grid are written as a
        /// single band.
        /// </summary>
        public RasterTypes toRasterType() => _exportFileType == ExportFileTypes.Bag ? RasterTypes.DEPTHS : RasterTypes.SingleBand;

        /// <summary>Depths are written as the survey stores them, not turned by the unit scheme's positive up/down.</summary>
        public void IgnorePositiveUpDownScaling() => _ignorePositiveUpDown = true;

        /// <summary>
        /// This is read when the providers are built, so it must be called before
        /// CreateValueProviderList to take effect.
        /// </summary>
        public void ExportRasterInDecibel(bool exportInDecibel, double referenceValue)
        {
            _exportInDb = exportInDecibel;
            _dbReferenceValue = referenceValue;
        }

        /// <summary>
        /// The value is stored unchecked; IsValid rejects zero or negative sizes.
        /// </summary>
        public void ExportRasterUsingCellSize(double cellSize_m) => _rasterCellSize = cellSize_m;

        /// <summary>The scaling the writer applies on top of each provider's own: the factor given, and the unit
        /// scheme's sign taken back out of depths when positive up/down is ignored.</summary>
        public ISurfaceScaling GetWriterScaling()
        {
            // Example: with factor 2, a depth surface, IgnorePositiveUpDownScaling called and
            // GlobalUnitScheme.GetZValue(1.0) negative, the scaling keeps factor 2 and also gets
            // ScaleDefaultMapScaling(-1).
            var scaling = new FixedScaling(_surfaceScaleFactor);
            if (_ignorePositiveUpDown && _surfaceScaling.IsDepthMap && GlobalUnitScheme.GetZValue(1.0) < 0)
                scaling.ScaleDefaultMapScaling(-1);
            return scaling;
        }

        /// <summary>The GDAL creation options (tiling, BigTIFF) and, in compressorOptions, the compression ones.</summary>
        public string[] GetExportSettings(out string[] compressorOptions)
        {
            // GDAL's floating-point predictor (3) is chosen for Float32 and Float64; the
            // horizontal differencing predictor (2) is chosen for the integer types.
            string predictor = _rasterDataType == RasterDataType.Float32 || _rasterDataType == RasterDataType.Float64 ? "PREDICTOR=3" : "PREDICTOR=2";
            // BAG and ASCII grid get no creation or compression options at all.
            if (_exportFileType != ExportFileTypes.GeoTiff)
            {
                compressorOptions = new string[0];
                return new string[0];
            }
            if (_rasterCompression == RasterCompressions.LZW)
                compressorOptions = new[] { "COMPRESS=LZW", predictor };
            else if (_rasterCompression == RasterCompressions.Deflate)
                compressorOptions = new[] { "COMPRESS=DEFLATE", predictor, "ZLEVEL=9" };
            else
                compressorOptions = new[] { "COMPRESS=NONE" };
            // BIGTIFF=IF_NEEDED is used only when the file is uncompressed; with LZW or Deflate,
            // BigTIFF is always requested.
            return new[] { _rasterCompression == RasterCompressions.None ? "BIGTIFF=IF_NEEDED" : "BIGTIFF=YES", _tiled ? "TILED=YES" : "TILED=NO" };
        }

        public override List<IValueProvider> CreateValueProviderList()
        {
            // Providers are made in selection order, one per selected surface, so band i of the
            // raster is the i-th selected surface.
            return SelectedSurfaces().Select(s => CreateDBSurveyValueProvider(_dtmInfoList, s, new SurfaceScaling(s).ScaleFactor)).ToList();
        }

        /// <summary>
        /// The tiles of one surface of every survey, merged by mean where surveys overlap, in decibel when
        /// asked; the provider takes its value scaling (providerScaling) from the surface's map name.
        /// </summary>
        protected IValueProvider CreateDBSurveyValueProvider(List<DtmInfo> dtmInfoList, string surfaceName, double providerScaling)
        {
            // The element type T is chosen from the raster data type by the same mapping as in
            // CreateExportWriter, so providers and writer agree on T.
            switch (_rasterDataType)
            {
                case RasterDataType.Byte: return Provider<byte>(dtmInfoList, surfaceName);
                case RasterDataType.Int16: return Provider<short>(dtmInfoList, surfaceName);
                case RasterDataType.UInt16: return Provider<ushort>(dtmInfoList, surfaceName);
                case RasterDataType.Int32: return Provider<int>(dtmInfoList, surfaceName);
                case RasterDataType.UInt32: return Provider<uint>(dtmInfoList, surfaceName);
                case RasterDataType.Float32: return Provider<float>(dtmInfoList, surfaceName);
                case RasterDataType.Float64: return Provider<double>(dtmInfoList, surfaceName);
                default: throw new RasterFacadeException(String.Format("Unsupported data type '{0}' specified for raster CreateDBSurveyValueProvider.", _rasterDataType.ToString()));
            }
        }

        private IValueProvider Provider<T>(List<DtmInfo> dtmInfoList, string surfaceName) where T : IComparable<T>
        {
            var converters = new List<IBlockConverter<T>>();
            // The decibel converter is the only converter used, and it is used only when
            // ExportRasterInDecibel turned it on.
            if (_exportInDb)
                converters.Add(new BlockConverterDecibel<T>(_noDataValueForRaster, 10.0, _dbReferenceValue));
            // Convert.ChangeType rounds a fractional no-data value for integer types, and it
            // throws OverflowException when the value doesn't fit: for example, -9999 with Byte or
            // UInt16.
            T noData = (T)Convert.ChangeType(_noDataValueForRaster, typeof(T));
            return new DBSurveyBlockProvider<T>(dtmInfoList, surfaceName, new BlockMergerMeanValue<T>(noData), converters);
        }

        /// <summary>
        /// The exporter passes null for clipGeometry.
        /// </summary>
        public override IDBSurveyExportWriter CreateExportWriter(List<IValueProvider> providerList, IExportRasterGeometry clipGeometry)
        {
            switch (_rasterDataType)
            {
                case RasterDataType.Byte: return new RasterWriter<byte>(this, providerList, clipGeometry);
                case RasterDataType.Int16: return new RasterWriter<short>(this, providerList, clipGeometry);
                case RasterDataType.UInt16: return new RasterWriter<ushort>(this, providerList, clipGeometry);
                case RasterDataType.Int32: return new RasterWriter<int>(this, providerList, clipGeometry);
                case RasterDataType.UInt32: return new RasterWriter<uint>(this, providerList, clipGeometry);
                case RasterDataType.Float32: return new RasterWriter<float>(this, providerList, clipGeometry);
                case RasterDataType.Float64: return new RasterWriter<double>(this, providerList, clipGeometry);
                default: throw new RasterFacadeException(String.Format("Unsupported data type '{0}' specified for raster export.", _rasterDataType.ToString()));
            }
        }
    }
}
