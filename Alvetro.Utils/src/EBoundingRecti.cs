namespace Alvetro.Utils
{
    /// <summary>
    /// Integer bounding rectangle of the pixels added; w and h count pixels (0 while empty).
    /// </summary>
    public class EBoundingRecti
    {
        public int xmin = int.MaxValue, ymin = int.MaxValue, xmax = int.MinValue, ymax = int.MinValue;

        public bool IsEmpty { get { return xmax < xmin; } }
        public int w { get { return IsEmpty ? 0 : xmax - xmin + 1; } }
        public int h { get { return IsEmpty ? 0 : ymax - ymin + 1; } }

        public void Add(int x, int y)
        {
            if (x < xmin) xmin = x;
            if (x > xmax) xmax = x;
            if (y < ymin) ymin = y;
            if (y > ymax) ymax = y;
        }
    }
}
