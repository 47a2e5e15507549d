// Stands for the GDAL C# bindings' raster writing helpers (FillNodata, band statistics, gdalinfo),
// each call handed on to libgdal's C API.
using System;
using System.Runtime.InteropServices;

namespace OSGeo
{
    internal static partial class Native
    {
        [DllImport(Lib)] internal static extern int GDALFillNodata(IntPtr band, IntPtr mask, double maxSearchDist, int deprecated, int smoothingIterations, IntPtr[] options, IntPtr progress, IntPtr data);
        [DllImport(Lib)] internal static extern int GDALComputeRasterStatistics(IntPtr band, int approxOK, out double min, out double max, out double mean, out double stdDev, IntPtr progress, IntPtr data);
        [DllImport(Lib)] internal static extern IntPtr GDALInfoOptionsNew(IntPtr[] argv, IntPtr binary);
        [DllImport(Lib)] internal static extern void GDALInfoOptionsFree(IntPtr options);
        [DllImport(Lib)] internal static extern IntPtr GDALInfo(IntPtr dataset, IntPtr options);
    }
}

namespace OSGeo.GDAL
{
    public partial class Band
    {
        internal IntPtr Handle { get { return handle; } }

        /// <summary>Minimum, maximum, mean and standard deviation of the band's valid samples.</summary>
        public int ComputeStatistics(bool approx_ok, out double min, out double max, out double mean, out double stddev, Gdal.GDALProgressFuncDelegate callback, string callback_data)
        {
            // The callback and callback_data are ignored, so no progress is reported, unlike the
            // binding; FillNodata below likewise drops its callback.
            Native.CPLErrorReset();
            return Native.CheckCpl(Native.GDALComputeRasterStatistics(handle, approx_ok ? 1 : 0, out min, out max, out mean, out stddev, IntPtr.Zero, IntPtr.Zero));
        }
    }

    /// <summary>gdalinfo's command line options.</summary>
    public class GDALInfoOptions : IDisposable
    {
        internal IntPtr handle;

        public GDALInfoOptions(string[] options)
        {
            IntPtr[] list = Native.StringList(options ?? new string[0]);
            try
            {
                Native.CPLErrorReset();
                handle = Native.GDALInfoOptionsNew(list, IntPtr.Zero);
                if (handle == IntPtr.Zero) throw Native.LastError("Invalid info options");
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.GDALInfoOptionsFree(handle);
            handle = IntPtr.Zero;
        }
    }

    public static partial class Gdal
    {
        /// <summary>Fills no-data pixels of the band by interpolation from valid pixels within maxSearchDist pixels.</summary>
        public static int FillNodata(Band targetBand, Band maskBand, double maxSearchDist, int smoothingIterations, string[] options, GDALProgressFuncDelegate callback, string callback_data)
        {
            IntPtr[] list = Native.StringList(options ?? new string[0]);
            try
            {
                Native.CPLErrorReset();
                return Native.CheckCpl(Native.GDALFillNodata(targetBand.Handle, maskBand == null ? IntPtr.Zero : maskBand.Handle, maxSearchDist, 0, smoothingIterations, list, IntPtr.Zero, IntPtr.Zero));
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }

        /// <summary>gdalinfo's report of the dataset.</summary>
        public static string GDALInfo(Dataset ds, GDALInfoOptions options)
        {
            IntPtr p = Native.GDALInfo(ds.Handle, options.handle);
            if (p == IntPtr.Zero) throw Native.LastError("gdalinfo failed");
            string s = Marshal.PtrToStringAnsi(p);
            Native.VSIFree(p);
            return s;
        }
    }
}
