/*
 * Checks that Publisher<T>.PublishData raises DataPublisher with the publisher itself as sender
 * and the value as the message, and that publishing with no subscriber does not throw.
 */
using Xunit;
using MessagingPatterns;

namespace Tests.MessagingPatternsPart
{
    public class PublisherTests
    {
        [Fact]
        public void PublishData_ReachesSubscribedHandler()
        {
            var publisher = new Publisher<int>();
            object sender = null; int received = 0;
            publisher.DataPublisher += (s, e) => { sender = s; received = e.Message; };

            publisher.PublishData(42);

            Assert.Same(publisher, sender);
            Assert.Equal(42, received);
        }

        [Fact]
        public void PublishData_WithNoHandler_DoesNothing()
        {
            // This test has no assertions and passes as long as no exception is thrown.
            new Publisher<string>().PublishData("no one listens");
        }
    }
}
