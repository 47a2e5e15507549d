using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Pictures
{
    /// <summary>
    /// The program's edits of the pictures, keyed by the picture hash, kept in the "ComputerEdits" folder
    /// beside the pictures. No file shows a layout for them; this one is the program's own:
    /// "properties.txt" has one line "hash TAB 1|0" (mask complete) per picture, "hash.bgra" holds the
    /// mask image data and "hash.png" the mask as PNG.
    /// </summary>
    public class PicturePropertyStore
    {
        private readonly string folder;
        private readonly Dictionary<string, PictureFileProperties> properties = new Dictionary<string, PictureFileProperties>();

        public PicturePropertyStore(string picturesFolder)
        {
            folder = Path.Combine(picturesFolder, "ComputerEdits");
            var index = Path.Combine(folder, "properties.txt");
            if (!File.Exists(index))
                return;
            foreach (var parts in File.ReadAllLines(index).Select(l => l.Split('\t')).Where(p => p.Length == 2))
            {
                var bgra = Path.Combine(folder, parts[0] + ".bgra");
                var png = Path.Combine(folder, parts[0] + ".png");
                properties[parts[0]] = new PictureFileProperties
                {
                    privacyMaskComplete = parts[1] == "1",
                    privacyMaskImageData = File.Exists(bgra) ? File.ReadAllBytes(bgra) : null,
                    privacyMaskPNG = File.Exists(png) ? File.ReadAllBytes(png) : null,
                };
            }
        }

        /// <summary>The properties of the picture with this hash; new (empty) ones for a picture not edited yet.</summary>
        public PictureFileProperties GetProperty(string hash)
        {
            if (!properties.TryGetValue(hash, out var p))
                properties[hash] = p = new PictureFileProperties();
            return p;
        }

        /// <summary>Writes all properties to the folder.</summary>
        public void AutoWrite()
        {
            Directory.CreateDirectory(folder);
            foreach (var kv in properties)
            {
                if (kv.Value.privacyMaskImageData != null)
                    File.WriteAllBytes(Path.Combine(folder, kv.Key + ".bgra"), kv.Value.privacyMaskImageData);
                if (kv.Value.privacyMaskPNG != null)
                    File.WriteAllBytes(Path.Combine(folder, kv.Key + ".png"), kv.Value.privacyMaskPNG);
            }
            File.WriteAllLines(GetOptimalViewspacePath(), properties.Select(kv => kv.Key + "\t" + (kv.Value.privacyMaskComplete ? "1" : "0")));
        }

        /// <summary>The file listing the edited pictures.</summary>
        public string GetOptimalViewspacePath() => Path.Combine(folder, "properties.txt");
    }
}
