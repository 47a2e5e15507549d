/*
 * Settings for exporting survey surfaces to LAS or LAZ, shown through the AutoForm UI. ExposeGui
 * edits the format, cell size and intensity flag on top of the base settings. IsValid accepts the
 * settings only if the file name, cell size and depth surface check out. CreateValueProviderList
 * then makes block providers only for depth.map and, if wanted, intensity.map, and LasWriter takes
 * those providers with these settings.
 */
namespace NaviModel.DTM.Exporters
{
    using Alvetro.GDAL.Raster;
    using Alvetro.MGeodesy;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using static SelroNor.AutoControl;
    using static SelroNor.AutoForm;

    /// <summary>
    /// Settings of a LAS/LAZ export of survey surfaces: one point per cell of the depth surface
    /// (depth.map), with the intensity (intensity.map) where the survey has one, at the cell size given.
    /// </summary>
    public class DBSurveyExportLASSettings : DBSurveyExporterSettingsAbstractBase
    {
        public enum LasFormats { LAS, LAZ }

        private LasFormats _format = LasFormats.LAS;
        private double _cellSize = 1.0;
        private bool _includeIntensity = true;

        /// <summary>
        /// The surveys' cell sizes are in centimetres, so the finest of 50 and 100 cm gives 0.5.
        /// </summary>
        public DBSurveyExportLASSettings(List<DBSurvey> surveyList, SimpleGeodesy geodesy) : base(surveyList, geodesy)
        {
            // The finest cell size of the surveys (cm) is the default.
            _cellSize = _dtmInfoList.Min(d => d.cellsize_cm) / 100.0;
        }

        public bool ExportFormatIsLaz => _format == LasFormats.LAZ;

        public double CellSize => _cellSize;

        public override DBSurveExporterFactory.ExporterTypes GetExporterType() => DBSurveExporterFactory.ExporterTypes.Las;

        private string Extension => ExportFormatIsLaz ? ".laz" : ".las";

        /// <summary>
        /// ChangeExtension forces the extension to match the current format, whatever extension
        /// getFn gives back.
        /// </summary>
        public override string ExporterFileName => Path.ChangeExtension(_exportFileName.getFn("points", Extension, false), Extension);

        /// <summary>
        /// Surface names without duplicates, compared without regard to case.
        /// </summary>
        private List<string> Surfaces() => InitializeMapSurfaceDictionary(false, out _).Values.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();

        /// <summary>
        /// The checks run in order and the first to fail sets the message.
        /// </summary>
        public override bool IsValid(out string errorMessage)
        {
            errorMessage = _exportFileName.getError();
            if (errorMessage != null)
                return false;
            if (_cellSize <= 0)
            {
                errorMessage = "The cell size must be positive.";
                return false;
            }
            if (!Surfaces().Any(s => s.Equals("depth.map", StringComparison.InvariantCultureIgnoreCase)))
            {
                errorMessage = "The survey has no depth surface.";
                return false;
            }
            // On success the message is empty, not null.
            errorMessage = string.Empty;
            return true;
        }

        public override bool HasAutoformUI() => true;

        public override Host GetAutoFormUI() => this;

        public override void ExposeGui(Handler v)
        {
            BaseExposeGui(v);
            v.Combo("Format", ref _format);
            // A non-positive entry is undone, so _cellSize stays positive after editing.
            double originalCellSize = _cellSize;
            v.DoubleWithXYUnit("Cell Size", ref _cellSize, 1, null, enabled: true);
            if (_cellSize <= 0)
                _cellSize = originalCellSize;
            v.Check("Include intensity", ref _includeIntensity);
        }

        public override List<IValueProvider> CreateValueProviderList()
        {
            var providers = new List<IValueProvider>();
            // Any surface other than depth, and intensity when it is off, gets no provider.
            foreach (string surface in Surfaces())
                if (surface.Equals("depth.map", StringComparison.InvariantCultureIgnoreCase) || (_includeIntensity && surface.Equals("intensity.map", StringComparison.InvariantCultureIgnoreCase)))
                    providers.Add(new DBSurveyBlockProvider<int>(_dtmInfoList, surface, new BlockMergerMeanValue<int>(int.MinValue), new List<IBlockConverter<int>>()));
            return providers;
        }

        public override IDBSurveyExportWriter CreateExportWriter(List<IValueProvider> valueProviderList, IExportRasterGeometry clipGeometry)
        {
            return new LasWriter(this, valueProviderList);
        }
    }
}
