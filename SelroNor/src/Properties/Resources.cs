/*
 * Builds the small images shown beside message-box steps. Each read makes a new Image: the tick is
 * drawn afresh on a 32x32 bitmap, and the question and warning images are converted from the
 * system icons.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SelroNor.Properties
{
    /// <summary>The message-box images forms show beside their steps: done (a green tick), current (?) and not done (!).</summary>
    public static class Resources
    {
        public static Image mb_check
        {
            get
            {
                var bm = new Bitmap(32, 32);
                using (var g = Graphics.FromImage(bm))
                using (var pen = new Pen(Color.ForestGreen, 5) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The three points form the tick: a short stroke down-right from (6,17) to
                    // (13,24), then a long stroke up to (26,8). Round caps and joins soften the
                    // corner.
                    g.DrawLines(pen, new[] { new Point(6, 17), new Point(13, 24), new Point(26, 8) });
                }
                return bm;
            }
        }

        public static Image mb_question => SystemIcons.Question.ToBitmap();

        public static Image mb_warning => SystemIcons.Warning.ToBitmap();
    }
}
