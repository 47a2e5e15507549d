/*
 * Tests whether a number lies in any of the ranges written in a text, read as pairs of bounds.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Text;

namespace NaviModel.Dashboard
{
    class RangeFinder
    {
        public static bool matchesRange(double d, string range)
        {
            var list = getranges(range);
            // Bounds come in pairs and each is inclusive; a trailing unpaired value is ignored.
            for (int i = 1; i < list.Count; i += 2)
            {
                double left = list[i-1];
                double right = list[i];
                if (left <= d && d <= right)
                    return true;

            }
            return false;
        }
        static List<double> getranges(string s)
        {
            double infi = 99999999999e1;
            // ".." becomes a very large number. When it lands at the start of a pair it is negated
            // below, so "..10" means everything up to 10 and "5.." means 5 and up.
            s = s.Replace("..", " " + infi.ToString() + " ");
            var sb = new StringBuilder();
            foreach(var v in s)
            {
                // Digits, minus signs and points are kept, and a comma turns into a decimal point,
                // so "2,5" reads as 2.5. Every other character separates numbers.
                if (v == '-' || v == '.' || v.isDigit())
                    sb.Append(v);
                else if (v == ',')
                    sb.Append('.');
                else
                    sb.Append(' ');
            }
            var list = Geometry.parseLine(sb.ToString(), 1);
            for (int i = 0; i < list.Count; i += 2)
            {
                if (list[i] == infi)
                    list[i] = -list[i];
            }

            return list;
        }
    }
}
