/*
 * Collects product and build metadata for display. ReadVersionInfo merges key=value lines from
 * version.$$$ and pdef.dll files found in the install folder and its ancestors. It then adds
 * key=value pairs from the executable's version-resource Comments and falls back to Windows Forms
 * application values. The result is cached in the static Global, which ReReadVersionInfo replaces.
 * Fields are filled first-value-wins by the two set helpers, and the formatting methods trim
 * trailing '.0' parts and hide the 'Official' release type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvetro.Utils.AboutBox {
    public class ProductVersionInfo {
        /// <summary>
        /// Initialised when the class is first used; an exception inside ReadVersionInfo surfaces
        /// as TypeInitializationException.
        /// </summary>
        public static ProductVersionInfo Global = ReadVersionInfo();

        /// <summary>
        /// Read on every ApplicationName access, so setting it later takes effect without
        /// re-reading version info.
        /// </summary>
        static public string ApplicationNameOverwrite = null;
        private string _ProductName;
        private string _ProductVersion;
        private string _ReleaseType;
        private string _ReleaseTypeShort;
        /// <summary>
        /// No key in ReadVersionInfo writes this field, so it keeps this default.
        /// </summary>
        private string _OemLogo = "oem.png";
        private string _BuildGuid;
        private ProductBranding _Branding = ProductBranding.None;
        private Bundle _Bundle;
        private string _BundleReleaseType;
        private string _BundleVersion;
        private string _BuildDate;
        private string _CommitHash;
        private string _CommitHashDateTime;
        private string _Branch;
        private string _BuildNumber;

        public string ProductName {
            get {
                return this._ProductName;
            }
        }

        public string ProductVersion {
            get {
                return this._ProductVersion;
            }
        }

        public string ReleaseType {
            get {
                return this._ReleaseType;
            }
        }

        public string ReleaseTypeShort {
            get {
                return this._ReleaseTypeShort;
            }
        }

        public string OemLogo {
            get {
                return this._OemLogo;
            }
        }

        public string BuildGuid {
            get {
                return this._BuildGuid;
            }
        }

        public ProductBranding Branding {
            get {
                return this._Branding;
            }
        }

        public Bundle Bundle {
            get {
                return this._Bundle;
            }
        }

        public string BundleReleaseType {
            get {
                return this._BundleReleaseType;
            }
        }

        public string BundleVersion {
            get {
                return this._BundleVersion;
            }
        }

        public string BuildDate {
            get {
                return this._BuildDate;
            }
        }

        public string ProductAndVersion {
            get {
                // With an empty or 'Official' release type, the result ends in a space after the
                // version.
                return this.GetHumanPresentableProductVersion() + " " + this.GetHumanPresentableReleaseType();
            }
        }

        public string ApplicationName {
            get {
                return ProductVersionInfo.ApplicationNameOverwrite != null ? ProductVersionInfo.ApplicationNameOverwrite : System.Windows.Forms.Application.ProductName;
            }
        }

        public string CommitHash {
            get {
                return this._CommitHash;
            }
        }

        public string CommitHashDateTime {
            get {
                return this._CommitHashDateTime;
            }
        }

        public string Branch {
            get {
                return this._Branch;
            }
        }

        public string BuildNumber {
            get {
                return this._BuildNumber;
            }
        }

        /// <summary>
        /// Builds a new instance and swaps the reference, so code still holding the previous Global
        /// keeps its old values.
        /// </summary>
        public static void ReReadVersionInfo() {
            ProductVersionInfo.Global = ProductVersionInfo.ReadVersionInfo();
        }
        /// <summary>
        /// Walks from the install folder up through each parent until a version.$$$ file exists and
        /// returns its full path. Reaching the drive root, or any exception from the directory
        /// calls, returns null.
        /// </summary>
        public static string GetVersionInfoFilePath() {
            string fullPath = null;
            string path = EUtil.GetInstallFolder();

            while(true) {
                fullPath = path + "\\version.$$$";
                if(File.Exists(fullPath))
                    break;

                try {
                    if(Directory.GetDirectoryRoot(path) == path) {
                        fullPath = null;
                        break;
                    }
                    path = Directory.GetParent(path).ToString();
                } catch(Exception) {
                    fullPath = null;
                    break;
                }
            }

            return fullPath;
        }
        /// <summary>
        /// Lazily yields version.$$$ and then pdef.dll for each directory, starting at workingDir
        /// (the install folder when null) and moving toward the root, so files in the starting
        /// folder come first. Enumeration stops at the root or when a path call throws.
        /// </summary>
        static IEnumerable<string> GetInfoFiles(string workingDir = null) {
            string fullPath = null;
            if(workingDir == null)
                workingDir = EUtil.GetInstallFolder();
            while(true) {
                fullPath = workingDir + "\\version.$$$";
                if(File.Exists(fullPath))
                    yield return fullPath;
                fullPath = workingDir + "\\pdef.dll";
                if(File.Exists(fullPath))
                    yield return fullPath;
                try {

                    if(Directory.GetDirectoryRoot(workingDir) == workingDir)
                        yield break;
                    workingDir = Path.GetDirectoryName(workingDir);
                } catch(Exception) {
                    yield break;
                }
                foreach(var f in GetInfoFiles(workingDir))
                    yield return f;
            }
        }

        private static ProductVersionInfo ReadVersionInfo() {
            var pvi = new ProductVersionInfo();

            // Both set helpers only fill fields that are still unset, so the first file that
            // defines a key wins, which is the one closest to the install folder.
            foreach(var f in GetInfoFiles(null)) {
                var lines = System.IO.File.ReadAllLines(f);
                foreach(string line in lines) {
                    string[] split = line.Split(new char[] { '=' });
                    // Keys are compared case-insensitively by lowercasing them, and unknown keys
                    // are ignored.
                    switch(split[0].ToLower()) {
                        case "productname":
                            set(ref pvi._ProductName, split[1]);
                            break;

                        case "productversion":
                            set(ref pvi._ProductVersion, split[1]);
                            break;

                        case "releasetype":
                            set(ref pvi._ReleaseType, split[1]);
                            break;

                        case "releasetypev2":
                            set(ref pvi._ReleaseTypeShort, split[1]);
                            break;

                        case "build":
                            set(ref pvi._BuildGuid, split[1]);
                            break;

                        case "bundleversion":
                            set(ref pvi._BundleVersion, split[1]);
                            break;

                        case "bundlereleasetype":
                            set(ref pvi._BundleReleaseType, split[1]);
                            break;

                        case "branding":
                            set(ref pvi._Branding, split[1], ProductBranding.None);
                            break;

                        case "bundle":
                            set(ref pvi._Bundle, split[1], Bundle.None);
                            break;
                    }

                }
            }

            // The executable's version-resource Comments field is read as ';'-separated key=value
            // pairs for commit, branch and build-number details. These fields have no other source
            // here, so they stay null when absent.
            var commentStrings = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.ExecutablePath).Comments.Split(new char[] { ';' });
            foreach(var s in commentStrings) {
                string[] split = s.Split(new char[] { '=' });
                switch(split[0].ToLower()) {
                    case "commithash":
                        set(ref pvi._CommitHash, split[1]);
                        break;
                    case "commithashdatetime":
                        set(ref pvi._CommitHashDateTime, split[1]);
                        break;
                    case "branchname":
                        set(ref pvi._Branch, split[1]);
                        break;
                    case "buildnumber":
                        set(ref pvi._BuildNumber, split[1]);
                        break;
                }
            }

            // In case version file did not exist
            if(pvi._ProductName == null)
                pvi._ProductName = System.Windows.Forms.Application.ProductName;
            // Each fallback applies only to fields no file supplied. ReleaseType falls back to
            // empty, which the display methods treat the same as 'Official'.
            if(pvi._ProductVersion == null)
                pvi._ProductVersion = System.Windows.Forms.Application.ProductVersion;
            if(pvi._ReleaseType == null)
                pvi._ReleaseType = "";
            if(pvi._ReleaseTypeShort == null)
                pvi._ReleaseTypeShort = getReleaseTypeShort();
            // The build date comes from the executable's last-write time; any failure is swallowed
            // and BuildDate stays null.
            try {
                pvi._BuildDate = System.IO.File.GetLastWriteTime(System.Windows.Forms.Application.ExecutablePath).ToStringVV();
            } catch(Exception) {
            }

            return pvi;
        }

        private static string getReleaseTypeShort() {
            return "RELEASE";
        }

        /// <summary>
        /// Parses an enum value with Enum.TryParse, which is case-sensitive and also accepts
        /// numeric strings. It writes only while the field still equals notsetvalue, so the first
        /// parsable value wins and unparsable text leaves the field unchanged.
        /// </summary>
        static void set<T>(ref T r, string value, T notsetvalue) where T : struct {
            T o;
            if(r.Equals(notsetvalue) && Enum.TryParse(value, out o)) {
                r = o;
            }
        }

        /// <summary>
        /// The first non-null value wins; later calls for a field that is already set do nothing.
        /// </summary>
        static void set(ref string field, string value) {
            if(field == null)
                field = value;
        }

        private string GetHumanPresentableProductVersion() {
            var s = this._ProductVersion;
            while(s.Length > 2 && s.Substring(s.Length - 2) == ".0")
                s = s.Substring(0, s.Length - 2);
            return s;
        }

        private string GetHumanPresentableApplicationVersion() {
            var s = this.GetApplicationVersionSVNRevCompensated();
            if(string.IsNullOrEmpty(this.ReleaseType) || this.ReleaseType == "Official") {
                var sa = s.Split(new char[] { '.' });
                if(sa.Length == 4)
                    s = sa[0] + "." + sa[1] + "." + sa[2];
                sa = s.Split(new char[] { '.' });
                if(sa.Length == 3 && sa[2] == "0")
                    s = sa[0] + "." + sa[1];
            }
            return s;
        }

        private string GetHumanPresentableReleaseType() {
            if(this.ReleaseType == "Official")
                return "";
            else
                return this.ReleaseType;
        }

        /// <summary>
        /// Uses ProductName and the version read from the files, whereas the application
        /// counterpart below uses ApplicationName and the executable's own version. The release
        /// type is appended only when it is neither empty nor 'Official'.
        /// </summary>
        public string getHumanReadableProductNameAndVersion() {
            StringBuilder sb = new StringBuilder(150);
            sb.Append(this.ProductName);
            sb.Append(" ");
            string productVersion = this.GetHumanPresentableProductVersion();
            sb.Append(productVersion);
            if(ReleaseType != "" && ReleaseType != "Official") {
                sb.Append(" ");
                sb.Append(ReleaseType);
            }
            return sb.ToString();
        }

        public string getHumanReadableApplicationNameAndVersion() {
            StringBuilder sb = new StringBuilder(150);
            sb.Append(this.ApplicationName);
            sb.Append(" ");
            string productVersion = this.GetHumanPresentableApplicationVersion();
            sb.Append(productVersion);
            if(ReleaseType != "" && ReleaseType != "Official") {
                sb.Append(" ");
                sb.Append(ReleaseType);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the product version string from the executable's version resource as is, with no
        /// adjustment applied here.
        /// </summary>
        public string GetApplicationVersionSVNRevCompensated() {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.ExecutablePath).ProductVersion;
        }
    }
}
