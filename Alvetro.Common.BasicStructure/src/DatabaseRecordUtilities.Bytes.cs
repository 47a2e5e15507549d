namespace Alvetro.Common.BasicStructure
{
    public static partial class DatabaseRecordUtilities
    {
        /// <summary>
        /// The 24 bytes of x, y, z in native byte order (the input GetUniqueID hashes).
        /// </summary>
        private unsafe static byte[] ConvertDoublesToBytesUnsafe(double x, double y, double z)
        {
            byte[] bytes = new byte[3 * sizeof(double)];
            fixed (byte* fixed_bytes = bytes)
            {
                double* d = (double*)fixed_bytes;
                d[0] = x;
                d[1] = y;
                d[2] = z;
            }
            return bytes;
        }
    }
}
