/*
 * Checks that PhotogrammetryStreamHandler splits a file into pieces of at most four million bytes.
 * It also checks that the Alembic wrappers notice a missing file on their own: the reader returns
 * null and logs one line, and the writer throws FileNotFoundException.
 */
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using PhotogrammetryUtils;
using PhotogrammetryUtils.Alembic;
using Xunit;

namespace Tests.PhotogrammetryUtilsPart
{
    public class StreamAndAlembicTests
    {
        [Fact]
        public void StreamHandler_SplitsAFileIntoPiecesOfFourMillionBytes()
        {
            string file = Path.GetTempFileName();
            try
            {
                // 8,000,001 bytes make two full pieces of 4,000,000 and one of 1 byte; setting
                // that last byte to 42 shows the final piece comes from the end of the file.
                var data = new byte[8000001];
                data[8000000] = 42;
                File.WriteAllBytes(file, data);
                var handler = new PhotogrammetryStreamHandler(file);

                Assert.Equal(3, handler.GetTheNumberOfPiecesTheFileHasToBeSent());
                Assert.Equal(new[] { 4000000, 4000000, 1 }, handler.GetChunks().Select(c => c.Length));
                Assert.Equal(new byte[] { 42 }, handler.GetChunk(3));
                // Piece numbers start at 1, and index 0 yields an empty array.
                Assert.Empty(handler.GetChunk(0));
                // An empty path yields no pieces rather than an exception.
                Assert.Empty(new PhotogrammetryStreamHandler("").GetChunks());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Alembic_MissingFiles_AreReportedBeforeTheNativeReader()
        {
            // Installed so that the reader's log line lands in platform.Log, where Single proves
            // it is the only one.
            var platform = FakeToolPlatform.Install();
            string missing = Path.Combine(Path.GetTempPath(), "no_such_file.abc");

            Assert.Null(AlembicUtil.ReadPointCloudFromAlembicFileWrapper(missing));
            Assert.StartsWith("Unable to locate Alembic file (.abc).", platform.Log.Single());
            Assert.Throws<FileNotFoundException>(() => AlembicUtil.WriteAlembicFileWithGeoTransformationWrapper(missing, missing + "2", new SE3.TF()));
        }
    }
}
