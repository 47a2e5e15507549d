/*
 * Models a cable as a catenary followed by a straight end segment of length hc. updateConstants
 * turns the public inputs into cached constants that every getter reads, so it must be called
 * again after any public field changes.
 */
using System;
namespace Alvetro.Common.MGeometry
{
	public class StaticCatenary
	{
		public double Bs_deg = -15.0;

		public double Ht = 750.0;

		public double Wcw = 48.0;

		public double Wcd = 80.0;

		public double Dt = 130.0;

		public double hc = 6.0;

		private double Bs;

		private double H0;

		private double R0;

		private double Xdev;

		private double Ydev;

		private double Sdev;

		private double X0;

		private double alpha;

		public StaticCatenary()
		{
			updateConstants();
		}

		public void updateConstants()
		{
			Bs = Bs_deg * Math.PI / 180.0;
			H0 = Ht * cos(Bs);
			R0 = H0 / Wcw;
			// Chosen so the slope sinh((x - Xdev) / R0) equals tan(Bs) at x = 0, which with Ydev
			// also makes gety(0) = -Dt.
			Xdev = (0.0 - R0) * asinh(tan(Bs));
			Ydev = R0 * (cosh(Xdev / R0) - 1.0);
			Sdev = R0 * sinh(Xdev / R0);
			double num = Dt + Ydev;
			// Solves gety(X0 + Xdev) = 0; needs Dt + Ydev >= 0, otherwise the square root inside
			// acosh gives NaN.
			X0 = R0 * acosh(num / R0 + 1.0);
			alpha = Math.PI / 2.0 - atan(sinh(X0 / R0));
		}

		public double gety(double x)
		{
			return R0 * cosh((x - Xdev) / R0) - R0 - Ydev - Dt;
		}

		private double cosh(double k)
		{
			return Math.Cosh(k);
		}

		private double cos(double k)
		{
			return Math.Cos(k);
		}

		private double tan(double k)
		{
			return Math.Tan(k);
		}

		private double asinh(double x)
		{
			return Math.Log(x + Math.Sqrt(x * x + 1.0));
		}

		private double sinh(double k)
		{
			return Math.Sinh(k);
		}

		private double acosh(double x)
		{
			return Math.Log(x + Math.Sqrt(x * x - 1.0));
		}

		private double atan(double k)
		{
			return Math.Atan(k);
		}

		private double sin(double k)
		{
			return Math.Sin(k);
		}

		public double getHorizontalDistanceToChute_m()
		{
			return X0 + Xdev + hc * tan(alpha);
		}

		public double getCableAngleAtSurface_deg()
		{
			return alpha * 180.0 / Math.PI;
		}

		public double getCatenaryLength_m()
		{
			// Arc length of the curve from x = 0 to X0 + Xdev, plus the straight segment.
			return R0 * sinh(X0 / R0) + Sdev + hc / cos(alpha);
		}

		public double getForceAtChute_kg()
		{
			return H0 / sin(alpha) + Wcd * hc / cos(alpha);
		}

		public double getBendingRadiusAtTouchDown_m()
		{
			return (Sdev * Sdev + R0 * R0) / R0;
		}

		public double getBendingRadiusMinimum_m()
		{
			// For Bs > 0, Xdev is negative, so the vertex (radius R0) lies before x = 0 and the
			// smallest radius is R0·cosh²(Xdev/R0) at x = 0.
			if (Bs > 0.0)
			{
				return getBendingRadiusAtTouchDown_m();
			}
			return R0;
		}
	}
}
