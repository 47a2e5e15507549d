using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Axis-aligned box that grows as points are added. A new or Reset box is empty (min above
    /// max on every axis), so IsValid is false until something is added; the XY and Z extents can
    /// be valid independently (AddXY leaves z empty).
    /// </summary>
    [Serializable]
    public class EBoundingBox
    {
        public double xmin, xmax, ymin, ymax, zmin, zmax;

        public EBoundingBox()
        {
            Reset();
        }

        /// <summary>
        /// An empty box labelled with what it bounds.
        /// </summary>
        public EBoundingBox(string name) : this()
        {
            this.name = name;
        }

        public string name;

        public EBoundingBox(EBoundingBox bb)
        {
            xmin = bb.xmin; xmax = bb.xmax;
            ymin = bb.ymin; ymax = bb.ymax;
            zmin = bb.zmin; zmax = bb.zmax;
            name = bb.name;
        }

        /// <summary>
        /// An XY box from two x and two y values (in any order); z stays empty.
        /// </summary>
        public EBoundingBox(double x0, double x1, double y0, double y1) : this()
        {
            AddXY(x0, y0);
            AddXY(x1, y1);
        }

        public void Reset()
        {
            xmin = ymin = zmin = double.MaxValue;
            xmax = ymax = zmax = -double.MaxValue;
        }

        public bool IsValidX { get { return xmin <= xmax; } }
        public bool IsValidY { get { return ymin <= ymax; } }
        public bool IsValidZ { get { return zmin <= zmax; } }
        public bool IsValidXY { get { return IsValidX && IsValidY; } }
        public bool IsValid { get { return IsValidXY && IsValidZ; } }

        public double dx { get { return xmax - xmin; } }
        public double dy { get { return ymax - ymin; } }
        public double dz { get { return zmax - zmin; } }
        public double cx { get { return (xmin + xmax) * 0.5; } }
        public double cy { get { return (ymin + ymax) * 0.5; } }

        public EVector3D Center { get { return new EVector3D(cx, cy, (zmin + zmax) * 0.5); } }
        public EVector3D MinVector { get { return new EVector3D(xmin, ymin, zmin); } }
        public EVector3D MaxVector { get { return new EVector3D(xmax, ymax, zmax); } }
        public EVector3 MinVector_Struct { get { return new EVector3(xmin, ymin, zmin); } }
        public EVector3 MaxVector_Struct { get { return new EVector3(xmax, ymax, zmax); } }

        /// <summary>
        /// Squared length of the XY diagonal.
        /// </summary>
        public double Size_Sqr { get { return dx * dx + dy * dy; } }

        /// <summary>
        /// A copy widened in XY to whole multiples of cellsize.
        /// </summary>
        public EBoundingBox snapToBound(double cellsize)
        {
            EBoundingBox bb = new EBoundingBox(this);
            bb.SnapBounding(cellsize);
            return bb;
        }

        /// <summary>The box's diagonal; a box of 2D points only (z empty) gives its XY diagonal.</summary>
        public double Diagonal()
        {
            double z = IsValidZ ? dz : 0;
            return Math.Sqrt(dx * dx + dy * dy + z * z);
        }

        public double LongestEdge()
        {
            return Math.Max(dx, Math.Max(dy, dz));
        }

        public double Volume()
        {
            return dx * dy * dz;
        }

        public void AddXY(double x, double y)
        {
            if (x < xmin) xmin = x;
            if (x > xmax) xmax = x;
            if (y < ymin) ymin = y;
            if (y > ymax) ymax = y;
        }

        public void AddZ(double z)
        {
            if (z < zmin) zmin = z;
            if (z > zmax) zmax = z;
        }

        public void Add(double x, double y, double z)
        {
            AddXY(x, y);
            AddZ(z);
        }

        public void Add(double x, double y)
        {
            AddXY(x, y);
        }

        public void Add(EVector2D p)
        {
            AddXY(p.x, p.y);
        }

        public void Add(EVector3D p)
        {
            Add(p.x, p.y, p.z);
        }

        /// <summary>
        /// Adds a point given as an x, y, z array (a model node's min/max corner).
        /// </summary>
        public void Add(float[] p)
        {
            Add(p[0], p[1], p[2]);
        }

        public void Add(IEnumerable<EVector3D> v)
        {
            foreach (EVector3D p in v)
                Add(p);
        }

        public void Add(IEnumerable<EVector2D> v)
        {
            foreach (EVector2D p in v)
                Add(p);
        }

        /// <summary>
        /// Grows this box to hold bb; an empty or missing bb changes nothing (the 3D model's node boxes
        /// come as null for nodes without a valid box, E3DModelUtilities.GetHierachyBBoxOfNode).
        /// </summary>
        public void Add(EBoundingBox bb)
        {
            if (bb == null)
                return;
            if (bb.IsValidXY)
            {
                AddXY(bb.xmin, bb.ymin);
                AddXY(bb.xmax, bb.ymax);
            }
            if (bb.IsValidZ)
            {
                AddZ(bb.zmin);
                AddZ(bb.zmax);
            }
        }

        public static EBoundingBox operator +(EBoundingBox a, EBoundingBox b)
        {
            EBoundingBox r = new EBoundingBox(a);
            r.Add(b);
            return r;
        }

        public void Move(double x, double y, double z)
        {
            xmin += x; xmax += x;
            ymin += y; ymax += y;
            zmin += z; zmax += z;
        }

        public void Move(EVector3D t)
        {
            Move(t.x, t.y, t.z);
        }

        public void Scale(double f)
        {
            Scale(f, f, f);
        }

        public void Scale(double sx, double sy, double sz)
        {
            xmin *= sx; xmax *= sx;
            ymin *= sy; ymax *= sy;
            zmin *= sz; zmax *= sz;
        }

        /// <summary>
        /// Widens every side by d (a negative d shrinks).
        /// </summary>
        public void Inflate(double d)
        {
            xmin -= d; xmax += d;
            ymin -= d; ymax += d;
            zmin -= d; zmax += d;
        }

        /// <summary>
        /// Widens the XY extent outwards to whole multiples of cellsize.
        /// </summary>
        public void SnapBounding(double cellsize)
        {
            xmin = Math.Floor(xmin / cellsize) * cellsize;
            ymin = Math.Floor(ymin / cellsize) * cellsize;
            xmax = Math.Ceiling(xmax / cellsize) * cellsize;
            ymax = Math.Ceiling(ymax / cellsize) * cellsize;
        }

        public bool Contains(double x, double y)
        {
            return xmin <= x && x <= xmax && ymin <= y && y <= ymax;
        }

        /// <summary>
        /// Half-open test: a point on the max edges is outside (Contains keeps it).
        /// </summary>
        public bool contains(double x, double y)
        {
            return xmin <= x && x < xmax && ymin <= y && y < ymax;
        }

        public bool Contains(EVector2D p)
        {
            return Contains(p.x, p.y);
        }

        public bool IsInside(EVector2D p)
        {
            return Contains(p.x, p.y);
        }

        public bool Contains2D(EVector3D p)
        {
            return Contains(p.x, p.y);
        }

        public bool Contains2D(EVector2D p)
        {
            return Contains(p.x, p.y);
        }

        /// <summary>
        /// True when bb lies wholly inside this box in XY.
        /// </summary>
        public bool Contains2D(EBoundingBox bb)
        {
            return xmin <= bb.xmin && bb.xmax <= xmax && ymin <= bb.ymin && bb.ymax <= ymax;
        }

        public bool contains3D(double x, double y, double z)
        {
            return Contains(x, y) && zmin <= z && z <= zmax;
        }

        public bool contains3D(EVector3D p)
        {
            return contains3D(p.x, p.y, p.z);
        }

        public bool Contains(EVector3D p)
        {
            return contains3D(p.x, p.y, p.z);
        }

        /// <summary>
        /// True when bb lies wholly inside this box.
        /// </summary>
        public bool Contains(EBoundingBox bb)
        {
            return Contains2D(bb) && zmin <= bb.zmin && bb.zmax <= zmax;
        }

        /// <summary>
        /// True when the XY extents overlap; touching edges count.
        /// </summary>
        public bool Touch2D(double xl, double yl, double xh, double yh)
        {
            return xl <= xmax && xmin <= xh && yl <= ymax && ymin <= yh;
        }

        public bool Touch2D(EBoundingBox bb)
        {
            return Touch2D(bb.xmin, bb.ymin, bb.xmax, bb.ymax);
        }

        public bool Touch(EBoundingBox bb)
        {
            return Touch2D(bb) && bb.zmin <= zmax && zmin <= bb.zmax;
        }

        /// <summary>
        /// Whether the line through source along dir passes through the box (slab test).
        /// </summary>
        public bool Intersects(EVector3D source, EVector3D dir)
        {
            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                double lo = i == 0 ? xmin : i == 1 ? ymin : zmin;
                double hi = i == 0 ? xmax : i == 1 ? ymax : zmax;
                double s = source[i], d = dir[i];
                if (d == 0)
                {
                    if (s < lo || s > hi)
                        return false;
                    continue;
                }
                double a = (lo - s) / d, b = (hi - s) / d;
                if (a > b) { double t = a; a = b; b = t; }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The point of the box nearest p (p itself when it lies inside), each coordinate clamped to the box.
        /// </summary>
        public EVector3D ClosestPointFast(EVector3D p)
        {
            return new EVector3D(Math.Min(Math.Max(p.x, xmin), xmax), Math.Min(Math.Max(p.y, ymin), ymax), Math.Min(Math.Max(p.z, zmin), zmax));
        }

        /// <summary>
        /// The axis-aligned box around the eight corners rotated by m about pivot.
        /// </summary>
        public EBoundingBox GetRotated(EMatrix3D m, EVector3D pivot)
        {
            var bb = new EBoundingBox();
            foreach (var c in GetCorners())
                bb.Add(m.RotateVector(c, pivot));
            return bb;
        }

        /// <summary>
        /// The eight corners: the four at zmin, then the four at zmax.
        /// </summary>
        /// <summary>The length of the box's diagonal, from its minimum to its maximum corner.</summary>
        public double GetMinMaxDifference()
        {
            return (MaxVector - MinVector).Length;
        }

        public EVector3D[] GetCorners()
        {
            EVector3D[] c = new EVector3D[8];
            GetCorners(c);
            return c;
        }

        /// <summary>
        /// Writes the eight corners into the first eight places of corners.
        /// </summary>
        public void GetCorners(EVector3D[] corners)
        {
            corners[0] = new EVector3D(xmin, ymin, zmin);
            corners[1] = new EVector3D(xmax, ymin, zmin);
            corners[2] = new EVector3D(xmax, ymax, zmin);
            corners[3] = new EVector3D(xmin, ymax, zmin);
            corners[4] = new EVector3D(xmin, ymin, zmax);
            corners[5] = new EVector3D(xmax, ymin, zmax);
            corners[6] = new EVector3D(xmax, ymax, zmax);
            corners[7] = new EVector3D(xmin, ymax, zmax);
        }

        /// <summary>
        /// The XY corners counterclockwise from (xmin, ymin).
        /// </summary>
        public EVector2D[] Get2DCorners()
        {
            return new EVector2D[]
            {
                new EVector2D(xmin, ymin), new EVector2D(xmax, ymin),
                new EVector2D(xmax, ymax), new EVector2D(xmin, ymax),
            };
        }

        public EPolygon2D getPolygon()
        {
            return new EPolygon2D(this);
        }

        /// <summary>
        /// One XY quarter: 0 lower left, 1 lower right, 2 upper left, 3 upper right; z is kept.
        /// </summary>
        public EBoundingBox GetQuad(int i)
        {
            EBoundingBox q = new EBoundingBox(this);
            if ((i & 1) == 0) q.xmax = cx; else q.xmin = cx;
            if ((i & 2) == 0) q.ymax = cy; else q.ymin = cy;
            return q;
        }

        /// <summary>
        /// The square root box of a quad tree over the boundary: its lower left corner aligned to
        /// tileSize and its side tileSize times a power of two, so that quartering it again and
        /// again ends on boxes exactly one tile wide.
        /// </summary>
        public static EBoundingBox CalculateQuadRootBox(EPolygon2D boundary, double tileSize)
        {
            EBoundingBox b = boundary.getBoundingBox();
            double x0 = Math.Floor(b.xmin / tileSize) * tileSize;
            double y0 = Math.Floor(b.ymin / tileSize) * tileSize;
            double size = tileSize;
            while (x0 + size < b.xmax || y0 + size < b.ymax)
                size *= 2;
            return new EBoundingBox(x0, x0 + size, y0, y0 + size);
        }

        public ERect getRect()
        {
            return new ERect(this);
        }

        /// <summary>
        /// The box of tile (tile[0], tile[1]) of the given size, flat at z.
        /// </summary>
        public static EBoundingBox fromTile(int[] tile, double tilesize, double z)
        {
            EBoundingBox bb = new EBoundingBox(tile[0] * tilesize, (tile[0] + 1) * tilesize, tile[1] * tilesize, (tile[1] + 1) * tilesize);
            bb.AddZ(z);
            return bb;
        }

        /// <summary>
        /// "xmin;ymin;zmin;xmax;ymax;zmax" in invariant culture, read back by fromString.
        /// </summary>
        public string toString()
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            return string.Join(";", new[] { xmin, ymin, zmin, xmax, ymax, zmax }.Select(v => v.ToString("R", ci)));
        }

        /// <summary>
        /// Null when the text is missing or does not parse.
        /// </summary>
        public static EBoundingBox fromString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            string[] p = s.Split(';');
            if (p.Length != 6)
                return null;
            double[] v = new double[6];
            for (int i = 0; i < 6; i++)
            {
                if (!double.TryParse(p[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return null;
            }
            EBoundingBox bb = new EBoundingBox();
            bb.xmin = v[0]; bb.ymin = v[1]; bb.zmin = v[2];
            bb.xmax = v[3]; bb.ymax = v[4]; bb.zmax = v[5];
            return bb;
        }

        public override string ToString()
        {
            return toString();
        }
    }
}
