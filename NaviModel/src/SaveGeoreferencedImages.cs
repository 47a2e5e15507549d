/*
 * Exports DTM surveys as georeferenced PNG or TIF images. The user picks surveys and then confirms
 * a settings dialog for cell size, format and output file naming. After confirmation, each survey
 * is written in turn under a blocking progress form. Per-survey information (survey, cell size,
 * bounding box) is gathered once in DtmInfo records. The dialog's choices are copied into a
 * GeoImageSettings object that the worker reads and whose failure counter decides the final
 * message. Failures are logged per survey and do not stop the remaining exports.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using NaviModel;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace NaviModel
{
    class SaveGeoreferencedImages
    {
        static public void onSaveGeoreferencesImages(List<DBSurvey> qqq)
        {
            string msgtitle = "Save georeferenced image(s)";
            if (qqq == null || qqq.Count==0)
            {
                EMessageBox.ShowError("No DTM models", msgtitle);
                return;
            }

            // Null means the dialog was cancelled, and nothing is saved.
            var settings = getSettingsFromUser(qqq);
            if (settings == null)
            {
                return;
            }
            // Blocks until saveallimages has processed every DTM; settings.numfailed is only read
            // after this returns.
            ProgressForm.StartBlocking(msgtitle, "Saving image(s) to "+settings.folder, (Action<ProgressForm.ThreadInfo>)((ProgressForm.ThreadInfo ti) => 
            {
                saveallimages(settings, ti.onProgress);
            }), true, (Action)null, (System.Windows.Forms.Form)null);

            if (settings.numfailed == 0)
            {
                // Rebuilds the last DTM's file name with useUniqueFileName false, so it is shown
                // as an example path in the result box.
                var exampleFile = settings.exportfn.getFn(settings.v.Last().sur, settings.extension, useUniqueFileName:false);
                // Button index 1 is the second choice, "Open containing folder".
                if (EMessageBox.Show(exampleFile, msgtitle, "OK|Open containing folder{folder}", MessageIcon.Information, null) == 1)
                    EUtil.OpenFolder(exampleFile);
            }
            else
            {
                EMessageBox.Show("Problems encountered. Log window for more information\n\n" + settings.folder, msgtitle,"OK|Open containing folder{folder}");
            }
        }

        /// <summary>
        /// Carries the dialog results to the worker; numfailed is incremented there, once per DTM
        /// whose export threw.
        /// </summary>
        class GeoImageSettings
        {
            public int numfailed = 0;
            public SimpleGeodesy geo;
            public UnitScheme us;
            public List<DtmInfo> v;
            public bool isGlobalcellsize;
            internal double globalcellsize_m;
            internal ExportFileName exportfn;
            internal string extension;

            public string folder { get { return exportfn.getFolder(); } }
        }

        static GeoImageSettings getSettingsFromUser(List<DBSurvey> v)
        {
            List<DtmInfo> rv = DtmInfo.List(v);
            var gset = new GSettings(rv);
            var f = new SelroNor.AutoForm(gset , "Georeferenced Image(s)", 300, true, null, null, 600);
            if (!f.ShowDialog(GlobalSingleton.MF))
            {
                return null;
            }

            // Unit scheme and geodesy are taken from the current global state at confirmation
            // time.
            GeoImageSettings td = new GeoImageSettings { us = Alvetro.Utils.GlobalUnitScheme.instance, geo = GlobalSingleton.DataModel.GetGeodesy() };
            td.v = rv;
            td.isGlobalcellsize = gset.ps.isGlobalcellsize;
            td.globalcellsize_m = gset.ps.globalcellsize_m;
            td.exportfn = gset.file;
            td.extension = gset.extension;
            return td;
        }

        /// <summary>
        /// Saves each DTM in list order and reports overall progress as a fraction from 0 to 1.
        /// </summary>
        static void saveallimages(GeoImageSettings td, progressCallback cb)
        {
            // Each DTM owns an equal share of the progress bar.
            double w = 1.0 / td.v.Count;
            for (int i=0;i<td.v.Count; i++)
            {
                var dtm = td.v[i];
                // A per-DTM cell size in whole centimetres becomes metres, e.g. 50 cm gives 0.5 m,
                // unless one global size was chosen.
                var cellsize_m = td.isGlobalcellsize ? td.globalcellsize_m : dtm.cellsize_cm * 0.01;

                var fn = td.exportfn.getFn(dtm.sur, td.extension);
                try
                {
                    // The survey's tree is initialised before it is passed to the image maker.
                    dtm.sur.initTreeForDataFetching();
                    GeoImageMaker.saveGeoImage_risky(dtm.sur.tree, dtm.bb, cellsize_m, fn, td.us, td.geo, (frac, s) =>
                    {
                        // Maps the image maker's own fraction into this DTM's share, e.g. with 4
                        // DTMs, item i=2 at frac 0.5 reports 0.5 + 0.125 = 0.625.
                        cb(i * w + w * frac, Path.GetFileName(fn) + " " + s);
                    });
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogError("E4351 Couldn't save geotiff. " + e.Message);
                    td.numfailed++;
                }
            }
        }

        class GSettings : SelroNor.AutoForm.Host
        {
            public DtmCellSizeProperty ps;
            List<string> formatchoices = new List<string> { "PNG", "TIF" };
            /// <summary>
            /// Index into formatchoices: 0 selects PNG, and any other value is treated as TIF by
            /// extension.
            /// </summary>
            public int iformat = 0;

            public string extension { get { return (iformat == 0) ? ".png" : ".tif"; } }

            public ExportFileName file = new ExportFileName();

            public GSettings(List<DtmInfo> dtms)
            {
                ps = new DtmCellSizeProperty(dtms);
            }

            /// <summary>
            /// Controls appear in this order: cell size, format radio, then file naming.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                ps.ExposeGui(v);
                v.Radio("Format       ", ref iformat, formatchoices);
                file.ExposeGui(v);
            }
        }
    }

    public class DtmInfo
    {
        public DBSurvey sur;
        public int cellsize_cm;
        public Alvetro.Common.MGeometry.EBoundingBox bb;

        /// <summary>
        /// Builds one record per non-null survey; a null list gives an empty result, and null
        /// entries are skipped.
        /// </summary>
        public static List<DtmInfo> List(List<DBSurvey> v)
        {
            List<DtmInfo> rv = new List<DtmInfo>();
            if (v == null)
            {
                return rv;
            }
            foreach (DBSurvey s in v)
            {
                if (s == null)
                {
                    continue;
                }
                // Holds the survey's lock while cell size and bounding box are read together.
                lock (s)
                {
                    DtmInfo td = new DtmInfo();
                    // The cell size is truncated to whole centimetres by the int cast.
                    td.cellsize_cm = (int)s.GetCellsize();
                    td.bb = s.GetBoundingBox();
                    td.sur = s;
                    rv.Add(td);
                }
            }
            return rv;
        }
    }
}
