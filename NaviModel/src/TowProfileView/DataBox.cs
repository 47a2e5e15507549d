/*
 * Tracks the axis-aligned bounding box of points added one coordinate at a time. X and Y are
 * widened independently, so each axis can be valid without the other.
 */
namespace NaviModel.TowProfileView
{
    class databox
    {
        /// <summary>
        /// Min starts at the largest double and max at the smallest, so the first added value
        /// replaces both. Until then the box counts as invalid, and `width` and `height` are
        /// negative.
        /// </summary>
        public double xmin = double.MaxValue;
        public double xmax = double.MinValue;
        public double ymin = double.MaxValue;
        public double ymax = double.MinValue;
        public double width { get { return xmax - xmin; } }
        public double height { get { return ymax - ymin; } }
        public double centerx { get { return (xmin + xmax) * 0.5; } }
        public double centery { get { return (ymin + ymax) * 0.5; } }
        /// <summary>
        /// Valid once at least one x has been added; `validy` is the same for y.
        /// </summary>
        public bool   validx  { get { return xmin != double.MaxValue && xmax != double.MinValue;  } }
        public bool   validy  { get { return ymin != double.MaxValue && ymax != double.MinValue;  } }
        public void addx(double kp)   { if (kp < xmin)     xmin = kp;     if (kp > xmax)     xmax = kp; }
        public void addy(double y_m)   { if (y_m < ymin)     ymin = y_m;     if (y_m > ymax)     ymax = y_m; }
        /// <summary>
        /// Bounds are inclusive. On an empty axis nothing is contained, because min is greater than
        /// max.
        /// </summary>
        public bool containsx(double x)   { return xmin <= x && x <= xmax; }
        public bool containsy(double y)   { return ymin <= y && y <= ymax; }

        public databox clone() { return new databox() { xmin = xmin, xmax = xmax, ymin = ymin, ymax = ymax }; }
    }


}
