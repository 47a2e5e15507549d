/*
 * Measures how much each survey file sits above or below the others in the depth database.
 * collecStats buckets the non-rejected points of every "depth.map" block into grid cells. addCell
 * then compares, within each cell that holds points from more than one file, each file's average
 * depth with the cell's overall average. These differences are accumulated per file in statsMap.
 * LevelCheck runs the collection as a queued command and hands the result back through
 * GlobalSingleton.MF_BeginInvoke. There it is written to the log and can optionally be shown as a
 * table.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    internal class LevelCheck
    {
        public static void onLevelCheck(NaviModelBaseDB db)
        {
            GlobalSingleton.CmdManager.Add("Collecting Statistics", new simpleCommand((object o, progressCallback cb) =>
            {
                wLevelCheck(cb, db);
            }));
        }

        static void wLevelCheck(progressCallback cb, NaviModelBaseDB db)
        {
            var cv = new NaviModel.LevelCheckStatistics();
            cv.collecStats(db, cb);

            GlobalSingleton.MF_BeginInvoke(delegate ()
            {
                levelcheck_Statistics_End(cv);
            });
        }

        /// <summary>
        /// A negative difference means the file's average depth is smaller than that of its
        /// neighbours, which is reported as "above"; a zero or positive difference is reported as
        /// "below". The value is scaled by 0.01 before formatting.
        /// </summary>
        static void levelcheck_Statistics_End(LevelCheckStatistics cv)
        {
            string s = cv.dbfile + " table of differences to average surface of neighbors";
            foreach (KeyValuePair<int, LevelCheckStatistics.BlockStats> p in cv.statsMap)
            {
                LevelCheckStatistics.BlockStats stats = p.Value;
                double d = stats.averageDifferenceToAverage;
                string positionDescribtion = d < 0 ? "above" : "below";
                string dSrtring = d < 0 ? "-" : "+";
                string nd = EUtil.FormatWithZUnit(Math.Abs(d * 0.01), true);
                s = s + "\n" + stats.name + " " + dSrtring + nd
                    + " (" + positionDescribtion + ")";
            }
            GlobalSingleton.LogMessage(s);
            int ret = EMessageBox.Show(Path.GetFileName(cv.dbfile) + 
                "\n\nTable of block differences calculated and output to log window",
                "Level check", "Open Log Window|Show in list window|OK", MessageIcon.Question, null);
            // The return value is the index of the chosen button: 0 opens the log window, 1 shows
            // the list window and 2 is OK.
            if (ret == 2)
                return;
            if (ret == 0)
                GlobalSingleton.DataModel.showLogWindow();
            if (ret == 1)
            {
                List<string> table_hdr = new List<string>();
                List<List<string>> table_content = new List<List<string>>();
                table_hdr.Add("File");
                table_hdr.Add("Difference");
                table_hdr.Add("Above/Below");
                foreach (KeyValuePair<int, LevelCheckStatistics.BlockStats> p in cv.statsMap)
                {
                    LevelCheckStatistics.BlockStats stats = p.Value;
                    double d = stats.averageDifferenceToAverage;
                    string positionDescribtion = d < 0 ? "above" : "below";
                    string dSrtring = (d < 0 ? "-" : "+") + EUtil.FormatWithZUnit(Math.Abs(d * 0.01), true);
                    List<string> row = new List<string>();
                    row.Add(stats.name);
                    row.Add(dSrtring);
                    row.Add(positionDescribtion);
                    table_content.Add(row);
                }
                EUtil.listSelect(table_hdr, table_content, "Level check");
            }
        }
    }

    public class LevelCheckStatistics
    {
        public Dictionary<int, BlockStats> statsMap = new Dictionary<int, BlockStats>();
        public string dbfile;
        public void collecStats(NaviModelBaseDB db, progressCallback cb)
        {
            dbfile = db.FileName;
            int fileid_AvDepth = db.getFileID("depth.map", false);
            List<int[]> blocks = db.getAllMaps(fileid_AvDepth, 32);
            // A single mapsize×mapsize grid of cells is allocated once and emptied again for each
            // block.
            PointList[] cells = new PointList[db.m_mapInfo.mapsize * db.m_mapInfo.mapsize];
            for (int i = 0; i < cells.Length; i++)
                cells[i] = new PointList();
            int p = 0;
            foreach (int[] block in blocks)
            {
                for (int i = 0; i < cells.Length; i++)
                    cells[i].clear();

                // The block origin in centimetres is the block index times mapsize times cellSize.
                // For example, with mapsize 4 and cellSize 100, block x 2 starts at 800, so E 950
                // falls in column (950-800)/100 = 1.
                int blockoffsetxcm = block[0] * db.m_mapInfo.mapsize * db.cellSize;
                int blockoffsetycm = block[1] * db.m_mapInfo.mapsize * db.cellSize;
                foreach (DatabaseRecord dro in db.iteratePointsInTile(block[0], block[1]))
                {
                    if (dro.IsRejected) continue;

                    int dx = (dro.E_cm_asInteger - blockoffsetxcm) / db.cellSize;
                    int dy = (dro.N_cm_asInteger - blockoffsetycm) / db.cellSize;

                    cells[dx + dy * db.m_mapInfo.mapsize].add(dro);
                }

                foreach (PointList cellPoints in cells)
                    addCell(cellPoints);
                p++;
                cb((double)p / blocks.Count, null);
            }
            // File names are filled in only after every block is processed, using the file ID that
            // keys each entry.
            foreach (KeyValuePair<int, BlockStats> pair in statsMap)
            {
                int id = pair.Key;
                BlockStats v = pair.Value;
                v.name = db.getFileName(id);
            }
        }
        /// <summary>
        /// A cell with points from only one file is skipped. The cell average is taken over all its
        /// points, so a file with more points weighs more. For example, three points at 1000 from
        /// file A and one at 1040 from file B give an average of 1010, so A gets -10 and B gets
        /// +30.
        /// </summary>
        internal void addCell(PointList cellPoints)
        {
            if (cellPoints.points.Count == 0) return;
            Dictionary<int, PointList> allFiles = new Dictionary<int, PointList>();
            foreach (DatabaseRecord p in cellPoints.points)
            {
                PointList v = allFiles.GetAlwaysValue(p.sourceID);
                v.add(p);
            }
            if (allFiles.Count == 1)
                return;
            double sAve = cellPoints.getAverageZ();
            foreach (KeyValuePair<int, PointList> p in allFiles)
            {
                int key = p.Key;
                PointList v = p.Value;
                double d = v.getAverageZ() - sAve;
                BlockStats statsforfile = statsMap.GetAlwaysValue(key);
                statsforfile.addDifferenceToAverage(d);
            }
        }
        public class PointList
        {
            public List<DatabaseRecord> points = new List<DatabaseRecord>();
            internal void add(DatabaseRecord p)
            {
                points.Add(p);
            }
            internal double getAverageZ()
            {
                return points.Average(x => x.Depth_cm_asInteger);
            }
            internal void clear()
            {
                points = new List<DatabaseRecord>();
            }
        }
        /// <summary>
        /// Despite its name, it is keyed by source file ID, and it keeps a running mean of that
        /// file's per-cell differences. When no difference has been added, the mean is NaN.
        /// </summary>
        public class BlockStats
        {
            public string name;
            double sum;
            int num;
            public double averageDifferenceToAverage => num == 0 ? double.NaN : sum / num;

            internal void addDifferenceToAverage(double d)
            {
                sum += d;
                num++;
            }
        }
    }
}
