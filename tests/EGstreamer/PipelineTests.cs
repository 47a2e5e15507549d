/*
 * Tests the GStreamer pipeline wrappers with real test sources. They cover recording into a
 * finished AVI file, recording a shared video channel into an MP4 file, pushing buffers into an
 * app source, and falling back to an error screen when a pipeline description is bad. WaitFor
 * polls the pipeline state because state changes happen asynchronously. The fixed sleeps give the
 * pipelines time to produce and finish data.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Alvetro.Gstreamer;
using EGstreamer;
using EGstreamer.Pipelines;
using Gst;
using Xunit;

namespace Tests.EGstreamer
{
    public class PipelineTests
    {
        private static bool WaitFor(Func<bool> condition, int ms)
        {
            // Polls every 50 ms until the condition holds or the time runs out, then checks once
            // more so that the result reflects the final state.
            for (int waited = 0; waited < ms && !condition(); waited += 50) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void RecordPipeline_RecordsATestSourceToAFinishedFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "egst_" + Guid.NewGuid().ToString("N"));
            var pipeline = GStreamerManager.CreatePipeline(
                "videotestsrc is-live=true ! video/x-raw,width=64,height=48,framerate=10/1 ! jpegenc ! avimux ! filesink");
            var recorder = GStreamerManager.CreateRecordPipeline(pipeline, "avi");
            try
            {
                // Setting the path is what sets the recorder running, which is why the test then
                // waits for Playing.
                recorder.SetAbsolutePath(path);
                Assert.True(WaitFor(() => recorder.GetState() == State.Playing, 5000));
                // One second of 10 fps video gives the muxer frames to write.
                Thread.Sleep(1000);

                recorder.Stop();

                Assert.True(WaitFor(() => recorder.GetState() == State.Null, 10000));
                // The recorder adds the container extension to the given path.
                var bytes = File.ReadAllBytes(path + ".avi");
                var text = Encoding.ASCII.GetString(bytes);
                Assert.StartsWith("RIFF", text);
                // The index is written when end-of-stream reaches the muxer, before the stop.
                Assert.Contains("idx1", text);
            }
            finally
            {
                recorder.Dispose();
                File.Delete(path + ".avi");
            }
        }

        [Fact]
        public void CustomFilePipeline_RecordsTheChannelToAnMp4File()
        {
            var path = Path.Combine(Path.GetTempPath(), "egst_" + Guid.NewGuid().ToString("N"));
            var source = GStreamerManager.CreatePipeline(
                "videotestsrc is-live=true ! video/x-raw,width=64,height=48,framerate=10/1 ! intervideosink channel=cfp1encoded");
            var recorder = new CustomFilePipeline("cfp1");
            try
            {
                source.SetState(State.Playing);
                recorder.Record(path);
                Thread.Sleep(1500);
                recorder.Stop();
                // The three-second wait after Stop gives the file time to be finalised before it
                // is read.
                Thread.Sleep(3000);

                var text = Encoding.ASCII.GetString(File.ReadAllBytes(path + ".mp4"));
                // moov is the MP4 index box and avc1 the H.264 sample entry, so the file was
                // finalised with encoded video.
                Assert.Contains("moov", text);
                Assert.Contains("avc1", text);
            }
            finally
            {
                source.SetState(State.Null);
                source.Dispose();
                File.Delete(path + ".mp4");
            }
        }

        [Fact]
        public void AppPipeline_TakesBuffersAndRefusesEmptyOnes()
        {
            var pipeline = GStreamerManager.CreatePipeline();
            var appSrc = GStreamerManager.CreateAppSrc("frames");
            var sink = GStreamerManager.CreateElement("fakesink");
            pipeline.Add(appSrc);
            pipeline.Add(sink);
            Assert.True(appSrc.Link(sink));
            var app = GStreamerManager.CreateAppPipeline(pipeline, appSrc);

            app.Start();
            Assert.True(app.PushBuffer(new byte[] { 1, 2, 3 }));
            // An empty buffer is refused with false.
            Assert.False(app.PushBuffer(new byte[0]));

            app.Dispose();
            // After Dispose, pushes are refused too.
            Assert.False(app.PushBuffer(new byte[] { 1 }));
        }

        [Fact]
        public void DynamicPipeline_FallsBackToTheErrorScreenForABadDescription()
        {
            var good = GStreamerManager.CreateDynamicPipeline("videotestsrc ! fakesink name=out");
            good.Init();
            Assert.Contains(good.pipeline.IterateElements(), e => e.Name == "out");

            var bad = GStreamerManager.CreateDynamicPipeline("nosuchelement ! fakesink");
            bad.Init();
            Assert.NotNull(bad.pipeline);
            // The bad description still yields a pipeline, one built around a text overlay element
            // that shows the error.
            Assert.Contains(bad.pipeline.IterateElements(), e => e.NativeType.ToString() == "GstTextOverlay");
        }
    }
}
