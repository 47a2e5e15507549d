// Stands for the native controller class of the camera maker's C++ library
// (bradanex::api::BradanexApiController): it joins a DDS domain, tells its new-connection callback
// about every camera there, keeps each camera's callback function pointers and passes requests on to
// the camera. The caller allocates the controller's memory and frees it after destroy.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using bradanex.api.standalone;

namespace bradanex.api
{
    public enum CallbackType_e
    {
        RGBD_IMAGE, STEREO_IMAGE, STEREO_STILLS_PREVIEW, IMAGE_DATA, IMU_DATA,
        VIDEO_PACKET, SYSTEM_STATUS, CURRENT_SETTINGS, MCU_STATUS, NAV_DATA
    }

    public enum CalibrationFormat_e { NATIVE, AGISOFT, ZEPHYR_3D }

    public unsafe struct BradanexApiController
    {
        private IntPtr state;

        // The stand-in reads no QoS profile, and its cameras report no health issues, so the
        // device-health callback is taken but never called.

        public static BradanexApiController* create(BradanexApiController* self, IntPtr newConnectionCallback, IntPtr deviceHealthCallback, int ddsDomain, FixedString_t* qosProfilePath)
        {
            var controller = new ControllerState(ddsDomain, newConnectionCallback);
            self->state = GCHandle.ToIntPtr(GCHandle.Alloc(controller));
            controller.Join();
            return self;
        }

        public static void destroy(BradanexApiController* self)
        {
            GCHandle handle = GCHandle.FromIntPtr(self->state);
            ((ControllerState)handle.Target).Leave();
            handle.Free();
            self->state = IntPtr.Zero;
        }

        public static ReturnCode_t setCallback(BradanexApiController* self, FixedString_t* serialNumber, CallbackType_e type, IntPtr callback)
        {
            State(self).SetCallback(serialNumber->ToString(), type, callback);
            return ReturnCode_t.Of(ReturnCode_e.SUCCESS, "");
        }

        public static ReturnCode_t sendNewSettingsRequest(BradanexApiController* self, FixedString_t* serialNumber, SettingsRequest_t* request, float timeout_sec)
        {
            BradanexCamera camera = State(self).Find(serialNumber);
            return camera == null ? NotFound(serialNumber) : camera.ApplySettings(request);
        }

        public static ReturnCode_t clearCameraStorage(BradanexApiController* self, FixedString_t* serialNumber, float timeout_sec)
        {
            BradanexCamera camera = State(self).Find(serialNumber);
            return camera == null ? NotFound(serialNumber) : camera.ClearStorage();
        }

        public static ReturnCode_t startStreaming(BradanexApiController* self, FixedString_t* serialNumber, float timeout_sec)
        {
            BradanexCamera camera = State(self).Find(serialNumber);
            return camera == null ? NotFound(serialNumber) : camera.SetStreaming(true);
        }

        public static ReturnCode_t stopStreaming(BradanexApiController* self, FixedString_t* serialNumber, float timeout_sec)
        {
            BradanexCamera camera = State(self).Find(serialNumber);
            return camera == null ? NotFound(serialNumber) : camera.SetStreaming(false);
        }

        /// <summary>
        /// Writes up to capacity devices and returns how many cameras the domain holds, so a first
        /// call with no buffer gives the size to allocate.
        /// </summary>
        public static int getKnownDevices(BradanexApiController* self, Device_t* devices, int capacity)
        {
            List<BradanexCamera> cameras = BradanexCamera.OnNetwork(State(self).DdsDomain);
            for (int i = 0; i < cameras.Count && i < capacity; i++)
            {
                devices[i].serial_id = FixedString_t.From(cameras[i].SerialNumber);
            }
            return cameras.Count;
        }

        public static ReturnCode_t getCalibrationData(BradanexApiController* self, FixedString_t* serialNumber, CalibrationData_t* data)
        {
            return State(self).Find(serialNumber) == null ? NotFound(serialNumber) : NoCalibration();
        }

