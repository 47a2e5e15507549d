/*
 * Names each kind of device message or data stream, used as the key when registering or removing
 * callbacks and when publishing topics.
 */
using JalriNor.Api;

namespace LanroTor
{
    public enum BradanexCallbackTypes
    {
        RGBDImageCallback,
        StereoImageCallback,
        StereoImageStillsCallback,
        ImageDataCallback,
        ImuDataCallback,
        VideoPacketCallback,
        SystemStatusCallback,
        CurrentSettingsCallback,
        MCUStatusCallback,
        NavDataCallback,
        RequestData,
        Heartbeat
    }
}
