/*
 * Builds a table of crash report counts per program version and calendar quarter and writes it to
 * the log. s_onCrashGraph gathers the file names from a reports folder and its old subfolder. It
 * turns each name that CrashUtil can parse into an entry, builds a header of 40 quarters counting
 * back from the current one, and asks getRow for one row per version prefix. The table is
 * formatted by EUtil.formatTable and logged line by line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
    public class RGHJK
    {
        public static void s_onCrashGraph()
        {
            string destination = @"\\crashserver.example\crashreports";
            string[] filearray = Directory.GetFiles(destination + @"\reports");
            string[] filearray2 = Directory.GetFiles(destination + @"\reports\" + "old");
            List<string> fileList = new List<string>();
            fileList.AddRange(filearray);
            fileList.AddRange(filearray2);
            List<entry> entries = new List<entry>();
            for (int fileIndex = 0; fileIndex < fileList.Count; fileIndex++)
            {
                string fileName = null;
                string fileProgram = null;
                string fileVers = null;
                string fileTime = null;
                // Files whose names cannot be parsed are skipped.
                if(Alvetro.Utils.CrashUtil.getCrashInfoFromFileName(fileList[fileIndex], ref fileName, ref fileProgram, ref fileVers, ref fileTime))
                {
                    entries.Add(new entry(fileName, fileProgram, fileTime));
                }
            }
            DateTime now = DateTime.Now;
            // Forty quarters reach back ten years; column i is i quarters before the current one.
            int numquartals = 40;
            int y0 = now.Year;
            int q0 = Alvetro.Utils.LocalGeometry.month2quarter(now.Month);
            List<List<string>> table = new List<List<string>>();
            List<string> hdr = new List<string>();
            hdr.Add("");
            table.Add(hdr);
            int year = y0;
            int quarter = q0;
            // Labels are the year minus 2000 followed by Q and the quarter number. Stepping back
            // from quarter 1 moves to quarter 4 of the previous year, the same walk getRow repeats
            // so that headers and counts line up.
            for (int i=0; i<numquartals; i++)
            {
                hdr.Add((year - 2000).ToString() + "Q" + quarter.ToString());
                quarter--;
                if(quarter == 0)
                {
                    year--;
                    quarter = 4;
                }
            }
            table.Add(getRow("NaviModel Producer", "4.9", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.8", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.7", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.6", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.5", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.4", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.3", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.2", entries, numquartals, y0, q0));
            table.Add(getRow("NaviModel Producer", "4.1", entries, numquartals, y0, q0));

            string[] tableStr = Alvetro.Utils.EUtil.formatTable(table).ToArray();
            foreach (var str in tableStr)
            {
                GlobalSingleton.LogMessage(str);
            }
        }
        /// <summary>
        /// Each cell counts the entries whose program contains the given program text, whose
        /// version starts with vers and whose year and quarter equal the column's. Because versions
        /// match by prefix, a version such as "4.10" is also counted in the "4.1" row.
        /// </summary>
        private static List<string> getRow(string program, string vers, List<entry> entries, int numquartals, int y0, int q0)
        {
            List<string> row = new List<string>();
            row.Add(program + " " + vers);
            int year = y0;
            int quarter = q0;
            for (int i = 0; i < numquartals; i++)
            {
                List<entry> quartlist = entries.ToList();
                quartlist = quartlist.Where(k => k.program.Contains(program)).ToList();
                quartlist = quartlist.Where(k => k.vers.StartsWith(vers)).ToList();
                quartlist = quartlist.Where(k => k.isquarter(year, quarter)).ToList();
                // Counts are right-aligned to a width of 4 so the columns stay even.
                row.Add(Alvetro.Utils.EUtil.rightAlign(quartlist.Count.ToString(), 4));
                quarter--;
                if (quarter == 0)
                {
                    year--;
                    quarter = 4;
                }
            }
            return row;
        }
        private class entry
        {
            public string program;
            public string vers;
            public string time;
            public int year;
            public int month;
            public int quarter;

            /// <summary>
            /// time must have the year before the first hyphen and the month in the first two
            /// characters after it. Any other shape makes int.Parse or Substring throw, and
            /// s_onCrashGraph does not catch that exception.
            /// </summary>
            public entry(string program, string vers, string time)
            {
                this.program = program;
                this.vers = vers;
                this.time = time;
                this.year = int.Parse(time.Split('-')[0]);
                this.month = int.Parse(time.Split('-')[1].Substring(0, 2));
                this.quarter = Alvetro.Utils.LocalGeometry.month2quarter(this.month);
            }
            public bool isquarter(int year, int quarter)
            {
                return this.year == year && this.quarter == quarter;
            }
        }
    }
}
