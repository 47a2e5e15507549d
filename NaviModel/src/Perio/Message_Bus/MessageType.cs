/*
 * The two kinds of bus message, AddBuoy and DeleteBuoy, valued 0 and 1 by position.
 */
namespace NaviModel.Perio.Message_Bus
{
    public enum MessageType
    {
        AddBuoy,
        DeleteBuoy
    }
}
