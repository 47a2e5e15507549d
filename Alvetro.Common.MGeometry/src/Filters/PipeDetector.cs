/*
 * Accumulates votes for a pipe position from a trail of 2-D points given in metres. Each point is
 * converted to whole centimetres, and a precomputed lower half-ring of offsets is stamped around
 * it, adding one vote to every grid cell lying about one radius below the point. With drawLines
 * on, consecutive points are joined by a cell-by-cell walk that stamps the ring at every cell on
 * the way. The most-voted cells are read back and scaled to metres. Both classes need reset()
 * before a new accumulation.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.Filters
{

	public class PipeDetector
	{
		/// <summary>
		/// circ_x and circ_y are parallel arrays: entry i is one cell offset of the half-ring in
		/// centimetres, always with negative y.
		/// </summary>
		private int[] circ_x;
		private int[] circ_y;
		/// <summary>
		/// Stays 1 until a point arrives after construction or reset(); while it is 1, addPoint_m
		/// stamps only the new point instead of walking from oldx/oldy.
		/// </summary>
		private int firstPoint = 1;
		/// <summary>
		/// Last stamped cell in centimetres, where the next walk starts.
		/// </summary>
		private int oldx;
		private int oldy;
		private int lastQuality;
		private bool drawLines;

		private void addCircle(int x, int y)
		{
		    for (int i = 0; i < circ_x.Length; i++) {
		        // The grid is indexed [y, x]; the ring offsets are distinct, so one stamp adds at
		        // most one vote to any cell.
		        grid[ y + circ_y[i],  x + circ_x[i]]++;
		    }
		}
	    private dynamicGrid grid = new dynamicGrid();

		public PipeDetector(double diameter_cm,double width,bool drawLines)
		{
			double radius = diameter_cm/2.0;
		    this.drawLines = drawLines;
            // r bounds the search square, and the extra 1.5 reaches past the outer radius.
            // Example: diameter 20 and width 2 give radius 10, r = (int)13.5 = 13, and offsets are
            // kept where 64 < x²+y² < 144, so (0,-10) is in and (0,-12) is out.
            int r = (int)(radius + width + 1.5);
			List<EVector2D> circle = new List<EVector2D>(Math.Abs(2 * r * r));
			double rmax = radius + width;
			double rmin = radius - width;
			rmin *= rmin;
			rmax *= rmax;
			int x = -r;
			while (x < r)
			{
				// Only y from -r to -1 is scanned, so the ring is the lower half and the row y = 0
				// is left out.
				for (int y = -r; y < 0; y++) {
					double r2 = (x*x) + (y*y);
					if (r2 < rmax && r2 > rmin) {
						circle.Add(new EVector2D(x,y));
					}
				}
				x++;
			}

			circ_x = new int[circle.Count];
			circ_y = new int[circle.Count];
			for (int i=0; i<circle.Count; i+=1) {
				circ_x[i] = (int)circle[i].x;
				circ_y[i] = (int)circle[i].y;
			}
			this.drawLines = drawLines;
		}

	    public void addPoint_m(double x, double y)
		{
			// Metres to centimetres, truncated toward zero: 1.239 m becomes 123.
			int cx = (int)(x * 100.0);
			int cy = (int)(y * 100.0);

			// Without drawLines every point is stamped alone and the walk below is never reached.
			if (firstPoint == 1 || drawLines == false) {
				firstPoint = 0;
				oldx = cx;
				oldy = cy;
				addCircle(oldx, oldy);
				return;
			}

			int dx = Math.Abs(cx - oldx);
			int dy = Math.Abs(cy - oldy);
			// Error terms for a stepwise walk in which each iteration moves one cell in x or in y,
			// never both, so consecutive cells share an edge. Example from (0,0) to (3,1): dx=3,
			// dy=1, err=0, erry=-1; the moves are x, y, x, x, ending at (3,1) after 4 stamps.
			int err = -dy/2;
			int erry = -dx/2;
			int sx, sy;

			sx = sy = 1;
			if (cx < oldx) sx = -1;
			if (cy < oldy) sy = -1;

			while (oldx!=cx || oldy!=cy){
				if (err+dy < erry+dx) { err+=dy; oldx += sx; }
				else { erry += dx; oldy += sy; }
				// The starting cell was stamped by the previous call, so only the cells after it
				// are stamped here.
				addCircle(oldx, oldy);
			}
		}

		public void reset()
		{
		    // Clears the votes and makes the next point a fresh start rather than the end of a
		    // walk.
		    grid.drain();
			firstPoint = 1;
		}

	    public EVector2D getPipePoint()
		{
            List<EVector2D> p = getPipePoint(1);
            if (p.Count > 0)
                return p[0];
            // Returned when getPipePoint(n) yields no entries.
            return new EVector2D();
		}

        public List<EVector2D> getPipePoint(int n) {
            int[] maxX = new int[n];
            int[] maxY = new int[n];
            // getMaxVal fills the coordinate arrays for the n best cells, and its return value is
            // kept in lastQuality.
            lastQuality = grid.getMaxVal(maxY, maxX, n);
            List<EVector2D> ret = new List<EVector2D>();
            for (int k = 0; k < n; k++) {
                // Cells are in centimetres, so dividing by 100 gives metres.
                ret.Add(new EVector2D(maxX[k] / 100.0, maxY[k] / 100.0));
            }
            return ret;
        }

        
	}

    /// <summary>
    /// Same voting on a fixed 1000×1000 int array covering -500..499 cm on each axis, with the
    /// maximum tracked as votes arrive, so getPipePoint is a lookup.
    /// </summary>
    public class PipeDetectorNew_TEST1 {
        private int[] circ_xy;
        private int firstPoint = 1;
        private int oldx;
        private int oldy;
        private int m_maxVal;
        private int m_maxIdx;
        private bool drawLines;
        private int m_reach;

        private void addCircle(int x, int y) {
            // Points beyond ±450 cm are ignored. The reach check keeps every shifted column
            // x+500+offset within 0..999 and the lowest ring row at or above 0; ring offsets are
            // negative in y, so the top needs no such check.
            if (x < -450) return;
            if (y < -450) return;
            if (x > 450) return;
            if (y > 450) return;
            if (x < m_reach - 500 || x > 500 - m_reach || y < m_reach - 500) return;

            for (int i = 0; i < circ_xy.Length; i++) {
                // Flat index: row (y+500), column (x+500), plus the packed offset. Example: point
                // (0,0) with offset (-3,-10) packs to -10003 and lands at 500500 - 10003 = 490497,
                // which maxVal decodes back to (-3,-10).
                int idx = circ_xy[i] + (y + 500) * 1000 + x + 500;
                grid[idx]++;
                // The strict comparison keeps the first cell to reach a given count when cells
                // tie.
                if (grid[idx] > m_maxVal) {
                    m_maxVal = grid[idx];
                    m_maxIdx = idx;
                }
            }
            
        }
        private int[] grid = new int[1000 * 1000];

        public PipeDetectorNew_TEST1(double diameter_cm, double width, bool drawLines) {
            double radius = diameter_cm / 2.0;
            this.drawLines = true;
            int r = (int)(radius + width + 1.5);
            m_reach = r;
            List<EVector2D> circle = new List<EVector2D>(Math.Abs(2 * r * r));
            double rmax = radius + width;
            double rmin = radius - width;
            rmin *= rmin;
            rmax *= rmax;
            int x = -r;
            while (x < r) {
                for (int y = -r; y < 0; y++) {
                    double r2 = (x * x) + (y * y);
                    if (r2 < rmax && r2 > rmin) {
                        circle.Add(new EVector2D(x, y));
                    }
                }
                x++;
            }

            circ_xy = new int[circle.Count];
            for (int i = 0; i < circle.Count; i += 1) {
                // Offsets are packed as x + 1000·y; because |x| < r, the column stays recoverable
                // once added to a shifted base index.
                circ_xy[i] = (int)circle[i].x + (int)circle[i].y * 1000;
            }
            this.drawLines = drawLines;
        }

        public void addPoint_m(double x, double y) {
            int cx = (int)(x * 100.0);
            int cy = (int)(y * 100.0);

            if (firstPoint == 1 || drawLines == false) {
                firstPoint = 0;
                oldx = cx;
                oldy = cy;
                addCircle(oldx, oldy);
                return;
            }

            int dx = Math.Abs(cx - oldx);
            int dy = Math.Abs(cy - oldy);
            int err = -dy / 2;
            int erry = -dx / 2;
            int sx, sy;

            sx = sy = 1;
            if (cx < oldx) sx = -1;
            if (cy < oldy) sy = -1;

            while (oldx != cx || oldy != cy) {
                if (err + dy < erry + dx) { err += dy; oldx += sx; }
                else { erry += dx; oldy += sy; }
                addCircle(oldx, oldy);
            }
        }

        public void reset() {
            // A new zeroed array replaces the old one, and the running maximum is cleared with it.
            grid = new int[1000 * 1000];
            firstPoint = 1;
            m_maxVal = 0;
            m_maxIdx = 0;
        }

        private int maxVal(out int x, out int y) {
            // Undoes the packing in addCircle: column minus 500 is x, row minus 500 is y.
            x = m_maxIdx % 1000 - 500;
            y = m_maxIdx / 1000 - 500;
            return m_maxVal;
        }

        public EVector2D getPipePoint() {
            int max_x, max_y;
            maxVal(out max_x, out max_y);
            // With no votes yet, m_maxIdx 0 decodes to (-500,-500) cm, returned as (-5,-5) m.
            return new EVector2D(max_x * 0.01, max_y * 0.01);
        }

    }

}
