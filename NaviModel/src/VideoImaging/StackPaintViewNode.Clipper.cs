namespace NaviModel.VideoImaging
{
    public partial class StackPaintViewNode
    {
        /// <summary>
        /// A rectangle x, y, w, h placed in a pixel space of width x height (an image or a plot
        /// area), whose bounds are 0..width and 0..height.
        /// </summary>
        public class ImageRect
        {
            public double x, y, w, h, width, height;

            public ImageRect(double x, double y, double w, double h, double width, double height)
            {
                this.x = x;
                this.y = y;
                this.w = w;
                this.h = h;
                this.width = width;
                this.height = height;
            }

            public ImageRect offset(double dx, double dy)
            {
                return new ImageRect(x + dx, y + dy, w, h, width, height);
            }
        }

        public class Span
        {
            public double x0, x1, y0, y1;
        }

        /// <summary>
        /// Maps the source rect onto the destination rect and clips both to their pixel spaces: ss
        /// is the part of the source that is drawn, dd where it lands.
        /// </summary>
        public class clipper
        {
            private readonly ImageRect s, d;
            public Span ss = new Span();
            public Span dd = new Span();

            public clipper(ImageRect source, ImageRect destination)
            {
                s = source;
                d = destination;
            }

            /// <summary>
            /// Returns false when nothing is left to draw.
            /// </summary>
            public bool clip()
            {
                // Fractions t0..t1 of the rects that lie inside both pixel spaces.
                double tx0 = System.Math.Max(0, System.Math.Max(-s.x / s.w, -d.x / d.w));
                double tx1 = System.Math.Min(1, System.Math.Min((s.width - s.x) / s.w, (d.width - d.x) / d.w));
                double ty0 = System.Math.Max(0, System.Math.Max(-s.y / s.h, -d.y / d.h));
                double ty1 = System.Math.Min(1, System.Math.Min((s.height - s.y) / s.h, (d.height - d.y) / d.h));
                ss.x0 = s.x + tx0 * s.w; ss.x1 = s.x + tx1 * s.w;
                ss.y0 = s.y + ty0 * s.h; ss.y1 = s.y + ty1 * s.h;
                dd.x0 = d.x + tx0 * d.w; dd.x1 = d.x + tx1 * d.w;
                dd.y0 = d.y + ty0 * d.h; dd.y1 = d.y + ty1 * d.h;
                return tx1 > tx0 && ty1 > ty0;
            }
        }
    }
}
