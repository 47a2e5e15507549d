/*
 * Thin wrapper that runs an exporter with progress supplied by the caller and the done callback
 * stored at construction; a null exporter does nothing, and exceptions are not caught.
 */
using System;

namespace NaviModel.DTM.Exporters
{
    public class DBSurveyExporterWfm
    {
        protected IDbSurveyExporter _exporter;
        protected Action<string, Exception> onDoneExport;

        public DBSurveyExporterWfm(IDbSurveyExporter exporter, Action<string, Exception> onDoneExport)
        {
            _exporter = exporter;
            this.onDoneExport = onDoneExport;
        }

        public void Execute(IDbSurveyExporterProgress progress)
        {
            _exporter?.Execute(progress, onDoneExport);
        }
    }
}
