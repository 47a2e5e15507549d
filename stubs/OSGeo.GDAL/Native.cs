// Stands for the native side of the GDAL C# bindings (OSGeo.GDAL/OGR/OSR): the GDAL, OGR, OSR and CPL
// C functions of Debian's libgdal32 that the binding's classes hand on to.
using System;
using System.Runtime.InteropServices;

namespace OSGeo
{
    internal static partial class Native
    {
        /// <summary>
        /// Every call goes straight to libgdal's C functions under this one shared-library file
        /// name, so the process must find that exact file. The real bindings call through their own
        /// SWIG-generated wrapper libraries instead.
        /// </summary>
        internal const string Lib = "libgdal.so.32";

        [DllImport(Lib)] internal static extern void CPLErrorReset();
        [DllImport(Lib)] internal static extern IntPtr CPLGetLastErrorMsg();
        [DllImport(Lib)] internal static extern void VSIFree(IntPtr p);

        [DllImport(Lib)] internal static extern void GDALAllRegister();
        [DllImport(Lib)] internal static extern IntPtr GDALGetDriverByName(string name);
        [DllImport(Lib)] internal static extern IntPtr GDALCreate(IntPtr driver, string fileName, int xSize, int ySize, int bands, int dataType, IntPtr[] options);
        [DllImport(Lib)] internal static extern IntPtr GDALOpen(string fileName, int access);
        [DllImport(Lib)] internal static extern void GDALClose(IntPtr dataset);
        [DllImport(Lib)] internal static extern int GDALGetRasterXSize(IntPtr dataset);
        [DllImport(Lib)] internal static extern int GDALGetRasterYSize(IntPtr dataset);
        [DllImport(Lib)] internal static extern IntPtr GDALGetRasterBand(IntPtr dataset, int band);
        [DllImport(Lib)] internal static extern int GDALSetProjection(IntPtr dataset, string wkt);
        [DllImport(Lib)] internal static extern IntPtr GDALGetProjectionRef(IntPtr dataset);

        [DllImport(Lib)] internal static extern double GDALGetRasterNoDataValue(IntPtr band, out int success);
        [DllImport(Lib)] internal static extern int GDALSetRasterNoDataValue(IntPtr band, double value);
        [DllImport(Lib)] internal static extern double GDALGetRasterScale(IntPtr band, out int success);
        [DllImport(Lib)] internal static extern int GDALSetRasterScale(IntPtr band, double scale);
        [DllImport(Lib)] internal static extern int GDALFlushRasterCache(IntPtr band);
        [DllImport(Lib)] internal static extern int GDALRasterIO(IntPtr band, int rwFlag, int xOff, int yOff, int xSize, int ySize, IntPtr buffer, int bufXSize, int bufYSize, int bufType, int pixelSpace, int lineSpace);

        [DllImport(Lib)] internal static extern void OGRRegisterAll();

        [DllImport(Lib)] internal static extern IntPtr OSRNewSpatialReference(string wkt);
        [DllImport(Lib)] internal static extern void OSRDestroySpatialReference(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRImportFromWkt(IntPtr srs, ref IntPtr input);
        [DllImport(Lib)] internal static extern int OSRImportFromEPSG(IntPtr srs, int code);
        [DllImport(Lib)] internal static extern int OSRExportToWkt(IntPtr srs, out IntPtr wkt);
        [DllImport(Lib)] internal static extern int OSRExportToWktEx(IntPtr srs, out IntPtr wkt, IntPtr[] options);
        [DllImport(Lib)] internal static extern int OSRExportToPrettyWkt(IntPtr srs, out IntPtr wkt, int simplify);
        [DllImport(Lib)] internal static extern int OSRExportToProj4(IntPtr srs, out IntPtr proj4);
        [DllImport(Lib)] internal static extern int OSRIsSameEx(IntPtr srs, IntPtr other, IntPtr[] options);
        [DllImport(Lib)] internal static extern int OSRIsSameGeogCS(IntPtr srs, IntPtr other);
        [DllImport(Lib)] internal static extern int OSRIsProjected(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRIsGeographic(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRIsGeocentric(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRIsVertical(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRIsCompound(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRIsLocal(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRGetAxesCount(IntPtr srs);
        [DllImport(Lib)] internal static extern IntPtr OSRGetAxis(IntPtr srs, string targetKey, int axis, out int orientation);
        [DllImport(Lib)] internal static extern double OSRGetSemiMajor(IntPtr srs, out int err);
        [DllImport(Lib)] internal static extern double OSRGetSemiMinor(IntPtr srs, out int err);
        [DllImport(Lib)] internal static extern double OSRGetInvFlattening(IntPtr srs, out int err);
        [DllImport(Lib)] internal static extern double OSRGetLinearUnits(IntPtr srs, out IntPtr name);
        [DllImport(Lib)] internal static extern double OSRGetAngularUnits(IntPtr srs, out IntPtr name);
        [DllImport(Lib)] internal static extern double OSRGetTargetLinearUnits(IntPtr srs, string targetKey, out IntPtr name);
        [DllImport(Lib)] internal static extern IntPtr OSRGetAttrValue(IntPtr srs, string path, int child);
        [DllImport(Lib)] internal static extern IntPtr OSRGetAuthorityCode(IntPtr srs, string targetKey);

        [DllImport(Lib)] internal static extern IntPtr OCTNewCoordinateTransformation(IntPtr source, IntPtr target);
        [DllImport(Lib)] internal static extern void OCTDestroyCoordinateTransformation(IntPtr transformation);

        /// <summary>An ApplicationException carrying GDAL's last error message, the way the binding reports failures.</summary>
        internal static ApplicationException LastError(string fallback)
        {
            string msg = Marshal.PtrToStringAnsi(CPLGetLastErrorMsg());
            return new ApplicationException(string.IsNullOrEmpty(msg) ? fallback : msg);
        }

        /// <summary>Throws for a CPLErr of CE_Failure (3) or CE_Fatal (4).</summary>
        internal static int CheckCpl(int err)
        {
            if (err >= 3) throw LastError("GDAL error " + err);
            return err;
        }

        /// <summary>Throws for an OGRErr other than OGRERR_NONE.</summary>
        internal static int CheckOgr(int err)
        {
            if (err != 0) throw LastError("OGR Error: " + err);
            return err;
        }

        /// <summary>Copies a string GDAL allocated and frees GDAL's copy.</summary>
        internal static string TakeString(IntPtr p)
        {
            string s = Marshal.PtrToStringAnsi(p);
            if (p != IntPtr.Zero) VSIFree(p);
            return s;
        }

        /// <summary>A NULL-terminated char** list; free it with FreeStringList.</summary>
        internal static IntPtr[] StringList(string[] items)
        {
            if (items == null) return null;
            IntPtr[] list = new IntPtr[items.Length + 1];
            for (int i = 0; i < items.Length; i++) list[i] = Marshal.StringToHGlobalAnsi(items[i]);
            return list;
        }

        internal static void FreeStringList(IntPtr[] list)
        {
            if (list == null) return;
            foreach (IntPtr p in list) if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
        }
    }
}
