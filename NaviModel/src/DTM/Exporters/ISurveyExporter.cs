/*
 * Contracts for exporting a survey. Settings validate themselves, supply value providers and build
 * a writer for a clip geometry. The writer generates, gap-fills and saves the export while
 * reporting progress. An exporter runs the export and reports back through a completion callback.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;
using Alvetro.GDAL.Raster;

using static NaviModel.DTM.Exporters.DBSurveExporterFactory;
namespace NaviModel.DTM.Exporters
{
    public interface IDBSurveyExportWriter
    {
        void GenerateExport(IDbSurveyExporterProgress progress);
 
        void SaveExport(IDbSurveyExporterProgress progress);

        void ApplyGapFilling(IDbSurveyExporterProgress progress);
    }

    public interface IDbSurveyExporter
    {
        string GetName();

        /// <summary>
        /// onDoneExport receives a string and an Exception when the export finishes.
        /// </summary>
        void Execute(IDbSurveyExporterProgress progress, Action<string, Exception> onDoneExport); 
    }
    
    public interface IDbSurveyExporterProgress
    {
        void OnProgress(double progressFraction, string progressMessage);

        /// <summary>
        /// progressWhenFinished is the overall fraction to reach once the named stage ends.
        /// </summary>
        void StartOnProgress(double progressWhenFinished, string progressName);
    }

    public interface IDbSurveyExporterSettings
    {
        ExporterTypes GetExporterType();

        string ExporterFileName { get; }

        /// <summary>
        /// The out parameter carries the reason when the settings are judged invalid.
        /// </summary>
        bool IsValid(out string errorMessage);

        bool HasAutoformUI();
        Host GetAutoFormUI();

        List<IValueProvider> CreateValueProviderList();

        /// <summary>
        /// Takes value providers, such as those from CreateValueProviderList, and the raster
        /// geometry the export is clipped to.
        /// </summary>
        IDBSurveyExportWriter CreateExportWriter(List<IValueProvider>  providerList, IExportRasterGeometry clipGeometry);

        void PersistExportSettings();
    }
}
