/*
 * History contract that records UserEvents, with a flag to perform the redo action, and can be
 * reset.
 */
namespace NaviModel
{
    public interface IHistory
    {
        void AddEvent(UserEvent ue, bool bPerformRedoAction);
        void Reset();
    }
}
