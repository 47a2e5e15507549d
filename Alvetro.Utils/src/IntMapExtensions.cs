/*
 * Writes an IntMap to a text file with one line per row y. Each cell is written as its value, or
 * "-" for int.MinValue, passed through rightAlign(5) and preceded by a space.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Alvetro.Utils
{
    public static class IntMapExtensions
    {
        public static void save(this IntMap map,string fn)
        {
            // One builder serves every row and is cleared at the start of each row.
            StringBuilder line = new StringBuilder();
            var list = new List<string>();
            for(int y = 0; y < map.h; y++)
            {
                line.Clear();
                for (int x = 0; x < map.w; x++)
                {
                    var pix = map.getPixel(x, y);
                    string a = pix != int.MinValue ? pix.ToString() : "-";
                    line.Append(' ');
                    line.Append(a.rightAlign(5));
                }
                list.Add(line.ToString());
            }
            File.WriteAllLines(fn, list);
        }
    }
}
