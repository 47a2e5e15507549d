/*
 * Starts point-editor cleaning over an area for every selectable survey and feeds the results back
 * into the project. open wraps each survey in a SurveyEntry and queues a command on the command
 * manager. When it runs, PointEditorCleaning processes the area and the entries. A cleaning error
 * is shown through a call marshalled back with MF_BeginInvoke, while each entry's done callback
 * logs counts, adds the cleaned region and resets the survey tree.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;

namespace NaviModel
{
    public class PointEdit
    {
        public static void open(List<EVector3D> area_cm)
        {
            // A null area returns before anything is queued.
            if (area_cm == null)
                return;

            // The temp folder is read now, on the calling thread, and passed to the command.
            var temp_dir = DataModel.getTempFolder();

            // List of all Surveys
            var lstSelected = new List<PointEditorCleaning.DtmEntry>();
            // Collects all selectable surveys with the flag set to true; each one becomes an
            // entry, so cleaning covers every survey together.
            var collList = GlobalSingleton.DataModel.getSelectables<DBSurvey>(true);
            foreach (var surveyDB in collList)
            {
                SurveyEntry entry = new SurveyEntry(surveyDB);
                lstSelected.Add(entry);
            }

            // add new Command to CMDManagers
            GlobalSingleton.CmdManager.Add("PointEdit",
                new simpleCommand((o, cb) => doPointEdit(area_cm, lstSelected, temp_dir, cb)));
        }

        private static void doPointEdit(List<EVector3D> area_cm, List<PointEditorCleaning.DtmEntry> dtms, string temp_dir, progressCallback cb)
        {
            // Runs in the command, with its progress callback; null is passed for the last
            // argument.
            var r2 = PointEditorCleaning.run(area_cm, dtms, temp_dir, cb, null);

            // The result is handed back through MF_BeginInvoke, so error handling does not run on
            // the command's thread.
            GlobalSingleton.MF_BeginInvoke(() => onFinishedPointEdit(r2));
        }

        private static void onFinishedPointEdit(PointEditorCleaning.Result r2)
        {
            // Only errors are handled here; successful results reach the project through each
            // entry's done callback.
            if (r2.error != null)
            {
                EMessageBox.ShowError(r2.error, "PointEditor Error");
                return;
            }
        }

        /// <summary>
        /// Ties one survey to the cleaning run, which receives the survey tree's database through
        /// the base constructor.
        /// </summary>
        private class SurveyEntry : PointEditorCleaning.DtmEntry
        {
            private readonly DBSurvey sur;

            public SurveyEntry(DBSurvey sur) : base(sur.tree.db)
            {
                this.sur = sur;
            }

            public override void done(PointEditorCleaning.CleanResult cr)
            {
                // A null result ends here, with no logging and no tree reset.
                if (cr == null)
                    return;

                GlobalSingleton.LogMessage(
                    "PointEditCleaning: Accepted=" + cr.result.numgood +
                    ", Rejected=" + cr.result.numbad);

                // The cleaned line is passed through GlobalSingleton.invoke, and
                // onPointEditSuccess casts it back to DataPolyline.
                GlobalSingleton.invoke(onPointEditSuccess, cr.line);
                // The tree is reset after the region is queued, and skipped when the survey has no
                // tree.
                sur.tree?.Reset(GlobalSingleton.glp, true);
            }

            void onPointEditSuccess(object args)
            {
                DataPolyline line = (DataPolyline)args;

                sur.addCleanedRegionToProjectTree(line);
            }
        }
    }
}
