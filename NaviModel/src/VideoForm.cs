/*
 * Shows one video channel, selected by a type string, in a dockable form and keeps it in step with
 * a shared timeline. The constructor finds the matching VideoType and picks either a VLC-backed
 * control or a dummy one when the VLC library did not load. It then registers the form as a timer
 * target, so onTick updates the mouse position, the overlay and the file check.
 * JumpToVideoTimePosition turns an absolute time into a Video from VideoManager, reloads the file
 * when it changes, restores speed, mute and display settings, and seeks. Context menu actions go
 * through VideoWindow.Instance and the Event export functions at the video cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using VLC;
using VideoType = NaviModel.ProjectTree.VideoManager.VideoType;

namespace NaviModel
{
	/// <summary>
	/// The data model timer calls onTick once the constructor has passed this form to
	/// addTimerTarget.
	/// </summary>
	public class VideoForm : EDockForm, DataModel.TimerTarget
	{
		/// <summary>
		/// Null when there is no video manager or no VideoType whose model name matches m_sType, so
		/// most uses guard it with ?.
		/// </summary>
		public VideoType m_VideoType;

		public static string s_GetPersistString()
		{
			return "VideoForm";
		}

		protected override string GetPersistString()
		{
			// Each channel stores its dock layout under its own key; type "Cam1" gives
			// "VideoForm_Cam1".
			return s_GetPersistString() + "_" + m_sType;
		}
		public override ESelectable getOwner()
		{
			return m_VideoType;
		}

		public string m_sType;
		/// <summary>
		/// The segment currently loaded. It stays null until JumpToVideoTimePosition finds one, and
		/// while null, Play, click toggling and the context menu do nothing.
		/// </summary>
		public Video m_Video;
		/// <summary>
		/// Set in the constructor to a VlcPlayerControl or a DummyVideoControl, so later calls use
		/// it without null checks.
		/// </summary>
		VideoControl videoCtrl;
		public DateTime videoLoadTime = DateTime.Now;
		public bool m_bReadyToStart;
		/// <summary>
		/// Lets the lost-connection message appear once per loss; it is cleared whenever the file
		/// exists again or no video is loaded.
		/// </summary>
		bool hasLostConnectWindowShowing = false;
		/// <summary>
		/// Cleared after the re-encoding warning has been raised, so the warning fires at most once
		/// per form.
		/// </summary>
		bool checkForReencoding = true;
		/// <summary>
		/// Counts needReencoding calls in which VLC reported zero elapsed time while playing.
		/// </summary>
		int nrOfErrorsEncounted = 0;
		public VideoForm(string sType)
		{
			InitializeComponent();
			initContextMenu();
			m_sType = sType;
			// getVideoManager(false) may return null, which leaves m_VideoType null through the ?.
			// chain.
			m_VideoType = GlobalSingleton.DataModel.getVideoManager(false)?.getSelectables<VideoType>().FirstOrDefault(o => o != null && o.EModel.Name == m_sType);
			m_VideoType?.SetForm(this);
			TabText = m_sType;

			// Without libVLC the dummy control keeps the form usable and the load error is logged.
			if (VLC.LibVLC.isAvailable())
			{
				videoCtrl = new VlcPlayerControl(this, m_VideoType);
			}
			else
			{
				videoCtrl = new DummyVideoControl();
				GlobalSingleton.LogError(VLC.LibVLC.loadErrorMsg);
			}

			// Fill docking makes the control follow the form's size, so the fixed size applies
			// only before the first layout.
			videoCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			videoCtrl.Location = new System.Drawing.Point(0, 0);
			videoCtrl.Name = m_sType;
			videoCtrl.Size = new System.Drawing.Size(292, 273);
			videoCtrl.TabIndex = 0;
			videoCtrl.TabStop = false;
			this.Controls.Add(videoCtrl);

			DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
			ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;

			GlobalSingleton.DataModel.addTimerTarget(this);
			videoCtrl.ControlClicked += VideoCtrl_ControlClicked;
			videoCtrl.ControlContextMenuWanted += VideoCtrl_ControlContextMenuWanted;
			videoCtrl.ControlMouseEnter += VideoCtrl_MouseEnter;
			videoCtrl.ControlMouseMove += VideoCtrl_ControlMouseMove;
		}

		/// <summary>
		/// These events re-raise the control's mouse events with this form as the sender.
		/// </summary>
		public event EventHandler ControlMouseMove;
		public void UpdateVlcPlayer()
		{
			videoCtrl?.UpdateVlcInstance();
		}
		void VideoCtrl_ControlMouseMove(object sender, EventArgs e)
		{
			ControlMouseMove?.Invoke(this, e);
		}
		public event EventHandler ControlMouseEnter;
		void VideoCtrl_MouseEnter(object sender, EventArgs e)
		{
			ControlMouseEnter?.Invoke(this, e);
		}
		/// <summary>
		/// The menu appears only when a video is loaded, because its items act on m_Video.
		/// </summary>
		void VideoCtrl_ControlContextMenuWanted(object sender, EventArgs e)
		{
			if (m_Video != null)
			{
				contextMenuStrip1.Show(System.Windows.Forms.Cursor.Position);
			}
		}

		void VideoCtrl_ControlClicked(object sender, EventArgs e)
		{
			// on single left click, pause or resume video
			if (m_Video != null)
			{
				VideoWindow.Instance.TogglePlayPause();
			}
		}
		/// <summary>
		/// Runs on each data model timer tick; the mouse position is computed before the overlay is
		/// redrawn.
		/// </summary>
		public void onTick()
		{
			updateMousePos();

			videoCtrl.UpdateOverlay();
			CheckConenctionToFileOnPlaying();
		}

		/// <summary>
		/// While the file is missing, this pauses playback on every tick but shows the message only
		/// once until the file comes back.
		/// </summary>
		private void CheckConenctionToFileOnPlaying()
		{
			if (m_Video != null && !File.Exists(m_Video.m_sFile))
			{
				if (VideoWindow.Instance.isPlaying())
				{
					VideoWindow.Instance.Pause();
				}
				if (!hasLostConnectWindowShowing)
				{
					hasLostConnectWindowShowing = true;
					EMessageBox.Show("Lost connection to video file", "Lost Connection", "OK", MessageIcon.Exclamation);
				}
			}
			else
			{
				hasLostConnectWindowShowing = false;
			}
		}

		/// <summary>
		/// The absolute time is the segment start plus the player offset: start 10:00:00 and offset
		/// 90 s give 10:01:30. With no video it returns DateTime.MinValue.
		/// </summary>
		public DateTime GetPosition()
		{
			if (m_Video == null)
				return DateTime.MinValue;
			return m_Video.StartTime + videoCtrl.GetPosition();
		}

		/// <summary>
		/// Detaches this form's handlers before shutting the control down, so no events reach the
		/// form afterwards.
		/// </summary>
		public void Kill()
		{
			videoCtrl.ControlMouseMove -= VideoCtrl_ControlMouseMove;
			videoCtrl.ControlMouseEnter -= VideoCtrl_MouseEnter;
			videoCtrl.ControlClicked -= VideoCtrl_ControlClicked;
			videoCtrl.ControlContextMenuWanted -= VideoCtrl_ControlContextMenuWanted;
			videoCtrl.Kill();
		}

		public VideoWindow.VideoState GetPlayState()
		{
			return videoCtrl.GetPlayState();
		}

		/// <summary>
		/// Loads only the file into the player; m_Video is chosen by the caller. A null video or
		/// file path is ignored.
		/// </summary>
		public void InitVideo(Video video)
		{
			if (video == null || video.m_sFile == null)
			{
				return;
			}
			videoLoadTime = DateTime.Now;
			GlobalSingleton.LogMessage("Initialize Video: " + video.m_sFile);
			videoCtrl.InitVideo(video.m_sFile);
		}

		/// <summary>
		/// Returns the earliest video start at or after output minus 5 s, or DateTime.MaxValue if
		/// there is none. MinValue is not shifted, because subtracting from it would throw.
		/// Example: output 12:00:10 with starts 11:59:00, 12:00:07 and 12:30:00 gives the threshold
		/// 12:00:05 and the result 12:00:07.
		/// </summary>
		internal DateTime nextVideoStartsAt(DateTime output)
		{
			if (!(output.Equals(DateTime.MinValue)))
				output = output.AddSeconds(-5.0);

			DateTime nextStartTime = DateTime.MaxValue;
			foreach (Video vid in getVideos())
			{
				if (vid.StartTime >= output && vid.StartTime < nextStartTime)
				{
					nextStartTime = vid.StartTime;
				}
			}

			return nextStartTime;
		}

		public List<Video> getVideos()
		{
			return VideoManager.GetVideosForType(m_sType);
		}

		/// <summary>
		/// Returns true once the counter reaches 5 calls in which the window exists, playback is
		/// running and VLC Time is still 0. This method never resets the counter.
		/// </summary>
		private bool ShowReencodingWarning(VlcPlayerControl vlcTime, bool windowCreated, bool isPlaying)
		{
			if (windowCreated && isPlaying && vlcTime.vlcControl1.Time == 0 && windowCreated && isPlaying)
			{
				// if the player is playing (i.e. not paused) then the video should have progressed 'Time' in VLC. if VLC Time is zero when starting the video it means that the VLC player is not able to playback the video
				// also only do this if it was playing for a certain amount of time(5 sec = error count of 5 = a bit hacky, but works for now) so that it has time to create the vlc object play the video.
				nrOfErrorsEncounted++;
				if (nrOfErrorsEncounted >= 5)
				{

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When the warning is due, this lights the type's bulb and asks VideoWindow to show the
		/// re-encode warning. It then resets the counter and stops further checks. A dummy control
		/// never triggers it.
		/// </summary>
		public bool needReencoding()
		{
			if (checkForReencoding)
			{
				VlcPlayerControl vlcTime = videoCtrl as VlcPlayerControl;
				bool isPlaying = VideoWindow.Instance.isPlaying();

				if (vlcTime != null && ShowReencodingWarning(vlcTime, Created, isPlaying))
				{
					m_VideoType?.setBulbState(true);
					VideoWindow.Instance.ToggleReencodeWarning(true, this);
					nrOfErrorsEncounted = 0;
					checkForReencoding = false;
				}

			}
			return false;
		}


		public void JumpToVideoTimePosition(DateTime time)
		{
			if (videoCtrl is DummyVideoControl)
			{
				return;
			}
			//To make sure that channels are set correct when video is loading
			int hue = 0;
			float contrast = 1;
			float gamma = 1;
			float brightness = 1;
			bool allow = false;
			if (videoCtrl is VlcPlayerControl)
			{
				Player p = (videoCtrl as VlcPlayerControl).vlcControl1;
				if (p.AllowAdjustDisplaySettings)
				{
					allow = true;
					hue = p.Hue;
					contrast = p.Contrast;
					gamma = p.Gamma;
					brightness = p.Brightness;
				}
			}
			else
			{
				return;
			}

			// A new segment is looked up when none is loaded, when time falls outside [StartTime,
			// EndTime), or when playback has ended.
			if (m_Video == null || !(m_Video.StartTime <= time && m_Video.EndTime > time) || Ended())
			{
				m_Video = VideoManager.GetVideoForTime(m_sType, time);
				if (m_Video == null)
				{
					GlobalSingleton.LogMessage("No video of type " + m_sType + " found for time " + time.ToString(System.Globalization.CultureInfo.InvariantCulture));
					// Clearing the current file makes the next found video reload even if it is
					// the same file as before.
					videoCtrl.m_sCurrentFile = null;
					return;
				}
			}

			// On reload, the speed comes from _lastSpeed or, the first time, from the project's
			// default, and the mute state is applied again. The player is paused unless it already
			// ended, so a seek leaves it still.
			if (m_Video.m_sFile != videoCtrl.m_sCurrentFile || videoCtrl.GetPlayState() == VideoWindow.VideoState.Ended)
			{
				InitVideo(m_Video);
				if (!_lastSpeed.HasValue) { _lastSpeed = GlobalSingleton.DataModel.projectSettings.generalSettings.m_DefaultVideoSpeed; };
				videoCtrl.SetSpeed(_lastSpeed.Value);
				videoCtrl.Mute(_muted);
				if (videoCtrl.GetPlayState() != VideoWindow.VideoState.Ended)
				{
					Pause();
				}
			}

			if (allow)
			{
				AdujstVideoDisplay(allow, hue, contrast, gamma, brightness);
			}
			// The seek is relative to the segment: time 10:05:00 in a segment starting 10:00:00
			// seeks to 5 min.
			videoCtrl.JumpTo(time - m_Video.StartTime);
		}

		/// <summary>
		/// EnableVideoAdjust is called before the values are set. The method does nothing for a
		/// dummy control.
		/// </summary>
		public void AdujstVideoDisplay(bool a, int hue, float contrast, float gamma, float brightness)
		{
			if (videoCtrl is VlcPlayerControl)
			{
				Player p = (videoCtrl as VlcPlayerControl).vlcControl1;
				p.AllowAdjustDisplaySettings = a;
				p.EnableVideoAdjust();
				p.Hue = hue;
				p.Contrast = contrast;
				p.Gamma = gamma;
				p.Brightness = brightness;
			}

		}
		public bool Ended()
		{
			return videoCtrl.Ended();
		}

		/// <summary>
		/// Seeks relative to the current player offset. A target before zero goes to the segment
		/// start, and one past the player length goes 1 ms before EndTime. Example: offset 3 s and
		/// a jump of -10 s give -7 s, so it jumps to StartTime.
		/// </summary>
		public void JumpInTime(double dTime_sec)
		{
			if (m_Video == null)
			{
				return;
			}
			TimeSpan dJumpTime = videoCtrl.GetPosition().Add(TimeSpan.FromSeconds(dTime_sec));
			if (dJumpTime < TimeSpan.Zero || dJumpTime >= videoCtrl.GetLength())
			{

				if (dJumpTime < TimeSpan.Zero)
				{
					JumpToVideoTimePosition(m_Video.StartTime);
				}
				else if (dJumpTime >= videoCtrl.GetLength())
				{
					JumpToVideoTimePosition(m_Video.EndTime.AddMilliseconds(-1));
				}
			}
			else
			{
				videoCtrl.JumpTo(dJumpTime);
			}

		}

		/// <summary>
		/// Calls from other threads are marshalled to the UI thread. _muted is stored so that a
		/// reload in JumpToVideoTimePosition applies the mute again.
		/// </summary>
		public void Mute(bool bMute)
		{
			if (InvokeRequired)
			{
				Invoke(new MuteDelegate(Mute), new object[] { bMute });
			}
			else
			{
				videoCtrl.Mute(bMute);
				_muted = bMute;
			}
		}

		private delegate void MuteDelegate(bool bMute);

		void Timer1Tick(object sender, EventArgs e)
		{
		}

		public double GetSpeed()
		{
			return videoCtrl.GetSpeed();
		}
		/// <summary>
		/// Cursor position over the fitted image in the range -1..1, or null outside the form or
		/// without camera parameters.
		/// </summary>
		public EVector2D mousepos_px = null;
		DirtyCheck dc = new DirtyCheck();
		private void updateMousePos()
		{
			if (IsDisposed)
				return;
			Point pointToClient = PointToClient(System.Windows.Forms.Cursor.Position);
			var imgCalib = m_VideoType?.cameraParameters;
			if (imgCalib != null)
			{
				if (ClientRectangle.Contains(pointToClient))
				{
					// Fits an aovh:aovv image into the client area, centred, and normalises the
					// cursor against it. Example: client 500x300 with aov 80x60 gives scale 5,
					// left 50 and top 0, so point (450,150) maps to (1,0). Points in the side bars
					// map beyond ±1.
					double scale = Math.Min(ClientRectangle.Width / imgCalib.aovh, ClientRectangle.Height / imgCalib.aovv);
					double left_px = ((ClientRectangle.Width) - scale * imgCalib.aovh) / 2.0;
					double top_px = ((ClientRectangle.Height) - scale * imgCalib.aovv) / 2.0;

					double mouseX = 2.0 * ((pointToClient.X - left_px) / (ClientRectangle.Width - 2 * left_px)) - 1;
					double mouseY = 2.0 * ((pointToClient.Y - top_px) / (ClientRectangle.Height - 2 * top_px)) - 1;
					mousepos_px = new EVector2D(mouseX, mouseY);
				}
				else
				{
					mousepos_px = null;
				}
			}
			else
			{
				mousepos_px = null;
			}
			// All views are refreshed only when the DirtyCheck reports that the mouse position
			// changed since the last tick.
			dc.begin();
			dc.add(mousepos_px);
			if (dc.isDirty())
			{
				GlobalSingleton.updateAllViews();
			}
		}
		/// <summary>
		/// Has no effect until a video has been selected.
		/// </summary>
		public void Play()
		{
			if (m_Video != null)
			{
				videoCtrl.Play();
			}
		}

		public void Pause()
		{
			videoCtrl.Pause();
		}

		bool _muted = false;
		/// <summary>
		/// Stays null until PlayBackSpeed is called or a video is first loaded with the default
		/// speed.
		/// </summary>
		double? _lastSpeed = null;
		/// <summary>
		/// Remembers the speed for later reloads and also starts playback.
		/// </summary>
		public void PlayBackSpeed(double dSpeed)
		{
			videoCtrl.SetSpeed(dSpeed);
			_lastSpeed = dSpeed;
			Play();
		}

		private void muteOtherVideosToolStripMenuItem_Click(object sender, EventArgs e)
		{
			//This will mute the Other videos when this is current open video, or in triple view mode if too open
			//If this is not open Get another open video to mute
			VideoWindow.Instance.SetToUnMute(m_Video);
		}

		private void setJumpTimeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The entered value is written directly into the shared general settings through the
			// ref parameter.
			EUtil.GetUserValue("Enter Jump time", "Jump Time", ref GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_dStepTime, "s", "JumpTime");
		}

		/// <summary>
		/// The before values are captured first, so the closing handler can tell whether the user
		/// changed anything. The dialog opens 150 px up and left of the cursor and stays on top.
		/// </summary>
		private void videoEffectsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (videoCtrl is VlcPlayerControl)
			{
				(videoCtrl as VlcPlayerControl).vlcControl1.EnableVideoAdjust();
				VideoDisplayControlForm vdc = new VideoDisplayControlForm(videoCtrl as VlcPlayerControl);
				Player p = (videoCtrl as VlcPlayerControl).vlcControl1;
				DisplayOptions beforeOptions = new DisplayOptions
				{
					hue = p.Hue,
					contrast = p.Contrast,
					gamma = p.Gamma,
					brightness = p.Brightness
				};
				vdc.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
				vdc.Topmost = true;
				vdc.Left = System.Windows.Forms.Cursor.Position.X - 150;
				vdc.Top = System.Windows.Forms.Cursor.Position.Y - 150;
				vdc.Closed += (object s, EventArgs args) => { Vdc_Closed(s, args, beforeOptions); };
				vdc.Show();
			}
		}
		/// <summary>
		/// If nothing changed, nothing happens. Answer index 0 ("Yes") passes this player's current
		/// settings to VideoWindow for all videos.
		/// </summary>
		void Vdc_Closed(object sender, EventArgs e, DisplayOptions v)
		{
			Player p = (videoCtrl as VlcPlayerControl).vlcControl1;
			DisplayOptions afterOptions = new DisplayOptions
			{
				hue = p.Hue,
				contrast = p.Contrast,
				gamma = p.Gamma,
				brightness = p.Brightness
			};
			if (afterOptions.Equals(v))
			{
				return;
			}
			else if (EMessageBox.Show("Apply to all Videos?", "Video Settings", "Yes|No") == 0)
			{
				int hue = 0;
				float contrast = 1;
				float gamma = 1;
				float brightness = 1;
				bool allow = false;
				if (videoCtrl is VlcPlayerControl)
				{
					Player v2 = (videoCtrl as VlcPlayerControl).vlcControl1;
					if (v2.AllowAdjustDisplaySettings)
					{
						allow = true;
						hue = v2.Hue;
						contrast = v2.Contrast;
						gamma = v2.Gamma;
						brightness = v2.Brightness;
					}
				}
				else
				{
					return;
				}
				VideoWindow.Instance.SetAdjustVideo(this, allow, hue, contrast, gamma, brightness);
			}
		}
		private void imagesCurrentVideoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ExportImage(true);
		}

		private void imagesAllVideosToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ExportImage();
		}

		/// <summary>
		/// Runs after InitializeComponent, which creates videoClipsToolStripMenuItem, and adds the
		/// clip-export submenus.
		/// </summary>
		private void initContextMenu()
		{
			var itemCurrent = ExportMenu("Export Current Video", true);
			var itemAll = ExportMenu("Export All Videos");
			videoClipsToolStripMenuItem.DropDownItems.Add(itemCurrent);
			videoClipsToolStripMenuItem.DropDownItems.Add(itemAll);
		}

		/// <summary>
		/// Builds one item with 5, 10, 15, 30 and 60 s entries, each exporting a clip of that
		/// length.
		/// </summary>
		private ToolStripMenuItem ExportMenu(string name, bool onlyExportThisVideo = false)
		{
			var exportItem = new ToolStripMenuItem(name)
			{
				DropDownItems =
				{
					{"5s",null, (s, ev) => OnVideoExport(5, onlyExportThisVideo)},
					{"10s",null, (s, ev) => OnVideoExport(10, onlyExportThisVideo)},
					{"15s",null, (s, ev) => OnVideoExport(15, onlyExportThisVideo)},
					{"30s",null, (s, ev) => OnVideoExport(30, onlyExportThisVideo)},
					{"60s",null, (s, ev) => OnVideoExport(60, onlyExportThisVideo)},
				}
			};

			return exportItem;
		}

		/// <summary>
		/// Exports around the video cursor position scaled by 100. A null video means all videos;
		/// nothing happens without a cursor.
		/// </summary>
		private void OnVideoExport(int duration_s, bool onlyExportthisvideo = false)
		{
			var cursor = GlobalSingleton.DataModel.getVideoCursor();
			if (cursor != null)
			{
				Event.Event.ExportVideoAtTarget(new EVector3D(cursor.Easting, cursor.Northing, cursor.Depth) * 100.0, duration_s, onlyExportthisvideo ? m_Video : null);
			}
		}

		/// <summary>
		/// Exports a still image at the video cursor in the same way, for this video only or for
		/// all videos.
		/// </summary>
		public void ExportImage(bool onlyExportthisvideo = false)
		{
			var cursor = GlobalSingleton.DataModel.getVideoCursor();
			if (cursor != null)
			{
				Event.Event.ExportVideoImageAtTarget(new EVector3D(cursor.Easting, cursor.Northing, cursor.Depth) * 100.0, null, new HashSet<string>(), onlyExportthisvideo ? m_Video : null, true, null);
			}
		}

		/// <summary>
		/// Snapshot of the four display adjustments, compared by value with exact float equality.
		/// </summary>
		private class DisplayOptions
		{
			public int hue;
			public float contrast;
			public float gamma;
			public float brightness;

			public override bool Equals(object obj)
			{
				DisplayOptions other = obj as DisplayOptions;
				return other != null &&
					hue == other.hue &&
					contrast == other.contrast &&
					gamma == other.gamma &&
					brightness == other.brightness;
			}

			/// <summary>
			/// Combines the same four fields that Equals compares, so equal snapshots hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked
				{
					int hashCode = 1023415992;
					hashCode = hashCode * -1521134295 + hue.GetHashCode();
					hashCode = hashCode * -1521134295 + contrast.GetHashCode();
					hashCode = hashCode * -1521134295 + gamma.GetHashCode();
					hashCode = hashCode * -1521134295 + brightness.GetHashCode();
					return hashCode;
				}
			}
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem muteOtherVideosToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem setJumpTimeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem videoEffectsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem imagesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem currentVideoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem allVideosToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem videoClipsToolStripMenuItem;

		/// <summary>
		/// Disposing the components container also disposes the timer and context menu created in
		/// InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the timer and the Tools, Settings and Export menu tree with their click
		/// handlers; it must run before initContextMenu.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.muteOtherVideosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setJumpTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.videoEffectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.currentVideoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.allVideosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.videoClipsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.Timer1Tick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolsToolStripMenuItem,
			this.settingsToolStripMenuItem,
			this.exportToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(153, 92);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.muteOtherVideosToolStripMenuItem,
			this.setJumpTimeToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.toolsToolStripMenuItem.Text = "Tools";
			// 
			// muteOtherVideosToolStripMenuItem
			// 
			this.muteOtherVideosToolStripMenuItem.Name = "muteOtherVideosToolStripMenuItem";
			this.muteOtherVideosToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.muteOtherVideosToolStripMenuItem.Text = "Mute Other Videos";
			this.muteOtherVideosToolStripMenuItem.Click += new System.EventHandler(this.muteOtherVideosToolStripMenuItem_Click);
			// 
			// setJumpTimeToolStripMenuItem
			// 
			this.setJumpTimeToolStripMenuItem.Name = "setJumpTimeToolStripMenuItem";
			this.setJumpTimeToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.setJumpTimeToolStripMenuItem.Text = "Set Jump Time";
			this.setJumpTimeToolStripMenuItem.Click += new System.EventHandler(this.setJumpTimeToolStripMenuItem_Click);
			// 
			// settingsToolStripMenuItem
			// 
			this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.videoEffectsToolStripMenuItem});
			this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			this.settingsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.settingsToolStripMenuItem.Text = "Settings";
			// 
			// videoEffectsToolStripMenuItem
			// 
			this.videoEffectsToolStripMenuItem.Name = "videoEffectsToolStripMenuItem";
			this.videoEffectsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.videoEffectsToolStripMenuItem.Text = "Video Effects";
			this.videoEffectsToolStripMenuItem.Click += new System.EventHandler(this.videoEffectsToolStripMenuItem_Click);
			// 
			// exportToolStripMenuItem
			// 
			this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.imagesToolStripMenuItem,
			this.videoClipsToolStripMenuItem});
			this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
			this.exportToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.exportToolStripMenuItem.Text = "Export";
			// 
			// imagesToolStripMenuItem
			// 
			this.imagesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.currentVideoToolStripMenuItem,
			this.allVideosToolStripMenuItem});
			this.imagesToolStripMenuItem.Name = "imagesToolStripMenuItem";
			this.imagesToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.imagesToolStripMenuItem.Text = "Images";
			// 
			// currentVideoToolStripMenuItem
			// 
			this.currentVideoToolStripMenuItem.Name = "currentVideoToolStripMenuItem";
			this.currentVideoToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.currentVideoToolStripMenuItem.Text = "Current Video";
			this.currentVideoToolStripMenuItem.Click += new System.EventHandler(this.imagesCurrentVideoToolStripMenuItem_Click);
			// 
			// allVideosToolStripMenuItem
			// 
			this.allVideosToolStripMenuItem.Name = "allVideosToolStripMenuItem";
			this.allVideosToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.allVideosToolStripMenuItem.Text = "All Videos";
			this.allVideosToolStripMenuItem.Click += new System.EventHandler(this.imagesAllVideosToolStripMenuItem_Click);
			// 
			// videoClipsToolStripMenuItem
			// 
			this.videoClipsToolStripMenuItem.Name = "videoClipsToolStripMenuItem";
			this.videoClipsToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.videoClipsToolStripMenuItem.Text = "Video Clips";
			// 
			// VideoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.KeyPreview = true;
			this.Name = "VideoForm";
			this.TabText = "Video Form";
			this.Text = "VideoForm";
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
