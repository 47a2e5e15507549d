/*
 * Command-line export of a survey database's side-scan intensity to a raster file, configured by
 * XML. execute parses the XML into a private parameter object, checks it, logs it and prepares the
 * output path. It then builds raster export settings and runs a raster exporter created by the
 * factory, forwarding progress to the console. The parameter class sets defaults in its
 * parameterless constructor, and the XML constructor overwrites them, falling back to those
 * defaults when an optional attribute fails to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using NaviModel.DTM.Exporters;

using System.IO;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using System.Globalization;

namespace NaviModel.nmcli
{
    public class command_dtmintensity2raster
    {
        public static void execute(string xml_file)
        {           
            var progress = new ConsoleProgress();

            dtmintensity2raster_parameters cfgParams = new dtmintensity2raster_parameters(xml_file);

            string errMsg;
            // Any configuration problem aborts the command with a plain Exception that carries the
            // message from IsValid.
            if (!cfgParams.IsValid(out errMsg))
                throw new Exception(errMsg);

            CommandUtil.LogParameters(cfgParams);

            // The Overwrite flag is passed here, before ToRasterSettings loads the survey
            // database, so path problems stop the command before any export work.
            CommandUtil.ensurePathReady(cfgParams.TifFile, cfgParams.Overwrite);

            var exportSettings = cfgParams.ToRasterSettings();

            var sfac = new DBSurveExporterFactory();
            var exporter = sfac.CreateDbExporter(DBSurveExporterFactory.ExporterTypes.RasterNaviEdit, exportSettings);

            IDbSurveyExporterProgress prgs = new DbSurveyExporterProgress(progress.onProgress);

            // The final progress message is reported only when the returned string is null or
            // empty; the exception argument is not inspected.
            exporter.Execute(prgs, (s, exception) => { if (string.IsNullOrEmpty(s)) prgs.OnProgress(1, "Export Complete for " + cfgParams.TifFile); });
        }

        private class dtmintensity2raster_parameters
        {
            public dtmintensity2raster_parameters()
            {
                _dbfile = string.Empty;
                _tiffile = string.Empty;
                _overwrite = true;
                _gapfilling = true;
                _tiled = false;
                _format = "float32";
                _compression = "None";
                _nodatavalue = -9999;
                _crsSrcEpsgCode = -1;
                _crsDstEpsgCode = -1;
                _geodesy = null;

                // 10000 is the decibel reference used when decibel export is requested without a
                // decibelreference attribute.
                _dbRefValue = 10000;
                _exportInDecibel = false;
                _headSelection = -1;
                _cellSize = -1;  // default resolution from database
            }

            /// <summary>
            /// Reads the dbfile and tiffile elements, the tiffile attributes and the geodesy
            /// element. A missing file raises FileNotFoundException. The attributes overwrite,
            /// nodatavalue and format have no fallback, so a failure reading them leaves the
            /// constructor.
            /// </summary>
            public dtmintensity2raster_parameters(string xmlFile) : this()
            {
                if (!File.Exists(xmlFile))
                    throw new FileNotFoundException("XML configuration file not found", xmlFile);
                if (ValidateXml(xmlFile))
                {
                    var xs = XDocument.Load(xmlFile);
                    var dbfile = xs.Root.getElement("dbfile");
                    // Strips surrounding newlines, tabs and spaces, e.g. "\n  survey.db \n"
                    // becomes "survey.db".
                    _dbfile = dbfile.Value.TrimStart(charsToTrim).TrimEnd(charsToTrim);

                    var tifFile = xs.Root.getElement("tiffile");
                    _tiffile = tifFile.Value.TrimStart(charsToTrim).TrimEnd(charsToTrim);

                    _overwrite = tifFile.getAttributeBool("overwrite");
                    _nodatavalue = tifFile.getAttributeDouble("nodatavalue");
                    try
                    {
                        // If reading gapfilling throws, the attribute is read again under the name
                        // gabfilling, and that second read has no fallback of its own.
                        _gapfilling = tifFile.getAttributeBool("gapfilling");
                    }
                    catch { _gapfilling = tifFile.getAttributeBool("gabfilling"); }

                    try
                    {
                        _tiled = tifFile.getAttributeBool("tiled");
                    }
                    catch { _tiled = false; }                    
                    _format = tifFile.getAttributeString("format");
                    try
                    {
                       _compression = tifFile.getAttributeString("compression");
                    }
                    catch { _compression = "None"; }

                    try 
                    {
                        string headstr = tifFile.getAttributeString("heads");
                        // Invariant culture keeps parsing independent of the machine locale; a
                        // missing or non-numeric value leaves -1.
                        _headSelection = int.Parse(headstr, CultureInfo.InvariantCulture);
                    } 
                    catch { _headSelection = -1; }

                    try
                    {
                        _exportInDecibel = tifFile.getAttributeBool("exportdecibel");
                    }
                    catch { _exportInDecibel = false; }

                    try
                    {
                        _dbRefValue = tifFile.getAttributeDouble("decibelreference");
                    }
                    catch { _dbRefValue = 10000; }

                    try
                    {
                        _cellSize = tifFile.getAttributeDouble("cellsize");
                        // Zero or negative sizes become -1, e.g. cellsize="0" gives -1, and
                        // ToRasterSettings then skips the explicit cell size.
                        if (_cellSize <= 0) _cellSize = -1;
                    }
                    catch { _cellSize = -1; }

                    XElement geodesy;
                    try
                    {
                        // The capitalised element name is tried first, then lower case; if both
                        // reads throw, the exception leaves the constructor.
                        geodesy = xs.Root.getElement("Geodesy");
                    }
                    catch
                    {
                        geodesy = xs.Root.getElement("geodesy");
                    }

                    _geodesy = CommandUtil.readGeodesy(geodesy);

                    try
                    {
                        _crsSrcEpsgCode = geodesy.getElement("Source").getAttributeInt("crs");
                    }
                    catch { _crsSrcEpsgCode = -1; }

                    try
                    {
                        _crsDstEpsgCode = geodesy.getElement("Destination").getAttributeInt("crs");
                    }
                    catch { _crsDstEpsgCode = -1; }

                    // Only identical, explicitly given source and destination EPSG codes are
                    // accepted, and the geodesy read above is then replaced by a SimpleGeodesy
                    // built from that code. Any other combination throws, including a missing
                    // code, e.g. 32631 on both passes while 32631 and 25831 throws.
                    if (_crsSrcEpsgCode != -1 && _crsDstEpsgCode != -1 && _crsSrcEpsgCode == _crsDstEpsgCode)
                    {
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

            private string _tiffile;
            public string TifFile
            {
                get { return _tiffile; }
            }

            private string _format;
            public string RasterFormat
            {
                get { return _format; }
            }

            private string _compression;
            public string Compression
            {
                get { return _compression; }
            }

            private double _nodatavalue;
            public double NoDataValue
            {
                get { return _nodatavalue; }
            }

            public int Heads
            {
                get { return _headSelection; }
            }

            private bool _exportInDecibel;
            public bool ExportInDecibel
            {
                get { return _exportInDecibel; }
            }

            /// <summary>
            /// 10e3 equals the 10000 that the parameterless constructor assigns again.
            /// </summary>
            private double _dbRefValue = (double)10e3;
            public double DecibelReferenceValue
            {
                get { return _dbRefValue; }
            }

            /// <summary>
            /// -1 is kept when no usable heads attribute is read, and it is passed unchanged to the
            /// export settings.
            /// </summary>
            private int _headSelection = -1;

            private double _cellSize = -1;
            public double CellSize_m => _cellSize;

            private int _crsSrcEpsgCode;
            private int _crsDstEpsgCode;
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

            /// <summary>
            /// Only the destination EPSG code is checked; an unset code (-1) gives an error message
            /// showing the expected element form.
            /// </summary>
            public bool IsValid(out string errMsg)
            {
                errMsg = string.Empty;
                if (CrsDstEpsg == -1)
                {
                    errMsg = "Destination CRS not specified on the geodesy destination xml element: <Destination crs=\"3042\"/>";
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Loads the survey named by DbFile and builds NaviEdit raster settings for the
            /// "sidescanI" channel. Decibel export and an explicit cell size are applied afterwards
            /// only when enabled, so with the defaults neither extra call is made.
            /// </summary>
            public DBSurveyExportRasterSettings ToRasterSettings()
            {
                var survey = DBSurvey.InitExisting(_dbfile);
                string iChnName = "sidescanI";
                DBSurveyExportRasterNaviEditSettings settings = new DBSurveyExportRasterNaviEditSettings(
                    new List<DBSurvey>() { survey},
                    _geodesy,
					_gapfilling,
                    _nodatavalue, _format, _compression, _tiled,
                    iChnName, 1, _headSelection, _tiffile);

                if (_exportInDecibel)
                    settings.ExportRasterInDecibel(iChnName, _exportInDecibel, _dbRefValue, _headSelection);

                if (_cellSize > 0)
                {
                    settings.ExportRasterUsingCellSize(_cellSize);
                }

                return settings;
            }
            /// <summary>
            /// Used to trim the text of the dbfile and tiffile elements.
            /// </summary>
            private readonly char[] charsToTrim = { '\n', '\t', ' ' };
        }
    }
}
