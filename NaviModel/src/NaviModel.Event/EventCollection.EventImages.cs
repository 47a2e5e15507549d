using Alvetro.Utils;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace NaviModel.Event
{
    public partial class EventCollection
    {
        // Frame extraction for machine learning (nmcli extracteventframes): a frame of every video and
        // the nearest image of every imaging series at the time the track passed each event, named
        // "<event>_<time>_<video or series>.jpg"; the upload package is the export folder zipped with
        // an MD5 file beside it. The names and the package are the program's own.

        /// <summary>The events frames are extracted for: those not rejected that have a position.</summary>
        public static List<Event> SetupEventsForTasks(List<Event> events)
        {
            return events.Where(ev => !ev.Rejected && ev.Location_m != null).ToList();
        }

        /// <summary>A progress window for a long task, shown.</summary>
        public static ProgressForm ProgressFormSetup(string caption, string text)
        {
            var form = new ProgressForm(caption, text);
            form.Show();
            return form;
        }

        /// <summary>Writes the frames and images at each event's time on the track into exportPath.</summary>
        public static List<string> GetEventImages(List<Event> events, string exportPath, List<ImagingSeries> series, ProgressForm progress, ETrack track)
        {
            var written = new List<string>();
            for (int i = 0; i < events.Count; i++)
            {
                var ev = events[i];
                progress?.onProgress((double)i / events.Count, ev.EModel.Name);
                var t = track.getTimeForPosition(ev.Location_m * 100, out _, false);
                if (t == DateTime.MinValue)
                    continue;
                string stem = ev.EModel.Name + "_" + t.ToString("yyyyMMdd_HHmmss_fff") + "_";
                foreach (var video in VideoManager.GetVideosForTime(t))
                {
                    var path = Path.Combine(exportPath, SafeFileName(stem + video.Label) + ".jpg");
                    if (video.GetVideoFrames(path, t - video.StartTime, null))
                        written.Add(path);
                }
                foreach (var s in series)
                {
                    var fn = s.getNearestImageFn(t);
                    if (fn == null)
                        continue;
                    var path = Path.Combine(exportPath, SafeFileName(stem + s.EModel.Name) + Path.GetExtension(fn));
                    File.Copy(fn, path, true);
                    written.Add(path);
                }
            }
            progress?.onProgress(1, "Done");
            return written;
        }

        /// <summary>Zips the export folder into "&lt;folder&gt;.zip" and writes its MD5 (hex) to "&lt;folder&gt;.zip.md5".</summary>
        public static Task ZipAndMd5Operation(string exportPath, ProgressForm progress)
        {
            return Task.Run(() =>
            {
                string folder = exportPath.TrimEnd('\\', '/');
                string zipFile = folder + ".zip";
                progress?.onProgress(0, "Zipping");
                new ZipPacker().PackageFiles(Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToList(), zipFile);
                progress?.onProgress(0.5, "MD5");
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(zipFile))
                    File.WriteAllText(zipFile + ".md5", BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant());
                progress?.onProgress(1, "Done");
            });
        }

        private static string SafeFileName(string s)
        {
            return string.Concat(s.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }
    }
}
