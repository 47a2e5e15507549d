// Stand-in for the FreeImage .NET wrapper (namespace FreeImageAPI), which no registry serves: only the members
// the project calls, each handed on through DllImport to Debian's FreeImage library (libfreeimage3).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>Image file formats, numbered as the FreeImage library numbers them.</summary>
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_JPEG = 2,
        FIF_PNG = 13,
        FIF_TIFF = 18,
        FIF_GIF = 25
    }

    /// <summary>One pixel colour as FreeImage lays it out (blue, green, red, alpha).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class RGBQUAD
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }

    /// <summary>
    /// The callers keep bitmaps as uint handles; the library's bitmap pointers are kept here under those numbers
    /// (0 = no bitmap, as the library's null pointer).
    /// </summary>
    public static class FreeImage
    {
        private const string Lib = "libfreeimage.so.3";

        [DllImport(Lib, EntryPoint = "FreeImage_GetFileType")]
        private static extern FREE_IMAGE_FORMAT NativeGetFileType(string filename, int size);
        [DllImport(Lib, EntryPoint = "FreeImage_Load")]
        private static extern IntPtr NativeLoad(FREE_IMAGE_FORMAT fif, string filename, int flags);
        [DllImport(Lib, EntryPoint = "FreeImage_Unload")]
        private static extern void NativeUnload(IntPtr dib);
        [DllImport(Lib, EntryPoint = "FreeImage_ConvertTo32Bits")]
        private static extern IntPtr NativeConvertTo32Bits(IntPtr dib);
        [DllImport(Lib, EntryPoint = "FreeImage_GetWidth")]
        private static extern uint NativeGetWidth(IntPtr dib);
        [DllImport(Lib, EntryPoint = "FreeImage_GetHeight")]
        private static extern uint NativeGetHeight(IntPtr dib);
        [DllImport(Lib, EntryPoint = "FreeImage_GetPixelColor")]
        private static extern int NativeGetPixelColor(IntPtr dib, uint x, uint y, [In, Out] RGBQUAD value);
        [DllImport(Lib, EntryPoint = "FreeImage_FIFSupportsReading")]
        private static extern int NativeFIFSupportsReading(FREE_IMAGE_FORMAT fif);

        private static readonly Dictionary<uint, IntPtr> bitmaps = new Dictionary<uint, IntPtr>();
        private static uint nextHandle = 1;

        private static uint Keep(IntPtr dib)
        {
            if (dib == IntPtr.Zero)
                return 0;
            lock (bitmaps)
            {
                // Handles count up from 1 and are not reused, so a stale handle cannot reach a
                // later bitmap.
                uint h = nextHandle++;
                bitmaps[h] = dib;
                return h;
            }
        }

        private static IntPtr Get(uint h)
        {
            lock (bitmaps)
                return bitmaps.TryGetValue(h, out IntPtr dib) ? dib : IntPtr.Zero;
        }

        public static FREE_IMAGE_FORMAT GetFileType(string filename, int size)
        {
            return NativeGetFileType(filename, size);
        }

        public static uint Load(FREE_IMAGE_FORMAT fif, string filename, int flags)
        {
            return Keep(NativeLoad(fif, filename, flags));
        }

        public static void Unload(uint dib)
        {
            IntPtr p;
            lock (bitmaps)
            {
                // An unknown or already unloaded handle returns here without a native call, and a
                // handle is removed from the table before its bitmap is freed, so unloading it
                // twice frees the bitmap once; the wrapper instead passes its bitmap pointer
                // straight to FreeImage_Unload.
                if (!bitmaps.TryGetValue(dib, out p))
                    return;
                bitmaps.Remove(dib);
            }
            NativeUnload(p);
        }

        public static uint ConvertTo32Bits(uint dib)
        {
            return Keep(NativeConvertTo32Bits(Get(dib)));
        }

        public static uint GetWidth(uint dib)
        {
            return NativeGetWidth(Get(dib));
        }

        public static uint GetHeight(uint dib)
        {
            return NativeGetHeight(Get(dib));
        }

        public static bool GetPixelColor(uint dib, uint x, uint y, RGBQUAD value)
        {
            return NativeGetPixelColor(Get(dib), x, y, value) != 0;
        }

        public static bool FIFSupportsReading(FREE_IMAGE_FORMAT fif)
        {
            return NativeFIFSupportsReading(fif) != 0;
        }
    }
}
