/*
 * Every property calls blank on each get and returns a new transparent 32-bit ARGB bitmap of a
 * fixed size. Repeated reads therefore give distinct objects, each owned by its caller, and
 * bulletListIcon wraps a fresh 16×16 one as an icon through its native handle.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Alvetro.Utils.Properties
{
    /// <summary>
    /// The library's images. The art is not in the sources, so each is a blank (transparent)
    /// placeholder of the size the callers draw it at.
    /// </summary>
    public static partial class Resources
    {
        private static Bitmap blank(int w, int h)
        {
            var bm = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            // Clearing to Transparent gives every pixel zero alpha, so the image draws as nothing
            // over any background.
            using (var g = Graphics.FromImage(bm)) g.Clear(Color.Transparent);
            return bm;
        }

        public static Bitmap information { get { return blank(32, 32); } }
        public static Bitmap question { get { return blank(32, 32); } }
        public static Bitmap warning { get { return blank(32, 32); } }
        public static Bitmap error { get { return blank(32, 32); } }
        public static Bitmap check { get { return blank(32, 32); } }
        public static Bitmap locked { get { return blank(32, 32); } }
        public static Bitmap delete { get { return blank(32, 32); } }
        public static Bitmap filtersearch { get { return blank(16, 16); } }
        public static Bitmap filterdelete { get { return blank(16, 16); } }
        public static Bitmap Frontpagewave { get { return blank(595, 200); } }
        public static Bitmap Trimble_Powered_Logo { get { return blank(150, 57); } }
        public static Bitmap Logo_150x57 { get { return blank(150, 57); } }
        public static Icon bulletListIcon { get { return Icon.FromHandle(blank(16, 16).GetHicon()); } }
    }
}
