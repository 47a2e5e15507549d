using System;
using Alvetro.SVToolbox.CrossCheckCalculator;
using Xunit;

namespace Tests.SVToolbox
{
    public class CrossCheckCalculationsTests
    {
        private static double Tan2(double deg) => Math.Pow(Math.Tan(deg * Math.PI / 180.0), 2);

        /// <summary>
        /// Two swaths over a flat 30 m seabed (cm units): the reference line looks across E, the
        /// cross line across N. The cross line reads 20 cm deep everywhere, and the reference line
        /// has a sound-velocity (refraction) error: 1% of the depth, fading as 1 - tan^2 of its
        /// beam angle.
        /// </summary>
        [Fact]
        public void TwoProfiles_GiveTheirDepthOffsetAndSoundVelocityError()
        {
            var calc = new CrossCheckCalculations();
            calc.AddBlock(0, 0);
            calc.AddBlock(1, 0);
            for (int e = 0; e <= 2000; e += 25)
                for (int n = 0; n <= 2000; n += 25)
                {
                    float angleRef = (e - 1000) * 0.04f, angleCross = (n - 1000) * 0.04f;
                    calc.LoadOverlapData(0, e, n, 3000 - 30 * (1 - Tan2(angleRef)), angleRef);
                    calc.LoadOverlapData(1, e, n, 3020.0, angleCross);
                }

            CrossCheckResults r = calc.ComputeCrossCheck(0, 1);

            Assert.Equal(0, r.Status);
            Assert.True(r.Observations > 100);
            Assert.Equal(-0.20, r.DepthDifference_m, 2);
            Assert.InRange(r.LineSVError_mps, 0.009 * 1465, 0.011 * 1465);
            Assert.Equal(0.0, r.CrossSVError_mps, 0);
            Assert.Equal(r.LineCellCount, r.Observations);
            Assert.InRange(r.Position_m.x, 5.0, 10.0);
            Assert.InRange(r.Position_m.y, 5.0, 10.0);
        }

        [Fact]
        public void LinesWithoutCommonCells_AreRejectedWhenTheGridIsNarrowed()
        {
            var calc = new CrossCheckCalculations();
            calc.AddBlock(0, 0);
            calc.AddBlock(1, 0);
            for (int i = 0; i <= 1000; i += 50)
            {
                calc.LoadOverlapData(0, i, 0, 3000, 0f);
                calc.LoadOverlapData(1, i, 500, 3000, 0f);
            }
            calc.LoadOverlapData(1, 1000, 1000, 3000, 0f);

            Assert.Equal(1, calc.ComputeCrossCheck(0, 1).Status);
        }

        /// <summary>
        /// Blocks named by survey line numbers, overlapping on half their extent, computed twice.
        /// </summary>
        [Fact]
        public void LineNumberBlocks_ComputedTwice_GiveTheSameResult()
        {
            var calc = new CrossCheckCalculations();
            calc.AddBlock(12, 0);
            calc.AddBlock(13, 0);
            for (int e = 0; e <= 2000; e += 25)
                for (int n = 0; n <= 1000; n += 25)
                {
                    calc.LoadOverlapData(12, e, n, 3000 + e % 100, 0f);
                    calc.LoadOverlapData(13, e, n + 500, 3010.0 + n % 75, 0f);
                }

            CrossCheckResults first = calc.ComputeCrossCheck(12, 13);
            CrossCheckResults second = calc.ComputeCrossCheck(12, 13);

            Assert.Equal(0, first.Status);
            Assert.Equal(first.CellSize_m, second.CellSize_m);
            Assert.Equal(first.Observations, second.Observations);
            Assert.Equal(first.DepthDifference_m, second.DepthDifference_m, 6);
        }
    }
}
