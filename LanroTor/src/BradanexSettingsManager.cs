/*
 * Keeps camera settings in step with the Bradanex API. On construction it registers callbacks for
 * settings and system status, polls for settings once per second until a reply arrives, and starts
 * a background sender. Callers queue settings requests, and the sender waits until no new request
 * has come in for 100 ms, then merges everything queued into one request and sends it. Settings
 * replies update CurrentSettings, and the first one that passes validation also goes to the dirty
 * settings callback. The sender reaches the manager only through a weak reference, so the
 * finalizer can run and call Stop, which detaches the callbacks and ends both loops.
 */
using System;
using System.Threading;
using JalriNor.Api;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace LanroTor
{
    /// <summary>
    /// Connection and settings handler for Bradanex camera system
    /// </summary>
    public class BradanexSettingsManager : ISettingsRequestHandler
    {
        /// <summary>
        /// Written by SystemStatusCallback when a status reply arrives and read by IsRecording.
        /// </summary>
        private DataStreamingMode streamingMode;
        private SettingsRequest currentSettings;
        private ConcurrentQueue<SettingsRequest> settingsRequestQueue = new ConcurrentQueue<SettingsRequest>();
        private CancellationTokenSource requestLoopCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Set whenever CurrentSettings is assigned, and the polling loop in StartRequestLoop ends
        /// once it is true; SettingsCallback clears it when validation fails.
        /// </summary>
        private bool validSettingsReceived;

        private IBradanexApiInstance bradanexApiInstance;

        #region settings
        public SettingsRequest CurrentSettings { get 
            {
                return currentSettings;
            }
            private set
            {
                validSettingsReceived = true;
                currentSettings = value;
            }
        }

        public bool IsRecording
        {
            get { return (streamingMode == DataStreamingMode.Streaming_Recording); }
        }

        public bool IsConnected
        {
            get { return currentSettings.camera_settings != null; }
        }

        #endregion settings

        #region Settings enqueuing and sending

        private Task senderLoop;
        private ManualResetEvent senderLoopManualResetEvent = new ManualResetEvent(false);
        private CancellationTokenSource senderLoopCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Serves both as the sender loop's wake-up timeout and as the quiet period DoSend waits
        /// after the latest enqueue.
        /// </summary>
        private const int SenderLoopWaitTime_ms = 100;

        /// <summary>
        /// Stamped on every enqueue; DoSend holds off until this time is at least
        /// SenderLoopWaitTime_ms old, so a burst of requests goes out as a single send.
        /// </summary>
        private DateTime latestSettingsRequestEnqueueTime;

        /// <summary>
        /// False until the first accepted settings arrive; after that, the dirty settings callback
        /// is no longer invoked.
        /// </summary>
        private bool hack;

        #endregion Settings enqueuing and sending

        public BradanexSettingsManager(IBradanexApiInstance bradanexApiInstance, Action<SettingsRequest> dirtySettingsCallback)
        {
            if (bradanexApiInstance == null)
            {
                throw new ArgumentNullException(nameof(bradanexApiInstance));
            }
            this.bradanexApiInstance = bradanexApiInstance;

            // The callbacks are registered before the loops start, so a reply to the first
            // RequestSettings call is not missed.
            this.bradanexApiInstance.SetCallback<SettingsRequest>(BradanexCallbackTypes.CurrentSettingsCallback, SettingsCallback);
            this.bradanexApiInstance.SetCallback<SystemStatus>(BradanexCallbackTypes.SystemStatusCallback, SystemStatusCallback);
            this.dirtySettingsCallback = dirtySettingsCallback;

            StartRequestLoop();
            StartSenderLoop();
        }

        ~BradanexSettingsManager()
        {
            Stop();
        }

        public void EnqueueSettingsRequest(SettingsRequest settingsRequest)
        {
            settingsRequestQueue.Enqueue(settingsRequest);
            latestSettingsRequestEnqueueTime = DateTime.Now;
            // Setting the event wakes the sender loop, but the quiet period in DoSend still delays
            // the actual send.
            senderLoopManualResetEvent.Set();
        }

        public void StartRequestLoop()
        {
            StopRequestLoop();
            requestLoopCancellationTokenSource = new CancellationTokenSource();
            // Polls once per second. For example, if the first reply arrives after 2.5 s,
            // RequestSettings has been called at 0, 1 and 2 s, and the check at 3 s exits the
            // loop.
            Task.Run(() =>
            {
                while (!validSettingsReceived && !requestLoopCancellationTokenSource.Token.IsCancellationRequested)
                {
                    RequestSettings();
                    Thread.Sleep(1000);
                }
            }, requestLoopCancellationTokenSource.Token);
        }

        public void StopRequestLoop()
        {
            // Cancel throws ObjectDisposedException when an earlier stop has already disposed the
            // source, and the empty catch absorbs it.
            try
            {
                requestLoopCancellationTokenSource?.Cancel();
                requestLoopCancellationTokenSource?.Dispose();
            }
            catch
            {
                // Do nothing
            }
        }

        private Action<SettingsRequest> dirtySettingsCallback;

        private void SettingsCallback(SettingsRequest settingsRequest)
        {
            if (!ValidateReceivedSettings(settingsRequest))
            {
                validSettingsReceived = false;
                return;
            }

            if (!hack)
            {
                hack = true;
                // The callback gets the new settings before CurrentSettings is assigned, so while
                // it runs, CurrentSettings still holds the previous value.
                if (this.dirtySettingsCallback != null)
                {
                    dirtySettingsCallback(settingsRequest);
                }
            }
            CurrentSettings = settingsRequest;
        }

        private void SystemStatusCallback(SystemStatus systemStatus)
        {
            streamingMode = systemStatus.data_streaming_mode;
        }

        private bool ValidateReceivedSettings(SettingsRequest settingsRequest)
        {
            return true;
        }

        #region sender related

        private void StartSenderLoop()
        {
            // Locals are captured instead of this, so the task holds the manager only weakly and
            // the finalizer can still run.
            var weakSelf = new WeakReference<BradanexSettingsManager>(this);
            var resetEvent = senderLoopManualResetEvent;
            var tokenSource = senderLoopCancellationTokenSource;
            senderLoop = Task.Run(() => RunSenderLoop(weakSelf, resetEvent, tokenSource));
        }

        private static void RunSenderLoop(WeakReference<BradanexSettingsManager> weakSelf, ManualResetEvent resetEvent, CancellationTokenSource tokenSource)
        {
            while (!tokenSource.IsCancellationRequested)
            {
                // The timeout lets the loop check every 100 ms whether the manager has been
                // collected, even when nothing has been enqueued.
                bool signalled = resetEvent.WaitOne(SenderLoopWaitTime_ms);
                if (tokenSource.IsCancellationRequested || !SendIfAlive(weakSelf, signalled)) break;
            }
        }

        /// <summary>
        /// Keeping the strong reference in this separate, non-inlined frame means it is dropped on
        /// return and is not kept alive by the loop's own frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SendIfAlive(WeakReference<BradanexSettingsManager> weakSelf, bool signalled)
        {
            BradanexSettingsManager self;
            if (!weakSelf.TryGetTarget(out self)) return false;
            if (signalled) self.DoSend();
            return true;
        }

        private void DoSend()
        {
            if (!senderLoopCancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Example: with requests enqueued at t=0 and t=50 ms, this loop sleeps in 10
                    // ms steps until about t=150 ms, and then both requests are merged into one
                    // send.
                    while ((DateTime.Now - latestSettingsRequestEnqueueTime).TotalMilliseconds < SenderLoopWaitTime_ms)
                    {
                        Thread.Sleep(10);
                    }

                    // Resetting before draining means a request enqueued during the drain sets the
                    // event again and is not lost; resetting after the drain could leave it queued
                    // until the next enqueue.
                    senderLoopManualResetEvent.Reset();

                    // Starts from an empty request and folds in each queued request, oldest first,
                    // through SettingsRequestMerger.Merge.
                    var newSettings = new SettingsRequest();
                    while (!settingsRequestQueue.IsEmpty)
                    {
                        SettingsRequest settingsRequest;
                        settingsRequestQueue.TryDequeue(out settingsRequest);
                        newSettings = SettingsRequestMerger.Merge(newSettings, settingsRequest);
                    }
                    bradanexApiInstance.SendNewSettingsRequest(newSettings, 4.0f);
                }
                catch (Exception)
                {
                }
            }
        }

        private void RequestSettings()
        {
            bradanexApiInstance.RequestSettings();
        }

        #endregion sender related

        /// <summary>
        /// Called from the finalizer; it removes callbacks, stops polling and ends the sender
        /// loop.
        /// </summary>
        private void Stop()
        {
            bradanexApiInstance.RemoveCallback<SettingsRequest>(BradanexCallbackTypes.CurrentSettingsCallback, SettingsCallback);
            bradanexApiInstance.RemoveCallback<SystemStatus>(BradanexCallbackTypes.SystemStatusCallback, SystemStatusCallback);
            StopRequestLoop();
            senderLoopCancellationTokenSource.Cancel();
            // Cancelling alone would leave the loop blocked for up to 100 ms in WaitOne; setting
            // the event wakes it so it sees the cancellation and exits.
            senderLoopManualResetEvent.Set();
        }
    }
}
