// Stands for the vector-writing classes of OSGeo.OGR in the GDAL C# bindings (drivers, data sources,
// layers, fields, features, geometries), each call handed on to libgdal's OGR C API.
using System;
using System.Runtime.InteropServices;
using OSGeo.OSR;

namespace OSGeo
{
    internal static partial class Native
    {
        [DllImport(Lib)] internal static extern IntPtr OGRGetDriverByName(string name);
        [DllImport(Lib)] internal static extern IntPtr OGR_Dr_CreateDataSource(IntPtr driver, string name, IntPtr[] options);
        [DllImport(Lib)] internal static extern void OGR_DS_Destroy(IntPtr ds);
        [DllImport(Lib)] internal static extern IntPtr OGR_DS_CreateLayer(IntPtr ds, string name, IntPtr srs, int geometryType, IntPtr[] options);
        [DllImport(Lib)] internal static extern IntPtr OGR_Fld_Create(string name, int type);
        [DllImport(Lib)] internal static extern void OGR_Fld_SetWidth(IntPtr field, int width);
        [DllImport(Lib)] internal static extern void OGR_Fld_Destroy(IntPtr field);
        [DllImport(Lib)] internal static extern int OGR_L_CreateField(IntPtr layer, IntPtr field, int approxOK);
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetLayerDefn(IntPtr layer);
        [DllImport(Lib)] internal static extern int OGR_L_CreateFeature(IntPtr layer, IntPtr feature);
        [DllImport(Lib)] internal static extern IntPtr OGR_F_Create(IntPtr defn);
        [DllImport(Lib)] internal static extern void OGR_F_Destroy(IntPtr feature);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldIndex(IntPtr feature, string name);
        [DllImport(Lib)] internal static extern void OGR_F_SetFieldString(IntPtr feature, int index, string value);
        [DllImport(Lib)] internal static extern void OGR_F_SetFieldInteger(IntPtr feature, int index, int value);
        [DllImport(Lib)] internal static extern void OGR_F_SetFieldDouble(IntPtr feature, int index, double value);
        [DllImport(Lib)] internal static extern int OGR_F_SetGeometry(IntPtr feature, IntPtr geometry);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_CreateGeometry(int type);
        [DllImport(Lib)] internal static extern void OGR_G_DestroyGeometry(IntPtr geometry);
        [DllImport(Lib)] internal static extern void OGR_G_AddPoint_2D(IntPtr geometry, double x, double y);
        [DllImport(Lib)] internal static extern int OGR_G_AddGeometry(IntPtr geometry, IntPtr other);
    }
}

namespace OSGeo.OGR
{
    /// <summary>
    /// GDAL's wkbGeometryType also has members such as wkbGeometryCollection (7), wkbNone (100) and
    /// the 2.5D and measured kinds, but only these are named here; a number cast to this enum still
    /// reaches GDAL unchanged.
    /// </summary>
    public enum wkbGeometryType
    {
        wkbUnknown = 0,
        wkbPoint = 1,
        wkbLineString = 2,
        wkbPolygon = 3,
        wkbMultiPoint = 4,
        wkbMultiLineString = 5,
        wkbMultiPolygon = 6,
        wkbLinearRing = 101,
    }

    /// <summary>
    /// GDAL's FieldType also has list, date, time, binary and 64-bit integer kinds; this stub names
    /// only three of them.
    /// </summary>
    public enum FieldType
    {
        OFTInteger = 0,
        OFTReal = 2,
        OFTString = 4,
    }

    public static partial class Ogr
    {
        /// <summary>
        /// An unknown driver name throws here, whereas the GDAL C# bindings return null.
        /// </summary>
        public static Driver GetDriverByName(string name)
        {
            IntPtr h = Native.OGRGetDriverByName(name);
            if (h == IntPtr.Zero) throw Native.LastError("No OGR driver " + name);
            return new Driver(h);
        }
    }

    public class Driver
    {
        private readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        public DataSource CreateDataSource(string name, string[] options)
        {
            IntPtr[] list = Native.StringList(options ?? new string[0]);
            try
            {
                Native.CPLErrorReset();
                IntPtr h = Native.OGR_Dr_CreateDataSource(handle, name, list);
                if (h == IntPtr.Zero) throw Native.LastError("Cannot create " + name);
                return new DataSource(h);
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }
    }

