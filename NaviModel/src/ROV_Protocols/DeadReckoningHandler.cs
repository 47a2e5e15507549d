/*
 * Accumulates dead-reckoning positions on an ROVStatus from DVL body-frame velocities, keeping all
 * state in static fields shared by every caller. UpdateVelocity stores the latest velocity vector
 * and timestamp and marks it as new. Handle then validates surge and sway; if both pass and a new
 * vector is waiting, it rotates the vector by the attitude and adds the displacement for the
 * interval to the global and local totals. A faulty sample returns early and leaves the new-vector
 * flag set, so the stored vector is used by the next call that passes.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;

namespace NaviModel.ROV_Protocols {
  internal static class DeadReckoningHandler {
    private static double previousSurgeMeasurement = 0;
    private static double previousSwayMeasurement = 0;

    private static double previousNorthingVelMeasurement = 0;
    private static double previousEastingVelMeasurement = 0;

    private static uint tick_counter_X = 0;
    private static uint tick_counter_Y = 0;
    /// <summary>
    /// Limit on the magnitude of a single velocity component; larger values count as faulty.
    /// </summary>
    private static double maxDVLMeasurement = 6;
    private static bool firstRun = true;

    private static EMatrix bodyFrameVelocities;
    private const double FrozenDVLThreshold = 0.000001;
    private const double DVLUpdateSeconds = 0.75;
    private static bool velocityUpdated = false;
    private static double currentPackageTimeStamp = 0.0;
    private static double previousPackageTimeStamp = 0.0;

    public static void Handle(ROVStatus status, InstrumentState instrumentState) {

      double surgeMeasurment = status.XVelocity;
      double swayMeasurement = status.YVelocity;

      // Surge is checked first, and a surge fault returns before sway is checked.
      if (!CheckFault(surgeMeasurment, previousSurgeMeasurement, maxDVLMeasurement, FrozenDVLThreshold,
            ref tick_counter_X, DVLUpdateSeconds, ref instrumentState)) {
        previousSurgeMeasurement = surgeMeasurment;
        instrumentState.DVLFaultyData = false;
      }
      else {
        // A rejected value still becomes the reference unless it is NaN, so a value that stays at
        // its new level passes on the next call.
        if (!double.IsNaN(surgeMeasurment)) previousSurgeMeasurement = surgeMeasurment;
        // Moving the previous timestamp forward keeps the next interval from spanning the faulty
        // period.
        previousPackageTimeStamp = currentPackageTimeStamp;
        instrumentState.DVLFaultyData = true;
        return;
      }
      if (!CheckFault(swayMeasurement, previousSwayMeasurement, maxDVLMeasurement, FrozenDVLThreshold,
            ref tick_counter_Y, DVLUpdateSeconds, ref instrumentState)) {
        previousSwayMeasurement = swayMeasurement;
        instrumentState.DVLFaultyData = false;
      }
      else {
        if (!double.IsNaN(swayMeasurement)) previousSwayMeasurement = swayMeasurement;
        previousPackageTimeStamp = currentPackageTimeStamp;
        instrumentState.DVLFaultyData = true;
        return;
      }

      if (velocityUpdated) {
        IAttitudeSource attitude = AttitudeHandler.GetAttitudeSource();

        double phi = Utility.Convert.DegToRad(attitude.Roll);
        double theta = Utility.Convert.DegToRad(attitude.Pitch);

        // Heading, pitch and roll in degrees are converted to radians and applied as R_z·R_y·R_x
        // to carry the body vector into the inertial frame.
        EMatrix inertialFrameVelocities = Utility.R_z(Utility.Convert.DegToRad(attitude.Heading)) * Utility.R_y(theta) * Utility.R_x(phi) * bodyFrameVelocities;

        // globalRb2 applies the inverse of the status's local frame rotation to the inertial
        // velocities.
        EMatrix globalRb2 = status.Rz_local_inertial_frame.i() * inertialFrameVelocities;

        double northingVelocity = 0.0;
        double eastingVelocity = 0.0;
        double forwardPos = 0.0;
        double starboardPos = 0.0;

        if (instrumentState.DVLDataValid) {

          // The first valid sample has no earlier timestamp, so the velocities are scaled by a
          // fixed step of 0.025 instead.
          if (firstRun) {
            previousPackageTimeStamp = currentPackageTimeStamp;

            firstRun = false;
            northingVelocity = 0.025 * inertialFrameVelocities[0, 0];
            eastingVelocity = 0.025 * inertialFrameVelocities[1, 0];
            forwardPos = 0.025 * bodyFrameVelocities[0, 0];
            starboardPos = 0.025 * bodyFrameVelocities[1, 0];

          }
          else {
            double timeBetweenPackages = currentPackageTimeStamp - previousPackageTimeStamp;

            // Gaps over 0.5 add nothing, though the timestamp still advances below. Example:
            // timestamps 10.0 then 10.2 give a gap of 0.2, so a forward globalRb2 component of 1.5
            // adds 0.3 to the fore position.
            if (timeBetweenPackages <= 0.5) {
              // Each axis has its own stored previous velocity, which TrapIntegration reads and
              // updates through ref.
              northingVelocity = Utility.NumericalIntegrator.TrapIntegration(0, inertialFrameVelocities[0, 0], ref previousNorthingVelMeasurement, timeBetweenPackages);
              eastingVelocity = Utility.NumericalIntegrator.TrapIntegration(0, inertialFrameVelocities[1, 0], ref previousEastingVelMeasurement, timeBetweenPackages);
              forwardPos = timeBetweenPackages * globalRb2[0, 0];
              starboardPos = timeBetweenPackages * globalRb2[1, 0];
            }
          }
          previousPackageTimeStamp = currentPackageTimeStamp;
        }

        // NaN increments are dropped together, so all six totals stay in step.
        if (!double.IsNaN(northingVelocity) && !double.IsNaN(eastingVelocity)) {
          status.GlobalDeadReckoningNorthing += northingVelocity;
          status.GlobalDeadReckoningEasting += eastingVelocity;
          status.LocalDeadReckoningNorthing += northingVelocity;
          status.LocalDeadReckoningEasting += eastingVelocity;
          status.LocalDeadReckoningForePosition += forwardPos;
          status.LocalDeadReckoningStarboardPosition += starboardPos;
        }

        velocityUpdated = false;
      }
    }

    /// <summary>
    /// The timestamp must share a time base with earlier calls, because Handle subtracts
    /// consecutive values; Handle uses the vector once and then clears velocityUpdated.
    /// </summary>
    public static void UpdateVelocity(EMatrix bodyFrameVelocitiesVector, double timeStamp) {
      bodyFrameVelocities = bodyFrameVelocitiesVector;
      currentPackageTimeStamp = timeStamp;
      velocityUpdated = true;
    }

    public static void UpdateVelocity(EMatrix bodyFrameVelocitiesVector) {
      bodyFrameVelocities = bodyFrameVelocitiesVector;
      // Wall-clock time converted to seconds; mixing this overload with the timestamped one gives
      // gaps on different time bases.
      currentPackageTimeStamp = System.DateTime.Now.Ticks / (double)System.TimeSpan.TicksPerSecond;
      velocityUpdated = true;
    }

    /// <summary>
    /// True means faulty: DVL off, above the magnitude limit, NaN, invalid, or a jump over 0.3 from
    /// the last recorded value.
    /// </summary>
    private static bool CheckFault(double DVLMeasurement, double DVLPreviousMeasurement, double maxThreshold,
      double previousMeasurementThreshold, ref uint tick_counter, double secondsToUpdate, ref InstrumentState instrumentState) {
      //Check if DVL is on
      if (!instrumentState.DVLOn) {
        return true;
      }

      //Check if DVL measurement exceeds maximum threshold
      if (System.Math.Abs(DVLMeasurement) > System.Math.Abs(maxThreshold)) {
        GlobalSingleton.LogError("Invalid DVL measurement");
        return true;
      }

      // The absolute value of NaN is never greater than the limit, so NaN gets past the magnitude
      // test and is caught here.
      if (System.Double.IsNaN(DVLMeasurement)) {
        GlobalSingleton.LogError("Invalid DVL measurement");
        return true;
      }

      if (!instrumentState.DVLDataValid) {
        return true;
      }

      // Jumps
      if (System.Math.Abs(DVLMeasurement - DVLPreviousMeasurement) > 0.3) {
        // Example: previous 1.0 and current 1.4 differ by 0.4, which is over 0.3, so the sample is
        // faulty; Handle then stores 1.4 as the reference, and a following 1.45 passes.
        return true;
      }



      return false;
    }
  }
}
