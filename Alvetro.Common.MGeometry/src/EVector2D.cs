/*
 * Represents a mutable 2D point or direction with public x and y doubles, and supplies the plane
 * geometry built on it: lengths, angles, compass headings, rotations, dot and cross products, line
 * intersection, closest point on a segment, orientation tests and point-to-line distances. Many
 * methods return a new vector, but rotateDEG/rotateRAD, scale, mul, add, sub, set,
 * normalize(double) and the hatthis methods change the instance in place, so every holder of a
 * shared reference sees those changes. Angles use two conventions: anglexRAD/anglexDEG measure
 * counter-clockwise from +x in [0, 360°), and heading_deg turns that into a compass heading with 0
 * at +y and 90 at +x. Equality is exact per component, while TestItemAreEqual allows a distance
 * tolerance.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry.TestTools;

namespace Alvetro.Common.MGeometry
{
    [System.Diagnostics.DebuggerDisplay("EVector2D ( {x} ; {y} ) length={Length}")]
    public class EVector2D : ITestItemComparer, ivec2d
    {
        public double x, y;
        /// <summary>
        /// Orders vectors by x alone, so vectors with equal x compare as equal whatever their y;
        /// instance is a shared reusable comparer.
        /// </summary>
        public class xSorter : IComparer<EVector2D>
        {
            public int Compare(EVector2D x, EVector2D y)
            {
                return (x.x.CompareTo(y.x));
            }
            public static xSorter instance = new xSorter();
        }

        /// <summary>
        /// Every access to NaN returns this same instance; its fields are public, so a write
        /// through it is seen by all later callers. isValid rejects it because both components are
        /// NaN.
        /// </summary>
        private static readonly EVector2D _nan = new EVector2D(double.NaN, double.NaN);
        public static EVector2D NaN
        {
            get { return (EVector2D._nan); }
        }

        /// <summary>
        /// Builds a unit vector from a compass heading: it starts at north (0,1) and rotates
        /// clockwise by heading_deg, so 90 gives about (1,0), east, and 180 about (0,-1), with
        /// rounding from Cos and Sin.
        /// </summary>
        public EVector2D(double heading_deg)
        {
            x = 0.0;
            y = 1.0;
            rotateDEG(-heading_deg);
        }

        public EVector2D()
        {
            x = 0;
            y = 0;
        }

        public EVector2D(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// A null argument leaves both components at their default 0, giving the origin instead of
        /// throwing.
        /// </summary>
        public EVector2D(EVector2D point)
        {
            if (point == null)
                return;
            this.x = point.x;
            this.y = point.y;
            return;
        }

        /// <summary>
        /// Copies only x and y, dropping z; a null argument leaves the origin.
        /// </summary>
        public EVector2D(EVector3D point)
        {
            if (point == null)
                return;
            this.x = point.x;
            this.y = point.y;
            return;
        }

        /// <summary>
        /// Unlike the constructor, returns null for null input, so the absence reaches the caller.
        /// </summary>
        public static EVector2D fromV3(EVector3D p)
        {
            if (p == null)
                return (null);
            return (new EVector2D(p));
        }
        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale;
            // components are joined by " ; ".
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            string ret = x.ToString(ci) + " ; " + y.ToString(ci);
            return (ret);
        }

        /// <summary>returns the 2D distance (Pythagorean theorem) from origo (0,0]. Note that this value is "calculated" based on x and y value.</summary>
        public double Length { get { return (Math.Sqrt(x * x + y * y)); } }
        public double len() { return (Math.Sqrt(x * x + y * y)); }

        /// <summary>
        /// returns the squared length, (x*x+y*y). 
        /// </summary>
        public double SquaredLength { get { return ((x * x) + (y * y)); } }

        public double squaredlen() { return ((x * x) + (y * y)); }

        /// <summary>
        /// returns the heading as defined in Gauss-Kruger in which 0 or 360 is north and 90 is east.
        /// </summary>
        /// <returns>heading in degrees</returns>
        public double heading_deg()
        {
            // anglexDEG is in [0, 360), so 90 minus it lies in (-270, 90]; adding 360 to negatives
            // maps it into [0, 360). Example: (-1,0) has anglex 180, giving -90 and then 270,
            // west.
            var a = 90.0 - this.anglexDEG();
            if (a < 0)
                a += 360.0;

            return (a);
        }

        /// <summary>
        /// Returns the counter-clockwise angle from +x in [0, 2π) without Atan2: the vector is
        /// rotated into the first quadrant, each rotation recorded in offs, and one Atan supplies
        /// the rest. The zero vector returns 0.
        /// </summary>
        public double anglexRAD()
        {
            if ((this.x == 0) && (this.y == 0))
                return (0);

            double offs = 0.0;
            double A = this.x;
            double B = this.y;
            // Lower half-plane: negating both components rotates by 180°, making B non-negative
            // and adding π.
            if (B < 0)
            {
                B = -B;
                A = -A;
                offs = 3.1415926535897931d;
            }
            // Second quadrant: (A,B) becomes (B,-A), a clockwise quarter turn, which adds π/2 and
            // leaves both non-negative.
            if (A < 0)
            {
                var t = A;
                A = B;
                B = -t;
                offs += (3.1415926535897931d / 2.0);
            }
            // Dividing the smaller by the larger keeps the Atan argument in [0,1]; in the else
            // branch B ≥ A ≥ 0 and the vector is non-zero, so B > 0. Example: (0,-1) gets offs π,
            // then A=0 ≤ B=1 adds π/2 - 0, giving 3π/2.
            if (A > B)
            {
                offs += Math.Atan((double)B / A);
            }
            else
            {
                offs += (3.1415926535897931d / 2.0) - Math.Atan((double)A / B);
            }
            return (offs);
        }

        /// <summary>
        /// Atan2 gives (-π, π], unlike anglexRAD's [0, 2π): (0,-1) gives -π/2 here but 3π/2 there.
        /// </summary>
        public double angleRAD()
        {
            return (Math.Atan2(y, x));
        }

        public double anglexDEG()
        {
            return (this.anglexRAD() * 360 / (Math.PI * 2.0));
        }

        /// <summary>
        /// Null, a NaN component, or a component exactly equal to 1e300 counts as invalid;
        /// infinities and other large values pass.
        /// </summary>
        public static bool isValid(EVector2D p)
        {
            if (p == null)
                return (false);
            if (double.IsNaN(p.x))
                return (false);
            if (double.IsNaN(p.y))
                return (false);
            if (p.x == 1e300)
                return (false);
            if (p.y == 1e300)
                return (false);
            return (true);
        }

        /// <summary>
        /// Magnitude comes from the unsigned angleDEG in [0, 180]; the sign comes from p's dot with
        /// this vector turned 90° counter-clockwise, so p on the clockwise side gives a negative
        /// angle. Example: this (1,0), p (0,-1): angle 90, hat (0,1), dot -1, result -90.
        /// </summary>
        public double angleSigned(EVector2D p)
        {
            var angle = this.angleDEG(p);
            var pcw90 = this.hat();
            var maxpos = p.dot(pcw90);
            if (maxpos < 0)
            {
                angle *= -1.0;
            }

            return (angle);
        }

        /// <summary>
        /// Turns the signed angle into a counter-clockwise sweep in [0, 360); with cw it becomes
        /// the clockwise sweep in [-360, 0). Example: signed -90 gives 270, or -90 with cw; signed
        /// 0 gives 0, or -360 with cw.
        /// </summary>
        public double angle2(EVector2D r, bool cw)
        {
            var a = this.angleSigned(r);
            if (a < 0)
                a += 360.0;
            if (cw)
                a -= 360;
            return (a);
        }

        /// <summary>
        /// Unsigned angle in [0, π] from the normalized dot product; a zero-length vector on either
        /// side gives 0. Rounding can push the cosine just past ±1, where Math.Acos returns NaN, so
        /// those values are clamped to 0 and π.
        /// </summary>
        public double angleRAD(EVector2D p)
        {
            double nenner = this.len();
            double z2 = p.len();
            if ((nenner == 0) || (z2 == 0))
                return (0);

            nenner *= z2;
            double cosangle = ((this.x * p.x) + (this.y * p.y)) / nenner;
            if (cosangle >= 1.0)
                return (0);

            if (cosangle <= -1.0)
                return (Math.PI);
            return (Math.Acos(cosangle));
        }

        public double angleDEG(EVector2D p)
        {
            return (angleRAD(p) * 360.0 / (Math.PI * 2.0));
        }

        public double angleDEG()
        {
            return (angleRAD() * 360.0 / (Math.PI * 2.0));
        }

        public void rotateDEG(double angleDEG)
        {
            rotateRAD(angleDEG * (Math.PI * 2.0) / 360.0);
        }

        public void rotateRAD(double angleRAD)
        {
            double A = Math.Cos(angleRAD);
            double B = Math.Sin(angleRAD);

            double nx = (this.x * A) - (this.y * B);
            double ny = (this.y * A) + (this.x * B);

            this.x = nx;
            this.y = ny;
        }

        /// <summary>
        /// A zero-length vector makes z infinite and yields NaN components.
        /// </summary>
        public EVector2D normalize()
        {
            double z = (1.0 / len());
            return new EVector2D(x * z, y * z);
        }

        /// <summary>
        /// Also reports the length before scaling through originallength; zero length behaves as in
        /// normalize().
        /// </summary>
        public EVector2D normalize(out double originallength)
        {
            originallength = len();
            double z = (1.0 / originallength);
            return new EVector2D(x * z, y * z);
        }

        /// <summary>
        /// Unlike normalizeto, rescales this vector in place to the given length and returns the
        /// factor applied. Example: (3,4) with length 10 uses factor 2, becoming (6,8).
        /// </summary>
        public double normalize(double length)
        {
            var factor = length / len();
            this.x *= factor;
            this.y *= factor;
            return (factor);
        }

        public EVector2D normalizeto(double length)
        {
            double factor = length / this.len();
            return (new EVector2D(this.x * factor, this.y * factor));
        }

        public void scale(double factor)
        {
            this.x *= factor;
            this.y *= factor;
        }

        public void scale(double sx, double sy)
        {
            this.x *= sx;
            this.y *= sy;
        }

        public double dot(double x2, double y2)
        {
            return ((this.x * x2) + (this.y * y2));
        }

        public double dot(EVector2D p)
        {
            return ((this.x * p.x) + (this.y * p.y));
        }

        /// <summary>
        /// Requires the exact runtime type EVector2D, so a derived instance never equals a base
        /// one, and compares components with no tolerance; a NaN component makes the vector unequal
        /// even to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj.GetType() != typeof(EVector2D))
                return false;
            EVector2D o = (EVector2D)obj;
            if (this.x != o.x)
                return false;
            if (this.y != o.y)
                return false;
            return true;
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so this is (hash(x)*397) ^ hash(y); equal
        /// components give equal hashes, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return x.GetHashCode() * 397 ^ y.GetHashCode();
        }

        /// <summary>
        /// True when the other object is an EVector2D, or derived from it, within Euclidean
        /// distance presision inclusive; null or any other type gives false.
        /// </summary>
        public bool TestItemAreEqual(object equalTo, double presision)
        {
            var t = equalTo as EVector2D;
            if (t == null)
                return (false);

            var dist = this.Distance(t);
            if (dist <= presision)
                return (true);
            return (false);
        }

        /// <summary>
        /// The casts to object make the null checks compare references instead of calling this
        /// operator again, which would recurse.
        /// </summary>
        public static bool operator ==(EVector2D v1, EVector2D v2)
        {
            if (((object)v1 == null) && ((object)v2 == null))
                return (true);
            if (((object)v1 == null) || ((object)v2 == null))
                return (false);

            if (v1.x != v2.x)
                return (false);
            if (v1.y != v2.y)
                return (false);
            return (true);
        }
        public static bool operator !=(EVector2D v1, EVector2D v2)
        {
            if (((object)v1 == null) && ((object)v2 == null))
                return (false);
            if (((object)v1 == null) || ((object)v2 == null))
                return (true);
            if ((v1.x == v2.x) && (v1.y == v2.y))
                return (false);

            return (true);
        }


        public static EVector2D operator *(EVector2D v, double d)
        {
            return (new EVector2D(v.x * d, v.y * d));
        }

        /// <summary>
        /// Vector times vector is the dot product, the same as dot(EVector2D).
        /// </summary>
        public static double operator *(EVector2D v1, EVector2D v2)
        {
            return (v1.x * v2.x + v1.y * v2.y);
        }

        public static EVector2D operator /(EVector2D v, double d)
        {
            return (new EVector2D(v.x / d, v.y / d));
        }

        public static EVector2D operator -(EVector2D v, EVector2D t)
        {
            return (new EVector2D(v.x - t.x, v.y - t.y));
        }

        public static EVector2D operator +(EVector2D v, EVector2D t)
        {
            return (new EVector2D(v.x + t.x, v.y + t.y));
        }

        public double Distance(EVector2D t)
        {
            double dx = t.x - this.x;
            double dy = t.y - this.y;
            return (Math.Sqrt(dx * dx + dy * dy));
        }

        /// <summary>
        /// Uses only x and y of the 3D point; its z is ignored.
        /// </summary>
        public double Distance(EVector3D t)
        {
            double dx = t.x - this.x;
            double dy = t.y - this.y;
            return (Math.Sqrt(dx * dx + dy * dy));
        }

        public EVector2D MidPoint(EVector2D t)
        {
            return (new EVector2D((this.x + t.x) / 2, (this.y + t.y) / 2));
        }

        public double SquaredDistance(EVector2D t)
        {
            double dx = t.x - this.x;
            double dy = t.y - this.y;
            return (dx * dx + dy * dy);
        }

        /// <summary>
        /// Rotates a copy 90° counter-clockwise: (1,0) becomes (0,1). hatcw is the clockwise
        /// counterpart, and the hatthis methods do the same in place.
        /// </summary>
        public EVector2D hat()
        {
            return new EVector2D(-y, x);
        }

        public void hatthisccw()
        {
            var t = this.x;
            this.x = -this.y;
            this.y = t;
        }

        public void hatthiscw()
        {
            var t = this.x;
            this.x = this.y;
            this.y = -t;
        }

        public void mul(double s)
        {
            x *= s;
            y *= s;
        }

        public EVector2D hatcw()
        {
            return new EVector2D(y, -x);
        }

        public EVector2D invert()
        {
            return new EVector2D(-x, -y);
        }

        /// <summary>
        /// Swaps the components, mirroring across the line y = x; this is not a rotation.
        /// </summary>
        public EVector2D flip()
        {
            return new EVector2D(y, x);
        }

        /// <summary>
        /// 2D cross product: positive when p2 lies counter-clockwise of p1, negative when
        /// clockwise, zero when parallel.
        /// </summary>
        public static double det(EVector2D p1, EVector2D p2)
        {
            return p1.x * p2.y - p2.x * p1.y;
        }

        /// <summary>
        /// Solves p0 + f*dir0 = p1 + g*dir1 by Cramer's rule and returns (f, g), the two line
        /// parameters, not the crossing point, which is p0 + dir0*f. Zero directions or parallel
        /// lines, collinear included, give null. Example: p0 (0,0), dir0 (1,0), p1 (2,-1), dir1
        /// (0,1): detM 1, f 2, g 1, meeting at (2,0).
        /// </summary>
        public static EVector2D intersect(EVector2D p0, EVector2D dir0, EVector2D p1, EVector2D dir1)
        {
            if ((dir0.y == 0) && (dir0.x == 0))
                return (null);
            if ((dir1.y == 0) && (dir1.x == 0))
                return (null);

            var detM = dir0.x * dir1.y - dir0.y * dir1.x;


            if (detM == 0)
                return (null);

            detM = (1.0 / detM);


            var f = detM * (-dir1.y * (p0.x - p1.x) + dir1.x * (p0.y - p1.y));
            var g = detM * (-dir0.y * (p0.x - p1.x) + dir0.x * (p0.y - p1.y));
            var re = new EVector2D(f, g);


            return (re);
        }

        /// <summary>
        /// Segment version: each segment runs from its point along its full vector, and true needs
        /// both parameters in [0, 1), so a touch exactly at a far end is not reported. On true, f
        /// and g, not the point, are written into intersection, which must already reference an
        /// object; on false it is untouched.
        /// </summary>
        public static bool intersect(EVector2D PointA, EVector2D VectorA, EVector2D PointB, EVector2D VectorB, ref EVector2D intersection)
        {
            if ((VectorA.y == 0) && (VectorA.x == 0))
                return (false);
            if ((VectorB.y == 0) && (VectorB.x == 0))
                return (false);

            //find the cross product.
            var detM = VectorA.x * VectorB.y - VectorA.y * VectorB.x;

            //if cross product = 0, lines are parallel.
            if (detM == 0)
                return (false);

            detM = 1.0 / detM;

            var f = detM * (-VectorB.y * (PointA.x - PointB.x) + VectorB.x * (PointA.y - PointB.y));
            var g = detM * (-VectorA.y * (PointA.x - PointB.x) + VectorA.x * (PointA.y - PointB.y));

            if (f < 0)
                return (false);
            if (g < 0)
                return (false);
            if (f >= 1.0)
                return (false);
            if (g >= 1.0)
                return (false);
            intersection.x = f;
            intersection.y = g;

            return (true);
        }


        /// <summary>
        /// Returns the point of segment AB closest to p. detM works out to |B-A|² and detts to
        /// (p-B)·(A-B)/|B-A|², the position from B toward A, clamped so points past either end snap
        /// to B or A. Example: A (0,0), B (10,0), p (3,5): detM 100, detts 0.7, result (3,0).
        /// </summary>
        public static EVector2D closestPointOnLine(EVector2D A, EVector2D B, EVector2D p)
        {
            var line = B - A;
            var lineperp = line.hat();


            var detM = -(((lineperp.x) * line.y) - ((lineperp.y) * line.x));
            var detts = (-(lineperp.y) * (p.x - B.x) + ((lineperp.x) * (p.y - B.y)));

            detts = detts / detM;
            if (detts <= 0)
                return (B);
            if (detts >= 1.0)
                return (A);
            return (B - line * detts);
        }

        /// <summary>
        /// Sign of the cross product of AB and AC: negative means C turns clockwise from AB with y
        /// pointing up. Collinear points give false here and in isCounterClockwise.
        /// </summary>
        public static bool isClockwise(EVector2D A, EVector2D B, EVector2D C)
        {
            return ((B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x) < 0);
        }

        public static bool isCounterClockwise(EVector2D A, EVector2D B, EVector2D C)
        {
            return ((B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x) > 0);
        }

        public static explicit operator EVector3D(EVector2D v)
        {
            return new EVector3D(v.x, v.y, 0.0);
        }

        public void get2dpos(out double x, out double y)
        {
            x = this.x;
            y = this.y;
        }

        public void set(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public void set(EVector2D p)
        {
            this.x = p.x;
            this.y = p.y;
        }

        public void sub(EVector2D p)
        {
            this.x -= p.x;
            this.y -= p.y;
        }

        public void add(EVector2D p)
        {
            this.x += p.x;
            this.y += p.y;
        }

        public void add(double dx, double dy)
        {
            this.x += dx;
            this.y += dy;
        }

        public string ToString(string separator)
        {
            return (this.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + separator + this.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Squared perpendicular distance to the line through offset along dir; dir must be unit
        /// length, since the projection p is not divided by its length. Example: point (3,4),
        /// offset origin, dir (1,0): p 3, remainder (0,4), result 16.
        /// </summary>
        public double SquaredDistanceToLine(EVector2D offset, EVector2D dir)
        {
            EVector2D rp = new EVector2D(this);
            rp.sub(offset);
            double p = rp.dot(dir);
            double dx = rp.x - ((dir.x) * p);
            double dy = rp.y - ((dir.y) * p);
            return (dx * dx + dy * dy);
        }

        /// <summary>
        /// Signed perpendicular distance: (this - offset) dotted with unit_dir turned 90°
        /// counter-clockwise, positive left of the direction and negative right. Example: unit_dir
        /// (1,0), point (3,4) gives 4, (3,-4) gives -4.
        /// </summary>
        public double DistanceToLine(EVector2D offset, EVector2D unit_dir)
        {
            var euw = unit_dir.x;
            return (((-unit_dir.y) * (this.x - offset.x)) + euw * (this.y - offset.y));
        }

        public bool equalTo(double x, double y)
        {
            if (this.x != x)
                return (false);
            if (this.y != y)
                return (false);
            return (true);
        }

        /// <summary>
        /// Same exact comparison as ==, but a null argument returns false.
        /// </summary>
        public bool equalTo(EVector2D v)
        {
            if (v == null)
                return (false);
            if (v.x != this.x)
                return (false);
            if (v.y != this.y)
                return (false);
            return (true);
        }



    }
}
