/*
 * Describes a handle for one device. It starts the connection, registers and removes typed
 * callbacks, sends commands with default timeouts, and is disposable.
 */
using System;
using JalriNor.Api;
using static LanroTor.BradanexApiInstance;

namespace LanroTor
{
    /// <summary>
    /// API bound to one device, named by serialNumber, with callbacks chosen by
    /// BradanexCallbackTypes.
    /// </summary>
    public interface IBradanexApiInstance : IDisposable
    {
        string serialNumber { get; }
        bool Start();
        /// <summary>
        /// BradanexSystemStatusMonitor pairs each SetCallback with a RemoveCallback that uses the
        /// same type, kind and delegate.
        /// </summary>
        void SetCallback<T>(BradanexCallbackTypes callbackType, CallbackDelegate<T> callbackFunction);
        void RemoveCallback<T>(BradanexCallbackTypes callbackType, CallbackDelegate<T> callbackFunction);
        /// <summary>
        /// Defaults are 4 for stopping and for settings requests, and 1 for clearing storage.
        /// </summary>
        ReturnCode StopStreaming(float timeout = 4);
        ReturnCode SendNewSettingsRequest(SettingsRequest request, float timeout = 4);
        ReturnCode ClearCameraStorage(float timeout = 1f);
        ReturnCode RequestSettings();
        Action<Device> GetNewConnectionCallback();
        void PublishTopic(BradanexCallbackTypes callbackType);
    }
}
