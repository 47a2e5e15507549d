/*
 * Checks that CADLoader.ReadFile reports failure through its return value and through
 * CADInfo.errors, using temp files that hold only a short fixed byte sequence. The .dwg case shows
 * which CADInfo fields are filled in before reading fails. The .DGN case shows that an upper-case
 * extension is still recognised and produces its own error about a missing module.
 */
using System.IO;
using CADManager;
using Xunit;

namespace Tests.CADManager
{
    public class CADLoaderTests
    {
        private static string TempFile(string extension)
        {
            string fn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllBytes(fn, new byte[] { 0x41, 0x43, 0x31, 0x30, 0x33, 0x32, 0, 0 });
            return fn;
        }

        [Fact]
        public void ReadFile_UnreadableDrawing_ReturnsFalseWithTheReadError()
        {
            string fn = TempFile(".dwg");
            var info = new CADInfo();
            try
            {
                bool ok = CADLoader.ReadFile(fn, info, 36, false, new CADLoader.ImportScale());

                Assert.False(ok);
                Assert.Equal(fn, info.filePath);
                // angle_increment is pi divided by the count passed in, so 36 gives pi/36 (5
                // degrees), compared to 12 decimal places.
                Assert.Equal(System.Math.PI / 36, info.angle_increment, 12);
                Assert.Single(info.errors);
                Assert.Contains(fn, info.errors[0]);
                Assert.Empty(info.layers);
            }
            finally { File.Delete(fn); }
        }

        [Fact]
        public void ReadFile_DgnWithoutImportModule_ReportsTheMissingModule()
        {
            string fn = TempFile(".DGN");
            var info = new CADInfo();
            try
            {
                Assert.False(CADLoader.ReadFile(fn, info, 36, true, new CADLoader.ImportScale(2, 3)));
                Assert.Equal(new[] { "TD_DgnImport.tx module is missing." }, info.errors);
            }
            finally { File.Delete(fn); }
        }
    }
}
