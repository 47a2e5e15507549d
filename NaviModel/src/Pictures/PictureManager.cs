/*
 * Lists the picture files directly inside one folder, without looking in subfolders. Extensions
 * are matched regardless of case. Each call reads the folder again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Pictures
{
    /// <summary>The pictures (jpg, jpeg, png) in the project's pictures folder.</summary>
    public class PictureManager
    {
        private readonly string folder;

        public PictureManager(string folder)
        {
            this.folder = folder;
        }

        public List<PictureFile> getItems()
        {
            // A missing folder gives an empty list instead of an exception.
            if (!Directory.Exists(folder))
                return new List<PictureFile>();
            return Directory.GetFiles(folder)
                .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => new PictureFile(f)).ToList();
        }
    }
}
