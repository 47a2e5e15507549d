/*
 * Checks FileUtilities.IsAsciiFile on temp files with known content and on a missing path, where
 * the silent flag decides between throwing and returning false.
 */
using System;
using System.IO;
using Xunit;
using Alvetro.Common.FileUtilities;

namespace Tests.FileUtilitiesPart
{
    public class FileUtilitiesTests
    {
        [Fact]
        public void IsAsciiFile_TellsTextFromBinary()
        {
            string text = Path.GetTempFileName(), binary = Path.GetTempFileName();
            try
            {
                // The text file holds only digits, spaces, dots, minus signs and CR LF line
                // breaks.
                File.WriteAllText(text, "1000.0 2000.0 -12.5\r\n1001.0 2001.0 -12.7\r\n");
                var bytes = new byte[256];
                // The binary file holds every byte value from 0 to 255, including control bytes
                // and bytes above 127.
                for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)i;
                File.WriteAllBytes(binary, bytes);

                Assert.True(FileUtilities.IsAsciiFile(text));
                Assert.False(FileUtilities.IsAsciiFile(binary));
            }
            finally { File.Delete(text); File.Delete(binary); }
        }

        [Fact]
        public void IsAsciiFile_MissingFile_ThrowsUnlessSilent()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xyz");
            Assert.Throws<ArgumentException>(() => FileUtilities.IsAsciiFile(missing));
            // With silent set, the missing file gives false instead of an ArgumentException.
            Assert.False(FileUtilities.IsAsciiFile(missing, silent: true));
        }
    }
}
