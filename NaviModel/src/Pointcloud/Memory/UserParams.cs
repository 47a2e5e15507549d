using CaltaTec;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>The colour tables the point colouring passes share.</summary>
    public static class UserParams
    {
        /// <summary>
        /// GLParameters' 256-colour rainbow, one row per colour with its channels in blue, green, red order (the
        /// vertex colour packing reads [i, 2] as red).
        /// </summary>
        public static readonly byte[,] rainbow = bgr(GLParameters.calcRainbowPalette(256));

        private static byte[,] bgr(byte[][] rgb)
        {
            var table = new byte[rgb.Length, 3];
            for (int i = 0; i < rgb.Length; i++)
            {
                table[i, 0] = rgb[i][2];
                table[i, 1] = rgb[i][1];
                table[i, 2] = rgb[i][0];
            }
            return table;
        }
    }
}
