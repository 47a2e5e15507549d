/*
 * Checks that NaviScanDDSMapper copies DDS samples field by field into the package structs the
 * program uses. A ScanV4_t is first sent through a publisher and subscriber on a local Node, and
 * the sample that arrives is mapped. A Pipe_t is mapped directly, without DDS. The remaining tests
 * cover a null header, which gives an all-default struct, a null scan, which throws, and relative
 * times that do not fit in 32 bits. FillHeader gives the fields different values, so any two
 * swapped fields fail an assertion.
 */
using System;
using System.Collections.Concurrent;
using EMWFastDDS;
using IDL.ALVETRO.NaviScanOutput;
using NaviScanCommunication;
using NaviScanCommunication.Instruments;
using Xunit;
using static NaviScanCommunication.NaviScanPackages;

namespace Tests.NaviScanMapping
{
    /// <summary>
    /// NaviScan packages taken from DDS and mapped into the packages the program handles.
    /// </summary>
    public class NaviScanDDSMapperTests
    {
        /// <summary>
        /// Every field it fills gets a distinct non-zero value. The mount y is left unset, so the
        /// mapped mnt_y is expected to be 0.
        /// </summary>
        private static void FillHeader(CommonInstrumentData_t h)
        {
            h.SensorType(9); h.SensorIndex(2); h.PingNumber(77); h.NumberOfPoints(256);
            h.Position().Northing(6170000.25); h.Position().Easting(512000.5); h.Depth(31.5f);
            h.Orientation().Yaw(271.5f); h.Orientation().Roll(1.5f); h.Orientation().Pitch(-2f);
            h.Mount().Position().x(0.5f); h.Mount().Position().z(-3f); h.Mount().Orientation().Yaw(180f);
            h.AbsoluteTime().Seconds(1700000000); h.AbsoluteTime().Microseconds(250000);
            h.RelativeTime().Milliseconds(86400000);
        }

        [Fact]
        public void MultibeamScanFromDdsIsMapped()
        {
            var sent = new ScanV4_t();
            FillHeader(sent.CommonInstrumentData());
            InstrumentDataScanV4 mapped;
            using (var node = new Node(22))
            using (var subscriber = node.CreateSubscriber<ScanV4_t>("NaviScan/ScanV4"))
            using (var publisher = node.CreatePublisher<ScanV4_t>("NaviScan/ScanV4"))
            {
                // The subscriber is listening before the sample is published. Arriving samples are
                // queued in the BlockingCollection, so the test thread can wait up to 5000 ms for
                // one.
                var received = new BlockingCollection<ScanV4_t>();
                subscriber.DataAvailable += received.Add;
                subscriber.StartListening();
                publisher.Publish(sent);
                Assert.True(received.TryTake(out var got, 5000));
                subscriber.StopListening();
                // The sample is mapped before got is disposed. The last assertion then shows that
                // the mapped scan still reads its own ping number.
                new NaviScanDDSMapper().MapData(got, out mapped);
                got.Dispose();
            }

            var cd = mapped.instrument;
            // Sensor index lands in sensorSeq, and ping number lands in pingno.
            Assert.Equal(new uint[] { 9, 2, 77, 256 }, new uint[] { cd.sensorType, cd.sensorSeq, cd.pingno, cd.numpoints });
            Assert.Equal(6170000.25, cd.crp_northing);
            Assert.Equal(512000.5, cd.crp_easting);
            // The orientation yaw is expected in crp_gyro.
            Assert.Equal(new[] { 31.5f, 271.5f, 1.5f, -2f }, new[] { cd.crp_depth, cd.crp_gyro, cd.crp_roll, cd.crp_pitch });
            Assert.Equal(new[] { 0.5f, 0f, -3f, 180f }, new[] { cd.mnt_x, cd.mnt_y, cd.mnt_z, cd.mnt_heading });
            Assert.Equal(new[] { 1700000000, 250000, 86400000 }, new[] { cd.abs_time.tv_sec, cd.abs_time.tv_usec, cd.rel_time });
            // The mapped scan keeps its own copy of the sample once the received one is gone.
            Assert.Equal(77u, ((DdsInstrumentDataScanV4)mapped).scan.CommonInstrumentData().PingNumber());
        }

        [Fact]
        public void PipeKeepsItsCentreButOnlyRawXAndZ()
        {
            var pipe = new Pipe_t();
            pipe.CommonInstrumentData().SensorIndex(4);
            pipe.CenterOfPipe().x(1.25f); pipe.CenterOfPipe().y(-0.5f); pipe.CenterOfPipe().z(12f);
            pipe.RawX(0.75f); pipe.RawZ(2.5f); pipe.SignalStrength(88f); pipe.Quality(3); pipe.PipeDiameterInCm(60);

            // The centre keeps all three axes. The raw position only has x and z on both sides.
            new NaviScanDDSMapper().MapData(pipe, out PipeInstrumentData mapped);

            Assert.Equal(4, mapped.cd.sensorSeq);
            Assert.Equal(new[] { 1.25f, -0.5f, 12f, 0.75f, 2.5f, 88f }, new[] { mapped.x, mapped.y, mapped.z, mapped.raw_x, mapped.raw_z, mapped.sig_strength });
            Assert.Equal(new ushort[] { 3, 60 }, new[] { mapped.quality, mapped.diameter_cm });
        }

        [Fact]
        public void MissingHeaderGivesZerosButMissingScanThrows()
        {
            var mapper = new NaviScanDDSMapper();
            var full = default(CommonInstrumentData);
            // pingno is made non-zero first. Getting back a value equal to default then proves the
            // out struct was overwritten rather than left alone.
            full.pingno = 5;
            mapper.MapData((CommonInstrumentData_t)null, out full);
            Assert.Equal(default(CommonInstrumentData), full);

            // A null header is tolerated, but a null scan is expected to fail with
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => mapper.MapData((ScanV4_t)null, out InstrumentDataScanV4 _));
        }

        [Fact]
        public void RelativeTimeBeyond32BitsWraps()
        {
            var h = new CommonInstrumentData_t();
            // int.MaxValue + 2 = 2147483649 milliseconds. Truncated to 32 bits, this wraps to
            // -2147483647, which is int.MinValue + 1.
            h.RelativeTime().Milliseconds((ulong)int.MaxValue + 2);
            new NaviScanDDSMapper().MapData(h, out CommonInstrumentData mapped);
            Assert.Equal(int.MinValue + 1, mapped.rel_time);
        }
    }
}
