/*
 * Wraps a Gst.Pipeline with play, pause, stop and state queries. It also installs a bus watch that
 * logs end of stream, errors and other structured messages to the console. Replacing or disposing
 * the pipeline removes that watch and drops the pipeline to Null before releasing it.
 */
using System;
using Gst;

namespace EGstreamer.Pipelines
{
  public class BasePipeline : IDisposable
  {
    protected Pipeline pipeline;
    internal BasePipeline(Pipeline pipeline = null)
    {
      SetPipeline(pipeline);
    }

    ~BasePipeline()
    {
      Dispose();
    }

    /// <summary>
    /// Start Pipeline
    /// </summary>
    public void Start()
    {
      pipeline?.SetState(State.Playing);
    }

    /// <summary>
    /// Stop Pipeline
    /// </summary>
    public virtual void Stop()
    {
      pipeline?.SetState(State.Null);
    }

    /// <summary>
    /// Pause Pipeline from the current state
    /// </summary>
    public void Pause()
    {
      pipeline?.SetState(State.Paused);
    }

    /// <summary>
    /// Get the Current state
    /// </summary>
    /// <returns></returns>
    public State GetState()
    {
      return pipeline?.CurrentState ?? State.Null;
    }



    /// <summary>
    /// Set a pipeline
    /// </summary>
    /// <param name="pipeline"></param>
    public virtual void SetPipeline(Pipeline pipeline)
    {
      // Dispose is virtual, so a subclass's cleanup also runs here; in AppPipeline that releases
      // its AppSrc.
      if (this.pipeline != null) { Dispose(); }
      this.pipeline = pipeline;

      // Watch callbacks are dispatched from the default GLib main context, so logging needs a
      // running main loop.
      pipeline?.Bus.AddWatch(BusWatch);
    }

    /// <summary>
    /// Dispose pipeline
    /// </summary>
    public virtual void Dispose()
    {
      if (pipeline == null) { return; }

      pipeline?.Bus?.RemoveWatch();
      pipeline?.SetState(State.Null);
      pipeline?.Dispose();
      // Clearing the field makes later Dispose calls, including the finalizer's, return early.
      pipeline = null;
    }

    private static bool BusWatch(Bus bus, Message msg)
    {
      GLib.GException ex;
      string debug;

      switch (msg.Type)
      {
        case MessageType.Eos:
          Console.WriteLine("End of stream");
          break;

        case MessageType.Error:
          msg.ParseError(out ex, out debug);
          Console.WriteLine("Error:");
          break;

        default:
          if (msg.Structure != null)
          {
            var type = msg.GetType();
            Console.WriteLine("Gstreamer: " + msg.Src.Name + ": " + msg.Structure);
          }
          break;
      }

      // Returning true keeps the watch installed.
      return true;
    }
  }
}
