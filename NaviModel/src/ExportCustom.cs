/*
 * Runs a custom point export in two phases. start gathers source descriptors from a root, narrows
 * them to a single type and shows the settings form. It then starts one read job per selected
 * source into a BufferedWriter and queues a "Write" command. write waits until ondone delivers the
 * read results, then streams the buffered data into target writers. It produces either one file
 * per source or a single merged file, and collects exceptions in write_errors. ttt then runs on
 * the main form thread. It deletes the buffered files, logs the errors and reports the outcome.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Common.DTM.Maps;
using Alvetro.GeneralObject;
using Alvetro.MGeodesy;
using Alvetro.GDAL;
using Alvetro.Common.DTM;
using CaltaTec;

namespace NaviModel
{
    public class ExportCustom
    {
        public static void onExportCustom(ENMSelectable root)
        {
            ExportCustom ec = new ExportCustom(GlobalSingleton.DataModel.GetGeodesy());
            ec.start(root);
        }

        /// <summary>
        /// Shows a name/type/category table of all sources, passes selectedsources through to
        /// listSelectMultiple and returns the integer list it gives back.
        /// </summary>
        public static List<int> getDescriptorsFromUser(List<SourceDescriptor> allsources, List<int> selectedsources)
        {
            var headers = new List<string> { "Name", "Type", "Category" };
            var rows = new List<List<string>>();
            foreach (var d in allsources)
            {
                rows.Add(new List<string> { d.name, d.type, d.category });
            }
            return EUtil.listSelectMultiple(headers, rows, "Select source(s)", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, selectedsources, null, "");
        }

        private ExportCustomSettings settings;
        /// <summary>
        /// There is one buffered writer per selected source, in selection order; these positions
        /// are the ones used for progress weights.
        /// </summary>
        private List<BufferedWriter> writers = new List<BufferedWriter>();
        private List<string> write_errors = new List<string>();
        private ENMSelectable root;
        private SimpleGeodesy geo;
        /// <summary>
        /// read_errors stays null until ondone runs, and write polls it to know that reading has
        /// finished.
        /// </summary>
        private List<string> read_errors;
        private string message;

        public ExportCustom(SimpleGeodesy geo)
        {
            this.geo = geo;
        }
        internal void start(ENMSelectable root)
        {
            this.root = root;
            List<SourceDescriptor> allsources = getDefaultSources(root);
            allsources = getSourcesOfSameTypeFromUser(allsources);
            // A null result means the type dialog was cancelled.
            if (allsources == null || allsources.Count == 0)
            {
                return;
            }
            // The settings of the first source serve every source, which is possible because they
            // all share one type.
            settings = new ExportCustomSettings(allsources, allsources[0].createSettings());
            if (!new AutoForm(settings, "Export custom", 300).ShowDialog())
            {
                return;
            }
            var sel = settings.sources.ToList();
            JobCounter jobCounter = new JobCounter(sel.Count, ondone);
            CustomArgs ca = new CustomArgs();
            ca.iiioption = settings.iii;
            ca.rgboption = settings.rgb;
            for (int i = 0; i < sel.Count; i++)
            {
                // Each source reads into its own buffered writer through JobCounter. The writers
                // are kept so the Write command can stream them out later.
                var writer = settings.createBufferedWriter(sel[i], settings.rgb);
                var pointGetter = sel[i].createPointIterator(writer, settings.sourcesettings, ca);
                jobCounter.start(pointGetter, sel[i].name, writer);
                writers.Add(writer);
            }
            // The Write command blocks until all read jobs have called ondone.
            GlobalSingleton.CmdManager.Add("Write", new simpleCommand(this.write));
        }

        private static List<SourceDescriptor> getSourcesOfSameTypeFromUser(List<SourceDescriptor> v)
        {
            var m = getTypes(v);
            // With a single type, no prompt is shown.
            if (m.Count == 1)
            {
                return v;
            }
            var ts = new TypeSelect(m);
            if (!new AutoForm(ts, "Export Custom", 300).ShowDialog())
            {
                return null;
            }
            return getSources(ts.selected, v);
        }
        /// <summary>
        /// Returns the distinct types in the order they are first seen.
        /// </summary>
        private static List<string> getTypes(List<SourceDescriptor> v)
        {
            List<string> ts = new List<string>();
            foreach (var d in v)
            {
                if (!ts.Contains(d.type))
                {
                    ts.Add(d.type);
                }
            }
            return ts;
        }
        private static List<SourceDescriptor> getSources(string selected, List<SourceDescriptor> v)
        {
            return v.Where(d => d.type == selected).ToList();
        }

        private void ondone(List<string> errors)
        {
            read_errors = errors;
        }

        public void write(object o, progressCallback cb)
        {
            // Polls once a second until ondone has stored the read results.
            while (read_errors == null)
            {
                Thread.Sleep(1000);
            }
            if (settings.outputlayout == 0)
            {
                exportToSeperateFiles(cb);
                message = read_errors.Count.ToString() + " file(s) successfully exported.";
            }
            else
            {
                exportToMergedFile(cb);

                message = "1 file successfully exported.";
            }
            // The dialog part is handed to the main form thread.
            GlobalSingleton.MF_BeginInvoke(ttt);
        }

        private void ttt()
        {
            // Entries in read_errors may be null; only non-null ones count as read errors and are
            // logged.
            bool readErrors = read_errors.Where(e => e != null).Any();
            bool writeErrors = write_errors.Count > 0;
            foreach (var w in writers)
            {
                // The buffered intermediate files are deleted whether or not the export succeeded.
                w.deletefile();
            }
            string folder = settings.getFolder();
            var b = Alvetro.Utils.MessageIcon.Success;
            if (readErrors | writeErrors)
            {
                b = Alvetro.Utils.MessageIcon.Warning;
                message = "Exported with errors, see log window";
                foreach (var e in read_errors)
                {
                    if (e != null)
                    {
                        GlobalSingleton.LogError(e);
                    }
                }
            }
            var ret = EMessageBox.Show(message, "Export", "OK|Open containing folder{folder}", b);
            // A result of 1 is the second button, which opens the output folder.
            if (ret == 1)
            {
                folder.OpenFolder();
            }
        }

        private List<SourceDescriptor> getDefaultSources(ENMSelectable root)
        {
            if (root == null)
            {
                // A null root falls back to the whole data model.
                root = GlobalSingleton.DataModel;
            }
            var ss = new List<SourceDescriptor>();
            root.getSourceDesctriptors(ss);
            return ss;
        }

        private void exportToMergedFile(progressCallback cb)
        {
            // The per-source stats are combined so the single target opens with the overall
            // statistics. Any exception ends the merged file and leaves one message in
            // write_errors.
            var stats = getCombinedStats();
            string fn = settings.getFn(root.GetLabel());
            try
            {
                var target = settings.getTargetWriter();
                target.open(fn, stats, geo);
                progresskeeper pk = new progresskeeper(writers.Select(w => w.getWeight()).ToArray(), cb);
                // i advances only after streamToWriter returns, so the progress lambda, which
                // captures i, reports the writer that is being streamed.
                for (int i = 0; i < writers.Count;)
                {
                    writers[i].streamToWriter(target, f => pk.progress(i, f));
                    i++;
                }
                target.close(cb);

            }
            catch (Exception e)
            {
                write_errors.Add(e.Message);
            }

        }

        private BlobStats getCombinedStats()
        {
            var stats = new BlobStats();
            foreach (var w in writers)
            {
                stats.add(w.stats);
            }
            return stats;
        }

        private void exportToSeperateFiles(progressCallback cb)
        {
            progresskeeper pk = new progresskeeper(writers.Select(w => w.getWeight()).ToArray(), cb);

            for (int i = 0; i < writers.Count;)
            {
                // Each source has its own try, so a failing source records its message and the
                // next source is still written.
                try
                {
                    var w = writers[i];
                    var t = settings.getTargetWriter();
                    t.open(w.fn, w.stats, geo);
                    w.streamToWriter(t, f => pk.progress(i, f));
                    t.close(cb);
                }
                catch (Exception e)
                {
                    write_errors.Add(e.Message);
                }

                i++;
            }
        }

        /// <summary>
        /// A form model with one combo that picks the source type to export.
        /// </summary>
        private class TypeSelect : Host
        {
            private List<string> types;
            public string selected;

            public TypeSelect(List<string> types)
            {
                this.types = types;
            }

            public void ExposeGui(Handler v)
            {
                v.Combo("Input", ref selected, types);
            }
        }
    }

}
