/*
 * Runs a raster export of survey surfaces in stages that the base exporter calls in turn.
 * OnInitialize builds one value provider per selected surface and a typed writer over them. The
 * later stages use that writer: OnExecute generates the raster, OnPostExecute optionally fills
 * gaps, and OnSave writes the file. Each stage calls StartOnProgress with a rising value (0.05,
 * 0.8, 0.9, 0.98). On completion the callback receives the export file name.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.DTM.Exporters
{
	/// <summary>Exports survey surfaces to a raster file with the raster settings (plain or NaviEdit).</summary>
	public class DBSurveyExportRaster : AbstractDBSurveyExporter
	{
		private List<IValueProvider> _valueProviderList;
		private IDBSurveyExportWriter _rasterWriterExport;

		public DBSurveyExportRaster(IDbSurveyExporterSettings settings) : this(settings, (Action<string, Exception>)null)
		{
		}

		public DBSurveyExportRaster(IDbSurveyExporterSettings settings, Action<string, Exception> onDoneExport) : base(settings, onDoneExport)
		{
		}

		/// <summary>
		/// The `as` cast yields null for settings of another type, and every stage uses the result
		/// without a check, so the exporter expects DBSurveyExportRasterSettings.
		/// </summary>
		private DBSurveyExportRasterSettings GetRasterSettings()
		{ return _settings as DBSurveyExportRasterSettings; }

		protected override void OnInitialize(IDbSurveyExporterProgress progress)
		{
			progress.StartOnProgress(0.05, "Initializing");
			progress.OnProgress(0, "Creating providers");
			_valueProviderList = GetRasterSettings().CreateValueProviderList();
			progress.OnProgress(0.5, "Creating export writer");
			_rasterWriterExport = GetRasterSettings().CreateExportWriter(_valueProviderList, null);
			progress.OnProgress(1, "Initialize complete");
		}

		protected override void OnExecute(IDbSurveyExporterProgress progress)
		{
			progress.StartOnProgress(0.8, "Executing raster export");
			_rasterWriterExport.GenerateExport(progress);
		}

		protected override void OnPostExecute(IDbSurveyExporterProgress progress)
		{
			// Gap filling runs only when the settings ask for it; otherwise this stage reports no
			// progress.
			if (!GetRasterSettings().ApplyGapFilling)
				return;
			progress.StartOnProgress(0.9, "Gap filling");
			_rasterWriterExport.ApplyGapFilling(progress);
		}

		protected override void OnSave(IDbSurveyExporterProgress progress)
		{
			progress.StartOnProgress(0.98, "Saving raster file");
			// Any failure while saving is rethrown as DBSurveyExportRasterException, with the
			// message appended and the original kept as inner exception.
			try
			{
				_rasterWriterExport.SaveExport(progress);
			}
			catch (Exception e)
			{ throw new DBSurveyExportRasterException("Raster export error " + e.Message, e); }
		}

		protected override void OnExecuteComplete(Action<string, Exception> onDoneExport, IDbSurveyExporterProgress progress)
		{
			// The callback goes through GlobalSingleton.MF_Invoke with the file name and a null
			// exception, and it is skipped when no callback was given.
			GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
			{
				onDoneExport?.Invoke(GetRasterSettings().ExporterFileName, null);
			}));
		}

		protected override string OnGetName()
		{
			return ExporterName;
		}

		protected static string ExporterName = "Export raster";
	}
}
