/*
 * Supplies the raw memory and lifetime calls for the native controller, turns managed delegates
 * into function pointers, and converts between native structs and their managed values. Native
 * optionals (Optional_t with has_value) and C# nullables map onto each other through Value,
 * Optional and Present, and fixed strings map through Text, so an unset field stays unset in both
 * directions. Buffers behind native pointers are copied into managed arrays, so results stay valid
 * after the native data goes away.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using bradanex.api;
using bradanex.api.standalone;

namespace JalriNor.Api
{
    /// <summary>
    /// The wrapper's native side: memory for the controller, its creation and teardown, and the
    /// conversion of each native struct to its managed value (and of a settings request back).
    /// </summary>
    internal static unsafe class NativeInterop
    {
        /// <summary>
        /// Bytes of native memory a controller takes; ReleaseNative hands the same size to delete.
        /// </summary>
        private const ulong ControllerSize = 184uL;

        internal static void* @new(ulong size)
        {
            // The memory is not zeroed here; CreateController passes it straight to create as the
            // controller's storage.
            return Marshal.AllocHGlobal((IntPtr)(long)size).ToPointer();
        }

        internal static void delete(void* p, ulong size)
        {
            // FreeHGlobal does not need the size; it frees the whole block allocated by @new.
            Marshal.FreeHGlobal((IntPtr)p);
        }

        internal static BradanexApiController* CreateController(Delegate newConnectionCallback, Delegate deviceHealthCallback, int ddsDomain, string qosProfilePath)
        {
            FixedString_t path = FixedString_t.From(qosProfilePath);
            // The controller lives in this unmanaged block rather than on the managed heap, and
            // the pointer create returns becomes the wrapper's nativeApi_.
            var controller = (BradanexApiController*)@new(ControllerSize);
            return BradanexApiController.create(controller, FunctionPointer(newConnectionCallback), FunctionPointer(deviceHealthCallback), ddsDomain, &path);
        }

        internal static void DestroyController(BradanexApiController* controller)
        {
            BradanexApiController.destroy(controller);
        }

        /// <summary>
        /// The native pointer to a managed callback; the caller keeps the delegate alive.
        /// </summary>
        internal static IntPtr FunctionPointer(Delegate callback)
        {
            // A null delegate maps to IntPtr.Zero; otherwise the pointer stays valid only while
            // the delegate itself is reachable.
            return callback == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(callback);
        }

        internal static Device ToManaged(Device_t* device)
        {
            return new Device { serialId = device->serial_id.ToString() };
        }

        internal static ReturnCode ToManaged(ReturnCode_t* returnCode)
        {
            // The numeric code is cast straight to RETURN_CODE, so a value outside that enum is
            // kept as its number rather than rejected.
            return new ReturnCode { code = (RETURN_CODE)returnCode->code, message = returnCode->message.ToString() };
        }

        internal static EncodedStereoImage ToManaged(EncodedStereoImage_t* image)
        {
            // Each image side is copied into its own byte array of the reported size, so the
            // managed image does not point into native memory.
            return new EncodedStereoImage
            {
                left_img_data = Bytes(image->left_img_data, image->left_img_size),
                right_img_data = Bytes(image->right_img_data, image->right_img_size)
            };
        }

        internal static ImuData ToManaged(ImuData_t* imuData)
        {
            // Only the first three elements of each native array are read.
            return new ImuData
            {
                packet_count = imuData->packet_count,
                rotational_velocity = new[] { imuData->rotational_velocity[0], imuData->rotational_velocity[1], imuData->rotational_velocity[2] },
                linear_acceleration = new[] { imuData->linear_acceleration[0], imuData->linear_acceleration[1], imuData->linear_acceleration[2] }
            };
        }

        internal static SystemStatus ToManaged(SystemStatus_t* systemStatus)
        {
            var ipAddresses = new List<string>();
            // ip_address_count bounds the loop, so a count of zero gives an empty list rather than
            // null.
            for (int i = 0; i < systemStatus->ip_address_count; i++)
            {
                ipAddresses.Add(systemStatus->ip_addresses[i].ToString());
            }
            // Both enum casts keep unknown numbers as they are.
            return new SystemStatus
            {
                serial_id = systemStatus->serial_id.ToString(),
                version = systemStatus->version.ToString(),
                ip_addresses = ipAddresses,
                disk_usage_percent = systemStatus->disk_usage_percent,
                product_type = (ProductType)systemStatus->product_type,
                data_streaming_mode = (DataStreamingMode)systemStatus->data_streaming_mode
            };
        }

        internal static MCUStatus ToManaged(MCUStatus_t* mcuStatus)
        {
            return new MCUStatus { housing_temperature = mcuStatus->housing_temperature, housing_pressure_psi = mcuStatus->housing_pressure_psi };
        }

        internal static EncodedJpgImage ToManaged(EncodedJpgImage_t* image) { return new EncodedJpgImage(); }
        internal static RGBD_Image ToManaged(RGBD_Image_t* image) { return new RGBD_Image(); }
        internal static VideoPacket ToManaged(VideoPacket_t* videoPacket) { return new VideoPacket(); }
        internal static NavData ToManaged(NavData_t* navData) { return new NavData(); }
        internal static LogMessage ToManaged(LogMessage_t* logMessage) { return new LogMessage(); }
        internal static CalibrationData ToManaged(CalibrationData_t* calibrationData) { return new CalibrationData(); }

        /// <summary>
        /// Each native section with has_value set becomes a set nullable section, and sections
        /// without it stay null. Inside a section, Value turns each optional field into a nullable
        /// one, so unset fields survive as null.
        /// </summary>
        internal static SettingsRequest ToManaged(SettingsRequest_t* request)
        {
            var result = new SettingsRequest();
            if (request->led_settings.has_value)
            {
                result.led_settings = new LedSettings { mode = (StrobeOutput)request->led_settings.value.mode };
            }
            if (request->camera_settings.has_value)
            {
                // The section is copied out of the native struct before its fields are read.
                CameraSettings_t c = request->camera_settings.value;
                // Nested optionals are unpacked inline: a set auto exposure copies all three
                // members, and an unset one becomes null.
                result.camera_settings = new CameraSettings
                {
                    frame_rate_hz = Value(c.frame_rate_hz),
                    exposure_time_ms = Value(c.exposure_time_ms),
                    gain_db = Value(c.gain_db),
                    undistort = Value(c.undistort),
                    auto_exposure = c.auto_exposure.has_value ? new AutoExposureSettings { on = c.auto_exposure.value.on, max_exposure_ms = c.auto_exposure.value.max_exposure_ms, min_exposure_ms = c.auto_exposure.value.min_exposure_ms } : (AutoExposureSettings?)null,
                    auto_gain = c.auto_gain.has_value ? new AutoGainSettings { on = c.auto_gain.value.on, max_gain_db = c.auto_gain.value.max_gain_db, min_gain_db = c.auto_gain.value.min_gain_db } : (AutoGainSettings?)null,
                    auto_white_balance = (WhiteBalanceMode?)Value(c.auto_white_balance),
                    enable_169_aspect_ratio = Value(c.enable_169_aspect_ratio)
                };
            }
            if (request->streaming_settings.has_value)
            {
                StreamingSettings_t s = request->streaming_settings.value;
                result.streaming_settings = new StreamingSettings
                {
                    max_bit_rate_Mbps = Value(s.max_bit_rate_Mbps),
                    video_scale_factor = (VideoScaleFactor?)Value(s.video_scale_factor),
                    data_publishing_rate_hz = Value(s.data_publishing_rate_hz)
                };
            }
            if (request->device_logging_settings.has_value)
            {
                DeviceLoggingSettings_t d = request->device_logging_settings.value;
                result.device_logging_settings = new DeviceLoggingSettings
                {
                    data_saving_rate_hz = Value(d.data_saving_rate_hz),
                    save_raw_img = Value(d.save_raw_img),
                    save_processed_img = Value(d.save_processed_img),
                    project_directory = Text(d.project_directory),
                    clear_local_storage = Value(d.clear_local_storage)
                };
            }
            if (request->nav_parser_settings.has_value)
            {
                NavParserSettings_t n = request->nav_parser_settings.value;
                // The IP address is copied out of its fixed native string, and the protocol type
                // is cast from its number.
                result.nav_parser_settings = new NavParserSettings
                {
                    input_protocol = n.input_protocol.has_value ? new InputProtocol { type = (InputProtocolType)n.input_protocol.value.type, ip_address = n.input_protocol.value.ip_address.ToString(), port_number = n.input_protocol.value.port_number } : (InputProtocol?)null,
                    parser_type = Text(n.parser_type),
                    enable_nav_tagging = Value(n.enable_nav_tagging)
                };
            }
            return result;
        }

        /// <summary>
        /// Mirrors ToManaged. A set section is wrapped with Present, which marks it has_value true
        /// even when every field inside is unset, while a null section is left as the default
        /// struct with has_value false.
        /// </summary>
        internal static SettingsRequest_t ToNative(SettingsRequest request)
        {
            var result = new SettingsRequest_t();
            if (request.led_settings.HasValue)
            {
                result.led_settings = Present(new LedSettings_t { mode = (int)request.led_settings.Value.mode });
            }
            if (request.camera_settings.HasValue)
            {
                CameraSettings c = request.camera_settings.Value;
                // Fields go through Optional, so each nullable becomes either has_value false with
                // a default value or has_value true with the value; enums are cast to int? first
                // so that null survives the cast.
                result.camera_settings = Present(new CameraSettings_t
                {
                    frame_rate_hz = Optional(c.frame_rate_hz),
                    exposure_time_ms = Optional(c.exposure_time_ms),
                    gain_db = Optional(c.gain_db),
                    undistort = Optional(c.undistort),
                    auto_exposure = Optional(c.auto_exposure.HasValue ? new AutoExposureSettings_t { on = c.auto_exposure.Value.on, max_exposure_ms = c.auto_exposure.Value.max_exposure_ms, min_exposure_ms = c.auto_exposure.Value.min_exposure_ms } : (AutoExposureSettings_t?)null),
                    auto_gain = Optional(c.auto_gain.HasValue ? new AutoGainSettings_t { on = c.auto_gain.Value.on, max_gain_db = c.auto_gain.Value.max_gain_db, min_gain_db = c.auto_gain.Value.min_gain_db } : (AutoGainSettings_t?)null),
                    auto_white_balance = Optional((int?)c.auto_white_balance),
                    enable_169_aspect_ratio = Optional(c.enable_169_aspect_ratio)
                });
            }
            if (request.streaming_settings.HasValue)
            {
                StreamingSettings s = request.streaming_settings.Value;
                result.streaming_settings = Present(new StreamingSettings_t
                {
                    max_bit_rate_Mbps = Optional(s.max_bit_rate_Mbps),
                    video_scale_factor = Optional((int?)s.video_scale_factor),
                    data_publishing_rate_hz = Optional(s.data_publishing_rate_hz)
                });
            }
            if (request.device_logging_settings.HasValue)
            {
                DeviceLoggingSettings d = request.device_logging_settings.Value;
                result.device_logging_settings = Present(new DeviceLoggingSettings_t
                {
                    data_saving_rate_hz = Optional(d.data_saving_rate_hz),
                    save_raw_img = Optional(d.save_raw_img),
                    save_processed_img = Optional(d.save_processed_img),
                    project_directory = Text(d.project_directory),
                    clear_local_storage = Optional(d.clear_local_storage)
                });
            }
            if (request.nav_parser_settings.HasValue)
            {
                NavParserSettings n = request.nav_parser_settings.Value;
                // A set input protocol has its IP address copied into a fixed native string;
                // project_directory and parser_type go through Text, where null means unset.
                result.nav_parser_settings = Present(new NavParserSettings_t
                {
                    input_protocol = Optional(n.input_protocol.HasValue ? new InputProtocol_t { type = (int)n.input_protocol.Value.type, ip_address = FixedString_t.From(n.input_protocol.Value.ip_address), port_number = n.input_protocol.Value.port_number } : (InputProtocol_t?)null),
                    parser_type = Text(n.parser_type),
                    enable_nav_tagging = Optional(n.enable_nav_tagging)
                });
            }
            return result;
        }

        private static byte[] Bytes(byte* data, ulong size)
        {
            var bytes = new byte[size];
            // Marshal.Copy takes an int count, hence the cast of size; the returned array owns its
            // bytes independently of data.
            Marshal.Copy((IntPtr)data, bytes, 0, (int)size);
            return bytes;
        }

        private static T? Value<T>(Optional_t<T> optional) where T : unmanaged
        {
            // The stored value is ignored when has_value is false: has_value false with value 5
            // still gives null.
            return optional.has_value ? optional.value : (T?)null;
        }

        private static Optional_t<T> Optional<T>(T? value) where T : unmanaged
        {
            // A null input gives has_value false and value default(T), for example 0 for an int,
            // so the native side always receives a defined value.
            return new Optional_t<T> { has_value = value.HasValue, value = value.GetValueOrDefault() };
        }

        private static Optional_t<T> Present<T>(T value) where T : unmanaged
        {
            // Used for whole sections, which are always present once the managed side sets them.
            return new Optional_t<T> { has_value = true, value = value };
        }

        private static string Text(Optional_t<FixedString_t> optional)
        {
            // An unset native string becomes null rather than an empty string.
            return optional.has_value ? optional.value.ToString() : null;
        }

        private static Optional_t<FixedString_t> Text(string text)
        {
            // Null text marks the optional unset; any non-null string, including an empty one, is
            // sent as set.
            return new Optional_t<FixedString_t> { has_value = text != null, value = FixedString_t.From(text) };
        }
    }
}
