// Stands for the geometry operations of OSGeo.OGR.Geometry in the GDAL C# bindings (points, rings, WKT,
// envelope, area, centroid, validity, spatial predicates and GEOS-backed operations), each call handed on
// to libgdal's OGR C API (OGR_G_*). Geometries that OGR returns new belong to the caller; sub-geometries
// from GetGeometryRef belong to their parent, which they keep alive.
using System;
using System.Runtime.InteropServices;

namespace OSGeo
{
    internal static partial class Native
    {
        [DllImport(Lib)] internal static extern void OGR_G_AddPoint(IntPtr geometry, double x, double y, double z);
        [DllImport(Lib)] internal static extern void OGR_G_CloseRings(IntPtr geometry);
        [DllImport(Lib)] internal static extern void OGR_G_FlattenTo2D(IntPtr geometry);
        [DllImport(Lib)] internal static extern int OGR_G_ExportToWkt(IntPtr geometry, out IntPtr wkt);
        [DllImport(Lib)] internal static extern int OGR_G_GetGeometryType(IntPtr geometry);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_GetGeometryName(IntPtr geometry);
        [DllImport(Lib)] internal static extern int OGR_G_GetGeometryCount(IntPtr geometry);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_GetGeometryRef(IntPtr geometry, int index);
        [DllImport(Lib)] internal static extern int OGR_G_GetPointCount(IntPtr geometry);
        [DllImport(Lib)] internal static extern void OGR_G_GetPoint(IntPtr geometry, int index, out double x, out double y, out double z);
        [DllImport(Lib)] internal static extern void OGR_G_GetEnvelope(IntPtr geometry, out OGREnvelope envelope);
        [DllImport(Lib)] internal static extern double OGR_G_Area(IntPtr geometry);
        [DllImport(Lib)] internal static extern int OGR_G_Centroid(IntPtr geometry, IntPtr centroidPoint);
        [DllImport(Lib)] internal static extern int OGR_G_IsValid(IntPtr geometry);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_MakeValidEx(IntPtr geometry, IntPtr[] options);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_RemoveLowerDimensionSubGeoms(IntPtr geometry);
        [DllImport(Lib)] internal static extern int OGR_G_Overlaps(IntPtr geometry, IntPtr other);
        [DllImport(Lib)] internal static extern int OGR_G_Touches(IntPtr geometry, IntPtr other);
        [DllImport(Lib)] internal static extern int OGR_G_Crosses(IntPtr geometry, IntPtr other);
        [DllImport(Lib)] internal static extern int OGR_G_Within(IntPtr geometry, IntPtr other);
        [DllImport(Lib)] internal static extern int OGR_G_Contains(IntPtr geometry, IntPtr other);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_Intersection(IntPtr geometry, IntPtr other);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_ConvexHull(IntPtr geometry);

        /// <summary>The C struct OGREnvelope.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct OGREnvelope
        {
            public double MinX, MaxX, MinY, MaxY;
        }
    }
}

namespace OSGeo.OGR
{
    public class Envelope
    {
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
    }

    public partial class Geometry
    {
        private readonly bool owned = true;
        // A sub-geometry's parent, kept alive as long as the sub-geometry is used.
        private readonly Geometry parent;

        private Geometry(IntPtr handle, bool owned, Geometry parent)
        {
            this.handle = handle;
            this.owned = owned;
            this.parent = parent;
        }

        ~Geometry()
        {
            Dispose();
        }

        /// <summary>A new geometry that the caller owns, or null where OGR gave none.</summary>
        private static Geometry Take(IntPtr h)
        {
            return h == IntPtr.Zero ? null : new Geometry(h, true, null);
        }

        public void AddPoint(double x, double y, double z)
        {
            Native.OGR_G_AddPoint(handle, x, y, z);
        }

        public void CloseRings()
        {
            Native.OGR_G_CloseRings(handle);
        }

        public void FlattenTo2D()
        {
            Native.OGR_G_FlattenTo2D(handle);
        }

        public int ExportToWkt(out string argout)
        {
            Native.CPLErrorReset();
            int err = Native.OGR_G_ExportToWkt(handle, out IntPtr p);
            argout = Native.TakeString(p);
            return Native.CheckOgr(err);
        }

        public wkbGeometryType GetGeometryType()
        {
            return (wkbGeometryType)Native.OGR_G_GetGeometryType(handle);
        }

        public string GetGeometryName()
        {
            return Marshal.PtrToStringAnsi(Native.OGR_G_GetGeometryName(handle));
        }

        public int GetGeometryCount()
        {
            return Native.OGR_G_GetGeometryCount(handle);
        }

        /// <summary>The sub-geometry (a polygon's ring, a collection's member); it belongs to this geometry.</summary>
        public Geometry GetGeometryRef(int geom)
        {
            IntPtr h = Native.OGR_G_GetGeometryRef(handle, geom);
            return h == IntPtr.Zero ? null : new Geometry(h, false, this);
        }

        public int GetPointCount()
        {
            return Native.OGR_G_GetPointCount(handle);
        }

        /// <summary>Writes x and y of the point into argout[0] and argout[1].</summary>
        public void GetPoint_2D(int iPoint, double[] argout)
        {
            Native.OGR_G_GetPoint(handle, iPoint, out argout[0], out argout[1], out double z);
        }

        public void GetEnvelope(Envelope env)
        {
            Native.OGR_G_GetEnvelope(handle, out Native.OGREnvelope e);
            env.MinX = e.MinX;
            env.MaxX = e.MaxX;
            env.MinY = e.MinY;
            env.MaxY = e.MaxY;
        }

        public double GetArea()
        {
            return Native.OGR_G_Area(handle);
        }

        public Geometry Centroid()
        {
            Geometry point = new Geometry(wkbGeometryType.wkbPoint);
            Native.CPLErrorReset();
            Native.CheckOgr(Native.OGR_G_Centroid(handle, point.handle));
            return point;
        }

        public bool IsValid()
        {
            return Native.OGR_G_IsValid(handle) != 0;
        }

        /// <summary>options as KEY=VALUE, such as "METHOD=STRUCTURE"; null where OGR could not make it valid.</summary>
        public Geometry MakeValid(string[] options)
        {
            IntPtr[] list = Native.StringList(options);
            try
            {
                return Take(Native.OGR_G_MakeValidEx(handle, list));
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        public Geometry RemoveLowerDimensionSubGeoms()
        {
            return Take(Native.OGR_G_RemoveLowerDimensionSubGeoms(handle));
        }

        public bool Overlaps(Geometry other)
        {
            return Native.OGR_G_Overlaps(handle, other.handle) != 0;
        }

        public bool Touches(Geometry other)
        {
            return Native.OGR_G_Touches(handle, other.handle) != 0;
        }

        public bool Crosses(Geometry other)
        {
            return Native.OGR_G_Crosses(handle, other.handle) != 0;
        }

        public bool Within(Geometry other)
        {
            return Native.OGR_G_Within(handle, other.handle) != 0;
        }

        public bool Contains(Geometry other)
        {
            return Native.OGR_G_Contains(handle, other.handle) != 0;
        }

        public Geometry Intersection(Geometry other)
        {
            return Take(Native.OGR_G_Intersection(handle, other.handle));
        }

        public Geometry ConvexHull()
        {
            return Take(Native.OGR_G_ConvexHull(handle));
        }
    }
}
