using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NaviModel.ProjectTree;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsJ
{
    // J. Video, events, image series, in the main window behind the licence check.
    public class VideoTests
    {
        /// <summary>A 2 s clip (50 frames at 25 fps, motion JPEG in AVI) made by GStreamer.</summary>
        static string Clip(string fn)
        {
            var p = Process.Start(new ProcessStartInfo("gst-launch-1.0", "-q videotestsrc num-buffers=50 ! video/x-raw,width=160,height=120,framerate=25/1 ! jpegenc ! avimux ! filesink location=" + fn) { UseShellExecute = false });
            p.WaitForExit();
            Assert.True(new FileInfo(fn).Length > 10000);
            return fn;
        }

        [Fact] // J57: dropped clips become videos under their camera, start times read from the names; a camera's videos run on.
        public void DroppedVideosAreSortedByCameraAndTime()
        {
            string d = Dir(), a = Clip(Path.Combine(d, "20240102103000000@Starboard.avi"));
            string b = Path.Combine(d, "20240102103002000@Starboard.avi"), c = Path.Combine(d, "20240102103001000@Port.avi");
            File.Copy(a, b);
            File.Copy(a, c);
            W.Answer("Load Videos");
            // Under Mono the project tree's drawing of a video node asks VideoWindow (VLC in a WPF ElementHost), whose
            // constructor throws MissingMethodException on the window's thread: the drop and the reading happen in one
            // call on that thread, and the videos leave the tree before it draws them.
            var (videos, port, at) = W.Do(() =>
            {
                DM.OnDragDrop(new[] { b, a, c }, false);
                var m = DM.getVideoManager(false);
                var r = (m.getVideoTypes().Single(t => t.EModel.Name == "Starboard").GetVideos(), VideoManager.GetVideosForType("Port").Single().StartTime,
                    VideoManager.GetVideosForTime(new DateTime(2024, 1, 2, 10, 30, 1, 500)).Where(x => x.m_sType == "Starboard").Select(x => x.m_sFile).ToArray());
                m.m_Parent.RemoveChild(m);
                return r;
            });
            Assert.Equal(new[] { a, b }, videos.Select(x => x.m_sFile));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 30, 0), videos[0].StartTime);
            Assert.Equal(new DateTime(2024, 1, 2, 10, 30, 2), videos[0].EndTime);
            Assert.Equal(new DateTime(2024, 1, 2, 10, 30, 1), port);
            Assert.Equal(new[] { a }, at);
        }

        [Fact] // J57's own check: a video whose name holds no start time is not offered, so nothing is added.
        public void VideoWithoutTimeInItsNameIsNotLoaded()
        {
            string fn = Clip(Path.Combine(Dir(), "holiday.avi"));
            int before = W.Do(() => VideoManager.VideoCount());
            W.Answer("Load Videos");
            W.Drop(fn);
            Assert.Equal(before, W.Do(() => VideoManager.VideoCount()));
            Assert.DoesNotContain(W.Do(() => VideoManager.GetVideoFiles()), x => x.m_sFile == fn);
        }
    }
}
