using EOpenCL.OpenCL;
using Xunit;

namespace Tests.EOpenCLTests
{
    /// <summary>The Convolute kernel run on the machine's OpenCL device (pocl on the CPU here).</summary>
    public class ConvolutionTests
    {
        // 1 2 3 / 4 5 6 / 7 8 9
        private static readonly float[] Image = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        private static EOpenCLImageProcessingEngine Engine()
        {
            var engine = new EOpenCLImageProcessingEngine();
            Assert.True(engine.SetupCalculation(0, "Convolute"), engine._Errormessage);
            return engine;
        }

        [Fact]
        public void BoxFilterWithZeroBorderSumsTheNeighbours()
        {
            var engine = Engine();
            var box = new float[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            var result = engine.Convolve(Image, box, 3, 3, 3, 1, EOpenCLImageProcessingEngine.ConvolutionMode.Constant);
            engine.Release();
            // corner 1+2+4+5, edge 1+2+3+4+5+6, centre all nine, last corner 5+6+8+9
            Assert.Equal(new float[] { 12, 21, 16, 27, 45, 33, 24, 39, 28 }, result);
        }

        [Fact]
        public void FilterIsFlippedAndEdgesReflect()
        {
            var engine = Engine();
            // A single tap top-left: after the flip each pixel takes its lower-right neighbour,
            // which past the edge is the edge pixel itself (reflection).
            var tap = new float[] { 1, 0, 0, 0, 0, 0, 0, 0, 0 };
            var result = engine.Convolve(Image, tap, 3, 3, 3, 1);
            Assert.Equal(new float[] { 5, 6, 6, 8, 9, 9, 8, 9, 9 }, result);
            // Valid: only pixels whose whole window is inside the image get a value.
            result = engine.Convolve(Image, tap, 3, 3, 3, 1, EOpenCLImageProcessingEngine.ConvolutionMode.Valid);
            engine.Release();
            Assert.Equal(new float[] { 0, 0, 0, 0, 9, 0, 0, 0, 0 }, result);
        }

        [Fact]
        public void ChannelsAreFilteredApart()
        {
            var engine = Engine();
            // two channels per pixel in a 3x1 image, nearest edge mode, filter side 3 with only the middle row set
            var image = new float[] { 1, 10, 2, 20, 3, 30 };
            var filter = new float[] { 0, 0, 0, 1, 1, 1, 0, 0, 0 };
            var result = engine.Convolve(image, filter, 3, 1, 3, 2, EOpenCLImageProcessingEngine.ConvolutionMode.Nearest);
            engine.Release();
            Assert.Equal(new float[] { 4, 40, 6, 60, 8, 80 }, result);
        }

        [Fact]
        public void DevicesAreListedAndOnlyKnownVendorsAreChosen()
        {
            var engine = new EOpenCLImageProcessingEngine();
            var device = engine.PlatformAndDeviceList[0].DeviceInformationList[0];
            Assert.True(device.DeviceAvailable && device.DeviceCompilerAvailable);
            Assert.True(device.MaxComputeUnits > 0 && device.GlobalMemSize > 0);
            // the names keep the library's terminating NUL
            Assert.EndsWith("\0", engine.PlatformAndDeviceList[0].PlatformName);
            // pocl ("Portable Computing Language") is none of nvidia, amd, intel
            Assert.Null(engine.ActiveDevice);
        }

        [Fact]
        public void UnknownKernelIsLoggedAndForcesANewContext()
        {
            var engine = new EOpenCLImageProcessingEngine();
            // No such resource: the empty program builds, the kernel cannot be made; the error is
            // remembered and the next setup rebuilds the context.
            engine.SetupCalculation(0, "NoSuchKernel");
            Assert.Contains("CreateKernel", engine._Errormessage);
            Assert.True(engine.rebuildContext);
            Assert.True(engine.SetupCalculation(0, "Convolute"));
            Assert.False(engine.rebuildContext);
        }
    }
}
