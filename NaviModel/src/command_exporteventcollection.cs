/*
 * Converts an ASCII event file into a serialized event collection, using an import template stored
 * in its own file. execute reads and logs the parameters, checks that both input files exist and
 * loads the template. ExportToFile then parses the ASCII file with that template and saves the
 * collection, creating the output folder first.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using System;
using System.IO;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class command_exporteventcollection
    {
        private class exportevents_parameters
        {
            public string eventsAsciifile = string.Empty;
            public string eventsTemplatefile = string.Empty;
            public string outfile = string.Empty;
        }

        /// <summary>
        /// Converts an ascii file, using an import template, to a file containing events.
        /// </summary>
        public static void execute(string xml_file)
        {
            new ConsoleProgress();

            exportevents_parameters p = CommandUtil.getParameters<exportevents_parameters>(xml_file, "ExportEvents");
            CommandUtil.LogParameters<exportevents_parameters>(p);
            veryfyInput(p);

            EImportTemplate eImportTemplate = LoadTemplate(p);
            ExportToFile(p, eImportTemplate);
        }

        private static void ExportToFile(exportevents_parameters p, EImportTemplate it)
        {
            // The template gets a new ImportResult before the event file is parsed with it.
            it.result = new ImportResult();

            EventManager eventManager = new EventManager();
            EventCollection eventCollection = eventManager.LoadEventCollectionFromTemplate(it, p.eventsAsciifile);

            CreateMissingDirectories(p.outfile);
            // A false return from Save becomes an IOException that names the output path.
            if (!ESerializer.Save(p.outfile, eventCollection, false))
            {
                throw new IOException("Could not create " + p.outfile);
            }
        }

        private static void CreateMissingDirectories(string filePath)
        {
            // A bare file name gives an empty directory. In that case nothing is created and the
            // file goes in the current directory.
            string dirpath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dirpath) && !Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }
        }

        private static EImportTemplate LoadTemplate(exportevents_parameters p)
        {
            // The template object is built as EventManager.ImportTemplate and filled from the
            // "ImportTemplate" element of the template file.
            EImportTemplate fileImportTemplate = new EventManager.ImportTemplate();

            var esTemplate = new ESerializer(p.eventsTemplatefile);
            esTemplate.Load(fileImportTemplate, "ImportTemplate", null);
            return fileImportTemplate;
        }

        private static void veryfyInput(exportevents_parameters p)
        {
            // Only the two input files are checked here. The output folder is created later, in
            // ExportToFile.
            if (!File.Exists(p.eventsAsciifile))
            {
                throw new Exception("Events file " + p.eventsAsciifile + " does not exist");
            }

            if (!File.Exists(p.eventsTemplatefile))
            {
                throw new Exception("Events template " + p.eventsTemplatefile + " does not exist");
            }
        }
    }
}
