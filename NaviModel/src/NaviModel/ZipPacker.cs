using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Packs files into a zip package (an Open Packaging file, recognised by its
    /// "[Content_Types].xml" entry) and unpacks such packages into a folder.
    /// </summary>
    public class ZipPacker
    {
        public class UncompressResult
        {
            public bool Success;
            public string Message;
        }

        /// <summary>
        /// Writes files into zipFile (replaced when it exists). flat stores each file under its
        /// name only; otherwise under its path relative to the files' common folder.
        /// </summary>
        public void PackageFiles(List<string> files, string zipFile, bool flat = false)
        {
            string root = commonFolder(files);
            if (File.Exists(zipFile))
                File.Delete(zipFile);
            using (Package package = Package.Open(zipFile, FileMode.Create))
            {
                foreach (string file in files)
                {
                    string name = flat ? Path.GetFileName(file) : Path.GetFullPath(file).Substring(root.Length).TrimStart('\\', '/');
                    Uri uri = PackUriHelper.CreatePartUri(new Uri(name.Replace('\\', '/'), UriKind.Relative));
                    PackagePart part = package.CreatePart(uri, "application/octet-stream", CompressionOption.Normal);
                    using (FileStream source = File.OpenRead(file))
                    using (Stream target = part.GetStream())
                        source.CopyTo(target);
                }
            }
        }

        /// <summary>Unpacks the package file into targetDir.</summary>
        public UncompressResult UncompressFile(string targetDir, string zipFile, bool overwrite)
        {
            using (FileStream stream = File.OpenRead(zipFile))
                return UncompressFile(targetDir, stream, overwrite, false);
        }

        /// <summary>
        /// Unpacks the package in stream into targetDir; existing files are kept unless overwrite.
        /// A failure is shown to the user unless silent, and returned either way.
        /// </summary>
        public UncompressResult UncompressFile(string targetDir, Stream stream, bool overwrite, bool silent)
        {
            try
            {
                using (Package package = Package.Open(stream, FileMode.Open, FileAccess.Read))
                {
                    foreach (PackagePart part in package.GetParts())
                    {
                        string relative = Uri.UnescapeDataString(part.Uri.OriginalString).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
                        string target = Path.Combine(targetDir, relative);
                        if (File.Exists(target) && !overwrite)
                            continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream source = part.GetStream(FileMode.Open, FileAccess.Read))
                        using (FileStream file = File.Create(target))
                            source.CopyTo(file);
                    }
                }
                return new UncompressResult { Success = true };
            }
            catch (Exception e)
            {
                if (!silent)
                    EMessageBox.ShowError("Could not unpack the file: " + e.Message, "Unpack");
                return new UncompressResult { Success = false, Message = e.Message };
            }
        }

        private static string commonFolder(List<string> files)
        {
            if (files.Count == 0)
                return "";
            string root = Path.GetDirectoryName(Path.GetFullPath(files[0]));
            while (root != null && !files.All(f => Path.GetFullPath(f).StartsWith(root, StringComparison.OrdinalIgnoreCase)))
                root = Path.GetDirectoryName(root);
            return root ?? "";
        }
    }
}
