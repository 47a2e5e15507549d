/*
 * Feeds byte arrays through an AppSrc into a chain of elements linked in the given order, with a
 * GLib main loop run on a task. The constructor builds and links everything. If any link fails,
 * isInitialized stays false, and starting, stopping and pushing then do nothing. StartPipeline
 * retries the Playing transition in the background. Once the pipeline is playing, PushBuffer wraps
 * each array in a Gst.Buffer.
 */
using System;
using System.Threading.Tasks;
using GLib;
using Gst;
using Gst.App;

namespace EGstreamer
{
  public class AppSrcPipeline : IDisposable
  {
    private Task mainLoopTask;
    private Task pipelineStarterTask;

    private MainLoop mainLoop;
    private Element[] elements;
    private Pipeline pipeline;
    private AppSrc appSrc;

    public bool isInitialized { get; private set; } = false;

    public AppSrcPipeline(AppSrc appSrc, Element[] elements)
    {
      this.appSrc = appSrc;
      this.elements = elements;
      Initialize();
    }

    public virtual void Dispose()
    {
      pipeline?.SetState(State.Null);
      mainLoop?.Quit();
      // Task.Dispose throws on a task that has not finished, so only a completed loop task is
      // disposed.
      if (mainLoopTask != null && mainLoopTask.IsCompleted) { mainLoopTask.Dispose(); }
    }

    public void StartPipeline()
    {
      if (this.pipelineStarterTask == null || this.pipelineStarterTask.Status != TaskStatus.Running)
      {
        pipelineStarterTask = Task.Run(() => PipelineStarter());
      }
    }

    public void StopPipeline()
    {
      if (!isInitialized) { return; }
      pipeline.SetState(State.Null);
      mainLoop.Quit();
    }

    public bool PushBuffer(byte[] imagebuffer)
    {
      if (!isInitialized) { return false; }
      if (imagebuffer.Length == 0) { return false; }

      Gst.Buffer buffer = new Gst.Buffer(imagebuffer);
      if (appSrc.PushBuffer(buffer) != FlowReturn.Ok)
      {
        return false;
      }

      return true;
    }

    private void StartMainLoop()
    {
      mainLoop.Run();
    }

    private void PipelineStarter()
    {
      // Up to five attempts one second apart; a failed state change or an already running loop
      // counts as a failed attempt.
      for (int i = 0; i < 5; i++)
      {
        if (TryStartTask())
        {
          break;
        }
        System.Threading.Thread.Sleep(1000);
      }
    }

    private bool TryStartTask()
    {
      if (!isInitialized || mainLoop == null || mainLoop.IsRunning || pipeline == null) { return false; }
      if (pipeline.SetState(State.Playing) == StateChangeReturn.Failure) { return false; }

      // The loop task is created only once per object.
      if (mainLoopTask == null)
      {
        mainLoopTask = Task.Run(() => StartMainLoop());
      }


      return true;
    }


    private void Initialize()
    {
      Alvetro.Gstreamer.Native.Configuration.Initialize();
      Gst.Application.Init();

      mainLoop = new MainLoop();
      pipeline = new Pipeline();
      pipeline.Add(appSrc);

      Element processPipeline = null;
      foreach (var element in elements)
      {
        pipeline.Add(element);
        bool isLinked = false;
        if (processPipeline == null)
        {
          isLinked = appSrc.Link(element);
        }
        else
        {
          isLinked = processPipeline.Link(element);
        }
        processPipeline = element;

        // The first failed link stops the build; elements already added stay in the pipeline.
        if (!isLinked)
        {
          return;
        }
      }


      isInitialized = true;
    }
  }
}
