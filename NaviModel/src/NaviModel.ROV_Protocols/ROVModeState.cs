/*
 * Holds the ROV's assist and motor state, publishes it as text under the "ROV State" live-data
 * group, and counts heading turns. ROVModeState stores only the user's preferences with the
 * project. TurnCounterComputator writes its totals into a shared ROVStatus each time Update is
 * called.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.ROV_Protocols
{
    /// <summary>
    /// Which assists and automatic modes are on or locked, and the references they hold. A NaN
    /// reference means the assist has none yet.
    /// </summary>
    internal class ROVModeState
    {
        /// <summary>
        /// All flags start false, so a new state has every assist and mode off.
        /// </summary>
        public bool HeadingAssistOn, HeadingAssistLocked;
        public bool DepthAssistOn, DepthAssistLocked;
        public bool AltitudeAssistOn, AltitudeAssistLocked, AltitudeSafeLock;
        public bool PitchAssistOn, PitchAssistLocked;
        public bool RollAssistOn, RollAssistLocked;
        public bool KeepDistanceOn, KeepDistanceLocked;
        public bool StationKeepingOn, DisplaceControlOn, BodyDisplaceControlOn;
        public bool WaypointControlOn, Waypoint3dControlOn, FollowRouteOn, OrbitControlOn, ScanWallControlOn;
        public bool AllowHeadingFiltering, AllowPitchFiltering;

        public double HeadingReference = double.NaN;
        public double DepthReference = double.NaN;
        public double AltitudeReference = double.NaN;
        public double PitchReference = double.NaN;
        public double RollReference = double.NaN;
        public double KeepDistanceReference = double.NaN;
        /// <summary>Speed of the automatic modes, m/s.</summary>
        public double VelocityReference = 0.2;

        public Waypoint WaypointPositionReference;
        public Waypoint Waypoint3dPositionReference;

        public void AddLiveData(ILiveDataProvider provider)
        {
            // Each text is built from the values at the time of the call, so later changes show
            // only after AddLiveData runs again.
            GlobalSingleton.LiveDataHandler.AddData(provider, State(HeadingAssistOn, HeadingReference), "Heading Assist", "ROV State");
            GlobalSingleton.LiveDataHandler.AddData(provider, State(DepthAssistOn, DepthReference), "Depth Assist", "ROV State");
            GlobalSingleton.LiveDataHandler.AddData(provider, State(AltitudeAssistOn, AltitudeReference), "Altitude Assist", "ROV State");
            GlobalSingleton.LiveDataHandler.AddData(provider, State(PitchAssistOn, PitchReference), "Pitch Assist", "ROV State");
            GlobalSingleton.LiveDataHandler.AddData(provider, State(RollAssistOn, RollReference), "Roll Assist", "ROV State");
            GlobalSingleton.LiveDataHandler.AddData(provider, StationKeepingOn ? "ON{state=good}" : "OFF", "Station Keeping", "ROV State");
        }

        private static string State(bool on, double reference)
        {
            // The doubled braces produce a literal "{state=good}". A reference of 12.34 shows "ON
            // (12.3){state=good}", and a NaN reference shows "ON{state=good}".
            return on ? (double.IsNaN(reference) ? "ON{state=good}" : $"ON ({reference:0.#}){{state=good}}") : "OFF";
        }

        /// <summary>The user's choices are kept with the project; the live modes are not.</summary>
        public void Serialize(ESerializer ser)
        {
            // The on and locked flags and the references are not serialized, so they keep whatever
            // values the object already has.
            ser.SerializeDouble(ref VelocityReference, "VelocityReference", 0.2);
            ser.SerializeBool(ref AllowHeadingFiltering, "AllowHeadingFiltering", false);
            ser.SerializeBool(ref AllowPitchFiltering, "AllowPitchFiltering", false);
            ser.SerializeBool(ref AltitudeSafeLock, "AltitudeSafeLock", false);
        }
    }

    /// <summary>Whether the thrusters are armed and which degrees of freedom a controller drives.</summary>
    internal class ROVMotorState
    {
        public bool Armed;
        public bool SurgeControlled, SwayControlled, HeaveControlled, RollControlled, PitchControlled, YawControlled;

        public void AddLiveData(ILiveDataProvider provider)
        {
            GlobalSingleton.LiveDataHandler.AddData(provider, Armed ? "ARMED{state=good}" : "DISARMED{state=warning}", "Motors", "ROV State");
        }
    }

    /// <summary>
    /// Counts the turns the vehicle makes about its heading (for tether twist): the signed angle
    /// travelled since the last reset, the unsigned total, and the turns (signed angle / 360).
    /// </summary>
    internal class TurnCounterComputator
    {
        private readonly ROV_Information.ROVStatus status;
        private double lastHeading = double.NaN;

        public TurnCounterComputator(ROV_Information.ROVStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// Update has to be called repeatedly; the first valid heading only sets the baseline.
        /// </summary>
        public void Update()
        {
            if (!Sensor_Data_Handlers.Attitude_Handling.AttitudeHandler.HeadingAvailable)
                return;
            double heading = Sensor_Data_Handlers.Attitude_Handling.AttitudeHandler.GetAttitudeSource().Heading;
            // A NaN heading is skipped without clearing lastHeading, so the next valid heading is
            // compared with the last valid one.
            if (double.IsNaN(heading))
                return;
            if (!double.IsNaN(lastHeading))
            {
                // The difference is wrapped into (-180, 180]: 350 to 10 gives +20 and 10 to 350
                // gives -20, while an exact half turn counts as +180.
                double delta = heading - lastHeading;
                while (delta > 180) delta -= 360;
                while (delta <= -180) delta += 360;
                status.AngleTravelled += delta;
                status.TotalAngleTravelled += System.Math.Abs(delta);
                // Turns are the signed angle over 360: 720 gives 2 and -540 gives -1.5.
                status.TurnCounter = status.AngleTravelled / 360.0;
            }
            lastHeading = heading;
        }

        public void Reset()
        {
            status.AngleTravelled = 0;
            status.TotalAngleTravelled = 0;
            status.TurnCounter = 0;
            // After a reset, the next valid heading only sets the baseline and adds no angle.
            lastHeading = double.NaN;
        }
    }
}
