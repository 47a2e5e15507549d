/*
 * Cuts a line a–b against a polygon into the pieces to keep inside it, with three strategies
 * sharing one abstract method. SimpleClipper pairs the centre line's crossings. ClassicExtend
 * lengthens each such piece to cover polygon vertices and crossings inside a rectangle of width wL
 * plus wR around it. ExtendingLineClipper sweeps along the line over entry and exit events from
 * the centre line, both swath side lines and lines through vertices inside the swath, merging
 * overlapping spans. LineClipperQuickTest checks ExtendingLineClipper on small polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.MGeometry;

namespace NaviModel.OptimalParallelRunlines
{
	public class line
	{
		public EVector2D a;
		public EVector2D b;
		public line(EVector2D a, EVector2D b)
		{
			this.a = a;
			this.b = b;
		}
	}

	public abstract class LineClipper
	{
		public abstract List<line> calculateLines(EVector2D a, 
													EVector2D b, 
													EPolygon2D polygon, 
													double wL, double wR);
	}

	public class SimpleClipper : LineClipper
	{
		/// <summary>
		/// Consecutive intersection points are taken as start and end of one inside piece; an
		/// unpaired last point is dropped, and wL and wR are not used.
		/// </summary>
		public override List<line> calculateLines(EVector2D a, EVector2D b, EPolygon2D polygon, double wL, double wR)
		{
			List<EVector2D> interSections=polygon.intersections(a, b);

			List<line> lines=new List<line>();
			for (int i = 0; i < interSections.Count - 1; i += 2)
			{
				a=interSections[i];
				b=interSections[i + 1];
				lines.Add(new line(a, b));
			}

			return lines;
		}
	}

	public class ClassicExtend : LineClipper
	{
		public override List<line> calculateLines(EVector2D a, EVector2D b, EPolygon2D polygon, double wL, double wR)
		{
			List<line> lines=new List<line>();

			List<EVector2D> interSections=polygon.intersections(a, b);

			// Distance the search rectangle reaches past each end of a piece: wL 2 and wR 3 give
			// 12.
			double maxout=4 * Math.Max(wL, wR);
			for (int i = 0; i < interSections.Count - 1; i += 2)
			{
				a=interSections[i];
				b=interSections[i + 1];
				line curline=new line(a, b);
				extend(curline, polygon, maxout, wL, wR);
				lines.Add(curline);
			}

			return lines;
		}

		/// <summary>
		/// Projects a, b and the gathered points onto the unit direction Y, measured from a; a
		/// negative minimum moves the start back, and the maximum, never below the length of a–b,
		/// sets the end. Example: a (0,0), b (10,0) and gathered points projecting to -3 and 12
		/// give a new piece from (-3,0) to (12,0).
		/// </summary>
		private void extend(line q, EPolygon2D polygon, double maxout, double wL, double wR)
		{
			EVector2D a=q.a;
			EVector2D b=q.b;
			EVector2D Y=(b - a).normalize();
			EVector2D X=Y.hatcw();

			List<EVector2D> vv=new List<EVector2D>();
			vv.AddRange(getPointsFromPolygon(a, b, X, Y, wL, wR, maxout, polygon));
			vv.Add(a);
			vv.Add(b);

			List<double> dd=vv.Select(k => Y.dot(k - a)).ToList();
			if (dd.Count > 0)
			{

				double kmin=dd.Min();
				if (kmin < 0)
				{
					q.a=a + Y * kmin;
				}
				double kmax=dd.Max();
				if (kmax > 0)
				{
					q.b=a + Y * kmax;
				}
			}
		}

		/// <summary>
		/// Builds the rectangle p2, p4, p5, p3, reaching maxout past each end and wL and wR to
		/// either side along X, then gathers the polygon vertices it contains plus the polygon's
		/// crossings of its two long sides p2–p4 and p3–p5.
		/// </summary>
		private List<EVector2D> getPointsFromPolygon(EVector2D a, EVector2D b, EVector2D X, EVector2D Y, double wL, double wR, double maxout, EPolygon2D polygon)
		{
			EVector2D p0=a - Y * maxout;
			EVector2D p1=b + Y * maxout;
			EVector2D p2=p0 - X * wL;
			EVector2D p3=p0 + X * wR;
			EVector2D p4=p1 - X * wL;
			EVector2D p5=p1 + X * wR;

			EPolygon2D clip=new EPolygon2D();
			List<EVector2D> loops=new List<EVector2D>();
			loops.Add(p2);
			loops.Add(p4);
			loops.Add(p5);
			loops.Add(p3);
			clip.addLoop(loops);

			List<EVector2D> points=new List<EVector2D>();
			foreach (EVector2D currentp in polygon.getPoints())
			{
				if (clip.Contains(currentp))
				{
					points.Add(currentp);
				}
			}

			points.AddRange(polygon.intersections(p2, p4));
			points.AddRange(polygon.intersections(p3, p5));

			return points;
		}
	}

	public class ExtendingLineClipper : LineClipper
	{
		public override List<line> calculateLines(EVector2D a, EVector2D b, EPolygon2D polygon, double wL, double wR)
		{
			EVector2D K=(b - a).normalize();
			EVector2D X=K.hatcw();

			EVector2D Lleft1=a - X * wL; // The left line of the swath
			EVector2D Lleft2=b - X * wL;
			EVector2D Lright1=a + X * wR; // The right line of the swath
			EVector2D Lright2=b + X * wR;

			List<EVector2D> intersectionsLeft=polygon.intersections(Lleft1, Lleft2);
			List<EVector2D> intersectionsMid=polygon.intersections(a, b);
			List<EVector2D> intersectionsRight=polygon.intersections(Lright1, Lright2);

			List<EVector2D> allnewPoints=new List<EVector2D>();
			// A vertex strictly between the two swath lines can reach into the swath without
			// crossing any of the three lines, so a line through it parallel to K, reaching the
			// length of a–b each way, supplies entry and exit crossings for it.
			foreach (EVector2D currentp in polygon.getPoints())
			{
				double x=X.dot(currentp - a);
				if (-wL < x && x < wR) // If the point won't be clipped out by the swath we need to consider it
				{
					EVector2D startp=currentp - K * (a.Distance(b));
					EVector2D endp=currentp + K * (a.Distance(b));
					List<EVector2D> cutPoints=polygon.intersections(startp, endp);

					allnewPoints.AddRange(cutPoints.Take(cutPoints.Count - cutPoints.Count % 2)); // we only need the cutpoints, because the realpoint is directly behind the cutpoint
				}
			}

			List<clippoint> cpl=new List<clippoint>();
			addClipSections(-1, a, intersectionsLeft, K, cpl);
			addClipSections(0, a, intersectionsMid, K, cpl);
			addClipSections(1, a, intersectionsRight, K, cpl);
			addClipSections(9, a, allnewPoints, K, cpl); // extrasections needed when terrain is in between the swath lines.

			// Orders all events by their distance k along K from a, interleaving events from the
			// different lines.
			cpl=cpl.OrderBy(k => k.k).ToList();
			List<line> resultLines=new List<line>();
			int counter=0;
			double know=0;
			// counter is the number of spans currently open; a piece starts at the entry that
			// lifts it from zero and ends at the exit that returns it to zero, so overlapping
			// spans merge. In simple1_1 entries at 2, 3, 4 and exits at 6, 7, 8 give one piece
			// from 2 to 8.
			for (int i = 0; i < cpl.Count; i++)
			{
				if (cpl[i].goingin)
				{
					if (counter == 0)
					{
						know=cpl[i].k;
					}
					counter++;
				}
				else
				{
					counter--;
					if (counter == 0)
					{
						double k2=cpl[i].k;
						EVector2D p1=a + K * know;
						EVector2D p2=a + K * k2;
						resultLines.Add(new line(p1, p2));
					}
				}
			}

			return resultLines;
		}

		private class clippoint
		{
			public int lineid;
			public EVector2D p;
			public double k;
			public bool goingin;
			public clippoint(int lineid, EVector2D p, double k, bool goingin)
			{
				this.lineid=lineid;
				this.p=p;
				this.k=k;
				this.goingin=goingin;
			}
		}

		/// <summary>
		/// Even-indexed intersections count as entries and odd ones as exits, each placed by its
		/// projection k onto K from a.
		/// </summary>
		private static void addClipSections(int lineid, EVector2D a, List<EVector2D> intersections, EVector2D K, List<clippoint> vv)
		{
			for (int i = 0; i < intersections.Count; i++)
			{
				EVector2D p=intersections[i];
				double k=(p - a).dot(K);
				bool goingin=(i % 2 == 0);
				vv.Add(new clippoint(lineid, p, k, goingin));
			}
		}
	}

	/// <summary>
	/// Each test clips the x axis from -1000 to 1000 with width 2 on both sides. simple1_2 expects
	/// two pieces separated by the notch at (8.5,-3), simple1_3 expects one piece across the
	/// shallower notch at (7.5,-1), and simple1_4 expects a start at vertex x 3.5.
	/// </summary>
	public class LineClipperQuickTest
	{
		public static bool simple1_1()
		{
			ExtendingLineClipper lc=new ExtendingLineClipper();

			EPolygon2D polygon=new EPolygon2D(new List<EVector2D> {
				new EVector2D(1, -4),
				new EVector2D(5, 4),
				new EVector2D(9, -4),
			});

			EVector2D a=new EVector2D(-1000, 0);
			EVector2D b=new EVector2D(1000, 0);

			List<line> lines=lc.calculateLines(a, b, polygon, 2, 2);

			return true
				&& lines.Count == 1
				&& lines[0].a.equalTo(2, 0)
				&& lines[0].b.equalTo(8, 0);
		}

		public static bool simple1_2()
		{
			ExtendingLineClipper lc=new ExtendingLineClipper();

			EPolygon2D polygon=new EPolygon2D(new List<EVector2D> {
				new EVector2D(1, -4),
				new EVector2D(5, 4),
				new EVector2D(8.5, -3),
				new EVector2D(12, 4),
				new EVector2D(16, -4),
			});

			EVector2D a=new EVector2D(-1000, 0);
			EVector2D b=new EVector2D(1000, 0);

			List<line> lines=lc.calculateLines(a, b, polygon, 2, 2);

			return true
				&& lines.Count == 2
				&& lines[0].a.equalTo(2, 0)
				&& lines[0].b.equalTo(8, 0)
				&& lines[1].a.equalTo(9, 0)
				&& lines[1].b.equalTo(15, 0);
		}

		public static bool simple1_3()
		{
			ExtendingLineClipper lc=new ExtendingLineClipper();

			EPolygon2D polygon=new EPolygon2D(new List<EVector2D> {
				new EVector2D(1, -4),
				new EVector2D(5, 4),
				new EVector2D(7.5, -1),
				new EVector2D(10, 4),
				new EVector2D(14, -4),
			});

			EVector2D a=new EVector2D(-1000, 0);
			EVector2D b=new EVector2D(1000, 0);

			List<line> lines=lc.calculateLines(a, b, polygon, 2, 2);

			return true
				&& lines.Count == 1
				&& lines[0].a.equalTo(2, 0)
				&& lines[0].b.equalTo(13, 0);
		}

		public static bool simple1_4()
		{
			ExtendingLineClipper lc=new ExtendingLineClipper();

			EPolygon2D polygon=new EPolygon2D(new List<EVector2D> {
				new EVector2D(3.5,1),
				new EVector2D(5, 4),
				new EVector2D(7.5, -1),
				new EVector2D(6, -4),
			});

			EVector2D a=new EVector2D(-1000, 0);
			EVector2D b=new EVector2D(1000, 0);

			List<line> lines=lc.calculateLines(a, b, polygon, 2, 2);

			return true
				&& lines.Count == 1
				&& lines[0].a.equalTo(3.5, 0)
				&& lines[0].b.equalTo(7.5, 0);
		}

		public static bool simple1_5()
		{
			ExtendingLineClipper lc=new ExtendingLineClipper();

			EPolygon2D polygon=new EPolygon2D(new List<EVector2D> {
				new EVector2D(6,-4),
				new EVector2D(3.5,1),
				new EVector2D(5, 4),
				new EVector2D(10, 4)
			});

			EVector2D a=new EVector2D(-1000, 0);
			EVector2D b=new EVector2D(1000, 0);

			List<line> lines=lc.calculateLines(a, b, polygon, 2, 2);

			return true
				&& lines.Count == 1
				&& lines[0].a.equalTo(3.5, 0)
				&& lines[0].b.equalTo(9, 0);
		}
	}
}
