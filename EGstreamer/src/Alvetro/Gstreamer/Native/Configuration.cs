using System;
using System.IO;

namespace Alvetro.Gstreamer.Native
{
    /// <summary>
    /// Makes the native GStreamer runtime findable before Gst.Application.Init: on Windows the
    /// GStreamer installer's root (GSTREAMER_1_0_ROOT_MSVC_X86_64 or _X86) is put on PATH so its
    /// DLLs and plugins load; elsewhere the system's libraries are found as they are.
    /// </summary>
    public static class Configuration
    {
        private static readonly object sync = new object();
        private static bool configured;

        public static void Initialize()
        {
            lock (sync)
            {
                if (configured) { return; }
                configured = true;

                if (Environment.OSVersion.Platform != PlatformID.Win32NT) { return; }

                string root = Environment.GetEnvironmentVariable(Environment.Is64BitProcess ? "GSTREAMER_1_0_ROOT_MSVC_X86_64" : "GSTREAMER_1_0_ROOT_MSVC_X86");
                if (string.IsNullOrEmpty(root)) { return; }

                string bin = Path.Combine(root, "bin");
                string path = Environment.GetEnvironmentVariable("PATH") ?? "";
                if (!path.Contains(bin))
                {
                    Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
                }
            }
        }
    }
}
