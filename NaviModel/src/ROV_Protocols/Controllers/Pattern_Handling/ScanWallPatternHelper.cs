/*
 * Builds a back-and-forth scan of a wall as a queue of straight PatternElements and hands them out
 * one at a time. References are [X, Y, Z] arrays, and X never changes. Horizontal legs move Y by
 * maxHorizontal, vertical steps move Z by overlap, and the horizontal direction reverses after
 * each step. The loop stops once another step would reach maxVertical from the start depth. A last
 * vertical step then lands exactly on that limit, and one horizontal leg closes the pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Pattern_Handling {
    public static class ScanWallPatternHelper {
        public static bool CreatePattern(ref Queue<PatternElement> scanWallPattern, ref PatternElement previousPatternElement, double maxHorizontal, double maxVertical, double overlap, IReadOnlyList<double> initialReference, bool starbordPositiveDirection = true, bool downPositiveDirection = true, bool swayFirst = true) {

            // Only swayFirst true is supported; false throws NotImplementedException.
            if (!swayFirst)
                throw new System.NotImplementedException();

            // initialReference needs at least three entries; ToArray copies them so the first
            // element gets its own array.
            double[] newInitialReferenceAux = initialReference.ToArray();
            double[] newFinalReference = new double[3];


            int horizontalScaningDirection;
            if (starbordPositiveDirection)
                horizontalScaningDirection = 1;
            else
                horizontalScaningDirection = -1;

            int verticalScaningDirection;
            if (downPositiveDirection)
                verticalScaningDirection = 1;
            else
                verticalScaningDirection = -1;
            
            newFinalReference[0] = initialReference.First();
            newFinalReference[1] = initialReference[1] + horizontalScaningDirection * maxHorizontal;
            newFinalReference[2] = initialReference[2];

            bool patternIsHorizontal = true;
            bool addedAVerticalLineToPattern = false;

            PatternElement newPatternElement = new PatternElement(newInitialReferenceAux, newFinalReference);

            scanWallPattern.Enqueue(newPatternElement);
            previousPatternElement = newPatternElement;

            // Example: start (0,0,0), maxHorizontal 2, maxVertical 1, overlap 0.4, both directions
            // positive. After (0,0,0) to (0,2,0), the loop adds (0,2,0.4), then (0,0,0.4),
            // (0,0,0.8) and (0,2,0.8) as successive end points. It stops because 0.8 + 0.4 >= 1,
            // and the last segment adds (0,2,1) and (0,0,1), seven elements in all.
            while (!EdgeOfPatternReached(previousPatternElement, maxVertical, overlap, initialReference, verticalScaningDirection)) {
                // The two flags always flip together, so the loop strictly alternates a vertical
                // step after each horizontal leg and a horizontal leg after each vertical step.
                if (patternIsHorizontal == true && addedAVerticalLineToPattern == false) {
                    newInitialReferenceAux = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final, previousPatternElement.Z_final };
                    newFinalReference = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final, previousPatternElement.Z_final + verticalScaningDirection * overlap };

                    patternIsHorizontal = false;
                    horizontalScaningDirection = horizontalScaningDirection * -1;
                    addedAVerticalLineToPattern = true;
                }
                else if (patternIsHorizontal == false && addedAVerticalLineToPattern == true) {
                    newInitialReferenceAux = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final, previousPatternElement.Z_final };
                    newFinalReference = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final + maxHorizontal * horizontalScaningDirection, previousPatternElement.Z_final };

                    patternIsHorizontal = true;
                    addedAVerticalLineToPattern = false;
                }
                else {
                    throw new Exception("Pattern error!");
                }

                newPatternElement = new PatternElement(newInitialReferenceAux, newFinalReference);
                scanWallPattern.Enqueue(newPatternElement);
                previousPatternElement = newPatternElement;
            }

            LastSegmentOfPatternCreation(ref scanWallPattern, ref previousPatternElement, maxHorizontal, maxVertical, initialReference, ref horizontalScaningDirection, verticalScaningDirection);

            return true;
        }

        public static bool EdgeOfPatternReached(PatternElement previousPatternElement, double maxVertical, double overlap, IReadOnlyList<double> initialReference, int verticalScaningDirection) {
            // Compares the previous element's start depth plus one overlap with the limit, both
            // multiplied by the direction, so the same >= test works when scanning upward. With
            // overlap 0 and a non-zero maxVertical the test never becomes true.
            if (verticalScaningDirection * (previousPatternElement.Z_initial + verticalScaningDirection * overlap) >= verticalScaningDirection * (initialReference[2] + verticalScaningDirection * maxVertical))
                return true;

            return false;
        }

        private static void LastSegmentOfPatternCreation(ref Queue<PatternElement> scanWallPattern, ref PatternElement previousPatternElement, double maxHorizontal, double maxVertical, IReadOnlyList<double> initialReference, ref int horizontalScaningDirection, int verticalScaningDirection) {
            double[] newInitialReferenceAux = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final, previousPatternElement.Z_final };
            // The final vertical step ends exactly at the depth limit and can be shorter than one
            // overlap, 0.2 in the example above.
            double[] newFinalReference = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final, initialReference[2] + verticalScaningDirection * maxVertical };

            // Flipped before the closing horizontal leg; through ref the change also reaches the
            // caller.
            horizontalScaningDirection = horizontalScaningDirection * -1;
            PatternElement newPatternElement = new PatternElement(newInitialReferenceAux, newFinalReference);

            scanWallPattern.Enqueue(newPatternElement);
            previousPatternElement = newPatternElement;

            newInitialReferenceAux = new double[] { previousPatternElement.X_final, previousPatternElement.Y_final, previousPatternElement.Z_final };
            newFinalReference = new double[] { previousPatternElement.X_final, (previousPatternElement.Y_final + maxHorizontal * horizontalScaningDirection), previousPatternElement.Z_final };

            newPatternElement = new PatternElement(newInitialReferenceAux, newFinalReference);

            scanWallPattern.Enqueue(newPatternElement);
        }

        /// <summary>
        /// Once the queue is empty, returns the element it last handed out again, so a caller can
        /// detect the end by comparing with the previous result.
        /// </summary>
        public static PatternElement Advance(ref Queue<PatternElement> scanWallPattern, ref PatternElement previousPatternElement) {
            if (scanWallPattern.Any()) {
                previousPatternElement = scanWallPattern.Dequeue();
            }

            return previousPatternElement;
        }
    }
}
