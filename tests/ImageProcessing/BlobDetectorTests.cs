using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using ImageProcessing.Detectors;
using ImageProcessing.Utils;
using Xunit;

namespace Tests.ImageProcessingTests
{
    public class BlobDetectorTests
    {
        private const int W = 64, H = 56;
        // (row, column) of the four bright discs: the corners of a 24 x 30 pixel rectangle
        private static readonly (int row, int col)[] Corners = { (14, 16), (14, 46), (38, 16), (38, 46) };

        /// <summary>A black BGR frame with white discs of radius 3 at the given centres.</summary>
        private static byte[] Frame(IEnumerable<(int row, int col)> centres)
        {
            var image = new byte[W * H * 3];
            foreach (var (row, col) in centres)
                for (int r = row - 3; r <= row + 3; r++)
                    for (int c = col - 3; c <= col + 3; c++)
                        if ((r - row) * (r - row) + (c - col) * (c - col) <= 9)
                            for (int k = 0; k < 3; k++)
                                image[(r * W + c) * 3 + k] = 255;
            return image;
        }

        private static void AssertAtCorners(IEnumerable<PeakDetection> peaks)
        {
            var found = peaks.Select(p => (p.X, p.Y)).OrderBy(p => p).ToList();
            Assert.Equal(Corners.Length, found.Count);
            for (int i = 0; i < Corners.Length; i++)
            {
                Assert.InRange(found[i].X, Corners[i].row - 1, Corners[i].row + 1);
                Assert.InRange(found[i].Y, Corners[i].col - 1, Corners[i].col + 1);
            }
        }

        [Fact]
        public void FourBlobsMakeTheRectangleCandidate()
        {
            using (var detector = new BlobDetector())
            {
                // OpenCL is found (pocl on the CPU here), so the frame goes through the blob kernel.
                Assert.True(detector.useOpenCL);
                var candidate = detector.Detect(Frame(Corners), W, H);
                Assert.NotNull(candidate);
                AssertAtCorners(detector.GetPeaks());
                AssertAtCorners(candidate.points);
                Assert.All(detector.GetPeaks(), p => Assert.InRange(p.Radius, 2, 5));
                // A second frame soon after is searched only around the predicted corners, in a
                // cropped image, and its peaks are moved back to full-image positions.
                var tracked = detector.Detect(Frame(Corners), W, H);
                Assert.NotNull(detector.GetROIs());
                Assert.NotNull(tracked);
                AssertAtCorners(tracked.points);
            }
        }

        [Fact]
        public void CpuPathFindsTheSameBlobs()
        {
            using (var detector = new BlobDetector { useOpenCL = false })
            {
                Assert.NotNull(detector.Detect(Frame(Corners), W, H));
                AssertAtCorners(detector.GetPeaks());
            }
        }

        [Fact]
        public void NoBlobNoCandidate()
        {
            using (var detector = new BlobDetector())
            {
                Assert.Null(detector.Detect(null, W, H));
                Assert.Null(detector.Detect(Frame(new (int, int)[0]), W, H));
                Assert.Empty(detector.GetPeaks());
                // a single blob is found but makes no rectangle
                Assert.Null(detector.Detect(Frame(Corners.Take(1)), W, H));
                Assert.Single(detector.GetPeaks());
            }
        }

        [Fact]
        public void SonarObjectIsPlacedInTheWorld()
        {
            // 100 range lines over 10 m, 101 beams from -45 to +45 degrees, image as wide as the beams
            var bearings = Enumerable.Range(0, 101).Select(i => -45f + 0.9f * i).ToArray();
            // an object 4 pixels wide (across beams) and 20 long (in range), centred on beam 50, line 50
            var contour = new List<(int, int)>();
            for (int row = 40; row <= 60; row++) { contour.Add((48, row)); contour.Add((52, row)); }
            var obj = new FLS_SegmentationObject(new EVector2D(50, 50), 1, 101, 100, 100, 101, 10.0, bearings, contour);

            Assert.Equal(0, obj.CentroidWorld_m.x, 6);
            Assert.Equal(5, obj.CentroidWorld_m.y, 6);
            // the long axis runs along the beam (forward), the short one across it
            Assert.Equal(1, Math.Abs(obj.EigenVector1World_m.y), 2);
            Assert.Equal(1, Math.Abs(obj.EigenVector2World_m.x), 2);
            Assert.True(obj.EigenValue1 > obj.EigenValue2);
        }
    }
}
