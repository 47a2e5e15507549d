/*
 * Scores a database's raw points with the external scan.exe and then removes low-scoring points.
 * execute exports the points to a binary .pts file in a fresh temp folder and runs scan.exe on it,
 * up to five tries. It then builds a score patch from the rewritten .pts file, commits the patch
 * against the threshold, rebuilds the map tiles and deletes the temp folder. The overall progress
 * range is split as 0–0.3 export, 0.3–0.8 patch, 0.8–0.9 apply and 0.9–1 tiles.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using static CaltaTec.Cleaning;
using static CaltaTec.CleanColor;

namespace NaviModel
{
    class command_scanscore
    {
        private class scanscore_parameters
        {
            public string dbfile;
            public int threshold;
            public string tempdir;
            public bool deletePatchFile;
        }

        /// <summary>
        /// createBinaryWriter returns null on failure, so creation is retried with the same file
        /// name (tempdir\&lt;db file name&gt;.pts). The fifth failure throws. Between tries the
        /// waits add up to 1000 ms (100 + 200 + 300 + 400).
        /// </summary>
        static dbpointsWriter openPointWriter(scanscore_parameters p, out string pointsfn)
        {
            int count = 0;
            while (true)
            {
                count++;
                pointsfn = p.tempdir + "\\" + Path.GetFileName(p.dbfile) + ".pts";
                dbpointsWriter pw = dbpointsWriter.createBinaryWriter(pointsfn, false, true);
                if (pw != null)
                    return pw;


                if (count == 5)
                    throw new Exception("Couldn't create file for points: " + pointsfn);
                Thread.Sleep(100);

                Thread.Sleep(200);
                Thread.Sleep(300);
                Thread.Sleep(400);
            }
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress pr = new ConsoleProgress();
            scanscore_parameters p = getParameters_scanscore(xml_file);
            string scanexe = getScanExe();
            // The timestamp and the six random characters keep repeated or parallel runs on the
            // same db from sharing a temp folder.
            p.tempdir = Path.Combine(p.tempdir, "nmcli.scanscore." + DateTime.Now.ToString("yyyyMMdd.HHmmss.") + Path.GetFileName(p.dbfile) + "." + EUtil.getRandomString(6));
            Directory.CreateDirectory(p.tempdir);
            Log.message("Exporting points to .pts");
            pr.setStage("Exporting points", 0, 0.3);
            string pointsfn;
            dbpointsWriter pw = openPointWriter(p, out pointsfn);
            NaviModelBaseDB db = DbFactory.opendb(p.dbfile);
            db.exportRawPoints(pw, pr.onProgress);
            // numPoints is read after closing and later serves as the denominator in the
            // accepted/deleted summary.
            pw.Close(db);
            Log.message(pw.numPoints + " points in pts file");
            // The write time taken here lets the code confirm, after a successful run, that
            // scan.exe rewrote the .pts file in place.
            DateTime beforerun = File.GetLastWriteTime(pointsfn);
            EProcess p2 = null;
            // Each try gets its own TRYn folder for temp data and the log. After a nonzero exit,
            // the log is copied into this program's log and the loop waits 10 s before retrying.
            // The fifth failure throws.
            for (int count = 1; ; count++)
            {
                Log.message("S-CAN try " + count);
                string trydir = p.tempdir + "\\TRY" + count;
                string logfn = trydir + "\\s-can.log." + Path.GetFileName(p.dbfile) + ".txt";
                Directory.CreateDirectory(trydir);
                string argv = "";
                argv += " --method general-mod";
                argv += " --perturb";
                argv += " " + ScalgoTool.getCloseOnExitParameter(scanexe); // argument to prevent UI application popping up
                argv += " --tmppath \"" + trydir + "\""; // temporarydir
                argv += " --save-log \"" + logfn + "\""; // logfile
                argv += " --filename \"" + pointsfn + "\""; // points file
                p2 = new EProcess();
                p2.StartInfo.FileName = scanexe;
                p2.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p2.StartInfo.Arguments = argv;
                p2.Start();
                p2.WaitForExit();
                Log.message("S-CAN returned " + p2.ExitCode);
                if (p2.ExitCode == 0)
                    break;
                if (count == 5)
                    throw new Exception("scan.exe never returned 0, tried " + count + " times, giving up...");
                Log.message(File.ReadAllLines(logfn));
                Thread.Sleep(10000);
            }
            if (p2.ExitCode != 0)
                throw new Exception("scan.exe returned " + p2.ExitCode);
            if (File.GetLastWriteTime(pointsfn) == beforerun)
                throw new Exception("S-CAN didn't change the .pts file.");

            // CREATE PATCH by using results from .pts and the cleaning level.
            pr.setStage("create patch", 0.3, 0.8);
            // The patch is written beside the db file rather than in the temp folder, so only
            // DeletePatchFile decides whether it survives the run.
            string patchfn = db.FileName + "." + DateTime.Now.ToStringCC() + ".score.patch";
            BinaryReader filereader = EFile.readFile(pointsfn, false);
            // Reads the per-point scores that scan.exe stored in the .pts file and writes them as
            // a slider patch to patchfn.
            var res = S_CAN.createSliderPatch(filereader, patchfn, null, pr.onProgress);
            if (res.error != null)
                throw new Exception(res.error);
            filereader.Close();
            // CREATE PATCH COMPLETED.

            Log.message("Apply score threshold " + p.threshold + " to points");
            pr.setStage("apply score", 0.8, 0.9);
            // The integer percent threshold becomes a fraction: 75 gives 0.75.
            var saver = new CaltaTec.CleanSlider.sliderSaver(patchfn, 0.01 * p.threshold);
            // The same commitMapData is used for the cleaning commit and for the tile rebuild
            // below.
            commitMapData cmd = new commitMapData(db);
            var res2 = Cleaning.commitCleaningPatch(db, saver, pr.onProgress, cmd, null);
            // The percentages are taken against the exported point count: 750 accepted out of 1000
            // logs "75.00%".
            Log.message("Num accepted " + res2.numAccepted + "/" + pw.numPoints + " (" + (100.0 * res2.numAccepted / pw.numPoints).ToString("F2", CultureInfo.InvariantCulture) + "%)");
            Log.message("Num deleted " + res2.numDeleted + "/" + pw.numPoints + " (" + (100.0 * res2.numDeleted / pw.numPoints).ToString("F2", CultureInfo.InvariantCulture) + "%)");


            if (p.deletePatchFile)
                File.Delete(patchfn);

            Log.message("Create tiles");
            pr.setStage("create tiles", 0.9, 1.0);
            db.createMapsFromPoints(pr.onProgress, cmd);

            // tryAction makes up to 5 attempts and returns non-null on failure. That failure is
            // only logged, so the command still completes.
            if (EUtil.tryAction(5, () => { EUtil.deleteDirectory(p.tempdir); }) != null)
                Log.error("Couldn't delete temp directory " + p.tempdir);
        }

        /// <summary>
        /// Fails early with "S-CAN not installed" if the install folder or scan.exe is absent. The
        /// version integer is divided by 100 for logging, so 215 logs as 2.15.
        /// </summary>
        private static string getScanExe()
        {
            /* read SCAN VERSION */
            string scandir = DataModel.getScalgoDir(true);
            if (scandir == null)
                throw new Exception("S-CAN not installed");
            string scanexe = scandir + "\\scan.exe";
            if (!File.Exists(scanexe))
                throw new Exception("S-CAN not installed");
            int oscanver = ScalgoTool.getScanVersion(scanexe);
            string oscan = (oscanver / 100.0).ToString(CultureInfo.InvariantCulture);
            Log.message("S-CAN " + oscan);
            return scanexe;
        }

        /// <summary>
        /// Threshold is read as a double and rounded with Math.Round's default to-even rule, so
        /// 74.5 gives 74 and 75.5 gives 76. A missing TempFolder directory is created here.
        /// </summary>
        private static scanscore_parameters getParameters_scanscore(string xml_file)
        {
            var doc = System.Xml.Linq.XDocument.Load(xml_file);
            var cf = doc.Root.Element("Input");
            string dbfile = cf.getAttributeString("dbfile");
            double threshold = cf.getAttributeDouble("threshold");
            scanscore_parameters p = new scanscore_parameters();
            p.dbfile = dbfile;
            p.threshold = (int)Math.Round(threshold);
            p.tempdir = cf.getAttributeString("TempFolder");
            p.deletePatchFile = cf.getAttributeBool("DeletePatchFile");
            if (!File.Exists(p.dbfile))
                throw new Exception("File does not exist: " + p.dbfile);
            if (!Directory.Exists(p.tempdir))
                Directory.CreateDirectory(p.tempdir);
            return p;
        }
    }
}
