// Stand-in for Alvetro.AlvetroLock, the licence dongle reader (hardware, soft and network dongles).
// No dongle device can be had here: this stand-in finds no dongle and no valid key, every
// permission is off, and it reads, parses or writes no key of any format.
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvetro
{
    public static class AlvetroLock
    {
        public enum Flags
        {
            NaviPac = 1,
            NaviEdit = 2,
            NaviScan = 4,
            SOLUTION_WORKSPACE = 8,
            ELICENSE_PERIODESK = 16,
            graphic_2d_editor_is_active = 32,
        }

        public enum TypeFlags
        {
            FULL = 1,
            INTEGRATOR_UNSTITCHED,
            INTEGRATOR_STITCHED_AND_BASICDISPLAY,
            Light,
            Pro,
            ROBOTICALIGNMENT,
        }

        [System.Flags]
        public enum MobulaRovTypes
        {
            BlueROV = 1,
            BlueROV2 = 2,
            VideoRayPro = 4,
            Video_Ray_Pro = 8,
            VideoRayDefender = 16,
            Valor = 32,
            Simulator = 64,
            Flappy = 128,
            ACOMAR = 256,
            ResearchProjects = 512,
        }

        [System.Flags]
        public enum MobulaAndVSLAMAndMissionPlanTypes
        {
            DiscoveryRT_MMVP_VSlamFeatures = 1,
        }

        /// <summary>A licence key found on a dongle; the stand-in never finds one.</summary>
        public class key
        {
            public int serial { get; protected set; }
            public string Type { get; protected set; }
            public int[] flags { get; protected set; } = new int[0];
            public DateTime ActivationDate { get; protected set; }
            public DateTime ExpireDate { get; protected set; }

            public string GetProgramsString() => "";

            public string GetErrors() => "";
        }

        /// <summary>A licence file key; the stand-in never parses one.</summary>
        public class SoftDongleKey : key
        {
            public string SoftDongleId;
            public string SourcePath { get; protected set; }
            public string SoftDongleError { get; protected set; }
            public Dictionary<string, string> KeyValue { get; } = new Dictionary<string, string>();
            public bool IsServerLicence { get; protected set; }
            public bool IsRevoked { get; protected set; }
            public bool Expired => ExpireDate < DateTime.Now;
        }

        /// <summary>What the keys allow; all off in the stand-in.</summary>
        public class DonglePermissions
        {
            public bool NaviModel;
            public bool QuickStitch;
            public bool Perio;
            public bool UCA;
            public bool Mobula;
            public bool VSLAM;
            public bool WfmServer;
            public bool Pipe;
            public bool SCAN;
            public bool MOVE3;
            public TypeFlags Variant;
            public MobulaAndVSLAMAndMissionPlanTypes MobulaAndVSlamAndMissionPlanVariants;
        }

        // Licence server settings, kept for this process only.
        public static string LicenceServerHost { get; set; } = "127.0.0.1";
        public static int LicenceServerPort { get; set; } = 16516;
        public static string LicenceServerToken { get; set; } = "";
        public static int LicenceServerTimeout { get; set; } = 5000;
        public static bool UsingALVETROLicenceServer { get; set; }
        public static bool UsingWIBUNetworkDongle { get; set; }

        public static string softdongleError => "No dongle found";

        public static void DisableLegacyNetworkDongleWhenUsingAlvetroLicenceServer()
        {
            if (UsingALVETROLicenceServer)
                UsingWIBUNetworkDongle = false;
        }

        public static bool usingNetworkDongle() => false;

        public static void releaseDongles()
        {
        }

        /// <summary>No dongle to read a PC code from.</summary>
        public static long GetPCNumber() => 0;

        public static string GetSessionId()
        {
            try
            {
                return System.Security.Principal.WindowsIdentity.GetCurrent().User?.Value ?? "";
            }
            catch
            {
                return "";
            }
        }

        public static List<key> getAllKeys(string startupPath) => new List<key>();

        public static List<key> getAllKeys(bool includeSoftDongles, string startupPath) => new List<key>();

        public static List<SoftDongleKey> GetSoftdongles(bool includeInvalid, string startupPath) => new List<SoftDongleKey>();

        public static key getLegalKey(Flags flag, string startupPath, bool includeServerLicences = false) => null;

        public static SoftDongleKey ParseSoftDongle(string text, bool showErrors = false, string sourcePath = null, string startupPath = null) => null;

        public static DonglePermissions GetDonglePermissions(key k) => new DonglePermissions();

        public static DonglePermissions GetDonglePermissions(int[] flags) => new DonglePermissions();

        public static DonglePermissions GetDonglePermissionsForAllKeys(string startupPath) => new DonglePermissions();

        public static MobulaRovTypes GetAllowedMobulaRovType(string startupPath) => default(MobulaRovTypes);

        /// <summary>Makes no exception file: there is no dongle to grant it.</summary>
        public static bool CreateExceptionFile(int pcNumber, int code1, int code2, int licence, int count) => false;

        public static bool GetUserDefinedLicenceActivatorInstallDirectory(out string path)
        {
            path = null;
            return false;
        }

        public static string GetDonglesFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ALVETRO", "Dongles");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
