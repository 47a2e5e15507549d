using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;

namespace Alvetro.Utils
{
    /// <summary>Small helpers on framework types that the library's files call as extensions.</summary>
    public static partial class CollectionExtensions
    {
        /// <summary>Rows of cells as a [row, column] array; short rows leave null cells.</summary>
        public static T[,] To2DArray<T>(this List<List<T>> rows)
        {
            int cols = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
            var res = new T[rows.Count, cols];
            for (int i = 0; i < rows.Count; i++)
                for (int j = 0; j < rows[i].Count; j++)
                    res[i, j] = rows[i][j];
            return res;
        }

        /// <summary>The text padded on the left to width characters.</summary>
        public static string rightAlign(this string s, int width)
        {
            return (s ?? "").PadLeft(width);
        }

        /// <summary>The assembly's types; when some cannot be loaded, the ones that can.</summary>
        public static Type[] GetTypesSafe(this Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>The reader's result as text lines: the column names, then one line per row, cells separated by tabs.</summary>
        public static IEnumerable<string> GetSQLTable(this SqlDataReader dr)
        {
            yield return string.Join("\t", Enumerable.Range(0, dr.FieldCount).Select(dr.GetName));
            while (dr.Read())
                yield return string.Join("\t", Enumerable.Range(0, dr.FieldCount).Select(i => dr.IsDBNull(i) ? "" : Convert.ToString(dr.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>Fills the rectangle with corners rounded by radius pixels.</summary>
        public static void FillRectangleRounded(this Graphics g, Brush b, ERectangle r, double radius)
        {
            float d = (float)(2 * Math.Min(radius, Math.Min(r.Width, r.Height) / 2));
            if (d <= 0)
            {
                g.FillRectangle(b, (float)r.Left, (float)r.Top, (float)r.Width, (float)r.Height);
                return;
            }
            using (var p = new GraphicsPath())
            {
                float x = (float)r.Left, y = (float)r.Top, w = (float)r.Width, h = (float)r.Height;
                p.AddArc(x, y, d, d, 180, 90);
                p.AddArc(x + w - d, y, d, d, 270, 90);
                p.AddArc(x + w - d, y + h - d, d, d, 0, 90);
                p.AddArc(x, y + h - d, d, d, 90, 90);
                p.CloseFigure();
                g.FillPath(b, p);
            }
        }
    
        /// <summary>Text placed at x, y: alignx/aligny 0/1/2 put x (y) at its left (top), centre or right (bottom).</summary>
        public static void DrawString(this Graphics g, string s, Font f, Brush b, double x, double y, int alignx, int aligny)
        {
            SizeF size = g.MeasureString(s, f);
            g.DrawString(s, f, b, (float)(x - alignx * size.Width * 0.5), (float)(y - aligny * size.Height * 0.5));
        }

        /// <summary>Text placed in r: alignx/aligny 0/1/2 put it at r's left (top), centre or right (bottom).</summary>
        public static void DrawString(this Graphics g, string s, Font f, Brush b, ERectangle r, int alignx, int aligny)
            => g.DrawString(s, f, b, r.Left + alignx * r.Width * 0.5, r.Top + aligny * r.Height * 0.5, alignx, aligny);
    }
}
