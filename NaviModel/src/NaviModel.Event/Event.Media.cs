using Alvetro.Common.MGeometry;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Event
{
    public partial class Event
    {
        // Clips and stills are written to the "Media" folder in the project's event folder, named
        // after the event (or "Target") and the time and video they show; the names are the
        // program's own.

        public static string GetMediaFolder()
        {
            var folder = Path.Combine(EventManager.GetFolderPath(true), "Media");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string SafeName(string s)
        {
            return string.Concat(s.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        private static string MediaName(string owner, DateTime t, Video video, string ext)
        {
            return Path.Combine(GetMediaFolder(), SafeName(owner + "_" + t.ToString("yyyyMMdd_HHmmss_fff") + "_" + video.Label) + ext);
        }

        /// <summary>The number at the end of a VideoN, VideoNStillImage ... type (1 to 7).</summary>
        private static int VideoSlot(DynamicEventData.DynamicEventTypes type)
        {
            return int.Parse(new string(type.ToString().Where(char.IsDigit).ToArray()));
        }

        /// <summary>The videos playing at the time, in the order the VideoN values count them.</summary>
        private static List<Video> VideosAt(DateTime t)
        {
            return VideoManager.GetVideosForTime(t).OrderBy(o => o.Label).ToList();
        }

        private static DateTime TimeOf(Event ev)
        {
            return GlobalSingleton.DataModel.getTimeForPosition(ev);
        }

        /// <summary>The clip file of the event from the video the type counts (VideoN), or empty when no such video plays then.</summary>
        public static string GetVideos(Event ev, DynamicEventData.DynamicEventTypes type)
        {
            var t = TimeOf(ev);
            var video = VideosAt(t).ElementAtOrDefault(VideoSlot(type) - 1);
            return video == null ? string.Empty : MediaName(ev.EModel.Name, t, video, Path.GetExtension(video.m_sFile));
        }

        /// <summary>
        /// The still image of the event for the type's number N: a frame of the N-th video playing at
        /// the event's time (when videos are included), else the image nearest in time of the N-th
        /// imaging series; empty when there is none. Names handed out are added to <paramref name="names"/>.
        /// </summary>
        public static string GetVideoStill(Event ev, DynamicEventData.DynamicEventTypes type, HashSet<string> names, List<ImagingSeries> series, bool includeVideos)
        {
            var t = TimeOf(ev);
            int slot = VideoSlot(type);
            string fn = null;
            var video = includeVideos ? VideosAt(t).ElementAtOrDefault(slot - 1) : null;
            if (video != null)
                fn = MediaName(ev.EModel.Name, t, video, ".jpg");
            else
                fn = series?.OrderBy(s => s.EModel.Name).ElementAtOrDefault(slot - 1)?.getNearestImageFn(t);
            if (string.IsNullOrEmpty(fn))
                return string.Empty;
            names.Add(fn);
            return fn;
        }

        /// <summary>The event's screenshot: the picture shown with the event.</summary>
        public static string GetScreenshotFileName(Event ev)
        {
            return ev.imageDisplay.m_imagePath;
        }

        /// <summary>
        /// Writes clips of duration_s seconds, centred on the time the vehicle passed the target
        /// (centimetres), from every video playing then (or only from onlyVideo).
        /// </summary>
        public static List<string> ExportVideoAtTarget(EVector3D target_cm, int duration_s = 10, Video onlyVideo = null)
        {
            var t = GlobalSingleton.DataModel.getTimeForPosition(target_cm);
            var written = new List<string>();
            foreach (var video in onlyVideo != null ? new List<Video> { onlyVideo } : VideosAt(t))
            {
                var path = MediaName("Target", t, video, Path.GetExtension(video.m_sFile));
                ExportClip(video, path, t, duration_s);
                written.Add(path);
            }
            GlobalSingleton.LogMessage("Exported " + written.Count + " video clip(s) to " + GetMediaFolder());
            return written;
        }

        /// <summary>
        /// Writes the images at the time the vehicle passed the target (centimetres): a frame of every
        /// video playing then (or of onlyVideo) when videos are included, and the nearest image of every
        /// imaging series (or of the one named). Files already in <paramref name="exported"/> are skipped.
        /// </summary>
        public static List<string> ExportVideoImageAtTarget(EVector3D target_cm, List<ImagingSeries> series, HashSet<string> exported, Video onlyVideo, bool includeVideos, string onlySeriesName = null)
        {
            var t = GlobalSingleton.DataModel.getTimeForPosition(target_cm);
            var written = new List<string>();
            if (includeVideos)
            {
                foreach (var video in onlyVideo != null ? new List<Video> { onlyVideo } : VideosAt(t))
                {
                    var path = MediaName("Target", t, video, ".jpg");
                    if (exported.Add(path) && video.GetVideoFrames(path, t - video.StartTime, null))
                        written.Add(path);
                }
            }
            foreach (var s in series ?? new List<ImagingSeries>())
            {
                if (onlySeriesName != null && s.EModel.Name != onlySeriesName)
                    continue;
                var fn = s.getNearestImageFn(t);
                if (fn == null)
                    continue;
                var path = Path.Combine(GetMediaFolder(), Path.GetFileName(fn));
                if (exported.Add(path))
                {
                    File.Copy(fn, path, true);
                    written.Add(path);
                }
            }
            GlobalSingleton.LogMessage("Exported " + written.Count + " image(s) to " + GetMediaFolder());
            return written;
        }

        /// <summary>Writes the clips the event's VideoN values name (duration_s seconds centred on the event's time).</summary>
        public void ExportVideos(int duration_s)
        {
            var t = TimeOf(this);
            foreach (var video in VideosAt(t))
                ExportClip(video, MediaName(EModel.Name, t, video, Path.GetExtension(video.m_sFile)), t, duration_s);
        }

        /// <summary>Writes the frames the event's VideoNStillImage values name.</summary>
        public void ExportVideoStills(HashSet<string> exported)
        {
            var t = TimeOf(this);
            foreach (var video in VideosAt(t))
            {
                var path = MediaName(EModel.Name, t, video, ".jpg");
                if (exported.Add(path))
                    video.GetVideoFrames(path, t - video.StartTime, null);
            }
        }

        private static void ExportClip(Video video, string path, DateTime t, int duration_s)
        {
            var offset = t - video.StartTime - TimeSpan.FromSeconds(duration_s * 0.5);
            video.GetVideoClip(path, offset < TimeSpan.Zero ? TimeSpan.Zero : offset, duration_s, null);
        }
    }
}
