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
    }
}
