/*
 * Merges several tracks into one new track on a shared time axis, and adds it to the project. Only
 * times inside the span that all non-empty tracks cover are kept. Each other column of each track
 * is then sampled at those times by locating each shared time along the track's own times as a
 * start index plus a fraction. Columns are collected in track order after a leading Time column,
 * then turned into rows. East and north column indices are remapped to match that layout.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    //merge tracklines
    internal class merger
    {
        /// <summary>
        /// A position along a list: the start index of a segment plus a fraction along it, as
        /// produced by Geometry.PointAlongLine.
        /// </summary>
        private struct index
        {
            public int i0;
            public double frac;
            public index(int i0, double frac) { this.i0 = i0; this.frac = frac; }
        }
        

        public static void merge(List<DataLine> v) {
            var tt = buildTotalTimeList(v);

            List<col> cols = new List<col>(); {
                List<string> tcells = tt.Select(k => k.ToString(CultureInfo.InvariantCulture)).ToList();
                cols.Add(new col("Time", tcells));
            }

            foreach(DataLine trackdata in v) {
                List<double> vt = trackdata.getTimeList();
                // Each shared time is located along this track's own time list, so the result has
                // one entry per row of the merged table.
                var ii = vt.Count == 0 ? new List<index>() : getIndexList(tt, vt);

                for(int twc = 0; twc < trackdata.table.columns.Length; twc++) {
                    if(twc == trackdata.itime) {
                        continue;
                    }
                    string name = trackdata.table.columns[twc];
                    Qcolumn scol = trackdata.table.getColumn(twc);
                    // A track with no times still adds its columns, filled with empty cells, so
                    // the column layout used by mergedIndex stays the same.
                    List<string> ncol = vt.Count == 0 ? Enumerable.Repeat("", tt.Count).ToList() : buildColumn(ii, scol);
                    cols.Add(new col(name, ncol));
                }
            }

            // East and north indices are taken from the first track that has both set, mapped to
            // their positions in the merged table; otherwise they stay at -1.
            int outimportx = -1;
            int outimporty = -1;
            foreach(DataLine trackdata in v) {
                if(trackdata.ieast != -1 && trackdata.inorth != -1) {
                    outimportx = mergedIndex(v, trackdata, trackdata.ieast);
                    outimporty = mergedIndex(v, trackdata, trackdata.inorth);
                    break;
                }
            }

            DataLine outline = new DataLine();
            outline.EModel.Name = "Merge";
            outline.ieast = outimportx;
            outline.inorth = outimporty;
            outline.itime = 0;
            outline.table.columns = getHeaders(cols);
            outline.table.rows = buildRows(cols);
            outline.addToProject();
        }

        /// <summary>
        /// Column 0 is Time, so the offset starts at 1. Each earlier track adds its column count,
        /// less one if its time index is in range. For example, A has 4 columns with time at 0, so
        /// B starts at 1 + 3 = 4. If B has time at 1 and east at 2, east maps to 4 + 2 - 1 = 5. It
        /// returns -1 if the track is not in the list.
        /// </summary>
        private static int mergedIndex(List<DataLine> v, DataLine track, int column) {
            int offset = 1;
            foreach(DataLine d in v) {
                int len = d.table.columns.Length;
                bool hasTime = d.itime >= 0 && d.itime < len;
                if(ReferenceEquals(d, track)) {
                    return offset + column - (hasTime && d.itime < column ? 1 : 0);
                }
                offset += len - (hasTime ? 1 : 0);
            }
            return -1;
        }

        private static string[] getHeaders(List<col> cols) {
            return cols.Select(k => k.name).ToArray();
        }

        private static List<string[]> buildRows(List<col> cols) {
            int ncols = cols.Count;
            // The Time column always exists, and every other column has one cell per shared time,
            // so its length gives the row count, which is zero when no times overlap.
            int nrows = cols[0].Count;
            List<string[]> newrows = new List<string[]>(nrows);
            for(int y = 0; y < nrows; y++) {
                string[] newline = new string[ncols];
                for(int x = 0; x < ncols; x++) {
                    newline[x] = cols[x].get(y);
                }
                newrows.Add(newline);
            }
            return newrows;
        }

        private class col
        {
            public string name;
            public List<string> cells;
            public int Count => cells.Count;
            public col(string name, List<string> cells) {
                this.name = name;
                this.cells = cells;
            }

            public string get(int y) {
                return cells[y];
            }
        }

        private static List<double> buildTotalTimeList(List<DataLine> v) {
            List<List<double>> tls = new List<List<double>>();
            foreach(DataLine vk in v) {
                if(vk.table.rows.Count > 0) {
                    tls.Add(vk.getTimeList());
                }
            }
            // t1 becomes the latest start and t0 the earliest end. For tracks spanning 0–10 and
            // 2–12, the window is 2 up to, but not including, 10.
            double t1 = double.MinValue;
            double t0 = double.MaxValue;
            for(int k = 0; k < tls.Count; k++) {
                double vt0k = tls[k].First();
                double vt1k = tls[k].Last();
                if(vt0k > t1) {
                    t1 = vt0k;
                }
                if(vt1k < t0) {
                    t0 = vt1k;
                }
            }

            List<double> alltimes = new List<double>();
            foreach(List<double> vv in tls) {
                foreach(double vtk in vv) {
                    // The end of the window is excluded, so a time equal to the earliest end is
                    // dropped.
                    if(t1 <= vtk && vtk < t0) {
                        alltimes.Add(vtk);
                    }
                }
            }
            // Times shared by several tracks appear only once, in ascending order.
            alltimes = alltimes.Distinct().ToList();
            alltimes.Sort();

            return alltimes;
        }

        private static List<index> getIndexList(List<double> vt, List<double> tt) {
            List<index> ii = new List<index>();

            for(int twc = 0; twc < vt.Count; twc++) {
                int i0;
                double frac;
                Geometry.PointAlongLine(tt, vt[twc], out i0, out frac);
                ii.Add(new index(i0, frac));
            }
            return ii;
        }

        private static List<string> buildColumn(List<index> ii, Qcolumn c) {
            List<string> v = new List<string>();
            for(int twc = 0; twc < ii.Count; twc++) {
                index pi = ii[twc];
                string value = c.getValueAt(pi.i0, pi.frac);
                v.Add(value);
            }
            return v;
        }
    }

    internal abstract class Qcolumn
    {
        public abstract string getValueAt(int i0, double frac);
    }

    internal class Qdoublecolumn : Qcolumn
    {
        private List<double> v;
        public Qdoublecolumn(List<double> v) {
            this.v = v;
        }

        /// <summary>
        /// The stored index and fraction are passed to Geometry.pointAlongLine, and the number is
        /// written in invariant culture to match the Time column.
        /// </summary>
        public override string getValueAt(int i0, double frac) {
            return Geometry.pointAlongLine(v, i0, frac).ToString(CultureInfo.InvariantCulture);
        }
    }

    internal class Qstringcolumn : Qcolumn
    {
        private List<string> v;
        public Qstringcolumn(List<string> v) {
            this.v = v;
        }

        /// <summary>
        /// Text columns give an empty cell at any position.
        /// </summary>
        public override string getValueAt(int i0, double frac) {
            return "";
        }
    }
}
