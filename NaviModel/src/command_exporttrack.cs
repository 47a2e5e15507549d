/*
 * Converts an ASCII track file into a saved track file using an import template. execute reads and
 * checks the parameters, loads the template from its file, and hands template and ASCII file to
 * ETrack, which loads the data and saves it to outfile.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using System;
using System.IO;

namespace NaviModel
{
    public class command_exporttrack
    {
        class exporttrack_parameters
        {
            public string trackAsciifile = string.Empty;
            public string trackTemplatefile = string.Empty;
            public string outfile = string.Empty;
        }

        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = CommandUtil.getParameters<exporttrack_parameters>(xml_file, "ExportTrack");
            CommandUtil.LogParameters(p);
            veryfyInput(p);

            var template = LoadTemplate(p);
            ExportToFile(p, template);
        }

        private static void ExportToFile(exporttrack_parameters p, EImportTemplate it)
        {
            // A fresh ImportResult is attached before loading, so the template holds somewhere to
            // record the outcome of this import.
            it.result = new ImportResult();
            ETrack t = new ETrack();
            t.LoadFromTemplate(it, p.trackAsciifile);
            t.SaveAs(p.outfile);
        }

        private static EImportTemplate LoadTemplate(exporttrack_parameters p)
        {
            EImportTemplate it = new ETrack.ImportTemplate();
            var s = new ESerializer(p.trackTemplatefile);
            // The template is read from the element named ImportTemplate in the template file.
            s.Load(it, "ImportTemplate", null);
            return it;
        }


        /// <summary>
        /// Both input files must exist; outfile is not checked here.
        /// </summary>
        private static void veryfyInput(exporttrack_parameters p)
        {
            if (File.Exists(p.trackAsciifile) == false) throw new System.Exception("Events file " + p.trackAsciifile + " does not exist");
            if (File.Exists(p.trackTemplatefile) == false) throw new System.Exception("Events template " + p.trackTemplatefile + " does not exist");
        }

    }
}
