using System;

namespace NaviModel.Pictures
{
    /// <summary>A size in pixels.</summary>
    public struct ESize
    {
        public int Width, Height;

        public ESize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>The size scaled, keeping the aspect ratio, so that its longer side is maxSide.</summary>
        public static ESize GetSizeOfImageAfterResize(ESize size, int maxSide)
        {
            double f = (double)maxSide / Math.Max(size.Width, size.Height);
            return new ESize((int)Math.Round(size.Width * f), (int)Math.Round(size.Height * f));
        }
    }
}
