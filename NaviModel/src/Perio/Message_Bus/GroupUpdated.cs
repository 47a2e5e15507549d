/*
 * Empty BasePerioMessage subtype with no fields; the type itself is the message.
 */
namespace NaviModel.Perio.Message_Bus
{
    public class GroupUpdated : BasePerioMessage
    {
    }
}
