using System;
using System.IO;
using System.Security.Cryptography;

namespace NaviModel.Pictures
{
    /// <summary>A picture file: its path, its name and the hash of its contents, which keys its properties.</summary>
    public class PictureFileInfo
    {
        public readonly string FullName;
        public readonly string SimpleName;
        public readonly string hash;

        public PictureFileInfo(string fullName)
        {
            FullName = fullName;
            SimpleName = Path.GetFileName(fullName);
            using (var md5 = MD5.Create())
            using (var s = File.OpenRead(fullName))
                hash = BitConverter.ToString(md5.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
        }
    }
}
