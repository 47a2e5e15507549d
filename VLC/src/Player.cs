/*
 * WinForms control that hosts libvlc video by drawing a MediaPlayer into its own window handle,
 * and wraps playback, seeking, subtitles and picture adjustments. InitVLC must run first. It takes
 * the process-wide LibVLC from VLC_Instance, built with options drawn from the static settings
 * below, then creates the MediaPlayer. Assigning MediaPlayer moves video output from the old
 * player to this control's Handle. Most members return a neutral value or do nothing when no
 * player exists, but NextFrame, the subtitle setters, AddOption and EnableVideoAdjust need one.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Alvetro.Utils;

using LibVLCSharp.Shared;

namespace VLC
{
    public class Player : Control, ISupportInitialize, IVideoView
    {
        private MediaPlayer _mediaPlayer;
        private LibVLCSharp.Shared.LibVLC instance;
        private Media media;
        private bool _isMediaPlayerDisposed;
        /// <summary>
        /// Writing also saves the value through Recent under "VLCNetworkCache". It reaches libvlc
        /// only through the options built in initVLCInstance.
        /// </summary>
        public static int _NetworkCache
        {
            set { _networkCache = value; Recent.setInt("VLCNetworkCache", value); }
            get { return _networkCache; }
        }
        /// <summary>
        /// Loaded once from Recent when the type initializes, defaulting to 80.
        /// </summary>
        private static int _networkCache = Recent.getInt("VLCNetworkCache",80);


        public static int _FileCache = 300;

        public static bool _EnableHardwareEncoding = true;


        public static string _Options = "";
        public static FromType _FromType = FromType.FromLocation;
        /// <summary>
        /// Saved through Recent like _NetworkCache. True maps to "--avcodec-hw=Any" and false maps
        /// to "None".
        /// </summary>
        public static bool hardwareDencodingAcceleration 
        {
            set { _hardwareDencodingAcceleration = value; Recent.setBool("VLCHardwareDencodingAcceleration",value); }
            get { return _hardwareDencodingAcceleration; }
        }
        private static bool _hardwareDencodingAcceleration = Recent.getBool("VLCHardwareDencodingAcceleration",false);
        private bool allowAdjustDisplaySettings;
        /// <summary>
        /// These fields hold picture values saved by AllowAdjustDisplaySettings and written back
        /// when it is turned on again.
        /// </summary>
        private float brightness = 1f;
        private float contrast = 1f;
        private float gamma = 1f;
        private int hue;

        /// <summary>
        /// getState casts the libvlc state by its number, so these members must stay in the same
        /// order as libvlc's states.
        /// </summary>
        public enum state
        {
            IDLE,
            OPENING,
            BUFFERING,
            PLAYING,
            PAUSED,
            STOPPING,
            ENDED,
            ERROR
        }

        public Player()
        {
        }

        public void InitVLC()
        {
            initVLCInstance();
            InitializeMediaPlayer();
        }

        public void initVLCInstance()
        {
            // These options take effect only if this call creates the shared instance; once one
            // exists, VLC_Instance returns it and ignores them. For example, with cache 80 and
            // acceleration off, the array holds "--network-caching=80" and "--avcodec-hw=None".
            string[] op = new string[] { "-I", "dummy", "--ignore-config", "--deinterlace-mode=blend", String.Format("--network-caching={0}",_NetworkCache), "--no-sub-autodetect-file", "--avcodec-hw="+((hardwareDencodingAcceleration)?"Any":"None")};
            instance = VLC_Instance.Get_Instance(op);
        }

        public MediaPlayer MediaPlayer {
            get { return _mediaPlayer; }
            set {
                // Assigning the same player again is skipped. Otherwise the old player is unhooked
                // from the window before the new one is hooked.
                if (_mediaPlayer == value)
                {
                    return;
                }
                Detach();
                _mediaPlayer = value;
                Attach();
            }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        /// <summary>
        /// At design time no player is attached, so the designer never drives libvlc.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
            if (IsInDesignMode)
            {
                return;
            }
            Attach();
        }

        private bool IsInDesignMode
        {
            get {
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                {
                    return true;
                }

                // Walks up the parent chain, because a child control's own Site may be null while
                // its hosting form is open in the designer.
                for (Control control = this; control != null; control = control.Parent)
                {
                    if (control.Site != null && control.Site.DesignMode)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private void Detach()
        {
            if (MediaPlayer == null)
            {
                return;
            }
            _mediaPlayer.Hwnd = IntPtr.Zero;
        }

        private void Attach()
        {
            if (MediaPlayer == null)
            {
                return;
            }
            // Reading Handle creates the native window if it does not exist yet.
            _mediaPlayer.Hwnd = Handle;
        }


        /// <summary>
        /// _isMediaPlayerDisposed makes repeated calls release the player only once.
        /// InitializeMediaPlayer clears the flag again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isMediaPlayerDisposed)
            {
                if (disposing)
                {
                    Detach();
                    _mediaPlayer?.Dispose();
                    _mediaPlayer = null;
                }
                _isMediaPlayerDisposed = true;
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, which leaves MediaPlayer null; the getters treat that
        /// as having no player.
        /// </summary>
        private void InitializeMediaPlayer()
        {
            try
            {
                MediaPlayer = new MediaPlayer(instance);
                _isMediaPlayerDisposed = false;
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
            }
        }

        /// <summary>
        /// Wraps the path in a new Media on the shared instance, assigns it to the player and
        /// starts playback at once.
        /// </summary>
        public void loadFile(string file)
        {
            if (MediaPlayer == null)
            {
                InitializeMediaPlayer();
            }
            
            media = new Media(instance, file);            
            if (media != null)
            {
                MediaPlayer.Media = media;
                if (MediaPlayer != null)
                {
                    play();
                }
            }
        }

        /// <summary>
        /// Does nothing for a null or empty url, and options must not be null. If a Media was
        /// loaded earlier, the player is torn down with Kill and rebuilt with InitVLC before the
        /// new url is loaded.
        /// </summary>
        public void PlayUrl(string url,String[] options)
        {
            if (url == null || url == "")
                return;

            if (MediaPlayer?.Media != null)
                stop();

            if (media != null)
            {
                Kill();
                InitVLC();
            }

            FromType ft = _FromType;
            string u = url;
            try
            {
                u = new Uri(url).AbsoluteUri;
            }
            catch
            {
            }
            media = new Media(instance, u, ft);
            if (media != null)
            {
                if (MediaPlayer == null)
                    InitializeMediaPlayer();
                MediaPlayer.Media = media;
                // Options are added after the Media is set on the player and before playback
                // starts.
                foreach(string option in options)
                    MediaPlayer.Media.AddOption(option);

                if (MediaPlayer != null)
                {
                    play();
                }
            }
        }

        public void pause()
        {
            if (MediaPlayer != null)
            {
                if (MediaPlayer.IsPlaying)
                {
                    MediaPlayer.Pause();
                }
            }
        }

        public void play()
        {
            if (MediaPlayer != null)
            {
                MediaPlayer.Play();
                if (MediaPlayer.SpuCount > 0)
                {
                    MediaPlayer.SetSpu(0);
                }
            }
        }

        public void stop()
        {
            if (MediaPlayer != null)
            {
                MediaPlayer?.Stop();
            }
        }

        /// <summary>
        /// Releases the player and the control itself. Exceptions are swallowed, so the object may
        /// be left partly released.
        /// </summary>
        public void Kill()
        {
            try
            {
                Detach();
                _mediaPlayer?.Dispose();
                _mediaPlayer = null;
                base.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Length in milliseconds, taken from the Media. It is Zero when there is no player or
        /// media, and -1 ms while libvlc does not yet know the length; getDuration retries on that.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                if (MediaPlayer == null || media == null)
                {
                    return TimeSpan.Zero;
                }
                return TimeSpan.FromMilliseconds((double)media.Duration);
            }
        }

        /// <summary>
        /// Position is a fraction of the length from 0 to 1, so 0.5 seeks to the middle. Values
        /// outside that range are ignored, and the getter returns -1 when there is no player.
        /// </summary>
        public double Position
        {
            get
            {
                if (MediaPlayer == null)
                    return -1;
                return (double)MediaPlayer.Position;
            }
            set
            {
                if (value < 0)
                    return;
                if (value > 1)
                    return;
                if (MediaPlayer == null)
                    return;
                MediaPlayer.Position = (float)value;
            }
        }

        /// <summary>
        /// Playback time in milliseconds, or -1 when no player exists.
        /// </summary>
        public long Time {
            get {
                if (MediaPlayer == null)
                    return -1;
                return MediaPlayer.Time;
            }
            set {
                if (MediaPlayer == null)
                    return;
                MediaPlayer.Time = value;
            }
        }

        /// <summary>
        /// Playback speed multiplier, where 1.0 is normal speed. Returns 0 when there is no player.
        /// </summary>
        public double Rate {
            get {
                if (MediaPlayer == null)
                    return 0;
                return (double)MediaPlayer.Rate;
            }
            set {
                if (MediaPlayer == null)
                    return;
                MediaPlayer.SetRate((float)value);
            }
        }

        public state getState()
        {
            if (MediaPlayer == null)
                return state.ERROR;
            return (state)MediaPlayer.State;
        }

        /// <summary>
        /// The brightness, contrast, hue and gamma values only affect the picture once this has
        /// been called. It throws if there is no player.
        /// </summary>
        public void EnableVideoAdjust()
        {
            MediaPlayer.SetAdjustInt(VideoAdjustOption.Enable, 1);
        }

        /// <summary>
        /// Turning this off saves the current brightness, contrast, hue and gamma, then sets
        /// neutral values (1, 1, hue 0, 1). Turning it on writes the saved values back, so a
        /// brightness of 1.4 becomes 1 and then returns to 1.4. Setting it off twice in a row saves
        /// the neutral values over the earlier ones.
        /// </summary>
        public bool AllowAdjustDisplaySettings
        {
            get{return allowAdjustDisplaySettings;}
            set{
                if (!value)
                {
                    brightness = Brightness;
                    contrast = Contrast;
                    hue = Hue;
                    gamma = Gamma;

                    Brightness = 1f;
                    Contrast = 1f;
                    Gamma = 1f;
                    Hue = 0;
                }
                else
                {
                    Brightness = brightness;
                    Contrast = contrast;
                    Hue = hue;
                    Gamma = gamma;
                }
                allowAdjustDisplaySettings = value;
            }
        }

        /// <summary>
        /// Returns 0, not the neutral 1, when no player exists, so AllowAdjustDisplaySettings saves
        /// 0 in that case.
        /// </summary>
        public float Brightness
        {
            get{
                if (MediaPlayer == null)
                    return 0;
                return MediaPlayer.AdjustFloat(VideoAdjustOption.Brightness);
            }
            set{
                if (MediaPlayer != null)
                    MediaPlayer.SetAdjustFloat(VideoAdjustOption.Brightness, value);
            }
        }

        public float Gamma
        {
            get{
                if (MediaPlayer == null)
                    return 0;
                return MediaPlayer.AdjustFloat(VideoAdjustOption.Gamma);
            }
            set
            {
                if (MediaPlayer != null)
                    MediaPlayer.SetAdjustFloat(VideoAdjustOption.Gamma, value);
            }
        }

        public float Contrast
        {
            get{
                if (MediaPlayer == null)
                    return 0;
                return MediaPlayer.AdjustFloat(VideoAdjustOption.Contrast);
            }
            set
            {
                if (MediaPlayer != null)
                    MediaPlayer.SetAdjustFloat(VideoAdjustOption.Contrast, value);
            }
        }

        public int Hue
        {
            get
            {
                if (MediaPlayer == null)
                    return 0;
                return MediaPlayer.AdjustInt(VideoAdjustOption.Hue);
            }
            set{
                if (MediaPlayer != null)
                    MediaPlayer.SetAdjustInt(VideoAdjustOption.Hue, value);
            }
        }

        /// <summary>
        /// Errors, including a missing player, are swallowed.
        /// </summary>
        public void Mute(bool bMute)
        {
            try
            {
                MediaPlayer.Mute = bMute;
            }
            catch { }
        }

        /// <summary>
        /// Steps one frame forward and requires a player.
        /// </summary>
        public void NextFrame()
        {
            MediaPlayer.NextFrame();
        }

        public void SetSubTitles(int spu)
        {
            MediaPlayer.SetSpu(spu);
        }

        /// <summary>
        /// The delay is in microseconds, the unit libvlc uses for subtitle delay.
        /// </summary>
        public void SetSubTitleDelay(long delay)
        {
            MediaPlayer.SetSpuDelay(delay);
        }

        /// <summary>
        /// Adds the option to the current Media, so it throws if there is no player or no loaded
        /// media.
        /// </summary>
        public void AddOption(string option)
        {
            MediaPlayer.Media.AddOption(option);
        }
    }
}
