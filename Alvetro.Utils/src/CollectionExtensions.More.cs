/*
 * Extension methods for strings, dictionaries, file dialogs, point lists, colours and bitmaps;
 * many simply pass their arguments on to EUtil, EFile, Geometry or LocalGeometry, and the rest
 * compute their result here. The two ParseWithXYUnit overloads chain: the int form parses through
 * the double form and rounds the result. The button image effects share withMatrix, which redraws
 * a bitmap through a GDI+ colour matrix into a new bitmap of the same size. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    // Extension forms the program calls on strings, collections, colours and bitmaps.
    public static partial class CollectionExtensions
    {
        // ---- strings ----
        public static bool EqualsIgnoreCase(this string s, string t) => string.Equals(s, t, StringComparison.OrdinalIgnoreCase);
        public static bool ContainsIgnoreCase(this string s, string t) => s.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0;
        public static bool EndsWithIgnoreCase(this string s, string t) => s.EndsWith(t, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Unlike the IgnoreCase helpers, this match is case-sensitive:
        /// "plan.nmc".RemoveEnding(".nmc") gives "plan", but "plan.NMC" is returned unchanged.
        /// </summary>
        public static string RemoveEnding(this string s, string ending) => s.EndsWith(ending) ? s.Substring(0, s.Length - ending.Length) : s;
        /// <summary>The file name with the extension (".nmc", "nmc" or "*.nmc") added unless it already ends with it.</summary>
        public static string ensureExtension(this string fn, string ext) => EUtil.ensureExtension(fn, ext);
        public static string leftAlign(this string s, int width) => EUtil.leftAlign(s, width);
        public static StreamWriter writeFile(this string fn) => EFile.writeFile(fn);
        public static void showFileReadyMessage(this string fn, string task) => EUtil.showFileReadyMessage(fn, task);
        public static string getUniqueFilename(this string fn, Func<string, bool> exists) => EUtil.getUniqueFilename(fn, exists);
        public static DateTime parseTimeForgiving(this string s) => EUtil.parseTimeForgiving(s);
        public static string GetLegalFileName(this string s) => EUtil.GetLegalFileName(s);
        public static bool Parse(this string s, ref double d, double scale) => EUtil.Parse(s, ref d, scale);
        public static void OpenFolder(this string folder) => EUtil.OpenFolder(folder);

        /// <summary>Reads a length in the project's XY unit into metres times scale (100 gives cm); false if not a number.</summary>
        public static bool ParseWithXYUnit(this string s, ref int value, double scale)
        {
            // The double overload writes its ref only on success, so a failed parse leaves value
            // as it was. On success, 1.234 m with scale 100 gives 123.4, rounded to 123.
            double d = value;
            if (!s.ParseWithXYUnit(ref d, scale)) return false;
            value = (int)Math.Round(d);
            return true;
        }

        public static bool ParseWithXYUnit(this string s, ref double value, double scale)
        {
            double d = 0;
            // Parsing with scale 1.0 lets GlobalUnitScheme do the unit conversion, and the
            // caller's scale is applied once, afterwards.
            if (!EUtil.Parse(s, ref d, 1.0)) return false;
            value = GlobalUnitScheme.GetXYValueInMeter(d) * scale;
            return true;
        }

        /// <summary>The image in the file, read without keeping the file locked; null when it can't be read.</summary>
        public static Bitmap ImageFromFile(this string fn)
        {
            // The bytes are read into memory, so the file is closed at once. The new Bitmap copy
            // makes the result independent of the stream, which is disposed on return.
            try { using (var ms = new MemoryStream(File.ReadAllBytes(fn))) return new Bitmap(Image.FromStream(ms)); }
            catch (Exception e) { ECrashLog.sLogMessage("ImageFromFile " + fn + ": " + e.Message); return null; }
        }

        /// <summary>The type of the full name in any loaded assembly; null when none has it.</summary>
        public static Type GetTypeFrom(this string fullName)
        {
            // Type.GetType with a name that is not assembly-qualified only looks in the calling
            // assembly and the core library. The fallback searches every loaded assembly and takes
            // the first match in load order.
            return Type.GetType(fullName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        // ---- collections ----
        /// <summary>The value for the key, added as a new one when missing.</summary>
        public static V GetAlwaysValue<K, V>(this Dictionary<K, V> d, K key) where V : new()
        {
            // A missing key gets a new V stored in the dictionary. The caller receives that same
            // instance, so for reference types its changes persist in the dictionary.
            if (!d.TryGetValue(key, out V v)) d[key] = v = new V();
            return v;
        }

        /// <summary>
        /// Zip stops at the shorter sequence, so extra items of the longer one are dropped.
        /// </summary>
        public static IEnumerable<Tuple<A, B>> PairWith<A, B>(this IEnumerable<A> a, IEnumerable<B> b) => a.Zip(b, Tuple.Create);

        /// <summary>Combines a hash with another (order matters).</summary>
        public static int xorWithHash(this int h, int other) => unchecked(h * 397) ^ other;

        public static void AddFilter(this FileDialog d, string name, string pattern)
        {
            // Name "Images" with pattern "*.png" gives "Images (*.png)|*.png". It is joined to any
            // existing filter with "|", so each call adds one more choice to the dialog.
            string f = name + " (" + pattern + ")|" + pattern;
            d.Filter = string.IsNullOrEmpty(d.Filter) ? f : d.Filter + "|" + f;
        }

        // ---- point lists (the geometry library's functions in extension form) ----
        public static List<EVector3D> remove_doublets(this IList<EVector3D> v, double equaldistance, bool horizontal) => LocalGeometry.remove_doublets(v, equaldistance, horizontal);
        public static double calculateLength(this List<EVector3D> v, bool horizontal = false) => Geometry.calculateLength(v, horizontal);
        public static List<T> reverse<T>(this List<T> v) => Geometry.reverse(v);
        public static List<EVector3D> offset(this List<EVector3D> v, double dx, double dy, double dz) => Geometry.offset(v, dx, dy, dz);
        public static List<EVector3D> scale(this List<EVector3D> v, double k) => Geometry.scale(v, k);
        public static EVector3D calcAverage(this List<EVector3D> v) => Geometry.calcAverage(v);
        public static List<EVector2D> createCrossProfileWithCenter(this List<EVector2D> profile) => Geometry.createCrossProfileWithCenter(profile);
        public static List<EVector3D> SimplifyPolyline(this List<EVector3D> v, double radius) => Geometry.SimplifyPolyline(v, radius);

        // ---- colours ----
        public static string FormatColor(this Color c) => EUtil.FormatColor(c);
        /// <summary>Moved toward white by f (0 keeps the colour, 1 gives white).</summary>
        public static Color Brighten(this Color c, double f)
        {
            // f is clamped to 0..1 and alpha is kept. For R=100 and f=0.5: 100+155*0.5=177.5,
            // which rounds to 178.
            Func<int, int> b = v => (int)Math.Round(v + (255 - v) * Math.Max(0, Math.Min(1, f)));
            return Color.FromArgb(c.A, b(c.R), b(c.G), b(c.B));
        }
        /// <summary>boostColor applied n times.</summary>
        public static Color Boost(this Color c, int n)
        {
            // When n is 0 or less, the colour is returned unchanged.
            for (int i = 0; i < n; i++) c = EUtil.boostColor(c);
            return c;
        }

        // ---- bitmaps ----
        public static Bitmap resizeImage(this Bitmap bm, int width, int height) => EUtil.resizeImage(bm, width, height);
        public static Bitmap scalePixels(this Bitmap bm, Color scale) => EUtil.scalePixels(bm, scale);
        /// <summary>
        /// The clone keeps the source's pixel format.
        /// </summary>
        public static Bitmap subImage(this Bitmap bm, int x, int y, int w, int h) => bm.Clone(new Rectangle(x, y, w, h), bm.PixelFormat);
        public static Image Crop(this Image im, Point topLeft, int w, int h)
        {
            // The new bitmap starts transparent, so any part of the source rectangle outside the
            // image stays transparent.
            var res = new Bitmap(w, h);
            using (var g = Graphics.FromImage(res)) g.DrawImage(im, new Rectangle(0, 0, w, h), new Rectangle(topLeft.X, topLeft.Y, w, h), GraphicsUnit.Pixel);
            return res;
        }

        private static Bitmap withMatrix(Bitmap bm, ColorMatrix cm)
        {
            // The source bitmap is not changed; the colour matrix only affects how it is drawn
            // into the new one.
            var res = new Bitmap(bm.Width, bm.Height);
            using (var g = Graphics.FromImage(res))
            using (var ia = new ImageAttributes())
            {
                ia.SetColorMatrix(cm);
                g.DrawImage(bm, new Rectangle(0, 0, bm.Width, bm.Height), 0, 0, bm.Width, bm.Height, GraphicsUnit.Pixel, ia);
            }
            return res;
        }

        /// <summary>A toolbar button's image under the mouse: lighter, or darker while pressed.</summary>
        public static Bitmap createButtonImageHover(this Bitmap bm, bool pressed)
        {
            // The fifth row of a ColorMatrix is the translation row. Adding d to R, G and B on a
            // 0..1 scale shifts each channel by about 38 of 255, up or down.
            float d = pressed ? -0.15f : 0.15f;
            return withMatrix(bm, new ColorMatrix(new[] { new float[] { 1, 0, 0, 0, 0 }, new float[] { 0, 1, 0, 0, 0 }, new float[] { 0, 0, 1, 0, 0 }, new float[] { 0, 0, 0, 1, 0 }, new float[] { d, d, d, 0, 1 } }));
        }

        /// <summary>A disabled button's image: grey and half transparent.</summary>
        public static Bitmap createButtonImageDisabled(this Bitmap bm)
        {
            // Rows are input channels and columns are outputs, so every output channel becomes
            // 0.3R+0.59G+0.11B; pure red becomes grey 76. Alpha is multiplied by 0.5.
            float r = 0.3f, g = 0.59f, b = 0.11f;
            return withMatrix(bm, new ColorMatrix(new[] { new[] { r, r, r, 0, 0 }, new[] { g, g, g, 0, 0 }, new[] { b, b, b, 0, 0 }, new float[] { 0, 0, 0, 0.5f, 0 }, new float[] { 0, 0, 0, 0, 1 } }));
        }

        /// <summary>The bitmap as a WPF image source (for WPF views).</summary>
        public static System.Windows.Media.ImageSource ConvertBitmap(this Bitmap bm)
        {
            var ms = new MemoryStream();
            bm.Save(ms, ImageFormat.Png);
            // Save leaves the stream at its end. Without the rewind, the decoder would find no
            // data.
            ms.Position = 0;
            var bi = new System.Windows.Media.Imaging.BitmapImage();
            // OnLoad makes the BitmapImage decode the whole PNG during EndInit, so the image does
            // not need to read from the stream afterwards.
            bi.BeginInit(); bi.StreamSource = ms; bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; bi.EndInit();
            return bi;
        }
    }
}
