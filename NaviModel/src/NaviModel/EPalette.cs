using System.Collections.Generic;
using System.IO;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>A palette's colours (ARGB ints) as given, read from a .pal file: one colour per line (NMPalette.save writes it).</summary>
    public class EPalette
    {
        int[] colors = new int[0];

        public void SetColors(int[] vals)
        {
            colors = (int[])vals.Clone();
        }

        public int[] GetOrgColors()
        {
            return colors;
        }

        /// <summary>Null when the file cannot be read, holds no colour or has a line that is no colour.</summary>
        public static EPalette fromFile(string path)
        {
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch (IOException) { return null; }
            catch (System.UnauthorizedAccessException) { return null; }
            var list = new List<int>();
            foreach (var l in lines)
            {
                if (l.Trim().Length == 0)
                    continue;
                int rgb = 0;
                if (!EUtil.ParseColor(l.Trim(), ref rgb))
                    return null;
                list.Add(rgb);
            }
            if (list.Count == 0)
                return null;
            var p = new EPalette();
            p.colors = list.ToArray();
            return p;
        }
    }
}
