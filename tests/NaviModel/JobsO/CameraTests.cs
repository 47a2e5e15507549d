using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Alvetro.Gstreamer;
using Alvetro.Utils;
using EGstreamer;
using NaviModel.VideoDisplay;
using NaviModel.VideoDisplay.GUI;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;
using Xunit;
using static Tests.JobsO.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsO
{
    // J58. Live cameras and streams (the GStreamer manager), in the main window behind the licence check.
    public class CameraTests
    {
        [Fact] // J58: the GStreamer manager (DM.onEnableGStreamerManager) is the Camera Manager node, recording to the temp folder;
               // its Settings dialog's "Add Camera" makes a camera, which builds its stream pipeline and then its display window,
               // whose video slider is WPF: under Mono that throws MissingMethodException, so no camera joins the manager.
        public void AddCameraRunsToItsDisplayWindow()
        {
            W.Do(() => DM.onEnableGStreamerManager());
            var manager = W.Do(() => DM.GetGStreamingManager(false));
            Assert.Equal("Camera Manager", manager.EModel.Name);
            Assert.Equal(EUtil.getTempFolder(), manager.GetRecordPath());
            W.Context(manager, "Settings...");
            var settings = W.Dialog<CameraSettingsWindow>();
            var e = Record.Exception(() => W.Do(() => Click(settings, "Add Camera")));
            W.Do(() => settings.Close());
            while (e is System.Reflection.TargetInvocationException) e = e.InnerException;
            Assert.IsType<MissingMethodException>(e);
            Assert.Contains("NaviModel.VideoDisplay.DisplayWindow..ctor", e.StackTrace);
            Assert.Empty(W.Do(() => manager.GetCameras()));
        }

        [Fact] // J58: a camera's settings for a stream's URL (here a local MPEG-TS file of a 176x144 solid colour) build its pipeline: the
               // stream decoded, shown, and sent on the camera's own channel. The pipeline is played as the camera's display window plays
               // it (GStreamerInstanceForWindowHost), and the camera's recorder writes that channel to an AVI of H.264 frames, read back
               // here: the stream's size and colour. The display window is WPF (no window here): its sink, autovideosink, is given
               // GStreamer's fakevideosink, since on Debian's GStreamer 1.22 autovideoconvert does not negotiate into ximagesink.
        public void ACamerasStreamIsRecorded()
        {
            string d = Dir(), ts = Path.Combine(d, "in.ts");
            Launch("-e videotestsrc num-buffers=120 pattern=solid-color foreground-color=0xff3060c0 ! video/x-raw,format=I420,width=176,height=144,framerate=15/1 ! x264enc ! mpegtsmux ! filesink location=" + ts);
            var config = new CameraInstance.CameraConfig(null) { Url = ts, GstProtocol = GstreamerProtocol.uridecodebin };
            config.UpdatePipelineArgWithUrl();
            Assert.StartsWith("uridecodebin async-handling=true uri=\"file:///" + ts.Replace('\\', '/'), config.pipelineArgument);

            gst_plugin_feature_set_rank(gst_element_factory_find("fakevideosink"), 512);
            var camera = new GStreamerInstanceForWindowHost(IntPtr.Zero, GStreamerManager.CreateDynamicPipeline(config.pipelineArgument, config.latency));
            string file = Path.Combine(d, "20240102103000000-CH0 Camera");
            var recorder = new GStreamerRecord(config.GetChannelName());
            try
            {
                camera.Start();
                Assert.True(W.Wait(() => camera.pipeline.CurrentState == Gst.State.Playing));
                recorder.StartRecording(file);
                Assert.True(W.Wait(() => File.Exists(file + ".avi") && Chunks(file + ".avi") >= 20));
            }
            finally
            {
                recorder.StopRecording();
                camera.Dispose();
            }
            var avi = File.ReadAllBytes(file + ".avi");
            string text = Encoding.ASCII.GetString(avi);
            int strf = text.IndexOf("strf", text.IndexOf("vids"));
            Assert.Equal(new[] { 176, 144 }, new[] { BitConverter.ToInt32(avi, strf + 12), BitConverter.ToInt32(avi, strf + 16) });
            Assert.Equal("H264", text.Substring(strf + 24, 4));
            Assert.Contains("01wb", text);
            Launch("filesrc location=\"" + file + ".avi\" ! avidemux ! decodebin ! videoconvert ! pngenc snapshot=true ! filesink location=" + Path.Combine(d, "frame.png"));
            using (var frame = new System.Drawing.Bitmap(Path.Combine(d, "frame.png")))
            {
                var c = frame.GetPixel(88, 72);
                Assert.Equal(new[] { 176, 144 }, new[] { frame.Width, frame.Height });
                Assert.All(new[] { c.R - 0x30, c.G - 0x60, c.B - 0xc0 }, v => Assert.InRange(v, -12, 12));
            }
        }

        static int Chunks(string avi)
        {
            using (var f = new FileStream(avi, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(f, Encoding.ASCII))
                return System.Text.RegularExpressions.Regex.Matches(r.ReadToEnd(), "00d[bc]").Count;
        }

        static void Launch(string args)
        {
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("gst-launch-1.0", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [DllImport("libgstreamer-1.0.so.0")] static extern IntPtr gst_element_factory_find(string name);
        [DllImport("libgstreamer-1.0.so.0")] static extern void gst_plugin_feature_set_rank(IntPtr feature, uint rank);
    }
}
