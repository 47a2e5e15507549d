/*
 * Reads image metadata with the MetadataExtractor library to get a GPS position, a flat map of tag
 * names to descriptions, and a capture timestamp. Each public method first checks that the file
 * exists. If it does not, it queues an error log through GlobalSingleton.MF_BeginInvoke and
 * returns a fallback value. Otherwise it reads the file's metadata directories afresh, so the
 * methods share no state and can be called in any order.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NaviModel
{
    public static class EMetadataExtractor
    {
        /// <summary>
        /// Scans the GPS directory's tags for the first exact name match and returns its
        /// description. It returns an empty string when the tag is absent, which the caller treats
        /// as missing.
        /// </summary>
        private static string GetTagDescription(MetadataExtractor.Formats.Exif.GpsDirectory directory, string name)
        {
            foreach (var tag in directory.Tags)
            {
                if (tag.Name == name)
                    return tag.Description;
            }
            return "";
        }

        public static EVector3D GetGpsPositionFromFile(string filepath)
        {

            // Returned unchanged when the file is missing or holds no GPS directory, or when
            // getPosition yields null.
            EVector3D ret = new EVector3D();
            if(!File.Exists(filepath))
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Could not find filepath: " + filepath + ". GPS position will result to 0,0,0");
                }));
                return ret;
            }
            // Only the first GPS directory is used.
            var gpsDir = ImageMetadataReader.ReadMetadata(filepath)
                .OfType<MetadataExtractor.Formats.Exif.GpsDirectory>().FirstOrDefault();
            if (gpsDir!=null)
            {
                EVector2D gps2d = new EVector2D();
                string alt = GetTagDescription(gpsDir, "GPS Altitude");
                double gpsAlt = 0;
                MetadataExtractor.GeoLocation loc = gpsDir.GetGeoLocation();
                // A geolocation and a non-blank altitude are both required. Without either, gps2d
                // stays freshly constructed and gpsAlt stays 0, and the result is still built from
                // those values.
                if (loc != null && !String.IsNullOrWhiteSpace(alt))
                {
                    // Latitude and longitude are turned back into degrees-minutes-seconds text and
                    // passed to NMGeoTif.getPosition in a one-entry dictionary under the key GPS
                    // Position.
                    gps2d = NMGeoTif.getPosition(new Dictionary<string,string> { { "GPS Position", GeoLocation.DecimalToDegreesMinutesSecondsString(loc.Latitude) + ", " + GeoLocation.DecimalToDegreesMinutesSecondsString(loc.Longitude) } }  );
                    EUtil.Parse(alt, ref gpsAlt, 1.0);
                }
                // Guards against getPosition returning null.
                if (gps2d == null)
                    return ret;
                // Every component, altitude included, goes through GetXYValueInMeter and the
                // vector is then scaled by 100. For example, a converted value of 2.5 becomes 250.
                ret = new EVector3D(GlobalUnitScheme.GetXYValueInMeter(gps2d.x), GlobalUnitScheme.GetXYValueInMeter(gps2d.y), GlobalUnitScheme.GetXYValueInMeter(gpsAlt)) * 100.0;

            }

            return ret;
        }
        /// <summary>
        /// Merges the tags of all directories into one dictionary. It returns null for a missing
        /// file and an empty dictionary when there are no tags.
        /// </summary>
        public static Dictionary<string, string> GetKeyValuePairs(string filepath)
        {
            if (!File.Exists(filepath))
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Could not find filepath: " + filepath);
                }));
                return null;
            }

            Dictionary<string, string> ret = new Dictionary<string, string> { };
            var metadataoriginal = ImageMetadataReader.ReadMetadata(filepath);
            // Make a dictionary from the array
            foreach (var directory in metadataoriginal)
            {
                // Each directory stores values in tags just like an EXIF tool
                foreach (var tag in directory.Tags)
                {
                    // When two directories share a tag name, the first directory's description is
                    // kept and later duplicates are skipped, which avoids the exception Add would
                    // throw.
                    if (!ret.ContainsKey(tag.Name))
                        ret.Add(tag.Name, tag.Description);
                }
            }

            return ret;
        }

        /// <summary>
        /// Tries three sources in order: IFD0 Date/Time, then SubIFD Date/Time Original, then
        /// thumbnail Date/Time, and returns the first value that parses. A missing file returns new
        /// DateTime(), which equals DateTime.MinValue, so callers cannot tell it from a file with
        /// no date.
        /// </summary>
        public static DateTime GetDateTime(string filepath)
        {
            if (!File.Exists(filepath))
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Could not find filepath: " + filepath + ". DateTime will be wrong");
                }));
                return new DateTime();
            }

            var metadataoriginal = ImageMetadataReader.ReadMetadata(filepath);

            var exifTags = metadataoriginal.OfType<ExifIfd0Directory>().FirstOrDefault();
            if (exifTags != null)
                foreach (var tag in exifTags.Tags)
                {
                    if (tag.Name == "Date/Time")
                    {
                        try
                        {
                            // Parsing requires exactly yyyy:MM:dd HH:mm:ss in the invariant
                            // culture. Any other form throws, the exception is swallowed, and the
                            // search goes on to the next tag or directory.
                            DateTime retDat = DateTime.ParseExact(tag.Description, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                            
                                return retDat;
                        }
                        catch(Exception e)
                        {
                        }
                    }
                }

            var exifTags2 = metadataoriginal.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            if (exifTags2 != null)
                foreach (var tag in exifTags2.Tags)
                {
                    if (tag.Name == "Date/Time Original")
                    {
                        try
                        {
                            DateTime retDat = DateTime.ParseExact(tag.Description, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                            
                           
                            return retDat ;
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }


            var exifTags1 = metadataoriginal.OfType<ExifThumbnailDirectory>().FirstOrDefault();
            if (exifTags1 != null)
                foreach (var tag in exifTags1.Tags)
                {
                    if (tag.Name == "Date/Time")
                    {
                        try
                        {
                            DateTime retDat = DateTime.ParseExact(tag.Description, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);

                            return retDat;
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }

            // None of the three directories held a parsable timestamp.
            return DateTime.MinValue;
        }
    }
}
