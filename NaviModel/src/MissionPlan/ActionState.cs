using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Describes whether an action is none, current, accepted, completed
    /// </summary>
    public enum ActionState
    {
        /// <summary>
        /// ActionState is None.
        /// </summary>
        None,

        /// <summary>
        /// ActionState is Current, which is defined as the action thats active at any given time. Truly, its the most recent ActionState change that occurs.. not necessarily the active action
        /// </summary>
        Current,

        /// <summary>
        /// ActionState is Accepted, which is defined as the Controller has recorded that the Vehicle has acknowledged the action
        /// </summary>
        Accepted,

        /// <summary>
        /// ActionState is Completed, which is defined as the Controller has recorded that the Vehicle has completed the action
        /// </summary>
        Completed,

        /// <summary>
        /// ActionState is 'Local', which is defined as the Controller has recorded that the action has been loaded  locally for editing
        /// </summary>
        Local
    }
}
