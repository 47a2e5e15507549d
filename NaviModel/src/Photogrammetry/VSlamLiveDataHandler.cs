/*
 * Receives live data items from a SLAM provider, turns vslam status messages into a tracking state
 * and display text, and forwards each handled item to the application's live data handler. Each
 * received item is first moved to the UI thread when required. Text values that parse as numbers
 * are forwarded as numbers, and the loop closure indicator text is kept for display. After an
 * internal error status, the tracking status updates are held back for one second.
 */
using Alvetro.Utils.LiveData;
using SLAMBridge;
using System;
using System.Globalization;
using ILiveDataProvider = Alvetro.Utils.LiveData.ILiveDataProvider;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Class that is responsible for retrieving VSLAM data from some ILivedataProvider and send it to some other ILiveDataHandler.
    /// </summary>
    public class VSlamLiveDataHandler
    {
        private readonly ILiveDataProvider renriNixLiveDataProvider;
        private readonly IGlobalSingletonWrapper globalSingletonWrapper;
        private SLAMBridge.ILiveDataProvider vSlamLiveDataProvider = null;
        private TrackingState trackingState;
        public string LoopClosureIndicatorColor { get; private set; }
        public string VSlamStatusText { get; private set; }
        public event TrackingStateChangedEventHandler TrackingStateChanged;
        public delegate void TrackingStateChangedEventHandler(VSlamLiveDataHandler sender, TrackingState newTrackingState, TrackingState prevTrackingState);
        public TrackingState TrackingState
        {
            get => trackingState;
            private set
            {
                // TrackingStateChanged is raised only when the value actually changes, with the
                // new state first and the previous state second.
                if (trackingState == value)
                {
                    return;
                }
                var previousState = trackingState;
                trackingState = value;

                TrackingStateChanged?.Invoke(this, value, previousState);
            }
        }

        /// <summary>
        /// MinValue means no internal error has been seen yet, so status updates are allowed from
        /// the start.
        /// </summary>
        DateTime timeOfInternalErrorEncountered = DateTime.MinValue;

        public VSlamLiveDataHandler(ILiveDataProvider renriNixLiveDataProvider, IGlobalSingletonWrapper globalSingletonWrapper)
        {
            ResetTrackingState();

            this.renriNixLiveDataProvider = renriNixLiveDataProvider;
            this.globalSingletonWrapper = globalSingletonWrapper;
        }

        /// <summary>
        /// Detaches this handler from the previous provider before attaching the new one, so the
        /// old source stops delivering here. Passing null only detaches.
        /// </summary>
        public void SetVSlamLiveDataProvider(SLAMBridge.ILiveDataProvider vSlamLiveDataProvider)
        {
            if (this.vSlamLiveDataProvider != null)
            {
                this.vSlamLiveDataProvider.OnLiveDataReceived -= vSLamLiveDataProvider_OnLiveDataReceived;
            }

            this.vSlamLiveDataProvider = vSlamLiveDataProvider;
            if (this.vSlamLiveDataProvider != null)
            {
                this.vSlamLiveDataProvider.OnLiveDataReceived += vSLamLiveDataProvider_OnLiveDataReceived;
            }
        }

        /// <summary>
        /// Unsubscribes but keeps the provider reference, then resets the status text, the
        /// indicator color and the state.
        /// </summary>
        public void Stop()
        {
            if (vSlamLiveDataProvider != null)
            {
                vSlamLiveDataProvider.OnLiveDataReceived -= vSLamLiveDataProvider_OnLiveDataReceived;
            }
            ResetTrackingState();
        }

        public void ResetTrackingState()
        {
            VSlamStatusText = "Ready";
            LoopClosureIndicatorColor = string.Empty;
            TrackingState = TrackingState.Unknown;
        }

        #region Event handlers
        /// <summary>
        /// Handler for the OnLiveDataReceived event fires by the VSlam live data provider, passing on a IDL.ALVETRO.VSLAM.LiveData object
        /// containing the IDL data structure from the VSlam DataReader.
        /// </summary>
        /// <param name="liveData">IDL.ALVETRO.VSLAM.LiveData object containing the data.</param>
        private void vSLamLiveDataProvider_OnLiveDataReceived(IDL.ALVETRO.VSLAM.LiveData liveData)
        {
            if (globalSingletonWrapper == null)
            {
                return;
            }

            // Re-enters this same handler on the UI thread and returns, so the code below runs on
            // that thread.
            if (globalSingletonWrapper.MF_InvokeRequired)
            {
                globalSingletonWrapper.Invoke((GlobalSingleton.voidDel)(() => vSLamLiveDataProvider_OnLiveDataReceived(liveData)));
                return;
            }

            // Discriminator of the data union: 1 carries text and 2 carries a number; any other
            // kind throws.
            switch (liveData.data()._d())
            {
                case 1:
                    // Status items in the vslam category, compared case-insensitively, are mapped
                    // rather than forwarded raw.
                    if (liveData.name().to_string().ToLower() == "status" && liveData.category().to_string().ToLower() == "vslam")
                    {
                        HandleVSLAMStatus(liveData);
                    }
                    else
                    {
                        // Parsing uses the invariant culture, so "12.5" becomes 12.5 whatever the
                        // machine locale. Text that does not parse is forwarded as text.
                        if (double.TryParse(liveData.data().text().to_string(), NumberStyles.Number, CultureInfo.InvariantCulture, out double num))
                        {
                            if (liveData.name().to_string().ToLower() == "loop closure indicator")
                            {
                                // The indicator text is stored for display and is still forwarded
                                // as a number below.
                                HandleLoopClosureIndicator(liveData);
                            }

                            AddLiveData(renriNixLiveDataProvider, num, liveData.name().to_string(), liveData.category().to_string());
                        }
                        else
                        {
                            AddLiveData(renriNixLiveDataProvider, liveData.data().text().to_string(), liveData.name().to_string(), liveData.category().to_string());
                        }
                    }

                    break;

                case 2:
                    AddLiveData(renriNixLiveDataProvider, liveData.data().number(), liveData.name().to_string(), liveData.category().to_string());
                    break;

                default:
                    throw new NotImplementedException($"LiveData type {liveData.data()._d()} not implemented in VSlamLiveDataHandler.");
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Maps known status texts to a display text and a tracking state, then forwards the
        /// display text instead of the raw status. The four tracking statuses return without
        /// forwarding when they arrive within one second of an internal error.
        /// </summary>
        private void HandleVSLAMStatus(IDL.ALVETRO.VSLAM.LiveData liveData)
        {
            switch (liveData.data().text().to_string())
            {
                case "ROV TRACK LOST":
                    if (AllowedToUpdateVSLAMStatus())
                    {
                        VSlamStatusText = "Go to last tracked key image";
                        TrackingState = TrackingState.Lost;
                    }
                    else
                    {
                        return;
                    }
                    break;

                case "ROV TRACKING OK":
                    if (AllowedToUpdateVSLAMStatus())
                    {
                        VSlamStatusText = "Tracking OK";
                        TrackingState = TrackingState.OK;
                    }
                    else
                    {
                        return;
                    }
                    break;


                case "ROV NOT INITIALIZED":
                    if (AllowedToUpdateVSLAMStatus())
                    {
                        VSlamStatusText = "Align camera with structure";
                        TrackingState = TrackingState.Unknown;
                    }
                    else
                    {
                        return;
                    }
                    break;

                case "Awaiting Bradanex Camera Stereo frame data":
                    if (AllowedToUpdateVSLAMStatus())
                    {
                        VSlamStatusText = "No frames received";
                        TrackingState = TrackingState.BandwidthIssues;
                    }
                    else
                    {
                        return;
                    }
                    break;
                case "Internal error":
                    // Starts the one-second hold that AllowedToUpdateVSLAMStatus checks. Example:
                    // after an error at t, "ROV TRACKING OK" at t+0.5 s is dropped, while the same
                    // status at t+1.2 s applies.
                    timeOfInternalErrorEncountered = DateTime.Now;
                    VSlamStatusText = "Internal error";
                    TrackingState = TrackingState.Unknown;
                    break;
                case "Bandwidth lower than acceptable value":
                    // Leaves the text and state unchanged; the current text is still forwarded
                    // below.
                    break;

                default:
                    // Any unrecognised status resets the display to Ready and the state to
                    // Unknown.
                    VSlamStatusText = "Ready";
                    TrackingState = TrackingState.Unknown;
                    // Show status text anyway
                    break;

            }

            AddLiveData(renriNixLiveDataProvider, VSlamStatusText, liveData.name().to_string(), liveData.category().to_string());
        }

        bool AllowedToUpdateVSLAMStatus()
        {

            // Strictly more than one second must have passed since the last internal error.
            return (DateTime.Now - timeOfInternalErrorEncountered).TotalSeconds > 1;
        }

        private void HandleLoopClosureIndicator(IDL.ALVETRO.VSLAM.LiveData liveData)
        {
            LoopClosureIndicatorColor = liveData.data().text().to_string();
        }

        #region RenriNix facade functions
        /// <summary>
        /// The handler is looked up on every call; when it is null, the value is dropped.
        /// </summary>
        private void AddLiveData(ILiveDataProvider dataProducer, string value, string name, string category, DateTime? timestamp = null)
        {
            var liveDataHandler = globalSingletonWrapper.GetLiveDataHandler();
            liveDataHandler?.AddData(dataProducer, value, name, category, timestamp);
        }

        private void AddLiveData(ILiveDataProvider dataProducer, double value, string name, string category, string unit = null, DateTime? timestamp = null)
        {
            var liveDataHandler = globalSingletonWrapper.GetLiveDataHandler();
            liveDataHandler?.AddData(dataProducer, value, name, category, unit, timestamp);
        }

        #endregion

        #endregion
    }
}
