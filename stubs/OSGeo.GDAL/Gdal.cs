// Stands for OSGeo.GDAL of the GDAL C# bindings: driver registration, datasets and raster bands,
// each call handed on to libgdal's C API (Native.cs).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    /// <summary>GDALDataType; values as in libgdal 3.x.</summary>
    public enum DataType
    {
        GDT_Unknown = 0,
        GDT_Byte = 1,
        GDT_UInt16 = 2,
        GDT_Int16 = 3,
        GDT_UInt32 = 4,
        GDT_Int32 = 5,
        GDT_Float32 = 6,
        GDT_Float64 = 7,
        GDT_CInt16 = 8,
        GDT_CInt32 = 9,
        GDT_CFloat32 = 10,
        GDT_CFloat64 = 11,
        GDT_TypeCount = 15
    }

    public enum Access
    {
        GA_ReadOnly = 0,
        GA_Update = 1
    }

    public static partial class Gdal
    {
        public static void AllRegister()
        {
            Native.GDALAllRegister();
        }

        /// <summary>Null when no registered driver has that short name.</summary>
        public static Driver GetDriverByName(string name)
        {
            IntPtr h = Native.GDALGetDriverByName(name);
            return h == IntPtr.Zero ? null : new Driver(h);
        }

        /// <summary>Throws ApplicationException with GDAL's message when the file cannot be opened.</summary>
        public static Dataset Open(string fileName, Access access)
        {
            Native.CPLErrorReset();
            IntPtr h = Native.GDALOpen(fileName, (int)access);
            if (h == IntPtr.Zero) throw Native.LastError("Cannot open " + fileName);
            return new Dataset(h);
        }
    }

    public partial class Driver
    {
        private readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        public Dataset Create(string fileName, int xSize, int ySize, int bands, DataType type, string[] options)
        {
            Native.CPLErrorReset();
            IntPtr[] list = Native.StringList(options ?? new string[0]);
            try
            {
                IntPtr h = Native.GDALCreate(handle, fileName, xSize, ySize, bands, (int)type, list);
                if (h == IntPtr.Zero) throw Native.LastError("Cannot create " + fileName);
                return new Dataset(h);
            }
            finally
            {
                Native.FreeStringList(list);
            }
        }
    }

    public partial class Dataset : IDisposable
    {
        private IntPtr handle;

        /// <summary>
        /// This stub's Dataset has no finalizer, unlike the SWIG-generated binding class, whose
        /// finalizer calls Dispose. So here a dataset that is never disposed is never closed, and
        /// writes still cached never reach the file.
        /// </summary>
        internal Dataset(IntPtr handle)
        {
            this.handle = handle;
        }

        public int RasterXSize { get { return Native.GDALGetRasterXSize(handle); } }

        public int RasterYSize { get { return Native.GDALGetRasterYSize(handle); } }

        public Band GetRasterBand(int band)
        {
            IntPtr h = Native.GDALGetRasterBand(handle, band);
            return h == IntPtr.Zero ? null : new Band(h, this);
        }

        public int SetProjection(string wkt)
        {
            return Native.CheckCpl(Native.GDALSetProjection(handle, wkt));
        }

        public string GetProjectionRef()
        {
            return Marshal.PtrToStringAnsi(Native.GDALGetProjectionRef(handle));
        }

        /// <summary>Closes the dataset, writing what is still cached to the file.</summary>
        public void Dispose()
        {
            if (handle == IntPtr.Zero) return;
            Native.GDALClose(handle);
            handle = IntPtr.Zero;
        }
    }

    public partial class Band
    {
        private readonly IntPtr handle;
        // Bands belong to their dataset; the reference keeps it alive while the band is used.
        private readonly Dataset owner;

        internal Band(IntPtr handle, Dataset owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        public void GetNoDataValue(out double val, out int hasval)
        {
            val = Native.GDALGetRasterNoDataValue(handle, out hasval);
        }

        public int SetNoDataValue(double value)
        {
            return Native.CheckCpl(Native.GDALSetRasterNoDataValue(handle, value));
        }

        public void GetScale(out double val, out int hasval)
        {
            val = Native.GDALGetRasterScale(handle, out hasval);
        }

        public int SetScale(double scale)
        {
            return Native.CheckCpl(Native.GDALSetRasterScale(handle, scale));
        }

        public int FlushCache()
        {
            return Native.CheckCpl(Native.GDALFlushRasterCache(handle));
        }

        public int WriteRaster(int xOff, int yOff, int xSize, int ySize, byte[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(1, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Byte, pixelSpace, lineSpace);
        }

        public int WriteRaster(int xOff, int yOff, int xSize, int ySize, short[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(1, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Int16, pixelSpace, lineSpace);
        }

        public int WriteRaster(int xOff, int yOff, int xSize, int ySize, int[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(1, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Int32, pixelSpace, lineSpace);
        }

        public int WriteRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(1, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Float32, pixelSpace, lineSpace);
        }

        public int WriteRaster(int xOff, int yOff, int xSize, int ySize, double[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(1, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Float64, pixelSpace, lineSpace);
        }

        public int ReadRaster(int xOff, int yOff, int xSize, int ySize, short[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(0, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Int16, pixelSpace, lineSpace);
        }

        public int ReadRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return RasterIO(0, xOff, yOff, xSize, ySize, buffer, bufXSize, bufYSize, DataType.GDT_Float32, pixelSpace, lineSpace);
        }

        /// <summary>GDALRasterIO on the pinned buffer; rwFlag 0 reads, 1 writes.</summary>
        private int RasterIO(int rwFlag, int xOff, int yOff, int xSize, int ySize, Array buffer, int bufXSize, int bufYSize, DataType type, int pixelSpace, int lineSpace)
        {
            Native.CPLErrorReset();
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Native.CheckCpl(Native.GDALRasterIO(handle, rwFlag, xOff, yOff, xSize, ySize, pin.AddrOfPinnedObject(),
                    bufXSize, bufYSize, (int)type, pixelSpace, lineSpace));
            }
            finally
            {
                pin.Free();
            }
        }
    }
}
