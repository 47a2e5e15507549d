/*
 * Wraps one GStreamer video source as a selectable model object. CameraInstance owns a
 * DynamicPipeline, its display window and its recording and frame-grab helpers, while the nested
 * CameraConfig holds the URL, protocol, pipeline text, latency and recording flags. Config changes
 * flow one way: CameraConfig regenerates the pipeline string from Url and GstProtocol, then calls
 * back into HardRestartStream, which rebuilds the pipeline from that string and latency. Recording
 * and frame grabbing reach the display pipeline only through the channel name that the generated
 * pipelines give their intervideosink and interaudiosink. OnTimer polls the bus message each tick
 * to restart after errors or end of stream.
 */
using System.Collections.Generic;
using System.IO;
using Alvetro.Common;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Gstreamer;
using Alvetro.Utils;
using EGstreamer;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;
using System;
using System.Windows.Forms;
using Gst;
using GLib;
using static NaviModel.NaviModelOptions;
using static NaviModel.VideoDisplay.InterfacesAbstractsStructs.CameraInstanceSettingsBackup;
using Control = System.Windows.Forms.Control;
using Message = Gst.Message;
using Task = System.Threading.Tasks.Task;


namespace NaviModel.VideoDisplay
{
    /// <summary>
    ///     Camerainstance GStreameren interface
    /// </summary>
    public class CameraInstance : ENMSelectable, IStreamingAndVideoControl, InterfacesAbstractsStructs.IOverlayPainter
    {
        /// <summary>
        /// Created first in Init and set to null in OnRemoved; many members check it for null, and
        /// pipeline creation reads its pipelineArgument and latency.
        /// </summary>
        private CameraConfig _config;
        public DisplayWindow form;
        public DynamicPipeline gstPipeline;
        public GStreamerRecord recordingControles;
        public GStreamerFrameGrabber grabberControles;
        /// <summary>
        /// Set when OnTimer accepts an error from the bus and cleared when the pipeline itself
        /// reports a state change; IsConnectedToCamera reports false while it is set.
        /// </summary>
        private bool gstBusSendingErrors;
        /// <summary>
        /// Time of the last accepted bus error; because it starts at DateTime.MinValue, the first
        /// error is always accepted.
        /// </summary>
        private DateTime prevErrorMsgTime = DateTime.MinValue;
        /// <summary>
        /// Compared with '&gt;', so an error exactly one second after the last accepted one is
        /// still ignored.
        /// </summary>
        private int minNrOfSecondbeforeAcceptingNextErrorMessage = 1;
        /// <summary>
        /// A non-empty args string becomes a custom pipeline description instead of the generated
        /// one.
        /// </summary>
        public CameraInstance(string args)
        {
            Init(args);
        }
        public CameraInstance()
        {
            Init("");
        }

        /// <summary>
        /// Order matters: the config must exist before the pipeline is created from its
        /// pipelineArgument and latency, and the window is created last, receiving this instance
        /// for both of its constructor arguments.
        /// </summary>
        private void Init(string preSetArgs)
        {
            _config = new CameraConfig(this);
            if (!string.IsNullOrEmpty(preSetArgs))
            {
                // Switches the config to custom mode and stores the normalised text; the restarts
                // this triggers run before the window exists.
                _config.SetCustomPipelineArgument(preSetArgs);
            }
            gstPipeline = GStreamerManager.CreateDynamicPipeline(_config.pipelineArgument, _config.latency);
            form = new DisplayWindow(this, this);
        }
        /// <summary>
        /// Sets the pipeline back to ready and plays it again.
        /// </summary>
        public void SoftRestartStream()
        {
            // Play then moves from Ready to Playing; since the state is Ready rather than Paused,
            // Play sets Ready again first.
            gstPipeline.pipeline.SetState(Gst.State.Ready);
            Play();
        }

        /// <summary>
        /// Rebuilds the stream from the current config: the old pipeline is stopped and dropped, a
        /// new one is created from pipelineArgument and latency, and the window is reattached to
        /// it. Every CameraConfig change that alters the pipeline ends up here.
        /// </summary>
        public void HardRestartStream()
        {
            Reset();
            gstPipeline = GStreamerManager.CreateDynamicPipeline(_config.pipelineArgument, _config.latency);
            form?.AssignGSInstance();
            // When recording is on, the recorder is stopped and started again after the new
            // pipeline exists, which also registers the recording timer again.
            if (_config.record)
            {
                StopRecord();
                StartRecord();
            }
        }

        /// <summary>
        /// Sets Null before clearing the reference so the pipeline is stopped first, then resets
        /// the window; with no pipeline only the window is reset.
        /// </summary>
        private void Reset()
        {
            if (gstPipeline != null)
            {
                gstPipeline?.pipeline?.SetState(Gst.State.Null);
                gstPipeline.pipeline = null;
            }
            form?.Reset();
        }

        public void Kill()
        {
            // Like Reset, this sets the pipeline to Null before dropping it.
            gstPipeline?.pipeline?.SetState(Gst.State.Null);
            gstPipeline.pipeline = null;
            // Unlike Reset, this also ends any recording and kills the window rather than
            // resetting it; it runs on delete and on removal.
            recordingControles?.Kill();
            form?.Kill();
        }

