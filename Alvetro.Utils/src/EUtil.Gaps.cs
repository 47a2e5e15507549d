using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>
    /// EUtil members that the library's files call and no file of the part holds.
    /// </summary>
    public static partial class EUtil
    {
        /// <summary>Logs the text of the dialog button a user pressed (set by the test robot).</summary>
        public static Action<string> LogRobotClick;
        /// <summary>Logs the name and text of an edit box a user filled in (set by the test robot).</summary>
        public static Action<string, string> LogRobotSetText;
        /// <summary>Supplies the application icon when set (else the executable's icon is used).</summary>
        public static Func<Icon> iconProvider;
        /// <summary>Supplies the program's temp folder when set (else the user temp folder is used).</summary>
        public static Func<string> getAlvetroCoreTempFolderFunc;
        /// <summary>The text editor the user chose; notepad is used when it does not exist.</summary>
        public static string userTextEditor = "";

        private static readonly int mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        /// <summary>Parses a number or expression; with unit, unit suffixes are converted into that unit.</summary>
        public static bool Parse(string sValue, ref double dValue, string unit = null)
        {
            return unit == null ? Parse(sValue, ref dValue, 1.0) : Parse(sValue, ref dValue, 1.0, unit);
        }

        /// <summary>A duration for logs: 1.234 s under a minute, else h:mm:ss.</summary>
        public static string Format(TimeSpan t)
        {
            if (t.TotalSeconds < 60) return t.TotalSeconds.ToString("F3", CultureInfo.InvariantCulture) + " s";
            return ((int)t.TotalHours).ToString(CultureInfo.InvariantCulture) + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
        }

        /// <summary>A horizontal value in the project's XY unit (value in metres).</summary>
        public static string FormatWithXYUnit(double value_m, bool includeUnit = true)
        {
            return Format(GlobalUnitScheme.GetXYValue(value_m), includeUnit ? GlobalUnitScheme.GetXYUnitShortName() : null, 1, 3);
        }

        /// <summary>A KP (kilometre post) in the project's KP unit, optionally prefixed "KP ".</summary>
        public static string FormatWithKPUnit(double kp_km, int numDecimals = 3, bool includePreFixAnnotation = true)
        {
            string s = (kp_km * GlobalUnitScheme.GetKPUnitScale()).ToString("F" + numDecimals, CultureInfo.InvariantCulture);
            return includePreFixAnnotation ? "KP " + s : s;
        }

        /// <summary>
        /// Reads a time from the digits of the text: yyyyMMddHHmm, then optionally ss and a
        /// fraction of the second. DateTime.MinValue when a group is incomplete or out of range.
        /// </summary>
        public static DateTime parseTimeForgiving(string s)
        {
            string d = new string(s.Where(char.IsDigit).ToArray());
            if (d.Length < 12 || d.Length == 13) return DateTime.MinValue;
            int year = int.Parse(d.Substring(0, 4)), month = int.Parse(d.Substring(4, 2)), day = int.Parse(d.Substring(6, 2));
            int hour = int.Parse(d.Substring(8, 2)), min = int.Parse(d.Substring(10, 2));
            int sec = d.Length >= 14 ? int.Parse(d.Substring(12, 2)) : 0;
            int ms = d.Length > 14 ? int.Parse(d.Substring(14).PadRight(3, '0').Substring(0, 3)) : 0;
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(Math.Max(1, year), month)
                || hour > 23 || min > 59 || sec > 59 || year < 1)
                return DateTime.MinValue;
            return new DateTime(year, month, day, hour, min, sec, ms);
        }

        /// <summary>
        /// Splits a line into fields at any of the separator characters. Quoted text ("...") is one
        /// field as written; other fields are trimmed. When space is a separator, runs of spaces
        /// count as one and blank ends give no field.
        /// </summary>
        public static string[] SplitString(string line, string separators = ",;\t ")
        {
            var pieces = new List<string>();
            var quoted = new List<bool>();
            var seps = new List<char>();
            var cur = new StringBuilder();
            var quotedText = new StringBuilder();
            bool inQuotes = false, wasQuoted = false;
            for (int i = 0; i <= line.Length; i++)
            {
                if (i == line.Length || (!inQuotes && separators.IndexOf(line[i]) >= 0))
                {
                    pieces.Add(wasQuoted ? quotedText.ToString() : cur.ToString().Trim());
                    quoted.Add(wasQuoted);
                    if (i < line.Length) seps.Add(line[i]);
                    cur.Clear();
                    quotedText.Clear();
                    wasQuoted = false;
                    continue;
                }
                char c = line[i];
                if (c == '"') { inQuotes = !inQuotes; wasQuoted = true; continue; }
                if (inQuotes) quotedText.Append(c);
                else cur.Append(c);
            }
            var res = new List<string>();
            for (int i = 0; i < pieces.Count; i++)
            {
                bool spaceBefore = i > 0 && seps[i - 1] == ' ';
                bool spaceAfter = i < seps.Count && seps[i] == ' ';
                if (pieces[i].Length == 0 && !quoted[i] && (spaceBefore || spaceAfter)) continue;
                res.Add(pieces[i]);
            }
            return res.ToArray();
        }

        /// <summary>
        /// A file name not yet taken (exists says which are): name_1.ext, name_2.ext, ... or
        /// name (1).ext, ...; the name itself when it is free.
        /// </summary>
        public static string getUniqueFilename(string fn, Func<string, bool> exists, UniquePathType type)
        {
            if (!exists(fn)) return fn;
            string dir = fn.Substring(0, fn.Length - Path.GetFileName(fn).Length), name = Path.GetFileNameWithoutExtension(fn), ext = Path.GetExtension(fn);
            for (int i = 1; ; i++)
            {
                string n = type == UniquePathType.Underscore ? name + "_" + i + ext : name + " (" + i + ")" + ext;
                string candidate = dir + n;
                if (!exists(candidate)) return candidate;
            }
        }

        /// <summary>Opens a web page, document or program with the system's handler.</summary>
        public static void startProcess(string fileOrUrl)
        {
            try
            {
                EProcess.Start(fileOrUrl);
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is FileNotFoundException || e is InvalidOperationException)
            {
                ECrashLog.sLogMessage("startProcess " + fileOrUrl + ": " + e.Message);
            }
        }

        /// <summary>Gives the control (and its children) the program's dialog font.</summary>
        public static void fixFont(Control c)
        {
            c.Font = SystemFonts.MessageBoxFont ?? c.Font;
        }

        /// <summary>Screen pixels per logical pixel: 1 at 96 dpi.</summary>
        public static double GetDPIScalingFactor()
        {
            try
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                    return g.DpiX / 96.0;
            }
            catch (Exception)
            {
                return 1.0;
            }
        }

        /// <summary>Tells the user a file was written, offering to open it (and its folder).</summary>
        public static void showFileReadyMessage(string fn, string task = "File ready", bool offerOpen = true, bool offerFolder = true) =>
            showFileReadyMessage(fn, task, offerOpen, offerFolder, null, MessageIcon.information);

        /// <summary>As above, with a note shown under the file name and the message's icon.</summary>
        public static void showFileReadyMessage(string fn, string task, bool offerOpen, bool offerFolder, string note, MessageIcon icon)
        {
            if (TestRobotForm.playing) return;
            var buttons = new List<string>();
            if (offerOpen) buttons.Add("Open");
            if (offerFolder) buttons.Add("Open folder");
            buttons.Add("OK");
            int r = EMessageBox.Show(fn + " is ready." + (string.IsNullOrEmpty(note) ? "" : "\n" + note), task, string.Join("|", buttons), icon);
            if (r < 0 || r >= buttons.Count) return;
            if (buttons[r] == "Open") startProcess(fn);
            if (buttons[r] == "Open folder") OpenFolder(fn);
        }

        /// <summary>The palette image for colours given as (R, G, B) 0..255 vectors.</summary>
        public static Bitmap createPaletteImage(List<EVector3D> colors, double min, double max)
        {
            return createPaletteImage(colors.Select(c => Color.FromArgb((int)c.x, (int)c.y, (int)c.z)).ToList(), min, max);
        }

        public static Bitmap resizeImage(Bitmap bm, int width, int height)
        {
            var res = new Bitmap(width, height);
            using (var g = Graphics.FromImage(res))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bm, 0, 0, width, height);
            }
            return res;
        }

        /// <summary>Replaces the unit tags {XY}, {Z} and {KP} by the unit names of us (else the project's).</summary>
        public static string replaceTagsInString(string s, UnitScheme us = null)
        {
            if (s == null) return null;
            us = us ?? GlobalUnitScheme.instance;
            return s.Replace("{XY}", us.GetXYUnitShortName()).Replace("{Z}", us.GetZUnitShortName()).Replace("{KP}", us.GetKPUnitShortName());
        }

        /// <summary>
        /// Opens a text file for reading. Returns null when it cannot be opened (with a message
        /// when verbose). maxWaitMs: how long to retry a file another program holds open.
        /// </summary>
        public static StreamReader openStreamReader(string path, bool verbose = true, int maxWaitMs = 0)
        {
            int t0 = Environment.TickCount;
            while (true)
            {
                try
                {
                    return new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                }
                catch (IOException e) when (!(e is FileNotFoundException) && !(e is DirectoryNotFoundException) && Environment.TickCount - t0 < maxWaitMs)
                {
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    ECrashLog.sLogMessage("openStreamReader " + path + ": " + e.Message);
                    if (verbose) EMessageBox.ShowError(e.Message + "\n" + path, "Open file");
                    return null;
                }
            }
        }

        /// <summary>
        /// Lines of a text table with every column padded to its widest cell; align(column) gives
        /// 0 left, 1 centre, 2 right (left when null); cells are joined by separator.
        /// </summary>
        public static List<string> formatTable<T>(IEnumerable<T> rows, Func<int, int> align = null, string separator = " ") where T : IList<string>
        {
            var widths = new List<int>();
            foreach (T row in rows)
                for (int i = 0; i < row.Count; i++)
                {
                    if (widths.Count <= i) widths.Add(0);
                    widths[i] = Math.Max(widths[i], (row[i] ?? "").Length);
                }
            var lines = new List<string>();
            foreach (T row in rows)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < row.Count; i++)
                {
                    string cell = row[i] ?? "";
                    int a = align?.Invoke(i) ?? 0, pad = widths[i] - cell.Length;
                    if (i > 0) sb.Append(separator);
                    if (a == 2) cell = new string(' ', pad) + cell;
                    else if (a == 1) cell = new string(' ', pad / 2) + cell + new string(' ', pad - pad / 2);
                    else if (i < row.Count - 1) cell = cell + new string(' ', pad);
                    sb.Append(cell);
                }
                lines.Add(sb.ToString());
            }
            return lines;
        }

        /// <summary>The name with every character a file name cannot hold replaced by '_'.</summary>
        public static string GetLegalFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>A 32-bit FNV-1a hash of the text, the same in every run (unlike string.GetHashCode).</summary>
        public static int GetHashCode32(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return unchecked((int)hash);
        }

        /// <summary>Each pixel's channels multiplied by r/255, g/255, b/255 and a/255.</summary>
        public static Bitmap scalePixels(this Bitmap bm, int r, int g, int b, int a)
        {
            var res = new Bitmap(bm.Width, bm.Height);
            for (int y = 0; y < bm.Height; y++)
                for (int x = 0; x < bm.Width; x++)
                {
                    Color c = bm.GetPixel(x, y);
                    res.SetPixel(x, y, Color.FromArgb(c.A * a / 255, c.R * r / 255, c.G * g / 255, c.B * b / 255));
                }
            return res;
        }

        /// <summary>The image tinted with the colour (white leaves it as it is).</summary>
        public static Bitmap scalePixels(Bitmap bm, Color scale)
        {
            return scalePixels(bm, scale.R, scale.G, scale.B, scale.A);
        }

        /// <summary>A copy of the image with hue turned by hue degrees and saturation and value shifted (each clamped to 0..1).</summary>
        public static Bitmap AdjustHSV(this Bitmap image, double hue, double saturation, double value)
        {
            var result = new Bitmap(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    Color c = image.GetPixel(x, y);
                    double max = Math.Max(c.R, Math.Max(c.G, c.B)) / 255.0, min = Math.Min(c.R, Math.Min(c.G, c.B)) / 255.0;
                    double h = ((c.GetHue() + hue) % 360 + 360) % 360;
                    double s = Math.Min(1, Math.Max(0, (max == 0 ? 0 : (max - min) / max) + saturation));
                    double v = Math.Min(1, Math.Max(0, max + value));
                    result.SetPixel(x, y, fromHsv(c.A, h, s, v));
                }
            return result;
        }

        private static Color fromHsv(int alpha, double h, double s, double v)
        {
            int sector = (int)(h / 60) % 6;
            double f = h / 60 - Math.Floor(h / 60);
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

        /// <summary>A lighter colour for hot (mouse-over) buttons: a quarter of the way to white.</summary>
        public static Color boostColor(Color c)
        {
            return Color.FromArgb(c.A, c.R + (255 - c.R) / 4, c.G + (255 - c.G) / 4, c.B + (255 - c.B) / 4);
        }

        /// <summary>Saves the image; an existing file of that name is first kept as name.1.ext (older .1 as .2, ...).</summary>
        public static void saveAndKeepHistory(Bitmap b, string fn)
        {
            if (File.Exists(fn))
            {
                string stem = Path.Combine(Path.GetDirectoryName(fn) ?? "", Path.GetFileNameWithoutExtension(fn)), ext = Path.GetExtension(fn);
                int n = 1;
                while (File.Exists(stem + "." + n + ext)) n++;
                for (int i = n; i > 1; i--) File.Move(stem + "." + (i - 1) + ext, stem + "." + i + ext);
                File.Move(fn, stem + ".1" + ext);
            }
            b.Save(fn, getImageFormat(fn));
        }

        /// <summary>Null when a file can be created in the folder, else the reason it cannot.</summary>
        public static string hasWriteAccess(string folder)
        {
            try
            {
                string probe = Path.Combine(folder, "write_" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return e.Message;
            }
        }

        /// <summary>An anonymous id of this user on this machine: a hash, not the names.</summary>
        public static string getUserAndMachineHash()
        {
            using (var sha = SHA256.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + "@" + Environment.MachineName));
                return BitConverter.ToString(h, 0, 8).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// The program's icon of that name (see GetIcon), scaled to size unless it is empty; null when there is none. A null
        /// name (WorkspaceGuiBase.GetIcon asks with none for every leaf menu item) has none.
        /// </summary>
        public static Bitmap getIconImage(string name, Size size = default(Size))
        {
            Bitmap bm = name == null ? null : GetIcon(name);
            if (bm == null || size.IsEmpty) return bm;
            return resizeImage(bm, size.Width, size.Height);
        }

        public static Icon ExtractAssociatedIcon(string path)
        {
            return Icon.ExtractAssociatedIcon(path);
        }

        /// <summary>The icon of a program file as a bitmap.</summary>
        public static Bitmap getIconFromApp(string path)
        {
            using (Icon ic = ExtractAssociatedIcon(path))
                return ic?.ToBitmap();
        }

        /// <summary>Stops in the debugger when called off the main (first) thread.</summary>
        public static void assertmain()
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != mainThreadId)
            {
                ECrashLog.sLogMessage("assertmain: called from thread " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        /// <summary>True for a text file (FileUtilities.IsAsciiFile); a missing file gives false unless silent is off.</summary>
        public static bool IsAsciiFile(string file, bool silent = true)
        {
            return Alvetro.Common.FileUtilities.FileUtilities.IsAsciiFile(file, silent);
        }

        /// <summary>Draws text with GDI (TextRenderer) at a pixel position; alignx/aligny 0/1/2 as in DrawString.</summary>
        public static void DrawStringJek(Graphics g, Font f, int x, int y, string s, Color c, bool bold, int alignx, int aligny)
        {
            using (var font = bold && !f.Bold ? new Font(f, f.Style | FontStyle.Bold) : null)
            {
                Font ff = font ?? f;
                Size size = TextRenderer.MeasureText(g, s, ff, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding);
                TextRenderer.DrawText(g, s, ff, new Point(x - alignx * size.Width / 2, y - aligny * size.Height / 2), c, TextFormatFlags.NoPadding);
            }
        }

        private static readonly Random randomChars = new Random();

        /// <summary>n random letters and digits.</summary>
        public static string getRandomString(int n)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var sb = new StringBuilder(n);
            lock (randomChars) for (int i = 0; i < n; i++) sb.Append(chars[randomChars.Next(chars.Length)]);
            return sb.ToString();
        }

        /// <summary>
        /// Copies a file (replacing a file of that name), or a folder with all it holds, into targetdir (made if missing);
        /// "folder\." copies only what the folder holds. A source that does not exist copies nothing.
        /// </summary>
        public static void copy(string file, string targetdir)
        {
            file = file.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(targetdir);
            if (Directory.Exists(file))
            {
                string from = Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar);
                EFile.DirectoryCopy(from, Path.GetFileName(file) == "." ? targetdir : Path.Combine(targetdir, Path.GetFileName(from)), true);
            }
            else if (File.Exists(file))
                File.Copy(file, Path.Combine(targetdir, Path.GetFileName(file)), true);
        }

        [DllImport("winmm.dll")]
        private static extern int mciSendString(string command, StringBuilder returnValue, int returnLength, IntPtr winHandle);

        /// <summary>Whether a key is held down, read from the WinForms key state.</summary>
        public static class KeyboardInfo
        {
            public struct KeyStateInfo
            {
                public bool IsPressed;
                /// <summary>Caps/Num/Scroll Lock is on.</summary>
                public bool IsToggled;
            }

            public static KeyStateInfo GetKeyState(Keys key)
            {
                Keys mod = key == Keys.ControlKey ? Keys.Control : key == Keys.ShiftKey ? Keys.Shift : key == Keys.Menu ? Keys.Alt : Keys.None;
                return new KeyStateInfo() { IsPressed = mod != Keys.None && (Control.ModifierKeys & mod) == mod,
                    IsToggled = (key == Keys.Scroll || key == Keys.CapsLock || key == Keys.NumLock) && Control.IsKeyLocked(key) };
            }
        }
    }
}
