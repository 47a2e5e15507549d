/*
 * Finds gaps in a database's coverage, writes them to an export folder and logs a statistics
 * report. A cell counts as poor when it has fewer points than pointsRequiredForGoodCell. Clusters
 * of at least cellsRequiredForGap such cells are gaps. The gaps from calculateGaps feed both the
 * export and the report.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.IO;

namespace NaviModel
{
    public class command_findgaps
    {
        class findgaps_parameters
        {
            public string dbfile;
            public string exportfolder;
            /// <summary>
            /// Both thresholds must be positive; veryfyInput rejects zero or negative values.
            /// </summary>
            public int pointsRequiredForGoodCell = 1;
            public int cellsRequiredForGap = 10;
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = CommandUtil.getAndLogParameter<findgaps_parameters>(xml_file, "FindGaps", exposeQ);
            veryfyInput(p);
            Directory.CreateDirectory(p.exportfolder);
            NaviModelBaseDB db = DbFactory.opendb(p.dbfile);

            var gaps = NaviModel.FindGapsNS.FindGaps.calculateGaps(
                db, null,
                "<" + p.pointsRequiredForGoodCell.ToString(),
                p.cellsRequiredForGap,
                progress.onProgress);

            string dbname = db.getDbName();
            // The same lookup string is rebuilt for the export, along with a fixed minimum area of
            // 1 square metre.
            string lookup = "<" + p.pointsRequiredForGoodCell.ToString();
            int cellcellsRequired = p.cellsRequiredForGap;
            double minarea_m2 = 1;
            string folder = p.exportfolder;
            NaviModel.FindGapsNS.FindGapsExport.export_gaps(gaps, dbname, lookup, cellcellsRequired, minarea_m2, folder);
            var report = NaviModel.FindGapsNS.FindGaps.getReportFromClusters(gaps);

            // Each report line is trimmed and logged with a "stats:" prefix.
            var statsLines = report.Split('\n');
            for (int i = 0; i < statsLines.Length; i++)
                Log.message("stats:" + statsLines[i].Trim());
        }

        private static void exposeQ(findgaps_parameters p, CliSerializer q)
        {
            q.AttributeString("dbfile", ref p.dbfile);           
            q.AttributeInt("PointsRequiredForGoodCell", ref p.pointsRequiredForGoodCell);
            q.AttributeInt("CellsRequiredForGap", ref p.cellsRequiredForGap);            
            q.AttributeString("ExportFolder", ref p.exportfolder);
        }
        private static void veryfyInput(findgaps_parameters p)
        {
            if (File.Exists(p.dbfile) == false) throw new Exception("NaviModel dbfile " + p.dbfile + " does not exist");
            if (p.cellsRequiredForGap <= 0) throw new Exception("Cells required must be > 0");
            if (p.pointsRequiredForGoodCell <= 0) throw new Exception("Points required must be > 0");
        }

    }
    
}
