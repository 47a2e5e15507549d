/*
 * Exports survey data to a LAS/LAZ file by filling the base exporter's lifecycle hooks.
 * Initialization asks the LAS settings for value providers and an export writer and stores both.
 * Execution and saving both go through that stored writer, so initialization has to run before
 * either. Completion reports the settings' output file name through the supplied callback.
 * Progress is reported per stage: StartOnProgress gives the overall fraction reached when the
 * stage ends, and OnProgress gives the fraction within the stage.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.DTM.Exporters
{
	public class DBSurveyExportLAS : AbstractDBSurveyExporter
	{
		private string _lasFileName;
		private List<IValueProvider> _valueProviderList;
		private IDBSurveyExportWriter _lasWriterExport;

		public DBSurveyExportLAS(IDbSurveyExporterSettings settings) : this(settings, (Action<string, Exception>)null)
		{
		}

		public DBSurveyExportLAS(IDbSurveyExporterSettings settings, string lasExportFileName, Action<string, Exception> onDoneExport) : this(settings, onDoneExport)
		{
			_lasFileName = lasExportFileName;
		}

		public DBSurveyExportLAS(IDbSurveyExporterSettings settings, Action<string, Exception> onDoneExport) : base(settings, onDoneExport)
		{
		}

		/// <summary>
		/// Uses a soft cast, so any settings object of another type yields null here.
		/// </summary>
		private DBSurveyExportLASSettings GetLASSettings()
		{ return _settings as DBSurveyExportLASSettings; }

		protected override void OnInitialize(IDbSurveyExporterProgress progress)
		{
			progress.StartOnProgress(0.05, "Initializing");
			progress.OnProgress(0, "Creating providers");
			
			_valueProviderList = GetLASSettings().CreateValueProviderList();
			progress.OnProgress(0.5, "Creating export writer");
			// No clip geometry is passed to the writer.
			_lasWriterExport = GetLASSettings().CreateExportWriter(_valueProviderList, null);
			
			progress.OnProgress(1, "Initialize complete");
		}

		protected override void OnExecute(IDbSurveyExporterProgress progress)
		{
			progress.StartOnProgress(0.8, "Executing LAS export");
			_lasWriterExport.GenerateExport(progress);
		}

		protected override void OnPostExecute(IDbSurveyExporterProgress progress)
		{
		}

		protected override void OnSave(IDbSurveyExporterProgress progress)
		{
			progress.StartOnProgress(0.98, "Saving LAS/Z file");
			try
			{
				progress.OnProgress(0.5, "Saving LAS/Z file");
				_lasWriterExport.SaveExport(progress);
				progress.OnProgress(1, "Saving LAS/Z file completed");
			}
			catch (Exception e)
			{ throw new DBSurveyExportLasException("Las export error " + e.Message, e); }
		}

		protected override void OnExecuteComplete(Action<string, Exception> onDoneExport, IDbSurveyExporterProgress progress)
		{
			// The callback gets the settings' file name and a null exception, and is wrapped in a
			// GlobalSingleton.MF_Invoke delegate.
			GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
			{
				onDoneExport?.Invoke(GetLASSettings().ExporterFileName, null);
			}));
		}

		protected override string OnGetName()
		{
			return ExporterName;
		}

		protected static string ExporterName = "Export LAS/LAZ";
	}
}
