// Stands for the reading, copying and warping part of the GDAL C# bindings (OSGeo.GDAL): band count, geotransform, driver
// name, colour table, double rows, CreateCopy and gdalwarp, handed on to Debian's libgdal32 C API.
using System;
using System.Runtime.InteropServices;

namespace OSGeo
{
    internal static partial class Native
    {
        [DllImport(Lib)] internal static extern int GDALGetRasterCount(IntPtr dataset);
        [DllImport(Lib)] internal static extern int GDALGetGeoTransform(IntPtr dataset, [Out] double[] transform);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDatasetDriver(IntPtr dataset);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDriverShortName(IntPtr driver);
        [DllImport(Lib)] internal static extern IntPtr GDALGetRasterColorTable(IntPtr band);
        [DllImport(Lib)] internal static extern int GDALComputeRasterMinMax(IntPtr band, int approxOK, [Out] double[] minMax);
        [DllImport(Lib)] internal static extern IntPtr GDALWarpAppOptionsNew(IntPtr[] argv, IntPtr binaryOptions);
        [DllImport(Lib)] internal static extern void GDALWarpAppOptionsFree(IntPtr options);
        [DllImport(Lib)] internal static extern int GDALSetGeoTransform(IntPtr dataset, double[] transform);
        [DllImport(Lib)] internal static extern IntPtr GDALCreateCopy(IntPtr driver, string fileName, IntPtr source, int strict, IntPtr[] options, IntPtr progress, IntPtr progressData);
        [DllImport(Lib)] internal static extern IntPtr GDALWarp(string dest, IntPtr destDS, int srcCount, IntPtr[] srcDS, IntPtr options, out int usageError);
    }
}

namespace OSGeo.GDAL
{
    public partial class Driver
    {
        public string ShortName { get { return Marshal.PtrToStringAnsi(Native.GDALGetDriverShortName(handle)); } }

        /// <summary>
        /// The callback and callback_data are ignored and no progress function reaches GDAL, unlike
        /// the binding, which reports progress through the callback.
        /// </summary>
        public Dataset CreateCopy(string fileName, Dataset source, int strict, string[] options, Gdal.GDALProgressFuncDelegate callback, string callback_data)
        {
            Native.CPLErrorReset();
            IntPtr[] list = Native.StringList(options ?? new string[0]);
            try
            {
                IntPtr h = Native.GDALCreateCopy(handle, fileName, source.Handle, strict, list, IntPtr.Zero, IntPtr.Zero);
                if (h == IntPtr.Zero) throw Native.LastError("Cannot create " + fileName);
                return new Dataset(h);
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }
    }

    public partial class Dataset
    {
        internal IntPtr Handle { get { return handle; } }

        public int RasterCount { get { return Native.GDALGetRasterCount(handle); } }

        /// <summary>The six affine coefficients (x0, dx/dcol, dx/drow, y0, dy/dcol, dy/drow); GDAL gives (0,1,0,0,0,1) when none is set.</summary>
        public void GetGeoTransform(double[] argout)
        {
            Native.GDALGetGeoTransform(handle, argout);
        }

        public int SetGeoTransform(double[] argin)
        {
            return Native.CheckCpl(Native.GDALSetGeoTransform(handle, argin));
        }

        public Driver GetDriver()
        {
            return new Driver(Native.GDALGetDatasetDriver(handle));
        }
    }

    /// <summary>Stands for the binding's colour table; only whether a band has one is asked.</summary>
    public class ColorTable
    {
        internal ColorTable() { }
    }

    public partial class Band
    {
        public ColorTable GetRasterColorTable()
        {
            return Native.GDALGetRasterColorTable(handle) == IntPtr.Zero ? null : new ColorTable();
        }

        public int ReadRaster(int xOff, int yOff, int xSize, int ySize, double[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(0, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Float64, pixelSpace, lineSpace);
        }

        /// <summary>argout = {min, max} over the valid (not no-data) values.</summary>
        public void ComputeRasterMinMax(double[] argout, int approx_ok)
        {
            Native.CPLErrorReset();
            Native.CheckCpl(Native.GDALComputeRasterMinMax(handle, approx_ok, argout));
        }
    }

    /// <summary>gdalwarp's command line options.</summary>
    public class GDALWarpAppOptions : IDisposable
    {
        internal IntPtr handle;

        public GDALWarpAppOptions(string[] options)
        {
            IntPtr[] list = Native.StringList(options);
            try
            {
                Native.CPLErrorReset();
                handle = Native.GDALWarpAppOptionsNew(list, IntPtr.Zero);
                if (handle == IntPtr.Zero) throw Native.LastError("Invalid warp options");
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.GDALWarpAppOptionsFree(handle);
            handle = IntPtr.Zero;
        }
    }

    public static partial class Gdal
    {
        public delegate int GDALProgressFuncDelegate(double complete, IntPtr message, IntPtr data);

        /// <summary>gdalwarp of the sources into a new file; throws ApplicationException with GDAL's message on failure.</summary>
        public static Dataset Warp(string dest, Dataset[] poObjects, GDALWarpAppOptions warpAppOptions, GDALProgressFuncDelegate callback, string callback_data)
        {
            // The callback and callback_data go unused here as well, so no progress is reported,
            // unlike the binding's Warp.
            IntPtr[] src = new IntPtr[poObjects.Length];
            for (int i = 0; i < src.Length; i++) src[i] = poObjects[i].Handle;
            Native.CPLErrorReset();
            IntPtr h = Native.GDALWarp(dest, IntPtr.Zero, src.Length, src, warpAppOptions.handle, out int usageError);
            if (h == IntPtr.Zero) throw Native.LastError("Warp failed");
            return new Dataset(h);
        }
    }
}