        /// <summary>
        /// Delete button handler: stops everything first, then detaches from the manager, rebuilds
        /// the manager's tabs and asks the grid to redraw.
        /// </summary>
        private void OnDeleteClick()
        {
            Kill();
            var man = _config.GetManager();
            man.RemoveChild(this);
            man.csw?.ResetTabs();
            RefreshDynamicGrid();
        }

        /// <summary>
        /// Raised by RefreshDynamicGrid so the settings grid can rebuild after a change to state
        /// that decides which entries are shown.
        /// </summary>
        public event NaviModelOptions.SettingsTab.UpdateGridDelegate OnUpdateGrid;
        /// <summary>
        /// Builds the grid only while a pipeline exists. Entries whose label or presence depends on
        /// state (Play/Pause, add or remove overlay) reflect that state only until the next
        /// RefreshDynamicGrid.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            if (gstPipeline != null)
            {
                dgc.addCategory(EModel.Name);
                dynamicEntry Name = (dynamicEntry)dgc.addString("Name", EModel, "Name", "Name of this object");
                Name.onChanged += delegate
                {
                    OnNameChangedFromGUI();
                    RefreshDynamicGrid();
                };
                dgc.addBool("Visible", "m_bVisible", "Toggle shown/hidden state of this object. Objects below this node will be affected by this setting. You can also right click and toggle visibility on/off in the context menu.");
                dgc.addTextButton("Refresh", () => "Refresh Camera", HardRestartStream, "Refresh Stream");
                // The Play/Pause button appears only while screen-click control is allowed, which
                // AddFilePrefixToUrlIfItPointsToAFile turns off for URLs that are not existing
                // local files.
                if(_config != null && _config.allowScreenClickPauseAndPlay)
                {
                    dgc.addTextButton("Toggle Play/Pause", () => IsPlaying() ? "Pause" : "Play", OnClickTogglePlayPause, "");
                }
                // Embeds the CameraConfig grid, so its own GetDynamicGrid entries appear under the
                // camera.
                dgc.addClass(_config);
                dgc.addTextButton("Delete", () => "Delete Camera", OnDeleteClick, "Delete camera");
                if (IsOverlayDashboardActive())
                {
                    dgc.addTextButton("Remove Overlay", () => "Remove screen overlay", OnRemoveScreenOverlay, "Remove the overlay");
                }
                else
                {
                    dgc.addTextButton("Add Overlay", () => "Add screen overlay", OnAddScreenOverlay, "Add an overlay to the video window to display various data");
                }
                dgc.addClass(this.getChild<OverlayDashboard>());
            }
        }
        public void RefreshDynamicGrid()
        {
            OnUpdateGrid?.Invoke();
        }

