/*
 * PublishData wraps a value in a MessageArg and raises DataPublisher with the publisher as sender,
 * while Subscriber only stores the publisher it is given and attaches no handler itself.
 */
using System;

namespace MessagingPatterns
{
    public interface IPublisher<T>
    {
        event EventHandler<MessageArg<T>> DataPublisher;

        void OnDataPublisher(MessageArg<T> args);        
        void PublishData(T data);
    }

    public class Publisher<T> : IPublisher<T>
    {
        public event EventHandler<MessageArg<T>> DataPublisher;

        public void OnDataPublisher(MessageArg<T> args)
        {
            // The null-conditional invoke makes publishing with no handlers attached do nothing.
            DataPublisher?.Invoke(this, args);
        }

        public void PublishData(T data)
        {
            var eventToPublished= new MessageArg<T>(data);
            OnDataPublisher(eventToPublished);
        }
    }

    public class Subscriber<T>
    {
        public Subscriber(IPublisher<T> publisher)
        {
            Publisher = publisher;
        }
        public IPublisher<T> Publisher { get; }
    }
}
