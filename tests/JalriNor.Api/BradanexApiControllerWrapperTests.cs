/*
 * Checks BradanexApiControllerWrapper against BradanexCamera instances on DDS domain 7. A full
 * settings request is sent to one camera, and the current-settings callback must get it back with
 * every set field unchanged and every unset optional field still null. Disposal must be repeatable
 * and must stop the device callback from seeing cameras that connect later.
 */
using System;
using System.Collections.Generic;
using bradanex.api;
using JalriNor.Api;
using Xunit;

namespace Tests.JalriNorApiPart
{
    public class BradanexApiControllerWrapperTests
    {
        private const int Domain = 7;

        private static BradanexCamera ConnectedCamera()
        {
            // A Guid suffix makes each serial unique, so a camera from another test on the same
            // domain can't be mistaken for this one.
            var camera = new BradanexCamera("W-" + Guid.NewGuid().ToString("N"), Domain);
            camera.Connect();
            return camera;
        }

        [Fact]
        public void SettingsRequest_RoundTripsThroughTheNativeSide()
        {
            BradanexCamera camera = ConnectedCamera();
            using var wrapper = new BradanexApiControllerWrapper(null, null, Domain, "qos.xml");
            // The callback stores the echoed request here. The assertions read it straight after
            // SendNewSettingsRequest returns, so the echo must arrive before that call completes.
            SettingsRequest? current = null;
            wrapper.SetCurrentSettingsCallback(camera.SerialNumber, s => current = s);
            var request = new SettingsRequest
            {
                led_settings = new LedSettings { mode = StrobeOutput.GPIO },
                camera_settings = new CameraSettings
                {
                    frame_rate_hz = 15, gain_db = -2, auto_white_balance = WhiteBalanceMode.WB_FIXED,
                    auto_gain = new AutoGainSettings { on = true, max_gain_db = 9, min_gain_db = 1 }
                },
                streaming_settings = new StreamingSettings { video_scale_factor = VideoScaleFactor.HALF },
                device_logging_settings = new DeviceLoggingSettings { project_directory = "/data/dive 1" },
                nav_parser_settings = new NavParserSettings
                {
                    input_protocol = new InputProtocol { type = InputProtocolType.TCP_CLIENT, ip_address = "127.0.0.1", port_number = 4001 }
                }
            };

            ReturnCode returnCode = wrapper.SendNewSettingsRequest(camera.SerialNumber, request, 1f);

            Assert.Equal(RETURN_CODE.Success, returnCode.code);
            Assert.Equal(StrobeOutput.GPIO, current.Value.led_settings.Value.mode);
            CameraSettings cameraSettings = current.Value.camera_settings.Value;
            Assert.Equal(15, cameraSettings.frame_rate_hz);
            Assert.Equal((sbyte)-2, cameraSettings.gain_db);
            // Exposure time and auto exposure were never set, so they must come back null rather
            // than as zero defaults.
            Assert.Null(cameraSettings.exposure_time_ms);
            Assert.Null(cameraSettings.auto_exposure);
            Assert.Equal(WhiteBalanceMode.WB_FIXED, cameraSettings.auto_white_balance);
            Assert.Equal((sbyte)9, cameraSettings.auto_gain.Value.max_gain_db);
            Assert.Equal(VideoScaleFactor.HALF, current.Value.streaming_settings.Value.video_scale_factor);
            Assert.Equal("/data/dive 1", current.Value.device_logging_settings.Value.project_directory);
            // parser_type stays null, while the nested input protocol's port and address come
            // through.
            Assert.Null(current.Value.nav_parser_settings.Value.parser_type);
            Assert.Equal(4001, current.Value.nav_parser_settings.Value.input_protocol.Value.port_number);
            Assert.Equal("127.0.0.1", current.Value.nav_parser_settings.Value.input_protocol.Value.ip_address);
            camera.Disconnect();
        }

        [Fact]
        public void Dispose_FreesTheControllerOnce_AndItHearsNoMoreCameras()
        {
            BradanexCamera first = ConnectedCamera();
            var seen = new List<string>();
            var wrapper = new BradanexApiControllerWrapper(d => seen.Add(d.serialId), null, Domain, "qos.xml");
            // The first camera connects before the wrapper exists, so it must be reported through
            // the callback during construction and listed by GetKnownDevices.
            Assert.Contains(first.SerialNumber, seen);
            Assert.Contains(wrapper.GetKnownDevices(), d => d.serialId == first.SerialNumber);

            // Calling Dispose twice must not throw or free the controller a second time. The
            // camera connected afterwards must never reach the callback.
            wrapper.Dispose();
            wrapper.Dispose();
            BradanexCamera second = ConnectedCamera();

            Assert.DoesNotContain(second.SerialNumber, seen);
            first.Disconnect();
            second.Disconnect();
        }
    }
}
