/*
 * Compares each block of a database with the average surface of its neighbours and logs one
 * statistics line per block. The parameter file only needs an Input element with a dbfile
 * attribute. LevelCheckStatistics collects the per-block differences, and execute turns each into
 * a signed value with an above or below label.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.IO;
using System.Xml.Linq;

namespace NaviModel
{
    public class command_levelcheck
    {
        class levelcheck_parameters
        {
            public string dbfile;
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = getParameters_levelcheck(xml_file);
            veryfyInput(p);

            var db = DbFactory.opendb(p.dbfile);

            LevelCheckStatistics lcs = new LevelCheckStatistics();
            
            lcs.collecStats(db, progress.onProgress);

            Log.message("stats:" + Path.GetFileName(lcs.dbfile) + " table of differences to average surface of neighbors");
            foreach (var bs in lcs.statsMap)
            {
                LevelCheckStatistics.BlockStats blockstats = bs.Value;
                double spread = blockstats.averageDifferenceToAverage;

                // A negative difference is reported as "above" with a minus sign and a positive
                // one as "below" with a plus sign, e.g. -250 becomes "-" plus the formatted 2.5,
                // then ";above".
                string aboveOrBelow = spread < 0 ? "above" : "below";
                string plusOrMinus = spread < 0 ? "-" : "+";

                // The stored difference is scaled by 0.01 and formatted with the Z unit; the sign
                // is added separately, so only the absolute value is formatted.
                string spreadString = EUtil.FormatWithZUnit(Math.Abs(spread * 0.01), true);
                Log.message("stats:" + blockstats.name + ";"+ plusOrMinus + spreadString + ";" + aboveOrBelow);
            }
        }

        private static levelcheck_parameters getParameters_levelcheck(string xml_file)
        {
            if (File.Exists(xml_file) == false)
                throw new Exception("Parameters file " + xml_file + " does not exist");

            // Any failure while loading or reading the XML is replaced by one generic parse error
            // naming the file.
            try
            {
                levelcheck_parameters p = new levelcheck_parameters();

                XDocument doc = XDocument.Load(xml_file);
                var input = doc.Root.getElement("Input",true);
                p.dbfile = input.getAttributeString("dbfile");
                return p;
            }
            catch (System.Exception)
            {
                throw new Exception("Couldn't parse command file: " + xml_file);
            }
        }
        private static void veryfyInput(levelcheck_parameters p)
        {
            if (File.Exists(p.dbfile) == false)
            {
                throw new System.Exception("NaviModel dbfile " + p.dbfile + " does not exist");
            }
        }

    }
}
