using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NaviModel.Pictures
{
    /// <summary>
    /// The poses the pictures were taken at, read from "alignments.txt" in the pictures folder. No file
    /// shows a layout; this one is the program's own: one line per picture, "file name" then easting,
    /// northing and height in metres and heading, pitch and roll in degrees, separated by tabs.
    /// </summary>
    public class PictureAlignments
    {
        private readonly Dictionary<string, double[]> poses = new Dictionary<string, double[]>();

        public PictureAlignments(string picturesFolder)
        {
            var fn = Path.Combine(picturesFolder, "alignments.txt");
            if (!File.Exists(fn))
                return;
            foreach (var parts in File.ReadAllLines(fn).Select(l => l.Split('\t')).Where(p => p.Length == 7))
                poses[parts[0]] = parts.Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>East, north, height [m], heading, pitch, roll [deg] of the picture; false when it has no pose.</summary>
        public bool TryGetPose(string simpleName, out double[] pose) => poses.TryGetValue(simpleName, out pose);
    }
}
