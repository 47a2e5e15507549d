/*
 * Builds the paths used for CHRT work. Install-side paths sit under EUtil.GetInstallFolder and
 * cover the configdata folder and executables. A working tree sits under the temp folder, with
 * Output, Input, Log, Script, Setup, configdata, Temp and TempTPU sub-folders. Each working-tree
 * getter hands createIfNotExist to getCHRTRootFolder, so the root is made before its own
 * sub-folder. Without the flag only strings are built and the disk is untouched. The BAG folder
 * stands apart as a fixed path.
 */
using System.IO;
using Alvetro.Utils;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// All members are static and hold no state between calls, so every getter recomputes its path
    /// and they can be called in any order.
    /// </summary>
    public class TPUHelper
    {
        /// <summary>
        /// Folder and format names used to build the paths below.
        /// </summary>
        static string ConfigdataDir = "configdata";

        /// <summary>
        /// Format string for timestamps with underscores in place of separators.
        /// </summary>
        static string CHRTDateTimeFormat = "dd_MM_yyyy_HH_mm_ss";

        public static string getCHRTDateTimeFormatString()
        {
            return CHRTDateTimeFormat;
        }

        public static string getCHRTInstallFolder()
        {
            // Yields the install folder with a CHRT child appended; nothing is created here, even
            // if it is missing.
            string folder = Path.Combine(EUtil.GetInstallFolder(), "CHRT");
            return folder;
        }

        public static string getCHRTInstallConfigdataFolder()
        {
            // Same folder name as getCHRTConfigdataFolder, but under the install folder rather
            // than the temp root, so the two are separate folders.
            string folder = Path.Combine(getCHRTInstallFolder(), ConfigdataDir);
            return folder;
        }

        public static string getCHRTRootFolder(bool createIfNotExist)
        {
            // The temp path is lower-cased before "ALVETRO\CHRT" is added.
            string folder = Path.Combine(EUtil.getTempFolder()
                .ToLower(), "ALVETRO", "CHRT");
            if (createIfNotExist)
            {
                // CreateDirectory does nothing when the folder exists and also makes missing
                // parents, so repeated calls are harmless; a failure such as denied access throws
                // to the caller.
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// The sub-folder getters create the root first when createIfNotExist is set, then the
        /// sub-folder.
        /// </summary>
        public static string getCHRTOutputFolder(bool createIfNotExist)
        {
            // Forwarding the flag creates the root first; with the flag false the returned path
            // may not exist yet.
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "Output");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTInputFolder(bool createIfNotExist)
        {
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "Input");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTBAGFolder(bool createIfNotExist)
        {
            // This folder is fixed at c:\temp\BAG and does not sit under the CHRT root.
            string folder = Path.Combine("c:\\temp", "BAG");
            // A hard-coded drive path, so its location ignores both the temp and install folders.
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }        

        public static string getCHRTLOGFolder(bool createIfNotExist)
        {            
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "Log");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTScriptFolder(bool createIfNotExist)
        {
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "Script");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTSetupFolder(bool createIfNotExist)
        {
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "Setup");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTConfigdataFolder(bool createIfNotExist)
        {
            // Reuses ConfigdataDir, so this working copy and the install copy share one folder
            // name.
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), ConfigdataDir);
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTTempFolder(bool createIfNotExist)
        {
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "Temp");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string getCHRTTempTPUFolder(bool createIfNotExist)
        {
            // TempTPU is a sibling of Temp under the root, not a child of it.
            string folder = Path.Combine(getCHRTRootFolder(createIfNotExist), "TempTPU");
            if (createIfNotExist)
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// Executables are taken from the install folder, not from the temp root.
        /// </summary>
        public static string getCHRTConvertSoundingsExe()
        {
            // Only the path is built; whether the executable exists is not checked here, so a
            // missing file shows up only when a caller uses it.
            string file = Path.Combine(getCHRTInstallFolder(), "convert_soundings.exe");
            return file;
        }

        public static string getCHRTSGEngineClientExe()
        {
            string file = Path.Combine(getCHRTInstallFolder(), "SGEngine_Client.exe");
            return file;
        }

    }
}
