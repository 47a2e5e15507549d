/*
 * Walks the directory tree under the root depth-first and hands each file to the checker for its
 * extension, with all checkers logging into the same IssueRepo. Files in a directory are processed
 * before its subdirectories. Subdirectories whose names end in one of the listed suffixes are
 * skipped together with everything below them; because the test is EndsWith, a name such as my3rd
 * is skipped too.
 */
using System;
using System.IO;

namespace NaviModel.SourceCodeChecking {
    class IllegalCode {

        public static void checkIllegalCode(IssueRepo errors) {
            checkDirectory(errors.rootdir, errors.rootdir, errors);
        }

        private static void checkDirectory(string root, string dir, IssueRepo errors) {
            if (dir == null) return;
            foreach (string fn in Directory.GetFiles(dir)) {
                if (fn.EndsWith(".cs")) File_cs.checkFile_cs(fn, errors);
                if (fn.EndsWith(".csproj")) File_csproj.checkFile_csproj(fn, errors);
                if (fn.EndsWith(".cpp")) File_cpp.CheckFile_cpp(fn, errors);
                if (fn.EndsWith(".sln")) File_sln.CheckFile_sln(fn, errors);
                if (fn.EndsWith(".vcxproj")) File_vcxproj.checkFile_vcxproj (fn, errors);
                if (fn.EndsWith(".config")) File_config.checkFile_config(fn, errors);
                }
            foreach (string subdir in Directory.GetDirectories(dir)) {
                if (subdir.EndsWith(".svn") || subdir.EndsWith(".vs") || subdir.EndsWith("bin_Debug") || subdir.EndsWith("bin_Release") || subdir.EndsWith("3rd") || subdir.EndsWith("obj")) continue;
                checkDirectory(root, subdir, errors);
            }
        }

    }
}
