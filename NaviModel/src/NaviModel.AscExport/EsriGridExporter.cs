using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;

namespace NaviModel.AscExport
{
    /// <summary>
    /// Writes an ESRI ASCII grid (.asc): the nodes lie every cellSize metres from the box's
    /// lower-left corner up to its upper-right one, their heights come from the z host, and a
    /// node the host leaves at int.MinValue is written as the no-data value. The header names the
    /// lower-left node as cell centre (alignment 0) or the corner half a cell below and left of it
    /// (alignment 1), as ascthings offers. With a geodesy the grid also gets its ".prj".
    /// </summary>
    public static class EsriGridExporter
    {
        /// <summary>Fills in z (metres) for node positions given in metres; int.MinValue where there is no height.</summary>
        public interface zhost
        {
            void GetDTMZ(List<EVector3D> pixelGridPositions);
        }

        public class Settings
        {
            public string fn;
            public string nodatavalue = "-9999";
            public int alignment;
            public double cellSize;
            public EBoundingBox box;
            public zhost sur;
            public SimpleGeodesy geo;
        }

        public static void saveGrid(Settings s, progressCallback cb)
        {
            var ci = CultureInfo.InvariantCulture;
            int ncols = (int)Math.Round(s.box.dx / s.cellSize) + 1;
            int nrows = (int)Math.Round(s.box.dy / s.cellSize) + 1;
            double half = s.alignment == 1 ? s.cellSize / 2 : 0;
            string ll = s.alignment == 1 ? "corner" : "center";
            using (var w = new StreamWriter(s.fn))
            {
                w.WriteLine("ncols " + ncols.ToString(ci));
                w.WriteLine("nrows " + nrows.ToString(ci));
                w.WriteLine("xll" + ll + " " + (s.box.xmin - half).ToString("R", ci));
                w.WriteLine("yll" + ll + " " + (s.box.ymin - half).ToString("R", ci));
                w.WriteLine("cellsize " + s.cellSize.ToString("R", ci));
                w.WriteLine("NODATA_value " + s.nodatavalue);
                // Rows are written from the top (north) down.
                for (int row = nrows - 1; row >= 0; row--)
                {
                    var nodes = new List<EVector3D>(ncols);
                    for (int col = 0; col < ncols; col++)
                        nodes.Add(new EVector3D(s.box.xmin + col * s.cellSize, s.box.ymin + row * s.cellSize, 0));
                    s.sur.GetDTMZ(nodes);
                    var cells = new string[ncols];
                    for (int col = 0; col < ncols; col++)
                    {
                        double z = nodes[col].z;
                        cells[col] = z == int.MinValue || double.IsNaN(z) ? s.nodatavalue : z.ToString("0.###", ci);
                    }
                    w.WriteLine(string.Join(" ", cells));
                    cb?.Invoke((nrows - row) / (double)nrows, "Saving " + Path.GetFileName(s.fn));
                }
            }
            if (s.geo != null)
                File.WriteAllText(Path.ChangeExtension(s.fn, ".prj"), s.geo.ToPrj());
        }
    }
}
