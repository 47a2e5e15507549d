using System;
using System.Collections.Generic;
using System.Globalization;
using Alvetro.Common.MGeometry.TestTools;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Mutable 3D vector of doubles, a reference type like EVector2D: arithmetic operators return
    /// new instances, while set, Add, Sub, Scale, Multiply and normalize change this one. Also used as an RGB
    /// colour with components in 0..255.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("EVector3D ( {x} ; {y} ; {z} )")]
    public class EVector3D : ITestItemComparer, ivec2d, iLocation
    {
        public double x, y, z;

        /// <summary>
        /// Marks a point whose z is not known, to be interpolated from its neighbours: int.MinValue,
        /// the value an unknown DTM cell reads.
        /// </summary>
        public const double INVALID_Z_COORD = int.MinValue;

        /// <summary>
        /// Number of vectors created so far, for memory diagnostics.
        /// </summary>
        public static long counter;

        public static double GetUnknownzValue()
        {
            return INVALID_Z_COORD;
        }

        /// <summary>
        /// A new vector each time, so callers may change it freely.
        /// </summary>
        public static EVector3D NaN
        {
            get { return new EVector3D(double.NaN, double.NaN, double.NaN); }
        }

        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public double Z { get { return z; } set { z = value; } }

        public EVector3D()
        {
            counter++;
        }

        public EVector3D(double x, double y, double z)
        {
            counter++;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>A point in the plane: z is 0.</summary>
        public EVector3D(double x, double y) : this(x, y, 0)
        {
        }

        /// <summary>
        /// A null argument leaves the vector at (0, 0, 0) rather than throwing.
        /// </summary>
        public EVector3D(EVector3D p)
        {
            counter++;
            if (p == null)
                return;
            this.x = p.x;
            this.y = p.y;
            this.z = p.z;
        }

        public EVector3D(EVector2D p)
        {
            counter++;
            if (p == null)
                return;
            this.x = p.x;
            this.y = p.y;
        }

        public EVector3D(EVector2D p, double z) : this(p)
        {
            this.z = z;
        }

        /// <summary>
        /// Horizontal unit vector from a compass heading: north (0,1,0) turned clockwise, so 90
        /// gives about (1, 0, 0), as EVector2D(double heading_deg).
        /// </summary>
        public EVector3D(double heading_deg) : this(new EVector2D(heading_deg))
        {
        }

        /// <summary>
        /// Colour from a packed 0xRRGGBB (alpha ignored): x = red, y = green, z = blue, in 0..255.
        /// </summary>
        public EVector3D(int rgb)
        {
            counter++;
            SetColor(rgb);
        }

        public EVector3D(double[] v) : this(v[0], v[1], v[2])
        {
        }

        public EVector3D(float[] v) : this(v[0], v[1], v[2])
        {
        }

        public EVector3D(List<double> v) : this(v[0], v[1], v[2])
        {
        }

        /// <summary>
        /// Parses the text ToString writes ("x ; y ; z", or with ',' or ' ' between); text that does not parse leaves (0, 0, 0).
        /// </summary>
        public EVector3D(string s)
        {
            counter++;
            double[] v = parse(s);
            if (v == null)
                return;
            this.x = v[0];
            this.y = v[1];
            this.z = v[2];
        }

        static double[] parse(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            // Callers write the components separated by ';' (ToString), ',' or ' ' (ToString(separator)).
            string[] parts = s.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return null;
            double[] v = new double[3];
            for (int i = 0; i < 3; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return null;
            }
            return v;
        }

        /// <summary>
        /// Returns null when the text does not parse.
        /// </summary>
        public static EVector3D FromString(string s)
        {
            return FromString(s, null);
        }

        public static EVector3D FromString(string s, EVector3D defaultValue)
        {
            double[] v = parse(s);
            if (v == null)
                return defaultValue;
            return new EVector3D(v[0], v[1], v[2]);
        }

        public override string ToString()
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            return x.ToString(ci) + " ; " + y.ToString(ci) + " ; " + z.ToString(ci);
        }

        public string ToString(int decimals)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            string f = "F" + decimals;
            return x.ToString(f, ci) + " ; " + y.ToString(f, ci) + " ; " + z.ToString(f, ci);
        }

        /// <summary>
        /// Full-precision components separated by separator, e.g. ToString(",") gives "x,y,z".
        /// </summary>
        public string ToString(string separator)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            return x.ToString(ci) + separator + y.ToString(ci) + separator + z.ToString(ci);
        }

        public string ToString(char separator)
        {
            return ToString(separator.ToString());
        }

        public string ToString(char separator, int decimals)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            string f = "F" + decimals;
            return x.ToString(f, ci) + separator + y.ToString(f, ci) + separator + z.ToString(f, ci);
        }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                }
                throw new IndexOutOfRangeException();
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; return;
                    case 1: y = value; return;
                    case 2: z = value; return;
                }
                throw new IndexOutOfRangeException();
            }
        }

        public double[] data
        {
            get { return new double[] { x, y, z }; }
        }

        public float[] ToFloatArray()
        {
            return new float[] { (float)x, (float)y, (float)z };
        }

        public EVector3D GetLocation()
        {
            return this;
        }

        public void get2dpos(out double x, out double y)
        {
            x = this.x;
            y = this.y;
        }

        public EVector2D to2D()
        {
            return new EVector2D(x, y);
        }

        // ---- colour ----

        public void SetColor(int rgb)
        {
            x = (rgb >> 16) & 0xFF;
            y = (rgb >> 8) & 0xFF;
            z = rgb & 0xFF;
        }

        static int channel(double v)
        {
            return Math.Max(0, Math.Min(255, (int)v));
        }

        /// <summary>
        /// Packed 0xRRGGBB with no alpha; components are clamped to 0..255.
        /// </summary>
        public int GetColor()
        {
            return (channel(x) << 16) | (channel(y) << 8) | channel(z);
        }

        public void GetColor(out byte r, out byte g, out byte b)
        {
            r = (byte)channel(x);
            g = (byte)channel(y);
            b = (byte)channel(z);
        }

        public int toArgb()
        {
            return GetColor();
        }

        // ---- setting and in-place arithmetic ----

        public void set(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public void set(EVector3D p)
        {
            this.x = p.x;
            this.y = p.y;
            this.z = p.z;
        }

        public void Add(EVector3D p)
        {
            this.x += p.x;
            this.y += p.y;
            this.z += p.z;
        }

        public void Add(double dx, double dy, double dz)
        {
            this.x += dx;
            this.y += dy;
            this.z += dz;
        }

        public void Sub(EVector3D p)
        {
            this.x -= p.x;
            this.y -= p.y;
            this.z -= p.z;
        }

        public void Scale(double factor)
        {
            this.x *= factor;
            this.y *= factor;
            this.z *= factor;
        }

        public void Multiply(double factor)
        {
            Scale(factor);
        }

        // ---- lengths and distances ----

        public double Length { get { return Math.Sqrt(x * x + y * y + z * z); } }
        public double SquaredLength { get { return x * x + y * y + z * z; } }
        public double len() { return Math.Sqrt(x * x + y * y + z * z); }
        public double squaredlen() { return x * x + y * y + z * z; }
        public double lenXY() { return Math.Sqrt(x * x + y * y); }
        public double LengthXY { get { return lenXY(); } }

        /// <summary>
        /// Angle to the horizontal plane in degrees, 0..90 whether the vector points up or down.
        /// </summary>
        public double HorizontalAnglePotitive { get { return Math.Abs(pitch()); } }

        public double Distance(EVector3D p)
        {
            return Math.Sqrt(SquaredDistance(p));
        }

        public double SquaredDistance(EVector3D p)
        {
            double dx = p.x - x;
            double dy = p.y - y;
            double dz = p.z - z;
            return dx * dx + dy * dy + dz * dz;
        }

        public double horizontalDistance(EVector3D p)
        {
            return Math.Sqrt(squaredHorizontalDistance(p));
        }

        public double squaredHorizontalDistance(EVector3D p)
        {
            double dx = p.x - x;
            double dy = p.y - y;
            return dx * dx + dy * dy;
        }

        public double horizontalDistance(double px, double py)
        {
            double dx = px - x;
            double dy = py - y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public double Distance(double px, double py, double pz)
        {
            return Distance(new EVector3D(px, py, pz));
        }

        public double horizontalDistance(EVector2D p)
        {
            return Math.Sqrt(squaredHorizontalDistance(p));
        }

        public double squaredHorizontalDistance(EVector2D p)
        {
            double dx = p.x - x;
            double dy = p.y - y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Squared distance from this point to the infinite line through offset along dir (dir
        /// need not be a unit vector); a zero dir gives the distance to offset.
        /// </summary>
        public double SquaredDistanceToLine(EVector3D offset, EVector3D dir)
        {
            EVector3D rp = this - offset;
            double dd = dir.squaredlen();
            if (dd == 0)
                return rp.squaredlen();
            double t = rp.dot(dir) / dd;
            EVector3D d = rp - dir * t;
            return d.squaredlen();
        }

        public double DistanceToLine(EVector3D offset, EVector3D dir)
        {
            return Math.Sqrt(SquaredDistanceToLine(offset, dir));
        }

        /// <summary>
        /// As SquaredDistanceToLine, with z left out of the point, the offset and the direction.
        /// </summary>
        public double SquaredHorizontalDistanceToLine(EVector3D offset, EVector3D dir)
        {
            return new EVector3D(x, y, 0).SquaredDistanceToLine(new EVector3D(offset.x, offset.y, 0), new EVector3D(dir.x, dir.y, 0));
        }

        public double HorizontalDistanceToLine(EVector3D offset, EVector3D dir)
        {
            return Math.Sqrt(SquaredHorizontalDistanceToLine(offset, dir));
        }

        /// <summary>
        /// True when the line through source along direction passes within radius of this point.
        /// </summary>
        public bool RayCutsSphere(EVector3D source, EVector3D direction, double radius)
        {
            return SquaredDistanceToLine(source, direction) <= radius * radius;
        }

        // ---- products, directions and angles ----

        /// <summary>The component-wise minimum of two vectors.</summary>
        public static EVector3D Min(EVector3D a, EVector3D b) => new EVector3D(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));

        /// <summary>The component-wise maximum of two vectors.</summary>
        public static EVector3D Max(EVector3D a, EVector3D b) => new EVector3D(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public double dot(EVector3D p)
        {
            return x * p.x + y * p.y + z * p.z;
        }

        public EVector3D cross(EVector3D p)
        {
            return new EVector3D(y * p.z - z * p.y, z * p.x - x * p.z, x * p.y - y * p.x);
        }

        /// <summary>
        /// The dot product divided by this vector's squared length: the position of p's foot
        /// along this vector, 0 at its start and 1 at its end (for a unit vector, the length of
        /// the projection).
        /// </summary>
        public double project(EVector3D p)
        {
            return dot(p) / squaredlen();
        }

        /// <summary>
        /// The part of this vector along p.
        /// </summary>
        public EVector3D projectedOnto(EVector3D p)
        {
            return p * (dot(p) / p.squaredlen());
        }

        public double CosineSimilarity(EVector3D p)
        {
            return dot(p) / (len() * p.len());
        }

        /// <summary>
        /// Unsigned angle to p in degrees, 0..180; 0 when either vector has zero length. The
        /// cosine is clamped because rounding can push it outside [-1, 1].
        /// </summary>
        public double Angle(EVector3D p)
        {
            double n = len() * p.len();
            if (n == 0)
                return 0;
            double c = dot(p) / n;
            if (c >= 1.0)
                return 0;
            if (c <= -1.0)
                return 180.0;
            return Math.Acos(c) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Scales this vector in place to unit length and returns it, so callers may go on with the
        /// vector or use the result. A zero-length vector gives infinite or NaN components.
        /// </summary>
        public EVector3D normalize()
        {
            Scale(1.0 / len());
            return this;
        }

        /// <summary>
        /// Scales this vector in place to the given length and returns the factor used.
        /// </summary>
        public double normalize(double length)
        {
            double f = length / len();
            Scale(f);
            return f;
        }

        /// <summary>
        /// Horizontal perpendicular turned 90 degrees counterclockwise, z dropped, e.g. (1,0,5) gives (0,1,0).
        /// </summary>
        public EVector3D hat()
        {
            return new EVector3D(-y, x, 0);
        }

        /// <summary>
        /// Horizontal perpendicular turned 90 degrees clockwise, z dropped, e.g. (1,0,5) gives (0,-1,0).
        /// </summary>
        public EVector3D hatcw()
        {
            return new EVector3D(y, -x, 0);
        }

        /// <summary>
        /// Compass heading of the horizontal part in degrees, 0 = north (+y), 90 = east (+x).
        /// </summary>
        public double heading()
        {
            return new EVector2D(x, y).heading_deg();
        }

        /// <summary>
        /// Compass heading in degrees from this point to p.
        /// </summary>
        public double bearingTo(EVector3D p)
        {
            return (p - this).heading();
        }

        /// <summary>
        /// Elevation above the horizontal plane in degrees, positive upwards (as heading() is in degrees; the trencher's
        /// roll and pitch, its "deg" export columns and ECoordSystem3D take it so).
        /// </summary>
        public double pitch()
        {
            return Math.Atan2(z, lenXY()) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Rotates a copy by angle_deg about axis, clockwise seen from the tip of the axis (about
        /// +z a positive angle turns north to east, as a compass heading does; the camera's frame,
        /// grids and follow offsets are turned so), by Rodrigues' formula. No axis (a zero one, as a 3D
        /// model's unrotated node has) leaves the copy unturned.
        /// </summary>
        public EVector3D rotate(double angle_deg, EVector3D axis)
        {
            if (axis.isZero())
                return new EVector3D(this);
            EVector3D k = axis / axis.len();
            double a = -angle_deg * Math.PI / 180.0;
            double c = Math.Cos(a);
            double s = Math.Sin(a);
            return this * c + k.cross(this) * s + k * (k.dot(this) * (1 - c));
        }

        // ---- comparisons ----

        public bool isZero()
        {
            return x == 0 && y == 0 && z == 0;
        }

        public bool equalTo(double x, double y, double z)
        {
            return this.x == x && this.y == y && this.z == z;
        }

        public bool equalTo(EVector3D p)
        {
            if (p == null)
                return false;
            return x == p.x && y == p.y && z == p.z;
        }

        public bool equalxy(EVector3D p)
        {
            if (p == null)
                return false;
            return x == p.x && y == p.y;
        }

        /// <summary>
        /// Tolerance check for tests: true when the distance is at most presision.
        /// </summary>
        public bool TestItemAreEqual(object equalTo, double presision)
        {
            var t = equalTo as EVector3D;
            if (t == null)
                return false;
            return Distance(t) <= presision;
        }

        /// <summary>
        /// Treats null and NaN in any component as invalid.
        /// </summary>
        public static bool isValid(EVector3D p)
        {
            if (p == null)
                return false;
            return !double.IsNaN(p.x) && !double.IsNaN(p.y) && !double.IsNaN(p.z);
        }

        /// <summary>
        /// Number of components that are NaN, 0 when none is.
        /// </summary>
        public static int ContainsNaN(EVector3D p)
        {
            int n = 0;
            if (double.IsNaN(p.x)) n++;
            if (double.IsNaN(p.y)) n++;
            if (double.IsNaN(p.z)) n++;
            return n;
        }

        public static bool isClockwise2D(EVector3D A, EVector3D B, EVector3D C)
        {
            return (B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x) < 0;
        }

        // ---- intersections ----

        /// <summary>
        /// Closest points pa (on p1-p2) and pb (on p3-p4) of two lines, written into the given
        /// vectors, with their line parameters mua and mub; false for degenerate or parallel lines.
        /// </summary>
        public static bool LineLineIntersect(EVector3D p1, EVector3D p2, EVector3D p3, EVector3D p4, EVector3D pa, EVector3D pb, ref double mua, ref double mub)
        {
            EVector3D a, b;
            double sa, sb;
            if (!Geometry.CalculateLineLineIntersection(p1, p2, p3, p4, out a, out b, out sa, out sb))
                return false;
            pa.set(a);
            pb.set(b);
            mua = sa;
            mub = sb;
            return true;
        }

        /// <summary>
        /// Shortest distance between the line through p0 along d0 and the line through p1 along
        /// d1; for parallel lines the distance from p1 to the first line.
        /// </summary>
        public static double LineLineClosestDistance(EVector3D p0, EVector3D d0, EVector3D p1, EVector3D d1)
        {
            EVector3D n = d0.cross(d1);
            double nn = n.len();
            if (nn < 1e-12)
                return p1.DistanceToLine(p0, d0);
            return Math.Abs((p1 - p0).dot(n)) / nn;
        }

        /// <summary>
        /// Where the line through pos along ray meets the triangle p0, p0+u, p0+v; null when it
        /// misses the triangle or runs parallel to it. With isRay only hits ahead of pos count.
        /// </summary>
        public static EVector3D LinePlaneIntersect(EVector3D p0, EVector3D u, EVector3D v, EVector3D pos, EVector3D ray, bool isRay)
        {
            // Solve pos + t*ray = p0 + s*u + r*v (Möller-Trumbore).
            EVector3D pvec = ray.cross(v);
            double det = u.dot(pvec);
            if (Math.Abs(det) < 1e-12)
                return null;
            double inv = 1.0 / det;
            EVector3D tvec = pos - p0;
            double s = tvec.dot(pvec) * inv;
            if (s < 0 || s > 1)
                return null;
            EVector3D qvec = tvec.cross(u);
            double r = ray.dot(qvec) * inv;
            if (r < 0 || s + r > 1)
                return null;
            double t = v.dot(qvec) * inv;
            if (isRay && t < 0)
                return null;
            return pos + ray * t;
        }

        // ---- operators ----

        public static EVector3D operator +(EVector3D a, EVector3D b)
        {
            return new EVector3D(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static EVector3D operator -(EVector3D a, EVector3D b)
        {
            return new EVector3D(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static EVector3D operator +(EVector3D a, EVector2D b)
        {
            return new EVector3D(a.x + b.x, a.y + b.y, a.z);
        }

        public static EVector3D operator -(EVector3D a, EVector2D b)
        {
            return new EVector3D(a.x - b.x, a.y - b.y, a.z);
        }

        public static EVector3D operator -(EVector3D a)
        {
            return new EVector3D(-a.x, -a.y, -a.z);
        }

        public static EVector3D operator *(EVector3D a, double d)
        {
            return new EVector3D(a.x * d, a.y * d, a.z * d);
        }

        public static EVector3D operator /(EVector3D a, double d)
        {
            return new EVector3D(a.x / d, a.y / d, a.z / d);
        }

        /// <summary>
        /// Dot product; the * operator with a double operand scales instead.
        /// </summary>
        public static double operator *(EVector3D a, EVector3D b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static explicit operator EVector2D(EVector3D v)
        {
            return new EVector2D(v.x, v.y);
        }

        // ---- sorters ----

        /// <summary>
        /// Orders by x, then y, then z.
        /// </summary>
        public class sortxyz : IComparer<EVector3D>
        {
            public int Compare(EVector3D a, EVector3D b)
            {
                int c = a.x.CompareTo(b.x);
                if (c != 0)
                    return c;
                c = a.y.CompareTo(b.y);
                if (c != 0)
                    return c;
                return a.z.CompareTo(b.z);
            }
        }

        /// <summary>
        /// Orders by z only.
        /// </summary>
        public class sortz : IComparer<EVector3D>
        {
            public int Compare(EVector3D a, EVector3D b)
            {
                return a.z.CompareTo(b.z);
            }
        }
    }
}
