/*
 * Computes survey beam density from swath opening angle, depth, speed, beams per ping and pings
 * per second. DensityTool shows the result in an AutoForm with an angle slider and a sketch of the
 * swath fan. The quick test checks that density scales inversely with depth and speed and directly
 * with beams and ping rate.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;

namespace NaviModel.OptimalParallelRunlines
{
	public class DensityCalculator
	{
		public class Result
		{
			public double width_m;
			public double m2_per_s;
			public double beams_per_sec;
			public double beams_per_meter_across;
			public double beams_per_meter_along;
			public double beams_per_m2;
		}
		public static Result calculateDensity(double openingAngle,
											double seafloorDepth_m,
											double speed_mps,
											double beams_per_ping,
											double pings_per_sec)
		{
			Result r=new Result();
			// Swath width is twice the depth times the tangent of half the angle in degrees: 90°
			// at 5 m gives 10 m.
			r.width_m=Math.Tan(openingAngle*0.5*Math.PI/180.0)*seafloorDepth_m*2;

			r.beams_per_sec=pings_per_sec*beams_per_ping;
			r.m2_per_s=speed_mps*r.width_m;
			// Beams per second spread over the area swept per second: 100 beams per ping, 1
			// ping/s, 1 m/s and 10 m width give 10 per m², equal to 1 per metre along times 10 per
			// metre across. Zero speed or width gives infinity or NaN, since this is double
			// division.
			r.beams_per_m2=r.beams_per_sec/r.m2_per_s;
			r.beams_per_meter_along=pings_per_sec/speed_mps;
			r.beams_per_meter_across=beams_per_ping/r.width_m;

			return r;
		}
		public static void s_onDensityCalculator()
		{

		}
	}

	public class DensityTool : SelroNor.AutoForm.Host
	{
		double swathangle = 90;
		public void ExposeGui(SelroNor.AutoControl.Handler v)
		{
			// Binds swathangle to the slider over 5 to 170 degrees.
			v.Slider("Swath angle", ref swathangle, 5, 170, false, true, "°", 7, -1);
			v.KRow("aa", null).label((m, index) =>
			{
				if (index == 0)
				{
					m.text="Beams per m2";
					m.status=SelroNor.AutoControl.LabelSettings.eStatus.Normal;
				}
			}, -1);
			v.KRow("bb", null).label((m, index) =>
			{
				// Density at the current swathangle for a fixed depth of 10 m, 1 m/s, 256 beams
				// per ping and 10 pings/s.
				DensityCalculator.Result rr=DensityCalculator.calculateDensity(swathangle, 10, 1, 256, 10);
				if (index == 0)
				{
					m.text=Geometry.formatSignificantDigits(rr.beams_per_m2, 3);
				}
			}, -1);
			v.CustomDraw("cc", 40, ondraw);
		}

		private void ondraw(System.Drawing.Graphics g, ERectangle r)
		{
			g.FillRectangle(System.Drawing.Brushes.DarkGreen, (int)r.Left, (int)r.Top, (int)r.Width, (int)r.Height);
			g.DrawLine(System.Drawing.Pens.Red, (int)r.Left, (int)r.Top, (int)r.Right, (int)r.Bottom);
			double h=10;
			DensityCalculator.Result rr=DensityCalculator.calculateDensity(swathangle, h, 1, 256, 10);
			// Scales the swath width to the rectangle width, so the red lines from top centre end
			// half a scaled width to each side at scaled depth h. At 90° the width is 20 m, and a
			// 300-pixel rectangle gives scale 15, with ends 150 to each side and 150 down.
			double scale=r.Width/rr.width_m;

			double sx=r.CenterX;
			double sy=r.Top;

			double ax = sx-scale*rr.width_m*0.5;
			double ay = sy+scale*h;

			double bx= sx + scale * rr.width_m * 0.5;
			double by= sy + scale * h;
			g.DrawLine(System.Drawing.Pens.Red, (int)(sx), (int)(sy), (int)(ax), (int)(ay));
			g.DrawLine(System.Drawing.Pens.Red, (int)(sx), (int)(sy), (int)(bx), (int)(by));
		}

		public static void s_onDensityTool()
		{
			SelroNor.AutoForm af=new SelroNor.AutoForm(new DensityTool(), "Density tool", 300, false,null,null,600);
			af.Show(GlobalSingleton.MF, false, null);
		}
	}

	public class DensityCalculatorQuickTest
	{
		public static bool simple()
		{
			double a = 90;
			double seafloorDepth_m = 5;
			double speed_mps = 1;

			bool res=true;

			double beams_per_ping = 100;
			double pings_per_sec = 1;
			DensityCalculator.Result res1 = DensityCalculator.calculateDensity(a, seafloorDepth_m, speed_mps, beams_per_ping, pings_per_sec);
			// 90°, 5 m and 1 m/s give a 10 m width, so 100 beams at 1 ping/s yield 10 per m², 10
			// per metre across and 1 per metre along.
			res&= res1.beams_per_m2.isApprox(10)
				&& res1.beams_per_meter_across.isApprox(10)
				&& res1.beams_per_meter_along.isApprox(1);
			DensityCalculator.Result q;

			// Each following call doubles one input and expects density to halve for depth or
			// speed, and to double for beams or ping rate.
			q=DensityCalculator.calculateDensity(a, seafloorDepth_m*2, speed_mps, beams_per_ping, pings_per_sec);
			res&=q.beams_per_m2.isApprox(res1.beams_per_m2/2);

			q =DensityCalculator.calculateDensity(a, seafloorDepth_m, speed_mps*2, beams_per_ping, pings_per_sec);
			res &= q.beams_per_m2.isApprox(res1.beams_per_m2/2);

			q = DensityCalculator.calculateDensity(a, seafloorDepth_m, speed_mps, beams_per_ping*2, pings_per_sec);
			res &= q.beams_per_m2.isApprox(res1.beams_per_m2*2);

			q = DensityCalculator.calculateDensity(a, seafloorDepth_m, speed_mps, beams_per_ping, pings_per_sec*2);
			res &= q.beams_per_m2.isApprox(res1.beams_per_m2*2);

			return res;
		}
	}
}
