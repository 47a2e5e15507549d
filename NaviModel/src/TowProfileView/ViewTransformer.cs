/*
 * Maps between panel pixels (x, y) and data coordinates (i, j) around a centre and span. The owner
 * sets these, and wheel zoom and middle-button drag change them. init must run with the panel size
 * before any mapping, because it derives the per-pixel scales. j grows with screen y, so larger
 * depths are drawn lower.
 */
using System.Windows.Forms;

namespace NaviModel.TowProfileView
{
	public class ViewTransformer
	{
		public interface Owner {
			void invalidate();
		}
		public double icenter, jcenter, iwidth = 1000, iheight = 1000;
		private double i_per_x, j_per_y;
		private double xcenter, ycenter;
		private int lastx, lasty;

		private double w_px, h_px;
		private Owner owner;

		public double y_per_x {
			get { return h_px / w_px; }
		}
		public double iLeft {
			get { return this.icenter - this.w_px * this.i_per_x * 0.5d; }
		}

		public double iRight {
			get { return this.icenter + this.w_px * this.i_per_x * 0.5d; }
		}
		public double jTop {
			get { return this.jcenter - this.h_px * this.j_per_y * 0.5d; }
		}
		public double jBottom {
			get { return this.jcenter + this.h_px * this.j_per_y * 0.5d; }
		}

		public ViewTransformer(Owner owner) {
			this.owner = owner;
		}


		internal void init(int w, int h) {
			this.w_px = w;
			this.h_px = h;
			this.i_per_x = this.iwidth / (w_px - 1);
			this.j_per_y = this.iheight / (h_px - 1);
			this.xcenter = this.w_px * 0.5d;
			this.ycenter = this.h_px * 0.5d;
		}

		public void mousewheel(System.Windows.Forms.MouseEventArgs e, bool control_key_down, bool shift_key_down) {
			double coef = 1.1;
			if (control_key_down) {
				coef = 1.02;
			}
			if (e.Delta > 0) {
				coef = 1 / coef;
			}
			if (!shift_key_down) {
				var i = this.x2i(e.X);
				// Keeps the data point under the cursor fixed. Example: icenter 10 with the cursor
				// at i = 12 and coef 1.1 gives icenter 9.8, and the width grows 10%.
				this.icenter = (this.icenter - i) * coef + i;
				this.iwidth *= coef;
			}
			var j = this.y2j(e.Y);
			// The vertical axis always zooms; Shift only skips the horizontal one.
			this.jcenter = (this.jcenter - j) * coef + j;
			this.iheight *= coef;
			owner.invalidate();
		}

		public double x2i(double x) {
			return (x - this.xcenter) * this.i_per_x + this.icenter;
		}
		public double y2j(double y) {
			return (y - this.ycenter) * this.j_per_y + this.jcenter;
		}

		public double i2x(double i) {
			return (i - this.icenter) / this.i_per_x + this.xcenter;
		}
		public double j2y(double j) {
			return (j - this.jcenter) / this.j_per_y + this.ycenter;
		}

		public void mousemove(int x, int y, bool dragbuttondown) {
			if (dragbuttondown) {
				// int.MinValue marks that no drag is in progress, so the first move of a drag only
				// records the point.
				if (lastx != int.MinValue) {
					int dx = x - lastx;
					int dy = y - lasty;
					this.icenter -= dx * this.i_per_x;
					this.jcenter -= dy * this.j_per_y;
					owner.invalidate();
				}
				lastx = x;
				lasty = y;
			}
			else {
				lastx = int.MinValue;
				lasty = int.MinValue;
			}
		}
	}
}
