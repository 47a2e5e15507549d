using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace Alvetro.Utils
{
    // Members the program (019/025/002) calls on EUtil; the rest of EUtil is in its other files.
    public static partial class EUtil
    {
        private static readonly Random sharedRandom = new Random();

        /// <summary>The font the program draws its own texts with (set by the options).</summary>
        public static Font programfont = SystemFonts.MessageBoxFont;

        /// <summary>Latitude/longitude formatting the program installs (degrees in, text out).</summary>
        public static Func<double, string> LatFormater, LonFormater;

        /// <summary>The program's temp folder hook under its other name.</summary>
        public static Func<string> getRenriNixTempFolderFunc { get { return getAlvetroCoreTempFolderFunc; } set { getAlvetroCoreTempFolderFunc = value; } }

        // ---- forms of existing members the callers use ----
        public static string FormatWithXyUnit(double value_m, int nDecimals, bool includeUnit) => GlobalUnitScheme.GetXYValueText(value_m, nDecimals, includeUnit);
        public static string FormatWithZUnit(this double value_m, bool useShortUnit, bool includeUnit = true) => FormatWithZUnit(value_m, includeUnit);
        public static string FormatWithZUnit(double value_m, int nDecimals, bool includeUnit) => GlobalUnitScheme.GetZValueText(value_m, nDecimals, includeUnit);
        public static string GetUserString(string sMessage, string sCaption) => GetUserString(sMessage, sCaption, "");
        public static bool GetUserValue(string sQuestion, string sCaption, ref double d, string sUnit) => GetUserValue(sQuestion, sCaption, ref d, sUnit, null);
        public static bool GetUserValueUseXYUnit(string sQuestion, string sCaption, ref double d_m) => GetUserValueUseXYUnit(sQuestion, sCaption, ref d_m, null);
        public static string GetUserFolder(string message, string caption, string recentkey) => GetUserFolder(message, caption, recentkey, null);
        public static List<string> GetMultiUserString(string sMessage, string sCaption, List<InputVar> vInput) => GetMultiUserString(sMessage, sCaption, vInput, true);
        public static string getUniqueFilename(string fn, Func<string, bool> exists = null) => getUniqueFilename(fn, exists ?? File.Exists, UniquePathType.Underscore);
        public static int listSelectSimple(List<string> cols, List<List<string>> rows, string caption) => listSelectSimple(cols, rows, caption, 0);
        public static int listSelect(List<string> cols, List<List<string>> rows, string caption) => listSelect(cols, rows, caption, 0);
        public static List<int> listSelectMultiple(List<string> cols, List<List<string>> rows, string caption) => listSelectMultiple(cols, rows, caption, 0);
        public static void StartTextEditor(string sFile) => StartTextEditor(sFile, false);
        public static void OpenFileInDefaultEditor(string fn) => OpenFileInDefaultEditor(fn, false);
        public static Color getRandomColor() => Color.FromArgb(getRandomColor(sharedRandom.Next()));
        public static Color boostColor(Color c, bool boost) => boost ? boostColor(c) : c;
        public static Color boostColor(Color c, double boost) => boost > 0 ? boostColor(c) : c;
        public static string formatTimeSpan(this TimeSpan t) => Format(t);
        public static List<EVector3D> readXyzFile(string fn) => Geometry.readXyzFile(fn);
        public static List<EVector3D> loadXyzFile(string fn) => Geometry.readXyzFile(fn);
        public static bool saveAsXyz(IEnumerable<EVector3D> v, string fn) => Geometry.saveAsXyz(v, fn);
        public static bool Parse(string sValue, ref int nValue) => Parse(sValue, ref nValue, 1.0);
        public static bool saveAsXyz(IEnumerable<EVector3D> v, string fn, double scalexy, double scalez) => Geometry.saveAsXyz(v, fn, null, scalexy, scalez);

        /// <summary>Writes the points (metres) in the project's XY and Z units.</summary>
        public static bool saveAsXyzInProjectUnits(IEnumerable<EVector3D> v, string fn)
        {
            return Geometry.saveAsXyz(v, fn, null, GlobalUnitScheme.GetXYUnitScale(), GlobalUnitScheme.GetZUnitScale());
        }

        /// <summary>The transform that scales values given in the project's units into metres.</summary>
        public static SourceTransform GetImportTransformFromProjectUnitToMeter()
        {
            double xy = 1.0 / GlobalUnitScheme.GetXYUnitScale(), z = 1.0 / GlobalUnitScheme.GetZUnitScale();
            return new SourceTransform(xy, xy, z);
        }

        // ---- units ----
        public static double mps2knots(this double mps) => mps * 3600.0 / 1852.0;
        public static double knots2mps(double knots) => knots * 1852.0 / 3600.0;
        public static double m2nauticalmile(double m) => m / 1852.0;
        /// <summary>Metres to US survey feet (1 ft = 1200/3937 m).</summary>
        public static double m2usft(double m) => m * 3937.0 / 1200.0;

        public static string FormatWithAreaUnit(double value_m2)
        {
            return Format(GlobalUnitScheme.GetAreaValue(value_m2), GlobalUnitScheme.GetAreaUnitShortName(), 1, 2);
        }

        public static string FormatWithVolumeUnit(double value_m3)
        {
            return Format(GlobalUnitScheme.GetVolumeValue(value_m3), GlobalUnitScheme.GetVolumeUnitShortName(), 1, 2);
        }

        /// <summary>An angle (degrees in) in the project's direction unit.</summary>
        public static string FormatWithAngleUnit(double value_deg, bool includeUnit)
        {
            return Format(GlobalUnitScheme.GetDirectionValue(value_deg), includeUnit ? GlobalUnitScheme.GetDirectionUnitShortName() : null, 1, 2);
        }

        /// <summary>"x, y, z" with x/y in the XY unit and z in the Z unit.</summary>
        public static string FormatWithXYZUnit(EVector3D v, bool includeUnit)
        {
            if (v == null) return null;
            return FormatWithXYUnit(v.x, includeUnit) + ", " + FormatWithXYUnit(v.y, includeUnit) + ", " + FormatWithZUnit(v.z, includeUnit);
        }

        /// <summary>"3 days", "5 hours", "2 minutes", "10 seconds": the largest whole unit of the span.</summary>
        public static string FormatHumanReadable(TimeSpan t)
        {
            Func<int, string, string> n = (v, u) => v + " " + u + (v == 1 ? "" : "s");
            if (t.TotalDays >= 1) return n((int)t.TotalDays, "day");
            if (t.TotalHours >= 1) return n((int)t.TotalHours, "hour");
            if (t.TotalMinutes >= 1) return n((int)t.TotalMinutes, "minute");
            return n((int)t.TotalSeconds, "second");
        }

        // ---- text ----
        public static string leftAlign(string s, int width) => (s ?? "").PadRight(width);
        public static string rightAlign(string s, int width) => CollectionExtensions.rightAlign(s, width);
        /// <summary>A value column of the volume table (21 wide: "Above   " plus a value ends under "Area [m2]").</summary>
        public static string rightAlign(string s) => rightAlign(s, 21);

        /// <summary>rightAlign through a caller's scratch builder (reused between calls of one formatter).</summary>
        public static string rightAlign(string s, int width, StringBuilder sb)
        {
            sb.Clear();
            sb.Append(' ', Math.Max(0, width - s.Length)).Append(s);
            return sb.ToString();
        }
        public static string RightAlign(int width, string s) => (s ?? "").PadLeft(width);

        /// <summary>"DynamicGridOption" gives "Dynamic grid option".</summary>
        public static string makeClassNameHumanReadable(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1])) sb.Append(' ').Append(char.ToLowerInvariant(c));
                else sb.Append(c == '_' ? ' ' : c);
            }
            return sb.ToString();
        }

        /// <summary>A path as a command line argument: forward slashes, quoted.</summary>
        public static string gnufs(this string path) => "\"" + path.Replace('\\', '/') + "\"";

        public static string removeExtension(string fn) => Path.Combine(Path.GetDirectoryName(fn) ?? "", Path.GetFileNameWithoutExtension(fn));

        /// <summary>The file name of the path made legal (illegal characters dropped), the folders kept.</summary>
        public static string FixPath(string fn)
        {
            string dir = Path.GetDirectoryName(fn);
            string name = GetLegalFileName(Path.GetFileName(fn));
            return string.IsNullOrEmpty(dir) ? name : Path.Combine(dir, name);
        }

        /// <summary>The path with the characters a path can't hold left out.</summary>
        public static string GetLegalDirectoryPath(string path)
        {
            var bad = Path.GetInvalidPathChars();
            return new string(path.Where(c => !bad.Contains(c)).ToArray());
        }

        // ---- files and folders ----
        public static void deleteDirectory(string dir)
        {
            try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
            catch (Exception e) { ECrashLog.sLogMessage("deleteDirectory " + dir + ": " + e.Message); }
        }

        /// <summary>Deletes everything inside the folder, keeping the folder.</summary>
        public static void emptyDirectory(string dir)
        {
            if (!Directory.Exists(dir)) return;
            foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
            foreach (var d in Directory.GetDirectories(dir)) Directory.Delete(d, true);
        }

        /// <summary>Copies the folder's files and sub folders into target (made when missing), overwriting.</summary>
        public static void copyFilesAndFolders(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var f in Directory.GetFiles(source)) File.Copy(f, Path.Combine(target, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(source)) copyFilesAndFolders(d, Path.Combine(target, Path.GetFileName(d)));
        }

        /// <summary>The path, or the path with _1, _2 ... appended, whichever folder does not exist yet.</summary>
        public static string GetUniqueDirectory(string path)
        {
            string p = path.TrimEnd('\\', '/');
            for (int i = 1; Directory.Exists(p) || File.Exists(p); i++) p = path.TrimEnd('\\', '/') + "_" + i;
            return p;
        }

        /// <summary>All files under dir (sub folders too) with the extension (with or without dot); all files for null.</summary>
        public static List<string> collectFiles(string dir, string extension)
        {
            if (!Directory.Exists(dir)) return new List<string>();
            string pattern = string.IsNullOrEmpty(extension) ? "*" : "*." + extension.TrimStart('.', '*');
            return Directory.GetFiles(dir, pattern, SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// Lines only in the first file, only in the second, and in both (as sets of lines, in their files' order), written
        /// beside the first file as name.onlyin1.ext, name.onlyin2.ext and name.inboth.ext; null if one can't be read.
        /// </summary>
        public static FileCompareResult compareAndSeperateXyzFiles(string f1, string f2)
        {
            if (!File.Exists(f1) || !File.Exists(f2)) return null;
            var a = File.ReadAllLines(f1).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
            var b = File.ReadAllLines(f2).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
            var only1 = a.Except(b).ToList();
            var only2 = b.Except(a).ToList();
            var both = a.Intersect(b).ToList();
            string stem = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(f1)), Path.GetFileNameWithoutExtension(f1)), ext = Path.GetExtension(f1);
            File.WriteAllLines(stem + ".onlyin1" + ext, only1);
            File.WriteAllLines(stem + ".onlyin2" + ext, only2);
            File.WriteAllLines(stem + ".inboth" + ext, both);
            return new FileCompareResult { onlyin1 = only1.Count, onlyin2 = only2.Count, inbothfiles = both.Count };
        }

        /// <summary>Every number in the text file (separated by white space, commas or semicolons).</summary>
        public static List<double> readAllDoubles(string fn, bool silent)
        {
            var res = new List<double>();
            if (!File.Exists(fn)) { if (!silent) EMessageBox.Show("File not found: " + fn, "Read", MessageIcon.error); return res; }
            foreach (var t in File.ReadAllText(fn).Split(new[] { ' ', '\t', '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) res.Add(d);
            return res;
        }

        /// <summary>Writes the columns (one list each) side by side, one row per index, tab separated.</summary>
        public static void saveTable(string fn, params IList<double>[] columns)
        {
            int n = columns.Length == 0 ? 0 : columns.Max(c => c.Count);
            using (var w = new StreamWriter(fn))
                for (int i = 0; i < n; i++)
                    w.WriteLine(string.Join("\t", columns.Select(c => i < c.Count ? c[i].ToString(CultureInfo.InvariantCulture) : "")));
        }

        /// <summary>True when the file can be opened for exclusive reading and writing (nobody else holds it).</summary>
        public static bool IsFileAccessible(string fn)
        {
            try { using (new FileStream(fn, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return true; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Opens the file, retrying every 100 ms up to maxWaitSeconds while another process holds it.</summary>
        public static FileStream FileStreamWhenReady(string fn, FileMode mode, FileAccess access, FileShare share, double maxWaitSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                try { return new FileStream(fn, mode, access, share); }
                catch (IOException) when (File.Exists(fn) && sw.Elapsed.TotalSeconds < maxWaitSeconds) { Thread.Sleep(100); }
            }
        }

        /// <summary>Tries the action up to n times, 100 ms apart; null when it succeeded, else the last exception.</summary>
        public static Exception tryAction(int n, Action a)
        {
            Exception last = null;
            for (int i = 0; i < n; i++)
            {
                try { a(); return null; }
                catch (Exception e) { last = e; Thread.Sleep(100); }
            }
            return last;
        }

        /// <summary>Files picked in an open-file dialog (several allowed); null when cancelled.</summary>
        public static string[] getFilesFromUser(string filter, int filterIndex)
        {
            using (var d = new OpenFileDialog { Filter = filter, FilterIndex = filterIndex, Multiselect = true })
                return d.ShowDialog() == DialogResult.OK ? d.FileNames : null;
        }

        /// <summary>Runs the file (or its associated program) and waits until it exits.</summary>
        public static void startProcessModal(string fileOrUrl)
        {
            using (var p = Process.Start(new ProcessStartInfo(fileOrUrl) { UseShellExecute = true }))
                p?.WaitForExit();
        }

        /// <summary>Registers the extension for the program in the user's file associations; null, or the error text.</summary>
        public static string setFileAssociation(string extension, string description, string appPath)
        {
            try
            {
                appPath = appPath ?? System.Windows.Forms.Application.ExecutablePath;
                string ext = "." + extension.TrimStart('.'), progId = Path.GetFileNameWithoutExtension(appPath) + ext;
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ext)) k.SetValue("", progId);
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId)) k.SetValue("", description);
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId + @"\shell\open\command"))
                    k.SetValue("", "\"" + appPath + "\" \"%1\"");
                return null;
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>Keeps the folder the program runs from, for tools that start it later (Recent "ProgramDllPath").</summary>
        public static void saveProgramDllPath(string folder) => Recent.setString("ProgramDllPath", folder);

        // ---- system ----
        public static string OSVersion() => Environment.OSVersion.VersionString;
        public static bool is64bitOperatingSystem() => Environment.Is64BitOperatingSystem;

        /// <summary>True when the program was built for .NET Framework 4.8 or older (what this library runs on).</summary>
        public static bool SupportDotNetVersion(TargetFrameworkAttribute tfa)
        {
            var fn = new FrameworkName(tfa.FrameworkName);
            return fn.Identifier == ".NETFramework" && fn.Version <= new Version(4, 8);
        }

        public static bool IsPortInUse(int port)
        {
            var p = IPGlobalProperties.GetIPGlobalProperties();
            return p.GetActiveTcpListeners().Any(e => e.Port == port) || p.GetActiveUdpListeners().Any(e => e.Port == port);
        }

        /// <summary>True when the machine belongs to the company's network domain.</summary>
        public static bool isOnAlvetroNetwork()
        {
            string d = IPGlobalProperties.GetIPGlobalProperties().DomainName ?? "";
            return d.IndexOf("alvetro", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static int getRandom() => sharedRandom.Next();

        /// <summary>FNV-1a over the values: equal pixel arrays give equal hashes.</summary>
        public static int getArrayHash(int[] a)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (int v in a) { h = (h ^ (uint)v) * 16777619; }
                return (int)h;
            }
        }

        /// <summary>The zoom factor of one wheel event: 1.1^(notches * importance), below 1 when wheeling down.</summary>
        public static double getMouseWheelScale(MouseEventArgs e, double importance)
        {
            return Math.Pow(1.1, e.Delta / 120.0 * importance);
        }

        // ---- colours and images ----
        /// <summary>n random colours, each well apart from the given ones and from each other.</summary>
        public static List<Color> getRandomColorList(int n, List<Color> avoid)
        {
            var res = new List<Color>();
            var used = new List<Color>(avoid ?? new List<Color>());
            for (int i = 0; i < n; i++)
            {
                Color best = Color.Black; double bestd = -1;
                for (int k = 0; k < 30; k++)
                {
                    Color c = Color.FromArgb(sharedRandom.Next(256), sharedRandom.Next(256), sharedRandom.Next(256));
                    double d = used.Count == 0 ? 1 : used.Min(u => Math.Abs(u.R - c.R) + Math.Abs(u.G - c.G) + Math.Abs(u.B - c.B));
                    if (d > bestd) { bestd = d; best = c; }
                }
                res.Add(best); used.Add(best);
            }
            return res;
        }

        /// <summary>A colour near c: each channel moved at random by up to maxdiff.</summary>
        public static Color getSimilarColor(Color c, int maxdiff)
        {
            Func<int, int> m = v => Math.Max(0, Math.Min(255, v + sharedRandom.Next(-maxdiff, maxdiff + 1)));
            return Color.FromArgb(c.A, m(c.R), m(c.G), m(c.B));
        }

        /// <summary>The bitmap turned by index * 90 degrees clockwise (index into 0, 90, 180, 270).</summary>
        public static Bitmap rotateBitmap(Bitmap bm, int index)
        {
            var r = (Bitmap)bm.Clone();
            r.RotateFlip(new[] { RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone }[((index % 4) + 4) % 4]);
            return r;
        }

        /// <summary>The images (all the same size) drawn over each other in order, each with its opacity (0..1).</summary>
        public static Bitmap BakeImagesOfSameSizeIntoOne(List<Bitmap> imgs, List<float> opacities)
        {
            var first = imgs.FirstOrDefault(i => i != null);
            if (first == null) return null;
            var res = new Bitmap(first.Width, first.Height);
            using (var g = Graphics.FromImage(res))
                for (int i = 0; i < imgs.Count; i++)
                {
                    if (imgs[i] == null) continue;
                    var cm = new System.Drawing.Imaging.ColorMatrix { Matrix33 = (float)(i < opacities.Count ? opacities[i] : 1) };
                    using (var ia = new System.Drawing.Imaging.ImageAttributes())
                    {
                        ia.SetColorMatrix(cm);
                        g.DrawImage(imgs[i], new Rectangle(0, 0, res.Width, res.Height), 0, 0, imgs[i].Width, imgs[i].Height, GraphicsUnit.Pixel, ia);
                    }
                }
            return res;
        }

        /// <summary>The tree's open/close glyphs side by side: a boxed minus (open) and a boxed plus (closed), 9x9 each.</summary>
        public static Bitmap getNodeOpenCloseBitmap()
        {
            var bm = new Bitmap(18, 9);
            using (var g = Graphics.FromImage(bm))
                for (int i = 0; i < 2; i++)
                {
                    g.DrawRectangle(Pens.Gray, i * 9, 0, 8, 8);
                    g.DrawLine(Pens.Black, i * 9 + 2, 4, i * 9 + 6, 4);
                    if (i == 1) g.DrawLine(Pens.Black, 13, 2, 13, 6);
                }
            return bm;
        }

        /// <summary>A vertical colour bar (top = max) with the min and max values written beside it.</summary>
        public static Bitmap createPaletteImage(List<Color> colors, double min, double max)
        {
            var bm = new Bitmap(120, 300);
            using (var g = Graphics.FromImage(bm))
            {
                g.Clear(Color.White);
                for (int y = 10; y < 290; y++)
                {
                    int i = (int)((289 - y) / 280.0 * (colors.Count - 1) + 0.5);
                    using (var p = new Pen(colors[Math.Max(0, Math.Min(colors.Count - 1, i))])) g.DrawLine(p, 5, y, 35, y);
                }
                g.DrawString(Format(max), SystemFonts.DefaultFont, Brushes.Black, 40, 4);
                g.DrawString(Format(min), SystemFonts.DefaultFont, Brushes.Black, 40, 280);
            }
            return bm;
        }

        /// <summary>Replaces the unit tags ({XY}, {Z}, {KP}) in the texts of the menu items and their sub menus.</summary>
        public static void replaceTagsInMenu(ToolStripItemCollection items)
        {
            foreach (ToolStripItem it in items)
            {
                it.Text = replaceTagsInString(it.Text);
                if (it is ToolStripDropDownItem dd) replaceTagsInMenu(dd.DropDownItems);
            }
        }

        /// <summary>EMessageBox.Show under the name some callers use: the index of the button pressed.</summary>
        public static int ShowMessageBox(string message, string caption, string buttons = "OK", MessageIcon icon = MessageIcon.auto) => EMessageBox.Show(message, caption, buttons, icon);

        /// <summary>Shows the progress window and runs the job on a worker thread (see ProgressForm.Start).</summary>
        public static ProgressForm ProgressFormShow(string caption, string text, Action<ProgressForm.ThreadInfo> job, bool canCancel = true, Action onFinished = null, Form owner = null)
            => ProgressForm.Start(caption, text, job, canCancel, onFinished, owner);

        /// <summary>
        /// Grid lines at a round step (1, 2 or 5 times a power of ten, about 8 per axis) across the area
        /// x0..x1 / y0..y1 with the values written at the left and bottom, in the settings' colours and style.
        /// </summary>
        public static void drawGrid(GraphicsWrapper g, double x0, double y0, double x1, double y1, GridSettings s)
        {
            if (s.lineStyle == GridSettings.LineStyle.none) return;
            var pen = g.CreatePen(s.lineColor);
            if (s.lineStyle == GridSettings.LineStyle.dots) pen.LineDashStyle = DashStyle.Dot;
            var brush = g.CreateBrush(s.textColor);
            var font = g.CreateFont("Arial", 8);
            double xmin = Math.Min(x0, x1), xmax = Math.Max(x0, x1), ymin = Math.Min(y0, y1), ymax = Math.Max(y0, y1);
            Func<double, double> step = range =>
            {
                double raw = range / 8, p = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / p;
                return (f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10) * p;
            };
            Func<double, double, double, double> toPx = (v, a, b) => (v - a) / (b - a);
            if (xmax > xmin)
            {
                double dx = step(xmax - xmin);
                for (double x = Math.Ceiling(xmin / dx) * dx; x <= xmax; x += dx)
                {
                    double px = toPx(x, xmin, xmax) * g.Width;
                    g.DrawLine(pen, px, 0, px, g.Height);
                    g.DrawString(Format(x), font, brush, px, g.Height, 1, 2);
                }
            }
            if (ymax > ymin)
            {
                double dy = step(ymax - ymin);
                for (double y = Math.Ceiling(ymin / dy) * dy; y <= ymax; y += dy)
                {
                    double py = toPx(y, y0, y1) * g.Height;
                    g.DrawLine(pen, 0, py, g.Width, py);
                    g.DrawString(Format(y), font, brush, 0, py, 0, 1);
                }
            }
        }
    }
}
