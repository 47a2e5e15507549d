using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Alvetro.Common.Licence.EUtil
{
    /// <summary>
    /// File, text and image helpers the licence dialogs use.
    /// </summary>
    public static class EUtil
    {
        /// <summary>The program's temp folder (optionally a sub folder), created if missing, without a trailing separator.</summary>
        public static string getTempFolder(string subFolder)
        {
            var folder = Path.Combine(Path.GetTempPath(), "ALVETRO");
            if (!string.IsNullOrEmpty(subFolder))
                folder = Path.Combine(folder, subFolder);
            Directory.CreateDirectory(folder);
            return folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>A 32-bit FNV-1a hash of the text, the same in every run (unlike string.GetHashCode).</summary>
        public static uint GetHashCode32(string text)
        {
            uint hash = 2166136261;
            foreach (var c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }

        /// <summary>The name with every character that a file name cannot hold replaced by '_'.</summary>
        public static string GetLegalFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Asks for a file to open. The folder last used under settingName is offered first, else initialFolder.
        /// Returns null when cancelled.
        /// </summary>
        public static string showOpenFileDialog(string initialFolder, string settingName, string filter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter,
                InitialDirectory = EFile.GetLastFolder(settingName) ?? initialFolder ?? "",
            };
            if (dialog.ShowDialog() != true)
                return null;
            EFile.SetLastFolder(settingName, Path.GetDirectoryName(dialog.FileName));
            return dialog.FileName;
        }

        /// <summary>
        /// A copy of the image with hue turned by hue degrees and saturation and value shifted (each clamped to 0..1).
        /// (0, -1, 0) gives a grey image.
        /// </summary>
        public static Bitmap AdjustHSV(this Bitmap image, float hue, float saturation, float value)
        {
            var result = new Bitmap(image.Width, image.Height);
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    var c = image.GetPixel(x, y);
                    var max = Math.Max(c.R, Math.Max(c.G, c.B)) / 255f;
                    var min = Math.Min(c.R, Math.Min(c.G, c.B)) / 255f;
                    var h = (c.GetHue() + hue) % 360f;
                    if (h < 0)
                        h += 360f;
                    var s = Math.Min(1f, Math.Max(0f, (max == 0 ? 0 : (max - min) / max) + saturation));
                    var v = Math.Min(1f, Math.Max(0f, max + value));
                    result.SetPixel(x, y, FromHsv(c.A, h, s, v));
                }
            }
            return result;
        }

        private static Color FromHsv(int alpha, float h, float s, float v)
        {
            var sector = (int)(h / 60f) % 6;
            var f = h / 60f - (int)(h / 60f);
            int p = (int)(255 * v * (1 - s)), q = (int)(255 * v * (1 - f * s)), t = (int)(255 * v * (1 - (1 - f) * s)), w = (int)(255 * v);
            switch (sector)
            {
                case 0: return Color.FromArgb(alpha, w, t, p);
                case 1: return Color.FromArgb(alpha, q, w, p);
                case 2: return Color.FromArgb(alpha, p, w, t);
                case 3: return Color.FromArgb(alpha, p, q, w);
                case 4: return Color.FromArgb(alpha, t, p, w);
                default: return Color.FromArgb(alpha, w, p, q);
            }
        }

        /// <summary>A byte count as text, e.g. 1536 gives "1.5 KB".</summary>
        public static string FormatFileSize(this int bytes)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double size = bytes;
            var unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? bytes + " B" : size.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>The two largest parts of a time span, e.g. "2 days 3 hours"; negative spans start with '-'.</summary>
        public static string ToReadableStringShort(this TimeSpan span)
        {
            var parts = Parts(span).Select(p => p.count + " " + p.name + (p.count == 1 ? "" : "s")).Take(2).ToList();
            return (span < TimeSpan.Zero ? "-" : "") + (parts.Count == 0 ? "0 seconds" : string.Join(" ", parts));
        }

        /// <summary>The largest part of a time span, e.g. "2d"; negative spans start with '-'.</summary>
        public static string ToReadableStringExtraShort(this TimeSpan span)
        {
            var part = Parts(span).FirstOrDefault();
            return (span < TimeSpan.Zero ? "-" : "") + (part.name == null ? "0s" : part.count + part.name.Substring(0, 1));
        }

        private static IEnumerable<(int count, string name)> Parts(TimeSpan span)
        {
            span = span.Duration();
            if (span.Days > 0) yield return (span.Days, "day");
            if (span.Hours > 0) yield return (span.Hours, "hour");
            if (span.Minutes > 0) yield return (span.Minutes, "minute");
            if (span.Seconds > 0) yield return (span.Seconds, "second");
        }

        /// <summary>
        /// Makes the collection follow items: rows with no match in items are removed, matched rows are
        /// updated in place (update(existing, fresh)), and unmatched items are added.
        /// </summary>
        public static void UpdateItems<T>(this ObservableCollection<T> collection, IEnumerable<T> items, Func<T, T, bool> match, Action<T, T> update)
        {
            var fresh = items.ToList();
            foreach (var gone in collection.Where(a => !fresh.Any(b => match(a, b))).ToList())
            {
                collection.Remove(gone);
            }
            foreach (var item in fresh)
            {
                var existing = collection.FirstOrDefault(a => match(a, item));
                if (existing == null)
                    collection.Add(item);
                else
                    update(existing, item);
            }
        }
    }
}
