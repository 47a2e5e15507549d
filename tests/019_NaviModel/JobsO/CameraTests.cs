using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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

        [Fact] // J58: a camera's settings for the URL of a live stream (MPEG-TS over UDP) build its pipeline: the stream decoded, shown,
               // and sent on the camera's own channel; its recorder takes that channel (here fed by a live 320x240 test source, as
               // the camera's pipeline feeds it) and writes an AVI of H.264 frames of the stream's size. The pipeline itself is not
               // played: its display branch (autovideoconvert into ximagesink) does not negotiate with Debian's GStreamer 1.22.
        public void ACamerasChannelIsRecorded()
        {
            // The protocol a new camera is given in its settings for a URL that is not RTSP.
            var config = new CameraInstance.CameraConfig(null) { Url = "udp://127.0.0.1:5600", GstProtocol = GstreamerProtocol.uridecodebin };
            config.UpdatePipelineArgWithUrl();
            string channel = config.GetChannelName();
            Assert.StartsWith("uridecodebin async-handling=true uri=\"udp://127.0.0.1:5600\" name=u u. ! tee name=v1 ! ", config.pipelineArgument);
            Assert.EndsWith("v1. ! queue flush-on-eos=true ! intervideosink channel=\"" + channel + "\"", config.pipelineArgument);
            Assert.Equal(200000000, config.latency);

            var source = new GStreamerInstance("videotestsrc is-live=true pattern=ball ! video/x-raw,width=320,height=240,framerate=15/1 ! intervideosink channel=\"" + channel + "\"");
            string file = Path.Combine(Dir(), "20240102103000000-CH0 Camera");
            var recorder = new GStreamerRecord(channel);
            try
            {
                source.Start();
                recorder.StartRecording(file);
                Thread.Sleep(4000);
            }
            finally
            {
                recorder.StopRecording();
                source.Dispose();
            }
            var avi = File.ReadAllBytes(file + ".avi");
            string text = Encoding.ASCII.GetString(avi);
            Assert.StartsWith("RIFF", text);
            int strf = text.IndexOf("strf", text.IndexOf("vids"));
            Assert.Equal(320, BitConverter.ToInt32(avi, strf + 12));
            Assert.Equal(240, BitConverter.ToInt32(avi, strf + 16));
            Assert.Equal("H264", text.Substring(strf + 24, 4));
            // The video's chunks (stream 0, "00db"/"00dc") and the channel's silent audio (stream 1).
            Assert.InRange(System.Text.RegularExpressions.Regex.Matches(text, "00d[bc]").Count, 20, 400);
            Assert.Contains("01wb", text);
        }
    }
}
