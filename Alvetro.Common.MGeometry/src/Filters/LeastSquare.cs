/*
 * Fits the line Y = A + B*X by least squares from running sums. calc needs two distinct X values,
 * or its denominator is zero.
 */
namespace Alvetro.Common.MGeometry.Filters {
	public class LeastSquare {
		private double ZX, ZX2, ZY, ZYX;
		private int N;
		public LeastSquare() {
			Reset();
		}
		public void Reset() {
			ZX = ZX2 = ZY = ZYX = 0;
			N = 0;
		}

		public void calc(out double A, out double B) {
			double denom = N * ZX2 - ZX * ZX;

			A = (ZY * ZX2 - ZYX * ZX) / denom;
			B = (-ZY * ZX + ZYX * N) / denom;
		}

		public void measure(double X, double Y) {
			N++;
			ZX += X;
			ZX2 += X * X;
			ZY += Y;
			ZYX += X * Y;
		}

	}
}
