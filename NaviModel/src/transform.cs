/*
 * Linear mapping between pixels (x, y) and data values (s, t), where pixel x0,y0 corresponds to
 * s0,t0; s2x and t2y invert x2s and y2t.
 */
namespace NaviModel
{
	public class transform
	{
		double x0;
		double y0;
		double s0;
		double t0;
		double s_per_px;
		double t_per_px;
		public transform(double x0, double y0, double s0, double t0, double s_per_x, double t_per_y)
		{
			this.x0 = x0;
			this.y0 = y0;

			this.s0 = s0;
			this.t0 = t0;

			this.s_per_px = s_per_x;
			this.t_per_px = t_per_y;
		}

		public double x2s(double x)
		{
			return (x - x0) * this.s_per_px + this.s0;
		}
		public double y2t(double y)
		{
			return (y - y0) * this.t_per_px + this.t0;
		}
		public double s2x(double s)
		{
			return (s - this.s0) / this.s_per_px + x0;
		}

		/// <summary>
		/// A negative t_per_px makes larger t values go upward.
		/// </summary>
		public double t2y(double t)
		{
			return (t - this.t0) / this.t_per_px + y0;
		}
	}
}
