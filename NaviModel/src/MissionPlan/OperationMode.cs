using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Who or what is steering the vehicle at the moment.
    /// </summary>
    public enum OperationMode
    {
        /// <summary>
        /// Operator in control
        /// </summary>
        OperatorControl,

        /// <summary>
        /// Running mission
        /// </summary>
        RunningMission,

        /// <summary>
        /// Joystick axis tilted
        /// </summary>
        NudgeControl,

        /// <summary>
        /// Emergency state
        /// </summary>
        EmergencyState
    }

}
