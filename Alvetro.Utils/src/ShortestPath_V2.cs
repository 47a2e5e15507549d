/*
 * Builds four candidate polylines, named LL, LR, RL and RR, that leave p1 along the direction
 * p0→p1 and reach p2 along p2→p3. Each is made of two circular arcs of the given radius, turning
 * on the side its name gives. The constructor computes all four at once and snaps the first and
 * last point of each nonempty one onto p1 and p2. getShortestPath then picks the shortest nonempty
 * candidate by polyline length. drawArc samples arcs every accuracy_deg degrees into a shared list
 * and skips a start point that repeats the list's last point.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
	public class ShortestPath_V2 : SomeShortestPath
	{
		
		/// <summary>
		/// Kept in the order LL, LR, RL, RR. An entry is empty when that combination found no way
		/// through, and getShortestPath skips it.
		/// </summary>
		public List<List<EVector2D>> potentialPaths;

		public ShortestPath_V2(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)			
		{
			potentialPaths = new List<List<EVector2D>>();
			potentialPaths.Add(LL(p0, p1, p2, p3, radius));
			potentialPaths.Add(LR(p0, p1, p2, p3, radius));
			potentialPaths.Add(RL(p0, p1, p2, p3, radius));
			potentialPaths.Add(RR(p0, p1, p2, p3, radius));

			for (int i = 0; i < potentialPaths.Count; i++)
			{
				List<EVector2D> path = potentialPaths[i];
				if(path.Any())
                {
					// set changes the existing end points in place, pulling them exactly onto p1
					// and p2.
					path.First().set(p1);
					path.Last().set(p2);
				}
			}
		}

		public override List<List<EVector2D>> getPotentialPaths()
        {
			return potentialPaths;
		}

		public override List<EVector2D> getShortestPath()
		{
			List<EVector2D> shortestPath = null;
			// Strict < keeps the earliest of several equally long candidates. Null is returned
			// when every candidate is empty.
			double shortestDist = 1e300;

			for (int i = 0; i < potentialPaths.Count; i++)
			{
				if (!potentialPaths[i].Any())
					continue;
				double newDist = Geometry.calculateLength(potentialPaths[i]);
				if (newDist < shortestDist)
				{
					shortestPath = potentialPaths[i];
					shortestDist = newDist;
				}
			}

			return shortestPath;
		}

		/// <summary>
		/// The circle centers sit a radius away on the hatcw side of p1 and of p2. When they nearly
		/// coincide, within radius·0.0001, one arc around their midpoint joins p1 to p2. Otherwise
		/// each circle gives one arc, ending or starting at a tangent point offset along hat() of
		/// the center line, and the gap between these arcs forms the straight part.
		/// </summary>
		private static List<EVector2D> RR(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
		{
			List<EVector2D> path = new List<EVector2D>();
			EVector2D p0b = Rofend(p0, p1, radius);
			EVector2D p1b = Rofbeg(p2, p3, radius);
			double distanceBetweenRs = p0b.Distance(p1b);

			double anyDistance = radius * 0.0001;
			if (distanceBetweenRs < anyDistance)
			{
				drawArc((p0b + p1b) * 0.5, p1, p2, false, radius, path);
			}
			else
			{
				drawArc(p0b, p1, Lofbeg(p0b, p1b, radius), false, radius, path);
				drawArc(p1b, Lofend(p0b, p1b, radius), p2, false, radius, path);
			}
            return path;
		}
		
		/// <summary>
		/// Mirror of RR: it uses hat() offsets for the centers, left-turning arcs, and tangent
		/// points offset along hatcw().
		/// </summary>
		private static List<EVector2D> LL(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
		{
			List<EVector2D> path = new List<EVector2D>();
			EVector2D p0b = Lofend(p0, p1, radius);
			EVector2D p1b = Lofbeg(p2, p3, radius);
			double distanceBetweenLs = p0b.Distance(p1b);

			double anyDistance = radius * 0.0001;
			if (distanceBetweenLs < anyDistance)
			{
				drawArc((p0b + p1b) * 0.5, p1, p2, true, radius, path);
			}
			else
			{
				drawArc(p0b, p1, Rofbeg(p0b, p1b, radius), true, radius, path);
				drawArc(p1b, Rofend(p0b, p1b, radius), p2, true, radius, path);
			}
            return path;
		}
		
		/// <summary>
		/// These four helpers move a (the beg variants) or b (the end variants) by distance, at
		/// right angles to a→b, using hat() for L or hatcw() for R.
		/// </summary>
		private static EVector2D Lofbeg(EVector2D a, EVector2D b, double distance)
		{
			return (b - a).hat().normalizeto(distance) + a;
		}
		
		private static EVector2D Lofend(EVector2D a, EVector2D b, double distance)
		{
			return (b - a).hat().normalizeto(distance) + b;
		}
		
		private static EVector2D Rofbeg(EVector2D a, EVector2D b, double distance)
		{
			return (b - a).hatcw().normalizeto(distance) + a;
		}
		
		private static EVector2D Rofend(EVector2D a, EVector2D b, double distance)
		{
			return (b - a).hatcw().normalizeto(distance) + b;
		}

		/// <summary>
		/// An inner tangent only exists when the two centers are at least 2·radius apart; the
		/// factor 0.9999 allows for rounding.
		/// </summary>
		private static List<EVector2D> LR(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
		{
			List<EVector2D> path = new List<EVector2D>();
			EVector2D v1 = (p1 - p0).normalize().hatcw();
			EVector2D v2 = (p3 - p2).normalize().hatcw();

			EVector2D p1l = p1 - v1 * radius;
			EVector2D p2r = p2 + v2 * radius;

			if (p1l.Distance(p2r) >= (radius * 2.0) * 0.9999)
			{
				drawLeftRight(p0, p1, p2, p3, radius, path);
			}
			else
			{
				// When the centers are too close, the exit circle is slid along the line of
				// possible right-hand centers until it just touches the first circle. Cutting a
				// circle of radius 2·radius around p1l with that line gives those touching
				// positions.
				ELine2D line = new ELine2D(p2 + v2 * radius, p3 + v2 * radius);
				ECircle2D circle_p1l = new ECircle2D(p1l, radius * 2.0);
				EVector2D p2rBegNew = null;
				EVector2D p2rBegNew2 = null;
				int intersection_count_p2rShifted = circle_p1l.Intersect(line, ref p2rBegNew, ref p2rBegNew2);
				if (intersection_count_p2rShifted == 2)
				{
					// Only positions behind p2, against the direction p2→p3, are used. The arcs
					// then end at pNew, and p2 is added so the path runs straight forward to p2.
					if ((p3 - p2).dot(p2rBegNew - p2) < 0.0)
					{
						EVector2D pNew = p2rBegNew - v2 * radius;
						drawLeftRight(p0, p1, pNew, p3, radius, path);
						path.Add(p2);
					}
					if ((p3 - p2).dot(p2rBegNew2 - p2) < 0.0)
					{
						EVector2D pNew = p2rBegNew2 - v2 * radius;
						drawLeftRight(p0, p1, pNew, p3, radius, path);
						path.Add(p2);
					}
				}
			}

            // The path stays empty when the line misses the circle, only touches it, or both cut
            // points lie ahead of p2.
            return path;
		}

		/// <summary>
		/// Same construction as LR with the sides swapped: a right circle at p1 and a left circle
		/// at p2.
		/// </summary>
		private static List<EVector2D> RL(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
		{
			List<EVector2D> path = new List<EVector2D>();
			EVector2D v1 = (p1 - p0).normalize().hatcw();
			EVector2D v2 = (p3 - p2).normalize().hatcw();
			EVector2D p1r = p1 + v1 * radius;
			EVector2D p2l = p2 - v2 * radius;
			if (p1r.Distance(p2l) >= (radius * 2.0) * 0.9999)
			{
				drawRightLeft(p0, p1, p2, p3, radius, path);
			}
			else
			{
				ELine2D line = new ELine2D(p2 - v2 * radius, p3 - v2 * radius);
				ECircle2D circle_p1r = new ECircle2D(p1r, radius * 2.0);
				EVector2D p2lBegNew = null;
				EVector2D p2lBegNew2 = null;
				int intersection_count_p2lShifted = circle_p1r.Intersect(line, ref p2lBegNew, ref p2lBegNew2);
				if (intersection_count_p2lShifted == 2)
				{
					if ((p3 - p2).dot(p2lBegNew - p2) < 0.0)
					{
						EVector2D pNew = p2lBegNew + v2 * radius;
						drawRightLeft(p0, p1, pNew, p3, radius, path);
						path.Add(p2);
					}
					if ((p3 - p2).dot(p2lBegNew2 - p2) < 0.0)
					{
						EVector2D pNew = p2lBegNew2 + v2 * radius;
						drawRightLeft(p0, p1, pNew, p3, radius, path);
						path.Add(p2);
					}
				}
			}

            return path;
		}

		/// <summary>
		/// Joins the two circles along their inner tangent. beta is the angle at the first center
		/// between the center line and the tangent point, acos(radius / half the center distance);
		/// for example, centers 4·radius apart give cos 0.5 and beta 60°. The clamp to 1 turns
		/// touching or slightly overlapping circles into beta 0. The second tangent point lies in
		/// the opposite direction, at a1end + 180°.
		/// </summary>
		private static void drawRightLeft(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius,List<EVector2D>path)
		{
			EVector2D p0b = Rofend(p0, p1, radius);
			EVector2D p1b = Lofbeg(p2, p3, radius);

			double halfDistance = p0b.Distance(p1b) * 0.5;
			double cosBeta = radius / halfDistance;
			if (cosBeta > 1.0)
				cosBeta = 1.0;
			double beta = Math.Acos(cosBeta) * 180.0 / Math.PI;

			double a1m = (p1b - p0b).anglexDEG();
			double a1start = (p1 - p0b).anglexDEG();
			double a1end = a1m + beta;

			double a2start = a1end + 180.0;
			double a2end = (p2 - p1b).anglexDEG();

			drawArc(p0b, radius, a1start, a1end, false, path);
			drawArc(p1b, radius, a2start, a2end, true, path);
		}

		/// <summary>
		/// Mirror of drawRightLeft: the tangent angle is a1m − beta, and the first arc turns left.
		/// </summary>
		private static void drawLeftRight(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius,List<EVector2D>path)
		{
			EVector2D p0b = Lofend(p0, p1, radius);
			EVector2D p1b = Rofbeg(p2, p3, radius);

			double halfDistance = p0b.Distance(p1b) * 0.5;
            double cosBeta = radius / halfDistance;
            if (cosBeta > 1.0)
                cosBeta = 1.0;
            double beta = Math.Acos(cosBeta) * 180.0 / Math.PI;

			double a1m = (p1b - p0b).anglexDEG();
			double a1start = (p1 - p0b).anglexDEG();
			double a1end = a1m - beta;

			double a2start = a1end + 180.0;
			double a2end = (p2 - p1b).anglexDEG();

			drawArc(p0b, radius, a1start, a1end, true, path);
			drawArc(p1b, radius, a2start, a2end, false, path);
		}

        /// <summary>
        /// The target angle step, in degrees, between sampled arc points.
        /// </summary>
        static double accuracy_deg = 5.0;

		/// <summary>
		/// Converts the start and end angles into points on the circle and hands them to the
		/// point-based overload.
		/// </summary>
		private static void drawArc(EVector2D center, double radius, double a0, double a1, bool leftDirection,List<EVector2D>path)
		{
			EVector2D p0 = new EVector2D(radius, 0.0);
			p0.rotateDEG(a0);
			p0.add(center);
			EVector2D p1 = new EVector2D(radius, 0.0);
			p1.rotateDEG(a1);
			p1.add(center);
			drawArc(center, p0, p1, leftDirection, radius, path);
		}

		private static void drawArc(EVector2D center, EVector2D p0, EVector2D p1, bool leftDirection, double radius, List<EVector2D> path)
		{
			EVector2D v0 = p0-center;
			EVector2D v1 = p1-center;
			double a0 = v0.anglexDEG();
			double a1 = v1.anglexDEG();
            while (a0 > 0.0) a0 -= 360.0;
            while (a0 < -0.0) a0 += 360.0;
            while (a1 > 0.0) a1 -= 360.0;
            while (a1 < -0.0) a1 += 360.0;

            // Angles less than 1° apart count as no arc. Only p1 is added, and only when the path
            // is empty or its last point is more than 0.0001 from p0.
            if (Math.Abs(a1-a0) < 1.0)
            {
                if (!path.Any() || path.Last().Distance(p0) > 0.0001)
                {
					path.Add(new EVector2D(p1));
    	        }
                return;
            }

            // Left arcs sweep upward, so a0 is moved into (a1−360, a1]; right arcs sweep downward,
            // with a0 in [a1, a1+360). Example: a left arc from 350° to 10° sets a0 to −10, a 20°
            // sweep.
            if(leftDirection == true)
            {
                while (a0 < a1) a0 += 360.0;
                while (a0 > a1) a0 -= 360.0;
            }
            else{
                while(a0>a1)a0-=360.0;
                while(a0<a1)a0+=360.0;
            }

			// That 20° sweep gives round(20/5)+1 = 5 points: p0, interior points at −5°, 0° and
			// 5°, then p1. The minimum of 2 keeps both ends.
			int segments = (int)Math.Round(Math.Abs(a1 - a0) / accuracy_deg) + 1;
			if (segments < 2)
			{
				segments = 2;
			}
			// Skipping a start point that repeats the last point lets consecutive arcs join
			// without a doubled vertex.
			if (!path.Any() || path.Last().Distance(p0)>0.0001)
            {
				path.Add(new EVector2D(p0));
            }

			for (int i = 1; i < (segments - 1); i++)
			{
				double a = i * (a1 - a0) / (segments - 1) + a0;
				EVector2D pT = new EVector2D(radius, 0.0);
				pT.rotateDEG(a);
				path.Add(center + pT);
			}
			// The exact end point closes the arc, whatever angles the sampling produced.
			path.Add(new EVector2D(p1));
		}
	}
}
