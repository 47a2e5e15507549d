/*
 * Steps an ROV along a wall scan one trajectory point at a time. A ScanWallPattern hands out
 * straight pattern elements, and for each one the helper fills a TrajectoryHandler with a
 * trapezoidal profile. The profile runs along Y for horizontal elements and along Z for vertical
 * ones, sampled at maxScaningVelocity times 10 points per second. Advance returns the next point
 * and treats the trajectory as finished when the handler gives back the same point as Stay. On the
 * second such call, or the second call after ForcePatternSwitch is set, it loads the next element
 * and returns its first point.
 */
using NaviModel.ROV_Protocols.Controllers.Trajectory_Handling;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Pattern_Handling {
    public class ScanWallPatternHandler {

        private ScanWallPattern scanWallPattern;
        private PatternElement currentPatternElement;
        private TrajectoryHandler trajectoryHandler;

        /// <summary>
        /// Set from outside; stays true until a new trajectory is actually built.
        /// </summary>
        private bool forcePatternSwitch = false;

        private double maxScaningVelocity;
        public const double AverageScaningVelocityMin = .001;
        public const double AverageScaningVelocityMax = 1.0;
        private const int NumberOfPointsPerMeter = 10;
        private double freqOfPointsGeneration = 0;

        private double depthErrorTolerance;
        private double starboardErrorTolerance;

        /// <summary>
        /// True only during a call in which a natural end of trajectory was counted; forced
        /// switches leave it false.
        /// </summary>
        private bool patternElementSwitched = false;
        /// <summary>
        /// Counts calls made at the end of a trajectory; the switch happens when it reaches 2.
        /// </summary>
        private int advanceCallCounter = 0;

        private double swayReference;
        private double depthReference;


        public ScanWallPatternHandler(double maxHorizontal, double maxVertical, double overlap, IReadOnlyList<double> initialReference, double maxScaningVelocity, bool starbordPositiveDirection = true, bool downPositiveDirection = true, bool swayFirst = true, double depthErrorTolerance = .05, double starboardErrorTolerance = .15) {
            this.maxScaningVelocity = maxScaningVelocity;
            this.depthErrorTolerance = depthErrorTolerance;
            this.starboardErrorTolerance = starboardErrorTolerance;

            try {
                this.scanWallPattern = new ScanWallPattern(maxHorizontal, maxVertical, overlap, initialReference, starbordPositiveDirection, downPositiveDirection, swayFirst);
            } catch (Exception e) {
                throw e;
            }

            trajectoryHandler = new TrajectoryHandler();
            this.CreateNewTrajectory();
            this.patternElementSwitched = false;
        }


        public TrajectoryPoint Advance() {
            this.patternElementSwitched = false;
            TrajectoryPoint previousTrajectoryPoint = (TrajectoryPoint)trajectoryHandler.Stay();
            TrajectoryPoint newTrajectoryPoint = (TrajectoryPoint)trajectoryHandler.Advance();
            // Read from the element in use before any switch below, so on the switching call these
            // still hold the old element's end values.
            swayReference = currentPatternElement.Y_final;
            depthReference = currentPatternElement.Z_final;


            if (this.EndOfTrajectoryReached(previousTrajectoryPoint, newTrajectoryPoint) || forcePatternSwitch) {
                this.advanceCallCounter++;

                if(!forcePatternSwitch)
                    this.patternElementSwitched = true;

                // Trace: the first end call returns the final point again with the counter at 1,
                // and the second builds the next trajectory and returns its first point. If no
                // further element exists, the counter keeps rising past 2 and later calls keep
                // returning the last point.
                if (advanceCallCounter == 2) {
                    if(CreateNewTrajectory()) {
                        newTrajectoryPoint = (TrajectoryPoint)trajectoryHandler.Advance();
                        advanceCallCounter = 0;
                        forcePatternSwitch = false;
                    }
                }
            }
                
            return newTrajectoryPoint;
        }

        public TrajectoryPoint Stay() => (TrajectoryPoint)trajectoryHandler.Stay();


        /// <summary>
        /// Uses ==, so the end is seen only when Advance hands back a point that compares equal to
        /// the one from Stay.
        /// </summary>
        private bool EndOfTrajectoryReached(TrajectoryPoint previousTrajectoryPoint, TrajectoryPoint newTrajectoryPoint) => newTrajectoryPoint == previousTrajectoryPoint;


        private bool CreateNewTrajectory() {
            return ScanWallPatternHandlerHelper.CreateNewTrajectory(ref scanWallPattern, ref trajectoryHandler, ref currentPatternElement, ref freqOfPointsGeneration, maxScaningVelocity, NumberOfPointsPerMeter);
        }



        //Properties
        public bool ForcePatternSwitch {
            get { return this.forcePatternSwitch; }
            set { this.forcePatternSwitch = value; }
        }
        public double DepthErrorTolerance => depthErrorTolerance;
        public double StarbordErrorTolerance => starboardErrorTolerance;
        public bool IsOnHorizontalPatternElement => currentPatternElement.IsHorizontal();
        public bool IsOnVerticalPatternElement => currentPatternElement.IsVertical();
        public bool PatternElementSwitched => patternElementSwitched;
        public double FreqOfPointsGeneration => this.freqOfPointsGeneration;
        public double SwayRefernce => this.swayReference;
        public double DepthReference => this.depthReference;

    }

    public static class ScanWallPatternHandlerHelper {
        /// <summary>
        /// Returns false and leaves the trajectory untouched when the pattern returns the same
        /// element as before, which is how an exhausted pattern is detected.
        /// </summary>
        public static bool CreateNewTrajectory(ref ScanWallPattern scanWallPattern, ref TrajectoryHandler trajectoryHandler, ref PatternElement currentPatternElement, ref double freqOfPointsGeneration, double maxScaningVelocity, int NumberOfPointsPerMeter) {

            PatternElement oldPatternElement = currentPatternElement;
            currentPatternElement = scanWallPattern.Advance();
            if (oldPatternElement == currentPatternElement)
                return false;


            // Example: at 0.2 m/s this gives 2 points per second, a 0.5 s time step and 0.1 m
            // between points at full speed, matching 10 points per meter. A velocity of 0 would
            // make the step infinite.
            freqOfPointsGeneration = maxScaningVelocity * NumberOfPointsPerMeter;
            if (currentPatternElement.IsHorizontal()) {
                trajectoryHandler.PopulateTrajectory(TrapezoidalTrajectoryGenerator.GenerateTrapezoidalTrajectory(currentPatternElement.Y_initial, currentPatternElement.Y_final, maxScaningVelocity, 1.0 / freqOfPointsGeneration));
            } else if (currentPatternElement.IsVertical()) {
                trajectoryHandler.PopulateTrajectory(TrapezoidalTrajectoryGenerator.GenerateTrapezoidalTrajectory(currentPatternElement.Z_initial, currentPatternElement.Z_final, maxScaningVelocity, 1.0 / freqOfPointsGeneration));

            } else {
                throw new Exception("Not implemented nonstraith paths!");
            }
            return true;
        }
    }
}
