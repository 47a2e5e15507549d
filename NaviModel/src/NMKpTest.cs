using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel.Runline;

namespace NaviModel
{
    /// <summary>
    /// The position-to-KP test: a "runline file.kptest.txt" (made by the runline's "Position2KP test";
    /// "East, North, KP, DOL" rows) is checked against the runlines of that runline file in the project:
    /// each position is converted again and the largest KP and DOL deviations are logged per runline.
    /// </summary>
    public static class NMKpTest
    {
        private const string Extension = ".kptest.txt";

        /// <summary>False when the file is not a KP test file; true when it was (the result is in the log).</summary>
        public static bool readFile(string file)
        {
            if (!file.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
                return false;
            string runlineFile = file.Substring(0, file.Length - Extension.Length);
            var containers = GlobalSingleton.DataModel.getSelectables<NMRunlineContainer>()
                .Where(c => string.Equals(c.selFileInfo.filepath, runlineFile, StringComparison.OrdinalIgnoreCase)).ToList();
            if (containers.Count == 0)
            {
                GlobalSingleton.LogError("KP test " + Path.GetFileName(file) + ": load the runline " + runlineFile + " first");
                return true;
            }
            var rows = File.ReadAllLines(file).Skip(1)
                .Select(l => l.Split(',').Select(v => double.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray())
                .Where(v => v.Length == 4).ToList();
            foreach (var rln in containers.SelectMany(c => c.getSelectables<NMRunline>()))
            {
                double maxKp = 0, maxDol = 0;
                foreach (var v in rows)
                {
                    var p = new EVector2D(v[0], v[1]);
                    maxKp = Math.Max(maxKp, Math.Abs(rln.PositionToKp(p) - v[2]));
                    maxDol = Math.Max(maxDol, Math.Abs(rln.PositionToDol(p) - v[3]));
                }
                GlobalSingleton.LogMessage($"KP test {rln.EModel.Name}: {rows.Count} positions, largest KP deviation {maxKp.ToString("F6", CultureInfo.InvariantCulture)} km, largest DOL deviation {maxDol.ToString("F4", CultureInfo.InvariantCulture)} m");
            }
            return true;
        }
    }
}
