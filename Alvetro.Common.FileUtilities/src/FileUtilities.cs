/*
 * Classifies a file as text by reading at most its first 1000 bytes and checking what share of the
 * non-zero bytes are tab, line feed, carriage return or printable ASCII.
 */
using System;
using System.IO;

namespace Alvetro.Common.FileUtilities
{
    public static class FileUtilities
    {
        /// <summary>
        /// https://stackoverflow.com/questions/3272778/check-if-file-is-ascii-text
        /// Check if file is ASCII
        /// </summary>
        public static bool IsAsciiFile(string sFile, bool silent = false)
        {
            byte[] buf = new byte[1000];
            int returned = 0;
            int control;
            int count;
            try
            {
                FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                // Only the count this one Read returns is examined.
                returned = br.Read(buf, 0, 1000);
                br.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                // With silent set, any open or read failure gives false instead of an
                // ArgumentException wrapping the cause.
                if (!silent)
                    throw new ArgumentException("Is Ascii failed", ex);
                return false;
            }
            if (returned > 0)
            {
                control = 0; count = 0;
                for (int i = 0; i < returned; i++)
                {
                    // Zero bytes count neither as text nor as other bytes.
                    if (buf[i] != 0)
                    {
                        count++;
                        if (buf[i] == 9 || buf[i] == 10 || buf[i] == 13 ||
                                (32 <= buf[i] && buf[i] <= 126))
                            control++;
                    }
                }
                if (count == 0)
                    return false;
                else
                {
                    // Integer division truncates: 96 of 100 gives 96, true; 95 of 100 gives false.
                    if ((100 * control / count) > 95) // 95% text character...
                        return true;
                    else
                        return false;
                }
            }
            // An empty file returns false.
            return false;
        }
    }
}
