/*
 * Defines file operations as the abstract EFileSystem, so callers can run against the real disk or
 * against the in-memory FakeFS. DiskFileSystem forwards each call to System.IO or EUtil.
 */
using System;
using System.IO;

namespace Alvetro.Utils {
    public abstract class EFileSystem {
        public abstract Boolean FileExists(String fn);
        public abstract Boolean DirectoryExists(String dir);
        public abstract String[] GetFiles(String dir);
        public abstract void CreateDirectory(String path);
        public abstract String hasWriteAccess(string ff);

        public abstract void WriteAllText(String fn, String contents);
        public abstract void Copy(String path, String configPath);
    }
    public class DiskFileSystem : EFileSystem {
        public override bool FileExists(string fn) {
            return File.Exists(fn);
        }

        public override bool DirectoryExists(string dir) {
            return Directory.Exists(dir);
        }

        public override string[] GetFiles(string dir) {
            return Directory.GetFiles(dir);
        }

        public override void CreateDirectory(string path) {
            Directory.CreateDirectory(path);
        }

        public override string hasWriteAccess(string ff) {
            return EUtil.hasWriteAccess(ff);
        }

        /// <summary>
        /// Overwrites an existing file, whereas FakeFS keeps the first entry unchanged.
        /// </summary>
        public override void WriteAllText(string fn, string contents) {
            File.WriteAllText(fn, contents);
        }

        /// <summary>
        /// File.Copy without the overwrite flag throws if the destination exists, whereas FakeFS
        /// silently skips the copy.
        /// </summary>
        public override void Copy(string sourcefn, string destinfn) {
            File.Copy(sourcefn, destinfn);
        }
    }



}
