/*
 * Enumerations for joystick input: the axes an operator drives, the named actions, and a set of
 * categories. Action and Category members carry FriendlyName attributes with their display text,
 * which does not always match the member name. Inside this namespace the name Action resolves to
 * this enum rather than System.Action, because types declared in the namespace take precedence
 * over those brought in by using directives.
 */
using static Alvetro.Utils.Extensions;
using System;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// Axes take implicit values from Roll = 0 to Light = 6 and have no display labels.
    /// </summary>
    public enum JoystickAxis
    {
        Roll,
        Pitch,
        Yaw,
        Surge,
        Sway,
        Heave,
        Light
    }

    /// <summary>
    /// Values are implicit and follow declaration order. Inserting a member anywhere except just
    /// before Unknown shifts every later value, and the trailing index comments would then be
    /// wrong.
    /// </summary>
    public enum Action
    {
        [FriendlyName("Toggle Heading Assist")]
        ToggleHeadingAssist,//0
        [FriendlyName("Toggle Depth Assist")]
        ToggleDepthAssist,//1
        [FriendlyName("Toggle Pitch Assist")]
        TogglePitchAssist,
        [FriendlyName("Toggle Roll Assist")]
        ToggleRollAssist,
        [FriendlyName("Toggle Station Keeping")]
        ToggleStationKeeping,
        [FriendlyName("Cruise Control")]
        CruiseControl,
        [FriendlyName("Reset Trims")]
        ResetTrims,
        [FriendlyName("All Autos Off")]
        AllAutosOff,
        /// <summary>
        /// PitchUp is 8 because the eight assist and mode actions above it take 0 to 7.
        /// </summary>
        [FriendlyName("Pitch Up (1deg)")]
        PitchUp,//8
        [FriendlyName("Pitch Down (1deg)")]
        PitchDown,
        [FriendlyName("Pitch / Roll Reset")]
        PitchRollReset,
        [FriendlyName("Focus In")]
        CameraFocusIn,
        [FriendlyName("Focus Out")]
        CameraFocusOut,
        [FriendlyName("Arm")]
        Arm,
        [FriendlyName("Disarm")]
        Disarm,
        [FriendlyName("Toggle Arm / Disarm")]
        ToggleArmDisarm,
        [FriendlyName("Lights Down")]
        LightsDown,//16
        [FriendlyName("Lights Up")]
        LightsUp,
        [FriendlyName("Lights Off")]
        LightsOff,
        [FriendlyName("Lights On")]
        LightsOn,
        /// <summary>
        /// The per-channel light actions run from Lights1Down = 20 to Lights2On = 27, four per
        /// channel in Down, Up, Off, On order.
        /// </summary>
        [FriendlyName("Lights 1 Down")]
        Lights1Down,
        [FriendlyName("Lights 1 Up")]
        Lights1Up,
        [FriendlyName("Lights 1 Off")]
        Lights1Off,
        [FriendlyName("Lights 1 On")]
        Lights1On,
        [FriendlyName("Lights 2 Down")]
        Lights2Down,
        [FriendlyName("Lights 2 Up")]
        Lights2Up,
        [FriendlyName("Lights 2 Off")]
        Lights2Off,
        [FriendlyName("Lights 2 On")]
        Lights2On,
        [FriendlyName("Lights Enable")]
        LightsEnable,
        [FriendlyName("Lights Disable")]
        LightsDisable,
        [FriendlyName("Camera Tilt Down")]
        CameraTiltDown,//30
        [FriendlyName("Camera Tilt Up")]
        CameraTiltUp,
        [FriendlyName("Camera Center")]
        CameraCenter,
        [FriendlyName("Camera Zoom In")]
        CameraZoomIn,
        [FriendlyName("Camera Zoom Out")]
        CameraZoomOut,
        [FriendlyName("JS Gain Down")]
        JSGainDown,
        [FriendlyName("JS Gain Up")]
        JSGainUp,
        /// <summary>
        /// The labels shorten this to Manip, while the member names spell out Manipulator.
        /// </summary>
        [FriendlyName("Manip Open")]
        ManipulatorOpen,
        [FriendlyName("Manip Close")]
        ManipulatorClose,
        [FriendlyName("Toggle All Autos")]
        ToggleAllAutos,
        [FriendlyName("Shift")]
        Shift,
        [FriendlyName("Toggle Record Feed")]
        ToggleRecord,
        [FriendlyName("Snapshot")]
        Snapshot,
        /// <summary>
        /// Each of the six auxiliary outputs has a Min and a Max action, running from Aux1Min = 43
        /// to Aux6Max = 54.
        /// </summary>
        [FriendlyName("Aux1 Min")]
        Aux1Min,
        [FriendlyName("Aux1 Max")]
        Aux1Max,
        [FriendlyName("Aux2 Min")]
        Aux2Min,
        [FriendlyName("Aux2 Max")]
        Aux2Max,
        [FriendlyName("Aux3 Min")]
        Aux3Min,
        [FriendlyName("Aux3 Max")]
        Aux3Max,
        [FriendlyName("Aux4 Min")]
        Aux4Min,
        [FriendlyName("Aux4 Max")]
        Aux4Max,
        [FriendlyName("Aux5 Min")]
        Aux5Min,
        [FriendlyName("Aux5 Max")]
        Aux5Max,
        [FriendlyName("Aux6 Min")]
        Aux6Min,
        [FriendlyName("Aux6 Max")]
        Aux6Max,
        /// <summary>
        /// Unknown is last at 55, so it is not the default value; default(Action) is
        /// ToggleHeadingAssist.
        /// </summary>
        [FriendlyName("Unknown")]
        Unknown
    };

    /// <summary>
    /// Categories run from General = 0 to Lights = 6.
    /// </summary>
    public enum Category
    {
        [FriendlyName("General")]
        General,
        [FriendlyName("Gains")]
        Gains,
        [FriendlyName("Recordings")]
        Recordings,
        [FriendlyName("Assisted Steering")]
        AssistedSteering,
        [FriendlyName("Camera")]
        Camera,
        [FriendlyName("Manip")]
        Manip,
        [FriendlyName("Lights")]
        Lights
    };
}
