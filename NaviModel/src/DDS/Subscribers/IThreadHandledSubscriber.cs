/*
 * Adds a typed DataAvailable event to a DDS subscriber so it can hand over received data.
 */
namespace NaviModel.DDS.Subscribers
{
    public delegate void ThreadSubscriberDataAvailableHandler<T>(T data);

    public interface IThreadHandledSubscriber<T> : IRenriNixDDSSubscriber
    {
        event ThreadSubscriberDataAvailableHandler<T> DataAvailable;
    }
}
