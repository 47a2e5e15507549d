/*
 * Writes the results of a gap search to disk as a set of files sharing one base name: a summary
 * text, a CSV of clusters, an XYZ list of every gap cell, a shapefile of cluster outlines and an
 * XML event file. export_gaps derives each file name from the base name and calls each writer in
 * turn. All writers read the same FindGaps.Gaps and its cluster list, and they number gaps from 1
 * in list order. save_6_report builds a semicolon-separated per-gap report with unit names in the
 * header.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.CellClusters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using static Alvetro.Utils.ShapeFile;

namespace NaviModel.FindGapsNS
{
    public class FindGapsExport
    {

        /// <summary>
        /// Returns the same summary text that is written to the .meta file. A minclustersize of 0
        /// is shown as "NONE" in that summary.
        /// </summary>
        public static String export_gaps(FindGaps.Gaps gaps, string name, string clustercellcriteria, int minclustersize, double m2u, string folder)
        {
            // The other output names are made by swapping the extension on this one, so all files
            // land side by side in the folder.
            string qffn = Path.Combine(folder, name + ".qqk");
            string metafn = qffn.Replace(".qqk", ".meta");
            string csvfn = qffn.Replace(".qqk", ".csv");
            string xyzfn = qffn.Replace(".qqk", ".xyz");
            string shpfn = qffn.Replace(".qqk", ".shp");
            string xmlfn = qffn.Replace(".qqk", ".xml");
            string summary = FindGaps.getSummary(gaps, name, "Count", clustercellcriteria, get_cluster_removal_string(minclustersize));
            // The event list is built before any file is written, and it is written last as XML
            // under the labels "Gaps" and "Gap".
            List<NaviModel.Event.EventExport.EventInfo> ei = eventInfoFromClusters(gaps.clusters);
            save_1_summary(metafn, summary);
            save_2_csv(csvfn, gaps.clusters, m2u);     // text file with cluster data
            save_3_cell_centers(xyzfn, gaps, m2u);   // text file with cell depths
            save_4_shape(shpfn, gaps.clusters);  // shape file
            EventExport.saveEventsAsXml(xmlfn, ei, "Gaps", "Gap");
            return summary;
        }

        private static void save_1_summary(string fn, string summary)
        {
            File.WriteAllText(fn, summary);
        }
        /// <summary>
        /// Writes one comma-separated row per cluster, named "Gap 1", "Gap 2" and so on. Lengths
        /// are metres times m2u. Numbers use the invariant culture, so the decimal separator is
        /// always a point.
        /// </summary>
        private static void save_2_csv(string fn, List<CellCluster> clusters, double m2u)
        {
            StreamWriter sw = new StreamWriter(fn);
            string line = "Name,Cells,Easting,Northing,Depth,Width,Length,Area";
            sw.WriteLine(line);
            StringBuilder sb = new StringBuilder(1000);
            for (int i = 0; i < clusters.Count; i++)
            {
                CellCluster c = clusters[i];
                EVector3D pos = c.getPinPosEN_m();
                sb.Clear();
                sb.Append("Gap " + (i + 1).ToString());
                sb.Append(',');
                sb.Append(c.getNumCells());
                sb.Append(',');
                sb.Append((pos.x * m2u).ToString("F2", CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append((pos.y * m2u).ToString("F2", CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append((pos.z * m2u).ToString("F2", CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append((c.width_m * m2u).ToString("F2", CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append((c.length_m * m2u).ToString("F2", CultureInfo.InvariantCulture));
                sb.Append(',');
                // Area scales by m2u squared. For example, 12.5 m² with m2u = 3.28084 is written
                // as 134.55.
                sb.Append((c.area * m2u * m2u).ToString("F2", CultureInfo.InvariantCulture));
                sw.WriteLine(sb.ToString());
            }
            sw.Close();
        }
        /// <summary>
        /// Writes one space-separated line per cell of every gap cluster: easting, northing and
        /// depth scaled by m2u, then the count value from "count.map".
        /// </summary>
        private static void save_3_cell_centers(string fn, FindGaps.Gaps gaps, double m2u)
        {
            TileCache tc = new TileCache(gaps.db, 32, "count.map");

            StringBuilder sb = new StringBuilder();
            StreamWriter sw = new StreamWriter(fn);

            foreach (CellCluster c in gaps.clusters)
            {
                CellCluster.Polygon poly = c.getOutline_m();
                foreach (CellStrip s in c.v)
                {
                    for (int x = s.xbeg; x <= s.xend; x++)
                    {
                        // Adding 0.5 to the cell index places the point at the cell's centre
                        // rather than its corner.
                        EVector2D pos_m = gaps.image2en(new ImagePos(x + 0.5, s.y + 0.5));
                        // image2en gives centimetres (cell size units), held in millimetres (x 10);
                        // the outline is in metres, so the depth is looked up at the position in
                        // metres and held in millimetres (x 1000). All are scaled back by 0.001 on
                        // output, so 12.3 m is written as 12.3 times m2u.
                        EVector3D p_mm = new EVector3D(pos_m.x * 10, pos_m.y * 10, int.MinValue);
                        p_mm.z = poly.getZ_IDW(pos_m.x * 0.01, pos_m.y * 0.01, 2.0, 1e-9) * 1000;
                        // The lookup rounds the easting/northing in centimetres to ints, so this
                        // assumes the tile cache is addressed in those units rather than in image
                        // cells.
                        int val = tc.getCell((int)Math.Round(pos_m.x), (int)Math.Round(pos_m.y));
                        // A cell with no stored count is written as 0.
                        if (val == int.MinValue)
                        {
                            val = 0;
                        }
                        string st_x_m = (p_mm.x * 0.001 * m2u).ToString("F2", CultureInfo.InvariantCulture);
                        string st_y_m = (p_mm.y * 0.001 * m2u).ToString("F2", CultureInfo.InvariantCulture);
                        string st_z_m = (p_mm.z * 0.001 * m2u).ToString("F2", CultureInfo.InvariantCulture);
                        // The count is right-aligned to 3 characters, so columns line up for
                        // counts below 1000.
                        string s_val = EUtil.rightAlign(val.ToString(), 3, sb);
                        sw.WriteLine(st_x_m + " " + st_y_m + " " + st_z_m + " " + s_val);
                    }
                }
            }
            sw.Close();
        }
        private static void save_4_shape(string fn, List<CellCluster> clusters)
        {
            List<ShapeExport.ShapeItem> v = new List<ShapeExport.ShapeItem>();
            for (int i = 0; i < clusters.Count; i++)
            {
                CellCluster c = clusters[i];
                v.Add(new ShapeExport.ShapeItem(getShapeItem(c), getAttributes(i, c, "Gap")));
            }
            ShapeExport.ExportSHP(fn, v);
        }
        /// <summary>
        /// Writes a semicolon-separated report. It starts with totals, the share of cells that were
        /// rejected and the cell size, then has one line per gap with pin position, bounding-box
        /// centre, side lengths and cell count.
        /// </summary>
        private static void save_6_report(string fn, FindGaps.Gaps gaps, double m2u)
        {
            StreamWriter sw = new StreamWriter(fn);
            // Box centre and side lengths are scaled by m2u times 0.01, the same 0.01 factor the
            // code applies to cellSize when showing it in metres.
            double m_to_mm = m2u * 0.01;
            string header = "#Number;PinEasting[$];PinNorthing[$];PinDepth[$];BoundingBoxCenterEasting[$];BoundingBoxCenterNorthing[$];LongestSide[$];ShortestSide[$];NumCells";
            // Each "$" in the header becomes the short name of the current XY unit.
            header = header.Replace("$", GlobalUnitScheme.GetXYUnitShortName());
            sw.WriteLine("Total gaps: " + gaps.clusters.Count);
            sw.WriteLine("Total cells: " + gaps.totalNumCells);
            // The percentage is skipped when there are no cells, which avoids dividing by zero.
            // For example, 50 rejected out of 400 is shown as 12.5%.
            if (gaps.totalNumCells > 0)
            {
                double perc = (double)gaps.totalNumGapCells / gaps.totalNumCells * 100.0;
                sw.WriteLine("Total cells rejected: " + gaps.totalNumGapCells + " (" + perc.ToString("F1", CultureInfo.InvariantCulture) + "%)");
            }
            else
            {
                sw.WriteLine("Total cells rejected: " + gaps.totalNumGapCells);
            }
            sw.WriteLine("Cell size used = " + GlobalUnitScheme.GetXYValueText(gaps.cellSize * 0.01, 2, true));
            sw.WriteLine(header);
            StringBuilder sb = new StringBuilder(1000);
            for (int i = 0; i < gaps.clusters.Count; i++)
            {
                CellCluster c = gaps.clusters[i];
                ImageBox ic = c.getImageBox();
                EVector2D center_m = gaps.image2en(ic.center);
                EVector3D pin_m = c.getPinPosEN_m();
                // LongestSide takes the larger of the box's two extents and ShortestSide the
                // smaller, each in cells times cellSize.
                double width_m = Math.Max(ic.dx, ic.dy) * gaps.cellSize;
                double length_m = Math.Min(ic.dx, ic.dy) * gaps.cellSize;

                sb.Clear();
                sb.Append(i + 1);
                sb.Append(';');
                sb.Append((pin_m.x * m2u).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append((pin_m.y * m2u).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append((pin_m.z * m2u).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append((center_m.x * m_to_mm).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append((center_m.y * m_to_mm).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append((width_m * m_to_mm).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append((length_m * m_to_mm).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(';');
                sb.Append(c.getNumCells());
                sw.WriteLine(sb.ToString());
            }
            sw.Close();
        }
        /// <summary>
        /// Describes the minimum-size rule for the summary: 0 gives "NONE", and 5 gives "&lt;5".
        /// </summary>
        private static String get_cluster_removal_string(int numCellsForGap)
        {
            if (numCellsForGap == 0)
            {
                return "NONE";
            }
            else
            {
                return "<" + numCellsForGap;
            }
        }

        /// <summary>
        /// Wraps the cluster outline parts as a PolygonZ shape, so each vertex keeps its depth.
        /// </summary>
        private static PolygonType getShapeItem(CellCluster c)
        {
            List<List<EVector3D>> parts = c.getOutline_m().parts();
            PolygonType p = new PolygonType(PolygonType.Types.PolygonZ);
            p.parts = parts;
            return p;
        }

        /// <summary>
        /// Gives the shapefile attributes for one cluster, such as Name "Gap 3" for i = 2. Values
        /// stay in metres, without the m2u scaling used in the CSV.
        /// </summary>
        private static Dictionary<string, string> getAttributes(int i, CellCluster c, string name)
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            a["Name"] = name + " " + (i + 1);
            a["Area"] = c.area.ToString("F2", CultureInfo.InvariantCulture);
            a["Cells"] = c.getNumCells().ToString(CultureInfo.InvariantCulture);
            a["Width"] = c.width_m.ToString("F2", CultureInfo.InvariantCulture);
            a["Length"] = c.length_m.ToString("F2", CultureInfo.InvariantCulture);
            return a;
        }
        /// <summary>
        /// Copies each cluster's pin, size, area and packed outline into an event record. The cell
        /// count is added as a static text field.
        /// </summary>
        private static List<NaviModel.Event.EventExport.EventInfo> eventInfoFromClusters(List<CellCluster> k)
        {
            List<NaviModel.Event.EventExport.EventInfo> ei = new List<NaviModel.Event.EventExport.EventInfo>();
            foreach (CellCluster c in k)
            {
                NaviModel.Event.EventExport.EventInfo e = new NaviModel.Event.EventExport.EventInfo();
                e.pin_m = c.pin_m;
                e.width_m = c.width_m;
                e.length_m = c.length_m;
                e.area_m2 = c.area;
                e.outline_m = c.getOutline_m().pack();
                e.staticdata["Cells"] = c.getNumCells().ToString();
                ei.Add(e);
            }
            return ei;
        }
    }
}