        /// <summary>
        /// Base data first, then the config fields, so loading reads them in the same order they
        /// were written.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            _config.Serialize(ser);
        }

        public override EDockForm getForm()
        {
            return form;
        }

        public override string GetTabText()
        {
            // Example: a camera named Camera whose pipeline is not in the Playing state shows as
            // "Camera - paused".
            return $"{EModel.Name} - {(IsPlaying() ? "playing" : "paused")}";
        }

        /// <summary>
        /// Runs once per timer tick: first checks that the window's pipeline string still matches
        /// the config, then reacts to the latest bus message held by the pipeline.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            CheckIfWindowStateIsSyncWithUtils();
            var message = gstPipeline.busMessage;
            switch (message?.Type)
            {
                case Gst.MessageType.Error: // Error message received
                    {
                        DateTime currentTime = DateTime.Now;
                        TimeSpan timeDifference = currentTime.Subtract(prevErrorMsgTime);
                        // Errors are throttled against the last accepted one: accepted at 0 s, one
                        // at 0.8 s is ignored, one at 1.5 s is accepted.
                        if (timeDifference.TotalSeconds > minNrOfSecondbeforeAcceptingNextErrorMessage)
                        {
                            gstBusSendingErrors = true;
                            message.ParseError(out var error, out var debug);
                            // A soft restart keeps the same pipeline object and only cycles it
                            // through Ready back to Playing; the timestamp is taken after the
                            // restart.
                            SoftRestartStream();
                            prevErrorMsgTime = DateTime.Now;
                        }
                        break;
                    }
                case Gst.MessageType.Eos:
                    // End of stream rebuilds the pipeline through HardRestartStream rather than
                    // only cycling its state.
                    HardRestartStream();
                    break;
                // Only state changes posted by the pipeline object itself, not by its child
                // elements, clear the error flag.
                case Gst.MessageType.StateChanged when message.Src == gstPipeline.pipeline:
                    gstBusSendingErrors = false;
                    break;
            }

            return base.OnTimer(ticks);
        }
        /// <summary>
        /// The window reports the pipeline string it was built with; if the config's
        /// pipelineArgument has changed since, the stream is rebuilt so display and config agree
        /// again.
        /// </summary>
        private void CheckIfWindowStateIsSyncWithUtils()
        {
            if (form == null) return;
            if (!(form.GetPipelineString().Equals(_config.pipelineArgument)))
            {
                HardRestartStream();
            }
        }

        /// <summary>
        /// True while a pipeline object exists and no accepted bus error has yet been followed by a
        /// pipeline state change.
        /// </summary>
        public bool IsConnectedToCamera()
        {
            bool isConnected = false;
            if (gstPipeline != null && !gstBusSendingErrors)
            {
                isConnected = true;
            }

            return isConnected;
        }

        /// <summary>
        /// Checks if playing here is playing the current video stream.
        /// </summary>
        /// <returns></returns>
        public bool IsPlaying()
        {
            // A missing pipeline object or a missing inner pipeline both count as not playing.
            if (gstPipeline == null) return false;
            return gstPipeline.pipeline?.CurrentState == Gst.State.Playing;
        }

        public void Play()
        {
            // Going through Ready first resets the stream position, except from Paused, where the
            // position is kept. If the jump to Playing does not return Success, for example
            // because it is Async, a Paused to Playing change is requested as well.
            if (gstPipeline.pipeline.CurrentState != Gst.State.Paused)
            {
                gstPipeline.pipeline.SetState(Gst.State.Ready);
            }
            if (gstPipeline.pipeline.SetState(Gst.State.Playing) !=
                                           StateChangeReturn.Success)
            {
                gstPipeline.pipeline.ChangeState(Gst.StateChange.PausedToPlaying);
            }
        }

        public void Pause()
        {
            // Same fallback as Play: when setting Paused does not return Success, the Playing to
            // Paused transition is requested directly.
            if (gstPipeline.pipeline.SetState(Gst.State.Paused) != StateChangeReturn.Success)
            {
                gstPipeline.pipeline.ChangeState(Gst.StateChange.PlayingToPaused);
            }
        }

        /// <summary>
        /// Change stream from playing to paused and back from paused to playing.
        /// </summary>
        public void TogglePlayPause()
        {
            if (IsPlaying())
            {
                Pause();
            }
            else
            {
                Play();
            }
        }
        /// <summary>
        /// Grid button handler; the refresh updates the button label, which is computed from
        /// IsPlaying.
        /// </summary>
        public void OnClickTogglePlayPause()
        {
            TogglePlayPause();
            RefreshDynamicGrid();
        }

        /// <summary>
        /// Starts a new recording on the config's channel, replacing any recorder already running.
        /// The recorder is given the same channel name that the generated pipelines use for their
        /// inter sinks. Each call closes the previous recording, so repeated calls from GlobalTimer
        /// produce a sequence of files with fresh timestamped names.
        /// </summary>
        private void RecordingTimer()
        {
            if (_config == null) return;
            recordingControles?.StopRecording();
            this.recordingControles = new GStreamerRecord(_config.GetChannelName());


            // The path is recordParth, "/" and a name like "<yyyyMMddHHmmssfff>-CH2 Camera"; when
            // the directory is missing, the new recorder is left unstarted and an alert and a log
            // entry are raised.
            var fileUrl = _config.recordParth + "/" + _config.CreateRecordedFileName();
            if (_config?.recordParth == null || !Directory.Exists(_config?.recordParth))
            {
                AlertAbout.Error("ERR40199", $"Directory not found : {_config?.recordParth}");
                GlobalSingleton.LogError("Directory not found : " + _config?.recordParth);
                return;
            }
            recordingControles?.StartRecording(fileUrl);
            // The window's overlay is also told which file is being written.
            form?.overlayForm.StartRecording(fileUrl);
        }
        /// <summary>
        /// A recordtimeMs of zero or less means one recording started at once, with no timer.
        /// Otherwise RecordingTimer is registered with GlobalTimer at recordtimeMs + 10, e.g. a
        /// recording time of 5 gives 300000 ms and an interval of 300010.
        /// </summary>
        public void StartRecord()
        {
            if (_config.recordtimeMs <= 0)
            {
                RecordingTimer();
                return;
            }
            GlobalTimer.addTimerTarget(RecordingTimer, _config.recordtimeMs + 10);
        }

        public void StopRecord()
        {
            // Stops the recorder and the overlay's recording display, then removes the timer
            // targets registered for this instance from GlobalTimer.
            recordingControles?.StopRecording();
            form?.overlayForm.StopRecordint();
            GlobalTimer.removeTimerTarget(this);
        }

        public void GrabFrame(string path)
        {
            // Each call builds a fresh grabber on the config's channel and writes one frame into
            // path.
            var grabber = new GStreamerFrameGrabber(path, _config.GetChannelName(), "");
            grabber.GrabXFramesToFolder(1);
        }



        public void paintOverlay(GraphicsWrapper g)
        {
            // Paints every OverlayDashboard found among this object's selectables onto the given
            // graphics, passing null as the second argument.
            List<OverlayDashboard> dashboards = getSelectables<OverlayDashboard>();
            foreach (var dashboard in dashboards)
            {
                dashboard.onPaint(g, null);
            }
        }

        /// <summary>
        /// Deletes the dashboard's widgets before the dashboard itself, then refreshes the grid so
        /// the button switches back to Add Overlay.
        /// </summary>
        public void OnRemoveScreenOverlay()
        {
            if (!IsOverlayDashboardActive()) return;

            var dash = this.getChild<OverlayDashboard>();
            var children = dash.getChildren<BaseWidget>();
            foreach (var childObject in children)
            {
                childObject.Delete();
            }
            dash.Delete();
            RefreshDynamicGrid();
        }

        /// <summary>
        /// Adds at most one dashboard: if one already exists the method returns without adding or
        /// refreshing. A newly added dashboard is selected at once.
        /// </summary>
        public void OnAddScreenOverlay()
        {
            var dash = new OverlayDashboard();
            if (IsOverlayDashboardActive()) return;
            {
                AddChild(dash);
                Select(dash);
            }

            RefreshDynamicGrid();
        }

        /// <summary>
        /// Used by the grid and by the overlay handlers to choose between adding and removing.
        /// </summary>
        public bool IsOverlayDashboardActive()
        {
            return this.getChildren<OverlayDashboard>().Count > 0;
        }

        /// <summary>
        /// Helper for overlays
        /// </summary>
        /// <returns></returns>
        public Control GetController()
        {
            return form.panel1;
        }

        /// <summary>
        /// Helper for overlays
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetPosition()
        {
            var ts = TimeSpan.MinValue;
            if (gstPipeline.pipeline != null)
            {
                // The stream position is in nanoseconds. For example, 5,000,000,000 ns gives 5 seconds.
                // Without a pipeline this returns TimeSpan.MinValue.
                long positionNs = 0;
                gstPipeline.pipeline.QueryPosition(Gst.Format.Time, out positionNs);
                // Integer division drops the fraction, so 5,999,999,999 ns also gives 5 seconds.
                var position = (int)(positionNs / 1000000000);

                ts = new TimeSpan(0, 0, 0, position);
            }

            return ts;
        }
        /// <summary>
        /// Helper for overlays
        /// </summary>
        /// <returns></returns>
        public int GetSliderHeight()
        {
            return form.GetSliderHeight();
        }

        /// <summary>
        /// Helper for overlays
        /// </summary>
        /// <returns></returns>
        public bool IsSliderVisible()
        {
            return form.IsSliderVisible();
        }

        /// <summary>
        /// Queries the position in Percent format and divides by 10000, e.g. a result of 500000
        /// gives 50.0; without a pipeline the result is 0.
        /// </summary>
        public double GetPercentOfPlaytime()
        {
            long duration = 0;
            if (gstPipeline.pipeline != null)
            {
                gstPipeline.pipeline.QueryPosition(Gst.Format.Percent, out duration);
            }
            return duration / 10000d;
        }

        public WeifenLuo.WinFormsUI.Docking.DockState GetDockState()
        {
            // Reads the dock state of the EDockForm that contains the window; the window must be
            // hosted in one.
            var win = form.FindForm() as EDockForm;
            return win.DockState;
        }

        /// <summary>
        /// Null-tolerant variant: returns null when there is no window or its containing form is
        /// not an EDockForm.
        /// </summary>
        public EDockForm GetManagerForm()
        {
            if (form != null)
            {
                return form.FindForm() as EDockForm;
            }

            return null;
        }

        /// <summary>
        /// Keeps the model name, the config's name and the window name the same.
        /// </summary>
        public void SetName(string name)
        {
            EModel.Name = name;
            _config.EModel.Name = name;
            form.Name = name;
        }

        /// <summary>
        /// Clearing _config first puts RecordingTimer, GetBackup and RestoreFromBackup on their
        /// no-config paths before the pipeline and window are killed.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            _config = null;
            Kill();
        }

        /// <summary>
        /// Copies the camera's settings into a CameraInstanceSettingsBackup; without a config the
        /// backup keeps its default values.
        /// </summary>
        public CameraInstanceSettingsBackup GetBackup()
        {
            CameraInstanceSettingsBackup backup = new CameraInstanceSettingsBackup();
            if(_config != null)
            {
                backup.channelName = _config.GetChannelName();
                backup.name = EModel.Name;
                backup.visible = visible;
                backup.pipelineArgument = _config.pipelineArgument;
                backup.useCostumePipelineArguments = _config.useCustomPipelineArguments;
                backup.url = _config.Url;
                backup.latency = _config.latency;
                backup.mute = _config.mute;
                backup.record = _config.record;
                backup.UseChannelForCustomPipe = _config.useCustomPipelineArguments;
                backup.GstProtocol = _config.GstProtocol;
            }
            return backup;
        }

        /// <summary>
        /// Does nothing without a config. Assignments to useCustomPipelineArguments and record go
        /// through their setters, so a changed value restarts the stream or starts or stops
        /// recording at that point, using only the fields restored before it; the views are
        /// refreshed at the end.
        /// </summary>
        public void RestoreFromBackup(CameraInstanceSettingsBackup backup)
        {
            if (_config == null) return;
            visible = backup.visible;
            EModel.Name = backup.name;
            _config.pipelineArgument = backup.pipelineArgument;
            _config.useCustomPipelineArguments = backup.useCostumePipelineArguments;
            _config.Url = backup.url;
            _config.latency = backup.latency;
            _config.mute = backup.mute;
            _config.record = backup.record;
            _config.useCustomPipelineArguments = backup.useCostumePipelineArguments;
            _config.GstProtocol = backup.GstProtocol;
            Refresh(GetDataModel().GetViews());
        }

        /// <summary>
        /// For testing purpouse.
        /// </summary>
        /// <returns></returns>
        public CameraConfig GetCameraConfig()
        {
            return this._config;
        }

        /// <summary>
        /// Settings object shown in the camera's grid and serialized with it. It calls back to its
        /// CameraInstance to restart the stream and to start or stop recording, and to its
        /// CamerasManager for the record path, the record time and the channel index.
        /// </summary>
        public class CameraConfig : ENMSelectable, Host
        {
            private CameraInstance parent;
            public bool mute;
            public bool allowScreenClickPauseAndPlay = true;
            private string _url = "";
            private string _remoteUrl = "";
            /// <summary>
            /// Pipeline used until a URL or a custom pipeline replaces it; Serialize uses the same
            /// text as its default.
            /// </summary>
            private string _pipelineArgument =
                "videotestsrc pattern=snow ! video/x-raw,width=1280,height=720 ! autovideosink sync=false";
            /// <summary>
            /// Name of the inter sink channel shared by the display pipeline, the recorder and the
            /// frame grabber; generated from the GUID when empty.
            /// </summary>
            private string channelName;
            private bool _record;
            private bool _useCustomPipelineArguments;
            /// <summary>
            /// When true, UpdatePipeline appends inter sink branches to a custom pipeline that
            /// lacks them.
            /// </summary>
            private bool UseChannelForCustomPipe = true;
            private bool _useSimplePipelineArguments;
            public double latency = 200000000;

            /// <summary>
            /// A change starts or stops recording through the parent before the new value is
            /// stored; setting the same value does nothing.
            /// </summary>
            public bool record
            {
                get => _record;
                set
                {
                    if (value == _record) return;
                    if (value)
                    {
                        parent.StartRecord();
                    }
                    else
                    {
                        parent.StopRecord();
                    }
                    _record = value;
                }
            }

            /// <summary>
            /// RecordingTimer joins this with "/" and the file name; backslashes are turned into
            /// forward slashes and the result is passed through RemoveEnding("/").
            /// </summary>
            public string recordParth => GetManager().GetRecordPath().Replace("\\", "/").RemoveEnding("/");
            /// <summary>
            /// GetRecordingTime is multiplied by 60000, e.g. 5 gives 300000; StartRecord treats
            /// zero or less as no timer.
            /// </summary>
            public int recordtimeMs => GetManager().GetRecordingTime() * 60000;

            /// <summary>
            /// Position of the parent among the manager's cameras, used in file names as
            /// CH&lt;index&gt;; a camera not yet in the list gets the current count, e.g. 3 when
            /// three cameras are listed.
            /// </summary>
            private int index
            {
                get
                {
                    var index = GetManager().getSelectables<CameraInstance>().IndexOf(parent);
                    if (index == -1)
                    {
                        index = GetManager().getSelectables<CameraInstance>().Count;
                    }
                    return index;
                }
            }

            /// <summary>
            /// If working remote it will prioritize own URL now as default
            /// </summary>
            public string Url
            {
                // Reads and writes use the remote URL only when running remote and the general
                // setting asks for an own URL; otherwise the local URL is used.
                get
                {
                    if (SyncRoot.IsRemote() && GlobalSingleton.NaviModelOptions.GetGeneralSettings().RemoteToUseOwnURL)
                    {
                        return this._remoteUrl;
                    }

                    return this._url;
                }
                set
                {
                    if (SyncRoot.IsRemote() && GlobalSingleton.NaviModelOptions.GetGeneralSettings().RemoteToUseOwnURL)
                    {
                        this._remoteUrl = value;
                        return;
                    }

                    this._url = value;
                }
            }

            /// <summary>
            /// A real change regenerates the pipeline (unless ShouldSkipUpdate) and hard restarts
            /// the parent; the grid handlers write the backing field directly, which skips this.
            /// </summary>
            public bool useCustomPipelineArguments
            {
                get => _useCustomPipelineArguments;
                set
                {
                    if (_useCustomPipelineArguments == value) return;
                    _useCustomPipelineArguments = value;
                    UpdateAndRestartStream();
                }
            }

            /// <summary>
            /// Same pattern as useCustomPipelineArguments: a real change regenerates the pipeline
            /// and restarts.
            /// </summary>
            public bool useSimplePipelineArguments
            {
                get => _useSimplePipelineArguments;
                set
                {
                    if (_useSimplePipelineArguments == value) return;
                    _useSimplePipelineArguments = value;
                    UpdateAndRestartStream();
                }
            }

            public GstreamerProtocol GstProtocol; //! Will be set on serialize and deserialize 

            /// <summary>
            /// Every write is normalised: the end is trimmed, and doubled '!' separators and double
            /// spaces are collapsed in one pass each. Example: "a !! b  " becomes "a ! b"; four
            /// spaces in a row end as two.
            /// </summary>
            public string pipelineArgument
            {
                get => _pipelineArgument;
                set
                {
                    value = value.TrimEnd();
                    value = value.Replace("! !", "!");
                    value = value.Replace("!!", "!");
                    value = value.Replace("  ", " ");
                    _pipelineArgument = value;
                }
            }

            /// <summary>
            /// Initialize with parent for ability to remove child on delete. This is only relevant REALY locally.
            /// </summary>
            /// <param name="parent"></param>
            public CameraConfig(CameraInstance parent)
            {
                // The channel name is set from the GUID at once, so it exists before any pipeline
                // text is generated.
                this.parent = parent;
                EModel.Name = "Camera";
                UpdateChannelName();
            }

            /// <summary>
            /// Accessor for the parent Camera.
            /// </summary>
            /// <returns></returns>
            public CameraInstance GetCamera()
            {
                return parent;
            }

            private void UpdateChannelName()
            {
                channelName = this.GUID.ToString();
            }

            public void SetChannelName(string channelName)
            {
                this.channelName = channelName;
            }

            /// <summary>
            /// Regenerates the name from the GUID whenever it is null or empty, so callers do not
            /// receive an empty channel.
            /// </summary>
            public string GetChannelName()
            {
                if (this.channelName == "" || this.channelName == null)
                {
                    UpdateChannelName();
                }

                return this.channelName;
            }

            private string AddFilePrefixToUrlIfItPointsToAFile(string url)
            {
                if (File.Exists(url))
                {
                    string update = "";
                    update = url.Replace(@"\\", "/");
                    update = update.Replace(@"\", "/");
                    return "file:///" + update;
                }
                else
                {
                    allowScreenClickPauseAndPlay = false;
                }
                return url;
            }


            /// <summary>
            /// Regenerates pipelineArgument from Url and GstProtocol and logs it. Url is rewritten
            /// first, so the stored Url keeps the file URI form.
            /// </summary>
            public void UpdatePipelineArgWithUrl()
            {
                if (ShouldSkipUpdate()) return;
                Url = AddFilePrefixToUrlIfItPointsToAFile(Url);
                string generatedArgument = GetPipelineArgumentForGstProtocol();
                GlobalSingleton.LogMessage(generatedArgument);
                pipelineArgument = generatedArgument;
            }

            /// <summary>
            /// Skips when there is no URL, or when a custom pipeline is in use and the simple
            /// pipeline is not; with both flags on, the generated pipeline is used.
            /// </summary>
            private bool ShouldSkipUpdate() => string.IsNullOrEmpty(Url) || (!useSimplePipelineArguments && useCustomPipelineArguments);

            /// <summary>
            /// Also sets latency for the chosen protocol; rtspsrc gets -1, which the latency grid
            /// help text names as the GStreamer default. A protocol outside these three yields an
            /// empty string, which the caller stores as is.
            /// </summary>
            private string GetPipelineArgumentForGstProtocol()
            {
                string generatedArgument = "";
                if (GstProtocol == GstreamerProtocol.uridecodebinWithAudioSettings)
                {
                    generatedArgument = BuildUridecodebinWithAudioSettingsArgument();
                    latency = 200000000;
                }
                else if (GstProtocol == GstreamerProtocol.uridecodebin)
                {
                    generatedArgument = BuildUridecodebinArgument();
                    latency = 200000000;
                }
                else if (GstProtocol == GstreamerProtocol.rtspsrc)
                {
                    generatedArgument = BuildRtspsrcArgument();
                    latency = -1;
                }

                return generatedArgument;
            }

            /// <summary>
            /// Decodes the URI and splits audio and video with tee: each plays locally and also
            /// feeds the inter sinks on the config's channel. The volume is 0 when muted and 1
            /// otherwise, so changing mute needs a regenerated pipeline.
            /// </summary>
            private string BuildUridecodebinWithAudioSettingsArgument()
            {
                return "uridecodebin async-handling=true uri=\"" + Url + "\" name=u " +
                    $"u. ! tee name=a1 ! queue ! audioconvert ! volume volume={(mute ? 0 : 1)} ! audioresample ! autoaudiosink " +
                    "a1. ! queue flush-on-eos=true ! interaudiosink channel=\"" + GetChannelName() + "\" " +
                    "u. ! tee name=v1 ! queue ! autovideoconvert ! videorate average-period=60 ! video/x-raw,framerate=30/1 ! autovideosink " +
                    "v1. ! queue flush-on-eos=true ! intervideosink channel=\"" + GetChannelName() + "\" ";
            }



            /// <summary>
            /// Video-only variant: the local video branch plus the intervideosink branch, with no
            /// audio.
            /// </summary>
            private string BuildUridecodebinArgument()
            {
                return "uridecodebin async-handling=true uri=\"" + Url + "\" name=u " +
                    "u. ! tee name=v1 ! queue ! autovideoconvert ! videorate average-period=60 ! video/x-raw,framerate=30/1 ! autovideosink " +
                    "v1. ! queue flush-on-eos=true ! intervideosink channel=\"" + GetChannelName() + "\"";
            }

            /// <summary>
            /// RTSP variant that decodes H.264 from the stream; the URL is inserted without quotes,
            /// unlike the uridecodebin variants.
            /// </summary>
            private string BuildRtspsrcArgument()
            {
                return "rtspsrc location=" + Url + " latency=1" +
                    $" ! queue ! rtph264depay ! h264parse ! avdec_h264 !" +
                    " tee name=t ! queue ! videoconvert ! videoscale ! autovideosink " +
                    "t. ! queue ! queue flush-on-eos=true ! intervideosink channel=\""
                    + GetChannelName() + "\"";
            }

            /// <summary>
            /// Called by most setting handlers: regenerate the text (or skip it), then rebuild the
            /// parent's pipeline in every case.
            /// </summary>
            public void UpdateAndRestartStream()
            {
                UpdatePipelineArgWithUrl();
                this.parent.HardRestartStream();
            }

            /// <summary>
            /// Example shape: "&lt;yyyyMMddHHmmssfff&gt;-CH1 Camera", with the index from the
            /// manager's camera list and the model name.
            /// </summary>
            public string CreateRecordedFileName()
            {
                var now = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                return now + "-CH" + this.index + " " + EModel.Name;
            }

            /// <summary>
            /// The flag setter runs UpdateAndRestartStream when the flag changes, and the explicit
            /// call restarts again after the text is stored; unless the simple pipeline is on,
            /// ShouldSkipUpdate keeps the given text from being overwritten.
            /// </summary>
            public void SetCustomPipelineArgument(string pipelineArgument)
            {
                this.useCustomPipelineArguments = true;
                this.pipelineArgument = pipelineArgument;
                this.UpdateAndRestartStream();
            }

            /// <summary>
            /// The grid that will be shown in the utils.
            /// </summary>
            /// <param name="dgc"></param>
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                // The protocol picker is hidden only when both custom and simple pipelines are on.
                // Its handler clears the custom flag through the backing field, so no setter
                // restart runs, then regenerates and restarts.
                if (!useCustomPipelineArguments || !useSimplePipelineArguments)
                {
                    dynamicEntry GstProtocolEntry = (dynamicEntry)dgc.addEnum("Protocol", "GstProtocol", "");
                    GstProtocolEntry.onChanged += delegate
                    {
                        _useCustomPipelineArguments = false;
                        UpdateAndRestartStream();
                        parent.HardRestartStream();
                    };
                }
                // Toggling the simple pipeline also leaves custom mode and refreshes the grid,
                // because which entries appear depends on both flags.
                dynamicEntry useSimplePipelineArgumentsEntry = (dynamicEntry)dgc.addBool("Use simple pipeline", "useSimplePipelineArguments", "Set to true if you want to test the pipeline for the video display. If set to true actions like recording may stop working.");
                useSimplePipelineArgumentsEntry.onChanged += delegate
                {
                    _useCustomPipelineArguments = false;
                    UpdateAndRestartStream();
                    parent.HardRestartStream();
                    parent.RefreshDynamicGrid();
                };
                if (useSimplePipelineArguments)
                {
                    dgc.addStringReadOnly("Simple pipeline-description", pipelineArgument);
                }
                dynamicEntry useCustomPipelineArgumentsEntry = (dynamicEntry)dgc.addBool("Use custom pipeline", "useCustomPipelineArguments", "Set to true if you want to make a custom pipeline for the video display. If set to true actions like recording may stop working.");
                useCustomPipelineArgumentsEntry.onChanged += delegate
                {
                    parent.RefreshDynamicGrid();
                };
                // Custom mode shows the raw pipeline text and the recording channel option;
                // otherwise the URL and Record entries are shown instead.
                if (useCustomPipelineArguments)
                {
                    dynamicEntry useChannelForCustomPipeline = (dynamicEntry)dgc.addBool("Add Option for Recording", "UseChannelForCustomPipe", "");
                    useChannelForCustomPipeline.onChanged += () =>
                    {
                        if (!string.IsNullOrEmpty(_pipelineArgument))
                        {
                            UpdatePipeline();
                        }
                    };
                    dynamicEntry pipeEntry = (dynamicEntry)dgc.addString("GstreamerLaunch pipeline-description", "_pipelineArgument",
                        "Pipeline arguments used to create the video feed");
                    // Edits go straight to _pipelineArgument, so UpdatePipeline normalises them
                    // through the setter afterwards.
                    pipeEntry.onChanged += UpdatePipeline;
                }
                else
                {
                    dynamicEntry urlEntry = (dynamicEntry)dgc.addString("URL", "Url", "The urls used to connect camera to a source");
                    urlEntry.onChanged += delegate
                    {
                        UpdateAndRestartStream();
                    };
                    dgc.addBool("Record", "record", "");
                }
                // Mute only affects the audio-capable protocol, so it is shown only there.
                if (GstProtocol == GstreamerProtocol.uridecodebinWithAudioSettings)
                {
                    dynamicEntry muteEntry = (dynamicEntry)dgc.addBool("Mute", "mute", "Mute sound on stream");
                    muteEntry.onChanged += delegate
                    {
                        UpdateAndRestartStream();
                    };
                }
                dynamicEntry latencyEntry = (dynamicEntry)dgc.addDouble("Stream latency", "latency", "", 1,
                    "Set to -1 to return to default latency value of GStreamer. Recommented value is: 200000000");
                // A latency change needs only a rebuild, not a new pipeline string.
                latencyEntry.onChanged += delegate
                {
                    parent.HardRestartStream();
                };
                dynamicEntry allowCLickingToChangePauseAndPlayEntry = (dynamicEntry)dgc.addBool("Allow on screen Play/Pause click", "allowScreenClickPauseAndPlay",
                    "If true clicking on the window will allow it to change state to Play/Pause");
                allowCLickingToChangePauseAndPlayEntry.onChanged += delegate
                {
                    parent.RefreshDynamicGrid();
                };
                
            }

            /// <summary>
            /// For custom pipelines with the channel option on, appends an intervideosink branch
            /// and, separately, an audiotestsrc to interaudiosink branch when the text lacks
            /// either, so the recorder's channel exists. The text then passes through the setter's
            /// normalisation, is logged and the stream is rebuilt.
            /// </summary>
            private void UpdatePipeline()
            {
                if (!pipelineArgument.Contains("intervideosink channel") && (UseChannelForCustomPipe) && useCustomPipelineArguments)
                {
                    this._pipelineArgument = this._pipelineArgument = this._pipelineArgument + " ! queue flush-on-eos=true ! intervideosink channel=\"" + this.GetChannelName() + "\"";
                }
                if (!pipelineArgument.Contains("interaudiosink channel") && (UseChannelForCustomPipe) && useCustomPipelineArguments)
                {
                    this._pipelineArgument = this._pipelineArgument = this._pipelineArgument + " audiotestsrc wave=4 ! audioconvert ! audioresample ! interaudiosink channel=\"" + this.GetChannelName() + "\"";
                }

                pipelineArgument = this._pipelineArgument;
                GlobalSingleton.LogMessage(pipelineArgument);
                parent.HardRestartStream();
            }

            public override void Serialize(ESerializer ser)
            {
                // The pipeline text goes through a local copy so it can be adjusted before being
                // stored on load.
                string pipelineArgument = this._pipelineArgument;
                ser.SerializeString(ref pipelineArgument, "PipelineArgument", "videotestsrc pattern=snow ! video/x-raw,width=1280,height=720 ! autovideosink sync=false");

                ser.SerializeString(ref _url, "Url", "");
                string localRemoteUrl = this._remoteUrl;
                ser.SerializeString(ref localRemoteUrl, "RemoteUrl", "");
                // In remote mode, loading fills _remoteUrl from the saved remote URL, or else from
                // the local one, and swaps the local URL for the remote one inside the pipeline
                // text: with _url U and _remoteUrl R, each U in the text becomes R.
                if (SyncRoot.IsRemote())
                {
                    if (ser.IsLoading())
                    {
                        if (!string.IsNullOrEmpty(localRemoteUrl))
                        {
                            this._remoteUrl = localRemoteUrl;
                        }
                        if (string.IsNullOrEmpty(_remoteUrl) && !string.IsNullOrEmpty(_url))
                        {
                            this._remoteUrl = _url;
                        }
                        if (!String.IsNullOrEmpty(pipelineArgument))
                        {
                            if (!string.IsNullOrEmpty(_url) && pipelineArgument.Contains(_url))
                            {
                                pipelineArgument = pipelineArgument.Replace(_url, _remoteUrl);
                            }
                            this._pipelineArgument = pipelineArgument;
                        }
                       
                    }
                }
                else
                {
                    // Outside remote mode the copy is written back whether loading or saving.
                    this._pipelineArgument = pipelineArgument;
                } 

                ser.SerializeDouble(ref latency, "latency", 200000000);
                ser.SerializeBool(ref mute, "mute");
                ser.SerializeBool(ref allowScreenClickPauseAndPlay, "allowScreenClickPauseAndPlay", true);
                ser.SerializeBool(ref _useCustomPipelineArguments, "_useCustomPipelineArguments");
                // The default comes from GetChannelName, so a missing saved name is replaced by a
                // GUID-based one.
                ser.SerializeString(ref channelName, "channelName", GetChannelName());
                ser.SerializeBool(ref UseChannelForCustomPipe, "ChannelForCustomPipe", true);
                ser.SerializeEnum(ref GstProtocol, "gstProtocol", GstreamerProtocol.uridecodebin);
            }

            /// <summary>
            /// Prefers the parent named StreamingManager and falls back to the data model's
            /// manager, which is null when there is no data model.
            /// </summary>
            public CamerasManager GetManager()
            {
                CamerasManager man = (CamerasManager)parent.getParent("StreamingManager");
                if (man == null)
                {
                    man = GlobalSingleton.DataModel?.GetGStreamingManager(false);
                }
                return man;
            }
        }

    }
}
