/*
 * Writes the database's points as formatted x, y, z text lines, either into one combined file, one
 * file per source file in a folder, or both. Which outputs run depends only on whether outfile and
 * outfolder are non-empty. A StageWeightKeeper gets one stage per requested output, so the console
 * progress spans both passes. Both passes share writeblob, which skips rejected points.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace NaviModel
{
    public class command_exportpoints
    {
        class exportpoints_parameters
        {            
            public string dbfile = string.Empty;
            public string outfile = string.Empty;                       
            public string outfolder = string.Empty;
            public bool OverwriteExistingFile = true;
            public string separator = ",";
            public double scalexy = 1;
            public double scalez = 1;
            public int numdecimalsxy = 2;
            public int numdecimalsz = 2;
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = CommandUtil.getParameters<exportpoints_parameters>(xml_file, "ExportPoints");
            CommandUtil.LogParameters(p);
            veryfyInput(p);

            // If neither outfile nor outfolder is set, no stage is added and the command only
            // opens the database.
            StageWeightKeeper stagekeeper = new StageWeightKeeper(progress);
            if (user_wants_singlefile(p)) stagekeeper.addStage(1);
            if (user_wants_separate_files(p)) stagekeeper.addStage(1);
            stagekeeper.begin();

            // Only the single-file target is prepared here; the folder target is created in
            // exportSeparateFiles.
            if (user_wants_singlefile(p))
                CommandUtil.ensurePathReady(p.outfile, p.OverwriteExistingFile);
            NaviModelBaseDB db = DbFactory.opendb(p.dbfile);

            if (user_wants_singlefile(p))
            {
                stagekeeper.next("Single file");
                exportSingleFile(p, db, progress);
            }

            if (user_wants_separate_files(p))
            {
                stagekeeper.next("Separate files");
                exportSeparateFiles(p, db, progress);                
            }
        }

        /// <summary>
        /// Each source file id becomes its own file named from the database's file name. Names that
        /// already end in .xyz in any case are kept, e.g. "line1.XYZ", while "line1" becomes
        /// "line1.xyz".
        /// </summary>
        private static void exportSeparateFiles(exportpoints_parameters p, NaviModelBaseDB db, ConsoleProgress progress)
        {            
            Directory.CreateDirectory(p.outfolder);
            var sfs = db.getSourceFiles();
            
            for (int i=0;i<sfs.Count;i++)
            {
                int fileid = sfs[i];
                string s = db.getFileName(fileid);
                // Ids without a name are skipped, and their progress step is skipped with them.
                if (s == null) continue;
                if (!s.ToLower().EndsWith(".xyz")) s += ".xyz";
                string afile = Path.Combine(p.outfolder, s);

                using (StreamWriter sw = new StreamWriter(afile))
                {
                    StringBuilder sb = new StringBuilder();

                    // Only points of this one source file are read; progress is reported per file,
                    // not per point.
                    foreach (var list in db.pointDB.iteratePoints(new int[] { fileid }, null))
                        writeblob(p, sw, sb, list);

                    sw.Close();
                }
               
                progress.onProgress((1.0 * (i+1)) / sfs.Count, "");
            }
           
        }

        private static void exportSingleFile(exportpoints_parameters p, NaviModelBaseDB db, ConsoleProgress progress)
        {
            using (StreamWriter sw = new StreamWriter(p.outfile))
            {
                StringBuilder sb = new StringBuilder();

                // This overload walks all points and reports its own progress.
                foreach (var list in db.pointDB.iteratePoints(progress.onProgress))
                    writeblob(p, sw, sb, list);

                sw.Close();
            }
        }

        /// <summary>
        /// Coordinates are written as stored, and all scaling and decimal places come from the
        /// formatter. Records marked as rejected produce no line.
        /// </summary>
        private static void writeblob(exportpoints_parameters p, StreamWriter sw, StringBuilder sb, List<DatabaseRecord> k)
        {
            xyzformater f = new xyzformater(p.scalexy, p.scalez, p.numdecimalsxy, p.numdecimalsz, p.separator);
            foreach (var al in k)
            {
                if (al.IsRejected) continue;
                double x = al.X;
                double y = al.Y;
                double z = al.Z;
                string s = f.tostring(x, y, z);
                sw.WriteLine(s);
            }
        }

        private static bool user_wants_singlefile(exportpoints_parameters p) { return !string.IsNullOrEmpty(p.outfile); }
        private static bool user_wants_separate_files(exportpoints_parameters p) { return !string.IsNullOrEmpty(p.outfolder); }

        private static void veryfyInput(exportpoints_parameters p)
        {
            if (File.Exists(p.dbfile) == false) throw new Exception("NaviModel dbfile " + p.dbfile + " does not exist");
        }

    }

}
