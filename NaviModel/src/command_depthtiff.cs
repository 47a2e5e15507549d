/*
 * Exports one named surface of an existing DTM database as a single-band raster file. execute
 * reads the parameters through expose, checks that the database file exists and prepares the
 * output path. It then resolves the surface name against the database and fails with the list of
 * available surfaces if the name is missing. Finally it passes everything to the shared
 * single-band raster exporter with console progress.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using System;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.DBIO;
using Alvetro.Utils;


namespace NaviModel {
    class command_depthtiff {
        private class depthtiff_parameters {
            public string dbfile;
            public string surface;
            public double scalez;
            public bool overwrite;

            public string tiffile;

            public double nodatavalue;

            public SimpleGeodesy geodesy;
        }

        public static void execute(string xml_file) {

            ConsoleProgress progress = new ConsoleProgress();
            depthtiff_parameters p = CommandUtil.getAndLogParameter<depthtiff_parameters>(xml_file, "DepthTiff", expose);
            veryfyInput(p);

            // The output path is prepared before the database is opened, and the overwrite flag
            // decides how an existing output file is handled.
            CommandUtil.ensurePathReady(p.tiffile, p.overwrite);

            NaviModelBaseDB db = DbFactory.opendb(p.dbfile);
            string surfaceTranslated = CommandUtil.translateSurfaceName(p.surface, db);

            // With false, getFileID only looks the surface up, and -1 means it is absent.
            if (db.getFileID(surfaceTranslated, false) == -1) {
                throw new Exception("Surface " + p.surface + " does not exist in the db file " + p.dbfile + ". Available surfaces are " + CommandUtil.getAvailableSurfaces(db));
            }

            // The Z scale is negated before it is handed over, so a ScaleZ of 1.0 reaches the
            // exporter as -1.0.
            nmcli.command_dtmsurface2singlebandraster.dtmsurface2singlebandraster_parameters sbr_params = new nmcli.command_dtmsurface2singlebandraster.dtmsurface2singlebandraster_parameters(
                p.dbfile, p.tiffile, surfaceTranslated, p.overwrite, -p.scalez/*NOTE I want to keep depth as positive numbers*/, p.nodatavalue, p.geodesy);

            nmcli.command_dtmsurface2singlebandraster.exportRaster(
                progress, sbr_params);
        }

        /// <summary>
        /// Only the database file is checked here. The output path is handled by ensurePathReady in
        /// execute.
        /// </summary>
        private static void veryfyInput(depthtiff_parameters p) {
            // check files exist
            if (!File.Exists(p.dbfile)) {
                throw new Exception("File does not exist: " + p.dbfile);
            }
        }

        private static void expose(depthtiff_parameters p, CliSerializer q) {
            q.AttributeString("dbfile|Input/dbfile", ref p.dbfile);           
            q.AttributeBool("OverwriteExistingFile|Input/OverwriteExistingFile", ref p.overwrite);

            q.AttributeString("tiffile|Input/tiffile", ref p.tiffile);
            q.AttributeString("Surface|Input/Surface", ref p.surface);
            q.AttributeDouble("SCaleZ|Input/ScaleZ", ref p.scalez);
            q.AttributeDouble("NoDataValue|Input/NoDataValue", ref p.nodatavalue);
            
            q.AttributeGeodesy("Geodesy", ref p.geodesy);
        }
    }
}
