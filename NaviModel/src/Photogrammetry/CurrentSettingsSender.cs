/*
 * Debounces local settings edits, sends them to a device API and reconciles them with the settings
 * the device reports back. Callers change currentSettings and call EnqueueRequest. That queues a
 * snapshot and wakes a background loop started by the constructor. The loop waits until one second
 * passes with no new request, sends only the newest snapshot, then waits for the device callback
 * to echo it back. SettingsCallback runs when the API reports settings and, depending on
 * changeRequest, adopts device values, wakes the loop or resends after a reconnect. changeRequest
 * and currentSettings are read and written by the caller, the loop and the callback.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using IDL.ALVETRO.VSLAM;
using LanroTor;
using JalriNor.Api;
using LanroTor.CustomSettings;

namespace NaviModel.Photogrammetry;

internal class CurrentSettingsSender {
    /// <summary>
    /// Records where the latest change came from; FirstEntry is the zero value, so a new instance
    /// starts in it.
    /// </summary>
    private enum SettingsChangeRequest {
        FirstEntry,
        Disconnected,
        UI,
        API,
        None
    }

    private ConcurrentQueue<SettingsRequestNonNull> settingsRequestsQueue = new();
    public SettingsRequestNonNull currentSettings;
    private SettingsChangeRequest changeRequest;
    private IBradanexApiInstance bradanexApiInstance;
    private Action<SettingsRequest> dirtySettingscallback;
    private SettingsRequest settingsLatestReceived;
    private CancellationTokenSource sendTaskCancelTokenSource;
    private ManualResetEvent sendTaskManualResetEvent;
    private AutoResetEvent settingsAutoResetEvent;
    private DateTime dirtyTime;
    /// <summary>
    /// Matches the hard-coded one-second debounce in SendRequestLoop; the reconnect path backdates
    /// dirtyTime by this amount to skip that wait.
    /// </summary>
    private int waitTime_s = 1;

    //returns true if it's neither disconnected nor still waiting for the first settings
    public bool IsConnected
        => changeRequest != SettingsChangeRequest.Disconnected && changeRequest != SettingsChangeRequest.FirstEntry;

    public CurrentSettingsSender(IBradanexApiInstance bradanexApiInstance, Action<SettingsRequest> dirtySettingsCallback) {
        currentSettings = CreateDefaultSettingsNonNull();
        this.bradanexApiInstance = bradanexApiInstance;
        dirtySettingscallback = dirtySettingsCallback;
        bradanexApiInstance.SetCallback<SettingsRequest>(BradanexCallbackTypes.CurrentSettingsCallback, SettingsCallback);

        sendTaskCancelTokenSource = new CancellationTokenSource();
        sendTaskManualResetEvent = new ManualResetEvent(false);
        settingsAutoResetEvent = new AutoResetEvent(false);
        // The loop runs until Dispose cancels the token and sets the wake event.
        Task.Run(() => { SendRequestLoop(sendTaskCancelTokenSource.Token); });
    }

    public void Disconnect() => changeRequest = SettingsChangeRequest.Disconnected;

    /// <summary>
    /// Does nothing while still in FirstEntry; otherwise it clears a Disconnected state and pushes
    /// the current settings again.
    /// </summary>
    public void Connect() {
        if (changeRequest == SettingsChangeRequest.FirstEntry)
            return;
        changeRequest = SettingsChangeRequest.None;
        EnqueueRequest();
    }

    public void EnqueueRequest() {
        // A change adopted from the device sets API in SettingsCallback; the next EnqueueRequest
        // is treated as that change's echo, so it is dropped and the flag cleared.
        if (changeRequest == SettingsChangeRequest.API) {
            changeRequest = SettingsChangeRequest.None;
            return;
        }

        if (changeRequest == SettingsChangeRequest.Disconnected)
            return;

        // Each call moves dirtyTime forward, which restarts the loop's one-second quiet period.
        settingsRequestsQueue.Enqueue(currentSettings);
        dirtyTime = DateTime.Now;
        sendTaskManualResetEvent.Set();
    }

    private void SendRequestLoop(CancellationToken cancellationToken) {
        while (!cancellationToken.IsCancellationRequested) {
            try {
                sendTaskManualResetEvent.WaitOne();
                if (cancellationToken.IsCancellationRequested)
                    break;
                // Marks a send in progress, so SettingsCallback treats incoming settings as the
                // echo and signals settingsAutoResetEvent instead of adopting them.
                changeRequest = SettingsChangeRequest.UI;
                // Debounce example: requests at t=0 and t=0.6 s leave this wait at about t=1.6 s,
                // and both collapse into one send.
                while ((DateTime.Now - dirtyTime).TotalSeconds < 1)
                    Thread.Sleep(10);

                // Reset comes after the wait, so any request enqueued from here on sets the event
                // again and triggers a further cycle.
                sendTaskManualResetEvent.Reset();

                SettingsRequestNonNull localSettingsRequest = new();
                // Only the last queued entry survives; earlier snapshots are discarded.
                while (!settingsRequestsQueue.IsEmpty)
                    settingsRequestsQueue.TryDequeue(out localSettingsRequest);

                var sendingSuccess = false;
                currentSettings = localSettingsRequest;

                // Runs one attempt; a failed return code ends it with sendingSuccess still false.
                for (var i = 0; i < 1; i++) {
                    settingsAutoResetEvent.Reset();
                    var code = bradanexApiInstance.SendNewSettingsRequest(SettingsRequestNonNull.ToNullable(currentSettings), 4f)
                        .code;

                    if (code != RETURN_CODE.Success)
                        continue;

                    // After a successful send, cancellation exits the method; otherwise it waits
                    // up to 10 s for the echo, and a timeout counts as failure.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    //it waits in this loop, the threads goes into sleep
                    if (!settingsAutoResetEvent.WaitOne(10000))
                        break;
                    //else if the settings request if identical to sent data
                    if (SettingsRequestNonNull
                        .FromNullable(settingsLatestReceived)
                        .Equals(localSettingsRequest)) {
                        sendingSuccess = true;
                        break;
                    }
                }

                // If a disconnect arrived during the send, the state stays Disconnected and
                // currentSettings is kept for resending on reconnect.
                if (changeRequest == SettingsChangeRequest.Disconnected)
                    continue;
                if (!sendingSuccess) {
                    // On failure or timeout, falls back to what the device last reported; a
                    // reported frame rate of -1 is replaced by the defaults.
                    currentSettings = SettingsRequestNonNull.FromNullable(settingsLatestReceived);
                    if (currentSettings.camera_settings.frame_rate_hz == -1)
                        currentSettings = CreateDefaultSettingsNonNull();
                }

                // Back in None, later device reports are adopted through the default branch of
                // SettingsCallback.
                changeRequest = SettingsChangeRequest.None;
            }
            catch (Exception e) {
                // Exceptions are logged and the loop goes back to waiting for the next request.
                Debug.WriteLine(e);
            }
        }
    }

    private void SettingsCallback(SettingsRequest settingsRequest) {
        // Stored in every state so the send loop can compare it with what it sent.
        settingsLatestReceived = settingsRequest;

        switch (changeRequest) {
            // The first report becomes currentSettings and is passed to dirtySettingscallback, the
            // only place that callback is invoked; changeRequest is left as FirstEntry.
            case SettingsChangeRequest.FirstEntry:
                currentSettings = SettingsRequestNonNull.FromNullable(settingsRequest);
                dirtySettingscallback(settingsRequest);
                settingsAutoResetEvent.Set();
                break;
            // A report while disconnected means the device is back: local settings are queued and
            // dirtyTime is set waitTime_s in the past, so the loop sends without the debounce
            // delay.
            case SettingsChangeRequest.Disconnected:
                settingsRequestsQueue.Enqueue(currentSettings);

                dirtyTime = DateTime.Now.AddSeconds(-waitTime_s);
                sendTaskManualResetEvent.Set();
                changeRequest = SettingsChangeRequest.None;
                break;
            // During a send the report is the echo; the loop compares it once woken here.
            case SettingsChangeRequest.UI:
                settingsAutoResetEvent.Set();
                break;
            // In None or API the change came from the device: it is adopted and marked API so the
            // next EnqueueRequest is swallowed.
            default:
                currentSettings = SettingsRequestNonNull.FromNullable(settingsRequest);
                changeRequest = SettingsChangeRequest.API;
                break;
        }
    }

    /// <summary>
    /// Used at construction and when a fallback report has a frame rate of -1.
    /// </summary>
    private SettingsRequest CreateDefaultSettings() {
        return new SettingsRequest {
            led_settings = new LedSettings { mode = StrobeOutput.ENABLED },
            camera_settings = new CameraSettings {
                frame_rate_hz = 20,
                exposure_time_ms = 2,
                gain_db = 1,
                undistort = true,
                auto_white_balance = WhiteBalanceMode.WB_DYNAMIC,
                auto_gain = new AutoGainSettings {
                    on = true,
                    max_gain_db = 10,
                    min_gain_db = 1
                },
                enable_169_aspect_ratio = false,
                auto_exposure = new AutoExposureSettings {
                    on = true,
                    max_exposure_ms = 30,
                    min_exposure_ms = 0.2f
                }
            },
            streaming_settings = new StreamingSettings {
                data_publishing_rate_hz = 4,
                max_bit_rate_Mbps = 20,
                video_scale_factor = VideoScaleFactor.HALF
            },
            device_logging_settings = new DeviceLoggingSettings {
                data_saving_rate_hz = 0,
                save_raw_img = false,
                save_processed_img = false,
                project_directory = "",
                clear_local_storage = false
            }
        };
    }

    private SettingsRequestNonNull CreateDefaultSettingsNonNull() => SettingsRequestNonNull.FromNullable(CreateDefaultSettings());

    /// <summary>
    /// Cancels first, then sets the wake event so a loop blocked on it sees the cancellation and
    /// exits; marking Disconnected stops EnqueueRequest from queuing more.
    /// </summary>
    public void Dispose() {
        sendTaskCancelTokenSource.Cancel();
        sendTaskManualResetEvent.Set();
        bradanexApiInstance.RemoveCallback<SettingsRequest>(BradanexCallbackTypes.CurrentSettingsCallback, SettingsCallback);
        changeRequest = SettingsChangeRequest.Disconnected;
    }
}
