// Stands for GdalConfiguration, the helper the GDAL C# package adds to a project: it readies GDAL
// (raster drivers) and OGR (vector drivers) once per process. The Debian libgdal finds its own data
// (GDAL_DATA, PROJ database) in /usr/share, so nothing else is set here.
using System;
using System.IO;
using System.Runtime.InteropServices;
using OSGeo.GDAL;
using OSGeo.OGR;

namespace Alvetro.GDAL
{
    public static class GdalConfiguration
    {
        private static bool gdalConfigured;
        private static bool ogrConfigured;

        public static void ConfigureGdal()
        {
            if (gdalConfigured) return;
            KeepSQLiteInteropApart();
            Gdal.AllRegister();
            gdalConfigured = true;
        }

        public static void ConfigureOgr()
        {
            if (ogrConfigured) return;
            Ogr.RegisterAll();
            ogrConfigured = true;
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        // libgdal brings Debian's libsqlite3 into the process, and System.Data.SQLite's own SQLite.Interop.dll
        // exports the same SQLite functions: bound through the process's shared symbols, the one loaded second
        // calls into the other build and refuses its databases ("bad parameter or other API misuse"). Loaded here
        // first with RTLD_NOW | RTLD_DEEPBIND, SQLite.Interop.dll binds to its own functions, whichever comes first.
        private static void KeepSQLiteInteropApart()
        {
            string interop = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll");
            if (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists(interop))
                dlopen(interop, 0x2 | 0x8);
        }
    }
}
