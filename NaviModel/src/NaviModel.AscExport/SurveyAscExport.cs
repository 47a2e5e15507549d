/*
 * Exports DTM or TIN surveys as ESRI ASCII grids, one .asc file per survey. Each of the two entry
 * points gathers a cell size and shows an AutoForm with that size, the asc options and the
 * file-name settings. DTM models can each get their own size through DtmCellSizeProperty; TIN
 * models share one size. Both then build one Job per survey, holding its bounding box and its cell
 * size in centimetres. export runs the jobs under a blocking progress form and converts the box
 * and cell size to metres for EsriGridExporter. Heights come through SurveyZ, which hands the
 * survey centimetre positions and converts the heights it returns back to metres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.AscExport
{
    /// <summary>
    /// "Export ESRI grid(s)" of DTM surveys (context menus of the surveys and their manager): the
    /// cell size per model or one for all (DtmCellSizeProperty), the ascthings options and the file
    /// name pattern, then one .asc per model over its bounding box, as SaveGeoreferencedImages does
    /// for images.
    /// </summary>
    public static class DbAscExport
    {
        public static void onExportAsc(List<DBSurvey> surveys)
        {
            // With nothing to export, an error is shown and no dialog opens.
            if (surveys == null || surveys.Count == 0)
            {
                EMessageBox.ShowError("No DTM models", SurveyAscExport.title);
                return;
            }
            // The order of dtms fixes the index that getcellsize_cm(i) uses below.
            List<DtmInfo> dtms = DtmInfo.List(surveys);
            var ps = new DtmCellSizeProperty(dtms);
            // Options receives the per-model cell-size GUI, so those controls appear first in the
            // form, before the asc and file options.
            var settings = new SurveyAscExport.Options(ps.ExposeGui);
            // Cancelling the form writes nothing.
            if (!new AutoForm(settings, "ESRI Grid(s)", 300, true, null, null, 600).ShowDialog(GlobalSingleton.MF))
                return;
            // The Select index i is the position in dtms, so each model gets the cell size entered
            // for it.
            SurveyAscExport.export(dtms.Select((d, i) => new SurveyAscExport.Job(d.sur, d.bb, ps.getcellsize_cm(i))).ToList(), settings);
        }
    }

    /// <summary>"Export ESRI grid(s)" of TIN surveys: one cell size for all, otherwise as DbAscExport.</summary>
    public static class TinAscExport
    {
        public static void onExportAsc(List<TinSurvey> surveys)
        {
            if (surveys == null || surveys.Count == 0)
            {
                EMessageBox.ShowError("No TIN models", SurveyAscExport.title);
                return;
            }
            // The shared cell size starts at 1 m and is edited in the form.
            double cellsize_m = 1;
            var settings = new SurveyAscExport.Options(v => v.DoubleWithXYUnit("Cell size", ref cellsize_m));
            if (!new AutoForm(settings, "ESRI Grid(s)", 300, true, null, null, 600).ShowDialog(GlobalSingleton.MF))
                return;
            // The cell size is held as whole centimetres, so 0.257 m becomes 26 cm and 0.004 m
            // becomes 0.
            int cellsize_cm = (int)Math.Round(cellsize_m * 100);
            SurveyAscExport.export(surveys.Select(t => new SurveyAscExport.Job(t, t.GetBoundingBox(), cellsize_cm)).ToList(), settings);
        }
    }

    static class SurveyAscExport
    {
        /// <summary>
        /// Used as the caption of the error box, the progress form and the final message.
        /// </summary>
        internal const string title = "Export ESRI grid(s)";

        internal class Options : AutoForm.Host
        {
            /// <summary>
            /// Called first in ExposeGui, so each entry point can supply its own cell-size
            /// controls.
            /// </summary>
            private readonly Action<AutoControl.Handler> cellSizeGui;
            public ascthings asc = new ascthings();
            public ExportFileName file = new ExportFileName();

            public Options(Action<AutoControl.Handler> cellSizeGui)
            {
                this.cellSizeGui = cellSizeGui;
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                cellSizeGui(v);
                asc.ExposeGui(v);
                file.ExposeGui(v);
            }
        }

        /// <summary>
        /// One survey to export. Its box and cell size are in centimetres, and export converts them
        /// to metres.
        /// </summary>
        internal class Job
        {
            public readonly BaseSurvey sur;
            public readonly EBoundingBox bb_cm;
            public readonly int cellsize_cm;

            public Job(BaseSurvey sur, EBoundingBox bb_cm, int cellsize_cm)
            {
                this.sur = sur;
                this.bb_cm = bb_cm;
                this.cellsize_cm = cellsize_cm;
            }
        }

        /// <summary>The survey's heights for nodes in metres, taken from its current surface at the export cell size.</summary>
        private class SurveyZ : EsriGridExporter.zhost
        {
            private readonly Job job;

            public SurveyZ(Job job)
            {
                this.job = job;
            }

            /// <summary>
            /// Grid positions arrive in metres and each is scaled by 100 before the survey samples
            /// them. Only z is scaled back afterwards, so a height of 1234 becomes 12.34 m.
            /// int.MinValue marks a node with no height and is left unscaled.
            /// </summary>
            public void GetDTMZ(List<EVector3D> pixelGridPositions)
            {
                foreach (var p in pixelGridPositions)
                    p.Scale(100);
                // The export cell size is passed so the survey samples its current surface at the
                // grid's resolution.
                job.sur.GetDTMZ(pixelGridPositions, job.cellsize_cm, null, job.sur.GetSurface());
                foreach (var p in pixelGridPositions)
                    if (p.z != int.MinValue)
                        p.z *= 0.01;
            }
        }

        /// <summary>Writes one grid per job; a failing model is logged and counted, and the others still go.</summary>
        internal static void export(List<Job> jobs, Options o)
        {
            // With no jobs, neither the progress form nor a final message appears.
            if (jobs.Count == 0)
                return;
            int numfailed = 0;
            // The geodesy is fetched once and passed to every grid.
            var geo = GlobalSingleton.DataModel.GetGeodesy();
            // Holds the last file saved without an exception. The final message uses it.
            string lastFn = null;
            ProgressForm.StartBlocking(title, "Saving grid(s) to " + o.file.getFolder(), (Action<ProgressForm.ThreadInfo>)(ti =>
            {
                // Each job gets an equal share of the progress bar. With 4 jobs, job i=2 at half
                // done reports 2*0.25 + 0.25*0.5 = 0.625.
                double w = 1.0 / jobs.Count;
                for (int i = 0; i < jobs.Count; i++)
                {
                    var job = jobs[i];
                    // The file name comes from the chosen pattern and the survey, so two surveys
                    // that give the same name would write to the same file.
                    string fn = o.file.getFn(job.sur, ".asc");
                    double cellsize_m = job.cellsize_cm * 0.01;
                    try
                    {
                        // The box is converted from centimetres to metres; for example, xmin
                        // 123456 cm becomes 1234.56 m. The no-data value is formatted with
                        // invariant culture, so its decimal separator does not depend on the
                        // locale.
                        EsriGridExporter.saveGrid(new EsriGridExporter.Settings
                        {
                            fn = fn,
                            nodatavalue = o.asc.nodatavalue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            alignment = o.asc.alignment,
                            cellSize = cellsize_m,
                            box = new EBoundingBox { xmin = job.bb_cm.xmin * 0.01, xmax = job.bb_cm.xmax * 0.01, ymin = job.bb_cm.ymin * 0.01, ymax = job.bb_cm.ymax * 0.01 },
                            sur = new SurveyZ(job),
                            geo = geo,
                        }, (frac, s) => ti.onProgress(i * w + w * frac, Path.GetFileName(fn) + " " + s));
                        lastFn = fn;
                    }
                    catch (Exception e)
                    {
                        // A failed grid is logged and counted, and the loop goes on to the next
                        // job.
                        GlobalSingleton.LogError("Couldn't save ESRI grid " + fn + ". " + e.Message);
                        numfailed++;
                    }
                }
            }), true, (Action)null, (System.Windows.Forms.Form)null);

            // The success message appears only when every job saved. Button index 1 is "Open
            // containing folder", which opens the folder of the last file.
            if (numfailed == 0 && lastFn != null)
            {
                if (EMessageBox.Show(lastFn, title, "OK|Open containing folder{folder}", MessageIcon.Information, null) == 1)
                    EUtil.OpenFolder(lastFn);
            }
            else
            {
                // If any grid failed, the message points to the log and still offers to open the
                // output folder.
                EMessageBox.Show("Problems encountered. Log window for more information\n\n" + o.file.getFolder(), title, "OK|Open containing folder{folder}");
            }
        }
    }
}
