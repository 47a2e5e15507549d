/*
 * Mission item whose action state can be read and set. It can be made current or none, reset,
 * checked for editing and asked for progress.
 */
namespace NaviModel.MissionPlan
{
    public interface IMissionItem
    {
        ActionState CurrentActionState { get; set; }
        void ResetCompletionStatus();
        bool CanBeEdited();
        void SetCurrent();
        void SetNone();

        /// <summary>
        /// Completion progress [0..1]
        /// </summary>
        /// <returns></returns>
        double GetCompletionProgress();
    }
}
