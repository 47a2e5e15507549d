/*
 * Checks a NaviModel database against a limit on deleted points. The command XML gives the
 * database path and the allowed deleted percentage, statistics are collected over the whole model,
 * and counts and percentages are logged. An exception is thrown when the deleted share is over the
 * limit, while an empty model is only logged and passes.
 */
using System;

namespace NaviModel
{
    public class command_rejectfraction
    {
        public static void execute(string xml_file)
        {
            //parameters
            var pq2 = new ConsoleProgress();
            rejectfraction_parameters p = getParameters_rejectfraction(xml_file);
            veryfyInput(p);

            //compute
            Alvetro.Common.DTM.NaviModelBaseDB db = DbFactory.opendb(p.dbfile);
            StatsFinder sf = new StatsFinder();
            sf.wCollectStatistics(db, pq2.onProgress);
            StatsFinder.Totals t = sf.getTotals();
            // Stopping here also keeps the percentage divisions below from dividing by zero.
            if (t.total <= 0)
            {
                Alvetro.Utils.Log.message("stats:No points in model");
                return;
            }

            // Percentages are truncated to whole numbers, e.g. 1 deleted of 3 gives 33; total_pct
            // is 100 by construction.
            int total_pct = (int)(100 * t.total / t.total);
            int accepted_pct = (int)(100 * t.accepted / t.total);
            int rejected_pct = (int)(100 * t.rejected / t.total);
            int deleted_pct = (int)(100 * t.deleted / t.total);
            int filtered_pct = (int)(100 * t.filtered / t.total);

            Alvetro.Utils.Log.message("stats:" + System.IO.Path.GetFileName(p.dbfile));
            Alvetro.Utils.Log.message("stats:Total=" + t.total.ToString() + " (" + total_pct.ToString() + "%)");
            Alvetro.Utils.Log.message("stats:Accepted=" + t.accepted.ToString() + " (" + accepted_pct.ToString() + "%)");
            Alvetro.Utils.Log.message("stats:Rejected=" + t.rejected.ToString() + " (" + rejected_pct.ToString() + "%)");
            Alvetro.Utils.Log.message("stats:Deleted=" + t.deleted.ToString() + " (" + deleted_pct.ToString() + "%)");
            Alvetro.Utils.Log.message("stats:Filtered=" + t.filtered.ToString() + " (" + filtered_pct.ToString() + "%)");
            int MaxPctDeleted = (int)Math.Round(p.MaxAllowedPercentageDeleted_pct);
            string text = deleted_pct.ToString() + "% is deleted, max allowed is " + MaxPctDeleted.ToString() + "%";
            // The truncated deleted percentage is compared with the limit rounded by Math.Round,
            // which rounds halves to even: a limit of 2.5 becomes 2, so 2.9% deleted (truncated to
            // 2) still passes.
            if (deleted_pct > (int)Math.Round(p.MaxAllowedPercentageDeleted_pct))
            {
                throw (new Exception("Requirement not met, " + text));
            }
            else
            {
                Alvetro.Utils.Log.message("stats:Requirement was met, " + text);
            }
        }

        private static void veryfyInput(rejectfraction_parameters p)
        {
            if (!System.IO.File.Exists(p.dbfile))
                throw new Exception("NaviModel dbfile " + p.dbfile + " does not exist");
        }

        class rejectfraction_parameters
        {
            public string dbfile;
            public double MaxAllowedPercentageDeleted_pct;
        }

        /// <summary>
        /// A missing element or attribute, or an unreadable file, is rethrown with the command file
        /// name added.
        /// </summary>
        static rejectfraction_parameters getParameters_rejectfraction(string xml_file)
        {
            try
            {
                rejectfraction_parameters p = new rejectfraction_parameters();
                var xml = System.Xml.Linq.XDocument.Load(
                            xml_file
                            );
                var input = XElementExtensions.getElement(xml.Root, "Input", true);
                p.dbfile = XElementExtensions.getAttributeString(input, "dbfile");
                p.MaxAllowedPercentageDeleted_pct = XElementExtensions.getAttributeDouble(input, "MaxAllowedPercentageDeleted_pct");
                return p;
            }
            catch (Exception ex)
            {
                throw (new Exception("Couldn't parse command file " + xml_file + ", " + ex.Message));
            }
        }
    }
}
