/*
 * Undo and redo contract, each step driven by the UserEvent passed in.
 */
namespace NaviModel
{
    public interface Undoable
    {
        void Undo(UserEvent ue);
        void Redo(UserEvent ue);
    }
}
