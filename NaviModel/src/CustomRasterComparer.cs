/*
 * Compares two raster files and returns a text description of the first difference found, or null
 * when none is found; it can also write one raster's information report to a text file.
 * compareraster checks the driver name, then the band count, and then compares the information
 * reports of both rasters line by line through CompareRasterInfoByLines. It skips that report
 * comparison when every band is all NaN in both rasters. makeInfo wraps makeRasterInfo so that any
 * exception is returned as an error string instead of escaping.
 */
using Alvetro.GDAL.Raster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public class CustomRasterComparer
    {
        /// <summary>
        /// Returns null when the rasters match and a message naming both paths otherwise; the
        /// checks run from cheapest to most expensive and stop at the first difference.
        /// </summary>
        public static string compareraster(string s1, string s2)
        {
            RasterFacade r1 = new RasterFacade(s1);
            RasterFacade r2 = new RasterFacade(s2);
            if (String.Compare(r1.RasterDriverName, r2.RasterDriverName, StringComparison.InvariantCulture) != 0)
            {
                return "Raster type mismatch: "+s1+"("+r1.RasterDriverName+"); "+s2+"("+r2.RasterDriverName+")";
            }
            if (r1.RasterBandCount != r2.RasterBandCount)
            {
                return "Band mismatch in band count: "+s1+"="+r1.RasterBandCount.ToString()+"; "+s2+"="+r2.RasterBandCount.ToString();
            }


            //Do not perform metadata comparison if all bands have only NAN values
            List<int> nanList = new List<int>();
      

            // Bands are numbered from 1. A band joins nanList only when min, max, mean and
            // standard deviation are all NaN in both rasters, so a band that is empty in just one
            // raster still leads to the report comparison.
            for (int r = 1; r <= r1.RasterBandCount; r++)
            {
                var info = r1.RasterBandStatistics(r);
                var info2 = r2.RasterBandStatistics(r);
                if (double.IsNaN(info.MaxValue) && double.IsNaN(info2.MaxValue) 
                    && double.IsNaN(info.MinValue) && double.IsNaN(info2.MinValue)
                    && double.IsNaN(info.Mean) && double.IsNaN(info2.Mean) 
                    && double.IsNaN(info.Std) && double.IsNaN(info2.Std))
                {
                    nanList.Add(r);
                }   
            }

            // With zero bands the list is also empty, so the counts are equal and the report
            // comparison is skipped as well.
            if (nanList.Count == r1.RasterBandCount) {
                //do nothing, the rasters have no valid values
            }
            else
            {
                //metadata comparison
                ArgumentOptions argumentsArray = new ArgumentOptions();
                // Both reports use the same switches: statistics, computed min/max and checksums
                // are included, while metadata, colour tables and attribute tables are left out,
                // so differences in those parts are not reported.
                argumentsArray.addOption("-stats");
                argumentsArray.addOption("-mm");
                argumentsArray.addOption("-nomd");
                argumentsArray.addOption("-noct");
                argumentsArray.addOption("-norat");
                argumentsArray.addOption("-checksum");
                string strArgument = r1.GetRasterInformation(argumentsArray);
                string strArgument2 = r2.GetRasterInformation(argumentsArray);
                string name = null;

                if (CompareRasterInfoByLines(strArgument, strArgument2, out name) != 0)
                {
                    return "Mismatch in raster information: " + name;
                }
            }
            

            return null;
        }

        /// <summary>
        /// Returns 0 when every line matches, -1 when the line counts differ, and otherwise the
        /// index of the first differing line, with errorMessage describing the difference.
        /// </summary>
        private static int CompareRasterInfoByLines(string s1, string s2, out string errorMessage)
        {
            errorMessage = string.Empty;
            // Splitting on both separators and removing empty entries ignores blank lines; any
            // leftover whitespace is removed by the Trim calls in the comparison.
            string[] lines1 = s1.Split(new string[2]
            {
                "\n", Environment.NewLine
            }, StringSplitOptions.RemoveEmptyEntries);
            string[] lines2 = s2.Split(new string[2]
            {
                "\n", Environment.NewLine
            }, StringSplitOptions.RemoveEmptyEntries);
            if (lines1.Length != lines2.Length)
            {
                errorMessage = $"Raster compare mismatch in raster info line count: {lines1.Length} != {lines2.Length}";
                return -1;
            }

            // ccc counts the lines passed so far and is the number shown in the mismatch message.
            int ccc = 0;
            int ccc1 = lines1.Length;
            for (int i = 0; i < ccc1; i++)
            {

                // Lines beginning with "file", in any case, are skipped without comparing, so the
                // differing file paths of the two rasters do not count as a mismatch.
                if (lines1[i].ToLowerInvariant().StartsWith("file"))
                {
                    ccc++;
                }
                
                else if (string.Compare(lines1[i].Trim(), lines2[i].Trim(), StringComparison.InvariantCulture) != 0)
                {
                    errorMessage = "Raster compare mismatch at line " + ccc.ToString() + ": " + lines1[i] + "\n differ from:\n " + lines2[i];
                    return i;
                }
                else
                {
                    ccc++;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns null on success; any exception from opening, reporting or writing becomes a
        /// message naming the source.
        /// </summary>
        public static string makeInfo(string source, string target)
        {
            try
            {
                return makeRasterInfo(source, target);
            }
            catch (Exception e)
            {
                return
                    "Raster information error(" + source +"): " + e.Message;
            }
        }

        /// <summary>
        /// Uses the same switches as compareraster, writes the report to target, then reads it back
        /// and drops the line at index 1. A report with fewer than two lines makes RemoveAt throw,
        /// and makeInfo turns that into an error string.
        /// </summary>
        private static string makeRasterInfo(string source, string target)
        {
            RasterFacade ras3 = new RasterFacade(source);
            ArgumentOptions argumentsArray2 = new ArgumentOptions();
            argumentsArray2.addOption("-stats");
            argumentsArray2.addOption("-mm");
            argumentsArray2.addOption("-nomd");
            argumentsArray2.addOption("-noct");
            argumentsArray2.addOption("-norat");
            argumentsArray2.addOption("-checksum");
            string strArgument = ras3.GetRasterInformation(argumentsArray2);
            System.IO.File.WriteAllText(target, strArgument);

            var lines = System.IO.File.ReadAllLines(target).ToList();
            lines.RemoveAt(1);
            System.IO.File.WriteAllLines(target, lines);

            return null;
        }
    }
}
