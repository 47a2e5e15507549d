/*
 * Reduces 3D points in metres to one point per square map cell, with the mean z at the cell
 * centre, through addPoints and then getPoints. NullGridder discards everything. EverythingGridder
 * buffers points and grids the whole buffer on each getPoints call. SortedCellsGridder and
 * QuadMapGridder accumulate per cell as points arrive. They emit and drop a cell only after it has
 * gone more than 1000 ms of Environment.TickCount without new points. The cell class packs the two
 * cell indices into one 64-bit key.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Accepts points and returns none, giving a new empty list on each call.
    /// </summary>
    class NullGridder : IGridder
    {
        public void addPoints (List<EVector3D> pts)
        {}

        public List<EVector3D> getPoints ()
        {
            return new List<EVector3D> ();
        }
    }

    /// <summary>
    /// Holds the running sum and count of z for one map cell. Order and key comparison go by the
    /// packed key alone.
    /// </summary>
    class cell : System.IComparable<cell>
    {
        internal bool samekey (cell c)
        {
            // A null argument lets the first cell in EverythingGridder's loop start a new run.
            if (c == null) {
                return false;
            }
            return cellkey == c.cellkey;
        }

        internal EVector3D toPoint (int cellsize_cm)
        {
            // x sits in the upper 32 bits. Shifting left and then arithmetically right
            // sign-extends the lower half back to y, so negative indices survive.
            long x = cellkey >> 32;
            long y = (cellkey << 32) >> 32;
            // Returns the cell centre in metres. For example, x of 3 with 50 cm cells gives 3.5 *
            // 50 * 0.01 = 1.75.
            double xm = (x + 0.5) * cellsize_cm *.01;
            double ym = (y + 0.5) * cellsize_cm *.01;

            // The constructor sets num to 1, so the mean never divides by zero.
            return new EVector3D (xm, ym, sum / num);
        }

        internal void merge (cell c)
        {
            this.sum += c.sum;
            this.num += c.num;
        }

        public long cellkey;
        public double sum;
        public int num;
        /// <summary>
        /// Environment.TickCount in milliseconds at the last update.
        /// </summary>
        public int lastseen;

        public int CompareTo (cell other)
        {
            return cellkey.CompareTo (other.cellkey);
        }

        internal void markseen (int t)
        {
            lastseen = t;
        }

        public cell (EVector3D pos_m, int cellsize_cm)
        {
            int x, y;
            // Positions are converted to centimetres to match the cell size.
            Geometry.calculateMapCell (pos_m.x * 100, pos_m.y * 100, cellsize_cm, out x, out y);

            long x1 = x;
            long y1 = y;

            // Masking y stops its sign bits from overwriting x. For example, x 2 and y -1 give
            // 0x00000002FFFFFFFF.
            cellkey = (x1 << 32) | ((y1) & 0xffffffff);			

            this.sum = pos_m.z;
            this.num = 1;
        }
    }

    class EverythingGridder : IGridder
    {
        public EverythingGridder (int cellsize_cm)
        {
            this.cellsize_cm = cellsize_cm;
        }

        /// <summary>
        /// The only constructor overwrites this initial value.
        /// </summary>
        readonly int cellsize_cm = 100;
        List<EVector3D> v_m = new List<EVector3D> ();

        public void addPoints (List<EVector3D> v_m)
        {
            this.v_m.AddRange (v_m);
        }

        public List<EVector3D> getPoints ()
        {
            // Sorting by key places all points of a cell next to each other, so one pass can merge
            // each run.
            List<cell> cells = v_m.Select (k => new cell (k, cellsize_cm)).OrderBy (k => k.cellkey).ToList ();

            List<cell> res = new List<cell> ();
            cell latest=null;
            foreach (cell c in cells) {
                // latest is the same object already in res, so merging into it updates the result.
                if (c.samekey (latest)) {
                    latest.merge (c);
                } else {
                    latest = c;
                    res.Add (latest);
                }
            }

            List<EVector3D> pms = res.Select (k => k.toPoint (cellsize_cm)).ToList ();

            // Clearing means each call grids only the points added since the previous call.
            v_m.Clear ();

            return pms;
        }
    }

    class SortedCellsGridder : IGridder
    {
        public SortedCellsGridder (int cellsize_cm)
        {
            this.cellsize_cm = cellsize_cm;
        }

        int cellsize_cm;
        List<cell> cells = new List<cell> ();

        public void addPoints (List<EVector3D> pts)
        {
            int now = System.Environment.TickCount;
            foreach (EVector3D pt in pts) {
                cell c = new cell (pt, cellsize_cm);

                // BinarySearch relies on the list staying sorted by key, which the Sort after each
                // Add maintains.
                int idx = cells.BinarySearch (c);

                if (idx < 0) {
                    cells.Add (c);
                    cells.Sort ();
                    c.markseen (now);
                } else {
                    cells [idx].merge (c);
                    cells [idx].markseen (now);
                }
            } 
        }

        public List<EVector3D> getPoints ()
        {
            List<EVector3D> res = new List<EVector3D> ();
            int now = System.Environment.TickCount;
            for(int i = 0; i < cells.Count; i++) {
                // The i-- after RemoveAt keeps the index on the element that shifted into the
                // removed slot.
                if (now - cells [i].lastseen > 1000) {
                    res.Add (cells [i].toPoint (cellsize_cm));
                    cells.RemoveAt (i--);
                }
            }

            return res;
        }
    }

    class QuadMapGridder : IGridder
    {
        public QuadMapGridder (int cellsize_cm)
        {
            this.cellsize_cm = cellsize_cm;
        }

        int cellsize_cm;
        List<cell> cells = new List<cell> ();
        /// <summary>
        /// addPoints treats a null pixel as an empty cell and creates a stat for it.
        /// </summary>
        QuadMap<stat> qm = new QuadMap<stat> (null);

        public void addPoints (List<EVector3D> pts)
        {
            int now = System.Environment.TickCount;
            foreach (EVector3D pt in pts) {
                int x, y;

                Geometry.calculateMapCell (pt.x * 100, pt.y * 100, cellsize_cm, out x, out y);

                stat val = qm.getPixel (x, y);
                if (val == null) {
                    val = new stat ();
                    qm.setPixel (x, y, val);
                }

                val.add (pt.z, now);
            }
        }

        class stat
        {
            public int num;
            public double sum;
            public int t;

            internal void add (double z, int t)
            {
                this.sum += z;
                this.num ++;
                this.t = t;
            }
        }

        class hh
        {
            public List<EVector3D> res = new List<EVector3D> ();
            int cellsize_cm;
            int now;
            QuadMap<stat> qm;

            public hh (QuadMap<stat> qm, int cellsize_cm)
            {
                // The time is read once, so every cell in one pass is judged against the same
                // instant.
                now = System.Environment.TickCount;
                this.qm = qm;
                this.cellsize_cm = cellsize_cm;
            }

            public void qq (int x, int y, stat c)
            {
                // Cells with no new points for over 1000 ms are emitted as their centre with the
                // mean z.
                if (now - c.t > 1000) {
                    EVector3D e = new EVector3D ();
                    e.x = (x + 0.5) * cellsize_cm * 0.01;
                    e.y = (y + 0.5) * cellsize_cm * 0.01;
                    e.z = c.sum / c.num;
                    res.Add (e);

                    // Clearing the pixel makes later points in this cell start a fresh average.
                    qm.setPixel (x, y, null);
                }
            }
        }

        public List<EVector3D> getPoints ()
        {
            hh ph = new hh (qm, cellsize_cm);
		
            // qq receives each stored cell's coordinates and stat.
            qm.iterateValues (ph.qq);			

            return ph.res;
        }
    }
}
