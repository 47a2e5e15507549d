/*
 * Checks a model database against a cell standard-deviation requirement. It reads parameters under
 * "CellStdev", confirms the db file exists and gathers per-cell statistics into a histogram while
 * reporting progress to the console. It then logs twenty percentile lines and throws unless the
 * required share of cells lies below the limit.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Globalization;
using System.IO;

namespace NaviModel
{

    public class command_cellstdev
    {
        class cellstdev_parameters
        {
            public string dbfile;
            /// <summary>
            /// Defaults are a 0.10 m limit and 90 % of cells.
            /// </summary>
            public double StandardDeviationLimit_m = 0.10;
            public double RequiredPercentageOfCells_pct = 90;
        }

        public static void execute(string xml_file)
        {
            var progress = new ConsoleProgress();
            var parameters = CommandUtil.getAndLogParameter<cellstdev_parameters>(xml_file, "CellStdev", (p, q) => { exposeQ(p, q); });

            veryfyInput(parameters);
            CellStdevStatistics statistics = new CellStdevStatistics();
            statistics.collecStats(DbFactory.opendb(parameters.dbfile), progress.onProgress);

            Histogram h = statistics.cellVarianceHistogram;
            Alvetro.Utils.Log.message("stats:" + Path.GetFileName(parameters.dbfile));
            // An empty histogram aborts the command before any percentile is queried.
            if (h.numValues() == 0)
                throw new Exception("No cells in model");

            // perc serves both as the histogram argument and, times 0.01, as a limit in metres. So
            // perc=10 reports the percentage of cells with stdev below 0.10 m, and the loop logs
            // the 20 limits from 0.05 m to 1.00 m.
            for (int perc = 5; perc <= 100; perc += 5)
            {
                double value = h.getPercentBelow(perc);
                string cellstat = value.ToString("F2", CultureInfo.InvariantCulture);
                string stlimit = Alvetro.Utils.EUtil.FormatWithZUnit(perc * 0.01);
                Alvetro.Utils.Log.message("stats:" + cellstat + "% of the cells has stdev lower than " + stlimit);
            }

            AnalyzeResult(parameters, h);
        }

        private static void AnalyzeResult(cellstdev_parameters parms, Histogram h)
        {
            // Converts the metre limit to the histogram's integer step, rounding to 0.01 m. For
            // example, 0.10 m gives 10 and 0.237 m gives 24.
            int percentile = (int)Math.Round(parms.StandardDeviationLimit_m * 100);
            double value = h.getPercentBelow(percentile);
            string metpct = value.ToString("F2", CultureInfo.InvariantCulture);
            string mstdev = parms.StandardDeviationLimit_m.ToString("F2", CultureInfo.InvariantCulture);
            string rpoc = parms.RequiredPercentageOfCells_pct.ToString("F2", CultureInfo.InvariantCulture);
            string msg = metpct + "% of the cells has a standard deviation less than " + mstdev + " m. The requirement is " + rpoc + "%";
            // Only a strictly smaller share fails. With a 90 % requirement, 89.50 throws while
            // 90.00 passes and is logged.
            if (value < parms.RequiredPercentageOfCells_pct)
                throw new Exception("Requirement not met, " + msg);
            Alvetro.Utils.Log.message("stats:Requirement was met, " + msg);
        }

        private static void exposeQ(cellstdev_parameters p, CliSerializer q)
        {
            q.AttributeString("Input/dbfile", ref p.dbfile);
            q.AttributeDouble("Input/RequiredPercentageOfCells_pct", ref p.RequiredPercentageOfCells_pct);
            q.AttributeDouble("Input/StandardDeviationLimit_m", ref p.StandardDeviationLimit_m);
        }

        private static void veryfyInput(cellstdev_parameters p)
        {
            // Checked before DbFactory.opendb is called.
            if (!File.Exists(p.dbfile))
                throw new Exception("NaviModel dbfile " + p.dbfile + " does not exist");

        }
    }
}
