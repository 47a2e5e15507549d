/*
 * Keeps an in-memory file system as two lists of backslash-separated paths, files and dirs, and
 * answers EFileSystem queries from them without touching disk. Writes and copies record only the
 * destination path; no contents are kept.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils {
    public class FakeFS : EFileSystem {
        public List<String> files = new List<string>();
        public List<String> dirs = new List<string>();
        public FakeFS() {
        }

        public FakeFS(string[] files) {
            this.files.AddRange(files);
        }

        public override bool FileExists(String file) {
            return files.Contains(file);
        }

        /// <summary>
        /// A directory exists if dirs holds it, or if any file or directory path lies beneath it;
        /// an entry in files with exactly that name does not count.
        /// </summary>
        public override bool DirectoryExists(String dir) {
            if (files != null) {                
                foreach (String str in files) {
                    if (str.StartsWith(dir + "\\")) {
                        return true;
                    }
                }
            }
            if(dirs!= null) {
                foreach (String str in dirs) {
                    if(str == dir) {
                        return true;
                    }
                    if (str.StartsWith(dir + "\\")) {
                        return true;
                    }

                }
            }
            return false;
        }

        public override string[] GetFiles(string dir) {
            List<string> ret = new List<string>();
            string cmonDir = dir + "\\";
            foreach (String file in files) {
                if (file.StartsWith(cmonDir)) {

                    // Skips paths with a further backslash after the prefix, so GetFiles("a")
                    // returns "a\x.txt" but not "a\b\y.txt".
                    int index = file.Substring(cmonDir.Length).IndexOf('\\');
                    if (index > 0) {
                        continue; // sub-directorycontent
                    }

                    ret.Add(file);
                }
            }
            return ret.ToArray();
        }

        public override void CreateDirectory(string path) {
            if (DirectoryExists(path)) {
                return;
            }
            dirs.Add(path);
        }

        public override string hasWriteAccess(string ff) {
            return null;
        }

        /// <summary>
        /// An already recorded destination leaves the lists unchanged, which also keeps duplicates
        /// out.
        /// </summary>
        public override void Copy(String sourcefn, String destinfn) {
            if (FileExists(destinfn))
                return;
            files.Add(destinfn);
        }

        public override void WriteAllText(string fn, string contents) {
            if (FileExists(fn))
                return;
            files.Add(fn);
        }
    }



}
