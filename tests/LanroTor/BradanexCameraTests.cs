/*
 * Exercises the LanroTor layer over BradanexApiInstance. It covers how BradanexSettingsManager
 * merges and applies settings, how stereo images and IMU samples reach typed callbacks, and status
 * reporting through BradanexSystemStatusMonitor. It also covers range checks on echoed settings,
 * callback removal, recording state, behaviour before Start and with no camera present, and
 * discovery through BradanexApiManager. Each instance comes from BradanexApiInstanceFactory for
 * the serial of a camera connected on domain 42, and it is added to a static list that is never
 * cleared. Most tests assert right after a camera send with no wait; only the settings queue is
 * polled with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using bradanex.api;
using bradanex.api.standalone;
using JalriNor.Api;
using LanroTor;
using Xunit;

namespace Tests.LanroTorPart
{
    public class BradanexCameraTests
    {
        // The program keeps its camera instances as long as it runs: the native controllers behind
        // them call back into them until then.
        private static readonly List<BradanexApiInstance> running = new List<BradanexApiInstance>();

        private static BradanexCamera ConnectedCamera()
        {
            var camera = new BradanexCamera("SN-" + Guid.NewGuid().ToString("N"), 42);
            camera.Connect();
            return camera;
        }

        private static BradanexApiInstance StartedInstance(BradanexCamera camera)
        {
            // The factory takes only the serial number. The instance joins the list before Start,
            // so it is kept whether or not Start succeeds.
            BradanexApiInstance instance = BradanexApiInstanceFactory.CreateBradanexApiInstance(camera.SerialNumber);
            lock (running) running.Add(instance);
            Assert.True(instance.Start());
            return instance;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 5000 ms, then evaluates the condition once more, so a
            // condition that turns true at the deadline still counts.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000) Thread.Sleep(20);
            return condition();
        }

        [Fact]
        public void EnqueuedRequests_AreMergedAppliedAndReadBack()
        {
            BradanexCamera camera = ConnectedCamera();
            var manager = new BradanexSettingsManager(StartedInstance(camera), null);

            // Two requests are queued back to back, and the applied result combines them: the
            // later frame rate 12 replaces 10, while gain 3 from the first request survives
            // because the second leaves it unset.
            manager.EnqueueSettingsRequest(new SettingsRequest { camera_settings = new CameraSettings { frame_rate_hz = 10, gain_db = 3 } });
            manager.EnqueueSettingsRequest(new SettingsRequest { camera_settings = new CameraSettings { frame_rate_hz = 12, exposure_time_ms = 5f } });

            // Exposure 5 comes only from the second request, so waiting for it means both requests
            // have been applied. The camera's own Settings must then also show frame rate 12.
            Assert.True(WaitFor(() => manager.CurrentSettings.camera_settings?.exposure_time_ms == 5f));
            CameraSettings applied = manager.CurrentSettings.camera_settings.Value;
            Assert.Equal(12, applied.frame_rate_hz);
            Assert.Equal((sbyte)3, applied.gain_db);
            Assert.Equal(12, camera.Settings.camera_settings.value.frame_rate_hz.value);
            Assert.True(manager.IsConnected);
            camera.Disconnect();
        }

        [Fact]
        public void StereoImageAndImuSample_FromTheCamera_ReachTheCallbacks()
        {
            BradanexCamera camera = ConnectedCamera();
            BradanexApiInstance instance = StartedInstance(camera);
            EncodedStereoImage? image = null;
            ImuData? imu = null;
            instance.SetCallback<EncodedStereoImage>(BradanexCallbackTypes.StereoImageCallback, i => image = i);
            instance.SetCallback<ImuData>(BradanexCallbackTypes.ImuDataCallback, d => imu = d);

            // No wait follows the sends, so both callbacks must have run before SendStereoImage
            // and SendImuData return.
            camera.SendStereoImage(new byte[] { 0xFF, 0xD8, 1 }, new byte[] { 0xFF, 0xD8, 2 });
            camera.SendImuData(7, new[] { 0.1f, 0.2f, 0.3f }, new[] { 0f, 0f, 9.81f });

            Assert.Equal(new byte[] { 0xFF, 0xD8, 1 }, image.Value.left_img_data);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 2 }, image.Value.right_img_data);
            Assert.Equal(7, imu.Value.packet_count);
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, imu.Value.rotational_velocity);
            Assert.Equal(9.81f, imu.Value.linear_acceleration[2]);
            camera.Disconnect();
        }

        [Fact]
        public void SystemStatusMonitor_ReportsAnOverheatedCameraWithAFullDisk()
        {
            BradanexCamera camera = ConnectedCamera();
            var monitor = new BradanexSystemStatusMonitor(StartedInstance(camera));
            int updates = 0;
            monitor.SystemStatusUpdated += (s, e) => updates++;
            camera.HousingTemperature = 71.5f;
            camera.HousingPressurePsi = 18f;
            camera.DiskUsagePercent = 100;
            // The camera takes ProductType as an int, and the monitor reports it back as the enum.
            camera.ProductType = (int)ProductType.DISCOVERY_STEREO;
            camera.IpAddresses = new[] { "127.0.0.1" };

            // An MCU status message alone must not raise SystemStatusUpdated; only the system
            // status message does, exactly once.
            camera.SendMcuStatus();
            Assert.Equal(0, updates);
            camera.SendSystemStatus();

            Assert.Equal(1, updates);
            Assert.Equal(71.5, monitor.HousingTemperature);
            Assert.Equal(18, monitor.HousingPressure);
            Assert.Equal(100, monitor.DiskUsagePercent);
            Assert.Equal(ProductType.DISCOVERY_STEREO, monitor.ProductType);
            Assert.Equal(camera.SerialNumber, monitor.SerialNumber);
            Assert.Equal(new[] { "127.0.0.1" }, monitor.IpAddresses);
            camera.Disconnect();
        }

        [Fact]
        public void CurrentSettings_WithExposureOutOfRange_AreDropped()
        {
            BradanexCamera camera = ConnectedCamera();
            BradanexApiInstance instance = StartedInstance(camera);
            int received = 0;
            instance.SetCallback<SettingsRequest>(BradanexCallbackTypes.CurrentSettingsCallback, s => received++);

            // An exposure of 30.5 ms is out of range, and the echoed settings are dropped before
            // the callback runs. 30 ms is delivered, so the boundary lies between the two values.
            instance.SendNewSettingsRequest(new SettingsRequest { camera_settings = new CameraSettings { exposure_time_ms = 30.5f } });
            Assert.Equal(0, received);
            instance.SendNewSettingsRequest(new SettingsRequest { camera_settings = new CameraSettings { exposure_time_ms = 30f } });
            Assert.Equal(1, received);
            camera.Disconnect();
        }

        [Fact]
        public void RemoveCallback_KeepsOtherHandlers_AndTheLastOneStopsDelivery()
        {
            BradanexCamera camera = ConnectedCamera();
            BradanexApiInstance instance = StartedInstance(camera);
            int first = 0, second = 0;
            // The handlers are kept in variables because RemoveCallback must be given the same
            // delegate instances that were registered.
            BradanexApiInstance.CallbackDelegate<EncodedStereoImage> h1 = i => first++, h2 = i => second++;
            instance.SetCallback(BradanexCallbackTypes.StereoImageCallback, h1);
            instance.SetCallback(BradanexCallbackTypes.StereoImageCallback, h2);

            // Removing h1 leaves h2 in place, so the first image counts only for second. Once h2
            // is removed too, the second image reaches no handler.
            instance.RemoveCallback(BradanexCallbackTypes.StereoImageCallback, h1);
            camera.SendStereoImage(new byte[1], new byte[1]);
            instance.RemoveCallback(BradanexCallbackTypes.StereoImageCallback, h2);
            camera.SendStereoImage(new byte[1], new byte[1]);

            Assert.Equal(0, first);
            Assert.Equal(1, second);
            camera.Disconnect();
        }

        [Fact]
        public void IsRecording_FollowsTheHeartbeat_AndStopStreamingEndsIt()
        {
            BradanexCamera camera = ConnectedCamera();
            BradanexApiInstance instance = StartedInstance(camera);
            var manager = new BradanexSettingsManager(instance, null);
            // IsRecording follows the streaming mode carried in the system status heartbeat, so
            // each change needs a SendSystemStatus before it shows.
            camera.StreamingMode = DataStreamingMode_e.STREAMING_RECORDING;
            camera.SendSystemStatus();
            Assert.True(manager.IsRecording);

            Assert.Equal(RETURN_CODE.Success, instance.StopStreaming().code);
            camera.SendSystemStatus();

            Assert.False(manager.IsRecording);
            camera.Disconnect();
        }

        [Fact]
        public void Instance_BeforeStart_AnswersNotInitialized()
        {
            // This instance is never started, so every request returns NotInitialized instead of
            // reaching a camera.
            BradanexApiInstance instance = BradanexApiInstanceFactory.CreateBradanexApiInstance("never-started");

            Assert.Equal(RETURN_CODE.NotInitialized, instance.SendNewSettingsRequest(new SettingsRequest()).code);
            Assert.Equal(RETURN_CODE.NotInitialized, instance.RequestSettings().code);
            Assert.Equal(RETURN_CODE.NotInitialized, instance.ClearCameraStorage().code);
        }

        [Fact]
        public void Start_WithTheCameraNotOnTheNetwork_Fails()
        {
            // No camera with this serial is connected, so Start returns false; the instance is
            // still kept in the list.
            BradanexApiInstance instance = BradanexApiInstanceFactory.CreateBradanexApiInstance("SN-absent");
            lock (running) running.Add(instance);

            Assert.False(instance.Start());
        }

        [Fact]
        public void Manager_ReportsACameraThatConnects()
        {
            var manager = new BradanexApiManager();
            string reported = null;
            // The event must fire with the serial number as soon as a camera connects after the
            // manager exists, and the serial must also appear in serialNumbers.
            manager.onNewBradanexCamera += serial => reported = serial;

            BradanexCamera camera = ConnectedCamera();

            Assert.Equal(camera.SerialNumber, reported);
            Assert.Contains(camera.SerialNumber, manager.serialNumbers);
            camera.Disconnect();
        }
    }
}
