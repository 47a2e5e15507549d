/*
 * Checks one project file line by line and records package versions across projects.
 * checkFile_csproj first flags an old-style project whose first line is an XML declaration. On
 * each line it then reports CopyToOutputDirectory Always, NativeLibs Remove entries and wrong
 * versions of the two MSTest packages. It also adds every PackageReference name and version to the
 * refversions map on the IssueRepo, which keeps accumulating across all project files visited with
 * the same repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.SourceCodeChecking
{
    class File_csproj
    {
        public static void checkFile_csproj(string fn, IssueRepo errors)
        {
            var alllines = System.IO.File.ReadAllLines(fn);

            checkNewSdkStyle(alllines, errors, fn);

            for (int i = 0; i < alllines.Length; i++)
            {
                var line = alllines[i];
                int lnr = i + 1;
                if (line.Contains("<CopyToOutputDirectory>Always</CopyToOutputDirectory>")) errors.logProblem(WarningType.CopyToOutputDirectoryAlways, fn, lnr, line, "Always copying to output makes compiling slower, please replace with \"PreserveNewest\"");
                if (line.Contains("<NativeLibs Remove=")) errors.logProblem(WarningType.NativeLibsRemove, fn, lnr, line, "Visual studio have started to insert nativelibs remove statements when eg moving classes, let's not commit.");

                checkPackageReference(alllines, i, "MSTest.TestAdapter", "3.6.0", errors, fn);
                checkPackageReference(alllines, i, "MSTest.TestFramework", "3.6.0", errors, fn);
                buildReferenceLibrary(alllines, i, errors);
            }
        }

        /// <summary>
        /// Triggers on any line containing the package name. Lowercasing lets Version="3.6.0" match
        /// the lowercase pattern, and the version may instead be a &lt;Version&gt; element on the
        /// next line. Otherwise the line is reported with its 1-based number.
        /// </summary>
        static void checkPackageReference(string[] alllines, int i, string packagename, string version, IssueRepo errors, string fn)
        {
            if (!alllines[i].Contains(packagename)) return;
            string line = alllines[i].Trim().ToLower(), line2 = alllines[i + 1].Trim().ToLower();
            if (line.Contains("version=\"" + version + "\"")) return;
            if (line2.Contains("<version>" + version + "</version>")) return;
            errors.logProblem(WarningType.WrongPackageReference, fn, i + 1, alllines[i], "Wrong version of package reference. Version " + version + " expected.");
        }

        static void checkNewSdkStyle(string[] alllines, IssueRepo errors, string fn)
        {
            if (alllines[0].StartsWith("<?xml")) errors.logProblem(WarningType.ProjectStyle, fn, 0, alllines[0], "Project needs update to sdk style.");
        }

        /// <summary>
        /// Example: &lt;PackageReference Include="Foo" Version="1.2" /&gt; in one project and
        /// Version="1.3" in another leave refversions["Foo"] holding 1.2 and 1.3; a repeated
        /// version is not added twice.
        /// </summary>
        private static void buildReferenceLibrary(string[] alllines, int i, IssueRepo errors)
        {
            var line = alllines[i];
            if (line.Contains("<PackageReference"))
            {
                var name = @get("Include", alllines, i);
                var version = @get("Version", alllines, i);
                if (name != null && version != null) {
                    List<string> versions = null;
                    if (!errors.refversions.TryGetValue(name, out versions)) errors.refversions[name] = versions = new List<string>();
                    if (!versions.Contains(version)) versions.Add(version);
                }
            }
        }

        /// <summary>
        /// Tries the name="..." attribute on line i first. If that is absent, it falls back to
        /// try2, which reads a &lt;Version&gt; element on line i + 1 and does not use name.
        /// </summary>
        private static string @get(string name, string[] alllines, int i)
        {
            string result = null;
            if (result == null) result = try1(name, alllines, i);
            if (result == null) result = try2(name, alllines, i);
            return result;
        }

        private static string try2(string name, string[] alllines, int i)
        {
            int versionLineIndex = 1;
            int j = alllines[i + versionLineIndex].IndexOf("<Version>");
            if (j < 0) return null;
            int k = alllines[i + versionLineIndex].IndexOf("</Version>");
            if (k < 0) return null;
            // 9 is the length of <Version>. Example: "    <Version>3.6.0</Version>" gives j = 4
            // and k = 18, so the substring starts at 13 with length 5 and yields 3.6.0.
            return alllines[i + versionLineIndex].Substring(j + 9, k - j - 9);
        }

        /// <summary>
        /// Returns the text between the first pair of double quotes after name=. Example: with name
        /// Include, the text Include="Foo" Version="1.2" yields Foo.
        /// </summary>
        private static string try1(string name, string[] alllines, int i)
        {
            int j = alllines[i].IndexOf(name + "=");
            if (j < 0) return null;
            int k = alllines[i].IndexOf('"', j);
            if (k < 0) return null;
            int l = alllines[i].IndexOf('"', k + 1);
            if (l < 0) return null;
            return alllines[i].Substring(k + 1, l - k - 1);
        }
    }
}