    /// <summary>
    /// The GDAL C# binding classes have a finalizer that disposes them, but this one has none, so a
    /// data source here closes only through Dispose and one never disposed is never destroyed.
    /// </summary>
    public class DataSource : IDisposable
    {
        private IntPtr handle;

        internal DataSource(IntPtr handle)
        {
            this.handle = handle;
        }

        public Layer CreateLayer(string name, SpatialReference srs, wkbGeometryType geomType, string[] options)
        {
            IntPtr[] list = Native.StringList(options ?? new string[0]);
            try
            {
                Native.CPLErrorReset();
                IntPtr h = Native.OGR_DS_CreateLayer(handle, name, srs == null ? IntPtr.Zero : srs.Handle, (int)geomType, list);
                if (h == IntPtr.Zero) throw Native.LastError("Cannot create layer " + name);
                return new Layer(h, this);
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.OGR_DS_Destroy(handle);
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// As with DataSource, this stub has no finalizer, so only Dispose frees the native field
    /// definition.
    /// </summary>
    public class FieldDefn : IDisposable
    {
        internal IntPtr handle;

        public FieldDefn(string name, FieldType type)
        {
            handle = Native.OGR_Fld_Create(name, (int)type);
        }

        public void SetWidth(int width)
        {
            Native.OGR_Fld_SetWidth(handle, width);
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.OGR_Fld_Destroy(handle);
            handle = IntPtr.Zero;
        }
    }

    public class FeatureDefn
    {
        internal readonly IntPtr handle;

        internal FeatureDefn(IntPtr handle)
        {
            this.handle = handle;
        }
    }

    public class Layer
    {
        private readonly IntPtr handle;
        // Layers belong to their data source; the reference keeps it alive while the layer is used.
        private readonly DataSource owner;

        internal Layer(IntPtr handle, DataSource owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        public int CreateField(FieldDefn field, int approx_ok)
        {
            Native.CPLErrorReset();
            return Native.CheckOgr(Native.OGR_L_CreateField(handle, field.handle, approx_ok));
        }

        public FeatureDefn GetLayerDefn()
        {
            return new FeatureDefn(Native.OGR_L_GetLayerDefn(handle));
        }

        public int CreateFeature(Feature feature)
        {
            Native.CPLErrorReset();
            return Native.CheckOgr(Native.OGR_L_CreateFeature(handle, feature.handle));
        }
    }

    /// <summary>
    /// This stub has no finalizer either, so only Dispose frees the native feature.
    /// </summary>
    public class Feature : IDisposable
    {
        internal IntPtr handle;

        public Feature(FeatureDefn defn)
        {
            handle = Native.OGR_F_Create(defn.handle);
        }

        public void SetField(string name, string value)
        {
            Native.OGR_F_SetFieldString(handle, Index(name), value);
        }

        public void SetField(string name, int value)
        {
            Native.OGR_F_SetFieldInteger(handle, Index(name), value);
        }

        public void SetField(string name, double value)
        {
            Native.OGR_F_SetFieldDouble(handle, Index(name), value);
        }

        private int Index(string name)
        {
            int i = Native.OGR_F_GetFieldIndex(handle, name);
            if (i < 0) throw new ApplicationException("No field " + name);
            return i;
        }

        /// <summary>Sets a copy of the geometry.</summary>
        public int SetGeometry(Geometry geometry)
        {
            return Native.CheckOgr(Native.OGR_F_SetGeometry(handle, geometry.handle));
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.OGR_F_Destroy(handle);
            handle = IntPtr.Zero;
        }
    }

    public partial class Geometry : IDisposable
    {
        internal IntPtr handle;

        public Geometry(wkbGeometryType type)
        {
            handle = Native.OGR_G_CreateGeometry((int)type);
        }

        public void AddPoint_2D(double x, double y)
        {
            Native.OGR_G_AddPoint_2D(handle, x, y);
        }

        /// <summary>Adds a copy of the other geometry to this collection.</summary>
        public int AddGeometry(Geometry other)
        {
            return Native.CheckOgr(Native.OGR_G_AddGeometry(handle, other.handle));
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            if (owned) Native.OGR_G_DestroyGeometry(handle);
            handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
    }
}
