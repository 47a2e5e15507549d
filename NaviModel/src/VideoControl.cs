/*
 * Defines an abstract Windows Forms control for a video player: it can open a file or stream,
 * seek, report position and length, mute, change speed, play, pause, stop, record and report its
 * state, and subclasses supply the actual player. The base class only turns mouse input into its
 * own events: subclasses attach the protected handlers to their inner surface. DummyVideoControl
 * implements every operation as a no-op and fills itself with an install message and a download
 * link.
 */
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;
using VLC;

namespace NaviModel
{
    /*
     * This VideoControl should not store any data, not even position records.
     * Data must be between classes VideoControl and VideoWindow
    */
    public abstract class VideoControl : Control
    {
        public string m_sCurrentFile = null;

        public abstract void InitVideo(string sVideoFile);
        public abstract void Playstream(string url, string[] options);

        public abstract void JumpTo(TimeSpan time);
        public abstract TimeSpan GetPosition();
        public abstract TimeSpan GetLength();
        public abstract void Mute(bool bMute);
        public abstract void SetSpeed(double dSpeed);
        public abstract double GetSpeed();
        public abstract void Pause();
        public abstract void Play();
        public abstract void Stop();

        public abstract void Record(string url, string[] option, string fileName);
        public abstract void Kill();
        public abstract bool Ended();
        
        public abstract void AddOption(string option);

        public abstract void UpdateVlcInstance();

        public abstract void UpdateOverlay();

        public abstract VideoWindow.VideoState GetPlayState();

        // VLC Wrapper events over
        public event EventHandler ControlClicked;
        protected virtual void OnControlClicked(EventArgs e)
        {
            ControlClicked?.Invoke(this, e);
        }
        public event EventHandler ControlContextMenuWanted;
        protected virtual void OnControlContextMenuWanted(MouseEventArgs e)
        {
            ControlContextMenuWanted?.Invoke(this, e);
        }

        /// <summary>
        /// Handles one mouse event by button: a left click raises ControlClicked, a right click
        /// raises ControlContextMenuWanted with the original MouseEventArgs, and any other button
        /// raises nothing. Its signature matches MouseEventHandler, so a child's event can be wired
        /// to it directly.
        /// </summary>
        protected void Control_Click(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
                OnControlClicked(e);
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
                OnControlContextMenuWanted(e);
        }
        public event EventHandler ControlMouseEnter;
        /// <summary>
        /// Re-raises a child's event with this control as the sender, so subscribers cannot see
        /// which child fired it.
        /// </summary>
        protected void OnControlMouseEnter(object sender, EventArgs e)
        {
            ControlMouseEnter?.Invoke(this, e);
        }
        public event EventHandler ControlMouseMove;
        protected void OnControlMouseMove(object sender, EventArgs e)
        {
            ControlMouseMove?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A player that does nothing: reads return zero, Ended reports true and GetPlayState reports
    /// Unknown, so any caller that polls it sees a finished video in an unknown state.
    /// </summary>
    public class DummyVideoControl : VideoControl
    {
        string downloadPath;

        public override void InitVideo(string sVideoFile) { }
        public override void JumpTo(TimeSpan time) { }
        public override TimeSpan GetPosition() { return new TimeSpan(); }
        public override TimeSpan GetLength() { return new TimeSpan(); }
        public override void Mute(bool bMute) { }
        public override void SetSpeed(double dSpeed) { }
        public override double GetSpeed() { return 0; }
        public override void Pause() { }
        public override void Play() { }
        public override void Stop() { }
        public override void Record(string url, string[] option, string fileName) { }
        public override void Kill() { }
        public override bool Ended() { return true; }
        public override void AddOption(string option) { }
        public override void UpdateVlcInstance() { }
        public override void UpdateOverlay() { }
        public override VideoWindow.VideoState GetPlayState() { return VideoWindow.VideoState.Unknown; }

        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process, so the 64-bit installer and wording are
        /// chosen then, because the native player library must match the process bitness.
        /// </summary>
        public DummyVideoControl()
        {
            string measure = "32bit";
            downloadPath = "https://download.videolan.org/pub/videolan/vlc/2.2.8/win32/vlc-2.2.8-win32.exe";
            string exeName = "vlc-x.x.x-win32.exe";

            if (IntPtr.Size == 8)
            {
                measure = "64bit";
                downloadPath = "https://download.videolan.org/pub/videolan/vlc/2.2.8/win64/vlc-2.2.8-win64.exe";
                exeName = "vlc-x.x.x-win64.exe";
            }

            string errorMessage = "Couldn't find VLC video player in a " + measure + " version.\n" + "Please install the VLC video player on it's default location.\n" + "You can download the players installer " + exeName + " free from :\n";

            // When LibVLC reports itself unavailable, its own load error text replaces the generic
            // install message, and the link is still shown.
            if (!LibVLC.isAvailable())
                errorMessage = LibVLC.loadErrorMsg;

            // Lays out a top-down panel that fills this control, with the message label first and
            // then the link label showing the installer URL.
            Dock = DockStyle.Fill;
            FlowLayoutPanel pl = new FlowLayoutPanel();
            pl.Dock = DockStyle.Fill;
            pl.AutoSize = true;
            pl.Size = new Size(300, 300);
            pl.FlowDirection = FlowDirection.TopDown;
            Controls.Add(pl);

            Label l = new Label();
            l.AutoSize = true;
            l.TextAlign = ContentAlignment.MiddleCenter;
            l.Dock = DockStyle.Top;
            l.Text = errorMessage;
            pl.Controls.Add(l);

            LinkLabel ll = new System.Windows.Forms.LinkLabel();
            ll.LinkClicked += new LinkLabelLinkClickedEventHandler(ll_LinkClicked);
            ll.AutoSize = true;
            ll.Dock = DockStyle.Top;
            ll.TextAlign = ContentAlignment.MiddleCenter;
            ll.Text = downloadPath;
            pl.Controls.Add(ll);

        }

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // downloadPath was set in the constructor, so it holds the installer that matches the
            // process bitness.
            EProcess.Start(downloadPath);
        }
        public override void Playstream(string url, string[] options) { }
    }
}
