/*
 * Reads an XML settings file into a parameter object and exports one named depth surface from a
 * survey database to a single-band GeoTIFF. execute builds the parameters, checks IsValid, logs
 * them and prepares the output path, then hands over to exportRaster. exportRaster turns the
 * parameters into raster settings, selects the surface, creates a Raster exporter through the
 * factory and runs it inside DBSurveyExporterWfm, with progress going to the console object's
 * onProgress. exportRaster itself neither calls IsValid nor prepares the output path, so a caller
 * that builds parameters with the seven-argument constructor must handle both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using NaviModel.DTM.Exporters;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;

namespace NaviModel.nmcli
{
    /// <summary>
    /// Command-line job that exports one named depth surface from a survey database to a
    /// single-band GeoTIFF.
    /// </summary>
    class command_dtmsurface2singlebandraster
    {
        /// <summary>
        /// Exceptions can leave before IsValid runs, because the XML constructor throws on a
        /// missing file, a missing required attribute or mismatched CRS codes.
        /// </summary>
        public static void execute(string xml_file)
        {           
            var progress = new ConsoleProgress();
            dtmsurface2singlebandraster_parameters cfgParams = new dtmsurface2singlebandraster_parameters(xml_file);

            string errMsg;
            if (!cfgParams.IsValid(out errMsg))
                throw new Exception(errMsg);


            CommandUtil.LogParameters(cfgParams);

            // This runs only after the parameters were built, validated and logged, so a rejected
            // settings file never reaches the output path.
            CommandUtil.ensurePathReady(cfgParams.TifFile, cfgParams.Overwrite); 

            // Exposed separately so callers can export with parameters built without an XML file.
            exportRaster(progress,cfgParams);
        }

        /// <summary>
        /// The order matters: ToRasterSettings calls DBSurvey.InitExisting on the database path, so
        /// a bad database fails first, then a wrong surface name, and the exporter is created only
        /// after both succeed.
        /// </summary>
        public static void exportRaster(ConsoleProgress progress, dtmsurface2singlebandraster_parameters cfgParams)
        {
            //prepare raster export:
            var exportSettings = cfgParams.ToRasterSettings();
            // Select surface map
            if (!exportSettings.SelectSurface(cfgParams.SurfaceMapName))
            {
                // Checked before the exporter is created, so a wrong surface name fails before any
                // output is written.
                throw new Exception(
                    "Surface map export to file " + cfgParams.TifFile
                    + " aborted. Surface " + cfgParams.SurfaceMapName
                    + " does not exists in database " + cfgParams.DbFile);
            }

            var sef = new DBSurveExporterFactory();
            // The plain Raster exporter type is used here, where the intensity job asks for
            // RasterNaviEdit.
            var exporter = sef.CreateDbExporter(DBSurveExporterFactory.ExporterTypes.Raster, exportSettings);

            IDbSurveyExporterProgress prgs = new DbSurveyExporterProgress(progress.onProgress);

            // The callback ignores its exception argument and reports "Export Complete" only when
            // the message is null or empty; any other message produces no completion report.
            var wfmExporter = new DBSurveyExporterWfm(exporter,
                (s, exception) => { if (string.IsNullOrEmpty(s)) prgs.OnProgress(1, $"Export Complete for {cfgParams.TifFile}");});
            // The wrapper gets the same progress object that the completion callback reports
            // through, so both go to the same console output.
            wfmExporter.Execute(prgs);
        }

        /// <summary>
        /// Public so that exportRaster can take instances built in code; all properties are
        /// read-only, so values are fixed once a constructor returns.
        /// </summary>
        public class dtmsurface2singlebandraster_parameters
        {
            /// <summary>
            /// The programmatic constructor sets LZW compression but leaves gap filling and tiling
            /// false, and the CRS codes at -1, so IsValid returns false for such an instance.
            /// </summary>
            public dtmsurface2singlebandraster_parameters(string dbfn, string tiff, string surfacefn, bool overwrite, double scalez, double nodatavalue, Alvetro.MGeodesy.SimpleGeodesy geo)
            {
                // The geodesy object is stored as given, with no EPSG check, and fields not set
                // here keep their initializers: format "float32", decibel off and cell size -1.
                _dbfile = dbfn;
                _tiffile = tiff;
                _surfaceName = surfacefn;
                _overwrite = overwrite;
                _surfaceScaleFactor = scalez;
                _nodatavalue = nodatavalue;
                _compression = "LZW";
                _geodesy = geo;
            }

            /// <summary>
            /// Unlike the intensity job, this constructor has no this() chain; defaults come from
            /// the field initializers.
            /// </summary>
            public dtmsurface2singlebandraster_parameters(string xmlFile)
            {
                if (!File.Exists(xmlFile))
                    throw new FileNotFoundException("XML configuration file not found", xmlFile);
                if (ValidateXml(xmlFile))
                {
                    var xs = XDocument.Load(xmlFile);
                    var dbfile = xs.Root.getElement("dbfile");
                    // Only newline, tab and space are trimmed at both ends, so "\n  survey.db \n"
                    // becomes "survey.db".
                    _dbfile = dbfile.Value.TrimStart(charsToTrim).TrimEnd(charsToTrim);
                    // The surface attribute is required; a missing one throws instead of keeping
                    // "depth.map".
                    _surfaceName = dbfile.getAttributeString("surface");
                    try
                    {
                        _surfaceScaleFactor = dbfile.getAttributeDouble("scale");
                    }
                    catch
                    {
                        // Without a scale attribute, depths are exported unscaled.
                        _surfaceScaleFactor = 1.0;
                    }

                    var tifFile = xs.Root.getElement("tiffile");
                    _tiffile = tifFile.Value.TrimStart(charsToTrim).TrimEnd(charsToTrim);

                    // Neither read has a fallback, so any exception from either ends the
                    // constructor.
                    _overwrite = tifFile.getAttributeBool("overwrite");
                    _nodatavalue = tifFile.getAttributeDouble("nodatavalue");
                    try
                    {
                        // If "gapfilling" cannot be read, "gabfilling" is tried; when that also
                        // fails, its exception leaves the constructor.
                        _gapfilling = tifFile.getAttributeBool("gapfilling");
                    }
                    catch { _gapfilling = tifFile.getAttributeBool("gabfilling"); }

                    try
                    {
                        _tiled = tifFile.getAttributeBool("tiled");
                    }
                    catch { _tiled = false; }

                    // With no fallback, the tiffile element must carry a format attribute; the
                    // "float32" initializer only applies to instances built in code.
                    _format = tifFile.getAttributeString("format");
                    try
                    {
                        _compression = tifFile.getAttributeString("compression");
                    }
                    catch { _compression = "None"; }

                    try
                    {
                        // Any failure to read exportdecibel leaves decibel export off.
                        _exportInDecibel = tifFile.getAttributeBool("exportdecibel");
                    }
                    catch { _exportInDecibel = false; }

                    try
                    {
                        // The fallback 10000 equals the 10e3 field initializer, so a missing
                        // reference gives the same value either way.
                        _dbRefValue = tifFile.getAttributeDouble("decibelreference");
                    }
                    catch { _dbRefValue = 10000; }

                    try
                    {
                        // For example, cellsize="0.5" keeps 0.5 and overrides the database
                        // resolution, while cellsize="0" becomes -1.
                        _cellSize = tifFile.getAttributeDouble("cellsize");
                        // Zero or negative cell sizes mean the database resolution is used.
                        if (_cellSize <= 0) _cellSize = -1;
                    }
                    catch { _cellSize = -1; }


                    // Only the capitalised "Geodesy" element is accepted here, unlike the
                    // intensity job.
                    var geodesy = xs.Root.getElement("Geodesy");

                    // When the constructor succeeds, this result is replaced just below, because a
                    // mismatch throws instead.
                    _geodesy = CommandUtil.readGeodesy(geodesy);

                    try
                    {
                        // Any failure reading Source/crs gives -1, which then forces the exception
                        // below.
                        _crsSrcEpsgCode = geodesy.getElement("Source").getAttributeInt("crs");
                    }
                    catch { _crsSrcEpsgCode = -1; }

                    try
                    {
                        _crsDstEpsgCode = geodesy.getElement("Destination").getAttributeInt("crs");
                    }
                    catch { _crsDstEpsgCode = -1; }

                    // Source and destination must carry the same EPSG code; otherwise the
                    // constructor throws, since no transformation is done.
                    if (_crsSrcEpsgCode != -1 && _crsDstEpsgCode != -1 && _crsSrcEpsgCode == _crsDstEpsgCode)
                    {
                        // For example, crs="25832" on both elements gives a SimpleGeodesy built
                        // from that one reference system.
                        AlvetroReferenceSystem projectedSrc = AlvetroReferenceSystem.FromEPSG(_crsSrcEpsgCode);
                        _geodesy = new Alvetro.MGeodesy.SimpleGeodesy(projectedSrc);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid geodesy specification for Source and Destination. Please specify identical crs attribute values (EPSG number) on the Source and Destination elements (Transformation is currently not supported), e.g. <Source crs=\"32631\"/> and <Destination crs=\"32631\"/>");
                    }
                }
            }
            private bool ValidateXml(string xmlFile)
            {
                return true;
            }

            private string _dbfile;
            public string DbFile
            {
                get { return _dbfile; }
            }

            private bool _overwrite;
            public bool Overwrite
            {
                get { return _overwrite; }
            }

            private bool _gapfilling;
            public bool GabFilling
            {
                get { return _gapfilling; }
            }

            private bool _tiled;
            public bool Tiled
            {
                get { return _tiled; }
            }

            private string _tiffile = string.Empty;
            public string TifFile
            {
                get { return _tiffile; }
            }

            private string _format = "float32";
            public string RasterFormat
            {
                get { return _format; }
            }

            /// <summary>
            /// Lower-case "none" differs from the "None" that the XML fallback assigns.
            /// </summary>
            private string _compression = "none";
            public string Compression
            {
                get { return _compression; }
            }

            private double _nodatavalue = -9999;
            public double NoDataValue
            {
                get { return _nodatavalue; }
            }

            private bool _exportInDecibel;
            public bool ExportInDecibel
            {
                get { return _exportInDecibel; }
            }

            private double _dbRefValue = (double)10e3;
            public double DecibelReferenceValue
            {
                get { return _dbRefValue; }
            }

            private double _surfaceScaleFactor = 1.0;
            private string _surfaceName = "depth.map";
            /// <summary>
            /// The programmatic constructor never sets this, so its instances always use the
            /// database resolution.
            /// </summary>
            private double _cellSize = -1;
            public double CellSize_m => _cellSize;
            public string SurfaceMapName
            {
                get { return _surfaceName; }
            }

            public double SurfaceScaleFactor
            {
                get { return _surfaceScaleFactor; }
            }

            private int _crsSrcEpsgCode = -1;
            private int _crsDstEpsgCode = -1;
            private Alvetro.MGeodesy.SimpleGeodesy _geodesy;

            public int CrsSrcEpsg
            {
                get { return _crsSrcEpsgCode; }
            }

            public int CrsDstEpsg
            {
                get { return _crsDstEpsgCode; }
            }

            public Alvetro.MGeodesy.SimpleGeodesy Geodesy
            {
                get
                {
                    return _geodesy;
                }
            }

            public DBSurveyExportRasterSettings ToRasterSettings()
            {
                // Each call gets its own DBSurvey from InitExisting, so calling ToRasterSettings
                // twice initialises the database twice.
                var survey = DBSurvey.InitExisting(_dbfile);
                // Here the surface name and its scale factor go where the intensity job passes a
                // channel name and a factor of 1.
                DBSurveyExportRasterSettings settings = new DBSurveyExportRasterSettings(
                    new List<DBSurvey>() { survey },
                    _geodesy,
                    _gapfilling,
                    _nodatavalue, _format, _compression, _tiled,
                    _surfaceName, _surfaceScaleFactor, _tiffile);

                // Always applied before the optional decibel and cell size settings.
                settings.IgnorePositiveUpDownScaling();

                // This two-argument overload takes no channel or head selection, only the flag and
                // the reference value.
                if (_exportInDecibel)
                    settings.ExportRasterInDecibel(_exportInDecibel, _dbRefValue);

                // Only a positive cell size is applied; -1 leaves the resolution to the database.
                if (_cellSize > 0)
                {
                    settings.ExportRasterUsingCellSize(_cellSize);
                }

                return settings;
            }


            /// <summary>
            /// Fails only when no destination CRS is set, which is possible only for the
            /// programmatic constructor.
            /// </summary>
            public bool IsValid(out string errMsg)
            {
                // On success the message stays empty, not null.
                errMsg = string.Empty;
                // Only the destination code is checked; the source code plays no part here.
                if (CrsDstEpsg == -1)
                {
                    errMsg = "Destination CRS not specified on the geodesy destination xml element: <Destination crs=\"3042\"/>";
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Per-instance trim set; carriage returns and other whitespace are kept, so a Windows
            /// line ending can leave a trailing carriage return in a path.
            /// </summary>
            private readonly char[] charsToTrim = { '\n', '\t', ' ' };
        }
    }
}
