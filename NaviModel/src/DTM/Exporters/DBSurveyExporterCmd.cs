/*
 * Runs an exporter as a Command named after the exporter's GetName. Progress is reported through a
 * split progress object that calls the command's OnProgressChanged. Only
 * DBSurveyExportRasterException is caught: it is logged and passed to the done callback through
 * GlobalSingleton.MF_Invoke.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;

namespace NaviModel.DTM.Exporters
{
    public class DBSurveyExporterCmd : Command
    {
        protected IDbSurveyExporter _exporter;
        protected Action<string, Exception> onDoneExport;

        public DBSurveyExporterCmd(IDbSurveyExporter exporter, Action<string, Exception> onDoneExport)
            : base(exporter.GetName())
        {
            _exporter = exporter;
            this.onDoneExport = onDoneExport;
        }

        public override void Execute()
        {
            try
            {
                var progress = new DbSurveyExporterSplitProgress("Exporting", OnProgressChanged);
                _exporter?.Execute(progress, onDoneExport);
            }
            catch (DBSurveyExportRasterException e)
            {
                // Any other exception type is not caught here and propagates out of Execute.
                GlobalSingleton.LogError($"E7793 {e.Message}");
                GlobalSingleton.MF_Invoke((() =>
                {
                    onDoneExport?.Invoke("Export error", e);
                }));
            }
        }
    }
}
