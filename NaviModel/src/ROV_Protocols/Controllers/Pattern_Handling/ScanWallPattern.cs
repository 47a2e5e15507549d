/*
 * Builds a whole wall-scan sequence of PatternElement segments once, at construction, and hands it
 * out one segment at a time through Advance. The queue and the last returned segment are passed to
 * ScanWallPatternHelper by reference, so the helper both fills and consumes them and may replace
 * either object.
 */
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Pattern_Handling
{
    public class ScanWallPattern
    {
        private Queue<PatternElement> scanWallPattern;
        private PatternElement previousPatternElement;
        private IReadOnlyList<double> initialReference;
        private double maxHorizontal;
        private double maxVertical;
        private double overlap;
        /// <summary>
        /// Direction and ordering choices used when the pattern is generated.
        /// </summary>
        private bool starbordPositiveDirection;
        private bool downPositiveDirection;
        private bool swayFirst;

        public ScanWallPattern(double maxHorizontal, double maxVertical, double overlap, IReadOnlyList<double> initialReference, bool starbordPositiveDirection = true, bool downPositiveDirection = true, bool swayFirst = true)
        {
            this.maxHorizontal = maxHorizontal;
            this.maxVertical = maxVertical;
            this.overlap = overlap;
            this.starbordPositiveDirection = starbordPositiveDirection;
            this.downPositiveDirection = downPositiveDirection;
            this.swayFirst = swayFirst;
            this.initialReference = initialReference;

            scanWallPattern = new Queue<PatternElement>();
            // This call runs last because it reads every field assigned above. Its bool result is
            // discarded here.
            this.CreatePattern();
        }

        public PatternElement Advance()
        {
            // Both fields are passed by ref, so the helper's changes to the queue and to the
            // previous segment persist on this instance.
            return ScanWallPatternHelper.Advance(ref scanWallPattern, ref previousPatternElement);
        }

        private bool CreatePattern()
        {
            // The last two arguments are the values passed for downPositiveDirection and swayFirst.
            return ScanWallPatternHelper.CreatePattern(ref scanWallPattern, ref previousPatternElement, maxHorizontal, maxVertical, overlap, initialReference, starbordPositiveDirection, downPositiveDirection, swayFirst);
        }
    }
}
