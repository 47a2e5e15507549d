/*
 * Round-trips one sample each of a position, a vehicle status, an image metadata record and an
 * instrument data record through a Node on domain 21, then compares the fields read back. A shared
 * generic helper does the publishing and receiving, so each test only builds a sample and checks
 * the values that matter for its type: plain floats, a nested header, enum values, and edge values
 * such as uint.MaxValue.
 */
using System;
using System.Collections.Concurrent;
using EMWFastDDS;
using IDL.ALVETRO.Geometry;
using IDL.ALVETRO.NaviScanOutput;
using IDL.ALVETRO.Sensor.Camera;
using IDL.ALVETRO.Status;
using Xunit;

namespace Tests.IDLMessages
{
    /// <summary>
    /// Each main message type is written, serialised, taken and read back as the program's DDS
    /// layer does it.
    /// </summary>
    public class MessageRoundTripTests
    {
        /// <summary>
        /// The constraint matches what CreatePublisher and CreateSubscriber require. The topic is
        /// named after the type, so each message type gets its own topic, and the helper returns
        /// the first sample received within five seconds.
        /// </summary>
        private static T RoundTrip<T>(T sample) where T : class, IDisposable, global::FastDDS.IRTPSData, new()
        {
            using (var node = new Node(21))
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
        public void PositionKeepsItsCoordinates()
        {
            var p = new Position32f_t();
            p.x(-1.25f); p.y(2.5f); p.z(1000f);
            var got = RoundTrip(p);
            Assert.Equal(new[] { -1.25f, 2.5f, 1000f }, new[] { got.x(), got.y(), got.z() });
        }

        [Fact]
        public void VehicleStatusKeepsItsNestedHeader()
        {
            var s = new VehicleStatus();
            s.header().timestamp().sec(1700000000L);
            s.header().timestamp().nanosec(123456789);
            var got = RoundTrip(s);
            Assert.Equal(1700000000L, got.header().timestamp().sec());
            Assert.Equal(123456789, got.header().timestamp().nanosec());
        }

        [Fact]
        public void ImageMetaDataKeepsItsEnums()
        {
            var m = new ImageMetaData_t();
            m.frame_id(42); m.encoding_format(ImageEncodingType_e.TIF); m.pixel_format(PixelFormat_e.BGR);
            var got = RoundTrip(m);
            Assert.Equal(42, got.frame_id());
            Assert.Equal(ImageEncodingType_e.TIF, got.encoding_format());
            Assert.Equal(PixelFormat_e.BGR, got.pixel_format());
        }

        [Fact]
        public void InstrumentDataKeepsItsMeasurements()
        {
            var d = new CommonInstrumentData_t();
            // uint.MaxValue and a negative heave check that the full unsigned range and the sign
            // both survive serialisation.
            d.SensorType(3); d.PingNumber(uint.MaxValue); d.Heave(-0.5f); d.Depth(12.75f);
            var got = RoundTrip(d);
            Assert.Equal((byte)3, got.SensorType());
            Assert.Equal(uint.MaxValue, got.PingNumber());
            Assert.Equal(-0.5f, got.Heave());
            Assert.Equal(12.75f, got.Depth());
        }
    }
}
