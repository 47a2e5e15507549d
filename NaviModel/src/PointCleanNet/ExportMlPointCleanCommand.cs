/*
 * Exports a survey's points for an external point-cleaning model. Every point's east, north and
 * depth values and its rejection flag are read, and the coordinates are normalised into a shared
 * 0..100 box. The result is written to <base>.xyz as one "e n depth" line per point and to
 * <base>.outliers as a matching 1 or 0 line per point. Both files follow the read order, so line k
 * of each file describes the same point. Each phase reports progress through OnProgressChanged.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NaviModel.PointCleanNet
{
    public class ExportMlPointCleanCommand : Alvetro.Utils.Command
    {
        private DBSurvey _dbSurvey;
        private string _baseFile;
        private const string _infoString = "Exporting ML Point Clean";

        public ExportMlPointCleanCommand(DBSurvey sur, string baseFile) : base("Export ML Points Point Clean")
        {
            _dbSurvey = sur;
            _baseFile = baseFile;
        }

        public override void Execute()
        {
            List<double> eList = new List<double>();
            List<double> nList = new List<double>();
            List<double> depthList = new List<double>();
            List<bool> outliersList = new List<bool>();

            // Take all the points from DBSurvey object
            try
            {
                // A failure while reading is printed to the console, and the export continues with
                // the points read so far. If no point was read, Max on the empty list throws.
                int count = 0;
                var iterator = _dbSurvey.tree.db.pointDB.iteratePoints(null);
                foreach (var batch in iterator)
                {
                    foreach (var record in batch)
                    {
                        eList.Add(record.E_cm);
                        nList.Add(record.N_cm);
                        depthList.Add(record.depth_cm);
                        outliersList.Add(record.IsRejected);
                    }
                    count++;
                    OnProgressChanged((double)count / (double)batch.Count, $"{_infoString}: Reading DTM file to xyz");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Find max values of each column
            var eMax = eList.Max();
            var nMax = nList.Max();
            var depthMax = depthList.Max();
            var eMin = eList.Min();
            var nMin = nList.Min();
            var dMin = depthList.Min();

            double rangeE = eMax - eMin;
            double rangeN = nMax - nMin;
            double rangeDepth = depthMax - dMin;
            // Every axis is shifted to start at 0 and divided by the single largest range, which
            // keeps the cloud's proportions. With E spanning 1000..3000, N 500..1500 and depth
            // 0..400, rangeMax is 2000, so after the later factor of 100, E 2000 maps to 50, N
            // 1500 to 50 and depth 400 to 20. If all points coincide, rangeMax is 0 and the
            // coordinates become NaN.
            var rangeMax = new List<double> { rangeE, rangeN, rangeDepth }.Max();

            // Normalise the data
            List<double> eListNormalised = eList.Select(d => (d - eMin) / rangeMax).ToList();
            List<double> nListNormalised = nList.Select(d => (d - nMin) / rangeMax).ToList();
            List<double> depthListNormalised = depthList.Select(d => (d - dMin) / rangeMax).ToList();

            using (var xyzFileWriter = new StreamWriter(_baseFile + ".xyz"))
            {
                for (int i = 0; i < eList.Count; i++)
                {
                    double normalisedE = eListNormalised[i] * 100;
                    double normalisedN = nListNormalised[i] * 100;
                    double normalisedDepth = depthListNormalised[i] * 100;

                    // Write to the file
                    var line = $"{normalisedE.ToString("0.000000", CultureInfo.InvariantCulture)} " +
                               $"{normalisedN.ToString("0.000000", CultureInfo.InvariantCulture)} " +
                               $"{normalisedDepth.ToString("0.000000", CultureInfo.InvariantCulture)}";

                    // Six decimals in the invariant culture keep '.' as the decimal separator
                    // whatever the machine's locale.
                    xyzFileWriter.WriteLine(line);
                    OnProgressChanged((double)i / (double)eList.Count, $"{_infoString}: Writing normalised .xyz file");
                }
            }

            using (var outlierFileWriter = new StreamWriter(_baseFile + ".outliers"))
            {
                int j = 0;
                // Each flag becomes 1.000000 for a rejected point and 0.000000 otherwise.
                IEnumerable<string> outlierStrings = outliersList.Select(r => Convert.ToDouble(r).ToString("0.000000", CultureInfo.InvariantCulture));
                foreach (var outlier in outlierStrings)
                {
                    outlierFileWriter.WriteLine(outlier);
                    OnProgressChanged((double)j / (double)outliersList.Count, $"{_infoString}: Writing .outliers file");
                    j++;
                }
            }
        }
    }
}
