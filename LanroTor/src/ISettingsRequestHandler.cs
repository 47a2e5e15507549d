/*
 * Exposes the current settings, connection and recording state, and queues new settings requests.
 */
using JalriNor.Api;

namespace LanroTor
{
    public interface ISettingsRequestHandler
    {
        SettingsRequest CurrentSettings { get; }
        bool IsConnected { get; }
        bool IsRecording { get; }
        void EnqueueSettingsRequest(SettingsRequest settingsRequest);
    }
}
