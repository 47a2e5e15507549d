/*
 * BasePipeline that renders into a given native window by answering the sink's
 * prepare-window-handle sync message with the stored handle.
 */
using System;
using Gst;
using Gst.Video;

namespace EGstreamer.Pipelines
{
  public class WindowPipeline : BasePipeline
  {
    private IntPtr handle;

    internal WindowPipeline(Pipeline pipeline, IntPtr handle) : base()
    {
      // The handle is stored before SetPipeline because SetPipeline starts playback, which can
      // raise the window request.
      SetWindowHandle(handle);
      SetPipeline(pipeline);
    }

    ~WindowPipeline()
    {
      Dispose();
    }

    public override void SetPipeline(Pipeline pipeline)
    {
      // A null pipeline keeps the current one and only restarts it; otherwise the old bus handler
      // is removed through Dispose before the new one is hooked.
      if (pipeline != null)
      {
        Dispose();

        base.SetPipeline(pipeline);

        this.pipeline.Bus.EnableSyncMessageEmission();
        this.pipeline.Bus.SyncMessage += new SyncMessageHandler(BusSyncMessage);

      }
      Start();
    }

    public void SetWindowHandle(IntPtr handle)
    {
      this.handle = handle;
    }

    public override void Dispose()
    {
      if (pipeline != null && pipeline.Bus != null)
      {
        // Unhooked before base.Dispose releases the pipeline.
        pipeline.Bus.SyncMessage -= BusSyncMessage;
        pipeline.Bus.DisableSyncMessageEmission();
      }

      base.Dispose();
    }

    private void BusSyncMessage(object o, SyncMessageArgs args)
    {
      if ((Gst.Video.Global.IsVideoOverlayPrepareWindowHandleMessage(args.Message)) && (args.Message.Src != null))
      {
        try
        {
          ((Gst.Element)args.Message.Src)["force-aspect-ratio"] = true;
        }
        catch (PropertyNotFoundException)
        {
        }

        try
        {
          var adapter = new VideoOverlayAdapter(args.Message.Src.Handle);
          adapter.WindowHandle = handle;
          adapter.HandleEvents(true);
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
