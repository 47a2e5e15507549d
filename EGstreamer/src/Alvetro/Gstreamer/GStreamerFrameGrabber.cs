using System;
using System.IO;
using Alvetro.Gstreamer;
using Gst;
using Gst.App;
using Element = Gst.Element;

namespace Alvetro.Gstreamer
{
    /// <summary>
    /// Builds a JPEG-encoding pipeline from an intervideosrc channel that writes to a folder or a
    /// shared-memory socket.
    /// </summary>
    public class GStreamerFrameGrabber
    {
        private GStreamerInstance GsInstance;
        private bool usingCostumePipeline;

        // Frame trigger thread
        private System.Threading.Thread frameThread;

        // Normaly in a .NET environment
        private string filePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                value = value.Replace(@"\", "/");
                // Both lines replace single backslashes, so the second one changes nothing.
                value = value.Replace(@"\", "/");
                _filePath = value;
            }
        }

        private string pipelineArgs = "";
        private string imageSize = "";
        private string channelName = "";
        private string socketParth = "";
        private string _filePath = "";

        // Takes path of save folder, creating sink that create a .jpeg from the image
        // Give costume pipe to make changes to the pipeline
        public GStreamerFrameGrabber(string path, string costumePipeline = null)
        {
            InitGstreamer(costumePipeline);

            filePath = path;
            socketParth = "";
        }

        // Takes path of save folder or socket, creating sink that create a .jpeg from the image
        // Give costume pipe to make changes to the pipeline
        public GStreamerFrameGrabber(string path, string channelName = "", string costumePipeline = null)
        {
            InitGstreamer(costumePipeline);
            this.channelName = channelName;

            // An existing directory is used as the save folder; any other path is taken as the
            // socket path, which does not have to exist yet.
            if (System.IO.Directory.Exists(path))
            {
                filePath = path;
                return;
            }

            socketParth = path;
        }

        private void InitGstreamer(string pipeline)
        {
            if (string.IsNullOrEmpty(pipeline))
            {
                GsInstance = new GStreamerInstance();
                return;
            }

            // With a custom pipeline, the generated description is skipped and sink, channel and
            // frame count are ignored.
            usingCostumePipeline = true;
            this.pipelineArgs = pipeline;
            GsInstance = new GStreamerInstance(pipeline);
        }

        // Check if the thread is running
        public bool IsGrabbingFrames()
        {
            return frameThread != null && frameThread.IsAlive;
        }

        // Take in a set amount of frames and send them as jpeg to the socket path
        public void GrabXFramesToMemoryStream(int xFrames, bool waitForConnection = false)
        {
            if (xFrames < 1)
            {
                return;
            }

            // num-buffers makes the source stop after that many frames, for example
            // "num-buffers=5" gives five JPEGs and then EOS.
            StartGrabToMemoryStream("num-buffers=" + xFrames.ToString(), waitForConnection);
        }

        // Grabs all frames continuously unit stop function has been called
        public void GrabContinuesFramesToMemoryStream(bool waitForConnection = false)
        {
            StartGrabToMemoryStream("", waitForConnection);
        }

        // Take in a set amount of frames and save them as jpeg in the given path
        public void GrabXFramesToFolder(int xFrames)
        {
            if (xFrames < 1)
            {
                return;
            }

            StartGrabToFolder("num-buffers=" + xFrames.ToString(), xFrames);
        }

        // Grabs all frames continuously unit stop function has been called
        public void GrabContinuesFramesToFolder()
        {
            StartGrabToFolder("", -1);
        }

        private void StartGrabToMemoryStream(string buffer, bool waitForConnection = false)
        {
            // bool.ToString gives "True" or "False", which GStreamer accepts as boolean values.
            string sink = "! shmsink wait-for-connection=" + waitForConnection.ToString() + " socket-path=\"" + socketParth + "\"";
            StartGrab(buffer, sink);
        }

        private void StartGrabToFolder(string buffer, int xFrames)
        {
            string sink = "";
            if (xFrames == 1)
            {
                // A single frame is named after the local time with the colons removed, so two
                // grabs in the same second overwrite each other.
                sink = "! multifilesink post-messages=true location=\"" + filePath + "/" + DateTime.Now.ToLongTimeString().Replace(":", "") + ".jpg\"";
            }
            else
            {
                // %d is filled in by multifilesink with a counter starting at 0: frame0.jpg,
                // frame1.jpg and so on.
                sink = "! multifilesink post-messages=true location=\"" + filePath + "/frame%d.jpg\"";
            }

            StartGrab(buffer, sink);
        }

        private void StartGrab(string buffer, string sink)
        {
            string channel = "";
            if (channelName != "")
            {
                channel = "channel=\"" + channelName + "\" ";
            }

            if (!usingCostumePipeline)
            {
                pipelineArgs = "intervideosrc " + channel + buffer +
                    " ! queue ! videoconvert " +
                    "! video/x-raw"+ imageSize+
                    " ! jpegenc " + sink+" sync=false ";
            }
            // An empty buffer or channel leaves a double space, which is reduced to one here.
            pipelineArgs = pipelineArgs.Replace("  ", " ");
            GsInstance.SetPipelineArgs(pipelineArgs);
            GsInstance.Start();
            // The watcher thread is only started once; it lives until the pipeline reaches Null.
            if (frameThread == null || !frameThread.IsAlive)
            {
                StartThread();
            }
        }

        // Stop the program from collecting frame and close the gstreamer instance.
        public void StopGrab()
        {
            // Clearing the description before disposal means a later Start without new arguments
            // gets an empty description.
            GsInstance?.SetPipelineArgs("");
            GsInstance?.Dispose();
            if (frameThread != null && frameThread.IsAlive)
            {
                StopThread();
            }
        }

        // To gather data that does not required file encoding but only a plain list of byte[].
        public void SetSocketPathToGrabbedFrames(string path)
        {
            socketParth = path;
        }

        // Set the path that the grabbed frames should be saved
        public void SetFolderPathToGrabbedFrames(string path)
        {
            filePath = path;
        }

        // DO NOT USE THIS AS OF YET
        public void SetFrameWidthAndHeight(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                imageSize = "";
                return;
            }
            // For example 640 and 480 give ",width=640,height=480" after "video/x-raw".
            imageSize = ",width=" + width + ",height=" + height;
        }

        // Creates a thread that is responsible for collecting frames and save them in the given path
        private void StartThread()
        {
            // Start a thread to collect frames and save them as jpeg in the set path
            frameThread = new System.Threading.Thread(messageCheckLoop);
            frameThread.IsBackground = true;
            frameThread.Start();
        }
        // Stop the thread controller or frameController
        private void StopThread()
        {
            GsInstance?.Dispose();
            frameThread?.Abort();
        }

        // The thread function
        public void messageCheckLoop()
        {
            State curr = State.Null;
            do
            {
                // Reads whatever message the bus thread stored last; EOS ends the grab.
                if (GsInstance.pipeline_data.busMessage?.Type == MessageType.Eos)
                {
                    StopGrab();
                }

                // Waits up to 10 ns for the state, so this loop spins almost without pause until
                // the pipeline is Null.
                GsInstance.pipeline.GetState(out curr, out State _, 10);
            } while (curr != State.Null);

        }
    }
}