        public static ReturnCode_t saveCalibration(BradanexApiController* self, FixedString_t* serialNumber, FixedString_t* path, CalibrationFormat_e format)
        {
            return State(self).Find(serialNumber) == null ? NotFound(serialNumber) : NoCalibration();
        }

        private static ControllerState State(BradanexApiController* self)
        {
            return (ControllerState)GCHandle.FromIntPtr(self->state).Target;
        }

        private static ReturnCode_t NotFound(FixedString_t* serialNumber)
        {
            return ReturnCode_t.Of(ReturnCode_e.DEVICE_NOT_FOUND, "No camera " + serialNumber->ToString() + " in the domain");
        }

        // The stand-in cameras carry no factory calibration.
        private static ReturnCode_t NoCalibration()
        {
            return ReturnCode_t.Of(ReturnCode_e.FAILURE, "The camera holds no calibration");
        }
    }

    /// <summary>
    /// What a controller keeps: its domain, its new-connection callback and the callbacks set per
    /// camera and kind. Live controllers are listed so cameras can reach them.
    /// </summary>
    internal unsafe class ControllerState
    {
        private static readonly List<ControllerState> live = new List<ControllerState>();

        internal readonly int DdsDomain;
        private readonly IntPtr newConnectionCallback;
        private readonly Dictionary<string, IntPtr[]> callbacks = new Dictionary<string, IntPtr[]>();

        internal ControllerState(int ddsDomain, IntPtr newConnectionCallback)
        {
            DdsDomain = ddsDomain;
            this.newConnectionCallback = newConnectionCallback;
        }

        internal void Join()
        {
            lock (live) live.Add(this);
            foreach (BradanexCamera camera in BradanexCamera.OnNetwork(DdsDomain))
            {
                Announce(camera);
            }
        }

        internal void Leave()
        {
            lock (live) live.Remove(this);
        }

        internal BradanexCamera Find(FixedString_t* serialNumber)
        {
            return BradanexCamera.OnNetwork(DdsDomain).Find(c => c.SerialNumber == serialNumber->ToString());
        }

        internal void SetCallback(string serialNumber, CallbackType_e type, IntPtr callback)
        {
            lock (callbacks)
            {
                if (!callbacks.TryGetValue(serialNumber, out IntPtr[] perType))
                {
                    perType = callbacks[serialNumber] = new IntPtr[Enum.GetValues(typeof(CallbackType_e)).Length];
                }
                perType[(int)type] = callback;
            }
        }

        private void Announce(BradanexCamera camera)
        {
            Device_t device = new Device_t { serial_id = FixedString_t.From(camera.SerialNumber) };
            Call(newConnectionCallback, &device);
        }

        internal static void AnnounceToDomain(BradanexCamera camera)
        {
            foreach (ControllerState controller in InDomain(camera.DdsDomain)) controller.Announce(camera);
        }

        /// <summary>
        /// Hands one message of a camera to every controller of its domain that set a callback of
        /// that kind for it; the data lives only for the call, as in the native library.
        /// </summary>
        internal static void Deliver(BradanexCamera camera, CallbackType_e type, void* data)
        {
            foreach (ControllerState controller in InDomain(camera.DdsDomain))
            {
                IntPtr callback = IntPtr.Zero;
                lock (controller.callbacks)
                {
                    if (controller.callbacks.TryGetValue(camera.SerialNumber, out IntPtr[] perType)) callback = perType[(int)type];
                }
                Call(callback, data);
            }
        }

        private static List<ControllerState> InDomain(int ddsDomain)
        {
            lock (live) return live.FindAll(c => c.DdsDomain == ddsDomain);
        }

        private static void Call(IntPtr callback, void* data)
        {
            if (callback != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void*, void>)callback)(data);
            }
        }
    }
}
