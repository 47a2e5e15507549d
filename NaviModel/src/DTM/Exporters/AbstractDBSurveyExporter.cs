/*
 * Base class for survey exporters. The constructor rejects invalid settings, and Execute runs the
 * subclass steps in a fixed order: OnInitialize, OnExecute, OnPostExecute, OnSave, then
 * OnExecuteComplete. Any exception from those steps is rethrown as a DBSurveyExportRasterException
 * that wraps the original.
 */
using System;

namespace NaviModel.DTM.Exporters
{
    public abstract class AbstractDBSurveyExporter : IDbSurveyExporter
    {
        protected IDbSurveyExporterSettings _settings;
        protected Action<string, Exception> _onDoneExport;

        public AbstractDBSurveyExporter(IDbSurveyExporterSettings settings) : this(settings, onDoneExport: null)
        {
        }

        /// <summary>
        /// IsValid supplies a reason, which is added to the exception message; no exporter is built
        /// from invalid settings.
        /// </summary>
        public AbstractDBSurveyExporter(IDbSurveyExporterSettings settings, Action<string, Exception> onDoneExport)
        {
            if (!settings.IsValid(out var error))
            {
                throw new DBSurveyExporterException("Error initializing Exporter. Invalid settings specified " + error);
            }
            this._settings = settings;
            _onDoneExport = onDoneExport;
        }

        public string GetName()
        {
            return OnGetName();
        }

        /// <summary>
        /// The callback passed here is the one given to OnExecuteComplete; the _onDoneExport stored
        /// by the constructor is a separate field.
        /// </summary>
        public void Execute(IDbSurveyExporterProgress progress, Action<string, Exception> onDoneExport)
        {
            try
            {
                OnInitialize(progress);
                OnExecute(progress);
                OnPostExecute(progress);
                OnSave(progress);
                OnExecuteComplete(onDoneExport, progress);
            }
            catch (ApplicationException e)
            {
                // ApplicationException must be caught before the general Exception clause, because
                // C# does not allow a more general catch to come first; it gets an extra hint
                // about raster size in its message.
                throw new DBSurveyExportRasterException("Raster export error - Raster size probably to too big. " + e.Message, e);
            }
            catch (Exception e)
            {
                // Every other exception is wrapped here too, including one the steps themselves
                // may have thrown as a DBSurveyExportRasterException.
                throw new DBSurveyExportRasterException("Raster export error - " + e.Message, e);
            }
        }

        protected abstract void OnInitialize(IDbSurveyExporterProgress progress);
        protected abstract void OnExecute(IDbSurveyExporterProgress progress);
        protected abstract void OnPostExecute(IDbSurveyExporterProgress progress);
        protected abstract void OnSave(IDbSurveyExporterProgress progress);
        protected abstract void OnExecuteComplete(Action<string, Exception> onDoneExport, IDbSurveyExporterProgress progress);
        protected abstract string OnGetName();
    }
}
