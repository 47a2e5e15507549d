/*
 * Replays a folder of JPEG files into a live GStreamer pipeline, which decodes them onto an
 * inter-video channel named by the serial number. Initialize builds and starts that pipeline, and
 * it must run before StartImageReading because the background reader pushes into it directly. Each
 * start cancels any earlier reader, takes the folder's file list and runs a task that pushes one
 * file per tick until it is cancelled or the list is empty. Pause, resume, stop and start all
 * share one AutoResetEvent and the paused flag with that task.
 */
using EGstreamer;
using EGstreamer.Pipelines;
using Gst.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.Photogrammetry.GstreamerPipelines
{
    internal class BradanexStereoImageReplayPipeline
    {
        private AppPipeline pipeline;
        /// <summary>
        /// Starts signalled, and each WaitOne uses up one signal; a Set from start, stop or resume
        /// releases a waiting reader.
        /// </summary>
        private AutoResetEvent imageReaderResetEvent = new AutoResetEvent(true);
        private CancellationTokenSource imageReaderCancelSource;
        /// <summary>
        /// Written by the caller's threads and read by the reader task on each pass of its loop.
        /// </summary>
        private bool paused;

        public BradanexStereoImageReplayPipeline()
        {

        }

        /// <summary>
        /// Cancels any running reader when the object is finalized.
        /// </summary>
        ~BradanexStereoImageReplayPipeline()
        {
            StopImageReading();
        }

        public void StartImageReading(string imageFolder)
        {
            paused = false;

            imageReaderCancelSource?.Cancel();
            // Setting the event wakes an earlier paused reader so it can see the cancellation and exit.
            imageReaderResetEvent.Set();
            // The file list is taken once at this point, so files added to the folder later are
            // not replayed.
            Queue<string> files = new Queue<string>(Directory.GetFiles(imageFolder));
            imageReaderCancelSource = new CancellationTokenSource();
            // The token is captured before the task starts, so a later start that replaces the
            // source does not change which token this reader watches.
            CancellationToken imageReaderCancelToken = imageReaderCancelSource.Token;
            Task.Run(() =>
            {
                ImageRead(files, imageReaderCancelToken);
            });
        }

        public void StopImageReading()
        {
            imageReaderCancelSource?.Cancel();
            imageReaderResetEvent?.Set();
        }

        public void PauseImageReading()
        {
            paused = true;
        }

        public void ResumeImageReading()
        {
            paused = false;
            imageReaderResetEvent.Set();
        }

        private void ImageRead(Queue<string> files, CancellationToken cancelToken)
        {
            while (!cancelToken.IsCancellationRequested && files.Count > 0)
            {
                if (paused)
                {
                    // A paused reader blocks here until resume, stop or a new start sets the
                    // event.
                    imageReaderResetEvent.WaitOne();
                }

                int desiredMsPerFrame = 5;
                // 1000 / 5 gives 200 ms per frame, which is about five frames per second.
                int millisecondsPerFrame = 1_000 / desiredMsPerFrame;

                DateTime start = DateTime.Now;
                byte[] jpegByteArray = File.ReadAllBytes(files.Dequeue());
                pipeline.PushBuffer(jpegByteArray);
                TimeSpan duration = DateTime.Now - start;
                // The time spent reading and pushing is taken off the wait: a 30 ms read sleeps
                // 170 ms, and a read longer than 200 ms sleeps zero.
                Thread.Sleep(Math.Max(0, millisecondsPerFrame - (int)duration.TotalMilliseconds));
            }
        }

        public void Initialize(string serialNumber)
        {
            AppSrc appSrc = GStreamerManager.CreateAppSrc("app" + serialNumber);
            // The caps fix every frame as 2816 by 2816 JPEG.
            appSrc.Caps = Gst.Caps.FromString($"image/jpeg, width=2816, height=2816");
            appSrc.Format = Gst.Format.Time;
            appSrc.IsLive = true;

            Gst.Element jpegdec = GStreamerManager.CreateElement("jpegdec", "myjpegdec");
            Gst.Element intervideosink = GStreamerManager.CreateElement("intervideosink", "inter" + serialNumber);
            intervideosink["channel"] = serialNumber;

            Gst.Pipeline new_pipe = GStreamerManager.CreatePipeline();
            new_pipe.Add(appSrc, jpegdec, intervideosink);

            appSrc.Link(jpegdec);
            jpegdec.Link(intervideosink);

            pipeline = GStreamerManager.CreateAppPipeline(new_pipe, appSrc);
            pipeline.Start();
        }
    }
}
