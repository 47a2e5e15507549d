/*
 * Runs synchronized playback of several camera videos in one docked window that owns one VideoForm
 * per camera name. A 50 ms timer drives the window. When VideoManager reports new camera names, it
 * creates forms for them. It starts playback once every form is ready and refreshes the WPF
 * slider. More than a second after the last sync, it realigns drifting forms to a common anchor
 * time and follows the nearest event. It then rewrites the tab text with state, speed and drift.
 * Keyboard, wheel and slider input fan out to every form through the shared list m_vVideoForms.
 * Speed stepping keeps its table index and current value in static fields.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using NaviModel.ProjectTree;
using Alvetro.Common.Utils;
using System.Runtime.Caching;
using System.Globalization;

namespace NaviModel
{
    public class VideoWindow : EDockForm
    {
        /// <summary>
        /// Created on first read of Instance. The static helpers and FormVisible check this field
        /// directly so that they never create the window just to reset or query it.
        /// </summary>
        private static VideoWindow _instance;
        
        /// <summary>
        /// The forms in docking order. Almost every operation iterates this list, and many read
        /// "the first form with a video" as the reference for slider position.
        /// </summary>
        private readonly List<VideoForm> m_vVideoForms = new List<VideoForm>();
        /// <summary>
        /// Timer1Tick runs a full resync and event follow only when more than one second has passed
        /// since this time.
        /// </summary>
        private DateTime m_LastSync = DateTime.Now;
        
        /// <summary>
        /// Holds one spread sample per VideoTimePosition call. Each sample expires
        /// DriftAverageTimespan seconds after insertion, so averaging the entries still present
        /// gives a rolling drift average.
        /// </summary>
        private static MemoryCache _DriftBuffer = new MemoryCache("DriftBuffer");

        // shared static object variables
        private static double currentSpeed = 1.0;
        /// <summary>
        /// A value of -1 means the index has not yet been matched to the project's default speed.
        /// FindIndexMatchingdefaultPlaySpeed replaces it on the first speed change.
        /// </summary>
        private static int playSpeedIndex = -1;
        /// <summary>
        /// Must stay in ascending order. The default-speed lookup keeps the last entry not above
        /// the default, and the coarse steps move one entry up or down.
        /// </summary>
        private static double[] speeds = { 0.25, 0.5, 1.0, 1.25, 1.5, 2.0, 3.0, 4.0, 5.0, 6.0 };

        // shared static int
        public static int m_nLastVideoTypeCount = 0;

        /// <summary>
        /// Mixed is reported when the forms with videos disagree and none of them is paused.
        /// </summary>
        public enum VideoState { Stopped, Playing, Paused, Ended, Mixed, Unknown };

        /// <summary>
        /// The constructor is private, so this property is the only way to obtain the window.
        /// Reading it creates and docks the window if it does not exist yet.
        /// </summary>
        public static VideoWindow Instance => _instance ?? (_instance = new VideoWindow());

        /// <summary>
        /// Records that playback was running when a slider drag began, so that releasing the slider
        /// resumes it.
        /// </summary>
        private bool isplaying = false;
        private bool slider_mouseDown = false;
        private Tuple<List<string>, DateTime> JumpToTime = null;

        /// <summary>
        /// Counts down once per timer tick (50 ms). When it is set to 10, the slider stays up for
        /// about half a second after the last mouse movement.
        /// </summary>
        private int sliderTimer = 0;
        /// <summary>
        /// Blocks ShowSliderShow and ShowSliderHide from toggling the slider.
        /// HideSliderWhenNecessary ignores this flag.
        /// </summary>
        private bool forceSliderHide = false;

        private System.ComponentModel.IContainer components;
        private VideoSlider videoSlider1;
        private WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private VideoReencodingWarning videoWarning1;
        private System.Windows.Forms.Integration.ElementHost elementHost2;

        /// <summary>
        /// Builds the designer layout, docks the window on the right and subscribes to wheel and
        /// key events. KeyPreview is set in InitializeComponent, so these events arrive even when a
        /// child control has focus. The slider and the re-encoding warning are created here and
        /// placed into the two element hosts, which the designer leaves empty.
        /// </summary>
        private VideoWindow()
        {
            InitializeComponent();
            dockPanel1.DocumentStyle = DocumentStyle.SystemMdi;
            MainForm.setDocking(this, DockState.DockRight);
            this.MouseWheel += OnMouseWheel;
            this.KeyPress += OnKeyPress;
            videoSlider1 = new VideoSlider(this);
            elementHost1.Child = videoSlider1;
            this.videoSlider1.OnSlider_LeftMouseButtonUp += this.MySlider_MouseLeftButtonUp;
            this.videoSlider1.OnSlider_LeftMouseButtonDown += this.MySlider_MouseDown;
            videoWarning1 = VideoReencodingWarning.Instance.InitializeWarningWindowInstance(this);
            elementHost2.Child = videoWarning1;
            SetFollowIfManagerIsSetToFollow();
        }

        /// <summary>
        /// Does nothing while no window exists, rather than constructing one through Instance.
        /// </summary>
        public static void Instance_ResetVideos()
        {
            if (_instance == null) return;
            Instance.ResetVideos();
        }

        public static void Instance_Reset()
        {
            if (_instance == null) return;
            Instance.Reset();
        }

        #region Video Form Members

        /// <summary>
        /// Rebuilds the panel with the MDI style and a plain theme when it is missing or disposed.
        /// ShowAll docks forms into whatever panel this returns.
        /// </summary>
        public DockPanel VideoFormsDockPanel
        {
            get
            {
                if ((dockPanel1 == null) || dockPanel1.IsDisposed)
                {
                    dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
                    this.dockPanel1.DocumentStyle = DocumentStyle.SystemMdi;
                    this.dockPanel1.Theme = new PlainTheme();
                }

                return this.dockPanel1;
            }
        }

        #endregion

        #region Slider

        /// <summary>
        /// A drag pauses playback first, so that Position_Percentage seeks on a still picture. The
        /// setter seeks only while slider_mouseDown is true. The first form's position is copied to
        /// the slider label before pausing.
        /// </summary>
        private void MySlider_MouseDown(object sender, System.EventArgs e)
        {
            this.slider_mouseDown = true;

            if (this.isPlaying())
            {
                this.isplaying = true;
                this.videoSlider1.SliderText.Text = this.m_vVideoForms.FirstOrDefault().GetPosition().ToStringHH();
                this.Pause();
            }
        }

        /// <summary>
        /// Clears the drag flag so that the setter stops seeking. Playback resumes only if
        /// MySlider_MouseDown found it running.
        /// </summary>
        private void MySlider_MouseLeftButtonUp(object sender, System.EventArgs e)
        {
            this.slider_mouseDown = false;
            this.videoSlider1.SliderText.Text = this.m_vVideoForms.FirstOrDefault()?.GetPosition().ToStringHH();

            if (this.isplaying == true)
            {
                this.isplaying = false;
                this.Play();
            }
        }

        #endregion

        public int VideoCount => m_vVideoForms.Count;

        #region Mouse & Keyboard Box

        /// <summary>
        /// '+' and '-' step through the speeds table, ']' and '[' change the speed by 0.1, and the
        /// space bar toggles play and pause. Only the space bar marks the key as handled.
        /// </summary>
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '+')
                IncreasePlaySpeed();

            if (e.KeyChar == ']')
                FineIncreasePlaySpeed();

            // space bar
            if (e.KeyChar == (char)(32))
            {
                this.TogglePlayPause();
                e.Handled = true;
            }

            if (e.KeyChar == '[')
                FineDencreasePlaySpeed();

            if (e.KeyChar == '-')
                DecreasePlaySpeed();
        }

        /// <summary>
        /// Seeks every form by Delta hundredths of a second; a standard wheel notch of 120 moves
        /// 1.2 s. The slider percentage is then computed from the first form's position plus the
        /// same offset. For example, 30 s into a 120 s video with Delta 120 gives 31.2 / 120 * 100
        /// = 26.
        /// </summary>
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                foreach (var v in m_vVideoForms)
                    v.JumpInTime(e.Delta * 0.01);

                var tmpx = m_vVideoForms.FirstOrDefault();
                if (tmpx == null) return;
                if (tmpx.m_Video == null) return;
                var t = tmpx.GetPosition().Subtract(tmpx.m_Video.StartTime).TotalSeconds + e.Delta * 0.01;
                var p = t / tmpx.m_Video.Duration.TotalSeconds * 100.0;
                videoSlider1.MySlider.Value = p;
            }
            catch (Exception ex) { ECrashLog.writeLogLine(ex.ToString()); }
        }

        #endregion

        public static string s_GetPersistString()
        {
            return "VideoWindow";
        }

        /// <summary>
        /// Returns the shared state when all forms that have a video agree. When they disagree and
        /// any of them is paused, reading this property pauses every form and reports Paused. An
        /// empty or video-less list falls through to Mixed.
        /// </summary>
        public VideoState PlayState
        {
            get
            {
                var states = m_vVideoForms.Where(o => o.m_Video != null).Select(video => video.GetPlayState()).ToList();
                if (states.Any() && states.Distinct().Count() == 1)
                    return states.First();

                if (states.Contains(VideoState.Paused))
                {
                    Pause();
                    return VideoState.Paused;
                }
                else return VideoState.Mixed;
            }
        }

        /// <summary>
        /// Leaves the text unchanged when there are no forms. The speed shown is the rounded
        /// average: forms at 1.0 and 1.5 show 125%. The per-form speeds are appended only when they
        /// differ.
        /// </summary>
        private void UpdatePlayState()
        {
            bool anyPlayBackForm = m_vVideoForms.Select(x => x.GetPlayState()).Any();
            if (!anyPlayBackForm) return;

            var speeds = m_vVideoForms.Select(x => x.GetSpeed());
            var speed = Math.Round(speeds.Average() * 100.0);
            TabText = string.Format("Video Window - {0} Speed: {1}%", PlayState, speed);

            if (speeds.Distinct().Count() > 1)
            {
                var currentSpeeds = m_vVideoForms.Select(x => string.Format("({0}: Speed: {1}%)", x?.m_Video?.m_sType, x?.GetSpeed() * 100));
                TabText += " " + string.Join(" ", currentSpeeds);
            }

            if (ProjectTree.VideoManager.ShowDriftStatus)
            {
                // Uses the invariant culture so that the drift always prints with a period as the
                // decimal separator.
                TabText += string.Format(CultureInfo.InvariantCulture, " Drift: {0:0.00} milliseconds (Based on last {1} sec.)", ProjectTree.VideoManager.DriftStatus, ProjectTree.VideoManager.DriftAverageTimespan);
            }

            Text = TabText;
        }

        //This function is needed to get the form docked the first time
        protected override string GetPersistString()
        {
            return s_GetPersistString();
        }

        #region Video State Methods

        public List<VideoForm> VideoForms()
        {
            return m_vVideoForms;
        }

        /// <summary>
        /// Unlike ResetVideos, this also hides the window and clears and hides the re-encoding
        /// warning.
        /// </summary>
        public void Reset()
        {
            this.ResetVideos();
            this.Hide();
            VideoReencodingWarning.Instance.reset();
            ToggleReencodeWarning(false, null);
        }

        /// <summary>
        /// Kills each form's playback before closing it, then empties the list.
        /// m_nLastVideoTypeCount is left unchanged, so Timer1Tick creates forms again only when the
        /// camera count differs from that stored value.
        /// </summary>
        public void ResetVideos()
        {
            this.m_vVideoForms.ForEach(video =>
            {
                video.Kill();
                video.Close();
            });

            this.m_vVideoForms.Clear();
        }

        /// <summary>
        /// Seeks first and reads every form's position afterwards. A form still at
        /// DateTime.MinValue keeps the array's default and is skipped. Forms loaded less than 5 s
        /// ago are also skipped. A form that lands more than 2 s from the target has its
        /// videoSeekable flag cleared before the error box is shown, so each file reports the error
        /// at most once.
        /// </summary>
        public void JumpToTimePosition(DateTime time)
        {
            JumptToVideoTimePosition(time);

            DateTime[] vtime = new DateTime[m_vVideoForms.Count];
            int ii = 0;
            foreach (var vf in m_vVideoForms)
            {
                var vtmp = vf.GetPosition();
                if (vtmp != DateTime.MinValue)
                    vtime[ii] = vtmp;
                ii++;
            }

            ii = 0;
            foreach (var vf in m_vVideoForms)
            {
                var vtmp = vtime[ii++];
                if ((DateTime.Now - vf.videoLoadTime).TotalSeconds < 5)
                    continue;//we may be waiting for him to seek after play back load.
                if (vtmp != DateTime.MinValue)
                {
                     if (Math.Abs((vtmp - time).TotalSeconds) > 2 && vf.m_Video != null && vf.m_Video.videoSeekable == true)
                     {                        
                         vf.m_Video.videoSeekable = false;
                         System.IO.FileInfo fi = EFile.GetFileInfo(vf.m_Video.m_sFile);
                         string FileName = vf.m_Video.m_sFile;
                         if (fi != null)
                         {
                             FileName = fi.Name;
                         }
                         EMessageBox.ShowError("Error seeking in the video:\n" + FileName + "\nThe format is not suitable for random playback.", "Video ERROR");
                     }
                }
             }
            UpdateSliderWithDateTime();
        }

        /// <summary>
        /// Forms that need re-encoding are left where they are. Every other form is sent to the
        /// absolute time.
        /// </summary>
        private void JumptToVideoTimePosition(System.DateTime time)
        {
            foreach (var vf in this.m_vVideoForms)
            {
                if (vf.needReencoding())
                    continue;//re encoding needed for this distination no need to touch video
                vf.JumpToVideoTimePosition(time);
            }
        }

        /// <summary>
        /// The getter measures the first form that has a video: position minus StartTime, over
        /// Duration. For example, 30 s into a 120 s video gives 25. The setter acts only during a
        /// slider drag: a value of 50 on a 120 s video seeks every form to StartTime plus 60,000
        /// ms.
        /// </summary>
        public double Position_Percentage
        {
            get
            {
                if (!this.m_vVideoForms.Any()) return 0.0;
                var tmp = this.m_vVideoForms.FirstOrDefault(o => o.m_Video != null);
                if (tmp == null)
                    return 0.0;
                var currentTime = tmp.GetPosition().Subtract(tmp.m_Video.StartTime);
                return (currentTime.TotalMilliseconds / tmp.m_Video.Duration.TotalMilliseconds) * 100.0;
            }
            set
            {
                if (this.slider_mouseDown == true)
                {
                    var tmp = this.m_vVideoForms.FirstOrDefault(o => o.m_Video != null);
                    if (tmp == null) return;
                    var offmsec = tmp.m_Video.Duration.TotalMilliseconds * value / 100.0;
                    var time = tmp.m_Video.StartTime.AddMilliseconds(offmsec);
                    this.JumptToVideoTimePosition(time);
                }
            }
        }

        /// <summary>
        /// Returns the anchor time of the loaded forms, or DateTime.MinValue when there are none or
        /// an exception occurs. It also records the spread between the earliest and latest
        /// positions as a drift sample. When bSyncVideo is true, it restarts forms that have all
        /// ended and re-seeks forms whose spread exceeds the allowed limit.
        /// </summary>
        public DateTime VideoTimePosition( bool bSyncVideo)
        {
            if (m_vVideoForms == null || m_vVideoForms?.Count == 0)
                return DateTime.MinValue;

            try
            {
                var positons = new List<DateTime>();

                foreach (var vf in m_vVideoForms)
                    if (vf?.m_Video != null) positons.Add(vf.GetPosition());

                DateTime anchor = DateTime.MinValue;
                // Starts at Int32.MinValue so that the out-of-sync test further down can never
                // pass when no form has a video.
                double diffInMilliseconds = Int32.MinValue;

                if (positons.Count > 0)
                {
                    positons = positons.OrderBy(x => x).ToList();
                    // After sorting, the anchor is the middle position; with an even count it is
                    // the later of the two middle ones. For positions at .000, .300 and 1.000 s,
                    // the anchor is .300 and the spread is 1000 ms.
                    anchor = positons[positons.Count / 2];
                    var tmppost = (positons.Last() - (positons.First()));
                    diffInMilliseconds = tmppost.TotalMilliseconds;

                    try
                    {
                        // A new GUID key per sample keeps samples from overwriting each other. Any
                        // failure while storing or averaging is swallowed, so drift reporting
                        // never breaks synchronization.
                        _DriftBuffer.Add(Guid.NewGuid().ToString(), diffInMilliseconds, DateTime.Now.AddSeconds(ProjectTree.VideoManager.DriftAverageTimespan));
                        if (_DriftBuffer.Any())
                        {
                            ProjectTree.VideoManager.DriftStatus = _DriftBuffer.Average(x => (double)x.Value);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Drops the pending jump once none of the current forms plays any of the files it
                // lists.
                if (JumpToTime != null && m_vVideoForms.All(x => x.m_Video == null || JumpToTime.Item1?.Contains(x.m_Video.m_sFile) == false))
                    this.JumpToTime = null;

                if (bSyncVideo)
                {
                    bool allEnded = this.m_vVideoForms.All(x => x.Ended());
                    bool anyEnded = this.m_vVideoForms.Any(x => x.Ended());

                    // Only when every form has ended and every form has a video, playback
                    // continues at the start of the first known video that begins at or after the
                    // latest end time. If no such video exists, the target stays at that end time.
                    if (allEnded)
                    {
                        if (this.m_vVideoForms.All(x => x.m_Video != null))
                        {
                            DateTime targetTime = m_vVideoForms.Where(o => o?.m_Video != null).Max(x => x.m_Video.EndTime);
                            //look for a video that starts after the formally max ended time.
                            foreach (var v in GlobalSingleton.DataModel.getVideoManager(false).getSelectables<Video>().OrderBy(o => o.StartTime))
                            {
                                if (v.StartTime >= m_vVideoForms.Where(o => o?.m_Video != null).Max(x => x.m_Video.EndTime))
                                {
                                    targetTime = v.StartTime;
                                    break;
                                }
                            }
                            foreach (VideoForm video in m_vVideoForms)
                            {
                                if (video?.m_Video != null)
                                {
                                    if (video.Ended())
                                    {
                                        video.JumpToVideoTimePosition(targetTime);
                                    }
                                }
                            }
                        }
                    }

                    // Realigns only while no form has ended. The anchor from above becomes the
                    // seek target, so the middle form barely moves and the outliers catch up to
                    // it.
                    if (!anyEnded && diffInMilliseconds > ProjectTree.VideoManager.OutOfSyncMillisecondsAllowed)
                    {
                        this.JumpToTimePosition(anchor);
                    }
                }

                return anchor;

            }
            catch (Exception) { };

            return DateTime.MinValue;
        }

        /// <summary>
        /// Makes the model follow the object returned by getVideoCursor, but only when the video
        /// manager's follow-on-play setting is on. Both the constructor and Play call this method.
        /// </summary>
        private void SetFollowIfManagerIsSetToFollow()
        {
            if (ProjectTree.VideoManager.FollorOnPlay)
            {
                var largestVideo = GlobalSingleton.DataModel.getVideoCursor();
                if (largestVideo != null)
                {
                    GlobalSingleton.DataModel.setFollowObject(largestVideo);
                }
            }
        }

        /// <summary>
        /// Counts only forms that have a video, so this is true when no form has one. isPaused is
        /// simply the negation, and a mixed state therefore counts as paused.
        /// </summary>
        public bool isPlaying()
        {
            return this.m_vVideoForms.Where(o => o.m_Video != null).All(x => x.GetPlayState() == VideoState.Playing);
        }

        public bool isPaused()
        {
            return !isPlaying();
        }

        public void Pause()
        {
            this.m_vVideoForms.ForEach(video => video.Pause());
        }

        public void Play()
        {
            SetFollowIfManagerIsSetToFollow();
            this.m_vVideoForms.ForEach(video => video.Play());
        }

        /// <summary>
        /// A mixed state is not "playing", so toggling from a mix starts every form.
        /// </summary>
        public void TogglePlayPause()
        {
            if (this.isPlaying()) this.Pause();
            else this.Play();
        }

        /// <summary>
        /// Compares video references, so exactly the form showing v is unmuted and every other form
        /// is muted.
        /// </summary>
        public void SetToUnMute(Video v)
        {
            foreach (var vf in this.m_vVideoForms)
            {
                if (vf != null)
                {
                    if (vf.m_Video == v)
                        vf.Mute(false);
                    else
                        vf.Mute(true);
                }
            }
        }

        /// <summary>
        /// Copies the display adjustment to every form except vf, which is the form the change was
        /// made on.
        /// </summary>
        public  void SetAdjustVideo(VideoForm vf, bool a, int hue ,float contrast , float gamma ,float brightness)
        {
            foreach (var videoForm in this.m_vVideoForms)
            {
                if (videoForm != null && videoForm!=vf)
                {
                    videoForm.AdujstVideoDisplay(a, hue, contrast, gamma, brightness);
                }
            }
        }

        #endregion

        public void SetPlayBackSpeed( double dSpeed )
        {
            this.m_vVideoForms.ForEach(video => video.PlayBackSpeed(dSpeed));
        }
        
        /// <summary>
        /// Steps to the next table entry and stays at the top entry once reached. From the default
        /// index 2 (1.0), one press gives 1.25.
        /// </summary>
        public void IncreasePlaySpeed()
        {
            FindIndexMatchingdefaultPlaySpeed();
            playSpeedIndex++;
            
            playSpeedIndex = Geometry.limit<int>(playSpeedIndex, 0, speeds.Length - 1);
            currentSpeed = speeds[playSpeedIndex];
            SetPlayBackSpeed(currentSpeed);
        }

        /// <summary>
        /// Works from currentSpeed rather than from the table, so from 1.0 three presses give about
        /// 1.3. The value is capped at 6.0. playSpeedIndex is then re-pointed to the entry that
        /// BinarySearchForNearest returns, so a later coarse step continues from there.
        /// </summary>
        public void FineIncreasePlaySpeed()
        {
            FindIndexMatchingdefaultPlaySpeed();
            
            currentSpeed = currentSpeed + 0.1;
            if (currentSpeed > 6.0) currentSpeed = 6.0;
            playSpeedIndex = Alvetro.Common.MGeometry.extensions.BinarySearchForNearest(speeds.ToList(), currentSpeed);

            SetPlayBackSpeed(currentSpeed);
        }

        internal bool ToggleVideoSlider()
        {
            elementHost1.Visible = !elementHost1.Visible;
            return elementHost1.Visible;
        }
        /// <summary>
        /// When a form is given, it is handed to the warning before the host's visibility changes.
        /// Passing null only shows or hides the host.
        /// </summary>
        public void ToggleReencodeWarning(bool visibleState, VideoForm formType = null)
        {
            if(formType!=null)
             videoWarning1.setTargetVideoForms(formType);
            if (visibleState)
                elementHost2.Show();
            else
                elementHost2.Hide();
        }
        /// <summary>
        /// Steps down one table entry and stays at index 0 (0.25). If the default speed is below
        /// 0.25, the index moves from -1 to -2 and is then held at 0.
        /// </summary>
        public void DecreasePlaySpeed()
        {
            FindIndexMatchingdefaultPlaySpeed();
            playSpeedIndex--;
            
            playSpeedIndex = Geometry.limit<int>(playSpeedIndex, 0, speeds.Length -1);
            currentSpeed = speeds[playSpeedIndex];
            SetPlayBackSpeed(currentSpeed);
        }

        /// <summary>
        /// Lowers currentSpeed by 0.1 with a floor of 0.1. This can go below the smallest table
        /// entry, and the index is then re-pointed as in FineIncreasePlaySpeed.
        /// </summary>
        public void FineDencreasePlaySpeed()
        {
            FindIndexMatchingdefaultPlaySpeed();
            
            currentSpeed = currentSpeed - 0.1;
            if (currentSpeed < 0.1) currentSpeed = 0.10;
            playSpeedIndex = Alvetro.Common.MGeometry.extensions.BinarySearchForNearest(speeds.ToList(), currentSpeed);

            SetPlayBackSpeed(currentSpeed);
        }

        /// <summary>
        /// Runs only while the index is still -1. It keeps the last table index whose speed does
        /// not exceed the project default, so a default of 1.1 gives index 2 (1.0). A default below
        /// 0.25 leaves the index at -1.
        /// </summary>
        private static void FindIndexMatchingdefaultPlaySpeed()
        {
            // first time only: update index to match the default setting
            if (playSpeedIndex < 0)
            {
                for (var i = 0; i < speeds.Length; i++)
                {
                    if (speeds[i] <= GlobalSingleton.DataModel.projectSettings.generalSettings.m_DefaultVideoSpeed)
                        playSpeedIndex = i;
                }
            }
        }

        /// <summary>
        /// Averages the speeds actually reported by the forms, or returns 0 when there are none.
        /// </summary>
        public double GetPlaySpeed()
        {
            if (m_vVideoForms.Any())
                return m_vVideoForms.Average(x => x.GetSpeed());

            return 0.0;
        }

        public void JumpInTime(double dTime_sec)
        {
            this.m_vVideoForms.ForEach(video => video.JumpInTime(dTime_sec));
        }

        /// <summary>
        /// Only the first form of the given type is affected.
        /// </summary>
        public void Mute( bool bMute , string sType )
        {
            var video = this.m_vVideoForms.Where(x => x.m_sType == sType).FirstOrDefault();
            if (video != null) video.Mute(bMute);
        }

        public VideoForm getVideoForm(string name)
        {
            if (m_vVideoForms == null) return null;
            if (m_vVideoForms.Count == 0) return null;
            foreach (var v in m_vVideoForms)
                if (v.m_sType == name)
                    return v;
            return null;

        }

        /// <summary>
        /// Compares the camera count from VideoManager with the static count from the previous
        /// tick. Only a growth creates forms: a drop just stores the new count. Play is called on
        /// every tick on which all forms report ready, and UpdatePlayState and the slider countdown
        /// run on every tick.
        /// </summary>
        private void Timer1Tick(object sender, EventArgs e)
        {
            var activeVideos = VideoManager.GetCameraNames();
            var lVideoTypeCount = activeVideos.Count();
            if (m_nLastVideoTypeCount != lVideoTypeCount)
            {
                if (lVideoTypeCount - m_nLastVideoTypeCount > 0)
                {
                    // Both queries are deferred. currentVideos.Count() and missingVideos.Count()
                    // re-run against m_vVideoForms as forms are added in the loop below.
                    var currentVideos = m_vVideoForms.Select(video => video.m_sType).Distinct();
                    var missingVideos = activeVideos.Except(currentVideos);

                    var videoIndex = 0;

                    foreach (string video in SortVideoByType(missingVideos))
                    {
                        var oVf = new VideoForm(video);

                        // Add the video form to the docking panel
                        if (m_vVideoForms.Count == 0)
                        {
                            // The very first form fills the top of the window's own dock panel.
                            // Each later form is split off the right side of the previous form's
                            // pane.
                            oVf.Show(this.dockPanel1, DockState.DockTop);
                        }
                        else
                        {
                            var count = currentVideos.Count() + missingVideos.Count() - videoIndex;
                            var pane = m_vVideoForms[m_vVideoForms.Count - 1].Pane;
                            if(pane!=null)
                            oVf.Show(pane, DockAlignment.Right, ((100 / count) * (count - 1)) * 0.01);
                            videoIndex++;
                        }
                        m_vVideoForms.Add(oVf);
                        // Lets mouse movement over any video reveal the slider and restart its
                        // countdown.
                        oVf.ControlMouseMove += Vf_ControlMouseMove;
                    }
                }

                m_nLastVideoTypeCount = lVideoTypeCount;
            }

            // All() is true for an empty list, so with no forms Play runs over nothing.
            bool readyToStart = m_vVideoForms.All(video => video.m_bReadyToStart);

           UpdateSlider();

            if (readyToStart)
            {
                m_vVideoForms.ForEach(video => video.Play());
            }

            if((DateTime.Now - m_LastSync).TotalSeconds > 1)
            {
                this.VideoTimePosition(true);
                m_LastSync = DateTime.Now;
                this.EventFollower();
            }
            
            UpdatePlayState();

            HideSliderWhenNecessary();
        }

        /// <summary>
        /// Never hides the slider during a drag. When the countdown reaches zero while the pointer
        /// is still over the window, it restarts at 10 ticks instead of hiding.
        /// </summary>
        private void HideSliderWhenNecessary()
        {
            if (slider_mouseDown) return;

            if (sliderTimer > 0) sliderTimer--;

            if (sliderTimer == 0)
            {
                if (ClientRectangle.Contains(PointToClient(MousePosition)))
                {
                    sliderTimer = 10;
                    return;
                }

                elementHost1.Hide();
            }
        }

        private void Vf_ControlMouseMove(object sender, EventArgs e)
        {
            if (!VideosExist()) return;
            if (this.ShowSliderShow()) elementHost1.Show();
            sliderTimer = 10;
        }

        private void Vf_ControlMouseEnter(object sender, EventArgs e)
        {
            if (!VideosExist()) return;
            if (ShowSliderShow()) elementHost1.Show();
        }

        // Hide slider on e.g. mouse leave from videoform
        public void HideSlider()
        {
            if (slider_mouseDown) return;
            if (!VideosExist()) return;
            if (this.ShowSliderHide()) elementHost1.Hide();
        }

        public void ForceSliderHide(bool hide = true)
        {
            forceSliderHide = hide;

            if (hide)
                HideSlider();
        }

        private bool ShowSliderShow()
        {
            if (!elementHost1.Visible && !forceSliderHide) return true;
            return false;
        }

        private bool ShowSliderHide()
        {
            if (elementHost1.Visible && !forceSliderHide) return true;
            return false;
        }

        /// <summary>
        /// Moves the slider only while playing and only when every form has a video, so the
        /// reference form cannot change while positions are still loading.
        /// </summary>
        private void UpdateSlider()
        {
            if (!this.isPlaying()) return;

            if (!this.m_vVideoForms.Any()) return;
            bool foundAll = true;

            foreach (VideoForm vf in this.m_vVideoForms)
            {
                if (vf.m_Video == null)
                    foundAll = false;
            }

            if ( foundAll == true )
                this.UpdateSliderWithDateTime();
        }

        public int GetSliderHeight()
        {
            return elementHost1.Height;
        }

        public bool IsSliderVisible()
        {
            return elementHost1.Visible;
        }

        /// <summary>
        /// True as soon as any form has a video loaded.
        /// </summary>
        private bool VideosExist()
        {
            if (this.m_vVideoForms == null) return false;

            if (!m_vVideoForms.Any()) return false;

            var tmp = this.m_vVideoForms.FirstOrDefault(o => o.m_Video != null);
            if (tmp?.m_Video == null) return false;

            return true;
        }

        /// <summary>
        /// Uses the same first-form-with-video reference as Position_Percentage, and writes both
        /// the slider percentage and the position label.
        /// </summary>
        private void UpdateSliderWithDateTime()
        {
            if (!VideosExist()) return;

            var tmp = this.m_vVideoForms.FirstOrDefault(o => o.m_Video != null);
            var currentTime = tmp.GetPosition().Subtract(tmp.m_Video.StartTime);
            double p = (currentTime.TotalMilliseconds / tmp.m_Video.Duration.TotalMilliseconds) * 100.0;

            videoSlider1.MySlider.Value = p;
            videoSlider1.SliderText.Text = tmp.GetPosition().ToStringHH();
        }

        #region System Interactions ( Events , Image handeling )
        /// <summary>
        /// Works on the current video position scaled by 0.01. It does nothing unless event
        /// following is enabled and videos exist. DirtyCheck under the key "CurrentEvent" makes it
        /// select an event only when the nearest event's location changed since the last check, so
        /// selection is not repeated every second.
        /// </summary>
        private void EventFollower()
        {
            if (GlobalSingleton.DataModel == null)
                return;
            EVector3D location = GlobalSingleton.DataModel.GetCurrentVideoPosition_cm() * 0.01;

            if (!GlobalSingleton.DataModel.projectSettings.eventSettings.m_bEventFollower)  // Should we follow event?
                return;

            if (!VideosExist()) return;
            NaviModel.Event.Event l_oEve = ProjectTree.EventManager.GetNearestEvent(location);

            if (l_oEve != null && DirtyCheck.begin(this, "CurrentEvent").add(l_oEve.Location_m).isDirty())
            {
                var movetoSelectEvents = GlobalSingleton.NaviModelOptions.GetEventingSettings().m_bMoveToSelectedProjecttreeEvent;
                var pauseOnEvents = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bPauseVideoOnEvent;
                // Switches off the move-to-event and pause-on-event options around Select, then
                // switches them back on. Because ToggleSettings touches only options that were on
                // when read, options that were already off stay off.
                ToggleSettings(false, ref movetoSelectEvents, ref pauseOnEvents);
                GlobalSingleton.DataModel.Select(l_oEve);
                ToggleSettings(true, ref movetoSelectEvents, ref pauseOnEvents);
            }
        }

        private static void ToggleSettings(bool onoff, ref bool movetoselected, ref bool pauseonvideo)
        {
            if (movetoselected) GlobalSingleton.NaviModelOptions.GetEventingSettings().m_bMoveToSelectedProjecttreeEvent = onoff;
            if (pauseonvideo) GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bPauseVideoOnEvent = onoff;
        }

        /// <summary>
        /// Puts the first name containing "port", then "cent", then "stb" or "star" at the front.
        /// All remaining names follow in their original order. For example, {"Aft", "Starboard",
        /// "Port", "Centre"} becomes Port, Centre, Starboard, Aft. A name that matches more than
        /// one pattern is added only once.
        /// </summary>
        private static List<string> SortVideoByType(IEnumerable<string> missing)
        {
            var ret = new List<String>();

            var port = missing.Where(x => x.ToLower().Contains("port")).FirstOrDefault();
            var mid = missing.Where(x => x.ToLower().Contains("cent")).FirstOrDefault();
            var stb = missing.Where(x => x.ToLower().Contains("stb") || x.ToLower().Contains("star")).FirstOrDefault();

            if (port != null) ret.Add(port);
            if (mid != null) ret.Add(mid);
            if (stb != null) ret.Add(stb);

            foreach (var v in missing)
                if (!ret.Contains(v)) ret.Add(v);

            return ret;
        }


        /// <summary>
        /// Matches the sender's text, with "Show " removed, against the form types. For example,
        /// "Show Port" shows the form of type "Port".
        /// </summary>
        private void OnPopupMenuClick(object sender, EventArgs e)
        {
            string sName = sender.ToString().Replace("Show ", "");

            var vf = m_vVideoForms.Where(video => video.m_sType.Equals(sName)).FirstOrDefault();

            if (vf != null)
            {
                vf.Show();
            }
        }

        /// <summary>
        /// Warns when the form has no video. The offset is stored only when the input dialog
        /// reports success.
        /// </summary>
        public void SetVideoOffset(string sType)
        {
            var vf = m_vVideoForms.Where(video => video.m_sType == sType).FirstOrDefault();

            if (vf != null)
            {
                if (vf.m_Video == null)
                {
                    EMessageBox.ShowWarning("No Video Found In Video Window", sType + " not found");
                    return;
                }

                double Offset = 0.0;
                if( EUtil.GetUserValue("Input offset for " + sType + " video", "Video Offset", ref Offset, "Seconds", "VideoOffset" ))
                    vf.m_Video.Offset_Sec = Offset;
            }
        }

        /// <summary>
        /// Unsubscribes at once, but removes the form from the list later through BeginInvoke on
        /// the main form. Until that queued call runs, m_vVideoForms still contains the form. The
        /// form itself is not closed here.
        /// </summary>
        public void RemoveForm(string videoType)
        {
            var vf = m_vVideoForms.Select(o => o).Where(o => o.m_sType == videoType).FirstOrDefault();
            if (vf != null)
            {
                if (m_vVideoForms.Contains(vf))
                {
                    vf.ControlMouseMove -= Vf_ControlMouseMove;

                    GlobalSingleton.MF.BeginInvoke(new Action(() =>
                    {
                        m_vVideoForms.Remove(vf);
                    }));

                }
            }
        }

        /// <summary>
        /// Returns null when no form of this type exists. Otherwise it moves the mouse-move handler
        /// from the existing form to a new form and returns the new one, which is not added to
        /// m_vVideoForms.
        /// </summary>
        public VideoForm AddForm(string sType )
        {
            var p1 = this.m_vVideoForms?.FirstOrDefault(o => o.m_sType == sType);

            if (p1!=null)
            {
                p1.ControlMouseMove -= Vf_ControlMouseMove;
                p1 = new VideoForm(sType);
                p1.ControlMouseMove += Vf_ControlMouseMove;
            }

            return p1;
        }

        public void UpdateVlcPlayer()
        {
            for (var i = 0; i < m_vVideoForms.Count; i++)
            {
                m_vVideoForms[i].UpdateVlcPlayer();
            }
        }

        /// <summary>
        /// Redocks every undisposed form into the main form's dock panel instead of this window's
        /// panel, and hides the re-encoding warning.
        /// </summary>
        public void ResetDockPanel()
        {
            foreach (var form in m_vVideoForms)
            {
                if (form.IsDisposed == false)
                    form.Show(GlobalSingleton.MF.DockPanel);
            }
            ToggleReencodeWarning(false, null);
        }

        /// <summary>
        /// Docks the first form at the top, then splits each next form off the previous pane with a
        /// share of (total - i) / total. With three forms the shares are 2/3 and then 1/3.
        /// </summary>
        public void ShowAll()
        {
            double total = m_vVideoForms.Count;
            int i = 0;
            foreach (var form in m_vVideoForms)
            {
                if (i == 0)
                    form.Show(VideoFormsDockPanel, DockState.DockTop);
                else
                {
                    var w = ((total - i) / total);
                    form.Show(m_vVideoForms[i - 1].Pane, DockAlignment.Right, w);
                }
                i++;
            }
        }

        public static bool FormVisible => _instance != null && Instance.Visible;

        #endregion

        #region Components
        /// <summary>
        /// Logs a stack trace on every dispose before releasing the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ECrashLog.sLogMessage("xfgvgje4 videowindow dispose()\n" + new System.Diagnostics.StackTrace().ToString());
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer is enabled here with a 50 ms interval, so ticking starts as soon as the window
        /// is built. Both element hosts start hidden and without content; the constructor fills
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            WeifenLuo.WinFormsUI.Docking.DockPanelSkin dockPanelSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPanelSkin();
            WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin autoHideStripSkin1 = new WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient1 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin dockPaneStripSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient dockPaneStripGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient2 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient2 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient3 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient dockPaneStripToolWindowGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient4 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient5 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient3 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient6 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient7 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.elementHost2 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // dockPanel1
            // 
            this.dockPanel1.AutoSize = true;
            this.dockPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel1.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.SystemMdi;
            this.dockPanel1.Location = new System.Drawing.Point(0, 0);
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.Size = new System.Drawing.Size(292, 273);
            dockPanelGradient1.EndColor = System.Drawing.SystemColors.ControlLight;
            dockPanelGradient1.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            autoHideStripSkin1.DockStripGradient = dockPanelGradient1;
            tabGradient1.EndColor = System.Drawing.SystemColors.Control;
            tabGradient1.StartColor = System.Drawing.SystemColors.Control;
            tabGradient1.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            autoHideStripSkin1.TabGradient = tabGradient1;
            autoHideStripSkin1.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            dockPanelSkin1.AutoHideStripSkin = autoHideStripSkin1;
            tabGradient2.EndColor = System.Drawing.SystemColors.ControlDark;
            tabGradient2.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            tabGradient2.TextColor = System.Drawing.SystemColors.HighlightText;
            dockPaneStripGradient1.ActiveTabGradient = tabGradient2;
            dockPanelGradient2.EndColor = System.Drawing.SystemColors.Control;
            dockPanelGradient2.StartColor = System.Drawing.SystemColors.Control;
            dockPaneStripGradient1.DockStripGradient = dockPanelGradient2;
            tabGradient3.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            tabGradient3.StartColor = System.Drawing.SystemColors.Control;
            tabGradient3.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripGradient1.InactiveTabGradient = tabGradient3;
            dockPaneStripSkin1.DocumentGradient = dockPaneStripGradient1;
            dockPaneStripSkin1.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            tabGradient4.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(155)))), ((int)(((byte)(188)))));
            tabGradient4.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient4.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            tabGradient4.TextColor = System.Drawing.Color.White;
            dockPaneStripToolWindowGradient1.ActiveCaptionGradient = tabGradient4;
            tabGradient5.EndColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient5.StartColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient5.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            dockPaneStripToolWindowGradient1.ActiveTabGradient = tabGradient5;
            dockPanelGradient3.EndColor = System.Drawing.SystemColors.Control;
            dockPanelGradient3.StartColor = System.Drawing.SystemColors.Control;
            dockPaneStripToolWindowGradient1.DockStripGradient = dockPanelGradient3;
            tabGradient6.EndColor = System.Drawing.SystemColors.ControlDark;
            tabGradient6.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient6.StartColor = System.Drawing.SystemColors.Control;
            tabGradient6.TextColor = System.Drawing.SystemColors.GrayText;
            dockPaneStripToolWindowGradient1.InactiveCaptionGradient = tabGradient6;
            tabGradient7.EndColor = System.Drawing.SystemColors.Control;
            tabGradient7.StartColor = System.Drawing.SystemColors.Control;
            tabGradient7.TextColor = System.Drawing.SystemColors.GrayText;
            dockPaneStripToolWindowGradient1.InactiveTabGradient = tabGradient7;
            dockPaneStripSkin1.ToolWindowGradient = dockPaneStripToolWindowGradient1;
            dockPanelSkin1.DockPaneStripSkin = dockPaneStripSkin1;
            this.dockPanel1.Theme = new WeifenLuo.WinFormsUI.Docking.PlainTheme(dockPanelSkin1);
            this.dockPanel1.TabIndex = 1;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 50;
            this.timer1.Tick += new System.EventHandler(this.Timer1Tick);
            // 
            // elementHost1
            // 
            this.elementHost1.AutoSize = true;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.elementHost1.Location = new System.Drawing.Point(0, 272);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(292, 1);
            this.elementHost1.TabIndex = 2;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Visible = false;
            this.elementHost1.Child = null;
            // 
            // elementHost2
            // 
            this.elementHost2.AutoSize = true;
            this.elementHost2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.elementHost2.Location = new System.Drawing.Point(0, 272);
            this.elementHost2.Name = "elementHost2";
            this.elementHost2.Size = new System.Drawing.Size(292, 1);
            this.elementHost2.TabIndex = 3;
            this.elementHost2.Text = "elementHost2";
            this.elementHost2.Visible = false;
            this.elementHost2.Child = null;
            // 
            // VideoWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.elementHost1);
            this.Controls.Add(this.elementHost2);
            this.Controls.Add(this.dockPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.Name = "VideoWindow";
            this.TabText = "Video Window";
            this.Text = "Video Window";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
