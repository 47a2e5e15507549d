using System;
using System.Threading.Tasks;
using Alvetro.Gstreamer;
using Alvetro.Gstreamer.Native;
using EGstreamer.Pipelines;
using GLib;
using Gst;
using Gst.App;

namespace EGstreamer
{
  /// <summary>
  /// GStreamerManager is responible for Constructing pipelines
  /// It will take care of GStreamer Initialization and MainLoop Management
  /// </summary>
  public static class GStreamerManager
  {
    /// <summary>
    /// One main loop is shared by every pipeline this class creates.
    /// </summary>
    private static MainLoop mainLoop;
    private static Task mainLoopTask;
    private static bool isInitialized = false;

    static GStreamerManager()
    {
      // The static constructor runs once per application domain, before the first member is used.
      Initialize();
    }

    /// <summary>
    /// Create a pipeline that not containing any special displays.
    /// <para>This is used to OverWrite the videoStream to save bandwidth</para>
    /// </summary>
    /// <param name="pipeline_string"></param>
    /// <param name="latency"></param>
    /// <returns></returns>
    public static DynamicPipeline CreateDynamicPipeline(string pipeline_string, double latency = -1)
    {
      // Each factory method makes sure the shared main loop is running, so bus watches added by
      // the pipelines are dispatched.
      StartMainLoop();
      return new DynamicPipeline(pipeline_string, latency);
    }

    /// <summary>
    /// Create a pipeline that can Visually be displayed
    /// </summary>
    /// <param name="pipeline"></param>
    /// <param name="handle"></param>
    /// <returns></returns>
    public static WindowPipeline CreateWindowPipeline(Pipeline pipeline = null, IntPtr handle = default(IntPtr))
    {
      StartMainLoop();
      return new WindowPipeline(pipeline, handle);
    }

    /// <summary>
    /// Create a pipeline that takes images as input in the form of byte[]
    /// <para> https://gstreamer.freedesktop.org/documentation/tutorials/basic/short-cutting-the-pipeline.html?gi-language=c#buffer-probes</para>
    /// </summary>
    /// <param name="pipeline"></param>
    /// <param name="appSrc"></param>
    /// <returns></returns>
    public static AppPipeline CreateAppPipeline(Pipeline pipeline, AppSrc appSrc)
    {
      StartMainLoop();
      return new AppPipeline(pipeline, appSrc);
    }

    /// <summary>
    /// Attempt at creating a pipeline that can record from PipeLine
    /// </summary>
    /// <param name="pipeline"></param>
    /// <param name="fileExtension"></param>
    /// <returns></returns>
    public static RecordPipeline CreateRecordPipeline(Pipeline pipeline, string fileExtension)
    {
      StartMainLoop();
      return new RecordPipeline(pipeline, fileExtension);
    }


    /// <summary>
    /// Create a pipeline from a description
    /// </summary>
    /// <param name="pipelineDescription"></param>
    /// <returns></returns>
    public static Pipeline CreatePipeline(string pipelineDescription)
    {
      // The cast assumes the description yields a Pipeline; a description that parses to one bare
      // element makes this cast throw.
      return (Pipeline)Parse.Launch(pipelineDescription);
    }

    /// <summary>
    /// Create a AppSrc
    /// Used to feed the pipeline images in the form of byte[]
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static AppSrc CreateAppSrc(string name)
    {
      return new AppSrc(name);
    }

    /// <summary>
    /// Create Element from factory name
    /// </summary>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public static Element CreateElement(string factoryName)
    {
      return ElementFactory.Make(factoryName);
    }

    /// <summary>
    /// Create Element from factory name with a name
    /// </summary>
    /// <param name="factoryName"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static Element CreateElement(string factoryName, string name)
    {
      return ElementFactory.Make(factoryName, name);
    }

    /// <summary>
    /// Create an empty pipeline
    /// </summary>
    /// <returns></returns>
    public static Pipeline CreatePipeline()
    {
      return new Pipeline();
    }

    private static void Initialize()
    {
      // Guards against repeat calls; only the static constructor calls this, so it runs once.
      if (isInitialized) { return; }

      Configuration.Initialize();
      Gst.Application.Init();

      mainLoop = new MainLoop();

      isInitialized = true;
    }


    private static void StartMainLoop()
    {
      // A task that has finished or not yet started counts as stopped, so the loop is quit and a
      // fresh run is started.
      if (mainLoopTask == null || mainLoopTask.Status != TaskStatus.Running)
      {
        // Quit is called before restarting so a loop still in the middle of starting up does not
        // run twice.
        QuitMainLoop();
        mainLoopTask = Task.Run(() => RunMainLoop());
      }
    }

    private static void RunMainLoop()
    {
      mainLoop.Run();
    }

    private static void QuitMainLoop()
    {
      mainLoop.Quit();
    }

  }

}
