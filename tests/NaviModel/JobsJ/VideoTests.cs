using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NaviModel;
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

        [Fact] // J57: a camera's last (here only) clip ends where its file does, 2 s after its start (its duration as GStreamer
               // reads it), and a frame of it is extracted where the track passes a target 1 s in (what a video cursor's
               // "Export Video Image" does). The program extracts frames with the FFmpeg beside its executable, which it
               // asks the user to place there: the test places Debian's.
        public void AClipEndsWithItsFileAndAFrameIsExtractedFromIt()
        {
            string d = Dir(), a = Clip(Path.Combine(d, "20240102110000000@Bow.avi")), etr = Path.Combine(d, "Bow.etr");
            File.WriteAllLines(etr, new[] { "02.01.2024 11:00:00 1000.0 2000.0 -5.0 0 0 90 0", "02.01.2024 11:00:02 1004.0 2000.0 -5.0 0 0 90 0" });
            string ffmpeg = Path.Combine(Alvetro.Utils.EUtil.GetInstallFolder(), "ffmpeg.exe");
            Process.Start(new ProcessStartInfo("ln", "-sf /usr/bin/ffmpeg " + ffmpeg) { UseShellExecute = false }).WaitForExit();
            try
            {
                W.Answer("Create a new track", "Load Videos");
                W.Do(() => DM.addTrackData(ETrack.LoadTrack(etr, out _), "Bow"));
                W.Until(() => DM.getTrack(null));
                // In one call on the window's thread, as above: the videos leave the tree before it draws them.
                var (start, end, frames) = W.Do(() =>
                {
                    DM.OnDragDrop(new[] { a }, false);
                    var m = DM.getVideoManager(false);
                    var v = VideoManager.GetVideosForType("Bow").Single();
                    var f = NaviModel.Event.Event.ExportVideoImageAtTarget(new Alvetro.Common.MGeometry.EVector3D(100200, 200000, -500), null, new HashSet<string>(), null, true);
                    m.m_Parent.RemoveChild(m);
                    return (v.StartTime, v.EndTime, f);
                });
                Assert.Equal(2.0, (end - start).TotalSeconds, 2);
                using (var frame = new System.Drawing.Bitmap(Assert.Single(frames)))
                    Assert.Equal((160, 120), (frame.Width, frame.Height));
            }
            finally
            {
                File.Delete(ffmpeg);
            }
        }

        [Fact] // A pipe's wrap texture takes each row from the photo nearest in time: found so also when the folder walk gives a
               // subfolder's later photo before the folder's own earlier one.
        public void PipeWrapPhotosAreFoundByTheirTime()
        {
            string d = Dir(), early = Path.Combine(d, "20240102-103000.000.jpg"), late = Path.Combine(Directory.CreateDirectory(Path.Combine(d, "b")).FullName, "20240102-103001.000.jpg");
            File.WriteAllText(early, "");
            File.WriteAllText(late, "");
            var getter = Activator.CreateInstance(typeof(NaviModel.Video).Assembly.GetType("NaviModel.VideoImagePixelGetter"), 10.0, d);
            var frames = (System.Collections.IList)getter.GetType().GetField("frames", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(getter);
            string At(DateTime t)
            {
                var frame = frames[(int)Call(getter, "findFrame", (t - new DateTime(2010, 1, 1)).TotalSeconds)];
                return (string)frame.GetType().GetField("fn").GetValue(frame);
            }
            Assert.Equal(early, At(new DateTime(2024, 1, 2, 10, 30, 0)));
            Assert.Equal(late, At(new DateTime(2024, 1, 2, 10, 30, 1)));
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

        // Two dashboard rows of different items under the same component type and parent export back with their own id, name
        // and description. Last in the group: the import ends by opening the event tablet, whose WPF window half-opens here
        // and leaves the main window in a state in which a later drop waits for ever.
        [Fact]
        public void DashboardItemsUnderOneParentExportTheirOwnItemData()
        {
            string d = Dir(), fn = Path.Combine(d, "Rows.json"), outFn = Path.Combine(d, "Out.json");
            File.WriteAllText(fn, "{\"rows\":[" +
                "{\"itemName\":\"A1\",\"itemId\":11,\"itemDesc\":\"First\",\"parentName\":\"P1\",\"gParentName\":\"Field J\",\"componentType\":\"Anode\",\"cXyzEasting\":500000,\"cXyzNorthing\":6640000,\"cXyzDepth\":-30}," +
                "{\"itemName\":\"A2\",\"itemId\":12,\"itemDesc\":\"Second\",\"parentName\":\"P1\",\"gParentName\":\"Field J\",\"componentType\":\"Anode\",\"cXyzEasting\":500010,\"cXyzNorthing\":6640000,\"cXyzDepth\":-30}]}");
            W.Do(() =>
            {
                var em = DM.GetEventManager(true);
                // The rows are in before the import opens the tablet form, which needs WPF that Mono lacks.
                try { new NaviModel.Event.JsonEventAdapter(fn).LoadEvents(em); } catch (MissingMethodException) { }
                new NaviModel.Event.JsonEventAdapter(fn).ExportEventsToElementzJson(em.getSelectables<NaviModel.Event.EventCollection>().First(c => c.GetName() == "Field J"), outFn);
            });
            var rows = System.Text.Json.JsonDocument.Parse(File.ReadAllText(outFn)).RootElement.GetProperty("rows").EnumerateArray()
                .Select(r => (r.GetProperty("itemId").GetInt32(), r.GetProperty("itemName").GetString(), r.TryGetProperty("itemDesc", out var desc) ? desc.GetString() : null)).OrderBy(r => r.Item1).ToArray();
            Assert.Equal(new[] { (11, "A1", "First"), (12, "A2", "Second") }, rows);
        }
    }
}
