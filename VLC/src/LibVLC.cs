/*
 * Static helpers that check whether the VLC runtime can be loaded and measure a media file's
 * length by briefly playing it through a Player. isAvailable runs its check once per process and
 * caches the result, while getDuration builds a new Player on each call.
 */
using Alvetro.Utils;
using System;

namespace VLC
{
    public class LibVLC
    {
        static bool hasTested = false;
        static bool libIsAvailable = false;

        /// <summary>
        /// Set only when the check fails. In a 64-bit process IntPtr.Size is 8, so the message
        /// reads "64 bit".
        /// </summary>
        public static string loadErrorMsg = "";

        /// <summary>
        /// Returns the runtime folder under the install folder, or null when that folder does not
        /// exist. VLC_Instance loads from this path when the default library lookup fails.
        /// </summary>
        internal static string findPath()
        {
            string spath = EUtil.GetInstallFolder() + "\\VLC228\\";
            if (System.IO.Directory.Exists(spath))
            {
                return spath;
            }
            else
            {
                return null;
            }
        }

        public static string FindPath()
        {
            return findPath();
        }

        public static bool isAvailable()
        {
            // hasTested is set before the check runs, so a failed or throwing check is never
            // retried on later calls.
            if (hasTested)
                return libIsAvailable;
            hasTested = true;

            libIsAvailable = false;
            try
            {
                Player vlcp = new Player();
                vlcp.InitVLC();

                libIsAvailable = true;
            }
            catch (System.Exception e)
            {
                loadErrorMsg = "Unable to load VLC in a " + (System.IntPtr.Size * 8) + " bit version";
            }
            return libIsAvailable;
        }

        /// <summary>
        /// Returns TimeSpan.MinValue if any step throws. An empty name throws before the try block,
        /// because fileName[0] is read first. Names that do not start with 'C' wait 200 ms instead
        /// of 100 ms.
        /// </summary>
        public static TimeSpan getDuration(string fileName)
        {
            int sleepMs = 100;
            if (fileName[0] != 'C')
                sleepMs *= 2;
            TimeSpan span = TimeSpan.MinValue;
            try
            {
                Player vlcp = new Player();
                vlcp.InitVLC();

                vlcp.loadFile(fileName);
                vlcp.play();
                System.Threading.Thread.Sleep(sleepMs);

                vlcp.stop();
                span = vlcp.Duration;

                // An unknown length comes back from Duration as -1 ms, so TotalSeconds is
                // negative. The one retry waits twice as long, for example 400 ms for a path that
                // does not start with 'C'.
                if (span.TotalSeconds < 0)
                {
                    vlcp.play();
                    System.Threading.Thread.Sleep(sleepMs*2);

                    vlcp.stop();
                    span = vlcp.Duration;
                }

                vlcp.Dispose();
            }
            catch (Exception e)
            {
            }
            return span;
        }
    }
}
