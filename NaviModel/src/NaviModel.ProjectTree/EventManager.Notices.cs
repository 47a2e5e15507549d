using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Notices about events (an event added ...) to the windows that asked for them; the notice's
    /// name is its EventNoticeType's name and its argument the event.
    /// </summary>
    public partial class EventManager
    {
        private static readonly EventSender noticeSender = new EventSender();

        public static void RecieveNotificationEvents(EventSender.Listener listener)
        {
            noticeSender.addListener(listener);
        }

        public static void SendEvent(EventNoticeType notice, object ev)
        {
            noticeSender.fire(notice.ToString(), ev);
        }
    }
}
