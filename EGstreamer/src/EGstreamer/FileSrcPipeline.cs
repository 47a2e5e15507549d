/*
 * Replays numbered JPEG files from a folder into an intervideosink at one frame every five
 * seconds. Construction starts a task that initialises GStreamer, parses the pipeline and plays
 * it. As a result, isInitialized turns true asynchronously, and pipeline is null until then.
 */
using System;
using System.Threading.Tasks;
using Alvetro.Gstreamer.Native;
using GLib;
using Gst;

namespace EGstreamer
{
  public class FileSrcPipeline
  {
    private MainLoop mainLoop;
    private Pipeline pipeline;
    private Task loop;
    private Task initializer;


    public bool isInitialized { get; private set; } = false;

    public FileSrcPipeline(string filepath)
    {
      initializer = new Task(() => Initialize(filepath));
      initializer.Start();
    }

    private void Initialize(string filepath)
    {
      Configuration.Initialize();
      Gst.Application.Init();

      mainLoop = new MainLoop();

      CamToInterVideoSink(filepath);
      StartPipeline();
    }

    public void StartPipeline()
    {
      pipeline.SetState(State.Playing);
      this.isInitialized = true;

      loop = Task.Run(() => Run());
    }

    public void StopPipeline()
    {
      isInitialized = false;
      pipeline.SetState(State.Null);
    }

    private void Run()
    {
      mainLoop.Run();
    }

    private void CamToInterVideoSink(string filepath)
    {
      // Doubled backslashes become one slash first, then single ones, so C:\imgs gives location
      // C:/imgs/%02d.jpg, reading 01.jpg, 02.jpg and so on.
      filepath = filepath.Replace("\\\\", "/");
      filepath = filepath.Replace("\\", "/");

      // The location is built from the normalised filepath argument.
      var pipelineDescription = $"multifilesrc location=\"{filepath}/%02d.jpg\" index=01 " +
        $"! jpegparse " +
        $"! jpegdec " +
        $"! videoconvert " +
        $"! videorate " +
        $"! video/x-raw,framerate=1/5 " +
        $"! intervideosink name=ReplayCamera";

      pipeline = (Pipeline)Parse.Launch(pipelineDescription);
    }
  }
}
