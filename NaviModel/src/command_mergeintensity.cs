/*
 * Merges intensity data in a database: it reads the dbfile parameter, opens the database and runs
 * IntensityMerger with console progress.
 */
using Alvetro.Common.DTM;
using Alvetro.Utils;

namespace NaviModel
{
    public class command_mergeintensity
    {
        class mergeintensity_parameters
        {            
            public string dbfile = string.Empty;
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = CommandUtil.getParameters<mergeintensity_parameters>(xml_file, "MergeIntensity");
            CommandUtil.LogParameters(p);
            veryfyInput(p);

            var db = DbFactory.opendb(p.dbfile);            
            
            // The merger works on the opened database directly, and the command writes no separate
            // output file.
            IntensityMerger im = new IntensityMerger(db);            
            im.execute(progress.onProgress);
        }

        private static void onMergeIntensityDone(IntensityMerger obj)
        {
            
        }

        private static void veryfyInput(mergeintensity_parameters p)
        {
            
        }
    }
}
