/*
 * BasePipeline that also owns an AppSrc and pushes byte arrays into it as buffers; disposing it
 * releases the pipeline first and then the source.
 */
using System;
using Gst;
using Gst.App;

namespace EGstreamer.Pipelines
{
  public class AppPipeline : BasePipeline
  {
    private AppSrc appSrc;

    internal AppPipeline(Pipeline pipeline, AppSrc appSrc) : base(pipeline)
    {
      SetAppSrc(appSrc);
    }

    ~AppPipeline()
    {
      Dispose();
    }

    /// <summary>
    /// Push image in the form of a byte[] to the pipeline
    /// </summary>
    /// <param name="imagebuffer"></param>
    /// <returns></returns>
    public bool PushBuffer(byte[] imagebuffer)
    {
      // Returns false after Dispose, for an empty array, or when the source does not accept the
      // buffer with FlowReturn.Ok.
      if (pipeline == null) { return false; }
      if (imagebuffer.Length == 0) { return false; }

      Gst.Buffer buffer = new Gst.Buffer(imagebuffer);
      if (appSrc.PushBuffer(buffer) != FlowReturn.Ok)
      {
        return false;
      }

      return true;
    }
    /// <summary>
    /// Behaves exactly like the other overload; the array is not reassigned.
    /// </summary>
    public bool PushBuffer(ref byte[] imagebuffer)
    {
      if (pipeline == null) { return false; }
      if (imagebuffer.Length == 0) { return false; }

      Gst.Buffer buffer = new Gst.Buffer(imagebuffer);
      if (appSrc.PushBuffer(buffer) != FlowReturn.Ok)
      {
        return false;
      }

      return true;
    }

    public override void Dispose()
    {
      base.Dispose();
      DisposeAppSrc();
    }

    private void SetAppSrc(AppSrc appSrc)
    {
      // A previously held source is disposed before being replaced.
      if (this.appSrc != null) { DisposeAppSrc(); }
      this.appSrc = appSrc;
    }

    private void DisposeAppSrc()
    {
      appSrc?.Dispose();
      appSrc = null;
    }
  }
}
