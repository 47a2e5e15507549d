/*
 * Runs a fixed set of cases through clipper.clip() by shifting one of two identical ImageRect
 * values with offset, and folds every outcome into one boolean. The unshifted pair must clip.
 * Shifts of -10 or 100 along either axis must not. Shifts of ±5 and 95 must clip and leave exact
 * expected bounds in ss and dd.
 */
using static NaviModel.VideoImaging.StackPaintViewNode;

namespace NaviModel.VideoImaging
{
    public class ImagingClipperQuickTest
    {
        /// <summary>
        /// Returns true only if every case matches. The non-short-circuit &amp;= still evaluates
        /// each later case after one fails.
        /// </summary>
        public static bool clip()
        {
            bool ok = true;
            ImageRect img = new ImageRect(0, 0,10, 10, 100, 100);
            ImageRect plot = new ImageRect(0, 0, 10,10, 100, 100);
            clipper clip;

            clip = new clipper(img, plot);
            ok &= clip.clip();

            // Shifting img by -10 or by 100 along one axis is expected to make clip() return
            // false.
            clip = new clipper(img.offset(-10,0), plot);
            ok &= !clip.clip();

            clip = new clipper(img.offset(0,-10), plot);
            ok &= !clip.clip();

            clip = new clipper(img.offset(100, 0), plot);
            ok &= !clip.clip();

            clip = new clipper(img.offset(0, 100), plot);
            ok &= !clip.clip();

            clip = new clipper(img.offset(-5, -5), plot);
            // A -5,-5 shift expects ss to span 0..5 and dd to span 5..10 on both axes.
            ok &= clip.clip() && clip.ss.x0 == 0 && clip.ss.x1 == 5 && clip.ss.y0 == 0 && clip.ss.y1 == 5 && clip.dd.x0 == 5 && clip.dd.x1 == 10 && clip.dd.y0 == 5 && clip.dd.y1 == 10;

            clip = new clipper(img.offset(95, -5), plot);
            ok &= clip.clip() && clip.ss.x0 == 95 && clip.ss.x1 == 100 && clip.ss.y0 == 0 && clip.ss.y1 == 5 && clip.dd.x0 == 0 && clip.dd.x1 == 5 && clip.dd.y0 == 5 && clip.dd.y1 == 10;

            clip = new clipper(img.offset(95, 95), plot);
            ok &= clip.clip() && clip.ss.x0 == 95 && clip.ss.x1 == 100 && clip.ss.y0 == 95 && clip.ss.y1 == 100 && clip.dd.x0 == 0 && clip.dd.x1 == 5 && clip.dd.y0 == 0 && clip.dd.y1 == 5;

            clip = new clipper(img.offset(-5, 95), plot);
            ok &= clip.clip() && clip.ss.x0 == 0 && clip.ss.x1 == 5 && clip.ss.y0 == 95 && clip.ss.y1 == 100 && clip.dd.x0 == 5 && clip.dd.x1 == 10 && clip.dd.y0 == 0 && clip.dd.y1 == 5;

            // This case shifts plot instead of img, and the expected ss and dd x bounds swap
            // compared with the img.offset(95, ...) cases.
            clip = new clipper(img, plot.offset(95, 0));
            ok &= clip.clip() && clip.ss.x0 == 0 && clip.ss.x1 == 5 && clip.ss.y0 == 0 && clip.ss.y1 == 10 && clip.dd.x0 == 95 && clip.dd.x1 == 100 && clip.dd.y0 == 0 && clip.dd.y1 == 10;

            return ok;
        }

    }
}
