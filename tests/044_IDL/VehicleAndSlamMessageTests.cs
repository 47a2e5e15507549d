using System;
using System.Collections.Concurrent;
using EMWFastDDS;
using IDL.ALVETRO.Geometry;
using IDL.ALVETRO.VSLAM;
using Xunit;

namespace Tests.IDLMessages
{
    /// <summary>
    /// The vehicle pose and the VSLAM live data as the main program sends and reads them.
    /// </summary>
    public class VehicleAndSlamMessageTests
    {
        private static T RoundTrip<T>(T sample) where T : class, IDisposable, global::FastDDS.IRTPSData, new()
        {
            using (var node = new Node(22))
            using (var subscriber = node.CreateSubscriber<T>(typeof(T).Name))
            using (var publisher = node.CreatePublisher<T>(typeof(T).Name))
            {
                var received = new BlockingCollection<T>();
                subscriber.DataAvailable += received.Add;
                subscriber.StartListening();
                publisher.Publish(sample);
                Assert.True(received.TryTake(out var got, 5000));
                subscriber.StopListening();
                return got;
            }
        }

        [Fact]
        public void PoseKeepsPositionAndOrientation()
        {
            var pose = new PoseRPY();
            pose.position().x(6500000.5); pose.position().y(500000.25); pose.position().z(-12.5);
            var rpy = new OrientationRPY_t();
            rpy.roll(0.1); rpy.pitch(-0.2); rpy.yaw(3.0);
            pose.orientation(rpy);
            var got = RoundTrip(pose);
            Assert.Equal(new[] { 6500000.5, 500000.25, -12.5 }, new[] { got.position().x(), got.position().y(), got.position().z() });
            Assert.Equal(new[] { 0.1, -0.2, 3.0 }, new[] { got.orientation().roll(), got.orientation().pitch(), got.orientation().yaw() });
        }

        [Fact]
        public void LiveDataValueSaysWhetherItIsTextOrNumber()
        {
            var number = new LiveData();
            number.name("Depth"); number.category("Nav");
            number.data().number(12.5);
            var text = new LiveData();
            var value = new LiveDataUnion();
            value.text(new IDL.fixed_string_255("Internal Error"));
            text.data(value);

            var gotNumber = RoundTrip(number);
            var gotText = RoundTrip(text);
            Assert.Equal("Depth", gotNumber.name().to_string());
            Assert.Equal("Nav", gotNumber.category().to_string());
            Assert.Equal(2, gotNumber.data()._d());
            Assert.Equal(12.5, gotNumber.data().number());
            Assert.Equal(1, gotText.data()._d());
            Assert.Equal("Internal Error", gotText.data().text().to_string());
        }
    }
}
