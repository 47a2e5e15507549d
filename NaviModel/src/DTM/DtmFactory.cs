/*
 * Chooses a cell-size guesser for a survey source. An empty name or a missing file gives null.
 * Names with either of the two URL prefixes, and files with unknown extensions, get
 * autoCellSizeGuess2, while .bag, .tif and .tiff files get the raster guesser.
 */
using System.IO;
using Alvetro.DBIO;

namespace NaviModel.DTM
{
    public class DtmFactory
    {  
        public static IAutoCellSizeGuess CreateAutoCellSizeGuess(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            // The URL checks come before File.Exists because these names are not paths on disk and
            // would otherwise return null.
            if (IsNaviEditURL(fileName))
            {
                return new autoCellSizeGuess2(fileName);
            }
            if (IsHipsURL(fileName))
            {
                return new autoCellSizeGuess2(fileName);
            }
            if (!File.Exists(fileName))
            {
                return null;
            }
            // Lower-casing makes the extension match case-insensitive, so "Survey.TIF" gets the
            // raster guesser.
            string ext = Path.GetExtension(fileName)?.ToLower();
            switch (ext)
            {
                case ".bag":
                case ".tif":
                case ".tiff":
                    return new SurveyReaderRasterAutoGuessCellsize(fileName);
                default:
                    return new autoCellSizeGuess2(fileName);
            }
        }
        
        private static bool IsNaviEditURL(string url)
        {
            return url.StartsWith("naviedit://", true, System.Globalization.CultureInfo.InvariantCulture);
        }
        
        private static bool IsHipsURL(string url)
        {
            return url.StartsWith("hips://", true, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
