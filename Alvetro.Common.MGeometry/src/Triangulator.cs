/*
 * Builds a Delaunay-style triangulated surface from 3D points. The input extent seeds four far-off
 * corner points and four triangles. Each point is then inserted into the triangle that contains
 * it, and queued triangles are legalized by flipping edges whose neighbouring vertex lies inside
 * their circumcircle. Exact tests run on coordinates multiplied by doubleScale and cut to long
 * integers, while sourcePoint keeps the double input for heights and volumes. The outline
 * constructor also forces outline edges in as unflippable lines and deletes what lies outside
 * them. Finished triangles feed a quadtree for picking and height lookup, which every public call
 * that changes triangles rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;

namespace Alvetro.Common.MGeometry
{
	public class Triangulator
	{
		/// <summary>
		/// Multiplier applied to every coordinate before it is cut to a long: with 10.0, the value
		/// 12.37 becomes 123 and anything finer than 0.1 merges. tinPoint truncates toward zero
		/// (-1.25 gives -12), while pickingTree queries use Math.Round, so the two can differ by
		/// one unit. The field is static and writable, and points made before a change keep
		/// integers on the old scale.
		/// </summary>
		public static double doubleScale = 10.0;

		/// <summary>
		/// Outcome of a picking query. targetDistance starts at int.MaxValue so the first real hit
		/// always replaces it, and triangle stays null when nothing is hit. closestLine and
		/// closestPoint are filled only by the 3D ray query.
		/// </summary>
		public class PickingResult
		{
			public tinLine closestLine;

			public tinTriangle triangle;

			public tinPoint closestPoint;

			public EVector3D target;

			public double targetDistance = 2147483647.0;
		}

		/// <summary>
		/// Quadtree over finished triangles in the x,y plane. A leaf keeps its triangles in tris;
		/// an inner node sets tris to null and has four childs, and every query tells the two apart
		/// by that null. Boxes are built in scaled integer units and then scaled by 1/doubleScale,
		/// so queries pass input-unit coordinates.
		/// </summary>
		private class pickingTree
		{
			private pickingTree[] childs;

			private List<tinTriangle> tris;

			private EBoundingBox bb = new EBoundingBox();

			/// <summary>
			/// The root box spans every vertex, z included. split runs before Scale so the
			/// quadrants are cut while the box is still in scaled units; each child scales its own
			/// box after its own split.
			/// </summary>
			public pickingTree(List<tinTriangle> triangles)
			{
				foreach (tinTriangle triangle in triangles)
				{
					tinPoint[] points = triangle.points;
					foreach (tinPoint point in points)
					{
						bb.Add(point.x, point.y, point.z);
					}
				}
				tris = triangles;
				split(10);
				bb.Scale(1.0 / doubleScale);
			}

			/// <summary>
			/// Overwrites v.z with the plane height of the first non-deleted leaf triangle under v;
			/// returns false when v is outside every box or triangle. Containment uses rounded
			/// scaled integers, the height uses the exact scaled values: v = (1.23, 4.56) tests
			/// (12, 46) and evaluates GetZ(12.3, 45.6) / 10.
			/// </summary>
			public bool UpdateZ(EVector3D v)
			{
				if (!bb.Contains2D(v))
				{
					return false;
				}
				if (tris == null)
				{
					pickingTree[] children = childs;
					foreach (pickingTree child in children)
					{
						if (child.UpdateZ(v))
						{
							return true;
						}
					}
					return false;
				}
				long x = (long)Math.Round(v.x * doubleScale);
				long y = (long)Math.Round(v.y * doubleScale);
				foreach (tinTriangle tri in tris)
				{
					if (!tri.isDeleted && tri.pointInside(x, y))
					{
						v.z = tri.GetZ(v.x * doubleScale, v.y * doubleScale) / doubleScale;
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Same descent as UpdateZ, but the hit triangle blends per-vertex parameter rows
			/// instead of z; null when nothing contains the point. The rounded integers are passed
			/// on, so the blend position is snapped to the scaled grid.
			/// </summary>
			public double[] getInterpolatedParameters(EVector2D p, double[][] pointParameterList)
			{
				if (!bb.Contains(p))
				{
					return null;
				}
				if (tris == null)
				{
					pickingTree[] children = childs;
					foreach (pickingTree child in children)
					{
						double[] interpolatedParameters = child.getInterpolatedParameters(p, pointParameterList);
						if (interpolatedParameters != null)
						{
							return interpolatedParameters;
						}
					}
					return null;
				}
				long x = (long)Math.Round(p.x * doubleScale);
				long y = (long)Math.Round(p.y * doubleScale);
				foreach (tinTriangle tri in tris)
				{
					if (tri.pointInside(x, y))
					{
						return tri.getInterpolatedParameters(x, y, pointParameterList);
					}
				}
				return null;
			}

			/// <summary>
			/// Intersects a line through pos along -z with the plane of each leaf triangle whose
			/// integer footprint contains pos, keeping in res the hit with the smallest horizontal
			/// distance to pos. Within a leaf the first hit ends the scan; every child is visited,
			/// so res holds the best over all leaves.
			/// </summary>
			private void intersection2D(EVector2D pos, PickingResult res)
			{
				if (!bb.Contains(pos.x, pos.y))
				{
					return;
				}
				if (tris != null)
				{
					foreach (tinTriangle tri in tris)
					{
						if (!tri.pointInside(pos))
						{
							continue;
						}
						EVector3D p = EVector3D.LinePlaneIntersect(tri.points[0].sourcePoint, tri.points[1].sourcePoint - tri.points[0].sourcePoint, tri.points[2].sourcePoint - tri.points[0].sourcePoint, new EVector3D(pos), new EVector3D(0.0, 0.0, -1.0), false);
						if (p != null)
						{
							double length = (pos - new EVector2D(p)).Length;
							if (length < res.targetDistance)
							{
								res.target = p;
								res.targetDistance = length;
								res.triangle = tri;
							}
							break;
						}
					}
				}
				else
				{
					pickingTree[] children = childs;
					foreach (pickingTree child in children)
					{
						child.intersection2D(pos, res);
					}
				}
			}

			public PickingResult intersection2D(EVector2D pos)
			{
				PickingResult pickingResult = new PickingResult();
				intersection2D(pos, pickingResult);
				return pickingResult;
			}

			/// <summary>
			/// After the nearest ray hit, picks the hit triangle's edge whose line passes closest
			/// to the ray and its vertex nearest the hit point; squared distances suffice for the
			/// second comparison. closest is reset between the two searches because they compare
			/// different quantities.
			/// </summary>
			public PickingResult intersection(EVector3D pos, EVector3D ray)
			{
				PickingResult pickingResult = new PickingResult();
				intersection(pos, ray, pickingResult);
				if (pickingResult.triangle != null)
				{
					double closest = 2147483647.0;
					tinLine[] triangleLines = pickingResult.triangle.lines;
					foreach (tinLine line in triangleLines)
					{
						double distance = EVector3D.LineLineClosestDistance(pos, ray, line.A.sourcePoint, line.B.sourcePoint - line.A.sourcePoint);
						if (distance < closest)
						{
							closest = distance;
							pickingResult.closestLine = line;
						}
					}
					closest = 2147483647.0;
					tinPoint[] trianglePoints = pickingResult.triangle.points;
					foreach (tinPoint point in trianglePoints)
					{
						double squaredDistance = (point.sourcePoint - pickingResult.target).squaredlen();
						if (squaredDistance < closest)
						{
							closest = squaredDistance;
							pickingResult.closestPoint = point;
						}
					}
				}
				return pickingResult;
			}

			/// <summary>
			/// Skips subtrees whose box the ray misses. In a leaf every triangle is tested with no
			/// early exit, so result ends with the hit nearest pos over all visited leaves.
			/// </summary>
			private void intersection(EVector3D pos, EVector3D ray, PickingResult result)
			{
				if (!bb.Intersects(pos, ray))
				{
					return;
				}
				if (tris != null)
				{
					foreach (tinTriangle tri in tris)
					{
						EVector3D hit = EVector3D.LinePlaneIntersect(tri.points[0].sourcePoint, tri.points[1].sourcePoint - tri.points[0].sourcePoint, tri.points[2].sourcePoint - tri.points[0].sourcePoint, pos, ray, true);
						if (hit != null)
						{
							double length = (pos - hit).Length;
							if (length < result.targetDistance)
							{
								result.target = hit;
								result.targetDistance = length;
								result.triangle = tri;
							}
						}
					}
				}
				else
				{
					pickingTree[] children = childs;
					foreach (pickingTree child in children)
					{
						child.intersection(pos, ray, result);
					}
				}
			}

			/// <summary>
			/// Child for the quadrant xl..xh by yl..yh in scaled units. It takes every parent
			/// triangle whose integer box touches the quadrant, so a triangle across a quadrant
			/// border lands in each child it touches. Only those triangles widen z, using source z
			/// times doubleScale; vertices without a sourcePoint are skipped.
			/// </summary>
			private pickingTree(List<tinTriangle> triangles, double xl, double xh, double yl, double yh)
			{
				bb.AddXY(xl, yl);
				bb.AddXY(xh, yh);
				tris = new List<tinTriangle>();
				foreach (tinTriangle triangle in triangles)
				{
					if (bb.Touch2D(triangle.xmin, triangle.ymin, triangle.xmax, triangle.ymax))
					{
						tris.Add(triangle);
						tinPoint[] points = triangle.points;
						foreach (tinPoint point in points)
						{
							if (point.sourcePoint != null)
							{
								bb.AddZ(point.sourcePoint.z * doubleScale);
							}
						}
					}
				}
			}

			/// <summary>
			/// Splits a leaf into four equal quadrants while the depth budget is nonzero and it
			/// holds over 50 triangles, so depth stays within 10 levels. A child splits further
			/// only with fewer triangles than its parent: if all 200 triangles of a node touch one
			/// quadrant, that child gets all 200 again and stays a leaf.
			/// </summary>
			private void split(int i)
			{
				if (i != 0 && tris.Count > 50)
				{
					childs = new pickingTree[4];
					childs[0] = new pickingTree(tris, bb.xmin, bb.xmin + bb.dx / 2.0, bb.ymin, bb.ymin + bb.dy / 2.0);
					childs[1] = new pickingTree(tris, bb.xmin + bb.dx / 2.0, bb.xmax, bb.ymin, bb.ymin + bb.dy / 2.0);
					childs[2] = new pickingTree(tris, bb.xmin, bb.xmin + bb.dx / 2.0, bb.ymin + bb.dy / 2.0, bb.ymax);
					childs[3] = new pickingTree(tris, bb.xmin + bb.dx / 2.0, bb.xmax, bb.ymin + bb.dy / 2.0, bb.ymax);
					int count = tris.Count;
					tris = null;
					pickingTree[] children = childs;
					foreach (pickingTree child in children)
					{
						if (child.tris.Count < count)
						{
							child.split(i - 1);
						}
						child.bb.Scale(1.0 / doubleScale);
					}
				}
			}
		}

		/// <summary>
		/// Mesh vertex with two coordinate sets: x, y, z are scaled, truncated longs for every
		/// exact predicate, and sourcePoint holds the double input. isCorner marks the four helper
		/// points outside the data, which come from the integer-only constructor and have no
		/// sourcePoint.
		/// </summary>
		public class tinPoint
		{
			public bool isCorner;

			public long x;

			public long y;

			public long z;

			public EVector3D sourcePoint;

			/// <summary>
			/// With doubleScale 10, (1.25, -3.37, 7.0) gives x = 12, y = -33, z = 70.
			/// </summary>
			public tinPoint(EVector3D v)
			{
				sourcePoint = new EVector3D(v);
				x = (long)(v.x * doubleScale);
				y = (long)(v.y * doubleScale);
				z = (long)(v.z * doubleScale);
			}

			/// <summary>
			/// Recomputes the integers after a caller edits sourcePoint; corners are skipped since
			/// they have no sourcePoint. Triangles keep their cached boxes, areas and circumcircles
			/// until set runs on them again.
			/// </summary>
			internal void pointChanged()
			{
				if (!isCorner)
				{
					x = (long)(sourcePoint.x * doubleScale);
					y = (long)(sourcePoint.y * doubleScale);
					z = (long)(sourcePoint.z * doubleScale);
				}
			}

			/// <summary>
			/// Builds a corner point: z stays 0 and sourcePoint stays null.
			/// </summary>
			internal tinPoint(long x, long y)
			{
				this.x = x;
				this.y = y;
			}

			/// <summary>
			/// Exact collinearity: the cross product of b - a and c - a is zero. For (0,0), (1,1),
			/// (2,2): 1 * 2 == 2 * 1, so true.
			/// </summary>
			public static bool pointsOnLine(tinPoint a, tinPoint b, tinPoint c)
			{
				return (b.y - a.y) * (c.x - a.x) == (c.y - a.y) * (b.x - a.x);
			}

			public double squaredDistance(tinPoint p)
			{
				double dx = p.sourcePoint.x - sourcePoint.x;
				double dy = p.sourcePoint.y - sourcePoint.y;
				double dz = p.sourcePoint.z - sourcePoint.z;
				return dx * dx + dy * dy + dz * dz;
			}
		}

		/// <summary>
		/// Mesh edge shared by up to two triangles, tA and tB. set keeps the endpoint with the
		/// larger y in A, and pointCrossHorizontal and isOnLine depend on A.y &gt;= B.y. doNotFlip
		/// marks a forced outline edge that flipLine and optimize leave in place.
		/// </summary>
		public class tinLine
		{
			internal enum crossType
			{
				NoCross,
				OnLine,
				Cross
			}

			public tinPoint A;

			public tinPoint B;

			public tinTriangle tA;

			public tinTriangle tB;

			public bool doNotFlip;

			public override string ToString()
			{
				return "tinLine ( " + A.ToString() + " -> " + B.ToString() + " )";
			}

			public tinLine(tinPoint A, tinPoint B)
			{
				set(A, B);
			}

			/// <summary>
			/// On equal y the second argument becomes A: set((0,5), (3,2)) keeps A = (0,5), while
			/// set((0,2), (3,2)) gives A = (3,2).
			/// </summary>
			internal void set(tinPoint A, tinPoint B)
			{
				if (A.y > B.y)
				{
					this.A = A;
					this.B = B;
					return;
				}
				this.A = B;
				this.B = A;
			}

			/// <summary>
			/// Replaces this edge, the diagonal shared by tA and tB, with the edge joining their
			/// opposite vertices. It refuses forced edges, edges with one triangle, and any case
			/// where the two new triangles would not tile the same quadrilateral: their doubled
			/// integer areas must both be nonzero and sum to the old total. For the square (0,0),
			/// (2,0), (2,2), (0,2) split along (0,0)-(2,2), 4 + 4 equals 4 + 4, so it flips.
			/// </summary>
			public bool flipLine(triangleCollection tc)
			{
				tinTriangle triA = tA;
				tinTriangle triB = tB;
				if (doNotFlip)
				{
					return false;
				}
				if (triA == null)
				{
					return false;
				}
				if (triB == null)
				{
					return false;
				}
				tinPoint oppositeA = triA.pointNotOnLine(this);
				tinPoint oppositeB = triB.pointNotOnLine(this);
				if (oppositeA == null)
				{
					return false;
				}
				if (oppositeB == null)
				{
					return false;
				}
				long areaBefore = triA.myArea + triB.myArea;
				long areaWithA = tinTriangle.area(A, oppositeA, oppositeB);
				if (areaWithA == 0L)
				{
					return false;
				}
				long areaWithB = tinTriangle.area(B, oppositeA, oppositeB);
				if (areaWithB == 0L)
				{
					return false;
				}
				long areaAfter = areaWithA + areaWithB;
				if (areaBefore != areaAfter)
				{
					return false;
				}
				// lineA1 joins A to oppositeA, lineA2 joins B to oppositeA, lineB1 joins B to
				// oppositeB and lineB2 joins A to oppositeB.
				tinLine lineA1 = triA.lineWithoutPoint(B);
				tinLine lineA2 = triA.lineWithoutPoint(A);
				tinLine lineB1 = triB.lineWithoutPoint(A);
				tinLine lineB2 = triB.lineWithoutPoint(B);
				if (lineA1 == null || lineA2 == null || lineB1 == null || lineB2 == null)
				{
					return false;
				}
				// Every edge is detached before any triangle is rebuilt, because attach shifts tA
				// into tB and would push out a still-valid neighbour.
				lineA1.detach(triA);
				lineA2.detach(triA);
				lineB1.detach(triB);
				lineB2.detach(triB);
				detach(triA);
				detach(triB);
				set(oppositeA, oppositeB);
				// This edge now joins the opposite vertices; triA is rebuilt from the edges at old
				// A and triB from those at old B, reusing both objects so their collection entries
				// stay valid, and both are queued for more optimization.
				triA.set(this, lineA1, lineB2);
				triB.set(this, lineA2, lineB1);
				tc.doOptimize(triA);
				tc.doOptimize(triB);
				return true;
			}

			/// <summary>
			/// Pushes tr into tA and moves the previous tA into tB; a line already holding two
			/// triangles loses its older one.
			/// </summary>
			internal void attach(tinTriangle tr)
			{
				tB = tA;
				tA = tr;
			}

			/// <summary>
			/// One edge's share of a crossing-number test for a ray from (x, y) toward +x. A
			/// non-horizontal edge counts only over B.y &lt;= y &lt; A.y, so a ray through a vertex
			/// counts for the edge whose lower end it is; vertex A itself is still OnLine. lhs
			/// against rhs tells whether the edge is right of the point without division: for
			/// A(0,10), B(10,0) and (2,5), lhs = -50 and rhs = -80, a crossing; for (5,5) both are
			/// -50, on the line.
			/// </summary>
			internal crossType pointCrossHorizontal(long x, long y)
			{
				// A horizontal edge never counts as a crossing; a point on it is OnLine except at
				// its larger-x end, which the triangle's other, non-horizontal edge at that vertex
				// reports.
				if (A.y == B.y && y == A.y)
				{
					if (x < A.x && x >= B.x)
					{
						return crossType.OnLine;
					}
					if (x < B.x && x >= A.x)
					{
						return crossType.OnLine;
					}
					return crossType.NoCross;
				}
				if (y >= A.y)
				{
					if (y == A.y && x == A.x)
					{
						return crossType.OnLine;
					}
					return crossType.NoCross;
				}
				if (y < B.y)
				{
					return crossType.NoCross;
				}
				long lhs = (y - B.y) * (A.x - B.x);
				long rhs = (x - B.x) * (A.y - B.y);
				if (lhs == rhs)
				{
					return crossType.OnLine;
				}
				if (lhs > rhs)
				{
					return crossType.Cross;
				}
				return crossType.NoCross;
			}

			/// <summary>
			/// If tr is tB it is cleared; otherwise tA is taken to be tr and tB moves up, so any
			/// remaining neighbour is always in tA.
			/// </summary>
			internal void detach(tinTriangle tr)
			{
				if (tB == tr)
				{
					tB = null;
					return;
				}
				tA = tB;
				tB = null;
			}

			/// <summary>
			/// Reorders through set so A.y &gt;= B.y still holds; adjacent triangles are not
			/// rebuilt.
			/// </summary>
			internal void exchangePoint(tinPoint oldPoint, tinPoint newPoint)
			{
				if (A == oldPoint)
				{
					set(B, newPoint);
				}
				if (B == oldPoint)
				{
					set(A, newPoint);
				}
			}

			/// <summary>
			/// Gives null when tr is not on this edge and when this edge has no second triangle.
			/// </summary>
			internal tinTriangle otherTriangle(tinTriangle tr)
			{
				if (tA == tr)
				{
					return tB;
				}
				if (tB == tr)
				{
					return tA;
				}
				return null;
			}

			internal tinPoint otherPoint(tinPoint p)
			{
				if (A == p)
				{
					return B;
				}
				if (B == p)
				{
					return A;
				}
				return null;
			}

			/// <summary>
			/// Crossing of the open segments by Cramer's rule on integers: paramA / det is the
			/// position along this edge from A and paramB / det along lnB. det is made positive and
			/// both must lie strictly between 0 and 1, so parallel, collinear or touching edges
			/// give null. Example: (10,10)-(0,0) against (0,10)-(10,0) gives det = -200 and both
			/// params -100, flipped to 200 and 100, so the result is the halfway point (5,5) on
			/// source coordinates.
			/// </summary>
			public EVector3D getCrossPoint(tinLine lnB)
			{
				long dxA = B.x - A.x;
				long negDxB = -(lnB.B.x - lnB.A.x);
				long dyA = B.y - A.y;
				long negDyB = -(lnB.B.y - lnB.A.y);
				long det = dxA * negDyB - negDxB * dyA;
				if (det == 0L)
				{
					return null;
				}
				long paramA = (lnB.A.x - A.x) * negDyB - (lnB.A.y - A.y) * negDxB;
				long paramB = (0L - (lnB.A.x - A.x)) * dyA + (lnB.A.y - A.y) * dxA;
				if (det < 0L)
				{
					det = -det;
					paramA = -paramA;
					paramB = -paramB;
				}
				if (paramA > 0 && paramA < det && paramB > 0 && paramB < det)
				{
					return A.sourcePoint + (B.sourcePoint - A.sourcePoint) * (double)paramA / (double)det;
				}
				return null;
			}

			public bool isOnLine(tinPoint p)
			{
				return isOnLine(p.x, p.y);
			}

			/// <summary>
			/// Exact test on the closed segment, endpoints included: a box check using A.y &gt;=
			/// B.y, then the cross product of B - A and the point minus A must be zero.
			/// </summary>
			public bool isOnLine(long x, long y)
			{
				if (y > A.y)
				{
					return false;
				}
				if (y < B.y)
				{
					return false;
				}
				if (A.x > B.x)
				{
					if (x > A.x)
					{
						return false;
					}
					if (x < B.x)
					{
						return false;
					}
				}
				else
				{
					if (x > B.x)
					{
						return false;
					}
					if (x < A.x)
					{
						return false;
					}
				}
				long dx = B.x - A.x;
				long dy = B.y - A.y;
				long lhs = dx * (y - A.y);
				long rhs = dy * (x - A.x);
				return lhs == rhs;
			}

			/// <summary>
			/// Same setup as getCrossPoint; true only for a crossing strictly inside both segments,
			/// so shared endpoints and collinear overlap do not count.
			/// </summary>
			public bool crosses(tinLine lnB)
			{
				long dxA = B.x - A.x;
				long negDxB = -(lnB.B.x - lnB.A.x);
				long dyA = B.y - A.y;
				long negDyB = -(lnB.B.y - lnB.A.y);
				long det = dxA * negDyB - negDxB * dyA;
				if (det == 0L)
				{
					return false;
				}
				long paramA = (lnB.A.x - A.x) * negDyB - (lnB.A.y - A.y) * negDxB;
				long paramB = (0L - (lnB.A.x - A.x)) * dyA + (lnB.A.y - A.y) * dxA;
				if (det < 0L)
				{
					det = -det;
					paramA = -paramA;
					paramB = -paramB;
				}
				if (paramA <= 0 || paramA >= det)
				{
					return false;
				}
				if (paramB <= 0 || paramB >= det)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Mesh triangle. sortKey and sortKey2 hold its nodes in the collection's all list and
		/// corner list. The box, myArea and circumcircle fields cache the integer coordinates and
		/// are rebuilt only by set. dirty means it waits in the optimization queue; isDeleted hides
		/// it from GetTriangles and so from picking trees built later.
		/// </summary>
		public class tinTriangle
		{
			internal object sortKey;

			internal object sortKey2;

			public bool isDeleted;

			internal long xmin;

			internal long ymin;

			internal long xmax;

			internal long ymax;

			/// <summary>
			/// Twice the area in squared scaled units, from area(a, b, c).
			/// </summary>
			public long myArea;

			private double cX;

			private double cY;

			/// <summary>
			/// R_SQ_L and R_SQ_H bracket the squared circumradius; pointInsideCircle trusts the
			/// floating-point distance only outside this band.
			/// </summary>
			private double R_SQ_L;

			private double R_SQ_H;

			public bool dirty;

			public tinLine[] lines = new tinLine[3];

			public tinPoint[] points = new tinPoint[3];

			public tinTriangle(tinLine A, tinLine B, tinLine C)
			{
				set(A, B, C);
			}

			/// <summary>
			/// Centroid from the truncated integers, converted back to input units.
			/// </summary>
			public void getCenter(EVector3D p)
			{
				p.x = (double)(points[0].x + points[1].x + points[2].x) / (3.0 * doubleScale);
				p.y = (double)(points[0].y + points[1].y + points[2].y) / (3.0 * doubleScale);
				p.z = (double)(points[0].z + points[1].z + points[2].z) / (3.0 * doubleScale);
			}

			private void bbAdd(long x, long y)
			{
				if (x < xmin)
				{
					xmin = x;
				}
				if (x > xmax)
				{
					xmax = x;
				}
				if (y < ymin)
				{
					ymin = y;
				}
				if (y > ymax)
				{
					ymax = y;
				}
			}

			/// <summary>
			/// A and B must share one endpoint and C join their other ends. points[0] becomes the
			/// shared point, points[1] B's other end and points[2] A's other end, so lines[0]
			/// misses points[1], lines[1] misses points[2] and lines[2] misses points[0], which
			/// pointNotOnLine relies on. The box starts at extreme values so the first vertex sets
			/// it, and each edge gets this triangle attached.
			/// </summary>
			internal void set(tinLine A, tinLine B, tinLine C)
			{
				xmin = (ymin = long.MaxValue);
				xmax = (ymax = long.MinValue);
				lines[0] = A;
				lines[1] = B;
				lines[2] = C;
				if (B.A == A.A)
				{
					points[0] = A.A;
					points[1] = B.B;
					points[2] = A.B;
				}
				if (B.A == A.B)
				{
					points[0] = A.B;
					points[1] = B.B;
					points[2] = A.A;
				}
				if (B.B == A.A)
				{
					points[0] = A.A;
					points[1] = B.A;
					points[2] = A.B;
				}
				if (B.B == A.B)
				{
					points[0] = A.B;
					points[1] = B.A;
					points[2] = A.A;
				}
				A.attach(this);
				B.attach(this);
				C.attach(this);
				tinPoint[] trianglePoints = points;
				foreach (tinPoint point in trianglePoints)
				{
					bbAdd(point.x, point.y);
				}
				calcC();
			}

			/// <summary>
			/// Circumcenter in scaled units, solved from the perpendicular bisectors of a-b and a-c
			/// with determinant det. For a = (0,0), b = (2,0), c = (0,2): det = 4, both bracketed
			/// sums are 8, halving and dividing gives (1,1) and squared radius 2. It also refreshes
			/// myArea.
			/// </summary>
			private void calcC()
			{
				tinPoint a = points[0];
				tinPoint b = points[1];
				tinPoint c = points[2];
				double dyAB = a.y - b.y;
				double dxBA = 0.0 - (a.x - b.x);
				double dyAC = a.y - c.y;
				double dxCA = 0.0 - (a.x - c.x);
				double det = (0.0 - dxBA) * dyAC + dxCA * dyAB;
				double cxFromYAB = dyAB * dyAC;
				double cxFromYAC = (0.0 - dyAB) * dyAC;
				double cxFromXAC = dyAB * dxCA;
				double cxFromXAB = det - cxFromXAC;
				double cyFromXAC = dxBA * dxCA;
				double cyFromXAB = 0.0 - cyFromXAC;
				double cyFromYAC = (0.0 - dxBA) * dyAC;
				double cyFromYAB = det - cyFromYAC;
				cX = (a.x + (double)b.x) * cxFromXAB;
				cX += (a.y + (double)b.y) * cxFromYAB;
				cX += (a.x + (double)c.x) * cxFromXAC;
				cX += (a.y + (double)c.y) * cxFromYAC;
				cX *= 0.5;
				cX /= det;
				cY = (a.x + (double)b.x) * cyFromXAB;
				cY += (a.y + (double)b.y) * cyFromYAB;
				cY += (a.x + (double)c.x) * cyFromXAC;
				cY += (a.y + (double)c.y) * cyFromYAC;
				cY *= 0.5;
				cY /= det;
				double radiusSq = (a.x - cX) * (a.x - cX) + (a.y - cY) * (a.y - cY);
				// With squared radius 1,000,000 the band runs from 999,999.99 to 1,000,000.001.
				R_SQ_H = radiusSq * 1.000000001;
				R_SQ_L = radiusSq * 0.99999999;
				myArea = area(a, b, c);
			}

			internal bool pointInside(tinPoint pt)
			{
				return pointInside(pt.x, pt.y);
			}

			public bool pointInside(EVector2D v)
			{
				return pointInside((long)(v.x * doubleScale), (long)(v.y * doubleScale));
			}

			/// <summary>
			/// Box rejection, then a crossing count of a ray toward +x over the three edges. Any
			/// OnLine result returns true, so boundary points count as inside and a point on a
			/// shared edge is inside both triangles. Inside crosses exactly one edge; outside
			/// crosses zero or two.
			/// </summary>
			internal bool pointInside(long X, long Y)
			{
				if (X < xmin || X > xmax || Y < ymin || Y > ymax)
				{
					return false;
				}
				int crossings = 0;
				tinLine.crossType cross = lines[0].pointCrossHorizontal(X, Y);
				if (cross == tinLine.crossType.OnLine)
				{
					return true;
				}
				if (cross == tinLine.crossType.Cross)
				{
					crossings++;
				}
				cross = lines[1].pointCrossHorizontal(X, Y);
				if (cross == tinLine.crossType.OnLine)
				{
					return true;
				}
				if (cross == tinLine.crossType.Cross)
				{
					crossings++;
				}
				cross = lines[2].pointCrossHorizontal(X, Y);
				if (cross == tinLine.crossType.OnLine)
				{
					return true;
				}
				if (cross == tinLine.crossType.Cross)
				{
					crossings++;
				}
				return crossings == 1;
			}

			/// <summary>
			/// In-circle test. Distances clearly outside or inside the band are settled in floating
			/// point; only points near the circle reach the exact determinant. Above squared radius
			/// 1e8 the BigInteger version is used because the three-factor products grow with the
			/// fourth power of coordinate differences and could exceed long. Points exactly on the
			/// circle return false.
			/// </summary>
			public bool pointInsideCircle(tinPoint p)
			{
				double distanceSq = (p.x - cX) * (p.x - cX) + (p.y - cY) * (p.y - cY);
				if (distanceSq > R_SQ_H)
				{
					return false;
				}
				if (distanceSq < R_SQ_L)
				{
					return true;
				}
				if (R_SQ_H > 100000000.0)
				{
					return pointInsideCircle_SLOW(p);
				}
				long dax = points[0].x - p.x;
				long day = points[0].y - p.y;
				long dbx = points[1].x - p.x;
				long dby = points[1].y - p.y;
				long dcx = points[2].x - p.x;
				long dcy = points[2].y - p.y;
				// dpx and dpy are always zero, so each row is a vertex offset from p and its
				// squared length.
				long dpx = p.x - p.x;
				long dpy = p.y - p.y;
				// Clockwise vertices swap b and c, so the determinant is positive exactly when p
				// is strictly inside.
				if ((dbx - dax) * (dcy - day) - (dby - day) * (dcx - dax) < 0)
				{
					long tmpX = dbx;
					dbx = dcx;
					dcx = tmpX;
					long tmpY = dby;
					dby = dcy;
					dcy = tmpY;
				}
				long aRowX = dax - dpx;
				long aRowY = day - dpy;
				long aRowSq = dax * dax - dpx * dpx + day * day - dpy * dpy;
				long bRowX = dbx - dpx;
				long bRowY = dby - dpy;
				long bRowSq = dbx * dbx - dpx * dpx + dby * dby - dpy * dpy;
				long cRowX = dcx - dpx;
				long cRowY = dcy - dpy;
				long cRowSq = dcx * dcx - dpx * dpx + dcy * dcy - dpy * dpy;
				if (aRowX * bRowY * cRowSq + aRowY * bRowSq * cRowX + aRowSq * bRowX * cRowY - aRowSq * bRowY * cRowX - aRowY * bRowX * cRowSq - aRowX * bRowSq * cRowY <= 0)
				{
					return false;
				}
				return true;
			}

			private bool pointInsideCircle_SLOW(tinPoint p)
			{
				BigInteger dax = (BigInteger)(points[0].x - p.x);
				BigInteger day = (BigInteger)(points[0].y - p.y);
				BigInteger dbx = (BigInteger)(points[1].x - p.x);
				BigInteger dby = (BigInteger)(points[1].y - p.y);
				BigInteger dcx = (BigInteger)(points[2].x - p.x);
				BigInteger dcy = (BigInteger)(points[2].y - p.y);
				BigInteger dpx = (BigInteger)(p.x - p.x);
				BigInteger dpy = (BigInteger)(p.y - p.y);
				if ((dbx - dax) * (dcy - day) - (dby - day) * (dcx - dax) < 0)
				{
					BigInteger tmpX = dbx;
					dbx = dcx;
					dcx = tmpX;
					BigInteger tmpY = dby;
					dby = dcy;
					dcy = tmpY;
				}
				BigInteger aRowX = dax - dpx;
				BigInteger aRowY = day - dpy;
				BigInteger aRowSq = dax * dax - dpx * dpx + day * day - dpy * dpy;
				BigInteger bRowX = dbx - dpx;
				BigInteger bRowY = dby - dpy;
				BigInteger bRowSq = dbx * dbx - dpx * dpx + dby * dby - dpy * dpy;
				BigInteger cRowX = dcx - dpx;
				BigInteger cRowY = dcy - dpy;
				BigInteger cRowSq = dcx * dcx - dpx * dpx + dcy * dcy - dpy * dpy;
				if ((aRowX * bRowY * cRowSq + aRowY * bRowSq * cRowX + aRowSq * bRowX * cRowY - aRowSq * bRowY * cRowX - aRowY * bRowX * cRowSq - aRowX * bRowSq * cRowY).Sign <= 0)
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Twice the unsigned area from the integer cross product, left unhalved so it stays
			/// exact; (0,0), (2,0), (0,2) gives 4.
			/// </summary>
			public static long area(tinPoint A, tinPoint B, tinPoint C)
			{
				long dx = B.x;
				dx -= A.x;
				long dy = C.y;
				dy -= A.y;
				long cross = dx * dy;
				dx = C.x;
				dx -= A.x;
				dy = B.y;
				dy -= A.y;
				cross -= dx * dy;
				if (cross >= 0)
				{
					return cross;
				}
				return 0 - cross;
			}

			/// <summary>
			/// Unsigned area on source coordinates, halved.
			/// </summary>
			public double area()
			{
				double dx = points[1].sourcePoint.x;
				dx -= points[0].sourcePoint.x;
				double dy = points[2].sourcePoint.y;
				dy -= points[0].sourcePoint.y;
				double cross = dx * dy;
				dx = points[2].sourcePoint.x;
				dx -= points[0].sourcePoint.x;
				dy = points[1].sourcePoint.y;
				dy -= points[0].sourcePoint.y;
				cross -= dx * dy;
				cross *= 0.5;
				if (cross >= 0.0)
				{
					return cross;
				}
				return 0.0 - cross;
			}

			/// <summary>
			/// For each unforced edge with a neighbour whose far vertex lies strictly inside this
			/// circumcircle, tries a flip. It returns after the first success because flipLine has
			/// rebuilt this triangle's lines and points under the loop; true tells runOptimizer
			/// another pass is needed.
			/// </summary>
			public bool optimize(triangleCollection tc)
			{
				tinLine[] triangleLines = lines;
				foreach (tinLine line in triangleLines)
				{
					if (line.doNotFlip)
					{
						continue;
					}
					tinTriangle neighbour = line.otherTriangle(this);
					if (neighbour != null)
					{
						tinPoint opposite = neighbour.pointNotOnLine(line);
						if (pointInsideCircle(opposite))
						{
							if (line.flipLine(tc))
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Inserts pt, which the caller found inside this triangle. A pt equal to a vertex
			/// changes nothing. On an edge with a neighbour, both triangles become four around pt;
			/// otherwise this triangle becomes three. Existing objects are reused, so two new
			/// triangles are added either way.
			/// </summary>
			public void addPoint(tinPoint pt, triangleCollection res)
			{
				tinLine[] triangleLines = lines;
				foreach (tinLine line in triangleLines)
				{
					if (line.pointCrossHorizontal(pt.x, pt.y) != tinLine.crossType.OnLine)
					{
						continue;
					}
					if (line.A.x == pt.x && line.A.y == pt.y)
					{
						return;
					}
					if (line.B.x == pt.x && line.B.y == pt.y)
					{
						return;
					}
					tinTriangle neighbour = line.tA;
					if (neighbour == this)
					{
						neighbour = line.tB;
					}
					tinPoint startPoint = line.A;
					tinPoint endPoint = line.B;
					if (neighbour == null)
					{
						continue;
					}
					// edgeA1 joins startPoint to oppositeA, edgeA2 endPoint to oppositeA, edgeB1
					// endPoint to oppositeB and edgeB2 startPoint to oppositeB; all are detached
					// from both old triangles before any is rebuilt.
					tinPoint oppositeA = line.tA.pointNotOnLine(line);
					tinPoint oppositeB = line.tB.pointNotOnLine(line);
					tinLine edgeA1 = line.tA.lineWithoutPoint(endPoint);
					tinLine edgeA2 = line.tA.lineWithoutPoint(startPoint);
					tinLine edgeB1 = line.tB.lineWithoutPoint(startPoint);
					tinLine edgeB2 = line.tB.lineWithoutPoint(endPoint);
					edgeA1.detach(line.tA);
					edgeA2.detach(line.tA);
					edgeB1.detach(line.tB);
					edgeB2.detach(line.tB);
					line.detach(line.tB);
					line.detach(line.tA);
					// The old edge is shortened to startPoint–pt and splitLine covers endPoint–pt,
					// giving (oppositeA, pt, startPoint), (oppositeA, pt, endPoint), (oppositeB,
					// pt, endPoint) and (oppositeB, pt, startPoint).
					tinLine splitLine = new tinLine(endPoint, pt);
					line.set(startPoint, pt);
					tinLine spokeA = new tinLine(oppositeA, pt);
					tinLine spokeB = new tinLine(oppositeB, pt);
					tinTriangle triA = new tinTriangle(spokeA, line, edgeA1);
					res.Add(triA);
					tinTriangle triB = new tinTriangle(spokeA, splitLine, edgeA2);
					res.Add(triB);
					neighbour.set(spokeB, splitLine, edgeB1);
					set(spokeB, line, edgeB2);
					res.used(neighbour);
					return;
				}
				// Interior case: three spokes to the vertices. The old edges are detached and then
				// found again by lineWithoutPoint, which works because lines is unchanged until
				// set; spoke1 is reused to hold edge points[0]–points[2] for this triangle.
				tinLine spoke0 = new tinLine(pt, points[0]);
				tinLine spoke1 = new tinLine(pt, points[1]);
				tinLine spoke2 = new tinLine(pt, points[2]);
				triangleLines = lines;
				foreach (tinLine edge in triangleLines)
				{
					edge.detach(this);
				}
				tinTriangle tri0 = new tinTriangle(spoke0, spoke1, lineWithoutPoint(points[2]));
				res.Add(tri0);
				tinTriangle tri1 = new tinTriangle(spoke1, spoke2, lineWithoutPoint(points[0]));
				res.Add(tri1);
				spoke1 = lineWithoutPoint(points[1]);
				set(spoke0, spoke1, spoke2);
			}

			/// <summary>
			/// Walks from a vertex through the three edges with otherPoint; Conditional("DEBUG")
			/// drops calls unless DEBUG is defined.
			/// </summary>
			[Conditional("DEBUG")]
			public void VERIFY()
			{
				tinLine line0 = lines[0];
				tinLine line1 = lines[1];
				tinLine line2 = lines[2];
				tinPoint point = line0.A;
				if (line2.A == point)
				{
					point = line0.B;
				}
				if (line2.B == point)
				{
					point = line0.B;
				}
				point = line1.otherPoint(point);
				point = line2.otherPoint(point);
				point = line0.otherPoint(point);
				point = line1.otherPoint(point);
			}

			[Conditional("DEBUG")]
			private void VERIFYPOINT(tinPoint p)
			{
				tinPoint[] trianglePoints = points;
				foreach (tinPoint point in trianglePoints)
				{
					if (point == p)
					{
						break;
					}
				}
			}

			/// <summary>
			/// Relies on the vertex order set establishes; null when l is not an edge here.
			/// </summary>
			public tinPoint pointNotOnLine(tinLine l)
			{
				if (l == lines[0])
				{
					return points[1];
				}
				if (l == lines[1])
				{
					return points[2];
				}
				if (l == lines[2])
				{
					return points[0];
				}
				return null;
			}

			/// <summary>
			/// For a vertex this is the opposite edge; for any other point, lines[0].
			/// </summary>
			public tinLine lineWithoutPoint(tinPoint myPoint)
			{
				tinLine[] triangleLines = lines;
				foreach (tinLine line in triangleLines)
				{
					if (line.A != myPoint && line.B != myPoint)
					{
						return line;
					}
				}
				return null;
			}

			public tinLine otherLineWithPoint(tinLine ln, tinPoint point)
			{
				for (int i = 0; i < 3; i++)
				{
					if (lines[i] != ln)
					{
						if (lines[i].A == point)
						{
							return lines[i];
						}
						if (lines[i].B == point)
						{
							return lines[i];
						}
					}
				}
				return null;
			}

			/// <summary>
			/// When isClockwise2D(l.A, l.B, opposite) holds, returns the other edge through l.B,
			/// else the one through l.A; nextCounterClockwise picks the reverse, and getBoundary
			/// turns around vertices with them.
			/// </summary>
			public tinLine nextClockwise(tinLine l)
			{
				tinPoint opposite = pointNotOnLine(l);
				if (EVector3D.isClockwise2D(l.A.sourcePoint, l.B.sourcePoint, opposite.sourcePoint))
				{
					return lineWithoutPoint(l.A);
				}
				return lineWithoutPoint(l.B);
			}

			public tinLine nextCounterClockwise(tinLine l)
			{
				tinPoint opposite = pointNotOnLine(l);
				if (EVector3D.isClockwise2D(l.A.sourcePoint, l.B.sourcePoint, opposite.sourcePoint))
				{
					return lineWithoutPoint(l.B);
				}
				return lineWithoutPoint(l.A);
			}

			/// <summary>
			/// Net results: volume and area above z = 0 minus those below.
			/// </summary>
			public void calcVolume(out double v, out double a)
			{
				calcVolume(points[0].sourcePoint, points[1].sourcePoint, points[2].sourcePoint, out var vl, out v, out var al, out a);
				a -= al;
				v -= vl;
			}

			/// <summary>
			/// Volume between the triangle and the plane z = 0, split into above (vh, ah) and below
			/// (vl, al). A one-sided triangle uses horizontal area times mean z; one with vertices
			/// on both sides is cut along z = 0 into one-sided pieces and recursed. Example:
			/// (0,0,0), (10,0,10), (0,10,0) has area 50 and mean z 10/3, so vh is about 166.67 and
			/// ah is 50.
			/// </summary>
			public static void calcVolume(EVector3D A, EVector3D B, EVector3D C, out double vl, out double vh, out double al, out double ah)
			{
				double zA = A.z;
				double zB = B.z;
				double zC = C.z;
				double yA = A.y - A.y;
				double yB = B.y - A.y;
				double yC = C.y - A.y;
				double xA = A.x - A.x;
				double xB = B.x - A.x;
				double xC = C.x - A.x;
				// Any negative z sets below; with no positive z as well the whole triangle counts
				// as below, zeros included.
				bool below = false;
				if (zA < 0.0 || zB < 0.0 || zC < 0.0)
				{
					below = true;
					if (zA > 0.0 || zB > 0.0 || zC > 0.0)
					{
						// Sorts so A.z >= B.z >= C.z; if B is above zero, A and C swap, so A ends
						// as the lone vertex on its side and crossB, crossC are where edges A–B
						// and A–C meet z = 0.
						if (A.z < B.z)
						{
							EVector3D swap = A;
							A = B;
							B = swap;
						}
						if (A.z < C.z)
						{
							EVector3D swap = A;
							A = C;
							C = swap;
						}
						if (B.z < C.z)
						{
							EVector3D swap = C;
							C = B;
							B = swap;
						}
						if (B.z > 0.0)
						{
							EVector3D swap = A;
							A = C;
							C = swap;
						}
						double fraction = (0.0 - A.z) / (B.z - A.z);
						EVector3D crossB = A + (B - A) * fraction;
						fraction = (0.0 - A.z) / (C.z - A.z);
						EVector3D crossC = A + (C - A) * fraction;
						// z is forced to exactly zero so no piece straddles the plane; the pieces
						// are the lone-vertex triangle and the quadrilateral crossB, B, C, crossC
						// as two triangles.
						crossB.z = (crossC.z = 0.0);
						vl = (vh = (al = (ah = 0.0)));
						double partVl;
						double partVh;
						double partAl;
						double partAh;
						calcVolume(A, crossB, crossC, out partVl, out partVh, out partAl, out partAh);
						vl += partVl;
						vh += partVh;
						al += partAl;
						ah += partAh;
						calcVolume(C, crossB, crossC, out partVl, out partVh, out partAl, out partAh);
						vl += partVl;
						vh += partVh;
						al += partAl;
						ah += partAh;
						calcVolume(C, crossB, B, out partVl, out partVh, out partAl, out partAh);
						vl += partVl;
						vh += partVh;
						al += partAl;
						ah += partAh;
						return;
					}
				}
				// Shoelace formula with A at the origin. The locals were read before any swap,
				// which only matters on the recursing branch that never reaches here.
				double baseArea = xA * yB - xB * yA + xB * yC - xC * yB + xC * yA - xA * yC;
				baseArea /= 2.0;
				if (baseArea < 0.0)
				{
					baseArea = 0.0 - baseArea;
				}
				double volume = (zA + zB + zC) * baseArea / 3.0;
				if (volume < 0.0)
				{
					volume = 0.0 - volume;
				}
				if (below)
				{
					al = baseArea;
					vl = volume;
					vh = (ah = 0.0);
				}
				else
				{
					ah = baseArea;
					vh = volume;
					vl = (al = 0.0);
				}
			}

			/// <summary>
			/// Plane height in input units: u and v weight edges p0→p1 and p0→p2 via Cramer's rule,
			/// so (x, y) = p1 gives u = 1, v = 0 and p1's z; outside points get the extended plane.
			/// </summary>
			public double GetSourceZ(double x, double y)
			{
				tinPoint p0 = points[0];
				tinPoint p1 = points[1];
				tinPoint p2 = points[2];
				EVector3D edge1 = p1.sourcePoint - p0.sourcePoint;
				EVector3D edge2 = p2.sourcePoint - p0.sourcePoint;
				double invDet = 1.0 / (edge1.x * edge2.y - edge1.y * edge2.x);
				double u = edge2.y * (x - p0.sourcePoint.x) - edge2.x * (y - p0.sourcePoint.y);
				double v = (0.0 - edge1.y) * (x - p0.sourcePoint.x) + edge1.x * (y - p0.sourcePoint.y);
				u *= invDet;
				v *= invDet;
				return p0.sourcePoint.z + u * edge1.z + v * edge2.z;
			}

			/// <summary>
			/// Same formula on integer coordinates; inputs and result are in scaled units.
			/// </summary>
			public double GetZ(double x, double y)
			{
				tinPoint p0 = points[0];
				tinPoint p1 = points[1];
				tinPoint p2 = points[2];
				double dx1 = p1.x - p0.x;
				double dy1 = p1.y - p0.y;
				double dz1 = p1.z - p0.z;
				double dx2 = p2.x - p0.x;
				double dy2 = p2.y - p0.y;
				double dz2 = p2.z - p0.z;
				double invDet = 1.0 / (dx1 * dy2 - dy1 * dx2);
				double u = dy2 * (x - p0.x) - dx2 * (y - p0.y);
				double v = (0.0 - dy1) * (x - p0.x) + dx1 * (y - p0.y);
				u *= invDet;
				v *= invDet;
				return p0.z + u * dz1 + v * dz2;
			}

			/// <summary>
			/// Each vertex's integer z is read as a row index into pointParameterList, so every
			/// vertex z must be a valid index. Parameters blend with GetZ's weights: u = 0.25, v =
			/// 0.5 and values 0, 4, 8 give 0 + 0.25 * 4 + 0.5 * 8 = 5.
			/// </summary>
			internal double[] getInterpolatedParameters(double x, double y, double[][] pointParameterList)
			{
				int index0 = (int)points[0].z;
				int index1 = (int)points[1].z;
				int index2 = (int)points[2].z;
				double[] params0 = pointParameterList[index0];
				double[] params1 = pointParameterList[index1];
				double[] params2 = pointParameterList[index2];
				double dx1 = points[1].x - points[0].x;
				double dy1 = points[1].y - points[0].y;
				double dx2 = points[2].x - points[0].x;
				double dy2 = points[2].y - points[0].y;
				double invDet = 1.0 / (dx1 * dy2 - dy1 * dx2);
				double u = dy2 * (x - points[0].x) - dx2 * (y - points[0].y);
				double v = (0.0 - dy1) * (x - points[0].x) + dx1 * (y - points[0].y);
				u *= invDet;
				v *= invDet;
				double[] result = new double[params0.Length];
				for (int i = 0; i < result.Length; i++)
				{
					double delta1 = params1[i] - params0[i];
					double delta2 = params2[i] - params0[i];
					result[i] = params0[i] + u * delta1 + v * delta2;
				}
				return result;
			}

			/// <summary>
			/// Volume between this surface and tr's where both cover the plane, with heights as
			/// this minus tr. The overlap polygon gathers this triangle's vertices inside tr, tr's
			/// vertices inside this (without xy repeats) and every proper edge crossing. Boxes
			/// meeting only along a line give zero at once.
			/// </summary>
			internal void commonVolume(tinTriangle tr, out double vl, out double vh, out double al, out double ah)
			{
				int insideThis = 0;
				int insideOther = 0;
				if (xmax <= tr.xmin || xmin >= tr.xmax || ymax <= tr.ymin || ymin >= tr.ymax)
				{
					al = (ah = 0.0);
					vl = (vh = 0.0);
					return;
				}
				int onEdge = 0;
				List<EVector3D> polygon = new List<EVector3D>();
				tinPoint[] trianglePoints = points;
				foreach (tinPoint point in trianglePoints)
				{
					if (!tr.pointInside(point))
					{
						continue;
					}
					tinLine[] trEdges = tr.lines;
					foreach (tinLine edge in trEdges)
					{
						if (edge.isOnLine(point.x, point.y))
						{
							onEdge++;
							break;
						}
					}
					EVector3D corner = new EVector3D(point.sourcePoint);
					corner.z -= tr.GetSourceZ(corner.x, corner.y);
					polygon.Add(corner);
					insideThis++;
				}
				// This triangle lies wholly in tr: its corners are lowered by tr's height and
				// measured directly.
				if (insideThis == 3)
				{
					EVector3D cornerA = new EVector3D(points[0].sourcePoint);
					cornerA.z -= tr.GetSourceZ(cornerA.x, cornerA.y);
					EVector3D cornerB = new EVector3D(points[1].sourcePoint);
					cornerB.z -= tr.GetSourceZ(cornerB.x, cornerB.y);
					EVector3D cornerC = new EVector3D(points[2].sourcePoint);
					cornerC.z -= tr.GetSourceZ(cornerC.x, cornerC.y);
					calcVolume(cornerA, cornerB, cornerC, out vl, out vh, out al, out ah);
					return;
				}
				trianglePoints = tr.points;
				foreach (tinPoint point in trianglePoints)
				{
					if (!pointInside(point))
					{
						continue;
					}
					tinLine[] ownEdges = lines;
					foreach (tinLine edge in ownEdges)
					{
						if (edge.isOnLine(point.x, point.y))
						{
							onEdge++;
							break;
						}
					}
					EVector3D corner = new EVector3D(point.sourcePoint);
					corner.z = GetSourceZ(corner.x, corner.y) - corner.z;
					bool duplicate = false;
					foreach (EVector3D existing in polygon)
					{
						if (existing.equalxy(corner))
						{
							duplicate = true;
							break;
						}
					}
					if (!duplicate)
					{
						polygon.Add(corner);
					}
					insideOther++;
				}
				// tr lies wholly inside this: the swapped call measures tr minus this, so its low
				// and high outputs are exchanged.
				if (insideOther == 3)
				{
					tr.commonVolume(this, out vh, out vl, out ah, out al);
					return;
				}
				tinLine[] thisLines = lines;
				foreach (tinLine line in thisLines)
				{
					tinLine[] trLines = tr.lines;
					foreach (tinLine trLine in trLines)
					{
						if (line.crosses(trLine))
						{
							EVector3D crossPoint = line.getCrossPoint(trLine);
							crossPoint.z = GetSourceZ(crossPoint.x, crossPoint.y) - tr.GetSourceZ(crossPoint.x, crossPoint.y);
							polygon.Add(crossPoint);
						}
					}
				}
				ah = (al = (vh = (vl = 0.0)));
				// Three points form the overlap directly; more are triangulated with the point
				// constructor and summed; fewer leave zeros.
				if (polygon.Count == 3)
				{
					calcVolume(polygon[0], polygon[1], polygon[2], out vl, out vh, out al, out ah);
				}
				else if (polygon.Count > 3)
				{
					Triangulator triangulator = new Triangulator(polygon);
					foreach (tinTriangle triangle in triangulator.GetTriangles())
					{
						calcVolume(triangle.points[0].sourcePoint, triangle.points[1].sourcePoint, triangle.points[2].sourcePoint, out double partVl, out double partVh, out double partAl, out double partAh);
						vl += partVl;
						vh += partVh;
						al += partAl;
						ah += partAh;
					}
				}
			}

			/// <summary>
			/// Triangulates the region as one forced outline from each line's two endpoints; a
			/// shared endpoint appears twice in a row, which addPoint ignores and ensureLine
			/// accepts as zero length. commonVolume results against each region triangle accumulate
			/// into V and A.
			/// </summary>
			public void calcVolume(EPolygon2D region, out double V, out double A)
			{
				List<List<EVector3D>> outlines = new List<List<EVector3D>>();
				List<EVector3D> outline = new List<EVector3D>();
				outlines.Add(outline);
				foreach (EPolygon2D.Line line in region.GetLines())
				{
					outline.Add(new EVector3D(line.A));
					outline.Add(new EVector3D(line.B));
				}
				Triangulator triangulator = new Triangulator(outlines, null);
				V = (A = 0.0);
				foreach (tinTriangle tr in triangulator.GetTriangles())
				{
					commonVolume(tr, out var vl, out var vh, out var al, out var ah);
					V += vl + al;
					A += vh + ah;
				}
			}
		}

		/// <summary>
		/// Holds every triangle created: values with count in creation order, plus two doubly
		/// linked most-recently-used lists, one over all triangles and one over triangles with a
		/// corner vertex. addPoints searches from the heads, so recently touched triangles come
		/// first. toOptimize is a fixed 1000-slot queue for runOptimizer, and bb gathers the scaled
		/// extent of touched triangles.
		/// </summary>
		public class triangleCollection
		{
			public class listEntry
			{
				public tinTriangle triangle;

				public listEntry next;

				public listEntry prev;
			}

			public tinTriangle[] values;

			public int count;

			public tinTriangle[] toOptimize = new tinTriangle[1000];

			public int nToOptimize;

			public listEntry allHead;

			public listEntry cornersHead;

			public EBoundingBox bb = new EBoundingBox();

			/// <summary>
			/// dirty stays set while tr waits, so repeat calls do nothing. With 1000 entries
			/// already queued, tr is flagged and moved to the front but not queued.
			/// </summary>
			public void doOptimize(tinTriangle tr)
			{
				if (!tr.dirty)
				{
					tr.dirty = true;
					used(tr);
					if (nToOptimize != 1000)
					{
						toOptimize[nToOptimize++] = tr;
					}
				}
			}

			private void moveFront(listEntry le, ref listEntry head)
			{
				if (le != head)
				{
					if (le.prev != null)
					{
						le.prev.next = le.next;
					}
					if (le.next != null)
					{
						le.next.prev = le.prev;
					}
					le.next = head;
					le.prev = null;
					if (head != null)
					{
						head.prev = le;
					}
					head = le;
				}
			}

			/// <summary>
			/// Widens bb, moves tr's node to the front of the all list, and moves its corner node
			/// to the front or unlinks it when no vertex is a corner. Unlinking a node not in the
			/// list changes nothing, so calls can repeat. sortKey2 must already be set, as Add
			/// does.
			/// </summary>
			internal void used(tinTriangle tr)
			{
				bb.Add(tr.points[0].x, tr.points[0].y, tr.points[0].z);
				bb.Add(tr.points[1].x, tr.points[1].y, tr.points[1].z);
				bb.Add(tr.points[2].x, tr.points[2].y, tr.points[2].z);
				listEntry le = (listEntry)tr.sortKey;
				if (le != null)
				{
					moveFront(le, ref allHead);
				}
				le = (listEntry)tr.sortKey2;
				if (tr.points[0].isCorner || tr.points[1].isCorner || tr.points[2].isCorner)
				{
					moveFront(le, ref cornersHead);
					return;
				}
				if (cornersHead == le)
				{
					cornersHead = le.next;
				}
				if (le.next != null)
				{
					le.next.prev = le.prev;
				}
				if (le.prev != null)
				{
					le.prev.next = le.next;
				}
				le.next = (le.prev = null);
			}

			/// <summary>
			/// Grows values by 1000 slots when full, then links fresh nodes for both lists through
			/// used.
			/// </summary>
			internal void Add(tinTriangle tr)
			{
				if (count >= values.Length)
				{
					Array.Resize(ref values, count + 1000);
				}
				values[count++] = tr;
				listEntry entry = new listEntry();
				entry.triangle = tr;
				tr.sortKey = entry;
				entry = new listEntry();
				tr.sortKey2 = entry;
				entry.triangle = tr;
				used(tr);
			}
		}

		/// <summary>
		/// Null when a constructor returned before triangulating; the query methods check for that.
		/// </summary>
		private pickingTree m_picking;

		public triangleCollection triangles = new triangleCollection();

		/// <summary>
		/// Seed placed in the four starting triangles; addPoints skips it.
		/// </summary>
		private tinPoint firstPoint;

		/// <summary>
		/// Input extent in scaled units, filled by doInit before initTriangles places the corners
		/// from it.
		/// </summary>
		private EBoundingBox bb = new EBoundingBox();

		public PickingResult GetIntersection(EVector3D pos, EVector3D ray)
		{
			if (m_picking == null)
			{
				return null;
			}
			return m_picking.intersection(pos, ray);
		}

		public PickingResult GetIntersection2D(EVector2D pos)
		{
			return m_picking?.intersection2D(pos);
		}

		public bool UpdateZ(EVector3D v)
		{
			if (m_picking == null)
			{
				return false;
			}
			return m_picking.UpdateZ(v);
		}

		public EBoundingBox GetBoundingBox()
		{
			EBoundingBox boundingBox = new EBoundingBox(bb);
			boundingBox.Scale(1.0 / doubleScale);
			return boundingBox;
		}

		/// <summary>
		/// Samples cell centres of a grid aligned to multiples of cellSize, keeping those on a
		/// triangle with z filled in. Example: x from 1.3 to 4.2 with cellSize 1 gives cells from 1
		/// to 5, centres 1.5 to 5.5; uncovered centres are dropped.
		/// </summary>
		public List<EVector3D> createGrid(double cellSize)
		{
			List<EVector3D> list = new List<EVector3D>();
			if (m_picking == null)
			{
				return list;
			}
			double xmin = (double)bb.xmin / doubleScale;
			double ymin = (double)bb.ymin / doubleScale;
			double xmax = (double)bb.xmax / doubleScale;
			double ymax = (double)bb.ymax / doubleScale;
			double xStart = Math.Floor(xmin / cellSize) * cellSize;
			ymin = Math.Floor(ymin / cellSize) * cellSize;
			xmax = Math.Ceiling(xmax / cellSize) * cellSize;
			ymax = Math.Ceiling(ymax / cellSize) * cellSize;
			double halfCell = cellSize * 0.5;

			for (double x = xStart; x <= xmax; x += cellSize)
			{
				for (double y = ymin; y <= ymax; y += cellSize)
				{
					EVector3D cellCenter = new EVector3D(x + halfCell, y + halfCell, 0.0);
					if (m_picking.UpdateZ(cellCenter))
					{
						list.Add(cellCenter);
					}
				}
			}
			return list;
		}

		public List<tinTriangle> GetTriangles()
		{
			List<tinTriangle> list = new List<tinTriangle>(triangles.count);
			for (int i = 0; i < triangles.count; i++)
			{
				tinTriangle triangle = triangles.values[i];
				if (triangle != null && !triangle.isDeleted)
				{
					list.Add(triangle);
				}
			}

			return list;
		}

		/// <summary>
		/// Linear scan for the first live triangle whose integer footprint holds (x, y);
		/// int.MinValue signals that none does.
		/// </summary>
		public double getSourceZ(double x, double y)
		{
			tinPoint point = new tinPoint(new EVector3D(x, y, 0.0));
			for (int i = 0; i < triangles.count; i++)
			{
				tinTriangle triangle = triangles.values[i];
				if (triangle != null && !triangle.isDeleted && triangle.pointInside(point))
				{
					return triangle.GetSourceZ(x, y);
				}
			}
			return int.MinValue;
		}

		public List<EVector3D> getBoundary()
		{
			return getBoundary(GetTriangles());
		}


		/// <summary>
		/// Traces one closed boundary and returns its vertices in walking order, or null when no
		/// edge lies on a border. A border edge has no second triangle or a deleted neighbour. From
		/// the start the walk turns around the current vertex with nextCounterClockwise, crossing
		/// interior edges into neighbours, until it meets the next border edge; it then moves to
		/// that edge's far end and records it. It stops back at startLine, so only that loop is
		/// traced.
		/// </summary>
		public static List<EVector3D> getBoundary(List<tinTriangle> triangles)
		{
			tinLine startLine = null;
			tinTriangle triangle = null;
			foreach (tinTriangle candidate in triangles)
			{
				tinLine[] candidateLines = candidate.lines;
				foreach (tinLine edge in candidateLines)
				{
					if (edge.tB == null)
					{
						startLine = edge;
					}
					if (edge.tA != null && edge.tA.isDeleted)
					{
						startLine = edge;
					}
					if (edge.tB != null && edge.tB.isDeleted)
					{
						startLine = edge;
					}
				}
				if (startLine != null)
				{
					triangle = candidate;
					break;
				}
			}
			if (startLine == null)
			{
				return null;
			}
			List<EVector3D> list = new List<EVector3D>();
			tinLine previousLine = startLine;
			tinPoint point = null;
			// The walk starts at the endpoint of startLine opposite the next clockwise edge.
			tinLine line = triangle.nextClockwise(previousLine);
			point = triangle.pointNotOnLine(line);
			while (true)
			{
				line = triangle.nextCounterClockwise(previousLine);
				if (line.tA != null && line.tB != null && !line.tA.isDeleted && !line.tB.isDeleted)
				{
					if (line.tA == triangle)
					{
						triangle = line.tB;
					}
					else
					{
						triangle = line.tA;
					}
					previousLine = line;
					line = triangle.nextCounterClockwise(line);
					continue;
				}
				if (line.A == point)
				{
					point = line.B;
				}
				else
				{
					point = line.A;
				}
				list.Add(new EVector3D(point.sourcePoint));
				previousLine = line;
				if (line == startLine)
				{
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// Seeds four corners far outside the data and four triangles fanning from firstPoint. Each
		/// side moves out by twice the box size plus 1 unit: x from 0 to 100 puts corners at -201
		/// and 301. Three slots per point cover the two triangles each insertion adds; Add grows
		/// the array beyond that.
		/// </summary>
		private void initTriangles(tinPoint firstPoint, int nPoints)
		{
			this.firstPoint = firstPoint;
			tinPoint center = firstPoint;
			triangles.values = new tinTriangle[nPoints * 3];
			triangles.count = 0;
			int margin = 1;
			tinPoint topLeft = new tinPoint((long)(bb.xmin - bb.dx * 2.0 - (double)margin), (long)(bb.ymax + bb.dy * 2.0 + (double)margin));
			tinPoint topRight = new tinPoint((long)(bb.xmax + bb.dx * 2.0 + (double)margin), (long)(bb.ymax + bb.dy * 2.0 + (double)margin));
			tinPoint bottomLeft = new tinPoint((long)(bb.xmin - bb.dx * 2.0 - (double)margin), (long)(bb.ymin - bb.dy * 2.0 - (double)margin));
			tinPoint bottomRight = new tinPoint((long)(bb.xmax + bb.dx * 2.0 + (double)margin), (long)(bb.ymin - bb.dy * 2.0 - (double)margin));
			topLeft.isCorner = (topRight.isCorner = (bottomLeft.isCorner = (bottomRight.isCorner = true)));
			tinLine top = new tinLine(topLeft, topRight);
			tinLine left = new tinLine(topLeft, bottomLeft);
			tinLine topLeftToCenter = new tinLine(topLeft, center);
			tinLine right = new tinLine(topRight, bottomRight);
			tinLine topRightToCenter = new tinLine(topRight, center);
			tinLine bottom = new tinLine(bottomLeft, bottomRight);
			tinLine bottomLeftToCenter = new tinLine(bottomLeft, center);
			tinLine bottomRightToCenter = new tinLine(bottomRight, center);
			triangles.Add(new tinTriangle(left, topLeftToCenter, bottomLeftToCenter));
			triangles.Add(new tinTriangle(bottom, bottomLeftToCenter, bottomRightToCenter));
			triangles.Add(new tinTriangle(right, bottomRightToCenter, topRightToCenter));
			triangles.Add(new tinTriangle(top, topRightToCenter, topLeftToCenter));
		}

		/// <summary>
		/// Converts vectors to tinPoints and widens bb in scaled units. Equal first and last
		/// vectors mark a closed ring, so the first is dropped. A null list yields an empty array.
		/// </summary>
		private tinPoint[] doInit(List<EVector3D> pts)
		{
			List<tinPoint> result = new List<tinPoint>();
			int index = 0;
			if (pts?.Count > 1 && pts[0].equalTo(pts[pts.Count - 1]))
			{
				index++;
			}
			for (; index < pts?.Count; index++)
			{
				result.Add(new tinPoint(pts[index]));
				bb.Add(pts[index] * doubleScale);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Extra points go in first, then per outline its points, its edges as forced lines
		/// including the closing one, and an optimization pass. Null outlines or those under three
		/// points are skipped; if none remains, nothing is triangulated, even with extra points.
		/// </summary>
		public Triangulator(List<List<EVector3D>> lines, List<EVector3D> extraPoints)
		{
			List<tinPoint[]> outlines = new List<tinPoint[]>();
			int pointCount = 0;
			tinPoint first = null;
			foreach (List<EVector3D> outline in lines)
			{
				if (outline != null && outline.Count >= 3)
				{
					tinPoint[] outlinePoints = doInit(outline);
					if (first == null && outlinePoints.Length != 0)
					{
						first = outlinePoints[0];
					}
					pointCount += outlinePoints.Length;
					outlines.Add(outlinePoints);
				}
			}
			tinPoint[] extra = null;
			if (extraPoints != null)
			{
				extra = doInit(extraPoints);
				pointCount += extra.Length;
			}
			if (first == null)
			{
				return;
			}
			initTriangles(first, pointCount);
			if (extraPoints != null)
			{
				addPoints(extra);
			}
			foreach (tinPoint[] outlinePoints in outlines)
			{
				addPoints(outlinePoints);
				int i;
				for (i = 0; i < outlinePoints.Length - 1; i++)
				{
					// A second attempt starts from the mesh the first attempt's flips left; its
					// result is not checked.
					if (!ensureLine(outlinePoints[i], outlinePoints[i + 1]))
					{
						ensureLine(outlinePoints[i], outlinePoints[i + 1]);
					}
				}
				ensureLine(outlinePoints[i], outlinePoints[0]);
				runOptimizer(triangles);
			}
			removeDummyTriangles();
			// Repeats until stable: a live triangle is deleted when an unforced edge borders a
			// deleted one (bit 2), with or without forced edges (bit 1), so deletion floods in
			// from corner triangles and stops at forced lines.
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (triangleCollection.listEntry entry = triangles.allHead; entry != null; entry = entry.next)
				{
					int flags = 0;
					if (entry.triangle.isDeleted)
					{
						continue;
					}
					for (int j = 0; j < 3; j++)
					{
						tinLine line = entry.triangle.lines[j];
						if (line.doNotFlip)
						{
							flags |= 1;
							continue;
						}
						if (line.tB != null && line.tB.isDeleted)
						{
							flags |= 2;
						}
						if (line.tA != null && line.tA.isDeleted)
						{
							flags |= 2;
						}
					}
					if (flags == 3 || flags == 2)
					{
						entry.triangle.isDeleted = true;
						changed = true;
					}
				}
			}
			m_picking = new pickingTree(GetTriangles());
		}

		/// <summary>
		/// Points are sorted outward and adjacent xy repeats dropped; under three remaining points
		/// leaves the object empty with no picking tree. The first sorted point seeds the mesh and
		/// the rest are inserted.
		/// </summary>
		public Triangulator(List<EVector3D> pts, progressCallback progress = null)
		{
			pts = sortInput(pts);
			tinPoint[] points = doInit(pts);
			if (points.Length < 3)
			{
				return;
			}
			initTriangles(points[0], pts.Count);
			addPoints(points, progress);
			removeDummyTriangles();
			m_picking = new pickingTree(GetTriangles());
		}

		/// <summary>
		/// Wraps already connected triangles, as fromTriangles builds them, without flipping; bb
		/// comes from source points.
		/// </summary>
		public Triangulator(List<tinTriangle> triangles)
		{
			this.triangles = new triangleCollection();
			this.triangles.values = new tinTriangle[triangles.Count];
			foreach (tinTriangle triangle in triangles)
			{
				bb.Add(triangle.points[0].sourcePoint * doubleScale);
				bb.Add(triangle.points[1].sourcePoint * doubleScale);
				bb.Add(triangle.points[2].sourcePoint * doubleScale);
				this.triangles.Add(triangle);
			}
			m_picking = new pickingTree(GetTriangles());
		}

		/// <summary>
		/// Stable sort by horizontal squared distance from Geometry.calcAverage(v); a point equal
		/// in xy to its predecessor is removed, and i-- rechecks that index.
		/// </summary>
		private List<EVector3D> sortInput(List<EVector3D> v)
		{
			EVector3D cc = Geometry.calcAverage(v);
			List<EVector3D> list = v.OrderBy((EVector3D x) => x.squaredHorizontalDistance(cc)).ToList();
			for (int i = 1; i < list.Count; i++)
			{
				if (list[i].equalxy(list[i - 1]))
				{
					list.RemoveAt(i--);
				}
			}
			return list;
		}

		/// <summary>
		/// Deleted triangles stay linked in edges and lists.
		/// </summary>
		private void removeDummyTriangles()
		{
			for (triangleCollection.listEntry entry = triangles.allHead; entry != null; entry = entry.next)
			{
				tinPoint[] points = entry.triangle.points;
				foreach (tinPoint point in points)
				{
					if (point.isCorner)
					{
						entry.triangle.isDeleted = true;
					}
				}
			}
		}

		/// <summary>
		/// Forces segment A–B in and marks it doNotFlip. The search walks the all list for a
		/// triangle with a vertex at A's xy, rebinding A and B to stored points with the same xy.
		/// Zero-length segments succeed at once; false means crossings could not be flipped away or
		/// the search ran out.
		/// </summary>
		private bool ensureLine(tinPoint A, tinPoint B)
		{
			bool result = true;
			triangleCollection.listEntry entry = triangles.allHead;
			tinLine target = new tinLine(A, B);
			if (A.x == B.x && A.y == B.y)
			{
				return true;
			}
			while (entry != null)
			{
				bool touchesA = false;
				tinPoint[] points = entry.triangle.points;
				foreach (tinPoint point in points)
				{
					if (point == A)
					{
						touchesA = true;
					}
					if (point.x == A.x && point.y == A.y)
					{
						A = point;
						touchesA = true;
					}
					if (point.x == B.x && point.y == B.y)
					{
						B = point;
					}
				}
				if (!touchesA)
				{
					entry = entry.next;
					continue;
				}
				tinLine[] lines = entry.triangle.lines;
				foreach (tinLine line in lines)
				{
					if ((line.A == A || line.A == B) && (line.B == A || line.B == B))
					{
						line.doNotFlip = true;
						return true;
					}
				}
				List<tinLine> crossed = new List<tinLine>();
				tinLine crossing = entry.triangle.lineWithoutPoint(A);
				tinTriangle current = entry.triangle;
				// The opposite edge misses the segment: a vertex on the segment splits the
				// constraint in two; otherwise the search moves on.
				if (!crossing.crosses(target))
				{
					tinPoint onLinePoint = null;
					if (target.isOnLine(crossing.A))
					{
						onLinePoint = crossing.A;
					}
					if (target.isOnLine(crossing.B))
					{
						onLinePoint = crossing.B;
					}
					if (onLinePoint != null)
					{
						// & rather than && so both halves are forced even if the first fails.
						return result & ensureLine(A, onLinePoint) & ensureLine(B, onLinePoint);
					}
					entry = entry.next;
					continue;
				}
				// Walks along the segment collecting crossed edges until the far vertex is B; a
				// triangle with no further crossing edge discards the walk.
				while (true)
				{
					// Crossing another forced line inserts a vertex there, unforces that line and
					// forces all four halves, keeping both constraints as chains.
					if (crossing.doNotFlip)
					{
						tinPoint crossPoint = new tinPoint(crossing.getCrossPoint(target));
						tinPoint oldA = crossing.A;
						tinPoint oldB = crossing.B;
						crossing.doNotFlip = false;
						if (crossing.tA.pointInside(crossPoint))
						{
							crossing.tA.addPoint(crossPoint, triangles);
						}
						else
						{
							crossing.tB.addPoint(crossPoint, triangles);
						}
						return result & ensureLine(A, crossPoint) & ensureLine(B, crossPoint) & ensureLine(oldA, crossPoint) & ensureLine(oldB, crossPoint);
					}
					crossed.Add(crossing);
					current = crossing.otherTriangle(current);
					tinPoint opposite = current.pointNotOnLine(crossing);
					if (opposite.x == B.x && opposite.y == B.y)
					{
						break;
					}
					tinLine nextCrossing = null;
					tinLine[] currentLines = current.lines;
					foreach (tinLine candidate in currentLines)
					{
						if (candidate != crossing && candidate.crosses(target))
						{
							nextCrossing = candidate;
							break;
						}
					}
					if (nextCrossing == null)
					{
						crossed.Clear();
						break;
					}
					crossing = nextCrossing;
				}
				if (crossed.Count == 0)
				{
					entry = entry.next;
					continue;
				}
				// Flips collected edges, restarting the scan after each success. A pass with no
				// flip returns false if nothing flipped at all, or breaks so the search restarts
				// from the head on the changed mesh.
				int crossedCount = crossed.Count;
				while (crossed.Count > 0)
				{
					int i;
					for (i = 0; i < crossed.Count; i++)
					{
						if (!crossed[i].flipLine(triangles))
						{
							continue;
						}
						crossed.RemoveAt(i);
						i = -1;
						break;
					}
					if (i != crossed.Count)
					{
						continue;
					}
					if (i != crossedCount)
					{
						break;
					}
					return false;
				}
				entry = triangles.allHead;
			}
			return false;
		}

		/// <summary>
		/// On the third entry from the all list, the whole corner list is scanned first. The
		/// containing triangle's neighbours are queued before insertion so runOptimizer checks
		/// their edges against the new point. progress gets the fraction done and an "i/n" text.
		/// </summary>
		private void addPoints(tinPoint[] myPoints, progressCallback progress = null)
		{
			for (int i = 0; i < myPoints.Length; i++)
			{
				tinPoint point = myPoints[i];
				int visited = 0;
				if (point == firstPoint)
				{
					continue;
				}
				triangleCollection.listEntry entry = triangles.allHead;
				while (entry != null)
				{
					visited++;
					tinTriangle candidate = entry.triangle;
					if (visited == 3)
					{
						triangleCollection.listEntry cornerEntry = triangles.cornersHead;
						while (cornerEntry != null)
						{
							candidate = cornerEntry.triangle;
							visited++;
							if (candidate.pointInside(point))
							{
								break;
							}
							cornerEntry = cornerEntry.next;
						}
						if (cornerEntry == null)
						{
							candidate = entry.triangle;
						}
					}
					if (candidate.pointInside(point))
					{
						triangles.used(candidate);
						for (int j = 0; j < 3; j++)
						{
							tinTriangle neighbour = candidate.lines[j].otherTriangle(candidate);
							if (neighbour != null)
							{
								triangles.doOptimize(neighbour);
							}
						}
						candidate.addPoint(point, triangles);
						break;
					}
					entry = entry.next;
				}
				// No triangle held the point; i steps back so it is tried again.
				if (entry == null)
				{
					i--;
				}
				runOptimizer(triangles);
				progress?.Invoke(1.0 * (double)i / (double)myPoints.Length, i + "/" + myPoints.Length);
			}
		}

		/// <summary>
		/// Passes repeat while something flipped, at most 9999. Flips queue more triangles and the
		/// loop rereads nToOptimize, so they run in the same pass. Afterwards every queued flag is
		/// cleared and the queue emptied, even at the limit.
		/// </summary>
		private void runOptimizer(triangleCollection triangles)
		{
			bool changed = true;
			int remaining = 10000;
			while (changed && --remaining != 0)
			{
				changed = false;
				for (int i = 0; i < triangles.nToOptimize; i++)
				{
					tinTriangle triangle = triangles.toOptimize[i];
					if (triangle.dirty)
					{
						triangle.dirty = false;
						changed |= triangle.optimize(triangles);
					}
				}
			}
			for (int j = 0; j < triangles.nToOptimize; j++)
			{
				triangles.toOptimize[j].dirty = false;
			}
			triangles.nToOptimize = 0;
		}

		/// <summary>
		/// Sums commonVolume of each live triangle against tr.
		/// </summary>
		public void getVolume(tinTriangle tr, out double voll, out double volh, out double areal, out double areah)
		{
			voll = (areal = (volh = (areah = 0.0)));
			for (triangleCollection.listEntry entry = triangles.allHead; entry != null; entry = entry.next)
			{
				if (!entry.triangle.isDeleted)
				{
					entry.triangle.commonVolume(tr, out var vl, out var vh, out var al, out var ah);
					voll += vl;
					volh += vh;
					areal += al;
					areah += ah;
				}
			}
		}

		/// <summary>
		/// Computes one triangle's net volume and area and discards them.
		/// </summary>
		public static void TEST()
		{
			tinPoint p0 = new tinPoint(new EVector3D(0.0, 0.0, 0.0));
			tinPoint p1 = new tinPoint(new EVector3D(10.0, 0.0, 10.0));
			tinPoint p2 = new tinPoint(new EVector3D(0.0, 10.0, 0.0));
			tinLine line0 = new tinLine(p0, p1);
			tinLine line1 = new tinLine(p1, p2);
			tinLine line2 = new tinLine(p2, p0);
			tinTriangle triangle = new tinTriangle(line0, line1, line2);
			triangle.calcVolume(out var _, out var _);
		}

		/// <summary>
		/// The picking tree is a snapshot of live triangles, so it is rebuilt.
		/// </summary>
		public void deleteTriangle(tinTriangle tinTriangle)
		{
			tinTriangle.isDeleted = true;
			m_picking = new pickingTree(GetTriangles());
		}

		public void enableTriangle(tinTriangle tinTriangle)
		{
			tinTriangle.isDeleted = false;
			m_picking = new pickingTree(GetTriangles());
		}

		/// <summary>
		/// The tree is rebuilt only when the flip went ahead.
		/// </summary>
		public bool flipLine(tinLine tinLine)
		{
			if (!tinLine.flipLine(triangles))
			{
				return false;
			}
			m_picking = new pickingTree(GetTriangles());
			return true;
		}

		/// <summary>
		/// For callers who changed triangles or points directly.
		/// </summary>
		public void updatePicking()
		{
			m_picking = new pickingTree(GetTriangles());
		}

		public void offset_z(double dz)
		{
			manipz(dz, 1.0);
		}

		public void scalez(double scale)
		{
			manipz(0.0, scale);
		}

		/// <summary>
		/// Applies z' = (z + offset) * scale once per vertex, with a HashSet because triangles
		/// share vertex objects; corners are skipped. z = 2, offset 1, scale 3 gives 9. bb is
		/// rebuilt from changed vertices; cached x,y data stays valid.
		/// </summary>
		private void manipz(double offset, double scale)
		{
			HashSet<tinPoint> visited = new HashSet<tinPoint>();
			bb = new EBoundingBox();
			for (int i = 0; i < triangles.count; i++)
			{
				tinTriangle triangle = triangles.values[i];
				if (triangle == null || triangle.isDeleted)
				{
					continue;
				}
				for (int j = 0; j < 3; j++)
				{
					if (!triangle.points[j].isCorner && !visited.Contains(triangle.points[j]))
					{
						visited.Add(triangle.points[j]);
						triangle.points[j].sourcePoint.z = (triangle.points[j].sourcePoint.z + offset) * scale;
						triangle.points[j].z = (long)(triangle.points[j].sourcePoint.z * doubleScale);
						bb.Add(triangle.points[j].sourcePoint * doubleScale);
						bb.Add(triangle.points[j].sourcePoint * doubleScale);
						bb.Add(triangle.points[j].sourcePoint * doubleScale);
					}
				}
			}
			m_picking = new pickingTree(GetTriangles());
		}

		/// <summary>
		/// Null entries keep their index slot so faces use the original numbering. Faces repeating
		/// an index or naming an unknown one throw; findLine gives faces sharing two points one
		/// tinLine, so tA/tB adjacency is set.
		/// </summary>
		public static Triangulator fromTriangles(IEnumerable<EVector3D> points, List<int[]> triangles)
		{
			Dictionary<int, tinPoint> pointsByIndex = new Dictionary<int, tinPoint>();
			int index = 0;
			foreach (EVector3D point in points)
			{
				if (point != null)
				{
					pointsByIndex.Add(index, new tinPoint(point));
				}
				index++;
			}
			List<tinTriangle> tinTriangles = new List<tinTriangle>();
			Dictionary<tinPoint, List<tinLine>> linesByPoint = new Dictionary<tinPoint, List<tinLine>>();
			foreach (int[] triangleIndices in triangles)
			{
				int index0 = triangleIndices[0];
				int index1 = triangleIndices[1];
				int index2 = triangleIndices[2];
				if (triangleIndices.Length != 3 || index0 == index1 || index1 == index2 || index2 == index0)
				{
					throw new Exception("Error loading tin model file: Face contains same point twice");
				}
				pointsByIndex.TryGetValue(index0, out var p0);
				pointsByIndex.TryGetValue(index1, out var p1);
				pointsByIndex.TryGetValue(index2, out var p2);
				if (p0 == null || p1 == null || p2 == null)
				{
					throw new Exception("Error loading tin model file: Bad vertex point [" + index0 + "," + index1 + "," + index2 + "]");
				}
				tinLine A = findLine(linesByPoint, p0, p1);
				tinLine B = findLine(linesByPoint, p1, p2);
				tinLine C = findLine(linesByPoint, p2, p0);
				tinTriangles.Add(new tinTriangle(A, B, C));
			}
			return new Triangulator(tinTriangles);
		}

		/// <summary>
		/// Finds the line between A and B in either direction or registers a new one under both;
		/// lookup is by tinPoint object, so equal coordinates in different objects do not match.
		/// </summary>
		private static tinLine findLine(Dictionary<tinPoint, List<tinLine>> lst, tinPoint A, tinPoint B)
		{
			if (lst.TryGetValue(A, out var linesOfPoint))
			{
				foreach (tinLine line in linesOfPoint)
				{
					if (line.A == A && line.B == B)
					{
						return line;
					}
					if (line.A == B && line.B == A)
					{
						return line;
					}
				}
			}
			else
			{
				lst.Add(A, new List<tinLine>());
			}
			if (!lst.TryGetValue(B, out linesOfPoint))
			{
				lst.Add(B, new List<tinLine>());
			}
			tinLine newLine = new tinLine(A, B);
			if (lst.TryGetValue(A, out linesOfPoint))
			{
				linesOfPoint.Add(newLine);
			}
			if (lst.TryGetValue(B, out linesOfPoint))
			{
				linesOfPoint.Add(newLine);
			}
			return newLine;
		}

		/// <summary>
		/// Writes four header lines, then per live triangle its new points as "P x y z" before "T i
		/// j k" with zero-based first-seen indices. Values are scaled by resolution_m and use the
		/// invariant culture, so the decimal separator is a dot. A null triangulator gives just the
		/// header.
		/// </summary>
		public static void saveAsTin(Triangulator triangles_cm, string fn, double resolution_m)
		{
			StreamWriter writer = new StreamWriter(fn);
			writer.WriteLine("#TINMODEL 1.0");
			writer.WriteLine("#Point: P <E> <N> <Z>");
			writer.WriteLine("#Triangle: T <Point 1> <Point 2> <Point 3>");
			writer.WriteLine("#Start new layer (if available): L <lower depth> <higher depth>");
			if (triangles_cm == null)
			{
				writer.Close();
				return;
			}
			Dictionary<tinPoint, int> indices = new Dictionary<tinPoint, int>();
			int nextIndex = 0;
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			int[] triangleIndices = new int[3];
			foreach (tinTriangle triangle in triangles_cm.GetTriangles())
			{
				int i = 0;
				for (; i < 3; i++)
				{
					tinPoint point = triangle.points[i];
					// A triangle with a null point or sourcePoint gets no T line; its points
					// already written stay.
					if (point == null || point.sourcePoint == null)
					{
						break;
					}
					if (!indices.TryGetValue(point, out triangleIndices[i]))
					{
						indices.Add(point, nextIndex);
						triangleIndices[i] = nextIndex;
						nextIndex++;
						writer.WriteLine("P " + (resolution_m * point.sourcePoint.x).ToString(invariantCulture) + " " + (resolution_m * point.sourcePoint.y).ToString(invariantCulture) + " " + (resolution_m * point.sourcePoint.z).ToString(invariantCulture));
					}
				}
				if (i == 3)
				{
					writer.WriteLine("T " + triangleIndices[0] + " " + triangleIndices[1] + " " + triangleIndices[2]);
				}
			}
			writer.Close();
		}
	}
}
