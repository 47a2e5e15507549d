using System;
using System.IO;

namespace Alvetro.MGeodesy
{
    /// <summary>
    /// Class for Reading and writing Geodesi stuff to/from files
    /// </summary>
    public static class FileGeodesy
    {
        /// <summary>
        /// writes a proj file for a given geotiff file with a reference system.
        /// the .prj file is named geotifffn with extention changed to "prj"
        /// </summary>
        /// <param name="geotifffn">the geotiff file to use</param>
        /// <param name="gc">given geodesycalc with reference system</param>
        /// <returns>true if success</returns>
        public static bool writePrj(string geotifffn, SimpleGeodesy gc)
        {
            if (gc == null)
                return false;
            try
            {
                string folder = Path.GetDirectoryName(geotifffn);
                string filenameWithoutExt = Path.GetFileNameWithoutExtension(geotifffn);

                // A path with no directory part yields a null folder, so the file is written
                // relative to the working directory.
                string prjfn = Path.Combine(folder ?? "", filenameWithoutExt + ".prj");
                string prjs = gc.ToPrj();
                StreamWriter sw = new StreamWriter(prjfn);
                sw.WriteLine(prjs);
                sw.Close();
                return true;
            }
            catch (Exception)
            {
            }
            return false; // dont care

        }

        /// <summary>
        /// hack to write out a proj file for UTMs.
        /// a more general approach will be to implemnet the datum and ref system
        /// reporting to create a prj in all cases, and not just by this slightly 
        /// aad hack.
        /// </summary>
        static bool write_prj_hack(string prjfn, Alvetro.MGeodesy.Definitions.GeodesyCalculator gc)
        {
           
            var rs = gc.getReferenceSystem();
            var datum = rs.datum;
            var projid = rs.projection.ID;

            // Datum IDs 6326 and 6230 are compared as the only two datums handled; any other datum
            // makes this method return false without writing anything.
            bool isWGS84 = datum.ID == 6326;
            bool isED50  = datum.ID == 6230;
            // Projection IDs 16001-16060 are treated as north zones 1-60 and 16101-16160 as south
            // zones 1-60; getUTMparameters uses the same ranges.
            bool isUTM = 16001 <= projid && projid <= 16060 || 16101 <= projid && projid <= 16160;

            string prj = null;
            if (isWGS84 && isUTM)
                prj = get_prj_hack_wgs84(rs);

            if (isED50 && isUTM)
                prj = get_prj_hack_ed50(rs);

            if (prj == null)
                return false;

           
            StreamWriter sw = new StreamWriter(prjfn);
            sw.WriteLine(prj);
            sw.Close();
            return true;

        }

        static string get_prj_hack_wgs84(Definitions.ReferenceSystem rs)
        {
            // The template is written for zone 32N, and '|' stands in for a double quote so the
            // literal needs no escaping. insertZone replaces these exact substrings, so editing
            // the template text breaks the replacement.
            string wkt = "PROJCS[|WGS_1984_UTM_Zone_32N|,GEOGCS[|GCS_WGS_1984|,DATUM[|D_WGS_1984|,SPHEROID[|WGS_1984|,6378137.0,298.257223563]],PRIMEM[|Greenwich|,0.0],UNIT[|Degree|,0.0174532925199433]],PROJECTION[|Transverse_Mercator|],PARAMETER[|False_Easting|,500000.0],PARAMETER[|False_Northing|,0.0],PARAMETER[|Central_Meridian|,9.0],PARAMETER[|Scale_Factor|,0.9996],PARAMETER[|Latitude_Of_Origin|,0.0],UNIT[|Meter|,1.0]]";

            wkt = insertZone(rs, wkt);

			return wkt;
        }

        static string get_prj_hack_ed50(Definitions.ReferenceSystem rs)
        {

            // hack hack hack for ED50. cf wkt from spatial ref
            string wkt = "PROJCS[|ED_1950_UTM_Zone_32N|,GEOGCS[|GCS_European_1950|,DATUM[|D_European_1950|,SPHEROID[|International_1924|,6378388.0,297.0]],PRIMEM[|Greenwich|,0.0],UNIT[|Degree|,0.0174532925199433]],PROJECTION[|Transverse_Mercator|],PARAMETER[|False_Easting|,500000.0],PARAMETER[|False_Northing|,0.0],PARAMETER[|Central_Meridian|,9.0],PARAMETER[|Scale_Factor|,0.9996],PARAMETER[|Latitude_Of_Origin|,0.0],UNIT[|Meter|,1.0]]";

            wkt = insertZone(rs, wkt);

            return wkt;
        }

        static string insertZone(Definitions.ReferenceSystem rs, string prjTemplate)
        {
            int zone; string nsIndicator; int falseNorthing; double centralMeridian;
            getUTMparameters(rs, out zone, out nsIndicator, out falseNorthing, out centralMeridian);
            var zonestring = zone + nsIndicator;
            var cmstring = "|Central_Meridian|," + centralMeridian.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            var fnstring = "|False_Northing|," + falseNorthing.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);

            // Every occurrence of "32N" is replaced, not only the one in the name, so any other
            // "32N" substring added to the template would change too.
            prjTemplate = prjTemplate.Replace("32N", zonestring);
            prjTemplate = prjTemplate.Replace("|Central_Meridian|,9.0", cmstring);
            prjTemplate = prjTemplate.Replace("|False_Northing|,0.0", fnstring);
            // Quotes are restored last, because the earlier searches match on the '|' form.
            prjTemplate = prjTemplate.Replace("|", "\"");
            return prjTemplate;

        }

        static void getUTMparameters(Definitions.ReferenceSystem rs, out int zone, out string nsIndicator,
                                     out int falseNorthing, out double centralMeridian)
        {
            // http://spatialreference.org/ref/epsg/31467/esriwkt/    
            int projid = rs.projection.ID;
            zone = 32;
            nsIndicator = "N";
            falseNorthing = 0;
            if (16001 <= projid && projid <= 16060)
            {
                // north sone
                zone = projid - 16000;
                nsIndicator = "N";
                falseNorthing = 0;
            }
            if (16101 <= projid && projid <= 16160)
            {
                // south zone
                zone = projid - 16100;
                nsIndicator = "S";
                falseNorthing = 10000000;
            }
            // UTM zones are 6 degrees wide, and zone 32 is centred on 9 degrees. For example, zone
            // 33 gives 15.0 and zone 1 gives -177.0. IDs outside both ranges keep the zone 32N
            // defaults.
            centralMeridian = 9.0 + (zone - 32) * 6;
        }
    }
}
