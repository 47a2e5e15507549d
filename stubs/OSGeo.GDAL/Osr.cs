// Stands for OSGeo.OSR of the GDAL C# bindings: spatial references and coordinate transformations,
// each call handed on to libgdal's OSR C API (Native.cs). OGRErr failures throw ApplicationException
// with GDAL's message; success returns 0.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OSR
{
    /// <summary>OGRAxisOrientation.</summary>
    public enum AxisOrientation
    {
        OAO_Other = 0,
        OAO_North = 1,
        OAO_South = 2,
        OAO_East = 3,
        OAO_West = 4,
        OAO_Up = 5,
        OAO_Down = 6
    }

    public class SpatialReference : IDisposable
    {
        internal IntPtr Handle;

        /// <summary>An empty string gives an empty (unknown) reference; other text is read as WKT.</summary>
        public SpatialReference(string wkt)
        {
            Native.CPLErrorReset();
            Handle = Native.OSRNewSpatialReference(wkt);
            if (Handle == IntPtr.Zero) throw Native.LastError("OGR Error: Corrupt data");
        }

        ~SpatialReference()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            Native.OSRDestroySpatialReference(Handle);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        public int ImportFromWkt(ref string ppszInput)
        {
            Native.CPLErrorReset();
            IntPtr text = Marshal.StringToHGlobalAnsi(ppszInput);
            try
            {
                IntPtr cursor = text;
                return Native.CheckOgr(Native.OSRImportFromWkt(Handle, ref cursor));
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
        }

        public int ImportFromEPSG(int arg)
        {
            Native.CPLErrorReset();
            return Native.CheckOgr(Native.OSRImportFromEPSG(Handle, arg));
        }

        public int ExportToWkt(out string argout)
        {
            Native.CPLErrorReset();
            int err = Native.OSRExportToWkt(Handle, out IntPtr p);
            argout = Native.TakeString(p);
            return Native.CheckOgr(err);
        }

        /// <summary>options as KEY=VALUE, such as "FORMAT=WKT2".</summary>
        public int ExportToWkt(out string argout, string[] options)
        {
            Native.CPLErrorReset();
            IntPtr[] list = Native.StringList(options);
            try
            {
                int err = Native.OSRExportToWktEx(Handle, out IntPtr p, list);
                argout = Native.TakeString(p);
                return Native.CheckOgr(err);
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        public int ExportToPrettyWkt(out string argout, int simplify)
        {
            Native.CPLErrorReset();
            int err = Native.OSRExportToPrettyWkt(Handle, out IntPtr p, simplify);
            argout = Native.TakeString(p);
            return Native.CheckOgr(err);
        }

        public int ExportToProj4(out string argout)
        {
            Native.CPLErrorReset();
            int err = Native.OSRExportToProj4(Handle, out IntPtr p);
            argout = Native.TakeString(p);
            return Native.CheckOgr(err);
        }

        public int IsSame(SpatialReference rhs, string[] options)
        {
            IntPtr[] list = Native.StringList(options);
            try
            {
                return Native.OSRIsSameEx(Handle, rhs.Handle, list);
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        public int IsSameGeogCS(SpatialReference rhs)
        {
            return Native.OSRIsSameGeogCS(Handle, rhs.Handle);
        }

        public int IsProjected() { return Native.OSRIsProjected(Handle); }
        public int IsGeographic() { return Native.OSRIsGeographic(Handle); }
        public int IsGeocentric() { return Native.OSRIsGeocentric(Handle); }
        public int IsVertical() { return Native.OSRIsVertical(Handle); }
        public int IsCompound() { return Native.OSRIsCompound(Handle); }
        public int IsLocal() { return Native.OSRIsLocal(Handle); }
        public int GetAxesCount() { return Native.OSRGetAxesCount(Handle); }

        public AxisOrientation GetAxisOrientation(string target_key, int iAxis)
        {
            Native.OSRGetAxis(Handle, target_key, iAxis, out int orientation);
            return (AxisOrientation)orientation;
        }

        public double GetSemiMajor() { return Native.OSRGetSemiMajor(Handle, out _); }
        public double GetSemiMinor() { return Native.OSRGetSemiMinor(Handle, out _); }
        public double GetInvFlattening() { return Native.OSRGetInvFlattening(Handle, out _); }

        public double GetLinearUnits() { return Native.OSRGetLinearUnits(Handle, out _); }

        public string GetLinearUnitsName()
        {
            Native.OSRGetLinearUnits(Handle, out IntPtr name);
            return Marshal.PtrToStringAnsi(name);
        }

        public double GetAngularUnits() { return Native.OSRGetAngularUnits(Handle, out _); }

        public string GetAngularUnitsName()
        {
            Native.OSRGetAngularUnits(Handle, out IntPtr name);
            return Marshal.PtrToStringAnsi(name);
        }

        public double GetTargetLinearUnits(string target_key)
        {
            return Native.OSRGetTargetLinearUnits(Handle, target_key, out _);
        }

        /// <summary>Null when the path or child does not exist.</summary>
        public string GetAttrValue(string name, int child)
        {
            return Marshal.PtrToStringAnsi(Native.OSRGetAttrValue(Handle, name, child));
        }

        public string GetAuthorityCode(string target_key)
        {
            return Marshal.PtrToStringAnsi(Native.OSRGetAuthorityCode(Handle, target_key));
        }
    }

    /// <summary>
    /// Offers only construction and disposal. The GDAL bindings' TransformPoint and TransformPoints
    /// calls, which do the transforming, are not in this stub.
    /// </summary>
    public class CoordinateTransformation : IDisposable
    {
        private IntPtr handle;

        /// <summary>Throws ApplicationException with GDAL's message when no transformation can be made.</summary>
        public CoordinateTransformation(SpatialReference src, SpatialReference dst)
        {
            Native.CPLErrorReset();
            handle = Native.OCTNewCoordinateTransformation(src.Handle, dst.Handle);
            if (handle == IntPtr.Zero) throw Native.LastError("Cannot create coordinate transformation");
        }

        ~CoordinateTransformation()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.OCTDestroyCoordinateTransformation(handle);
            handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
    }
}
