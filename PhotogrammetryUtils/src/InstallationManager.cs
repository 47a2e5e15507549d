using System;
using System.IO;

namespace PhotogrammetryUtils
{
    /// <summary>
    /// Folders of the installed external tools: the SLAM executable (vslam_m.exe) and the
    /// AliceVision tools (aliceVision_*.exe, Poisson.exe). By default beside the program.
    /// </summary>
    public static class InstallationManager
    {
        public static string SLAMFolderPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSLAM");
        public static string AliceFolderPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AliceVision");

        /// <summary>The SLAM executable, null when it is not installed.</summary>
        public static string StereoSLAMPath
        {
            get
            {
                string exe = Path.Combine(SLAMFolderPath, "vslam_m.exe");
                return File.Exists(exe) ? exe : null;
            }
        }

        public static string GetInstalledVSLAM() => StereoSLAMPath;

        public static bool IsSLAMInstalled => StereoSLAMPath != null;

        public static bool IsAliceInstalled => Directory.Exists(AliceFolderPath) && Directory.GetFiles(AliceFolderPath, "aliceVision_*.exe").Length > 0;

        /// <summary>The SLAM version the program works with: its own major.minor version.</summary>
        public static string StereoSLAMVersion
        {
            get
            {
                var v = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(InstallationManager).Assembly).GetName().Version;
                return v.Major + "." + v.Minor;
            }
        }

        /// <summary>True when the installed SLAM executable's file version has the program's major.minor version.</summary>
        public static bool IsValidSLAMInstalled()
        {
            string exe = StereoSLAMPath;
            if (exe == null)
                return false;
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(exe);
            return info.FileMajorPart + "." + info.FileMinorPart == StereoSLAMVersion;
        }
    }
}
