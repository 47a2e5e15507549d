using SelroNor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using static NaviModel.DropGeneration2_jek;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project tree folder of the videos: one <see cref="VideoType"/> node per camera, holding that
    /// camera's <see cref="Video"/> files; a file's start time and camera are read from its name.
    /// </summary>
    public partial class VideoManager : ProjectTreeManager
    {
        /// <summary>One camera: the videos recorded by it, in time order.</summary>
        public class VideoType : ENMSelectable, NaviModel.VideoDisplay.InterfacesAbstractsStructs.IOverlayPainter
        {
            /// <summary>Calibration of the camera, used to place what the video shows.</summary>
            public CameraParameters cameraParameters = new CameraParameters();

            private bool m_bWarning;

            public VideoType() { }

            public VideoType(string cameraName) : base(cameraName) { }

            /// <summary>Shows (or clears) the warning bulb on the camera's tree node: its video plays badly and wants re-encoding.</summary>
            public void setBulbState(bool warning)
            {
                m_bWarning = warning;
                Refresh(this);
            }

            public override void GetTreeNodeInfo(TreeNodeInfo tni)
            {
                base.GetTreeNodeInfo(tni);
                if (m_bWarning)
                    tni.status_bulps.Add(StatusBulbs.Type.WARNING, "Video needs re-encoding");
            }

            public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
            {
                base.Serialize(ser);
                cameraParameters.Serialize(ser);
            }

            public static new string s_GetTypeName()
            {
                return "VideoType";
            }

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public List<Video> GetVideos()
            {
                return m_Children.OfType<Video>().OrderBy(o => o.StartTime).ToList();
            }

            /// <summary>The video window that plays this camera's videos.</summary>
            public VideoForm Form { get; private set; }

            public void SetForm(VideoForm form)
            {
                Form = form;
            }

            /// <summary>Paints the camera's overlay dashboards over its video.</summary>
            public void paintOverlay(Alvetro.Utils.GraphicsWrapper g)
            {
                foreach (var dashboard in getSelectables<OverlayDashboard>())
                    dashboard.onPaint(g, null);
            }
        }

        /// <summary>How stills are taken from a video: rate, jpeg quality (0-100), size (0 = the video's) and folder.</summary>
        public class ThumbnailSettings : AutoForm.Host
        {
            public double fps = 1;
            public int quality = 90;
            public int width;
            public int height;
            public string folder;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Double("Images per second", ref fps, "fps");
                v.Int("Quality", ref quality, "%");
                v.Int("Width", ref width, "px");
                v.Int("Height", ref height, "px");
                v.Folder("Target folder", ref folder);
            }
        }

        public static string savefolder = "Videos";

        public static readonly string[] videoExtensions = { ".asf", ".avi", ".mp4", ".mpg", ".mpeg", ".mov", ".mkv", ".wmv", ".ts", ".m4v" };

        /// <summary>Show the drift between the playing videos in the video window's title.</summary>
        public static bool ShowDriftStatus;
        /// <summary>Average drift, in milliseconds, over the last <see cref="DriftAverageTimespan"/> seconds.</summary>
        public static double DriftStatus;
        public static double DriftAverageTimespan = 10;
        /// <summary>A video further than this from the others is moved back in step.</summary>
        public static double OutOfSyncMillisecondsAllowed = 500;
        /// <summary>The 3D view follows the video position while playing.</summary>
        public static bool FollorOnPlay;

        /// <summary>The folders videos were added from.</summary>
        public List<string> m_vVideoFolders = new List<string>();

        public static new string s_GetTypeName()
        {
            return "VideoManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public VideoManager() : base(savefolder) { }

        private static VideoManager Current => GlobalSingleton.DataModel?.getVideoManager(false);

        public List<VideoType> getVideoTypes()
        {
            return m_Children.OfType<VideoType>().ToList();
        }

        /// <summary>Every video of the project.</summary>
        public static List<Video> GetVideoFiles()
        {
            return Current?.getSelectables<Video>() ?? new List<Video>();
        }

        public static int VideoCount()
        {
            return GetVideoFiles().Count;
        }

        public static List<string> GetCameraNames()
        {
            return Current?.getVideoTypes().Select(o => o.EModel.Name).ToList() ?? new List<string>();
        }

        /// <summary>The videos of one camera, in time order.</summary>
        public static List<Video> GetVideosForType(string cameraName)
        {
            return Current?.getVideoTypes().FirstOrDefault(o => o.EModel.Name == cameraName)?.GetVideos() ?? new List<Video>();
        }

        /// <summary>The videos (of any camera) playing at the time.</summary>
        public static List<Video> GetVideosForTime(DateTime time)
        {
            return GetVideoFiles().Where(v => Covers(v, time)).ToList();
        }

        /// <summary>The video of one camera playing at the time, or null.</summary>
        public static Video GetVideoForTime(string cameraName, DateTime time)
        {
            return GetVideosForType(cameraName).FirstOrDefault(v => Covers(v, time));
        }

        /// <summary>Of the times, those a video of the camera covers.</summary>
        public static List<DateTime> HasVideoFramesForTimes(string cameraName, IEnumerable<DateTime> times)
        {
            var videos = GetVideosForType(cameraName);
            return times.Where(t => videos.Any(v => Covers(v, t))).ToList();
        }

        /// <summary>Frames (time, png) of the camera at the times, read from the videos covering them.</summary>
        public static IEnumerable<Tuple<DateTime, byte[]>> GetVideoFramesForTimes(string cameraName, List<DateTime> times, Tuple<int, int> resolutionWidthHeight)
        {
            foreach (var video in GetVideosForType(cameraName))
            {
                var inVideo = times.Where(t => Covers(video, t)).ToList();
                if (inVideo.Count == 0)
                    continue;
                foreach (var frame in video.GetFramesAtTimes(inVideo, resolutionWidthHeight, Environment.ProcessorCount))
                    yield return new Tuple<DateTime, byte[]>(frame.time, frame.pngBytes);
            }
        }

        private static bool Covers(Video v, DateTime t)
        {
            return v.StartTime <= t && t <= v.EndTime;
        }

        /// <summary>Clears the drift measured while playing.</summary>
        public static void Reset()
        {
            DriftStatus = 0;
        }

        /// <summary>
        /// Gives each video of the camera without an end the duration of its file; a file whose
        /// duration can't be read ends where the next video starts (the last one's end stays).
        /// </summary>
        public static void FindVideoDuration(VideoType videoType)
        {
            var videos = videoType.GetVideos();
            for (int i = 0; i < videos.Count; i++)
                if (videos[i].EndTime <= videos[i].StartTime)
                {
                    var duration = FileDuration(videos[i].m_sFile);
                    if (duration > TimeSpan.Zero)
                        videos[i].Duration = duration;
                    else if (i + 1 < videos.Count)
                        videos[i].SetEndTime(videos[i + 1].StartTimeNoOffset);
                }
        }

        /// <summary>The duration of a media file as GStreamer reads it (decoded up to its first frame), or zero.</summary>
        private static TimeSpan FileDuration(string file)
        {
            Alvetro.Gstreamer.Native.Configuration.Initialize();
            Gst.Application.Init();
            using (var pipeline = Gst.Parse.Launch("playbin video-sink=fakesink audio-sink=fakesink uri=\"" + new Uri(Path.GetFullPath(file)).AbsoluteUri + "\""))
            {
                try
                {
                    pipeline.SetState(Gst.State.Paused);
                    return pipeline.GetState(out _, out _, 10UL * 1000000000) == Gst.StateChangeReturn.Success && pipeline.QueryDuration(Gst.Format.Time, out long ns)
                        ? TimeSpan.FromTicks(ns / 100) : TimeSpan.Zero;
                }
                finally
                {
                    pipeline.SetState(Gst.State.Null);
                }
            }
        }

        public static ThumbnailSettings getFpsFromUser()
        {
            return AutoForm.getFromUser<ThumbnailSettings>("Extract images");
        }

        /// <summary>Adds the video files of a folder (and its subfolders), or one file, by camera.</summary>
        public void AddVideos(string path)
        {
            AddVideosNoGUI(path);
            Refresh(this);
        }

        public void AddVideosNoGUI(string path)
        {
            IEnumerable<string> files;
            if (Directory.Exists(path))
            {
                if (!m_vVideoFolders.Contains(path))
                    m_vVideoFolders.Add(path);
                files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
            }
            else
                files = new[] { path };

            foreach (var file in files.Where(IsVideoFile))
            {
                if (!GetInfoFromFile(file, out DateTime start, out string filePath, out string camera))
                    continue;
                var type = getVideoTypes().FirstOrDefault(o => o.EModel.Name == camera);
                if (type == null)
                {
                    type = new VideoType(camera);
                    AddChild(type);
                }
                if (type.GetVideos().Any(v => string.Equals(v.m_sFile, filePath, StringComparison.OrdinalIgnoreCase)))
                    continue;
                type.AddChild(new Video(filePath, start, DateTime.MinValue) { m_sType = camera });
            }
            foreach (var type in getVideoTypes())
                FindVideoDuration(type);
        }

        private static bool IsVideoFile(string file)
        {
            return videoExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        private static readonly string[] s_TimeFormats = { "yyyyMMddHHmmssfff", "yyyyMMddHHmmss", "yyyyMMdd-HHmmssfff", "yyyyMMdd-HHmmss", "yyyy-MM-dd_HHmmss" };

        /// <summary>
        /// Reads the start time and the camera name from a video file name. Known forms (extension left out):
        /// "20121231235959999@Starboard", "ST15612_20121231235959999@cam1", "2012-1231-235959-999-Town_1234-CENTRE",
        /// "20121231-235959-CH1 CENTER", "20121231-235959999-CHx Description", "DVII-ROV_20121231235959_0",
        /// "20170906144005738-CH0 Center" (camera "Center"), "A_B_D_2019-10-24_111241_Ch2_00".
        /// </summary>
        public static bool GetInfoFromFile(string fn, out DateTime startTime, out string filePath, out string cameraName)
        {
            filePath = fn;
            startTime = DateTime.MinValue;
            cameraName = null;
            string name = Path.GetFileNameWithoutExtension(fn);
            Match m;
            string time = null;

            if ((m = Regex.Match(name, @"(\d{17})@(.+)$")).Success)
            {
                time = m.Groups[1].Value; cameraName = m.Groups[2].Value;
            }
            else if ((m = Regex.Match(name, @"^(\d{4})-(\d{4})-(\d{6})-(\d{3})-.*-([^-]+)$")).Success)
            {
                time = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value; cameraName = m.Groups[5].Value;
            }
            else if ((m = Regex.Match(name, @"^(\d{17})-CH\d+ (.+)$")).Success)
            {
                time = m.Groups[1].Value; cameraName = m.Groups[2].Value;
            }
            else if ((m = Regex.Match(name, @"^(\d{8}-(?:\d{9}|\d{6}))-(.+)$")).Success)
            {
                time = m.Groups[1].Value; cameraName = m.Groups[2].Value;
            }
            else if ((m = Regex.Match(name, @"(\d{4}-\d{2}-\d{2}_\d{6})_(.+?)(?:_\d+)?$")).Success)
            {
                time = m.Groups[1].Value; cameraName = m.Groups[2].Value;
            }
            else if ((m = Regex.Match(name, @"_(\d{14})_([^_]+)$")).Success)
            {
                time = m.Groups[1].Value; cameraName = m.Groups[2].Value;
            }

            if (time == null || !DateTime.TryParseExact(time, s_TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out startTime))
            {
                cameraName = null;
                return false;
            }
            return true;
        }

        private class VideoOption : DropOption
        {
            private readonly List<string> files;

            public VideoOption(List<string> files)
            {
                this.files = files;
            }

            public override void executeOption()
            {
                var manager = GlobalSingleton.DataModel.getVideoManager(true);
                foreach (var file in files)
                    manager.AddVideosNoGUI(file);
                manager.Refresh(manager);
            }

            public override string getDescription()
            {
                return "Load Videos";
            }
        }

        /// <summary>Offers to load the dropped files that are videos with a readable name.</summary>
        internal static void getDropOptions(string[] vFiles, List<DropOption> options)
        {
            if (vFiles == null || vFiles.Length == 0) return;
            var valid = vFiles.Where(f => IsVideoFile(f) && GetInfoFromFile(f, out _, out _, out _)).ToList();
            if (valid.Count == 0) return;
            options.Add(new VideoOption(valid));
        }
    }
}
