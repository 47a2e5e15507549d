/*
 * Declares an internal class whose only member is an empty constructor.
 */
namespace NaviModel.Perio.Channel_Information
{
    internal class OptimalAutomaticChannelManager
    {
        public OptimalAutomaticChannelManager()
        {
        }
    }
}
